/*
 * Shows text with an animated swap. Two centered TextObject children sit at the same spot: the
 * main one displays the current text, and the transition one is used only while new text slides
 * in. GenerateTransitionText builds an action that moves and fades both children. It then restores
 * the main child at the origin holding the new text and deactivates the transition child. Showing
 * and hiding this object are delegated to the main child.
 */
using UnityEngine;
using lemon;

public class TextObjectTransitioned : LemonObject
{

	public TextObject textMeshMain
	{
		get;
		protected set;
	}
	public TextObject textMeshTransition
	{
		get;
		protected set;
	}
	
	/// <summary>
	/// Setting text directly changes only the main child, with no animation.
	/// </summary>
	public string text
	{
		get
		{
			return textMeshMain.text;
		}
		
		set
		{
			textMeshMain.text = value;
		}
	}
	
	public TextAnchor anchor
	{
		get
		{
			return textMeshMain.textMesh.anchor;
		}
		
		set
		{
			textMeshMain.textMesh.anchor = value;
		}
	}
	
	public static TextObjectTransitioned GenerateObject(FontType font)
	{
		GameObject textMeshObject = new GameObject();
		textMeshObject.name = "TextObject Transitioned";
		Destroy(textMeshObject.GetComponent<Collider>());
		TextObjectTransitioned textObjectTMT = textMeshObject.AddComponent<TextObjectTransitioned>();
		
		textObjectTMT.textMeshMain = TextObject.GenerateObject(font);
		textObjectTMT.textMeshMain.transform.parent = textObjectTMT.transform;
		textObjectTMT.textMeshMain.transform.localPosition = Vector3.zero;
		textObjectTMT.textMeshMain.textMesh.anchor = TextAnchor.MiddleCenter;

		textObjectTMT.textMeshTransition = TextObject.GenerateObject(font);
		textObjectTMT.textMeshTransition.transform.parent = textObjectTMT.transform;
		textObjectTMT.textMeshTransition.transform.localPosition = Vector3.zero;
		textObjectTMT.textMeshTransition.textMesh.anchor = TextAnchor.MiddleCenter;

		textObjectTMT.Init();

		return textObjectTMT;
	}
	
	void Init()
	{
		m_show.Add(textMeshMain.Show());
		m_showImmediate.Add(textMeshMain.ShowInmediate());
		m_hide.Add(textMeshMain.Hide());

        // Built once with empty text; GetDefaultTransition later rewrites the text of the stored
        // set-text action.
        defaultTextTransition = GenerateTransitionText(string.Empty, Vector3.up * 0.08f, 0.2f, Ease.OutQuad, out setTextActionDefault);
	}

	Action defaultTextTransition = null;
	TextMeshSetText setTextActionDefault = null;

    public Action GenerateTransitionText(string text, Vector3 offset, float time, Ease ease)
    {
        TextMeshSetText setTextAction;
        return GenerateTransitionText(text, offset, time, ease, out setTextAction);
    }

	/// <summary>
	/// Returns the same Action instance on every call, with only its target text replaced.
	/// </summary>
	public Action GetDefaultTransition(string text)
	{
		setTextActionDefault.text = text;
		return defaultTextTransition;
	}

	/// <summary>
	/// With an offset of up 0.08, the new text starts 0.08 below its origin and rises into place
	/// while fading in. The old text rises 0.08 and fades out, all over time seconds.
	/// </summary>
	public Action GenerateTransitionText(string text, Vector3 offset, float time, Ease ease, out TextMeshSetText setTextAction)
	{
		setTextAction = new TextMeshSetText(this.textMeshTransition.textMesh, text);

		PositionInterpolationRelative transitionPositionInterpolation = new PositionInterpolationRelative(textMeshTransition.transform, offset, time, ease);
		transitionPositionInterpolation.useLocalValues = true;
		PositionInterpolationRelative mainTextPosituionInterpolation = new PositionInterpolationRelative(textMeshMain.transform, offset, time, ease);
		mainTextPosituionInterpolation.useLocalValues = true;

		ActionParallelList transitionCore = new ActionParallelList();
		transitionCore.name = "text trasnsicion core";
		transitionCore.Add(new ActivateGameObject(textMeshTransition.gameObject, true));
		transitionCore.Add(setTextAction);
		// Moves the transition child back by the offset, so the following interpolation ends where
		// it started.
		transitionCore.Add(new SetPositionRelativeAction(textMeshTransition.transform, -offset));
		transitionCore.Add(transitionPositionInterpolation);
        transitionCore.Add(new LemonObject.ColorAlphaObjectInterpolation(textMeshTransition, 0.0f, 1.0f, time, ease));
        transitionCore.Add(mainTextPosituionInterpolation);
        transitionCore.Add(new LemonObject.ColorAlphaObjectInterpolation(textMeshMain, 0.0f, time, ease));

		ActionParallelList transistionSwap = new ActionParallelList();
		transistionSwap.name = "text trasnsicion swap";
		// The swap puts the main child back at the origin at full alpha and copies the new text
		// into it. Afterwards the main child looks like the transition child did, and only the
		// main child is visible.
		transistionSwap.Add(new ActivateGameObject(textMeshTransition.gameObject, false));
		transistionSwap.Add(new SetPositionAction(textMeshMain.transform, Vector3.zero, true));
        transistionSwap.Add(new LemonObject.SetColorAlphaObjectAction(textMeshMain, 1.0f));
		transistionSwap.Add(new CopyTextMeshText(textMeshMain.textMesh, textMeshTransition.textMesh));
		
		ActionList totalTransition = new ActionList();
		totalTransition.Add(transitionCore);
        totalTransition.Add(transistionSwap);

        return totalTransition;
	}

	public override void SetColor(Color color)
	{
		base.SetColor(color);

		// Each child keeps its own alpha, so recoloring in the middle of a transition does not
		// undo the fades.
		textMeshMain.color = new Color(color.r, color.g, color.b, textMeshMain.color.a);
		textMeshTransition.color = new Color(color.r, color.g, color.b, textMeshTransition.color.a);
	}
}
