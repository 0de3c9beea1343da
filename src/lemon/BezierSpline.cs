/*
 * Builds a curve through a list of points as a chain of cubic Bezier segments, one per
 * neighbouring pair. Adding a point recomputes the interior tangents from each point's neighbours,
 * and segment lengths are measured by recursive subdivision. GetPositionAt converts a 0–1 fraction
 * of the total length into a segment and a local parameter. Both GetPositionAt and
 * GetSegmentPositionAt recompute all segment lengths on every call.
 */
using UnityEngine;
using System.Collections.Generic;

namespace lemon
{
    [System.Serializable]
    public class BezierSpline 
    {
        //must at least contain 2 points to compute the line
        [System.Serializable]
        public class BezierPoint
        {
            public Vector3 position;
            /// <summary>
            /// Offset from position: the in tangent lies at position plus this offset, and the out
            /// tangent at position minus it. UpdateTangents leaves it untouched on the first and
            /// last points.
            /// </summary>
            Vector3 tangent; //relative to position
            /// <summary>
            /// Length of the segment from this point to the next, filled by ComputeSplineDistances;
            /// the last point's value is not set there.
            /// </summary>
            public float segmentDistance;

            public bool noTangent; //if true tangent dont influence the curse

            public BezierPoint()
            {
                position = Vector3.zero;
                tangent = Vector3.zero;
                segmentDistance = 0;
                noTangent = false;
            }

            public BezierPoint(Vector3 p)
            {
                position = p;
                tangent = Vector3.zero;
                noTangent = false;
            }

            public void SetTangentRelative(Vector3 relativeTangent)
            {
                tangent = relativeTangent;
            }

            /// <summary>
            /// Used as the first control point of the segment leaving this point; GetOutTangent is
            /// the second control point of the segment arriving here.
            /// </summary>
            public Vector3 GetInTangent()
            {
                if (noTangent)
                    return position;

                return position + tangent;
            }
            public Vector3 GetOutTangent()
            {
                if (noTangent)
                    return position;

                return position - tangent;
            }
        }

        public List<BezierPoint> m_points;
        float m_totalDistance;
        public BezierSpline()
        {
            m_points = new List<BezierPoint>();
        }

        public BezierPoint AddPoint(Vector3 position)
        {
            BezierPoint newPoint = new BezierPoint(position);
            m_points.Add(newPoint);
            UpdateTangents();
            return newPoint;
        }

        /// <summary>
        /// Each interior tangent is a fifth of the vector from the previous point to the next:
        /// neighbours at (0,0,0) and (10,0,0) give (2,0,0).
        /// </summary>
        public void UpdateTangents()
        {
             for (int i = 1; i < m_points.Count - 1; ++i)
             {
                 m_points[i].SetTangentRelative((m_points[i + 1].position - m_points[i - 1].position) * 0.2f);
             }
        }

        public List<BezierPoint> GetBezierPoints() { return m_points;  }
        public float GetTotalDistance() { return m_totalDistance; }
        public Vector3 GetSegmentPositionAt(int segment, float alpha)
        {
            ComputeSplineDistances();
            Vector3 ret = Vector3.zero;
            if (m_points.Count > 1 && segment >= 0 && segment + 1 < m_points.Count)
            {
                ret = CalculateBezierPoint(alpha, m_points[segment].position,
                m_points[segment].GetInTangent(),
                m_points[segment + 1].GetOutTangent(),
                m_points[segment + 1].position);
            }
            return ret;
        }

        public Vector3 GetPositionAt(float alpha)
        {
            ComputeSplineDistances();
            if (m_points.Count > 1)
            {
                float distance = m_totalDistance * alpha;
                float position = 0;
                int segmentId = 0;
                // Sums segment lengths until they reach the target distance, then steps back one
                // to the segment containing it. E.g. with lengths 2 and 3 and alpha 0.6, the
                // distance is 3 and the sums reach 5 at index 2, giving segment 1, an offset of 1
                // into it and segmentAlpha 1/3. Alpha 0 never enters the loop and yields index -1,
                // which returns the first point.
                while (position < distance && segmentId < m_points.Count)
                {
                    position += m_points[segmentId++].segmentDistance;
                }
                segmentId--;

                if (segmentId >= m_points.Count - 1)
                    return m_points[m_points.Count - 1].position;
                else if(segmentId < 0)
                    return m_points[0].position;

                position -= m_points[segmentId].segmentDistance;
                float difference = distance - position;
                // The fraction of the segment's length is used directly as the Bezier parameter.
                float segmentAlpha = difference / m_points[segmentId].segmentDistance;
                Vector3 r = Vector3.zero;

                if (m_points[segmentId].noTangent && m_points[segmentId + 1].noTangent)
                {
                    r = Vector3.Lerp(m_points[segmentId].position, m_points[segmentId +1].position, segmentAlpha);
                }
                else
                {
                    r = CalculateBezierPoint(segmentAlpha, m_points[segmentId].position,
                   m_points[segmentId].GetInTangent(),
                   m_points[segmentId + 1].GetOutTangent(),
                   m_points[segmentId + 1].position);
                }
                return r;
            }
            else if (m_points.Count == 1)
                return m_points[0].position;
            else
                return Vector3.zero;
        }

        public void ComputeSplineDistances()
        {
            m_totalDistance = 0;

            // Passes each segment's control points in the order start, first control, end, second
            // control, matching the length routine's parameters.
            for (int i = 0; i < m_points.Count - 1; ++i)
            {
                //1. Compute bezier line lenght
                float l = CalculateBezierLineLength(m_points[i].position,
                    m_points[i].GetInTangent(),
                    m_points[i + 1].position,
                    m_points[i + 1].GetOutTangent());

                m_totalDistance += l;

                m_points[i].segmentDistance = l;
            }
        }

        float CalculateBezierLineLength(Vector3 p0, Vector3 c0, Vector3 p1, Vector3 c1)
        {
            return CalculateBezierLineLengthRecursive(p0, c0, p1, c1, 0);
        }

        /// <summary>
        /// Splits the curve at its midpoint by de Casteljau averaging: cc is the curve point at t =
        /// 0.5 and p is the chord midpoint. If they lie within 0.1 of each other (squared distance
        /// under 0.01), or depth reaches 50, the chord length is used for the arc. Otherwise the
        /// two halves are measured with their own control points and the results are summed.
        /// </summary>
        float CalculateBezierLineLengthRecursive(Vector3 p0, Vector3 c0, Vector3 p1, Vector3 c1, int depth)
        {
            float tolerance = 0.01f;
            float MAXDEPTH = 50;

            var     c = (c0 + c1) * 0.5f;
            var    c0_ = (c0 + p0) * 0.5f;
            var    c1_ = (c1 + p1) * 0.5f;

            var    c01 = (c + c0_) * 0.5f;
            var    c11 = (c + c1_) * 0.5f;
            var    cc = (c01 + c11) * 0.5f;

            var    p = (p0 + p1) * 0.5f;

            float d = (p - cc).sqrMagnitude;

            if (d < tolerance || depth >= MAXDEPTH) {

                return (p0 - p1).magnitude;

            } else {

                 float lineA = CalculateBezierLineLengthRecursive(p0, c0_, cc, c01, depth + 1);
                 float lineB = CalculateBezierLineLengthRecursive(cc, c11, p1, c1_, depth + 1);
                 return lineA + lineB;

            }
        }

        //explained here: https://en.wikipedia.org/wiki/B%C3%A9zier_curve
        public static Vector3 CalculateBezierPoint(float t, Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3)
        {
            // Cubic Bernstein weights; at t = 0.5 they are 1/8, 3/8, 3/8 and 1/8.
            float u = 1 - t;
            float tt = t * t;
            float uu = u * u;
            float uuu = uu * u;
            float ttt = tt * t;

            Vector3 p = uuu * p0;
            p += 3 * uu * t * p1;
            p += 3 * u * tt * p2;
            p += ttt * p3;

            return p;
        }
    }

}
