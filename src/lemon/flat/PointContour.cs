/*
 * A degenerate contour in which every requested vertex is the origin. It reallocates only when the
 * requested count changes, and it uses neither the transform nor the dirty flag.
 */
using UnityEngine;

namespace lemon.flat
{
    public class PointContour : Contour
    {
        public PointContour()
        {
            numShapeVertices = 0;
        }

        public override void GenerateVertices(int numVertices)
        {
            if (numRequestedVertices == numVertices)
                return;

            numRequestedVertices = numVertices;

            base.GenerateVertices(numVertices);

            m_vertices = new Vector3[numVertices];

            for (int i = 0; i < numVertices; ++i )
                m_vertices[i] = Vector3.zero;
        }
    }
}
