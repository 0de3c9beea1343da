/*
 * Builds the closed outline of a polygon given as local points in m_pos, with each corner rounded
 * by its own radius, and emits it as world-space segments through Contour's SetFirstVertex,
 * AddUniformSegment and AddLastUniformSegment. SetQuad and SetArrow fill the points and radii, and
 * SetNumShapePoints reallocates both arrays. UpdateNumVertices keeps numShapeVertices in step with
 * the point count, the radii and the arc resolution. GenerateVertices walks the corners in order:
 * it trims each corner's edges by r / tan(half the corner angle), joins them with straight
 * segments, and lets GenerateCorner add the arcs.
 */
using UnityEngine;

namespace lemon.flat
{
    [System.Serializable]
    public class GenericShapeRoundedCornersContour : Contour
    {
        /// <summary>
        /// Corner points in local space, in outline order; GenerateVertices reads every entry, so
        /// all of them must be set before it runs.
        /// </summary>
        public Vector3[] m_pos;

        private int     m_numShapePoints;
        private int     m_numSegmentsPerConer = 8;

        public GenericShapeRoundedCornersContour()
        {
            // m_pos and cornersRadius stay null until SetNumShapePoints, SetQuad or SetArrow runs,
            // and both cornerRadius and GenerateVertices index them.
            numShapeVertices = 0;
        }

        public float[] cornersRadius
        {
            get;
            private set;
        }

        public float cornerRadius
        {
            set
            {
                // Assigns one radius to every corner, then recounts vertices, since corners with
                // radius 0 contribute no arc vertices.
                for (int i = 0; i < m_numShapePoints; i++)
                {
                    SetNeedToUpdate(cornersRadius[i] != value);
                    cornersRadius[i] = value;
                }

                UpdateNumVertices();
            }
        }

        public int numShapePoints
        {
            get { return m_numShapePoints; }
            set { SetNumShapePoints(value); }
        }

        public int numSegmentsPerCorner
        {
            get { return m_numSegmentsPerConer; }

            set
            {
                SetNeedToUpdate(m_numSegmentsPerConer != value);
                m_numSegmentsPerConer = value;
                UpdateNumVertices();
            }
        }

        public override void GenerateVertices(int numVertices)
        {
            // Keeps the previous vertices when the count, the dirty flag and the transform are all
            // unchanged; a different count reallocates the array.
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

            //first corner
            Vector3 p1 = (m_pos[0] - m_pos[m_numShapePoints - 1]).normalized;
            Vector3 p2 = (m_pos[1] - m_pos[0]).normalized;
            Vector3 p0 = m_pos[0];

            float radius = cornersRadius[0];
            // Despite its name, cos holds the corner's angle between the reversed outgoing edge
            // and the incoming edge. For a square corner the angle is 90° and the half angle 45°,
            // so tan is 1 and offset equals radius. A collinear point gives a half angle of 90°
            // and an offset near 0.
            float cos = Mathf.Acos(Vector3.Dot(-p2, p1));
            float halfAngle = cos * 0.5f;
            float offset = radius / Mathf.Tan(halfAngle);

            Vector3 pos = p0 - p1 * offset;
            Vector3 firstCornerPos = transform.TransformPoint(pos);

            Vector3 next = p0 + p2 * offset;
            Vector3 secondCornerPos = transform.TransformPoint(next);

            // Kept so that AddLastUniformSegment can close the loop back to the start of corner
            // 0's arc.
            Vector3 firstPosition = firstCornerPos;
            // The arc center lies inward along the bisector, at the distance sqrt(r² + offset²)
            // from the corner; for a square corner this is r·√2.
            Vector3 cornerPos = p0 - (p1 - p2).normalized * Mathf.Sqrt(radius * radius + offset * offset);

            p1 = p2;

            Vector3 prevCornerPos = secondCornerPos;

            SetFirstVertex(firstCornerPos);

            GenerateCorner(radius, cornerPos, pos, next);

            //all the rest
            for (int i = 1; i < m_numShapePoints; ++i)
            {
                // The modulo wraps the last corner's outgoing edge back to point 0.
                p2 = (m_pos[(i + 1) % m_numShapePoints] - m_pos[i]).normalized;
                p0 = m_pos[i];

                radius = cornersRadius[i];

                float cosA = Vector3.Dot(-p2, p1);
                cos = Mathf.Acos(cosA);
                halfAngle = cos * 0.5f;
                offset = radius / Mathf.Tan(halfAngle);

                pos = p0 - p1 * offset;
                firstCornerPos = transform.TransformPoint(pos);

                next = (p0 + p2 * offset);
                secondCornerPos = transform.TransformPoint(next);

                cornerPos = p0 - (p1 - p2).normalized * Mathf.Sqrt(radius * radius + offset * offset);

                // Straight edge from the end of the previous corner's arc to the start of this
                // corner's arc.
                AddUniformSegment(prevCornerPos, firstCornerPos);

                GenerateCorner(radius, cornerPos, pos, next);

                p1 = p2;

                prevCornerPos = secondCornerPos;
            }

            AddLastUniformSegment(firstPosition);
        }

        public void SetQuad(float width, float height)
        {
            // If the shape already has 4 points, the arrays are kept, so any earlier radii
            // survive.
            SetNumShapePoints(4);

            float wHalf = width * 0.5f;
            float hHalf = height * 0.5f;

            //up-left
            m_pos[0] = new Vector3(-wHalf, hHalf);
            //up-right
            m_pos[1] = new Vector3(wHalf, hHalf);
            //down-right
            m_pos[2] = new Vector3(wHalf, -hHalf);
            //down-left
            m_pos[3] = new Vector3(-wHalf, -hHalf);

            SetNeedToUpdate(true);
        }

        public void SetQuad(float width, float height, float cornerRadius)
        {
            SetQuad(width, height);
            this.cornerRadius = cornerRadius;
        }

        public void SetArrow(float width, float height, float arrowHeight, float cornerRadius)
        {
            SetNumShapePoints(6);

            float wHalf = width * 0.5f;
            float hHalf = height * 0.5f;

            //up-left
            m_pos[0] = new Vector3(-wHalf, hHalf);
            //top
            m_pos[1] = new Vector3(0.0f, hHalf + arrowHeight);
            //up-right
            m_pos[2] = new Vector3(wHalf, hHalf);
            //down-right
            m_pos[3] = new Vector3(wHalf, -hHalf);
            //bottom
            m_pos[4] = new Vector3(0.0f, -hHalf + arrowHeight);
            //down-left
            m_pos[5] = new Vector3(-wHalf, -hHalf);

            this.cornerRadius = cornerRadius;
            SetNeedToUpdate(true);
        }

        public void SetNumShapePoints(int numPoints)
        {
            // The same count keeps the arrays and their values; a new count replaces both with
            // zero-filled arrays, which discards every point and radius.
            if (m_numShapePoints == numPoints)
                return;

            m_numShapePoints = numPoints;
            m_pos = new Vector3[m_numShapePoints];
            cornersRadius = new float[m_numShapePoints];

            UpdateNumVertices();
        }

        private void GenerateCorner(float radius, Vector3 cornerCenter, Vector3 startPosition, Vector3 endPosition)
        {
            // With a zero radius the offset is 0, so pos and next both equal the corner point and
            // the edges meet at a sharp corner.
            if (radius <= 0.0f)
                return;

            float alpha;

            float theta = 0.0f;
            float totAngle = 0.0f;
            float ext = 1.0f;

            Vector3 dir = startPosition - cornerCenter;

            // theta is measured clockwise from +Y, to match the vertex formula below with sin for
            // x and cos for y; dir.x < 0 maps it to 2π - theta. When the start point coincides
            // with the center, ext 0 collapses the arc onto the center.
            if (dir.sqrMagnitude >= 0.00000001f)
            {
                dir.Normalize();

                theta = Mathf.Acos(Vector3.Dot(dir, Vector3.up));

                if (dir.x < 0.0f)
                    theta = MathUtils.twoPIf - theta;

                // The sweep comes from the chord, 2·asin(chord / 2r); for a square corner the
                // chord is r·√2, which gives 2·45° = 90°.
                totAngle = Mathf.Asin((startPosition - endPosition).magnitude * 0.5f / radius) * 2.0f;
            }
            else
                ext = 0.0f;

            alpha = totAngle / numSegmentsPerCorner;

            Vector3 prevVertex = transform.TransformPoint(startPosition);

            //skipping first vertex per corner
            for (int i = 1; i < numSegmentsPerCorner; ++i)
            {
                // theta only increases, so the arc sweeps clockwise, the same order SetQuad and
                // SetArrow list their points in.
                theta = theta + alpha;

                Vector3 vertex = new Vector3((radius * Mathf.Sin(theta) * ext), (radius * Mathf.Cos(theta)) * ext, 0.0f) +
                                cornerCenter;

                vertex = transform.TransformPoint(vertex);

                AddUniformSegment(prevVertex, vertex);

                prevVertex = vertex;
            }

            // The loop emits numSegmentsPerCorner - 1 inner points, and this final segment to
            // endPosition makes numSegmentsPerCorner segments per arc; with 8 that is 7 inner
            // points.
            AddUniformSegment(prevVertex, transform.TransformPoint(endPosition));
        }

        private void UpdateNumVertices()
        {
            // One vertex per point plus numSegmentsPerCorner for each rounded corner; a quad with
            // 4 rounded corners at 8 segments gives 4 + 32 = 36.
            numShapeVertices = m_numShapePoints;

            for (int i = 0; i < m_numShapePoints; i++)
                numShapeVertices += cornersRadius[i] > 0.0f ? m_numSegmentsPerConer : 0;
        }
    }
}
