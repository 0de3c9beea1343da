/*
 * Owns the shockwave and pulse visuals spawned from a player: a filled circle, a border ring, a
 * rounded outline quad and a ring of sub-circles. Init detaches the circles and quad from the
 * player, hides these pieces and prebuilds a fight wave, a match-end wave and two outline pulses.
 * The getters return those shared instances. Each built action has a delegate step that moves the
 * pieces to the owner's current position and colors them. It then runs its animations in parallel
 * and ends by deactivating what it showed. Wave and explosion actions also run a PushAwayPlayers
 * step three times, and the match-end wave adds the scenario area's impact action.
 */
using UnityEngine;
using System.Collections.Generic;
using lemon;
using lemon.flat;

namespace flatHeroes {
public class PlayerPulseEffects:LemonObject {

	PlayerStats m_owner;

	public Circle c_circle;
	public Circle c_borderCircle;
	public RoundedQuad c_roundedQuad;

	/// <summary>
	/// Durations in seconds of the fight wave and the match-end wave.
	/// </summary>
	float timeFight = 0.4f;
	float timeMatchEnd = 0.8f;

	/// <summary>
	/// initialAlpha is the starting alpha of the faint piece: the filled circle in waves, the
	/// border ring in explosions. borderRadius is the ring's thickness.
	/// </summary>
	float initialAlpha = 0.2f;
	float borderRadius = 0.08f;

	/// <summary>
	/// Final wave radius before scaling by PlayerStats.defaultScale. The same radius, scaled, is
	/// passed to PushAwayPlayers.
	/// </summary>
	float waveSizeFight = 3.5f;
	float waveSizeMatchEnd = 10f;

	CircleOfCircles m_circleOfCircles;

	ActionList m_pulseWaveFight;
	ActionList m_pulseWaveEndMatch;
	ExecuteAction m_waveFightExecuteAction;
	ExecuteAction m_waveEndMatchExecuteAction;

	ActionList m_pulseActionSubtle;
	ActionList m_pulseAction;
	ExecuteAction m_pulseExecuteActionSubtle;
	ExecuteAction m_pulseExecuteAction;

	public void Init( PlayerStats player ){
		m_owner = player;
		name = "Expansion Wave";
		c_circle.numSegments = 128;
		// Zero radius means nothing is drawn until an expand action grows the circle.
		c_circle.outRadius = 0f;
		c_circle.inRadius = 0f;
		c_circle.Init ();
		c_circle.GetComponent<Renderer>().material.shader = ShaderUtils.transparentDiffuse;
		// Unparenting means the circle stays where the wave began rather than moving with the
		// player. The Prepare methods place it at the start of every run.
		c_circle.transform.SetParentAndReset (null);
		c_circle.gameObject.SetActive (false);
		c_circle.transform.localScale = Vector3.one * PlayerStats.defaultScale;

		c_borderCircle.numSegments = 128;
		c_borderCircle.outRadius = borderRadius;
		c_borderCircle.inRadius = 0f;
		c_borderCircle.Init ();
		c_borderCircle.GetComponent<Renderer>().material.shader = ShaderUtils.transparentDiffuse;
		c_borderCircle.transform.SetParentAndReset (null);
		c_borderCircle.gameObject.SetActive (false);
		c_borderCircle.transform.localScale = Vector3.one * PlayerStats.defaultScale;

		//innerRoundQuad
		float outSize = 1f;
		float inSize = outSize * 0.96f;
		c_roundedQuad.outWidth = outSize;
		c_roundedQuad.outHeight = outSize;
		c_roundedQuad.inWidth = inSize;
		c_roundedQuad.inHeight = inSize;
		c_roundedQuad.outCornerRadius = StyleManager.Get().playerRoundness;
		c_roundedQuad.MakeInsideRadiusRelativeToOutside ();
		c_roundedQuad.Init ();
		c_roundedQuad.GetComponent<Renderer>().material.shader = ShaderUtils.transparentDiffuse;
		c_roundedQuad.transform.SetParentAndReset (null);
		c_roundedQuad.gameObject.SetActive (false);
		c_roundedQuad.transform.localScale = Vector3.one * PlayerStats.defaultScale;

		//Circle of circles
		m_circleOfCircles = CircleOfCircles.GenerateGameObject ();
		m_circleOfCircles.outRadius = 0f;
		// Evaluates to an inner radius of 0.
		m_circleOfCircles.inRadius = 0*0.5f;
		m_circleOfCircles.minSubCircleSize = Mathf.PI * 0.4f;
		m_circleOfCircles.maxSubCircleSize = Mathf.PI * 0.8f;
		m_circleOfCircles.numSegmentsPerSubCircle = 32;
		m_circleOfCircles.numSubCircles = 3;
		m_circleOfCircles.Init ();
		m_circleOfCircles.gameObject.SetActive(false); 
		m_circleOfCircles.transform.localScale = Vector3.one * PlayerStats.defaultScale;

		// Fight wave: 0.4 s up to radius 3.5. Match-end wave: 0.8 s up to radius 10, plus the
		// scenario impact.
		m_pulseWaveFight = GenerateWaveAction( timeFight, waveSizeFight, false );
		m_waveFightExecuteAction = new ExecuteAction (m_pulseWaveFight);
		m_pulseWaveEndMatch = GenerateWaveAction( timeMatchEnd, waveSizeMatchEnd, true );
		m_waveEndMatchExecuteAction = new ExecuteAction (m_pulseWaveEndMatch);


		c_roundedQuad.Init();
		c_roundedQuad.GetComponent<Renderer>().material.shader = ShaderUtils.transparentDiffuse;


		// Subtle pulse is 0.54 s, 4% thick and grows to 1.6x. The strong pulse is 0.4 s, 12% thick
		// and grows to 2x.
		m_pulseActionSubtle = GeneratePulseAction (0.54f, 0.04f, 1.6f);
		m_pulseExecuteActionSubtle = new ExecuteAction(m_pulseActionSubtle);
		m_pulseAction = GeneratePulseAction (0.4f, 0.12f, 2f);
		m_pulseExecuteAction = new ExecuteAction(m_pulseAction);


		// The root stays off until a prepare step enables it. Every built action switches it back
		// off at the end.
		gameObject.SetActive (false);
	}

	ActionList GenerateWaveAction( float time, float waveSize, bool scenarioReact ){

		// A single PushAwayPlayers instance, with its reach set to waveSize times defaultScale.
		// The same instance is added three times below, at 0, 0.1 and 0.2 s.
		PushAwayPlayers pushAway = new PushAwayPlayers( PlayerManager.main, m_owner, 15f, waveSize * PlayerStats.defaultScale );

		ActionParallelList waveAction = new ActionParallelList ();
		// Positions and colors the circle and ring at the owner's location when the wave starts.
		waveAction.Add (new DelegateAction(PrepareWaveAction));

		// The filled circle grows from radius 0 to waveSize over the wave time with Explosion
		// easing.
		waveAction.Add (
			new Circle.ExpandCircleAction( c_circle,
				0f, 0f,
				waveSize , waveSize,
				time, 1f, 0.03f, Ease.Explosion
		));

		// The ring goes from inner 0 / outer borderRadius to inner waveSize - borderRadius / outer
		// waveSize, so it keeps its thickness. For the fight wave it ends at 3.42 to 3.5.
		waveAction.Add (
			new Circle.ExpandCircleAction( c_borderCircle,
				0f, borderRadius,
				waveSize - borderRadius , waveSize,
				time, 1f, 0f, Ease.Explosion
		));
		// The ring fades to alpha 0 over 14% of the time after a 22% delay. For the 0.4 s fight
		// wave that is from 0.088 s to 0.144 s.
		waveAction.AddWithDelay (new ColorAlphaObjectInterpolation (c_borderCircle, 0f, time*0.14f, Ease.OutQuad), time*0.22f);


		waveAction.Add (pushAway);
		waveAction.AddWithDelay (pushAway, 0.1f);
		waveAction.AddWithDelay (pushAway, 0.2f);

		// Paired with the FinishMinTimeAction on the same circle, which is queued 0.15 s later.
		waveAction.Add (new SetMinTimeAction (c_circle, 0.5f));

		if (scenarioReact) {
			// Starts at 8% of the wave time, which is 0.064 s for the 0.8 s match-end wave. The
			// impact action is fetched while Init runs, so Game and its scenario area must already
			// exist then.
			waveAction.AddWithDelay (Game.Get ().GetScenarioArea ().GetImpactAction (), time * 0.08f);
		}

		waveAction.AddWithDelay (new FinishMinTimeAction (c_circle), 0.15f);

		// Hides the root, circle and ring once the parallel wave part completes.
		ActionList action = new ActionList ();
		action.Add (waveAction);
		action.Add (new ActivateGameObject (gameObject, false));
		action.Add (new ActivateGameObject (c_circle.gameObject, false));
		action.Add (new ActivateGameObject (c_borderCircle.gameObject, false));

		return action;
	}

	ActionList GeneratePulseAction( float time, float thickness, float pulseSizeFactor ){
		//innerRoundQuad
		float outScale = 1f;
		// For example, thickness 0.04 puts the inner edge at 0.96 of the starting size.
		float inScale = 1f -  thickness;
		float pulseScale = 1f * pulseSizeFactor;
		RoundedQuad.SizeInterpolation pulseAnim = c_roundedQuad.GenerateResizeInterpolation (
			inScale, inScale,
			outScale, outScale,
			pulseScale, pulseScale, pulseScale, pulseScale,
			time, 0f, Ease.OutQuad );
		pulseAnim.inCornersReference = RoundedQuad.SizeInterpolation.RadiusReference.OutWidth;
		pulseAnim.preserveCornerRadius = true;

		ActionParallelList growthAnim = new ActionParallelList();
		growthAnim.Add (pulseAnim);
		growthAnim.Add (new ColorAlphaObjectInterpolation (c_roundedQuad, 0f, time * 0.6f, Ease.InCubic));

		ActionList action = new ActionList ();

		action.Add (new DelegateAction (PreparePulseAction));
		action.Add (growthAnim);
		// gameObject.gameObject is the same object as gameObject.
		action.Add (new ActivateGameObject (gameObject.gameObject, false));
		action.Add (new ActivateGameObject (c_roundedQuad.gameObject, false));

		return action;
	}

	/// <summary>
	/// The ring grows to waveSize over the full time, and the filled circle grows to 3.5 times that
	/// in 40% of the time. With time 1 and size 2, the circle reaches 7 in 0.4 s. The
	/// circle-of-circles effect runs alongside both.
	/// </summary>
	ActionList GenerateExplosionAction( float time, float waveSize ){

		ActionParallelList explodeAnim = new ActionParallelList();

		PushAwayPlayers pushAway = new PushAwayPlayers( PlayerManager.main, m_owner, 15f, waveSize * PlayerStats.defaultScale );


		explodeAnim.Add (new DelegateAction( PrepareExplodeAnimation ));
		explodeAnim.Add (
			new Circle.ExpandCircleAction( c_borderCircle,
				0f, 0f,
				waveSize , waveSize,
				time, 1f, 0.02f, Ease.Explosion
		));
		explodeAnim.Add (
			new Circle.ExpandCircleAction( c_circle,
				0f, 0f,
				waveSize * 3.5f , waveSize * 3.5f,
				time * 0.4f, 1f, 0.008f, Ease.Explosion
		));

		explodeAnim.Add (m_circleOfCircles.GenerateExplosionEffect( time, waveSize ));

		explodeAnim.Add (pushAway);
		explodeAnim.AddWithDelay (pushAway, 0.1f);
		explodeAnim.AddWithDelay (pushAway, 0.2f);

		ActionList action = new ActionList ();

		action.Add (new DelegateAction (PreparePulseAction));
		action.Add (explodeAnim);
		action.Add (new ActivateGameObject (gameObject.gameObject, false));
		action.Add (new ActivateGameObject (c_circle.gameObject, false));
		action.Add (new ActivateGameObject (c_borderCircle.gameObject, false));

		return action;
	}

	void PrepareExplodeAnimation(){
		Vector3 pos = m_owner.transform.position;
		// In explosions the faint piece is the border ring and the filled circle is opaque, the
		// reverse of PrepareWaveAction.
		c_borderCircle.color = new Color ( StyleManager.currentPalette.special.r, StyleManager.currentPalette.special.g, StyleManager.currentPalette.special.b, initialAlpha );
		c_circle.color = StyleManager.currentPalette.special;
		m_circleOfCircles.color = StyleManager.currentPalette.special;
		c_circle.transform.position = pos;
		c_borderCircle.transform.position = pos;
		m_circleOfCircles.transform.position = pos;
		gameObject.SetActive (true);
		c_circle.gameObject.SetActive (true);
		c_borderCircle.gameObject.SetActive (true);
		m_circleOfCircles.gameObject.SetActive (true);
	}

	void PreparePulseAction(){
		// The quad is detached from the player, so it is moved to the owner's position at each
		// pulse start and does not follow afterwards.
		c_roundedQuad.transform.position = m_owner.transform.position;
		c_roundedQuad.color = m_owner.GetColor ();
		c_roundedQuad.gameObject.SetActive (true);
		gameObject.SetActive (true);
	}

	void PrepareWaveAction(){
		Vector3 pos = m_owner.transform.position;
		// Filled circle uses the palette's special color at alpha 0.2, while the ring uses the
		// opaque special color.
		c_circle.color = new Color ( StyleManager.currentPalette.special.r, StyleManager.currentPalette.special.g, StyleManager.currentPalette.special.b, initialAlpha );
		c_circle.transform.position = pos;
		gameObject.SetActive (true);
		c_circle.gameObject.SetActive (true);
		c_borderCircle.color = StyleManager.currentPalette.special;
		c_borderCircle.transform.position = pos;
		c_borderCircle.gameObject.SetActive (true);
	}

	public Action WaveFightAction(){
		return m_pulseWaveFight;
	}

	public Action WaveMatchEndAction(){
		return m_pulseWaveEndMatch;
	}

	public Action WaveFightExecuteAction(){
		return m_waveFightExecuteAction;
	}

	public Action WaveMatchEndExecuteAction(){
		return m_waveEndMatchExecuteAction;
	}

	public Action PulseAction(){
		return m_pulseAction;
	}

	public Action PulseExecuteAction(){
		return m_pulseExecuteAction;
	}

	public Action PulseSubtleExecuteAction(){
		return m_pulseExecuteActionSubtle;
	}

	/// <summary>
	/// Fills itself on every start with one entry per currently active player. Each entry chooses,
	/// based on that player's reconstructing state, between a dummy action and the player's strong
	/// pulse delayed by 0.276 s.
	/// </summary>
	public class PulseActivePlayersAction : ActionParallelList {

		protected override void OnStart ()
		{
			// Clearing first drops the previous run's entries, so the list matches the active
			// players at this moment.
			Clear ();
			List<PlayerStats> players = PlayerManager.main.activePlayers;
			for ( int i=0; i < players.Count; i++ ){
				Action pulseAction = players[i].c_playerPulseEffects.PulseExecuteAction ();
				Action delayedPulse = new DelayedAction (pulseAction, 0.276f);
				Add (new DieAndRespawn.IsReconstructingConditionalAction (
						players [i].c_dieAndRespawn,
						Action.dummy,
						delayedPulse
					)
				);
			}
			// Runs after the list is filled, so the freshly added children are the ones that
			// start.
			base.OnStart ();
		}
	}

}

} //end namespace
