/*
 * Renders a flat mesh built from contours: a required outer contour A, plus optional outer B,
 * inner A and inner B, where blend moves the outline from the A contours toward the B ones. Each
 * setter attaches its contour to this shape and resizes the shared vertex and color buffers to the
 * largest contour count. Changes to blend, to the vertex count or to the public
 * hasToUpdateVertices flag are gathered and rebuilt once in LateUpdate. With an inner contour the
 * mesh is a closed band of triangles between interleaved outer and inner points; without one it is
 * a fan or a strip over the outer points. The renderer's shader follows the color mode unless
 * customMaterial is set.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace lemon.flat {
	/// <summary>
	/// A Shape is composed by Contours and can represent a filled shape or a shape with a hole.
	/// Two Contours can be blended by the blend value, between 0 and 1.
	/// </summary>
	public class Shape : LemonObject {
		//-----------------------------------------------------------------------------
		// Nested classes
		//-----------------------------------------------------------------------------
	    public enum TrianglesMode {
	        Fan,
	        Strip
	    }

		/// <summary>
		/// Custom is the starting value and has no case in SetMaterial. The first ObjectColor or
		/// VertexColorBlended request therefore always differs from it and sets a shader.
		/// </summary>
		private enum MaterialType {
			VertexColorBlended,
			ObjectColor,
			Custom
		}

	    /// <summary>
	    /// Used only when there is no inner contour; the hole path builds its own band
	    /// triangulation.
	    /// </summary>
	    public TrianglesMode trianglesMode;
		//-----------------------------------------------------------------------------
		// Attributes
		//-----------------------------------------------------------------------------

        Mesh m_mesh;

        int m_numVertices;      // the mesh has the double of vertices to generate the closed shape
        /// <summary>
        /// Outer and inner points alternate in this buffer: even slots hold outer points and odd
        /// slots hold inner points.
        /// </summary>
        Vector3[] m_shapeVertices;
        /// <summary>
        /// Per-point lerps of the A and B contours, used only while blend is strictly between 0 and
        /// 1.
        /// </summary>
        Vector3[] m_outBlendedVertices;
        Vector3[] m_inBlendedVertices;
        /// <summary>
        /// Holds the outer color at even slots and the inner color at odd slots. It is sent to the
        /// mesh only on the hole path with useContoursColor.
        /// </summary>
        Color[] m_verticesColor;
        Color[] m_outBlendedColors;
        Color[] m_inBlendedColors;
        Vector2[] m_uvs;
        Vector3[] m_normals;

        MaterialType m_currentMaterialType = MaterialType.Custom;

        /// <summary>
        /// While this is true, SetMaterial never touches the shader, leaving whatever material the
        /// renderer carries.
        /// </summary>
        public bool customMaterial = true;
        public bool useContoursColor;

        private int[] m_triangles;

        //-----------------------------------------------------------------------------
        // Properties
        //-----------------------------------------------------------------------------
		public Contour outContourA { get; private set; }
        public Contour outContourB { get; private set; }
        public Contour inContourA { get; private set; }
        public Contour inContourB { get; private set; }

        float m_blendAlpha;
		public float blend {
			get { return m_blendAlpha; }
            // The OR means that assigning the current value never clears a rebuild that was
            // already requested.
            set { hasToUpdateVertices |= !( m_blendAlpha == value );
				m_blendAlpha = value; }
		}
		/// <summary>
		/// Public so that subclasses and callers can force a rebuild. LateUpdate acts on it and
		/// UpdateVertices clears it.
		/// </summary>
		public bool hasToUpdateVertices;

        //-----------------------------------------------------------------------------
        // static interface
        //-----------------------------------------------------------------------------

        /// <summary>
        /// Generate a new Shape inside a GameObject and returns that shape.
        /// </summary>
        static public Shape GenerateGameObject() {
            // MeshFilter is added before Shape because Unity runs Awake inside AddComponent, and
            // Awake reads the MeshFilter.
            GameObject shapeObject = new GameObject();
            shapeObject.AddComponent<MeshFilter>();
            shapeObject.AddComponent<MeshRenderer>();
            Shape shape = shapeObject.AddComponent<Shape>();

            shapeObject.GetComponent<Renderer>().material = new Material(ShaderUtils.diffuse);

            return shape;
        }

        //-----------------------------------------------------------------------------
        // public interface
        //-----------------------------------------------------------------------------
        /// <summary>
        /// Gets the base mesh and clears it.
        /// </summary>
        protected override void Awake() {
            base.Awake();
            // Requires a MeshFilter on this GameObject. Clear leaves the mesh empty until the
            // first rebuild fills it.
            m_mesh = GetComponent<MeshFilter>().mesh;
            m_mesh.Clear();
        }

        /// <summary>
        /// Assigns a Contour as the outContour to be rendered.
        /// </summary>
        public void SetOutContour(Contour contour) {
            // Outer contour A must be set before any other setter, because UpdateNumVertices reads
            // its count without a null check. The contour held here before is not detached.
            outContourA = contour;
            outContourA.SetShape(this);

            UpdateNumVertices();
        }

		/// <summary>
		/// Assigns a Contour as the outContour to be rendered. 
		/// </summary>
		public void SetOutContourB(Contour contour) {
            outContourB = contour;
            outContourB.SetShape(this);

            UpdateNumVertices();
        }

		/// <summary>
		/// Assigns two Contours as the outContour to be rendered. 
		/// </summary>
		public void SetOutContours(Contour contourA, Contour contourB) {
            outContourA = contourA;
            outContourA.SetShape(this);
            outContourB = contourB;
            outContourB.SetShape(this);

            UpdateNumVertices();
        }

		/// <summary>
		/// Assigns a Contour as the inContour to be rendered. 
		/// </summary>
		public void SetInContour(Contour contour) {
            inContourA = contour;
            inContourA.SetShape(this);

            UpdateNumVertices();
        }

		/// <summary>
		/// Assigns a Contour as the inContour to be rendered. 
		/// </summary>
		public void SetInContourB(Contour contour) {
            inContourB = contour;
            inContourB.SetShape(this);

            UpdateNumVertices();
        }

		/// <summary>
		/// Assigns two Contour as the inContour to be rendered. 
		/// </summary>
		public void SetInContours(Contour contourA, Contour contourB) {
            // Unlike the single setters, this detaches any previous inner contours with
            // SetShape(null) and accepts null. Passing two nulls removes the hole.
            if (inContourA != null)
            {
                inContourA.SetShape(null);
            }
            inContourA = contourA;
            if (inContourA != null)
            {
                inContourA.SetShape(this);
            }
            if( inContourB != null)
            {
                inContourB.SetShape(null);
            }
            inContourB = contourB;
            if (inContourB != null)
            {
                inContourB.SetShape(this);
            }

            UpdateNumVertices();
        }

		/// <summary>
		/// Updates the m_numVertices as the max number of vertices between all the Contours.
		/// </summary>
        public void UpdateNumVertices() {
            // Example: outer A with 20 points and inner A with 12 gives 20. m_shapeVertices and
            // m_verticesColor then get 40 slots and each blend buffer gets 20.
            int numVertices = outContourA.numShapeVertices;
            if (outContourB != null) {
                numVertices = Mathf.Max(numVertices, outContourB.numShapeVertices);
            }
            if (inContourA != null) {
                numVertices = Mathf.Max(numVertices, inContourA.numShapeVertices);
            }
            if (inContourB != null) {
                numVertices = Mathf.Max(numVertices, inContourB.numShapeVertices);
            }
            // Buffers are reallocated only when the count changes and is positive. A count of 0
            // keeps the old arrays but is still stored, which makes UpdateVertices return early.
            if( numVertices != m_numVertices && numVertices > 0 )
            {
                m_shapeVertices = new Vector3[ numVertices * 2 ];

                m_outBlendedVertices = new Vector3[ numVertices ];
                m_inBlendedVertices = new Vector3[ numVertices ];

                m_verticesColor = new Color[ numVertices * 2 ];

                m_outBlendedColors = new Color[ numVertices ];
                m_inBlendedColors = new Color[ numVertices ];
            }

            hasToUpdateVertices |= !( m_numVertices == numVertices );
            m_numVertices = numVertices;
        }

        /// <summary>
        /// Either inner slot counts. The exact-blend paths read only the matching pair: inner A at
        /// blend 0, inner B at blend 1, and all four contours in between.
        /// </summary>
        bool HasHole()
        {
            return inContourA != null || inContourB != null;
        }

		/// <summary>
		/// Updates the vertices of the shape. Is independent of the time elapsed.
		/// </summary>
		public void UpdateVertices() {
            hasToUpdateVertices = false;
            // Nothing is built until a setter has produced a positive count.
            if (m_numVertices == 0) {
                return;
            }

            int numVertices = m_numVertices;
            Vector3[] goalVertices;
			Color outColor;

			if( HasHole() )
			{
                // At exactly 0 or 1 only that pair is used, sized to the larger of its two counts
                // so outer and inner points line up by index. That count can be below
                // m_numVertices; the triangles then reference only the first 2 × count slots.
                if(blend == 0)
                {
                    numVertices = Mathf.Max(outContourA.numShapeVertices, inContourA.numShapeVertices);

                    outContourA.GenerateVertices(numVertices);
                    inContourA.GenerateVertices(numVertices);

                    goalVertices = outContourA.vertices;
                    Vector3[] holeGoalVertices = inContourA.vertices;
					outColor = outContourA.color;
					Color holeColor = inContourA.color;

                    // k advances two slots per point. Point i goes to slot 2i (outer) and slot
                    // 2i+1 (inner), each paired with its contour's color.
                    int k = 0;
                    for (int i = 0; i < numVertices; ++i)
                    {
                        m_verticesColor[k] = outColor;
                        m_shapeVertices[k++] = goalVertices[i];
                        m_verticesColor[k] = holeColor;
                        m_shapeVertices[k++] = holeGoalVertices[i];
                    }
                }else if(blend == 1)
                {
                    numVertices = Mathf.Max(outContourB.numShapeVertices, inContourB.numShapeVertices);

                    outContourB.GenerateVertices(numVertices);
                    inContourB.GenerateVertices(numVertices);

                    goalVertices = outContourB.vertices;
                    Vector3[] holeGoalVertices = inContourB.vertices;
                    outColor = outContourB.color;
                    Color holeColor = inContourB.color;

                    int k = 0;
                    for (int i = 0; i < numVertices; ++i)
                    {
                        m_verticesColor[k] = outColor;
                        m_shapeVertices[k++] = goalVertices[i];
                        m_verticesColor[k] = holeColor;
                        m_shapeVertices[k++] = holeGoalVertices[i];
                    }
                }
                else
                {
                    // All four contours are generated at m_numVertices, so their arrays share one
                    // length and can be lerped index by index.
                    outContourA.GenerateVertices(m_numVertices);
                    outContourB.GenerateVertices(m_numVertices);
                    inContourA.GenerateVertices(m_numVertices);
                    inContourB.GenerateVertices(m_numVertices);

                    Vector3[] outVerticesA = outContourA.vertices;
                    Vector3[] outVerticesB = outContourB.vertices;
                    Vector3[] inVerticesA = inContourA.vertices;
                    Vector3[] inVerticesB = inContourB.vertices;

                    for (int i = 0; i < m_numVertices; ++i)
                    {
                        // LerpUnclamped lets blend values outside 0..1 extrapolate the positions.
                        // Color.Lerp below clamps the colors to the A..B range.
                        m_outBlendedVertices[i] = Vector3.LerpUnclamped(outVerticesA[i], outVerticesB[i], m_blendAlpha);
                        m_inBlendedVertices[i] = Vector3.LerpUnclamped(inVerticesA[i], inVerticesB[i], m_blendAlpha);
                    }

                    goalVertices = m_outBlendedVertices;
                    Vector3[] holeGoalVertices = m_inBlendedVertices;

					outColor = Color.Lerp(outContourA.color, outContourB.color, m_blendAlpha);
					Color holeColor = Color.Lerp(inContourA.color, inContourB.color, m_blendAlpha);

                    int k = 0;
                    for (int i = 0; i < numVertices; ++i)
                    {
                        m_verticesColor[k] = outColor;
                        m_shapeVertices[k++] = goalVertices[i];
                        m_verticesColor[k] = holeColor;
                        m_shapeVertices[k++] = holeGoalVertices[i];
                    }
                }

                // Each neighbouring pair of outer and inner points forms a quad split into two
                // triangles. With n points there are 2n slots and 2n triangles, so the index array
                // holds 6n entries.
                int shapeNumVertices = numVertices * 2;
                int[] triangles = new int[shapeNumVertices * 3];
                int trianglesIndx = 0;

                int i2;
                // The loop runs n − 1 times, joining each slot pair to the next. Example n = 3:
                // six slots, i2 takes 0 and 6, giving the triangles (0,2,1), (2,3,1), (2,4,3) and
                // (4,5,3).
                for (i2 = 0; i2 < (shapeNumVertices - 2) * 3; i2+=6)
                {
                    triangles[i2] = trianglesIndx;
                    triangles[i2 + 1] = trianglesIndx + 2;
                    triangles[i2 + 2] = trianglesIndx + 1;
                    ++trianglesIndx;

                    triangles[i2 + 3] = trianglesIndx + 1;
                    triangles[i2 + 4] = trianglesIndx + 2;
                    triangles[i2 + 5] = trianglesIndx;
                    ++trianglesIndx;

                }
                // Closes the band by joining the last pair back to the first. With n = 3,
                // trianglesIndx is 4 here, giving (5,4,0) and then (0,1,5).
                triangles[i2] = trianglesIndx + 1;
                triangles[i2 + 1] = trianglesIndx;
                triangles[i2 + 2] = 0;
                ++trianglesIndx;

                triangles[i2 + 3] = 0;
                triangles[i2 + 4] = 1;
                triangles[i2 + 5] = trianglesIndx;

                // The full buffer is handed to the mesh, but the triangles reference only the
                // first 2n slots.
                m_mesh.vertices = m_shapeVertices;
                m_mesh.triangles = triangles;

				if( useContoursColor )
				{
					m_mesh.colors = m_verticesColor;
					SetMaterial( MaterialType.VertexColorBlended );
				}
				else
				{
					SetMaterial( MaterialType.ObjectColor );
				}
			}
			else
            {
                // At exactly 0 or 1 only the matching outer contour is needed. It is generated at
                // its own count rather than at the shared maximum.
                if (blend == 0)
                {
                    numVertices = outContourA.numShapeVertices;

                    outContourA.GenerateVertices(numVertices);
                    goalVertices = outContourA.vertices;
					outColor = outContourA.color;
				}
                else if (blend == 1)
                {
                    numVertices = outContourB.numShapeVertices;

                    outContourB.GenerateVertices(numVertices);
                    goalVertices = outContourB.vertices;
					outColor = outContourB.color;
				}
                else
                {
                    outContourA.GenerateVertices(m_numVertices);
                    outContourB.GenerateVertices(m_numVertices);

                    Vector3[] outVerticesA = outContourA.vertices;
                    Vector3[] outVerticesB = outContourB.vertices;

                    for (int i = 0; i < m_numVertices; ++i)
                    {
                        m_outBlendedVertices[i] = Vector3.LerpUnclamped(outVerticesA[i], outVerticesB[i], m_blendAlpha);
                    }

                    goalVertices = m_outBlendedVertices;
					outColor = Color.Lerp( outContourA.color, outContourB.color, m_blendAlpha );
				}

                // Triangles are cleared before the new vertex array is set, so old indices never
                // point past a shorter array when Unity checks them.
                m_mesh.triangles = null;
                m_mesh.vertices = goalVertices;
                m_mesh.triangles = GenerateTriangles(trianglesMode, numVertices);

				if( useContoursColor )
				{
					// The contour color is multiplied channel by channel with this object's color
					// and applied as the material color. For example, (1,1,1,0.5) times (1,0,0,1)
					// gives (1,0,0,0.5).
					outColor = new Color( color.r * outColor.r, color.g * outColor.g, color.b * outColor.b, color.a * outColor.a );

					GetComponent<Renderer>().GetComponent<Renderer>().material.color = outColor;
					SetMaterial( MaterialType.ObjectColor );
				}
            }

			// Vertex colors are used only when contour colors are requested and the shape has a
			// hole. Every other case ends on the object-color shader, and SetMaterial skips both
			// choices while customMaterial is true.
			if( useContoursColor && HasHole() )
			{
				m_mesh.colors = m_verticesColor;
				SetMaterial( MaterialType.VertexColorBlended );
			}
			else
			{
				SetMaterial( MaterialType.ObjectColor );
			}

			// UVs and normals are sized from the vertex array actually held by the mesh, which on
			// the hole path is 2 × m_numVertices.
			UpdateUvsAndNormals(m_mesh.vertices.Length);
            m_mesh.uv = m_uvs;
            m_mesh.normals = m_normals;
			m_mesh.RecalculateBounds();
        }

        /// <summary>
        /// Reallocates only when the length changes. Every UV is (1,1) and every normal points
        /// along +z, which fits a flat mesh in the xy plane.
        /// </summary>
        void UpdateUvsAndNormals(int numVertices) {
            if (m_uvs != null && numVertices == m_uvs.Length) {
                return;
            }

            m_normals = new Vector3[numVertices];
            m_uvs = new Vector2[numVertices];
            for (int i = 0; i < numVertices; ++i) {
                m_uvs[i] = Vector2.one;
                m_normals[i] = Vector3.forward;
            }
        }

        void SetMaterial(MaterialType material) {
            // Returns early when the type is unchanged, so the shader lookup by name runs only on
            // a switch.
            if (customMaterial || m_currentMaterialType == material) {
                return;
            }

            m_currentMaterialType = material;

            switch (material) {
                case MaterialType.VertexColorBlended:
					GetComponent<Renderer>().material.shader = Shader.Find("lemon/Transparent/VertexColorLit");
                    break;
                case MaterialType.ObjectColor:
                    GetComponent<Renderer>().material.shader = Shader.Find("Diffuse");
                    break;
            }
        }

        /// <summary>
        /// Reuses m_triangles while its length fits. At least three vertices are needed to produce
        /// a triangle.
        /// </summary>
        int[] GenerateTriangles(TrianglesMode trianglesMode, int numVertices) {
            int trianglesNum = numVertices - 2;
            if (m_triangles == null || m_triangles.Length != (trianglesNum * 3)) {
                m_triangles = new int[trianglesNum * 3];
            }
 
            switch (trianglesMode) {
                // Fan: every triangle shares vertex 0. For example, five vertices give (0,1,2),
                // (0,2,3) and (0,3,4).
                case TrianglesMode.Fan:
                    int e = 0;
                    for (int i = 0; i < (trianglesNum * 3); i += 3) {
                        m_triangles[i] = 0;
                        m_triangles[i + 1] = e + 1;
                        m_triangles[i + 2] = e + 2;
                        ++e;
                    }
                break;
                case TrianglesMode.Strip:
                    // Strip: zig-zags between the two ends of the point list, advancing the low
                    // end and lowering the high end in turn. For example, six vertices give
                    // (0,1,5), (1,4,5), (1,2,4) and (2,3,4).
                    int rightDownVertex = 0;
                    int leftUpVertex = numVertices - 1;
                    bool useRightDown = true;

                    for (int i = 0; i < (trianglesNum * 3); i += 3) {
                        if (useRightDown) {
                            m_triangles[i] = rightDownVertex;
                            m_triangles[i + 1] = rightDownVertex + 1;
                            m_triangles[i + 2] = leftUpVertex;
                            ++rightDownVertex;
                        } else {
                            m_triangles[i] = rightDownVertex;
                            m_triangles[i + 1] = leftUpVertex - 1;
                            m_triangles[i + 2] = leftUpVertex;
                            --leftUpVertex;
                        }
                        useRightDown = !useRightDown;
                    }
                    break;
            }
            return m_triangles;
        }

        /// <summary>
        /// LateUpdate runs after every Update of the frame. Blend and contour changes made in
        /// Update, including ShapeFade's, are therefore rebuilt once per frame.
        /// </summary>
        void LateUpdate() {
            if( hasToUpdateVertices )
            {
                UpdateVertices();
            }
        }

        /// <summary>
        /// Passes the color to the base class and also puts it on the renderer's material, which
        /// the object-color shader draws with.
        /// </summary>
        public override void SetColor( Color color )
        {
            base.SetColor( color );
			GetComponent<Renderer>().material.color = color;
        }

        #region Animations

        //-----------------------------------------------------------------------------
        // Classes for Animation the Shape
        //-----------------------------------------------------------------------------

        /// <summary>
        /// Assigns the Shape blend at the start and the end value for an specif time and ease interpolation.
        /// </summary>
        public class InterpolateBlend : FloatInterpolation {
            public Shape target;
            public bool useCurrentValueAsStart;

            public InterpolateBlend(Shape target, float start, float end, float time, Ease ease) : base(start, end, time, ease) {
                this.target = target;
                useCurrentValueAsStart = false;
            }

            /// <summary>
            /// Reads blend at construction for the base start. OnStart reads it again when the
            /// action begins, so the start reflects the blend at that moment.
            /// </summary>
            public InterpolateBlend(Shape target, float end, float time, Ease ease) : base(target.blend, end, time, ease) {
                this.target = target;
                useCurrentValueAsStart = true;
            }


            /// <summary>
            /// Writing m_start at once puts the shape at its starting blend before the first Step.
            /// </summary>
            protected override void OnStart() {
                if( useCurrentValueAsStart )
                {
                    m_start = target.blend;
                }
                target.blend = m_start;
            }

            protected override void OnFinish() {
                base.OnFinish();
                target.blend = val;
            }

            protected override ActionStatus Step() {
                ActionStatus state = base.Step();
                target.blend = val;
                return state;
            }
        }

        /// <summary>
        /// Assigns the Shape blend at once.
        /// </summary>
        public class SetBlendAction : Action {
            public Shape target;
            public float alpha;

            public SetBlendAction(Shape target, float alpha) {
                this.target = target;
                this.alpha = alpha;
            }

            /// <summary>
            /// Sets blend in one Step and reports Stopped. The mesh follows on the next LateUpdate
            /// if the value differed.
            /// </summary>
            protected override ActionStatus Step() {
                target.blend = alpha;
                return ActionStatus.Stopped;
            }
        }

        /// <summary>
        /// Interpolates the Shape blend
        /// </summary>
        public Action GenerateBlendInterpolation(float start, float end, float time, Ease ease) {
            return new InterpolateBlend(this, start, end, time, ease);
        }

        /// <summary>
        /// Interpolates the Shape blend
        /// </summary>
        public Action GenerateBlendInterpolation( float end, float time, Ease ease ) {
            return new InterpolateBlend( this, end, time, ease );
        }
        /// <summary>
        /// Assigns the Shape blend
        /// </summary>
        public Action GenerateSetBlendAction( float alpha ) {
            return new SetBlendAction( this, alpha );
        }

        #endregion

    }
}
