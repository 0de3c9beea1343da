/*
 * Builds a closed outline of a triangle whose three corners are rounded by circular arcs, from
 * three local corner positions and a radius per corner. Each property setter reports whether its
 * value changed and recounts numShapeVertices, which Shape reads to size its buffers.
 * GenerateVertices works in local space to find each corner's angle, tangent points and arc
 * center. It then emits world-space points through the base contour in one clockwise walk: top
 * arc, right edge, right arc, bottom edge, left arc and back along the left edge. The nested
 * actions animate a height, a width or the shared corner radius.
 */
using UnityEngine;

namespace lemon.flat
{
    /// <summary>
    /// IMPLEMENTATION EXAMPLE
    /// this contour Generates a triangle with round corners
    /// </summary>
    [System.Serializable]
    public class TriangleRoundedCornersContour : Contour
    {
        //-----------------------------------------------------------------------------
        // Attributes
        //-----------------------------------------------------------------------------
        public enum Corner
        {
            TopCorner = 0,
            LeftCorner = 1,
            RightCorner = 2,
            Count = 3,
        }

        /// <summary>
        /// The defaults form an equilateral triangle of side 1. The base runs from x = −0.5 to 0.5
        /// and the height is 2 × 0.4330127 ≈ 0.866, split evenly about y = 0.
        /// </summary>
        public Vector3[] m_Pos = { new Vector3(0, 0.4330127f, 0), new Vector3(-0.5f, -0.4330127f, 0), new Vector3(0.5f, -0.4330127f, 0) };
        /// <summary>
        /// One radius per corner, indexed by Corner. A radius of 0 or less leaves that corner
        /// sharp.
        /// </summary>
        public float[] m_cornerRadius = { 0.1f, 0.2f, 0.1f };

        /// <summary>
        /// Number of straight segments used to approximate each rounded corner.
        /// </summary>
        int m_numSegments = 8;

        //-----------------------------------------------------------------------------
        // Properties
        //-----------------------------------------------------------------------------
        public Vector3 topPos
        {
            get { return m_Pos[(int)Corner.TopCorner]; }
            // The change test runs before the write, and the vertex count is recounted after it.
            set { SetNeedToUpdate(topPos != value); m_Pos[(int)Corner.TopCorner] = value; UpdateNumVertices(); }
        }
        public Vector3 leftPos
        {
            get { return m_Pos[(int)Corner.LeftCorner]; }
            set { SetNeedToUpdate(leftPos != value); m_Pos[(int)Corner.LeftCorner] = value; UpdateNumVertices(); }
        }
        public Vector3 rightPos
        {
            get { return m_Pos[(int)Corner.RightCorner]; }
            set { SetNeedToUpdate(rightPos != value); m_Pos[(int)Corner.RightCorner] = value; UpdateNumVertices(); }
        }

        public float topCornerRadius
        {
            get { return m_cornerRadius[(int)Corner.TopCorner]; }
            set { SetNeedToUpdate(topCornerRadius != value); m_cornerRadius[(int)Corner.TopCorner] = value; UpdateNumVertices(); }
        }
        public float leftCornerRadius
        {
            get { return m_cornerRadius[(int)Corner.LeftCorner]; }
            set { SetNeedToUpdate(leftCornerRadius != value); m_cornerRadius[(int)Corner.LeftCorner] = value; UpdateNumVertices(); }
        }
        public float rightCornerRadius
        {
            get { return m_cornerRadius[(int)Corner.RightCorner]; }
            set { SetNeedToUpdate(rightCornerRadius != value); m_cornerRadius[(int)Corner.RightCorner] = value; UpdateNumVertices(); }
        }
        public float cornerRadius
        {
            // Write-only: gives all three corners the same radius and reports a change for each
            // corner that differed.
            set
            {
                for (int i = 0; i < (int)Corner.Count; ++i)
                {
                    SetNeedToUpdate(m_cornerRadius[i] != value);
                    m_cornerRadius[i] = value;
                }
                UpdateNumVertices();
            }
        }

        public int numSegmentsPerCorner
        {
            get { return m_numSegments; }
            set { SetNeedToUpdate(m_numSegments != value); m_numSegments = value; UpdateNumVertices(); }
        }

        public TriangleRoundedCornersContour()
        {
            // 8 segments × 3 corners + 3 = 27, which equals what UpdateNumVertices gives while all
            // three default radii are positive.
            this.numShapeVertices = numSegmentsPerCorner * 3 + 3;
        }

        public override void GenerateVertices(int numVertices)
        {
            // Nothing is regenerated when the requested count is unchanged, no update is pending
            // and the transform has not moved. A new count reallocates m_vertices.
            if (numRequestedVertices == numVertices)
            {
                if (!m_needToUpdate && (!transform.hasChanged ))
                {
                    return;
                }
            }
            else
            {
                numRequestedVertices = numVertices;
                m_vertices = new Vector3[numRequestedVertices];
            }

            base.GenerateVertices(numVertices);

            // Unit directions along the edges: left to top, right to top, and right to left.
            Vector3 topLeftVector = (topPos - leftPos).normalized;
            Vector3 topRightVector = (topPos - rightPos).normalized;
            Vector3 leftRightVector = (leftPos - rightPos).normalized;


            // Interior angles come from the dot products of the edge directions. The equilateral
            // default gives π/3 at each corner.
            float topAngle = Mathf.Acos(Vector3.Dot(topLeftVector, topRightVector));
            float leftAngle = Mathf.Acos(Vector3.Dot(topLeftVector, (-leftRightVector)));
            float rightAngle = Mathf.Acos(Vector3.Dot(topRightVector, leftRightVector));

            // The distance from a corner along each edge to the point where the arc touches it is
            // r / tan(angle/2). With r = 0.1 at a π/3 corner this is 0.1 / tan(π/6) ≈ 0.173.
            float topOffset = topCornerRadius / Mathf.Tan(topAngle * 0.5f);
            float leftOffset = leftCornerRadius / Mathf.Tan(leftAngle * 0.5f);
            float rightOffset = rightCornerRadius / Mathf.Tan(rightAngle * 0.5f);

            // The top end point lies on the left edge and the top start point on the right edge.
            // The arc runs from end to start.
            Vector3 topEndCornerPosition = topPos - topLeftVector * topOffset;
            Vector3 leftStartCornerPosition = leftPos + topLeftVector * leftOffset;

            // Straight-edge endpoints are turned into world space here. Arc points are computed in
            // local space and transformed one by one inside GenerateCorner.
            Vector3 topEndCornerPositionTransformed = transform.TransformPoint(topEndCornerPosition);

            Vector3 topStartCornerPosition = topPos - topRightVector * topOffset;
            Vector3 rightEndCornerPosition = rightPos + topRightVector * rightOffset;

            Vector3 topStartCornerPositionTransformed = transform.TransformPoint(topStartCornerPosition);
            Vector3 rightEndCornerPositionTransformed = transform.TransformPoint(rightEndCornerPosition);

            Vector3 leftEndCornerPosition = leftPos - leftRightVector * leftOffset;
            Vector3 rightStartCornerPosition = rightPos + leftRightVector * rightOffset;

            Vector3 leftEndCornerPositionTransformed = transform.TransformPoint(leftEndCornerPosition);
            Vector3 rightStartCornerPositionTransformed = transform.TransformPoint(rightStartCornerPosition);

            // Each center sits on the corner's inner bisector at distance √(r² + offset²), which
            // is r / sin(angle/2). For r = 0.1 at π/3 the center is 0.2 from the corner.
            Vector3 topCornerCenter = topPos + -((topRightVector + topLeftVector).normalized * Mathf.Sqrt(topCornerRadius * topCornerRadius + topOffset * topOffset));
            Vector3 leftCornerCenter = leftPos + ((topLeftVector - leftRightVector).normalized * Mathf.Sqrt(leftCornerRadius * leftCornerRadius + leftOffset * leftOffset));
            Vector3 rightCornerCenter = rightPos + (topRightVector + leftRightVector).normalized * Mathf.Sqrt(rightCornerRadius * rightCornerRadius + rightOffset * rightOffset);

            // first point
            SetFirstVertex(topEndCornerPositionTransformed);

            // top round corner
            GenerateCorner(m_cornerRadius[(int)Corner.TopCorner], topCornerCenter, topEndCornerPosition, topStartCornerPosition);

            // The straight right edge, from the top arc's last point to the right arc's first
            // point.
            AddUniformSegment(topStartCornerPositionTransformed, rightEndCornerPositionTransformed);

            // Right round corner
            GenerateCorner(m_cornerRadius[(int)Corner.RightCorner], rightCornerCenter, rightEndCornerPosition, rightStartCornerPosition);

            AddUniformSegment(rightStartCornerPositionTransformed, leftEndCornerPositionTransformed);

            // left round corner
            GenerateCorner(m_cornerRadius[(int)Corner.LeftCorner], leftCornerCenter, leftEndCornerPosition, leftStartCornerPosition);

            // Closes along the left edge back to the first vertex.
            AddLastUniformSegment(topEndCornerPositionTransformed);
        }

        private void GenerateCorner(float radius, Vector3 cornerCenter, Vector3 startPosition, Vector3 endPosition)
        {
            // A non-positive radius emits no arc. With radius 0 the offset is 0 too, so both
            // tangent points equal the corner and the walk passes straight through it.
            if (radius <= 0)
            {
                return;
            }

            float deltaAngle;
            float startAngle = 0;
            float angleDistance = 0;

            Vector3 cornerVector = startPosition - cornerCenter;
            if (cornerVector.sqrMagnitude >= 0.00000001f)
            {
                cornerVector.Normalize();
                // The start angle is measured from +y toward +x to match the (sin, cos) point
                // formula below. acos only covers 0..π, so vectors on the left are mirrored to 2π
                // − angle; for example, (−1, 0) gives 3π/2.
                startAngle = Mathf.Acos(Vector3.Dot(cornerVector, Vector3.up));
                if (cornerVector.x < 0) startAngle = 2.0f * Mathf.PI - startAngle;

                // The sweep comes from the chord as 2·asin(chord / 2r). A chord equal to r gives
                // π/3.
                angleDistance = Mathf.Asin((startPosition - endPosition).magnitude * 0.5f / radius) * 2;
            }

            deltaAngle = angleDistance / (numSegmentsPerCorner);

            Vector3 lastPosition = transform.TransformPoint(startPosition);

            // numSegmentsPerCorner − 1 interior points, plus the final segment to endPosition,
            // make numSegmentsPerCorner segments per corner.
            for (int i = 1; i < numSegmentsPerCorner; ++i)
            {
                startAngle += deltaAngle;
                Vector3 pos = new Vector3(radius * Mathf.Sin(startAngle), radius * Mathf.Cos(startAngle), 0) + cornerCenter;

                pos = transform.TransformPoint(pos);
                AddUniformSegment(lastPosition, pos);

                lastPosition = pos;
            }
            AddUniformSegment(lastPosition, transform.TransformPoint(endPosition));
        }

        private void UpdateNumVertices()
        {
            // Three base points plus numSegmentsPerCorner for each corner with a positive radius.
            // Radii (0.1, 0, 0.1) with 8 segments give 19.
            numShapeVertices = (int)Corner.Count;
            for (int i = 0; i < (int)Corner.Count; ++i)
            {
                numShapeVertices += (m_cornerRadius[i] > 0) ? numSegmentsPerCorner : 0;
            }
        }

        #region Animations

        /// <summary>
        /// Assigns the Contour Height at the start and the end value for an specif time and ease interpolation.
        /// </summary>
        public class HeightInterpolation : FloatInterpolation
        {
            /// <summary>
            /// The target is a QuadRoundedCornersContour, and its height is what this action
            /// drives.
            /// </summary>
            public QuadRoundedCornersContour target;
            public bool useCurrentValueAsStart;

            public HeightInterpolation(QuadRoundedCornersContour target, float end, float time, Ease style) : base(target.height, end, time, style)
            {
                this.target = target;
                useCurrentValueAsStart = true;
            }

            public HeightInterpolation(QuadRoundedCornersContour target, float start, float end, float time, Ease style) : base(start, end, time, style)
            {
                this.target = target;
                useCurrentValueAsStart = false;
            }

            protected override void OnStart()
            {
                if (useCurrentValueAsStart)
                {
                    m_start = target.height;
                }

                target.height = m_start;
            }

            protected override void OnFinish()
            {
                base.OnFinish();
                // Ends on m_end directly rather than on the last interpolated val.
                target.height = m_end;
            }

            protected override ActionStatus Step()
            {
                ActionStatus state = base.Step();
                target.height = val;

                return state;
            }

            /// <summary>
            /// The reverse runs m_end → m_start with the opposite ease and the same duration. It
            /// keeps useCurrentValueAsStart and copies the remaining settings through
            /// CopyAttributes.
            /// </summary>
            public override Action GenerateInverse()
            {
                Ease inverse = Easings.GetOpposite(m_ease);
                HeightInterpolation outAnimation = new HeightInterpolation(target, m_end, m_start, GetTime(), inverse);
                outAnimation.useCurrentValueAsStart = useCurrentValueAsStart;
                outAnimation.CopyAttributes(this);
                return outAnimation;
            }
        }


        /// <summary>
        /// Assigns the Contour Width at the start and the end value for an specif time and ease interpolation.
        /// </summary>
        public class WidthInterpolation : FloatInterpolation
        {
            /// <summary>
            /// Same pattern as HeightInterpolation, driving the quad contour's width instead.
            /// </summary>
            public QuadRoundedCornersContour target;
            public bool useCurrentValueAsStart;

            public WidthInterpolation(QuadRoundedCornersContour target, float end, float time, Ease style) : base(target.width, end, time, style)
            {
                this.target = target;
                useCurrentValueAsStart = true;
            }

            public WidthInterpolation(QuadRoundedCornersContour target, float start, float end, float time, Ease style) : base(start, end, time, style)
            {
                this.target = target;
                useCurrentValueAsStart = false;
            }

            protected override void OnStart()
            {
                if (useCurrentValueAsStart)
                {
                    m_start = target.width;
                }

                target.width = m_start;
            }

            protected override void OnFinish()
            {
                base.OnFinish();
                target.width = m_end;
            }

            protected override ActionStatus Step()
            {
                ActionStatus state = base.Step();
                target.width = val;

                return state;
            }

            public override Action GenerateInverse()
            {
                Ease inverse = Easings.GetOpposite(m_ease);
                WidthInterpolation outAnimation = new WidthInterpolation(target, m_end, m_start, GetTime(), inverse);
                outAnimation.useCurrentValueAsStart = useCurrentValueAsStart;
                outAnimation.CopyAttributes(this);

                return outAnimation;
            }
        }

        /// <summary>
        /// Assigns the Contour cornerRadius at the start and the end value for an specif time and ease interpolation.
        /// </summary>
        public class CornerRadiusInterpolation : FloatInterpolation
        {
            public TriangleRoundedCornersContour target;
            public bool useCurrentValueAsStart;

            /// <summary>
            /// The current top radius stands in for all three corners as the start value.
            /// </summary>
            public CornerRadiusInterpolation(TriangleRoundedCornersContour target, float end, float time, Ease style) : base(target.topCornerRadius, end, time, style)
            {
                this.target = target;
                useCurrentValueAsStart = true;
            }

            public CornerRadiusInterpolation(TriangleRoundedCornersContour target, float start, float end, float time, Ease style) : base(start, end, time, style)
            {
                this.target = target;
                useCurrentValueAsStart = false;
            }

            protected override void OnStart()
            {
                if (useCurrentValueAsStart)
                {
                    m_start = target.topCornerRadius;
                }

                // Writes through cornerRadius, so all three corners take the value. Radii (0.1,
                // 0.2, 0.1) with a current-value start all become 0.1 when the action starts.
                target.cornerRadius = m_start;
            }

            protected override void OnFinish()
            {
                base.OnFinish();
                target.cornerRadius = m_end;
            }

            protected override ActionStatus Step()
            {
                ActionStatus state = base.Step();
                target.cornerRadius = val;

                return state;
            }

            public override Action GenerateInverse()
            {
                Ease inverse = Easings.GetOpposite(m_ease);
                CornerRadiusInterpolation outAnimation = new CornerRadiusInterpolation(target, m_end, m_start, GetTime(), inverse);
                outAnimation.useCurrentValueAsStart = useCurrentValueAsStart;
                outAnimation.CopyAttributes(this);

                return outAnimation;
            }
        }

        #endregion
    }
}
