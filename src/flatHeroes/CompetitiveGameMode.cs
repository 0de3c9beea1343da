/*
 * Base for competitive modes with a score goal: OverrideScoreGoal stores a replacement value, and
 * UpdateScoreGoal applies it when a subclass calls it after setting its own default.
 */
using UnityEngine;

namespace flatHeroes
{
	public abstract class CompetitiveGameMode : GameMode {
		protected float m_scoreGoal;
		protected float m_customScoreGoalValue;
		protected bool m_overrideScoreGoal;	

		protected CompetitiveGameMode () {
		}
		
		public void OverrideScoreGoal (float scoreGoal) {
			m_overrideScoreGoal = true;
			m_customScoreGoalValue = scoreGoal;
		}
		
		protected void UpdateScoreGoal () {
			if (m_overrideScoreGoal) {
				m_scoreGoal = m_customScoreGoalValue;
			}
		}
    }
}
