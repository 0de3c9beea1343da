/*
 * A small pooled projectile that homes in on a player and explodes when it touches a player,
 * platform, wall or enemy. On its first update it picks a target with FindClosestPlayerOnAxis on
 * Y, and FixedUpdate then accelerates it toward that player up to a capped speed. The explosion
 * only hurts during a short damage window; after that the bullet moves to Disappearing and returns
 * to the pool. If a player kills it in flight, it vanishes with a trail fade and an enemy
 * explosion effect instead. m_actionAnimation holds the current sequence, and DoUpdate checks
 * whether it is still active to advance the state.
 */
using UnityEngine;

namespace flatHeroes {
	public class BomberBossBullet : Enemy {

		public lemon.Circle c_circle;
		public lemon.TrailTail c_trailTail;

		enum eState { Init, Thrown, Exploding, Disappearing };

		eState m_state;

		lemon.Circle m_explosionCircle;

		float m_size = 0.2f;
		lemon.ActionList m_actionAnimation = new lemon.ActionList();
		float m_explosionSize = 0.4f;
		float m_damageTime = 0.12f;
		float m_explosionTime = 0.2f;
		float m_accelerationToPlayer = 11.0f;
		float m_maxSpeed = 10.0f;

		PlayerStats m_targetPlayer = null;

		/// <summary>
		/// Created once in Init and reused for every explosion. It is active for 0.12 s of the 0.2
		/// s expansion, and DoUpdate reads it to decide whether the explosion still hurts.
		/// </summary>
		lemon.Action m_damageWindow;
		SphereCollider m_myCollider;

		public override void Init() {
			c_circle.numSegments = 24;
			c_circle.inRadius = 0;
			c_circle.outRadius = m_size;
			c_circle.space = 0;
			c_circle.Init();

            m_explosionCircle = Instantiate(Resources.Load("circle", typeof(lemon.Circle)), transform.position, Quaternion.identity) as lemon.Circle;
            m_explosionCircle.name = "BomberBossBombExplosion";
            m_explosionCircle.transform.position = transform.position;
            m_explosionCircle.transform.parent = transform;
            m_explosionCircle.GetComponent<Renderer>().material = GetComponent<Renderer>().material;
            m_explosionCircle.space = 0;
            m_explosionCircle.numSegments = 42;
			m_explosionCircle.Init();

			InitEnemyExplosion(0);

			m_damageWindow = new lemon.WaitAction( m_damageTime );

            base.Init();
		}

		public override void Reset() {
            base.Reset();

            m_state = eState.Init;

            c_circle.transform.localScale = Vector3.one;
			c_circle.inRadius = 0;
			c_circle.outRadius = m_size;
			c_circle.space = 0;
			c_circle.Init();

            GetComponent<Renderer>().enabled = true;
            GetComponent<Collider>().enabled = true;

            if( m_explosionCircle != null ) {
                m_explosionCircle.Expand().Stop();
                m_explosionCircle.inRadius = 0;
                m_explosionCircle.outRadius = 0;
            }
			
			c_trailTail.ClearTrail();
			c_trailTail.StopEmitting();
			c_trailTail.trailAnchorParent = transform.parent;

			// The collider is cached and set back to full size here, because the explosion shrinks
			// it to zero.
			m_myCollider = GetComponent<SphereCollider>();
			m_myCollider.radius = m_size;

            color = StyleManager.currentPalette.enemy;

			m_targetPlayer = null;

			m_actionAnimation.Stop();
		}

		protected override lemon.Action GetAppearSoundAction() {
			return lemon.Action.dummy;
		}

		void OnTriggerStay(Collider collider) {
			// In Thrown, a matching contact explodes the bullet. In Exploding, contacts only hurt
			// living players, since the state is no longer Thrown.
			if (m_state == eState.Thrown || m_state == eState.Exploding) {
				if (collider.CompareTag(PlayerStats.playerTag) || collider.CompareTag("Platform") || collider.CompareTag("Wall") || collider.CompareTag("Enemy")) {
					if (collider.CompareTag(PlayerStats.playerTag)) {
						PlayerStats player = collider.GetComponent(typeof(PlayerStats)) as PlayerStats;
						if (player.IsAlive())
							player.Hit(PlayerStats.KillCause.Enemy);
					}

					if (m_state == eState.Thrown) {
						TriggerExplosion();
					}
				}
			}
		}

		public void DoUpdate() {
            BasicUpdate();

            if (m_hideAction.IsActive()) return;
            
			switch (m_state) {
				case eState.Init:
					// The first update shows the trail and chooses the initial target; FixedUpdate
					// only steers while the state is Thrown.
					c_trailTail.ShowTrailTail().Execute();
					m_actionAnimation.Stop();
					m_actionAnimation.Clear();
					m_actionAnimation.Execute();
					m_state = eState.Thrown;
					m_targetPlayer = FindClosestPlayerOnAxis( lemon.Axis.Y );
					break;
				case eState.Exploding:
					// When the animation ends, Exploding moves to Disappearing, and the next
					// update removes the bullet. While the damage window runs, the collider is 95%
					// of the ring (0.3 gives 0.285). After the window it is 0, so the rest of the
					// expansion is harmless.
					if (!m_actionAnimation.IsActive()) {
						m_state = eState.Disappearing;
					}else if(	m_damageWindow.isActive ){
						m_myCollider.radius = m_explosionCircle.outRadius * 0.95f;
					}else{
						m_myCollider.radius = 0;
					}
					break;
				case eState.Disappearing:
					if (!m_actionAnimation.IsActive()) {
						Remove();
					}
					break;
			}

		}

		void FixedUpdate() {
			if( m_state == eState.Thrown ){
				// Retargets whenever the current target is missing or dead. If no player is found,
				// the bullet keeps its current velocity.
				if (m_targetPlayer == null || !m_targetPlayer.IsAlive()){
					m_targetPlayer = FindClosestPlayerOnAxis( lemon.Axis.Y );
				}
				
				if (m_targetPlayer != null) {
					Rigidbody myRigidBody = GetComponent<Rigidbody>();
					Vector3 direction = m_targetPlayer.transform.position - transform.position;
					// Adds 11 units/s² toward the target and clamps speed to 10. Pulled steadily
					// one way from rest, the bullet reaches the cap after about 0.91 s.
					myRigidBody.velocity += direction.normalized * m_accelerationToPlayer * Time.deltaTime;
					
					myRigidBody.velocity = Vector3.ClampMagnitude(myRigidBody.velocity, m_maxSpeed);
				}
			}
		}

		/// <summary>
		/// The damage window and the ring expansion run in parallel, so the damage window ends
		/// before the ring finishes growing. Velocity is zeroed here, but the body is not made
		/// kinematic.
		/// </summary>
		void TriggerExplosion(){
			GetComponent<Renderer>().enabled = false;

			lemon.ActionParallelList actionList = new lemon.ActionParallelList();
			actionList.Add( m_damageWindow );
			actionList.Add( m_explosionCircle.Expand( m_explosionSize, m_explosionTime, 1.5f, 0.15f, lemon.Ease.Explosion ));
			m_actionAnimation.Stop();
			m_actionAnimation.Clear();
			m_actionAnimation.Add( actionList );
			m_actionAnimation.Execute();

			m_state = eState.Exploding;

			GetComponent<Rigidbody>().velocity = Vector3.zero;
		}

		/// <summary>
		/// Disabling the collider stops further trigger contacts. The explosion effect appears at
		/// the killing player's position, or at the bullet when no player is given. Disappearing
		/// then removes the bullet once the trail fade and the effect finish.
		/// </summary>
		public override void Die(PlayerStats player, int attackID, Enemy.DieCause dieCause) {
			if (m_state == eState.Thrown) {
				GetComponent<Rigidbody>().velocity = Vector3.zero;
				GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
				GetComponent<Renderer>().enabled = false;
				GetComponent<Collider>().enabled = false;

				lemon.ActionParallelList paralleList = new lemon.ActionParallelList();
				paralleList.Add( c_trailTail.GenerateHideTrailTail( 0.3f ));
				Vector3 explosionPos = transform.position;
				if( player != null ){
					explosionPos = player.transform.position;
				}
				paralleList.Add( EnemyExplosionAction( explosionPos, 5 ));
				m_actionAnimation.Stop();
				m_actionAnimation.Clear();
				m_actionAnimation.Add( paralleList );
				m_actionAnimation.Execute();

				m_state = eState.Disappearing;
			}
		}

		/// <summary>
		/// m_actionAnimation is stopped first, so an explosion in progress does not keep running
		/// during the base hide and trail fade, which then run in parallel.
		/// </summary>
		protected override lemon.Action SetupHideAction() {
			lemon.ActionParallelList actionList = new lemon.ActionParallelList();
			actionList.Add(base.SetupHideAction());
			actionList.Add( c_trailTail.GenerateHideTrailTail( 0.3f ));

			lemon.ActionList superActionList = new lemon.ActionList();
			superActionList.Add( new lemon.StopAction( m_actionAnimation ));
			superActionList.Add(actionList);
			return superActionList;
		}

		public override void SetColor( Color color ) {
			base.SetColor (color);
			c_circle.color = color;
			c_trailTail.SetMaterialColor( color );
            if (m_explosionCircle != null) {
                m_explosionCircle.color = color;
            }
        }
        
        public override void Remove() {
			base.Remove();
			m_actionAnimation.Stop();
            InstancePoolManager<BomberBossBullet>.Get().AddInstanceToPool(this);
		}

    }

}
