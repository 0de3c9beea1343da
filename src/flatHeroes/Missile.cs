/*
 * A homing enemy that fades in, steers a rigidbody toward the nearest living player while turning
 * away from walls and platforms, and explodes on contact or injects into a player it touches.
 * DoUpdate runs a state machine that goes Anticipation, Appearing, Seeking, then Dying and finally
 * Off; Injection is entered only from OnCollisionEnter and ends when OnInjectionEnd calls Die.
 * ProcessSeeking sets velocities each frame, and the collision callbacks and Die change the state.
 * m_lifeTime is shared by all of these and gates the early prepare window. Reset puts a pooled
 * instance back into Anticipation, and Remove returns it to the pool.
 */
using System;
using lemon;
using static flatHeroes.SoundLibrary;
using UnityEngine;
using Action = lemon.Action;

namespace flatHeroes
{
	public class Missile : Enemy
	{
		public TrailTail m_trailTail;

		/// <summary>
		/// Thrust added along transform.up per second; the resulting speed is capped by maxSpeed,
		/// which ramps up over the first half second of lifetime.
		/// </summary>
		public float acceleration = 35f;

		public float maxSpeed = 4f;

		/// <summary>
		/// Scales the steering pull toward the target; angularAccelerationAvoidance scales obstacle
		/// avoidance, which is further multiplied by 1/squared distance to the obstacle.
		/// </summary>
		public float angularAcceleration = 200f;

		public float angularAccelerationAvoidance = 500f;

		public float angularMaxSpeed = 15f;

		/// <summary>
		/// Angular damping per second: with friction 2.5 and a 0.02 s frame, angular velocity loses
		/// 5% each seeking frame.
		/// </summary>
		public float friction = 2.5f;

		/// <summary>
		/// Speed per second added away from a touched collider during the first 1.5 ×
		/// m_prepareTime, which is 0.3 s, instead of dying.
		/// </summary>
		public float repellingForce = 50f;

		public Triangle c_triangle;

		private PlayerStats m_currentTarget;

		private float m_lastDistanceToTargetSqr;

		/// <summary>
		/// Counts up while seeking; once past 0.5 s the closest player is looked up again.
		/// </summary>
		private float m_dynamicTargettingTimer;

		/// <summary>
		/// The four layer fields hold bitmasks built by shifting 1 by the layer index, ready to OR
		/// together for physics queries.
		/// </summary>
		private int m_wallLayer;

		private int m_platformLayer;

		private int m_playerLayer;

		private int m_enemyLayer;

		private Action m_screenShackeAction;

		private CallPlaySoundAction m_missileCrashSoundAction;

		private AudioSource m_chaseLoopSource;

		/// <summary>
		/// Accumulates from Reset in every state, including anticipation, but pauses while hiding
		/// or frozen.
		/// </summary>
		private float m_lifeTime;

		private Rigidbody m_myRigidbody;

		private eMissileState m_state;

		private Vector3 dyingOrigin;

		/// <summary>
		/// Recomputed each seeking frame; it turns off obstacle avoidance, weakens target pull when
		/// false, and boosts GetAwesomeScore.
		/// </summary>
		private bool m_lastCanISeePlayer;

		private float injectionTime = 0.05f;

		/// <summary>
		/// Until lifetime passes this, there is no line-of-sight test, avoidance turn factors are
		/// squared, and player contacts are ignored.
		/// </summary>
		private float m_prepareTime = 0.2f;

		private ActionParallelList m_dyingAction = new ActionParallelList();

		private ActionParallelList m_appearAction = new ActionParallelList();

		public static PlayerStats trailerBWFPlayer = null;

		private enum eMissileState
		{
			Anticipation,
			Appearing,
			Seeking,
			Injection,
			Dying,
			Off
		}

		/// <summary>
		/// The triangle is initialised with a tall top and then collapsed to topPos 0, so the
		/// missile starts as a flat sliver that the appear action grows to 1.5.
		/// </summary>
		public override void Init()
		{
			c_triangle.topPos = 2f;
			c_triangle.downPos = 0f;
			c_triangle.overture = Mathf.PI / 4f;
			c_triangle.Init();
			m_wallLayer = 1 << LayerMask.NameToLayer("WallLayer");
			m_platformLayer = 1 << LayerMask.NameToLayer("PlatformLayer");
			m_playerLayer = 1 << LayerMask.NameToLayer("Player");
			m_enemyLayer = 1 << LayerMask.NameToLayer("Enemy") | 1 << LayerMask.NameToLayer("EnemyCollidesWithEnemies");
			InitEnemyExplosion(1);
			c_triangle.topPos = 0f;
			c_triangle.UpdateVertices();
			m_screenShackeAction = new ShakeCameraAction(0.05f, 5f, 0.05f);
			m_missileCrashSoundAction = new CallPlaySoundAction(m_gameManagersSet.soundEffectPlayer, EffectList.MissileCrash, base.gameObject);
			base.Init();
		}

		/// <summary>
		/// Prepares a pooled instance for reuse; the collider stays a trigger until the appear
		/// action finishes, so nothing bounces off the missile before it seeks.
		/// </summary>
		public override void Reset()
		{
			base.Reset();
			m_myRigidbody = GetComponent<Rigidbody>();
			base.transform.localScale = Vector3.one * 0.1689f;
			GetComponent<Renderer>().enabled = true;
			m_state = eMissileState.Anticipation;
			m_lifeTime = 0f;
			m_myRigidbody.velocity = Vector3.zero;
			m_myRigidbody.angularVelocity = Vector3.zero;
			m_dynamicTargettingTimer = 0f;
			m_trailTail.ClearTrail();
			m_trailTail.StopEmitting();
			c_triangle.MoveTop(1.5f, 0.2f, Ease.InOutSin).Stop();
			c_triangle.topPos = 0f;
			c_triangle.UpdateVertices();
			m_dyingAction.Stop();
			m_appearAction.Stop();
			StopChaseSoundLoop();
			GetComponent<Collider>().enabled = true;
			GetComponent<Collider>().isTrigger = true;
		}

		/// <summary>
		/// Anchors the trail to the missile's parent transform and starts it empty and not
		/// emitting; it is shown when seeking starts.
		/// </summary>
		public override bool OnSpawn(float spawnedWithDelay)
		{
			m_trailTail.trailAnchorParent = base.transform.parent;
			m_trailTail.ClearTrail();
			m_trailTail.StopEmitting();
			return base.OnSpawn(spawnedWithDelay);
		}

		protected override Action GetAppearSoundAction()
		{
			return new PlaySoundAction(EffectList.MissileAppear, base.gameObject);
		}

		/// <summary>
		/// Expected to be called every frame from outside; the state logic and lifetime are skipped
		/// while the hide action runs or the enemy is frozen.
		/// </summary>
		public void DoUpdate()
		{
			if (!initialized)
			{
				return;
			}
			BasicUpdate();
			if (m_hideAction.IsActive() || m_fronzen)
			{
				return;
			}
			m_lifeTime += Time.deltaTime;
			switch (m_state)
			{
			case eMissileState.Anticipation:
				if (m_enemyManager.areSpawnersBlocked)
				{
					// With spawners blocked, base Die is called directly, so none of the missile's
					// crash sound, shake or explosion is built before removal.
					base.Die(null, -1, DieCause.Unknown);
					Remove();
					break;
				}
				m_appearAction.Stop();
				m_appearAction.Clear();
				m_appearAction.Add(GetAnticipationAction());
				// The top grows from 0 to 1.5 over 0.2 s, starting after m_anticipationDuration,
				// in parallel with the anticipation action.
				m_appearAction.AddWithDelay(c_triangle.MoveTop(1.5f, 0.2f, Ease.OutSin), m_anticipationDuration);
				m_appearAction.Execute();
				m_state = eMissileState.Appearing;
				break;
			case eMissileState.Appearing:
				if (!m_appearAction.isActive)
				{
					// The chase loop source is kept so StopChaseSoundLoop can end it on injection,
					// death, removal or reset.
					m_chaseLoopSource = m_gameManagersSet.soundEffectPlayer.PlaySound(EffectList.MissileChase, base.gameObject, true);
					m_chaseLoopSource.loop = true;
					GetComponent<Collider>().isTrigger = false;
					m_state = eMissileState.Seeking;
					m_trailTail.ShowTrailTail().Execute();
				}
				break;
			// The Injection state has no case, so the missile sits idle until OnInjectionEnd calls
			// Die.
			case eMissileState.Seeking:
				ProcessSeeking();
				break;
			case eMissileState.Dying:
				if (!m_dyingAction.IsActive())
				{
					Remove();
				}
				break;
			}
		}

		/// <summary>
		/// Sets angular and linear velocity each frame from three terms: obstacle avoidance, pull
		/// toward the target and forward thrust. Both results are then clamped.
		/// </summary>
		private void ProcessSeeking()
		{
			if (replayableEnemy != null && replayableEnemy.IsReplaying())
			{
				return;
			}
			// Retargets when there is no target, the target is dead, or 0.5 s have passed since
			// the last lookup.
			if (m_currentTarget == null || !m_currentTarget.IsAlive() || m_dynamicTargettingTimer > 0.5f)
			{
				m_dynamicTargettingTimer = 0f;
				m_currentTarget = FindClosestPlayer();
			}
			m_dynamicTargettingTimer += Time.deltaTime;
			m_myRigidbody.angularVelocity -= m_myRigidbody.angularVelocity * friction * Time.deltaTime;
			m_lastCanISeePlayer = false;
			if (m_lifeTime > m_prepareTime && m_currentTarget != null)
			{
				Vector3 toTarget = m_currentTarget.transform.position - base.transform.position;
				m_lastDistanceToTargetSqr = toTarget.sqrMagnitude;
				toTarget.Normalize();
				float targetAlignment = Vector3.Dot(base.transform.up, toTarget);
				// Sight is tested only when the nose faces within 60° of the target (dot > 0.5);
				// it counts only if the first hit on the player, wall or platform layers is tagged
				// as a player.
				if (targetAlignment > 0.5f && Physics.SphereCast(base.transform.position + toTarget * 0.1f, 0.1f, toTarget, out RaycastHit sightHit, float.PositiveInfinity, m_playerLayer | m_wallLayer | m_platformLayer))
				{
					m_lastCanISeePlayer |= sightHit.collider.CompareTag(PlayerStats.playerTag);
				}
			}

			RaycastHit obstacleHit;
			// Avoidance runs only without sight of the player: a 0.3-radius cast straight ahead
			// finds the nearest wall or platform. An obstacle 2 units away gives strength 1/4 =
			// 0.25, and the 0.001 floor caps strength at 1000.
			if (!m_lastCanISeePlayer && Physics.SphereCast(base.transform.position, 0.3f, base.transform.up, out obstacleHit, float.PositiveInfinity, m_wallLayer | m_platformLayer))
			{
				float sqrMagnitude = (obstacleHit.point - base.transform.position).sqrMagnitude;
				float avoidanceStrength = 1f / UnityEngine.Mathf.Max(0.001f, sqrMagnitude);
				float rotDir = 1f;
				if (obstacleHit.collider.CompareTag("Platform"))
				{
					Vector3 platformOffset = obstacleHit.point - obstacleHit.collider.transform.position;
					Transform platform = obstacleHit.collider.transform;
					float halfScenarioWidth = Game.Get().GetScenarioArea().GetWidth() * 0.5f;
					Vector3 platformRightEnd = platform.position + platform.right * platform.localScale.x * 0.5f;
					Vector3 platformLeftEnd = platform.position - platform.right * platform.localScale.x * 0.5f;
					// halfScenarioWidth is compared with both x and y, treating the area as a
					// square centred on the origin. If the right end is within 0.2 of an edge,
					// steering aims at the left end, and the reverse for the left end.
					if (platformRightEnd.x + 0.2f > halfScenarioWidth || platformRightEnd.y + 0.2f > halfScenarioWidth || platformRightEnd.x - 0.2f < 0f - halfScenarioWidth || platformRightEnd.y - 0.2f < 0f - halfScenarioWidth)
					{
						platformOffset = platformLeftEnd - obstacleHit.collider.transform.position;
						Vector3 normalized = platformOffset.normalized;
						// The turn is scaled by squared distance plus facing alignment, clamped to
						// 0.1–10.
						rotDir = GetRotDir(base.transform.up, normalized) * UnityEngine.Mathf.Clamp(sqrMagnitude + Vector3.Dot(base.transform.up, normalized), 0.1f, 10f);
					}
					else if (platformLeftEnd.x + 0.2f > halfScenarioWidth || platformLeftEnd.y + 0.2f > halfScenarioWidth || platformLeftEnd.x - 0.2f < 0f - halfScenarioWidth || platformLeftEnd.y - 0.2f < 0f - halfScenarioWidth)
					{
						platformOffset = platformRightEnd - obstacleHit.collider.transform.position;
						Vector3 normalized2 = platformOffset.normalized;
						rotDir = GetRotDir(base.transform.up, normalized2) * UnityEngine.Mathf.Clamp(sqrMagnitude + Vector3.Dot(base.transform.up, normalized2), 0.1f, 10f);
					}
					else
					{
						rotDir = GetRotDir(base.transform.up, platformOffset.normalized);
					}
				}
				else if (obstacleHit.collider.CompareTag("Wall") && sqrMagnitude < 2f)
				{
					Vector3 right = base.transform.right;
					Vector3 left = -base.transform.right;
					float leftWallDistanceSqr = float.PositiveInfinity;
					float rightWallDistanceSqr = float.PositiveInfinity;
					RaycastHit wallHit;
					if (Physics.Raycast(base.transform.position, left, out wallHit, float.PositiveInfinity, m_wallLayer))
					{
						leftWallDistanceSqr = (base.transform.position - wallHit.point).sqrMagnitude;
					}
					if (Physics.Raycast(base.transform.position, right, out wallHit, float.PositiveInfinity, m_wallLayer))
					{
						rightWallDistanceSqr = (base.transform.position - wallHit.point).sqrMagnitude;
					}
					rotDir = ((!(leftWallDistanceSqr > rightWallDistanceSqr)) ? (-100f) : 100f);
				}
				if (m_lifeTime < m_prepareTime)
				{
					// Squaring drops the sign and amplifies the value, so −100 becomes +10000
					// during the prepare window.
					rotDir *= rotDir;
				}
				m_myRigidbody.angularVelocity += Vector3.forward * Time.deltaTime * avoidanceStrength * angularAccelerationAvoidance * rotDir;
			}
			if (m_currentTarget != null)
			{
				Vector3 toCurrentTarget = m_currentTarget.transform.position - base.transform.position;
				// Pull is the forward projection of the target offset, so it is zero when the
				// target is behind and grows with distance ahead. It drops to 40% without sight.
				float targetPull = UnityEngine.Mathf.Max(0f, Vector3.Dot(base.transform.up, toCurrentTarget));
				if (!m_lastCanISeePlayer)
				{
					targetPull *= 0.4f;
				}
				m_myRigidbody.angularVelocity += Vector3.forward * GetRotDir(base.transform.up, toCurrentTarget.normalized) * Time.deltaTime * angularAcceleration * targetPull;
			}
			m_myRigidbody.velocity += base.transform.up * Time.deltaTime * acceleration;
			m_myRigidbody.angularVelocity = Vector3.ClampMagnitude(m_myRigidbody.angularVelocity, angularMaxSpeed);
			// The cap ramps linearly: at 0.25 s of lifetime speed is capped at 2, and from 0.5 s
			// at the full 4.
			m_myRigidbody.velocity = Vector3.ClampMagnitude(
				m_myRigidbody.velocity, maxSpeed * UnityEngine.Mathf.Min(m_lifeTime / 0.5f, 1f));
		}

		/// <summary>
		/// Any touch while seeking past the early window kills the missile. Before that it pushes
		/// away, using fixedDeltaTime because this is a physics callback.
		/// </summary>
		private void OnCollisionStay(Collision collision)
		{
			if (replayableEnemy != null && replayableEnemy.IsReplaying())
			{
				return;
			}
			if (m_hideAction.isActive)
			{
				return;
			}
			if (m_state == eMissileState.Seeking)
			{
				if (m_lifeTime < m_prepareTime * 1.5f)
				{
					Vector3 awayFromCollider = base.transform.position - collision.collider.transform.position;
					m_myRigidbody.velocity += awayFromCollider.normalized * Time.fixedDeltaTime * repellingForce;
					return;
				}
				if (collision.contacts.Length > 0)
				{
					// Fallback explosion origin, 0.2 along the first contact normal, used by Die
					// when no player or impact data is set.
					dyingOrigin = base.transform.position - collision.contacts[0].normal * 0.2f;
				}
				else
				{
					dyingOrigin = base.transform.position + base.transform.up * 0.2f;
				}
				bool hitWall = collision.collider.CompareTag("Wall");
				bool hitPlatform = collision.collider.CompareTag("Platform");
				if (hitWall || hitPlatform)
				{
					if (collision.contacts.Length > 0)
					{
						Color contactColor = Color.white;
						// Particle color comes from the hit object's TwoSidedMeshControl front
						// color, else its renderer's material color, else white.
						if (collision.gameObject.GetComponentInChildren(typeof(TwoSidedMeshControl)) is TwoSidedMeshControl twoSidedMeshControl)
						{
							contactColor = twoSidedMeshControl.GetFrontColor();
						}
						else if (collision.gameObject.GetComponentInChildren(typeof(Renderer)) is Renderer renderer)
						{
							contactColor = renderer.material.color;
						}
						Vector3 point = collision.contacts[0].point;
						Vector3 normal = collision.contacts[0].normal;
						CollisionParticles instance = InstancePoolManager<CollisionParticles>.Get().GetInstance();
						instance.Setup(point + normal * 0.05f, normal, contactColor);
						// The impact is the velocity reflected off the surface at half strength,
						// which Die later uses to throw the chunks.
						dieImpact = Vector3.Reflect(m_myRigidbody.velocity, normal) * 0.5f;
						dieImpactOrigin = point - normal * 0.2f;
						dieImpactPower = 3f;
					}
					if (hitPlatform)
					{
						Vector3 awayFromMissile = collision.collider.transform.position - base.transform.position;
						// Assumes the platform collider carries a Rigidbody; it is shoved 3
						// units/s away from the missile.
						collision.collider.GetComponent<Rigidbody>().velocity += awayFromMissile.normalized * 3f;
					}
				}
				Die(null, -1, DieCause.Unknown);
			}
		}

		/// <summary>
		/// A player hit past the prepare time switches the state to Injection, which keeps
		/// OnCollisionStay from killing the missile on later contact frames.
		/// </summary>
		private void OnCollisionEnter(Collision collision)
		{
			if (m_state != eMissileState.Seeking)
			{
				return;
			}
			if (m_lifeTime < m_prepareTime)
			{
				return;
			}
			if (collision.contacts.Length > 0 && collision.collider.CompareTag(PlayerStats.playerTag))
			{
				m_currentTarget = collision.collider.GetComponent(typeof(PlayerStats)) as PlayerStats;
				m_state = eMissileState.Injection;
				StopChaseSoundLoop();

				// In this test setting the player is hit at once and the injection ends
				// immediately; otherwise the injection runs for injectionTime.
				if (TestSettings.Get().initialState == TestSettings.InitialState.TrailerBigger)
				{
					if (m_currentTarget.IsAlive())
					{
						m_currentTarget.Hit(PlayerStats.KillCause.Enemy);
						OnInjectionEnd(m_currentTarget);
					}
				}
				else
				{
					StartInjection(m_currentTarget, injectionTime);
				}
			}
		}

		/// <summary>
		/// Each chunk of the killed player gets a 3-unit outward push from the missile plus 5 units
		/// along the missile's heading. Die then uses the player as the explosion origin.
		/// </summary>
		protected override void OnInjectionEnd(PlayerStats playerKilled)
		{
			GameObject[] chunks = playerKilled.c_dieAndRespawn.chunks;
			Vector3 b = base.transform.up * 5f;
			for (int i = 0; i < chunks.Length; i++)
			{
				Rigidbody component = chunks[i].GetComponent<Rigidbody>();
				Vector3 normalized = (component.transform.position - base.transform.position).normalized;
				component.velocity += normalized * 3f + b;
			}
			Die(playerKilled, -1, DieCause.Unknown);
		}

		protected override Action SetupHideAction()
		{
			ActionParallelList actionParallelList = new ActionParallelList();
			actionParallelList.Add(base.SetupHideAction());
			actionParallelList.Add(m_trailTail.GenerateHideTrailTail(0.3f));
			// The hide sequence of base hide and a 0.3 s trail hide is wrapped in a conditional
			// keyed on m_dyingAction.
			IsActionActiveConditional isActionActiveConditional = new IsActionActiveConditional(m_dyingAction, Action.dummy, actionParallelList);
			return isActionActiveConditional;
		}

		/// <summary>
		/// For unit vectors the cross product's z is the sine of the turn angle, e.g. up (0,1,0) to
		/// right (1,0,0) gives −1. Below 0.1 (about 5.7°) it returns 1 when nearly opposite and 0
		/// when nearly aligned.
		/// </summary>
		private float GetRotDir(Vector3 currentDir, Vector3 targetDir)
		{
			float turn = Vector3.Dot(Vector3.Cross(currentDir, targetDir), Vector3.forward);
			if (Mathf.Abs(turn) > 0.1f)
			{
				return turn;
			}
			if (Vector3.Dot(currentDir, targetDir) < 0f)
			{
				return 1f;
			}
			return 0f;
		}

		/// <summary>
		/// Ignored while hiding or already dying or off. Outside replay it is also ignored during
		/// anticipation and appearing unless spawners are blocked.
		/// </summary>
		public override void Die(PlayerStats player, int attackID, DieCause dieCause)
		{
			if (m_hideAction.IsActive())
			{
				return;
			}
			if (m_state == eMissileState.Dying || m_state == eMissileState.Off)
			{
				return;
			}
			if (replayableEnemy == null || !replayableEnemy.IsReplaying())
			{
				if (m_state == eMissileState.Appearing || m_state == eMissileState.Anticipation)
				{
					if (!m_enemyManager.areSpawnersBlocked)
					{
						return;
					}
				}
			}
			base.Die(player, attackID, DieCause.Unknown);
			m_myRigidbody.velocity = Vector3.zero;
			m_myRigidbody.angularVelocity = Vector3.zero;
			Vector3 worldOrigen = dyingOrigin;
			Vector3 deadBodyImpact = -base.transform.up;
			float deadBodyImpactMaxChunkVel = 2f;
			// The explosion origin comes from the killing player if any, else the recorded
			// collision impact if it is nonzero, else dyingOrigin with a gentle backward push of
			// 2.
			if (player != null)
			{
				deadBodyImpact = player.GetComponent<Rigidbody>().velocity;
				worldOrigen = player.transform.position;
				deadBodyImpactMaxChunkVel = 15f;
			}
			else if (dieImpact.sqrMagnitude > 1E-06f || dieImpactOrigin.sqrMagnitude > 1E-06f)
			{
				deadBodyImpact = dieImpact;
				worldOrigen = dieImpactOrigin;
				deadBodyImpactMaxChunkVel = dieImpactPower;
			}
			if (replayableEnemy != null && replayableEnemy.IsReplaying())
			{
				// During replay the camera shakes only if the missile is within sqrt(5) ≈ 2.24
				// units of the world origin.
				if (base.transform.position.sqrMagnitude < 5f)
				{
					m_screenShackeAction.Execute();
				}
			}
			else
			{
				m_screenShackeAction.Execute();
			}
			m_dyingAction.Stop();
			m_dyingAction.Clear();
			m_dyingAction.Add(m_missileCrashSoundAction);
			m_dyingAction.Add(m_trailTail.GenerateInverseHideTrailTail(0.5f));
			m_dyingAction.Add(EnemyExplosionAction(worldOrigen, deadBodyImpactMaxChunkVel, deadBodyImpact));
			m_dyingAction.Execute();
			m_state = eMissileState.Dying;
			// Hidden and non-colliding at once; DoUpdate removes the missile once m_dyingAction
			// finishes.
			GetComponent<Renderer>().enabled = false;
			GetComponent<Collider>().enabled = false;
			StopChaseSoundLoop();
		}

		/// <summary>
		/// Zero during the first 2 s. Otherwise max(0.5, 3 − squared distance), times 1.3 with
		/// sight; for example, squared distance 1 with sight gives 2 × 1.3 = 2.6.
		/// </summary>
		public override float GetAwesomeScore()
		{
			if (m_lifeTime < 2.0)
			{
				return 0f;
			}
			float score = Mathf.Max(0.5f, 3f - m_lastDistanceToTargetSqr);
			if (m_lastCanISeePlayer)
			{
				score *= 1.3f;
			}
			return score;
		}

		/// <summary>
		/// Can be called repeatedly; the reference is cleared so a later call does nothing.
		/// </summary>
		private void StopChaseSoundLoop()
		{
			if (m_chaseLoopSource != null)
			{
				m_chaseLoopSource.Stop();
				m_chaseLoopSource.loop = false;
			}
			m_chaseLoopSource = null;
		}

		public override void SetColor(Color color)
		{
			base.SetColor(color);
			c_triangle.color = color;
			m_trailTail.SetMaterialColor(color);
		}

		/// <summary>
		/// The Off state makes repeat calls no-ops. In the trailer test setting the instance is not
		/// returned to the pool.
		/// </summary>
		public override void Remove()
		{
			if (m_state != eMissileState.Off)
			{
				base.Remove();
				if (TestSettings.Get().initialState != TestSettings.InitialState.TrailerBigger)
				{
					InstancePoolManager<Missile>.Get().AddInstanceToPool(this);
				}
				m_state = eMissileState.Off;
				StopChaseSoundLoop();
			}
		}

		/// <summary>
		/// Adds the body and trail renderers to the shared enemy palette-swap list.
		/// </summary>
		public override void RegisterToPalleteChange()
		{
			EnemyManager.enemiesSwapperBunch.Add(GetComponent<Renderer>());
			EnemyManager.enemiesSwapperBunch.Add(m_trailTail.trailObj.GetComponent<Renderer>());
			base.RegisterToPalleteChange();
		}
	}
}
