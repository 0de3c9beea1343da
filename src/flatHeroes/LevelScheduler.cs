/*
 * Base for the per-mode strategies that decide which level comes next and pass its name to
 * LevelManager. Subclasses implement LoadNextLevel and usually override the integer LoadLevel,
 * calling the base first so the index is stored and the expected level is loaded before the
 * current one. The name properties hold the last requested names, or an empty string when that
 * load failed.
 */
using UnityEngine;
using lemon;

namespace flatHeroes
{
	public abstract class LevelScheduler: GameModeComponent
	{
		protected int m_numLevels;
		
		protected int m_levelIndex;
		
		private string m_currentlevelName;
		private string m_expectedLevelName;
		
		/// <summary>
		/// -1 until SetLastLevelPlayed is called.
		/// </summary>
		private int m_lastStagePlayed=-1;
		private int m_lastLevelPlayed=-1;
		
		public Action m_loadNextLevel;
		
		public LevelScheduler(GameMode gameMode)
			: base(gameMode)
		{
			// Wraps the parameterless overload so other actions can trigger the next level with
			// the main managers set.
			m_loadNextLevel=new DelegateAction(LoadNextLevel);
		}
		
		public int numLevels
		{
			get{return m_numLevels;}
		}
		
		public int levelIndex
		{
			get{return m_levelIndex;}
		}
		
		public int lastStagePlayed
		{
			get{return m_lastStagePlayed;}
		}
		public  int lastLevelPlayed
		{
			get{return m_lastLevelPlayed;}
		}
		
		public string currentlevelName
		{
			get{return m_currentlevelName;}
		}
		public string expectedLevelName
		{
			get{return m_expectedLevelName;}
		}
		
		private void LoadNextLevel()
		{
			LoadNextLevel(GameManagersSet.main);
		}
		
		public abstract void LoadNextLevel(GameManagersSet gameManagersSet);
		
		public virtual void LoadExpectedLevel(GameManagersSet gameManagerSet)
		{
		}
		public virtual void LoadLevel(int index, GameManagersSet gameManagerSet)
		{
			// Stored before LoadExpectedLevel runs, so overrides of it read the new index.
			m_levelIndex=index;
			LoadExpectedLevel(gameManagerSet);
		}
		public virtual void LoadExpectedLevel(int index, GameManagersSet gameManagerSet)
		{
		}
		
		protected void LoadExpectedLevel(string name, GameManagersSet gameManagersSet )
		{
			m_expectedLevelName=name;
			bool levelLoaded=LevelManager.Get().LoadExpected(m_expectedLevelName, gameManagersSet);
			if(!levelLoaded)
			{
				// Cleared on failure; LevelManager has meanwhile built the expected Level from the
				// default save.
				m_expectedLevelName=string.Empty;
			}
		}
		
		public void LoadLevel(string name, GameManagersSet gameManagersSet)
		{
			m_currentlevelName=name;
			bool levelLoaded=LevelManager.Get().LoadLevel(m_currentlevelName, gameManagersSet);
			if(!levelLoaded)
			{
				m_currentlevelName=string.Empty;
			}
		}
		
		public Action LoadNextLevelAction()
		{
			return m_loadNextLevel;
		}
		
		public void SetLastLevelPlayed(int stage, int level)
		{
			m_lastStagePlayed=stage;
			m_lastLevelPlayed=level;
		}
		
	}
}
