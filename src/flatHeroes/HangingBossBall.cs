/*
 * Runs a ball thrown by the hanging boss: after a short spawn animation it spins in a fixed
 * direction and shrinks steadily, then collapses and returns to its pool. SetOwner has to be
 * called after the ball is taken from the pool, as HangingBoss.SpawnBall does, because the owner
 * is polled every frame and the spin sign comes from that call. Hitting a wall away from the
 * center turns the spin toward the middle, and hard impacts shake the camera.
 */
using UnityEngine;
using lemon;
using System.Collections.Generic;
namespace flatHeroes
{
	public class HangingBossBall : Enemy
	{

		private enum State {Init,Thrown,Disappearing};

		/// <summary>
		/// Assigned outside this class; while Thrown, its radius stays at 80% of the current size.
		/// </summary>
		public SphereCollider innerCollider;
		public Circle c_outterCircle;
		/// <summary>
		/// Created in Init as a child at the ball's center, so it is null before then.
		/// </summary>
		private Circle c_innerCircle;

		[SerializeField]private float m_initSize = 0.5f;
		[SerializeField]private float m_innerCircleSize = 0.1f;
		[SerializeField]private float m_circleSpacing = 0.05f;
		[SerializeField]private float m_sizeDecreasing = 0.05f;
		[SerializeField]private float m_rotationSpeed = 13.0f;
		[SerializeField]private float m_rotationDirection;
		/// <summary>
		/// Shrinks from m_initSize by m_sizeDecreasing per second while the ball is thrown.
		/// </summary>
		private float m_currentSize;

		

		private HangingBoss m_owner;
		private Rigidbody m_rigidbody;
		private SphereCollider m_collider;
		private ActionList m_actionAnimation = new ActionList();

		private State m_state;

		public HangingBossBall() : base(){}
		public override void Init()
		{
			m_defaultColor = DefaultColor.Attack;

			c_outterCircle.numSegments = 32;
			c_outterCircle.inRadius = 0;
			c_outterCircle.outRadius = m_initSize;
			c_outterCircle.space = 0;
			c_outterCircle.Init();

			c_innerCircle = Circle.GenerateGameObject();
			c_innerCircle.transform.parent = transform;
			c_innerCircle.transform.localPosition = Vector3.zero;
			c_innerCircle.inRadius = 0;
			c_innerCircle.outRadius = m_innerCircleSize;
			c_innerCircle.space = 0;
			c_innerCircle.Init();

			m_rigidbody = GetComponent<Rigidbody>();
			m_collider = GetComponent<SphereCollider>();
	      

			base.Init();
		}

		/// <summary>
		/// Restores full size as a 0.1-wide outer band around a solid inner disk, turns physics and
		/// colliders back on, and returns to State.Init so the next DoUpdate plays the spawn
		/// animation again.
		/// </summary>
		public override void Reset ()
		{
			base.Reset ();

			m_currentSize = m_initSize;
			m_state = State.Init;
			c_outterCircle.transform.localScale = Vector3.one;
			c_outterCircle.inRadius = m_currentSize - 0.1f;
			c_outterCircle.outRadius = m_currentSize;
			c_outterCircle.space = 2 * Mathf.PI;
			c_outterCircle.Init();

			if(c_innerCircle!=null)
			{
				c_innerCircle.transform.localScale = Vector3.one;
				c_innerCircle.inRadius = 0;
				c_innerCircle.outRadius = m_innerCircleSize;
				c_innerCircle.space = 0;
				c_innerCircle.Init();
				m_rigidbody.isKinematic = false;
			}
			
			GetComponent<Renderer>().enabled = true;
			innerCollider.enabled = true;
			m_actionAnimation.Stop();
			GetComponent<Collider>().isTrigger = false;
			GetComponent<SphereCollider>().radius = m_initSize;

			color = StyleManager.currentPalette.attack;
		}

	    protected override Action GetAppearSoundAction()
	    {
	       return Action.dummy;
	    }

		public void SetOwner(HangingBoss owner, float initAngularDirection)
		{
			// Only the sign of the value is kept.
			m_rotationDirection = Utils.FloatToSign(initAngularDirection);
			m_owner = owner;
		}

		private void OnCollisionEnter(Collision collision)
		{
			if(m_hideAction.IsActive())
			{
				return;
			}
			// Squared relative speed. Above 60 (about 7.7 units/s), and while the ball is still
			// larger than 0.4, the shake grows with it; e.g. 100 gives intensity 0.2, strength 10
			// and 0.03 s.
			float velocityBonus = collision.relativeVelocity.sqrMagnitude;
			if(m_currentSize > 0.4f && velocityBonus > 60)
			{
				new ShakeCameraAction(velocityBonus*0.002f, velocityBonus*0.1f , velocityBonus*0.0003f).Execute();
			}

			if(collision.collider.CompareTag("Wall"))
			{

				// Walls more than 0.5 from the center turn the spin toward x = 0 by taking the
				// sign of -x, so a ball at x = 3 gets a negative direction.
				if(Mathf.Abs(collision.transform.position.x) > 0.5f)
				{
					m_rotationDirection = Utils.FloatToSign(-transform.position.x);
				}

			}	
		}

		public void DoUpdate()
		{
			BasicUpdate();
			if(m_hideAction.IsActive())
			{
				return;
			}

			switch (m_state)
			{
				case State.Init:
					// cancel
					m_actionAnimation.Stop();
					// start animation
					m_actionAnimation.Clear();
					m_actionAnimation.Add(new WaitAction(0.4f));	// wait before animating

					// all the animation at the same time, half a second
					ActionParallelList animate = new ActionParallelList(); 
					// The band's space animates from ±2π to 0, with its sign following the spin;
					// after 0.5 s the band thickens inward to just outside the inner disk (0.1 +
					// 0.05 = 0.15 with defaults).
					if(m_rotationDirection > 0)
					{
						animate.Add(new Circle.SpaceInterpolation(c_outterCircle,-2*Mathf.PI, 0, 0.5f, Ease.InSin));	// spawn circle with angular direction
					}
					else
					{
						animate.Add(new Circle.SpaceInterpolation(c_outterCircle, 2*Mathf.PI, 0, 0.5f, Ease.InSin));	// spawn circle with angular direction
					}
					
					animate.AddWithDelay(new Circle.ExpandCircleAction(	c_outterCircle,c_outterCircle.inRadius,c_outterCircle.outRadius ,m_innerCircleSize + m_circleSpacing,m_initSize,0.2f, 1, 0, Ease.InQuad),0.5f); // decrease inradius

					// execute animate
					m_actionAnimation.Add(animate);
					m_actionAnimation.Execute();

					// config rigidbody + new state
					m_rigidbody.maxAngularVelocity = m_rotationSpeed;
					m_state = State.Thrown;
					break;
				case State.Thrown:
					// once initial animation is finished
					if(!m_actionAnimation.IsActive())
					{
						// move and rotate ball
						m_rigidbody.angularVelocity = -Vector3.forward * m_rotationDirection * m_rotationSpeed;

						// decrease size
						m_currentSize -= m_sizeDecreasing * Time.deltaTime;
						
						// update mesh and collider
						c_outterCircle.outRadius = m_currentSize;
						// With defaults the band shrinks from 0.5 to its 0.15 inner edge in 7 s,
						// or the ball ends at once when the boss is dead.
						c_outterCircle.UpdateVertices();
						m_collider.radius = m_currentSize;
						innerCollider.radius = m_currentSize*0.8f;
						
						// if it is small enough or the boss is dead
						if(c_outterCircle.outRadius <= c_outterCircle.inRadius || m_owner.IsDead())
						{
							// stop forces and kinematic it
							m_rigidbody.angularVelocity = Vector3.zero;
							m_rigidbody.velocity = Vector3.zero;
							// Made kinematic and a trigger so the collapsing ball stops pushing
							// things; the inner disk bursts to double its radius while the band
							// closes onto its inner edge.
							m_rigidbody.isKinematic = true;
							m_collider.isTrigger = true;

							// end animation
							animate = new ActionParallelList();
							animate.Add(new Circle.ExpandCircleAction(c_innerCircle,0,c_innerCircle.outRadius, c_innerCircle.outRadius*2,c_innerCircle.outRadius*2, 0.3f,1.15f,0.3f, Ease.Explosion)); // expand inner
							animate.Add(new Circle.ExpandCircleAction(c_outterCircle,c_outterCircle.inRadius,c_outterCircle.outRadius,c_outterCircle.inRadius    , c_outterCircle.inRadius, 0.3f,1.15f,0.3f, Ease.InOutSin));	// decrease outer

							m_actionAnimation.Stop();
							m_actionAnimation.Clear();
							m_actionAnimation.Add(animate);
							m_actionAnimation.Execute();

							m_state = State.Disappearing;
							innerCollider.enabled = false;
						}
					}
					break;
				case State.Disappearing:
					// once finished, remove
					if(!m_actionAnimation.IsActive())
					{
						// Returned to the pool once the collapse finishes.
						Remove();

					}
					break;
				default:
					break;
			}

		}

		/// <summary>
		/// Kills do nothing here; the ball leaves only by shrinking away or when its owner dies.
		/// </summary>
		public override void Die(PlayerStats player,int attackID,DieCause dieCause)
		{

		}
		
		public override void SetColor(Color color)
		{
			base.SetColor(color);
			c_outterCircle.color = color;
			if(c_innerCircle!=null)
			{
				c_innerCircle.color = color;
			}
		}

		public override void Remove ()
		{
			base.Remove();
			InstancePoolManager<HangingBossBall>.Get().AddInstanceToPool(this);
		}
	}
}
