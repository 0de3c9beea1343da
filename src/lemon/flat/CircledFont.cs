/*
 * Builds letters out of Circle arcs and pivoted quads. Each call returns a root GameObject and,
 * through the out parameter, an Action that animates the letter into view. Arcs start with space
 * set to ±2π and are interpolated to a final value. Bars start at zero scale along their length
 * and grow out. Ring arcs have outer radius 1 and inner radius 1 - letterThickness, so most
 * letters span about two units. A value outside the eight cases returns null, with show left as
 * Action.dummy.
 */
using UnityEngine;
using lemon;

namespace lemon.flat
{
	public class CircledFont {
	
		public enum Letter {
			A = 0,
			C = 1,
			E = 2,
			I = 3,
			L = 4,
			P = 5,
			R = 6,
			S = 7,
		}
	
		
		
		public static GameObject GetLetter (Letter letter, out Action show, Color color, float letterThickness)
		{
			// This is assigned first because C# requires an out parameter to be set on every
			// return path, including the final null return.
			show = Action.dummy;
			float growDuration = 0.6f;
			float shortShowDuration = 0.3f;
			
			switch (letter)
			{
			case Letter.A:
				
				// ------ CREATE ROOT-----
				
				GameObject a_root = new GameObject("A Letter");
				
				// ------ CREATE OBJECTS ------
				
				// --- body ----
				
				Circle a_body = Circle.GenerateGameObject();
				a_body.name = "body";
				a_body.numSegments = 64;
				a_body.outRadius = 1;
				a_body.inRadius = a_body.outRadius - letterThickness;
				a_body.Init();
				a_body.transform.parent = a_root.transform;
				a_body.transform.ResetLocal();
				// LookRotation with up set to +X turns the arc -90 degrees about Z. P uses
				// Vector3.left for the mirror-image turn.
				a_body.transform.rotation = Quaternion.LookRotation(Vector3.forward, Vector3.right);
				a_body.color = color;
				
				
				
				a_body.space = -2*Mathf.PI;
				
				// --- middle----
				
				GameObject a_middle_quad;
				// Vector3.up places the quad below the holder's origin, so the bar hangs from its
				// top end and grows downward as the holder's Y scale rises from 0.
				GameObject a_middle = GeneratePivotedQuad(Vector3.up, out a_middle_quad);
				a_middle.transform.parent = a_root.transform;
				a_middle.transform.ResetLocal();
				a_middle.transform.localScale = new Vector3(letterThickness, 0, 1);
				// This x centres the bar on the ring's stroke. For example, thickness 0.2 gives x
				// = 0.9, halfway between radii 0.8 and 1.
				a_middle.transform.localPosition = new Vector3(1 - letterThickness*0.5f, 0.002f, 0);
				a_middle_quad.GetComponent<Renderer>().material.color = color;
				
				// ------ ANIMATIONS -------
				
				// --- show ---
				
				var showA = new ActionList();
				showA.name = "show A";
				// These run in sequence: the arc's space goes from -2π to 0 over 0.6 s, then the
				// bar grows to full length over 0.3 s.
				showA.Add (new Circle.SpaceInterpolation(a_body, 0, growDuration, Ease.OutQuad));
				showA.Add (new ScaleYInterpolation(a_middle.transform, 1, shortShowDuration, Ease.OutCubic));
				show = showA;
				
				return a_root;
			case Letter.C:
				
				// ------ CREATE ROOT-----
				
				GameObject c_root = new GameObject("C Letter");
				
				// ------ CREATE OBJECTS ------
				
				// --- body ----
				
				Circle c_body = Circle.GenerateGameObject();
				c_body.name = "body";
				c_body.numSegments = 64;
				c_body.outRadius = 1;
				c_body.inRadius = c_body.outRadius - letterThickness;
				c_body.Init();
				c_body.transform.parent = c_root.transform;
				c_body.transform.ResetLocal();
				c_body.color = color;
				
				c_body.transform.Rotate(Vector3.forward*307.7624f);

				c_body.space = 2*Mathf.PI;
				
				// ------ ANIMATIONS -------
				
				// --- show ---
				
				var showC = new ActionList();
				showC.name = "show C";
				// C is a single arc, so its show list has one step, taking space from 2π to 1.2.
				showC.Add (new Circle.SpaceInterpolation(c_body, 1.2f, growDuration, Ease.OutQuad));

				show = showC;
				
				return c_root;
			case Letter.E:
				
				// ------ CREATE ROOT-----
				
				GameObject e_root = new GameObject("E Letter");
				
				// ------ CREATE OBJECTS ------
				
				// --- body ----
				
				Circle e_body = Circle.GenerateGameObject();
				e_body.name = "body";
				e_body.numSegments = 64;
				e_body.outRadius = 1;
				e_body.inRadius = e_body.outRadius - letterThickness;
				e_body.Init();
				e_body.transform.parent = e_root.transform;
				e_body.transform.ResetLocal();
				e_body.transform.Rotate(Vector3.forward*274.07f);
				e_body.color = color;
				
				
				
				e_body.space = -2*Mathf.PI;
				
				// --- middle----
				
				GameObject e_middle_quad;
				// Vector3.right places the quad to the left of the holder's origin, so this
				// horizontal bar grows towards -X.
				GameObject e_middle = GeneratePivotedQuad(Vector3.right, out e_middle_quad);
				e_middle.transform.parent = e_root.transform;
				e_middle.transform.ResetLocal();
				e_middle.transform.localScale = new Vector3(0, letterThickness, 1);
				e_middle.transform.localPosition = new Vector3(1 - letterThickness, -0.015f + letterThickness*0.5f, 0);
				e_middle_quad.GetComponent<Renderer>().material.color = color;
				
				// ------ ANIMATIONS -------
				
				// --- show ---
				
				var showE = new ActionList();
				showE.name = "show E";
				showE.Add (new Circle.SpaceInterpolation(e_body, 0.42f, growDuration, Ease.OutQuad));
				// The final length, 2 - 2 * letterThickness, is the ring's inner diameter. With
				// thickness 0.2 the bar runs from x = 0.8 to -0.8, meeting the inner edge on both
				// sides.
				showE.Add (new ScaleXInterpolation(e_middle.transform, 2-letterThickness*2, shortShowDuration, Ease.OutCubic));
				show = showE;
				
				return e_root;
			case Letter.I:
				
				// ------ CREATE ROOT-----
				
				GameObject i_root = new GameObject("I Letter");
				
				// ------ CREATE OBJECTS ------
				
				// --- body ----
				
				GameObject i_body_quad;
				// Vector3.down puts the pivot under the quad, so the stem grows upward from y =
				// -1.
				GameObject i_body = GeneratePivotedQuad(Vector3.down, out i_body_quad);
				i_body.transform.parent = i_root.transform;
				i_body.transform.ResetLocal();
				i_body.transform.localScale = new Vector3(letterThickness, 0, 1);
				i_body.transform.localPosition = new Vector3(0, -1, 0);
				i_body_quad.GetComponent<Renderer>().material.color = color;
				
				// --- point ---
				
				Circle i_point = Circle.GenerateGameObject();
				i_point.name = "point";
				i_point.numSegments = 64;
				// The dot starts with zero radii, and ExpandCircleAction below gives it its size.
				i_point.outRadius = 0;
				i_point.inRadius = 0;
				i_point.Init();
				i_point.transform.parent = i_root.transform;
				i_point.transform.ResetLocal();
				i_point.transform.localPosition = Vector3.up*1.506f;
				i_point.color = color;
				
				// ------ ANIMATIONS -------
				
				// --- show ---
				
				ActionParallelList showI = new ActionParallelList();
				showI.name = "show I";
				// The stem reaches from y = -1 to about 0.92, which stays below the dot at y =
				// 1.506.
				showI.Add(new ScaleYInterpolation(i_body.transform, 1.92437f, growDuration, Ease.OutCubic));
				// AddWithDelay starts the dot after 0.48 s, which is 80% of the stem's 0.6 s
				// growth, so the two overlap briefly.
				showI.AddWithDelay(new Circle.ExpandCircleAction(i_point, (letterThickness*0.8003805f)*0.5f, (letterThickness*0.8003805f)*0.5f, 0, (letterThickness*0.8003805f), shortShowDuration, 0, 0, Ease.OutBackLight), growDuration*0.8f);
				
				show = showI;
				
				return i_root;
			case Letter.L:
				
				// ------ CREATE ROOT-----
				
				GameObject l_root = new GameObject("L Letter");
				
				// ------ CREATE OBJECTS ------
				
				// --- body ----
				
				GameObject l_body_quad;
				GameObject l_body = GeneratePivotedQuad(Vector3.down, out l_body_quad);
				l_body.transform.parent = l_root.transform;
				l_body.transform.ResetLocal();
				l_body.transform.localScale = new Vector3(letterThickness, 0, 1);
				l_body.transform.localPosition = new Vector3(0, -1, 0);
				l_body_quad.GetComponent<Renderer>().material.color = color;
				
				// ------ ANIMATIONS -------
				
				// --- show ---
				
				ActionParallelList showL = new ActionParallelList();
				showL.name = "show I";
				// L is a single stem that rises from y = -1 to about 1.66 over the short duration.
				showL.Add(new ScaleYInterpolation(l_body.transform, 2.657363f, shortShowDuration, Ease.OutCubic));
				
				show = showL;
				
				return l_root;
			case Letter.P:
				
				// ------ CREATE ROOT-----
				
				GameObject p_root = new GameObject("P Letter");
				
				// ------ CREATE OBJECTS ------
				
				// --- body ----
				
				Circle p_body = Circle.GenerateGameObject();
				p_body.name = "body";
				p_body.numSegments = 64;
				p_body.outRadius = 1;
				p_body.inRadius = p_body.outRadius - letterThickness;
				p_body.Init();
				p_body.transform.parent = p_root.transform;
				p_body.transform.ResetLocal();
				p_body.transform.rotation = Quaternion.LookRotation(Vector3.forward, Vector3.left);
				p_body.color = color;
				
				
				
				p_body.space = 2*Mathf.PI;
				
				// --- middle----
				
				GameObject p_middle_quad;
				GameObject p_middle = GeneratePivotedQuad(Vector3.up, out p_middle_quad);
				p_middle.transform.parent = p_root.transform;
				p_middle.transform.ResetLocal();
				p_middle.transform.localScale = new Vector3(letterThickness, 0, 1);
				// Mirroring A, this x centres P's bar on the left side of the ring's stroke.
				p_middle.transform.localPosition = new Vector3(-1 + letterThickness*0.5f, 0.002f, 0);
				p_middle_quad.GetComponent<Renderer>().material.color = color;
				
				// ------ ANIMATIONS -------
				
				// --- show ---
				
				var showP = new ActionList();
				showP.name = "show P";
				showP.Add (new Circle.SpaceInterpolation(p_body, 0, growDuration, Ease.OutQuad));
				// The bar grows 1.68 downward from near y = 0, which takes it past the bottom of
				// the ring at y = -1.
				showP.Add (new ScaleYInterpolation(p_middle.transform, 1.68f, shortShowDuration, Ease.OutCubic));
				show = showP;
				
				return p_root;
			case Letter.R:
				
				// ------ CREATE ROOT-----
				
				GameObject r_root = new GameObject("R Letter");
				
				// ------ CREATE OBJECTS ------
				
				// --- curve ----
				
				Circle r_curve = Circle.GenerateGameObject();
				r_curve.name = "curve";
				r_curve.numSegments = 64;
				r_curve.outRadius = 1;
				r_curve.inRadius = r_curve.outRadius - letterThickness;
				r_curve.Init();
				r_curve.transform.parent = r_root.transform;
				r_curve.transform.ResetLocal();
				r_curve.transform.Rotate(Vector3.forward*90);
				r_curve.color = color;
				
				
				
				r_curve.space = 2*Mathf.PI;
				
				// --- middle----
				
				GameObject r_middle_quad;
				GameObject r_middle = GeneratePivotedQuad(Vector3.up, out r_middle_quad);
				r_middle.transform.parent = r_root.transform;
				r_middle.transform.ResetLocal();
				r_middle.transform.localScale = new Vector3(letterThickness, 0, 1);
				r_middle.transform.localPosition = new Vector3(-1 + letterThickness*0.5f, 0.025939047f, 0);
				r_middle_quad.GetComponent<Renderer>().material.color = color;
				
				// ------ ANIMATIONS -------
				
				// --- show ---
				
				var showR = new ActionList();
				showR.name = "show R";
				// R's arc is turned 90 degrees and ends at space -1.5π, unlike the end value of 0
				// used for A and P.
				showR.Add (new Circle.SpaceInterpolation(r_curve, -1.5f*Mathf.PI, growDuration, Ease.OutQuad));
				showR.Add (new ScaleYInterpolation(r_middle.transform, 1.018939f, shortShowDuration, Ease.Linear));
				show = showR;
				
				return r_root;
			case Letter.S:
				
				// ------ CREATE ROOT-----
				
				GameObject s_root = new GameObject("S Letter");
				
				// ------ CREATE OBJECTS ------
				
				// --- upper circle ----
				
				Circle s_upperCircle = Circle.GenerateGameObject();
				s_upperCircle.name = "upper circle";
				s_upperCircle.numSegments = 64;
				// For the upper bowl, thickness 0.2 gives outer radius 0.51, inner radius 0.31 and
				// centre y 0.41, so its lower stroke spans y -0.1 to 0.1.
				s_upperCircle.outRadius = (1.84f + letterThickness)*0.25f;
				s_upperCircle.inRadius = s_upperCircle.outRadius - letterThickness;
				s_upperCircle.Init();
				s_upperCircle.transform.parent = s_root.transform;
				s_upperCircle.transform.ResetLocal();
				s_upperCircle.transform.localPosition = new Vector3(0, s_upperCircle.outRadius - letterThickness*0.5f, 0);
				s_upperCircle.transform.Rotate(Vector3.forward*183.8822f);
				s_upperCircle.color = color;
				
				
				s_upperCircle.space = 2*Mathf.PI;
				s_upperCircle.angleOffset = 4.2f;
				
				// --- bottom circle ----
				
				Circle s_bottomCircle = Circle.GenerateGameObject();
				s_bottomCircle.name = "bottom circle";
				s_bottomCircle.numSegments = 64;
				s_bottomCircle.outRadius = (2f + letterThickness)*0.25f;
				s_bottomCircle.inRadius = s_bottomCircle.outRadius - letterThickness;
				s_bottomCircle.Init();
				s_bottomCircle.transform.parent = s_root.transform;
				s_bottomCircle.transform.ResetLocal();
				// For the lower bowl, thickness 0.2 gives outer radius 0.55 and centre y -0.45.
				// Its outer edge touches y = -1 and its top stroke spans -0.1 to 0.1, overlapping
				// the upper bowl's stroke.
				s_bottomCircle.transform.localPosition = new Vector3(0, -1 + s_bottomCircle.outRadius, 0);
				s_bottomCircle.transform.Rotate(Vector3.forward*4.343902f);
				s_bottomCircle.color = color;
				
				
				s_bottomCircle.space = -2*Mathf.PI;
				
				// ------ ANIMATIONS -------
				
				// --- show ---
				
				var showS = new ActionList();
				showS.name = "show R";
				// The two bowls animate with opposite signs, from ±2π to ±2.07.
				showS.Add (new Circle.SpaceInterpolation(s_upperCircle, 2.07f, growDuration, Ease.Linear));
				showS.Add (new Circle.SpaceInterpolation(s_bottomCircle, -2.07f, growDuration, Ease.OutQuad));
				show = showS;
				
				return s_root;
			}
			return null;
			
		}
		
		/// <summary>
		/// Wraps a collider-less unit quad in an empty holder and offsets it half a unit opposite
		/// offsetDir. The holder's origin is then the quad's edge on the offsetDir side, so scaling
		/// the holder stretches the quad away from that edge. It returns the holder and hands the
		/// quad out so the caller can colour it.
		/// </summary>
		static GameObject GeneratePivotedQuad(Vector3 offsetDir, out GameObject quad) {
			GameObject hold = new GameObject();
			quad=GameObject.CreatePrimitive(PrimitiveType.Quad);
			quad.GetComponent<Renderer>().material = new Material(ShaderUtils.diffuse);
			
			GameObject.Destroy(quad.GetComponent<Collider>());
			quad.transform.parent = hold.transform;
			quad.transform.localPosition = -offsetDir.normalized * 0.5f;
			
			return hold;
		}
	}
	
}
