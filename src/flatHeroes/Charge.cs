/*
 * Drives a player's charge indicator. While the charge input is held, the indicator fades in and
 * shakes; then, as a charge status rises, it shrinks from scale 3 toward 0.9 and turns toward 90
 * degrees. When the status reaches its goal, a 5.6 second survival window starts with a pulsing
 * core and emitted particles, and when that window runs out FinishedCharging pulls the particles
 * into the player, makes the owner awesome and resets. Init must run before Update, because Update
 * reads the owner's components, the renderer and the actions Init builds. If the owner dies or
 * leaves Player mode, the indicator fades out and any particles evaporate instead.
 */
using UnityEngine;
using lemon;
using lemon.flat;
using System.Collections.Generic;

namespace flatHeroes {
	public class Charge : MonoBehaviour {
		public Shape c_shape;
		public CircleContour circleOut;
		public CircleContour circleIn;
		/// <summary>
		/// Per-second rates used in Update: growSpeed scales charge growth, the two allowCharge
		/// steps fade m_allowToCharge in and out, and decreaseStep drains m_chargeStatus when input
		/// stops (at 50 per second a full status empties in about 0.02 s).
		/// </summary>
		float growSpeed = 8;
		float allowChargeDecreaseStep = 2;
		float allowChargeIncreaseStep = 3;
		float decreaseStep = 50;
		PlayerStats m_owner;
		PlayerInput m_playerInput;
		bool m_frozen;
		bool m_canCharge;
		PlayerController m_playerController;
		PlayerMovement m_playerMovement;
		AttackCircle m_playerAttack;
		RangeAttack m_playerRangeAttack;
		Renderer m_renderer;
		bool m_charging;
		/// <summary>
		/// Status at which the charge counts as complete; the status itself is clamped to 0..1.
		/// </summary>
		float m_chargeGoal = 0.85f;
		float m_chargeStatus;
		float m_rotationZGoal = 90;
		float m_scaleGoal = 0.9f;
		float m_initialRotationZ;
		float m_initialScale;
		/// <summary>
		/// Visibility and readiness in 0..1, copied into the material alpha each frame; the status
		/// only grows once this passes 0.7.
		/// </summary>
		float m_allowToCharge;
		/// <summary>
		/// Seconds for which movement and attack inputs are locked; the lock is renewed on every
		/// charging frame, so it lasts as long as the input is held.
		/// </summary>
		float lockedMovementTime = 0.100f;
		ScenarioBehaviour m_scenarioBehaviour;
		/// <summary>
		/// Horizontal input sampled at the charge press; it caps the drift applied while
		/// m_keepingInput counts down.
		/// </summary>
		float m_horizontalInputBeforeCharging;
		float m_keepingInput;
		AudioSource m_chargeSource;
		/// <summary>
		/// Length of the survival window after the goal is reached; m_survivalTimer is -1 when no
		/// window is running, so the "&gt; 0" checks mean a window is active.
		/// </summary>
		float m_surviveTimeAfterCharging = 5.6f;
		float m_survivalTimer = 0;
		Emitter m_growingParticlesEmitter;
		/// <summary>
		/// m_corePulse loops a scale pop and a wait once per particle interval, m_interruptCharge
		/// shrinks the indicator to zero, and m_evaporate is cleared and refilled by
		/// EvaporateGettingAwesomeParticles.
		/// </summary>
		ActionList m_corePulse;
		ActionParallelList m_interruptCharge;
		ActionParallelList m_evaporate;


		/// <summary>
		/// Wires the indicator to its owner's controller, input, movement and attack components,
		/// then builds the shape contours, particle emitter and actions, and ends with Reset.
		/// </summary>
		public void Init(PlayerStats player) {
			m_owner = player;
			m_frozen = false;
			transform.localPosition = new Vector3(0, 0, -0.01f);

			m_canCharge = false;

			m_playerController = m_owner.c_playerController;
			m_playerController.RegisterInput(this);
			m_playerInput = m_owner.c_playerInput;
			m_playerMovement = m_owner.c_playerMovement;
			m_playerAttack = m_owner.c_attackCircle;
			m_playerRangeAttack = m_owner.c_rangeAttack;
			m_scenarioBehaviour = (ScenarioBehaviour)GameObject.FindObjectOfType(typeof(ScenarioBehaviour));

			m_initialRotationZ = this.transform.rotation.eulerAngles.z;
			m_initialScale = 3f;

			Color c = StyleManager.Get().GetSpecialColor();
			m_renderer = GetComponent<Renderer>();
			m_renderer.material.shader = ShaderUtils.transparentDiffuse;
			m_renderer.material.color = c;

			// Preparing charge contours.
			QuadRoundedCornersContour outContour = new QuadRoundedCornersContour();
			outContour.width = 1.0f;
			outContour.height = outContour.width;
			outContour.cornerRadius = 0.08f;

			QuadRoundedCornersContour inContour = new QuadRoundedCornersContour();
			inContour.width = 0.9f;
			inContour.height = inContour.width;
			// Scales the outer corner radius by the inner/outer size ratio so both rounded quads
			// keep the same proportions.
			inContour.cornerRadius = (outContour.cornerTopLeftRadius * inContour.height) / outContour.width;

			circleOut = new CircleContour();
			circleOut.radious = 0.100f;
			circleOut.transform.Rotate(Vector3.forward * 60);
			circleIn = new CircleContour();
			circleIn.radious = 0;
			circleIn.transform.Rotate(Vector3.forward * 60);

			c_shape.SetOutContours(outContour, circleOut);
			c_shape.SetInContours(inContour, circleIn);

			// Getting awesome particles.
			GameObject emitterGO = new GameObject();
			emitterGO.name = "Emitter";
			// The emitter is parented to the owner, not to this transform, so the indicator's
			// scale and rotation do not carry over to the particles.
			emitterGO.transform.SetParentAndReset(m_owner.transform);
			emitterGO.transform.localPosition = new Vector3(0, 0, 0.018f);
			m_growingParticlesEmitter = emitterGO.AddComponent<Emitter>();
			m_growingParticlesEmitter.attached = false;
			m_growingParticlesEmitter.particlesPerSecond = 1.6f;
			m_growingParticlesEmitter.objectPool = InstancePoolManager<GettingAwesomeParticle>.Get();
			m_growingParticlesEmitter.shape = new QuadEmitter(0.3f, 0.3f);
			m_growingParticlesEmitter.minInitialLocalSize = Vector3.zero;
			m_growingParticlesEmitter.maxInitialLocalSize = Vector3.zero;
			m_growingParticlesEmitter.minScaleVelocity = Vector3.one; // No scaling.
			m_growingParticlesEmitter.maxScaleVelocity = Vector3.one;
			m_growingParticlesEmitter.scaleVelocityDrag = 0;
			m_growingParticlesEmitter.minVelocity = Vector3.up * 0.6f;
			m_growingParticlesEmitter.maxVelocity = Vector3.up * 1f;
			m_growingParticlesEmitter.velocityDrag = 0.6f;

			// Charge pulse. 
			float pulseTime = 0.300f;
			m_corePulse = new ActionList ();
			m_corePulse.Add(new ScaleInterpolationRelative(transform, Vector3.one * 0.32f, pulseTime, Ease.OutBackStrong));
			// The wait fills the rest of one emission interval: 1/1.6 = 0.625 s minus the 0.3 s
			// pulse gives 0.325 s, so the core pulses once per particle.
			m_corePulse.Add(new WaitAction(1f / m_growingParticlesEmitter.particlesPerSecond - pulseTime));
			m_corePulse.SetLooped(true);

			ScaleInterpolation i = new ScaleInterpolation (transform, 0f, 0.4f, Ease.Explosion);
			// Starting from the current scale lets the shrink begin wherever the indicator happens
			// to be.
			i.useCurrentValueAsStart = true;
			m_interruptCharge = new ActionParallelList();
			m_interruptCharge.Add(i); // We interrupt the charge.

			// One time evaporate effect.
			m_evaporate = new ActionParallelList();


			Reset();
		}

		/// <summary>
		/// Returns the indicator to idle: stops and drops the charge sound, clears status,
		/// visibility and the survival timer, restores scale 3 with no rotation, zeroes the shape
		/// blend and stops the core pulse. Vibration is only cleared when the controller index is
		/// above 0, since the gamepad index is one less than it.
		/// </summary>
		void Reset() {
			m_canCharge = false;
			if (m_chargeSource != null)
				m_chargeSource.Stop();
			m_chargeSource = null;

			m_allowToCharge = 0;
			m_chargeStatus = 0;
			m_survivalTimer = -1;
			
			m_renderer.material.color.A(0);
			transform.localScale = new Vector3(m_initialScale, m_initialScale, m_initialScale);
			transform.localRotation = Quaternion.identity;
			m_renderer.enabled = true;

			c_shape.blend = 0f;
			m_corePulse.Stop();

			if (m_owner.GetControllerIndex() > 0)
				GamePad.Vibrate(m_owner.GetControllerIndex() - 1, VibrateRotor.Weak, 0);
		}
		 
		/// <summary>
		/// Each frame runs in fixed order: the dead or non-Player branch, the frozen check, the
		/// survival countdown, input handling, growth or decay of visibility and status, mapping
		/// status to rotation, scale and blend, the goal check, alpha, and finally the limited
		/// horizontal drift.
		/// </summary>
		void Update() {
	        if (m_owner.IsAlive() == false || m_owner.GetMode() != PlayerStats.Mode.Player)
	        {
	            if (m_survivalTimer > 0)
	            {
	                EvaporateGettingAwesomeParticles().Execute();
	                m_survivalTimer = -1;
	            }
	            
	            // Exponential fade at rate 7*2 = 14: each frame removes 14*dt of the current
	            // value, so at 1/60 s a value of 0.5 drops to about 0.383.
	            m_allowToCharge -= 7 * allowChargeDecreaseStep * m_allowToCharge * Time.deltaTime;
	            m_allowToCharge = Mathf.Max(m_allowToCharge, 0);

	            Color c = m_renderer.material.color;
	            m_renderer.material.color = new Color(c.r, c.g, c.b, m_allowToCharge);

				if (m_chargeSource != null && m_chargeSource.isPlaying)
					m_chargeSource.Stop();
				m_chargeSource = null;

				return;
			}
			if (m_frozen)
				return;

			// During the survival window, input and charging are skipped; only the attack stays
			// locked until the timer expires.
			if (m_survivalTimer > 0) {
				m_survivalTimer -= Time.deltaTime;
				// Emission stops 0.2 s before the end, so no fresh particles spawn just before
				// they are gathered.
				if (m_survivalTimer < 0.2f)
					m_growingParticlesEmitter.StopEmitting();

				if (m_survivalTimer <= 0) {
					FinishedCharging();
					m_survivalTimer = -1;
				}
				else
					m_playerInput.LockInput(m_playerAttack, lockedMovementTime);
				
				return;
			}

			if ( GameMode.current.allowsCharge && m_playerController.GetCharge(this) && CanICharge() ) {
				// A charge only arms on a press edge, so an input held through a reset does not
				// start a new charge.
				if (m_playerController.GetChargeDown(this)) {
					if (!m_canCharge)
						m_owner.playerManager.gameManagersSet.soundEffectPlayer.PlaySound(SoundLibrary.EffectList.PrepareCharge, gameObject);
					m_canCharge = true;
					// Only the horizontal part of the movement at press time is kept.
					m_horizontalInputBeforeCharging = m_playerController.GetMovement(this).x;
				}

				if (m_canCharge) {
					// Vibration strength is the square of the status, so it stays faint early and
					// climbs near the goal: a status of 0.5 gives 0.25.
					GamePad.Vibrate(m_owner.GetControllerIndex() - 1, VibrateRotor.Weak, m_chargeStatus * m_chargeStatus);
					m_charging = true;
					m_playerInput.LockInput(m_playerMovement, lockedMovementTime);
					m_playerInput.LockInput(m_playerAttack, lockedMovementTime);
					m_playerInput.LockInput(m_playerRangeAttack, lockedMovementTime);
					m_keepingInput = lockedMovementTime;
				}
			}
			else {
				// Releasing before the goal aborts the charge; the abort sound plays only if the
				// charge sound had started, which happens once visibility passes 0.7.
				if (m_canCharge) { // If we stoped charging before loading, we abort it.
					GamePad.Vibrate(m_owner.GetControllerIndex() - 1, VibrateRotor.Weak, 0);
					if (m_chargeSource != null) {
						m_owner.playerManager.gameManagersSet.soundEffectPlayer.PlaySound(SoundLibrary.EffectList.AbortCharge, gameObject);
						if (m_chargeSource.isPlaying)
							m_chargeSource.Stop();
					}
					m_chargeSource = null;
				}
				m_canCharge = false;
			}

			if (m_charging) {
				float allowChargeToShake = 0.7f;
				// Cleared straight away, so the held input has to set the flag again on every
				// frame.
				m_charging = false;
				m_allowToCharge += allowChargeIncreaseStep * Time.deltaTime;
				m_allowToCharge = Mathf.Clamp01(m_allowToCharge);
				
				// Below 0.7 the indicator jitters with an amplitude proportional to visibility;
				// above it, the indicator is recentred and the status grows.
				if ( m_allowToCharge > allowChargeToShake ) {
					transform.localPosition = new Vector3(0, 0, -0.01f);
					if (m_chargeSource == null) {
						m_chargeSource = m_owner.playerManager.gameManagersSet.soundEffectPlayer.PlaySound(SoundLibrary.EffectList.Charge, 0f, -1, gameObject, gameObject.transform.position);
						if (m_chargeSource.clip != null)
							m_chargeSource.time = m_chargeSource.clip.length * m_chargeStatus * (m_chargeStatus / m_chargeGoal);
					}
					// Growth speeds up as the status rises: from 0 at dt 1/60 and speed 8 the
					// first step gives 0.133 and the next about 0.284, so the 0.85 goal arrives
					// within a few frames.
					m_chargeStatus = Mathf.Min(m_chargeStatus + (m_chargeStatus + 1) * growSpeed * Time.deltaTime, 1);
				}
				else {
					transform.localPosition = new Vector3( Mathf.Sin(Time.time * 80) * m_allowToCharge * 0.04f, Mathf.Sin(Time.time * 85) * m_allowToCharge * 0.04f, -0.01f);
				}
			}
			else {
				m_allowToCharge -= allowChargeDecreaseStep * Time.deltaTime;
				m_chargeStatus -= decreaseStep * Time.deltaTime;
			}
			m_chargeStatus = Mathf.Clamp01(m_chargeStatus);

			// The extra 1.1 saturates rotation, scale and blend at a status of about 0.91; at the
			// 0.85 goal the scale is 3 + (0.9 - 3) * 0.935, about 1.04.
			float scaleFactor = m_chargeStatus * 1.1f;
			float rotationZ = Mathf.Lerp(m_initialRotationZ, m_rotationZGoal, scaleFactor);
			float scale = Mathf.Lerp(m_initialScale, m_scaleGoal, m_chargeStatus * 1.1f);
			transform.localRotation = Quaternion.Euler(Vector3.forward * rotationZ);
			transform.localScale = new Vector3(1,1,1) * scale;
			float shapeBlend = Easings.OutQuartic(scaleFactor);
			c_shape.blend = shapeBlend;

			// Setting the survival timer makes the following frames take the countdown branch,
			// which returns before reaching this check.
			if (m_chargeStatus >= m_chargeGoal) {
				m_owner.c_playerPulseEffects.WaveFightAction().Execute();

				m_survivalTimer = m_surviveTimeAfterCharging;
				m_corePulse.Execute();
				m_growingParticlesEmitter.gameObject.SetActive(true);
				m_growingParticlesEmitter.StartEmitting();
			}

			Color aux = m_renderer.material.color;
			m_renderer.material.color = new Color(aux.r, aux.g, aux.b, m_allowToCharge);

			// For 0.1 s after a charging frame, drift is allowed only in the direction held at
			// press and up to that input: with 0.6 held at press, a current 1.0 becomes 0.6, and a
			// press inside ±0.2 allows no drift.
			if (m_keepingInput > 0) {
				m_keepingInput -= Time.deltaTime;
				// We cant modify player velocity so we add velocity carefully.
				float input = m_playerController.GetMovement(this).x;
				if (m_horizontalInputBeforeCharging > 0.2f)
					input = Mathf.Min(input, m_horizontalInputBeforeCharging);
				else if (m_horizontalInputBeforeCharging < -0.2f)
					input = Mathf.Max(input, m_horizontalInputBeforeCharging);
				else
					input = 0;
				// Velocity is added rather than set, scaled by the movement acceleration and the
				// frame time.
				m_owner.c_rigidBody.velocity += Vector3.right * input * m_playerMovement.m_speedAcc * Time.deltaTime;
			}
		}
		
		/// <summary>
		/// Ends the survival window. Clearing m_chargeSource first means Reset does not stop the
		/// charge sound. Then the finish sound plays and a sequence freezes players, gathers the
		/// particles, makes the owner awesome, unfreezes and resets again.
		/// </summary>
		void FinishedCharging() {	
			m_chargeSource = null;
			m_owner.playerManager.gameManagersSet.soundEffectPlayer.PlaySound(SoundLibrary.EffectList.FinishCharge, gameObject);

			GamePad.Vibrate(m_owner.GetControllerIndex()-1, VibrateRotor.Weak, 0);
			Reset();
			// Restores the full blend that Reset just zeroed.
			c_shape.blend = 1f; // But curiously after reset we have to set it.

			ActionList actionList = new ActionList ();
			actionList.Add ( new FreezePlayersAction () );
			// GenerateParticlesEffect runs while the list is being built, so the emitter stops and
			// the particles are collected now, before the freeze executes.
			actionList.Add(GenerateParticlesEffect());
			actionList.Add ( new DelegateAction ( m_growingParticlesEmitter.Reset ) );
			actionList.Add ( new SetAwesomePlayerAction (m_owner) );
			actionList.Add ( new UnFreezePlayersAction () );
			actionList.Add ( new DelegateAction ( Reset ) );
			actionList.ExecuteNow ();
		}
		
		/// <summary>
		/// Builds one parallel action that flies every active particle to the owner's current
		/// position, switches each to its elastic action and schedules a rumble near each arrival.
		/// Travel time is distance times 0.1 to 0.14, so 2 units take 0.2 to 0.28 s.
		/// </summary>
		Action GenerateParticlesEffect() {
			m_growingParticlesEmitter.StopEmitting();
			m_growingParticlesEmitter.gameObject.SetActive(false);

			List<GameObject> particlesObjects = m_growingParticlesEmitter.GetActiveParticlesObjects();
			ActionParallelList aux = new ActionParallelList();
			Vector3 target = m_owner.transform.position;

			float minTravelTime = 0.1f;
			float maxTravelTime = 0.14f;

			for (int i = 0; i < particlesObjects.Count; i++) {
				Transform particleTransform = particlesObjects[i].transform;
				Vector3 pParticle = target - particleTransform.position;
				float distance = pParticle.magnitude;
				float travelTime = distance * Random.Range(minTravelTime, maxTravelTime);

				PositionInterpolation moveToPlayer = new PositionInterpolation ( particleTransform, target, travelTime, Ease.InBackLight);
				moveToPlayer.useCurrentValueAsStart = true;
				aux.AddWithDelay(moveToPlayer, Random.Range(0, distance * 0.02f * 0));

				Quaternion rotationToPlayer = Quaternion.LookRotation( Vector3.forward, pParticle.normalized);
				RotationInterpolation rotateToPlayer = new RotationInterpolation (particleTransform, rotationToPlayer, 0.24f, Ease.OutQuad);

				GettingAwesomeParticle particle = particlesObjects[i].GetComponent<GettingAwesomeParticle>();
				aux.Add(particle.ConvertToElasticAction());

				// The rumble starts at 92% of the particle's flight so that it lands with the
				// arrival.
				aux.AddWithDelay(
					new GamePadVibrateAction(m_owner.GetControllerIndex()-1, VibrateRotor.Weak, 0.5f, 0.5f, 0.18f, Ease.Linear),
					travelTime * 0.92f);
			}
			return aux;
		}

		/// <summary>
		/// Cancels a pending awesome state: stops the pulse and the emission, then refills the
		/// shared m_evaporate list with the indicator shrink plus a bubble action for each active
		/// particle, each delayed by up to 0.4 s.
		/// </summary>
		Action EvaporateGettingAwesomeParticles() { 
			m_corePulse.Stop();
			m_growingParticlesEmitter.StopEmitting();
			m_growingParticlesEmitter.gameObject.SetActive(false);

			m_evaporate.Clear();
			m_evaporate.Add ( m_interruptCharge );

			List<GameObject> particlesObjects = m_growingParticlesEmitter.GetActiveParticlesObjects();
			for (int i = 0; i < particlesObjects.Count; i++) {
				GettingAwesomeParticle particle = particlesObjects[i].GetComponent<GettingAwesomeParticle>();
				m_evaporate.AddWithDelay( particle.BubbleItAction(), Random.Range(0, 0.4f) );
			}
			return m_evaporate;
		}

		// Utils.
		bool CanICharge() {
			// Charging is refused while the owner is already awesome.
			return (!m_owner.AreYouAwesome());
		}

		/// <summary>
		/// Like Reset, but also resets the particle emitter.
		/// </summary>
		public void Restart() {
			Reset();
			m_growingParticlesEmitter.Reset();
		}

		/// <summary>
		/// While frozen, Update returns right after the dead or non-Player branch, so nothing
		/// charges or counts down.
		/// </summary>
		public void Freeze() {
			m_frozen = true;
		}
		
		public void UnFreeze() {
			m_frozen = false;
		}

		/// <summary>
		/// Reports m_charging, which Update sets from the held input and clears again within the
		/// same frame's charging step.
		/// </summary>
		public bool IsCharging() {
			return m_charging;
		}

		public void OnPaletteChange() {
			ApplyPalette(StyleManager.currentPalette);		
		}

		/// <summary>
		/// Keeps the current alpha, since the alpha carries the visibility value m_allowToCharge.
		/// </summary>
		public void ApplyPalette(Palette palette) {
			Color c =  palette.special;
			m_renderer.material.color = new Color(c.r, c.g, c.b, m_renderer.material.color.a);
		}
	}
}
