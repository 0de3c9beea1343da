/*
 * Scales this object's transform from a start size to an expanded size while fading its material
 * from the style's special colour to transparent, with both effects running in parallel. Init must
 * run first: it builds the two interpolations once and groups them into one shared parallel
 * action. Expand only reconfigures the scale interpolation and returns that same shared action, so
 * the fade always keeps the timing set in Init.
 */
using UnityEngine;
using lemon;
using flatHeroes;

public class SquareExpansion : MonoBehaviour {

    public float initialSize = 0.4f;
    public float expandSize = 0.4f;
    public float expandTime = 0.3f;

    public Ease expandStyle;

    ActionParallelList m_expandAction;
    ScaleInterpolation m_scaleAction;
    ColorMaterialInterpolation m_colorAction;

    public void Init()
    {
        transform.rotation = Quaternion.identity;
        // Zero scale keeps the square invisible until the scale interpolation runs.
        transform.localScale = Vector3.zero;
        m_scaleAction = new ScaleInterpolation(transform, Vector3.one * initialSize, Vector3.one * expandSize, expandTime, expandStyle);
        Color color = StyleManager.Get().GetSpecialColor();
        Color colorOut = new Color(color.r, color.g, color.b, 0);
        // The fade lasts 70% of expandTime as read in Init (0.3 gives 0.21 s), so it ends before
        // the growth does; Expand's time argument never changes it.
        m_colorAction = new ColorMaterialInterpolation(GetComponent<Renderer>().material, color, colorOut, expandTime * 0.7f, Ease.InCirc);
        m_expandAction = new ActionParallelList();
        m_expandAction.Add(m_scaleAction);
        m_expandAction.Add(m_colorAction);
    }

    public Action Expand()
    {
        return Expand(expandTime, initialSize, expandSize, expandStyle);
    }

    public Action Expand(float time, float startSize, float size, Ease style)
    {
        m_scaleAction.Set(Vector3.one * startSize, Vector3.one * size, time, style);
        return m_expandAction;
    }
}
