/*
 * A pooled enemy that appears, drifts slowly toward the nearest player and, once a player comes
 * within range, speeds up and counts down to an explosion that hits players and other enemies.
 * DoUpdate runs a state machine from Anticipation through Appearing, Patrolling, Seeking and
 * Exploding, calling ProcessSeeking to steer in the two moving states. ProcessSeeking steers by
 * adding angular velocity around z and thrusting along the mine's own up axis, so the path comes
 * from turning the heading. Wall hits, player attacks and enemy impacts only knock the mine back
 * and briefly stun its steering. TriggerExplosion replays the action built once in Init, and a
 * wait action inside it decides when OnTriggerEnter deals damage.
 */
using UnityEngine;
using System.Collections.Generic;

namespace flatHeroes
{
	public class SeekingMine : Enemy 
	{
		public lemon.TrailTail m_trailTail;

		/// <summary>
		/// Thrust per second along transform.up; the resulting speed is capped by
		/// m_currentMaxSpeed, which is set to m_maxSpeedWhenPatrolling or m_maxSpeed each update
		/// depending on state.
		/// </summary>
		private float m_acceleration = 20f;
		private float m_maxSpeed = 2f;
		private float m_maxSpeedWhenPatrolling = 0.3f;
		private float m_angularAcceleration = 200f;
		/// <summary>
		/// Turn rate used for wall and platform avoidance, further scaled by the inverse squared
		/// distance to the cast hit.
		/// </summary>
		private float m_angularAccelerationAvoidance = 400f;
		private float m_angularMaxSpeed = 40f;
		private float m_angularFriction = 3.5f;
		private float m_friction = 2f;
		/// <summary>
		/// Bounce speed along the contact normal after touching a wall or platform.
		/// </summary>
		private float m_repellingForce = 3f;
		/// <summary>
		/// Knockback speed away from an attacking player in Die.
		/// </summary>
		private float m_repellingFromAttackVelocity = 10f;

		private float m_extraFrictionWhileStunned = 6f;
		/// <summary>
		/// Counts down from m_explosionCountdown (3 s) while Seeking; explosion fires at zero or
		/// below.
		/// </summary>
		private float m_timeToExplode;
		/// <summary>
		/// Patrol switches to Seeking when the target is closer than this, compared squared (under
		/// 9).
		/// </summary>
		private float m_minDistanceToFollow = 3f;
		private float m_explosionCountdown = 3f;

		private float m_defaultRadius = .3f;
		private float m_explosionRadius = 2f;
		private float m_currentMaxSpeed;
		/// <summary>
		/// Seconds left during which ProcessSeeking applies extra friction and skips all steering.
		/// </summary>
		private float m_stunnedAfterAttack;

		/// <summary>
		/// Line-of-sight casts toward the player start only after this much lifetime.
		/// </summary>
		private float m_prepareTime = .2f;
		private bool m_paused;
		/// <summary>
		/// Cycles 0, 1, 2: stages 0 and 1 cast toward the player, only stage 0 casts for walls,
		/// spreading the casts over frames.
		/// </summary>
		private int m_updateStage;

		private lemon.ActionParallelList m_explodeAction = new lemon.ActionParallelList();

		private lemon.Circle m_circle, m_circlePulse;

		private enum State { Anticipation, Appearing, Patrolling, Seeking, Exploding, Off }

		private PlayerStats m_currentTarget;
		private Rigidbody m_myRigidbody;
		private SphereCollider m_myCollider;
		/// <summary>
		/// Seconds since the last target search; ProcessSeeking searches again once it passes 0.5.
		/// </summary>
		private float m_dynamicTargettingTimer;
		private int m_wallLayer;
		private int m_platformLayer;
		private int m_enemyLayer;
		private Color m_initColor, m_finalColor;

		private float m_lifeTime;
		private float m_scenarioWidth;
		private State m_state;

		private Vector3 dyingOrigin;

		private PlayerChunkExplosionReaction m_chunksReact;
		private PlayerChunkExplosionReaction m_specificPlayerChunksReact;

		lemon.ActionParallelList m_appearAction = new lemon.ActionParallelList();
		/// <summary>
		/// Reset to 0.2 s at explosion and added to m_explodeAction with a 0.2 s delay;
		/// OnTriggerEnter damages only while it is active.
		/// </summary>
		lemon.WaitAction m_damageWindow = new lemon.WaitAction(0);

		public override void Init ()
		{
			//// Circle
			m_circle = lemon.Circle.GenerateGameObject();
			// The body circle is offset 0.01 along -z from the pulse circle, which sits at z 0.
			m_circle.name = "SeekingMine circle";
			m_circle.transform.parent = transform;
			m_circle.transform.localScale = Vector3.one;
			m_circle.transform.localPosition = -Vector3.forward * 0.01f;
			m_circle.inRadius = 0;
			m_circle.outRadius = m_defaultRadius;
			m_circle.numSegments = 5;
			m_circle.space = 0;
			m_circle.Init();

			Shader shader1 = Shader.Find("Transparent/Diffuse");

			// The pulse uses a transparent shader so the 0.3 alpha set in SetColor takes effect.
			m_circlePulse = lemon.Circle.GenerateGameObject();
			m_circlePulse.material.shader = shader1; 
			
			m_circlePulse.name = "SeekingMine circlePulse";
			m_circlePulse.transform.parent = transform;
			m_circlePulse.transform.localScale = Vector3.one;
			m_circlePulse.transform.localPosition = Vector3.zero;
			m_circlePulse.inRadius = 0;
			m_circlePulse.outRadius = 0;
			m_circlePulse.numSegments = 5;
			m_circlePulse.space = 0;
			m_circlePulse.Init();

			//// Layer Masks
			m_wallLayer = 1 << LayerMask.NameToLayer("WallLayer");
			// Each mask is a bit mask (1 shifted by the layer index); the enemy mask joins two
			// layers and is inverted in the player cast so enemies don't block it.
			m_platformLayer = 1 << LayerMask.NameToLayer("PlatformLayer");
			m_enemyLayer = ( 1 << LayerMask.NameToLayer("Enemy") ) | ( 1 << LayerMask.NameToLayer("EnemyCollidesWithEnemies") );

			// The body starts at zero radius; the appear action grows it in DoUpdate.
			m_circle.outRadius = 0f;
			m_circle.Init();

			// Its origin is moved to the mine's position in TriggerExplosion.
			m_chunksReact = new PlayerChunkExplosionReaction(transform.position, 1,2);
			m_chunksReact.explosionFallOff = PlayerChunkExplosionReaction.ExplosionFallOff.Linear;

			// In order: a short pulse of the body, the chunk reaction, then the blast ring growing
			// to m_explosionRadius (2).
			lemon.ActionList expand = new lemon.ActionList();
			expand.Add(new lemon.Circle.ExpandCircleAction( m_circle, 0f, m_defaultRadius * 1.1f, 0, m_defaultRadius*.6f, .3f, 1f, 0f, lemon.Ease.OutQuad));
			expand.Add(m_chunksReact);
			//										startInRadius,  startOutRadius, endInRadius, endOutRadius, expandTime, totalTime, startTime
			expand.Add(new lemon.Circle.ExpandCircleAction( m_circle, 0f, m_defaultRadius * .8f, m_explosionRadius, m_explosionRadius, 0.5f, 1.5f, .1f, lemon.Ease.Explosion) );

			// Parallel blast: damage window after 0.2 s, trail hide, expansion, sound, and a
			// camera shake after 0.3 s.
			m_explodeAction.AddWithDelay( m_damageWindow, 0.2f );
			m_explodeAction.Add( m_trailTail.GenerateHideTrailTail( 0.2f ) );
			m_explodeAction.Add(expand);
			m_explodeAction.Add(new SoundLibrary.PlaySoundAction( SoundLibrary.EffectList.SeekingMineExplode, gameObject ));
			m_explodeAction.AddWithDelay(new lemon.ShakeCameraAction(0.05f, 5, 0.05f), 0.3f);
			
			// Filled per struck player in OnTriggerEnter.
			m_specificPlayerChunksReact = new PlayerChunkExplosionReaction(Vector3.zero, 0, 0);
			base.Init();
		}
		
		public override void Reset()
		{
			base.Reset();
			// Circles are null if Reset runs before Init.
			if (m_circle != null)
			{
				m_circle.outRadius = 0;
				m_circle.numSegments = 5;
				m_circle.UpdateVertices();

				m_circlePulse.inRadius = 0;
				m_circlePulse.outRadius = 0;
				m_circlePulse.UpdateVertices();
			}
			m_stunnedAfterAttack = 0;
			
			m_myRigidbody = GetComponent<Rigidbody>();
			m_myCollider = GetComponent<SphereCollider>();
			// The explosion turns the collider into a trigger and grows it, so it is restored to
			// solid at the default radius.
			m_myCollider.isTrigger = false;
			m_myCollider.enabled = true;
			m_myCollider.radius = m_defaultRadius;
			
			m_state = State.Anticipation;
			m_lifeTime = 0;
			m_dynamicTargettingTimer = 0;
			m_trailTail.ClearTrail();
			m_trailTail.StopEmitting();

			m_initColor = StyleManager.currentPalette.enemy;
			m_finalColor = StyleManager.currentPalette.attack;

			// Stops actions left running from a previous life of this pooled instance.
			m_explodeAction.Stop();
			m_appearAction.Stop();
			m_paused = false;
		}

		public override bool OnSpawn (float spawnedWithDelay)
		{
			m_trailTail.StopEmitting();
			// Cached for the platform edge test in ProcessSeeking.
			m_scenarioWidth = m_gameManagersSet.scenarioArea.GetWidth();
			m_trailTail.trailAnchorParent = transform.parent;
			return base.OnSpawn(spawnedWithDelay);
		}

		override protected lemon.Action GetAppearSoundAction()
		{
			return new SoundLibrary.PlaySoundAction( SoundLibrary.EffectList.SeekingMineAppear, gameObject );
		}
		
		/// <summary>
		/// Advances the mine with a delta supplied by the caller; while paused the delta is zero,
		/// so BasicUpdate still runs but timers and movement stand still.
		/// </summary>
		public void DoUpdate(float myDeltaTime)
		{
			if (!initialized)
			{
				return;
			}
			if (m_paused)
			{
				myDeltaTime = 0;
			}
			
			BasicUpdate(myDeltaTime);
			
			// While hiding or frozen, lifetime and state do not advance.
			if (m_hideAction.IsActive() || m_fronzen)
			{
				return;
			}
			m_lifeTime += myDeltaTime;

			switch (m_state) 
			{
				// Lasts one update: halts the body, makes it a trigger so it pushes nothing while
				// appearing, and queues the anticipation action followed by body growth after
				// m_anticipationDuration.
				case State.Anticipation:
				{
					m_myRigidbody.velocity = Vector3.zero;
					m_myRigidbody.angularVelocity = Vector3.zero;
					m_myCollider.isTrigger = true;

					m_appearAction.Stop();
					m_appearAction.Clear();
					m_appearAction.Add(GetAnticipationAction());
					m_appearAction.AddWithDelay(m_circle.Expand(0, 0, 0, m_defaultRadius, 0.5f, 0,0, lemon.Ease.OutBack), m_anticipationDuration);
					m_appearAction.Execute();

					m_state = State.Appearing;
				} break;
				
				case State.Appearing:
				{
					// When the appear action finishes the collider turns solid and patrolling
					// begins.
					if (!m_appearAction.isActive)
					{
						m_myCollider.isTrigger = false;
						m_state = State.Patrolling;
						//// Trail tail
						m_trailTail.ShowTrailTail().Execute();
					}
				} break;

				case State.Patrolling:
				{
					m_currentMaxSpeed = m_maxSpeedWhenPatrolling;
					ProcessSeeking(myDeltaTime);

					if (m_currentTarget != null)
					{
						Vector3 disp2Target = m_currentTarget.transform.position - transform.position;
						// Example: a target 2.5 away gives 6.25, under 9, so seeking starts and
						// the countdown is set to 3.
						if (disp2Target.sqrMagnitude < m_minDistanceToFollow * m_minDistanceToFollow) 
						{
							m_state = State.Seeking;

							m_gameManagersSet.soundEffectPlayer.PlaySound(SoundLibrary.EffectList.SeekingMineTarget, gameObject);
				
							m_timeToExplode = m_explosionCountdown;

							// The pulse ring grows to three times the body radius (0.9).
							float finalRadius = m_defaultRadius * 3;
							m_circlePulse.Expand(0,0, finalRadius, finalRadius, 0.6f, 1.2f, 0.1f, lemon.Ease.OutBackLight, lemon.Ease.OutBackLight).Execute();
						}
					}
				} break;
				
				case State.Seeking:
				{
					m_currentMaxSpeed = m_maxSpeed;
					ProcessSeeking(myDeltaTime);
				
					m_timeToExplode -= myDeltaTime;
					if (m_timeToExplode <= 0)
					{
						TriggerExplosion();
					}
					else
					{
						// Color interpolation
						float lerp = m_timeToExplode/m_explosionCountdown;
						// lerp runs from 1 down to 0 as the countdown ends, fading from the enemy
						// colour to the attack colour; lerp2 is a sine whose phase speeds up as
						// lerp falls, mapped to 0..1 and sharpened, so the body radius throbs
						// between 0.36 and 0.42 faster near the end.
						float lerp2 = lemon.Easings.InQuintic( (Mathf.Sin( (m_explosionCountdown - m_timeToExplode)*15f * lemon.Easings.InSin(1f - lerp)) + 1f ) * 0.5f);
						color = Color.Lerp( m_finalColor, m_initColor , lerp);
						m_circle.outRadius = Mathf.Lerp(m_defaultRadius*1.2f, m_defaultRadius*1.4f, lerp2);
						m_circle.UpdateVertices();
					}
				} break;
				
				case State.Exploding:
				{
					// The collider, already a trigger, follows the growing blast ring so
					// OnTriggerEnter catches what it reaches.
					m_myCollider.radius = m_circle.outRadius;
					// When the blast finishes the mine dies with no player and returns to the
					// pool.
					if (!m_explodeAction.IsActive())
					{
						base.Die(null, -1, Enemy.DieCause.Unknown);
						Remove();
					}
				} break;
			}
		}
		
		/// <summary>
		/// Steers one frame: refreshes the target, applies friction, then turns toward the target
		/// and away from walls and pushes forward, clamping both speeds.
		/// </summary>
		void ProcessSeeking(float myDeltaTime)
		{
			// Searches again when there is no target, it is dead, or 0.5 s have passed.
			if (m_currentTarget == null || !m_currentTarget.IsAlive() || m_dynamicTargettingTimer > 0.5f)
			{
				m_dynamicTargettingTimer = 0;
				m_currentTarget = FindClosestPlayer();
			}

			// During replay only target selection runs; movement is left untouched.
			if (replayableEnemy != null && replayableEnemy.IsReplaying()) 
			{
				return;
			}
			
			m_dynamicTargettingTimer += myDeltaTime;
			
			// Friction removes f*dt of the velocity, e.g. f 2 and dt 0.02 drop 4 percent per
			// frame.
			m_myRigidbody.velocity = m_myRigidbody.velocity - m_myRigidbody.velocity*m_friction*myDeltaTime;
			m_myRigidbody.angularVelocity = m_myRigidbody.angularVelocity - m_myRigidbody.angularVelocity*m_angularFriction*myDeltaTime;
			if (m_stunnedAfterAttack > 0)
			{
				m_myRigidbody.velocity = m_myRigidbody.velocity - m_myRigidbody.velocity*m_extraFrictionWhileStunned*myDeltaTime;
				m_stunnedAfterAttack -= myDeltaTime;
				return;
			}
			
			m_updateStage = (m_updateStage + 1) % 3;

			bool playerDetected = false;
			if (m_updateStage <= 1 && m_lifeTime > m_prepareTime && m_currentTarget != null)
			{
				Vector3 disp2Target = (m_currentTarget.transform.position - transform.position).normalized;
				RaycastHit hit3;
				// Only looks when the target is within about 120 degrees of the heading (dot above
				// -0.5); the cast starts 0.1 toward the target, and the player counts as seen only
				// if it is the first thing hit.
				float dotValue = Vector3.Dot(transform.up, disp2Target);
				if (dotValue > -0.5f && Physics.SphereCast(transform.position + disp2Target*0.1f, 0.1f, disp2Target, out hit3, Mathf.Infinity, ~m_enemyLayer))
				{
					playerDetected |= hit3.collider.CompareTag(PlayerStats.playerTag);
				}
			}
			
			RaycastHit hit2;
			// Wall avoidance runs only on stage 0 and only when the player is not seen, casting
			// ahead along transform.up.
			if (m_updateStage == 0 && !playerDetected && Physics.SphereCast(transform.position, 0.3f, transform.up, out hit2, Mathf.Infinity, m_wallLayer | m_platformLayer))
			{
				float disp2SquareMagnitude = (hit2.point - transform.position).sqrMagnitude;
				// Inverse squared distance, floored at 0.001 (max 1000); a hit 0.5 away gives 4.
				float safeFactor = 1f/Mathf.Max(0.001f, disp2SquareMagnitude);
				float dir = 1;
				// For a platform, its ends lie half localScale.x along its right axis; if one end
				// is within 0.2 of the square bound of plus or minus half the scenario width, the
				// mine turns toward the other end, otherwise toward the hit point's side of the
				// platform centre.
				if (hit2.collider.CompareTag("Platform"))
				{
					Vector3 diff = hit2.point - hit2.collider.transform.position;
					Transform t = hit2.collider.transform;
					float bound = m_scenarioWidth * 0.5f;

					Vector3 p1 = t.position + t.right * t.localScale.x * 0.5f;
					Vector3 p2 = t.position - t.right * t.localScale.x * 0.5f;

					if (p1.x + 0.2f > bound || p1.y + 0.2f > bound || p1.x - 0.2f < -bound || p1.y - 0.2f < -bound)
					{
						diff = p2 - hit2.collider.transform.position;
						Vector3 targetDir = diff.normalized;
						dir = GetRotDir(transform.up, targetDir) * Mathf.Clamp(disp2SquareMagnitude + Vector3.Dot(transform.up, targetDir), 0.1f, 10);
					}
					else if (p2.x + 0.2f > bound || p2.y + 0.2f > bound || p2.x - 0.2f < -bound || p2.y - 0.2f < -bound)
					{
						diff = p1 - hit2.collider.transform.position;
						Vector3 targetDir2 = diff.normalized;
						dir = GetRotDir(transform.up, targetDir2) * Mathf.Clamp(disp2SquareMagnitude + Vector3.Dot(transform.up, targetDir2), 0.1f, 10);
					}
					else
					{
						dir = GetRotDir(transform.up, diff.normalized);
					}
				}
				else if (hit2.collider.CompareTag("Wall") && disp2SquareMagnitude < 2f)
				{
					// A wall closer than about 1.41 gives a fixed gentle turn.
					dir = -0.2f;
				}
				
				if (m_lifeTime < m_prepareTime)
				{
					// Squaring makes dir non-negative during the prepare time and weaker when
					// below 1.
					dir *= dir;
				}
				m_myRigidbody.angularVelocity = m_myRigidbody.angularVelocity + (Vector3.forward) * myDeltaTime * safeFactor * m_angularAccelerationAvoidance * dir;
			}

			//// MOVE
			if (m_currentTarget != null)
			{
				Vector3 disp2Target = m_currentTarget.transform.position - transform.position;
				// The multiplier is the dot with the unnormalized displacement, so it grows with
				// distance and alignment, floored at 0.4, then cut to 40 percent without line of
				// sight.
				float accelMultiplier = Mathf.Max(0.4f, Vector3.Dot(transform.up, disp2Target));
				if (!playerDetected)
				{
					accelMultiplier *= 0.4f;
				}
				m_myRigidbody.angularVelocity = m_myRigidbody.angularVelocity + (Vector3.forward) * GetRotDir(transform.up, disp2Target.normalized) * myDeltaTime * m_angularAcceleration * accelMultiplier;
			}

			float safeMultiplier = 1;
			if (m_currentTarget != null)
			{
				// Squared distance clamped to 0.7..5 then divided by 5 gives 0.14..1; a target 1
				// away gives 0.2 thrust.
				safeMultiplier = Mathf.Clamp((m_currentTarget.transform.position - transform.position).sqrMagnitude, 0.7f, 5)/5;
			}
			m_myRigidbody.velocity = m_myRigidbody.velocity + transform.up * myDeltaTime * m_acceleration * safeMultiplier;
			m_myRigidbody.angularVelocity = Vector3.ClampMagnitude( m_myRigidbody.angularVelocity, m_angularMaxSpeed );
			// The speed cap ramps up linearly over the first 0.5 s of life.
			m_myRigidbody.velocity = Vector3.ClampMagnitude(m_myRigidbody.velocity, m_currentMaxSpeed * Mathf.Min(m_lifeTime/ 0.5f, 1));
		}
		
		void OnCollisionEnter(Collision collision) 
		{
			if (replayableEnemy != null && replayableEnemy.IsReplaying()) 
			{
				return;
			}
			
			// Only moving states bounce: velocity is replaced by the first contact normal times 3
			// and steering pauses for 0.1 s.
			if ((m_state == State.Seeking || m_state == State.Patrolling) && ( collision.gameObject.CompareTag("Platform") || collision.gameObject.CompareTag("Wall") )) 
			{
				if (collision.contacts.Length > 0)
				{
					m_stunnedAfterAttack = 0.1f;
					m_myRigidbody.velocity = collision.contacts[0].normal * m_repellingForce;
				}
			}
		}

		/// <summary>
		/// Stops the blast action first, then hides the body and the trail together.
		/// </summary>
		protected override lemon.Action SetupHideAction()
		{
			lemon.ActionParallelList paralleList = new lemon.ActionParallelList();
			paralleList.Add(base.SetupHideAction());
			paralleList.Add(m_trailTail.GenerateHideTrailTail( 0.3f ));

			lemon.ActionList list = new lemon.ActionList();
			list.Add(new lemon.StopAction(m_explodeAction));
			list.Add(paralleList);
			return list;
		}

		/// <summary>
		/// Records the explosion for replay when a replay object is attached, treating it as a
		/// ReplayableSeekingMine.
		/// </summary>
		public void TriggerExplosion()
		{
			if (replayableEnemy != null) 
			{
				ReplayableSeekingMine replayable = replayableEnemy as ReplayableSeekingMine;
				replayable.RegisterExplosion();
			}
			
			color = m_finalColor;
			// More segments so the blast ring is drawn round.
			m_circle.numSegments = 32;
			m_circle.UpdateVertices();
			m_damageWindow.Set(0.2f);
			m_chunksReact.origin = transform.position;

			m_explodeAction.Execute();
			
			// As a trigger the collider reports overlaps to OnTriggerEnter instead of pushing.
			m_myCollider.isTrigger = true;
			m_myRigidbody.velocity = Vector3.zero;
			m_myRigidbody.angularVelocity = Vector3.zero;
			
			m_state = State.Exploding;
		}

		/// <summary>
		/// Returns the z of the cross product, the sine of the angle for unit vectors: up (0,1,0)
		/// to (1,0,0) gives -1. Nearly parallel vectors give 1 when opposite, to break the tie, or
		/// 0 when aligned.
		/// </summary>
		private float GetRotDir(Vector3 currentDir, Vector3 targetDir)
		{
			Vector3 cross = Vector3.Cross(currentDir, targetDir);
			float val = Vector3.Dot( cross, Vector3.forward );
			if(Mathf.Abs( val ) > 0.1f)
			{
				return val;
			}
			
			if(Vector3.Dot(currentDir, targetDir) < 0)
			{
				return 1;
			}
			
			return 0;
		}

		void OnTriggerEnter(Collider other)
		{
			if (replayableEnemy != null && replayableEnemy.IsReplaying()) 
			{
				return;
			}
			
			if (m_hideAction.IsActive())
			{
				return;
			}
			
			// Damage happens only while exploding inside the window, and not during replay or
			// hiding.
			if (m_state == State.Exploding && m_damageWindow.isActive) 
			{
				if(other.CompareTag(PlayerStats.playerTag))
				{
					PlayerStats p = other.GetComponent(typeof(PlayerStats)) as PlayerStats;
					if (p.IsAlive())
					{
						p.Hit(PlayerStats.KillCause.Enemy);
						// The struck player's chunks scatter from the mine with power 6 over the
						// blast radius.
						m_specificPlayerChunksReact.Set(p, transform.position, 6, m_explosionRadius);
						m_specificPlayerChunksReact.Execute();
					}
				}
				else if (other.CompareTag("Enemy"))
				{
					Enemy e = other.GetComponent(typeof(Enemy)) as Enemy;
					if (e != null)
					{
						e.dieImpact = Vector3.zero;
						// Enemies die with an impact from the mine's position at power 8; another
						// SeekingMine treats this as knockback in its own Die.
						e.dieImpactOrigin = transform.position;
						e.dieImpactPower = 8;
						e.Die(null, -1, Enemy.DieCause.Unknown);
					}
				}
			}
		}

		/// <summary>
		/// Attacks never kill the mine; in moving states they knock it back and stun it for 0.2 s,
		/// and in other states they do nothing.
		/// </summary>
		public override void Die(PlayerStats player, int attackID, Enemy.DieCause dieCause) 
		{
			if (m_hideAction.IsActive()){
				return;
			}
			if (m_state == State.Seeking || m_state == State.Patrolling) 
			{
				if (player != null)
				{
					m_stunnedAfterAttack = 0.2f;
					m_myRigidbody.velocity = (transform.position - player.transform.position).normalized * m_repellingFromAttackVelocity;
				}
				else if (dieImpact.sqrMagnitude > 0.000001f || dieImpactOrigin.sqrMagnitude > 0.000001f)
				{
					m_stunnedAfterAttack = 0.2f;
					// Impact knockback: a power 8 blast pushes it at 5.2 away from the impact
					// origin.
					m_myRigidbody.velocity = (transform.position - dieImpactOrigin).normalized * dieImpactPower * 0.65f;
				}
			}
		}

		/// <summary>
		/// 0.2 while seeking, 0.5 while exploding, 0 otherwise.
		/// </summary>
		public override float GetAwesomeScore ()
		{
			switch (m_state)
			{
				case State.Seeking:
				{
					return 0.2f;
				}
				
				case State.Exploding:
				{
					return 0.5f;
				}
				
				default:
				{
					return 0;
				}
			}
		}

		public void Pause()
		{
			m_paused = true;
		}
		
		public void Resume()
		{
			m_paused = false;
		}

		public override void SetColor (Color color)
		{
			// Before Init there is nothing to colour, so even the base call is skipped.
			if(m_circle == null)
			{
				return;
			}
			base.SetColor (color);
			
			m_circle.color = color;
			m_trailTail.SetMaterialColor(color);

			Color color2 = new Color( color.r, color.g, color.b ,0.3f);
			m_circlePulse.color = color2;
		}

		public override void Remove ()
		{
			// The Off check keeps the instance from being added to the pool twice.
			if (m_state != State.Off)
			{
				base.Remove ();
				InstancePoolManager<SeekingMine>.Get().AddInstanceToPool(this);
				m_state = State.Off;
			}
		}
		
	}
}
