/*
 * Animates the background from one palette to another. The four corner colours and the vignette
 * weight are pushed as shader globals, and the fill material colour is tweened through the
 * inherited parallel list. The constructor builds every interpolation once, each lasting 0.4 with
 * InOutQuad easing. OnStart fills in their endpoints from paletteA and paletteB on each run,
 * before handing the list to the base class.
 */
using UnityEngine;
using lemon;
using lemon.fader;
using flatHeroes;

public class SwapBackgroundColor : ActionParallelList
{  
    public Palette paletteA, paletteB;
    public bool updateBackgroundCorners = true;

    /// <summary>
    /// These five interpolations are never added to the list. OnStart starts them directly with
    /// Execute, and only for values that differ between the two palettes.
    /// </summary>
    ShaderGlobalColorInterpolation m_interpolateBackgroundTopLeftColor;
    ShaderGlobalColorInterpolation m_interpolateBackgroundTopRightColor;
    ShaderGlobalColorInterpolation m_interpolateBackgroundDownLeftColor;
    ShaderGlobalColorInterpolation m_interpolateBackgroundDownRightColor;
    ShaderGlobalFloatInterpolation m_interpolateBackgroundVignetteWeight;
    ColorMaterialInterpolation m_backgroundInterpolation;

    public SwapBackgroundColor()
    {
        float time = 0.4f;
        var ease = Ease.InOutQuad;
        m_interpolateBackgroundTopLeftColor = new ShaderGlobalColorInterpolation(StyleManager.Get().backgroundColorTopLeftPropertyId, Color.black, Color.black, time, ease);
        m_interpolateBackgroundTopRightColor = new ShaderGlobalColorInterpolation(StyleManager.Get().backgroundColorTopRightPropertyId, Color.black, Color.black, time, ease);
        m_interpolateBackgroundDownLeftColor = new ShaderGlobalColorInterpolation(StyleManager.Get().backgroundColorDownLeftPropertyId, Color.black, Color.black, time, ease);
        m_interpolateBackgroundDownRightColor = new ShaderGlobalColorInterpolation(StyleManager.Get().backgroundColorDownRightPropertyId, Color.black, Color.black, time, ease);
        m_interpolateBackgroundVignetteWeight = new ShaderGlobalFloatInterpolation(StyleManager.Get().backgroundVignetteWeightPropertyId, 0, 0, time, ease);
        // Only the fill material tween joins the list, so it is the one the base run drives.
        // StyleManager and BackgroundFill must already exist when this object is constructed. The
        // black endpoints given here are overwritten in OnStart.
        m_backgroundInterpolation = new ColorMaterialInterpolation(BackgroundFill.Get().GetComponent<Renderer>().material, Color.black, time, ease);
        Add(m_backgroundInterpolation);
    }

    protected override void OnStart()
    {
        if (updateBackgroundCorners)
        {
            // With no paletteA there is no starting corner colour, so the corners and vignette
            // keep their current values and only the fill tween runs.
            if (paletteA != null)
            {
                if (paletteA.backgroundTopLeft != paletteB.backgroundTopLeft)
                {
                    m_interpolateBackgroundTopLeftColor.Set(paletteA.backgroundTopLeft, paletteB.backgroundTopLeft);
                    m_interpolateBackgroundTopLeftColor.Execute();
                }
                if (paletteA.backgroundTopRight != paletteB.backgroundTopRight)
                {
                    m_interpolateBackgroundTopRightColor.Set(paletteA.backgroundTopRight, paletteB.backgroundTopRight);
                    m_interpolateBackgroundTopRightColor.Execute();
                }
                if (paletteA.backgroundDownLeft != paletteB.backgroundDownLeft)
                {
                    m_interpolateBackgroundDownLeftColor.Set(paletteA.backgroundDownLeft, paletteB.backgroundDownLeft);
                    m_interpolateBackgroundDownLeftColor.Execute();
                }
                if (paletteA.backgroundDownRight != paletteB.backgroundDownRight)
                {
                    m_interpolateBackgroundDownRightColor.Set(paletteA.backgroundDownRight, paletteB.backgroundDownRight);
                    m_interpolateBackgroundDownRightColor.Execute();
                }
                if (paletteA.vignetteWeight != paletteB.vignetteWeight)
                {
                    m_interpolateBackgroundVignetteWeight.Set(paletteA.vignetteWeight, paletteB.vignetteWeight);
                    m_interpolateBackgroundVignetteWeight.Execute();
                }
            }
        }
        // Without paletteA the fill starts from the current BackgroundFill colour. paletteB is
        // read unconditionally here and above, so it must be set before the action starts.
        m_backgroundInterpolation.start = paletteA != null ? paletteA.background : BackgroundFill.Get().color;
        m_backgroundInterpolation.end = paletteB.background;
        // Start and end must both be assigned before this call, because it starts the fill tween.
        base.OnStart();
    }
}
