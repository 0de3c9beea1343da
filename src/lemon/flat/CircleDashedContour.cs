/*
 * Generates a circle or ellipse outline as world-space points for the Contour base, with a default
 * radius of 1. Setters flag an update only on a real change. No constructor sets numShapeVertices,
 * so it follows numSegments only once that property is assigned.
 */
using UnityEngine;
using Rewired.ComponentControls.Data;

namespace lemon.flat
{
	[System.Serializable]
	public class CircleDashedContour : Contour
	{
		private float m_space;
		private float m_angleOffset;

		private int m_numSegments = 32;
		private float m_radious = 1f;
		private float m_elipsoidFactor = 1f;

		public int numSegments{
			get{
				return m_numSegments; 
			}
			set{
				SetNeedToUpdate (m_numSegments != value);
				m_numSegments = value;
				numShapeVertices = numSegments;
			}
		}

		public float radious{
			get{
				return m_radious; 
			}
			set{
				SetNeedToUpdate (m_radious != value);
				m_radious = value;
			}
		}

		public float elipsoidFactor{
			get{
				return m_elipsoidFactor; 
			}
			set{
				SetNeedToUpdate (m_elipsoidFactor != value);
				m_elipsoidFactor = value;
			}
		}

		public float space{
			get{
				return m_space;
			}
			set{
				SetNeedToUpdate (m_space != value);
				m_space = value;
			}
		}

		public float angleOffset{
			get{
				return m_angleOffset;
			}
			set{
				SetNeedToUpdate (m_angleOffset != value);
				m_angleOffset = value;
			}
		}

		public override void GenerateVertices (int numVertices)
		{
			// As in CircleContour, transform.hasChanged is checked here, so moving the object
			// alone regenerates the points.
			if (numRequestedVertices == numVertices) {
				if (!m_needToUpdate && !transform.hasChanged)
					return;
			} else {
				numRequestedVertices = numVertices;
				// The array is reallocated only when the requested count changes, and the base
				// method runs before any points are added.
				m_vertices = new Vector3[numRequestedVertices];
			}
			base.GenerateVertices (numVertices);
			//El que volem es fer numero de vertices menys uns.
			float increment = (2f* Mathf.PI-Mathf.Abs(space)) / (numSegments);
			float initialAngleFactor = space;
			if (space < 0)
				initialAngleFactor = 0;

			float x = Mathf.Sin (initialAngleFactor + angleOffset);
			float y = Mathf.Cos (initialAngleFactor + angleOffset);
			Vector3 firstVertex = new Vector3 (radious * x, elipsoidFactor * radious * y, 0);
			firstVertex = transform.TransformPoint (firstVertex);
			SetFirstVertex (firstVertex);

			Vector3 previousVertex = firstVertex;
			// Emits numSegments points in all, the first through SetFirstVertex; each point goes
			// to world space before being linked to the previous one.
			for (int i = 1; i < numSegments; i++) {
				initialAngleFactor += increment;
				x = Mathf.Sin (initialAngleFactor + angleOffset);
				y = Mathf.Cos (initialAngleFactor + angleOffset);

				Vector3 currentVertex = new Vector3 (radious * x, elipsoidFactor * radious * y, 0);
				currentVertex = transform.TransformPoint (currentVertex);
				AddUniformSegment (previousVertex, currentVertex);
				previousVertex = currentVertex;
			}
			AddLastUniformSegment (previousVertex);
		}
	}
}
