/*
 * Older AI steering for a player. Each Update clears the virtual buttons, picks a platform node
 * toward targetPoint, and turns it into jump and movement input exposed through read-only
 * properties. FindPathTo refills the shared lastPath list, which OnDrawGizmos also draws.
 */
using UnityEngine;
using System.Collections.Generic;

namespace flatHeroes
{
	public class PlayerAIBrain_OLD : MonoBehaviour
	{
		public Vector3 targetPoint;

		PlayerStats m_player;
		bool m_jumpButton, m_attackButton, m_chargeButton;
		Vector2 m_movement, m_aiming;
		List<PlayerPathNode> lastPath = new List<PlayerPathNode>();

		public bool jumpButton { get { return m_jumpButton; } }
		public bool attackButton { get { return m_attackButton; } }
		public bool chargeButton { get { return m_chargeButton; } }
		public Vector2 movement { get { return m_movement; } }
		public Vector2 aiming { get { return m_aiming; } }

		void Start ()
		{
			m_player = gameObject.GetComponent<PlayerStats>();
		}
		
		void Update ()
		{
			m_jumpButton = false;
			m_attackButton = false;
			m_chargeButton = false;
			m_movement = Vector2.zero;
			m_aiming = Vector2.zero;

			// lastPath is rebuilt every frame and holds at most one node, so lastPath[0] is the
			// only target.
			FindPathTo(transform.position, targetPoint, lastPath);

			if (lastPath.Count > 0)
			{
				Vector3 target = lastPath[0].position;
				Vector3 direction = target - transform.position;
				float distance = direction.magnitude;
				
				//decide jump and movement
				if (m_player.c_playerMovement.IsColliding())
				{
					m_jumpButton = true;
				}
				else
				{
					Vector3 gravityDir = Physics.gravity.normalized;
					float gravityAimSpeed = Vector3.Dot(GetComponent<Rigidbody>().velocity, gravityDir);
					if (gravityAimSpeed > 1.0f)
					{
						float targetHeight = Vector3.Dot(direction, gravityDir);
						// A target above us (negative height) or far to the side relative to its
						// depth below us means a mid-air jump is needed to reach it.
						if (targetHeight < 0.0f || distance > targetHeight*1.5)
							m_jumpButton = true;
					}
				}

				// component is the target direction projected on the velocity direction; when the
				// target lies behind the motion it is negative and raises the scale. Example:
				// distance 0.75 gives 0.5 at component 0, but component -1 gives 0.5+1 = 1.5,
				// capped at 1. Only x and y of the direction are used.
				float component = Vector3.Dot(direction, GetComponent<Rigidbody>().velocity.normalized);
				m_movement = new Vector2(direction.x, direction.y);
				m_movement.Normalize();
				m_movement *= Mathf.Min(1.0f, distance/1.5f - Mathf.Min(0.0f, component));
			}
		}

		/// <summary>
		/// Picks the node whose platform is nearest to from, then the node among its reachableNodes
		/// nearest to to, and stores only that second node; with no nodeMap or no reachable nodes
		/// the list stays empty.
		/// </summary>
		void FindPathTo(Vector3 from, Vector3 to, List<PlayerPathNode> pathNodes)
		{
			pathNodes.Clear();
			AIHelper aih = AIHelper.Get();

			AIHelper.PathNode[] triNodes = aih.nodeMap;
			if (triNodes != null)
			{
				AIHelper.PathNode fromNode = null;
				{
					float closestDist = Mathf.Infinity;

					for (int i = 0; i < triNodes.Length; ++i)
					{
						float dist = Vector3.Distance(from, triNodes[i].platform.position);

						if (dist < closestDist)
						{
							fromNode = triNodes[i];
							closestDist = dist;
						}
					}
				}

				AIHelper.PathNode toNode = null;
				{
					float closestDist = Mathf.Infinity;
					for (int i = 0; i < fromNode.reachableNodes.Count; ++i)
					{
						float dist = Vector3.Distance(to, fromNode.reachableNodes[i].platform.position);
						
						if (dist < closestDist)
						{
							toNode = fromNode.reachableNodes[i];
							closestDist = dist;
						}
					}
				}
				
				if (toNode != null)
					pathNodes.Add(new PlayerPathNode(toNode.platform.position, toNode.platform.isVertical));
			}
		}

		void OnDrawGizmos()
		{
			// The blue line runs from the player through the path nodes to targetPoint; green
			// spheres mark the nodes and red marks the target.
			Gizmos.color = Color.blue;

			Vector3 from = transform.position;
			for (int i = 0; i < lastPath.Count; ++i)
			{
				Gizmos.DrawLine(from, lastPath[i].position);
				from = lastPath[i].position;
			}
			Gizmos.DrawLine(from, targetPoint);

			Gizmos.color = Color.green;
			for (int i = 0; i < lastPath.Count; ++i)
				Gizmos.DrawWireSphere(lastPath[i].position, 0.2f);

			Gizmos.color = Color.red;
			Gizmos.DrawWireSphere(targetPoint, 0.2f);
		}

		private class PlayerPathNode
		{
			public Vector3 position;
			public bool isWall;

			public PlayerPathNode(Vector3 position, bool isWall)
			{
				this.position = position;
				this.isWall = isWall;
			}
		}
	}
}
