/*
 * Runs a pooled claw enemy that latches onto a living player who touches it while idle. It tethers
 * that player with a spring joint, drawn as a rope quad, and dies when the player attacks or dies.
 * DoUpdate drives Init → Idle → Attached → Dying, and OnTriggerEnter is the only way from Idle to
 * Attached. The joint and m_connectedPlayer are set together on contact and cleared together in
 * ResetJoint. Die is empty, so the claw ends itself through base.Die.
 */
using UnityEngine;
using lemon;

namespace flatHeroes
{
	public class HookingClaw : Enemy
	{
		enum eState
		{
			Init,
			Idle, 
			Attached,
			Dying
		}

		/// <summary>
		/// Added in Init and null before then, which is why Reset, DoUpdate and SetColor check it.
		/// </summary>
		Circle c_circle = null;

		Quadrilateral m_ropeQuad;
		PlayerStats m_connectedPlayer = null;

		eState m_state = eState.Init;

		float m_defaultScale = 0.1f;
		float m_ropeThickness = 0.020f;

		ActionParallelList m_appearAnimation = new ActionParallelList();
		ActionParallelList m_dyingAnimation = new ActionParallelList();

		public override void Init()
		{	
			// Main circle
			c_circle = gameObject.AddComponent<Circle>();
			c_circle.numSegments = 6;
			c_circle.inRadius = 0;
			c_circle.outRadius = m_defaultScale;
			c_circle.space = 0;
			c_circle.Init();

			m_ropeQuad = Quadrilateral.GenerateGameObject();
			m_ropeQuad.name = "ropeQuad";
			m_ropeQuad.Init();
			m_ropeQuad.SetShapeSquare();
			// Offsets the square upward so that setting its y scale to a distance stretches the
			// rope from the claw's centre toward the player.
			m_ropeQuad.AddOffset(Vector3.up * 0.5f);
			m_ropeQuad.transform.parent = transform;
			m_ropeQuad.transform.localPosition = Vector3.zero;
			// A y scale of 0 keeps the rope invisible until a player is attached.
			m_ropeQuad.transform.localScale = new Vector3(m_ropeThickness, 0, 1);
			
			base.Init();
		}

		public override void Reset()
		{
			m_state = eState.Init;
			ResetJoint();
			
			if(c_circle != null)
			{
				c_circle.inRadius = 0;
				c_circle.outRadius = m_defaultScale;
				c_circle.space = 2 * Mathf.PI;
				c_circle.Init();
			}

			if(m_ropeQuad != null)
			{
				m_ropeQuad.transform.localScale = new Vector3(m_ropeThickness, 0, 1);
			}
			
			GetComponent<Renderer>().enabled = true;

			color = StyleManager.currentPalette.special;
		}

		protected override Action GetAppearSoundAction() { return Action.dummy; }

		public void DoUpdate()
		{
			BasicUpdate();
			if(m_hideAction.IsActive()) return;

			switch(m_state)
			{
				case eState.Init:
				{
					// Stays in Init until Init has created the circle.
					if(c_circle != null) 
					{
						m_appearAnimation.Clear();
						m_appearAnimation.Add(c_circle.AutoFill(0.3f));
						m_appearAnimation.Execute();

						m_state = eState.Idle;
					}
					break;
				}

				case eState.Idle:
				{
					// Nothing to do here; OnTriggerEnter moves the claw to Attached.
					break;
				}

				case eState.Attached:
				{
					Vector3 direction = m_connectedPlayer.transform.position - transform.position;
					Vector3 directionNorm = direction.normalized;

					// The rope's length is the distance to the player, and LookRotation aims its
					// local up axis at them; a player 2 units away gives a 2-unit rope.
					m_ropeQuad.transform.localScale = new Vector3(m_ropeThickness, direction.magnitude, 1);
					m_ropeQuad.transform.localRotation = Quaternion.LookRotation(Vector3.forward, directionNorm);

					if(!m_connectedPlayer.IsAlive() ||  m_connectedPlayer.c_attackCircle.IsAttacking())
					{
						if(m_connectedPlayer.IsAlive())
						{
							Rigidbody body = m_connectedPlayer.GetComponent<Rigidbody>();
							// Before the claw lets go of a living player, a velocity change of 3
							// is added along vel. This happens only when vel's squared magnitude
							// is under 100, meaning a speed below 10.
							Vector3 vel = MathUtils.RemoveAxisFromVector(body.velocity, directionNorm);
							float maxVel = 10;
							if(vel.sqrMagnitude < maxVel*maxVel)
							{							
								body.AddForce(vel.normalized * 3, ForceMode.VelocityChange);
							}
						}

						// Kept in a local because ResetJoint clears m_connectedPlayer.
						PlayerStats killer = m_connectedPlayer;
						ResetJoint();
						// Calls base.Die directly because this class's Die override does nothing.
						base.Die(killer, -1, DieCause.Unknown);

						m_dyingAnimation.Clear();
						m_dyingAnimation.Add(c_circle.Expand(0, m_defaultScale, m_defaultScale*1.5f, m_defaultScale*1.5f, 0.7f, 0.5f, 0.2f, Ease.InSin));
						m_dyingAnimation.Execute();
						
						m_state = eState.Dying;
					}

					break;
				}

				case eState.Dying:
				{
					if(!m_dyingAnimation.IsActive())
					{
						// Removes the claw only after the dying expansion has finished.
						Remove();
					}

					break;
				}
			}
		}

		void OnTriggerEnter(Collider collider)
		{
			// Contacts count only while Idle, so one claw holds at most one player.
			if(m_state != eState.Idle) return;

			if(collider.CompareTag(PlayerStats.playerTag))
			{
				PlayerStats playerStats = collider.GetComponent<PlayerStats>();
				if(playerStats.IsAlive())
				{
					// Ties the claw's centre to the player's centre; the spring allows up to 1
					// unit of slack before it pulls back with strength 300.
					SpringJoint joint = gameObject.AddComponent<SpringJoint>();
					joint.anchor = Vector3.zero;
				    joint.axis = Vector3.forward;
				    joint.autoConfigureConnectedAnchor = false;
				    joint.connectedAnchor = Vector3.zero;
				    joint.spring = 300;
				    joint.damper = 10;
				    joint.minDistance = 0;

				    joint.maxDistance = 1;

				    joint.connectedBody = playerStats.GetComponent<Rigidbody>();

					m_connectedPlayer = playerStats;
					m_state = eState.Attached;

					float scaleFactor = 1.3f;
					if(m_connectedPlayer.c_playerMovement.GetDashProgress() > 0)
					{
						scaleFactor *= 0.8f;
					}

					// Latching cancels any dash in progress.
					m_connectedPlayer.c_playerMovement.StopDashing();

					Rigidbody body = m_connectedPlayer.GetComponent<Rigidbody>();
					Vector3 dir = m_connectedPlayer.transform.position - transform.position;
					dir.Normalize();

					Vector3 vel = MathUtils.RemoveAxisFromVector(body.velocity, dir);
					float maxVel = 8;
					// Multiplies vel by 1.2 as an instant velocity change, but only when its speed
					// is below 8.
					if(vel.sqrMagnitude < maxVel*maxVel)
					{							
						body.AddForce(vel * 1.2f, ForceMode.VelocityChange);
					}
				}
			}
		}

		void ResetJoint()
		{
			Joint joint = gameObject.GetComponent<Joint>();
			if(joint != null)
			{
				// Unity defers Destroy to the end of the frame; the player reference is cleared at
				// once.
				Destroy(joint);
			}

			m_connectedPlayer = null;
		}

		/// <summary>
		/// Empty, so outside attacks cannot kill the claw.
		/// </summary>
		public override void Die(PlayerStats player, int attackID, DieCause dieCause)
		{
			return;
		}

		public override void SetColor(Color color)
		{
			base.SetColor(color);
			if(c_circle != null)
			{
				c_circle.color = color;
			}

			if(m_ropeQuad != null)
			{
				m_ropeQuad.color = color;
			}
		}

		public override void Remove()
		{
			base.Remove();

			// Returns the instance to its pool.
			InstancePoolManager<HookingClaw>.Get().AddInstanceToPool(this);
		}
	}
}
