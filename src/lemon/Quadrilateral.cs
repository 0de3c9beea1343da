/*
 * Builds and reshapes a four-vertex flat mesh on a Unity GameObject. Awake calls Init, which
 * creates the mesh once from m_vertices. After that, every shape setter edits m_vertices in place
 * and pushes the whole array back to m_mesh, so those setters need Awake to have run first.
 * SimulateTriangle drives SetShapeTriangle over time from an interpolation that runs from 0 to 1.
 */
using System;
using UnityEngine;

namespace lemon
{
	public class Quadrilateral : LemonObject
	{
		/*****************************************************************/
		/** Private components ******************************************/
		/***************************************************************/
		private Mesh m_mesh;


		private bool m_initialized = false;

		/// <summary>
		/// Layout by index: 0 top-left, 1 bottom-left, 2 top-right, 3 bottom-right. The triangle
		/// list in InitMesh and every SetShape method rely on this order.
		/// </summary>
		public Vector3[] m_vertices = new Vector3[4]
		{
			new Vector3(-0.5f, 0.5f, 0f),
			new Vector3(-0.5f, -0.5f, 0f),
			new Vector3(0.5f, 0.5f, 0f),
			new Vector3(0.5f, -0.5f, 0f)
		};

		public Vector3[] vertices
		{
			get
			{
				return this.m_vertices;
			}
			set
			{
				this.m_vertices = value;
				// Needs m_mesh, so this setter only works after InitMesh has run.
				this.m_mesh.vertices = this.m_vertices;
			}
		}

		/// <summary>
		/// MeshFilter is added before Quadrilateral because AddComponent runs Awake at once, and
		/// InitMesh then reuses that filter instead of adding a second one.
		/// </summary>
		public static Quadrilateral GenerateGameObject()
		{
			GameObject gameObject = new GameObject();
			UnityEngine.Object.Destroy(gameObject.GetComponent<Collider>());
			gameObject.AddComponent<MeshFilter>();
			gameObject.AddComponent<MeshRenderer>();
			Quadrilateral result = gameObject.AddComponent<Quadrilateral>();
			gameObject.GetComponent<Renderer>().material.shader = ShaderUtils.diffuse;
			return result;
		}

		protected override void Awake()
		{
			base.Awake();

			this.Init();
		}

		public virtual void Init()
		{
			this.InitMesh();
		}

		private void InitMesh()
		{
			// The guard means repeated Init calls, including calls from overrides, rebuild
			// nothing.
			if (this.m_initialized)
			{
				return;
			}
			this.m_initialized = true;
			MeshFilter meshFilter = base.GetComponent(typeof(MeshFilter)) as MeshFilter;
			if (meshFilter == null)
			{
				meshFilter = base.gameObject.AddComponent<MeshFilter>();
			}
			this.m_mesh = meshFilter.mesh;
			// Clear drops any previous triangles, so the four new vertices are not checked against
			// old indices.
			this.m_mesh.Clear();
			this.m_mesh.vertices = this.m_vertices;
			// Two triangles, (2,1,0) and (2,3,1), share the diagonal from top-right to
			// bottom-left.
			this.m_mesh.triangles = new int[6] { 2, 1, 0, 2, 3, 1 };
			Vector2[] uvs = new Vector2[this.m_mesh.vertices.Length];
			for (int i = 0; i < uvs.Length; i++)
			{
				// u is x shifted by 0.5, so the default x range -0.5..0.5 maps to 0..1. v is y
				// unchanged.
				uvs[i] = new Vector2(this.m_vertices[i].x + 0.5f, this.m_vertices[i].y + 0f);
			}
			this.m_mesh.uv = uvs;
			this.m_mesh.RecalculateBounds();
			this.m_mesh.RecalculateNormals();
		}

		public void SetVertex(Horizontal side, Vertical vertical, Vector3 value)
		{
			// The index is side/2 plus twice vertical/2, so the enum values must land on the 0..3
			// layout of m_vertices.
			this.m_vertices[(int)side / 2 + (int)vertical / 2 * 2] = value;
			this.m_mesh.vertices = this.m_vertices;
			this.m_mesh.RecalculateBounds();
		}

		public void SetShapeTriangle(float overture, float topPos, float downPos, float limit)
		{
			// The half base width grows with the height. For example, overture 1, topPos 2 and
			// downPos 0 give atan(0.5)*2 ≈ 0.93.
			float baseHalfWidth = Mathf.Atan(overture * 0.5f) * (topPos - downPos);
			this.m_vertices[1] = new Vector3(0f - baseHalfWidth, downPos, 0f);
			this.m_vertices[3] = new Vector3(baseHalfWidth, downPos, 0f);

			// When topPos is above limit, the apex is cut off at y = limit, giving a trapezoid
			// whose top half width uses topPos - limit. Otherwise both top vertices sit at the
			// apex and the quad collapses to a triangle.
			if (topPos > limit)
			{
				float limitHalfWidth = Mathf.Atan(overture * 0.5f) * (topPos - limit);
				this.m_vertices[0] = new Vector3(0f - limitHalfWidth, limit, 0f);
				this.m_vertices[2] = new Vector3(limitHalfWidth, limit, 0f);
			}
			else
			{
				this.m_vertices[0] = new Vector3(0f, topPos, 0f);
				this.m_vertices[2] = this.m_vertices[0];
			}
			this.m_mesh.vertices = this.m_vertices;
			this.m_mesh.RecalculateBounds();
		}

		/// <summary>
		/// size is a half extent, so 0.5 reproduces the default unit square.
		/// </summary>
		public void SetShapeSquare(float size)
		{
			this.m_vertices[0] = new Vector3(0f - size, size, 0f);
			this.m_vertices[1] = new Vector3(0f - size, 0f - size, 0f);
			this.m_vertices[2] = new Vector3(size, size, 0f);
			this.m_vertices[3] = new Vector3(size, 0f - size, 0f);
			this.m_mesh.vertices = this.m_vertices;
			this.m_mesh.RecalculateBounds();
		}

		public void SetShapeSquare()
		{
			this.SetShapeSquare(0.5f);
			this.m_mesh.RecalculateBounds();
		}

		/// <summary>
		/// Shifts all four vertices by the same offset, so the shape moves without changing its
		/// form.
		/// </summary>
		public void AddOffset(Vector3 offset)
		{
			for (uint i = 0u; i < 4; i++)
			{
				m_vertices[i] += offset;
			}
			m_mesh.vertices = m_vertices;
			m_mesh.RecalculateBounds();
		}

		public void SetShapeRhomboid(float topSize, float sideSize, float step)
		{
			// The left edge runs from y = topSize/2 down to -(topSize-step)/2, and the right edge
			// from (topSize-step)/2 down to -topSize/2. For example, topSize 2, sideSize 1 and
			// step 0.5 give left y 1 to -0.75 and right y 0.75 to -1.
			this.m_vertices[0] = new Vector3((0f - sideSize) * 0.5f, topSize * 0.5f, 0f);
			this.m_vertices[1] = new Vector3((0f - sideSize) * 0.5f, (0f - (topSize - step)) * 0.5f, 0f);
			this.m_vertices[2] = new Vector3(sideSize * 0.5f, (topSize - step) * 0.5f, 0f);
			this.m_vertices[3] = new Vector3(sideSize * 0.5f, (0f - topSize) * 0.5f, 0f);
			this.m_mesh.vertices = this.m_vertices;
			this.m_mesh.RecalculateBounds();
		}

		public override void SetColor(Color color)
		{
			base.SetColor(color);
			base.GetComponent<Renderer>().material.color = color;
		}

		public class SimulateTriangle : FloatInterpolation
		{
			public float overture;

			private Quadrilateral m_target;

			private float topPosStart;

			private float downPosStart;

			private float topPos;

			private float downPos;

			private float limit;

			public SimulateTriangle(Quadrilateral target, float overture, float topPosStart, float downPosStart, float topPos, float downPos, float limit, float time, Ease style)
				: base(0f, 1f, time, style)
			{
				this.m_target = target;
				this.overture = overture;
				this.topPosStart = topPosStart;
				this.downPosStart = downPosStart;
				this.topPos = topPos;
				this.downPos = downPos;
				this.limit = limit;
			}

			/// <summary>
			/// Applies the start shape, then resets val to 0 after base.OnStart so the first Step
			/// begins from the start positions.
			/// </summary>
			protected override void OnStart()
			{
				this.m_target.SetShapeTriangle(this.overture, this.topPosStart, this.downPosStart, this.limit);
				base.OnStart();
				this.val = 0f;
			}

			protected override void OnFinish()
			{
				// Applies the end positions exactly, whatever the last interpolated val was.
				this.m_target.SetShapeTriangle(this.overture, this.topPos, this.downPos, this.limit);
			}

			protected override ActionStatus Step()
			{
				// val runs from 0 to 1 and is used directly as the lerp factor for both positions.
				// The shape uses val as it stands before base.Step is called.
				float topPos = Mathf.Lerp(this.topPosStart, this.topPos, this.val);
				float downPos = Mathf.Lerp(this.downPosStart, this.downPos, this.val);
				this.m_target.SetShapeTriangle(this.overture, topPos, downPos, this.limit);
				return base.Step();
			}
		}
	}
}
