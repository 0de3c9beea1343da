/*
 * Builds a standalone copy of a ScenarioArea's four walls as rounded-quad shapes parented under
 * one object. Awake creates the four Shape children and their contours. One GenerateObject
 * overload then lays them out as a square of a given size through SetSize; the other copies each
 * real wall's transform and colour through Snapshot. SetBaseIndex shifts which source wall colour
 * each replica wall shows, and GenerateSnapshotAction defers Snapshot into an action.
 * m_scenarioArea must be set before SetSize, SetBaseIndex or Snapshot run.
 */
using UnityEngine;
using lemon;
using lemon.flat;

public class ScenarioReplica : LemonObject 
{
	private flatHeroes.ScenarioArea m_scenarioArea;
	private float m_size;

	private Shape[] m_walls;
	/// <summary>
	/// Used by SetSize as the wall's scale along y and as the thickness passed to CalculateWallPos.
	/// </summary>
	private float m_wallThickness = 0.1f;
	/// <summary>
	/// Fixes the length of both arrays and is the modulus in SetBaseIndex.
	/// </summary>
	private const int m_numSides = 4;
	private QuadRoundedCornersContour[] m_quadrilaterals;

	public static ScenarioReplica GenerateObject(float size, flatHeroes.ScenarioArea scenarioArea)
	{
		GameObject go = new GameObject ("scenario replica");
		ScenarioReplica replica = go.AddComponent<ScenarioReplica> ();
		replica.m_scenarioArea = scenarioArea;
		// Awake has already run inside AddComponent, so the wall arrays exist when SetSize uses
		// them.
		replica.SetSize (size);
		return replica;
	}

	public static ScenarioReplica GenerateObject(flatHeroes.ScenarioArea scenarioArea)
	{
		GameObject go = new GameObject ("scenario replica");
		ScenarioReplica replica = go.AddComponent<ScenarioReplica> ();
		replica.m_scenarioArea = scenarioArea;
		replica.Snapshot ();
		return replica;
	}

	protected override void Awake ()
	{
		base.Awake ();
		m_walls = new Shape[m_numSides];
		m_quadrilaterals = new QuadRoundedCornersContour[m_numSides];
		for(int p = 0; p < m_walls.Length; p++)
		{
			QuadRoundedCornersContour quad = new QuadRoundedCornersContour();
			quad.width = 1f;
			quad.height = 1f;
			quad.cornerRadius = 0f;
			// Only the top-left corner is rounded here, with the style's radius.
			quad.cornerTopLeftRadius = flatHeroes.StyleManager.scenarioRoundness;
			quad.numSegmentsPerCorner = 6;
			m_quadrilaterals[p] = quad;
			Shape wall = Shape.GenerateGameObject();
			wall.SetOutContour(quad);
			wall.GetComponent<Renderer>().material.shader = Shader.Find("Transparent/Diffuse");
			m_walls[p] = wall;
			m_walls[p].transform.parent = this.transform;
		}
	}

	public void SetSize(float size)
	{
		flatHeroes.ScenarioArea scenarioArea = m_scenarioArea;
		m_size = size;
		for (int p = 0; p < m_walls.Length; p++)
		{
			// Both width and height are m_size, so the four walls frame a square.
			m_walls[p].transform.position = flatHeroes.ScenarioArea.CalculateWallPos (p, m_size, m_size, m_wallThickness);
			m_walls[p].transform.rotation = Quaternion.identity;
			m_walls[p].transform.localScale = new Vector3(m_size, m_wallThickness, 2f);
			// The rotation was reset just above, so each wall ends at an absolute angle: walls
			// 0..3 get 180, 270, 360 and 450 (same as 90) degrees about z.
			m_walls[p].transform.Rotate (0f, 0f, p*90f+180f);
			m_quadrilaterals[p].cornerDownRightRadius = flatHeroes.StyleManager.scenarioRoundness;
			m_walls[p].color = scenarioArea.GetWall(p).color;
		}
	}

	public void SetBaseIndex(int baseIndex)
	{
		flatHeroes.ScenarioArea scenarioArea = m_scenarioArea;
		for (int p = 0; p < m_walls.Length; p++)
		{
			// With baseIndex 1, replica wall 0 shows source wall 1 and wall 3 shows (3+1)%4 = 0.
			// baseIndex is expected to be non-negative, since C# % keeps the sign of the left
			// operand.
			m_walls[p].GetComponent<Renderer>().material.color = scenarioArea.GetWall ((p+baseIndex)%m_numSides).color;
		}
	}

	public void Snapshot()
	{
		flatHeroes.ScenarioArea scenarioArea = m_scenarioArea;
		m_size = scenarioArea.GetWidth ();
		for (int p = 0; p < m_walls.Length; p++)
		{
			flatHeroes.Wall w = scenarioArea.GetWall (p);
			// The scale copied from the source wall is moved into the contour's width and height
			// and then reset to one. The rounded corner is then built at real size instead of
			// being stretched by non-uniform scale.
			m_walls[p].transform.Copy(w.transform);
			m_quadrilaterals[p].width = m_walls[p].transform.localScale.x;
			m_quadrilaterals[p].height = m_walls[p].transform.localScale.y;
			m_walls[p].transform.localScale = Vector3.one;
			// Rebuilds the mesh from the contour that was just resized.
			m_walls[p].UpdateVertices();
			// Alpha is forced to 1, so the replica is opaque whatever the source wall's alpha.
			m_walls[p].GetComponent<Renderer>().material.color = new Color(w.color.r, w.color.g, w.color.b, 1f);
		}
	}

	public Action GenerateSnapshotAction()
	{
		// The snapshot is taken when the action executes, not when it is created.
		return new DelegateAction (Snapshot);
	}

	public GameObject GetWall(int index)
	{
		return m_walls [index].gameObject;
	}

	public override void ActivateRenderer (bool active)
	{
		base.ActivateRenderer (active);
		for (int p = 0; p < m_walls.Length; p++)
		{
			// The base call covers this object's own renderer; each wall is a separate child with
			// its own renderer.
			m_walls[p].GetComponent<Renderer>().enabled = active;
		}
	}
}
