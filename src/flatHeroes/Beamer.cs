/*
 * An enemy that appears at its spawn point, grows a centre disc, a pointer and a beam reaching the
 * first wall or platform along its up direction, then sweeps the beam through one full turn while
 * hitting players it crosses, and finally collapses and returns itself to an instance pool.
 * DoUpdate drives the State machine: each state queues animations on the shared m_actionAnimation
 * list, and the next state starts once that list is no longer active. Init builds the child shapes
 * and the sound-fade objects. Reset reshapes them and rewinds the state, and OnSpawn records the
 * position the beam shakes around.
 */
using UnityEngine;

using lemon;
using lemon.flat;

namespace flatHeroes
{
	public class Beamer : Enemy
	{
		/// <summary>
		/// DoUpdate moves through the first four values in declaration order.
		/// </summary>
		private enum State
		{
			Appearing = 0,
			ReadyToFire,
			FiringMaLazor,
			Dying,
			Off,
		}

		private float    m_appearTime = 0.8f;
		/// <summary>
		/// Seconds for the full sweep, which also sets when the loop sound begins fading.
		/// </summary>
		private float    m_turnTime = 8;
		private float    m_pointerWidth = 0.01f;
		private float    m_pointerLength = 0.08f;
		private float 	 m_innerCircleRadius = 0.08f;
		/// <summary>
		/// X scale of the beam quad and base radius of the sphere casts, times 4 for walls and
		/// times 3 for players.
		/// </summary>
		private float    m_beamWidth = 0.02f;
		private int		 m_particlesPerSecond = 30;

		/// <summary>
		/// These hold bit masks rather than layer indices, so they can be combined with | in
		/// physics queries.
		/// </summary>
		private int 	 m_wallLayer;
		private int		 m_platformLayer;
		private int		 m_enemiesCollideWithEnemiesLayer;
		private int	     m_playerLayer;

		private Circle 	 m_circle;
		private QuadBeam m_quadBeam;
		private Quadrilateral m_quadPointer;
		private Circle 	 m_outterCircle;

		/// <summary>
		/// Shared by every state; its isActive flag is what DoUpdate checks before moving to the
		/// next state.
		/// </summary>
		private ActionList m_actionAnimation = new ActionList();

		/// <summary>
		/// UpdateBeam recomputes the shake from this point each frame, so offsets never accumulate.
		/// </summary>
		private Vector3 	m_initialPosition;
		private float 		m_lastParticleEmittedTime = 0;

		private AudioSource m_rayLoopSource;
		private VolumeInterpolation m_volumeInterpolation;
		private DelayedAction m_fadeOutVolumeAction;

		public float fadeOutLoopSoundTime = 0.2f;
		public Ease  fadeOutLoopSoundEase = Ease.OutQuad;

		State m_currentState;

		public Beamer()
		{

		}

		public override void Init()
		{
			m_playerLayer   = 1 << LayerMask.NameToLayer("Player");
			m_wallLayer 	= 1 << LayerMask.NameToLayer("WallLayer");
			m_platformLayer = 1 << LayerMask.NameToLayer("PlatformLayer");
			m_enemiesCollideWithEnemiesLayer = 1 << LayerMask.NameToLayer("EnemyCollidesWithEnemies");

			Shader shader = Shader.Find("Transparent/Diffuse");

			m_circle = Circle.GenerateGameObject();
			m_circle.name = "beamer centre";
			m_circle.transform.parent = transform;
			m_circle.transform.localPosition = Vector3.zero;
			m_circle.transform.localRotation = Quaternion.identity;

			m_quadPointer = Quadrilateral.GenerateGameObject();
			m_quadPointer.name = "beamer quadPointer";
			m_quadPointer.transform.parent = m_circle.transform;
			m_quadPointer.transform.localPosition = new Vector3(m_beamWidth + m_pointerWidth, 0.247f /*the fucking flat in the pivot of the 3dcage*/, 0);
			m_quadPointer.transform.localRotation = Quaternion.identity;

			m_quadBeam = QuadBeam.GenerateGameObject();
			m_quadBeam.name = "beamer quadBeam";
			m_quadBeam.Init(50, 2.0f);
			m_quadBeam.AddOffset(Vector3.up);
			m_quadBeam.name = "bomberman bomb quad";
			m_quadBeam.sparkDensity = 0;
			m_quadBeam.sparksExtension = 0.2f;
			m_quadBeam.sparkSize = 2;
			m_quadBeam.transform.parent = m_circle.transform;
			// A tiny local Z offset keeps the beam out of the centre circle's exact plane.
			m_quadBeam.transform.localPosition = Vector3.forward * 0.001f;
			m_quadBeam.transform.localRotation = Quaternion.identity;
			m_quadBeam.GetComponent<Renderer>().material.shader = shader;

			m_outterCircle = Circle.GenerateGameObject();
			m_outterCircle.name = "beamer circle";
			m_outterCircle.transform.parent = transform;
			m_outterCircle.transform.localPosition = Vector3.zero;
			m_outterCircle.transform.localRotation = Quaternion.Euler(-Vector3.forward * 8);
			m_outterCircle.THISISFUCKINGJOSE2 = true;

			
			// Created with no target and a volume goal of 0; ReadyToFire assigns the loop source
			// before running it.
			m_volumeInterpolation = new VolumeInterpolation(null, 0, fadeOutLoopSoundTime, fadeOutLoopSoundEase);
			m_fadeOutVolumeAction = new DelayedAction(m_volumeInterpolation, 0);


			base.Init();
		}

		public override bool OnSpawn(float spawnedWithDelay)
		{
			m_initialPosition = transform.position;
			return base.OnSpawn(spawnedWithDelay);
		}

		private void InitCircle()
		{
			m_outterCircle.numSegments = 32;
			m_outterCircle.outRadius = 0.3f;
			m_outterCircle.inRadius = 0.25f;
			m_outterCircle.space = Mathf.PI * 2;
			m_outterCircle.Init();
		}

		/// <summary>
		/// Every child is null-checked, so Reset can run before Init has created the shapes.
		/// </summary>
		public override void Reset()
		{
			base.Reset();

			if (m_outterCircle != null)
				InitCircle();

			m_currentState = State.Appearing;

			if (m_circle != null)
			{
				m_circle.numSegments = 16;
				m_circle.outRadius = m_innerCircleRadius;
				m_circle.inRadius = 0;
				m_circle.space = 0;
				m_circle.Init();
				m_circle.transform.localRotation = Quaternion.identity;
				// Near-zero scale so the appear animation visibly grows the disc to full size.
				m_circle.transform.localScale = Vector3.one * 0.001f;				
			}
			if (m_quadPointer != null)
			{
				m_quadPointer.SetShapeSquare(1);
				m_quadPointer.AddOffset(Vector3.up*1);
				m_quadPointer.transform.localScale = new Vector3(m_pointerWidth, 0.01f,0.01f);
			}
			if (m_quadBeam   != null)
			{
				m_quadBeam.SetSineFrame(0,0,0);
				m_quadBeam.transform.localScale = new Vector3(m_beamWidth, 0.01f,0.01f);
			}
			if (m_outterCircle != null) {
				SetColor(StyleManager.Get ().GetEnemyColour ());
			}

			m_actionAnimation.Stop();

			StopRaySoundLoop();
		}

		public override void Freeze()
		{
			m_actionAnimation.Stop();
			base.Freeze();
		}

		protected override lemon.Action GetAppearSoundAction() {
			return new SoundLibrary.PlaySoundAction( SoundLibrary.EffectList.BeamerAppear, gameObject );
		}

		public void DoUpdate()
		{
			if (!initialized)
				return;
			
			BasicUpdate();

			// BasicUpdate still runs while hiding or frozen, but the state machine is held.
			if (m_hideAction.IsActive() || m_fronzen)
				return;

			switch(m_currentState)
			{
			// Runs for a single frame: it queues the whole appear sequence, starts it and moves on
			// at once.
			case State.Appearing:
				m_actionAnimation.Stop();
				m_actionAnimation.Clear();

				m_actionAnimation.Add(GetAnticipationAction());

				m_actionAnimation.Add(new ScaleInterpolation(m_circle.transform, Vector3.one, 0.2f, Ease.OutBack));
				m_actionAnimation.Add(new ScaleInterpolation(m_quadPointer.transform, new Vector3(m_pointerWidth, m_pointerLength, 0.01f), 0.2f, Ease.OutBack));
				m_actionAnimation.Add(m_outterCircle.AutoFill(m_appearTime, Mathf.PI * 2, 0, Ease.OutSin));

				//CHANGE BEAM COLOR
				Color beamColor = StyleManager.Get().GetAttackColor(-1);
				m_quadBeam.color = new Color(beamColor.r, beamColor.g, beamColor.b, 0.3f);

				RaycastHit hit;
				// Casts along the disc's up axis against walls and platforms only. A wall 3 units
				// away gives a Y scale of 1.5; with no hit the beam is not stretched here.
				if ( Physics.Raycast(transform.position, m_circle.transform.up, out hit, Mathf.Infinity, m_wallLayer | m_platformLayer) )
				{
					Vector3 scale = new Vector3(m_beamWidth*0.5f, hit.distance*0.5f, 1);
					m_actionAnimation.Add( new ScaleInterpolation(m_quadBeam.transform, scale ,  0.5f, Ease.Explosion));
				}

				// After a 0.3 alpha preview, the beam fades to the full attack colour.
				m_actionAnimation.Add(new LemonObject.ColorObjectInterpolation(m_quadBeam, beamColor, 0.1f, Ease.InCirc));

				m_actionAnimation.Add(new WaitAction(0.1f));

				m_actionAnimation.Execute();

				m_currentState = State.ReadyToFire;

				break;



			case State.ReadyToFire:
				// Waits for the appear sequence, including its final 0.1 s wait, to finish.
				if (!m_actionAnimation.isActive)
				{
					m_actionAnimation.Stop();
					m_actionAnimation.Clear();

					ActionParallelList parallelAction = new ActionParallelList();
					// Turns the disc from 0 to -360 degrees about Z while the outer ring's space
					// grows from 0 to 2π over the same time, so the ring tracks the sweep.
					parallelAction.Add ( new RotationInterpolationEuler (m_circle.transform, Vector3.forward, -Vector3.forward *360, m_turnTime, Ease.Linear) );
					parallelAction.Add ( new Circle.SpaceInterpolation (m_outterCircle, 0, Mathf.PI * 2, m_turnTime, Ease.Linear) );
					m_actionAnimation.Add( parallelAction );

					m_actionAnimation.Execute();

					m_currentState = State.FiringMaLazor;

					SoundLibrary.Get().PlaySound(SoundLibrary.EffectList.BeamerLaunch, gameObject);
					m_rayLoopSource = m_gameManagersSet.soundEffectPlayer.PlaySound(SoundLibrary.EffectList.BeamerRayLoop, gameObject, true);
					m_rayLoopSource.loop = true;

					m_volumeInterpolation.target = m_rayLoopSource;
					// Starts the fade so it ends with the sweep: with the defaults, 8 - 0.2 gives
					// a 7.8 s delay.
					m_fadeOutVolumeAction.delayTime = m_turnTime - m_volumeInterpolation.time;
					m_fadeOutVolumeAction.Execute();
				}
				break;


			case State.FiringMaLazor:
				UpdateBeam();
				m_quadBeam.SetSineFrameWithNoise(-Time.time * 10, 0.15f, 5, -Time.time * 5, 0.2f, 50);
				// The rotation list going inactive marks the end of the sweep.
				if (!m_actionAnimation.isActive)
				{
					DoDieAnimation();
					StopRaySoundLoop();
					m_currentState = State.Dying;
				}
				break;

			case State.Dying:
				// This class's own Die override is empty, so this base call is the one that runs
				// the inherited death logic.
				if (!m_actionAnimation.isActive)
				{
					m_gameManagersSet.soundEffectPlayer.PlaySound(SoundLibrary.EffectList.BeamerRayDisappear, gameObject);
					base.Die(null, -1, DieCause.Unknown);
					Remove();
				}
				break;
			}
		}

		/// <summary>
		/// Clearing the reference makes repeated calls do nothing, since Reset, the firing state
		/// and Remove all call this.
		/// </summary>
		private void StopRaySoundLoop()
		{
			if (m_rayLoopSource != null)
			{
				m_rayLoopSource.Stop();
				m_rayLoopSource.loop = false;
			}
			m_rayLoopSource = null;
		}

		private void DoDieAnimation()
		{
			m_actionAnimation.Stop();
			m_actionAnimation.Clear();

			ActionParallelList parallelAction = new ActionParallelList();

			// All three run in parallel: the beam shrinks at once, the pointer after 0.1 s and the
			// disc bursts after 0.4 s, and the list stays active until the longest part ends.
			parallelAction.Add(new ScaleInterpolation(m_quadBeam.transform, new Vector3(m_beamWidth, 0, 1), 0.3f, Ease.InSin));
			float expSide = m_innerCircleRadius * 1.5f;
			parallelAction.AddWithDelay(m_circle.Expand(0, m_innerCircleRadius, expSide, expSide, 0.3f, 0.7f, 0.2f, Ease.Explosion), 0.4f);
			parallelAction.AddWithDelay(new ScaleInterpolation(m_quadPointer.transform, new Vector3(m_pointerWidth, 0, 1), 0.3f, Ease.InQuad), 0.1f);

			m_actionAnimation.Add(parallelAction);

			m_actionAnimation.Execute();
		}

		private void UpdateBeam()
		{
			RaycastHit hit;
			// With m_beamWidth 0.02, the wall cast radius is 0.08 and the player cast radius is
			// 0.06.
			float scale = 4;
			float playerScale = 3;
			if (Physics.SphereCast(transform.position, m_beamWidth * scale, m_circle.transform.up, out hit, Mathf.Infinity, m_wallLayer | m_platformLayer | m_enemiesCollideWithEnemiesLayer))
			{
				// SphereCast distance is how far the sphere centre travels, so half the radius is
				// added. A distance of 2 gives a Y scale of 1 + 0.04 = 1.04.
				m_quadBeam.transform.localScale = new Vector3(m_beamWidth, hit.distance * 0.5f + m_beamWidth*scale * 0.5f, 1);
				// Shakes 0.002 units around the spawn point using fast sine and cosine terms of
				// time.
				transform.position = m_initialPosition + new Vector3(Mathf.Sin((Time.time + 2.5154f) * 80 ), Mathf.Cos(Time.time*80)) * 0.002f;

				//SHOW PARTICLES
				if (Time.time - m_lastParticleEmittedTime > 1.0f / m_particlesPerSecond)
				{
					m_lastParticleEmittedTime = Time.time;

					Color color = Color.white;

					// A TwoSidedMeshControl's front colour wins over a renderer's material colour,
					// and white is used if neither is found.
					TwoSidedMeshControl twoSidedMC = hit.collider.GetComponentInChildren(typeof(TwoSidedMeshControl)) as TwoSidedMeshControl;
					if(twoSidedMC)
					{
						color = twoSidedMC.GetFrontColor();
					}
					else
					{
						Renderer renderer = hit.collider.GetComponentInChildren(typeof(Renderer)) as Renderer;
						if (renderer)
						{
							color = renderer.material.color;
						}
					}

					CollisionParticles cp = InstancePoolManager<CollisionParticles>.Get().GetInstance();
					cp.Setup(hit.point, hit.normal, color);

					// Platforms get a 1.5 velocity-change push along the beam at the contact
					// point; GetComponent<Rigidbody> is expected to succeed for them.
					if (hit.collider.CompareTag("Platform")) {
						hit.collider.GetComponent<Rigidbody>().AddForceAtPosition(m_circle.transform.up * 1.5f, hit.point, ForceMode.VelocityChange);
					}
				}

				//GET HIT ALL PLAYERS
				RaycastHit[] hitPlayers = Physics.SphereCastAll(transform.position, m_beamWidth * playerScale, m_circle.transform.up, hit.distance, m_playerLayer);
				// The player cast stops at the wall hit distance, so players behind the wall are
				// not hit.
				for (int i = 0; i < hitPlayers.Length; i++)
				{
					RaycastHit hitPlayer = hitPlayers[ i ];
					if (hitPlayer.collider.CompareTag(PlayerStats.playerTag)) 
					{
						PlayerStats player = hitPlayer.collider.GetComponent<PlayerStats>();
						if( player.IsAlive() )
						{
							player.Hit(PlayerStats.KillCause.Enemy);
							GameObject[] chunks = player.c_dieAndRespawn.chunks;
							Vector3 offset = m_circle.transform.up * 0.5f;
							for (int j = 0; j < chunks.Length; j++)
							{
								Rigidbody r = chunks[ j ].GetComponent<Rigidbody>();
								Vector3 dir = r.transform.position - transform.position;
								// The sign of the dot product with the disc's right axis gives +1
								// or -1, pushing each chunk away from the beam's side, plus 0.5
								// along the beam.
								r.velocity += m_circle.transform.right *  Mathf.Sign(Vector3.Dot(dir.normalized, m_circle.transform.right)) * 1 + offset;
							}
						}
					}
				}
			}
		}

		public override float GetAwesomeScore()
		{
			// While sweeping, this enemy reports a fixed score of 5 instead of the base value.
			if (m_currentState == State.FiringMaLazor) 
				return 5;
			return base.GetAwesomeScore();
		}

		/// <summary>
		/// Only the action list is paused; the loop sound and its fade action are not touched.
		/// </summary>
		public  void Pause () {
			m_actionAnimation.Pause();
		}

		public void Resume () {
			m_actionAnimation.Resume();
		}

		/// <summary>
		/// The empty body means calls to Die on this enemy have no effect.
		/// </summary>
		public override void Die(PlayerStats player, int attackID, Enemy.DieCause dieCause)
		{

		}

		public override void SetColor(Color color)
		{
			// A null disc means Init has not run yet, so nothing is coloured. The beam is not set
			// here; Appearing gives it the attack colour.
			if (m_circle == null)
				return;
			
			base.SetColor(color);
			m_circle.color = color;
			m_quadPointer.color = color;
			m_outterCircle.color = color;
		}

		/// <summary>
		/// The base removal runs first, then animations and sound stop, and the object is returned
		/// to the Beamer pool for reuse.
		/// </summary>
		public override void Remove()
		{
			base.Remove();
			m_actionAnimation.Stop();
			StopRaySoundLoop();
			InstancePoolManager<Beamer>.Get().AddInstanceToPool(this);
		}
	}
}
