/*
 * Keeps a three-vertex mesh shaped as an isosceles triangle, with its apex at (0, topPos) and its
 * base on y = downPos, widened by the overture angle. Awake runs Init, which builds the mesh and
 * then creates one reusable edge animation for each of the two vertical positions. The animations,
 * and any other caller, change only topPos, downPos or overture. Update compares these against the
 * values it saved the frame before and rebuilds the vertices, so a field change reaches the mesh
 * on the next Update.
 */
namespace lemon
{
    using UnityEngine;

    public class Triangle : LemonObject
    {
        private Mesh m_mesh;
        private Vector3[] m_vertices;
        private InterpolateEdgeAction m_topPositionInterpolation;
        private InterpolateEdgeAction m_downPositionInterpolation;

        public float topPos = 0.1f;
        public float downPos = -0.1f;
        public float overture = 90.0f;

        private float m_previousOverture = Mathf.PI;
        private float m_previousTopPos = 0.1f;
        private float m_previousDownPos = -0.1f;

        /// <summary>
        /// The setter replaces the whole array and pushes it straight into the mesh. The array must
        /// hold at least three elements, because UpdateVertices writes indices 0 to 2 into it on
        /// the next field change.
        /// </summary>
        public Vector3[] vertices
        {
            get
            {
                return this.m_vertices;
            }

            set
            {
                this.m_vertices = value;
                this.m_mesh.vertices = this.m_vertices;
            }
        }

        public void Awake()
        {
            this.Init();
        }

        /// <summary>
        /// InitMesh runs first because it fetches the mesh that every later vertex update writes
        /// into.
        /// </summary>
        public virtual void Init()
        {
            this.InitMesh();
            this.InitAnimations();
        }

        private void InitMesh()
        {
            // The mesh comes from the MeshFilter on this GameObject, so that component must exist
            // before Awake. Clear drops whatever data the mesh held.
            this.m_mesh = (this.GetComponent(typeof(MeshFilter)) as MeshFilter).mesh;
            this.m_mesh.Clear();

            this.m_vertices = new Vector3[3];
            this.UpdateVertices();

            // The indices run 2, 1, 0, the reverse of the order the vertices are stored in (apex,
            // left base, right base). This winding decides which side of the triangle is the front
            // face.
            int[] triangles = new int[3];
            triangles[0] = 2;
            triangles[1] = 1;
            triangles[2] = 0;

            this.m_mesh.triangles = triangles;

            // Each UV is the vertex position shifted right by 0.5 in x, with y unchanged. For
            // example, the apex (0, 0.1) maps to (0.5, 0.1).
            Vector2[] uvs = new Vector2[this.m_mesh.vertices.Length];

            for (int i = 0; i < uvs.Length; ++i)
            {
                uvs[i] = new Vector2(this.m_vertices[i].x + 0.5f, this.m_vertices[i].y);
            }

            this.m_mesh.uv = uvs;

            this.m_mesh.RecalculateBounds();
            this.m_mesh.RecalculateNormals();
        }

        private void InitAnimations()
        {
            // Both actions are built with start 0, end 0.5 and time 0.5. MoveTop and MoveDown
            // overwrite these values through Set before handing the actions out.
            this.m_topPositionInterpolation = new InterpolateEdgeAction(this, Vertical.Top, 0.0f, 0.5f, 0.5f, Ease.OutSin);
            this.m_downPositionInterpolation = new InterpolateEdgeAction(this, Vertical.Down, 0.0f, 0.5f, 0.5f, Ease.OutSin);
        }

        /// <summary>
        /// Returns the same action object on every call and passes the current topPos as the start.
        /// Calling again re-targets that instance, so a reference returned earlier now animates
        /// toward the new goal.
        /// </summary>
        public Action MoveTop(float goal, float time, Ease style)
        {
            this.m_topPositionInterpolation.Set(this.topPos, goal, time, style);
            return this.m_topPositionInterpolation;
        }

        public Action MoveDown(float goal, float time, Ease style)
        {
            this.m_downPositionInterpolation.Set(this.downPos, goal, time, style);
            return this.m_downPositionInterpolation;
        }

        public void UpdateVertices()
        {
            // overture is the opening angle in radians, as callers set it; e.g. PI/2
            // gives the height as half-width.
            float edge = Mathf.Tan(this.overture * 0.5f) * (this.topPos - this.downPos);

            // edge is half the base width, so the base runs from -edge to +edge. Example:
            // tan(overture/2) = 0.5 with topPos 0.1 and downPos -0.1 gives edge 0.1, a base from
            // -0.1 to 0.1.
            this.m_vertices[0] = new Vector3(0, this.topPos, 0);
            this.m_vertices[1] = new Vector3(-edge, this.downPos, 0);
            this.m_vertices[2] = new Vector3(edge, this.downPos, 0);

            // Only the vertices are rewritten. The indices set in InitMesh stay valid because the
            // count stays at three, and bounds and normals are not recalculated here.
            this.m_mesh.vertices = this.m_vertices;
        }

        /// <summary>
        /// Any difference in the three fields triggers one rebuild. The saved copies are refreshed
        /// every frame afterwards, so an unchanged value does not rebuild again. m_previousOverture
        /// starts at PI while overture defaults to 90, so the first Update rebuilds once.
        /// </summary>
        private void Update()
        {
            if (this.m_previousOverture != this.overture ||
                this.m_previousDownPos != this.downPos ||
                this.topPos != this.m_previousTopPos)
            {
                this.UpdateVertices();
            }

            this.m_previousDownPos = this.downPos;
            this.m_previousTopPos = this.topPos;
            this.m_previousOverture = this.overture;
        }

        public override void SetColor(Color color)
        {
            this.GetComponent<Renderer>().material.color = color;
        }

        #region Animations
        /// <summary>
        /// Sets one edge to a fixed value in a single Step and reports Stopped at once.
        /// Vertical.Down selects downPos; any other value selects topPos.
        /// </summary>
        public class SetEdgeAction : Action
        {
            Triangle m_target;
            float m_val;
            Vertical m_vertical;

            public SetEdgeAction(Triangle target, Vertical vertical, float val)
            {
                m_target = target;
                m_vertical = vertical;
                m_val = val;
            }

            protected override ActionStatus Step()
            {
                if (m_vertical == Vertical.Down)
                {
                    m_target.downPos = m_val;
                }
                else
                {
                    m_target.topPos = m_val;
                }
                return ActionStatus.Stopped;
            }
        }

        public class InterpolateEdgeAction : FloatInterpolation
        {
            Triangle m_target;
            Vertical m_vertical;
            bool m_takeCurrentValueAsStart;

            /// <summary>
            /// Passes 0 as a placeholder start. OnStart replaces it with the edge's current
            /// position when the action begins, not when it is built.
            /// </summary>
            public InterpolateEdgeAction(Triangle target, Vertical vertical, float end, float time, Ease style) :
                base(0, end, time, style)
            {
                m_takeCurrentValueAsStart = true;
                m_target = target;
                m_vertical = vertical;
            }

            public InterpolateEdgeAction(Triangle target, Vertical vertical, float start, float end, float time, Ease style) :
                base(start, end, time, style)
            {
                this.m_takeCurrentValueAsStart = false;
                m_target = target;
                m_vertical = vertical;
            }

            protected override void OnStart()
            {
                if (this.m_takeCurrentValueAsStart)
                {
                    m_start = (m_vertical == Vertical.Down) ? m_target.downPos : m_target.topPos;
                }
            }

            /// <summary>
            /// After the base finish logic, writes val into the chosen edge once more.
            /// </summary>
            protected override void OnFinish()
            {
                base.OnFinish();

                if (m_vertical == Vertical.Down)
                {
                    m_target.downPos = val;
                }
                else
                {
                    m_target.topPos = val;
                }
            }

            /// <summary>
            /// The base class advances val first. The result is then written into the chosen edge,
            /// so Triangle.Update sees the change and rebuilds the mesh.
            /// </summary>
            protected override ActionStatus Step()
            {
                ActionStatus state = base.Step();
                if (m_vertical == Vertical.Down)
                {
                    m_target.downPos = val;
                }
                else
                {
                    m_target.topPos = val;
                }

                return state;
            }
        }
        #endregion
    }
}
