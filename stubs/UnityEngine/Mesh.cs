// Stand-in for the Unity engine's Mesh, MeshTopology and MeshFilter (UnityEngine): plain, the mesh keeps
// the arrays set on it (handed out as copies, as the engine does) and draws nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum MeshTopology { Triangles = 0 }

	public sealed class Mesh : Object
	{
		Vector3[] m_vertices = new Vector3[0];
		Vector3[] m_normals = new Vector3[0];
		Vector4[] m_tangents = new Vector4[0];
		Color[] m_colors = new Color[0];
		Vector2[] m_uv = new Vector2[0];
		Vector2[] m_uv2 = new Vector2[0];
		List<int[]> m_indices = new List<int[]> { new int[0] };
		List<MeshTopology> m_topology = new List<MeshTopology> { MeshTopology.Triangles };
		Bounds m_bounds;
		object m_listsOwner;

		// A memberwise copy (Object.Instantiate) shares the submesh lists until it first changes them.
		void OwnLists()
		{
			if (ReferenceEquals(m_listsOwner, this)) return;
			m_indices = new List<int[]>(m_indices); m_topology = new List<MeshTopology>(m_topology); m_listsOwner = this;
		}

		public Mesh() { }

		static T[] Copy<T>(T[] a) { return a == null ? null : (T[])a.Clone(); }

		public Vector3[] vertices { get { return Copy(m_vertices); } set { m_vertices = Copy(value) ?? new Vector3[0]; RecalculateBounds(); } }
		public Vector3[] normals { get { return Copy(m_normals); } set { m_normals = Copy(value) ?? new Vector3[0]; } }
		public Color[] colors { get { return Copy(m_colors); } set { m_colors = Copy(value) ?? new Color[0]; } }
		public Color32[] colors32
		{
			get { var r = new Color32[m_colors.Length]; for (int i = 0; i < r.Length; i++) r[i] = m_colors[i]; return r; }
			set { m_colors = new Color[value == null ? 0 : value.Length]; for (int i = 0; i < m_colors.Length; i++) m_colors[i] = value[i]; }
		}
		public Vector2[] uv { get { return Copy(m_uv); } set { m_uv = Copy(value) ?? new Vector2[0]; } }
		public int vertexCount { get { return m_vertices.Length; } }

		public int[] triangles
		{
			get
			{
				var all = new List<int>();
				for (int i = 0; i < m_indices.Count; i++) if (m_topology[i] == MeshTopology.Triangles) all.AddRange(m_indices[i]);
				return all.ToArray();
			}
			set { subMeshCount = 1; SetTriangles(value, 0); }
		}

		public int subMeshCount
		{
			get { return m_indices.Count; }
			set
			{
				OwnLists();
				while (m_indices.Count < value) { m_indices.Add(new int[0]); m_topology.Add(MeshTopology.Triangles); }
				if (value >= 1 && m_indices.Count > value) { m_indices.RemoveRange(value, m_indices.Count - value); m_topology.RemoveRange(value, m_topology.Count - value); }
			}
		}

		public void SetTriangles(int[] triangles, int submesh) { SetIndices(triangles, MeshTopology.Triangles, submesh); }

		public void SetIndices(int[] indices, MeshTopology topology, int submesh)
		{
			OwnLists();
			if (submesh >= subMeshCount) subMeshCount = submesh + 1;
			// Indices are not checked against the vertex count; Unity logs an error and rejects
			// triangles that point past the vertices, while this stub stores them, and
			// RecalculateNormals then skips those triangles.
			m_indices[submesh] = Copy(indices) ?? new int[0];
			m_topology[submesh] = topology;
			RecalculateBounds();
		}
		public MeshTopology GetTopology(int submesh) { return m_topology[submesh]; }

		public Bounds bounds { get { return m_bounds; } set { m_bounds = value; } }

		public void RecalculateBounds()
		{
			if (m_vertices.Length == 0) { m_bounds = new Bounds(Vector3.zero, Vector3.zero); return; }
			Vector3 min = m_vertices[0], max = m_vertices[0];
			for (int i = 1; i < m_vertices.Length; i++) { min = Vector3.Min(min, m_vertices[i]); max = Vector3.Max(max, m_vertices[i]); }
			m_bounds = new Bounds((min + max) * 0.5f, max - min);
		}

		public void RecalculateNormals()
		{
			var n = new Vector3[m_vertices.Length];
			for (int s = 0; s < m_indices.Count; s++)
			{
				if (m_topology[s] != MeshTopology.Triangles) continue;
				int[] t = m_indices[s];
				for (int i = 0; i + 2 < t.Length; i += 3)
				{
					if (t[i] >= n.Length || t[i + 1] >= n.Length || t[i + 2] >= n.Length) continue;
					Vector3 f = Vector3.Cross(m_vertices[t[i + 1]] - m_vertices[t[i]], m_vertices[t[i + 2]] - m_vertices[t[i]]);
					n[t[i]] += f; n[t[i + 1]] += f; n[t[i + 2]] += f;
				}
			}
			for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
			m_normals = n;
		}

		public void Clear() { Clear(true); }
		public void Clear(bool keepVertexLayout)
		{
			m_vertices = new Vector3[0]; m_normals = new Vector3[0]; m_tangents = new Vector4[0];
			m_colors = new Color[0]; m_uv = new Vector2[0]; m_uv2 = new Vector2[0];
			m_indices = new List<int[]> { new int[0] }; m_topology = new List<MeshTopology> { MeshTopology.Triangles };
			m_bounds = new Bounds(Vector3.zero, Vector3.zero);
		}

		// The engine's built-in shapes at their sizes (bounds as the engine's): quad and plane as flat squares,
		// cube as a box, sphere, capsule and cylinder as octahedra of the shape's extents.
		internal static Mesh Primitive(PrimitiveType type)
		{
			var m = new Mesh { name = type.ToString() };
			if (type == PrimitiveType.Quad || type == PrimitiveType.Plane)
			{
				// The plane here is one square of two triangles; Unity's plane is a 10 by 10 grid
				// of 121 vertices.
				float h = type == PrimitiveType.Quad ? 0.5f : 5f;
				m.vertices = type == PrimitiveType.Quad
					? new[] { new Vector3(-h, -h, 0), new Vector3(h, -h, 0), new Vector3(-h, h, 0), new Vector3(h, h, 0) }
					: new[] { new Vector3(-h, 0, -h), new Vector3(h, 0, -h), new Vector3(-h, 0, h), new Vector3(h, 0, h) };
				m.uv = new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1) };
				m.triangles = type == PrimitiveType.Quad ? new[] { 0, 3, 1, 3, 0, 2 } : new[] { 0, 2, 3, 0, 3, 1 };
			}
			else if (type == PrimitiveType.Cube)
			{
				// These eight shared corners get smoothed corner normals from RecalculateNormals;
				// Unity's cube has 24 vertices, four for each face, with flat face normals.
				var v = new Vector3[8];
				for (int i = 0; i < 8; i++) v[i] = new Vector3((i & 1) != 0 ? 0.5f : -0.5f, (i & 2) != 0 ? 0.5f : -0.5f, (i & 4) != 0 ? 0.5f : -0.5f);
				m.vertices = v;
				m.triangles = new[] { 0, 2, 3, 0, 3, 1, 4, 5, 7, 4, 7, 6, 0, 4, 6, 0, 6, 2, 1, 3, 7, 1, 7, 5, 0, 1, 5, 0, 5, 4, 2, 6, 7, 2, 7, 3 };
			}
			else
			{
				float y = type == PrimitiveType.Sphere ? 0.5f : 1f;
				m.vertices = new[] { new Vector3(0.5f, 0, 0), new Vector3(-0.5f, 0, 0), new Vector3(0, y, 0), new Vector3(0, -y, 0), new Vector3(0, 0, 0.5f), new Vector3(0, 0, -0.5f) };
				m.triangles = new[] { 0, 2, 4, 4, 2, 1, 1, 2, 5, 5, 2, 0, 4, 3, 0, 1, 3, 4, 5, 3, 1, 0, 3, 5 };
			}
			m.RecalculateNormals();
			return m;
		}

		internal Mesh Duplicate()
		{
			var m = new Mesh { m_vertices = m_vertices, m_normals = m_normals, m_tangents = m_tangents, m_colors = m_colors, m_uv = m_uv, m_uv2 = m_uv2, m_bounds = m_bounds };
			m.m_indices = new List<int[]>(m_indices);
			m.m_topology = new List<MeshTopology>(m_topology);
			m.name = name;
			return m;
		}
	}

	public sealed class MeshFilter : Component
	{
		Mesh m_mesh;
		Mesh m_ownedMesh;
		static Material ms_defaultMaterial;

		// GameObject.CreatePrimitive's shapes get their mesh and the engine's default material.
		internal static void SetUpPrimitive(GameObject go, PrimitiveType type)
		{
			go.GetComponent<MeshFilter>().sharedMesh = Mesh.Primitive(type);
			go.GetComponent<Renderer>().sharedMaterial = ms_defaultMaterial ?? (ms_defaultMaterial = new Material(Shader.Find("Standard")) { name = "Default-Material" });
		}

		public Mesh sharedMesh { get { return m_mesh; } set { m_mesh = value; } }

		public Mesh mesh
		{
			get
			{
				if (m_mesh == null) { m_mesh = m_ownedMesh = new Mesh(); }
				else if (!ReferenceEquals(m_mesh, m_ownedMesh)) { m_mesh = m_ownedMesh = m_mesh.Duplicate(); m_mesh.name = m_mesh.name + " Instance"; }
				return m_mesh;
			}
			set { m_mesh = m_ownedMesh = value; }
		}
	}
}
