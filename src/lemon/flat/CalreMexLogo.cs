/*
 * Builds a wordmark out of CircledFont letters and two concentric Circle arcs, queueing each
 * piece's reveal into the inherited m_show list with staggered delays. GenerateGameObject creates
 * the host and calls Init, which sets the object's colour and then lays out the pieces for the
 * chosen Version. Letters share one scale and baseline and differ only in x position. The arcs
 * animate their space value and colour over 3.4 s while the letters appear in sequence. Only v0
 * exists, so any other value builds nothing.
 */
using UnityEngine;
using lemon.flat;

namespace lemon.flat
{
public class CalreMexLogo : LemonObject 
{
	public Version version;
	
	GameObject m_bodyParent;

	/// <summary>
	/// mainColor is the starting colour of every letter and arc; the arcs then fade to l1Color and
	/// l2Color.
	/// </summary>
	Color32 mainColor = new Color32(0x43,0x42,0x43,0xff);
	Color32 l1Color = new Color32(0xfe,0x59,0x35,0xff);
	Color32 l2Color = new Color32(0x2a,0x2a,0x2a,0xff);
	/// <summary>
	/// Used both as the letter stroke thickness and as the ring width of the arcs, so both share
	/// one line weight.
	/// </summary>
	float letterThickness = 0.24f;
	
	public enum Version
	{
		v0,
	}
	
	public CalreMexLogo ()
	{
	}
	
	public static CalreMexLogo GenerateGameObject(Version version)
	{
		GameObject go = new GameObject ();
		go.name = "CalreMex Logo";
		
		var pcl = go.AddComponent<CalreMexLogo> ();
		
		pcl.Init (version);
		
		return pcl;
	}

	public void Init(Version version)
	{
		this.version = version;

		// Sets the inherited color first, because every letter and arc below reads this.color when
		// it is created.
		this.color = mainColor;

		switch(version)
		{ 
			case Version.v0:
			// seq is the running start delay and grows by let (0.1 s) after each piece.
			float seq = 0f;
			float let = 0.1f;
			
			Action a;
			
			// Every piece uses scale 0.065496550 and y = 0.0005, so only x changes along the row.
			Transform tra = CircledFont.GetLetter(CircledFont.Letter.P, out a, color, letterThickness).transform;
			tra.transform.parent = transform;
			tra.transform.localScale = Vector3.one*0.065496550f;
			tra.transform.localPosition = new Vector3(-0.757900f,0.0005f,0);
			// The first letter is added without a delay, so it starts at 0; the next three start
			// at 0.1, 0.2 and 0.3.
			m_show.Add(a);
			seq += let;
			
			Transform trb = CircledFont.GetLetter(CircledFont.Letter.A, out a, color, letterThickness).transform;
			trb.transform.parent = transform;
			trb.transform.localScale = Vector3.one*0.065496550f;
			trb.transform.localPosition = new Vector3(-0.601300f,0.0005f,0);
			m_show.AddWithDelay(a, seq);
			seq += let;
			
			Transform trr = CircledFont.GetLetter(CircledFont.Letter.R, out a, color, letterThickness).transform;
			trr.transform.parent = transform;
			trr.transform.localScale = Vector3.one*0.065496550f;
			trr.transform.localPosition = new Vector3(-0.443500f,0.0005f,0);
			m_show.AddWithDelay(a, seq);
			seq += let;
			
			Transform trA = CircledFont.GetLetter(CircledFont.Letter.A, out a, color, letterThickness).transform;
			trA.transform.parent = transform;
			trA.transform.localScale = Vector3.one*0.065496550f;
			trA.transform.localPosition = new Vector3(-0.373600f,0.0005f,0);
			m_show.AddWithDelay(a, seq);
			seq += let;
			
			// The two arcs are concentric at (1.05, 0, 0); in local units their outer radii come
			// to about 20.27*0.0655 ≈ 1.328 and 19.6*0.0655 ≈ 1.284.
			Circle car = Circle.GenerateGameObject();
			car.name = "L Circle";
		    car.numSegments = 64;
		    car.outRadius = 20.27f;
			// The inner radius is the outer radius minus letterThickness, so the ring is as wide
			// as a letter stroke.
			car.inRadius = car.outRadius - letterThickness;
		    car.Init();
		    car.transform.parent = transform;
			car.transform.localScale = Vector3.one*0.065496550f;
			car.transform.localPosition = new Vector3 (1.05f,0f,0f);
			// Each arc gets a different Z rotation (93.618° and 110.2°), which sets where its arc
			// begins.
			car.transform.Rotate(Vector3.forward*93.61799f);
			car.color = color;
			// space starts at 2π and is interpolated to -5.85 over lIT (3.4 s) while the colour
			// fades over 3.06 s.
			car.space = Mathf.PI * 2f;
			
			float lIT = 3.4f;
			
			ActionParallelList apl = new ActionParallelList ();
			apl.name = "show L1";
			apl.Add (new Circle.SpaceInterpolation (car, -5.85f, lIT, Ease.OutBackSuperSuperSuperLight));
			apl.Add (new ColorObjectInterpolation (car, l1Color, lIT*0.9f, Ease.OutQuad));
			
			// The first arc is added with no delay, so it starts together with the first letter,
			// at 0.
			m_show.Add(apl
			);
			
			seq += let;
			
			Circle cl = Circle.GenerateGameObject();
			cl.name = "L Circle";
		    cl.numSegments = 64;
		    cl.outRadius = 19.6f;
			cl.inRadius = cl.outRadius - letterThickness;
		    cl.Init();
		    cl.transform.parent = transform;
			cl.transform.localScale = Vector3.one*0.065496550f;
			cl.transform.localPosition = new Vector3 (1.05f,0f,0f);
			cl.transform.Rotate(Vector3.forward*110.2000f);
			cl.color = color;
			cl.space = Mathf.PI * 2f;
			
			ActionParallelList ap = new ActionParallelList ();
			ap.name = "show L2";
			ap.Add (new Circle.SpaceInterpolation (cl, -5.85f, lIT, Ease.OutBackSuperSuperSuperLight));
			ap.Add (new ColorObjectInterpolation (cl, l2Color, lIT*0.9f, Ease.OutQuad));
			
			// This arc's delay is let (0.1 s), not the running seq, so it starts shortly after the
			// first arc.
			m_show.AddWithDelay(ap, let);
			
			// After the two arcs seq is 0.6, so the remaining letters E, L, C, I, R, C, L, E and S
			// start at 0.6 through 1.4 s in steps of 0.1.
			seq += let;
			
			Transform sa = CircledFont.GetLetter(CircledFont.Letter.E, out a, color, letterThickness).transform;
			sa.transform.parent = transform;
			sa.transform.localScale = Vector3.one*0.065496550f;
			sa.transform.localPosition = new Vector3(-0.122200f,0.0005f,0);
			m_show.AddWithDelay(a, seq);
			seq += let;
			
			Transform sb = CircledFont.GetLetter(CircledFont.Letter.L, out a, color, letterThickness).transform;
			sb.transform.parent = transform;
			sb.transform.localScale = Vector3.one*0.065496550f;
			sb.transform.localPosition = new Vector3(-0.022900f,0.0005f,0);
			m_show.AddWithDelay(a, seq);
			seq += let;
			
			Transform sc = CircledFont.GetLetter(CircledFont.Letter.C, out a, color, letterThickness).transform;
			sc.transform.parent = transform;
			sc.transform.localScale = Vector3.one*0.065496550f;
			sc.transform.localPosition = new Vector3(0.208500f,0.0005f,0);
			m_show.AddWithDelay(a, seq);
			seq += let;
			
			Transform si = CircledFont.GetLetter(CircledFont.Letter.I, out a, color, letterThickness).transform;
			si.transform.parent = transform;
			si.transform.localScale = Vector3.one*0.065496550f;
			si.transform.localPosition = new Vector3(0.303000f,0.0005f,0);
			m_show.AddWithDelay(a, seq);
			seq += let;
			
			Transform sr = CircledFont.GetLetter(CircledFont.Letter.R, out a, color, letterThickness).transform;
			sr.transform.parent = transform;
			sr.transform.localScale = Vector3.one*0.065496550f;
			sr.transform.localPosition = new Vector3(0.404000f,0.0005f,0);
			m_show.AddWithDelay(a, seq);
			seq += let;
			
			Transform sC = CircledFont.GetLetter(CircledFont.Letter.C, out a, color, letterThickness).transform;
			sC.transform.parent = transform;
			sC.transform.localScale = Vector3.one*0.065496550f;
			sC.transform.localPosition = new Vector3(0.474500f,0.0005f,0);
			m_show.AddWithDelay(a, seq);
			seq += let;
			
			Transform sl = CircledFont.GetLetter(CircledFont.Letter.L, out a, color, letterThickness).transform;
			sl.transform.parent = transform;
			sl.transform.localScale = Vector3.one*0.065496550f;
			sl.transform.localPosition = new Vector3(0.569500f,0.0005f,0);
			m_show.AddWithDelay(a, seq);
			seq += let;
			
			Transform se = CircledFont.GetLetter(CircledFont.Letter.E, out a, color, letterThickness).transform;
			se.transform.parent = transform;
			se.transform.localScale = Vector3.one*0.065496550f;
			se.transform.localPosition = new Vector3(0.671100f,0.0005f,0);
			m_show.AddWithDelay(a, seq);
			seq += let;
			
			Transform ss = CircledFont.GetLetter(CircledFont.Letter.S, out a, color, letterThickness).transform;
			ss.transform.parent = transform;
			ss.transform.localScale = Vector3.one*0.065496550f;
			ss.transform.localPosition = new Vector3(0.792300f,0.0005f,0);
			m_show.AddWithDelay(a, seq);
			
			// This last increment is not read again.
			seq += let;

			break;
		}
	}
	
}
	
}
