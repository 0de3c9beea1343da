/*
 * Base class for small rank markers placed to the right of a menu option's text. AttachToOption
 * measures the text and passes the option and a horizontal offset to the subclass hook, which
 * positions the marker.
 */
using UnityEngine;

public abstract class MenuMiniRank : lemon.LemonObject
{
    protected Transform             m_targetOption;

    protected Vector3               m_baseOffset = new Vector3(0.1f, 0.25f, 0.0f);

	public void AttachToOption(Transform option, TextMesh textMesh)
	{
		// World half-width divided by the x scale gives the unscaled half-width, and the 0.1
		// factor then scales it; extents 0.3 at scale 0.1 give 3, so the offset is 0.3 to the
		// right.
		float optionExtend = textMesh.GetComponent<Renderer>().bounds.extents.x / textMesh.transform.localScale.x;
		m_targetOption = option;
        OnAttachToOption(option, Vector3.right * optionExtend * 0.1f);
	}

    protected virtual void OnAttachToOption(Transform option, Vector3 offset)
    {
    }
}
