/*
 * Drives a pooled enemy whose head chases the nearest player along a Bezier path of that player's
 * recent positions, laying a chain of capsule colliders along its track. Init must run first to
 * fetch the collider layer. In SeekingTarget, DoUpdate records the head position and locks onto a
 * player. In Following it adds a path point when the player has moved far enough, steps the head
 * along the first segment, and stretches or adds a tail capsule. Die fades the TrailTail, and
 * DoUpdate pools the instance when the fade ends. Reset clears the path and destroys every tail
 * collider.
 */
using UnityEngine;
using System.Collections.Generic;
using lemon;

namespace flatHeroes
{
	public class Snake : Enemy
	{
		enum eSnakeState
		{
			SeekingTarget, Following, Dying
		};
		
		// keyed parameters
		public Transform snakeHead;
		
		// privat parameters
		private float m_forwardsSpeed = 3.0f;
		/// <summary>
		/// Minimum distance between successive path points; smaller player movements add no point.
		/// </summary>
		private float m_minimumPointDistance = 1.5f;
		/// <summary>
		/// Threshold for the summed turn measure in UpdateColliders; once it is passed, a new
		/// capsule starts.
		/// </summary>
		private float m_minimumAccumArea = 0.01f;

		// runtime values
		private eSnakeState m_currentState;
		private PlayerStats m_currentTarget;
		private BezierSpline m_futurePath = new BezierSpline();
		private List<CapsuleCollider> m_tailColliders = new List<CapsuleCollider>();
		private float m_acumulatedTriganleAreas;
		private float m_splineProgressToNextPoint;
		private int m_snakeCollidersLayer;
		
		private Action m_dyingAction;

		public override void Init()
		{
			m_snakeCollidersLayer = LayerMask.NameToLayer("SnakeBodyCollider");
		}
		
		public override void Reset()
		{
			m_currentState = eSnakeState.SeekingTarget;
			m_futurePath.m_points.Clear();
			m_splineProgressToNextPoint = 0;
			
			for(int i = 0; i < m_tailColliders.Count; ++i)
			{
				Destroy(m_tailColliders[i].gameObject);
			}
			m_tailColliders.Clear();
			
			if(m_dyingAction != null)
			{
				m_dyingAction.Stop();
			}
			
			snakeHead.localPosition = Vector3.zero;
		}
		
		protected override Action GetAppearSoundAction()
		{
			return Action.dummy;
		}
		
		void DoUpdate()
		{
			if(!initialized)
				return;
			
			if(m_hideAction.IsActive())
				return;

			
			switch(m_currentState)
			{
				case eSnakeState.SeekingTarget:
			
					m_currentTarget = FindClosestPlayer();
			
					if(m_currentTarget != null)
					{
						m_currentState = eSnakeState.Following;
					}
				
					// The head position is added every frame while seeking, so the path starts
					// where the head is.
					m_futurePath.AddPoint(snakeHead.position);
					break;
				case eSnakeState.Following:
				
					FindNewFutureSplinePoint();
					GoToNextSplinePoint();
					UpdateColliders();
					break;
				case eSnakeState.Dying:
					if(!m_dyingAction.IsActive())
						Remove();
					break;
			}
		}
		
		private void FindNewFutureSplinePoint()
		{
			Vector3 targetPos = m_currentTarget.transform.position;
			
			// With fewer than 2 points the target is always added. After that, it is added only if
			// more than 1.5 units from the last point: a player at (1,1) from a last point at
			// (0,0) is 1.41 away and adds nothing, while (1.2,1) is 1.56 away and adds a point.
			if(m_futurePath.m_points.Count < 2)
			{
				m_futurePath.AddPoint(targetPos);
			}
			else 
			{
				Vector3 lastSplinePosition = m_futurePath.m_points[m_futurePath.m_points.Count - 1].position;
				if(Vector3.Distance(targetPos, lastSplinePosition) > m_minimumPointDistance)
				{
					m_futurePath.AddPoint(targetPos);
				}
			}
		}
		
		private void GoToNextSplinePoint()
		{
			if(m_futurePath.m_points.Count > 1)
			{
				// The head moves at a fixed speed toward the sample on segment 0 rather than
				// snapping onto it; LookRotation about Z aims its up axis along the travel
				// direction.
				Vector3 positionTo = m_futurePath.GetSegmentPositionAt(0, m_splineProgressToNextPoint);
				Vector3 positionDirection = positionTo - snakeHead.position;
				positionDirection.Normalize();
				snakeHead.position += positionDirection * m_forwardsSpeed * Time.deltaTime;
				
				snakeHead.rotation = Quaternion.LookRotation(Vector3.forward, positionDirection);
				// Progress grows by speed divided by segment length per second: a 6-unit segment
				// at speed 3 gains 0.5 a second and takes 2 s. At 1, the first point is dropped so
				// the next segment becomes segment 0, and any overshoot is discarded.
				m_splineProgressToNextPoint += m_forwardsSpeed / m_futurePath.m_points[0].segmentDistance * Time.deltaTime;
				
				if(m_splineProgressToNextPoint >= 1)
				{
					m_splineProgressToNextPoint = 0;
					m_futurePath.m_points.RemoveAt(0);
				}
			}
		}
		
		private void UpdateColliders()
		{
			// The first capsule has both ends at the head, so it starts as a sphere.
			if(m_tailColliders.Count == 0)
			{
				CapsuleCollider newCollider = CreateNewCollider();
				m_tailColliders.Add(newCollider);
				
				// It's a new collider so we want both capsule wings to be in the same place
				UpdateCollider(newCollider, snakeHead.position, snakeHead.position);
				
				m_acumulatedTriganleAreas = 0;
			}
			else 
			{
				CapsuleCollider lastCollider = m_tailColliders[m_tailColliders.Count - 1];
				
				// UpdateCollider points up from toPoint toward fromPoint and sets the height to
				// their distance plus two radii. So butH recovers the capsule's fromPoint end and
				// butT its toPoint end.
				Vector3 butH = lastCollider.transform.position + lastCollider.transform.up * (lastCollider.height*0.5f - lastCollider.radius);
				Vector3 butT = lastCollider.transform.position - lastCollider.transform.up * (lastCollider.height*0.5f - lastCollider.radius);
				Vector3 newH = snakeHead.position;
				
				// Tricik to get the triangle area between this three points
				float triangleArea = (butH.x * butT.y + butT.x * newH.y + newH.x * butH.y) - (newH.x * butT.y + butT.x * butH.y + butH.x * newH.y);
				m_acumulatedTriganleAreas += Mathf.Abs(triangleArea);
				
				if(m_acumulatedTriganleAreas > m_minimumAccumArea)
				{	
					lastCollider = CreateNewCollider();
					m_tailColliders.Add(lastCollider);
					
					// The new capsule starts at the old one's butT end, so the chain stays joined
					// and the old capsule is left in place. Otherwise the last capsule keeps its
					// butH end and stretches to the head.
					UpdateCollider(lastCollider, butT, newH);
					m_acumulatedTriganleAreas = 0;
				}
				else 
				{
					UpdateCollider(lastCollider, butH, newH);
				}
			}
		}
		
		// from and to are the wings of the capsule CAN BE EQUAL
		private void UpdateCollider(CapsuleCollider capsuleCollider, Vector3 fromPoint, Vector3 toPoint)
		{
			// The capsule is centred between the points with its height set to their distance plus
			// two radii, so its rounded ends reach each point. From (0,0) to (1,0) with radius
			// 0.035, that gives 1.07.
			Vector3 newPos = (fromPoint + toPoint) * 0.5f;
			
			capsuleCollider.transform.position = newPos;
			
			Vector3 aimingDirection = (fromPoint - toPoint).normalized;
			capsuleCollider.transform.rotation = Quaternion.LookRotation(Vector3.forward, aimingDirection);
			
			capsuleCollider.height = ((fromPoint - toPoint).magnitude + capsuleCollider.radius * 2);
		}
		
		private CapsuleCollider CreateNewCollider()
		{
			GameObject go = new GameObject("snakeCollider");
			// The collider is parented to the head's parent, not the head, so it stays where it
			// was laid; its SnakeHead component makes it kill players too.
			go.transform.parent = snakeHead.parent;
			
			go.AddComponent(typeof(SnakeHead));
			
			CapsuleCollider collider = go.AddComponent(typeof(CapsuleCollider)) as CapsuleCollider;
			collider.radius = 0.035f;
			collider.gameObject.layer = m_snakeCollidersLayer;
			
			return collider;
		}
		
		public override void Die(PlayerStats player, int attackID, DieCause dieCause)
		{
			if(m_currentState == eSnakeState.Dying)
				return;
			
			base.Die(player, -1, DieCause.Unknown);
			
			TrailTail trailTail = snakeHead.gameObject.GetComponent(typeof(TrailTail)) as TrailTail;
			m_dyingAction = trailTail.GenerateHideTrailTail(1.0f);
			
			m_dyingAction.Execute();
			
			m_currentState = eSnakeState.Dying;
		}
		
		public override void Remove()
		{
			// Only pooling happens here; Reset destroys the old tail when the instance is used
			// again.
			InstancePoolManager<Snake>.Get().AddInstanceToPool(this);
		}
		
		/// <summary>
		/// Draws the path sampled in 50 steps from the head, a sphere on each path point, and cubes
		/// near the last capsule's ends and the head.
		/// </summary>
		void OnDrawGizmos()
		{
			Gizmos.color = Color.green;
			
			const int parts = 50;
			Vector3 previousPos = snakeHead.position;
			for(int i = 0; i < parts; i++)
			{
				Vector3 nextPos = m_futurePath.GetPositionAt(1.0f * i / parts);
				
				Gizmos.DrawLine(previousPos, nextPos);
				
				previousPos = nextPos;
			}
			
			for(int i = 0, count = m_futurePath.m_points.Count; i < count; ++i)
			{
				Gizmos.DrawWireSphere(m_futurePath.m_points[i].position, 0.06f);
			}
			
			if(m_tailColliders.Count > 0)
			{
				CapsuleCollider last = m_tailColliders[m_tailColliders.Count - 1];
				Gizmos.color = Color.red;
				
				Vector3 butH = last.transform.position + last.transform.up * last.height * 0.5f;
				Vector3 butT = last.transform.position - last.transform.up * last.height * 0.5f;
				Vector3 newH = snakeHead.position;
				
				Gizmos.DrawWireCube(butH, Vector3.one * 0.1f);
				Gizmos.DrawWireCube(butT, Vector3.one * 0.1f);
				Gizmos.DrawWireCube(newH, Vector3.one * 0.1f);
			}
		}
	}
}
