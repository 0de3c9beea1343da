/*
 * Breaks a flat mesh into Voronoi-cell pieces in the XY plane. Init finds the mesh outline by
 * cancelling triangle edges that appear in pairs, scatters random seed points over the bounds and
 * builds a csDelaunay Voronoi diagram. For each cell it collects the mesh vertices nearest its
 * seed, the cell corners inside the outline, and the points where the cell's edges cross the
 * outline. GeneratePiece sorts those points by angle and fans them into a mesh on a new
 * GameObject.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using csDelaunay;
using lemon;

namespace lemon {
public class VoronoiSplitter : MeshSplitter {

    /// <summary>
    /// Reshapes how random points in the unit square are distributed along an axis, using an easing
    /// curve.
    /// </summary>
    public class PointsComposition {
        private Vector2 m_axis;
        private Ease m_easing;

        public PointsComposition(Vector2 axis, Ease easing) {
            m_axis = axis;
            m_easing = easing;
        }

        /// <summary>
        /// With a unit axis, the point's component along the axis is replaced by its eased value
        /// and the perpendicular part is kept: axis (1, 0) and point (0.25, 0.6) give
        /// (InterpolateEase(0.25), 0.6).
        /// </summary>
        public Vector2 RemapPoint(Vector2 point) {
            float dot = Vector2.Dot(point, m_axis);
            float remap = Easings.InterpolateEase(m_easing, dot);
            return point + m_axis * (remap - dot);
        }

        public static PointsComposition linear = new PointsComposition(Vector3.right, Ease.Linear);
    }

	public VoronoiSplitter()
	{
	}

	/// <summary>
	/// maxNumPieces seeds set the array sizes and the most pieces Init can make; a cell that ends
	/// up with fewer than three points makes no piece.
	/// </summary>
	public void Init(GameObject target, int maxNumPieces, int relaxationIterations, PointsComposition pointsComposition, int componentBits) {
        m_reconstruct = new DelegateAction(Reconstruct);
        m_componentBits = componentBits;

        parent = new GameObject("Voronoi Splitter Parent");
        parent.transform.Copy(target.transform);

        Mesh mesh = target.GetComponent<MeshFilter>().mesh;
        if (mesh.GetTopology(0) != MeshTopology.Triangles)
            Debug.LogError("Mesh should be composed by triangles");
        if (m_numPieces > 0)
            Debug.LogError("Mesh is already generated");

        var triangles = mesh.triangles;
        var vertices = mesh.vertices;
        int numVertices = vertices.Length;

        //Getting the boundaries
        HashSet<BoundarySegment> boundarySegments = new HashSet<BoundarySegment>();
        for (int i = 0; i < triangles.Length; i += 3) {
            // The trailing 0 closes the loop, so j = 2 yields the edge from the third vertex back
            // to the first.
            int[] verticesIndex = { 0, 1, 2, 0 };
            for (int j = 0; j < 3; ++j) {
                int i0 = i + verticesIndex[j];
                int i1 = i + verticesIndex[j+1];
                if (Vector3.SqrMagnitude(vertices[triangles[i0]] - vertices[triangles[i1]]) < 0.0001f)
                    continue;
                BoundarySegment b = new BoundarySegment(triangles[i0], triangles[i1], numVertices);
                // A second sighting of the same vertex pair cancels the first, so edges shared by
                // two triangles drop out and the outline edges remain.
                if (boundarySegments.Contains(b)) {
                    boundarySegments.Remove(b);
                } else {
                    boundarySegments.Add(b);
                }

            }
        }
        LineSegment[] boundaries = new LineSegment[boundarySegments.Count];
        {
            int i = 0;
            foreach (var boundary in boundarySegments) {
                // Each segment keeps the vertex order of the triangle edge that was kept, so the
                // outline's direction follows the mesh winding.
                boundaries[i] = new LineSegment(vertices[boundary.v0], vertices[boundary.v1]);
                ++i;
            }
        }

        //setting point distribution
        pieces = new GameObject[maxNumPieces];
        m_originalLocalPosition = new Vector3[maxNumPieces];

        Material material = target.GetComponent<Renderer>().material;

        Vector3 center = mesh.bounds.center;
        // Points are spread over the bounds enlarged by 10%: p = (0.5, 0.5) lands on the centre,
        // and p = (1, 1) lands on centre + 1.1 * extents.
        Vector3 extents = mesh.bounds.extents * 1.1f;
        
        List<Vector2> points = new List<Vector2>(maxNumPieces);
        for (int i = 0; i < maxNumPieces; ++i) {
            Vector2 p = new Vector2(UnityEngine.Random.value, UnityEngine.Random.value);
            p = pointsComposition.RemapPoint(p);
            points.Add(new Vector2(center.x + (p.x - 0.5f) * 2 * extents.x, center.y + (p.y - 0.5f) * 2 * extents.y));
        }


        // The rectangle below is centred on the origin, so its half-size grows by the bounds'
        // offset to still cover every point: centre.x = 2 with extents.x = 1.1 gives -3.1 to 3.1.
        extents += new Vector3(Mathf.Abs(center.x), Mathf.Abs(center.y));

        Rectf bounds = new Rectf(-extents.x, -extents.y, extents.x * 2, extents.y * 2);

        //Generating the voronoi
        Voronoi v = new Voronoi(points, bounds, relaxationIterations);
        Dictionary<Vector2,csDelaunay.Site> sites = v.SitesIndexedByLocation;

        List<int>[] pointIndex = new List<int>[maxNumPieces];
        for (int i = 0; i < maxNumPieces; ++i) {
            pointIndex[i] = new List<int>();
        }
        
        // Each mesh vertex goes to the site whose seed is nearest in XY, measured by squared
        // distance.
        for (int i = 0; i < numVertices; ++i) {
            Vector3 scenePoint = vertices[i];
            Vector2 point = new Vector2(scenePoint.x, scenePoint.y);

            int closestPointIndex = -1;
            float minDistance = float.PositiveInfinity;

            foreach (KeyValuePair<Vector2,csDelaunay.Site> kv in sites) {
                float dist = (point - kv.Key).sqrMagnitude;
                if (dist < minDistance) {
                    closestPointIndex = kv.Value.SiteIndex;
                    minDistance = dist;
                }
            }

            // Stays -1 only when there are no sites; Init then returns before any piece is built.
            if (closestPointIndex == -1) {
                Debug.LogError("The shape is probably too small, and it doesn't work, for reasons");
                return;
            }

            pointIndex[closestPointIndex].Add(i);
        }

        List<Vector3> vertex = new List<Vector3>();
        foreach (KeyValuePair<Vector2,csDelaunay.Site> kv in sites) {
            Site site = kv.Value;
            int siteIndex = site.SiteIndex;
            vertex.Clear();
            for (int i = 0; i < pointIndex[siteIndex].Count; ++i) {
                vertex.Add(vertices[pointIndex[siteIndex][i]]);
            }

            List<Vector2> region = site.Region(bounds);
            for (int i = 0; i < region.Count; ++i) {
                // Cell corners outside the outline are dropped; the ones that are kept become
                // Vector3 values with z = 0.
                if (IsPointInsideOfBoundaries(region[i], boundaries)) {
                    vertex.Add(region[i]);
                }
            }

            //clipping to edgeset to boundaries
            for (int b= 0; b < boundaries.Length; ++b) {
                LineSegment boundary = boundaries[b];
                Vector2 boundaryP0 = boundary.p0;
                Vector2 boundaryP1 = boundary.p1;

                List<Edge> edges = site.Edges;
                for (int e = 0; e < edges.Count; ++e) {
                    Edge edge = edges[e];
                    if (edge.ClippedEnds == null)
                        continue;

                    Vector2 edgeP0 = edge.ClippedEnds[LR.LEFT];
                    Vector2 edgeP1 = edge.ClippedEnds[LR.RIGHT];

                    Vector2 intersect;
                    // Where a cell edge crosses an outline segment, the crossing point is added so
                    // that the piece reaches the outline.
                    if (MathUtils.LineIntersection(boundaryP0, boundaryP1, edgeP0, edgeP1, out intersect)) {
                        vertex.Add(new Vector3(intersect.x, intersect.y,0));
                    }
                }
                
            }

            GeneratePiece(vertex, material, componentBits, mesh.bounds.extents);
        }
        
	}

    /// <summary>
    /// Compares the sign of IsPointLeftOfLine for each segment against the sign for the first one.
    /// A zero result returns true at once and any sign change returns false, so a point passes when
    /// it is on the same side of every segment. boundaries[0] is always read, so at least one
    /// segment is needed.
    /// </summary>
    private bool IsPointInsideOfBoundaries(Vector3 point, LineSegment[] boundaries) {
        LineSegment seg = boundaries[0];
        float left = MathUtils.IsPointLeftOfLine(point, seg.p0, seg.p1);
        if (left == 0)
            return true;

        for (int i = 1; i < boundaries.Length; ++i) {
            seg = boundaries[i];
            float right = MathUtils.IsPointLeftOfLine(point, seg.p0, seg.p1);
            if (right == 0)
                return true;

            if ((left > 0) != (right >  0))
                return false;
        }
        return true;
    }

    public void GeneratePiece(List<Vector3> vertices, Material material, int componentBits, Vector3 extents) {
        int numVertices = vertices.Count;
        // Fewer than three points can't form a triangle, so no piece is made and m_numPieces stays
        // unchanged.
        if (numVertices < 3)
            return;

        Vector3 center = Vector3.zero;
        for (int i = 0; i < numVertices; ++i) {
            center += vertices[i];
        }
        center /= numVertices;

        for (int i = 0; i < numVertices; ++i) {
            vertices[i] -= center;
        }

        vertices.Sort(CompareVertices);

        int numTriangles = vertices.Count - 2;

        Vector3[] verticesArray = new Vector3[numVertices];
        Vector2[] uvs = new Vector2[numVertices];
        int[] triangles = new int[numTriangles * 3];

        for (int i = 0; i < numVertices; ++i) {
            verticesArray[i] = vertices[i];
        }

        for (int i = 0; i < numVertices; ++i) {
            // Adds the centroid back to get mesh-space x and y, then maps -extents..extents to
            // 0..1: x = -extents.x gives u = 0, and x = extents.x gives u = 1.
            uvs[i] = new Vector2((vertices[i].x + center.x) / extents.x + 1, (vertices[i].y + center.y) / extents.y + 1) * 0.5f;
        }

        // Fans out from vertex 0: five points give (0,1,2), (0,2,3) and (0,3,4), which is
        // numVertices - 2 triangles.
        for (int i = 1; i < numVertices - 1; ++i) {
            int index = (i - 1) * 3;
            triangles[index] = 0;
            triangles[index + 1] = i;
            triangles[index + 2] = i + 1;
        }
        
        GameObject go = new GameObject("voronoiPiece " + m_numPieces);
        MeshRenderer meshRenderer = go.AddComponent<MeshRenderer>();
        meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        meshRenderer.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
        MeshFilter meshFilter = go.AddComponent<MeshFilter>();
        var mesh = new Mesh();
        mesh.name = "generatedPiece";
        mesh.vertices = verticesArray;
        mesh.triangles = triangles;
        mesh.uv = uvs;
        mesh.RecalculateNormals();
        meshFilter.mesh = mesh;
        go.GetComponent<Renderer>().material = material;

        // Physics
        if ((componentBits & (int)MeshSplitter.ComponentBits.BOX_COLLIDER) != 0) {
            BoxCollider col = go.AddComponent<BoxCollider>();
            col.size = new Vector3(col.size.x, col.size.y, 1);
        }
        if ((componentBits & (int)MeshSplitter.ComponentBits.RIGIDBODY) != 0) {
            Rigidbody rigidbody = go.AddComponent<Rigidbody>();
            rigidbody.useGravity = false;
            rigidbody.drag = 4;
            rigidbody.angularDrag = 0.05f;
            rigidbody.mass = 0.01f;
            rigidbody.constraints = RigidbodyConstraints.FreezePositionZ | RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationY;
        }

        //Grouping
        go.transform.parent = parent.transform;
        go.transform.ResetLocal();
        // The centroid becomes the local position under a parent that carries the target's
        // transform, so the piece sits where its cell was.
        go.transform.localPosition = center;

        pieces[m_numPieces] = go;
        m_originalLocalPosition[m_numPieces] = center;
        m_numPieces++;
    }

    /// <summary>
    /// Orders the points by their angle around the centroid, clockwise, so the sort gives a fan.
    /// </summary>
    int CompareVertices(Vector3 a, Vector3 b) {
        // Atan2 gives angles from -π to π; comparing b to a sorts them in descending order, so the
        // fan starts at the point whose angle is closest to π.
        return Mathf.Atan2(b.y, b.x).CompareTo(Mathf.Atan2(a.y, a.x));
    }

    /// <summary>
    /// Key for an undirected edge: hash = smaller index * numVertices + larger index, so (3, 7) and
    /// (7, 3) with 10 vertices both give 37, and Equals compares only this hash.
    /// </summary>
    private class BoundarySegment {
        public int v0;
        public int v1;
        public int hash;

        public BoundarySegment(int v0, int v1, int numVertices) {
            this.v0 = v0;
            this.v1 = v1;
            hash = v0 * numVertices + v1;
            if (v0 > v1)
                hash = v1 * numVertices + v0;
        }

        public override int GetHashCode() {
            return hash;
        }

        public override bool Equals(object obj) {
            if (obj is BoundarySegment) {
                return (hash == (obj as BoundarySegment).hash);
            }
            return false;
        }

    }

}

}
