using System;
using System.Collections.Generic;
using UnityEngine;
using lemon;
using rewired = Rewired;

namespace flatHeroes
{
	/// <summary>
	/// Single player trials game mode.
	/// </summary>
	public class TrialsSingle : GameMode 
	{
//Variables
		private EnemyManager.StartSpawn m_startSpawn;
		private EnemyManager.StopSpawn m_stopSpawn;
		public TextObject m_modeIcon;
		private AddOnIconLevel m_levelIcon;
		
		private float m_currentTime;
		private bool m_playersSpawned;
		private int m_unlockedLevels;
		private string m_completedLevelsString;
		private char m_lockedLevelChar = 'x';
		private char m_unlockedLevelChar = '.';
		private string modeSubFolder = "trials";

		/// <summary>
		/// <para> Constructor of trials game mode. </para>
		/// <para> Initialize all the attributes of the class and its delegates </para>
		/// </summary>
		public TrialsSingle()
		{
			automaticRespawn = false;
			allowsCharge = false;
			allowsGhosts = false;
			isCompetitive = false;
			lateMoveInPlayers = true;
			playersKillPlayers = false;
			hasLevels = true;
			randomScenario = false;
			numRankLevels = 4;
			needsEnemyManager = true;
			allowsTeams = false;
			allowsAI = false;;
			levelScheduler = new LevelSchedulerList(this, modeSubFolder);
			HUDMode = GameHUD.Mode.Seconds;
			quickRestart = true;

			m_startSpawn = new EnemyManager.StartSpawn(EnemyManager.main);
			m_stopSpawn = new EnemyManager.StopSpawn(EnemyManager.main);
			
			m_modeIcon = TextObject.GenerateObject(FontType.CorbertRegular);
			m_modeIcon.name = "waves icon";
			m_modeIcon.SetOpaqueColor(StyleManager.currentPalette.special);
			m_modeIcon.textMesh.text = string.Empty;
			
			m_icon = m_modeIcon;
			m_icon.gameObject.SetActive(false);
			
			m_iconOffset = new UnityEngine.Vector3(0.125f, 0.283f, 0);
			shieldMode = Shield.Mode.NoShield;

			// All levels begin unlocked here, because this is set to numLevels.
			m_unlockedLevels = levelScheduler.numLevels;

			m_levelIcon = AddOnIconLevel.GenerateObject("0");

			Enemy.onEnemyDie.Subscribe(OnRecalculateMatchPercentage);
			SpawnPlayersAction.onPlayersSpawned.Subscribe(OnPlayersSpawn);
		}
//Get & set
		/// <summary>
		/// Unlocked number of levels
		/// </summary>
		/// <value>The unlocked levels.</value>
		public static int unlockedLevels
		{
			get{return Game.trialsSingle.m_unlockedLevels;}
		}
		public override int GetMinNumPlayers()
		{
			return 1;
		}
		public override int GetMaxNumPlayers()
		{
			return 1;
		}
//Functions
		/// <summary>
		/// Sets as level complete in m_completedLevelsString for
		/// a given index in [0, levelSheduler.numLevels]
		/// m_completedLevelsString is a string of chars length numLevel
		/// where the char at index k is m_lockedLevelChar or m_unlockedLevelChar
		/// when the leve at index k is completed
		/// </summary>
		/// <param name="index">Index of the level</param>
		public void SetLevelComplete(int index)
		{
			// Pads the string with locked chars until it is at least index+1 long, so the Remove
			// and Insert below stay in range. For example, length 2 and index 4 runs i from 0 to 2
			// and appends three chars, giving length 5.
			for( int j = index - m_completedLevelsString.Length, i = 0; i <= j; i++ )
			{
				m_completedLevelsString += m_lockedLevelChar;
			}
			// Removing and then inserting at the same index replaces that one char with the
			// completed char and keeps the length unchanged.
			m_completedLevelsString = m_completedLevelsString.Remove(index,1);
			m_completedLevelsString = m_completedLevelsString.Insert(index,m_unlockedLevelChar.ToString());
			UnlockNext();
		}
		/// <summary>
		/// Function to check whenever next level is unlocked
		/// </summary>
		public bool IsNextLevelUnlocked()
		{
			// Needs a loaded level; the next level counts as unlocked while the next index is
			// still below the unlocked count.
			return LevelManager.current != null && levelScheduler.levelIndex + 1 < m_unlockedLevels;
		}
		public bool IsLevelCompleted(int index)
		{
			// Levels past the end of the string have never been marked, so they read as not
			// completed instead of throwing.
			if ( index < 0 || index >= m_completedLevelsString.Length)
			{
				return false;
			}
			else
			{
				return m_completedLevelsString[index] == m_unlockedLevelChar ;
			}
		}
		/// <summary>
		/// Function to unlock next level when level is completed
		/// </summary>
		public void UnlockNext()
		{
			// Taking the max keeps the count from dropping when an earlier level is replayed.
			m_unlockedLevels = Mathf.Max( m_unlockedLevels, levelScheduler.levelIndex + 1 );
			// Unlocks the level after the one just played, since indices are zero based: finishing
			// index 2 raises the count to at least 4.
			m_unlockedLevels = Mathf.Max( m_unlockedLevels, levelScheduler.levelIndex + 2 );
			// Keeps the count at or below numLevels, so finishing the last level does not unlock
			// past the end.
			m_unlockedLevels = Mathf.Min( m_unlockedLevels, levelScheduler.numLevels );
		}
		/// <summary>
		/// Raises the start game mode callback.
		/// </summary>
		protected override void OnStart()
		{
			base.OnStart();

			m_currentTime = 0;
			m_playersSpawned = false;
			
			m_modeIcon.text = levelScheduler.levelIndex.ToString();
			m_levelIcon.SetLetter(levelScheduler.levelIndex.ToString());
			AddOnManager.Get().Add(m_levelIcon);

			LevelManager.current.ApplyAddons();

			EnemyManager.main.ResetCount();
			
			for(int i = 0; i < m_squareMarks.Length; ++i)
			{
				m_squareMarks[i].gameObject.SetActive(false);
				m_squareMarks[i].enabled = false;
			}
			// The clear screen also serves as HUD text, so the music experience is reset only
			// while that screen is not shown.
			if( !CoopClearScreen.Get().isActive ) //Hack but kind of useful since in this stage we are using this as hud text 
				MusicManager.Get().SetGameExperience(0, 0.4f, Ease.InQuad );
		}
		public override void OnRestart()
		{
			Game.Get().quickStart = true;
			ScenarioArea scenario = Game.Get().GetScenarioArea();
			scenario.c_scenarioPlatforms.reusePlatforms = true;
		}
		public override void OnCountDownFinish()
		{
			base.OnCountDownFinish();
			m_startSpawn.Execute();
		}
		private void OnPlayersSpawn( lemon.Event gameEvent )
		{
			// The timer restarts when players spawn, so time spent before the spawn is never part
			// of the score.
			m_currentTime = 0;
			m_playersSpawned = true;
		}
		protected override void OnFinish()
		{
			ActionList list = new ActionList();
			
			list.Add( new Game.SetStateAction( Game.State.Results ) );
			
			switch(finishMode)
			{
				case GameMode.FinishMode.Won:
					list.Add( CoopClearScreen.Get() );
				break;
					
				case GameMode.FinishMode.Failed:
					list.Add( CoopFailScreen.Get() );
				break;
			}
			// Enemy spawning is stopped before the result screens run.
			m_stopSpawn.Execute();
			list.Execute();
			base.OnFinish();
		}
		protected override ActionStatus Step()
		{
			if(m_playersSpawned)
			{
				// Time only counts once players have spawned, which is what the trial score is
				// measured in.
				m_currentTime += Time.deltaTime;
			}
			// A value of -1 from GetButton means not pressed.
			if(MenuInput.GetButton("RestartLevel") != -1)
			{
				MusicManager.gamePlayExperience = 0;
				GameStats.OnMatchRestarted(true, current);
				Game.Get().RestartGame();
			}
			return base.Step();
		}
		protected override void OnStop()
		{
			CoopClearScreen.Get().Stop();
			AddOnManager.Get().Clear();
			new EnemyManager.HideAllAction(EnemyManager.main).Execute();
			m_stopSpawn.Execute();
			base.OnStop();
		}
		protected override void SetScenarioParams( ScenarioArea scenarioArea )
		{
			// Four colour offsets cycle through the player index, so player 5 gets offset 1.
			scenarioArea.colorOffset = PlayerManager.main.activePlayers[0].GetPlayerIndex()%4;
			scenarioArea.mainSide = 0;
		}
		public override float GetTeamOfPlayerScore( PlayerStats player )
		{
			return GetPlayerIndividualScore( player );
		}
		public override float GetPlayerIndividualScore( PlayerStats player )
		{
			// The score is the elapsed time in seconds, so a lower value is a better trial.
			return m_currentTime;
		}
		public int GetTimeScoreInt()
		{
			return SaveGameManager.FloatToIntScore(m_currentTime);
		}
		public override string GetStageText()
		{
			return levelScheduler.levelIndex.ToString();
		}
		public override float CalculateMatchPercentage()
		{
			UpdateCompletePercenage( LevelManager.current.percentageComplete );
			return m_currentMatchCompleted;
		}
		public override bool CheckWinCondition()
		{
			return EnemyManager.main.KilledAll();
		}
		public override bool CheckFailCondition()
		{
			int numDeadPlayers = 0;
			List<PlayerStats> activePlayers = PlayerManager.main.activePlayers;
			int numActivePlayers = activePlayers.Count;
			
			for(int i = 0; i < numActivePlayers; ++i)
			{
				if(!activePlayers[i].IsAlive())
					numDeadPlayers++;
			}
			// The match fails only when every active player is dead. If the list is empty, 0
			// equals 0 and this returns true.
			return (numDeadPlayers == numActivePlayers);
		}
	}
}
