/*
 * Produces the outline of a circle or ellipse as world-space points for the Contour base. It
 * rebuilds them only when a property changed, the requested count changed or the transform moved.
 * Setters flag an update only when the value differs, and numSegments also sets numShapeVertices.
 */
using UnityEngine;

namespace lemon.flat
{
	[System.Serializable]
	public class CircleContour : Contour
	{
		private float m_space;
		private float m_angleOffset;

		private int m_numSegments = 32;
		private float m_radious = 0.5f;
		private float m_elipsoidFactor = 1;

		public CircleContour ()
		{
			numShapeVertices = numSegments;
		}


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
			// A new count reallocates the array and forces a rebuild; the same count with no
			// flagged change and an unmoved transform returns early.
			if (numRequestedVertices == numVertices) {
				if (!m_needToUpdate && !transform.hasChanged)
					return;
			} else {
				numRequestedVertices = numVertices;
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
