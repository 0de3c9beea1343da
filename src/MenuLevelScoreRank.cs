/*
 * Shows a rank marker beside a menu option, either one large diamond or three small ones. Filled
 * or hollow diamonds depend on the rank, and the show and hide animations work as in
 * MenuLevelCompleteRank: a slide from 0.5 below combined with an alpha fade. Init builds the
 * diamonds and the animations and leaves the marker hidden below. OnAttachToOption then aims the
 * animations at the option.
 */
using UnityEngine;

public class MenuLevelScoreRank : MenuMiniRank
{
    private lemon.flat.RoundedQuad[]    m_quads;

    private lemon.PositionInterpolation 	m_moveIn;
    private lemon.PositionInterpolation 	m_moveOut;

    private Vector3                         m_movementOffset = Vector3.down * 0.5f;
  
	/// <summary>
	/// Rank 4 produces one large diamond; any other rank produces three small ones.
	/// </summary>
	public static MenuLevelScoreRank GenerateObject(int scoreRank)
	{
		GameObject              levelCompleteObject = new GameObject("MenuLevelCompleteRank");
		MenuLevelScoreRank      levelCompleteRank = levelCompleteObject.AddComponent<MenuLevelScoreRank>();
		
		levelCompleteRank.Init(scoreRank);
		return levelCompleteRank;
	}

	private void Init(int scoreRank)
	{
        // Replaces the base default x of 0.1 with 0, keeping the 0.25 height.
        m_baseOffset = new Vector3(0.0f, 0.25f, 0.0f);

        if(scoreRank == 4)
        {
            m_quads = new lemon.flat.RoundedQuad[1];

            var quad = lemon.flat.RoundedQuad.GenerateGameObject();
            quad.numSegmentsPerCorner = 2;
            quad.outWidth = 1;
            quad.outHeight = 1;
            quad.inWidth = 0;
            quad.inHeight = 0;

            quad.Init();
            quad.transform.parent = transform;
            quad.transform.localPosition = Vector3.zero;
            quad.transform.localScale = Vector3.one * 0.18f;
            // Rotating the up axis to (1, 1) turns the square 45° into a diamond.
            quad.transform.localRotation = Quaternion.LookRotation(Vector3.forward, new Vector3(1, 1));
            quad.GetComponent<Renderer>().material.shader = lemon.ShaderUtils.transparentDiffuse;
            quad.name = "levelRankQuad";

            m_quads[0] = quad;
        }
        else
        {
            // Left, top and right slots, which become (−0.06, 0), (0, 0.06) and (0.06, 0) once
            // scaled by 0.06.
            float[,] positions = new float[,] {{-1, 0}, {0, 1}, {1, 0}};
            m_quads = new lemon.flat.RoundedQuad[3];
            for(int i = 0; i < m_quads.Length; i++)
            {
                var quad = lemon.flat.RoundedQuad.GenerateGameObject();
                quad.numSegmentsPerCorner = 2;
                quad.outWidth = 1;
                quad.outHeight = 1;
                
                // Slots at or above the rank get a 0.8 inner size; rank 2 fills slots 0 and 1 and
                // leaves slot 2 hollow. Rank 0 or below makes all three hollow, and rank 3 or
                // above 4 fills all three.
                if(i >= scoreRank)
                {
                    quad.inWidth = 0.8f;
                    quad.inHeight = 0.8f;
                }
                else
                {
                    quad.inWidth = 0;
                    quad.inHeight = 0;
                }

                quad.Init();
                quad.transform.parent = transform;
                quad.transform.localPosition = new Vector3(positions[i, 0], positions[i, 1], 0) * 0.06f;
                quad.transform.localScale = Vector3.one * 0.07f;
                quad.transform.localRotation = Quaternion.LookRotation(Vector3.forward, new Vector3(1, 1));
                quad.GetComponent<Renderer>().material.shader = lemon.ShaderUtils.transparentDiffuse;
                quad.name = "levelRankQuad";

                m_quads[i] = quad;
            }
        }
        
        m_show.Clear();
        m_hide.Clear();

        // The zero target is replaced in OnAttachToOption; starting from the current value lets an
        // interrupted hide reverse smoothly.
        m_moveIn = new lemon.PositionInterpolation(transform, Vector3.zero, 0.2f, lemon.Ease.OutBackLight);
        m_moveIn.useLocalValues = true;
        m_moveIn.useCurrentValueAsStart = true;
        m_show.Add(m_moveIn);

        m_moveOut = new lemon.PositionInterpolation(transform, m_movementOffset, 0.1f, lemon.Ease.InCirc);
        m_moveOut.useLocalValues = true;
        m_moveOut.useCurrentValueAsStart = true;
        m_hide.Add(m_moveOut);

        const float t = 0.2f;
        const lemon.Ease easingIn = lemon.Ease.OutBack;
        
        const float t2 = 0.1f;
        const lemon.Ease easingOut = lemon.Ease.InCirc;

        var inAlpha = new lemon.LemonObject.ColorAlphaObjectInterpolation(this, 1.0f, t, easingIn);
        inAlpha.useCurrentValueAsStart = true;
        m_show.Add(inAlpha);

        var outAlpha = new lemon.LemonObject.ColorAlphaObjectInterpolation(this, 0.0f, t2, easingOut);
        outAlpha.useCurrentValueAsStart = true;
        m_hide.Add(outAlpha);

        // Starts below and transparent, the same state a hide ends in.
        transform.localPosition = m_movementOffset;
        Color baseColor = flatHeroes.StyleManager.Get().GetSpecialColor();
        this.color = new Color(baseColor.r, baseColor.g, baseColor.b, 0.0f);
	}

    protected override void OnAttachToOption(Transform option, Vector3 offset)
    {
        transform.parent = option;
        transform.localPosition = m_baseOffset + offset + m_movementOffset;
        // Rest point is base offset plus the text offset, and the hidden point is 0.5 below that.
        m_moveIn.Set(m_baseOffset + offset);
        m_moveOut.Set(m_baseOffset + offset + m_movementOffset);
    }

    public override void SetColor(Color color)
    {
        base.SetColor(color);

        // Every diamond gets the same colour, alpha included.
        for(int i = 0; i < m_quads.Length; i++)
            m_quads[i].color = color;
    }
}
