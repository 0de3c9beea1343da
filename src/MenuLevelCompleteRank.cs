/*
 * Shows a single square marker beside a menu option. It slides up and fades in on show, and slides
 * down and fades out on hide. Init replaces the base show and hide lists with position and alpha
 * interpolations and leaves the marker 0.5 below its rest point, fully transparent.
 * OnAttachToOption must run after Init, because it reparents the marker and aims both movement
 * interpolations at the option's local coordinates.
 */
using UnityEngine;

public class MenuLevelCompleteRank : MenuMiniRank
{
    private lemon.flat.RoundedQuad 	        m_quad;

    private lemon.PositionInterpolation 	m_moveIn;
    private lemon.PositionInterpolation 	m_moveOut;

    /// <summary>
    /// Distance the marker sits below its rest point while hidden.
    /// </summary>
    private Vector3                         m_movementOffset = Vector3.down * 0.5f;
  
	public static MenuLevelCompleteRank GenerateObject()
	{
		GameObject         levelCompleteObject = new GameObject("MenuLevelCompleteRank");
		MenuLevelCompleteRank  levelCompleteRank = levelCompleteObject.AddComponent<MenuLevelCompleteRank>();
		
		levelCompleteRank.Init();
		return levelCompleteRank;
	}

	private void Init()
	{
        m_quad = lemon.flat.RoundedQuad.GenerateGameObject();
        m_quad.numSegmentsPerCorner = 2;
        m_quad.outWidth = 1;
        // Inner size 0, unlike the 0.8 that MenuLevelScoreRank gives unearned ranks.
        m_quad.inWidth = 0;

        m_quad.outHeight = 1;
        m_quad.inHeight = 0;

        m_quad.Init();
        m_quad.transform.parent = transform;
        lemon.TransformExtensionMethods.ResetLocal(m_quad.transform);
        m_quad.transform.localScale = Vector3.one * 0.1f;
        m_quad.GetComponent<Renderer>().material.shader = lemon.ShaderUtils.transparentDiffuse;
        m_quad.name = "levelCompleteQuad";

        // Clears the base lists so that only the movement and fade below run on show and hide.
        m_show.Clear();
        m_hide.Clear();

        // The zero target is a placeholder until OnAttachToOption sets the real one; starting from
        // the current value lets a show that interrupts a hide continue from mid-way.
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

        // Starts in the same place and transparency where a hide ends, so the first show animates
        // in.
        transform.localPosition = m_movementOffset;
        Color baseColor = flatHeroes.StyleManager.Get().GetSpecialColor();
        this.color = new Color(baseColor.r, baseColor.g, baseColor.b, 0.0f);
	}

    /// <summary>
    /// With base (0.1, 0.25, 0) and offset (0.5, 0, 0), the marker rests at (0.6, 0.25, 0) and
    /// starts and hides at (0.6, −0.25, 0).
    /// </summary>
    protected override void OnAttachToOption(Transform option, Vector3 offset)
    {
        transform.parent = option;
        transform.localPosition = m_baseOffset + offset + m_movementOffset;
        m_moveIn.Set(m_baseOffset + offset);
        m_moveOut.Set(m_baseOffset + offset + m_movementOffset);
    }

    public override void SetColor(Color color)
    {
        base.SetColor(color);

        // The quad takes the full colour, alpha included, so it fades along with the alpha
        // interpolations.
        m_quad.color = color;
    }
}
