/*
 * Drives a numeric countdown shown inside a thin ring. Two TextMesh objects take turns as the
 * visible (foreground) number and the next (background) number, and the ring's drawn span tracks
 * the stage. Init builds every reusable tween once. UpdateCountDown re-aims those tweens at the
 * current pair of texts, writes the new number into the background text, swaps the two references
 * and returns the same parallel animation. GenerateUpdateCountDown performs the same step with
 * freshly built actions. Callers set currentStage first and then ask for an update; SetNumStages
 * returns everything to the starting layout.
 */
using System;
using UnityEngine;
using flatHeroes;

namespace lemon.flat
{
	public class CountDownCircle : LemonObject
	{

		/// <summary>
		/// Direction of the number slide: the outgoing text moves along it and the incoming one
		/// arrives from the opposite side, and both are reversed when the stage goes up.
		/// </summary>
		public Vector3 appearDirection = Vector3.right;
		/// <summary>
		/// Distance in local units, so when counting down with the defaults the outgoing text ends
		/// at (0.06,0,0) and the incoming one starts at (-0.06,0,0).
		/// </summary>
		public float appearOffset = 0.06f;
		/// <summary>
		/// Read only in Init, where it sets the duration of the six color-react tweens, so changing
		/// it afterwards does not affect them.
		/// </summary>
		public float colorReactTime = 0.08f;

		public BorderMode borderMode = BorderMode.ToFill;
		/// <summary>
		/// Each stage is an equal arc of 2π/numStages on the ring's space value.
		/// </summary>
		public int numStages = 3;

		private Circle m_borderCircle;
		private TextMesh m_textA;
		private TextMesh m_textB;
		/// <summary>
		/// At all times one of these two points at m_textA and the other at m_textB; every real
		/// update swaps them.
		/// </summary>
		private TextMesh m_currentText;
		private TextMesh m_backgroundText;
		/// <summary>
		/// Starts at 0 and is written only by the two update methods, so it holds the stage of the
		/// last real transition.
		/// </summary>
		private int m_currentStage;
		private int m_previousStage;

		/// <summary>
		/// Reused on every call: it holds the ring tween and the four text tweens, which
		/// UpdateCountDown re-points before returning this same list.
		/// </summary>
		private ActionParallelList m_updateCountDownAnimation;
		private TextMeshColorAlphaInterpolation m_dissapearText;
		private TextMeshColorAlphaInterpolation m_apearText;
		private PositionInterpolation m_elevateOutText;
		private PositionInterpolation m_elevateInText;
		private Circle.SpaceInterpolation m_borderAction;
		/// <summary>
		/// Its condition is true exactly while m_textA is foreground: it starts true with A current
		/// and flips on every swap. m_reactColor follows the same rule.
		/// </summary>
		private GenericConditinalAction m_showForegroundText;

		private GenericConditinalAction m_reactColor;
		/// <summary>
		/// The In tweens go to the react color (red until UpdateReactColor is called). The Out
		/// tweens go back to the color last passed to SetColor. All of them start from the current
		/// value.
		/// </summary>
		private TextMeshColorInterpolation m_colorReactTextInA;
		private TextMeshColorInterpolation m_colorReactTextInB;
		private TextMeshColorInterpolation m_colorReactTextOutA;
		private TextMeshColorInterpolation m_colorReactTextOutB;
		private ColorMaterialInterpolation m_colorReactInCircle;
		private ColorMaterialInterpolation m_colorReactOutCircle;

		public enum BorderMode {ToEmpty, ToFill};

		public Circle borderCircle
		{
			get{return m_borderCircle;}
		}

		/// <summary>
		/// Addresses whichever text is foreground at the moment, so after an update it reads or
		/// writes the other TextMesh.
		/// </summary>
		public string text
		{
			get{
				return m_currentText.text;
			}

			set{ m_currentText.text = value;}
		}

		/// <summary>
		/// Only stores the value; nothing moves until an update method runs, and that method clamps
		/// the value to 0..numStages.
		/// </summary>
		public int currentStage
		{
			get{return m_currentStage;}
			set{ m_currentStage = value;}
		}

		/// <summary>
		/// Adds a mesh renderer because the react tweens animate this object's own material, then
		/// builds the ring through the parameterless Init.
		/// </summary>
		public static CountDownCircle GenerateObject()
		{
			GameObject go = new GameObject();
			UnityEngine.Object.Destroy(go.GetComponent<Collider>());
			go.AddComponent<MeshFilter>();
			go.AddComponent<MeshRenderer>();
			CountDownCircle circle = go.AddComponent<CountDownCircle>();
			circle.Init();
			return circle;
		}

		public void Init()
		{
			// Loads the circle prefab from Resources and configures an instantiated copy.
			Circle circle = (Circle)Resources.Load("circle",typeof(Circle));
			m_borderCircle = Instantiate(circle);
			m_borderCircle.outRadius = 0.04f;
			// The ring thickness is 3.5% of the outer radius: 0.04 - 0.0014 = 0.0386.
			m_borderCircle.inRadius = (float)(0.04f - 0.04f*0.035);
			m_borderCircle.numSegments = 64;
			// A full 2π span, so the ring starts closed.
			m_borderCircle.space = Mathf.PI*2;
			m_borderCircle.Init();
			m_borderCircle.transform.parent = transform;
			m_borderCircle.transform.ResetLocal();
			// Init(Circle) sets the ring color to white right after this, so the palette color
			// does not survive.
			m_borderCircle.color = StyleManager.currentPalette.special;
			
			Init(m_borderCircle);
		}


		/// <summary>
		/// Builds the two number texts, adopts borderCircle as the ring and creates every tween
		/// used by Show, Hide, the countdown and the color react. Both texts start fully
		/// transparent; A holds numStages-1 and B is empty.
		/// </summary>
		public void Init(Circle borderCircle) {
			m_currentStage = numStages;
			// Spawned far off at x=1000 and then parented; assigning a parent keeps the world
			// transform, so the 0.01 scale set first stays the world scale.
			m_textA = Instantiate(Resources.Load("simple3DTextFancyFont",typeof(TextMesh)),Vector3.right*1000,Quaternion.identity) as TextMesh;
			m_textA.color = new Color(0,0,0,0);
			m_textA.text = (numStages-1).ToString();

			m_textA.fontSize = 60;

			m_textA.transform.localScale = Vector3.one*0.01f;
			m_textA.transform.parent = transform;
			// Local zero is the rest spot that the slide tweens leave from and return to.
			m_textA.transform.localPosition =Vector3.zero;

			m_currentText = m_textA;

			m_textB = Instantiate(Resources.Load("simple3DTextFancyFont",typeof(TextMesh)),Vector3.right*1000,Quaternion.identity) as TextMesh;
			m_textB.color = new Color(0,0,0,0);
			m_textB.text = string.Empty;

			m_textB.fontSize = 60;
			
			m_textB.transform.localScale = Vector3.one*0.01f;
			m_textB.transform.parent = transform;
			m_textB.transform.localPosition = Vector3.zero;

			m_backgroundText = m_textB;


			m_borderCircle = borderCircle;
			m_borderCircle.GetComponent<Renderer>().material.shader = Shader.Find("Diffuse");
			m_borderCircle.color = Color.white;


			// This ring tween sits both in the countdown list and in Show, and UpdateCountDown
			// calls Set on it at each step.
			m_borderAction = new Circle.SpaceInterpolation(m_borderCircle,Mathf.PI*2,0.3F,Ease.OutCubic);
			m_apearText = new TextMeshColorAlphaInterpolation(m_textA,1,0.2F,Ease.InQuad);
			m_dissapearText = new TextMeshColorAlphaInterpolation(m_textB,0,0.2F,Ease.InQuad);
			// Both slide tweens start aimed at text A with zero travel; they only get real targets
			// in UpdateCountDown.
			m_elevateOutText = new PositionInterpolation(m_currentText.transform,Vector3.zero,Vector3.zero,0.3F,Ease.OutSin);
			m_elevateInText = new PositionInterpolation(m_currentText.transform,Vector3.zero,Vector3.zero,0.3F,Ease.OutSin);

			m_updateCountDownAnimation = new ActionParallelList();
			m_updateCountDownAnimation.Add(m_borderAction);
			m_updateCountDownAnimation.Add(m_elevateOutText);
			m_updateCountDownAnimation.Add(m_dissapearText);
			m_updateCountDownAnimation.Add(m_elevateInText);
			m_updateCountDownAnimation.Add(m_apearText);
			

			// Hide opens the ring to a full 2π span and fades both texts out together.
			m_hide.Add(new Circle.SpaceInterpolation(m_borderCircle,Mathf.PI*2,0.2F,Ease.OutSin));
			m_hide.Add(new TextMeshColorAlphaInterpolation(m_textA,0,0.2F,Ease.InQuad));
			m_hide.Add(new TextMeshColorAlphaInterpolation(m_textB,0,0.2F,Ease.InQuad));

			// The condition chooses the A fade or the B fade; true pairs with A being foreground.
			m_showForegroundText = new GenericConditinalAction(new TextMeshColorAlphaInterpolation(m_textA,1,0.2F,Ease.InQuad),new TextMeshColorAlphaInterpolation(m_textB,1,0.2F,Ease.InQuad));
			m_showForegroundText.condition = true;

			m_show.Add(m_borderAction);
			m_show.Add(m_showForegroundText);


			// These react tweens animate this object's renderer material, not the ring's.
			m_colorReactInCircle = new ColorMaterialInterpolation(GetComponent<Renderer>().material,Color.red,colorReactTime,Ease.InQuartic);
			m_colorReactInCircle.useCurrentValueAsStart = true;
			m_colorReactTextInA = new TextMeshColorInterpolation(m_textA,Color.red,colorReactTime,Ease.InQuartic);
			m_colorReactTextInA.useCurrentValueAsStart = true;
			m_colorReactTextInB = new TextMeshColorInterpolation(m_textB,Color.red,colorReactTime,Ease.InQuartic);
			m_colorReactTextInB.useCurrentValueAsStart = true;

			m_colorReactOutCircle = new ColorMaterialInterpolation(GetComponent<Renderer>().material,Color.red,colorReactTime,Ease.InQuartic);
			m_colorReactOutCircle.useCurrentValueAsStart = true;
			m_colorReactTextOutA = new TextMeshColorInterpolation(m_textA,Color.red,colorReactTime,Ease.InQuartic);
			m_colorReactTextOutA.useCurrentValueAsStart = true;
			m_colorReactTextOutB = new TextMeshColorInterpolation(m_textB,Color.red,colorReactTime,Ease.InQuartic);
			m_colorReactTextOutB.useCurrentValueAsStart = true;

			// Each group tints the text at once and the material 0.04 s later, so with the default
			// 0.08 s react time the material tween ends 0.12 s after the group starts.
			var colorInA = new ActionParallelList();
			colorInA.Add(m_colorReactTextInA);
			colorInA.Add(new DelayedAction(m_colorReactInCircle,0.04F));

			var colorInB = new ActionParallelList();
			colorInB.Add(m_colorReactTextInB);
			colorInB.Add(new DelayedAction(m_colorReactInCircle,0.04F));

			var colorOutA = new ActionParallelList();
			colorOutA.Add(m_colorReactTextOutA);
			colorOutA.Add(new DelayedAction(m_colorReactOutCircle,0.04F));

			var colorOutB = new ActionParallelList();
			colorOutB.Add(m_colorReactTextOutB);
			colorOutB.Add(new DelayedAction(m_colorReactOutCircle,0.04F));

			// One pulse is tint in, hold 0.1 s, then tint back. There is an A version and a B
			// version so the pulse reaches whichever text is foreground.
			var reactA = new ActionList();
			reactA.Add(colorInA);
			reactA.Add(new WaitAction(0.1F));
			reactA.Add(colorOutA);
			
			var reactB = new ActionList();
			reactB.Add(colorInB);
			reactB.Add(new WaitAction(0.1F));
			reactB.Add(colorOutB);
			

			m_reactColor = new GenericConditinalAction(reactA,reactB);
			
		}

		public void SetPosition2D(float x, float y)
		{
			// x and y are screen pixels; a z of 2 places the object two world units in front of
			// the main camera.
			transform.position = Camera.main.ScreenToWorldPoint(new Vector3(x,y,2));
		}

		public override Action Show(){ return m_show;}
		public override Action Hide(){ return m_hide;}
		public Action ColorReact(){return m_reactColor;}

		/// <summary>
		/// When trailerStageHowTo is on, the texts take the color including its alpha. Otherwise
		/// each text keeps its current alpha, so a hidden text stays hidden. The color also becomes
		/// the one the react pulse returns to.
		/// </summary>
		public override void SetColor(Color color) {
			base.SetColor(color);
			if(TestSettings.Get().trailerStageHowTo){
				m_textA.color = color;
				m_textB.color = color;
			}else{
				m_textA.color = color.CopyWithAlpha(m_textA.color.a);
				m_textB.color = color.CopyWithAlpha(m_textB.color.a);
			}
			m_borderCircle.color = color;
			m_colorReactOutCircle.Set(color);
			m_colorReactTextOutA.Set(color);
			m_colorReactTextOutB.Set(color);

		}

		/// <summary>
		/// Sets the color the react pulse tints toward.
		/// </summary>
		public void UpdateReactColor(Color color){
			m_colorReactInCircle.Set(color);
			m_colorReactTextInA.Set(color);
			m_colorReactTextInB.Set(color);
		}

		/// <summary>
		/// Resets to the starting layout for a new stage count: full ring, A as foreground with
		/// alpha 0 and text stages-1, and both conditions true. Only A's position is reset, and
		/// m_previousStage is left as it was.
		/// </summary>
		public void SetNumStages(int stages){
			numStages = stages;

			m_currentStage = numStages;
			m_currentText.text = (numStages-1).ToString();
			m_borderCircle.space = Mathf.PI*2;
			m_showForegroundText.condition = true;
			m_reactColor.condition = true;
			m_textA.transform.localPosition = Vector3.zero;
			m_textA.color  = new Color(m_textA.color.r,m_textA.color.g,m_textA.color.b,0);
			m_textB.color  = new Color(m_textB.color.r,m_textB.color.g,m_textB.color.b,0);
			m_currentText = m_textA;
			m_backgroundText = m_textB;

			// Rebuilds the mesh so the full span shows at once, without waiting for a tween.
			m_borderCircle.UpdateVertices();
		}

		/// <summary>
		/// Writes the current stage into the foreground text directly, with no animation; stage 0
		/// shows blank.
		/// </summary>
		public void UpdateForegroundText(){
			if (m_currentStage == 0) {
				m_currentText.text = string.Empty;
			} else {
				m_currentText.text = (m_currentStage).ToString();
			}
		}

		public Action UpdateCountDown(){
			// Clamping keeps the stage within 0..numStages. The check below compares the unclamped
			// value, so a currentStage of -1 against a previous 0 still runs a transition to 0.
			int newStage = Mathf.Clamp(m_currentStage,0,numStages);

			// No change: the list is returned without being reconfigured, so it still holds the
			// last transition's settings.
			if(m_currentStage == m_previousStage){
				m_currentStage = newStage;
				return m_updateCountDownAnimation;
			}

			m_currentStage = newStage;

			float angle = 0;

			switch(borderMode){

			case BorderMode.ToEmpty:
				// With 3 stages and newStage 1, ToEmpty gives 2π/3·2 ≈ 4.19 rad while ToFill gives
				// 2π/3·1 ≈ 2.09 rad.
				angle = (Mathf.PI*2)/numStages*(numStages-newStage);
				break;
			case BorderMode.ToFill:
				angle = (Mathf.PI*2)/numStages*(newStage);
				break;
			}
			// The tween starts from the ring's present span, so a step begun mid-animation sets
			// off from where the ring is.
			m_borderAction.Set(m_borderCircle.space,angle);

			Vector3 dir = m_currentStage < m_previousStage ? appearDirection : -appearDirection;

			// The outgoing foreground text slides from rest out by the offset while fading out;
			// the incoming background text slides from the opposite side to rest while fading in.
			m_elevateOutText.Set(m_currentText.transform);
			m_elevateOutText.Set(Vector3.zero,dir*appearOffset);
			m_dissapearText.target = m_currentText;

			m_elevateInText.Set(m_backgroundText.transform);
			m_elevateInText.Set(-dir*appearOffset,Vector3.zero);
			m_apearText.target = m_backgroundText;
			

			// The new number goes into the background text before the swap; stage 0 is blank.
			if(m_currentStage ==0){
				m_backgroundText.text = string.Empty;
			}else{
				m_backgroundText.text = (m_currentStage).ToString();
			}

			// After the swap the new number is foreground, so the text property and the next
			// update address it.
			TextMesh swapp = m_currentText;
			m_currentText = m_backgroundText;
			m_backgroundText = swapp;

			// Flipped with every swap so that the Show fade and the react pulse keep following the
			// foreground text.
			m_showForegroundText.condition = !m_showForegroundText.condition;
			m_reactColor.condition = !m_reactColor.condition;
			m_previousStage = m_currentStage;

			return m_updateCountDownAnimation;
			
		}

		/// <summary>
		/// Performs the same transition as UpdateCountDown but from new action objects, so lists
		/// returned earlier keep their own targets. The ring always uses the ToFill angle, and the
		/// new number is applied by a TextMeshSetText action in the list rather than at once.
		/// </summary>
		public Action GenerateUpdateCountDown(){
			int newStage = Mathf.Clamp(m_currentStage,0,numStages);
			
			if(m_currentStage == m_previousStage){
				m_currentStage = newStage;
				// An unchanged stage yields Action.dummy, whereas UpdateCountDown returns its
				// list.
				return Action.dummy;
			}

			m_currentStage = newStage;

			ActionParallelList list = new ActionParallelList();

			float angle = (Mathf.PI*2)/numStages*(newStage);

			list.Add(new Circle.SpaceInterpolation(m_borderCircle,m_borderCircle.space,angle,0.3f,Ease.OutCubic));

			Vector3 dir = m_currentStage < m_previousStage ? appearDirection : -appearDirection;
			list.Add(new PositionInterpolation(m_currentText.transform,Vector3.zero,dir*appearOffset,0.3F,Ease.OutSin));
			list.Add(new TextMeshColorAlphaInterpolation(m_currentText,0,0.2F,Ease.InQuad));

			list.Add(new PositionInterpolation(m_backgroundText.transform,-dir*appearOffset,Vector3.zero,0.3F,Ease.OutSin));
			list.Add(new TextMeshColorAlphaInterpolation(m_backgroundText,1,0.2F,Ease.InQuad));

			if(m_currentStage ==0){
				list.Add(new TextMeshSetText(m_backgroundText, string.Empty));
			}else{
				list.Add(new TextMeshSetText(m_backgroundText, (m_currentStage).ToString()));
			}

			TextMesh swapp = m_currentText;
			m_currentText = m_backgroundText;
			m_backgroundText = swapp;

			m_showForegroundText.condition = !m_showForegroundText.condition;
			m_reactColor.condition = !m_reactColor.condition;
			m_previousStage = m_currentStage;

			return list;
		}
	}
}
