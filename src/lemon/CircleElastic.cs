/*
 * Builds a flat ring mesh and redraws it every frame, stretching it from a head circle around this
 * object toward a smaller tail circle around a separate physics object. GenerateGameObject or Init
 * creates that tail object with a gravity-free Rigidbody and an ElasticContraint whose reference
 * is this transform. InitMesh takes the MeshFilter's mesh, fills vertices, triangles and UVs, and
 * sets the shader. After that, LateUpdate calls UpdateVertices, which blends each rim vertex
 * between the head and tail circles and rebuilds triangles only when numSegments changed.
 */
using UnityEngine;

namespace lemon
{
    public class CircleElastic : LemonObject
    {
        /// <summary>
        /// Stays null until InitMesh, which keeps LateUpdate from drawing before Init.
        /// </summary>
        protected Mesh m_mesh;

        public int numSegments = 32;
        /// <summary>
        /// All radii are in local units: head values describe the band around this object and tail
        /// values the band around the tail reference, as inner and outer edges.
        /// </summary>
        public float headRadiousOut = 1f;
        public float headRadiousIn = .9f;
        public float tailRadiousOut = .4f;
        public float tailRadiousIn = .3f;
        /// <summary>
        /// Scales headRadiousOut in the test that decides whether the tail circle lies wholly
        /// inside the head circle.
        /// </summary>
        public float tailInsideRadiusFactor = 1f;

        /// <summary>
        /// Starts at 0, so the first UpdateVertices counts as a growth and builds triangles.
        /// </summary>
        private int m_previousNumSegments;

        ElasticContraint m_tailRefenreceReference;
        Transform m_tailRefenreceTranform;
        public ElasticContraint tailRefenrece { get { return m_tailRefenreceReference; } }


        Renderer m_renderer;

        public static CircleElastic GenerateGameObject()
        {
            GameObject go = new GameObject();
            GameObject.Destroy(go.GetComponent<Collider>());
            go.AddComponent<MeshFilter>();
            go.AddComponent<MeshRenderer>();
            
            CircleElastic circleElastic = go.AddComponent<CircleElastic>();
            // The tail reference is a separate root object, so its Rigidbody moves independently
            // of this transform.
            GameObject goRefenence = new GameObject("Elastic Circle Tail Refence");
            Rigidbody referenceRigidbody = goRefenence.AddComponent<Rigidbody>();
            referenceRigidbody.useGravity = false;
            circleElastic.m_tailRefenreceReference = goRefenence.AddComponent<ElasticContraint>();
            circleElastic.m_tailRefenreceReference.reference = circleElastic.transform;
            circleElastic.m_tailRefenreceTranform = goRefenence.transform;
            return circleElastic;
        }

        public virtual void Init()
        {
            // Repeats the GenerateGameObject setup when the component was added some other way, so
            // UpdateVertices has a tail transform to read.
            if(m_tailRefenreceReference == null){
                GameObject goRefenence = new GameObject("Elastic Circle Tail Refence");
                Rigidbody referenceRigidbody = goRefenence.AddComponent<Rigidbody>();
                referenceRigidbody.useGravity = false;
                m_tailRefenreceReference = goRefenence.AddComponent<ElasticContraint>();
                m_tailRefenreceReference.reference = transform;
                m_tailRefenreceTranform = goRefenence.transform;
            }
            InitMesh();
        }

        private void InitMesh(){
            m_mesh = (GetComponent(typeof(MeshFilter)) as MeshFilter).mesh;

		    m_mesh.Clear();
		
		    UpdateVertices();
		    GenerateMeshIndices();

            //Create UVs
            Vector2[] uvs = new Vector2[m_mesh.vertices.Length];
            for (int i = 0; i < uvs.Length; i++)
            {
                // Vertices come in inner/outer pairs, so u is 0 inside and 1 outside, and v runs
                // from 0 to 1 along the ring; with 32 segments, vertex 10 gets (0, 5/32).
                uvs[i] = new Vector2(i % 2, 1f * (i / 2) / numSegments);
            }
            m_mesh.uv = uvs;

		    m_mesh.RecalculateBounds();
		    m_mesh.RecalculateNormals();

            m_renderer = GetComponent<Renderer>();
            // m_renderer is assigned only here, so SetColor needs Init to have run.
            m_renderer.material.shader = ShaderUtils.diffuse;

        }

        public virtual void UpdateVertices()
        {
            // space and offset stay 0, so the step is 2π/numSegments and the first pair sits one
            // step past the top; the last pair, at 2π plus one step, repeats it to close the seam.
            float space = 0;
            float offset = 0;

            int numVertices = (numSegments + 1) * 2;
            Vector3[] vertices = new Vector3[numVertices];
            Vector3[] normals = new Vector3[numVertices];

		
		    float increment = (2f*Mathf.PI-Mathf.Abs(space)) / (numSegments);
		    float initialAngleFactor = space;
		    if (space < 0)
			    initialAngleFactor = 0;

            int verticesPos = 0;
            // The tail centre is moved into this object's frame by undoing the rotation and
            // dividing by the x and y scale, clamped to 1e-6 against division by zero; z is not
            // rescaled.
            Vector3 diff = Quaternion.Inverse(transform.rotation) * (m_tailRefenreceTranform.position - transform.position);
            Vector3 scale = transform.lossyScale;
            scale = new Vector3(Mathf.Max(scale.x,0.000001f), Mathf.Max(scale.y,0.000001f), Mathf.Max(scale.z,0.000001f));
            float middle = (scale.x + scale.y)*0.5f;
            Vector3 invScale = new Vector3(1f / scale.x, 1f / scale.y, 1f);
            Vector3 tailCenter = Vector3.Scale(diff, invScale);
            float tailCenterDist = tailCenter.magnitude;
            Vector3 tailCenterNor = tailCenter.normalized;

            // -1 when the whole tail circle fits inside the head circle. A dot product is at most
            // 1, so every blend factor then becomes 0 and the ring stays a plain circle.
            float externalCircleTest = (tailCenterDist + tailRadiousOut < headRadiousOut * tailInsideRadiusFactor) ? -1f : 0f;
            // 0 while the tail centre is within headRadiousOut, and 1 once it lies a full
            // tailRadiousOut beyond it; with head 1, tail 0.4 and distance 1.2 it is 0.5.
            float internalMultiplier = Mathf.Clamp01((tailCenterDist-headRadiousOut) / (tailRadiousOut));

            for (int i = 0; i < numSegments + 1; i++)
            {
		        initialAngleFactor += increment;

			    float x = Mathf.Sin (initialAngleFactor + offset);
			    float y = Mathf.Cos (initialAngleFactor + offset);
                Vector3 circleVec = new Vector3(x, y, 0);
                Vector3 headOut = circleVec * headRadiousOut;
                Vector3 headIn = circleVec * headRadiousIn;

                Vector3 tailOut = circleVec * tailRadiousOut + tailCenter;
                Vector3 tailIn = circleVec * tailRadiousIn + tailCenter;

                //avaluem si esta en el tros de forat del mig la companyia
                float internalFactor = Mathf.Max(Vector3.Dot(tailCenterNor, circleVec) + externalCircleTest,0) * internalMultiplier;
                internalFactor=Easings.InOutCubic(internalFactor);
                float external = 1 - internalFactor;

                vertices[verticesPos] = headIn * external + tailIn * internalFactor; normals[verticesPos++] = Vector3.back;
                vertices[verticesPos] = headOut * external + tailOut * internalFactor; normals[verticesPos++] = Vector3.back;

            }

            // Unity rejects triangles that index past the vertex array. When shrinking, the
            // smaller index set goes in first; when growing, the vertices go in before the indices
            // that use them.
            if (m_previousNumSegments > numSegments)
            {
                GenerateMeshIndices();
                m_mesh.vertices = vertices;
                m_mesh.normals = normals;
            }
            else if(m_previousNumSegments < numSegments)
            {
                m_mesh.vertices = vertices;
                m_mesh.normals = normals;
                GenerateMeshIndices();
            }else{
                m_mesh.vertices = vertices;
                m_mesh.normals = normals;
            }

            m_previousNumSegments = numSegments;
            m_mesh.RecalculateBounds();
        }

        private void GenerateMeshIndices()
        {
                        
            //Assigan triangles
            int[] indices = new int[numSegments * 2* 3];

            int vertexPos = 0;
            // Each segment is a quad between pair k and k+1, made of two triangles, e.g. (0,1,2)
            // and (3,2,1); the highest index used is 2*numSegments+1, the last vertex.
            for (int i = 0; i < numSegments*2*3; i += 6)
            {
                indices[i] = vertexPos;
                indices[i + 1] = vertexPos+1;
                indices[i + 2] = vertexPos+2;
                vertexPos++;
                indices[i + 3] = vertexPos + 2;
                indices[i + 4] = vertexPos + 1;
                indices[i + 5] = vertexPos;
                vertexPos++;
            }
            m_mesh.triangles = indices;
        }

        public override void SetColor(Color color)
        {
            base.SetColor(color);
            m_renderer.material.color = color;
        }

        /// <summary>
        /// Runs after every Update so the ring matches this frame's final positions.
        /// </summary>
        protected void LateUpdate()
        {
            if (m_mesh == null)
                return;
            UpdateVertices();
        }
    }



}
