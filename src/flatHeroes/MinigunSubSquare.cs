/*
 * Drives a small square enemy that, once told to chase, waits a delay, is kicked away from the
 * player's position, then accelerates toward a target and explodes on its first raycast hit. A
 * per-frame DoUpdate advances a state machine (Appearing, Waiting, Chasing, Disappearing). Init
 * must run once before Reset or StartChasing because it caches layer masks and components and
 * builds the reusable explosion chain. ProcessCollision applies the effect for a player, an enemy
 * or a wall/platform, then Die runs the fragment explosion, and HasFinished reports when that
 * animation is over.
 */
using UnityEngine;

namespace flatHeroes {
	public class MinigunSubSquare : SubEnemy {

		public lemon.TrailTail m_trailTail;
		private lemon.TriangleSplitter m_triangleSplitter;
		
		private float m_timeChasing;

		private Vector3 m_defaultLocalPos;
		
		private Vector3 m_initPlayerPosition;
		private Vector3 m_currentTarget;
		
		private Vector3 m_lastPos;
		private Vector3 m_lastVelocity;

		/// <summary>
		/// Each layer field holds a bitmask (1 shifted by the layer index), not an index, so the
		/// masks can be OR'd into one raycast mask.
		/// </summary>
		private int m_wallLayer;
		private int m_platformLayer;
		private int m_playerLayer;
		private int m_enemyCollidesWithEnemiesLayer;

		private AudioSource m_airSoundSource;

		private float m_backwardForce = 3.5f;
		private float m_backwardPerpRandomness = 0.8f;
		private float m_backwardRandomness = 0.1f;
		/// <summary>
		/// Chase acceleration grows linearly as 5 + 80 * seconds chasing, so it reaches the 60 cap
		/// after about 0.69 s.
		/// </summary>
		private float m_acceleration = 5f;
		private float m_accelerationByTime = 80f;
		private float m_maxAcceleration = 60f;

		private Rigidbody m_myRigidbody;
		private Renderer m_myRenderer;

		private Vector3 m_lastRayDir;

		private enum State { Appearing, Waiting, Chasing, Disappearing };
		private State m_state;

		/// <summary>
		/// Runs either the start delay or the explosion; whether it is active decides the move from
		/// Waiting to Chasing and the result of HasFinished.
		/// </summary>
		private lemon.ActionList m_actionAnimation = new lemon.ActionList();
		/// <summary>
		/// Referenced once by the explode chain built in Init, so Die only has to clear and refill
		/// it.
		/// </summary>
		private lemon.ActionParallelList m_actualExplosion = new lemon.ActionParallelList();
		private lemon.ActionParallelList m_explodeList;
		private lemon.WaitAction m_initDelay;
		private lemon.ShakeCameraAction m_shakeOnCollide;
		private lemon.ChunksExplodeOriginAction m_chunksExplodeAction;

		public MinigunSubSquare() {
			
		}

		public void Init() {
			m_wallLayer = 1 << LayerMask.NameToLayer("WallLayer");
			m_platformLayer = 1 << LayerMask.NameToLayer("PlatformLayer");
			m_playerLayer = 1 << LayerMask.NameToLayer("Player");
			// The enemy mask covers two layers, so the ray can hit enemies on either one.
			m_enemyCollidesWithEnemiesLayer = 1 << LayerMask.NameToLayer("EnemyCollidesWithEnemies") |
					1 << LayerMask.NameToLayer("Enemy");
			m_defaultLocalPos = transform.localPosition;
			m_triangleSplitter = gameObject.AddComponent<lemon.TriangleSplitter>();
			m_triangleSplitter.Init(gameObject, 0, 2);
			
			// The splitter's fragment root is parented to the square and kept hidden until the
			// explosion shows it.
			m_triangleSplitter.parent.transform.parent = transform;
			m_triangleSplitter.parent.SetActive(false);

			m_myRigidbody = GetComponent<Rigidbody>();
			m_myRenderer = GetComponent<Renderer>();

			// In order, the chain shows the fragments, hides the square's own renderer, runs the
			// explosion and hides the fragments again; it runs in parallel with hiding the trail.
			lemon.ActionList explodeList = new lemon.ActionList();
			explodeList.Add(new lemon.ActivateGameObject(m_triangleSplitter.parent, true));
			explodeList.Add(new lemon.ActivateRenderer(m_myRenderer, false));
			explodeList.Add(m_actualExplosion);
			explodeList.Add(new lemon.ActivateGameObject(m_triangleSplitter.parent, false));

			m_explodeList = new lemon.ActionParallelList();
			m_explodeList.Add(explodeList);
			m_explodeList.Add(m_trailTail.GenerateHideTrailTail(0.1f));
			// Its real duration is set by StartChasing on each call.
			m_initDelay = new lemon.WaitAction(0f);
			m_shakeOnCollide = new lemon.ShakeCameraAction(0.04f, 5f, 0.03f);
			// Die sets its position, speed and velocity before each explosion.
			m_chunksExplodeAction = new lemon.ChunksExplodeOriginAction(m_triangleSplitter, Vector3.zero, 0f, Vector3.zero);
		}

		/// <summary>
		/// Returns the square to Appearing at its cached local pose with no motion or trail, stops
		/// any animation, shows the renderer and reassembles the fragments so it can be reused.
		/// </summary>
		public void Reset() {
			m_state = State.Appearing;
			transform.localPosition = m_defaultLocalPos;
			transform.localRotation = Quaternion.identity;
			
			m_trailTail.ClearTrail();
			m_trailTail.StopEmitting();
			m_trailTail.trailAnchorParent = transform.parent;
			
			m_myRigidbody.velocity = Vector3.zero;
			m_myRigidbody.angularVelocity = Vector3.zero;
			
			m_actionAnimation.Stop();
			
			m_myRenderer.enabled = true;

			if (m_triangleSplitter != null) {
				m_triangleSplitter.Reconstruct();
				m_triangleSplitter.parent.SetActive(false);
			}

			StopAirSoundLoop();
		}

		public void DoUpdate(bool isReplaying) {
			switch (m_state) {
				case State.Appearing:
					break;
				case State.Waiting:
					// The delay has ended, so the square switches to Chasing.
					if (!m_actionAnimation.IsActive()) {
						m_lastPos = transform.position;
						m_timeChasing = 0f;
						m_state = State.Chasing;
						// The parent's position is the default target until SetTargetPos replaces
						// it.
						m_currentTarget = transform.parent.position;
						m_trailTail.ShowTrailTail().Execute();

						// Example: square at (2,0,0) and player at the origin give backward
						// (1,0,0) and perpendicular (0,1,0). This adds up to ±0.8 sideways and
						// ±0.1 jitter, then scales by 3.5 without renormalising.
						Vector3 backward = (transform.position - m_initPlayerPosition).normalized;
						Vector3 perpendicular = Vector3.Cross(Vector3.forward, backward);
						backward = backward + perpendicular * Random.Range(-1f, 1f) * m_backwardPerpRandomness;
						backward = backward + new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f), 0f) * m_backwardRandomness;
						m_myRigidbody.velocity = backward * m_backwardForce;
					}
					break;
				case State.Chasing:
					m_timeChasing += Time.deltaTime;

					// Velocity is steered only outside replay, but rays are still cast along each
					// frame's movement.
					if (!isReplaying) {
						float acceleration = m_acceleration + m_accelerationByTime * m_timeChasing;
						// Example: at 0.5 s the acceleration is 45, which is under 60, so it is
						// applied. Past the cap it is applied only while speed is under 10
						// (sqrMagnitude 100).
						if (acceleration < m_maxAcceleration || m_myRigidbody.velocity.sqrMagnitude < 100f) {
							m_myRigidbody.velocity = m_myRigidbody.velocity + (m_currentTarget - transform.position).normalized * acceleration * Time.deltaTime;
						}
					}
					m_lastRayDir = transform.position - m_lastPos;

					// In this replay setting, a jump over 2 units is zeroed, which gives no ray;
					// otherwise the ray is lengthened by 0.05.
					if (isReplaying && TestSettings.Get().initialState == TestSettings.InitialState.TrailerBigger) {
						if (m_lastRayDir.magnitude > 2f) {
							m_lastRayDir = Vector3.zero;
						}
						m_lastRayDir += m_lastRayDir.normalized * 0.05f;
					}

					float rayLength = m_lastRayDir.magnitude;

					CastRays(m_lastRayDir, rayLength);
					
					// Updated after the cast, so the next frame measures its own displacement.
					m_lastPos = transform.position;
					break;
			}
		}
		
		/// <summary>
		/// Works only from Appearing, so repeated calls do nothing until Reset. Starts the delay
		/// and the looping air sound.
		/// </summary>
		public void StartChasing(Vector3 playerPosition, float delay) {
			if (m_state != State.Appearing) {
				return;
			}

			m_state = State.Waiting;
			m_actionAnimation.Stop();
			m_actionAnimation.Clear();
			m_initDelay.Set(delay);
			m_actionAnimation.Add(m_initDelay);
			m_actionAnimation.Execute();
			m_initPlayerPosition = playerPosition;

			m_airSoundSource = SoundLibrary.Get().PlaySound(SoundLibrary.EffectList.MinigunAir, gameObject, true);
			m_airSoundSource.loop = true;
		}
		
		public void SetTargetPos(Vector3 position) {
			m_currentTarget = position;
		}

		private void CastRays(Vector3 rayDir, float distance) {
			RaycastHit hit;
			// The ray starts one displacement behind the last position and spans twice its length,
			// ending at the current position. Example: last (0,0,0) and now (1,0,0) give a ray
			// from (-1,0,0) to (1,0,0). Only the first hit is processed.
			if (Physics.Raycast(m_lastPos - rayDir, rayDir, out hit, distance * 2f, 
				m_wallLayer | m_playerLayer | m_platformLayer | m_enemyCollidesWithEnemiesLayer)) {
				ProcessCollision(hit.collider, hit.point);
			}
		}

		private void ProcessCollision(Collider other, Vector3 collisionPoint) {
			// Velocity is saved before it is zeroed so Die and the particles can use the impact
			// direction.
			m_lastVelocity = m_myRigidbody.velocity;
			transform.position = collisionPoint;
			m_myRigidbody.velocity = Vector3.zero;
			m_myRigidbody.angularVelocity = Vector3.zero;

			if (other.CompareTag("Player")) {
				PlayerStats player = other.GetComponent(typeof(PlayerStats)) as PlayerStats;
				// An attacking or dead player is not hurt, but the square is still destroyed.
				if (!player.c_attackCircle.IsAttacking() && player.IsAlive()) {
					player.Hit(PlayerStats.KillCause.Attack);

					GameObject[] chunks = player.c_dieAndRespawn.chunks;
					// Each player chunk gets 3 units/s outward from the square plus a 10 units/s
					// push along the approach direction.
					Vector3 forwardImpact = (player.transform.position - m_lastPos).normalized * 10f;
					for (int i = 0; i < chunks.Length; i++) {
						Rigidbody chunk = chunks[i].GetComponent<Rigidbody>();
						Vector3 externalChunkForce = chunk.transform.position - transform.position;
						chunk.velocity += externalChunkForce.normalized * 3f + forwardImpact;
					}
				}

				// Passing the player centres the explosion on them.
				Die(player, Enemy.DieCause.Unknown);
			} else if (other.CompareTag("Enemy")) {
				Enemy otherEnemy = other.GetComponent<Enemy>();
				if (otherEnemy != null) {
					otherEnemy.dieImpactPower = 5f;
					otherEnemy.dieImpactOrigin = transform.position;
					otherEnemy.dieImpact = m_myRigidbody.velocity * 0.5f;
					otherEnemy.Die(null, -1, Enemy.DieCause.Unknown);
				}
				Die(null, Enemy.DieCause.Unknown);
			} else {
				bool isWall = other.CompareTag("Wall");
				bool isPlatform = other.CompareTag("Platform");

				if (isWall || isPlatform) {
					// The colour comes from a two-sided mesh's front colour if present, else the
					// first child renderer's material, else white.
					Color other_COLOR = Color.white;

					TwoSidedMeshControl twoSided = other.gameObject.GetComponentInChildren(typeof(TwoSidedMeshControl)) as TwoSidedMeshControl;
					if (twoSided) {
						other_COLOR = twoSided.GetFrontColor();
					} else {
						Renderer renderer = other.gameObject.GetComponentInChildren(typeof(Renderer)) as Renderer;
						if (renderer) {
							other_COLOR = renderer.material.color;
						}
					}

					// Particulas de colision
					CollisionParticles particles = InstancePoolManager<CollisionParticles>.Get().GetInstance();
					// Particles face opposite the velocity saved before the stop.
					particles.Setup(collisionPoint, -m_lastVelocity.normalized, other_COLOR);
					
					if (isPlatform) {
						// A hit platform is nudged 0.2 units/s away from the square.
						Vector3 offset3d = other.transform.position - transform.position;
						other.GetComponent<Rigidbody>().velocity +=
								offset3d.normalized * 0.2f;
					}
				}
				Die(null, Enemy.DieCause.Unknown);
			}
			// Every collision plays the explosion sound, ends the air loop and shakes the camera.
			SoundLibrary.Get().PlaySound(SoundLibrary.EffectList.MinigunSquareExplode, gameObject);
			StopAirSoundLoop();

			m_shakeOnCollide.Execute();
		}

		private void StopAirSoundLoop() {
			if (m_airSoundSource != null) {
				m_airSoundSource.Stop();
				m_airSoundSource.loop = false;
			}
			// Cleared in all cases, so later calls do nothing.
			m_airSoundSource = null;
		}

		public bool HasFinished() {
			// True only after Die has run and the explosion animation has finished.
			return m_state == State.Disappearing && !m_actionAnimation.isActive;
		}

		public override void Die(PlayerStats player, Enemy.DieCause dieCause) {
			// The Disappearing guard makes repeated Die calls do nothing, whether they come from
			// collisions or from outside.
			if (m_state == State.Disappearing) {
				return;
			}
			m_state = State.Disappearing;
			m_myRenderer.enabled = false;
			// Without a player, fragments burst at speed 3 from 0.2 units along the last impact
			// direction. With a player, they burst at speed 7 from the player's position,
			// inheriting the player's velocity.
			Vector3 pos = transform.position + m_lastVelocity.normalized * 0.2f;
			Vector3 initialVelocity = Vector3.zero;
			float initialSpeed = 3f;
			if (player != null) {
				initialVelocity = player.GetComponent<Rigidbody>().velocity;
				pos = player.transform.position;
				initialSpeed = 7f;
			}
			m_chunksExplodeAction.Set(pos, initialSpeed, initialVelocity);
			m_actualExplosion.Clear();
			m_actualExplosion.Add(m_triangleSplitter.GenerateScaleInterpolation(new Vector3(0.1f, 0.1f, 1f), 
				0.5f, 0.7f, 0.2f, 0.4f, lemon.Ease.InCubic));
			m_actualExplosion.Add(m_chunksExplodeAction);
			m_actionAnimation.Stop();
			m_actionAnimation.Clear();
			m_actionAnimation.Add(m_explodeList);
			m_actionAnimation.Execute();
			m_myRigidbody.velocity = Vector3.zero;
		}

		/// <summary>
		/// Tints the square and its trail before the base class applies its own colour.
		/// </summary>
		public override void SetColor(Color color) {
			m_myRenderer.material.color = color;
			m_trailTail.SetMaterialColor(color);

			base.SetColor(color);
		}
			
		void OnDrawGizmos() {
			Gizmos.color = Color.white;
			
			// Because m_lastPos already holds the current position, this draws from the previous
			// position to one step beyond, shifted one step ahead of the cast ray.
			Gizmos.DrawRay(m_lastPos - m_lastRayDir, m_lastRayDir * 2f);	
		}
	}
}
