/*
 * Builds a flat light polygon mesh every frame. The polygon's vertices come from rays cast from
 * this object's position toward the corners of the box colliders in m_boxColliders. Start seeds
 * that set with this object's own collider, and the trigger callbacks add and remove overlapping
 * boxes. Update keeps corners that are not blocked, plus the point each grazing ray hits behind
 * them, sorts all points by angle and rebuilds the mesh as a triangle fan. OnDrawGizmos repeats
 * the same pass in the editor, draws the rays and the outline, and also rebuilds the mesh.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AwesomeLight : MonoBehaviour
{

	public bool debugDraw = false;
	public bool debugDrawInnerLinesOnly = false;
	/// <summary>
	/// Boxes whose corners are ray targets. Only the keys are read, and every value added is 0.
	/// </summary>
	private Dictionary<BoxCollider, int> m_boxColliders;

	private Mesh m_mesh;

	public GameObject m_owner;

	void Start()
	{
		m_boxColliders = new Dictionary<BoxCollider, int>();
		// The light's own collider is entered like any other box, so its corners are targets too.
		m_boxColliders.Add(GetComponent<Collider>() as BoxCollider, 0);
		// Reading MeshFilter.mesh gives this object its own mesh instance, which UpdateVertices
		// rewrites.
		m_mesh = (GetComponent(typeof(MeshFilter)) as MeshFilter).mesh;
	}

	void Update()
	{
		List<Vector3> vertices = new List<Vector3>();
		Gizmos.color = Color.yellow;
		Vector3 pos = transform.position;
		if (m_boxColliders != null)
		{
			foreach (KeyValuePair<BoxCollider, int> entry in m_boxColliders)
			{
				BoxCollider col = entry.Key;

				// Sign pairs for the four corners: (+,+), (-,+), (+,-), (-,-). Only x and y are
				// offset, so center.z is kept.
				int[] x = {1,-1, 1,-1};
				int[] y = {1, 1,-1,-1};
				for (int i=0; i<4; i++)
				{
					Vector3 localEndPoint = col.center + new Vector3(col.size.x * x[i] * 0.5f, col.size.y * y[i] * 0.5f, 0.0f);
					// For i = 0 the corner (size.x/2, size.y/2) becomes (size.x/2 - 0.001,
					// size.y/2 - 0.001), just inside the box.
					localEndPoint -= new Vector3(x[i], y[i], 0.0f) * 0.001f; //offset uma vez para evitar borda do objeto
					Vector3 endPointWorld = col.transform.TransformPoint(localEndPoint);
					RaycastHit hit;
					Vector3 dir = (endPointWorld - pos);
					float distance = dir.magnitude;
					// The ray stops at 95% of the distance, so the target box near its own corner
					// is not counted. Any earlier hit means the corner is hidden, and neither of
					// its vertices is added.
					if (Physics.Raycast(pos, dir, out hit, distance * 0.95f))
					{
						continue;
					}
					// Vertices are stored as offsets from the light, which UpdateVertices turns
					// into local mesh space.
					vertices.Add(endPointWorld - pos);

					//segundo offset para pegar o obj que esta atatrzs
					localEndPoint = col.center + new Vector3(col.size.x * x[i] * 0.5f, col.size.y * y[i] * 0.5f, 0.0f);
					// This target sits 0.005 outside the corner, so the ray slips past the box. If
					// nothing is hit at any range, no second vertex is added.
					localEndPoint += new Vector3(x[i], y[i], 0.0f) * 0.005f;
					endPointWorld = col.transform.TransformPoint(localEndPoint);

					dir = (endPointWorld - pos);
					if (Physics.Raycast(pos, dir, out hit, float.PositiveInfinity))
					{
						Vector3 hitpoint = hit.point;
						vertices.Add(hitpoint - pos);
					}
				}
			}

			// Orders the points around the light so that consecutive points form fan edges.
			vertices.Sort(CompareVerticesAngle);
			if (m_mesh != null)
			{
				UpdateVertices(vertices);
			}
		}
	}

	void FixedUpdate()
	{
		// Unity's bool conversion is false for a null or destroyed owner.
		if (m_owner)
		{
			transform.position = m_owner.transform.position;
		}
	}

	void OnTriggerEnter(Collider col)
	{
		// Colliders belonging to the owner or its direct children are skipped, so the character
		// never shadows its own light. With no owner set, nothing is skipped.
		if (!m_owner || (col.gameObject != m_owner && col.transform.parent != m_owner.transform))
		{
			BoxCollider boxCol = col as BoxCollider;
			// Non-box colliders are ignored. The ContainsKey check is needed because
			// Dictionary.Add throws on a duplicate key.
			if (boxCol != null && !m_boxColliders.ContainsKey(boxCol))
			{
				m_boxColliders.Add(boxCol, 0);
			}
		}
	}

	void OnTriggerExit(Collider col)
	{
		BoxCollider boxCol = col as BoxCollider;
		if (boxCol != null)
		{
			// Remove returns false for a box that is not present, so an unknown box is harmless.
			m_boxColliders.Remove(boxCol);
		}
	}

	/// <summary>
	/// Sorts by descending atan2 angle. For a = (1,0) (angle 0) and b = (0,1) (angle π/2), the
	/// result is 1, so b comes first.
	/// </summary>
	int CompareVerticesAngle(Vector3 a, Vector3 b)
	{
		float aAngle = Mathf.Atan2(a.y, a.x);
		float bAngle = Mathf.Atan2(b.y, b.x);
		if (aAngle < bAngle)
		{
			return 1;
		}
		else if (aAngle > bAngle)
		{
			return -1;
		}
		else
		{
			return 0;
		}
	}

	void UpdateVertices(List<Vector3> vertices)
	{
		// Slot 0 is the fan's centre at the light's origin, and the sorted points follow from slot
		// 1.
		Vector3[] arrayVertices = new Vector3[vertices.Count + 1];
		arrayVertices[0] = Vector3.zero;
		// Turns world offsets into local units and drops z. With localScale (2,4), the offset
		// (2,2) becomes (1,0.5).
		Vector3 scaleVec = new Vector3(1.0f / transform.localScale.x, 1.0f / transform.localScale.y, 0.0f);
		for (int i = 1; i < arrayVertices.Length; ++i)
		{
			arrayVertices[i] = vertices[i - 1];
			arrayVertices[i].Scale(scaleVec);
		}

		// One triangle per outer vertex. For N = 4 the loop writes (0,1,2), (0,2,3) and (0,3,4),
		// and the closing triangle is (0,4,1).
		int[] triangles = new int[3 * vertices.Count];
		int index = 1;


		for (int i = 0; i < triangles.Length - 3; i += 3)
		{
			triangles[i] = 0;
			triangles[i + 1] = index;
			triangles[i + 2] = index + 1;
			index++;

		}
		{
			//Ultimo triangulo
			int i = triangles.Length - 3;
			triangles[i] = 0;
			triangles[i + 1] = index;
			triangles[i + 2] = 1;

		}

		Vector2[] arrayUVs = new Vector2[arrayVertices.Length];
		// Multiplying by half the scale undoes the division above, so UV = world offset × 0.5 +
		// 0.5. A world offset of (1,0) maps to (1,0.5), and the centre maps to (0.5,0.5).
		Vector2 scaleUVVec = new Vector2(transform.localScale.x * 0.5f, transform.localScale.y * 0.5f);
		for (int i = 0; i < arrayVertices.Length; ++i)
		{
			arrayUVs[i] = new Vector2(arrayVertices[i].x, arrayVertices[i].y);
			arrayUVs[i].Scale(scaleUVVec);
			arrayUVs[i] += Vector2.one * 0.5f;
		}

		Color32[] arrayColors = new Color32[arrayVertices.Length];
		for (int i = 0; i < arrayVertices.Length; ++i)
		{
			arrayColors[i] = new Color32(255,255,255,255);
		}

		// Clearing first keeps the old triangles from indexing past a shorter vertex array.
		m_mesh.Clear();
		m_mesh.vertices = arrayVertices;
		m_mesh.uv = arrayUVs;
		m_mesh.colors32 = arrayColors;
		m_mesh.triangles = triangles;
	}

	/// <summary>
	/// Same pass as Update, with yellow rays, a blue outline, and the second ray limited to 20
	/// units.
	/// </summary>
	void OnDrawGizmos()
	{
		if (debugDraw)
		{
			List<Vector3> vertices = new List<Vector3>();
			Gizmos.color = Color.yellow;
			Vector3 pos = transform.position;
			if (m_boxColliders != null)
			{
				foreach (KeyValuePair<BoxCollider, int> entry in m_boxColliders)
				{
					BoxCollider col = entry.Key;

					int[] x = {1,-1, 1,-1};
					int[] y = {1, 1,-1,-1};
					for (int i=0; i<4; i++)
					{
						Vector3 localEndPoint = col.center + new Vector3(col.size.x * x[i] * 0.5f, col.size.y * y[i] * 0.5f, 0.0f);
						localEndPoint -= new Vector3(x[i], y[i], 0.0f) * 0.001f; //offset uma vez para evitar borda do objeto
						Vector3 endPointWorld = col.transform.TransformPoint(localEndPoint);
						RaycastHit hit;
						Vector3 dir = (endPointWorld - pos);
						float distance = dir.magnitude;
						if (Physics.Raycast(pos, dir, out hit, distance * 0.95f))
						{
							continue;
						}
						vertices.Add(endPointWorld - pos);

						Gizmos.DrawLine(pos, endPointWorld);

						//segundo offset para pegar o obj que esta atatrzs
						localEndPoint = col.center + new Vector3(col.size.x * x[i] * 0.5f, col.size.y * y[i] * 0.5f, 0.0f);
						localEndPoint += new Vector3(x[i], y[i], 0.0f) * 0.005f;
						endPointWorld = col.transform.TransformPoint(localEndPoint);

						dir = (endPointWorld - pos);
						if (Physics.Raycast(pos, dir, out hit, 20.0f))
						{
							Vector3 hitpoint = hit.point;
							vertices.Add(hitpoint - pos);

							Gizmos.DrawLine(pos, hitpoint);
						}
					}
				}

				vertices.Sort(CompareVerticesAngle);
				Gizmos.color = Color.blue;
				for (int i = 0; i < vertices.Count - 1; ++i)
				{
					Gizmos.DrawLine(vertices[i] + pos, vertices[i + 1] + pos);
				}
				// Closes the outline from the last point back to the first.
				Gizmos.DrawLine(vertices[vertices.Count - 1] + pos, vertices[0] + pos);

				if (m_mesh != null)
				{
					UpdateVertices(vertices);
				}
			}
		}
	}
}
