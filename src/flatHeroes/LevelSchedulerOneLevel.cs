/*
 * Scheduler with a single named level: both the next and the expected requests reload that same
 * level as the current one, so the integer LoadLevel ignores its index.
 */
using UnityEngine;
using lemon;

namespace flatHeroes
{
	public class LevelSchedulerOneLevel: LevelScheduler
	{
		string m_oneLevelName;
		
		public LevelSchedulerOneLevel(GameMode gameMode, string levelName):base(gameMode)
		{
			m_oneLevelName=levelName;
			m_numLevels=1;
		}
		
		public override void LoadNextLevel(GameManagersSet gameManagersSet)
		{
			LoadLevel(m_oneLevelName, gameManagersSet);
		}
		
		public override void LoadExpectedLevel(GameManagersSet gameManagersSet)
		{
			LoadLevel(m_oneLevelName, gameManagersSet);
		}
	}
}
