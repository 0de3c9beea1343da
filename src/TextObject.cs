/*
 * Builds a standalone text label: a new GameObject with a TextMesh, a font loaded from Resources
 * and an initially transparent color. The label is wrapped in a LemonObject, so it uses the shared
 * show, hide and color machinery. GenerateObject creates the TextMesh first and then calls Init,
 * which needs it.
 */
using UnityEngine;
using lemon;

public class TextObject : LemonObject
{
    /// <summary>
    /// When not None, overrides the font loaded by every later GenerateObject call, although the
    /// font property still reports the requested font.
    /// </summary>
    public static FontType forceFont = FontType.None;
	TextMesh m_textMesh;
	public TextMesh textMesh
	{
		get
		{
			return m_textMesh;
		}
	}

	public string text
	{
		get
		{
			return m_textMesh.text;
		}

		set
		{
			m_textMesh.text = value;
		}
	}

    public FontType font
    {
        get;
        private set;
    }
		
	public static TextObject GenerateObject(FontType font)
	{
		GameObject textMeshObject = new GameObject();
		Destroy(textMeshObject.GetComponent<Collider>());
		TextMesh textMesh = textMeshObject.AddComponent<TextMesh>();
		// Glyphs are built at size 80 and the transform is shrunk to 0.02, so apparent size comes
		// from the scale rather than the font size.
		textMesh.fontSize = 80;
		textMesh.transform.localScale = Vector3.one * 0.02f;
		textMesh.transform.localPosition = Vector3.zero;

		TextObject textObject = textMeshObject.AddComponent<TextObject>();
		textObject.Init(textMesh);
        textObject.font = font;

		Font fontRes = null;

        if (forceFont != FontType.None)
            font = forceFont;

		switch(font)
		{
		case FontType.OpenSansRegular:
			fontRes = (Font)Resources.Load("fonts/OpenSans/OpenSans-Regular", typeof(Font));
			break;
		case FontType.OpenSansLight:
			fontRes = (Font)Resources.Load("fonts/OpenSans/OpenSans-Light", typeof(Font));
			break;
		case FontType.CorbertRegular:
			fontRes = (Font)Resources.Load("fonts/Corbert_Regular_Regular", typeof(Font));
			break;
		case FontType.CorbertMedium:
			fontRes = (Font)Resources.Load("fonts/Corbert/Corbert_Medium", typeof(Font));
			break;
		case FontType.ProximaNova:
			fontRes = (Font)Resources.Load("fonts/ProximaNova-Regular", typeof(Font));
			break;
		case FontType.ProximaNovaLight:
			fontRes = (Font)Resources.Load("fonts/ProximaNova-Light", typeof(Font));
			break;
		case FontType.NunitoLight:
			fontRes = (Font)Resources.Load("fonts/NunitoSans/NunitoSans-Light", typeof(Font));
			break;
		case FontType.ComicSans:
			fontRes = (Font)Resources.Load("fonts/ComicSans/ComicSans", typeof(Font));
			break;
		}
		
		textMesh.font = fontRes;
		// A TextMesh draws with its Renderer's material, which must be the font's own material for
		// the glyph texture to show.
		textMeshObject.GetComponent<Renderer>().material = fontRes.material;

		return textObject;
	}
	
	void Init(TextMesh textMesh)
	{
		m_textMesh = textMesh;
		// Starts fully transparent, so the label stays invisible until a show action raises alpha.
		m_textMesh.color = new Color(1.0f,1.0f,1.0f,0.0f);

		GenerateFadeMovementShow(0.2f,0.2f, Ease.InQuad, Ease.InQuad, Vector3.down * 0.08f);
		m_showImmediate.Add(new SetColorAlphaObjectAction(this, 1.0f));
	}

	public override void SetColor(Color color)
	{
		base.SetColor(color);

		// Alpha is passed through as well, so this call also sets visibility.
		m_textMesh.color = color;
	}
	
}
