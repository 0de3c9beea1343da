/*
 * Breaks a triangle mesh into separate GameObjects, one per triangle, after optionally subdividing
 * each triangle recursively into four. Init puts the target's transform onto a new parent, sizes
 * the piece arrays and passes each source triangle to GenerateTriangle. GenerateTriangle recurses
 * down to level 0 and then builds a one-triangle mesh with an optional collider and rigidbody,
 * storing its centroid as the piece's local position.
 */
using UnityEngine;
using lemon;

namespace lemon {
public class TriangleSplitter : MeshSplitter {

	public TriangleSplitter()
	{
	}

	/// <summary>
	/// componentBits is a bit mask of MeshSplitter.ComponentBits that chooses which physics
	/// components each piece gets; by default only a Rigidbody is added.
	/// </summary>
	public void Init(GameObject target, int tessellationLevel, int componentBits = (int)ComponentBits.RIGIDBODY) {
        m_reconstruct = new DelegateAction(Reconstruct);
        m_componentBits = componentBits;

        parent = new GameObject("Triangle Splitter Parent");
        parent.transform.Copy(target.transform);

        Mesh mesh = target.GetComponent<MeshFilter>().mesh;
        // Only the topology of submesh 0 is checked, and both this check and the next one only
        // log, so generation goes ahead.
        if (mesh.GetTopology(0) != MeshTopology.Triangles)
            Debug.LogError("Mesh should be composed by triangles");
        if (numPieces > 0)
            Debug.LogError("Mesh is already generated");

        var triangles = mesh.triangles;
        var vertices = mesh.vertices;
        var currentVertices = new Vector3[3];
        int numTriangles = triangles.Length / 3;

        // Each tessellation level multiplies the piece count by four: 12 triangles at level 2 give
        // 12 * 16 = 192 pieces.
        int maxNumPieces = numTriangles * (int)Mathf.Pow(4.0f, tessellationLevel);
        pieces = new GameObject[maxNumPieces];
        m_originalLocalPosition = new Vector3[maxNumPieces];

        Material material = target.GetComponent<Renderer>().material;

        for (int i = 0; i < numTriangles; ++i) {
            for (int j = 0; j < 3; ++j) {
                int index = triangles[i * 3 + j];
                currentVertices[j] = vertices[index];
            }
            GenerateTriangle(currentVertices, material, tessellationLevel, componentBits);
        }

    }

    /// <summary>
    /// Above level 0, splits the triangle at its edge midpoints into three corner triangles and one
    /// middle triangle, and recurses on each. The scratch array is reused across the four calls,
    /// which works because each call finishes reading it before it is overwritten.
    /// </summary>
    public void GenerateTriangle(Vector3[] vertices, Material material, int tessellationLevel, int componentBits) {
        if (tessellationLevel > 0) {
            var currentVertices = new Vector3[3];
            
            currentVertices[0] = vertices[0];
            // vertices[1] - (vertices[1] - vertices[0]) * 0.5 is the midpoint of edge 0-1, and the
            // same form gives every other midpoint below.
            currentVertices[1] = vertices[1] - (vertices[1] - vertices[0]) * 0.5f;
            currentVertices[2] = vertices[2] - (vertices[2] - vertices[0]) * 0.5f;
            
            GenerateTriangle(currentVertices, material, tessellationLevel - 1, componentBits);

            currentVertices[0] = vertices[0] - (vertices[0] - vertices[1]) * 0.5f;
            currentVertices[1] = vertices[1];
            currentVertices[2] = vertices[2] - (vertices[2] - vertices[1]) * 0.5f;
            
            GenerateTriangle(currentVertices, material, tessellationLevel - 1, componentBits);

            currentVertices[0] = vertices[0] - (vertices[0] - vertices[2]) * 0.5f;
            currentVertices[1] = vertices[1] - (vertices[1] - vertices[2]) * 0.5f;
            currentVertices[2] = vertices[2];
            
            GenerateTriangle(currentVertices, material, tessellationLevel - 1, componentBits);

            currentVertices[0] = vertices[0] - (vertices[0] - vertices[1]) * 0.5f;
            currentVertices[1] = vertices[1] - (vertices[1] - vertices[2]) * 0.5f;
            currentVertices[2] = vertices[2] - (vertices[2] - vertices[0]) * 0.5f;

            GenerateTriangle(currentVertices, material, tessellationLevel - 1, componentBits);
        } else {
            GameObject go = new GameObject("triangle " + m_numPieces);
            MeshRenderer meshRenderer = go.AddComponent<MeshRenderer>();
            meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            meshRenderer.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
            MeshFilter meshFilter = go.AddComponent<MeshFilter>();
            var mesh = new Mesh();
            mesh.name = "generatedTriangle";
            Vector3 center = (vertices[0] + vertices[1] + vertices[2]) / 3;
            mesh.vertices = new Vector3[] { vertices[0] - center, vertices[1] - center, vertices[2] - center };
            mesh.triangles = new int[] { 0, 1, 2 };
            mesh.RecalculateNormals();
            // Every piece gets the same three UVs, so the source mesh's UVs are not carried over.
            mesh.uv = new Vector2[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1) };
            meshFilter.mesh = mesh;
            go.GetComponent<Renderer>().material = material;

            // Physics
            if ((componentBits & (int)MeshSplitter.ComponentBits.BOX_COLLIDER) != 0) {
                BoxCollider col = go.AddComponent<BoxCollider>();
                // Keeps the x and y size fitted to the mesh and forces z to 1, so the collider has
                // depth.
                col.size = new Vector3(col.size.x, col.size.y, 1);
            }
            if ((componentBits & (int)MeshSplitter.ComponentBits.RIGIDBODY) != 0) {
                Rigidbody rigidbody = go.AddComponent<Rigidbody>();
                rigidbody.useGravity = false;
                rigidbody.drag = 4;
                rigidbody.angularDrag = 0.05f;
                rigidbody.mass = 0.01f;
                // Pieces move only in the XY plane, rotate only about z and are not affected by
                // gravity.
                rigidbody.constraints = RigidbodyConstraints.FreezePositionZ | RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationY;
            }

            //Grouping
            go.transform.parent = parent.transform;
            go.transform.ResetLocal();
            // Because the parent carries the target's transform, the centroid in mesh space is
            // also the correct local position, which puts the piece where its triangle was.
            go.transform.localPosition = center;

            pieces[m_numPieces] = go;
            m_originalLocalPosition[m_numPieces] = center;
            m_numPieces++;
        }
    }
}

}
