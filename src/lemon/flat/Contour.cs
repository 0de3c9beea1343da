/*
 * Computes an ordered loop of world-space points outlining a shape, with the point count chosen by
 * the caller. Contour holds the shared bookkeeping: GenerateVertices spreads the requested extra
 * points over the shape's edges, and the protected helpers write corners and in-between points
 * into m_vertices in order. CrossContour supplies the 12 corners of a plus sign and walks them
 * clockwise, closing back to the first point. An optional linked Shape is told when the point
 * count or the points need refreshing.
 */
using UnityEngine;
using System;

namespace lemon.flat
{
    /// <summary>
    /// Generate the geometrical object Contour.
    /// For now only generates cross.
    /// </summary>
    [System.Serializable]
    public class Contour
    {

        public Transform m_transform;
        public Color color = Color.white;
        protected Vector3[] m_vertices; //relative position of the contour's vertices
        /// <summary>
        /// Distribution state set by GenerateVertices: the extras every segment gets, the spacing
        /// between segments that take one leftover, and how many leftovers remain.
        /// </summary>
        private int m_extraVerticesPerSegment = 0;
        private int m_indexToAddExtraVertex = 0;
        private int m_numOfNotDistributedVertices = 0;
        private int m_segmentCount = 0;
        private int m_vertexCount = 0;
        /// <summary>
        /// This stays at -1 until a subclass sets it; CrossContour uses 12.
        /// </summary>
        private int m_numShapeVertices = -1;
        /// <summary>
        /// Size of m_vertices from the last generation; a different count reallocates the array.
        /// </summary>
        private int m_numRequestedVertices = -1;
        private Shape m_shape;
        protected VertexDistribution m_verticesDistribution = VertexDistribution.Distributed; //Method of distribution for the vertices.   
        protected bool m_needToUpdate; //Indicates wheter or not the vertices need an update.


        public Contour()
        {
            this.Init();
        }

        #region Properties

        public Transform transform { get { return m_transform; } }

        public Vector3[] vertices { get { return m_vertices; } }

        public int numShapeVertices
        {
            get { return m_numShapeVertices; }
            // Setting this also tells the linked Shape to refresh its vertex count.
            protected set { m_numShapeVertices = value; if (m_shape != null) { m_shape.UpdateNumVertices(); } }
        }

        public int numRequestedVertices
        {
            get { return m_numRequestedVertices; }
            protected set { m_numRequestedVertices = value; }
        }

        /// <summary>
        /// Method of distribution for the vertices, from the original ones.
        /// </summary>
        public VertexDistribution verticesDistribution
        {
            get
            {
                return m_verticesDistribution;
            }
            set
            {
                // Flags an update only when the value actually changes.
                SetNeedToUpdate(m_verticesDistribution != value);
                m_verticesDistribution = value;
            }
        }

        #endregion

        /// <summary>
        /// Creates an inactive GameObject for the contour when no transform is assigned, so the
        /// contour has a transform to place its points.
        /// </summary>
        public void Init()
        {

            if (m_transform == null)
            {
                GameObject go = new GameObject("Contour");
                go.SetActive(false);
                m_transform = go.transform;
                m_transform.Reset();
            }
        }

        /// <summary>
        /// Prepares the counters for a fresh pass; subclasses then call SetFirstVertex,
        /// AddUniformSegment for each edge, and AddLastUniformSegment. For example, with 12 corners
        /// and 20 points there are 8 extras, 0 per segment and 8 leftovers, and 12/8 = 1, so
        /// segments 0 to 7 each take one. With 30 points, each segment gets 1 extra, 6 are left
        /// over, and every 2nd segment takes one more.
        /// </summary>
        public virtual void GenerateVertices(int numVertices)
        {

            // numVertices must be at least numShapeVertices, or the array is too small to hold the
            // corners.
            int extraVerticesCount = numVertices - m_numShapeVertices;
            m_extraVerticesPerSegment = extraVerticesCount / m_numShapeVertices;
            m_numOfNotDistributedVertices = extraVerticesCount - (m_numShapeVertices * m_extraVerticesPerSegment);
            if (numVertices % m_numShapeVertices > 0)
                m_indexToAddExtraVertex = m_numShapeVertices / (numVertices % m_numShapeVertices);
            else
                m_indexToAddExtraVertex = 0;


            // Clears the update flags so that an unchanged contour can be skipped next time.
            m_vertexCount = 0;
            m_needToUpdate = false;
            transform.hasChanged = false;
        }

        public Shape GetShape()
        {
            return m_shape;
        }

        public void SetShape(Shape shape)
        {
            m_shape = shape;
        }

        /// <summary>
        /// This only ever raises the flag; GenerateVertices is what clears it. The linked Shape's
        /// flag is raised too.
        /// </summary>
        public void SetNeedToUpdate(bool needIt)
        {
            m_needToUpdate |= needIt;
            if (m_shape != null)
            {
                m_shape.hasToUpdateVertices |= m_needToUpdate;
            }
        }

        protected void SetFirstVertex(Vector3 vertex)
        {
            m_vertices[m_vertexCount++] = vertex;
        }

        #region Uniform Segments Methods

        /// <summary>
        /// Writes the evenly spaced in-between points and then the segment's end. The start was
        /// already written by the previous call or by SetFirstVertex. In Accordion mode only the
        /// end is written.
        /// </summary>
        protected void AddUniformSegment(Vector3 start, Vector3 end)
        {
            if (m_verticesDistribution == VertexDistribution.Distributed)
            {
                int extraVertices = m_extraVerticesPerSegment;

                if (m_indexToAddExtraVertex != 0 && (m_segmentCount % m_indexToAddExtraVertex == 0) && m_numOfNotDistributedVertices > 0)
                {
                    extraVertices++;
                    m_numOfNotDistributedVertices--;
                }


                float alpha = 1f / (extraVertices + 1);
                float sumAlpha = alpha;
                for (int i = 0; i < extraVertices; i++)
                {
                    m_vertices[m_vertexCount++] = Vector3.Lerp(start, end, sumAlpha);
                    sumAlpha += alpha;
                }

            }

            m_vertices[m_vertexCount++] = end;
            m_segmentCount++;
        }

        /// <summary>
        /// Closes the loop back to m_vertices[0] without writing that point again. In Accordion
        /// mode all extra points go here, so 20 points on the cross put 8 evenly on the edge from
        /// vLeftUp back to vLeftUpTop.
        /// </summary>
        protected void AddLastUniformSegment(Vector3 start)
        {
            int extraVertices = 0;
            if (m_verticesDistribution == VertexDistribution.Distributed)
            {
                extraVertices = m_extraVerticesPerSegment;
                if (m_indexToAddExtraVertex != 0 && (m_segmentCount % m_indexToAddExtraVertex == 0) && m_numOfNotDistributedVertices > 0)
                {
                    extraVertices++;
                }
            }else if (m_verticesDistribution == VertexDistribution.Accordion)
            {
                extraVertices = m_numRequestedVertices - m_numShapeVertices;
            }


            float alpha = 1f / (extraVertices + 1);
            float sumAlpha = alpha;
            for (int i = 0; i < extraVertices; i++)
            {
                if (m_vertexCount >= m_vertices.Length)
                {
                    Debug.Log("m_vertexCount >=  m_vertices.Length!");
                }
                m_vertices[m_vertexCount++] = Vector3.Lerp(start, m_vertices[0], sumAlpha);
                sumAlpha += alpha;
            }
            m_segmentCount++;
        }

        #endregion

        /// <summary>
        /// Raises the update flag on every step, then lets WaitAction decide when to stop, so the
        /// contour stays marked for regeneration for the whole wait.
        /// </summary>
        public class ForceUpdateAction : WaitAction
        {
            public Contour target;

            public ForceUpdateAction(Contour target, float time) : base(time)
            {
                this.target = target;
            }

            protected override ActionStatus Step()
            {
                target.SetNeedToUpdate(true);
                return base.Step();
            }
        }

        public enum VertexDistribution { Distributed, Accordion}
    }

    [System.Serializable]
    public class CrossContour : Contour
    {
        public float thickness = 0.1f;

        public enum Vertex { LeftUp, RightUp, LeftDown, RightDown };

        /// <summary>
        /// Must be set before any GenerateVertices call, because the distribution divides by it.
        /// </summary>
        public CrossContour()
        {
            numShapeVertices = 12;
            m_needToUpdate = true;
        }

        public override void GenerateVertices(int numVertices)
        {
            // A new count reallocates the array and always regenerates. The same count regenerates
            // only when an update is flagged or the transform has moved.
            if (numRequestedVertices != numVertices)
            {
                numRequestedVertices = numVertices;
                m_vertices = new Vector3[numRequestedVertices];
            }
            else if (!m_needToUpdate && !transform.hasChanged)
            {
                return;
            }

            base.GenerateVertices(numVertices);

            // The cross is built in local space: the arms reach ±0.5 and are thickness wide, so a
            // thickness of 0.1 puts the inner corners at ±0.05. TransformPoint moves every corner
            // into world space.
            float mid = thickness / 2;
            float border = 0.5f;
            float arm = 0.5f;
            float z = 0;

            Vector3 vLeftUpTop = transform.TransformPoint(new Vector3(-mid, border, z));
            Vector3 vRightUpTop = transform.TransformPoint(new Vector3(mid, border, z));
            Vector3 vRightUp = transform.TransformPoint(new Vector3(mid, mid, z));
            Vector3 vRightArmTop = transform.TransformPoint(new Vector3(arm, mid, z));
            Vector3 vRightArmBottom = transform.TransformPoint(new Vector3(arm, -mid, z));
            Vector3 vRightDown = transform.TransformPoint(new Vector3(mid, -mid, z));
            Vector3 vRightDownBottom = transform.TransformPoint(new Vector3(mid, -border, z));
            Vector3 vLeftDownBottom = transform.TransformPoint(new Vector3(-mid, -border, z));
            Vector3 vLeftDown = transform.TransformPoint(new Vector3(-mid, -mid, z));
            Vector3 vLeftArmBottom = transform.TransformPoint(new Vector3(-arm, -mid, z));
            Vector3 vLeftArmTop = transform.TransformPoint(new Vector3(-arm, mid, z));
            Vector3 vLeftUp = transform.TransformPoint(new Vector3(-mid, mid, z));

            // The walk starts at the top-left of the upper arm and runs clockwise. The trailing
            // numbers are the segment indices that decide which segments take leftover points.
            SetFirstVertex(vLeftUpTop);

            

            AddUniformSegment(vLeftUpTop, vRightUpTop);   //0
            AddUniformSegment(vRightUpTop, vRightUp);     //1
            AddUniformSegment(vRightUp, vRightArmTop);    //2
            AddUniformSegment(vRightArmTop, vRightArmBottom); //3
            AddUniformSegment(vRightArmBottom, vRightDown); //4
            AddUniformSegment(vRightDown, vRightDownBottom); //5
            AddUniformSegment(vRightDownBottom, vLeftDownBottom); //6
            AddUniformSegment(vLeftDownBottom, vLeftDown);//7
            AddUniformSegment(vLeftDown, vLeftArmBottom); //8
            AddUniformSegment(vLeftArmBottom, vLeftArmTop); //9
            AddUniformSegment(vLeftArmTop, vLeftUp);      //10

            AddLastUniformSegment(vLeftUpTop);
        }
        
        /// <summary>
        /// Places a small red sphere at the given position.
        /// </summary>
        void AddSpherePoint(Vector3 position)
        {
            GameObject spherePoint = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            spherePoint.GetComponent<Renderer>().material.color = Color.red;
            spherePoint.transform.localScale *= 0.1f;
            spherePoint.transform.localPosition = position;
        }
    }
}
