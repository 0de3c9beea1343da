/*
 * Abstract base for a thick open curve: subclasses supply EvaluateValue(alpha), the curve's height
 * for alpha 0..1 over local x -0.5..0.5. GenerateVertices emits a closed outline: the upper edge
 * left to right, a cap at the right end, then the lower edge back to the lower-left corner. The
 * upper edge sits half the thickness above the curve, and each lower point is pushed a full
 * thickness from its upper point along the bisector of adjacent segment normals. numShapeVertices
 * is kept at twice numSegments.
 */
using UnityEngine;

namespace lemon.flat
{
    [System.Serializable]
    public abstract class LineContour : Contour
    {
        private float       m_thickness         = 0.2f;
        private int         m_numSegments       = 32;

        public LineContour()
        {
            numShapeVertices = m_numSegments * 2;
        }

        public float thickness
        {
            get { return m_thickness; }
            set
            {
                SetNeedToUpdate(m_thickness != value );
                m_thickness = value;
            }
        }

        public int numSegments
        {
            get { return m_numSegments; }
            set
            {
                SetNeedToUpdate(m_numSegments != value );
                m_numSegments = value;
                numShapeVertices = numSegments * 2;
            }
        }

        public override void GenerateVertices(int numVertices)
        {
            if(numRequestedVertices == numVertices )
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

            // Setting the flag again here means the early return above never skips a later call
            // with the same count, so the outline is rebuilt each time.
            m_needToUpdate = true;

            float hw = 0.5f;
            float hThickness = 0.5f * m_thickness;

            Vector3 up1 = new Vector3(-hw, EvaluateValue(0.0f) + hThickness, 0.0f);
            Vector3 v1 = transform.TransformPoint(up1);
            Vector3 v3 = transform.TransformPoint(new Vector3(hw, EvaluateValue(1.0f) + hThickness, 0.0f));
            Vector3 v2 = transform.TransformPoint(new Vector3(-hw, EvaluateValue(0.0f) - hThickness, 0.0f));
            Vector3 v4 = transform.TransformPoint(new Vector3(hw, EvaluateValue(1.0f) - hThickness, 0.0f));

            SetFirstVertex(v1);

            // Step between samples; with 32 segments it is 1/31. At least 2 segments are needed
            // for the step to be finite.
            float alpha = 1.0f / (numSegments - 1);
            float alphaToVal = alpha;

            Vector3 normalDown = Vector3.down;
            Vector3 zAxis = Vector3.forward;

            Vector3[] downLineC = new Vector3[this.numSegments];

            float val = (EvaluateValue(alphaToVal) + hThickness);
            Vector3 prevUp = up1;
            Vector3 prevV = v1;
            
            // Each iteration samples the upper point at alphaToVal from alpha up to 1;
            // downLineC[i] receives the matching lower point, and the last slot is left unused.
            for (int i = 0; i < numSegments - 1; ++i)
            {
                val = (EvaluateValue(alphaToVal) + hThickness);

                Vector3 up = new Vector3(alphaToVal - hw, val);
                Vector3 v = transform.TransformPoint(up);

                AddUniformSegment(prevV, v);

                // Crossing a rightward direction with +Z gives -Y, so normalUp points below the
                // segment. Averaging it with the previous normal (straight down for the first
                // segment) bends the lower edge around joints; on a flat curve the bisector is
                // straight down and the lower point lands a thickness below.
                Vector3 normalUp = Vector3.Cross((up - prevUp).normalized, zAxis);
                normalUp.Normalize();

                Vector3 bisectorNormal = (normalDown + normalUp);
                bisectorNormal.Normalize();

                Vector3 downVexFin = up + (bisectorNormal * this.thickness);
                downLineC[i] = transform.TransformPoint(downVexFin);

                prevUp = up;
                prevV = v;
                normalDown = normalUp;
                alphaToVal += alpha;
            }

            // Right end cap from the last upper point down to the right lower corner.
            AddUniformSegment(v3, v4);

            alphaToVal = 1.0f - alpha;
            prevUp = v4;

            // Walks the stored lower points from right to left to form the return edge.
            for (int i = numSegments - 2; i >= 0; --i)
            {
                AddUniformSegment(prevUp, downLineC[i]);
                prevUp = downLineC[i];
                alphaToVal -= alpha;
            }

            // Closes the outline at the lower-left corner.
            AddLastUniformSegment(v2);
        }

        public abstract float EvaluateValue(float alpha);
    }
}
