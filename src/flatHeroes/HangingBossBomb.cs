/*
 * Runs a pooled bomb enemy through a small state machine: it falls under gravity, starts a
 * countdown on its first collision, then explodes and removes itself. DoUpdate moves m_state
 * forward each frame, while OnCollisionEnter and OnTriggerStay handle physical contact. One action
 * list, m_actionAnimation, is shared by every stage, and each stage waits for it to go inactive
 * before moving on. Init builds the explosion circle and damage window once, and Reset restores
 * visuals, collider and rigidbody so a pooled instance can be reused. m_myRigidbody is only
 * fetched in Reset, so Reset must run before any collision or explosion uses it.
 */
using UnityEngine;
using lemon;

namespace flatHeroes
{
	public class HangingBossBomb : Enemy
	{	
		public Circle c_circle;
		public TrailTail c_trailTail;

		enum eState
		{
			Init,
			Thrown,
			Countdown,
			Exploding,
			Disappearing
		}

		/// <summary>
		/// Thrown has no case in DoUpdate, so the bomb leaves Thrown only through OnCollisionEnter.
		/// </summary>
		eState m_state;
		float m_size = 0.15f;
		float m_countdownTime = 1.0f;
		ActionList m_actionAnimation = new ActionList();

		float m_explosionSize = 6f;
		Circle m_explosionCircle = null;
		float m_damageTime = 0.4f;
		float m_explosionTime = 0.5f;
		/// <summary>
		/// Created once in Init and reused by every explosion; while it is active the collider
		/// tracks the growing blast.
		/// </summary>
		Action m_damageWindow = null;

		Rigidbody m_myRigidbody;
		float m_accelerationToPlayer = 11f;
		float m_maxSpeed = 10f;

		public override void Init()
		{			
			// circle init
			c_circle.numSegments = 24;
			c_circle.inRadius = 0;
			c_circle.outRadius = m_size;
			c_circle.space = 0f;
			c_circle.Init();

			// explosion
			m_explosionCircle = Instantiate(Resources.Load("circle", typeof(Circle)), transform.position, Quaternion.identity) as Circle;
			m_explosionCircle.name = "BomberBossBombExplosion";
			m_explosionCircle.transform.position = transform.position;
			// Parented to the bomb so the blast stays where the bomb was when it exploded.
			m_explosionCircle.transform.parent = transform;
			m_explosionCircle.GetComponent<Renderer>().material = GetComponent<Renderer>().material;
			m_explosionCircle.space = 0;
			m_explosionCircle.numSegments = 128;
			m_explosionCircle.Init();
			InitEnemyExplosion(0);
			m_damageWindow = new WaitAction(m_damageTime);

			base.Init();
		}

		public override void Reset()
		{
			base.Reset();

			m_state = eState.Init;

			// circle reset
			c_circle.transform.localScale = Vector3.one;
			c_circle.inRadius = 0;
			c_circle.outRadius = m_size;
			c_circle.space = 0f;
			c_circle.Init();

			// componets enable
			GetComponent<Renderer>().enabled = true;
			GetComponent<Collider>().isTrigger = false;
			GetComponent<Collider>().enabled = true;

			//rigidbody  reset
			m_myRigidbody = GetComponent<Rigidbody>();
			m_myRigidbody.useGravity = true;

			// The explosion circle only exists after Init, and Reset can run on an instance that
			// has no circle yet.
			if(m_explosionCircle != null)
			{
				// Stops any expansion still running and zeroes the radii, so the blast stays
				// invisible until TriggerExplosion grows it again.
				m_explosionCircle.Expand().Stop();	
				m_explosionCircle.inRadius = 0;
				m_explosionCircle.outRadius = 0;
			}

			c_trailTail.ClearTrail();
			c_trailTail.StopEmitting();
			c_trailTail.trailAnchorParent = transform.parent;

			// The Exploding state resizes this collider, so it is set back to the bomb's own size
			// here.
			GetComponent<SphereCollider>().radius = m_size;

			color = StyleManager.currentPalette.enemy;

			m_actionAnimation.Stop();
		}

		protected override Action GetAppearSoundAction() { return Action.dummy; }
		
		public override bool OnSpawn(float spawnedWithDelay)
		{
			c_trailTail.ClearTrail();
			c_trailTail.StopEmitting();

			return base.OnSpawn(spawnedWithDelay);
		}

		public void DoUpdate()
		{			
			BasicUpdate();

			if(m_hideAction.IsActive()) return;

			switch(m_state)
			{
				case eState.Init:
				{
					m_actionAnimation.Stop();			
					m_actionAnimation.Clear();
					// The trail appears after a 0.1 s delay, but the state moves on at once; the
					// bomb then just falls in Thrown.
					m_actionAnimation.Add(new DelayedAction(c_trailTail.ShowTrailTail(), 0.1f));
					m_actionAnimation.Execute();

					m_state = eState.Thrown;

					break;
				}

				case eState.Countdown:
				{

					// The countdown ends once every action queued in StartCountdown has finished.
					if(!m_actionAnimation.IsActive())
					{
						TriggerExplosion();
					}
					break;
				}

				case eState.Exploding:
				{
					if(!m_actionAnimation.IsActive())
					{
						// The list has already finished at this point, so Disappearing calls
						// Remove on the next update.
						m_state = eState.Disappearing;
					}

					else// If the action is still running
					{
						// Check collision while damage time is running
						if(m_damageWindow.isActive)
						{
							// During the 0.4 s damage window the trigger radius follows 95% of the
							// blast's current radius, so only players inside the visible blast are
							// hit. Once the window ends, the radius drops to 0 for the rest of the
							// 0.5 s expansion.
							GetComponent<SphereCollider>().radius = m_explosionCircle.outRadius * 0.95f;
							return;
						}

						// If the damage window is not active and the explosion is running
						// Deactivate collision
						GetComponent<SphereCollider>().radius = 0;
					}

					break;
				}

				case eState.Disappearing:
				{
					if( ! m_actionAnimation.IsActive())
					{
						Remove();
					}
					break;
				}
			}
		}

		void OnTriggerStay(Collider collider)
		{
			// Damage is dealt only while exploding, when the collider is a trigger.
			if(m_state != eState.Exploding) return;

			if(collider.CompareTag(PlayerStats.playerTag))
			{
				PlayerStats playerStats = collider.GetComponent(typeof(PlayerStats)) as PlayerStats;

				if(playerStats.IsAlive())
				{
					playerStats.Hit(PlayerStats.KillCause.Enemy);
					new PlayerChunkExplosionReaction(playerStats, transform.position, 50f, m_explosionSize).Execute();
				}
			}
		}

		void OnCollisionEnter(Collision collision)
		{
			// Only the first contact starts the countdown, because StartCountdown changes the
			// state.
			if(m_state == eState.Thrown)
			{
				StartCountdown();
			}

			// Every collision keeps a fifth of the vertical relative velocity and drops the
			// horizontal part; a y of 10 becomes 2.
			Vector3 newVelocity = new Vector3(0, collision.relativeVelocity.y * 0.2f, 0);
			m_myRigidbody.velocity = newVelocity;
		}

		void StartCountdown()
		{
			m_actionAnimation.Stop();			
			m_actionAnimation.Clear();
			m_actionAnimation.Add(c_trailTail.GenerateHideTrailTail(0.3f));

			Color fromColor = StyleManager.currentPalette.enemy;
			Color toColor = StyleManager.currentPalette.attack;		
			// Flickers from the enemy colour to the attack colour over m_countdownTime (1 s).
			m_actionAnimation.Add(new LemonObject.ColorInterpolationFlicker(this, fromColor, toColor, m_countdownTime, 1, 30, Ease.InSin));
			m_actionAnimation.Add(new Circle.ExpandCircleAction(c_circle, 0.0f, c_circle.outRadius, 0, m_size*0.5f, 0.25f, 1, 0, Ease.InBack));
			m_actionAnimation.Add(new WaitAction(0.05f));

			m_actionAnimation.Execute();

			m_state = eState.Countdown;
		}

		private void TriggerExplosion()
		{
			transform.rotation = Quaternion.identity;
			// Making the collider a trigger lets players pass through it and fires OnTriggerStay.
			// Hiding the renderer leaves only the child explosion circle visible.
			GetComponent<Collider>().isTrigger = true;
			GetComponent<Renderer>().enabled = false;
			m_myRigidbody.useGravity = false;

			new ShakeCameraAction(0.2f, 20f, 0.2f).Execute();

			ActionParallelList actionParallelList = new ActionParallelList();
			// The damage window, the blast expansion and the chunk reaction all run together.
			actionParallelList.Add(m_damageWindow);
			actionParallelList.Add(m_explosionCircle.Expand(m_explosionSize, m_explosionTime, 1.5f, 0.15f, Ease.Explosion));
			actionParallelList.Add(new PlayerChunkExplosionReaction(transform.position, 50f, m_explosionSize));

			m_actionAnimation.Stop();
			m_actionAnimation.Clear();
			m_actionAnimation.Add(actionParallelList);
			m_actionAnimation.Execute();
			m_state = eState.Exploding;

			m_myRigidbody.velocity = Vector3.zero;
		}

		public override void Die(PlayerStats player, int attackID, DieCause dieCause)
		{
			// Outside kills are ignored; the bomb ends only by exploding or being hidden.
			return;
		}

		protected override Action SetupHideAction()
		{
			ActionParallelList a = new ActionParallelList();
			a.Add(base.SetupHideAction());
			a.Add(c_trailTail.GenerateHideTrailTail(0.3f));
			
			ActionList actionList = new ActionList();
			// Stops the countdown or explosion first, so it cannot keep driving the bomb while it
			// hides.
			actionList.Add(new StopAction(m_actionAnimation));
			actionList.Add(a);
			return actionList;
		}
		
		public override void SetColor(Color color)
		{
			base.SetColor(color);
			c_circle.color = color;
			c_trailTail.SetMaterialColor(color);

			if(m_explosionCircle != null)
			{
				m_explosionCircle.color = color;
			}
		}

		/// <summary>
		/// Returns the instance to its pool instead of destroying it.
		/// </summary>
		public override void Remove()
		{
			base.Remove();

			// disable in case remove has been called externally
			m_actionAnimation.Stop();

			// remove from manager
			InstancePoolManager<HangingBossBomb>.Get().AddInstanceToPool(this);
		}
	}
}
