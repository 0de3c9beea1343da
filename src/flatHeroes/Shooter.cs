/*
 * Drives a pooled enemy that grows into view, keeps its distance from the nearest player, strafes
 * to regain line of sight and fires on a fixed cooldown. Init builds the layer mask. Reset starts
 * the Appearing state and its circle animation. DoUpdate, called each frame, moves the state
 * through Appearing, Shooting and Dying. Die starts the burst animation, and Remove sets Off and
 * returns the instance to its pool. OnCollisionStay records the latest contact point, which
 * Shooting uses both to push away and to pick a strafing side.
 */
using UnityEngine;
using System.Collections.Generic;
using lemon;

namespace flatHeroes
{
	public class Shooter : Enemy
	{
		enum State { Appearing, Shooting, Dying, Off, Count };
		
		// Keyoed parameters
		public Circle c_circle;
		
		public float radius = .2f;
		public float expandRadius = .32f;
		
		float m_minDistance = 2f; // Farther than this the shooter gets closer
		
		float m_moveAcc = 1f; // How much accelerate to reach the target
		
		float m_moveToHaveVisionAcc = .1f; // How much accelerate to reach the target
		
		float m_attackCooldown = 1f; // Time between shoots
		float m_timeAvoiding = .2f; // Seconds it keeps avoiding if it hits a wall
		
		// Runtime values
		PlayerStats m_target;
		
		State m_state = State.Off;
		
		float m_cooldownTimer;
		
		Action m_appearAnimation;
		Action m_dieAnimation;
		
		Vector3 m_avoidPos;
		float m_avoidTimer;
		int m_enemyLayer;

		public override void Init()
		{
			// Bitmask of both enemy layers; the SphereCast inverts it so the cast passes through
			// other enemies.
			m_enemyLayer = 1 << LayerMask.NameToLayer("Enemy") | 1 << LayerMask.NameToLayer("EnemyCollidesWithEnemies");
		}
		
		/// <summary>
		/// Animations from an earlier use are stopped and the circle radii zeroed, so a pooled
		/// instance grows again from nothing.
		/// </summary>
		public override void Reset()
		{
			if(m_appearAnimation != null)
				m_appearAnimation.Stop();
			if(m_dieAnimation != null)
				m_dieAnimation.Stop();
			
			c_circle.numSegments = 32;
			c_circle.outRadius = 0;
			c_circle.inRadius = 0;
			c_circle.Init();
			
			GetComponent<Rigidbody>().velocity = Vector3.zero;
			
			m_cooldownTimer = 0;
			m_avoidTimer = 0;
			
			m_state = State.Appearing;
			
			c_circle.GetComponent<Renderer>().enabled = true;
			
			(GetComponent<Collider>() as SphereCollider).radius = radius;
			
			m_appearAnimation = c_circle.Expand(0, radius, 0.5f, 0, 0, Ease.OutBackLight);
			m_appearAnimation.Execute();
		}
		
		protected override Action GetAppearSoundAction()
		{
			return Action.dummy;
		}
		
		public void DoUpdate()
		{
			BasicUpdate();
			
			if(m_hideAction.IsActive())
				return;

			
			switch(m_state)
			{
			case State.Shooting:
				// The target is picked again every frame; with no player, Shooting does nothing,
				// and the cooldown is paused too.
				m_target = FindClosestPlayer();
				if(m_target == null)
					break;
				
				Vector3 move = Vector3.zero;
				Vector3 awayGoalDir = transform.position - m_avoidPos;
			
				// toTarget points from the player to the shooter. Move follows it and pushes away
				// only when the player is within 2 units; 1.5 units away gives a push.
				Vector3 toTarget = transform.position - m_target.transform.position;
				if(toTarget.sqrMagnitude < m_minDistance*m_minDistance)
				{
					move = toTarget.normalized;
				}
				
				RaycastHit hit;
				if(Physics.SphereCast(transform.position, 0.3f, -toTarget, out hit, Mathf.Infinity, ~m_enemyLayer))
				{
					// If the first thing hit toward the player is not tagged Player, the view is
					// blocked. The shooter then sidesteps perpendicular to toTarget, onto the side
					// away from the last wall contact.
					if(hit.collider.tag != "Player")
					{
						// Crossing with the Z axis gives a perpendicular in the XY plane: toTarget
						// (1,0,0) gives (0,-1,0).
						Vector3 crossVector = Vector3.Cross(toTarget.normalized, Vector3.forward);
						if(Vector3.Dot(awayGoalDir, crossVector) < 0)
							crossVector = -crossVector;
						GetComponent<Rigidbody>().velocity += crossVector.normalized * m_moveToHaveVisionAcc;
					}
				}
				
				
				if(m_avoidTimer >= 0)
				{
					m_avoidTimer -= Time.deltaTime;
					// The push away from a wall fades linearly. With m_timeAvoiding 0.2 and 0.1 s
					// left, its weight is 0.3 × 0.5 = 0.15.
					move += awayGoalDir.normalized *0.3f * m_avoidTimer/m_timeAvoiding;
				}
				
				// Once the move vector is longer than 0.1, it adds a fixed m_moveAcc whatever its
				// length.
				if(move.sqrMagnitude > 0.01f)
				{
					GetComponent<Rigidbody>().velocity += move.normalized * m_moveAcc;
				}
				
				// Shoot resets the timer to 0, so with a cooldown of 1 s there is at most one shot
				// per second.
				if(m_cooldownTimer >= m_attackCooldown)
				{
					Shoot(-toTarget);
				}
				else 
					m_cooldownTimer += Time.deltaTime;
					
				break;
			case State.Appearing:
				if(!m_appearAnimation.IsActive())
					m_state = State.Shooting;
				break;
			case State.Dying:
				if(!m_dieAnimation.IsActive())
					Remove();
				break;
			}

		}
		
		void Shoot(Vector3 dirToShoot)
		{
			m_cooldownTimer = 0;
			HarmlessBullet bullet = InstancePoolManager<HarmlessBullet>.Get().GetInstance();
			// The bullet spawns 0.05 beyond the shooter's radius along the aim.
			bullet.transform.position = transform.position + dirToShoot.normalized * (radius + 0.05f);
			bullet.Init(gameObject, dirToShoot);
		}
		
		void OnCollisionStay(Collision collsion)
		{
			if(collsion.contacts.Length > 0)
			{
				m_avoidPos = collsion.contacts[0].point;
				m_avoidTimer = m_timeAvoiding;
			}
		}
		
		override public void Die(PlayerStats player, int attackID, DieCause dieCause)
		{
			// Repeated kills while Dying or Off are ignored, so the burst is not restarted.
			if(m_state == State.Dying || m_state == State.Off)
				return;
			
			base.Die(player, -1, DieCause.Unknown);
			m_state = State.Dying;
			
			m_appearAnimation.Stop();
			if(m_dieAnimation != null)
				m_dieAnimation.Stop();
			
			m_dieAnimation = c_circle.Expand(0, radius, expandRadius, expandRadius, 0.4f, 1.1f, 0.1f, Ease.Explosion);
			m_dieAnimation.Execute();
		}

		public override void Remove()
		{
			base.Remove();
			m_state = State.Off;
			
			InstancePoolManager<Shooter>.Get().AddInstanceToPool(this);
		}
	}
}
