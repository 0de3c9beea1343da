/*
 * Runs the same two-text countdown as the ring version, but its progress border is a RoundedQuad,
 * optionally the border of a ButtonIcon. When a button is given, Hide goes through the button's
 * own hide action, and SetNumStages re-enables the button at zero alpha. In that case the freshly
 * built countdown also fades the button's content in when the count reaches 0 and out again when
 * it leaves 0. Init builds the reusable tweens; UpdateCountDown retargets them and swaps which
 * TextMesh is foreground, while GenerateUpdateCountDown builds new actions for each step.
 */
using System;
using UnityEngine;
using flatHeroes;

namespace lemon.flat
{
	public class CountDownRoundedQuad : LemonObject
	{

		/// <summary>
		/// Direction of the number slide; it is reversed when the stage rises.
		/// </summary>
		public Vector3 appearDirection = Vector3.right;
		public float appearOffset = 0.06f;
		/// <summary>
		/// Used only while Init builds the react tweens.
		/// </summary>
		public float colorReactTime = 0.08f;

		public BorderMode borderMode = BorderMode.ToFill;
		/// <summary>
		/// Each stage maps to an arc of 2π/numStages on the border's space value.
		/// </summary>
		public int numStages = 3;


		private RoundedQuad m_border;
		/// <summary>
		/// Null when the object is built through Init(RoundedQuad), and every button step below is
		/// then skipped.
		/// </summary>
		private ButtonIcon m_button;
		private TextMesh m_textA;
		private TextMesh m_textB;
		/// <summary>
		/// One of these points at m_textA and the other at m_textB at all times; each real update
		/// swaps them.
		/// </summary>
		private TextMesh m_currentText;
		private TextMesh m_backgroundText;
		private int m_currentStage;
		/// <summary>
		/// Starts at 0 and is written only by the update methods.
		/// </summary>
		private int m_previousStage;

		/// <summary>
		/// A single list of reused tweens that UpdateCountDown re-points and returns each time.
		/// </summary>
		private ActionParallelList m_updateCountDownAnimation;
		private TextMeshColorAlphaInterpolation m_dissapearText;
		private TextMeshColorAlphaInterpolation m_apearText;
		private PositionInterpolation m_elevateOutText;
		private PositionInterpolation m_elevateInText;
		private RoundedQuad.SpaceInterpolation m_borderAction;
		/// <summary>
		/// True exactly while m_textA is foreground; m_reactColor shares this rule.
		/// </summary>
		private GenericConditinalAction m_showForegroundText;

		private GenericConditinalAction m_reactColor;
		private TextMeshColorInterpolation m_colorReactTextInA;
		private TextMeshColorInterpolation m_colorReactTextInB;
		private TextMeshColorInterpolation m_colorReactTextOutA;
		private TextMeshColorInterpolation m_colorReactTextOutB;
		/// <summary>
		/// These animate the renderer material of this object.
		/// </summary>
		private ColorMaterialInterpolation m_colorReactInCircle;
		private ColorMaterialInterpolation m_colorReactOutCircle;

		public enum BorderMode {ToEmpty, ToFill};

		public RoundedQuad border
		{
			get{return m_border;}
		}

		/// <summary>
		/// Refers to the foreground text, which changes at each update.
		/// </summary>
		public string text
		{
			get{
				return m_currentText.text;
			}

			set{ m_currentText.text = value;}
		}

		/// <summary>
		/// Stored only; the value is clamped when an update method runs.
		/// </summary>
		public int currentStage
		{
			get{return m_currentStage;}
			set{ m_currentStage = value;}
		}

		/// <summary>
		/// Makes a GameObject with a mesh renderer for the react tweens and wires it to the
		/// button's border through Init(ButtonIcon).
		/// </summary>
		public static CountDownRoundedQuad GenerateObject(ButtonIcon button)
		{
			GameObject go = new GameObject();
			UnityEngine.Object.Destroy(go.GetComponent<Collider>());
			go.AddComponent<MeshFilter>();
			go.AddComponent<MeshRenderer>();
			CountDownRoundedQuad circle = go.AddComponent<CountDownRoundedQuad>();
			circle.Init(button);
			return circle;
		}

		/// <summary>
		/// Builds and returns a CountDownCircle with its own ring, not a CountDownRoundedQuad.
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

		/// <summary>
		/// The button is recorded first so that Init(RoundedQuad) sees it and routes hiding through
		/// the button.
		/// </summary>
		public void Init(ButtonIcon button){
			m_button = button;
			Init(button.borderSquare);
		}

		public void Init(RoundedQuad roundedQuad) {
			// The stage starts at numStages while text A shows numStages-1; both texts begin
			// transparent.
			m_currentStage = numStages;

			// Created at x=1000 and then parented; assigning the parent keeps the world transform,
			// so the 0.01 scale set beforehand holds in world space.
			m_textA = Instantiate(Resources.Load("simple3DTextFancyFont",typeof(TextMesh)),Vector3.right*1000,Quaternion.identity) as TextMesh;
			m_textA.color = new Color(0,0,0,0);
			m_textA.text = (numStages-1).ToString();
			
			m_textA.fontSize = 60;
			
			m_textA.transform.localScale = Vector3.one*0.01f;
			m_textA.transform.parent = transform;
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
			
			
			// The quad is used as given, with its material switched to the Diffuse shader and its
			// color set to white.
			m_border = roundedQuad;
			m_border.GetComponent<Renderer>().material.shader = Shader.Find("Diffuse");
			m_border.color = Color.white;


			// Shared by the countdown list and by Show; UpdateCountDown calls Set on it at each
			// step.
			m_borderAction = new RoundedQuad.SpaceInterpolation(m_border,Mathf.PI*2,0.3F,Ease.OutCubic);
			m_apearText = new TextMeshColorAlphaInterpolation(m_textA,1,0.2F,Ease.InQuad);
			m_dissapearText = new TextMeshColorAlphaInterpolation(m_textB,0,0.2F,Ease.InQuad);
			// Placeholder tweens aimed at text A with no travel until UpdateCountDown targets
			// them.
			m_elevateOutText = new PositionInterpolation(m_currentText.transform,Vector3.zero,Vector3.zero,0.3F,Ease.OutSin);
			m_elevateInText = new PositionInterpolation(m_currentText.transform,Vector3.zero,Vector3.zero,0.3F,Ease.OutSin);
			
			m_updateCountDownAnimation = new ActionParallelList();
			m_updateCountDownAnimation.Add(m_borderAction);
			m_updateCountDownAnimation.Add(m_elevateOutText);
			m_updateCountDownAnimation.Add(m_dissapearText);
			m_updateCountDownAnimation.Add(m_elevateInText);
			m_updateCountDownAnimation.Add(m_apearText);


			// With a button, the button's own hide action takes the place of closing the quad to a
			// full 2π span.
			if(m_button!= null){
				m_hide.Add(m_button.HideCore());
			}else{
				m_hide.Add(new RoundedQuad.SpaceInterpolation(m_border, Mathf.PI*2, 0.2F, Ease.OutSin));
			}
			
			m_hide.Add(new TextMeshColorAlphaInterpolation(m_textA,0,0.2F,Ease.InQuad));
			m_hide.Add(new TextMeshColorAlphaInterpolation(m_textB,0,0.2F,Ease.InQuad));

			// The condition picks the A fade-in or the B fade-in.
			m_showForegroundText = new GenericConditinalAction(new TextMeshColorAlphaInterpolation(m_textA,1,0.2F,Ease.InQuad),new TextMeshColorAlphaInterpolation(m_textB,1,0.2F,Ease.InQuad));
			m_showForegroundText.condition = true;
			
			m_show.Add(m_borderAction);
			m_show.Add(m_showForegroundText);
			
			
			// Each react pulse tints a text and, 0.04 s later, this object's material, holds for
			// 0.1 s and tints back. With a 0.08 s react time the material tween ends 0.12 s after
			// the pulse starts.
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
			
			// reactA acts on text A and reactB on text B; m_reactColor selects one of them through
			// the shared condition.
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
			// Converts a screen point to world space at depth 2 from the main camera.
			transform.position = Camera.main.ScreenToWorldPoint(new Vector3(x,y,2));
		}

		public override Action Show(){ return m_show;}
		public override Action Hide(){ return m_hide;}
		public Action ColorReact(){return m_reactColor;}

		/// <summary>
		/// Outside trailerStageHowTo mode the texts keep their own alpha, so a faded-out text stays
		/// invisible. The color is also what the react pulse returns to.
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
			m_border.color = color;
			m_colorReactOutCircle.Set(color);
			m_colorReactTextOutA.Set(color);
			m_colorReactTextOutB.Set(color);
			
		}
		
		/// <summary>
		/// Target color of the react pulse's tint-in.
		/// </summary>
		public void UpdateReactColor(Color color){
			m_colorReactInCircle.Set(color);
			m_colorReactTextInA.Set(color);
			m_colorReactTextInB.Set(color);
		}
		
		/// <summary>
		/// Returns to the initial layout for the new count; text B's position and m_previousStage
		/// are left as they are.
		/// </summary>
		public void SetNumStages(int stages){
			numStages = stages;
			
			m_currentStage = numStages;
			m_currentText.text = (numStages-1).ToString();
			m_border.space = Mathf.PI*2;
			m_showForegroundText.condition = true;
			m_reactColor.condition = true;
			m_textA.transform.localPosition = Vector3.zero;
			m_textA.color  = new Color(m_textA.color.r,m_textA.color.g,m_textA.color.b,0);
			m_textB.color  = new Color(m_textB.color.r,m_textB.color.g,m_textB.color.b,0);
			m_currentText = m_textA;
			m_backgroundText = m_textB;
			
			// Rebuilds the border mesh so the full span is visible immediately.
			m_border.UpdateVertices();


			// With a button, sets lemonActive to false and alpha to 0, then re-enables the
			// button's GameObject.
			if(m_button!=null){
				m_button.lemonActive = false;
				m_button.color = new Color(m_button.color.r,m_button.color.g,m_button.color.b,0);
				m_button.gameObject.SetActive(true);
			}
		}
		
		/// <summary>
		/// A direct write with no animation; stage 0 shows blank.
		/// </summary>
		public void UpdateForegroundText(){
			if (m_currentStage == 0) {
				m_currentText.text = string.Empty;
			} else {
				m_currentText.text = (m_currentStage).ToString();
			}
		}
		
		public Action UpdateCountDown(){
			// Clamped to 0..numStages; the check below compares the raw value.
			int newStage = Mathf.Clamp(m_currentStage,0,numStages);
			
			// No change: the list is returned with its last settings untouched.
			if(m_currentStage == m_previousStage){
				m_currentStage = newStage;
				return m_updateCountDownAnimation;
			}
			
			m_currentStage = newStage;
			
			float angle = 0;
			
			switch(borderMode){
				
			case BorderMode.ToEmpty:
				// With 4 stages and newStage 1, ToEmpty gives 2π/4·3 ≈ 4.71 rad and ToFill gives
				// 2π/4·1 ≈ 1.57 rad.
				angle = (Mathf.PI*2)/numStages*(numStages-newStage);
				break;
			case BorderMode.ToFill:
				angle = (Mathf.PI*2)/numStages*(newStage);
				break;
			}
			// Starts from the border's current space.
			m_borderAction.Set(m_border.space,angle);
			
			// Counting down moves along appearDirection, counting up moves against it.
			Vector3 dir = m_currentStage < m_previousStage ? appearDirection : -appearDirection;
			
			m_elevateOutText.Set(m_currentText.transform);
			m_elevateOutText.Set(Vector3.zero,dir*appearOffset);
			m_dissapearText.target = m_currentText;
			
			m_elevateInText.Set(m_backgroundText.transform);
			m_elevateInText.Set(-dir*appearOffset,Vector3.zero);
			m_apearText.target = m_backgroundText;
			
			
			// The new number is written into the background text, which becomes foreground after
			// the swap.
			if(m_currentStage ==0){
				m_backgroundText.text = string.Empty;
			}else{
				m_backgroundText.text = (m_currentStage).ToString();
			}
			
			TextMesh swapp = m_currentText;
			m_currentText = m_backgroundText;
			m_backgroundText = swapp;
			
			// The flip keeps the Show fade and the react pulse on the foreground text.
			m_showForegroundText.condition = !m_showForegroundText.condition;
			m_reactColor.condition = !m_reactColor.condition;
			m_previousStage = m_currentStage;
			
			return m_updateCountDownAnimation;
			
		}
		
		/// <summary>
		/// Builds new actions on each call; the border always uses the ToFill angle and the new
		/// text is applied by an action in the list. The button content steps are added only when
		/// m_button is set.
		/// </summary>
		public Action GenerateUpdateCountDown(){
			int newStage = Mathf.Clamp(m_currentStage,0,numStages);
			
			if(m_currentStage == m_previousStage){
				m_currentStage = newStage;
				// An unchanged stage gives Action.dummy.
				return Action.dummy;
			}
			
			m_currentStage = newStage;
			
			ActionParallelList list = new ActionParallelList();
			
			float angle = (Mathf.PI*2)/numStages*(newStage);
			
			list.Add(new RoundedQuad.SpaceInterpolation(m_border,m_border.space,angle,0.3f,Ease.OutCubic));
			
			Vector3 dir = m_currentStage < m_previousStage ? appearDirection : -appearDirection;
			list.Add(new PositionInterpolation(m_currentText.transform,Vector3.zero,dir*appearOffset,0.3F,Ease.OutSin));
			list.Add(new TextMeshColorAlphaInterpolation(m_currentText,0,0.2F,Ease.InQuad));
			
			list.Add(new PositionInterpolation(m_backgroundText.transform,-dir*appearOffset,Vector3.zero,0.3F,Ease.OutSin));
			list.Add(new TextMeshColorAlphaInterpolation(m_backgroundText,1,0.2F,Ease.InQuad));
			
			// Reaching 0 fades the button content in after 0.07 s.
			if(m_currentStage ==0){
				list.Add(new TextMeshSetText(m_backgroundText, string.Empty));
				if(m_button!=null){
					list.Add(new DelayedAction(m_button.GetContentFadeIn(),0.07f));
				}
			}else{
				list.Add(new TextMeshSetText(m_backgroundText, (m_currentStage).ToString()));
				// Leaving 0 deactivates the button and fades its content out. m_previousStage
				// still holds the old stage here because it is updated further down. Since it
				// starts at 0 and SetNumStages does not reset it, the first nonzero step after
				// construction also takes this branch.
				if(m_previousStage==0 && m_button!=null){
					list.Add(m_button.lemonDeactivateAction);
					list.Add(m_button.GetContentFadeOut());
				}
			}
			
			TextMesh swapp = m_currentText;
			m_currentText = m_backgroundText;
			m_backgroundText = swapp;
			

			m_showForegroundText.condition = !m_showForegroundText.condition;
			m_reactColor.condition = !m_reactColor.condition;
			m_previousStage = m_currentStage;

			// At stage 0 the button's activate action is sequenced in an ActionList after the
			// whole parallel transition, so it runs only once the transition is done.
			if(m_currentStage == 0 && m_button != null){
				ActionList list2 = new ActionList();
				list2.Add(list);
				list2.Add(m_button.lemonActivateAction);
				return list2;
			}
			
			return list;
		}
	}
}
