/*
 * Stateless vector and 2D geometry helpers. The orientation, area and intersection routines read
 * only x and y, so z is ignored, and a positive sign means counter-clockwise with y pointing up.
 * The segment distance wraps its vector form, and the triangle area reuses the left-of-line test.
 */
using UnityEngine;
using System.Collections.Generic;

namespace lemon
{
    public class MathUtils
    {
        public const float twoPIf = 2f * Mathf.PI;
        public const float unitRadius = 0.5f;

        public static Vector3 Abs(Vector3 vector)
        {
            return new Vector3(Mathf.Abs(vector.x), Mathf.Abs(vector.y), Mathf.Abs(vector.z));
        }

        public static float AngleSigned(Vector3 v1, Vector3 v2, Vector3 n)
        {
            // The result is in degrees within [-180, 180]. It is positive when n points the same
            // way as v1 × v2, and its size is the true angle when n is a unit normal of their
            // plane.
            return Mathf.Atan2(Vector3.Dot(n, Vector3.Cross(v1, v2)), Vector3.Dot(v1, v2)) * Mathf.Rad2Deg;
        }

        public static float DistanceSegmentPoint(Vector3 s0, Vector3 s1, Vector3 p)
        {
            return VectorDistanceSegmentPoint(s0, s1, p).magnitude;
        }

        public static Vector3 VectorDistanceSegmentPoint(Vector3 s0, Vector3 s1, Vector3 p)
        {
            Vector3 v = s1 - s0;
            Vector3 w = p - s0;

            float c1 = Vector3.Dot(w, v );
            // When p projects before s0, or the segment has zero length and c1 is 0, the nearest
            // point is s0. When c2 ≤ c1 it is s1, and otherwise b is the fraction along the
            // segment. Example: s0 (0,0,0), s1 (4,0,0) and p (1,2,0) give b 0.25 and the result
            // (0,2,0).
            if ( c1 <= 0 ) return p - s0;

            float c2 = Vector3.Dot(v, v);
            if ( c2 <= c1 ) return p - s1;

            float b = c1 / c2;
            Vector3 pb = s0 + b * v;

            return p - pb;
        }

        public static Vector3 RemoveAxisFromVector(Vector3 v, Vector3 axis)
        {
            // Subtracts the projection onto axis; the component is fully removed only when axis
            // has unit length.
            return v - axis * Vector3.Dot(v, axis);
        }

        public static Vector3 DistanceWithoutAxis(Vector3 p1, Vector3 p2, Vector3 axis)
        {
            Vector3 v1 = p2 - p1;
            return RemoveAxisFromVector(v1, axis);
        }

        public static float IsPointLeftOfLine(Vector3 point, Vector3 v0, Vector3 v1)
        {
            // Cross product of (v1 − v0) and (point − v0): positive when point lies left of the
            // line from v0 to v1, negative on the right, and zero when collinear.
            return (v1.x - v0.x) * (point.y - v0.y) - (point.x - v0.x) * (v1.y - v0.y);
        }

        public static float SignedAreaOfTriangle(Vector3 p0, Vector3 p1, Vector3 p2)
        {
            // Passing p0 as the point gives twice the signed area of p0, p1, p2, which is positive
            // for counter-clockwise order.
            return IsPointLeftOfLine(p0, p1, p2);
        }

        public static float SignedDoubleArea(List<Vector3> vertices)
        {
            int i, j;
            int nv = vertices.Count;
            Vector3 vi, vj;
            float ad = 0f;

            for (i = 0; i < nv; ++i)
            {
                // The modulo wraps the last vertex back to the first to close the polygon. For the
                // unit square (0,0), (1,0), (1,1), (0,1) the terms are 0+1+1+0 = 2, twice its
                // area. An empty list skips the loop and returns 0.
                j = (i + 1) % nv;

                vi = vertices[i];
                vj = vertices[j];

                ad += vi.x * vj.y - vj.x * vi.y;
            }

            return ad;
        }

        public static bool LineIntersection(Vector2 s0, Vector2 s1, Vector2 v0, Vector2 v1, out Vector2 intersection)
        {
            intersection = Vector2.zero;

            float rxsx = s1.x - s0.x;  // Get the x 
            float tltkx = v0.x - v1.x;

            float largxSeg, smaxSeg;

            // largxSeg ends up as the smaller x of segment s and smaxSeg as the larger, whichever
            // endpoint comes first.
            if (rxsx < 0)
            {
                largxSeg = s1.x;
                smaxSeg = s0.x;
            }
            else
            {
                smaxSeg = s1.x;
                largxSeg = s0.x;
            }


            // Rejects when the x ranges do not overlap; the sign of tltkx tells which of v0 and v1
            // has the larger x. Ranges that only touch pass.
            if (tltkx > 0f)
            {
                if (smaxSeg < v1.x || v0.x < largxSeg)
                {
                    return false;
                }
            }
            else if (smaxSeg < v0.x || v1.x < largxSeg)
            {
                return false;
            }

            float rysy = s1.y - s0.y; //  and y components of the two segments
            float tltky = v0.y - v1.y;

            float largySeg, smalySeg;

            if (rysy < 0)
            {
                largySeg = s1.y;
                smalySeg = s0.y;
            }
            else
            {
                smalySeg = s1.y;
                largySeg = s0.y;
            }

            if (tltky > 0f)
            {
                if (smalySeg < v1.y || v0.y < largySeg)
                {
                    return false;
                }
            }
            else if (smalySeg < v0.y || v1.y < largySeg)
            {
                return false;
            }

            float dx = s0.x - v0.x;
            float dy = s0.y - v0.y;

            // With r = s1 − s0 and q = v0 − v1, det is r × q and baseVal/det is the fraction t
            // along s. The sign-aware checks test 0 ≤ t ≤ 1 without dividing, and dett/det does
            // the same along v.
            float baseVal = tltky * dx - tltkx * dy;

            float det = rysy * tltkx - rxsx * tltky;

            if (det > 0f)
            {
                if (baseVal < 0f || baseVal > det)
                    return false;
            }
            else if (baseVal > 0f || baseVal < det)
            {
                return false;
            }

            float dett = rxsx * dy - rysy * dx;
            if (det > 0f)
            {
                if (dett < 0f || dett > det)
                    return false;
            }
            else if (dett > 0f || dett < det)
            {
                return false;
            }

            // Parallel and collinear segments always end here or earlier as false.
            if (det == 0f)
                return false;

            // Example: s from (0,0) to (2,2) against v from (0,2) to (2,0) gives baseVal −4, det
            // −8 and t 0.5, so the intersection is (1,1).
            intersection = s0 + new Vector2(rxsx, rysy) * baseVal / det;
            return true;
        }
    }
}
