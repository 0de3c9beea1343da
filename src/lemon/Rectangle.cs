/*
 * A MonoBehaviour that draws a flat four-corner mesh whose left, right, top and bottom edges are
 * public floats, plus actions that set or animate one edge at a time. Callers or actions write the
 * edge fields; Update compares them with the values seen last frame and rebuilds the vertex
 * positions only when one changed. The MeshFilter and renderer must exist before Init runs, since
 * InitMesh reads them. The four cached interpolation actions are each reused by their matching
 * Move method, while GenerateMoveEdge builds a new action per call.
 */
using UnityEngine;

namespace lemon
{
    public class Rectangle : MonoBehaviour
    {
        //The Mesh itself
        private Mesh m_mesh;
        //The vertices of the rect
        private Vector3[] m_vertices;

        //The 4 sides of the rect
        public float leftPos = -0.5f;
        public float rightPos = 0.5f;
        public float topPos = 0.5f;
        public float downPos = -0.5f;

        //Used only to detect change to re-upate visuals
        private float m_previousLeftPos = -0.5f;
        private float m_previousRightPos = 0.5f;
        private float m_previousTopPos = 0.05f;
        private float m_previousDownPos = -0.05f;

        //Optimized animation objects
        private InterpolateRectangleSideAction m_topPositionInterpolation;
        private InterpolateRectangleSideAction m_downPositionInterpolation;
        private InterpolateRectangleSideAction m_rightPositionInterpolation;
        private InterpolateRectangleSideAction m_leftPositionInterpolation;

        /// <summary>
        /// Action that writes one fixed value into a single edge; Set lets the same instance be
        /// reused with a new value.
        /// </summary>
        public class SetEdgeAction : Action
        {
            private Rectangle m_target;
            private Direction m_side;
            private float m_val;

            public SetEdgeAction(Rectangle target, Direction side, float val)
            {
                m_target = target;
                m_side = side;
                m_val = val;
            }

            public void Set(float val)
            {
                m_val = val;
            }

            /// <summary>
            /// Writes the edge and returns Stopped after that single write, so the action does no
            /// per-frame work; a Direction outside the four cases leaves the rectangle unchanged.
            /// </summary>
            protected override ActionStatus Step()
            {
                switch (m_side)
                {
                    case Direction.South:
                        m_target.downPos = m_val;
                        break;
                    case Direction.North:
                        m_target.topPos = m_val;
                        break;
                    case Direction.West:
                        m_target.leftPos = m_val;
                        break;
                    case Direction.East:
                        m_target.rightPos = m_val;
                        break;
                }

                return ActionStatus.Stopped;
            }
        }

        //Generate an object with all the default components necessary
        public static Rectangle GenerateObject()
        {
            GameObject obj = new GameObject();

            //No collision, just rendering
            Destroy(obj.GetComponent<Collider>());

            // These are added before the Rectangle because adding the Rectangle runs Awake, and
            // Awake's InitMesh reads the MeshFilter and Renderer.
            obj.AddComponent<MeshFilter>();
            obj.AddComponent<MeshRenderer>();

            //add the rect component
            Rectangle rect = obj.AddComponent<Rectangle>();
            rect.Init();

            return rect;
        }

        public void Awake()
        {
            Init();
        }

        //Called by Awake; initialize all possible default member variables
        public virtual void Init()
        {
            InitMesh();
            InitAnimations();
        }

        //Initialize all the mesh variables
        private void InitMesh()
        {
            //create mesh
            m_mesh = (GetComponent(typeof(MeshFilter)) as MeshFilter).mesh;
            // Clearing empties the mesh so the triangles set below match the four vertices written
            // here.
            m_mesh.Clear();

            //create vertices
            m_vertices = new Vector3[4];

            //Update the shader, since it's not assumed one is set
            GetComponent<Renderer>().material.shader = ShaderUtils.diffuse;

            //update vertices to be sure they're accurate
            UpdateVertices();

            //make the triangles
            m_mesh.triangles = new int[]
            {
                2, 1, 0,
                2, 3, 1,
            };

            //update uvs to correspond to vertices
            Vector2[] uvs = new Vector2[m_mesh.vertices.Length];

            // The array has one entry per mesh vertex, which UpdateVertices just set to four.
            for (int i = 0; i < uvs.Length; i++)
            {
                // Shifts x by 0.5 so the default edges map to u 0 and 1: leftPos -0.5 gives u 0,
                // rightPos 0.5 gives u 1; y is used unchanged, giving v 0.5 and -0.5 at the
                // default top and bottom.
                uvs[i] = new Vector2(m_vertices[i].x + 0.5f, m_vertices[i].y);
            }

            m_mesh.uv = uvs;
            m_mesh.RecalculateBounds();
            m_mesh.RecalculateNormals();
        }

        /// <summary>
        /// Built once with placeholder start 0, end 0.5 and time 0.5; each Move call overwrites
        /// these through Set before the action is used.
        /// </summary>
        private void InitAnimations()
        {
            m_topPositionInterpolation = new InterpolateRectangleSideAction(this, Direction.North, 0f, 0.5f, 0.5f, Ease.OutSin);
            m_downPositionInterpolation = new InterpolateRectangleSideAction(this, Direction.South, 0f, 0.5f, 0.5f, Ease.OutSin);
            m_leftPositionInterpolation = new InterpolateRectangleSideAction(this, Direction.West, 0f, 0.5f, 0.5f, Ease.OutSin);
            m_rightPositionInterpolation = new InterpolateRectangleSideAction(this, Direction.East, 0f, 0.5f, 0.5f, Ease.OutSin);
        }

        /// <summary>
        /// Returns the same cached action on every call, so starting a second MoveTop reconfigures
        /// the one already running. The start is the edge value read now, not when the action
        /// begins.
        /// </summary>
        public Action MoveTop(float goal, float time, Ease style)
        {
            m_topPositionInterpolation.Set(topPos, goal, time, style);
            return m_topPositionInterpolation;
        }

        public Action MoveDown(float goal, float time, Ease style)
        {
            m_downPositionInterpolation.Set(downPos, goal, time, style);
            return m_downPositionInterpolation;
        }

        public Action MoveRight(float goal, float time, Ease style)
        {
            m_rightPositionInterpolation.Set(rightPos, goal, time, style);
            return m_rightPositionInterpolation;
        }

        public Action MoveLeft(float goal, float time, Ease style)
        {
            m_leftPositionInterpolation.Set(leftPos, goal, time, style);
            return m_leftPositionInterpolation;
        }

        /// <summary>
        /// Each call makes a new action, and this overload reads the edge's current value only when
        /// the action starts, so a delayed action continues from wherever the edge is then.
        /// </summary>
        public Action GenerateMoveEdge(Direction direction, float end, float time, Ease style)
        {
            return new InterpolateRectangleSideAction(this, direction, end, time, style);
        }

        /// <summary>
        /// Starts from the given value no matter where the edge is when the action begins.
        /// </summary>
        public Action GenerateMoveEdge(Direction direction, float start, float end, float time, Ease style)
        {
            return new InterpolateRectangleSideAction(this, direction, start, end, time, style);
        }

        public float GetThickNess()
        {
            // Clamped so an inverted rect reads as zero: topPos 0.2 and downPos 0.5 give -0.3,
            // returned as 0.
            return Mathf.Max(topPos - downPos, 0.0f);
        }

        //Helper to update vertices
        public void UpdateVertices()
        {
            //Corresponding to planes
            m_vertices[0] = new Vector3(leftPos, topPos, 0);
            m_vertices[1] = new Vector3(leftPos, downPos, 0);
            m_vertices[2] = new Vector3(rightPos, topPos, 0);
            m_vertices[3] = new Vector3(rightPos, downPos, 0);

            //since we don't modify vertice count
            m_mesh.vertices = m_vertices;
        }

        //Change verts when variables change
        private void Update()
        {
            // Exact float comparison: any change, however small, triggers a rebuild, and unchanged
            // edges cost nothing.
            if (m_previousTopPos != topPos ||
                m_previousDownPos != downPos ||
                leftPos != m_previousLeftPos ||
                rightPos != m_previousRightPos)
            {
                UpdateVertices();
            }

            // Stored every frame so next frame's check compares against this frame's values.
            m_previousLeftPos = leftPos;
            m_previousRightPos = rightPos;
            m_previousDownPos = downPos;
            m_previousTopPos = topPos;
        }
    }

    /// <summary>
    /// Interpolation that writes its current value into one edge of a Rectangle on each step and
    /// again on finish.
    /// </summary>
    public class InterpolateRectangleSideAction : FloatInterpolation
    {
        private Rectangle m_target;
        private Direction m_side;

        /// <summary>
        /// When true, OnStart replaces the start value with the edge's value at that moment.
        /// </summary>
        public bool useCurrentValueAsStart;

        /// <summary>
        /// The 0 start is a placeholder that OnStart overwrites, since this constructor turns on
        /// useCurrentValueAsStart.
        /// </summary>
        public InterpolateRectangleSideAction(Rectangle target, Direction side, float end, float time, Ease style) : this(target, side, 0.0f, end, time, style)
        {
            useCurrentValueAsStart = true;
        }

        public InterpolateRectangleSideAction(Rectangle target, Direction side, float start, float end, float time, Ease style) : base (start, end, time, style)
        {
            // Set after the chained call, so the calling constructor's true overrides this false.
            useCurrentValueAsStart = false;

            m_target = target;
            m_side = side;
        }

        protected override void OnStart()
        {
            // The base runs first; the start read below then replaces whatever start it holds.
            base.OnStart();

            if (useCurrentValueAsStart)
            {
                switch (m_side)
                {
                    case Direction.South:
                        m_start = m_target.downPos;
                        break;
                    case Direction.North:
                        m_start = m_target.topPos;
                        break;
                    case Direction.West:
                        m_start = m_target.leftPos;
                        break;
                    case Direction.East:
                        m_start = m_target.rightPos;
                        break;
                }
            }
        }

        protected override void OnFinish()
        {
            base.OnFinish();

            // Writes the edge once more when the interpolation finishes.
            switch (m_side)
            {
                case Direction.South:
                    m_target.downPos = val;
                    break;
                case Direction.North:
                    m_target.topPos = val;
                    break;
                case Direction.West:
                    m_target.leftPos = val;
                    break;
                case Direction.East:
                    m_target.rightPos = val;
                    break;
            }
        }

        protected override ActionStatus Step()
        {
            // The base advances val; the switch then copies it to the chosen edge, and
            // Rectangle.Update picks up the change to rebuild the mesh.
            ActionStatus ret = base.Step();

            switch (m_side)
            {
                case Direction.South:
                    m_target.downPos = val;
                    break;
                case Direction.North:
                    m_target.topPos = val;
                    break;
                case Direction.West:
                    m_target.leftPos = val;
                    break;
                case Direction.East:
                    m_target.rightPos = val;
                    break;
            }

            return ret;
        }
    }
}
