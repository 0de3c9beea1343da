/*
 * Draws a rectangular border from four thin quads and animates them growing out one side at a
 * time. Init loads the "PivotedQuad" prefab and either makes four sides or reparents the existing
 * ones. GenerateActionsBase then creates empty show and hide lists, which GenerateActions fills,
 * so the two must run in that order. The show list opens with a reset group that returns every
 * side to its corner, its angle and zero length, and then each side scales out to full length.
 * UnShow plays the show list rewound, and SetColor tints all four side materials.
 */
using UnityEngine;

public class SquareLines : lemon.LemonObject
{
	public float thickness = 0.09f;
	public float sideLengthVertical = 1f;
	public float sideLengthHorizontal = 1f;

	private GameObject m_quadPrefab;
	private GameObject[] m_sides;
	private Renderer[] m_sideRenderers;

	public float generateTime = 0.3f;
	public float exitTime = 0.4f;

	public float reflectTime = 0.3f;
	lemon.ActionList m_showLines;
	lemon.ActionParallelList m_reset;
	lemon.RewindAction m_unshow;

	lemon.ActionList m_hideLines;

	/// <summary>
	/// Exposes the same reset group that opens the show list, so callers can add their own steps to
	/// it.
	/// </summary>
	public lemon.ActionParallelList reset { get { return m_reset; } }

	public GameObject[] sides { get { return m_sides; } }
	public Renderer[] sideRenderers { get { return m_sideRenderers; } }

	public SquareLines()
	{
	}

	public static SquareLines GenerateGameObject()
	{
		GameObject newGameObject = new GameObject();
		SquareLines sLines = newGameObject.AddComponent<SquareLines>();
		sLines.Init();
		Object.Destroy(newGameObject.GetComponent<Collider>());
		return sLines;
	}

	public void Init()
	{
		m_quadPrefab = Resources.Load("PivotedQuad", typeof(GameObject)) as GameObject;
		// On a later Init the existing sides are reused and only reparented, so repeated calls
		// don't duplicate the quads.
		if(m_sides == null)
		{
			m_sides = new GameObject[4];
			m_sideRenderers = new Renderer[4];
			for(int i = 0; i < 4; ++i)
			{
				m_sides[i] = Object.Instantiate(m_quadPrefab);
				m_sides[i].transform.parent = transform;
				m_sideRenderers[i] = m_sides[i].GetComponentInChildren<Renderer>();
			}
		}
		else
		{
			for(int i = 0; i < 4; ++i)
			{
				m_sides[i].transform.parent = transform;
				m_sideRenderers[i] = m_sides[i].GetComponentInChildren<Renderer>();
			}
		}

		GenerateActionsBase();
		GenerateActions();
	}

	public void GenerateActionsBase()
	{
		//show
		m_showLines = new lemon.ActionList();
		m_showLines.name = "showSquareBorder";

		m_unshow = new lemon.RewindAction(m_showLines, -0.1f);
		m_unshow.name = "unshowSquareBorder";
		//end show

		//hide
		m_hideLines = new lemon.ActionList();
		m_hideLines.name = "hideSquareBorder";
		//end hide
	}

	public void GenerateActions()
	{
		// Each full side length includes the thickness: with the defaults, 1 + 0.09 = 1.09.
		float verticalBorderSideLength = sideLengthVertical + thickness;
		float horizontalBorderSideLength = sideLengthHorizontal + thickness;

		Vector3 lineScale = new Vector3(thickness, 0f, 1f);

		Vector3 verticalSideScale = new Vector3(thickness, verticalBorderSideLength, 1f);
		Vector3 horizontalSideScale = new Vector3(thickness, horizontalBorderSideLength, 1f);

		// Each side gets a quarter of generateTime: 0.3 * 0.25 = 0.075 s at the defaults.
		float ssGenerateTime = generateTime * 0.25f;

		lemon.ActionParallelList reset = new lemon.ActionParallelList();
		m_reset = reset;
		// Every call appends to m_showLines, so GenerateActions must follow a fresh
		// GenerateActionsBase.
		m_showLines.Add(reset);
		reset.Add(new lemon.SetRotationAction(transform, Quaternion.identity, true));

		// With unit sides and 0.09 thickness, both long offsets are 0.545 and both short ones 0.5.
		// That puts side 0 at (-0.545, -0.5), side 1 at (-0.5, 0.545), side 2 at (0.545, 0.5) and
		// side 3 at (0.5, -0.545).
		float xOffset = (sideLengthHorizontal + thickness) * 0.5f;
		float yOffset = (sideLengthVertical + thickness) * 0.5f;

		float xShort = sideLengthVertical * 0.5f;
		float yShort = sideLengthHorizontal * 0.5f;
		
		float zOffset = -0.02f;

		reset.Add(new lemon.SetPositionAction(m_sides[0].gameObject.transform, new Vector3(-xOffset,-xShort,zOffset), true));
		reset.Add(new lemon.SetPositionAction(m_sides[1].gameObject.transform, new Vector3(-yShort,yOffset,zOffset), true));
		reset.Add(new lemon.SetPositionAction(m_sides[2].gameObject.transform, new Vector3(xOffset,xShort,zOffset), true));
		reset.Add(new lemon.SetPositionAction(m_sides[3].gameObject.transform, new Vector3(yShort,-yOffset,zOffset), true));

		// Sides 1 to 3 are turned -90, 180 and -270 degrees about Z; side 0 keeps the identity
		// rotation that the loop below gives it.
		reset.Add(new lemon.SetRotationAction(m_sides[1].gameObject.transform, new Vector3(0f,0f,-90), true));
		reset.Add(new lemon.SetRotationAction(m_sides[2].gameObject.transform, new Vector3(0f,0f,180), true));
		reset.Add(new lemon.SetRotationAction(m_sides[3].gameObject.transform, new Vector3(0f,0f,-270), true));

		m_showLines.Add(new lemon.ActivateRenderer(gameObject, true, true));

		for(int i = 0; i < m_sides.Length; ++i)
		{
			GameObject ss = m_sides[i];

			reset.Add(new lemon.SetScaleAction(ss.gameObject.transform, lineScale));

			// The transforms are also set directly, not only through reset, so the sides are
			// already collapsed before the show first runs.
			ss.transform.localRotation = Quaternion.identity;
			ss.transform.localPosition = Vector3.zero;
			ss.transform.localScale = lineScale;

			Vector3 end = verticalSideScale;
			// Sides 1 and 3 are turned to run horizontally, so they take the horizontal length.
			if(i == 1 || i == 3)
				end = horizontalSideScale;

			lemon.ScaleInterpolation ssAction = new lemon.ScaleInterpolation(ss.transform, end, ssGenerateTime, lemon.Ease.InSin);

			m_showLines.Add(ssAction);
		}

		lemon.ActionParallelList hideReset = new lemon.ActionParallelList();
		hideReset.Add(new lemon.ActivateRenderer(gameObject, false, true));
		m_hideLines.Add(new lemon.ActivateRenderer(gameObject, false, true));

		for(int i = 0; i < m_sides.Length; ++i)
		{
			hideReset.Add(new lemon.SetScaleAction(m_sides[i].transform, Vector3.right));
		}
	}

	public override lemon.Action Show()
	{
		return m_showLines;
	}

	public override lemon.Action ShowInmediate()
	{	
		lemon.ActionParallelList sBorderTemp = new lemon.ActionParallelList();
		sBorderTemp.Add(m_reset);
		
		// The length here is built from 1 rather than from the side-length fields; with the
		// defaults it is 1.09, the same as Show's end scale.
		float borderSideLength = 1f + thickness;
		Vector3 max = new Vector3(thickness, borderSideLength, 1f);
		foreach(GameObject ss in m_sides)
		{
			sBorderTemp.Add(new lemon.SetScaleAction(ss.transform,max)); 
		}
		
		return sBorderTemp;
	}

	public lemon.Action UnShow()
	{
		// Rewinds m_showLines; the same RewindAction instance is returned on every call.
		return m_unshow;
	}

	public override lemon.Action Hide()
	{
		return m_hideLines;
	}

	public override void SetColor(Color color)
	{
		base.SetColor(color);

		foreach(Renderer sideRenderer in m_sideRenderers)
		{
			// Renderer.material gives each side its own material instance, so the tint reaches
			// only this border's quads.
			sideRenderer.material.color = color;
		}
	}
}
