/*
 * A ring-shaped ranged attack that a player owns: it draws a pulsing ring and a timer arc around
 * the owner, morphs a shape from the arena outline into that ring, and fires pooled bullets in
 * bursts while active. Use, Finish, Deactivate and the owner's death and revive hooks move it
 * through State via SetState, and Update advances the current state each frame, runs the burst and
 * cooldown logic, then redraws through LateUpdate. Init must run first, since it creates the child
 * circles, contours and shape, registers with the owner's PlayerController and builds the reusable
 * actions in InitAnimations. Those actions are re-Set and re-executed rather than rebuilt. The
 * nested action classes animate the arena-to-ring morph and keep the arena contours matched to the
 * scenario width.
 */
using UnityEngine;
using lemon;
using lemon.flat;

namespace flatHeroes
{
	public class RangeAttack : Circle {

		#region types
		public enum Mode{
			One,
			Multiple,
		}
		public enum TimeMode{
			Fixed,
      		Infinite,
		}
		public enum State{
			Showing,
			Hidding,
			QuickShowing,
			QuickHidding,
			Active,
			Deactivating,
			Deactive
		}

		/// <summary>
		/// Gain animation, run as part of m_showAwesome: it blends the morph shape from 0 to 1 and
		/// steps the width follower on every seek.
		/// </summary>
		public class AwesomeGainAnimation : ActionParallelList{
			RangeAttack m_target;
			Action m_followScenario;
			public float animationTime = 0.9f;

			public AwesomeGainAnimation(RangeAttack target){
				m_target = target;
				// animationTime is read once here, so changing the field after construction does
				// not change this blend's duration.
				Add(m_target.m_scenarioToCircle.GenerateBlendInterpolation(0f, 1f, animationTime, Ease.InSin));

				m_followScenario = new FollowScenarioToTheEndOfTheWorldAndBeyond(m_target);
			}

			protected override void OnStart ()
			{
				// Only alpha is reset to 1 and RGB is kept, so the morph starts opaque whatever
				// alpha earlier animations left behind.
				m_target.m_scenarioToCircle.color = new Color(m_target.m_scenarioToCircle.color.r, m_target.m_scenarioToCircle.color.g, m_target.m_scenarioToCircle.color.b, 1f);
				// The shape is enabled only when timeFactor is positive.
				m_target.m_scenarioToCircle.gameObject.SetActive(timeFactor > 0f);
				ScenarioArea scenario = Game.Get().GetScenarioArea();
				m_target.m_scenarioToCircle.transform.position = new Vector3(0f, 0f, 1f*0.001f);
				Vector3 so1112 = Vector3.back * 1.003f;
				// Inner and outer contours straddle the wall: with a current width of 10 and
				// wallThickness 0.5, scenarioWidth is 20, so the inner size is 19.5 and the outer
				// size is 20.5.
				float scenarioWidth = scenario.GetCurrentWidth()*2f;

		        m_target.m_scenarioIn.size = scenarioWidth - scenario.wallThickness;
		        m_target.m_scenarioOut.size = scenarioWidth + scenario.wallThickness;
		        m_target.m_playerCircleOut.transform.position = m_target.m_owner.transform.position + so1112;
				m_target.m_playerCircleOut.transform.localScale = m_target.m_owner.transform.localScale;
		        m_target.m_playerCircleOut.SetNeedToUpdate (true);
				m_target.m_playerCircleIn.transform.position = m_target.m_owner.transform.position + so1112;
				m_target.m_playerCircleIn.transform.localScale = m_target.m_owner.transform.localScale;
		        m_target.m_playerCircleIn.SetNeedToUpdate (true);

				base.OnStart ();
			}

			public override ActionStatus Seek (float time, out float timeTaken)
			{
				m_followScenario.ExecuteMolon();

				return base.Seek (time, out timeTaken);
			}

			protected override void OnFinish ()
			{
				base.OnFinish ();

				m_target.m_scenarioToCircle.gameObject.SetActive(false);

				// The ring band is restored once the morph ends: with radius 1 and thickness 0.15,
				// outRadius is 1.075 and inRadius is 0.925.
				m_target.outRadius = m_target.radius + m_target.thickness*0.5f;
				m_target.inRadius = m_target.radius - m_target.thickness*0.5f; 
			}
		}
		/// <summary>
		/// Recomputes the arena contour sizes from the live scenario width on each step. It keeps
		/// running while the arena is expanding or the width has not changed, and stops once the
		/// width has changed without expanding.
		/// </summary>
		public class FollowScenarioToTheEndOfTheWorldAndBeyond : Action{
			public FollowScenarioToTheEndOfTheWorldAndBeyond(RangeAttack target){
				m_target = target;
			}
			RangeAttack m_target;

			protected override ActionStatus Step ()
			{
				ScenarioArea scenario = Game.Get().GetScenarioArea();
				float scenarioWidth = scenario.GetCurrentWidth()*2f;

				// The comparison uses the size from the previous step, so it must happen before
				// the sizes are overwritten below.
				bool isTheSameWidth = Mathf.Abs(scenarioWidth - scenario.wallThickness - m_target.m_scenarioIn.size) < 0.00001f;

				m_target.m_scenarioIn.size = scenarioWidth - scenario.wallThickness;
				m_target.m_scenarioOut.size = scenarioWidth + scenario.wallThickness;
				m_target.m_scenarioToCircle.hasToUpdateVertices = true;

				return scenario.IsExpanding() || isTheSameWidth? ActionStatus.Started : ActionStatus.Stopped;
			}

			protected override void OnFinish ()
			{
				m_target.m_scenarioToCircle.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Loss animation: plays the lost sound, blends the morph from 1 back to 0, and fills the
		/// timer arc to 2π over half of animationTime, starting from its current value.
		/// </summary>
		public class AwesomeLossAnimation : ActionParallelList{
			RangeAttack m_target;
			Action m_followScenario;
			public float animationTime = 0.9f;

			public AwesomeLossAnimation(RangeAttack target){
				m_target = target;

				Add(new SoundLibrary.CallPlaySoundAction(SoundLibrary.EffectList.AwesomeEffectLost));
				Add(m_target.m_scenarioToCircle.GenerateBlendInterpolation(1f, 0f, animationTime, Ease.OutSin));
				Circle.FillCircleActionCCW animationTimer = new Circle.FillCircleActionCCW(m_target.m_timerCircle, animationTime*0.5f, 2f*Mathf.PI, 2*Mathf.PI);
				animationTimer.getCurrentValueAsStart = true;
				Add(animationTimer);

				m_followScenario = new FollowScenarioToTheEndOfTheWorldAndBeyond(m_target);
			}

			protected override void OnStart ()
			{
				m_target.m_scenarioToCircle.gameObject.SetActive(true);
				ScenarioArea scenario = Game.Get().GetScenarioArea();
				m_target.m_scenarioToCircle.transform.rotation = Quaternion.identity;
				// The sizes here come from GetWidth, with the outer contour equal to the width,
				// unlike the gain path, which doubles GetCurrentWidth and adds wallThickness.
				m_target.m_scenarioIn.size = scenario.GetWidth() - scenario.wallThickness;
				m_target.m_scenarioOut.size = scenario.GetWidth();

				m_target.m_playerCircleOut.transform.position = m_target.m_owner.transform.position;
				m_target.m_playerCircleOut.transform.localScale = m_target.m_owner.transform.localScale;
				m_target.m_playerCircleOut.SetNeedToUpdate (true);
				m_target.m_playerCircleIn.transform.position = m_target.m_owner.transform.position;
				m_target.m_playerCircleIn.transform.localScale = m_target.m_owner.transform.localScale;
				m_target.m_playerCircleIn.SetNeedToUpdate (true);

				// The ring is collapsed so that only the morphing shape is visible during the
				// loss.
				m_target.outRadius = 0f;
				m_target.inRadius = 0f;

				base.OnStart ();
			}

			protected override ActionStatus Step ()
			{
				// This class drives the follower from Step, while the gain animation drives it
				// from Seek.
				m_followScenario.ExecuteMolon();

				return base.Step ();
			}

			protected override void OnFinish ()
			{
				base.OnFinish ();

				// Restart clears cooldowns and collapses the circles before the shape is hidden
				// and parked at wallDepth + 0.1 on z.
				m_target.Restart();
				m_target.m_scenarioToCircle.gameObject.SetActive(false);
				m_target.m_scenarioToCircle.transform.position = new Vector3(0f, 0f, flatHeroes.Game.Get().GetScenarioArea().wallDepth + 0.1f);
			}
		}
		#endregion

		/// <summary>
		/// One plays the full show and hide animations; Multiple always uses the quick appear and
		/// disappear paths.
		/// </summary>
		public Mode mode;
		public TimeMode timeMode = TimeMode.Fixed;

		PlayerStats m_owner;
		PlayerController m_playerController;

		public Bullet bulletPrefab;

		public float cooldown;
		/// <summary>
		/// This is the delay between shots inside a burst; cooldown applies after a full burst of
		/// numBullets, or when a burst is abandoned.
		/// </summary>
		public float cooldownBullet = 0.05f; 
        public float bulletLimit = 50f;

		float m_totalBulletsFired = 0f;
		int m_firedBullets = 0;

        public int numBullets = 5;
        /// <summary>
        /// In Fixed mode, reaching this many seconds of m_totalTime ends the effect, and the timer
        /// arc shows the fraction used: 12.5 s gives π.
        /// </summary>
        float timeLimit = 25f;

		float m_totalTime = 0f;
		/// <summary>
		/// Counts down only in Active while not frozen; a shot needs it at or below 0.
		/// </summary>
		float m_cdTimer;

		State m_state;
		/// <summary>
		/// Deferred requests that Update consumes once the current state allows them.
		/// </summary>
		bool m_hideWhenItWillBePossible = false;
		bool m_showWhenItWillBePossible = false;
		bool m_frozen = false;

		bool m_intialized =false;

        float thickness = 0.15f;
        float radius = 1f;
        /// <summary>
        /// The timer band spans 0.868 ± 0.028, that is from 0.840 to 0.896.
        /// </summary>
        float timerRadious = 0.868f;
        float timerThickness = 0.056f;
		public float thicknessRange = 1f;
		public float thicknessSpeed = 1f;

		public float l_time = 1f;
		public float l_concentricFactor = 1f;
		public float l_delay = 0.06f;
		public Ease l_styleA = Ease.OutBack;
		public Ease l_styleB = Ease.OutBack;

		/// <summary>
		/// The last aim long enough to count; bullets and the ring gap use it, and it starts as +x
		/// so the first shot has a direction.
		/// </summary>
		Vector3 m_lastDirection;
		float m_thicknessTimer = 0f;

		FloatInterpolation m_disappearInterplation;
		ActionParallelList m_quickDissapearAction;
		Circle.ExpandCircleAction m_quickDissapearCircleAction;
		Circle.ExpandCircleAction m_quickDissapearTimerAction;

		ActionParallelList m_quickAppearAction;
		Circle.FillCircleActionCCW m_quickApearFillTimerAction;
		Circle.ExpandCircleAction m_quickApearCircleAction;
		ActionParallelList m_fadeOutAnimation;
		ActionParallelList m_concentricCircle;
		/// <summary>
		/// The action that Deactivating waits on; null means there is nothing to wait for.
		/// </summary>
		Action m_deactivatingAction = null;
		ActionParallelList m_showAwesome;
		AwesomeLossAnimation m_hideAwesome;

		Action m_unshow;

		public Circle m_effectCircle;
		public Circle m_timerCircle;
		Shape m_scenarioToCircle;
		QuadrilateralContour m_scenarioOut;
		QuadrilateralContour m_scenarioIn;
		CircleContour m_playerCircleOut;
		CircleContour m_playerCircleIn;

		/// <summary>
		/// Set on every deactivation so that one QuickHide pass runs after the first deactivating
		/// action ends.
		/// </summary>
		bool m_quickHideAfterHide = false;
		/// <summary>
		/// Set by Finish; it lets QuickHidding progress to Deactive once the disappear ends.
		/// </summary>
		bool m_deactivateAfterHide = false;

		public bool isActive{get{return m_state == State.Showing || m_state == State.QuickShowing || m_state == State.Active; }}
		/// <summary>
		/// True when the cooldown has elapsed or the burst still has shots left; Update itself
		/// requires both before firing.
		/// </summary>
		public bool canShootNow{get{return m_cdTimer <= 0f || m_firedBullets < numBullets; }}

		public void Init(PlayerStats player){
			if(m_intialized) Debug.Log("Already initialized!!!!!!!!!!!!!!");
			m_intialized = true;

            // Screens wider than 2000 px get 64 segments, others 32; the value is set before
            // base.Init() and copied into every contour and child circle.
            numSegments = Screen.currentResolution.width > 2000? 64 : 32;

            base.Init();

			m_owner = player;
			m_frozen = false;



			// The owner must carry a PlayerController; RegisterInput(this) pairs with
			// GetAiming(this) in Update.
			m_playerController = m_owner.GetComponent(typeof(PlayerController)) as PlayerController;
			m_playerController.RegisterInput(this);

			m_lastDirection = new Vector3(1f, 0f, 0f);

			// The component starts Deactive, so Use is needed before anything shows.
			m_state = State.Deactive;

			Shader transparentDefaultShader = Shader.Find ("Transparent/Diffuse");

			m_deactivatingAction = null;

			m_scenarioOut = new QuadrilateralContour ();
			m_scenarioOut.Init ();
			m_scenarioIn = new QuadrilateralContour ();
			m_scenarioIn.Init ();
			m_playerCircleOut = new CircleContour ();
			m_playerCircleOut.Init ();
			m_playerCircleOut.numSegments = numSegments;
			m_playerCircleOut.radious = radius + thickness*0.5f;
			m_playerCircleIn = new CircleContour ();
			m_playerCircleIn.Init ();
			m_playerCircleIn.numSegments = numSegments;
			m_playerCircleIn.radious = radius - thickness*0.5f;
			m_scenarioToCircle = Shape.GenerateGameObject();
			m_scenarioToCircle.name = "scenario to circle";
			// The outer edge joins the arena outer contour with the player outer circle, and the
			// inner edge does the same for the inner ones; the blend factor morphs between each
			// pair.
			m_scenarioToCircle.SetOutContours(m_scenarioOut, m_playerCircleOut);
			m_scenarioToCircle.SetInContours(m_scenarioIn, m_playerCircleIn);
			m_scenarioToCircle.gameObject.SetActive (false);

			// The effect circle is a child with a band from 1.2 to 1.28, hidden until the
			// concentric pulse shows it.
			m_effectCircle = Instantiate(Resources.Load("circle", typeof(Circle))) as Circle;
			(m_effectCircle).name = "effect circle";
			m_effectCircle.transform.parent = transform;
			m_effectCircle.numSegments = numSegments;
			m_effectCircle.Init();
			m_effectCircle.outRadius = 1.28f;
			m_effectCircle.inRadius = 1.2f;
			m_effectCircle.transform.localPosition = Vector3.zero;
			m_effectCircle.transform.localScale = Vector3.one;
			m_effectCircle.GetComponent<Renderer>().material.shader = transparentDefaultShader;
			m_effectCircle.gameObject.SetActive(false);

			m_timerCircle = Instantiate(Resources.Load("circle", typeof(Circle))) as Circle;
			(m_timerCircle).name = "timer circle";
			m_timerCircle.transform.parent = transform;
			m_timerCircle.numSegments = numSegments;
			m_timerCircle.Init();
			// The timer starts with zero radii; the show animations grow it to its band.
			m_timerCircle.outRadius = 0f;
			m_timerCircle.inRadius = 0f;
			m_timerCircle.transform.localPosition = Vector3.zero;
			m_timerCircle.transform.localScale = Vector3.one;
			m_timerCircle.GetComponent<Renderer>().material.shader = transparentDefaultShader;
			m_timerCircle.gameObject.SetActive(false);

			SetColor(StyleManager.Get().GetSpecialColor());

			// On revive, OnPlayerRevive can resume a quick-hidden effect.
			m_owner.c_dieAndRespawn.playerRevive.Subscribe(OnPlayerRevive);

			InitAnimations();
		}

		/// <summary>
		/// Builds every reusable action once; it relies on the circles and shape created in Init.
		/// </summary>
		public void InitAnimations(){
			float concentricAnimationTime = 0.26f;
			float winningAnimationTime = 0.8f;

			#region animation concentric
			m_concentricCircle = new ActionParallelList();
			m_concentricCircle.Add(new ActivateGameObject(m_effectCircle.gameObject, true));
			// The pulse scales from 1 to 1.5 over 0.26 s, fades over 0.234 s, and is switched off
			// at 0.26 s.
			m_concentricCircle.Add(new ScaleInterpolation(m_effectCircle.transform, Vector3.one, 1.5f*Vector3.one, concentricAnimationTime, Ease.OutCubic));
			m_concentricCircle.Add(new ColorAlphaMaterialInterpolation(m_effectCircle.GetComponent<Renderer>().material, 1f, 0f, concentricAnimationTime*0.9f, Ease.Linear));
			m_concentricCircle.Add(new DelayedAction(new ActivateGameObject(m_effectCircle.gameObject, false), concentricAnimationTime));
			#endregion

			#region animation winning

			ActionParallelList animationConcentricTimer = new ActionParallelList();
			animationConcentricTimer.Add(new ActivateGameObject(m_timerCircle.gameObject, true));
			animationConcentricTimer.Add(new ColorAlphaMaterialInterpolation(m_timerCircle.GetComponent<Renderer>().material, 0f, 1f, 0f, Ease.Linear));
			// Grows the timer circle from zero radii to its band from 0.840 to 0.896.
			animationConcentricTimer.Add(new Circle.ExpandCircleAction (m_timerCircle, 0f, 0f, timerRadious - timerThickness*0.5f, timerRadious + timerThickness*0.5f, 0.3f, 0.5f, 0.15f, Ease.InOutSin));

			m_showAwesome = new ActionParallelList();
			m_showAwesome.Add(new SoundLibrary.CallPlaySoundAction(SoundLibrary.EffectList.AwesomeEffectGain));
			m_showAwesome.Add(new AwesomeGainAnimation(this));
			// With the defaults, the pulse starts after 0.2 + 0.8 = 1.0 s and the timer after 0.8
			// s.
			m_showAwesome.Add(new DelayedAction(m_concentricCircle, l_time*0.2f + winningAnimationTime));
			m_showAwesome.Add(new DelayedAction(animationConcentricTimer, winningAnimationTime));

			m_hideAwesome = new AwesomeLossAnimation(this);
			#endregion

			float timeDisappear = 0.2f;
			m_disappearInterplation = new FloatInterpolation(0f, 1f, timeDisappear, Ease.OutCirc);

			m_quickDissapearAction = new ActionParallelList();

			// Both quick-disappear parts are created with zero values; QuickHide re-Sets them from
			// the current radii before each run.
			m_quickDissapearTimerAction = new Circle.ExpandCircleAction(m_timerCircle, 0f, 0f, 0f, 0f, 0f, 0f, 0f, Ease.Linear);

			m_quickDissapearCircleAction = new Circle.ExpandCircleAction(this, 0f, 0f, 0f, 0f, 0f, 0f, 0f, Ease.Linear);

			m_quickDissapearAction.Add(m_quickDissapearTimerAction);
			// The ring collapse starts 0.05 s after the timer collapse.
			m_quickDissapearAction.Add(new DelayedAction(m_quickDissapearCircleAction, 0.05f));

			m_quickAppearAction = new ActionParallelList();
			// Re-Set in Update's QuickShowing branch with the elapsed fraction of the time limit.
			m_quickApearFillTimerAction = new Circle.FillCircleActionCCW(m_timerCircle, 0.16f, 0f, 0f);
			m_quickApearCircleAction = new Circle.ExpandCircleAction(this, 0f, 0f, 0f, 0f, 0f, 0f, 0f, Ease.Linear);
			float quickApearDelay = 0.12f;
			m_quickAppearAction.Add(m_quickApearCircleAction);
			m_quickAppearAction.Add(new DelayedAction(m_quickApearFillTimerAction, quickApearDelay));
			// This is the same timer action instance that m_showAwesome uses.
			m_quickAppearAction.Add(new DelayedAction(animationConcentricTimer, quickApearDelay));

			LemonObject.ColorAlphaObjectInterpolation scenarioShapeAnimation = new LemonObject.ColorAlphaObjectInterpolation(m_scenarioToCircle, 0f, 0.4f, Ease.OutCirc);
			scenarioShapeAnimation.useCurrentValueAsStart = true;

			m_fadeOutAnimation = new ActionParallelList();

			m_fadeOutAnimation.name = "fadeout awesome effect";

			// The rewind factor is -0.4, twice timeDisappear, negated.
			m_unshow = new RewindAction(m_showAwesome, -timeDisappear*2f);
			m_unshow.name = "unshowRangeAttackShow";
		}

		/// <summary>
		/// Only Active or Showing quick-hide on death; other states are left as they are.
		/// </summary>
		public void OnPlayerDead(){
			if(m_state == State.Active || m_state == State.Showing){
				SetState(State.QuickHidding);
			}
		}

		/// <summary>
		/// Resumes only an effect that death had quick-hidden.
		/// </summary>
		public void OnPlayerRevive(lemon.Event caller){
			if(m_state == State.QuickHidding){
				SetState(State.QuickShowing);
			}
		}

		/// <summary>
		/// Mode One shows with the full animation if the owner is alive, or quick-hides otherwise;
		/// Multiple always quick-shows. The counters and circles are then reset whatever state was
		/// chosen.
		/// </summary>
		public void Use(){			
			if(mode == Mode.One){
				if(m_owner.IsAlive()){
					SetState(State.Showing);
				}else{
					SetState(State.QuickHidding);
				}
			}else{
				SetState(State.QuickShowing);
			}

			m_totalTime = 0f;
			m_thicknessTimer = 0f;
			m_firedBullets = 0;
			m_timerCircle.outRadius = 0f*2f*Mathf.PI;
			m_timerCircle.inRadius = 0;
			m_timerCircle.space = 0f;
			space = 0f;
			inRadius = 0f;
			outRadius = 0f;

			GetComponent<Renderer>().enabled = true;
			// LateUpdate runs here so the zeroed geometry is applied at once rather than waiting
			// for the next frame.
			LateUpdate();
			m_effectCircle.outRadius = 1.28f;
			m_effectCircle.inRadius = 1.2f;
			m_effectCircle.space = 0f;

			// Set after SetState, so Update's Showing or QuickShowing branch starts the animation
			// on the next frame.
			m_showWhenItWillBePossible = true;
			m_hideWhenItWillBePossible = false;
		}

		/// <summary>
		/// Does not change state itself: Active turns the request into Hidding or QuickHidding, and
		/// QuickHidding then moves to Deactive.
		/// </summary>
		public void Finish(){
			if(m_state != State.Deactive && m_state != State.Deactivating){
				m_hideWhenItWillBePossible = true;
				m_deactivateAfterHide = true;
			}
		}
		public void Deactivate(){
			SetState(State.Deactive);
		}

		/// <summary>
		/// Requests for the current state are ignored. Every branch ends by storing the new state,
		/// except Deactive when it has an action to wait for or is left from Deactivating.
		/// </summary>
		private void SetState(State state){
			if(state == m_state) return;

			switch(state){
			case State.Showing:
				gameObject.SetActive(true);
				// The timer ring is hidden in Infinite mode.
				m_timerCircle.GetComponent<Renderer>().enabled = timeMode != TimeMode.Infinite;
				break;
			case State.Active:
				gameObject.SetActive(true);
				break;
			case State.Hidding:
				m_hideWhenItWillBePossible = false;
				// Update's Hidding branch waits for this animation and then deactivates.
				m_hideAwesome.Execute();
				break;
			case State.QuickShowing:
				m_timerCircle.GetComponent<Renderer>().enabled = timeMode != TimeMode.Infinite;
				m_showWhenItWillBePossible = true;
				break;
			case State.QuickHidding:
				QuickHide();
				break;
			case State.Deactivating:
				break;
			case State.Deactive:
				// Requests are ignored while Deactivating; Update reaches Deactive by first
				// setting m_state to Hidding.
				if(m_state == State.Deactivating){
					return;
				}

				m_deactivatingAction = null;
				m_showWhenItWillBePossible = false;
				m_hideWhenItWillBePossible = false;
				m_deactivateAfterHide = false;
				m_quickHideAfterHide = true;

				// The action to wait on depends on the state being left.
				switch(m_state){
				case State.Active:
					QuickHide();
					m_deactivatingAction = m_quickDissapearAction;

					m_fadeOutAnimation.Execute();
					break;
				case State.Showing:
					bool concentricShapeIsActive = false;
					// Read before the show is stopped and rewound; if the pulse was running, it is
					// executed again.
					concentricShapeIsActive = m_concentricCircle.isActive;

					m_deactivatingAction = new RewindAction(m_showAwesome, -2.0f);
					m_deactivatingAction.name = "unshow range attack";
					m_showAwesome.Stop();
					m_deactivatingAction.Execute();

					if(concentricShapeIsActive)
						m_concentricCircle.Execute();
					break;
				// No action is set here, so leaving Hidding goes straight to Deactive.
				case State.Hidding:
					m_fadeOutAnimation.Execute();
					break;
				case State.QuickShowing:
					m_deactivatingAction = new RewindAction(m_quickAppearAction, -0.4f);
					m_deactivatingAction.Execute();
					m_quickAppearAction.Stop();
					break;
				case State.QuickHidding:
					m_deactivatingAction = m_quickDissapearAction;
					break;
				}

				// With an action, the state becomes Deactivating and Deactive waits; without one,
				// break stores Deactive at once.
				if(m_deactivatingAction != null){
					SetState(State.Deactivating);
				} else {
					break;
				}
				return;
			}
			m_state = state;
		}

		/// <summary>
		/// The timer band moves outward by 0.04 and the ring by 0.3, each starting from its current
		/// radii.
		/// </summary>
		void QuickHide(){
			float circleDelta = 0.04f;
			float zoomOut = 0.3f;

			m_quickDissapearTimerAction.Set(m_timerCircle.inRadius, m_timerCircle.outRadius, m_timerCircle.outRadius + circleDelta, m_timerCircle.outRadius + circleDelta, 0.5f, 0.3f, 0.1f, Ease.OutQuad);
			m_quickDissapearCircleAction.Set(inRadius, outRadius, outRadius + zoomOut, outRadius + zoomOut, 0.6f, 0.8f, 0f, Ease.OutQuad);
			m_quickDissapearAction.Execute();
		}

		void Update () {
			float minMagnitude = 0.05f;
			switch(m_state){
			case State.Active:
				if(timeMode == TimeMode.Fixed)
					m_totalTime += Time.deltaTime;

				// The pulse is thickness*1.2 plus a sine term; at timer 0 it is 0.18, so outRadius
				// is 1 + 0.09 = 1.09.
				float currentThickness = thickness*1.2f + Mathf.Sin(m_thicknessTimer*thicknessSpeed)*thicknessRange;

				outRadius = radius + currentThickness*0.5f;

				m_thicknessTimer += Time.deltaTime;

				// The ring gap faces the last aim: an aim of (1, 0) gives π/2 − 0.1 ≈ 1.471.
				angleOffset = (Mathf.Atan2(-m_lastDirection.y, m_lastDirection.x) + Mathf.PI*0.5f) - 0.1f;
				if(m_disappearInterplation.IsActive())
					angleOffset *= m_disappearInterplation.val;
				
				float factorShotTime = 0.1f;
				// Between bursts the fill follows the cooldown (cdTimer = cooldown gives 0, and 0
				// gives 1) and overrides the gap angle. Mid-burst it shows the shots left: 2 of 5
				// fired gives 0.6, so space is 0.8π.
				if(m_firedBullets == 0 || m_firedBullets >= numBullets){
					factorShotTime = Easings.InterpolateEase(Ease.Linear, 1f - Mathf.Max(0f, m_cdTimer/cooldown));
					angleOffset = (1f - factorShotTime)*2*Mathf.PI;
				}else{
					factorShotTime = 1 - 1f*m_firedBullets/numBullets;
				}

				space = (1f - factorShotTime)*2f*Mathf.PI;

				m_timerCircle.space = m_totalTime/timeLimit*2.0f*Mathf.PI;

				if(m_hideWhenItWillBePossible){
					if(mode == Mode.One){
						SetState(State.Hidding);
					}else{
						SetState(State.QuickHidding);
					}
				}

				// SetAwesomePlayer(-1) and YouSucker end the effect, and the return skips
				// LateUpdate and the counter-rotation for this frame.
				if(m_totalTime >= timeLimit){
					Game.playerManager.SetAwesomePlayer(-1);
					m_owner.YouSucker();
					return;
				}else if(!m_frozen){
					m_cdTimer -= Time.deltaTime;

					Vector3 aimingDirection = m_playerController.GetAiming(this);
					Vector3 finalAimingDirection = aimingDirection;

					// Near-zero aims keep the previous direction.
					if(finalAimingDirection.sqrMagnitude > 0.0000001f){
						m_lastDirection = finalAimingDirection;
					}

					bool isTryingToShoot = false; 
					// Firing needs a squared aim of at least 0.1, a magnitude of about 0.32, and
					// shots left in the burst.
					if(m_firedBullets < numBullets && aimingDirection.sqrMagnitude > 0.1f){
						isTryingToShoot = true;
						if(m_cdTimer <= 0f){
							TriggerAttack(m_lastDirection.normalized);
							m_firedBullets++;

							if(m_firedBullets >= numBullets){
								m_cdTimer = cooldown;
							}else{
								m_cdTimer = cooldownBullet;
							}
						}
					}

					// Releasing the stick below a squared magnitude of 0.05 ends the burst: 3 of 5
					// fired gives the full cooldown, while a finished burst keeps its cooldown.
					if(!isTryingToShoot && m_firedBullets > 0 && aimingDirection.sqrMagnitude < minMagnitude){
						if(m_firedBullets < numBullets)
							m_cdTimer = cooldown;
						m_firedBullets = 0;
					}
				}

				break;
			case State.Showing:
				// Waits for the owner to be alive before starting the show.
				if(m_showWhenItWillBePossible){
					if(m_owner.IsAlive()){
						m_showWhenItWillBePossible = false;
						m_showAwesome.Execute();
					}
				}else if(!m_showAwesome.IsActive()){
					SetState(State.Active);
				}
				break;
			case State.Hidding:
				if(!m_hideAwesome.IsActive()){
					SetState(State.Deactive);
				}
				break;
			case State.QuickShowing:
				if(m_owner.IsAlive()){
					if(m_showWhenItWillBePossible){
						m_showWhenItWillBePossible = false;

						// The timer ring is filled completely, then the fill action runs it back
						// to the elapsed fraction over 0.4 s.
						space = 0f;
						m_timerCircle.space = 2f*Mathf.PI;
						m_timerCircle.inRadius = timerRadious - timerThickness*0.5f;
						m_timerCircle.outRadius = timerRadious + timerThickness*0.5f;

						m_quickApearFillTimerAction.Set(0.4f, 2f*Mathf.PI, m_totalTime/timeLimit*2.0f*Mathf.PI);

						currentThickness = thickness*1.2f + Mathf.Sin(m_thicknessTimer*thicknessSpeed)*thicknessRange;
						float s = radius - thickness*0.5f;
						float e = radius + currentThickness*0.5f;
						// The ring expands from the inner band edge to the current pulsing outer
						// radius.
						m_quickApearCircleAction.Set(s, s, s, e, 0.6f, 1f, 0f, Ease.OutQuartic);
						m_quickAppearAction.Execute();
					}else if(!m_quickAppearAction.IsActive()){
						SetState(State.Active);
					}
				}else{
					// If the owner dies mid-appear, the appear is stopped and the effect
					// quick-hides.
					m_quickAppearAction.Stop();
					SetState(State.QuickHidding);
				}
				break;
			case State.QuickHidding:
				// In Fixed mode, time keeps running while the owner is dead, so dying does not extend the effect.
				if(timeMode == TimeMode.Fixed)
					m_totalTime += Time.deltaTime;

				// Leaves QuickHidding only after Finish has been requested and the disappear has
				// ended.
				if(!m_quickDissapearAction.IsActive() && m_deactivateAfterHide){
					SetState(State.Deactive);
				}
				break;
			case State.Deactivating:
				// The first completion runs one QuickHide and waits again; the second completion
				// switches to Hidding so that SetState(Deactive) is not ignored.
				if(!m_deactivatingAction.IsActive()){
					if(m_quickHideAfterHide){
						QuickHide();
						m_deactivatingAction = m_quickDissapearAction;
						m_quickHideAfterHide = false; 
					}else{
						m_state = State.Hidding;
						SetState(State.Deactive);
					}
				}
				break;
			case State.Deactive:
				break;
			}

			LateUpdate();
			// Cancels the owner's rotation so the ring's angles stay fixed relative to the world.
			transform.localRotation = Quaternion.Inverse(m_owner.transform.rotation);
		}

		public void TriggerAttack(Vector3 direction){
			Bullet bullet = InstancePoolManager<Bullet>.Get().GetInstance();
			// Spawns just outside the ring at radius*lossyScale.x + 0.05, nudged 0.01 forward on
			// z.
			bullet.transform.position = m_owner.transform.position + direction.normalized*(radius*transform.lossyScale.x + 0.05f) + Vector3.forward*0.01f;
			bullet.GetComponent<Renderer>().material.color = StyleManager.Get().GetSpecialColor();
			bullet.Init(m_owner, direction);
			m_totalBulletsFired += 1f;
			m_owner.playerManager.gameManagersSet.soundEffectPlayer.PlaySound(SoundLibrary.EffectList.ShootBullet, bullet.transform.position);
			float bulletForce = 300f;
			Rigidbody rb = m_owner.GetComponent<Rigidbody>(); //Force relative to the player
			// The recoil is a velocity change of 300/750 = 0.4 opposite to the shot.
			rb.AddForce(-direction*(bulletForce/750f), ForceMode.VelocityChange);
			new ShakeCameraAction(0.04f, 5f, 0.02f).Execute();
		}

		/// <summary>
		/// Freezing stops the cooldown, aiming and firing in Active; the time limit and animations
		/// keep running.
		/// </summary>
		public void Freeze(){
			m_frozen = true;
		}
		public void UnFreeze(){
			m_frozen = false;
		}

		public void Restart(){
			m_cdTimer = 0f;
			m_firedBullets = 0;
			m_totalBulletsFired = 0f;
            m_timerCircle.space = 0f;
            m_timerCircle.inRadius = 0f;
            m_timerCircle.outRadius = 0f;
			inRadius = 0f;
			outRadius = 0f;
			m_scenarioToCircle.gameObject.SetActive(false);
		}

		/// <summary>
		/// Returns the shared interpolation; while it is active, Update scales angleOffset by its
		/// value.
		/// </summary>
		public Action Disappear(){
			return m_disappearInterplation;
		}

		/// <summary>
		/// Needs the child circles and the shape from Init, which is why Init calls this only after
		/// creating them.
		/// </summary>
		public override void SetColor (Color color)
		{
			base.SetColor (color);
			GetComponent<Renderer>().material.color = color;
			m_effectCircle.GetComponent<Renderer>().material.color = color;
			m_timerCircle.GetComponent<Renderer>().material.color = color;
			m_scenarioToCircle.color = color;
		}
	}
}
