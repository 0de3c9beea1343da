/*
 * Builds a boss icon over the base circle from a head shape and two crossed rounded bars named
 * bones. The show sequence first runs SetupIcon to load the current boss's contours, offsets and
 * colours. It then scales the head in and, in parallel, moves the bones to their offset, blends
 * the head and widens the bars. The icon also carries the same progress ring as the level icon,
 * plus a buzz shake whenever completion jumps sharply.
 */
using UnityEngine;

using lemon;
using lemon.runtime;
using lemon.flat;

namespace flatHeroes{
	public class AddonIconBoss : AddOnIcon{

		//Circle animation
		private float m_currentSpaceGoal;
		private Color m_currentColorGoal;
		private lemon.flat.CircleContour circleContourInA;
		private Circle.FillCircleAction m_animateSpaceGoal;
		private Circle.FillCircleAction m_animateSpaceGoalLong;
		private LemonObject.ColorObjectInterpolation m_colorInterpolation;
		private BuzzAction m_hitBuzz;
		
		private PositionInterpolation m_moveBonesDown;
		private Shape m_head;
		private Shape m_squareBoneA;
		private Shape m_squareBoneB;
		private QuadRoundedCornersContour roundedSquareContourBoneA;
		private QuadRoundedCornersContour roundedSquareContourBoneB;
		
		public AddonIconBoss(){}

		public static AddonIconBoss GenerateObject(){
			GameObject node = new GameObject("AddonIconBoss");
			AddonIconBoss icon = node.AddComponent<AddonIconBoss>();
			icon.Init();
			return icon;
		}
		
		public override void Init(){
			base.Init();
			// GenerateInfo runs before defaultNumVertices is read below and before SetupIcon asks
			// for the current boss info.
			BossIconsInfo.GenerateInfo();
			m_animateSpaceGoal 	= new Circle.FillCircleAction(m_circle, 0.1f);
			m_animateSpaceGoalLong	= new Circle.FillCircleAction(m_circle, 0.6f);
			m_colorInterpolation = new LemonObject.ColorObjectInterpolation(m_circle, Color.black, 0.2f, Ease.OutCirc);
			m_colorInterpolation.useCurrentValueAsStart = true;
			CoopFailScreen.s_levelRestartEvent.Subscribe(OnLevelRestart);
			Game.retryEvent.Subscribe(OnLevelRestart);
			CoopClearScreen.s_levelRetryEvent.Subscribe(OnLevelRestart);
			SaveLoadLevel.s_loadLevelEvent.Subscribe(OnLevelLoad);
			GameMode.onGameModeStart.Subscribe(OnLevelRestart);
			GameMode.onMatchCompletionChanged.Subscribe(OnEnemyAction);
			
			float s = 0.025f;
			roundedSquareContourBoneA = new QuadRoundedCornersContour();
			roundedSquareContourBoneA.cornerRadius = s;
			// Both bars start with zero width and only get width when the show sequence widens
			// them to 0.68.
			roundedSquareContourBoneA.width = 0;
			roundedSquareContourBoneA.height = 0.065f;
			
			roundedSquareContourBoneB = new QuadRoundedCornersContour();
			roundedSquareContourBoneB.cornerRadius = s;
			roundedSquareContourBoneB.width = 0;
			roundedSquareContourBoneB.height = roundedSquareContourBoneA.height;
			
			float radious = 0.15f;
			CircleContour circularContour = new CircleContour();
			circularContour.radious = radious;
			circularContour.numSegments = BossIconsInfo.defaultNumVertices;
			
			circularContour.transform.Rotate(Vector3.forward*60);

			circleContourInA = new CircleContour();
			// A zero-radius contour used as an empty inner contour when a boss has none.
			circleContourInA.radious = 0;
			circleContourInA.numSegments = BossIconsInfo.defaultNumVertices;
			
			// Hierarchy: scaleNode is scaled to 0.6 and shaken by m_hitBuzz, and it holds the head
			// and rotationNode. rotationNode holds the two bars tilted +28° and −28°, and
			// m_moveBonesDown moves it.
			Transform scaleNode = new GameObject().transform;
			scaleNode.SetParentAndReset(transform);
			
			m_head = Shape.GenerateGameObject();
			m_head.name = "head";
			// This circle is only a starting contour; SetupIcon replaces the head's outer contour
			// with the boss's own.
			m_head.SetOutContours(circularContour, circularContour);
			m_head.transform.SetParentAndReset(scaleNode);
			m_head.transform.localScale = Vector3.zero;
			m_head.GetComponent<Renderer>().material.shader = ShaderUtils.transparentDiffuse;

			Transform rotationNode = new GameObject().transform;
			rotationNode.SetParentAndReset(scaleNode);
			
			m_squareBoneA = Shape.GenerateGameObject();
			m_squareBoneA.name = "bone A";
			m_squareBoneA.transform.SetParentAndReset(rotationNode);
			m_squareBoneA.SetOutContour(roundedSquareContourBoneA);
			m_squareBoneA.GetComponent<Renderer>().material.shader = ShaderUtils.transparentDiffuse;

			m_squareBoneA.transform.Rotate(Vector3.forward*28);
			
			m_squareBoneB = Shape.GenerateGameObject();
			m_squareBoneB.name = "bone B";
			m_squareBoneB.transform.SetParentAndReset(rotationNode);
			m_squareBoneB.SetOutContour(roundedSquareContourBoneB);
			m_squareBoneB.GetComponent<Renderer>().material.shader = ShaderUtils.transparentDiffuse;
			m_squareBoneB.transform.Rotate(Vector3.back*28);
			
			scaleNode.transform.localScale = Vector3.one*0.6f;

			ActionParallelList headAppear = new ActionParallelList();
			m_moveBonesDown = new PositionInterpolation(rotationNode, Vector3.zero, 0.2f, Ease.OutQuad);
			// The bones move from wherever rotationNode currently sits to the end value that
			// SetupIcon writes.
			m_moveBonesDown.useCurrentValueAsStart = true;
			headAppear.Add(m_moveBonesDown);
			// SetupIcon sets the head's blend to 1, so this interpolation starts from the value
			// the head already has.
			headAppear.Add(new Shape.InterpolateBlend(m_head, 1, 0, 0.6f, Ease.OutQuadCubic));
			headAppear.Add(new QuadRoundedCornersContour.WidthInterpolation(roundedSquareContourBoneA, 0.68f, 0.4f, Ease.InCubic));
			headAppear.Add(new QuadRoundedCornersContour.WidthInterpolation(roundedSquareContourBoneB, 0.68f, 0.4f,  Ease.InCubic));
			
			ActionList sequence = new ActionList();
			// Setup must run first so the contours, head offset and bone target are current before
			// anything animates.
			sequence.Add(new DelegateAction(SetupIcon));
			// The head grows from scale 0 to 1 over 0.3 with an overshoot ease, and only then does
			// the parallel head/bone animation run.
			sequence.Add(new ScaleInterpolation(m_head.transform, 0, 1, 0.3f, Ease.OutBack));
			sequence.Add(headAppear);
			m_show.Add(sequence);
			
			m_hitBuzz = new BuzzAction(scaleNode.transform, 0.4f, 2, Vector3.right, 0.08f, Ease.OutQuintic);
			// The buzz uses TimeMode.Real instead of the default time mode.
			m_hitBuzz.timeMode = TimeMode.Real;

		}
		
		
		private void SetupIcon(){
			BossIconsInfo.IconInfo iconInfo = BossIconsInfo.GetCurrentBossInfo();

			// The head is reset to zero scale because the sequence scales it up again right after
			// this call.
			m_head.transform.localScale = Vector3.zero;
			m_head.transform.localPosition = iconInfo.headOffset;
			m_squareBoneA.transform.localScale = Vector3.one;
			m_squareBoneB.transform.localScale = Vector3.one;
			m_moveBonesDown.end = iconInfo.bonesOffset;

			m_head.SetOutContour(iconInfo.outContour);
			m_head.blend = 1;
			// Bosses without an inner contour use the zero-radius contour for both inner slots.
			if(iconInfo.inContour!=null){
				m_head.SetInContours(iconInfo.inContour, circleContourInA);
			}
			else{
				m_head.SetInContours(circleContourInA, circleContourInA);
			}
			
			
			// The head and both bars share the palette's special colour, and the bars are
			// re-enabled on every show.
			m_head.color = StyleManager.currentPalette.special;
			m_squareBoneA.color = StyleManager.currentPalette.special;
			m_squareBoneB.color = StyleManager.currentPalette.special;
			m_squareBoneA.gameObject.SetActive(true);
			m_squareBoneB.gameObject.SetActive(true);
		}
		
		private void OnEnemyAction(lemon.Event data){
			float currentMatchCompleted = GameMode.current.currentMatchCompleted;
			float newSpaceGoal = currentMatchCompleted*Mathf.PI*2;
			// The threshold is 0.2 radians, about 3.2% of the match. Going from 0.10 to 0.20
			// completion adds 0.628 rad and buzzes, while a step of 0.03 adds 0.188 and does not.
			if((newSpaceGoal - m_currentSpaceGoal)>0.2f){
				m_hitBuzz.Execute();
				// The direction is flipped after each hit, so successive shakes alternate sides.
				m_hitBuzz.direction = -m_hitBuzz.direction;
			}
			m_currentSpaceGoal = newSpaceGoal;

			m_currentColorGoal = StyleManager.Get().GetSpecialColor();
			// This icon switches to the attack colour from 60% completion.
			if(currentMatchCompleted>=0.6f){
				m_currentColorGoal = StyleManager.Get().GetAttackColor(-1);
			}
			
			if(!GameMode.current.failed && !CoopFailScreen.Get().isActive){
				AnimateCircleSpace(false);
			}
		}
		
		private void OnLevelRestart(lemon.Event data){
			m_currentSpaceGoal = 0;
			m_currentColorGoal = StyleManager.Get().GetSpecialColor();
			AnimateCircleSpace(true);
		}
		
		private void OnLevelLoad(lemon.Event data){
			m_currentSpaceGoal = 0;
			// The ring is emptied instantly so the long refill in OnLevelRestart starts from zero.
			m_circle.space = 0;
			OnLevelRestart(data);
			m_colorInterpolation.Stop();
			m_circle.color = StyleManager.Get().GetSpecialColor();
		}
		
		/// <summary>
		/// Same logic as the level icon: the long fill is retargeted even while running, the short
		/// fill waits for it, and the colour only retweens when its goal changes.
		/// </summary>
		private void AnimateCircleSpace(bool longAnimation){
			if(longAnimation){
				m_animateSpaceGoalLong.Set(m_circle.space, m_currentSpaceGoal);
				if(!m_animateSpaceGoalLong.IsActive()){
					m_animateSpaceGoalLong.Execute();
				}
			}
			else if(!m_animateSpaceGoalLong.IsActive()){
				m_animateSpaceGoal.Set(m_circle.space, m_currentSpaceGoal);
				m_animateSpaceGoal.ExecuteMolon();
			}
			if(m_colorInterpolation.end != m_currentColorGoal){
				m_colorInterpolation.Set(m_currentColorGoal);
				if(!m_colorInterpolation.IsActive()){
					m_colorInterpolation.Execute();
				}
			}
		}
	}
}
