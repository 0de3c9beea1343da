/*
 * Owns the fixed set of nine modifiers, picks which one appears next, and drives the ring-shaped
 * countdown that shows the active modifier's remaining time. Init creates the modifiers, parents
 * their icon nodes to the countdown circle, and builds the start-then-main countdown list. Trigger
 * activates one modifier and starts the countdown. Update forwards per-frame calls to every
 * modifier, copies the running interpolation into the circle's space, and clears currentModifier
 * once it reports inactive. The next modifier is drawn from a shuffled weighted list, filtered by
 * player count.
 */
using UnityEngine;
using System.Collections.Generic;
using lemon;

namespace flatHeroes
{
	public class ModifierManager : MonoBehaviour
	{
		Modifier[] m_modifiers;
		static ModifierManager ms_instance;

		Circle m_circleCountDown;
		ActionList m_countDownAction;
		FloatInterpolation m_currentStartCountDownAction;
		FloatInterpolation m_currentCountDownAction;
		public float startCountDownTime = 0.7f;

		bool m_countDownActive;
		bool m_startCountDownActive;

		List<ModifierType> m_modifierAppearList;

		public Modifier currentModifier {get;private set;}
		public bool pin {get;private set;}

		public static ModifierManager Get()
		{
			return ms_instance;
		}

		void Awake()
		{
			ms_instance = this;
		}

		public void Init()
		{
			// The array index equals the ModifierType value, which Trigger, GetModifierTime and
			// GetNextModifier rely on when casting.
			m_modifiers = new Modifier[9];
			m_modifiers[0] = new ModifierRotateContinuous();
			m_modifiers[1] = new ModifierIncreaseSpeed();
			m_modifiers[2] = new ModifierSlowMo();
			m_modifiers[3] = new ModifierSwitchGravity();
			m_modifiers[4] = new ModifierNoGravity();
			m_modifiers[5] = new ModifierExtremeBouncing();
			m_modifiers[6] = new ModifierPeace();
			m_modifiers[7] = new ModifierFreeze();
			m_modifiers[8] = new ModifierChangeOthersColour();

			Circle circlePrefab = Resources.Load("circle", typeof(Circle)) as Circle;
			m_circleCountDown = Circle.Instantiate( circlePrefab );
			m_circleCountDown.outRadius = 2.23f;
			m_circleCountDown.inRadius = 2.2f;

			int resWidth = Screen.currentResolution.width;
			// Uses more ring segments on screens wider than 2000 pixels.
			m_circleCountDown.numSegments = resWidth > 2000 ? 128 : 96;
			// Starts at -2π, the same value the start countdown interpolates from.
			m_circleCountDown.space = -Mathf.PI*2f;
			m_circleCountDown.transform.position = Vector3.forward*0.2f;
			m_circleCountDown.name = "Circle CountDown";
			m_circleCountDown.THISISFUCKINGJOSE = true;
			m_circleCountDown.Init();
			m_circleCountDown.gameObject.SetActive( false );

			foreach( Modifier m in m_modifiers )
			{
				m.Init();

				m.GetIconNode().transform.parent = m_circleCountDown.transform;
			}

			// The start countdown sweeps space from -2π to 0 over 0.7 seconds. The main countdown
			// then sweeps from 0 to 2π, and Trigger replaces its 10-second duration with the real
			// one.
			m_currentStartCountDownAction = new FloatInterpolation( -Mathf.PI*2f, 0f, startCountDownTime, Ease.Linear );
			m_currentCountDownAction = new FloatInterpolation( 0f, Mathf.PI*2f, 10f, Ease.Linear );

			m_countDownAction = new ActionList();
			m_countDownAction.Add( m_currentStartCountDownAction );
			m_countDownAction.Add( m_currentCountDownAction );

			GenerateAppearList();

			OnPaletteChange();
		}


		public void Reset()
		{
			if( currentModifier != null ) {
				currentModifier.Stop();
				// Shortens the main countdown to 0.4 seconds so the ring finishes quickly after
				// the modifier is stopped.
				m_currentCountDownAction.SetTime( 0.4f );
				if( !m_currentCountDownAction.isActive )
					m_currentCountDownAction.Execute();
			}
		}

		public bool IsModifierActive() {
			return currentModifier != null;
		}

		public float RemainingModifierTime() {
			if( currentModifier != null ) {
				if( m_currentCountDownAction.isActive ) {
					// The value moves from 0 to 2π over the countdown time, so the remaining
					// fraction times the duration gives seconds left. For example, a value of π
					// with an 8-second duration leaves 4 seconds.
					return (1f - m_currentCountDownAction.val / (Mathf.PI*2f)) * m_currentCountDownAction.time;
				}
				// With no countdown running, for example when pinned, the full duration is
				// reported.
				return currentModifier.totalTime;
			}
			return 0;
		}

		public void GenerateAppearList()
		{
			if( m_modifierAppearList == null ) {
				// 72 is the capacity if all nine modifiers were Common (9 × 6).
				m_modifierAppearList = new List<ModifierType>(72);
			}

			m_modifierAppearList.Clear();

			for( int i = 0; i < 9; ++i )
			{
				float count = 0;
				switch (m_modifiers[i].probability)
				{
					// Each modifier gets as many entries as its weight. A Common modifier is
					// therefore six times as likely as an Exotic one.
					case Modifier.AppearProbability.Common: 	count = 6f; break;
					case Modifier.AppearProbability.Normal: 	count = 4f; break;
					case Modifier.AppearProbability.Rare:		count = 2f; break;
					case Modifier.AppearProbability.Exotic:		count = 1f; break;
				}

				for( int j = 0; j < count; ++j )
					m_modifierAppearList.Add((ModifierType)i);
			}

			// Shuffles the list in place by swapping each entry with one at a randomly drawn
			// index.
			for( int i = 0, c = m_modifierAppearList.Count; i < c; ++i )
			{
				int randomIndex = UnityEngine.Random.Range( i, c-1 );
                ModifierType tmp = m_modifierAppearList[i];
                m_modifierAppearList[i] = m_modifierAppearList[randomIndex];
                m_modifierAppearList[randomIndex] = tmp;
			}
		}

		public ModifierType GetNextModifier()
		{
			if( m_modifierAppearList.Count == 0 )
				GenerateAppearList();

			// Entries are taken from the end, and the list is rebuilt and reshuffled once it is
			// empty.
			int index = m_modifierAppearList.Count-1;
			ModifierType modifier = m_modifierAppearList[index];
			
			m_modifierAppearList.RemoveAt( index );

			// A drawn type is used only if its index is inside the prefix of modifiers the current
			// player count allows. Otherwise it is discarded and another is drawn.
			if( modifier < (ModifierType)GetNumAvailableModifiers() ) {
				return modifier;
			}

			return GetNextModifier();
		}

		public int GetNumAvailableModifiers() {
			int numPlayers = Game.playerManager.numActivePlayers;
			int num = 0;
			// Counting stops at the first modifier that needs more players than are active, so
			// only an unbroken leading run of the array counts. With 2 active players, index 8
			// (which needs 3) is never counted.
			foreach( Modifier m in m_modifiers ) {
				if( m.GetMinNumPlayers() > numPlayers )
					break;
				num++;
			}
			return num;
		}

		void Update()
		{
			if( m_modifiers == null ) return;

			foreach( Modifier a in m_modifiers )
				a.Update();

			if( m_startCountDownActive ) {
				// Copies the value of whichever interpolation was active on the previous frame
				// into the ring. The flags are refreshed below, after this copy.
				m_circleCountDown.space = m_currentStartCountDownAction.val;
			}else if( m_countDownActive ) {
				m_circleCountDown.space = m_currentCountDownAction.val;
			}

			m_startCountDownActive = m_currentStartCountDownAction.IsActive();
			m_countDownActive = m_currentCountDownAction.IsActive();

			if( currentModifier != null ) {
				if( !currentModifier.IsActive() ) {
					// Once the modifier reports itself finished, the ring is reset and hidden.
					currentModifier = null;
					m_circleCountDown.space = -Mathf.PI*2f;
					m_circleCountDown.gameObject.SetActive( false );
				}
			}
		}

		void LateUpdate()
		{
			if( m_modifiers == null ) return;

			foreach( Modifier a in m_modifiers )
				a.LateUpdate();
		}

		public void Trigger( ModifierType type, PlayerStats triggerer )
		{
			Trigger(type, triggerer, false);
		}

		public void Trigger( ModifierType type, PlayerStats triggerer, bool pin )
		{
			this.pin = pin;
			m_circleCountDown.gameObject.SetActive( true );
			currentModifier = m_modifiers[(int)type];
			currentModifier.Trigger( triggerer, pin );

			float time = currentModifier.totalTime - startCountDownTime;

			if( !pin ) {
				// The start countdown is 0.7 seconds, so the main countdown gets the rest. For
				// example, 26 - 0.7 = 25.3 seconds. Modifiers with 2.5 seconds or less remaining
				// show no countdown.
				if( time > 2.5f ) {
					m_currentCountDownAction.SetTime( time );
					m_countDownAction.Execute();
				}
			}else {
				// A pinned modifier runs only the start sweep, which fills the ring without
				// counting down.
				m_currentStartCountDownAction.Execute();
			}
		}

		public float GetModifierTime( ModifierType type ) {
			return m_modifiers[(int)type].totalTime;
		}

		public Action GetModifierPickUpAction( ModifierType type, PickUp pickUp )
		{
			return m_modifiers[(int)type].PickUpAction( pickUp );
		}

		public void SetIconScale( float scale )
		{
			m_circleCountDown.transform.localScale = Vector3.one * scale;
		}

		public void OnPaletteChange() {
			Color c = new Color();
			c = StyleManager.Get().GetSpecialColor();
			Color b = StyleManager.Get().GetBackgroundColour();
			float a = StyleManager.Get().GetBackgroundInfoAlpha();

			float ia = 1f-a;
			// Blends the special colour over the background by the info alpha. For example, with
			// alpha 0.3 the ring is 30% special colour and 70% background.
			m_circleCountDown.color = c*a + ia*b; 

			foreach( Modifier m in m_modifiers ) {
				m.OnPaletteChange();
			}
		}

	}
}
