/*
 * Runs a pooled hexagonal mine. When a player kills it, it blasts a cone away from that player,
 * kills the enemies in the cone and knocks the player back. Init builds the hexagon and a separate
 * wedge circle for the blast, and must come before Reset. DoUpdate starts the appear animation
 * once from the Init state and waits in Idle. In Exploding it grows the trigger sphere until the
 * blast and the dying animation end, then Remove returns the mine to its pool. Die calls
 * TriggerExplosion when a player is given and otherwise only shrinks the mine. OnTriggerEnter
 * kills only during a player-triggered explosion.
 */
using UnityEngine;
using System.Collections.Generic;
using lemon;
using static flatHeroes.SoundLibrary;

namespace flatHeroes
{
	public class ShotgunMine : Enemy
	{
		enum eState
		{
			Init, Idle, Exploding
		}
		
		// Keyed variables
		public Circle c_circle;
		
		public float explosionSize = 2.0f;
		public float explosionTime = 0.5f;
		public float explosionAngle = 45.0f;
		
		// Variables
		private float m_defaultScale = 0.5f;
		
		// Runtime variables
		private eState m_state;
		
		private PlayerStats m_playerTriggerer;
		private Vector3 m_explosionDirection;
		
		private SphereCollider c_sphereCollider;
		private FloatInterpolation m_explosionScaleInterpolation = new FloatInterpolation(0,0,0, Ease.Linear);
		
		Circle m_explosionCircle;
		
		ActionParallelList m_appearAnimation = new ActionParallelList();
		ActionParallelList m_dyingAnimation = new ActionParallelList();

		public override void Init()
		{
			c_circle.numSegments = 6;
			c_circle.transform.Rotate(Vector3.forward*30);
			c_circle.inRadius = 0;
			c_circle.outRadius = 0.5f;
			c_circle.space = 0;
			c_circle.Init();
			
			c_sphereCollider = GetComponent(typeof(SphereCollider)) as SphereCollider;
			
			m_explosionCircle = Instantiate(Resources.Load("circle", typeof(Circle)), transform.position, Quaternion.identity) as Circle;
			m_explosionCircle.transform.position = transform.position;
			// The blast circle is parented to the mine's parent, not the mine; TriggerExplosion
			// moves it into place when it fires.
			m_explosionCircle.transform.parent = transform.parent;
			m_explosionCircle.GetComponent<Renderer>().material = GetComponent<Renderer>().material;
			// The space is 2π minus the cone angle in radians. For 45 degrees that is 2π − 0.785 ≈
			// 5.50, the same cone width that OnTriggerEnter tests.
			m_explosionCircle.space = 2 * Mathf.PI - (Mathf.PI / 180 * explosionAngle);
			m_explosionCircle.Init();
			
			base.Init();
		}
		
		
		public override void Reset()
		{
			// Reset returns to Init, so the next DoUpdate plays the appear animation. It stops any
			// blast and zeroes the wedge radii so no blast shows on reuse.
			m_state = eState.Init;
			
			if(c_sphereCollider != null)
				c_sphereCollider.radius = m_defaultScale;
			if(m_explosionScaleInterpolation != null)
				m_explosionScaleInterpolation.Stop();
			if(m_explosionCircle != null)
			{
				m_explosionCircle.Expand().Stop();
				m_explosionCircle.inRadius = 0;
				m_explosionCircle.outRadius = 0;
			}
			
			c_circle.inRadius = 0;
			c_circle.outRadius = 0.5f;
			// The hexagon starts with a space of 2π; the AutoFill in DoUpdate then animates it.
			c_circle.space = 2 * Mathf.PI;
			c_circle.Init();
			
			GetComponent<Renderer>().enabled = true; 
			color = StyleManager.currentPalette.special;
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
				// This branch runs once, because it moves straight to Idle.
				case eState.Init:
					m_appearAnimation.Clear();
					m_appearAnimation.Add(c_circle.AutoFill(0.3f));
					m_appearAnimation.Execute();
					
					m_gameManagersSet.soundEffectPlayer.PlaySound(EffectList.ShotgunAppear, gameObject);
					
					m_state = eState.Idle;
					
					break;
				case eState.Idle:
					break;
				case eState.Exploding:
					// While the interpolation runs, the trigger radius follows it outward from 0.5
					// to explosionSize. Without one, as after Die with no player, it only waits
					// for the dying animation before Remove.
					if(m_explosionScaleInterpolation.IsActive())
					{
						c_sphereCollider.radius = m_explosionScaleInterpolation.val;
					}
					else if(!m_dyingAnimation.IsActive())
					{
						Remove();
					}
					break;
			}
		}
		
		private void OnTriggerEnter(Collider collider)
		{
			// A null m_playerTriggerer marks an explosion that was not caused by a player; it
			// kills nothing.
			if(m_state == eState.Exploding && m_playerTriggerer != null)
			{
				Vector3 vectorToTarget = (collider.transform.position - transform.position).normalized;
									
				// Cone test on the dot product: 45 degrees gives a threshold of 0.5 and 90 degrees
				// gives 0. The target vector is normalized, so distance does not affect the result.
				if(Vector3.Dot(vectorToTarget, m_explosionDirection) >= (-explosionAngle + 90)/ 90)
				{
					if(collider.CompareTag("Enemy"))
					{
						Enemy enemy = collider.GetComponent(typeof(Enemy)) as Enemy;
						// Other mines are excluded, so one blast never kills another mine.
						if(enemy != null && enemy as ShotgunMine == null)
							enemy.Die(m_playerTriggerer, -1, DieCause.Unknown);
					}
					else if(collider.CompareTag("SubEnemy"))
					{
						SubEnemy subEnemy = collider.GetComponent(typeof(SubEnemy)) as SubEnemy;
						if(subEnemy != null)
							subEnemy.Die(m_playerTriggerer, DieCause.Unknown);
					}
				}
			}
		}
		
		/// <summary>
		/// The direction points from the player to the mine. A player at (0,0) and a mine at (1,0)
		/// give (1,0): the cone opens away from the player, and the player is pushed at (-3,0).
		/// </summary>
		private void TriggerExplosion(PlayerStats player)
		{
			m_state = eState.Exploding;
			
			m_explosionDirection = transform.position - player.transform.position;
			m_explosionDirection.Normalize();
			
			m_playerTriggerer = player;
			
			m_explosionCircle.transform.position = transform.position;
			
			// The trigger grows over 70% of explosionTime, so 0.35 s with the default 0.5.
			m_explosionScaleInterpolation.Set(m_defaultScale, explosionSize, explosionTime * 0.7f, Ease.Explosion);
			m_explosionScaleInterpolation.Execute();
			
			// The wedge is turned to match the blast direction. For direction (1,0), atan2 gives 0
			// and the offset is π/2 + π/8 with a 45-degree cone.
			m_explosionCircle.angleOffset = (Mathf.PI / 2 + Mathf.Atan2(-m_explosionDirection.y, m_explosionDirection.x) + (Mathf.PI / 180 * explosionAngle) * 0.5f);
			m_explosionCircle.Expand(explosionSize * transform.localScale.x, explosionTime, 1.2f, 0.1f, Ease.Explosion).Execute();
			
			// External actions
			player.c_playerMovement.StopDashing();
			// The player's dash is stopped and its velocity is replaced by 3 units per second
			// opposite the blast.
			player.GetComponent<Rigidbody>().velocity = -m_explosionDirection * 3;
			
			// Dying animation
			m_dyingAnimation.Clear();
			m_dyingAnimation.Add(c_circle.Expand(0, 0.5f, 0, 0, 0.2f, 0, 0, Ease.Explosion));
			
			m_dyingAnimation.Execute();
			
			m_gameManagersSet.soundEffectPlayer.PlaySound(EffectList.ShotgunShoot, gameObject);
		}
		
		override public void Die(PlayerStats player, int attackID, DieCause dieCause)
		{
			// Kills are ignored while the hide action runs or once the mine is exploding. base.Die
			// always gets -1 and Unknown.
			if(m_hideAction.IsActive())
				return;
			
			if(m_state == eState.Exploding)
				return;
			
			base.Die(player, -1, DieCause.Unknown);
			
			if(player != null)
			{
				TriggerExplosion(player);
			}
			else 
			{
				// Clearing the triggerer makes OnTriggerEnter kill nothing; Exploding still ends
				// with Remove once the dying animation finishes.
				m_playerTriggerer = null;

				m_state = eState.Exploding; 
				
				// dying animation
				m_dyingAnimation.Clear();
				m_dyingAnimation.Add(c_circle.Expand(0, 0.5f, 2.5f, 2.5f, 0.7f, 0.5f, 0.2f, Ease.InSin));
				m_dyingAnimation.Execute();
			}
		}
		
		public override void SetColor(Color color)
		{
			base.SetColor(color);
			c_circle.color = color;
		}
		
		void OnDrawGizmos()
		{
			if(m_state == eState.Exploding)
			{
				Gizmos.color = Color.green;
				
				Gizmos.DrawRay(transform.position, m_explosionDirection * 3);
				
			}
		}
		
		public override void Remove()
		{
			base.Remove();
			
			InstancePoolManager<ShotgunMine>.Get().AddInstanceToPool(this);
		}
	}
}
