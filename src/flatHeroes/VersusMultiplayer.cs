/*
 * Runs a competitive kill race between teams. The constructor turns on respawning,
 * player-versus-player kills, teams and AI, and installs a progressive arena scheduler. OnStart
 * arms the modifier pick-up and sets a kill goal from the arena size. Scores count down: a team's
 * score is the goal minus its kills, so a lower score is better. CheckWinCondition stores the
 * first team to reach the goal in m_winningTeam, and OnFinish reads that team to pulse the winners
 * during a slow-motion ending. UpdateSquareMark gives the winner marks to the team with the lowest
 * remaining score.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using lemon;
using rewired = Rewired;

namespace flatHeroes
{ 
	public class VersusMultiplayer : CompetitiveGameMode 
	{
//Variables
		public TextObject m_modeIcon;

		/// <summary>
		/// These timing values are copied onto the game's shared pick-up in every OnStart, so
		/// changes made here take effect at the next match start.
		/// </summary>
		public float pickUpAppearTimeMin = 55;
		public float pickUpAppearTimeMax = 60;
		public float pickUpActiveTime = 8;
		public float pickUpminTimeBetweenModifiers = 10;

		/// <summary>
		/// Cleared in OnStart and set by CheckWinCondition. OnFinish loops over it on a win, so a
		/// win must be detected through CheckWinCondition first.
		/// </summary>
		public GameMode.Team m_winningTeam;
		public LevelSchedulerProgessiveArenas levelSchedulerProgessiveArenas {get;private set;}
//Constructor
		/// <summary>
		/// Versus Multiplayer constructor
		/// </summary>
		public VersusMultiplayer()
		{
			// The scheduler is kept under its own type through this property and is also assigned
			// to the base levelScheduler below.
			levelSchedulerProgessiveArenas = new LevelSchedulerProgessiveArenas(this,"battles" );
			levelSchedulerProgessiveArenas.minPlatfomDensitity = 0.50f;
			levelSchedulerProgessiveArenas.minPlatfomDensitity = 0.50f;
			levelScheduler = levelSchedulerProgessiveArenas;
			automaticRespawn = true;
			isCompetitive = true;
			playersKillPlayers = true;
			allowsCharge = true;
			allowsGhosts = false;
			randomScenario = true;
			allowsTeams = true;
			allowsAI = true;
			//There is specific level loading for this mode
			numRankLevels = 0;
			quickRestart = false;
			HUDMode = GameHUD.Mode.Points;
			
			awesomeMode = RangeAttack.Mode.Multiple;
			shieldMode = Shield.Mode.AutoHide;

			m_modeIcon = TextObject.GenerateObject( FontType.CorbertRegular);
			m_modeIcon.name = "versus icon";
			m_modeIcon.textMesh.text = "vs";
			m_modeIcon.SetOpaqueColor( StyleManager.currentPalette.special );
			
			m_icon = m_modeIcon;
			m_icon.gameObject.SetActive(false);
		
			m_iconOffset = new UnityEngine.Vector3(0.125f, 0.283f, 0);

			// Each player death makes the mode recalculate the match percentage.
			ScenarioArea.onSetScenarioSize.Subscribe(OnScenarioAreaChange);
			DieAndRespawn.onSomePlayerDie.Subscribe(OnRecalculateMatchPercentage);
		}
//Get & set
		public override int GetMinNumPlayers()
		{
			return 2;
		}
//Functions
		protected override void OnStart()
		{
			base.OnStart();

			PickUp pickup = Game.Get().GetPickUp();
			pickup.enabled = true;
			pickup.mode = PickUp.Mode.Modifier;
			pickup.appearTimeMin = this.pickUpAppearTimeMin;
			pickup.appearTimeMax = this.pickUpAppearTimeMax;
			pickup.activeTime = this.pickUpActiveTime;
			pickup.minTimeBetweenModifiers = this.pickUpminTimeBetweenModifiers;
			pickup.SetStatus( PickUp.Status.Sleep );
			
			// Cleared so that the winner of a previous match cannot reach this match's OnFinish.
			m_winningTeam = null;
			
			ScenarioArea scenarioArea = Game.Get().GetScenarioArea();
			// The kill goal grows with the arena: Small 10, Medium 15, Big 20. Any other size
			// keeps whatever m_scoreGoal already held.
			switch(scenarioArea.scenarioSize)
			{
				case ScenarioArea.ScenarioSize.Small:
					m_scoreGoal = 10;
					break;
				case ScenarioArea.ScenarioSize.Medium:
					m_scoreGoal = 15;
					break;
				case ScenarioArea.ScenarioSize.Big:
					m_scoreGoal = 20;
					break;
			}
			UpdateScoreGoal();
			// Square marks are shown and enabled in this mode. UpdateSquareMark only acts while
			// the first mark is enabled.
			for(int i = 0; i < m_squareMarks.Length; ++i)
			{
				m_squareMarks[i].gameObject.SetActive(true);
				m_squareMarks[i].enabled = true;
			}
			if(TestSettings.Get().initialState == TestSettings.InitialState.GameBattle)
				m_scoreGoal = TestSettings.Get().killGoal;
			MusicManager.Get().SetGameExperience(0, 0.4f, Ease.InQuad );
		}
		public override void OnRestart()
		{
			base.OnRestart();
			// After the base restart, the scheduler loads the next arena instead of replaying the
			// current one.
			GameMode.current.levelScheduler.LoadNextLevel(GameManagersSet.main);
		}
		protected override void OnGameFinished()
		{
			base.OnGameFinished();
			Game.Get().GetPickUp().enabled = false ;
			Game.Get().GetPickUp().SetStatus(PickUp.Status.Deactive);
		}
		protected override void OnFinish()
		{
			// Only a won match builds the ending sequence. Every finish still reaches
			// base.OnFinish.
			if(finishMode == GameMode.FinishMode.Won)
			{
				ActionList finish = new ActionList();

				finish.Add( new BlockActivePlayersAtackAction() );
				finish.Add( new Game.SetStateAction( Game.State.Results ) );
				// Time is slowed to 0.1 through m_slowMoDummy. FinishTimeMultiplierAction restores
				// it after the winners' pulse waves and a 0.3 wait.
				finish.Add( new MultiplyTimeAction( m_slowMoDummy, 0.1f ) );
				for(int i = 0; i < m_winningTeam.Count; ++i)
				{
					finish.Add(m_winningTeam[i].c_playerPulseEffects.WaveMatchEndExecuteAction());
				}
				
				finish.Add(new WaitAction(0.3f));
				
				finish.Add( new FinishTimeMultiplierAction( m_slowMoDummy ) );
				
				// The meta mode chooses between a direct transition to the next match and the
				// score screen.
				if(GameMetaMode.current.quickTransitionBetweenMatches)
					finish.Add( MatchToMatchTransition.Get() );
				else
					finish.Add( ScoreScreen.Get() );
				finish.Execute();
			}
			base.OnFinish();
		}
		
		/// <summary>
		/// The candidate starts as the marked player, or the killer when no one is marked yet. The
		/// scan then keeps whoever's team has the lowest remaining score. Example: with goal 10,
		/// team A at 7 kills scores 3 and team B at 5 kills scores 5, so A gets the mark. Ties keep
		/// the earlier candidate because the comparison is strict.
		/// </summary>
		public override void UpdateSquareMark( PlayerStats killer )
		{
			if(m_squareMarks[0].enabled == true)
			{
				List<PlayerStats> activePlayers = PlayerManager.main.activePlayers;
				PlayerStats playerMark = (m_markedPlayer == null) ? killer : m_markedPlayer;
				for(int i = 0; i < activePlayers.Count; ++i)
				{
					if(GetTeamOfPlayerScore(activePlayers[i]) < GetTeamOfPlayerScore(playerMark))
						playerMark = activePlayers[i];
				}
				
				if(playerMark != null)
				{
					int oldMarkedTeam = -1 ;
					if(m_markedPlayer != null)
					{
						oldMarkedTeam = m_markedPlayer.GetTeam();
					}
					// If the leading team changed, a sound plays and the squares pass to the new
					// team. If the same team still leads, every mark records a kill and the HUD
					// adds a mark for the killer.
					if( oldMarkedTeam != playerMark.GetTeam() )
					{
						SoundLibrary.Get().PlaySound(SoundLibrary.EffectList.GainWinnerSquare, playerMark.gameObject);
						
						FindWinningSquaresAndGiveToTeam(playerMark.GetTeam());
					}
					else
					{
						for(int i = 0; i < m_squareMarks.Length; ++i )
						{
							m_squareMarks[i].AddKill().Execute();
						}
						Game.gameHUD.AddKillWinnerMark(killer.GetPlayerIndex());
					}	
					
					m_markedPlayer = playerMark;
					UpdateSquareMarkOffset();
				}
				else
				{
					// With no player to mark, every square mark drops its target.
					for(int i = 0; i < m_squareMarks.Length; ++i)
					{
						m_squareMarks[i].SetTarget(null);
					}
				}
			}
		}
		
		protected override void SetScenarioParams( ScenarioArea scenarioArea )
		{
			scenarioArea.colorOffset = 0;
			// The integer Random.Range excludes its upper bound, so mainSide falls in 0 to
			// numPlayers-1. Trailer stages force side 0.
			scenarioArea.mainSide = UnityEngine.Random.Range(0,  PlayerManager.main.GetNumPlayer());
			
			if( TestSettings.Get().trailerStage )
			{
				scenarioArea.mainSide = 0;
			}
		}
		public void OnScenarioAreaChange(lemon.Event caller)
		{
		}

//Score functions
		public float GetKillGoal()
		{
			return m_scoreGoal;
		}
		public override float GetTeamOfPlayerScore( PlayerStats player )
		{
			// Counts down from the goal. Example: with goal 15, a team with 4 kills scores 11.
			return m_scoreGoal - teams[player.GetTeam()].GetTotalKills();
		}
		public override float GetPlayerIndividualScore( PlayerStats player )
		{
			return m_scoreGoal - player.GetTotalKills();
		}
		public override float GetInitialScore( PlayerStats player ) // best score
		{
			return m_scoreGoal;
		}
		/// <summary>
		/// True if any team is exactly one kill short of the goal, for example 9 kills with a goal
		/// of 10.
		/// </summary>
		public override bool IsMatchPoint()
		{
			bool value = false;
			List<PlayerStats> activePlayers = PlayerManager.main.activePlayers;
			for(int i =0; i < teams.Length; ++i)
			{
				value |= GetKillGoal() - teams[i].GetTotalKills() == 1;
			}
			return value;
		}
		/// <summary>
		/// Progress follows the leading team only. Example: goal 20 with the best team at 5 kills
		/// passes 0.25. The goal is a float, so this is not integer division.
		/// </summary>
		public override float CalculateMatchPercentage()
		{
			List<PlayerStats> activePlayers = PlayerManager.main.activePlayers;
			int totalKills = 0;
			for(int i = 0; i < teams.Length; ++i)
			{
				totalKills = Mathf.Max( totalKills, teams[i].GetTotalKills() );
			}
			UpdateCompletePercenage( totalKills / GetKillGoal() );
			return m_currentMatchCompleted;
		}
		public override bool CheckWinCondition()
		{
			// Teams are checked in array order, so on a simultaneous reach the lower index is
			// stored as the winner.
			for(int i =0; i < teams.Length; ++i)
			{
				if(teams[i].GetTotalKills() >= GetKillGoal())
				{
					m_winningTeam = teams[i];
					return true;
				}
			}
			return false;
		}
		public override bool CheckFailCondition()
		{
			// This mode ends only by a team reaching the goal, never by failure.
			return false;
		}
	}
}
