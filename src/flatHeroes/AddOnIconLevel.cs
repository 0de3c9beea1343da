/*
 * Extends the letter icon with a ring that fills as the match progresses. Init subscribes to
 * restart, retry, game-mode-start, level-load and match-completion events. Each handler stores a
 * target fill angle and colour, then AnimateCircleSpace tweens the circle's space and colour
 * toward them. Restarts use the fill action built with 0.6; completion changes use the one built
 * with 0.1, which is skipped while the 0.6 one is running.
 */
using UnityEngine;

using lemon;
using lemon.runtime;
using lemon.flat;

namespace flatHeroes{
	public class AddOnIconLevel : AddOnIconLetter{
		
		//Circle animation
		private float m_currentSpaceGoal;
		private Color m_currentColorGoal;
		private Circle.FillCircleAction m_animateSpaceGoal;
		private Circle.FillCircleAction m_animateSpaceGoalLong;
		private LemonObject.ColorObjectInterpolation m_colorInterpolation;
		
		public AddOnIconLevel(){}

		public static AddOnIconLevel GenerateObject(string letter){
			GameObject node = new GameObject("AddOnIconLetter");
			AddOnIconLevel icon = node.AddComponent<AddOnIconLevel>();
			icon.Init(letter);
			return icon;
		}
		
		public override void Init(string letter){
			base.Init(letter);
			
			m_animateSpaceGoal 	= new Circle.FillCircleAction(m_circle, 0.1f);
			m_animateSpaceGoalLong	= new Circle.FillCircleAction(m_circle, 0.6f);
			m_colorInterpolation = new LemonObject.ColorObjectInterpolation(m_circle, Color.black, 0.2f, Ease.OutCirc);
			// The colour tween starts from the circle's present colour rather than a fixed start
			// value.
			m_colorInterpolation.useCurrentValueAsStart = true;
			CoopFailScreen.s_levelRestartEvent.Subscribe(OnLevelRestart);
			Game.retryEvent.Subscribe(OnLevelRestart);
			CoopClearScreen.s_levelRetryEvent.Subscribe(OnLevelRestart);
			SaveLoadLevel.s_loadLevelEvent.Subscribe(OnLevelLoad);
			GameMode.onGameModeStart.Subscribe(OnLevelRestart);
			GameMode.onMatchCompletionChanged.Subscribe(OnEnemyAction);
		}
		
		private void OnEnemyAction(lemon.Event data){
			float currentMatchCompleted = GameMode.current.currentMatchCompleted;
			// Completion is a fraction mapped to radians: 0.25 gives π/2, and 1.0 gives a full 2π
			// ring.
			m_currentSpaceGoal = currentMatchCompleted*Mathf.PI*2;
			m_currentColorGoal = StyleManager.Get().GetSpecialColor();
			// From 80% completion the ring switches to the attack colour.
			if(currentMatchCompleted>=0.8f){
				m_currentColorGoal = StyleManager.Get().GetAttackColor(-1);
			}
			
			// While the match has failed or the fail screen is up, the goals are still stored but
			// not animated; the next AnimateCircleSpace call picks them up.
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
			// Setting space to 0 before OnLevelRestart makes the long fill start from an empty
			// ring, since Set reads m_circle.space as its start.
			m_circle.space = 0;
			OnLevelRestart(data);
			// After a load, the colour is set directly rather than tweened.
			m_colorInterpolation.Stop();
			m_circle.color = StyleManager.Get().GetSpecialColor();
		}
		
		private void AnimateCircleSpace(bool longAnimation){
			if(longAnimation){
				// The long fill is retargeted from the current space even while it runs; Execute
				// is only called if it is not already active.
				m_animateSpaceGoalLong.Set(m_circle.space, m_currentSpaceGoal);
				if(!m_animateSpaceGoalLong.IsActive()){
					m_animateSpaceGoalLong.Execute();
				}
			}
			else if(!m_animateSpaceGoalLong.IsActive()){
				m_animateSpaceGoal.Set(m_circle.space, m_currentSpaceGoal);
				m_animateSpaceGoal.ExecuteMolon();
			}
			// The colour tween is only restarted when the goal actually changes, so repeated
			// completion events don't restart it each time.
			if(m_colorInterpolation.end != m_currentColorGoal){
				m_colorInterpolation.Set(m_currentColorGoal);
				if(!m_colorInterpolation.IsActive()){
					m_colorInterpolation.Execute();
				}
			}
		}
	}
}
