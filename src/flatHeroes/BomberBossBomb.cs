/*
 * A pooled boss bomb that explodes when it touches something while thrown, can be knocked back
 * toward its owner by a player's attack, and hurts players while its explosion grows. DoUpdate
 * runs a state machine that starts in Init and moves to Thrown on the first update. Collisions and
 * Die move the bomb on to Exploding or Returning. Every state shares m_actionAnimation, which is
 * stopped and cleared before each new sequence starts. Once the explosion animation ends,
 * Exploding hands the bomb back to the pool through Remove.
 */
using UnityEngine;
using System.Collections.Generic;

namespace flatHeroes {
	public class BomberBossBomb : Enemy {

		public lemon.Circle c_circle;

		enum eState { Init, Thrown, Exploding, Returning, Disappearing };

		eState m_state;

        BomberBoss m_owner;

		lemon.Circle m_explosionCircle;

		float m_size = 0.5f;
		lemon.ActionList m_actionAnimation = new lemon.ActionList();
		float m_returnForce = 20.0f;
		float m_feedbackFroce = 5.0f;
		float m_explosionSize = 3.0f;
		float m_explosionTime = 0.5f;

		public override void Init() {
			c_circle.numSegments = 6;
			c_circle.inRadius = 0;
			c_circle.outRadius = m_size;
			c_circle.space = 0;
			c_circle.Init();

            // The explosion circle is created once per pooled bomb and parented to it, so it
            // follows the bomb and is reused on every Reset; Reset and SetColor check it for null
            // in case Init has not run.
            m_explosionCircle = Instantiate(Resources.Load("circle", typeof(lemon.Circle)), transform.position, Quaternion.identity) as lemon.Circle;
            m_explosionCircle.name = "BomberBossBombExplosion";
            m_explosionCircle.transform.position = transform.position;
            m_explosionCircle.transform.parent = transform;
            m_explosionCircle.GetComponent<Renderer>().material = GetComponent<Renderer>().material;
            m_explosionCircle.space = 0;
            m_explosionCircle.numSegments = 42;
            m_explosionCircle.Init();

            base.Init();
		}

		public override void Reset() {
            base.Reset();

            // Reset puts the bomb back in Init so the next DoUpdate starts a fresh throw. It also
            // undoes what TriggerExplosion changed: visibility, the kinematic body, the trigger
            // collider and the collider radius.
            m_state = eState.Init;

            c_circle.transform.localScale = Vector3.one;
			c_circle.inRadius = 0;
			c_circle.outRadius = m_size;
			c_circle.space = 0;
			c_circle.Init();

            GetComponent<Renderer>().enabled = true;
            GetComponent<Rigidbody>().isKinematic = false;

            m_actionAnimation.Stop();

            GetComponent<Collider>().isTrigger = false;

            if (m_explosionCircle != null) {
                // Stops any expansion left over from a previous use and zeroes both radii, so a
                // reused bomb shows no explosion ring.
                m_explosionCircle.Expand().Stop();
                m_explosionCircle.inRadius = 0;
                m_explosionCircle.outRadius = 0;
            }

            GetComponent<SphereCollider>().radius = m_size;

            color = StyleManager.currentPalette.enemy;
		}

		protected override lemon.Action GetAppearSoundAction() {
			return lemon.Action.dummy;
		}

        public void SetOwner(BomberBoss owner) {
			m_owner = owner;
		}

		void OnCollisionEnter(Collision collision) {
			if (m_hideAction.IsActive()) return;

			switch (m_state) {
				case eState.Thrown:
					// While thrown, touching the owner or a "Chunk" does not set the bomb off, and
					// neither does a player whose attack circle is attacking.
					if (collision.gameObject == m_owner.gameObject) return;
					if (collision.collider.CompareTag("Chunk")) return;

					if (collision.collider.CompareTag(PlayerStats.playerTag)) {
						PlayerStats player = collision.collider.GetComponent<PlayerStats>();
						if (player.c_attackCircle.IsAttacking()) return;
					}

					TriggerExplosion();
					break;
				case eState.Returning:
					if (collision.collider.CompareTag("Chunk")) return;

					// While returning, hitting the owner reports the impact point through BombHit
					// and then explodes. Any other collider explodes it unless it is tagged
					// "Chunk" or "Player", which the bomb passes through.
					if (collision.gameObject == m_owner.gameObject) {
						m_owner.BombHit(transform.position);
						TriggerExplosion();

					} else if (collision.collider.tag != "Player") {
						TriggerExplosion();
					}
					break;
			}
		}

		void OnTriggerStay(Collider collider) {
			if (m_hideAction.IsActive()) return;

			// Damage only happens in Exploding, when TriggerExplosion has made the collider a
			// trigger; each physics step a living player stays inside, Hit is called again.
			if (m_state == eState.Exploding && collider.CompareTag(PlayerStats.playerTag)) {
				PlayerStats player = collider.GetComponent(typeof(PlayerStats)) as PlayerStats;
				if (player.IsAlive())
					player.Hit(PlayerStats.KillCause.Enemy);
			}
		}

		public void DoUpdate() {
            BasicUpdate();

            if (m_hideAction.IsActive()) return;

            if (replayableEnemy != null && replayableEnemy.IsReplaying() && m_owner == null) {
                // We are replaying and have lost the reference to the bomber boss. Trying to find it again.
                List<Enemy> activeEnemies = m_enemyManager.GetActiveEnemies();
                // Takes the first active enemy that carries a BomberBoss component. If none is
                // found, m_owner stays null and the search repeats on the next update.
                for (int i = 0; i < activeEnemies.Count; ++i) {
                    BomberBoss bomberBoss = activeEnemies[i].GetComponent<BomberBoss>();
                    if (bomberBoss != null) {
                        m_owner = bomberBoss;
                        break;
                    }
                }
            }

			switch (m_state) {
				case eState.Init:
					// Init only starts an empty action list and moves to Thrown on the first
					// update; the flight itself comes from the Rigidbody.
					m_actionAnimation.Stop();
					m_actionAnimation.Clear();
					m_actionAnimation.Execute();
					m_state = eState.Thrown;
					break;
				case eState.Exploding:
					if (!m_actionAnimation.IsActive()) {
						Remove();
					} else {
						// The damage collider trails the drawn ring at 95% of its outer radius, so
						// a ring at outRadius 2.0 hurts within 1.9.
						GetComponent<SphereCollider>().radius = m_explosionCircle.outRadius * 0.95f;
					}
					break;
				case eState.Disappearing:
					if (!m_actionAnimation.IsActive()) {
						Remove();
					}
					break;
			}

		}

		/// <summary>
		/// Hides the bomb mesh and grows the explosion circle to m_explosionSize 3.0 over 0.5 s. It
		/// then stops and freezes the body and turns the collider into a trigger, so players
		/// overlap it and take damage in OnTriggerStay instead of bouncing off.
		/// </summary>
		void TriggerExplosion(){
			if (m_hideAction.IsActive()) return;

			GetComponent<Renderer>().enabled = false;

			m_actionAnimation.Stop();
			m_actionAnimation.Clear();
			m_actionAnimation.Add(m_explosionCircle.Expand( m_explosionSize, m_explosionTime, 1.5f, 0.15f, lemon.Ease.Explosion ));
			m_actionAnimation.Execute();

			m_state = eState.Exploding;

			GetComponent<Rigidbody>().velocity = Vector3.zero;
			GetComponent<Rigidbody>().isKinematic = true;
			GetComponent<Collider>().isTrigger = true;
		}

		void FixedUpdate() {
			// Cancels 75% of gravity while the body is dynamic, so the bomb falls at a quarter of
			// normal gravity; with gravity (0, -9.81, 0) this adds about 7.36 units/s of upward
			// speed each second.
			if (!GetComponent<Rigidbody>().isKinematic){
				GetComponent<Rigidbody>().velocity -= Physics.gravity * 0.75f * Time.deltaTime;
			}
		}

		public override void Die(PlayerStats player, int attackID, Enemy.DieCause dieCause) {
			// Only a thrown bomb reacts to being killed; in any other state Die does nothing.
			// m_owner must be set here, because the return direction aims 3 units above the owner.
			if (m_state == eState.Thrown) {
				m_state = eState.Returning;
				Vector3 playerToThis = transform.position - player.transform.position;
				Vector3 thisToOwner = m_owner.transform.position + new Vector3(0, 3.0f, 0) - transform.position;
				// Lerp at 0.5 averages the two unit directions, away from the player and toward
				// the owner, then scales by 20. If they are perpendicular, the average has length
				// about 0.707, so the bomb leaves at about 14.1.
				GetComponent<Rigidbody>().velocity = Vector3.Lerp( playerToThis.normalized, thisToOwner.normalized, 0.5f ) * m_returnForce;
				Vector3 effectPos = (transform.position + player.transform.position) * 0.5f;
				WaveExpansionEffect wave = InstancePoolManager<WaveExpansionEffect>.Get().GetInstance();
				wave.expandSize = 3.0f;
				wave.expandTime = 0.5f;
				wave.Expand(effectPos).Execute();

                player.c_playerMovement.StopDashing();
				// The player is stopped mid-dash and pushed back at speed 5, opposite the bomb.
				// Feedback runs in parallel: pad vibration on controller index minus one, a camera
				// shake, and half-speed time that ends after 0.2 s.
				player.GetComponent<Rigidbody>().velocity = -playerToThis.normalized * m_feedbackFroce;
				lemon.ActionParallelList feedbackActions = new lemon.ActionParallelList();
                feedbackActions.Add(new lemon.GamePadVibrateAction(player.GetControllerIndex()-1, lemon.VibrateRotor.Strong, 1.0f, 0.2f, 0.2f, lemon.Ease.Linear));
				feedbackActions.Add(new lemon.ShakeCameraAction(0.2f, 20.0f, 0.05f));
				feedbackActions.Add(new lemon.MultiplyTimeAction( this, 0.5f ));
				feedbackActions.AddWithDelay(new lemon.FinishTimeMultiplierAction( this ), 0.2f);
				feedbackActions.Execute();

				m_actionAnimation.Stop();
				m_actionAnimation.Clear();
				// The 0.2 s wait replaces whatever m_actionAnimation was running.
				m_actionAnimation.Add( new lemon.WaitAction(0.2f) );
				m_actionAnimation.Execute();
			}
		}

		public override void SetColor( Color color ) {
			base.SetColor (color);
			c_circle.color = color;
            if (m_explosionCircle != null) {
                m_explosionCircle.color = color;
            }
        }
        
        public override void Remove() {
			base.Remove();
			m_actionAnimation.Stop();
            // After base removal, the bomb is returned to its pool for reuse.
            InstancePoolManager<BomberBossBomb>.Get().AddInstanceToPool(this);
		}

    }

}
