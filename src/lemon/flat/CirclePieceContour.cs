/*
 * Traces the closed outline of a ring sector as world-space points for the Contour base: out along
 * the outer arc, across to the inner radius, then back along the inner arc. Setters flag
 * SetNeedToUpdate only on a real change, and GenerateVertices returns early when nothing changed
 * and the transform has not moved.
 */
using UnityEngine;

namespace lemon.flat
{
	[System.Serializable]
	public class  CirclePieceContour : Contour
	{
		private float m_space;
		private float m_angleOffset;

		private int m_numSegments = 32;
		private float m_outRadius = 1;
		private float m_inRadious = 0.8f;
		private float m_elipsoidFactor = 1;

		public CirclePieceContour ()
		{
			//El doble per que es creen el segments in i el segmens out
			numShapeVertices = numSegments*2;
		}

		public int numSegments{
			get{
				return m_numSegments; 
			}
			set{
				SetNeedToUpdate (m_numSegments != value);
				m_numSegments = value;
				//El doble per que es creen el segments in i el segmens out
				numShapeVertices = numSegments*2;
			}
		}

		public float outRadius{
			get{
				return m_outRadius; 
			}
			set{
				SetNeedToUpdate (m_outRadius != value);
				m_outRadius = value;
			}
		}

		public float inRadius{
			get{
				return m_inRadious; 
			}
			set{
				SetNeedToUpdate (m_inRadious != value);
				m_inRadious = value;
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
			if (numRequestedVertices == numVertices) {
				if (!m_needToUpdate && !transform.hasChanged)
					return;
			} else {
				numRequestedVertices = numVertices;
				m_vertices = new Vector3[numRequestedVertices];
			}

			base.GenerateVertices (numVertices);
			//El que volem es fer numero de vertices menys uns.	
			float increment = (2f* Mathf.PI-Mathf.Abs(space)) / (numSegments - 1);
			float initialAngleFactor = space;
			if (space < 0)
				initialAngleFactor = 0;

			float x = Mathf.Sin (initialAngleFactor + angleOffset);
			float y = Mathf.Cos (initialAngleFactor + angleOffset);
			Vector3 firstVertex = new Vector3 (outRadius * x, elipsoidFactor * outRadius * y, 0);
			firstVertex = transform.TransformPoint (firstVertex);
			SetFirstVertex (firstVertex);

			Vector3 previousVertex = firstVertex;
			for (int i = 1; i < numSegments; i++) {
				initialAngleFactor += increment;
				x = Mathf.Sin (initialAngleFactor + angleOffset);
				y = Mathf.Cos (initialAngleFactor + angleOffset);

				Vector3 currentVertex = new Vector3 (outRadius * x, elipsoidFactor * outRadius * y, 0);
				currentVertex = transform.TransformPoint (currentVertex);
				AddUniformSegment (previousVertex, currentVertex);

				previousVertex = currentVertex;
			}


			//El punt comu del segments exterior e interior
			Vector3 commonVertex = new Vector3 (inRadius * x, elipsoidFactor * inRadius * y, 0);
			commonVertex = transform.TransformPoint (commonVertex);
			AddUniformSegment (previousVertex, commonVertex);

			//Inverteix el recorregut de l'increment i espiral de fora a dintre
			for (int i =1; i < numSegments; i++){
				initialAngleFactor -= increment;
				x = Mathf.Sin (initialAngleFactor + angleOffset);
				y = Mathf.Cos (initialAngleFactor + angleOffset);
				Vector3 currentVertex = new Vector3 (inRadius * x, elipsoidFactor * inRadius * y, 0);
				currentVertex = transform.TransformPoint (currentVertex);
				AddUniformSegment (previousVertex, currentVertex);
				previousVertex = currentVertex;
			}

			AddLastUniformSegment (previousVertex);

		}
	}
}
