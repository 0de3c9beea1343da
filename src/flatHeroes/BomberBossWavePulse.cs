/*
 * An expanding ring from the boss that flings players and kills other enemies it reaches. Reset
 * sets it to a ring of radius 20, and the first DoUpdate grows it toward 45 over 2.5 s. While it
 * grows, the sphere collider follows the ring's inner radius, so objects are touched as the inner
 * edge reaches them. Die does nothing, so attacks cannot destroy the pulse. It returns to the pool
 * when the expansion ends.
 */
using UnityEngine;

namespace flatHeroes {
	public class BomberBossWavePulse : Enemy {

		public lemon.Circle c_circle;

		enum eState { Init, Expanding };

		eState m_state;

        BomberBoss m_owner;

		lemon.ActionList m_actionAnimation = new lemon.ActionList();
		float m_initRadius = 20.0f;
		float m_maxInsideRadius = 45.0f;
		float m_maxOutsideRadius = 45.0f;
		float m_expandTime = 2.5f;
		float m_waveForce = 2.0f;

		public bool throwAtPlatforms = true;

		float m_forceMultiplier = 1.0f;

		public override void Init() {
			c_circle.numSegments = 128;
			c_circle.inRadius = 0;
			c_circle.outRadius = m_maxOutsideRadius;
			c_circle.space = 0;
			c_circle.Init();

            base.Init();
		}

		public override void Reset() {
            base.Reset();

            m_state = eState.Init;
			
			c_circle.transform.localScale = Vector3.one;
            c_circle.inRadius = m_initRadius;
			c_circle.outRadius = m_initRadius;
			c_circle.space = 0;
			c_circle.Init();

			// The collider starts at zero, so nothing is touched before the expansion begins.
			GetComponent<SphereCollider>().radius = 0;

			color = Color.Lerp( StyleManager.currentPalette.enemy, StyleManager.currentPalette.background, 0.7f);
		}

        public void SetOwner( BomberBoss owner ) {
			m_owner = owner;
		}

		public void SetForceMultiplier( float multiplier ) {
			m_forceMultiplier = multiplier;
		}

		void OnTriggerEnter( Collider other ) {
			if (m_state == eState.Expanding) {
				if (other.CompareTag(PlayerStats.playerTag)) {
					PlayerStats player = other.GetComponent(typeof(PlayerStats)) as PlayerStats;
					player.c_playerMovement.StopDashing();
					// The push speed scales with the player's x distance from a fixed point on the
					// scenario's left side. That point sits at -halfWidth, or at -0.8 × halfWidth
					// when throwAtPlatforms is set. For a width of 40 with throwAtPlatforms, the
					// point is at x = -16, so a player at x = 4 gets 20 × 2 × multiplier, which is
					// 40 with a multiplier of 1. A player left of the point gets a negative factor
					// and is pushed back toward the wave's centre.
					float areaHalfWidth = Game.Get().GetScenarioArea().GetWidth() * 0.5f;
					Vector3 zeroForceWaveCenter = new Vector3(-areaHalfWidth, areaHalfWidth * 0.4f);
					if( throwAtPlatforms ){
						zeroForceWaveCenter = new Vector3(-areaHalfWidth * 0.8f, areaHalfWidth * 0.4f);
					}

					Vector3 zeroForceToPlayer = zeroForceWaveCenter - other.transform.position;
					Vector3 expanderToPlayer = other.transform.position - transform.position;
					float dis2zeroCenter = -zeroForceToPlayer.x;
					other.GetComponent<Rigidbody>().velocity = expanderToPlayer.normalized * dis2zeroCenter * m_waveForce * m_forceMultiplier;
				} else if( other.CompareTag("Enemy") && other.gameObject != m_owner.gameObject ){
					Enemy enemy = other.gameObject.GetComponent<Enemy>();
					enemy.Die( null, -1, DieCause.Unknown );
				}
			}
		}

		protected override lemon.Action GetAppearSoundAction() {
			return lemon.Action.dummy;
		}

		public void DoUpdate() {
            BasicUpdate();

            if (m_hideAction.IsActive()) return;

            switch (m_state) {
				case eState.Init:
					m_actionAnimation.Stop();
					m_actionAnimation.Clear();
					m_actionAnimation.Add( c_circle.Expand( m_initRadius, m_initRadius, m_maxInsideRadius, m_maxOutsideRadius, m_expandTime, 0.99f, 0.01f, lemon.Ease.Explosion ));
					m_actionAnimation.Execute();
					m_state = eState.Expanding;
					break;
				case eState.Expanding:
					if (!m_actionAnimation.IsActive()) {
						Remove();
					} else {
						// The collider tracks the inner edge, so objects inside the initial
						// 20-radius hole are untouched until the ring's inside reaches them.
						GetComponent<SphereCollider>().radius = c_circle.inRadius;
					}
					break;
			}

		}

		public override void Die(PlayerStats player, int attackID, Enemy.DieCause dieCause) {
		}

		public override void SetColor( Color color ) {
			base.SetColor (color);
			c_circle.color = color;
		}
        
        public override void Remove() {
			base.Remove();
			m_actionAnimation.Stop();
            InstancePoolManager<BomberBossWavePulse>.Get().AddInstanceToPool(this);
		}

    }

}
