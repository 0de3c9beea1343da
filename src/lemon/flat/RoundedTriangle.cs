/*
 * Builds and animates a flat triangular ring mesh. An outer triangle and an inner triangle, each
 * with its own corner radii, are joined by three straight quads along the edges and three arc
 * strips at the corners. Public setters write the position and radius arrays and call
 * RequestUpdateVertices, which, when enabled, reruns UpdateVertices to recompute tangent points
 * and arc centres and refill the reused vertex, normal and index buffers. Init must run first,
 * because UpdateVertices returns early while no mesh is held. Most nested Action classes drive
 * these setters over time; the space actions act on a RoundedQuad instead.
 */
using System;
using UnityEngine;


namespace lemon.flat
{
public class RoundedTriangle : LemonObject
{
	/// <summary>
	/// Backing value of space; assignments through the property are clamped to [-2π, 2π], direct
	/// field writes are not.
	/// </summary>
	public float m_space;
	[Range(-Mathf.PI*2, Mathf.PI*2)]
	public float spaceTest;

	/// <summary>
	/// Integer values 0, 1 and 2 index the per-corner arrays in the Get/Set corner position
	/// methods; Count equals 3, the number of corners.
	/// </summary>
	public enum Corner
	{
		TopCorner,
		LeftCorner,
		RightCorner,
		Count
	}

	/// <summary>
	/// Stays null until InitMesh runs, and while it is null UpdateVertices does nothing.
	/// </summary>
	Mesh m_mesh;
	/// <summary>
	/// Buffers are reused across rebuilds and reallocated only when numSegmentsPerCorner changes
	/// the required size.
	/// </summary>
	Vector3[] m_vertices;
	Vector3[] m_normals;
	int[] m_triangles;

	/// <summary>
	/// Sizes the buffers were last allocated for. Each rebuild compares them with GetNumVertices
	/// and GetNumTriangles to decide whether to reallocate.
	/// </summary>
	int m_previusNumberOfVertices;
	int m_previusNumberOfTriangles;

	/// <summary>
	/// Outer positions are stored top, left, right at indices 0, 1, 2, the same order as the Corner
	/// enum. Each setter here ends with a rebuild request.
	/// </summary>
	public Vector3 outTopPos { get { return m_outPos[0]; } set { m_outPos[0] = value; RequestUpdateVertices (); } }

	public Vector3 outLeftPos { get { return m_outPos[1]; } set { m_outPos[1] = value; RequestUpdateVertices (); } }

	public Vector3 outRightPos { get { return m_outPos[2]; } set { m_outPos[2] = value; RequestUpdateVertices (); } }

	/// <summary>
	/// Inner positions use a different order from the outer ones: left, right, top at indices 0, 1,
	/// 2.
	/// </summary>
	public Vector3 inLeftPos { get { return m_inPos[0]; } set { m_inPos[0] = value; RequestUpdateVertices (); } }

	public Vector3 inRightPos { get { return m_inPos[1]; } set { m_inPos[1] = value; RequestUpdateVertices (); } }

	public Vector3 inTopPos { get { return m_inPos[2]; } set { m_inPos[2] = value; RequestUpdateVertices (); } }

	/// <summary>
	/// Both radius arrays are ordered top, left, right.
	/// </summary>
	public float outTopCornerRadius { get { return m_outCornerRadius[0]; } set { m_outCornerRadius[0] = value; RequestUpdateVertices (); } }

	public float outLeftCornerRadius { get { return m_outCornerRadius[1]; } set { m_outCornerRadius[1] = value; RequestUpdateVertices (); } }

	public float outRightCornerRadius { get { return m_outCornerRadius[2]; } set { m_outCornerRadius[2] = value; RequestUpdateVertices (); } }

	public float inTopCornerRadius { get { return m_inCornerRadius[0]; } set { m_inCornerRadius[0] = value; RequestUpdateVertices (); } }

	public float inLeftCornerRadius { get { return m_inCornerRadius[1]; } set { m_inCornerRadius[1] = value; RequestUpdateVertices (); } }

	public float inRightCornerRadius { get { return m_inCornerRadius[2]; } set { m_inCornerRadius[2] = value; RequestUpdateVertices (); } }

	/// <summary>
	/// The default outer shape is an equilateral triangle with side 1 and height √3/2 ≈ 0.866, with
	/// its apex at y ≈ 0.433 and its base at y ≈ -0.433.
	/// </summary>
	public Vector3[] m_outPos = new Vector3[] { new Vector3(0.0f,  0.5f * Mathf.Sqrt (3)/2, 0.0f), 
										  new Vector3(-0.5f, -0.5f * Mathf.Sqrt (3)/2, 0.0f), 
										  new Vector3( 0.5f, -0.5f * Mathf.Sqrt (3)/2, 0.0f) };
	/// <summary>
	/// Default inner corners are (-0.3, -0.4), (0.3, -0.4) and (0, 0.3), stored left, right, top.
	/// </summary>
	public Vector3[] m_inPos = new Vector3[]  { new Vector3(-0.3f, -0.4f, 0.0f), 
										  new Vector3( 0.3f, -0.4f, 0.0f), 
										  new Vector3( 0.0f,  0.3f, 0.0f) };

	public float[] m_outCornerRadius = new float[] { 0.1f, 0.2f, 0.1f };
	/// <summary>
	/// Inner radii default to zero. That gives sharp inner corners, because every inner arc vertex
	/// collapses onto the corner point, as traced in GenerateCorner.
	/// </summary>
	public float[] m_inCornerRadius = new float[3];

	/// <summary>
	/// When false, UpdateVertices replaces all three inner corners with one point near the outer
	/// centroid, so the inner ring shrinks toward that point.
	/// </summary>
	public bool hasHole = true;
	/// <summary>
	/// Number of arc steps per corner. Each corner uses 2N+2 vertices and N quads, so 8 gives 18
	/// vertices per corner and 66 in total with the 12 edge vertices.
	/// </summary>
	public int numSegmentsPerCorner = 8;
	/// <summary>
	/// When false, setters only store values, and the mesh changes only when UpdateVertices is
	/// called directly.
	/// </summary>
	public bool updateVerticesOnPreopertyChange = true;
	
	/// <summary>
	/// Write-only. It assigns one radius to all three corners and makes a single rebuild request.
	/// </summary>
	public float outCornerRadius { set { m_outCornerRadius[0] = m_outCornerRadius[1] = m_outCornerRadius[2] = value; RequestUpdateVertices(); } }
	public float inCornerRadius { set { m_inCornerRadius[0] = m_inCornerRadius[1] = m_inCornerRadius[2] = value; RequestUpdateVertices(); } }


	/// <summary>
	/// Clamps to [-2π, 2π] and calls UpdateVertices directly, so it rebuilds even when
	/// updateVerticesOnPreopertyChange is false.
	/// </summary>
	public float space { get { return m_space; } set { m_space = Mathf.Clamp (value, -Mathf.PI*2, Mathf.PI*2); UpdateVertices (); } }
	
	/// <summary>
	/// Creates a GameObject with a MeshFilter, a MeshRenderer and this component. It does not call
	/// Init, so the caller must call Init before any mesh is built.
	/// </summary>
	static public RoundedTriangle GenerateGameObject ()
	{
		var go = new GameObject ("RoundedTriangle");
		GameObject.Destroy (go.GetComponent<Collider> ());
		var meshFilter = go.AddComponent<MeshFilter> ();
		var meshRenderer = go.AddComponent<MeshRenderer> ();

		var rTriangle = go.AddComponent<RoundedTriangle> ();

		return rTriangle;
	}

	public virtual void Init ()
	{
		InitMesh ();
	}

	/// <summary>
	/// Takes the MeshFilter's mesh, clears it, gives the renderer a new material from
	/// ShaderUtils.diffuse, sizes the buffers, builds the geometry, then adds UVs, bounds and
	/// normals. A MeshFilter and a Renderer must already be on the GameObject.
	/// </summary>
	void InitMesh ()
	{
		m_mesh = (GetComponent (typeof(MeshFilter)) as MeshFilter).mesh;
		m_mesh.Clear ();
		
		GetComponent<Renderer>().material = new Material (ShaderUtils.diffuse);
		
		m_previusNumberOfVertices = GetNumVertices ();
		m_vertices = new Vector3[m_previusNumberOfVertices];
		m_normals = new Vector3[m_previusNumberOfVertices];
		
		m_previusNumberOfTriangles = GetNumTriangles ();
		// Six ints per counted element, the same sizing UpdateVertices uses when it reallocates.
		m_triangles = new int[m_previusNumberOfTriangles * 6];
		
		// This must come before the UV loop, because the UV count is read from the vertex array
		// this call assigns to the mesh.
		UpdateVertices ();
		
		// Create some UVs
		Vector2[] uvs = new Vector2[m_mesh.vertices.Length];
		for (int i = 0; i < uvs.Length; ++i) {
			// Integer division happens before the float multiply: i = 5 gives (1, 2) and i = 6
			// gives (0, 3). UVs are set only here, not on later rebuilds.
			uvs[i] = new Vector2 (i % 2, 1.0f * (i / 2));
		}
		
		m_mesh.uv = uvs;
		
		m_mesh.RecalculateBounds ();
		// Recalculated normals replace the Vector3.back normals that UpdateVertices just wrote.
		// Later rebuilds write Vector3.back again without recalculating.
		m_mesh.RecalculateNormals ();
	}
	
	/// <summary>
	/// Every property setter and corner setter routes through this gate.
	/// </summary>
	public void RequestUpdateVertices ()
	{
		if (updateVerticesOnPreopertyChange) {
			UpdateVertices ();
		}
	}
	
	public void UpdateVertices ()
	{		
		if (m_mesh == null)
			return;
		
		// These locals shadow the inner-position properties, so the no-hole case can move them
		// without changing m_inPos.
		Vector3 inTopPos = this.inTopPos;
		Vector3 inLeftPos = this.inLeftPos;
		Vector3 inRightPos = this.inRightPos;

		if (!hasHole) {
			// The sum times 0.33 lands close to the outer centroid, and all three inner corners
			// become this single point.
			var center = (outTopPos + outLeftPos + outRightPos) * 0.33f;

			inRightPos = center;
			inLeftPos = center;
			inTopPos = center;
		}



		// Unit edge directions: topLeft points from the left corner to the top, topRight from the
		// right corner to the top, and leftRight from the right corner to the left. The inner set
		// follows the same pattern.
		Vector3 topLeftUnitVector = (outTopPos - outLeftPos).normalized;
		Vector3 topRightUnitVector = (outTopPos - outRightPos).normalized;
		Vector3 leftRightUnitVector = (outLeftPos - outRightPos).normalized;
		
		Vector3 innerTopLeftUnitVector = (inTopPos - inLeftPos).normalized;
		Vector3 innerTopRightUnitVector = (inTopPos - inRightPos).normalized;
		Vector3 innerLeftRightUnitVector = (inLeftPos - inRightPos).normalized;
		
		// These are the interior angles at the top, left and right corners, in that order. Each is
		// the angle between the two edge directions leaving that corner; an equilateral triangle
		// gives π/3 for all three.
		float topLeftAngle = Mathf.Acos (Vector3.Dot (topLeftUnitVector, topRightUnitVector));
		float topRightAngle = Mathf.Acos (Vector3.Dot (topLeftUnitVector, -leftRightUnitVector));
		float leftRightAngle = Mathf.Acos (Vector3.Dot (topRightUnitVector, leftRightUnitVector));
		
		float innerTopLeftAngle = Mathf.Acos (Vector3.Dot (innerTopLeftUnitVector, innerTopRightUnitVector));
		float innerTopRightAngle = Mathf.Acos (Vector3.Dot (innerTopLeftUnitVector, -innerLeftRightUnitVector));
		float innerLeftRightAngle = Mathf.Acos (Vector3.Dot (innerTopRightUnitVector, innerLeftRightUnitVector));
		
		// d = r / tan(θ/2) is the distance from a corner to where a circle of radius r touches
		// both adjacent edges. Equilateral example: θ = π/3 and r = 0.1 give d = 0.1 / tan(π/6) ≈
		// 0.173. The three values belong to the top, left and right corners.
		float dtopLeftCornerRadius = outTopCornerRadius / Mathf.Tan (topLeftAngle * 0.5f);
		float dtopRightCornerRadius = outLeftCornerRadius / Mathf.Tan (topRightAngle * 0.5f);
		float dRightLeftCornerRadius = outRightCornerRadius / Mathf.Tan (leftRightAngle * 0.5f);
		
		float dInnerTopCornerRadius = inTopCornerRadius / Mathf.Tan (innerTopLeftAngle * 0.5f);
		float dInnerLeftCornerRadius = inLeftCornerRadius / Mathf.Tan (innerTopRightAngle * 0.5f);
		float dInnerRightCornerRadius = inRightCornerRadius / Mathf.Tan (innerLeftRightAngle * 0.5f);
		
		// Tangent points where each straight edge meets an arc, each lying d along an edge away
		// from its corner. outTopStartPos is on the top-left edge, outTopEndPos on the top-right
		// edge, and outLeftStartPos and outRightEndPos on the bottom edge.
		Vector3 outTopStartPos = outTopPos - topLeftUnitVector * dtopLeftCornerRadius;
		Vector3 inTopStartPos = inTopPos - innerTopLeftUnitVector * dInnerTopCornerRadius;
		
		Vector3 outLeftEndPos = outLeftPos + topLeftUnitVector * dtopRightCornerRadius;
		Vector3 inLeftEndPos = inLeftPos + innerTopLeftUnitVector * dInnerLeftCornerRadius;
		
		Vector3 outTopEndPos = outTopPos - topRightUnitVector * dtopLeftCornerRadius;
		Vector3 inTopEndPos = inTopPos - innerTopRightUnitVector * dInnerTopCornerRadius;
		
		Vector3 outRightStartPos = outRightPos + topRightUnitVector * dRightLeftCornerRadius;
		Vector3 inRightEndPos = inRightPos + innerTopRightUnitVector * dInnerRightCornerRadius;
		
		Vector3 outLeftStartPos = outLeftPos - leftRightUnitVector * dtopRightCornerRadius;
		Vector3 inLeftStartPos = inLeftPos - innerLeftRightUnitVector * dInnerLeftCornerRadius;
		
		Vector3 outRightEndPos = outRightPos + leftRightUnitVector * dRightLeftCornerRadius;
		Vector3 inRightStartPos = inRightPos + innerLeftRightUnitVector * dInnerRightCornerRadius;
		
		// Each arc centre lies on the corner's inward bisector at distance sqrt(r² + d²), which
		// equals r / sin(θ/2); r = 0.1 and θ = π/3 put it 0.2 from the corner. The bisector is the
		// normalised sum of the two edge directions. It is negated at the top, where both
		// directions point into the corner.
		Vector3 outTopCornerCenter = outTopPos + -(topRightUnitVector + topLeftUnitVector).normalized * 
						Mathf.Sqrt (outTopCornerRadius * outTopCornerRadius + dtopLeftCornerRadius * dtopLeftCornerRadius);
		
		Vector3 outLeftCornerCenter = outLeftPos + (topLeftUnitVector - leftRightUnitVector).normalized * 
						Mathf.Sqrt (outLeftCornerRadius * outLeftCornerRadius + dtopRightCornerRadius * dtopRightCornerRadius);
		
		Vector3 outRightCornerCenter = outRightPos + (topRightUnitVector + leftRightUnitVector).normalized * 
						Mathf.Sqrt (outRightCornerRadius * outRightCornerRadius + dRightLeftCornerRadius * dRightLeftCornerRadius);
		
		Vector3 inTopCornerCenter = inTopPos + -(innerTopRightUnitVector + innerTopLeftUnitVector).normalized * 
						Mathf.Sqrt (inTopCornerRadius * inTopCornerRadius + dInnerTopCornerRadius * dInnerTopCornerRadius);
		
		Vector3 inLeftCornerCenter = inLeftPos + (innerTopLeftUnitVector - innerLeftRightUnitVector).normalized * 
						Mathf.Sqrt (inLeftCornerRadius * inLeftCornerRadius + dInnerLeftCornerRadius * dInnerLeftCornerRadius);
		
		Vector3 inRightCornerCenter = inRightPos + (innerTopRightUnitVector + innerLeftRightUnitVector).normalized * 
						Mathf.Sqrt (inRightCornerRadius * inRightCornerRadius + dInnerRightCornerRadius * dInnerRightCornerRadius);
		
		// Reallocates only when numSegmentsPerCorner has changed the required counts since the
		// last build; otherwise the same arrays are overwritten.
		int numVertices = GetNumVertices ();
		if (m_previusNumberOfVertices != numVertices) {
			m_vertices = new Vector3[numVertices];
			m_normals = new Vector3[numVertices];
			m_previusNumberOfVertices = numVertices;
		}

		int numTriangles = GetNumTriangles ();
		if (m_previusNumberOfTriangles != numTriangles) {
			m_triangles = new int[numTriangles * 6];
			m_previusNumberOfTriangles = numTriangles;
		}

		// Shared write cursors. Each Generate call starts at these positions and advances them, so
		// the calls must stay in this order to fill the buffers contiguously.
		int vertexIndex = 0;
		int triangleIndex = 0;

		// Zero means no trimming: GenerateLine keeps full edges and GenerateCorner sweeps whole
		// arcs.
		float alpha = 0.0f;

		// Goes round the ring: top-left edge, top corner, top-right edge, right corner, bottom
		// edge, left corner. The in/out argument order differs between the edge calls, which
		// changes the order the vertices are written and so the winding of that quad.
		GenerateLine (m_vertices, m_normals, m_triangles, ref vertexIndex,  ref triangleIndex,
		              inTopStartPos, outTopStartPos, inLeftEndPos, outLeftEndPos, alpha);
		
		// Radius index 0 is the top corner, 2 the right and 1 the left, matching the property
		// layout.
		GenerateCorner (m_vertices, m_normals, m_triangles, ref vertexIndex, ref triangleIndex,
		                m_outCornerRadius[0], m_inCornerRadius[0], outTopCornerCenter, inTopCornerCenter, 
		                outTopStartPos, inTopStartPos, outTopEndPos, inTopEndPos, alpha);
		
		GenerateLine (m_vertices, m_normals, m_triangles, ref vertexIndex, ref triangleIndex,
		              outTopEndPos, inTopEndPos, outRightStartPos, inRightEndPos, alpha);
		
		GenerateCorner (m_vertices, m_normals, m_triangles, ref vertexIndex, ref triangleIndex,
		                m_outCornerRadius[2], m_inCornerRadius[2], outRightCornerCenter, inRightCornerCenter,
		                outRightStartPos, inRightEndPos, outRightEndPos, inRightStartPos, alpha);
		
		GenerateLine (m_vertices, m_normals, m_triangles, ref vertexIndex, ref triangleIndex,
		              inLeftStartPos, outLeftStartPos, inRightStartPos, outRightEndPos, alpha);

		GenerateCorner (m_vertices, m_normals, m_triangles, ref vertexIndex, ref triangleIndex,
		                m_outCornerRadius[1], m_inCornerRadius[1], outLeftCornerCenter, inLeftCornerCenter,
		                outLeftStartPos, inLeftStartPos, outLeftEndPos, inLeftEndPos, alpha);
				
		// Unity rejects a vertex array smaller than the indices the mesh's current triangles
		// reference. The old indices are therefore cleared first when the vertex count shrinks.
		if (m_mesh.vertexCount > m_vertices.Length)
			m_mesh.triangles = new int[0];
		m_mesh.vertices = m_vertices;
		m_mesh.normals = m_normals;
		m_mesh.triangles = m_triangles;
		
		// Bounds are refreshed on every rebuild; normals are not recalculated here.
		m_mesh.RecalculateBounds ();
	}

	/// <summary>
	/// Returns the negated fraction of an element covered by elementSpace, and subtracts the
	/// element's length so later calls use up what remains. Example: space 0.3 over length 1
	/// returns -0.3 and leaves -0.7; a negative direction returns -0.7 instead. A negative result
	/// selects the trim-from-start branch in GenerateLine and GenerateCorner.
	/// </summary>
	float GetElementAlpha(ref float elementSpace, float elementLenght, float direction)
	{
		float alpha = Mathf.Clamp01(elementSpace / elementLenght);
		elementSpace = elementSpace - elementLenght;

		if (direction < 0)
		{
			alpha = 1 - alpha;
		}
		return -alpha;
	}

	/// <summary>
	/// Writes one quad and advances vertexIndex by 4 and triangleIndex by 6. The vertex order is
	/// startPointIn, startPointOut, endPointIn, endPointOut. Negative alpha moves the start toward
	/// the end by |alpha|, positive alpha moves the end toward the start; alpha -0.25 keeps the
	/// last three quarters of the edge.
	/// </summary>
	void GenerateLine (Vector3[] vertices, Vector3[] normals, int[] triangles, ref int vertexIndex, ref int triangleIndex,
	                   Vector3 startPointOut, Vector3 startPointIn, Vector3 endPointOut, Vector3 endPointIn, float alpha)
	{
		var firstVertexIndex = vertexIndex;
		if (alpha < 0.0f)
		{
			alpha = -alpha;
			startPointOut = Vector3.Lerp(startPointOut, endPointOut, alpha);
			startPointIn = Vector3.Lerp(startPointIn, endPointIn, alpha);
		}
		else if (alpha > 0.0f)
		{
			endPointOut = Vector3.Lerp(endPointOut, startPointOut, alpha);
			endPointIn = Vector3.Lerp(endPointIn, startPointIn, alpha);
		}
		
		vertices[vertexIndex] = startPointIn;
		normals[vertexIndex++] = Vector3.back;
		
		vertices[vertexIndex] = startPointOut;
		normals[vertexIndex++] = Vector3.back;
		
		vertices[vertexIndex] = endPointIn;
		normals[vertexIndex++] = Vector3.back;

		vertices[vertexIndex] = endPointOut;
		normals[vertexIndex++] = Vector3.back;
		
		// Triangles (0,1,2) and (3,2,1) share the 1–2 diagonal and wind the same way.
		triangles[triangleIndex + 0] = firstVertexIndex + 0;
		triangles[triangleIndex + 1] = firstVertexIndex + 1;
		triangles[triangleIndex + 2] = firstVertexIndex + 2;
		
		triangles[triangleIndex + 3] = firstVertexIndex + 3;
		triangles[triangleIndex + 4] = firstVertexIndex + 2;
		triangles[triangleIndex + 5] = firstVertexIndex + 1;
		
		triangleIndex += 6;
	}
	
	/// <summary>
	/// Fills the band between an inner and an outer arc with a strip of numSegmentsPerCorner quads:
	/// 2 + 2N vertices and 6N indices. Angles are measured from +Y toward +X, so angle a maps to
	/// centre + r·(sin a, cos a).
	/// </summary>
	void GenerateCorner (Vector3[] vertices, Vector3[] normals, int[] triangles, ref int vertexIndex, ref int triangleIndex,
	                     float outRadius, float inRadius, Vector3 outCornerCenter, Vector3 inCornerCenter,
	                     Vector3 startOutPosition, Vector3 startInPosition,
	                     Vector3 endOutPosition, Vector3 endInPosition, float alpha)
	{
		float outAngularLength;
		float startOutAngle = 0.0f;
		float angle = 0.0f;
		
		// acos against up gives an angle in [0, π]. For x < 0 it is mirrored to 2π minus itself,
		// covering the full circle. Example: direction (-1, 0) gives π/2, then 3π/2, which maps
		// back to (-r, 0).
		Vector3 ouStartUnitVector = startOutPosition - outCornerCenter;
		// When the start point coincides with the centre, as with a zero radius, the angle and arc
		// length stay 0. Every vertex on that side then lands on the centre, which is the sharp
		// corner.
		if (ouStartUnitVector.sqrMagnitude >= 1e-8f) {
			ouStartUnitVector.Normalize ();
			startOutAngle = Mathf.Acos (Vector3.Dot (ouStartUnitVector, Vector3.up));
			
			if (ouStartUnitVector.x < 0)
				startOutAngle = Mathf.PI * 2 - startOutAngle;
			
			// Half the chord divided by r is the sine of half the arc, so the arc is
			// 2·asin(chord/(2r)). Equilateral with r = 0.1: chord ≈ 0.173, asin(0.866) = π/3, so
			// the arc is 2π/3.
			angle = ((startOutPosition - endOutPosition).magnitude * 0.5f) / outRadius;
			outAngularLength = Mathf.Asin (angle) * 2;
		} else {
			outAngularLength = angle;
		}
		
		float inAngularLength;
		float startInAngle = 0.0f;
		float iangle = 0.0f;
		Vector3 inStartUnitVector = startInPosition - inCornerCenter;
		if (inStartUnitVector.sqrMagnitude >= 1e-8f) {
			inStartUnitVector.Normalize ();
			startInAngle = Mathf.Acos (Vector3.Dot (inStartUnitVector, Vector3.up));
			
			if (inStartUnitVector.x < 0)
				startInAngle = Mathf.PI * 2 - startInAngle;
			
			iangle = ((startInPosition - endInPosition).magnitude * 0.5f) / inRadius;
			
			inAngularLength = Mathf.Asin (iangle) * 2;
		} else {
			inAngularLength = iangle;
		}

		float a1, a2;
		// Negative alpha shortens the sweep to (1 - |alpha|) of the arc and shifts the start angle
		// by π/2 minus that shortened length. Otherwise the sweep is scaled by (1 - alpha) from
		// the computed start. UpdateVertices passes 0, so the full arc is swept in N equal steps.
		if (alpha < 0.0f)
		{
			alpha = -alpha;
			float roMod = outAngularLength * (1.0f - alpha);
			a1 = roMod / numSegmentsPerCorner;
			startOutAngle += Mathf.PI * 0.5f - roMod;
			
			float riMod = inAngularLength * (1.0f - alpha);
			a2 = riMod / numSegmentsPerCorner;
			startInAngle += Mathf.PI * 0.5f - riMod;
		}
		else
		{
			a1 = outAngularLength * (1.0f - alpha) / numSegmentsPerCorner;
			a2 = inAngularLength * (1.0f - alpha) / numSegmentsPerCorner;
		}

		// firstIndex moves along the strip two vertices at a time.
		int firstIndex = vertexIndex;

		Vector3 pOut = new Vector3 (outRadius  * Mathf.Sin (startOutAngle),  outRadius  * Mathf.Cos (startOutAngle), 0) + outCornerCenter;
		Vector3 pIn = new Vector3  (inRadius * Mathf.Sin (startInAngle), inRadius * Mathf.Cos (startInAngle), 0) + inCornerCenter;
		
		vertices[vertexIndex] = pIn;
		normals[vertexIndex++] = Vector3.back;
		
		vertices[vertexIndex] = pOut;
		normals[vertexIndex++] = Vector3.back;
		
		
		
		// Each step adds an in/out pair and two triangles, (f, f+1, f+2) and (f+2, f+1, f+3),
		// joining it to the previous pair. N = 0 writes only the first pair and no triangles.
		for (int j = 0; j < numSegmentsPerCorner; j++) {
			startOutAngle += a1;
			startInAngle += a2;
			
			pOut = new Vector3 (outRadius  * Mathf.Sin (startOutAngle),  outRadius  * Mathf.Cos (startOutAngle), 0) + outCornerCenter;
			pIn = new Vector3  (inRadius * Mathf.Sin (startInAngle), inRadius * Mathf.Cos (startInAngle), 0) + inCornerCenter;
			
			vertices[vertexIndex] = pIn;
			normals[vertexIndex++] = Vector3.back;
			
			vertices[vertexIndex] = pOut;
			normals[vertexIndex++] = Vector3.back;
			
			triangles[triangleIndex + 0] = firstIndex + 0;
			triangles[triangleIndex + 1] = firstIndex + 1;
			triangles[triangleIndex + 2] = firstIndex + 2;
			
			triangles[triangleIndex + 3] = firstIndex + 2;
			triangles[triangleIndex + 4] = firstIndex + 1;
			triangles[triangleIndex + 5] = firstIndex + 3;
			
			
			firstIndex += 2;
			
			triangleIndex += 6; //3 * 2;
		}

		
	}

	/// <summary>
	/// 3 edge quads × 4 vertices = 12, plus 3 corners × (2N + 2); N = 8 gives 12 + 54 = 66.
	/// </summary>
	int GetNumVertices ()
	{
		int cornerNumVertices = 3 * (numSegmentsPerCorner * 2 + 2);
		int centerNumVertices = 12;
		return centerNumVertices + cornerNumVertices;
	}
	
	/// <summary>
	/// Returns 8 + 8N, which callers multiply by 6 to size the index buffer; N = 8 gives 72, that
	/// is 432 ints. Generation itself writes 18 + 18N indices.
	/// </summary>
	int GetNumTriangles ()
	{
		int cornerNumTriangles = 4 * numSegmentsPerCorner * 2;
		int centerNumTriangles = 4 * 2;
		return centerNumTriangles + cornerNumTriangles;
	}

#region Get/Set
	
	/// <summary>
	/// Indexes m_outPos by the enum value; both are ordered top, left, right.
	/// </summary>
	public Vector3 GetOutCornerPosition (Corner corner)
	{
		return m_outPos [(int)corner];
	}
	
	public void SetOutCornerPosition (Corner corner, Vector3 position)
	{
		m_outPos [(int)corner] = position;
		RequestUpdateVertices ();
	}
	
	/// <summary>
	/// Indexes m_inPos directly by the enum's integer value, while m_inPos is stored left, right,
	/// top.
	/// </summary>
	public Vector3 GetInCornerPosition (Corner corner)
	{
		return m_inPos [(int)corner];
	}
	
	public void SetInCornerPosition (Corner corner, Vector3 position)
	{
		m_inPos [(int)corner] = position;
		RequestUpdateVertices ();
	}
	
#endregion

	
	/// <summary>
	/// Copies radii and corner positions for three corners and leaves hasHole and
	/// numSegmentsPerCorner unchanged. It then rebuilds directly, regardless of
	/// updateVerticesOnPreopertyChange.
	/// </summary>
	public void CopyShapeProperties (RoundedTriangle other)
	{
		for (int i = 0; i < 3; i++) {
			m_outCornerRadius [i] = other.m_outCornerRadius [i];

			m_inCornerRadius [i] = other.m_inCornerRadius [i];

			m_outPos [i] = other.m_outPos [i];

			m_inPos [i] = other.m_inPos [i];
		}

		UpdateVertices ();
	}
	
	/// <summary>
	/// After the base call, the colour is also written to this object's renderer material.
	/// </summary>
	public override void SetColor (Color color)
	{
		base.SetColor (color);

		GetComponent<Renderer>().material.color = color;
	}
	


	#region rounded triangle actions
	/// <summary>
	/// One-shot action: its first Step writes val to the target's space and reports Stopped.
	/// </summary>
	public class SetSpace : Action
	{
		public RoundedQuad target;
		public float val;

		public SetSpace (RoundedQuad target, float val)
		{
			this.target = target;
			this.val = val;
		}
		
		protected override ActionStatus Step ()
		{
			target.space = val;
			
			return ActionStatus.Stopped;
		}
	}

	/// <summary>
	/// Animates a RoundedQuad's space; each Step writes the base class's current val to the target.
	/// </summary>
	public class SpaceInterpolation : FloatInterpolation
	{
		public bool		useCurrentValueAsStart = false;

		public RoundedQuad target;

		/// <summary>
		/// Passes the current space to the base and also sets useCurrentValueAsStart, so OnStart
		/// reads it again when the action actually begins.
		/// </summary>
		public SpaceInterpolation (RoundedQuad target, float end, float time, Ease ease)
			: base (target.space , end, time, ease)
		{
			this.target = target;

			useCurrentValueAsStart = true;
		}
										 
		public SpaceInterpolation (RoundedQuad target, float start, float end, float time, Ease ease)
			: base (start, end, time, ease)
		{
			this.target = target;
		}
		
		/// <summary>
		/// Unlike the corner interpolations, this writes nothing to the target; the target changes
		/// only in Step and OnFinish.
		/// </summary>
		protected override void OnStart ()
		{
			if (useCurrentValueAsStart)
			{
				m_start = target.space;
			}
		}

		protected override void OnFinish ()
		{
			base.OnFinish ();

			target.space = val;
		}

		protected override ActionStatus Step ()
		{
			var status = base.Step ();

			target.space = val;
			
			return status;
		}
	}

	/// <summary>
	/// Animates one outer corner through SetOutCornerPosition, so every write makes a rebuild
	/// request.
	/// </summary>
	public class OutCornerPositionInterpolation : Vector3Interpolation
	{
		public RoundedTriangle target;

		public Corner corner;

		public bool	useCurrentValueAsStart = false;

		/// <summary>
		/// Sets useCurrentValueAsStart, so OnStart takes the start from the corner's current
		/// position.
		/// </summary>
		public OutCornerPositionInterpolation (RoundedTriangle target, Corner corner, Vector3 end, float time, Ease style)
			: base (Vector3.zero, end, time, style)
		{
			this.target = target;
			this.corner = corner;

			useCurrentValueAsStart = true;
		}
		
		
		public OutCornerPositionInterpolation (RoundedTriangle target, Corner corner, Vector3 start, Vector3 end, float time, Ease style)
			: base (start, end, time, style)
		{
			this.target = target;
			this.corner = corner;
			
			useCurrentValueAsStart = false;
		}
		

		/// <summary>
		/// Writes the start immediately, so the shape is at the start position as soon as the
		/// action begins, before any Step.
		/// </summary>
		protected override void OnStart ()
		{
			if (useCurrentValueAsStart)
			{
				m_start = target.GetOutCornerPosition (corner);
			}
			
			target.SetOutCornerPosition (corner, m_start);
		}
		
		/// <summary>
		/// Ends exactly on m_end after the base finishes.
		/// </summary>
		protected override void OnFinish ()
		{
			base.OnFinish ();

			target.SetOutCornerPosition (corner, m_end);
		}
		
		protected override ActionStatus Step ()
		{
			var status = base.Step ();

			target.SetOutCornerPosition (corner, val);
			
			return status;
		}

		/// <summary>
		/// The inverse runs from m_end to m_start over the same time with the opposite easing. The
		/// copied flag makes an inverse of a current-value action also read its start from the
		/// target.
		/// </summary>
		public override Action GenerateInverse()
		{
			var inverseEase = Easings.GetOpposite(m_ease);
			var i = new OutCornerPositionInterpolation(target, corner, m_end, m_start, GetTime(), inverseEase);
			i.useCurrentValueAsStart = useCurrentValueAsStart;
			i.CopyAttributes(this);
			return i;
		}
	}

	/// <summary>
	/// Inner-corner counterpart of the outer position action. It writes through
	/// SetInCornerPosition, which indexes m_inPos by the enum value.
	/// </summary>
	public class InCornerPositionInterpolation : Vector3Interpolation
	{
		public RoundedTriangle target;

		public Corner corner;
		
		public bool	useCurrentValueAsStart = false;

		public InCornerPositionInterpolation (RoundedTriangle target, Corner corner, Vector3 end, float time, Ease style)
			: base (Vector3.zero, end, time, style)
		{
			this.target = target;
			this.corner = corner;
			
			useCurrentValueAsStart = true;
		}		
		
		public InCornerPositionInterpolation (RoundedTriangle target, Corner corner, Vector3 start, Vector3 end, float time, Ease style)
			: base (start, end, time, style)
		{
			this.target = target;
			this.corner = corner;

			useCurrentValueAsStart = false;
		}
		
		/// <summary>
		/// Same order as the outer version: an optional read of the current position, then an
		/// immediate write of the start.
		/// </summary>
		protected override void OnStart ()
		{
			if (useCurrentValueAsStart)
			{
				m_start = target.GetInCornerPosition (corner);
			}
			
			target.SetInCornerPosition (corner, m_start);
		}
		
		protected override void OnFinish ()
		{
			base.OnFinish ();
			
			target.SetInCornerPosition (corner, m_end);
		}
		
		protected override ActionStatus Step ()
		{
			var status = base.Step ();
			
			target.SetInCornerPosition (corner, val);
			
			return status;
		}

		public override Action GenerateInverse()
		{
			var inverseEase = Easings.GetOpposite(m_ease);
			var i = new InCornerPositionInterpolation(target, corner, m_end, m_start, GetTime(), inverseEase);
			i.useCurrentValueAsStart = useCurrentValueAsStart;
			i.CopyAttributes(this);
			return i;
		}
	}

	
	/// <summary>
	/// Runs the outer and inner radius interpolations in parallel, offset by insideDelay.
	/// </summary>
	public class CornerRadiusInterpolation : ActionParallelList
	{
		public RoundedTriangle target;
		
		public OutCornerRadiusInterpolation outCornerRadiusInterpolation;
		public InCornerRadiusInterpolation inCornerRadiusInterpolation;
		
		/// <summary>
		/// Arguments come inner before outer, both for the initial radii and for the target radii.
		/// </summary>
		public CornerRadiusInterpolation (RoundedTriangle target,
		                                  float initialInRadius, float initialOutRadius,
		                                  float inRadius, float outRadius, 
		                                  float time,
		                                  float insideDelay,
		                                  Ease style)
		{
			this.target = target;
			
			outCornerRadiusInterpolation = new OutCornerRadiusInterpolation (target, initialOutRadius, outRadius, time, style);
			inCornerRadiusInterpolation = new InCornerRadiusInterpolation (target, initialInRadius, inRadius, time, style);
			
			AddActions (insideDelay);
		}
		
		public CornerRadiusInterpolation (RoundedTriangle target,
		                                  float inRadius, float outRadius, 
		                                  float time,
		                                  float insideDelay,
		                                  Ease style)
		{
			this.target = target;
			
			outCornerRadiusInterpolation = new OutCornerRadiusInterpolation (target, outRadius, time, style);
			inCornerRadiusInterpolation = new InCornerRadiusInterpolation (target, inRadius, time, style);
			
			AddActions (insideDelay);
		}

		/// <summary>
		/// The getter reports only the inner child's flag; the setter writes both so they stay
		/// equal.
		/// </summary>
		public bool useCurrentValueAsStart
		{
			get
			{
				return inCornerRadiusInterpolation.useCurrentValueAsStart;
			}
			set
			{
				outCornerRadiusInterpolation.useCurrentValueAsStart = value;
				inCornerRadiusInterpolation.useCurrentValueAsStart = value;
			}
		}


		/// <summary>
		/// A non-negative insideDelay starts the outer radius at once and delays the inner. A
		/// negative one delays the outer by its magnitude instead: -0.2 starts the inner now and
		/// the outer after 0.2.
		/// </summary>
		void AddActions (float insideDelay)
		{
			if (insideDelay >= 0)
			{
				Add(outCornerRadiusInterpolation);
				AddWithDelay(inCornerRadiusInterpolation, insideDelay);
			}
			else
			{
				var outerDelay = -insideDelay;
				
				AddWithDelay(outCornerRadiusInterpolation, outerDelay);
				Add(inCornerRadiusInterpolation);
			}
		}
	}
	
	
	/// <summary>
	/// Animates all three outer radii together. The start is read from the top radius only, and
	/// every write goes through outCornerRadius, so differing radii become one value when the
	/// action starts.
	/// </summary>
	public class OutCornerRadiusInterpolation : FloatInterpolation
	{
		public RoundedTriangle target;

		public bool	useCurrentValueAsStart = false;

		/// <summary>
		/// Reads the top radius for the base and sets useCurrentValueAsStart, so OnStart reads it
		/// again at the real start.
		/// </summary>
		public OutCornerRadiusInterpolation (RoundedTriangle target, float end, float time, Ease style)
			: base (target.outTopCornerRadius, end, time, style)
		{
			this.target = target;

			useCurrentValueAsStart = true;
		}
		
		public OutCornerRadiusInterpolation (RoundedTriangle target, float start, float end, float time, Ease style)
			: base (start, end, time, style)
		{
			this.target = target;

			useCurrentValueAsStart = false;
		}
		
		protected override void OnStart ()
		{
			if (useCurrentValueAsStart) {
				m_start = target.outTopCornerRadius;
			}
			
			target.outCornerRadius = m_start;
		}
		
		protected override void OnFinish ()
		{					
			base.OnFinish ();

			target.outCornerRadius = m_end;
		}
		
		/// <summary>
		/// Each step sets all three radii and so makes one full rebuild request.
		/// </summary>
		protected override ActionStatus Step ()
		{
			var status = base.Step ();
			target.outCornerRadius = val;
			return status;
		}

		/// <summary>
		/// The inverse swaps start and end and uses the opposite easing over the same time.
		/// </summary>
		public override Action GenerateInverse()
		{
			var inverseEase = Easings.GetOpposite(m_ease);
			var i = new OutCornerRadiusInterpolation(target, m_end, m_start, GetTime(), inverseEase);
			i.useCurrentValueAsStart = useCurrentValueAsStart;
			i.CopyAttributes(this);

			return i;
		}
	}

	/// <summary>
	/// Inner counterpart: the start comes from inTopCornerRadius, and each write sets all three
	/// inner radii through inCornerRadius.
	/// </summary>
	public class InCornerRadiusInterpolation : FloatInterpolation
	{
		public RoundedTriangle target;


		public bool	useCurrentValueAsStart = false;

		public InCornerRadiusInterpolation (RoundedTriangle target, float end, float time, Ease style)
			: base (target.inTopCornerRadius, end, time, style)
		{
			this.target = target;

			useCurrentValueAsStart = true;
		}
		
		public InCornerRadiusInterpolation (RoundedTriangle target, float start, float end, float time, Ease style)
			: base (start, end, time, style)
		{
			this.target = target;

			useCurrentValueAsStart = false;
		}
		
		protected override void OnStart ()
		{
			if (useCurrentValueAsStart) {
				m_start = target.inTopCornerRadius;
			}
						
			target.inCornerRadius = m_start;
		}
		
		protected override void OnFinish ()
		{
			base.OnFinish ();

			target.inCornerRadius = m_end;
		}
		
		protected override ActionStatus Step ()
		{
			var status = base.Step ();

			target.inCornerRadius = val;
			
			return status;
		}

		/// <summary>
		/// Built like the outer inverse, with the useCurrentValueAsStart flag and attributes copied
		/// over.
		/// </summary>
		public override Action GenerateInverse()
		{
			var inverseEase = Easings.GetOpposite(m_ease);
			var i = new InCornerRadiusInterpolation(target, m_end, m_start, GetTime(), inverseEase);
			i.useCurrentValueAsStart = useCurrentValueAsStart;
			i.CopyAttributes(this);
			return i;
		}
	}
	#endregion

}
}
