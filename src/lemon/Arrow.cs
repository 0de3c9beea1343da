using UnityEngine;

namespace lemon
{
	/// <summary>
	/// Builds a six-vertex chevron whose edges sit at topPos and downPos and whose apex is raised
	/// by height. Update rebuilds the vertices only when one of those three values changes.
	/// </summary>
	public class Arrow : MonoBehaviour 
	{
		//We will need the mesh to modify it
		private Mesh m_mesh;

		//The mesh's vertices
		private Vector3[] m_vertices;

		//The interpolations of the arrow edges
		private InterpolateArrowEdgeAction m_topPositionInterpolation;
		private InterpolateArrowEdgeAction m_downPositionInterpolation;

		//Variables that modify the mesh
		public float height = 0.2f;
		public float topPos = 0.05f;	
		public float downPos = -0.05f;

		//This variables are used to check if some variable value has changed to upadte the mesh
		private float m_previousHeigth = 0.2f;
		private float m_previousTopPos = 0.05f;
		private float m_previousDownPos = -0.05f;

		//Generates the mesh object
		public static Arrow GenerateObject()
		{
			//Creates the game object
			GameObject arrowObject = new GameObject("AddOnIcon");

			//Needed for rendering the mesh
			arrowObject.AddComponent<MeshRenderer>();

			//Needed for the mesh
			arrowObject.AddComponent<MeshFilter>();

			//Add the arrow compnonent and Init, to initialize the mesh and animnations
			Arrow arrow = arrowObject.AddComponent<Arrow>();

			// Init must run before the first Update, because Update writes into m_mesh through
			// UpdateVertices.
			arrow.Init();

			return arrow;
		}

		public virtual void Init()
		{
			InitMesh();
			InitAnimations();
		}

		private void InitMesh()
		{
			//First we get the mesh in the object
			m_mesh = (GetComponent(typeof(MeshFilter)) as MeshFilter).mesh;

			//Clear as a safeguard
			m_mesh.Clear();

			//The mesh will be composed of six vertices
			m_vertices = new Vector3[6];
			// The triangles below use indices up to 5, so the six vertices must be in the mesh
			// before the triangles are assigned.
			UpdateVertices ();

			//You need a triangle or quad (two connected triangles) to draw a mesh
			//In our case we will need to draw two quads, which rqequires twelve indices
			int[] triangles = new int[] {
				2,1,0,
				2,3,1,
				5,3,2,
				4,5,2
			};

			m_mesh.triangles = triangles;

			//Generate the uvs
			Vector2[] uvs = new Vector2[m_mesh.vertices.Length];
			// Vertex x spans -0.5 to 0.5, so adding 0.5 maps it to a u of 0 to 1. With the default
			// values, the apex top at y 0.25 gets v 0.25.
			for (int i = 0; i < uvs.Length; i ++) 
			{
				//Desired UV
				uvs [i] = new Vector2 (
					//The proper UV for Unity's x dimension
					m_vertices[i].x + 0.5f, 
					//Y works the same in Unity as in the UV
					m_vertices[i].y
				);
			}
			m_mesh.uv = uvs;

			//These two methods help Unity to calculate stuff about our mesh 
			m_mesh.RecalculateBounds();
			m_mesh.RecalculateNormals();
		}

		private void InitAnimations()
		{
			// The 0 to 0.5 range is only a starting value; MoveTop and MoveDown overwrite it from
			// the current edge position.
			m_topPositionInterpolation = new InterpolateArrowEdgeAction(this, Vertical.Top, 0, 0.5f, 0.5f, Ease.OutSin) ;
			m_downPositionInterpolation = new InterpolateArrowEdgeAction(this, Vertical.Down, 0, 0.5f, 0.5f, Ease.OutSin) ;
		}

		/// <summary>
		/// Every call returns the same action instance, so a new move re-targets it from the
		/// current topPos instead of queuing a second one.
		/// </summary>
		public Action MoveTop (float goal, float time, Ease style)
		{
			m_topPositionInterpolation.Set (topPos, goal, time, style);
			return m_topPositionInterpolation;
		}

		public Action MoveDown (float goal, float time, Ease style)
		{
			m_downPositionInterpolation.Set (downPos, goal, time, style);
			return m_downPositionInterpolation;
		}

		/// <summary>
		/// The result is clamped at 0 when the edges cross. For example, top -0.1 and down 0.05
		/// gives 0.
		/// </summary>
		public float GetThickNess()
		{
			return Mathf.Max(topPos - downPos, 0);
		}

		private void UpdateVertices()
		{
			// Vertices 0 and 1 sit at x -0.5, 2 and 3 are the apex at x 0, and 4 and 5 sit at x
			// 0.5. Even indices are the top edge and odd indices the bottom. With the defaults the
			// apex is at 0.25 and 0.15.
			float offset = 0.5f;
			m_vertices [0] = new Vector3 (-offset, topPos);
			m_vertices [1] = new Vector3 (-offset, downPos);
			m_vertices [2] = new Vector3 (0, topPos + height);
			m_vertices [3] = new Vector3 (0, downPos + height);
			m_vertices [4] = new Vector3 (offset, topPos);
			m_vertices [5] = new Vector3 (offset, downPos);
			m_mesh.vertices = m_vertices;
		}

		void Update()
		{
			// Exact float comparison, so any change, including an inspector edit, triggers a
			// rebuild.
			if(m_previousTopPos != topPos || m_previousDownPos != downPos || height != m_previousHeigth)
			{
				UpdateVertices();
			}

			m_previousHeigth = height;
			m_previousDownPos = downPos;
			m_previousTopPos = topPos;
		}
	}
}
