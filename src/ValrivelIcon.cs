/*
 * Builds a square logo icon in one of two styles chosen by Version and fills the inherited m_show
 * list with its reveal animation. In v0, pivoted quads created by GeneratePivotedQuad start with
 * one axis at zero scale and are grown from one edge by staggered scale interpolations. In v1, a
 * rounded square is unfolded, then six CircledFont "S" letters are revealed and moved between
 * centred, spread and grouped positions by delayed position actions. All objects are parented to
 * this transform during Init, so Init must run before the show is played.
 */
using UnityEngine;
using lemon;
using lemon.flat;

public class ValrivelIcon : LemonObject
{
	public Version version;
	GameObject m_symbolQuad;
	GameObject[] m_backgrounds;
	
	GameObject m_bodyParent;

	/// <summary>
	/// Colours shared by both versions; layerA, layerB and layerC tint the v0 bands and the v1
	/// letters.
	/// </summary>
	Color32 negativeSymbolColor = new Color32(0xf0,0xf0,0xf0,0xff);
	Color32 layerAColor = new Color32(0xff,0x0d,0x4c,0xff);
	Color32 layerBColor = new Color32(0xd2,0xff,0x42,0xff);
	Color32 layerCColor = new Color32(0x29,0xca,0xe5,0xff);
	
	public enum Version
	{
		v0,
		v1,
	}
	
	public ValrivelIcon ()
	{
	}
	
	/// <summary>
	/// Creates the host object, adds the component and builds the chosen version in one call.
	/// </summary>
	public static ValrivelIcon GenerateGameObject(Version version)
	{
		GameObject go = new GameObject ();
		go.name = "Valrivel Icon";
		
		var sle = go.AddComponent<ValrivelIcon> ();
		
		sle.Init (version);
		
		return sle;
	}

	public void Init(Version version)
	{
		this.version = version;
		
		switch (version) {
		case(Version.v0):
			Texture2D symbol = Resources.Load("Valrivel/valrivelLogo", typeof(Texture2D)) as Texture2D;
			
			// The symbol's pivot sits at the quad's left edge and is placed at x = -0.5, so
			// scaling its X from 0 to 1 wipes the symbol in from left to right.
			GameObject middle = GeneratePivotedQuad(Vector3.left, out m_symbolQuad);
			middle.name = "main negative";
			middle.transform.parent = transform;
			middle.transform.localPosition = Vector3.left*0.5f;
			middle.transform.localScale = new Vector3(0f,1f,1f);
			
			Renderer rn = m_symbolQuad.GetComponent<Renderer>();
			rn.material.mainTexture = symbol;
			rn.material.shader = ShaderUtils.transparentDiffuse;
			rn.material.color = negativeSymbolColor;
			
			// A plain quad of the same colour, placed 0.01 behind the symbol inside the same
			// pivot, so it is revealed together with the symbol.
			GameObject wb = GameObject.CreatePrimitive(PrimitiveType.Quad);
			wb.transform.parent = middle.transform;
			wb.transform.ResetLocal();
			wb.transform.localPosition = new Vector3(0.5f,0f,0.01f);
			wb.GetComponent<Renderer>().material.color = negativeSymbolColor;
			
			// Each band's pivot is set at offsetDir*0.5, which is the band's edge on that side, so
			// it grows from that edge across the square: left grows right, down grows up, right
			// grows left, up grows down.
			Vector3 offsetDir = Vector3.left;
			GameObject quad;
			GameObject left = GeneratePivotedQuad(offsetDir, out quad);
			left.transform.parent = transform;
			// Z offsets 0.007, 0.006, 0.005 and 0.004 give the bands a fixed depth order behind
			// the symbol, with the left band furthest back.
			left.transform.localPosition = offsetDir*0.5f+Vector3.forward*0.007f;
			left.transform.localScale = new Vector3(0f,1f,1f);
			quad.GetComponent<Renderer>().material.color = Color.black;
			
			offsetDir = Vector3.down;
			GameObject downQuad;
			GameObject down = GeneratePivotedQuad(offsetDir, out downQuad);
			down.transform.parent = transform;
			down.transform.localPosition = offsetDir*0.5f+Vector3.forward*0.006f;
			// The down band keeps full width and starts flat in Y; the other bands start at zero
			// along their growth axis.
			down.transform.localScale = new Vector3(1f,0f,1f);
			downQuad.GetComponent<Renderer>().material.color = layerAColor;
			
			offsetDir = Vector3.right;
			GameObject rightQuad;
			GameObject right = GeneratePivotedQuad(offsetDir, out rightQuad);
			right.transform.parent = transform;
			right.transform.localPosition = offsetDir*0.5f+Vector3.forward*0.005f;
			right.transform.localScale = new Vector3(0f,1f,1f);
			rightQuad.GetComponent<Renderer>().material.color = layerBColor;
			
			offsetDir = Vector3.up;
			GameObject upQuad;
			GameObject up = GeneratePivotedQuad(offsetDir, out upQuad);
			up.transform.parent = transform;
			up.transform.localPosition = offsetDir*0.5f+Vector3.forward*0.004f;
			up.transform.localScale = new Vector3(1f,0f,1f);
			upQuad.GetComponent<Renderer>().material.color = layerCColor;
			
			// The bands target 1.02 rather than 1, so each ends 0.02 units past the square's far
			// edge. Start delays run from 0.1 to 0.6.
			m_show.Add(new ScaleXInterpolation(middle.transform, 1f, 0.2f, Ease.OutQuad));
			m_show.AddWithDelay(new ScaleXInterpolation(down.transform, 1.02f, 0.2f, Ease.OutQuad), 0.1f);
			m_show.AddWithDelay(new ScaleYInterpolation(down.transform, 1.02f, 0.6f, Ease.OutQuad), 0.2f);
			m_show.AddWithDelay(new ScaleXInterpolation(left.transform, 1.02f, 0.6f, Ease.OutQuad), 0.2f);
			m_show.AddWithDelay(new ScaleXInterpolation(right.transform, 1.02f, 0.6f, Ease.OutQuad), 0.4f);
			m_show.AddWithDelay(new ScaleYInterpolation(up.transform, 1.02f, 0.6f, Ease.OutQuad), 0.6f);
			
			break;
		case(Version.v1):

			// A unit square with rounded corners of radius 0.05, used as the backdrop for the v1
			// letters.
			QuadRoundedCornersContour prog = new QuadRoundedCornersContour();
			prog.width = 1f;
			prog.height = 1f;
			prog.cornerRadius = 0.05f;
			
			Shape progressionBackground = Shape.GenerateGameObject();
			progressionBackground.SetOutContour(prog);
			
			GameObject pbgGo = progressionBackground.gameObject;
			pbgGo.name = "PlayerHUDSquare";
			pbgGo.transform.SetParentAndReset(transform);
			pbgGo.GetComponent<Renderer>().material = ShaderUtils.diffuseMaterial;
			// Starts at zero height and depth, then scl sets Y and then X to 1, each over
			// duration*0.5 = 0.2 s.
			pbgGo.transform.localScale = new Vector3(0.25f,0f,0f);
			
			float duration = 0.4f;
			ActionList scl = new ActionList();
			scl.Add(new ScaleYInterpolation(pbgGo.transform, 1f, duration*0.5f, Ease.InCubic));
			scl.Add(new ScaleXInterpolation(pbgGo.transform, 1f, duration*0.5f, Ease.InCubic));
			
			int numLayers = 6;
			Action fAC;
			float size = 0.22f;
			float darken = 0f;
			float de = 0.06f;
			float layerSize = 0.546f;
			
			// Letter x positions start at -layerSize/2 = -0.273 and step by 0.546/6 = 0.091 per
			// letter.
			Vector3 delta = Vector3.left*layerSize*0.5f;
			Vector3 perLayer = Vector3.right*layerSize/numLayers;
			
			// Colours cycle C, B, A by i % 3, so letters i and i+3 share a colour.
			Color[] colors = new Color[3] {layerCColor, layerBColor, layerAColor};
			
			ActionParallelList dissP = new ActionParallelList();
			dissP.timeFactor = 1.4f;
			ActionParallelList availP = new ActionParallelList();
			ActionParallelList bestP = new ActionParallelList();
			ActionParallelList accP = new ActionParallelList();
			for(int i = 0; i < numLayers; i++)
			{
				// fAC receives the letter's own reveal action, which is queued in dissP with a
				// delay that grows by de per letter: 0, 0.06 … 0.30 s.
				GameObject tree = CircledFont.GetLetter(CircledFont.Letter.S, out fAC, colors[i%3], size);
				tree.transform.SetParentAndReset(transform);
				// Each letter sits 0.001 closer than the previous one, from -0.001 down to -0.006,
				// to keep a fixed overlap order.
				tree.transform.localPosition = new Vector3(0,0,-0.001f*(i+1));
				tree.transform.localScale*=0.35f;
				
				dissP.AddWithDelay(fAC, darken);
				Vector3 tlp = new Vector3(delta.x, delta.y, tree.transform.localPosition.z);
				// availP spreads the letters in a row: x = -0.273 + 0.091*i, from -0.273 at i=0 to
				// 0.182 at i=5.
				availP.Add(new SetPositionAction(tree.transform,tlp+perLayer*i,true));
				// (i+2)%3 gives 2, 0, 1, 2, 0, 1, so x is -0.091, -0.273 or -0.182 and
				// same-coloured letters land on the same spot.
				bestP.Add(new SetPositionAction(tree.transform, tlp+perLayer*((i+2)%3), true));
				// Captures the letter's starting position (0, 0, z) so accP can move every letter
				// back to the centre.
				accP.Add(new SetPositionAction(tree.transform, tree.transform.localPosition, true));
				darken += de;
			}
			
			// With duration 0.4 the delays come to 0.32, 0.52, 0.56, 0.88 and 1.0 s; accP is added
			// twice, after the spread and after the grouping.
			m_show.Add(scl);
			m_show.AddWithDelay(dissP, duration*0.8f);
			m_show.AddWithDelay(availP, duration*1.3f);
			m_show.AddWithDelay(accP, duration*1.4f);
			m_show.AddWithDelay(bestP, duration*2.2f);
			m_show.AddWithDelay(accP, duration*2.5f);
			break;
		}
	}
	
	/// <summary>
	/// Returns an empty pivot whose child quad is shifted by half a unit opposite offsetDir, so the
	/// pivot sits on the quad's edge in offsetDir and scaling the pivot grows the quad from that
	/// edge.
	/// </summary>
	GameObject GeneratePivotedQuad(Vector3 offsetDir, out GameObject quad)
	{
		GameObject ret = new GameObject();
		
		quad = GameObject.CreatePrimitive(PrimitiveType.Quad);
		GameObject.Destroy(quad.GetComponent<Collider>());
		quad.transform.parent = ret.transform;
		quad.transform.localPosition = -offsetDir.normalized*0.5f;
		
		quad.GetComponent<Renderer>().material.shader = ShaderUtils.transparentDiffuse;
		
		return ret;
	}
}
