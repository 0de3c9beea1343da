/*
 * Owns the level in play and a preloaded "expected" level, reached through static properties
 * backed by a single scene instance. Init must run after Awake: it builds an empty default
 * LevelSave that serves as the fallback whenever a named level fails to load, and in test setups
 * it switches the mode and asks that mode's scheduler to load a level. Loading a level pushes its
 * enemy stage, arena size, platforms and spawn points into the shared scenario before wrapping it
 * in a Level.
 */
using UnityEngine;

namespace flatHeroes {
public class LevelManager : MonoBehaviour {
	
	/// <summary>
	/// Set by the first instance to wake; later instances leave it unchanged. Get returns null
	/// before that, so the static current and expected accessors would throw.
	/// </summary>
	private static LevelManager ms_instance = null;

	private Level m_current;
	private Level m_expected;
	public static Level current
	{
		get{return Get().m_current;}
		set{Get().m_current=value;}
	}
	public static Level expected
	{
		get{return Get().m_expected;}
		set{Get().m_expected=value;}
	}
	
	private LevelSave m_defaultLevel;
	
	public static LevelManager Get()
	{
		return ms_instance;
	}
	
	private void Awake()
	{
		if(ms_instance == null)
		{
			ms_instance = this;
		}
	}
	
	
	public void Init()
	{
		ScenarioArea scenarioArea=Game.Get().GetScenarioArea();
		
		m_defaultLevel=new LevelSave();
		// Zero waves and an empty spawn list let the fallback pass through the private LoadLevel,
		// which calls ToArray on the spawn list.
		m_defaultLevel.enemyStage.waves=new EnemyStage.EnemyWave[0];
		m_defaultLevel.playerSpawnPositions=new System.Collections.Generic.List<Vector3>();
		// Gives current a non-null value from Init onward; no platform data is applied here.
		m_current = new Level(m_defaultLevel , GameManagersSet.main);

		// A levelIndex of -1 in the test settings means no test level is requested.
		bool testing = (TestSettings.Get() != null && TestSettings.Get().levelIndex != -1);
		if(testing)
		{
			if(TestSettings.Get().initialState == TestSettings.InitialState.GameTrials)
			{
				Game.Get().SetMode(Game.Mode.TrialsSingle);
				GameMode.current.levelScheduler.LoadLevel(TestSettings.Get().levelIndex, GameManagersSet.main);	
			}
			else if(TestSettings.Get().initialState == TestSettings.InitialState.GameWaves)
			{
				Game.Get().SetMode(Game.Mode.Coop);
				// The as cast yields null if the coop mode uses another scheduler type.
				LevelSchedulerListWorlds listWorlds =GameMode.current.levelScheduler as LevelSchedulerListWorlds ;
				listWorlds.LoadWorldLevel( TestSettings.Get().worldIndex,TestSettings.Get().levelIndex, GameManagersSet.main);	
			}
			else if(TestSettings.Get().initialState == TestSettings.InitialState.GameCatch)
			{
				Game.Get().SetMode(Game.Mode.Catch);
				// These test modes take the arena size from the test settings before the scheduler
				// loads; the trials and waves paths do not.
				scenarioArea.DetermineNextSize(TestSettings.Get().defaultScenarioSize);
				GameMode.current.levelScheduler.LoadLevel(TestSettings.Get().levelIndex, GameManagersSet.main);	
			}
			else if(TestSettings.Get().initialState == TestSettings.InitialState.GameZones)
			{
				Game.Get().SetMode(Game.Mode.Zones);
				scenarioArea.DetermineNextSize(TestSettings.Get().defaultScenarioSize);
				GameMode.current.levelScheduler.LoadLevel(TestSettings.Get().levelIndex, GameManagersSet.main);	
			}
			else if(TestSettings.Get().initialState == TestSettings.InitialState.GameRunner)
			{
				Game.Get().SetMode(Game.Mode.Runner);
				scenarioArea.DetermineNextSize(TestSettings.Get().defaultScenarioSize);
				GameMode.current.levelScheduler.LoadLevel(TestSettings.Get().levelIndex, GameManagersSet.main);	
			}
			else if(TestSettings.Get().initialState == TestSettings.InitialState.GameBattle)
			{
				Game.Get().SetMode(Game.Mode.DeathMatch);
				scenarioArea.DetermineNextSize(TestSettings.Get().defaultScenarioSize);
				GameMode.current.levelScheduler.LoadLevel(TestSettings.Get().levelIndex, GameManagersSet.main);	
			}
		}
	}
	
	public bool LoadLevel(string levelName,GameManagersSet gameManagersSet)
	{
		bool ret=true;
		LevelSave levelSave=SaveLoadLevel.LoadLevel(levelName);
		// Returns false when the level can't be loaded, but m_current is still replaced by a Level
		// built from the default save.
		if(levelSave==null)
		{
			levelSave=m_defaultLevel;
			ret=false;
		}
		
		m_current = LoadLevel(levelSave, gameManagersSet);
		
		return ret;
	}
	private Level LoadLevel(LevelSave levelSave,  GameManagersSet gameManagersSet)
	{
		gameManagersSet.enemyManager.enemyStage = levelSave.enemyStage;
		gameManagersSet.enemyManager.debugName = levelSave.name;
		
		ScenarioArea scenarioArea=Game.Get().GetScenarioArea();
		
		scenarioArea.DetermineNextSize(levelSave.squareSize);
		
		scenarioArea.c_scenarioPlatforms.density=         levelSave.platformDensity;
		scenarioArea.c_scenarioPlatforms.SetPlatformList( levelSave.platformList);
		// Requires a non-null spawn position list in the save.
		scenarioArea.c_scenarioPlatforms.SetPlayersSpawnPositions(levelSave.playerSpawnPositions.ToArray());
		
		// The Level constructor assigns the enemy stage and arena size again from the same save.
		return new Level(levelSave,  gameManagersSet);	
	}
	
	public bool LoadExpected(string levelName, GameManagersSet gameManagersSet )
	{
		bool ret=true;
		LevelSave levelSave=SaveLoadLevel.LoadLevel(levelName);
		if(levelSave==null)
		{
			levelSave=m_defaultLevel;
			ret=false;
		}
		
		// Only the Level object is built; platforms and spawn points are not applied, though the
		// Level constructor still writes the enemy stage and next arena size on the given managers
		// set.
		m_expected = new Level(levelSave, gameManagersSet );	
		
		return ret;
	}
	public void ClearExpectedLevel()
	{
		m_expected = null;
	}
	
	public void UnloadLevel(GameManagersSet gameManagersSet)
	{
		// Applies the default layout to the scenario; the returned Level is discarded, so current
		// keeps pointing at the previous level.
		LoadLevel(m_defaultLevel,gameManagersSet);
	}
	
	public class LoadLevelAction : lemon.Action
	{
		public string levelName;
		GameManagersSet m_gameManagersSet;
		private LoadLevelAction(string levelName, GameManagersSet gameManagersSet)
		{
			this.levelName=levelName;
			m_gameManagersSet=gameManagersSet;
		}
		
		/// <summary>
		/// Loads in a single step and reports Stopped, so the action completes at once.
		/// </summary>
		protected override lemon.ActionStatus Step()
		{
			LevelManager.Get().LoadLevel(levelName,m_gameManagersSet );
			return lemon.ActionStatus.Stopped;
		}
		
	} 

	public void ClearLevelProgressData()
	{
		Debug.Log("ClearLevelProgressData!");
		// Deletes every PlayerPrefs key, including the stage and position progress that
		// LevelSchedulerProgessiveArenas stores there.
		PlayerPrefs.DeleteAll();
	}
}
}
