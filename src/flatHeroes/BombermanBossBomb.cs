/*
 * Runs a boss bomb that shows a warning, fires a vertical beam and then returns itself to its
 * pool. Init builds the visuals and reusable actions once, and Reset puts them back in a thin,
 * zero-height start pose. External code must call DoUpdate every frame to advance the state
 * machine: Init starts the warning animation, Ready fires TriggerAttack when that animation ends,
 * Attacking emits particles until the attack ends, and Disappearing calls Remove. Whether
 * m_actionAnimation is still active decides each transition. A SuperBomb on the beam's axis
 * shortens the beam and splits it into two side beams, and dying to a SuperBomb cuts the sequence
 * short.
 */
using System.Collections.Generic;
using UnityEngine;
using lemon;
using lemon.flat;
using Rewired;

namespace flatHeroes
{
	public class BombermanBossBomb : Enemy
	{
		/// <summary>
		/// Holds the sequence that is playing now (warning, attack or death). DoUpdate checks
		/// whether it is still active to change state, so each phase empties it with Stop and Clear
		/// before Execute.
		/// </summary>
		ActionList m_actionAnimation = new ActionList();
		ActionList m_attackAnim = new ActionList();
		ActionList m_slowMo = new ActionList();

		/// <summary>
		/// Starting x/y scale of the beam pieces before the warning grows them.
		/// </summary>
		float		m_initWidth = 0.2f;
		/// <summary>
		/// Full beam width as an x scale. It also sets the side reach for SuperBomb blocking (half
		/// of it, 0.45), for player slow motion (plus 0.15, so 1.05) and for the particle offsets.
		/// </summary>
		float 		m_width = 0.9f;
		float 		m_previewInitWidth = 0.03f;
		float 		m_previewFinalWidth = 0.2f;

		/// <summary>
		/// Short beam height. The warning grows the quad to half of it (y scale 0.1), and the
		/// explosion starts from the full value.
		/// </summary>
		float		m_anticipationLength = 0.2f;
		/// <summary>
		/// Length in seconds of the lasting warning phase, which widens the preview quad and rounds
		/// the head's top.
		/// </summary>
		float		m_anticipation = 1.25f;
		/// <summary>
		/// Time the beam takes to extend. The damage window, the particle delay and the
		/// screen-shake delay all come from it.
		/// </summary>
		float		m_explosionTime = 0.2f;
		float		m_explosionStayTime = 0.1f;

		float		m_defaultSparkDistance = 5;

		/// <summary>
		/// Full beam length when nothing blocks it. Y scales are set to half a length throughout,
		/// and collider sizes to twice the scale, so an unblocked beam's collider ends up 12.98
		/// tall.
		/// </summary>
		float		m_scenarioSize = 12.98112f;

		/// <summary>
		/// Width of the gap between the two side beams that appear when a SuperBomb blocks the
		/// beam.
		/// </summary>
		float 		m_superBombBlockingWidth = 0.3f;

		/// <summary>
		/// Period in which OnTriggerStay may hit players. It runs from the start of the attack for
		/// 0.2 + 0.1 + 0.2 = 0.5 s.
		/// </summary>
		WaitAction 		m_damageWindow;
		BoxCollider 	m_myCollider;
		BombermanBossBettle 	m_owner;
		Shape			m_beamHead;
		QuadCircledContour m_beamHeadContour;
		QuadBeam		m_quad;
		Quadrilateral	m_anticipationQuad;

		/// <summary>
		/// DoUpdate emits a pair of particles once more than 1/20 = 0.05 s has passed since
		/// m_lastParticleEmittedTime.
		/// </summary>
		int 			m_particlesPerSecond = 20;
		/// <summary>
		/// Particle window. It opens 0.1 s into the attack and lasts 0.1 + 0.1 = 0.2 s.
		/// </summary>
		WaitAction 		m_particlesWindow;
		float 			m_lastParticleEmittedTime;

		/// <summary>
		/// First active SuperBomb that DoUpdate finds on the beam's axis. It stays set until Reset.
		/// If it is present when TriggerAttack runs, the beam is shortened and the side-beam
		/// version is used.
		/// </summary>
		SuperBomb 		m_superBombBlocker;

		Transform 		m_quadSidesParent;
		QuadBeam[]		m_quadSides;

		/// <summary>
		/// Camera shake timed for 0.1 s into the attack (m_explosionTime - 0.1).
		/// </summary>
		Action 			m_screenShakeAction;

		enum State {
			Init,
			Ready,
			Attacking,
			Disappearing
		};
		State 	m_state;

		/// <summary>
		/// Hide sequence returned by SetupHideAction. It sets the state back to Init, stops the
		/// current animation, collapses the beam head, then narrows every quad to zero width,
		/// starting from their current scales.
		/// </summary>
		ActionList m_hideEverything;

		public override void Init ()
		{
			m_quad = QuadBeam.GenerateGameObject ();
			m_quad.Init (50, 2);
			m_quad.name = "bomberman bomb quad";
			m_quad.sparkDensity = 0.95f;
			m_quad.sparksExtension = 0.3f;
			m_quad.sparkSize = 4;
			m_quad.sparkDistance = m_defaultSparkDistance;
			m_quad.AddOffset (Vector3.up);
			m_quad.transform.SetParentAndReset (transform);

			// Two side beams under one shared parent. They are used only when a SuperBomb blocks
			// the beam; the parent is what gets scaled and switched on or off.
			m_quadSides = new QuadBeam[2];
			m_quadSidesParent = new GameObject ("bomberman quad side parent").transform;
			m_quadSidesParent.SetParentAndReset (transform);
			for(int i = 0; i < 2; i++)
			{
				QuadBeam quadSide = QuadBeam.GenerateGameObject ();
				quadSide.Init (100, 2);
				quadSide.name = "bomberman bomb quad";
				quadSide.sparkDensity = 0.95f;
				quadSide.sparksExtension = 0.3f;
				quadSide.sparkSize = 3.3f;
				quadSide.sparkDistance = m_defaultSparkDistance;
				quadSide.AddOffset (Vector3.up);
				quadSide.transform.SetParentAndReset (m_quadSidesParent);
				m_quadSides [i] = quadSide;
			}

			// Splits a 2-unit span into two halves around a gap of m_superBombBlockingWidth.
			// sideLength = (2 - 0.3) / 2 = 0.85, and each side moves (0.85 + 0.3) / 2 = 0.575 from
			// the centre with x scale 0.425.
			float sideLength = (2 - m_superBombBlockingWidth) / 2;
			Vector3 sideDisplacement = Vector3.right * (sideLength + m_superBombBlockingWidth) / 2;
			m_quadSides [0].transform.localPosition += sideDisplacement;
			m_quadSides [1].transform.localPosition -= sideDisplacement;

			Vector3 sideScale = new Vector3 (sideLength * 0.5f, 1, 1);
			m_quadSides [0].transform.localScale = sideScale;
			m_quadSides [1].transform.localScale = sideScale;

			// Beam head at the tip of the beam. Its top side radius is animated during both the
			// warning and the attack.
			m_beamHead = Shape.GenerateGameObject ();
			m_beamHeadContour = new QuadCircledContour ();
			m_beamHeadContour.width = 19;
			m_beamHeadContour.height = 2;
			m_beamHeadContour.sideRadius = 0;
			m_beamHeadContour.numSegmentsPerSide = 24;
			m_beamHead.SetOutContour (m_beamHeadContour);
			m_beamHead.UpdateVertices ();
			m_beamHead.name = "BeamHead";
			m_beamHead.transform.SetParentAndReset (transform);

			m_anticipationQuad = Quadrilateral.GenerateGameObject ();
			m_anticipationQuad.name = "bomberman bomb anticipation quad";
			m_anticipationQuad.SetShapeSquare (1);
			m_anticipationQuad.AddOffset (Vector3.up);
			m_anticipationQuad.transform.SetParentAndReset (transform);
			// Moved 0.01 along z so it sits at a different depth from the beam quad.
			m_anticipationQuad.transform.localPosition += Vector3.forward * 0.01f;


			m_defaultColor = DefaultColor.Attack;

			// Both windows are made once and reused by every attack. Their lengths come from the
			// explosion timings.
			m_damageWindow = new WaitAction (m_explosionTime + m_explosionStayTime + 0.2f);
			m_particlesWindow = new WaitAction (m_explosionStayTime + 0.1f);

			m_screenShakeAction = new DelayedAction (new ShakeCameraAction (0.05f, 10, 0.15f), m_explosionTime - 0.1f);

			//Set up hide action
			m_hideEverything = new ActionList ();
			m_hideEverything.Add (new SetState (this, State.Init));
			m_hideEverything.Add (new StopAction (m_actionAnimation));
			Vector3 lastScale = m_beamHead.transform.localScale;
			ScaleInterpolation beamScaleInterpolation = new ScaleInterpolation (
				m_beamHead.transform,
				new Vector3 (lastScale.x, 0),
				0.1f,
				Ease.Explosion
			);
			// Starts from whatever scale the head has when hiding begins, so the hide can
			// interrupt any phase.
			beamScaleInterpolation.useCurrentValueAsStart = true;
			m_hideEverything.Add(beamScaleInterpolation);

			ActionParallelList disappearAnimation = new ActionParallelList ();
			ScaleInterpolation disappearScale = new ScaleInterpolation (
				m_quad.transform,
				new Vector3 (0, m_scenarioSize),
				0.3f,
				Ease.Explosion
			);
			disappearScale.useCurrentValueAsStart = true;
			disappearAnimation.Add (disappearScale);
			ScaleInterpolation disappearScaleSides = new ScaleInterpolation (
				m_quadSidesParent.transform,
				new Vector3 (0, m_scenarioSize),
				0.3f,
				Ease.Explosion
			);
			disappearScaleSides.useCurrentValueAsStart = true;
			disappearAnimation.Add (disappearScaleSides);
			ScaleInterpolation disappearScaleQuad = new ScaleInterpolation (
				m_anticipationQuad.transform,
				new Vector3 (0, m_scenarioSize),
				0.3f,
				Ease.Explosion
			);
			disappearScaleQuad.useCurrentValueAsStart = true;
			disappearAnimation.Add (disappearScaleQuad);
			m_hideEverything.Add (disappearAnimation);

			m_slowMo.Add (new SetMinTimeAction (this, 0.5f));
			m_slowMo.Add (new WaitAction (0.2f));
			m_slowMo.Add (new FinishMinTimeAction (this));

			base.Init ();
		}

		/// <summary>
		/// Puts the bomb back in its start pose so a pooled instance can be reused. The m_quad
		/// check covers a Reset that runs before Init has built the visuals. The collider returns
		/// to unit size and the blocker is forgotten.
		/// </summary>
		public override void Reset ()
		{
			base.Reset ();
			m_myCollider = GetComponent<BoxCollider> ();
			m_myCollider.size = Vector3.one;
			m_state = State.Init;
			m_superBombBlocker = null;

			if(m_quad != null)
			{
				m_quad.SetSineFrame (0, 0, 0);
				// Zero y scale hides the beam pieces until the Init state grows them.
				m_quad.transform.localScale = new Vector3 (m_initWidth, 0, 1);
				m_quad.sparkDistance = m_defaultSparkDistance;
				m_anticipationQuad.transform.localScale = new Vector3 (m_initWidth, 0, 1);
				m_quadSidesParent.localScale = new Vector3 (m_initWidth, 0, 1);
				m_quadSidesParent.gameObject.SetActive (false);
				m_beamHead.transform.localPosition = new Vector3 (0, 0.1f, -0.01f);
				m_beamHead.transform.localScale = new Vector3 (m_initWidth * 0.1f, 0, 1);
				// Radius 100 is the starting value that the warning animates down to 5.
				m_beamHeadContour.SetSideRadius (QuadCircledContour.Side.Top, 100);
			}
			m_actionAnimation.Stop ();
			color = StyleManager.currentPalette.attack;
		}

		protected override Action GetAppearSoundAction ()
		{
			return Action.dummy;
		}

		public void SetOwner(BombermanBossBettle owner)
		{
			m_owner = owner;
		}
		
		/// <summary>
		/// Per-frame driver. While the hide sequence runs it does nothing after BasicUpdate.
		/// Otherwise it ripples the visible beams, looks for a blocking SuperBomb and then advances
		/// the state machine.
		/// </summary>
		public void DoUpdate()
		{
			BasicUpdate ();

			if(m_hideAction.IsActive() || m_hideEverything == null || m_hideEverything.isActive)
				return;
			
			if (m_state == State.Attacking || m_state == State.Disappearing) {
				m_quad.SetSineFrameWithNoise (-Time.time * 10, 0.01f, 5, -Time.time * 10, 10, 0.01f);
				if(m_quadSidesParent.gameObject.activeInHierarchy)
				{
					for (int i = 0; i < 2; i++)
					{
						m_quadSides [i].SetSineFrameWithNoise (-Time.time * 10, 0.01f, 5, -Time.time * 10, 10, 0.01f);
					}
				}
			}

			// Only the first active SuperBomb is checked. Its offset is projected onto
			// transform.right, so with m_width 0.9 a bomb within 0.45 either side of the axis
			// counts as blocking. The blocker is never cleared here.
			List<SuperBomb> superBombs = InstancePoolManager<SuperBomb>.Get ().GetActiveInstances ();
			if(superBombs.Count > 0)
			{
				SuperBomb superBomb = superBombs [0];
				Vector3 superBombDisplacement = superBomb.transform.position - transform.position;
				float sideDisplacement = Vector3.Dot (superBombDisplacement, transform.right);
				if(Mathf.Abs(sideDisplacement) < m_width * 0.5f)
				{
					m_superBombBlocker = superBomb;
				}
			}

			switch (m_state) {
			// Builds and starts the warning. The beam stub grows from (0.2, 0.2) to (0.9, 0.1) in
			// 0.2 s, and the head follows at a tenth of the width. After 0.2 s the preview quad
			// stretches to half the scenario height over 0.4 s. The lasting part then widens the
			// preview from 0.03 to 0.2 and rounds the head top from 100 to 5 over 1.25 s.
			case State.Init:
				if(m_quad != null)
				{
					Vector3 anticipationBeamFinalScale = new Vector3 (m_initWidth, m_initWidth, 1);
					Vector3 beamFinalScale = new Vector3 (m_width, m_anticipationLength * 0.5f, 1);
					Vector3 anticipationQuadInitScale = new Vector3 (m_initWidth, m_initWidth, 1);
					Vector3 anticipationQuadMidScale = new Vector3 (m_previewInitWidth, m_scenarioSize * 0.5f, 1);
					Vector3 anticipationQuadFinalScale = new Vector3 (m_previewFinalWidth, m_scenarioSize * 0.5f, 1);

					ActionParallelList anticipationAnimation = new ActionParallelList ();
					anticipationAnimation.Add (new ScaleInterpolation (
						m_quad.transform, 
						anticipationBeamFinalScale, 
						beamFinalScale, 
						0.2f, 
						Ease.OutCirc
					));
					anticipationAnimation.Add (new ScaleInterpolation (
						m_beamHead.transform, 
						new Vector3 (anticipationBeamFinalScale.x * 0.1f, anticipationBeamFinalScale.y, 1),
						new Vector3 (beamFinalScale.x * 0.1f, beamFinalScale.y, 1),
						0.2f, 
						Ease.OutCirc
					));
					anticipationAnimation.AddWithDelay (new ScaleInterpolation (
						m_anticipationQuad.transform, 
						anticipationQuadInitScale, 
						anticipationQuadMidScale, 
						m_explosionTime * 2,
						Ease.Explosion
					), 0.2f);

					ActionParallelList anticipationPersisting = new ActionParallelList ();
					anticipationPersisting.Add (new ScaleInterpolation (
						m_anticipationQuad.transform, 
						anticipationQuadMidScale, 
						anticipationQuadFinalScale, 
						m_anticipation, 
						Ease.OutSin
					));
					anticipationPersisting.Add (new QuadCircledContour.SideRadiusInterpolation (m_beamHeadContour, QuadCircledContour.Side.Top, 5, m_anticipation, Ease.InCirc));

					m_actionAnimation.Stop ();
					m_actionAnimation.Clear ();
					m_actionAnimation.Add (anticipationAnimation);
					m_actionAnimation.Add (anticipationPersisting);
					m_actionAnimation.Execute ();

					m_gameManagersSet.soundEffectPlayer.PlaySound (SoundLibrary.EffectList.DasherHitWall, gameObject);

					m_state = State.Ready;
				}

				break;
			// Ready lasts until the warning ends, so the attack fires on its own about 1.85 s
			// after Init unless something interrupts it.
			case State.Ready:
				if (!m_actionAnimation.IsActive ()) {
					m_gameManagersSet.soundEffectPlayer.PlaySound (SoundLibrary.EffectList.DasherDash, gameObject);
					TriggerAttack ();
				}
				break;
			// While the attack sequence runs, particle pairs spawn near the top of the scenario on
			// both sides of the beam, at most 20 per second. When the sequence ends, the state
			// becomes Disappearing.
			case State.Attacking:
				if(!m_actionAnimation.IsActive())
				{
					m_state = State.Disappearing;
				}
				else
				{
					if (m_particlesWindow.isActive) {
						if(Time.time - m_lastParticleEmittedTime > 1f / m_particlesPerSecond)
						{
							m_lastParticleEmittedTime = Time.time;
							// Offset of one beam width to each side. The particle directions point
							// down and outward, and are normalized.
							Vector3 side = transform.right * m_width; 
							CollisionParticles particles = 
								InstancePoolManager<CollisionParticles>.Get().GetInstance ();
							particles.Setup (transform.position + transform.up * (m_scenarioSize - 0.1f) + side, (-transform.up + side).normalized, color);
							particles = 
								InstancePoolManager<CollisionParticles>.Get().GetInstance ();
							particles.Setup (transform.position + transform.up * (m_scenarioSize - 0.1f) - side, (-transform.up- side).normalized, color);
						}
					}
				}
				break;
			// Reached from Attacking, where the animation has already finished so removal comes on
			// the next update, or from Die, where it waits for the death collapse.
			case State.Disappearing:
				if (!m_actionAnimation.IsActive ()) {
					Remove ();
				}
				break;
			}
		}

		/// <summary>
		/// Acts only in Ready. It replaces the animation with the attack sequence, starts the
		/// screen shake and maybe slow motion, and sets Attacking so OnTriggerStay can deal damage.
		/// </summary>
		public void TriggerAttack()
		{
			if (m_state == State.Ready) 
			{
				// Target top radius for the head: 0.1 for an open beam, 200 when blocked. A
				// blocker 4 units away gives a beam length of 4 and a quad y scale of 2.
				float blocking = 0.1f;
				float beamLength = m_scenarioSize;
				if(m_superBombBlocker != null)
				{
					beamLength = Vector3.Distance (m_superBombBlocker.transform.position, transform.position);
					blocking = 200;
				}
				Vector3 explosionStart = new Vector3 (m_width, m_anticipationLength, 1);
				Vector3 beamFinalScale = new Vector3 (m_width, beamLength * 0.5f, 1);
				Vector3 scenarioQuadScale = new Vector3 (m_width, m_scenarioSize * 0.5f, 1);

				// Collider target size: (0.9 * 0.85, 6.49, 1) * 2 = (1.53, 12.98, 2). It covers
				// the full scenario height even when the visible beam is blocked.
				Vector3 sideScale = new Vector3 (m_width * 0.85f, m_scenarioSize * 0.5f, 1) * 2;

				Vector3 fadeOutScale = new Vector3 (0, beamLength * 0.5f, 1);
				Vector3 fadeOutScaleSides = new Vector3 (0, m_scenarioSize * 0.5f, 1);

				m_actionAnimation.Stop ();
				m_actionAnimation.Clear ();
				ActionParallelList explosion = new ActionParallelList ();
				explosion.Add (new ScaleInterpolation (
					m_anticipationQuad.transform, 
					new Vector3 (0, m_anticipationQuad.transform.localScale.y, 1),
					0.1f, 
					Ease.InCirc
				));
				explosion.Add (new ScaleInterpolation (
					m_quad.transform, 
					explosionStart, 
					beamFinalScale, 
					m_explosionTime, 
					Ease.Explosion
				));
				// The collider grows from its bottom-middle pivot, so it extends upward with the
				// beam, starting 0.02 s after the visual.
				explosion.AddWithDelay (new BoxColliderSizeInterpolation (
					m_myCollider,
					explosionStart * 2, 
					sideScale, 
					m_explosionTime, 
					Ease.Explosion,
					BoxColliderSizeInterpolation.ScalePivot.MidBot
				), 0.02f);
				PositionInterpolation beamHeadInterpolation = new PositionInterpolation (
					m_beamHead.transform, 
					m_beamHead.transform.localPosition, 
					m_beamHead.transform.localPosition + Vector3.up * beamLength, 
					m_explosionTime, 
					Ease.Explosion
				);
				beamHeadInterpolation.useLocalValues = true;
				explosion.Add (beamHeadInterpolation);
				// Blocked version: the head collapses to zero height, and the side beams appear
				// and grow to full scenario height 0.1 s later.
				if(m_superBombBlocker != null)
				{
					explosion.Add (new ScaleInterpolation (
						m_beamHead.transform, 
						new Vector3 (m_beamHead.transform.localScale.x, 0, 0), 
						m_explosionTime, 
						Ease.Explosion
					));
					explosion.Add (new ActivateGameObject (m_quadSidesParent.gameObject, true));
					explosion.AddWithDelay (new ScaleInterpolation (
							m_quadSidesParent, 
							explosionStart,
							scenarioQuadScale,
							m_explosionTime, 
							Ease.Explosion
						), 0.1f);
				}
				explosion.Add (new QuadCircledContour.SideRadiusInterpolation (m_beamHeadContour, QuadCircledContour.Side.Top, blocking, m_explosionTime, Ease.Explosion));

				ActionParallelList fadeOut = new ActionParallelList ();
				fadeOut.Add (new ScaleInterpolation (
					m_quad.transform, 
					beamFinalScale, 
					fadeOutScale, 
					0.3f, 
					Ease.InCirc
				));
				fadeOut.Add (new BoxColliderSizeInterpolation (
					m_myCollider,
					sideScale, 
					fadeOutScale * 2, 
					0.3f, 
					Ease.InCirc,
					BoxColliderSizeInterpolation.ScalePivot.MidBot
				));
				fadeOut.Add (new QuadBeam.SparkleDistanceInterpolation (
					m_quad,
					m_defaultSparkDistance,
					m_defaultSparkDistance * 0.4f,
					0.1f,
					Ease.InSin
				));
				if(m_superBombBlocker != null)
				{
					fadeOut.Add (new ScaleInterpolation (
						m_quadSidesParent.transform, 
						scenarioQuadScale, 
						fadeOutScaleSides, 
						0.3f, 
						Ease.InCirc
					));
				}

				// Timing is a 0.2 s extension, a 0.1 s hold and a 0.3 s fade. Alongside it, the
				// damage window covers the first 0.5 s and particles run from 0.1 s to 0.3 s.
				ActionList endAnimation = new ActionList ();
				endAnimation.Add (explosion);
				endAnimation.Add (new WaitAction (m_explosionStayTime));
				endAnimation.Add (fadeOut);

				ActionParallelList attackAnimation = new ActionParallelList ();
				attackAnimation.Add (m_damageWindow);
				attackAnimation.AddWithDelay (m_particlesWindow, m_explosionTime - 0.1f);
				attackAnimation.Add (endAnimation);
				// The blocking SuperBomb is shaken for 0.1 + 0.2 + 0.3 = 0.6 s, starting 0.1 s in.
				if(m_superBombBlocker != null)
				{
					attackAnimation.AddWithDelay(new ShakeAction (
						m_superBombBlocker.transform, 
						m_explosionStayTime + m_explosionTime + 0.3f, 
						new Vector2 (150, 150), 
						new Vector2 (0.05f, 0.05f)
					), 0.1f);
				}

				m_actionAnimation.Add (attackAnimation);
				m_actionAnimation.Execute ();
				m_screenShakeAction.Execute ();

				//slow mo
				bool marioHit = false;
				List<PlayerStats> activePlayers = m_gameManagersSet.playerManager.activePlayers;
				for(int i = 0; i < activePlayers.Count; i++)
				{
					PlayerStats player = activePlayers [i];
					if(player.IsAlive ())
					{

						Vector3 playerDisplacement = player.transform.position - transform.position;
						float distance = Mathf.Abs (Vector3.Dot (playerDisplacement, transform.right));
						if(distance < m_width + 0.15f)
						{
							marioHit = true;
							break;
						}
					}
				}

				if(marioHit)
					m_slowMo.Execute ();

				m_state = State.Attacking;
			}
		}

		/// <summary>
		/// Hits a living player whose collider overlaps, but only while Attacking and inside the
		/// damage window. The player's die-and-respawn chunks are then pushed away from the bomb at
		/// 5 units of speed.
		/// </summary>
		void OnTriggerStay(Collider other)
		{
			if(m_state == State.Attacking)
			{
				if(m_damageWindow.isActive)
				{
					if(other.CompareTag(PlayerStats.playerTag))
					{
						PlayerStats player = other.GetComponent(typeof(PlayerStats)) as PlayerStats;
						if(player.IsAlive())
						{
							player.Hit (PlayerStats.KillCause.Enemy);
							GameObject[] chunks = player.c_dieAndRespawn.chunks;
							for(int i = 0; i < chunks.Length; i++)
							{
								Rigidbody rb = chunks [i].GetComponent<Rigidbody> ();
								Vector3 enemyPosition = rb.transform.position - transform.position;
								rb.velocity +=  enemyPosition.normalized * 5;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Only a SuperBomb cause has any effect, and not once the bomb is Disappearing. The head
		/// collapses in 0.1 s, then every quad narrows to zero width over 0.3 s at its current
		/// height. Disappearing makes DoUpdate call Remove when this ends.
		/// </summary>
		public override void Die (PlayerStats player, int attackID, Enemy.DieCause dieCause)
		{
			if(dieCause == Enemy.DieCause.SuperBomb && m_state != State.Disappearing)
			{
				Vector3 explosionPosition = transform.position;
				float explosionStrength = 2;
				if(player != null)
				{
					explosionPosition = player.transform.position;
					explosionStrength = 10;
				}
				m_actionAnimation.Stop ();
				m_actionAnimation.Clear ();
				Vector3 lastScale = m_beamHead.transform.localScale;
				ScaleInterpolation  hideScaleBeam = new ScaleInterpolation (
					m_beamHead.transform,
					lastScale,
					new Vector3 (lastScale.x, 0),
					0.1f,
					Ease.Explosion
				);
				m_actionAnimation.Add(hideScaleBeam);
				ActionParallelList disappearAnimation = new ActionParallelList ();
				ScaleInterpolation disappearScale = new ScaleInterpolation (
					m_quad.transform,
					new Vector3 (0, m_quad.transform.localScale.y),
					0.3f,
					Ease.Explosion
				);
				disappearAnimation.Add (disappearScale);
				ScaleInterpolation disappearScaleSides = new ScaleInterpolation (
					m_quadSidesParent.transform,
					new Vector3 (0, m_quadSidesParent.transform.localScale.y),
					0.3f,
					Ease.Explosion
				);
				disappearAnimation.Add (disappearScaleSides);
				ScaleInterpolation disappearScaleQuad = new ScaleInterpolation (
					m_anticipationQuad.transform,
					new Vector3 (0, m_anticipationQuad.transform.localScale.y),
					0.3f,
					Ease.Explosion
				);
				disappearAnimation.Add (disappearScaleQuad);
				m_actionAnimation.Add (disappearAnimation);
				m_actionAnimation.Execute ();
				m_state = State.Disappearing;
			}
		}

		/// <summary>
		/// The same list that DoUpdate checks to pause itself.
		/// </summary>
		protected override Action SetupHideAction ()
		{
			return m_hideEverything;
		}

		/// <summary>
		/// Main, side and head pieces take the colour directly. The preview quad is blended 70%
		/// toward the palette background. The m_quad check skips the pieces that are not built yet.
		/// </summary>
		public override void SetColor(Color color)
		{
			base.SetColor (color);
			if(m_quad != null)
			{
				m_quad.color = color;
				for(int i = 0; i < 2; i++)
				{
					m_quadSides[i].color = color;
				}
				m_beamHead.color = color;
				m_quad.sparkBackgroundColor = StyleManager.currentPalette.background;
				m_anticipationQuad.color = Color.Lerp (color, StyleManager.currentPalette.background, 0.7f);
			}
		}
		
		/// <summary>
		/// Hands the instance back to its pool for reuse.
		/// </summary>
		public override void Remove()
		{
			base.Remove ();
			InstancePoolManager<BombermanBossBomb>.Get().AddInstanceToPool(this);
		}

		/// <summary>
		/// Action that writes a state into the bomb when stepped, so a state change can be placed
		/// in order inside an ActionList such as the hide sequence.
		/// </summary>
		private class SetState : Action
		{
			private BombermanBossBomb m_target;
			private State m_state;
			public SetState(BombermanBossBomb target, State state)
			{
				m_state = state;
				m_target = target;
			}
			protected override ActionStatus Step ()
			{
				m_target.m_state = m_state;
				return base.Step ();
			}
		}
	}
}
