/*
 * A rectangle outline: four local corners are transformed to world space and emitted clockwise,
 * left-up, right-up, right-down and left-down, then closed back to left-up through Contour's
 * segment helpers. The corners start as a unit square centered on the origin, and SetSize rescales
 * them. Regeneration happens only when the requested count changes, the dirty flag is set or the
 * transform has changed.
 */
using UnityEngine;

namespace lemon.flat
{
    [System.Serializable]
    public class QuadContour : Contour
    {
        private Vector3[] m_quadVertices        = new Vector3[4];

        /// <summary>
        /// Indexes into the corner array; LeftDown is 2 and RightDown is 3, so the clockwise walk
        /// visits indices 0, 1, 3, 2 rather than array order.
        /// </summary>
        public enum Vertex
        {
            LeftUp = 0,
            RightUp = 1,
            LeftDown = 2,
            RightDown = 3
        }

        public QuadContour()
        {
            numShapeVertices    = 4;

            // Starting dirty keeps the early return in GenerateVertices from skipping the first
            // build.
            m_needToUpdate = true;
            
            float hw = 0.5f;
            float hh = 0.5f;

            m_quadVertices[0] = new Vector3(-hw, hh);
            m_quadVertices[1] = new Vector3(hw, hh);
            m_quadVertices[2] = new Vector3(-hw, -hh);
            m_quadVertices[3] = new Vector3(hw, -hh);
        }

        public Vector3[] quadVertices
        {
            // Returns the live array; editing its elements in place does not set the dirty flag,
            // so changes go through the setter or SetSize.
            get { return m_quadVertices; }
            set
            {
                // The array is taken as given and must hold at least four entries ordered as in
                // Vertex.
                m_quadVertices      = value;
                m_needToUpdate      = true;
            }
        }

        public void SetSize(float width, float height)
        {
            m_needToUpdate  = true;

            float hw = 0.5f * width;
            float hh = 0.5f * height;

            // Points stored here are local, and GenerateVertices transforms them.
            m_quadVertices[0] = new Vector3(-hw, hh);
            m_quadVertices[1] = new Vector3(hw, hh);
            m_quadVertices[2] = new Vector3(-hw, -hh);
            m_quadVertices[3] = new Vector3(hw, -hh);
        }

        public override void GenerateVertices(int numVertices)
        {
            if (numRequestedVertices == numVertices)
            {
                if (!m_needToUpdate && !transform.hasChanged)
                    return;
            }
            else
            {
                numRequestedVertices = numVertices;
                m_vertices = new Vector3[numRequestedVertices];
            }

            base.GenerateVertices(numVertices);

            Vector3 v1 = transform.TransformPoint(m_quadVertices[(int)Vertex.LeftUp]);
            Vector3 v2 = transform.TransformPoint(m_quadVertices[(int)Vertex.RightUp]);
            Vector3 v3 = transform.TransformPoint(m_quadVertices[(int)Vertex.LeftDown]);
            Vector3 v4 = transform.TransformPoint(m_quadVertices[(int)Vertex.RightDown]);

            SetFirstVertex(v1);

            // Top edge, right edge and bottom edge in turn, which keeps the outline clockwise.
            AddUniformSegment(v1,v2);

            AddUniformSegment(v2,v4);

            AddUniformSegment(v4,v3);

            // Closes the outline from the left-down corner back to the first vertex.
            AddLastUniformSegment(v3);
        }
    }
}
