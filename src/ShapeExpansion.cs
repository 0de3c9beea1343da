/*
 * Builds a reusable animation that grows the object while fading its material from the style's
 * special colour to fully transparent. Init must run first because it creates the scale and colour
 * interpolations; every Expand call reconfigures those same two actions and returns one shared
 * parallel list.
 */
using UnityEngine;
using lemon;
using flatHeroes;


public class ShapeExpansion : MonoBehaviour {
    public float initialSize = 0.4f;
    public float expandSize = 0.4f;
    public float expandTime = 0.3f;
    public Ease expandStyle;
    public Ease transparencyStyle = Ease.InCirc;
    private ActionParallelList m_expandAction;
    private ScaleInterpolation m_scaleAction;
    private ColorMaterialInterpolation m_colorAction;

    public void Init() {
        transform.rotation = Quaternion.identity;
        // Zero scale hides the shape until the returned action starts scaling it.
        transform.localScale = Vector3.zero;
        m_scaleAction = new ScaleInterpolation(transform, Vector3.one*initialSize, Vector3.one*expandSize, expandTime, expandStyle);
        
        Color initialColor = StyleManager.Get().GetSpecialColor();
        Color transparentColor = new Color(initialColor.r, initialColor.g, initialColor.b, 0.0f);
        // The fade uses 70% of the expand time, so a 0.3 s expansion fades out over 0.21 s.
        m_colorAction = new ColorMaterialInterpolation(GetComponent<Renderer>().material, initialColor, transparentColor,
                                                       expandTime*0.7f, transparencyStyle);
        m_expandAction = new ActionParallelList();
        m_expandAction.Add(m_scaleAction);
        m_expandAction.Add(m_colorAction);
    }

    public Action Expand() {
        return Expand(expandTime, initialSize, expandSize, expandStyle, transparencyStyle);
    }

    public Action Expand(float time, float startSize, float size, Ease style, Ease transparencyStyle) {
        // The colour is read again on each call, so style changes since Init are picked up.
        Color initialColor = StyleManager.Get().GetSpecialColor();
        Color transparentColor = new Color(initialColor.r, initialColor.g, initialColor.b, 0.0f);

        m_colorAction.Set(initialColor, transparentColor, time * 0.7f, transparencyStyle);
        m_scaleAction.Set(Vector3.one * startSize, Vector3.one * size, time, style);

        // The same list instance comes back from every call.
        return m_expandAction;
    }
}
