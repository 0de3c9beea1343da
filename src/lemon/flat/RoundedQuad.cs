/*
 * Builds and animates a flat Unity mesh shaped like a rounded-rectangle frame: the band between an
 * outer and an inner rectangle, both centered on the origin, each with its own four corner radii.
 * The public size and radius properties store their values and call RequestUpdateVertices.
 * UpdateVertices then walks the outline clockwise from the top edge and writes four straight
 * strips and four arc strips into reused vertex, normal and index buffers. The space value hides a
 * share of that walk, measured along the outer perimeter: positive values collapse strips from the
 * start, negative values from the end. Init must run once to bind the MeshFilter's mesh; before
 * that, rebuilds do nothing. The nested Action classes drive the same properties over time, as
 * single-value interpolations, parallel groups that offset outer and inner timing, and one-shot
 * setters.
 */
using UnityEngine;

namespace lemon.flat
{
    /// <summary>
    /// Each instance owns one mesh and rebuilds all of its geometry in UpdateVertices whenever a
    /// shape value changes. Color is handled separately through the renderer's material.
    /// </summary>
    public class RoundedQuad : LemonObject
    {
        /// <summary>
        /// The values index m_outCornerRadius and m_inCornerRadius. Count equals the array length,
        /// though the loops in this class use the literal 4.
        /// </summary>
        public enum Corner
        {
            TopLeft = 0,
            TopRight = 1,
            DownLeft = 2,
            DownRight = 3,
            Count = 4
        }

        #region MonoBehaviour properties

        /// <summary>
        /// Full extents of the outer rectangle, centered on the origin. UpdateVertices halves them,
        /// so the default 1 × 1 spans -0.5 to 0.5 on each axis.
        /// </summary>
        public float m_outWidth = 1.0f;
        public float m_outHeight = 1.0f;
        /// <summary>
        /// Full extents of the inner rectangle cut out of the outer one. With the defaults the
        /// inner edge sits at ±0.4 and the outer at ±0.5, so the band is 0.1 wide on each side.
        /// </summary>
        public float m_inWidth = 0.8f;
        public float m_inHeight = 0.8f;

        /// <summary>
        /// Top Left - Top Right - Down Left - Down Right
        /// </summary>
        public float[] m_outCornerRadius = new float[]
        { 0.2f, 0.2f, 0.2f, 0.2f };

        /// <summary>
        /// Top Left - Top Right - Down Left - Down Right
        /// </summary>
        public float[] m_inCornerRadius = new float[]
        { 0.2f, 0.2f, 0.2f, 0.2f };
        /// <summary>
        /// Space the color takes on in the shape going clockwise
        /// </summary>
        public float m_space;

        /// <summary>
        /// Number of segments in each corner ring.
        /// </summary>

        public int numSegmentsPerCorner = 8;

        /// <summary>
        /// Gates RequestUpdateVertices, which every size and radius setter calls. SizeInterpolation
        /// and SetSize clear it while they change several values, do one explicit rebuild, then
        /// restore the previous value. The space setter ignores it and always rebuilds.
        /// </summary>
        public bool updateVerticesOnPreopertyChange = true;

        #endregion MonoBehaviour properties

        /// <summary>
        /// Bound to the MeshFilter's mesh in InitMesh. While it is null UpdateVertices returns at
        /// once, so setting properties before Init changes only the fields.
        /// </summary>
        private Mesh m_mesh;

        /// <summary>
        /// Buffers reused across rebuilds and assigned to the mesh each time. Their sizes come from
        /// numSegmentsPerCorner via GetNumVertices and GetNumTriangles, and UpdateVertices
        /// reallocates them only when those counts change.
        /// </summary>
        private Vector3[] m_vertices;
        private Vector3[] m_normals;
        private int[]     m_triangles;

        /// <summary>
        /// The counts the current buffers were sized for. UpdateVertices compares them with fresh
        /// counts to detect a change of numSegmentsPerCorner.
        /// </summary>
        private int m_previusNumberOfVertices;
        private int m_previusNumberOfTriangles;

        /// <summary>
        /// Read only in InitMesh: when true at that point, the renderer receives a new material
        /// built from ShaderUtils.diffuse. It therefore has to be set before Init.
        /// </summary>
        public bool overrideMaterial;


        #region Sides

        /// <summary>
        /// Setting any of the four sizes stores the value and requests a rebuild. The rebuild
        /// happens only if updateVerticesOnPreopertyChange is true and Init has run.
        /// </summary>
        public float outWidth
        {
            get { return m_outWidth; }
            set { m_outWidth = value; RequestUpdateVertices(); }
        }

        public float outHeight
        {
            get { return m_outHeight; }
            set { m_outHeight = value; RequestUpdateVertices(); }
        }

        public float inWidth
        {
            get { return m_inWidth; }
            set { m_inWidth = value; RequestUpdateVertices(); }
        }

        public float inHeight
        {
            get { return m_inHeight; }
            set { m_inHeight = value; RequestUpdateVertices(); }
        }

        /// <summary>
        /// This is the total difference across both sides, not the band width on one side: 1.0 out
        /// and 0.8 in give 0.2 here, but each side of the band is 0.1 wide.
        /// </summary>
        public float widthThickness
        {
            get { return m_outWidth - m_inWidth; }
        }

        /// <summary>
        /// Vertical counterpart of widthThickness: heights 1.0 and 0.8 give 0.2, split as 0.1 above
        /// and 0.1 below.
        /// </summary>
        public float heightThickness
        {
            get { return m_outHeight - m_inHeight; }
        }

        #endregion Sides

        #region Corners

        /// <summary>
        /// Each single-corner property reads or writes one slot of a radius array by its Corner
        /// index and requests a rebuild on write.
        /// </summary>
        public float outTopRightCornerRadius
        {
            get { return m_outCornerRadius[(int)Corner.TopRight]; }
            set
            {
                m_outCornerRadius[(int)Corner.TopRight] = value;
                RequestUpdateVertices();
            }
        }

        public float outDownRightCornerRadius
        {
            get { return m_outCornerRadius[(int)Corner.DownRight]; }
            set
            {
                m_outCornerRadius[(int)Corner.DownRight] = value;
                RequestUpdateVertices();
            }
        }

        public float outDownLeftCornerRadius
        {
            get { return m_outCornerRadius[(int)Corner.DownLeft]; }
            set
            {
                m_outCornerRadius[(int)Corner.DownLeft] = value;
                RequestUpdateVertices();
            }
        }

        public float outTopLeftCornerRadius
        {
            get { return m_outCornerRadius[(int)Corner.TopLeft]; }
            set
            {
                m_outCornerRadius[(int)Corner.TopLeft] = value;
                RequestUpdateVertices();
            }
        }

        public float inTopRightCornerRadius
        {
            get { return m_inCornerRadius[(int)Corner.TopRight]; }
            set
            {
                m_inCornerRadius[(int)Corner.TopRight] = value;
                RequestUpdateVertices();
            }
        }

        public float inDownRightCornerRadius
        {
            get { return m_inCornerRadius[(int)Corner.DownRight]; }
            set
            {
                m_inCornerRadius[(int)Corner.DownRight] = value;
                RequestUpdateVertices();
            }
        }

        public float inDownLeftCornerRadius
        {
            get { return m_inCornerRadius[(int)Corner.DownLeft]; }
            set
            {
                m_inCornerRadius[(int)Corner.DownLeft] = value;
                RequestUpdateVertices();
            }
        }

        public float inTopLeftCornerRadius
        {
            get { return m_inCornerRadius[(int)Corner.TopLeft]; }
            set
            {
                m_inCornerRadius[(int)Corner.TopLeft] = value;
                RequestUpdateVertices();
            }
        }

        #endregion Corners

        /// <summary>
        /// Write-only shortcut that gives all four outer corners the same radius. It goes through
        /// the single-corner setters, so with updateVerticesOnPreopertyChange on, the mesh is
        /// rebuilt once per corner, four times in all.
        /// </summary>
        public float outCornerRadius
        {
            set
            {
                outTopLeftCornerRadius = value;
                outDownLeftCornerRadius = value;
                outDownRightCornerRadius = value;
                outTopRightCornerRadius = value;
            }
        }

        /// <summary>
        /// Inner counterpart of outCornerRadius. Any differing per-corner radii are overwritten,
        /// and since there is no getter, reading a uniform value goes through one corner such as
        /// inTopRightCornerRadius.
        /// </summary>
        public float inCornerRadius
        {
            set
            {
                inTopLeftCornerRadius = value;
                inDownLeftCornerRadius = value;
                inDownRightCornerRadius = value;
                inTopRightCornerRadius = value;
            }
        }

        /// <summary>
        /// Angle-like amount of the outline to hide, in radians of a full turn. Its magnitude over
        /// 2π is the hidden share of the outer perimeter, and its sign chooses whether that share
        /// is cut from the start or the end of the clockwise walk.
        /// </summary>
        public float space
        {
            get { return m_space; }
            set
            {
                // Clamped to one full turn either way, then rebuilt at once regardless of
                // updateVerticesOnPreopertyChange. For example, 7 is stored as about 6.283, which
                // hides the whole outline.
                m_space = Mathf.Clamp(value, -Mathf.PI * 2.0f, Mathf.PI * 2.0f);
                UpdateVertices();
            }
        }

        /// <summary>
        /// Creates a bare GameObject with a MeshFilter, a MeshRenderer and this component, and sets
        /// overrideMaterial so that Init will give it a fresh material. The MeshFilter is added
        /// before RoundedQuad because InitMesh looks it up. GenerateGameObject itself does not call
        /// Init, so no geometry exists yet.
        /// </summary>
        public static RoundedQuad GenerateGameObject()
        {
            GameObject go = new GameObject();

            Destroy(go.GetComponent<Collider>());
            go.AddComponent<MeshFilter>();
            go.AddComponent<MeshRenderer>();
            RoundedQuad rq = go.AddComponent<RoundedQuad>();
            rq.overrideMaterial = true;

            return rq;
        }

        /// <summary>
        /// Public entry point that prepares the mesh. Call it once the MeshFilter and MeshRenderer
        /// exist, and after overrideMaterial has its intended value.
        /// </summary>
        public void Init()
        {
            InitMesh();
        }

        /// <summary>
        /// Binds the mesh, optionally replaces the material, sizes the buffers, builds the first
        /// geometry and then assigns UVs once. m_mesh must be set before UpdateVertices runs,
        /// because that method does nothing while it is null.
        /// </summary>
        private void InitMesh()
        {
            // MeshFilter.mesh returns an instance owned by this filter, so later edits do not
            // touch a shared asset. Clear drops any data it already held.
            m_mesh = (GetComponent(typeof(MeshFilter)) as MeshFilter).mesh;
            m_mesh.Clear();

            if (overrideMaterial)
            {
                GetComponent<Renderer>().material = new Material(ShaderUtils.diffuse);
            }

            // The buffers are allocated here and their counts recorded, so the first
            // UpdateVertices finds the counts matching and does not reallocate.
            m_previusNumberOfVertices = GetNumVertices();
            m_vertices = new Vector3[m_previusNumberOfVertices];
            m_normals = new Vector3[m_previusNumberOfVertices];

            m_previusNumberOfTriangles = GetNumTriangles();
            m_triangles = new int[m_previusNumberOfTriangles * 6];

            UpdateVertices();


            // UVs are sized from the vertices just uploaded, so this must follow UpdateVertices. u
            // alternates between 0 and 1, and v is the integer i / 2, so vertex 5 gets (1, 2).
            // Later rebuilds do not rewrite them.
            Vector2[] uvs = new Vector2[m_mesh.vertices.Length];

            for (int i = 0; i < uvs.Length; i++)
            {
                uvs[i] = new Vector2(i % 2, 1.0f * (i / 2));
            }
            m_mesh.uv = uvs;
            m_mesh.RecalculateBounds();
            // RecalculateNormals replaces the Vector3.back normals written by UpdateVertices with
            // normals derived from the triangles. Every later rebuild writes Vector3.back again.
            m_mesh.RecalculateNormals();
        }

        #region Actions

        /// <summary>
        /// Convenience wrapper that builds a SizeInterpolation with explicit start values for all
        /// four sizes.
        /// </summary>
        public SizeInterpolation GenerateResizeInterpolation(float initialInWidth, float initialInHeight, float initialOutWidth, float initialOutHeight,
                                                             float inWidth, float inHeight, float outWidth, float outHeight,
                                                             float time, float insideDelay,
                                                             Ease style)
        {
            return new SizeInterpolation(this, initialInWidth, initialInHeight, initialOutWidth, initialOutHeight, inWidth, inHeight, outWidth, outHeight, time, insideDelay, style);
        }

        /// <summary>
        /// Variant whose start values are not passed in but read from the target when each child
        /// action starts.
        /// </summary>
        public SizeInterpolation GenerateResizeInterpolation(float inWidth, float inHeight, float outWidth, float outHeight,
                                                             float time, float insideDelay,
                                                             Ease style)
        {
            return new SizeInterpolation(this, inWidth, inHeight, outWidth, outHeight, time, insideDelay, style);
        }

        /// <summary>
        /// Builds a CornerRadiusInterpolation that animates uniform inner and outer radii from
        /// their values at start time; each side's start is read from a single corner.
        /// </summary>
        public CornerRadiusInterpolation GenerateCornerRadiusInterpolation(float inRadius, float outRadius,
                                                                           float time, float insideDelay,
                                                                           Ease style)
        {
            return new CornerRadiusInterpolation(this, inRadius, outRadius, time, insideDelay, style);
        }

        /// <summary>
        /// One-shot action: its first Step applies the value through the space setter, which clamps
        /// and rebuilds, and then reports Stopped.
        /// </summary>
        public class SetSpace : Action
        {
            public SetSpace(RoundedQuad target, float val)
            {
                this.target = target;
                this.val = val;
            }

            protected override ActionStatus Step()
            {
                target.space = val;
                return ActionStatus.Stopped;
            }

            public RoundedQuad target;
            public float val;
        }

        /// <summary>
        /// Animates space using the value computed by FloatInterpolation. Each Step and each Seek
        /// pushes that value through the clamping setter, so every frame rebuilds the mesh.
        /// </summary>
        public class SpaceInterpolation : FloatInterpolation
        {
            /// <summary>
            /// The start is read from target.space now and again in OnStart, so a value changed
            /// between construction and start is honored.
            /// </summary>
            public SpaceInterpolation(RoundedQuad target, float end, float time, Ease ease)
                : base(target.space, end, time, ease)
            {
                this.target = target;
                useCurrentValueAsStart = true;
            }

            /// <summary>
            /// Explicit start. useCurrentValueAsStart keeps its default of false, so OnStart leaves
            /// m_start alone.
            /// </summary>
            public SpaceInterpolation(RoundedQuad target, float start, float end, float time, Ease ease)
                : base(start, end, time, ease)
            {
                this.target = target;
            }

            /// <summary>
            /// Unlike the size interpolations, this does not write the start value to the target.
            /// The shape therefore keeps its current space until the first Step or Seek.
            /// </summary>
            protected override void OnStart()
            {
                if (useCurrentValueAsStart) m_start = target.space;
            }

            protected override void OnFinish()
            {
                base.OnFinish();
                target.space = val;
            }

            protected override ActionStatus Step()
            {
                ActionStatus status = base.Step();
                target.space = val;
                return status;
            }

            /// <summary>
            /// The base class recomputes val for the sought time, and val is then applied, so a
            /// jump in time shows on the mesh immediately.
            /// </summary>
            public override ActionStatus Seek(float seekTime, out float timeTaken)
            {
                ActionStatus status = base.Seek(seekTime, out timeTaken);
                target.space = val;
                return status;
            }

            public bool useCurrentValueAsStart;
            public RoundedQuad target;
        }

        /// <summary>
        /// Runs the four size interpolations in parallel. When preserveCornerRadius is set, it also
        /// rescales the corner radii so each keeps its ratio to a chosen reference size. Step and
        /// OnFinish suppress per-setter rebuilds and do one UpdateVertices after all values are
        /// written.
        /// </summary>
        public class SizeInterpolation : ActionParallelList
        {
            /// <summary>
            /// Chooses which current dimension the radii are measured against when
            /// preserveCornerRadius is on.
            /// </summary>
            public enum RadiusReference
            {
                OutWidth,
                InWidth,
                OutHeight,
                InHeight
            }

            public SizeInterpolation(RoundedQuad target,
                                     float initialInWidth, float initialInHeight,
                                     float initialOutWidth, float initialOutHeight,
                                     float inWidth, float inHeight,
                                     float outWidth, float outHeight,
                                     float time, float insideDelay, Ease style)
            {
                this.target = target;

                // Each child gets an explicit start, so useCurrentValueAsStart starts out false on
                // all four.
                outWidthInterpolation  = new OutWidthInterpolation(target, initialOutWidth, outWidth, time, style);
                outHeightInterpolation = new OutHeightInterpolation(target, initialOutHeight, outHeight, time, style);
                inWidthInterpolation   = new InWidthInterpolation(target, initialInWidth, inWidth, time, style);
                inHeightInterpolation  = new InHeightInterpolation(target, initialInHeight, inHeight, time, style);

                AddActions(insideDelay);
            }

            public SizeInterpolation(RoundedQuad target, float inWidth, float inHeight, float outWidth, float outHeight, float time, float insideDelay, Ease style)
            {
                this.target = target;

                // Children sample their start from the target now and again in OnStart, because
                // this constructor form turns useCurrentValueAsStart on.
                outWidthInterpolation  = new OutWidthInterpolation(target, outWidth, time, style);
                outHeightInterpolation = new OutHeightInterpolation(target, outHeight, time, style);
                inWidthInterpolation   = new InWidthInterpolation(target, inWidth, time, style);
                inHeightInterpolation  = new InHeightInterpolation(target, inHeight, time, style);

                AddActions(insideDelay);
            }

            /// <summary>
            /// Square form: the same outer size drives both outer width and height, and the same
            /// inner size drives both inner dimensions. Each child starts from the target's value
            /// when it begins.
            /// </summary>
            public SizeInterpolation(RoundedQuad target, float inSize, float outSize, float time, float insideDelay, Ease style)
            {
                this.target = target;

                outWidthInterpolation  = new OutWidthInterpolation(target, outSize, time, style);
                outHeightInterpolation = new OutHeightInterpolation(target, outSize, time, style);
                inWidthInterpolation   = new InWidthInterpolation(target, inSize, time, style);
                inHeightInterpolation  = new InHeightInterpolation(target, inSize, time, style);

                AddActions(insideDelay);
            }

            /// <summary>
            /// The getter reports only the outer-width child's flag; the setter writes all four so
            /// they stay in step.
            /// </summary>
            public bool useCurrentValueAsStart
            {
                get { return outWidthInterpolation.useCurrentValueAsStart; }
                set
                {
                    outWidthInterpolation.useCurrentValueAsStart = value;
                    outHeightInterpolation.useCurrentValueAsStart = value;
                    inWidthInterpolation.useCurrentValueAsStart = value;
                    inHeightInterpolation.useCurrentValueAsStart = value;
                }
            }

            /// <summary>
            /// Shared by every constructor. A non-negative insideDelay holds back the inner
            /// children; a negative one holds back the outer children by its magnitude, so -0.3
            /// starts the outer sizes 0.3 after the inner ones.
            /// </summary>
            private void AddActions(float insideDelay)
            {
                if (insideDelay >= 0.0f)
                {
                    Add(outWidthInterpolation);
                    Add(outHeightInterpolation);
                    AddWithDelay(inWidthInterpolation, insideDelay);
                    AddWithDelay(inHeightInterpolation, insideDelay);
                }
                else
                {
                    float outDelay = -insideDelay;
                    AddWithDelay(outWidthInterpolation, outDelay);
                    AddWithDelay(outHeightInterpolation, outDelay);
                    Add(inWidthInterpolation);
                    Add(inHeightInterpolation);
                }

                // Allocated here because every constructor passes through AddActions; OnStart
                // fills them.
                cornerRadiusOutFactor = new float[4];
                cornerRadiusInFactor = new float[4];
            }

            /// <summary>
            /// Records each radius as a fraction of its reference size before base.OnStart runs, so
            /// Step can rebuild the radii from the animated sizes. The reference size has to be
            /// nonzero, since each factor divides by it.
            /// </summary>
            protected override void OnStart()
            {
                float outRef = GetReference(outCornersReference);
                float inRef = GetReference(inCornersReference);

                for (int i = 0; i < 4; i++)
                {
                    cornerRadiusOutFactor[i] = target.m_outCornerRadius[i] / outRef;
                    cornerRadiusInFactor[i] = target.m_inCornerRadius[i] / inRef;
                }

                base.OnStart();
            }

            /// <summary>
            /// Maps the enum to the target's current value. The default branch is reached only for
            /// a value outside the four named members.
            /// </summary>
            private float GetReference(RadiusReference reference)
            {
                switch (reference)
                {
                    case RadiusReference.OutWidth:
                        return target.outWidth;
                    case RadiusReference.InWidth:
                        return target.inWidth;
                    case RadiusReference.OutHeight:
                        return target.outHeight;
                    case RadiusReference.InHeight:
                        return target.inHeight;
                    default:
                        return 0.0f;
                }
            }

            protected override void OnFinish()
            {
                // Per-setter rebuilds are switched off while the children write their final sizes,
                // so the mesh is rebuilt once below rather than once per setter. The caller's
                // previous flag is restored afterwards.
                bool prevUpdateFlag = target.updateVerticesOnPreopertyChange;
                target.updateVerticesOnPreopertyChange = false;
                base.OnFinish();
                // The radii are rescaled from the current reference sizes. For example, a factor of
                // 0.2 with a width of 2 gives 0.4. The arrays are written directly, so no rebuild
                // happens until UpdateVertices below.
                if(preserveCornerRadius)
                {
                    for (int i = 0; i < 4; i++)
                    {
                        target.m_outCornerRadius[i] = GetReference(outCornersReference) * cornerRadiusOutFactor[i];
                        target.m_inCornerRadius[i] = GetReference(inCornersReference) * cornerRadiusInFactor[i];
                    }
                }
                target.UpdateVertices();
                target.updateVerticesOnPreopertyChange = prevUpdateFlag;
            }

            /// <summary>
            /// Applies the same pattern as OnFinish on every frame. For example, an outer radius of
            /// 0.2 at outWidth 1 gives a factor of 0.2, and when the child has moved outWidth to
            /// 1.5 the radius becomes 0.3.
            /// </summary>
            protected override ActionStatus Step()
            {
                bool prevUpdateFlag = target.updateVerticesOnPreopertyChange;
                target.updateVerticesOnPreopertyChange = false;
                ActionStatus status = base.Step();
                if (preserveCornerRadius)
                {
                    for (int i = 0; i < 4; i++)
                    {
                        target.m_outCornerRadius[i] = GetReference(outCornersReference) * cornerRadiusOutFactor[i];
                        target.m_inCornerRadius[i] = GetReference(inCornersReference) * cornerRadiusInFactor[i];
                    }
                }
                target.UpdateVertices();
                target.updateVerticesOnPreopertyChange = prevUpdateFlag;
                return status;
            }

            /// <summary>
            /// Defaults to OutWidth, the first enum member, while the inner reference defaults to
            /// InWidth.
            /// </summary>
            public RadiusReference outCornersReference;
            public RadiusReference inCornersReference = RadiusReference.InWidth;
            /// <summary>
            /// Off by default, in which case the radii stay fixed while the sizes animate.
            /// </summary>
            public bool preserveCornerRadius;
            public float[] cornerRadiusOutFactor;
            public float[] cornerRadiusInFactor;

            public RoundedQuad target;

            public OutWidthInterpolation outWidthInterpolation;
            public OutHeightInterpolation outHeightInterpolation;
            public InWidthInterpolation inWidthInterpolation;
            public InHeightInterpolation inHeightInterpolation;
        }

        /// <summary>
        /// Animates outWidth. The constructor without a start uses the current width as a
        /// placeholder and sets useCurrentValueAsStart so that OnStart re-reads it; the constructor
        /// with a start turns the flag off. OnStart writes the start value to the target at once,
        /// each Step writes the interpolated val, and OnFinish writes the exact end.
        /// </summary>
        public class OutWidthInterpolation : FloatInterpolation
        {
            public RoundedQuad target;
            public bool useCurrentValueAsStart;

            public OutWidthInterpolation(RoundedQuad target, float end, float time, Ease style)
                : base(target.outWidth, end, time, style)
            {
                this.target = target;
                useCurrentValueAsStart = true;
            }

            public OutWidthInterpolation(RoundedQuad target, float start, float end, float time, Ease style)
                : base(start, end, time, style)
            {
                this.target = target;
                useCurrentValueAsStart = false;
            }

            protected override void OnStart()
            {
                // Writing m_start makes the shape jump to the start value the moment the action
                // begins, before any Step.
                if (useCurrentValueAsStart) m_start = target.outWidth;
                target.outWidth = m_start;
            }

            protected override void OnFinish()
            {
                // The exact end is written after the base finish, so the final width does not
                // depend on the last Step's val.
                base.OnFinish();
                target.outWidth = m_end;
            }

            protected override ActionStatus Step()
            {
                ActionStatus status = base.Step();
                target.outWidth = val;
                return status;
            }

            /// <summary>
            /// Swaps start and end, uses the opposite ease and keeps the same duration. The flag is
            /// copied, so when it is true the inverse ignores the swapped start and begins from
            /// whatever width the target has when it starts.
            /// </summary>
            public override Action GenerateInverse()
            {
                var easeOpposite = Easings.GetOpposite(m_ease);
                var inv = new OutWidthInterpolation(target, m_end, m_start, GetTime(), easeOpposite);
                inv.useCurrentValueAsStart = useCurrentValueAsStart;
                inv.CopyAttributes(this);
                return inv;
            }
        }

        /// <summary>
        /// Same scheme as OutWidthInterpolation, applied to outHeight. InWidthInterpolation and
        /// InHeightInterpolation below follow it for the inner sizes.
        /// </summary>
        public class OutHeightInterpolation : FloatInterpolation
        {
            public RoundedQuad target;
            public bool useCurrentValueAsStart;

            public OutHeightInterpolation(RoundedQuad target, float end, float time, Ease style)
                : base(target.outHeight, end, time, style)
            {
                this.target = target;
                useCurrentValueAsStart = true;
            }

            public OutHeightInterpolation(RoundedQuad target, float start, float end, float time, Ease style)
                : base(start, end, time, style)
            {
                this.target = target;
                useCurrentValueAsStart = false;
            }

            protected override void OnStart()
            {
                if (useCurrentValueAsStart) m_start = target.outHeight;
                target.outHeight = m_start;
            }

            protected override void OnFinish()
            {
                base.OnFinish();
                target.outHeight = m_end;
            }

            protected override ActionStatus Step()
            {
                ActionStatus status = base.Step();
                target.outHeight = val;
                return status;
            }

            public override Action GenerateInverse()
            {
                var easeOpposite = Easings.GetOpposite(m_ease);
                var inv = new OutHeightInterpolation(target, m_end, m_start, GetTime(), easeOpposite);
                inv.useCurrentValueAsStart = useCurrentValueAsStart;
                inv.CopyAttributes(this);
                return inv;
            }
        }

        public class InWidthInterpolation : FloatInterpolation
        {
            public RoundedQuad target;
            public bool useCurrentValueAsStart;

            public InWidthInterpolation(RoundedQuad target, float end, float time, Ease style)
                : base(target.inWidth, end, time, style)
            {
                this.target = target;
                useCurrentValueAsStart = true;
            }

            public InWidthInterpolation(RoundedQuad target, float start, float end, float time, Ease style)
                : base(start, end, time, style)
            {
                this.target = target;
                useCurrentValueAsStart = false;
            }

            protected override void OnStart()
            {
                if (useCurrentValueAsStart) m_start = target.inWidth;
                target.inWidth = m_start;
            }

            protected override void OnFinish()
            {
                base.OnFinish();
                target.inWidth = m_end;
            }

            protected override ActionStatus Step()
            {
                ActionStatus status = base.Step();
                target.inWidth = val;
                return status;
            }

            public override Action GenerateInverse()
            {
                var easeOpposite = Easings.GetOpposite(m_ease);
                var inv = new InWidthInterpolation(target, m_end, m_start, GetTime(), easeOpposite);
                inv.useCurrentValueAsStart = useCurrentValueAsStart;
                inv.CopyAttributes(this);
                return inv;
            }
        }

        public class InHeightInterpolation : FloatInterpolation
        {
            public RoundedQuad target;
            public bool useCurrentValueAsStart;

            public InHeightInterpolation(RoundedQuad target, float end, float time, Ease style)
                : base(target.inHeight, end, time, style)
            {
                this.target = target;
                useCurrentValueAsStart = true;
            }

            public InHeightInterpolation(RoundedQuad target, float start, float end, float time, Ease style)
                : base(start, end, time, style)
            {
                this.target = target;
                useCurrentValueAsStart = false;
            }

            protected override void OnStart()
            {
                if (useCurrentValueAsStart) m_start = target.inHeight;
                target.inHeight = m_start;
            }

            protected override void OnFinish()
            {
                base.OnFinish();
                target.inHeight = m_end;
            }

            protected override ActionStatus Step()
            {
                ActionStatus status = base.Step();
                target.inHeight = val;
                return status;
            }

            public override Action GenerateInverse()
            {
                var easeOpposite = Easings.GetOpposite(m_ease);
                var inv = new InHeightInterpolation(target, m_end, m_start, GetTime(), easeOpposite);
                inv.useCurrentValueAsStart = useCurrentValueAsStart;
                inv.CopyAttributes(this);
                return inv;
            }
        }

        /// <summary>
        /// A parallel pair of uniform radius animations, one for the outer corners and one for the
        /// inner. It uses the same insideDelay rule as SizeInterpolation: a non-negative delay
        /// holds back the inner child, a negative one holds back the outer child by its magnitude.
        /// </summary>
        public class CornerRadiusInterpolation : ActionParallelList
        {
            public CornerRadiusInterpolation(RoundedQuad target,
                                             float initialInRadius, float initialOutRadius,
                                             float inRadius, float outRadius,
                                             float time, float insideDelay, Ease style)
            {
                this.target = target;

                // Both children get explicit starts, so their useCurrentValueAsStart flags start
                // out false.
                outCornerRadiusInterpolation = new OutCornerRadiusInterpolation(target, initialOutRadius, outRadius, time, style);
                inCornerRadiusInterpolation = new InCornerRadiusInterpolation(target, initialInRadius, inRadius, time, style);

                AddActions(insideDelay);
            }

            public CornerRadiusInterpolation(RoundedQuad target, float inRadius, float outRadius, float time, float insideDelay, Ease style)
            {
                this.target = target;

                outCornerRadiusInterpolation = new OutCornerRadiusInterpolation(target, outRadius, time, style);
                inCornerRadiusInterpolation = new InCornerRadiusInterpolation(target, inRadius, time, style);

                AddActions(insideDelay);
            }

            /// <summary>
            /// The getter reports only the inner child's flag; the setter writes both.
            /// </summary>
            public bool useCurrentValueAsStart
            {
                get { return inCornerRadiusInterpolation.useCurrentValueAsStart; }
                set
                {
                    outCornerRadiusInterpolation.useCurrentValueAsStart = value;
                    inCornerRadiusInterpolation.useCurrentValueAsStart = value;
                }
            }

            private void AddActions(float insideDelay)
            {
                if (insideDelay >= 0.0f)
                {
                    Add(outCornerRadiusInterpolation);
                    AddWithDelay(inCornerRadiusInterpolation, insideDelay);
                }
                else
                {
                    float outDelay = -insideDelay;
                    AddWithDelay(outCornerRadiusInterpolation, outDelay);
                    Add(inCornerRadiusInterpolation);
                }
            }

            public RoundedQuad target;
            public OutCornerRadiusInterpolation outCornerRadiusInterpolation;
            public InCornerRadiusInterpolation inCornerRadiusInterpolation;
        }

        /// <summary>
        /// Animates all four outer corners as one value through outCornerRadius. The start is read
        /// from the top-right corner, so if the corners differ, all four jump to that value when
        /// the action starts.
        /// </summary>
        public class OutCornerRadiusInterpolation : FloatInterpolation
        {
            public RoundedQuad target;
            public bool useCurrentValueAsStart;

            public OutCornerRadiusInterpolation(RoundedQuad target, float end, float time, Ease style)
                : base(target.outTopRightCornerRadius, end, time, style)
            {
                this.target = target;
                useCurrentValueAsStart = true;
            }

            public OutCornerRadiusInterpolation(RoundedQuad target, float start, float end, float time, Ease style)
                : base(start, end, time, style)
            {
                this.target = target;
                useCurrentValueAsStart = false;
            }

            protected override void OnStart()
            {
                if (useCurrentValueAsStart) m_start = target.outTopRightCornerRadius;
                target.outCornerRadius = m_start;
            }

            protected override void OnFinish()
            {
                base.OnFinish();
                target.outCornerRadius = m_end;
            }

            protected override ActionStatus Step()
            {
                ActionStatus status = base.Step();
                target.outCornerRadius = val;
                return status;
            }

            public override Action GenerateInverse()
            {
                var easeOpposite = Easings.GetOpposite(m_ease);
                var inv = new OutCornerRadiusInterpolation(target, m_end, m_start, GetTime(), easeOpposite);
                inv.useCurrentValueAsStart = useCurrentValueAsStart;
                inv.CopyAttributes(this);
                return inv;
            }
        }

        /// <summary>
        /// Inner counterpart of OutCornerRadiusInterpolation; all four inner corners are written
        /// together through inCornerRadius.
        /// </summary>
        public class InCornerRadiusInterpolation : FloatInterpolation
        {
            public RoundedQuad target;
            public bool useCurrentValueAsStart;

            public InCornerRadiusInterpolation(RoundedQuad target, float end, float time, Ease style)
                : base(target.inTopRightCornerRadius, end, time, style)
            {
                this.target = target;
                useCurrentValueAsStart = true;
            }

            public InCornerRadiusInterpolation(RoundedQuad target, float start, float end, float time, Ease style)
                : base(start, end, time, style)
            {
                this.target = target;
                useCurrentValueAsStart = false;
            }

            protected override void OnStart()
            {
                // When the flag is set, the start comes from the top-left inner radius, replacing
                // the top-right value sampled in the constructor.
                if (useCurrentValueAsStart) m_start = target.inTopLeftCornerRadius;
                target.inCornerRadius = m_start;
            }

            protected override void OnFinish()
            {
                base.OnFinish();
                target.inCornerRadius = m_end;
            }

            protected override ActionStatus Step()
            {
                ActionStatus status = base.Step();
                target.inCornerRadius = val;
                return status;
            }

            public override Action GenerateInverse()
            {
                var easeOpposite = Easings.GetOpposite(m_ease);
                var inv = new InCornerRadiusInterpolation(target, m_end, m_start, GetTime(), easeOpposite);
                inv.useCurrentValueAsStart = useCurrentValueAsStart;
                inv.CopyAttributes(this);
                return inv;
            }
        }

        /// <summary>
        /// Instant resize action. It adds no child actions; its Step writes the four sizes,
        /// optionally rescales the radii, and rebuilds once.
        /// </summary>
        public class SetSize : ActionParallelList
        {
            public SetSize(RoundedQuad target, float inWidth, float inHeight, float outWidth, float outHeight)
            {
                this.target = target;
                this.inWidth = inWidth;
                this.inHeight = inHeight;
                this.outWidth = outWidth;
                this.outHeight = outHeight;
            }

            protected override ActionStatus Step()
            {
                ActionStatus status = base.Step();

                bool prevUpdateFlag = target.updateVerticesOnPreopertyChange;
                target.updateVerticesOnPreopertyChange = false;

                // This runs before the widths are assigned because it needs the old width. A
                // top-left outer radius of 0.2 at outWidth 1 with a new outWidth of 2 becomes 0.4
                // on all four outer corners. Only width serves as the reference, and the top-left
                // ratio overwrites the other corners.
                if(preserveCornerRadius)
                {
                    target.outCornerRadius = outWidth * (target.outTopLeftCornerRadius / target.outWidth);
                    target.inCornerRadius = inWidth * (target.inTopLeftCornerRadius / target.inWidth);
                }

                target.inWidth = inWidth;
                target.inHeight = inHeight;
                target.outWidth = outWidth;
                target.outHeight = outHeight;

                // A single rebuild covers all the changes, since per-setter rebuilds were switched
                // off above.
                target.UpdateVertices();

                target.updateVerticesOnPreopertyChange = prevUpdateFlag;

                return status;
            }

            public RoundedQuad target;
            public bool preserveCornerRadius;
            public float inWidth;
            public float inHeight;
            public float outWidth;
            public float outHeight;
        }

        #endregion Actions

        #region Utility

        /// <summary>
        /// Rebuilds unless updateVerticesOnPreopertyChange is off. In that case the code that
        /// cleared the flag is expected to call UpdateVertices itself.
        /// </summary>
        public void RequestUpdateVertices()
        {
            if (updateVerticesOnPreopertyChange)
            {
                UpdateVertices();
            }
        }

        /// <summary>
        /// Rebuilds the whole mesh from the current sizes, radii, space and segment count. It
        /// computes the corner and edge points, measures the outer perimeter, and resizes the
        /// buffers if the counts changed. It then writes eight strips clockwise from the top edge,
        /// each trimmed by its share of space, and uploads the buffers.
        /// </summary>
        public void UpdateVertices()
        {
            if (m_mesh == null)
            {
                return;
            }

            // Half extents, since the shape is centered on the origin.
            float outW = outWidth * 0.5f;
            float outH = outHeight * 0.5f;

            float inW = inWidth * 0.5f;
            float inH = inHeight * 0.5f;


            // Each corner gets six points: where the outer and inner edges leave the horizontal
            // side, where they leave the vertical side, and the outer and inner arc centers, all
            // inset by that corner's radius. With the defaults, the top-left corner's outer points
            // are (-0.3, 0.5), (-0.5, 0.3) and the center (-0.3, 0.3).
            Vector3 vTLOut = new Vector3(-outW + m_outCornerRadius[(int)Corner.TopLeft], outH, 0);
            Vector3 vTOutL = new Vector3(-outW, outH - m_outCornerRadius[(int)Corner.TopLeft], 0);
            Vector3 vTLIn = new Vector3(-inW + m_inCornerRadius[(int)Corner.TopLeft], inH, 0);
            Vector3 vTInL = new Vector3(-inW, inH - m_inCornerRadius[(int)Corner.TopLeft], 0);
            Vector3 vTLCOut = new Vector3(-outW + m_outCornerRadius[(int)Corner.TopLeft], outH - m_outCornerRadius[(int)Corner.TopLeft], 0);
            Vector3 vTLCIn = new Vector3(-inW + m_inCornerRadius[(int)Corner.TopLeft], inH - m_inCornerRadius[(int)Corner.TopLeft], 0);

            Vector3 vTROut = new Vector3(outW - m_outCornerRadius[(int)Corner.TopRight], outH, 0);
            Vector3 vTOutR = new Vector3(outW, outH - m_outCornerRadius[(int)Corner.TopRight], 0);
            Vector3 vTRIn = new Vector3(inW - m_inCornerRadius[(int)Corner.TopRight], inH, 0);
            Vector3 vTInR = new Vector3(inW, inH - m_inCornerRadius[(int)Corner.TopRight], 0);
            Vector3 vTRCOut = new Vector3(outW - m_outCornerRadius[(int)Corner.TopRight], outH - m_outCornerRadius[(int)Corner.TopRight], 0);
            Vector3 vTRCIn = new Vector3(inW - m_inCornerRadius[(int)Corner.TopRight], inH - m_inCornerRadius[(int)Corner.TopRight], 0);

            Vector3 vDROut = new Vector3(outW - m_outCornerRadius[(int)Corner.DownRight], -outH, 0);
            Vector3 vDOutR = new Vector3(outW, -outH + m_outCornerRadius[(int)Corner.DownRight], 0);
            Vector3 vDRIn = new Vector3(inW - m_inCornerRadius[(int)Corner.DownRight], -inH, 0);
            Vector3 vDInR = new Vector3(inW, -inH + m_inCornerRadius[(int)Corner.DownRight], 0);
            Vector3 vDRCOut = new Vector3(outW - m_outCornerRadius[(int)Corner.DownRight], -outH + m_outCornerRadius[(int)Corner.DownRight], 0);
            Vector3 vDRCIn = new Vector3(inW - m_inCornerRadius[(int)Corner.DownRight], -inH + m_inCornerRadius[(int)Corner.DownRight], 0);

            Vector3 vDLOut = new Vector3(-outW + m_outCornerRadius[(int)Corner.DownLeft], -outH, 0);
            Vector3 vDOutL = new Vector3(-outW, -outH + m_outCornerRadius[(int)Corner.DownLeft], 0);
            Vector3 vDLIn = new Vector3(-inW + m_inCornerRadius[(int)Corner.DownLeft], -inH, 0);
            Vector3 vDInL = new Vector3(-inW, -inH + m_inCornerRadius[(int)Corner.DownLeft], 0);
            Vector3 vDLCOut = new Vector3(-outW + m_outCornerRadius[(int)Corner.DownLeft], -outH + m_outCornerRadius[(int)Corner.DownLeft], 0);
            Vector3 vDLCIn = new Vector3(-inW + m_inCornerRadius[(int)Corner.DownLeft], -inH + m_inCornerRadius[(int)Corner.DownLeft], 0);

            // Line lenght
            float lTop = outWidth - m_outCornerRadius[(int)Corner.TopLeft] - m_outCornerRadius[(int)Corner.TopRight];
            float lRight = outHeight - m_outCornerRadius[(int)Corner.TopRight] - m_outCornerRadius[(int)Corner.DownRight];
            float lDown = outWidth - m_outCornerRadius[(int)Corner.DownRight] - m_outCornerRadius[(int)Corner.DownLeft];
            float lLeft = outHeight - m_outCornerRadius[(int)Corner.DownLeft] - m_outCornerRadius[(int)Corner.TopLeft];

            // Arc length of each outer quarter circle, r·π/2. With the defaults each straight side
            // is 1 - 0.2 - 0.2 = 0.6 and each arc about 0.314, for a total of about 3.657. Only
            // the outer edge is measured.
            float lTLCorner = m_outCornerRadius[(int)Corner.TopLeft] * Mathf.PI * 0.5f;
            float lDLCorner = m_outCornerRadius[(int)Corner.DownLeft] * Mathf.PI * 0.5f;
            float lDRCorner = m_outCornerRadius[(int)Corner.DownRight] * Mathf.PI * 0.5f;
            float lTRCorner = m_outCornerRadius[(int)Corner.TopRight] * Mathf.PI * 0.5f;

            float totalLenght = lTop + lRight + lDown + lLeft
                                + lTLCorner + lDLCorner + lDRCorner + lTRCorner;

            // Unity's Mathf.Sign returns 1 for zero, so a space of 0 follows the positive path. A
            // negative space is shifted by a full turn, so -π/2 becomes 3π/2: three quarters of
            // the perimeter is drawn and the last quarter hidden. A space of π/2 instead hides the
            // first quarter.
            float sign = Mathf.Sign(space);
            float elementSpace = space;
            if (elementSpace < 0.0f) elementSpace += Mathf.PI * 2.0f;
            float lenghtSpace = (elementSpace / (Mathf.PI * 2.0f)) * totalLenght;

            // Mesh creation
            int numVertices = GetNumVertices();
            // Reallocation happens only when numSegmentsPerCorner has changed since the last
            // build; with 8 segments there are 88 vertices.
            if (m_previusNumberOfVertices != numVertices)
            {
                m_vertices = new Vector3[numVertices];
                m_normals = new Vector3[numVertices];
                m_previusNumberOfVertices = numVertices;
            }

            int numTriangles = GetNumTriangles();
            if (m_previusNumberOfTriangles != numTriangles)
            {
                m_triangles = new int[numTriangles * 6];
                m_previusNumberOfTriangles = numTriangles;
            }

            // Running write positions shared by the eight strips below; each Generate call
            // advances them.
            int vertexIndex = 0;
            int triangleIndex = 0;

            // Perimeter length still to be trimmed. GetElementAlpha consumes it element by element
            // in walk order.
            float remainingSpace = lenghtSpace;

            // The walk goes top edge, top-right arc, right edge, down-right arc, down edge,
            // down-left arc, left edge, top-left arc. Multiplying by sign gives a value ≤ 0 for
            // positive space, which trims the start of a strip, and ≥ 0 for negative space, which
            // trims its end.
            float currAlpha = GetElementAlpha(ref remainingSpace, lTop, sign) * sign;
            GenerateLine(m_vertices, m_normals, m_triangles, ref vertexIndex, ref triangleIndex,
                         vTLOut, vTLIn,
                         vTROut, vTRIn, currAlpha);

            currAlpha = GetElementAlpha(ref remainingSpace, lTRCorner, sign) * sign;
            // Arc angles run clockwise from straight up. The offsets 0, π/2, π and 3π/2 make the
            // four arcs sweep top to right, right to down, down to left and left to up, joining
            // the neighbouring edge strips.
            GenerateCorner(m_vertices, m_normals, m_triangles, ref vertexIndex, ref triangleIndex,
                           m_outCornerRadius[(int)Corner.TopRight], m_inCornerRadius[(int)Corner.TopRight], 0,
                           vTRCOut, vTRCIn,
                           vTRIn, vTROut, currAlpha);

            currAlpha = GetElementAlpha(ref remainingSpace, lRight, sign) * sign;
            GenerateLine(m_vertices, m_normals, m_triangles, ref vertexIndex, ref triangleIndex,
                         vTOutR, vTInR,
                         vDOutR, vDInR, currAlpha);

            currAlpha = GetElementAlpha(ref remainingSpace, lDRCorner, sign) * sign;
            GenerateCorner(m_vertices, m_normals, m_triangles, ref vertexIndex, ref triangleIndex,
                           m_outCornerRadius[(int)Corner.DownRight], m_inCornerRadius[(int)Corner.DownRight],
                           Mathf.PI * 0.5f,
                           vDRCOut, vDRCIn,
                           vDInR, vDOutR, currAlpha);

            currAlpha = GetElementAlpha(ref remainingSpace, lDown, sign) * sign;
            GenerateLine(m_vertices, m_normals, m_triangles, ref vertexIndex, ref triangleIndex,
                         vDROut, vDRIn,
                         vDLOut, vDLIn, currAlpha);

            currAlpha = GetElementAlpha(ref remainingSpace, lDLCorner, sign) * sign;
            GenerateCorner(m_vertices, m_normals, m_triangles, ref vertexIndex, ref triangleIndex,
                           m_outCornerRadius[(int)Corner.DownLeft], m_inCornerRadius[(int)Corner.DownLeft],
                           Mathf.PI,
                           vDLCOut, vDLCIn,
                           vDLIn, vDLOut, currAlpha);

            currAlpha = GetElementAlpha(ref remainingSpace, lLeft, sign) * sign;
            GenerateLine(m_vertices, m_normals, m_triangles, ref vertexIndex, ref triangleIndex,
                         vDOutL, vDInL,
                         vTOutL, vTInL, currAlpha);

            currAlpha = GetElementAlpha(ref remainingSpace, lTLCorner, sign) * sign;
            GenerateCorner(m_vertices, m_normals, m_triangles, ref vertexIndex, ref triangleIndex,
                           m_outCornerRadius[(int)Corner.TopLeft], m_inCornerRadius[(int)Corner.TopLeft],
                           Mathf.PI * 1.5f,
                           vTLCOut, vTLCIn,
                           vTInL, vTOutL, currAlpha);

            // The same arrays are assigned on every rebuild, and the UVs set in InitMesh stay in
            // place.
            m_mesh.vertices = m_vertices;
            m_mesh.normals = m_normals;
            m_mesh.triangles = m_triangles;
            m_mesh.RecalculateBounds();
        }

        /// <summary>
        /// Returns the negated share of this element covered by the remaining trim length, then
        /// subtracts the element's length so later elements see what is left. With 1.0 remaining
        /// and the default lengths, the top edge (0.6) gives 1, the arc (0.314) gives 1, the right
        /// edge gets 0.086 / 0.6 ≈ 0.143, and every later element gets 0. For a negative direction
        /// the share becomes 1 - share, the part lying beyond the drawn length.
        /// </summary>
        private float GetElementAlpha(ref float elementSpace, float elementLenght, float direction)
        {
            float alpha = Mathf.Clamp01(elementSpace / elementLenght);
            elementSpace -= elementLenght;
            if (direction < 0) alpha = 1 - alpha;
            return -alpha;
        }

        /// <summary>
        /// Writes one straight strip as four vertices (inner then outer at the start, then at the
        /// end) and two triangles. A negative alpha moves both start points toward the end by
        /// |alpha|; a positive alpha moves both end points toward the start by alpha; zero keeps
        /// the full strip. An alpha of magnitude 1 collapses the strip to zero area.
        /// </summary>
        private void GenerateLine(Vector3[] vertices, Vector3[] normals,
                                  int[] triangles, ref int vertexIndex, ref int triangleIndex,
                                  Vector3 startPointOut, Vector3 startPointIn,
                                  Vector3 endPointOut, Vector3 endPointIn,
                                  float alpha)
        {
            int i = vertexIndex;

            if (alpha < 0)
            {
                alpha = -alpha;
                startPointOut = Vector3.Lerp(startPointOut, endPointOut, alpha);
                startPointIn = Vector3.Lerp(startPointIn, endPointIn, alpha);
            }
            else if (alpha > 0)
            {
                endPointOut = Vector3.Lerp(endPointOut, startPointOut, alpha);
                endPointIn = Vector3.Lerp(endPointIn, startPointIn, alpha);
            }
            vertices[vertexIndex] = startPointIn;
            normals[vertexIndex++] = Vector3.back;
            vertices[vertexIndex] = startPointOut;
            normals[vertexIndex++] = Vector3.back;
            vertices[vertexIndex] = endPointIn;
            normals[vertexIndex++] = Vector3.back;
            vertices[vertexIndex] = endPointOut;
            normals[vertexIndex++] = Vector3.back;

            // The triangles (startIn, startOut, endIn) and (endOut, endIn, startOut) share the
            // startOut–endIn diagonal and keep the same winding.
            triangles[triangleIndex] = i;
            triangles[triangleIndex + 1] = i + 1;
            triangles[triangleIndex + 2] = i + 2;

            i++;
            triangles[triangleIndex + 3] = i + 2;
            triangles[triangleIndex + 4] = i + 1;
            triangles[triangleIndex + 5] = i;

            i++;

            triangleIndex += 6;
        }

        /// <summary>
        /// Writes one arc strip as numSegmentsPerCorner + 1 vertex pairs, inner first, with two
        /// triangles per segment. alpha has the same meaning as in GenerateLine but trims the
        /// quarter turn instead of a line.
        /// </summary>
        private void GenerateCorner(Vector3[] vertices, Vector3[] normals,
                                    int[] triangles, ref int vertexIndex, ref int triangleIndex,
                                    float outRadius, float inRadius,
                                    float angleOffset,
                                    Vector3 outCornerCenter, Vector3 inCornerCenter,
                                    Vector3 inPreviousVertex, Vector3 outPreviousVertex,
                                    float alpha)
        {
            float angleOffsetStep;
            float angleOffsetTmp = angleOffset;
            if (alpha < 0)
            {
                alpha = -alpha;
                // missingAngle holds the angle left to draw. With alpha 0.25 it is 3π/8, and the
                // arc begins π/8 past angleOffset, so the trimmed part is at the start.
                float missingAngle = (Mathf.PI * 0.5f) * (1.0f - alpha);
                angleOffsetStep = missingAngle / numSegmentsPerCorner;
                angleOffsetTmp = angleOffsetTmp + ((Mathf.PI * 0.5f) - missingAngle);
            }
            else
            {
                // A positive alpha keeps the start angle and shortens the sweep, so the trimmed
                // part is at the end. An alpha of 0 gives the full quarter turn in equal steps,
                // π/16 each for 8 segments.
                angleOffsetStep = ((Mathf.PI * 0.5f) * (1.0f - alpha)) / numSegmentsPerCorner;
            }

            int vertexI = vertexIndex;
            float sin = Mathf.Sin(angleOffsetTmp);
            float cos = Mathf.Cos(angleOffsetTmp);

            // Angle 0 points along +y and π/2 along +x, so the sweep is clockwise. vOut is placed
            // on the inner arc and vIn on the outer one, giving the same inner-then-outer pair
            // order as GenerateLine.
            Vector3 vOut = new Vector3(inRadius * sin, inRadius * cos, 0) + inCornerCenter;
            Vector3 vIn = new Vector3(outRadius * sin, outRadius * cos, 0) + outCornerCenter;

            vertices[vertexIndex] = vOut;
            normals[vertexIndex++] = Vector3.back;
            vertices[vertexIndex] = vIn;
            normals[vertexIndex++] = Vector3.back;

            for (int i = 0; i < numSegmentsPerCorner; i++)
            {
                angleOffsetTmp += angleOffsetStep;
                sin = Mathf.Sin(angleOffsetTmp);
                cos = Mathf.Cos(angleOffsetTmp);

                vOut = new Vector3(inRadius*sin, inRadius*cos, 0) + inCornerCenter;
                vIn = new Vector3(outRadius*sin, outRadius*cos, 0) + outCornerCenter;

                vertices[vertexIndex] = vOut;
                normals[vertexIndex++] = Vector3.back;
                vertices[vertexIndex] = vIn;
                normals[vertexIndex++] = Vector3.back;

                // Each segment joins the previous pair (vertexI, vertexI + 1) to the new pair
                // (vertexI + 2, vertexI + 3) with two triangles, using the same zigzag pattern as
                // GenerateLine.
                triangles[triangleIndex] = vertexI;
                triangles[triangleIndex + 1] = vertexI + 1;
                triangles[triangleIndex + 2] = vertexI + 2;

                triangles[triangleIndex + 3] = vertexI + 2;
                triangles[triangleIndex + 4] = vertexI + 1;
                triangles[triangleIndex + 5] = vertexI + 3;

                vertexI += 2;
                triangleIndex += 6;
            }
        }

        /// <summary>
        /// Must match what UpdateVertices writes: four edge strips of 4 vertices plus four arcs of
        /// numSegmentsPerCorner + 1 pairs. With 8 segments that is 16 + 4 · 18 = 88.
        /// </summary>
        private int GetNumVertices()
        {
            int cornerVertices = 4 * (numSegmentsPerCorner * 2 + 2);
            int squareVertices = 4 * 2 + 4 * 2;
            return squareVertices + cornerVertices;
        }

        /// <summary>
        /// InitMesh and UpdateVertices size the index buffer as this count times 6. With 8 segments
        /// it returns 8 + 64 = 72.
        /// </summary>
        private int GetNumTriangles()
        {
            int cornerTriangles = 4 * numSegmentsPerCorner * 2;
            int squareTriangles = 4 * 2;
            return squareTriangles + cornerTriangles;
        }

        /// <summary>
        /// Copies the sizes and all eight radii by writing the fields directly, so no per-setter
        /// rebuilds happen, then rebuilds once. space, numSegmentsPerCorner and the material are
        /// not copied.
        /// </summary>
        public void CopyShapeProperties(RoundedQuad other)
        {
            for(int i = 0;  i < 4; i++)
            {
                m_outCornerRadius[i] = other.m_outCornerRadius[i];
                m_inCornerRadius[i] = other.m_inCornerRadius[i];
            }

            m_outWidth = other.m_outWidth;
            m_inWidth = other.m_inWidth;

            m_outHeight = other.m_outHeight;
            m_inHeight = other.m_inHeight;

            UpdateVertices();
        }

        /// <summary>
        /// Sets uniform radii to half of each width. The ring is fully circular only when the
        /// heights equal the widths: a 1 × 1 outside gives radius 0.5 and straight sides of length
        /// 0.
        /// </summary>
        public void MakeItCircle()
        {
            outCornerRadius = outWidth * 0.5f;
            inCornerRadius = inWidth * 0.5f;
        }

        /// <summary>
        /// Scales the inner radii by inWidth / outWidth, so with widths 1 and 0.8 an outer radius
        /// of 0.2 gives an inner radius of 0.16. The fields are written directly and one rebuild
        /// follows. Heights are not considered.
        /// </summary>
        public void MakeInsideRadiusRelativeToOutside()
        {
            float factor = inWidth / outWidth;

            for(int i = 0; i < 4; i++)
            {
                m_inCornerRadius[i] = m_outCornerRadius[i] * factor;
            }

            UpdateVertices();
        }

        /// <summary>
        /// Reverse of the previous method, using outWidth / inWidth: widths 1 and 0.8 give a factor
        /// of 1.25, so an inner radius of 0.2 becomes an outer radius of 0.25.
        /// </summary>
        public void MakeOutsideRadiusRelativeToInside()
        {
            float factor = outWidth / inWidth;

            for(int i = 0; i < 4; i++)
            {
                m_outCornerRadius[i] = m_inCornerRadius[i] * factor;
            }

            UpdateVertices();
        }

        #endregion Utility

        /// <summary>
        /// Also sets the renderer's material color. Reading Renderer.material gives this renderer
        /// its own material instance if it did not already have one.
        /// </summary>
        public override void SetColor(Color color)
        {
            base.SetColor(color);
            GetComponent<Renderer>().material.color = color;
        }
    }
}
