/*
 * Tracks one player's kills within a time window and, when kills chain, shows an "xN" label with a
 * ring near the victim, slows game time and raises combo events. Init must supply the owning
 * PlayerStats before Start runs, because Start reads its color to build the text, the ring and
 * every tween. Update counts the window timer down. NotifyKill either starts a new chain or
 * extends it through MultiKill, and every kill reopens the window. Freeze pauses the countdown,
 * and Restart clears the count.
 */
using UnityEngine;
using System;
using lemon;

namespace flatHeroes{
	public class MultikillListener : MonoBehaviour {
		/// <summary>
		/// Seconds a chain stays open after each kill. The fade-out tweens are also timed from it.
		/// </summary>
		public float timeWindow = 1.0f;
		/// <summary>
		/// When false, every kill starts a new chain, so no label and no combo slow motion appear.
		/// </summary>
		public bool showCombo = true;

		private PlayerStats m_owner;
		/// <summary>
		/// A negative value means the chain window has closed. Each kill resets it to timeWindow.
		/// </summary>
		private float m_timeWindowTimer;
		private int m_multiKills;
		private bool m_frozen;
		
		private TextMesh m_text;
		private Circle m_circle;

		private TextMeshColorInterpolation m_textColorAppear;
		private TextMeshColorInterpolation m_colorInterpolationDisappear;
		private lemon.Action m_circleAppearExpand;
		private ColorMaterialInterpolation m_circleDisappear;
		private ColorMaterialInterpolation m_circleAppear;
		private TextMeshSetText m_setTextAction;
		/// <summary>
		/// Start overwrites this with 0.1, or with 0.02 in the trailer versus setup, before any
		/// slow-motion action is built.
		/// </summary>
		private float m_slowMoMultiply = 0.15f;

		private MultiplyTimeAction m_multiplyTimeSlowmo;
		private ActionList m_slowMoAction;
		private ActionList m_singleKillSlowMoAction;

		private ActionList m_textAnim;

		private PositionInterpolation m_circlePosInterpolation;
		private PositionInterpolation m_textPosInterpolation;

		/// <summary>
		/// Static, so every listener shares it. Its data is set to the killer's event data just
		/// before each dispatch.
		/// </summary>
		public static lemon.Event onDoubleKill = new lemon.Event();
		public static lemon.Event onTripleKill = new lemon.Event();


		// Use this for initialization
		void Start () {

			Color targetColor = m_owner.m_color;
			Color targetTransparentColor = new Color (targetColor.r, targetColor.g, targetColor.b, 0f);
			
			m_text = Instantiate(Resources.Load("simple3DTextSemiBold", typeof(TextMesh))) as TextMesh;
			m_text.color = new Color(0f,0f,0f,0f);
			m_text.transform.localScale = Vector3.one * (0.03f);
			m_text.text = string.Empty;
			m_text.fontSize = 60;
			
			Shader shader = Shader.Find("Transparent/Diffuse");

			m_circle = Instantiate(Resources.Load("circle",typeof(Circle))) as Circle;
			m_circle.outRadius = 0.55f;
			m_circle.inRadius = 0.50f;
			m_circle.numSegments = 64;
			m_circle.space = 0f;
			m_circle.Init();
			m_circle.transform.localScale = Vector3.one;
			m_circle.GetComponent<Renderer>().material.color = targetTransparentColor;
			m_circle.GetComponent<Renderer>().material.shader= shader;
			m_circle.name = "MultikillListernerCircle";

			// init actions
			m_setTextAction = new TextMeshSetText(m_text, string.Empty);

			m_textColorAppear = new TextMeshColorInterpolation(m_text, targetColor, 0.1f, Ease.Explosion);
			
			// The fade waits half the window and lasts the other half, so with the default 1
			// second window the label is gone as the window closes.
			m_colorInterpolationDisappear = new TextMeshColorInterpolation(m_text, targetTransparentColor, timeWindow * 0.5f, Ease.OutCirc);
			m_colorInterpolationDisappear.SetDelay(timeWindow * 0.5f);

			m_circleAppearExpand = m_circle.Expand(0.55f,0.5f, 0.2f,0.15f, 0.1f, Ease.OutBack);
			m_circleDisappear = new ColorMaterialInterpolation(m_circle.GetComponent<Renderer>().material, targetColor, targetTransparentColor, timeWindow * 0.5f, Ease.OutCirc);
			m_circleDisappear.SetDelay(timeWindow * 0.5f);

			m_circleAppear = new ColorMaterialInterpolation(m_circle.GetComponent<Renderer>().material, targetColor, 0.05f, Ease.OutCirc);
			m_circleAppear.useCurrentValueAsStart = true;

			// Zero-duration placeholders. MultiKill sets the real start, end and timing before
			// each run.
			m_circlePosInterpolation = new PositionInterpolation(m_circle.transform, Vector3.zero, 0f, Ease.Linear);
			m_textPosInterpolation = new PositionInterpolation(m_text.transform, Vector3.zero, 0f, Ease.Linear);

			// configure anims
			
			ActionParallelList parallelVanish0 = new ActionParallelList();
			parallelVanish0.Add(m_circlePosInterpolation);
			parallelVanish0.Add(m_textPosInterpolation);
			parallelVanish0.Add(m_circleAppearExpand);
			parallelVanish0.Add(m_textColorAppear);
			parallelVanish0.Add(m_setTextAction);
			parallelVanish0.Add(m_circleAppear);
			
			ActionParallelList parallelVanish1 = new ActionParallelList();
			parallelVanish1.Add(m_colorInterpolationDisappear);
			parallelVanish1.Add(m_circleDisappear);
			
			// The appear group runs its actions in parallel first, then the two fades run
			// together.
			m_textAnim = new ActionList();
			m_textAnim.Add(parallelVanish0);
			m_textAnim.Add(parallelVanish1);

			// setup slowmo

			m_slowMoAction = new ActionList();
			m_slowMoMultiply = 0.1f;
			float singleKillMultiply = 0.1f;
			float singleKillTime = 0.04f;

			// The trailer versus setup uses a much stronger slowdown and a pause six times longer
			// on single kills.
			if (TestSettings.Get().initialState == TestSettings.InitialState.TrailerVersus){
				m_slowMoMultiply = 0.02f;
				singleKillMultiply = 0.04f;
				singleKillTime = 0.24f;
			}

			m_multiplyTimeSlowmo = new MultiplyTimeAction (this, m_slowMoMultiply);
			m_slowMoAction.Add (m_multiplyTimeSlowmo);
			m_slowMoAction.Add(new WaitAction(0.08f));
			m_slowMoAction.Add (new FinishTimeMultiplierAction (this));
			
			m_singleKillSlowMoAction = new ActionList();
			m_singleKillSlowMoAction.Add (new MultiplyTimeAction (this, singleKillMultiply));
			m_singleKillSlowMoAction.Add(new WaitAction(singleKillTime));
			m_singleKillSlowMoAction.Add (new FinishTimeMultiplierAction (this));
		
		}

		public void Init(PlayerStats player){
			m_owner = player;
		}
			
		// Update is called once per frame
		void Update () {
			if(m_frozen){
				return;
			}
			// While the timer is non-negative it counts down. Once it goes negative, every frame
			// clears the chain count.
			if(m_timeWindowTimer >= 0f)
			{
				m_timeWindowTimer -= Time.deltaTime;
			}
			else
			{
				m_multiKills = 0;
			}
		}

        public void NotifyKill(PlayerStats victim) {
            // A kill counts toward a combo only while the window is still open and showCombo is
            // on.
            if (m_timeWindowTimer >= 0f && showCombo) {
                MultiKill(victim);
            }
            else {
                // A kill outside the window starts the chain at 1, so the next kill in time shows
                // "x2".
                m_multiKills = 1;
                if (GameMode.current.isCompetitive) {
                    m_singleKillSlowMoAction.Execute();
                }
            }
            m_timeWindowTimer = timeWindow;
        }

		public void NotifyRepel(){
			// A repel only extends an open window and never reopens a closed one.
			if(m_timeWindowTimer >= 0f)
			{
				m_timeWindowTimer = timeWindow;
			}
		}

		private void MultiKill(PlayerStats victim)
		{
			// showing text
			m_multiKills ++;
			
			Vector3 dirVictimPlayer = victim.transform.position;
			Vector3 dirHWPlayer = this.transform.position;
			
			// The point lies 95% of the way toward the victim from this object and is nudged 0.01
			// along negative z.
			Vector3 targetPosition = dirVictimPlayer * .95f + dirHWPlayer * .05f + Vector3.back*0.01f;
			Vector3 finalDir =  dirVictimPlayer-dirHWPlayer;
			// The x and y of the direction are swapped to get the sideways offset.
			Vector3 upDir = new Vector3 (finalDir.y, finalDir.x);
			
			Vector3 targetPositionFinal = targetPosition + upDir.normalized * 0.8f;
			// Of the two offsets, the one that is not farther from the world origin is used.
			if( targetPositionFinal.sqrMagnitude > targetPosition.sqrMagnitude){
				targetPositionFinal = targetPosition - upDir.normalized * 0.8f;
			}
			
			m_circlePosInterpolation.Set(targetPosition, targetPositionFinal, 0.15f, Ease.OutBack);
			m_textPosInterpolation.Set(targetPosition, targetPositionFinal, 0.15f, Ease.OutBack);
	
			Color targetColor = m_owner.GetColor();
			Color targetTransparentColor = new Color (targetColor.r, targetColor.g, targetColor.b, 0f);
			
			m_setTextAction.text = "x" + m_multiKills;
			
			m_textColorAppear.Set(targetColor, 0.1f, Ease.Explosion);
			// With timeWindow 1, each of these fades lasts (1 - 0.1) * 0.5 = 0.45 s.
			m_colorInterpolationDisappear.Set(targetColor, targetTransparentColor, (timeWindow - 0.1f) * 0.5f, Ease.OutQuad);

			m_circleAppearExpand = m_circle.Expand(0.2f,0.25f, 0.15f,0.8f, 0.05f, Ease.OutBack);
			m_circleAppear.Set(targetColor,0.1f,Ease.OutQuad);
			m_circleDisappear.Set(targetColor, targetTransparentColor, (timeWindow - 0.1f) * 0.5f, Ease.OutQuad);
			// A sequence that is still running is restarted with Start. An idle one is launched
			// with Execute.
			if(m_textAnim.IsActive() ){
				m_textAnim.Start();
			}else{
				m_textAnim.Execute();
			}
			// Each extra kill deepens the slowdown. With a base of 0.1, a double kill gives 0.05
			// and a triple about 0.033. With 0.02, a triple would give 0.0067, which the floor
			// raises to 0.01.
			m_multiplyTimeSlowmo.multiplier = Mathf.Max(m_slowMoMultiply/m_multiKills,0.01f);
			// Both slow-motion sequences are stopped first, so the new one does not run alongside
			// an earlier one.
			m_singleKillSlowMoAction.Stop();
			m_slowMoAction.Stop();
			m_slowMoAction.Execute();
			GameStats.OnCombo(m_owner.GetPlayerIndex(),m_multiKills);
			// Only counts of exactly 2 and 3 raise events. Later kills are reported only to
			// GameStats.
			if(m_multiKills == 2){
				onDoubleKill.data = m_owner.playerEventData;
				onDoubleKill.Dispatch();
			} else if (m_multiKills == 3){
				onTripleKill.data = m_owner.playerEventData;
				onTripleKill.Dispatch();
			}
		}

		public void Freeze(){
			m_frozen = true;
		}
		public void UnFreeze(){
			m_frozen = false;
		}

		public void Restart(){
			m_multiKills = 0;
			m_timeWindowTimer = 0;
		}
	}
}
