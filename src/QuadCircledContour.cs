/*
 * Builds the closed outline of a rectangle centred on the object's transform. Each of the four
 * sides is either a straight edge or a circular arc, chosen by a signed per-side radius. The
 * property setters pass "did the value change" to SetNeedToUpdate and recount the expected vertex
 * total. GenerateVertices rebuilds the world-space points only when the requested count differs, a
 * value changed or the transform moved, walking top, right, down, left from the top-left corner.
 * The nested interpolation classes animate width, height or radii through the FloatInterpolation
 * lifecycle OnStart, Step, OnFinish, and each can build its reversed counterpart.
 */
using UnityEngine;
using System;

namespace lemon .flat
{
    [Serializable]
    public class QuadCircledContour : Contour
    {
        private float m_width = 1;
        private float m_height = 1;

        /// <summary>
        /// Number of pieces each curved side is cut into; GenerateCurveLine also divides the arc
        /// angle by it.
        /// </summary>
        private int m_numSegments = 12;

        /// <summary>
        /// Signed radius per side, indexed in Side order Top, Right, Down, Left. Zero means a
        /// straight side, and the sign picks which side of the edge the arc centre lies on. The
        /// default curves only the right side, with radius 4 and a negative sign.
        /// </summary>
        private float[] m_sideRadius = new float[4] { 0, -4, 0, 0 };

        public QuadCircledContour():base()
        {
            // This count assumes all four sides are curved: with 12 segments it is 12*4+4 = 52.
            // Any radius or segment setter replaces it with the UpdateNumVertices count, which is
            // 16 for the default radii.
            numShapeVertices = numSegmentsPerSide * 4 + 4;
        }

        public float width
        {
            get
            {
                return m_width;
            }
            set
            {
                // The comparison runs before assignment, so it sees the old value; passing an
                // unchanged value reports no change.
                SetNeedToUpdate(m_width != value);
                m_width = value;
            }
        }

        public float height
        {
            get
            {
                return m_height;
            }
            set
            {
                SetNeedToUpdate(m_height != value);
                m_height = value;
            }
        }

        public int numSegmentsPerSide
        {
            get
            {
                return m_numSegments;
            }
            set
            {
                SetNeedToUpdate(m_numSegments != value);
                m_numSegments = value;
                // Curved sides contribute numSegmentsPerSide each, so the total must be recounted
                // whenever the segment count changes.
                UpdateNumVertices();
            }        
        }

        public float topSideRadius
        {
            get { return m_sideRadius[0]; }
            set
            {
                SetNeedToUpdate(topSideRadius != value);
                m_sideRadius[0] = value;
                UpdateNumVertices();
            }
        }

        public float downSideRadius
        {
            get { return m_sideRadius[2]; }
            set
            {
                SetNeedToUpdate(downSideRadius != value);
                m_sideRadius[2] = value;
                UpdateNumVertices();
            }
        }

        public float leftSideRadius
        {
            get { return m_sideRadius[3]; }
            set
            {
                SetNeedToUpdate(leftSideRadius != value);
                m_sideRadius[3] = value;
                UpdateNumVertices();
            }
        }

        public float rightSideRadius
        {
            get { return m_sideRadius[1]; }
            set
            {
                SetNeedToUpdate(rightSideRadius != value);
                m_sideRadius[1] = value;
                UpdateNumVertices();
            }
        }

        /// <summary>
        /// Write-only shortcut that stores one radius on every side. Readers such as
        /// GeneralSideRadiusInterpolation take topSideRadius as the representative value.
        /// </summary>
        public float sideRadius
        {
            
            set
            {
                for (int i = 0; i < 4; i++)
                {
                    SetNeedToUpdate(m_sideRadius[i] != value);
                    m_sideRadius[i] = value;
                }
                // Called once after the loop, since all four entries are already written by then.
                UpdateNumVertices();
            }
        }
        /// <summary>
        /// The first four values double as indices into m_sideRadius; Count equals 4 and is not a
        /// valid index there.
        /// </summary>
        public enum Side
        {
            Top,
            Right,
            Down,
            Left,
            Count
        }

        /// <summary>
        /// Skips all work when the requested count is unchanged, no property flagged a change and
        /// the transform has not moved. A new count reallocates the vertex array to that size
        /// before the base method runs.
        /// </summary>
        public override void GenerateVertices(int numVertices)
        {
            if (numRequestedVertices == numVertices)
            {
                if (!m_needToUpdate && !transform.hasChanged)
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

            float halfWidth = width * 0.5f;
            float halfHeight = height * 0.5f;

            // The corners are built in local space around the origin and then moved into world
            // space, so the arcs below are computed in world coordinates.
            Vector3 topLeftVertex = transform.TransformPoint(new Vector3(-halfWidth, halfHeight));
            Vector3 topRightVertex = transform.TransformPoint(new Vector3(halfWidth, halfHeight));
            Vector3 bottomLeftVertex = transform.TransformPoint(new Vector3(-halfWidth, -halfHeight));
            Vector3 bottomRightVertex = transform.TransformPoint(new Vector3(halfWidth, -halfHeight));
            

            // Each side appends points from its start corner to its end corner, continuing from
            // where the previous side stopped.
            SetFirstVertex(topLeftVertex);

            if (topSideRadius != 0)
            {
                GenerateCurveLine(topSideRadius, topLeftVertex, topRightVertex);
            }
            else
            {
                AddUniformSegment(topLeftVertex, topRightVertex);
            }

            
            if (rightSideRadius != 0)
            {
                GenerateCurveLine(rightSideRadius, topRightVertex, bottomRightVertex);
            }
            else
            {
                AddUniformSegment(topRightVertex, bottomRightVertex);
            }
            
            if (downSideRadius != 0)
            {
                GenerateCurveLine(downSideRadius, bottomRightVertex, bottomLeftVertex);
            }
            else
            {
                AddUniformSegment(bottomRightVertex, bottomLeftVertex);
            }

            if (leftSideRadius != 0)
            {
                GenerateCurveLine(leftSideRadius, bottomLeftVertex, topLeftVertex);
            }
            else
            {
                // A straight left side closes the outline back to the first vertex through
                // AddLastUniformSegment. A curved left side instead ends its arc exactly at
                // topLeftVertex.
                AddLastUniformSegment(topLeftVertex);
            }            
        }

        /// <summary>
        /// Places a circle through both endpoints and samples the shorter arc between them. The
        /// radius is raised to at least half the chord so the square root stays non-negative; at
        /// exactly half the chord the centre sits on the chord's midpoint. Example with identity
        /// transform and the default right side: the chord runs from (0.5,0.5) to (0.5,-0.5) with
        /// length 1 and radius 4, giving distToCenter = sqrt(16-0.25) ≈ 3.969. The cross product of
        /// (0,-1,0) and forward is (-1,0,0), and the sign -1 flips it, so the centre lands at about
        /// (4.469,0). The side therefore bows inward to x ≈ 0.469.
        /// </summary>
        private void GenerateCurveLine(float radius, Vector3 previousVertex, Vector3 lastVertex)
        {
            float sign = Mathf.Sign(radius);
            Vector3 direction = lastVertex - previousVertex;
            float width = direction.magnitude;
            radius = Mathf.Max(width * 0.5f, Mathf.Abs(radius));
            float distToCenter = Mathf.Sqrt(radius * radius - (width * 0.5f) * (width * 0.5f));
            direction = direction / width;
            Vector3 center = previousVertex + direction * width * 0.5f + Vector3.Cross(direction, Vector3.forward) * distToCenter * sign;

            Vector3 initVec = (previousVertex - center).normalized;
            Vector3 endVec = (lastVertex - center).normalized;

            // The angle between the endpoints as seen from the centre lies in [0, π], so the
            // shorter arc is always taken. In the example above it is about 2·asin(0.125) ≈ 0.2507
            // rad.
            float phi = Mathf.Acos(Vector3.Dot(initVec, endVec));

            // This step is signed: positive radii advance theta and negative radii move it
            // backwards. With 12 segments the example gives about ±0.0209 rad per step.
            float phiStep = phi * sign / numSegmentsPerSide;

            float theta;

            // Theta is measured clockwise from +Y, matching the vertex formula center + r·(sin θ,
            // cos θ). Acos only yields 0..π, so vectors with negative x are mirrored to 2π − θ to
            // cover the full circle. For a negative sign the walk starts at the end vector's angle
            // plus phi and steps back toward the end.
            if (sign == 1)
            {
                theta = Mathf.Acos(Vector3.Dot(initVec, Vector3.up));
                if (initVec.x <0)
                {
                    theta = Mathf.PI * 2 - theta;
                }
            }
            else
            {
                theta = Mathf.Acos(Vector3.Dot(endVec, Vector3.up));
                if (endVec.x < 0)
                {
                    theta = Mathf.PI * 2 - theta;
                }
                theta += phi;
            }

            // Adds numSegmentsPerSide − 1 interior points. The final segment below joins the exact
            // end corner, so rounding in theta cannot leave a gap between sides.
            for (int i = 1; i < numSegmentsPerSide; i++)
            {
                theta += phiStep;

                float sin = Mathf.Sin(theta);
                float cos = Mathf.Cos(theta);

                Vector3 currentVertex = new Vector3(radius * sin, radius * cos, 0) + center;

                AddUniformSegment(previousVertex, currentVertex);

                previousVertex = currentVertex;
            }

            AddUniformSegment(previousVertex, lastVertex);
        }

        /// <summary>
        /// Counts the 4 corners plus numSegmentsPerSide for each curved side; one curved side at 12
        /// segments gives 16.
        /// </summary>
        private void UpdateNumVertices()
        {
            numShapeVertices = 4 ;
            for (int i = 0; i < 4; i++)
            {
                numShapeVertices += (m_sideRadius[i] != 0 ? numSegmentsPerSide : 0);
            }
        }

        /// <summary>
        /// The enum value is used directly as the array index, so Side.Count (index 4) throws
        /// IndexOutOfRangeException.
        /// </summary>
        public float GetSideRadius(Side side)
        {
            return m_sideRadius[(int)side];
        }

        public void SetSideRadius(Side side, float radius)
        {
            SetNeedToUpdate(m_sideRadius[(int)side] != radius);
            m_sideRadius[(int)side] = radius;
            UpdateNumVertices();
        }

        #region interToAction

        /// <summary>
        /// With the end-only constructor, the current height is captured now and re-read again in
        /// OnStart, so the animation begins from whatever height exists when it actually runs.
        /// </summary>
        public class HeightInterpolation : FloatInterpolation
        {
            public QuadCircledContour target;
            public bool useCurrentValueAsStart;
            public HeightInterpolation(QuadCircledContour target, float end, float time, Ease style) : base(target.height, end, time, style)
            {
                this.target = target;
                useCurrentValueAsStart = true;
            }

            public HeightInterpolation(QuadCircledContour target, float start, float end, float time, Ease style) : base(start, end, time, style)
            {
                this.target = target;
                useCurrentValueAsStart = false;
            }

            /// <summary>
            /// Writes the start value immediately, so the first frame already shows it even if it
            /// differs from the current height.
            /// </summary>
            protected override void OnStart()
            {
                if (useCurrentValueAsStart)
                {
                    m_start = target.height;
                }
                target.height = m_start;
            }

            /// <summary>
            /// Forces the exact end value, so the last eased sample cannot leave the height
            /// slightly off.
            /// </summary>
            protected override void OnFinish()
            {
                base.OnFinish();
                target.height = m_end;
            }

            /// <summary>
            /// The base class advances val; routing it through the height setter flags the contour
            /// for regeneration.
            /// </summary>
            protected override ActionStatus Step()
            {
                ActionStatus result = base.Step();
                target.height = val;
                return result;
            }

            /// <summary>
            /// Swaps start and end and uses the opposite ease. The copied useCurrentValueAsStart
            /// flag means that, when true, the inverse still re-reads its start from the live
            /// height when it begins.
            /// </summary>
            public override Action GenerateInverse()
            {
                Ease invStyle = Easings.GetOpposite(m_ease);
                HeightInterpolation result = new HeightInterpolation(target, m_end, m_start, GetTime(), invStyle);
                result.useCurrentValueAsStart = useCurrentValueAsStart;

                result.CopyAttributes(this);

                return result;
            }
        }

        /// <summary>
        /// Same lifecycle as HeightInterpolation, applied to width.
        /// </summary>
        public class WidthInterpolation : FloatInterpolation
        {
            public QuadCircledContour target;
            public bool useCurrentValueAsStart;
            public WidthInterpolation(QuadCircledContour target, float end, float time, Ease style) : base(target.width, end, time, style)
            {
                this.target = target;
                useCurrentValueAsStart = true;
            }

            public WidthInterpolation(QuadCircledContour target, float start, float end, float time, Ease style) : base(start, end, time, style)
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
                ActionStatus result = base.Step();
                target.width = val;
                return result;
            }

            public override Action GenerateInverse()
            {
                Ease invStyle = Easings.GetOpposite(m_ease);
                WidthInterpolation result = new WidthInterpolation(target, m_end, m_start, GetTime(), invStyle);
                result.useCurrentValueAsStart = useCurrentValueAsStart;

                result.CopyAttributes(this);
                return result;
            }
        }

        /// <summary>
        /// Animates all four radii together. The current value is read from the top side because
        /// sideRadius has no getter.
        /// </summary>
        public class GeneralSideRadiusInterpolation : FloatInterpolation
        {
            public QuadCircledContour target;
            public bool useCurrentValueAsStart;
            public GeneralSideRadiusInterpolation(QuadCircledContour target, float end, float time, Ease style) : base(target.topSideRadius, end, time, style)
            {
                this.target = target;
                useCurrentValueAsStart = true;
            }

            public GeneralSideRadiusInterpolation(QuadCircledContour target, float start, float end, float time, Ease style) : base(start, end, time, style)
            {
                this.target = target;
                useCurrentValueAsStart = false;
            }

            protected override void OnStart()
            {
                if (useCurrentValueAsStart)
                {
                    m_start = target.topSideRadius;
                }
                // Setting sideRadius overwrites every side with one value, so differing per-side
                // radii are lost from the first frame on.
                target.sideRadius = m_start;
            }

            protected override void OnFinish()
            {
                base.OnFinish();
                target.sideRadius = m_end;
            }

            protected override ActionStatus Step()
            {
                ActionStatus result = base.Step();
                target.sideRadius = val;
                return result;
            }

            public override Action GenerateInverse()
            {
                Ease invStyle = Easings.GetOpposite(m_ease);
                GeneralSideRadiusInterpolation result = new GeneralSideRadiusInterpolation(target, m_end, m_start, GetTime(), invStyle);
                result.useCurrentValueAsStart = useCurrentValueAsStart;

                result.CopyAttributes(this);
                return result;
            }
        }

        /// <summary>
        /// Animates a single side chosen by the Side field, reading and writing through
        /// GetSideRadius and SetSideRadius.
        /// </summary>
        public class SideRadiusInterpolation : FloatInterpolation
        {
            public QuadCircledContour target;
            public bool useCurrentValueAsStart;
            public Side side;
            public SideRadiusInterpolation(QuadCircledContour target, Side side, float end, float time, Ease style) : base(target.GetSideRadius(side), end, time, style)
            {
                this.side = side;
                this.target = target;
                useCurrentValueAsStart = true;
            }

            public SideRadiusInterpolation(QuadCircledContour target, Side side, float start, float end, float time, Ease style) : base(start, end, time, style)
            {
                this.side = side;
                this.target = target;
                useCurrentValueAsStart = false;
            }

            protected override void OnStart()
            {
                if (useCurrentValueAsStart)
                {
                    m_start = target.GetSideRadius(side);
                }
                target.SetSideRadius(side, m_start);
            }

            protected override void OnFinish()
            {
                base.OnFinish();
                target.SetSideRadius(side, m_end);
            }

            protected override ActionStatus Step()
            {
                ActionStatus result = base.Step();
                target.SetSideRadius(side, val);
                return result;
            }

            /// <summary>
            /// The inverse keeps the same side and swaps the start and end values.
            /// </summary>
            public override Action GenerateInverse()
            {
                Ease invStyle = Easings.GetOpposite(m_ease);
                SideRadiusInterpolation result = new SideRadiusInterpolation(target, side, m_end, m_start, GetTime(), invStyle);
                result.useCurrentValueAsStart = useCurrentValueAsStart;

                result.CopyAttributes(this);
                return result;
            }
        }
        #endregion
    }
}
