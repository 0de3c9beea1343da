/*
 * A homing missile enemy that moves as a physics body and steers by changing its angular velocity.
 * DoUpdate runs a state machine: Anticipation grows the triangle, Appearing waits for that (and
 * for any owner delay), and Seeking calls ProcessSeeking to pick the closest player, steer away
 * from walls and platforms ahead and turn toward the target. A player contact during Seeking
 * starts Injection, which ends in OnInjectionEnd killing the arrow; a wall or platform contact
 * kills it directly. Die runs crash sound, trail and explosion in m_dyingAction, and DoUpdate
 * calls Remove once that finishes.
 */
using UnityEngine;

namespace flatHeroes
{
	public class MiniArrow : Enemy 
	{
		public static float defaultScale = 0.22f;
		private CeilingBall					m_owner				= null;
		private float 						acceleration		= 4.0f;
		private float 						maxSpeed			= 1.5f;
		private float 						angularAcceleration	= 300.0f;
		private float 						angularAccelerationAvoidance	= 500.0f;
		private float 						angularMaxSpeed		= 50.0f;
		private float 						friction			= 2.5f;
		public lemon.TrailTail 				m_trailTail			= null;
		private float 						m_topPos			= 0.7f;
		public lemon.Triangle 				c_triangle			= null;
		private PlayerStats					m_currentTarget		= null;
		/// <summary>
		/// Squared distance to the target from the last line-of-sight check; GetAwesomeScore reads
		/// it.
		/// </summary>
		private float						m_lastDistanceToTargetSqr;
		/// <summary>
		/// Set by SetOwner; Reset makes it -1, meaning no delay. While positive, Seeking only
		/// counts it down and the collider stays a trigger.
		/// </summary>
		private float						m_dontGoToPlayerTimer	= 0;
		/// <summary>
		/// Counts seeking time since the last target choice; past 0.5 s the closest player is
		/// chosen again.
		/// </summary>
		private float						m_dynamicTargettingTimer = 0;
		/// <summary>
		/// These hold layer bit masks built in Init, not layer indices.
		/// </summary>
		private int							m_wallLayer;
		private int							m_platformLayer;
		private int							m_playerLayer;
		private int							m_enemyLayer;
		private float						injectionTime		= 0.5f;
		private lemon.ActionParallelList	m_dyingAction		= new lemon.ActionParallelList();
		private lemon.ActionParallelList	m_appearAction		= new lemon.ActionParallelList();

		private AudioSource					m_chaseLoopSource	= null;
		
		
		public ParticleEmitter 				collisionParticlesPrefab;
		private ParticleEmitter 			m_collisionParticles;
		
		private Rigidbody					m_myRigidbody		= null;
		private enum eMissileState
		{
			Anticipation,
			Appearing,
			Seeking,
			Injection,
			Dying,
			Off
		}
		private float						m_lifeTime		= 0;
		/// <summary>
		/// Before this lifetime the arrow skips the line-of-sight check and ignores player
		/// collisions.
		/// </summary>
		private float						m_prepareTime		= 0.2f;
		private eMissileState				m_state				= eMissileState.Anticipation;
		private bool						m_lastCanISeePlayer	= false;
		/// <summary>
		/// Set by OnCollisionStay just before Die, and used by Die as the explosion origin when
		/// there is no player or stored impact.
		/// </summary>
		private Vector3						dyingOrigin;
		public static PlayerStats 			trailerBWFPlayer;

		
		public override void Init()
		{
			// The triangle is built at full height so Init sees its real shape, then collapsed to
			// zero at the end so the arrow starts flat until Anticipation grows it.
			c_triangle.topPos		= m_topPos;
			c_triangle.downPos		= 0;
			c_triangle.overture		= 72.0f*Mathf.Deg2Rad;
			c_triangle.Init();
			
			m_wallLayer				= 1<<LayerMask.NameToLayer("WallLayer");
			m_platformLayer			= 1<<LayerMask.NameToLayer("PlatformLayer");
			m_playerLayer			= 1<<LayerMask.NameToLayer("Player");
			// Two enemy layers are combined into one mask.
			m_enemyLayer			= (1<<LayerMask.NameToLayer("Enemy"))|(1<<LayerMask.NameToLayer("EnemyCollidesWithEnemies"));
			
			InitEnemyExplosion(1);

			c_triangle.topPos		= 0;
			c_triangle.UpdateVertices();
			
			// One emitter per arrow, parented to the arrow's parent so it stays where the
			// particles were emitted instead of following the arrow.
			m_collisionParticles	= GameObject.Instantiate(collisionParticlesPrefab, transform.position, Quaternion.identity) as ParticleEmitter;
			m_collisionParticles.transform.parent	= transform.parent;
			
			base.Init();
		}

		public override void Reset()
		{
			base.Reset();

			m_myRigidbody				= GetComponent<Rigidbody>();
			m_owner						= null;
			GetComponent<Renderer>().enabled	= true;
			m_state						= eMissileState.Anticipation;
			m_lifeTime					= 0;
			m_dontGoToPlayerTimer		= -1;
			m_myRigidbody.velocity		= Vector3.zero;
			m_myRigidbody.angularVelocity	= Vector3.zero;
			m_dynamicTargettingTimer	= 0.0f;
			m_trailTail.ClearTrail();
			m_trailTail.StopEmitting();
			m_trailTail.trailAnchorParent	= transform.parent;
			c_triangle.MoveTop(m_topPos, 0.2f, lemon.Ease.InOutSin).Stop();
			c_triangle.topPos			= 0;
			c_triangle.UpdateVertices();
			m_dyingAction.Stop();
			m_appearAction.Stop();
			StopChaseSoundLoop();
			
			// The collider starts as a trigger so the arrow can spawn inside geometry;
			// ProcessSeeking makes it solid once the owner delay ends.
			GetComponent<Collider>().enabled	= true;
			GetComponent<Collider>().isTrigger	= true;
		}

		public override bool OnSpawn(float spawnedWithDelay)
		{
			m_trailTail.ClearTrail();
			m_trailTail.StopEmitting();
			return base.OnSpawn(spawnedWithDelay);
		}
		
		protected override lemon.Action GetAppearSoundAction()
		{
			return new SoundLibrary.PlaySoundAction(SoundLibrary.EffectList.MissileAppear, gameObject);
		}
		
		/// <summary>
		/// initDelay keeps the arrow out of Seeking until it runs out: Appearing waits delay+0.1 s,
		/// then Seeking counts down whatever is left.
		/// </summary>
		public void SetOwner(CeilingBall owner, float initDelay)
		{
			m_owner	= owner;
			m_dontGoToPlayerTimer	= initDelay;
		}
		
		public void DoUpdate(bool lightUpdate, float myDeltaTime)
		{
			if(!initialized)
				return;

			// A light update only advances BasicUpdate with zero time and skips all state logic.
			if(lightUpdate)
			{
				BasicUpdate(0);
				return;
			}
			
			BasicUpdate(myDeltaTime);
			if(m_hideAction.IsActive() || m_fronzen)
				return;
			m_lifeTime	+= myDeltaTime;
			// The first 0.1 s of life do nothing beyond BasicUpdate.
			if(m_lifeTime < 0.1f)
				return;

			switch(m_state)
			{
			case eMissileState.Anticipation:
				m_appearAction.Stop();
				m_appearAction.Clear();
				// Without an owner, the triangle grows after the anticipation duration. With one,
				// it grows at once and then waits out the owner delay.
				if(m_owner == null)
				{
					m_appearAction.AddWithDelay(c_triangle.MoveTop(m_topPos, 0.2f, lemon.Ease.OutSin), m_anticipationDuration);
				}
				else
				{
					m_appearAction.Add(c_triangle.MoveTop(m_topPos, 0.2f, lemon.Ease.OutQuad));
					m_appearAction.Add(new lemon.WaitAction(m_dontGoToPlayerTimer+0.1f));
				}
				m_appearAction.Execute();
				m_state	= eMissileState.Appearing;
				break;
			case eMissileState.Appearing:
				if(!m_appearAction.isActive)
				{
					m_state	= eMissileState.Seeking;
					
					m_trailTail.ShowTrailTail().Execute();
				}
				break;
			case eMissileState.Seeking:
				ProcessSeeking(myDeltaTime);
				break;
			case eMissileState.Injection:
				break;
			case eMissileState.Dying:
				// Remove waits until the crash sound, trail and explosion have finished.
				if(!m_dyingAction.IsActive())
				{
					Remove();
				}
				break;
			}
		}
		
		private void ProcessSeeking(float myDeltaTime)
		{
			if(replayableEnemy != null && replayableEnemy.IsReplaying())
				return;

			// Retargets when there is no target, the target is dead, or 0.5 s have passed since
			// the last choice.
			if(m_currentTarget == null || !m_currentTarget.IsAlive() || m_dynamicTargettingTimer > 0.5f)
			{
				m_dynamicTargettingTimer		= 0;
				m_currentTarget					= FindClosestPlayer();
			}
			
			// The timer only runs out here, so retargeting still happens during the delay but the
			// retarget timer does not advance.
			if(m_dontGoToPlayerTimer > 0)
			{
				m_dontGoToPlayerTimer	-= myDeltaTime;
				if(m_dontGoToPlayerTimer <= 0)
				{
					GetComponent<Collider>().isTrigger			= false;
				}
				return;
			}
			if(GetComponent<Collider>().isTrigger)
				GetComponent<Collider>().isTrigger			= false;
			
			m_dynamicTargettingTimer	+= myDeltaTime;

			// Damping: each step removes friction*dt of the spin, for example 2.5*0.02 = 5% in a
			// 20 ms step.
			m_myRigidbody.angularVelocity	-= m_myRigidbody.angularVelocity*friction*myDeltaTime;
			
			m_lastCanISeePlayer	= false;
			if(m_lifeTime > m_prepareTime && m_currentTarget != null)
			{
				RaycastHit hit;
				Vector3 destination		= m_currentTarget.transform.position - transform.position;
				m_lastDistanceToTargetSqr	= destination.sqrMagnitude;
				destination.Normalize();
				float dot			= Vector3.Dot(transform.up, destination);
				// Line of sight is tested only when the target is within 60 degrees of the heading
				// (the dot product is above cos 60 = 0.5).
				if(dot > 0.5f)
				{
					// The cast starts 0.1 ahead and stops at the first player, wall or platform;
					// the player counts as seen only if the first thing hit has the player tag.
					if(Physics.SphereCast(transform.position + destination*0.1f, 0.1f, destination, out hit, float.PositiveInfinity, m_playerLayer|m_wallLayer|m_platformLayer))
					{
						m_lastCanISeePlayer	|= hit.collider.CompareTag(PlayerStats.playerTag);
					}
				}
			}
			
			RaycastHit hit2;
			// Obstacle avoidance runs only while the player is not seen. It casts a 0.3-radius
			// sphere straight ahead against walls and platforms.
			if(!m_lastCanISeePlayer && Physics.SphereCast(transform.position, 0.3f, transform.up, out hit2, float.PositiveInfinity, m_wallLayer|m_platformLayer))
			{
				float square	= (hit2.point - transform.position).sqrMagnitude;
				// The avoidance turn scales with the inverse squared distance: 0.5 units away
				// gives 1/0.25 = 4. The 0.001 floor caps it at 1000.
				float mult		= 1.0f/Mathf.Max(0.001f, square);
				// Hits that are neither platforms nor walls close by keep a default turn of +1.
				float dir		= 1.0f;
				if(hit2.collider.CompareTag("Platform"))
				{
					Vector3 dirToCorner		= hit2.point - hit2.collider.transform.position;
					Transform hitTransform	= hit2.collider.transform;
					// Half the scenario width is used as the bound on both x and y.
					float area				= Game.Get().GetScenarioArea().GetWidth()*0.5f;
					// The platform's two ends lie half its x scale along its right axis from its
					// centre.
					Vector3 cornerRight		= hitTransform.position + hitTransform.right*hitTransform.localScale.x*0.5f;
					Vector3 cornerLeft		= hitTransform.position - hitTransform.right*hitTransform.localScale.x*0.5f;
					// If the right end is within 0.2 of the bound, the arrow turns toward the left
					// end instead, weighted by distance squared plus alignment and clamped to
					// 0.1..10.
					if(cornerRight.x+0.2f > area || cornerRight.y+0.2f > area || cornerRight.x-0.2f < -area || cornerRight.y-0.2f < -area) //too close to an corner upwards, avoid that corner
					{
						dirToCorner	= cornerLeft - hit2.collider.transform.position;
						Vector3 realDirToCorner	= dirToCorner.normalized;
						dir			= GetRotDir(transform.up, realDirToCorner)*Mathf.Clamp(square + Vector3.Dot(transform.up, realDirToCorner), 0.1f, 10.0f);
					}
					else if(cornerLeft.x+0.2f > area || cornerLeft.y+0.2f > area || cornerLeft.x-0.2f < -area || cornerLeft.y-0.2f < -area)
					{
						dirToCorner	= cornerRight - hit2.collider.transform.position;
						Vector3 realDirToCorner	= dirToCorner.normalized;
						dir			= GetRotDir(transform.up, realDirToCorner)*Mathf.Clamp(square + Vector3.Dot(transform.up, realDirToCorner), 0.1f, 10.0f);
					}
					else
					{
						// Otherwise it turns toward the end nearer the hit point, since
						// dirToCorner points from the platform centre to that point.
						dir			= GetRotDir(transform.up, dirToCorner.normalized);
					}
				}
				else if(hit2.collider.CompareTag("Wall") && square < 2f)
				{
					Vector3 one			= transform.right;
					Vector3 oneDo		= -transform.right;
					float one2			= float.PositiveInfinity;
					float two2			= float.PositiveInfinity;
					RaycastHit info;
					
					if(Physics.Raycast(transform.position, oneDo, out info, float.PositiveInfinity, m_wallLayer))
					{
						one2			= (transform.position - info.point).sqrMagnitude;
					}
					
					if(Physics.Raycast(transform.position, one, out info, float.PositiveInfinity, m_wallLayer))
					{
						two2		= (transform.position - info.point).sqrMagnitude;
					}
					
					// one2 is the distance to the wall on the left. A positive dir turns left (the
					// GetRotDir sign), so the arrow turns toward the side whose wall is farther. A
					// missing wall counts as infinitely far, and a tie turns right.
					if(one2 > two2)
					{
						dir	= 100.0f;
					}
					else
					{
						dir	= -100.0f;
					}
				}
				if(m_lifeTime < m_prepareTime)
				{
					dir	*= dir;
				}
				
				// The spin change is dt * mult * 500 * dir around the z axis, the only axis the
				// arrow rotates about.
				m_myRigidbody.angularVelocity	+= Vector3.forward*myDeltaTime*mult*angularAccelerationAvoidance*dir;
			}
			
			if(m_currentTarget != null)
			{
				Vector3 destination			= m_currentTarget.transform.position - transform.position;
				// The unnormalized distance makes the pull grow with distance while the target is
				// ahead, and drops it to zero when the target is behind.
				float mult					= Mathf.Max(0, Vector3.Dot(transform.up, destination));
				if(!m_lastCanISeePlayer)
					mult	*= 0.4f;
				m_myRigidbody.angularVelocity	+= Vector3.forward*GetRotDir(transform.up, destination.normalized)*myDeltaTime*angularAcceleration*mult;
			}
			
			// Thrust is always applied along the heading; the arrow never brakes, only turns.
			m_myRigidbody.velocity			+= transform.up*myDeltaTime*acceleration;
			
			
			m_myRigidbody.angularVelocity	 = Vector3.ClampMagnitude(m_myRigidbody.angularVelocity, angularMaxSpeed);
				// The speed cap ramps in over the first half second: at 0.25 s of lifetime it is
				// 0.75, and from 0.5 s on it is 1.5.
				m_myRigidbody.velocity		 = Vector3.ClampMagnitude(m_myRigidbody.velocity, maxSpeed*Mathf.Min(m_lifeTime/0.5f, 1.0f));
			
		}
		
		/// <summary>
		/// Any solid contact while Seeking, after the owner delay, kills the arrow.
		/// </summary>
		private void OnCollisionStay(Collision collision)
		{
			if(replayableEnemy != null && replayableEnemy.IsReplaying())
				return;

			if(m_hideAction.isActive)
				return;

			if(m_state == eMissileState.Seeking)
			{
				if(m_dontGoToPlayerTimer <= 0)
				{
					if(collision.contacts.Length > 0)
					{
						// The explosion origin is set 0.2 back against the contact normal, so
						// debris is pushed away from the surface.
						dyingOrigin	= transform.position - collision.contacts[0].normal*0.2f;
					}
					else
					{
						dyingOrigin	= transform.position + transform.up*0.2f;
					}
					bool isWall		= collision.collider.CompareTag("Wall");
					bool isPlatform	= collision.collider.CompareTag("Platform");
					if(isWall || isPlatform)
					{
						if(collision.contacts.Length > 0)
						{
							Color color			 = Color.white;
							// Particle colour comes from the front colour of a
							// TwoSidedMeshControl, else from the first renderer's material, else
							// white.
							TwoSidedMeshControl twoSidecomp = collision.gameObject.GetComponentInChildren(typeof(TwoSidedMeshControl)) as TwoSidedMeshControl;
							if (twoSidecomp) {
								color				= twoSidecomp.GetFrontColor();
							} else {
								Renderer comp		= collision.gameObject.GetComponentInChildren(typeof(Renderer)) as Renderer;
								if(comp)
									color				= comp.material.color;
							}
							CollisionParticles part		= InstancePoolManager<CollisionParticles>.Get().GetInstance();
							part.Setup(collision.contacts[0].point+collision.contacts[0].normal*0.05f, collision.contacts[0].normal, color);
						}
						if(isPlatform)
						{
							Vector3 dir							= collision.collider.transform.position - transform.position;
							// A platform that is hit gets a push of 3 units/s away from the arrow.
							collision.collider.GetComponent<Rigidbody>().velocity	+= dir.normalized*3.0f;
						}
					}
					PlayerStats killer	= null;
					Die(killer, -1, DieCause.Unknown);
				}
			}
			
		}
		
		private void OnTriggerEnter(Collider other)
		{
			// Touching geometry while still a trigger calls Die, but Die ignores Anticipation and
			// Appearing unless spawners are blocked.
			if(other.CompareTag("Wall") || other.CompareTag("Platform"))
			{
				Die(null, -1, DieCause.Unknown);
			}
		}
		
		private void OnCollisionEnter(Collision collision)
		{
			if(m_owner != null && m_owner.IsReplaying())
				return;
			if(m_state != eMissileState.Seeking)
				return;
			
			// Player contacts are ignored until the arrow has lived m_prepareTime.
			if(m_lifeTime < m_prepareTime)
				return;
			if(collision.contacts.Length > 0 && collision.collider.CompareTag(PlayerStats.playerTag))
			{
				m_currentTarget	= collision.collider.GetComponent(typeof(PlayerStats)) as PlayerStats;

				m_state				= eMissileState.Injection;

				StopChaseSoundLoop();

				// In the TrailerBigger test state the player is hit at once and the injection ends
				// immediately, with no timed injection.
				if (TestSettings.Get ().initialState == TestSettings.InitialState.TrailerBigger) {
					if (m_currentTarget.IsAlive () ) {
						m_currentTarget.Hit(PlayerStats.KillCause.Enemy);
						OnInjectionEnd(m_currentTarget);
					}
				} else {
					StartInjection(m_currentTarget, injectionTime);
				}
			}
		}
		
		public override float GetAwesomeScore()
		{
			// Scores 0 for the first 2 s. Otherwise the score is 1.5 minus the squared distance,
			// floored at 0.5: at 0.5 units that is 1.25, and 1.5 if the player is seen.
			if(m_lifeTime < 2)
				return 0;
			float score = Mathf.Max(0.5f, 1.5f-m_lastDistanceToTargetSqr);
			if(m_lastCanISeePlayer)
				score	*= 1.2f;
			return score;
		}
		
		protected override void OnInjectionEnd(PlayerStats playerKilled)
		{
			// Each body chunk of the killed player gets 3 units/s outward from the arrow plus 5
			// along the arrow's heading.
			GameObject[] chunks		= playerKilled.c_dieAndRespawn.chunks;
			Vector3 dir				= transform.up*5.0f;
			for(int i = 0; i < chunks.Length; ++i)
			{
				Rigidbody rb		= chunks[i].GetComponent<Rigidbody>();
				Vector3 dir2		= rb.transform.position - transform.position;
				rb.velocity	+= dir2.normalized*3.0f + dir;
			}
			Die(playerKilled, -1, DieCause.Unknown);
		}
		
		protected override lemon.Action SetupHideAction()
		{
			lemon.ActionParallelList hideList	= new lemon.ActionParallelList();
			hideList.Add(base.SetupHideAction());
			hideList.Add(m_trailTail.GenerateHideTrailTail(0.3f));
			
			// The choice between the dummy action and the trail-hiding list depends on whether
			// m_dyingAction is active.
			lemon.IsActionActiveConditional conditional	= new lemon.IsActionActiveConditional(m_dyingAction, lemon.Action.dummy, hideList);
			return conditional;
		}
		
		/// <summary>
		/// The z component of the cross product gives the turn sign: positive means the target lies
		/// to the left. When nearly aligned (|z| &lt;= 0.1), it returns 1 if the target is behind,
		/// to break the tie, and 0 if ahead.
		/// </summary>
		private float GetRotDir(Vector3 currentDir, Vector3 targetDir)
		{
			Vector3 cross	= Vector3.Cross(currentDir, targetDir);
			float dir		= Vector3.Dot(cross, Vector3.forward);
			if(Mathf.Abs(dir) > 0.1f)
				return dir;
			
			if(Vector3.Dot(currentDir, targetDir) < 0)
			{
				return 1;
			}
			
			return 0;
		}

		/// <summary>
		/// Die can refuse (hide active, or Appearing without blocked spawners), and then the arrow
		/// is removed directly. If Die succeeded, DoUpdate removes it after the dying effects.
		/// </summary>
		public void DieOrRemove()
		{
			Die(null, -1, DieCause.Unknown);
			if(m_state != eMissileState.Dying)
			{
				Remove();
			}
		}
		
		public override void Die(PlayerStats player, int attackID, DieCause dieCause)
		{
			if(m_hideAction.IsActive())
				return;

			if(m_state == eMissileState.Dying || m_state == eMissileState.Off)
				return;
			
			// Outside replay, an arrow that has not finished appearing only dies when the enemy
			// manager has blocked spawners.
			if((replayableEnemy == null || !replayableEnemy.IsReplaying()) && (m_state == eMissileState.Appearing || m_state == eMissileState.Anticipation))
			{
				if(!m_enemyManager.areSpawnersBlocked)
					return;
			}
			
			m_myRigidbody.velocity		= Vector3.zero;
			m_myRigidbody.angularVelocity	= Vector3.zero;

			Vector3 destroyOrigin		= dyingOrigin;
			Vector3 destroyImpact		= Vector3.zero;
			float  destroyPower			= 2.0f;
			// The explosion source is chosen in this order: the killing player (power 10), then a
			// stored impact, then dyingOrigin with power 2.
			if(player != null)
			{
				destroyImpact			= player.GetComponent<Rigidbody>().velocity;
				destroyOrigin			= player.transform.position;
				destroyPower			= 10.0f;
			}
			else if(dieImpact.sqrMagnitude > 0.000001f || dieImpactOrigin.sqrMagnitude > 0.000001f)
			{
				destroyImpact			= dieImpact;
				destroyOrigin			= dieImpactOrigin;
				destroyPower			= dieImpactPower;
			}
			
			m_dyingAction.Stop();
			m_dyingAction.Clear();
			m_dyingAction.Add(new SoundEffectPlayer.PlaySoundAction(m_gameManagersSet.soundEffectPlayer, SoundLibrary.EffectList.MissileCrash, gameObject));
			m_dyingAction.Add(m_trailTail.GenerateInverseHideTrailTail(0.5f));
			m_dyingAction.Add(EnemyExplosionAction(destroyOrigin, destroyPower, destroyImpact));
			m_dyingAction.Execute();
			m_state					= eMissileState.Dying;
			// Hiding and disabling the collider leaves only the effects and stops further contacts
			// from reaching Die.
			GetComponent<Renderer>().enabled	= false;
			GetComponent<Collider>().enabled	= false;

			StopChaseSoundLoop();
		}
		
		private void StopChaseSoundLoop()
		{
			if (m_chaseLoopSource != null) {
				m_chaseLoopSource.Stop ();
				m_chaseLoopSource.loop = false;
			}
			// Clearing the reference makes repeated calls do nothing.
			m_chaseLoopSource = null;
		}

		private ParticleEmitter EmitParticles(Vector3 pos, Vector3 normal)
		{
			m_collisionParticles.transform.position = pos;
			// The emitter is oriented from the contact normal, in the z = 0 plane.
			m_collisionParticles.transform.rotation = Quaternion.LookRotation(-Vector3.forward, Vector3.Cross(Vector3.forward, normal));
			m_collisionParticles.Emit();
			
			return m_collisionParticles;
		}
		
		public override void SetColor(Color color)
		{
			base.SetColor(color);
			
			GetComponent<Renderer>().material.color	= color;
			m_trailTail.SetMaterialColor(color);
		}
		
		public override void Remove()
		{
			// The Off guard keeps a second Remove from running base.Remove or pooling the instance
			// twice.
			if(m_state != eMissileState.Off)
			{
				base.Remove();
				
				// Outside the TrailerBigger test state, the instance goes back to the MiniArrow
				// pool.
				if(TestSettings.Get().initialState != TestSettings.InitialState.TrailerBigger)
					InstancePoolManager<MiniArrow>.Get().AddInstanceToPool(this);


				m_state	= eMissileState.Off;


				StopChaseSoundLoop();
			}
		}

		public override void RegisterToPalleteChange()
		{
			// The arrow and trail renderers are added to the shared palette-swap list.
			EnemyManager.enemiesSwapperBunch.Add(GetComponent<Renderer>());
			EnemyManager.enemiesSwapperBunch.Add(m_trailTail.trailObj.GetComponent<Renderer>());
			base.RegisterToPalleteChange();
		}
	}
}
