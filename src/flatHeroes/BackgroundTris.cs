/*
 * Animates a background of separate triangles whose vertices rise in z and pull inward where
 * rigidbodies move over them. Init lays out a grid sized from the scenario area and builds the
 * mesh. Each Update turns tracked body motion into pressure on nearby triangles, then eases a
 * fixed batch of triangles toward their targets and writes the vertices to the mesh. Init must run
 * before Update, AddPressure or SetColor, since it creates the arrays, the body list and the fill
 * reference.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace flatHeroes
{
	public class BackgroundTris : MonoBehaviour
	{
		private static BackgroundTris ms_instance;

		void Awake ()
		{
			ms_instance = this;
		}

		public static BackgroundTris Get()
		{
			return ms_instance;
		}

		public Transform emptyMeshPrefab;
		private Vector3[] m_trisPos;
		private int m_numTris;
		public int numQuads = 30;
		public ScenarioArea scenearioArea;
		private Vector2 m_scenearioSize;
		private float m_trisHeight;
		private int m_trisComputedPerFrame = 500;
		private int m_lastTriComputed = 0;

		// mesh variables
		private Mesh m_mesh;
		private Vector3[] m_vertices;
		/// <summary>
		/// Per-vertex z offset that the spring aims for. Pressure raises it to at most 0.5, and
		/// Update decays it toward 0.
		/// </summary>
		private float[] m_vertexTargetPos;
		public float normalZ = 0.5f;
		public float springForce = 2f; // the higher the more bumpy
		
		private List<Rigidbody> m_bodiesComputed;
		public BackgroundFill c_backgroundFill;

		public void Init ()
		{
			// Example: area width 20 and numQuads 30 give a width of 24, 60 triangles per row and
			// a triangle height of 0.8. The grid then holds 1800 triangles with three unshared
			// vertices each.
			m_scenearioSize = new Vector2 (scenearioArea.m_width * 1.2f, scenearioArea.m_height*1.2f);
			m_numTris = numQuads * 2;
			m_trisHeight = 2 * m_scenearioSize.x / m_numTris;
			m_mesh = (GetComponent(typeof(MeshFilter)) as MeshFilter).mesh;

			// initialize mesh-related Lists
			m_vertices = new Vector3[3*m_numTris*m_numTris/2];
			m_vertexTargetPos = new float[m_vertices.Length];

			m_trisPos = new Vector3[m_numTris*m_numTris/2];

			for (int i=0; i<m_numTris; ++i) {
                for (int j=0; j<m_numTris/2; ++j) {
					// Columns come in pairs: i/2 picks the column, and even or odd i picks one of
					// two orientations, shifted by opposite quarter heights.
					int index = i + j * m_numTris;
					if(i%2 == 0)
						m_trisPos[index] = new Vector3(m_trisHeight*0.5f + (1f)*((i/2)-(m_numTris*0.25f)-0.25f) * m_trisHeight,
					                      m_trisHeight*0.5f + (1f)*(j-(m_numTris*0.25f)+0.25f)*m_trisHeight,normalZ);
					else
						m_trisPos[index] = new Vector3(m_trisHeight*0.5f + (1f)*((i/2)-(m_numTris*0.25f)+0.25f) * m_trisHeight,
									       m_trisHeight*0.5f + (1f)*(j-(m_numTris*0.25f)-0.25f)*m_trisHeight,normalZ);
				}
			}

			InitMesh();

			m_bodiesComputed = new List<Rigidbody>();
			c_backgroundFill = FindObjectOfType(typeof(BackgroundFill)) as BackgroundFill;
		}

		// Update is called once per frame
		void Update ()
		{
			for(int i=0; i<m_bodiesComputed.Count; ++i)
			{
				if(m_bodiesComputed[i] == null)
				{
					m_bodiesComputed.RemoveAt(i);
					// After removing a destroyed body the loop stops, so the remaining bodies add
					// pressure again next frame.
					break;
				}
				// Velocity (6, -4) with mass 1 gives speed 10, amount 10*10*1*0.0005 = 0.05 and
				// radius 0.02.
				float speed = Mathf.Abs(m_bodiesComputed[i].velocity.x) + Mathf.Abs(m_bodiesComputed[i].velocity.y);

				if(speed > 0.1f)
				{
					float mass = (Mathf.Max(0.1f, m_bodiesComputed[i].mass));
					float amount = speed*speed*mass * 0.0005f;
					AddPressure(m_bodiesComputed[i].transform.position, amount,mass * 0.02f);
				}
			}

			// Integer division: 1800 triangles at 500 per frame gives 3. This scales the step
			// because each triangle is visited only every few frames.
			float timeSlowerFact = m_numTris*m_numTris/2/m_trisComputedPerFrame;
			for(int i=0; i<m_trisComputedPerFrame; ++i)
			{
				int index = m_lastTriComputed++;
				if(m_lastTriComputed >= m_numTris*m_numTris/2)
					m_lastTriComputed = 0;
				int triIndex = index*3;
				for(int j=0; j<3; ++j)
				{
					Vector3 vertexPos =  new Vector3(trisType1PosX[j]*m_trisHeight, trisType1PosY[j]*m_trisHeight, 0f);
					// numTris is even, so index*3 is odd exactly when i is odd, which matches the
					// orientation InitMesh chose.
					if(triIndex%2 == 1)
						vertexPos = new Vector3(trisType2PosX[j] * m_trisHeight, trisType2PosY[j] * m_trisHeight, 0f);
		      
					float springPower = springForce;
					// Vertices move toward larger z five times faster than they settle back.
					if(m_vertices[triIndex+j].z < m_trisPos[index].z + m_vertexTargetPos[triIndex+j])
						springPower *= 5;
					float zValue = Mathf.Lerp(m_vertices[triIndex+j].z,m_trisPos[index].z + m_vertexTargetPos[triIndex+j],
					                          Time.deltaTime*springPower*timeSlowerFact);
					// The z offset doubles as a lerp factor: at 0 the vertex is at its corner, and
					// at 0.5 it is halfway to the triangle's stored position.
					float xValue = Mathf.Lerp(m_trisPos[index].x + vertexPos.x,m_trisPos[index].x,zValue - m_trisPos[index].z);
					float yValue = Mathf.Lerp(m_trisPos[index].y + vertexPos.y,m_trisPos[index].y,zValue - m_trisPos[index].z);
		  
					m_vertices[triIndex+j] =new Vector3(xValue,yValue,zValue);
                    
					m_vertexTargetPos[triIndex+j] = Mathf.Lerp(m_vertexTargetPos[triIndex+j],0f,Time.deltaTime*springForce*timeSlowerFact);
				}
			}
			
			// update the mesh
			m_mesh.vertices = m_vertices;
		}

		public void AddPressure(Vector3 pos, float amount,float radius)
		{
			int index = GetTriAtPos(pos);
			if(index == -1)
				return;
			for(int i=-8; i<=8; ++i)
			{
				for(int j=-8; j<=8; ++j)
				{
					int newIndex = index+i+j*m_numTris;
					if(newIndex >= m_numTris*m_numTris/2 || newIndex < 0)
						continue;
                    
					ApplyPressureToTri(newIndex,pos,amount,radius);
				}
			}
		}

		private void ApplyPressureToTri(int index, Vector3 fromPos, float amount,float radius)
		{
			int triIndex = index*3;
			for(int i=0; i<3; ++i)
			{
				Vector3 dir = m_vertices[triIndex+i] - fromPos;
				dir.z = 0;
				// A vertex at the contact point gets 10*amount, and one at squared distance
				// 10*radius or more gets 0; amount 0.05 gives 0.5 at the centre. Max keeps the
				// strongest push.
				float dist = Vector3.SqrMagnitude(dir)/radius;
				dist = Mathf.Min(dist,10);
				dist = 10 - dist;
				dist *= amount;
				m_vertexTargetPos[triIndex+i] = Mathf.Max(m_vertexTargetPos[triIndex+i],Mathf.Min(0.5f,dist));
			}
		}

		private int GetTriAtPos(Vector3 pos)
		{
			if(pos.x > m_scenearioSize.x*0.5f || pos.x < -m_scenearioSize.x*0.5f || 
			   pos.y > m_scenearioSize.y*0.5f || pos.y < -m_scenearioSize.y*0.5f)
				return -1;
	    
			// Inverts the layout from Init, giving the doubled column i and the row j.
			int x = Mathf.RoundToInt(2f*(m_numTris*0.25f + (pos.x-m_trisHeight*0.5f)/m_trisHeight));
			int y = Mathf.RoundToInt(m_numTris*0.25f + (pos.y-m_trisHeight*0.5f)/m_trisHeight);
			return x + y*m_numTris;
		}
        
		private void InitMesh()
		{
			float[] trisType1PosX = new float[] {-0.25f,0.75f,-0.25f};
			float[] trisType1PosY = new float[] {0.25f,0.25f,-0.75f};

			float[] trisType2PosX= new float[] {-0.75f,0.25f,0.25f};
			float[] trisType2PosY = new float[] {-0.25f, 0.75f, -0.25f};
			// create triangle list
			int triIndex = 0;
			int[] tris = new int[3*m_numTris*m_numTris/2];
			Vector2[] UVs = new Vector2[3*m_numTris*m_numTris/2];
			for(int i=0; i<m_numTris; ++i)
			{
				for(int j=0; j< m_numTris/2; ++j)
				{
					int index = i+j*m_numTris;
					triIndex = index*3;
					if(i%2 == 0)
					{
						for(int k=0; k<3; ++k)
						{
							m_vertices[triIndex+k] = m_trisPos[index] + new Vector3(trisType1PosX[k]*m_trisHeight, trisType1PosY[k]*m_trisHeight, 0);
						}
					}
					else
					{
						for(int k=0; k<3; ++k)
							m_vertices[triIndex+k] = m_trisPos[index] + new Vector3(trisType2PosX[k]*m_trisHeight, trisType2PosY[k]*m_trisHeight,0);
					}
					// tri part
					tris[triIndex] = triIndex;
					tris[triIndex+1] = triIndex+1;
					tris[triIndex+2] = triIndex+2;

					UVs[triIndex] =new Vector2(0,0);
					UVs[triIndex+1] = new Vector2(0,1);
					UVs[triIndex+2] = new Vector2(1,0);
				}
			}
                    

			m_mesh.Clear();
			m_mesh.vertices = m_vertices;
			m_mesh.triangles = tris;
			m_mesh.uv = UVs;
			m_mesh.RecalculateBounds();
			m_mesh.RecalculateNormals();
			GetComponent<Renderer>().material.color = StyleManager.Get().GetBackgroundColour();
		}

		public void SetColor(Color color)
		{
			GetComponent<Renderer>().material.color = color;
			c_backgroundFill.SetColor(color);
		}

		public void Activate()
		{
			enabled = true;
			GetComponent<Renderer>().enabled = true;
		}

		public void Deactivate()
		{
			// Disabling the component stops Update, so the triangles freeze while hidden.
			enabled = false;
			GetComponent<Renderer>().enabled = false;
		}

		public Vector2 GetSize()
		{
			return m_scenearioSize;
		}

		private void OnTriggerEnter(Collider col)
		{
			if(col.CompareTag("Enemy"))
				return;

			Rigidbody rig = col.GetComponent<Rigidbody>();
			if(rig != null && !m_bodiesComputed.Contains(rig))
				m_bodiesComputed.Add(rig);
		}

		private void OnTriggerExit(Collider col)
		{
			if(col.CompareTag("Enemy"))
				return;

			Rigidbody rig = col.GetComponent<Rigidbody>();
			if(rig != null)
				m_bodiesComputed.Remove(rig);
		}
		
		// static valies
		static float[] trisType1PosX = new float[] {-0.25f,0.75f,-0.25f};
		static float[] trisType1PosY = new float[] {0.25f,0.25f,-0.75f};
		
		/// <summary>
		/// Vertex offsets in units of triangle height, used by Update for each vertex's rest
		/// position.
		/// </summary>
		static float[] trisType2PosX= new float[] {-0.75f,0.25f,0.25f};
		static float[] trisType2PosY = new float[] {-0.25f, 0.75f, -0.25f};
	}
}
