/*
 * Runs the cooperative waves mode, where players clear enemy waves level by level across worlds
 * and progress is kept in the save data. The constructor sets the mode flags, builds the world
 * list, and rebuilds each world's unlock count and state from the saved level states.
 * SetLevelComplete, UnlockNext, UpdateWorld and CanUnlockWorld keep these in step as levels are
 * beaten, and each world's state depends on the one before it. OnStart sets up the HUD, icons,
 * music and optional speed-run timing for each level, and Step adds up time. The win check looks
 * at enemies killed, the fail check at players alive, and OnFinish queues the results and the
 * clear or fail screen.
 */
using UnityEngine;
using System;
using lemon;

namespace flatHeroes {
	public class CoopWaves : GameMode {
		#region enum & public classes
		public enum WorldState {
			Locked, Unlocked, AlmostCompleted, Completed
		}

		/// <summary>
		/// Payload of onLevelComplete. One instance is reused for every dispatch, so its fields
		/// hold the most recently completed level.
		/// </summary>
		public class LevelData : EventData {
			public int worldIndex;
			public int levelIndex;
		}
		#endregion
		
		#region public attributes
		
		public LevelSchedulerListWorlds levelSchedulerListWorlds {get; private set;}
		
		#endregion

		#region other attributes
		private EnemyManager.StartSpawn m_startSpawn;
		private EnemyManager.StopSpawn m_stopSpawn;
		public TextObject m_modeIcon;
		public Event onLevelComplete = new Event();

		public bool speedRunMode;
		public bool speedRunModeCheater;

		/// <summary>
		/// Speed-run clock. m_speedRunTime accumulates over a run, and
		/// m_speedRunTimeWhenLevelStarted holds its value when the current level began, so a failed
		/// level can be rolled back when speedRunModeCheater is set.
		/// </summary>
		float speedRunStartTime;
		float m_speedRunTime;
		float m_speedRunTimeWhenLevelStarted;

		LevelData m_eventLevelData = new LevelData();

		// Unlock system
		AddOnIconLevel m_levelIcon;
		AddonIconBoss m_bossIcon;
		/// <summary>
		/// Per world, the number of open levels: a level index below this count counts as unlocked
		/// (see IsNextLevelUnlocked). m_numWorldsUnlocked holds the highest non-locked world index,
		/// not a count.
		/// </summary>
		private int[] m_unlockedLevelsPerWorld;
		private WorldState[] m_worldsState;
		private int m_numWorldsUnlocked;
		string modeSubFolder = "waves";
		#endregion

		#region get&set
		/// <summary>
		/// Reads the scheduler of the global coop waves instance, not of this instance.
		/// </summary>
		public static int numLevels {
			get { return Game.coopWaves.levelScheduler.numLevels; }
		}

		public int numSessions {
			get;
			private set;
		}

		public float currentLevelTime {
			get;
			private set;
		}
		#endregion

		#region constructors
		public CoopWaves ()
		{
			automaticRespawn = false;
			allowsCharge = false;
			allowsGhosts = false;
			isCompetitive = false;
			lateMoveInPlayers = true;
			playersKillPlayers = false;
			hasLevels = true;
			randomScenario = false;
			numRankLevels = 3;
			needsEnemyManager = true;
			allowsTeams = false;
			allowsAI = false;

			levelSchedulerListWorlds = new LevelSchedulerListWorlds (this, modeSubFolder);
			levelSchedulerListWorlds.AddWorld ("world1", PaletteName.Prototype5);
			levelSchedulerListWorlds.AddWorld ("world2", PaletteName.NeonPunk);
			// The trailer world is added only for the trailer stage, the None initial test state
			// or editor mode. The world count and every per-world array built below therefore
			// depend on these settings.
			if (TestSettings.Get ().trailerStage || TestSettings.Get ().initialState == TestSettings.InitialState.None || EditorInfo.editorMode)
				levelSchedulerListWorlds.AddWorld ("trailer", PaletteName.The80s);
			// levelScheduler and levelSchedulerListWorlds refer to the same object, and the
			// methods that cast levelScheduler back to the list type rely on this.
			levelScheduler = levelSchedulerListWorlds;
			
			HUDMode = GameHUD.Mode.NoScore;

			quickRestart = true;

			m_startSpawn = new EnemyManager.StartSpawn (EnemyManager.main);
			m_stopSpawn = new EnemyManager.StopSpawn (EnemyManager.main);
			
			m_modeIcon = TextObject.GenerateObject (FontType.CorbertRegular);
			m_modeIcon.name = "waves icon";
			m_modeIcon.SetOpaqueColor (StyleManager.currentPalette.special);
			m_modeIcon.textMesh.text = string.Empty;
			// The generated text icon goes into the base class icon slot and stays hidden until
			// used.
			m_icon = m_modeIcon;
			m_icon.gameObject.SetActive (false);
			m_iconOffset = new Vector3 (0.125f, 0.283f, 0);
			
			// Rebuilds unlock state from the save data. Worlds must be processed in order, because
			// CanUnlockWorld reads the state just stored for the previous world.
			int numWorlds = levelSchedulerListWorlds.GetNumWorlds ();
			m_unlockedLevelsPerWorld = new int[numWorlds];
			m_worldsState = new WorldState[numWorlds];
			for (int i = 0; i < numWorlds; ++i) {
				int numLevels = levelSchedulerListWorlds.GetNumLevelsInWorld (i);
				
				// World 0 starts with one open level and later worlds with two, each capped by the
				// world's level count.
				if (i == 0)
					m_unlockedLevelsPerWorld [i] = Mathf.Min (1, numLevels);
				else
					m_unlockedLevelsPerWorld [i] = Mathf.Min (2, numLevels);
				
				bool completed = true;
				// Level 0 is skipped. Each CompletedSquare level j opens up to j+2 levels, and
				// since j rises, the last completed level sets the count. Example: six levels with
				// only 1 and 3 completed gives min(5, 6) = 5 open, and completed stays false.
				for (int j = 1; j < numLevels; ++j) {
					string levelName = levelSchedulerListWorlds.GetLevelName (i, j);
					SaveGameManager.WavesLevelsState state = SaveGameManager.Get ().GetWavesLevelState (levelName);
					if (state == SaveGameManager.WavesLevelsState.CompletedSquare)
						m_unlockedLevelsPerWorld [i] = Mathf.Min (j + 2, numLevels);
					else
						completed = false;
				}
				
				string lastLevelName = levelSchedulerListWorlds.GetLevelName (i, numLevels - 1);
				SaveGameManager.WavesLevelsState lastLevelState = SaveGameManager.Get ().GetWavesLevelState (lastLevelName);
				// Any saved state other than NotCompleted counts here, so the last level alone can
				// mark a world AlmostCompleted without every level being CompletedSquare.
				bool lastLevelCompleted = lastLevelState != SaveGameManager.WavesLevelsState.NotCompleted;
				
				// sets
				WorldState ws = WorldState.Locked;
				//CAREFUL: Next level unlocking checks for state AlmostCompleted in order to work, if this changes you probably have to change some code.
				if (completed) 
					ws = WorldState.Completed;
				else if (lastLevelCompleted) 
					ws = WorldState.AlmostCompleted;
				else if (CanUnlockWorld (i))
					ws = WorldState.Unlocked;
				
				// Each non-locked world overwrites this, so it ends at the highest such index.
				if (ws != WorldState.Locked)
					m_numWorldsUnlocked = i;
				
				m_worldsState [i] = ws;
			}

			m_levelIcon = AddOnIconLevel.GenerateObject("0");
			m_bossIcon = AddonIconBoss.GenerateObject();
			// Both enemy events recompute the match percentage during play.
			Enemy.onEnemyDie.Subscribe (OnRecalculateMatchPercentage);
			Enemy.onEnemyDamaged.Subscribe (OnRecalculateMatchPercentage);

			// Each construction reads the stored count, adds one and writes it back at once.
			string key = "num sessions";
			numSessions = PlayerPrefs.GetInt (key, 0) + 1;
			PlayerPrefs.SetInt (key, numSessions);
		}
		#endregion

		/// <summary>
		/// The index is not range-checked; valid world indices run from 0 to GetNumWorlds() - 1.
		/// </summary>
		public int GetUnlockedLevelsInWorld (int i) {
			return m_unlockedLevelsPerWorld [i];
		}

		public WorldState GetWorldState (int worldIndex) {
			return m_worldsState [worldIndex];
		}

		public int GetNumWorldsUnlocked () {
			return m_numWorldsUnlocked;
		}

		public int GetNumWorlds () {
			LevelSchedulerListWorlds list = levelScheduler as LevelSchedulerListWorlds;
			return list.GetNumWorlds ();
		}

		public PaletteName GetWorldPalette (int worldIndex) {
			LevelSchedulerListWorlds list = levelScheduler as LevelSchedulerListWorlds;
			return list.GetWorldPalette (worldIndex);
		}

		public int GetNumLevelsInWorld (int worldIndex) {
			LevelSchedulerListWorlds list = levelScheduler as LevelSchedulerListWorlds;
			return list.GetNumLevelsInWorld (worldIndex);
		}

		/// <summary>
		/// Both this and RestartWorld set the Skiped finish mode before the scheduler loads another
		/// level; RestartWorld goes back to the current world's first level instead of the next
		/// one.
		/// </summary>
		public void SkipLevel() {
			SetFinishMode (FinishMode.Skiped);
			levelScheduler.LoadNextLevel (GameManagersSet.main);
		}

		public void RestartWorld() {
			SetFinishMode (FinishMode.Skiped);
			levelSchedulerListWorlds.LoadFirstLevelOfCurrentWorld (GameManagersSet.main);
		}
		#region unlocking

		/// <summary>
		/// Saves the level as CompletedSquare and writes the save data before notifying listeners,
		/// so handlers that read the save see the new state. UnlockNext then works from the
		/// scheduler's current world and level, not from the arguments.
		/// </summary>
		public void SetLevelComplete(int worldIndex, int index) {
			LevelSchedulerListWorlds list = levelScheduler as LevelSchedulerListWorlds;
			string levelName = list.GetLevelName (worldIndex, index);
			SaveGameManager.Get ().SetWavesLevelState (levelName, SaveGameManager.WavesLevelsState.CompletedSquare);
			SaveGameManager.Get ().SaveData ();
			
			// The data is the shared m_eventLevelData reference, so assigning it before filling
			// its fields gives listeners the same values.
			onLevelComplete.data = m_eventLevelData;
			m_eventLevelData.worldIndex = worldIndex;
			m_eventLevelData.levelIndex = index;
			onLevelComplete.Dispatch ();
			
			UnlockNext ();
		}

		/// <summary>
		/// True when a level is loaded and the current level index is below the current world's
		/// open count. Example: at level 2 with 3 open, 2 &lt; 3 gives true.
		/// </summary>
		public bool IsNextLevelUnlocked () {
			int worldIndex = levelSchedulerListWorlds.worldIndex;
			return LevelManager.current != null && levelScheduler.levelIndex < m_unlockedLevelsPerWorld [worldIndex];
		}

		public bool IsLevelCompleted (int worldIndex, int index) {
			string levelName = levelSchedulerListWorlds.GetLevelName (worldIndex, index);
			return SaveGameManager.Get ().GetWavesLevelState (levelName) == SaveGameManager.WavesLevelsState.CompletedSquare;
		}

		public bool IsWorldCompleted (int worldIndex) {
			bool levelsCompleted = true;
			int numLevels = levelSchedulerListWorlds.GetNumLevelsInWorld (worldIndex);
			// Walks backwards and stops at the first level that is not CompletedSquare. Level 0 is
			// left out, as in the unlock scans: no path plays it.
			for (int i = numLevels - 1; i >= 1 && levelsCompleted; --i) {
				levelsCompleted &= IsLevelCompleted (worldIndex, i);
			}
			return levelsCompleted;
		}

		/// <summary>
		/// Raises the open count to index without ever lowering it, then caps it at the world's
		/// level count. Example: 3 open, index 7, five levels gives min(7, 5) = 5.
		/// </summary>
		public void UnlockLevel(int worldIndex, int index) {
			LevelSchedulerListWorlds list = levelScheduler as LevelSchedulerListWorlds;
			m_unlockedLevelsPerWorld [worldIndex] = Mathf.Max (m_unlockedLevelsPerWorld [worldIndex], index);
			m_unlockedLevelsPerWorld [worldIndex] = Mathf.Min (m_unlockedLevelsPerWorld [worldIndex], list.GetNumLevelsInWorld (worldIndex));
		}

		/// <summary>
		/// Only a Locked world changes; a world already Unlocked, AlmostCompleted or Completed
		/// keeps its state.
		/// </summary>
		public void UnlockWorld(int worldIndex) {
			if (m_worldsState [worldIndex] == WorldState.Locked) {
				m_worldsState [worldIndex] = WorldState.Unlocked;
				m_numWorldsUnlocked = Mathf.Max (worldIndex, m_numWorldsUnlocked);
			}
		}

		/// <summary>
		/// Opens up to two past the current level index, capped at the world's size; finishing
		/// level 3 of six gives max(open, 5). It then recomputes this world's state and unlocks the
		/// next world if CanUnlockWorld allows, which needs this world to be AlmostCompleted or
		/// Completed.
		/// </summary>
		public void UnlockNext() {
			LevelSchedulerListWorlds list = levelScheduler as LevelSchedulerListWorlds;
			int worldIndex = list.worldIndex;
			
			m_unlockedLevelsPerWorld [worldIndex] = Mathf.Max (m_unlockedLevelsPerWorld [worldIndex], list.levelIndex + 2);
			
			//Enough to get the next pack of worlds, otherwise this wouldn't work!
			m_unlockedLevelsPerWorld [worldIndex] = Mathf.Min (m_unlockedLevelsPerWorld [worldIndex], list.GetNumLevelsInWorld (worldIndex));			
			UpdateWorld(worldIndex);
			
			if (worldIndex + 1 < GetNumWorlds () && CanUnlockWorld (worldIndex + 1)) {
				UnlockWorld (worldIndex + 1);
			}
		}

		/// <summary>
		/// Recomputes one world's state from the save data and does nothing when Publishing reports
		/// levels unlocked. Unlike the constructor scan, only a NotCompleted level from index 1 on
		/// clears levelsCompleted here, and the highest non-locked index is kept with Max.
		/// </summary>
		private void UpdateWorld(int worldIndex) {
			if (Publishing.Get ().levelsUnlocked)
				return;

			int numLevels = levelSchedulerListWorlds.GetNumLevelsInWorld (worldIndex);
			bool levelsCompleted = true;
			for (int i = 1; i < numLevels; ++i) {
				string levelName = levelSchedulerListWorlds.GetLevelName (worldIndex, i);
				SaveGameManager.WavesLevelsState state = SaveGameManager.Get ().GetWavesLevelState (levelName);
				if (state == SaveGameManager.WavesLevelsState.NotCompleted) {
					levelsCompleted = false;
					break;
				}
			}
			
			string lastLevelName = levelSchedulerListWorlds.GetLevelName (worldIndex, numLevels - 1);
			SaveGameManager.WavesLevelsState lastLevelState = SaveGameManager.Get ().GetWavesLevelState (lastLevelName);
			bool lastLevelCompleted = lastLevelState != SaveGameManager.WavesLevelsState.NotCompleted;
			
			// sets
			WorldState ws = WorldState.Locked;
			//CAREFUL: Next level unlocking checks for state AlmostCompleted in order to work, if this changes you probably have to change some code.
			if (levelsCompleted) 
				ws = WorldState.Completed;
			else if (lastLevelCompleted) 
				ws = WorldState.AlmostCompleted;
			else if (CanUnlockWorld (worldIndex))
				ws = WorldState.Unlocked;
			
			if (ws != WorldState.Locked)
				m_numWorldsUnlocked = Mathf.Max (worldIndex, m_numWorldsUnlocked);

			m_worldsState [worldIndex] = ws;
		}
		
		/// <summary>
		/// World 0 can always be unlocked; any other world needs the previous world to be
		/// AlmostCompleted or Completed.
		/// </summary>
		private bool CanUnlockWorld(int worldIndex) {
			if (worldIndex == 0)
				return true;
			if (m_worldsState [worldIndex - 1] == WorldState.AlmostCompleted || m_worldsState [worldIndex - 1] == WorldState.Completed) {
				return true;
			}
			return false;
		}
		#endregion

		/// <summary>
		/// HUD mode and resetScoreOnRestart are set before base.OnStart runs. In speed-run mode,
		/// level 1 starts a fresh clock; later levels keep the running time and take a snapshot of
		/// it so a cheater-mode fail can restore it.
		/// </summary>
		protected override void OnStart () {
			if (speedRunMode) {
				HUDMode = GameHUD.Mode.Seconds;
				resetScoreOnRestart = false;
				m_speedRunTimeWhenLevelStarted = m_speedRunTime;
				if (levelScheduler.levelIndex == 1) {
					resetScoreOnRestart = true;
					speedRunStartTime = Time.timeSinceLevelLoad;
					m_speedRunTime = 0;
					m_speedRunTimeWhenLevelStarted = 0;
				}
			} else {
				resetScoreOnRestart = true;
				HUDMode = GameHUD.Mode.NoScore;
			}
			base.OnStart ();

			m_levelIcon.SetLetter(levelScheduler.levelIndex.ToString());

			// Boss levels show the boss icon and no number; other levels show the level index.
			if (LevelManager.current.isBoss) {
				m_modeIcon.text = string.Empty;
				AddOnManager.Get().Add(m_bossIcon);
			} else {
				m_modeIcon.text = levelScheduler.levelIndex.ToString();
				AddOnManager.Get().Add(m_levelIcon);
			}

			LevelManager.current.ApplyAddons ();

			if (KonamiCode.Get().HasBeenIntroduced())
				AddOnManager.Get().Active(ModifierType.IncreaseSpeed);
			
			// Square marks are hidden and disabled at the start of every level in this mode.
			for(int i = 0; i < m_squareMarks.Length; i++) {
				m_squareMarks[i].gameObject.SetActive(false);
				m_squareMarks[i].enabled = false;
			}

			EnemyManager.main.ResetCount ();

			LevelSchedulerListWorlds list = levelScheduler as LevelSchedulerListWorlds;
			// A speed run records level 0 of the world as last played; otherwise the current level
			// is recorded.
			if (speedRunMode)
				GameMenu.SetLastPlayedWavesLevel(list.worldIndex, 0);
			else
				GameMenu.SetLastPlayedWavesLevel(list.worldIndex, list.levelIndex);
			
			if(!CoopClearScreen.Get().isActive)
				MusicManager.Get().SetGameExperience ();

			// A forced default song starts at full volume only if it is not already playing, and
			// on boss levels it is paused straight away. If it is already playing, or no song is
			// forced, the game volume fades to 1 over 0.4 seconds.
			if(LevelManager.current.hasDefaultSong && LevelManager.current.forceSong) {
				Song targetSong = SongsLibrary.Get ().GetSong (LevelManager.current.songDefault);
				if(MusicManager.currentSong != targetSong) {
					MusicManager.Get().PlaySong(LevelManager.current.songDefault);
					MusicManager.Get().gameVolume = 1;

					if(LevelManager.current.isBoss)
						MusicManager.Get().Pause();
				} else {
					MusicManager.Get().SetGameVolume(1, 0.4f, Ease.InQuad);
				}
				MusicManager.Get().loop = true;
			} else {
				MusicManager.Get ().SetGameVolume (1, 0.4f, Ease.InQuad);
			}
		}
		
		/// <summary>
		/// Does not call the base. It asks for a quick start and has the scenario reuse its
		/// platforms.
		/// </summary>
		public override void OnRestart () {
			Game.Get().quickStart = true;
			ScenarioArea scenarioArea = Game.Get().GetScenarioArea();
			scenarioArea.c_scenarioPlatforms.reusePlatforms = true;
		}

		#region update
		/// <summary>
		/// currentLevelTime grows every frame from its reset in OnPlayersStartSpawning, while
		/// speed-run time grows only once players have started spawning.
		/// </summary>
		protected override ActionStatus Step () {			
			currentLevelTime += Time.deltaTime;
			if (speedRunMode && playersStartSpawning) {
				m_speedRunTime += Time.deltaTime;
			}
			
			return base.Step ();
		}
		
		/// <summary>
		/// Stamp animation frames also count toward speed-run time.
		/// </summary>
		public override void OnStampAnimationStep() {
			if(speedRunMode)
				m_speedRunTime += Time.deltaTime;
		}

		/// <summary>
		/// Returns the goal of the first palette in this order that is still locked, from 30
		/// seconds for Yumi up to 180 for NeonPunk, or -1 when all six are unlocked.
		/// </summary>
		float GetNextGoalTime () {
			float goalTime = -1f;
			if (!UnlockableManager.Get ().IsPalletteUnlocked (PaletteName.Yumi)) {
				goalTime = 30f;
			} else if (!UnlockableManager.Get ().IsPalletteUnlocked (PaletteName.FastFlow)) {
				goalTime = 45f;
			} else if (!UnlockableManager.Get ().IsPalletteUnlocked (PaletteName.Neat)) {
				goalTime = 60f;
			} else if (!UnlockableManager.Get ().IsPalletteUnlocked (PaletteName.Steampunk)) {
				goalTime = 90f;
			} else if (!UnlockableManager.Get ().IsPalletteUnlocked (PaletteName.Minimal)) {
				goalTime = 120f;
			} else if (!UnlockableManager.Get ().IsPalletteUnlocked (PaletteName.NeonPunk)) {
				goalTime = 180f;
			}
			
			return goalTime;
		}
		#endregion

		#region events
		/// <summary>
		/// Ignored unless this mode is the current one. The level timer is reset before the base
		/// handler runs, and enemy spawning starts after it.
		/// </summary>
		protected override void OnPlayersStartSpawning(Event eventCaller) {
			if (current != this)
				return;
			
			currentLevelTime = 0;
			base.OnPlayersStartSpawning(eventCaller);
			m_startSpawn.Execute();
		}

		/// <summary>
		/// The Results state is queued first. A win adds the clear screen and stops song looping; a
		/// fail adds the fail screen except in the how-to trailer stage; any other finish mode
		/// queues only the state change. Spawning stops before the list runs.
		/// </summary>
		protected override void OnFinish () {
			ActionList finishActions = new ActionList ();
			finishActions.Add(new Game.SetStateAction(Game.State.Results));

			switch (finishMode) {
				case FinishMode.Won:
					MusicManager.Get().loop = false;
					finishActions.Add(CoopClearScreen.Get());
					break;
				case FinishMode.Failed:
					if(!TestSettings.Get ().trailerStageHowTo) {
						finishActions.Add (CoopFailScreen.Get ());
					}
					break;
			}			
			
			m_stopSpawn.Execute();
			finishActions.Execute();

			base.OnFinish ();
		}

		protected override void OnStop () {
			MusicManager.Get().loop = false;
			CoopClearScreen.Get().Stop();
			AddOnManager.Get().Clear();
			new EnemyManager.HideAllAction(EnemyManager.main).Execute();
			m_stopSpawn.Execute();
			
			base.OnStop ();
		}
		#endregion

		/// <summary>
		/// Uses the lowest player slot (0 to 3) that has no active player as the color offset, or 1
		/// when all four slots are taken. Example: players in slots 0 and 2 give offset 1, and
		/// slots 0 and 1 give 2. A test setting other than -1 overrides this. Player indices must
		/// fall within 0 to 3.
		/// </summary>
		protected override void SetScenarioParams(ScenarioArea scenarioArea) {
			int colorOffset = 1;
			bool[] emptySlots = new bool[] { true, true, true, true };
			for (int i = 0; i < PlayerManager.main.numActivePlayers; i++) {
				emptySlots [PlayerManager.main.activePlayers [i].GetPlayerIndex ()] = false;
			}
			for (int i = 0; i < emptySlots.Length; i++) {
				if (emptySlots [i]) {
					colorOffset = i;
					break;
				}
			}
			if (TestSettings.Get ().colorOffset != -1)
				colorOffset = TestSettings.Get ().colorOffset;
			scenarioArea.colorOffset = colorOffset;
			scenarioArea.mainSide = 0;
		}

		public override float GetTeamOfPlayerScore (PlayerStats player) {
			return GetPlayerIndividualScore (player);
		}

		/// <summary>
		/// Every player gets the same score: the shared speed-run time in speed-run mode, otherwise
		/// 1.
		/// </summary>
		public override float GetPlayerIndividualScore (PlayerStats player)
		{
			if (speedRunMode)
				return m_speedRunTime;
			return 1;
		}
		#region score
		public override string GetStageText ()
		{
			if (LevelManager.current.isBoss)
				return string.Empty;
			return levelScheduler.levelIndex.ToString ();
		}

		/// <summary>
		/// Completion follows the level's own percentage, passed through the base updater.
		/// </summary>
		public override float CalculateMatchPercentage () {
			UpdateCompletePercenage (LevelManager.current.percentageComplete);
			return m_currentMatchCompleted;
		}

		#endregion
		
		#region win or fail
		/// <summary>
		/// The mode is never won during the how-to trailer stage. A win needs every enemy killed
		/// and no retry in progress, and it also clears resetScoreOnRestart.
		/// </summary>
		public override bool CheckWinCondition (){
			if (TestSettings.Get().trailerStageHowTo)
				return false;
			
			bool win = EnemyManager.main.KilledAll();
			if (win && !PauseManager.Get().retrying) {
				resetScoreOnRestart = false;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Fails once every active player is dead. With no active players both counts are zero, so
		/// this also reports a fail. In cheater mode, a fail rolls speed-run time back to its value
		/// when the level started.
		/// </summary>
		public override bool CheckFailCondition (){
			int numDeathPlayersInGame = 0;
			var activePlayers = PlayerManager.main.activePlayers;
			int numPlayersInGame = activePlayers.Count;
			for (int i = 0; i < numPlayersInGame; i++) {
				if (!activePlayers [i].IsAlive ())
					numDeathPlayersInGame++;
			}

			bool fail = (numDeathPlayersInGame == numPlayersInGame);
			if (fail && speedRunModeCheater)
				m_speedRunTime = m_speedRunTimeWhenLevelStarted;
			return fail;
		}
		#endregion	

		public override string GetRestartText() {
			return LocalizationManager.Get().GetTranslatedText(LocalizationManager.FlatHeroesText.Retry).stringText;
		}
	}
}
