/*
 * Hosts a replay inside its own GameManagersSet, holding the replay manager, scenario, player and
 * enemy managers, all parented under this object. Init preloads the replay data and builds the
 * show sequences. OnActive then loads the saved level, generates the scenario and brings every
 * player into a live state. Play, stop, pause and palette changes go through the replay manager
 * and the managers in the private set. Prewarm can seek the replay ahead to its start time.
 */
using System.Collections.Generic;
using flatHeroes;
using lemon;
using UnityEngine;

namespace flatHeroes
{
	
	//a popup of a saved level with its statistics
	//it will manage the replay
	//it contains a temporal set of inner GameManagersSet
	public class ReplayScenario : LemonObject
	{
		/// <summary>
		/// When false, Prewarm returns the dummy action instead of seeking the replay.
		/// </summary>
		public bool prewarm = true;
		
		public ScenarioArea scenarioArea
		{
			get; 
			private set;
		}
		public ReplayManager replayManager
		{
			get; 
			private set;
		}
		public PlayerManager playerManager
		{
			get; 
			private set;
		}
		/// <summary>
		/// A manager set private to this replay, in which the replay, player and enemy managers and
		/// the scenario register.
		/// </summary>
		public GameManagersSet replayGameSet
		{
			get; 
			private set;
		}
		

		
		//constructor
		public static ReplayScenario GenerateGameObject(ReplayInfo replayInfo )
		{
			// Callers get instances here so Init runs before any other member is used.
			GameObject go = new GameObject("Replay");
			//should be done better but it will destroy all the children
			UnityEngine.Object.Destroy(go.GetComponent<Collider>());
			ReplayScenario replayScenario = go.AddComponent<ReplayScenario>();
			replayScenario.Init(replayInfo);
			return replayScenario;
		}
		
		private ReplayInfo m_replayInfo;
		private ActionList m_showImmediateList;
		private Action m_play;
		private Action m_stop;
		
		private void Init(ReplayInfo replayInfo)
		{
			//basic
			m_replayInfo = replayInfo;
			replayGameSet = new GameManagersSet();
			
			
			//replay
			replayManager = ReplayManager.GenerateGameObject();
			replayManager.gameManagersSet = replayGameSet;
			
			
			//environment
			scenarioArea = GameObject.Instantiate(GamePrefabs.Get().scenarioPrefab);
			scenarioArea.Init();
			scenarioArea.fitCamera = false;
			scenarioArea.transform.parent = transform;
			// Moves the platforms node under the scenario so it stays inside this replay's
			// hierarchy.
			scenarioArea.c_scenarioPlatforms.platformsNode.transform.parent = scenarioArea.transform;
			replayGameSet.scenarioArea = scenarioArea;
			replayManager.transform.parent = this.transform;
			
			
			//objects destroyed on load
			playerManager = PlayerManager.GenerateGameObject(replayGameSet);
			playerManager.transform.parent = transform;
			replayGameSet.playerManager = playerManager;
			EnemyManager enemyManager = EnemyManager.GenerateGameObject(replayGameSet);
			enemyManager.transform.parent = transform;
			replayGameSet.enemyManager = enemyManager;
			// The sound player is registered in the set but not parented under this object.
			SoundEffectPlayer soundEffectPlayer = SoundEffectPlayer.GenerateGameobject();
			replayGameSet.soundEffectPlayer = soundEffectPlayer;
			
			
			
			//Load replay
			int preloadId = replayManager.PreloadData(replayInfo.replayPath);
			m_show.Add(replayManager.GenerateUsePreloadDataAction(preloadId));
			m_show.Add(replayManager.GenerateReplayFromSaveAction(replayInfo.startTime));
			
			//Actions 
			m_showImmediateList = new ActionList();
			ActionParallelList immediateManager = new ActionParallelList();
			immediateManager.Add(replayManager.GenerateUsePreloadDataAction(preloadId));
			immediateManager.Add(replayManager.GenerateReplayFromSaveAction(replayInfo.startTime));
			// The immediate sequence runs the manager group (load data, seek to startTime) and
			// then the scenario spawn group.
			ActionParallelList immediateLevel = new ActionParallelList();
			immediateLevel.Add(scenarioArea.GetSpawnAction());
			m_showImmediateList.Add(immediateManager);
			m_showImmediateList.Add(immediateLevel);
			m_showImmediate.Add(m_showImmediateList);
			
			//Simple Replay control
			m_play = replayManager.GenerateResumeFromPauseTime();
			m_stop = replayManager.GenerateStopReplayAction();
		}
		
		//before any operation
		public void Pause()
		{
			replayManager.PauseReplay();
		}
		//resume
		public void Resume()
		{
			replayManager.ResumeReplay();
		}
		
		public Action PlayAction()
		{
			return m_play;
		}
		public Action StopAction()
		{
			return m_stop;
		}
		
		
		public override void OnActive()
		{
			// LoadLevel only configures the scenario; GenerateScenario, called after it, then
			// builds it.
			LoadLevel(m_replayInfo.levelPath);
			scenarioArea.GenerateScenario();
			replayGameSet.playerManager.ActivateAllPlayers();
			List<PlayerStats>  players = replayGameSet.playerManager.activePlayers;
			// Each activated player is restored to a live, physical, visible state, and speed
			// lines turn on after a one-second DelayedAction.
			for (int i = 0; i < players.Count; i++)
			{
				PlayerStats stats = players[i];
				stats.alive = true;
				stats.GetComponent<Rigidbody>().isKinematic = false;
				stats.c_speedLines.enabled = true;
				stats.SetMode(PlayerStats.Mode.Player);
				stats.c_dieAndRespawn.DeactivateChunks();
				new DelayedAction(stats.c_speedLines.TurnOn() , 1f).Execute();
				stats.c_attackCircle.enabled = true;
				stats.c_attackCircle.GetComponent<Renderer>().enabled = true;
				stats.GetComponent<Collider>().enabled = true;
				
				
			}
			base.OnActive();
		}

		
		public class ReplayInfo
		{
			public string levelPath;
			public string replayPath;
			//this will be the play time of the scenario
			public float startTime;
		}
		
		public bool LoadLevel(string levelName)
		{
			// Returns false without touching the scenario when the save cannot be loaded.
			// Otherwise it sets size, density, platforms and snap mode ahead of generation.
			LevelSave levelSave = SaveLoadLevel.LoadLevel(levelName);
			if (levelSave == null)
			{
				return false;
			}
			
			
			scenarioArea.DetermineNextSize(levelSave.squareSize);
			scenarioArea.c_scenarioPlatforms.density = levelSave.platformDensity;
			scenarioArea.c_scenarioPlatforms.SetPlatformList(levelSave.platformList);
			scenarioArea.SetGenerateModeSnap();

			return true;
		}
		
		public void ApplyPalette(Palette palette)
		{	
			scenarioArea.ApplyPalette(palette);
			playerManager.ApplyPalette(palette);
			scenarioArea.ApplyPalette(palette);
			replayGameSet.enemyManager.ApplyPalette(palette);
		}
		
		public class ApplyPaletteAction : Action
		{
			public ReplayScenario target;
			public Palette palette;
		
			public ApplyPaletteAction(ReplayScenario target, Palette palette)
			{
				this.target = target;
				this.palette = palette;
			}
		
			/// <summary>
			/// Applies the palette in one step and finishes immediately.
			/// </summary>
			protected override ActionStatus Step()
			{
				target.ApplyPalette(palette);
				return ActionStatus.Stopped;
			}
		}
		
		
		/// <summary>
		/// Runs three actions in parallel: the immediate show, a seek to startTime, and a wait of
		/// startTime plus 0.1 seconds. E.g. startTime 4 waits 4.1 s.
		/// </summary>
		public Action Prewarm()
		{
			if (prewarm)
			{
				ActionParallelList prewarmActions = new ActionParallelList();
				prewarmActions.Add(ShowInmediate());
				prewarmActions.Add(replayManager.GenerateReplayToTime(m_replayInfo.startTime));
				//a bit more
				prewarmActions.Add(new WaitAction(m_replayInfo.startTime+ 0.1f));
				return prewarmActions;
			}
			return Action.dummy;
		}
		
		private Level LoadLevel(LevelSave levelSave)
		{
			// Builds a Level bound to the replay's own manager set.
			return new Level(levelSave, replayGameSet);
		}

	}
}
