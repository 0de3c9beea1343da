/*
 * Runs a competitive catch match in which each side's score counts down from a goal to zero as its
 * kill totals rise. The constructor sets the mode's flags and the level scheduler, and routes
 * every pickup use to OnPickUpCatched. OnStart leaves the pickup disabled and picks danger walls
 * and the goal from the scenario size. OnCountDownFinish enables the pickup and OnGameFinished
 * disables it again. Each catch moves the square marks and, unless someone has reached the goal,
 * drops all players to the bottom shortly after. CheckWinCondition records winningTeam, which
 * OnFinish needs to play the end sequence.
 */
using System.Collections.Generic;

using UnityEngine;

using lemon;

namespace flatHeroes
{
	public class CatchVersus : CompetitiveGameMode
	{
		public float pickUpAppearTimeMin;
		public float pickUpAppearTimeMax;
		public float pickUpActiveTime = 20;

		private Action m_onPickUpCatch;

		public GameMode.Team winningTeam { get; private set; }

		public CatchVersus()
		{
			LevelSchedulerProgessiveArenas levelScheduler = new LevelSchedulerProgessiveArenas(this, "catch");
			levelScheduler.minPlatfomDensitity = 0.60f;
			levelScheduler.minPlatfomDensitity = 0.80f;
			this.levelScheduler = levelScheduler;
			this.automaticRespawn = true;
			this.isCompetitive = true;
			this.playersKillPlayers = false;
			this.allowsCharge = false;
			this.allowsGhosts = false;
			this.randomScenario = true;
			this.shieldMode = Shield.Mode.NoShield;
			this.allowsTeams = true;
			this.allowsAI = true;
			this.numRankLevels = 0;
			this.quickRestart = false;
			this.HUDMode = GameHUD.Mode.Points;

			// One delayed action is built here and run again on every catch that does not end the
			// match, 0.1 seconds after the catch.
			m_onPickUpCatch = new DelayedAction(new SpawnDownAction(), 0.1f);

			PickUp pickUp = Game.Get().GetPickUp();

			m_icon = pickUp;
			m_iconOffset = new Vector3(1.51f, 0.4f, 4.5f);
			m_deactivateIconOnUnshow = false;

			ScenarioArea.onSetScenarioSize.Subscribe(OnScenarioAreaChange);
			// The handler returns at once while this mode is not active.
			PickUp.onUse.Subscribe(OnPickUpCatched);
		}

		public override int GetMinNumPlayers()
		{
			return 2;
		}

		protected override void OnStart()
		{
			base.OnStart();
			Game.Get().GetScenarioArea().c_scenarioPlatforms.SetPlayersSpawnPositions(null);
			
			PickUp phone = Game.Get().GetPickUp();
			// The pickup stays disabled through the countdown; OnCountDownFinish enables it.
			phone.enabled = false;
			phone.mode = PickUp.Mode.Icon;
			phone.modeAfterIcon = PickUp.Mode.Ball;
			phone.appearTimeMin = pickUpAppearTimeMin;
			phone.appearTimeMax = pickUpAppearTimeMax;
			phone.activeTime = pickUpActiveTime;
			phone.SetStatus(PickUp.Status.Deactive);

			// Medium has no danger walls, Big has walls 1 and 3, and Huge has walls 1, 2 and 3,
			// with a goal of 5 in each case. Any other size keeps the previous walls and goal.
			switch (Game.Get().GetScenarioArea().scenarioSize)
			{
			case ScenarioArea.ScenarioSize.Medium:
				m_dangerWalls[0] = false;
				m_dangerWalls[1] = false;
				m_dangerWalls[2] = false;
				m_dangerWalls[3] = false;
				m_scoreGoal = 5;
				break;
			case ScenarioArea.ScenarioSize.Big:
				m_dangerWalls[0] = false;
				m_dangerWalls[1] = true;
				m_dangerWalls[2] = false;
				m_dangerWalls[3] = true;
				m_scoreGoal = 5;
				break;
			case ScenarioArea.ScenarioSize.Huge: 
				m_dangerWalls[0] = false;
				m_dangerWalls[1] = true;
				m_dangerWalls[2] = true;
				m_dangerWalls[3] = true;
				m_scoreGoal = 5;
				break;
			}
			
			UpdateScoreGoal();

			for (int i = 0; i < m_squareMarks.Length; i++)
			{
				m_squareMarks[i].gameObject.SetActive(true);
				m_squareMarks[i].enabled = true;
			}

			// This test goal is set after UpdateScoreGoal has already run.
			if (TestSettings.Get().initialState == TestSettings.InitialState.GameBattle)
			{
				m_scoreGoal = TestSettings.Get().killGoal;
			}
			
			MusicManager.Get().SetGameExperience(0.0f, 0.4f, lemon.Ease.InQuad);
		}

		public override void OnRestart()
		{
			base.OnRestart();
			current.levelScheduler.LoadNextLevel(GameManagersSet.main);
		}

		public override void OnCountDownFinish()
		{
			PickUp phone = Game.Get().GetPickUp();
			phone.enabled = true;
			base.OnCountDownFinish();
		}

		protected override void OnGameFinished()
		{
			base.OnGameFinished();
			Game.Get().GetPickUp().enabled = false;
		}

		public override void UpdateSquareMark(flatHeroes.PlayerStats killer)
		{
			// Returns early until OnStart has enabled the square marks.
			if (!m_squareMarks[0].enabled)
			{
				return;
			}
			
			List<PlayerStats> activePlayers = PlayerManager.main.activePlayers;
			
			// A strict less-than keeps the current mark on ties, so the squares move only when
			// another team is strictly closer to its goal. With a goal of 5, team A at 3 kills
			// scores 2 and team B at 4 kills scores 1, so B's player takes the mark.
			PlayerStats mark = m_markedPlayer == null ? activePlayers[0] : m_markedPlayer;
			
			// if no player is marked yet, the first active player is the initial mark
			for (int i = 0; i < activePlayers.Count; i++)
			{
				if (GetTeamOfPlayerScore(activePlayers[i]) < GetTeamOfPlayerScore(mark))
				{
					mark = activePlayers[i];
				}
			}
			if (mark != null) 
			{
				// -1 means there was no previous mark, so the first pick takes the team-change
				// path unless its team is also -1.
				int teamMarked = -1;
				if (m_markedPlayer != null) 
				{
					teamMarked = m_markedPlayer.GetTeam();
				}
				
				if (teamMarked != mark.GetTeam()) 
				{
					
					SoundLibrary.Get().PlaySound(SoundLibrary.EffectList.GainWinnerSquare, mark.gameObject);
					FindWinningSquaresAndGiveToTeam(mark.GetTeam());
				}
				else
				{
					for (int i = 0; i < m_squareMarks.Length; i++)
					{
						// When the same team keeps the mark, every square runs AddKill instead.
						m_squareMarks[i].AddKill().Execute();
					}
				}
				m_markedPlayer = mark;
				UpdateSquareMarkOffset();
			}
			else
			{
				for (int i = 0; i < m_squareMarks.Length; i++)
				{
					m_squareMarks[i].SetTarget(null);
				}
			}
		}


		protected override void OnFinish ()
		{
			if(finishMode == FinishMode.Won)
			{
				ActionList a = new ActionList();
				a.Add(new BlockActivePlayersAtackAction());
				a.Add(new Game.SetStateAction(Game.State.Results));
				a.Add(new MultiplyTimeAction(m_slowMoDummy, 0.1f));
				// winningTeam is set by CheckWinCondition before the finish.
				for (int i = 0; i < winningTeam.Count; i++)
				{
					a.Add(winningTeam[i].c_playerPulseEffects.WaveMatchEndExecuteAction());
				}
				// Both branches wait, end the 0.1 slow motion on m_slowMoDummy, and then show
				// either the logo clear screen or the next-match screen. base.OnFinish runs after
				// the list starts, whether or not the match was won.
				if (TestSettings.Get().finishCatchWithLogo)
				{
					CoopClearScreen clearScreen = CoopClearScreen.Create(CoopClearScreen.Mode.ShowLogo, GameManagersSet.main);
					a.Add(new lemon.WaitAction(0.1f));
					a.Add(new lemon.FinishTimeMultiplierAction(m_slowMoDummy));
					a.Add(new lemon.ExecuteAction(Game.Get().Deactivate()));
					a.Add(clearScreen);
				}
				else
				{
					a.Add(new lemon.WaitAction(0.3f));
					a.Add(new lemon.FinishTimeMultiplierAction(m_slowMoDummy));
					
					if(GameMetaMode.current.quickTransitionBetweenMatches)
					{
						a.Add(MatchToMatchTransition.Get());
					}
					else
					{
						a.Add(ScoreScreen.Get());
					}
				}
				a.Execute();
			}
			base.OnFinish ();
		}

		protected override void SetScenarioParams(ScenarioArea scenarioArea)
		{
			int colorIndex = 1; 
			bool[] availablePlayers = new bool[]{true,true,true,true}; 
			// Player indices must be in the range 0 to 3 to fit this array.
			for (int i = 0 ; i < PlayerManager.main.numActivePlayers ; i++) 
			{
				availablePlayers [PlayerManager.main.activePlayers[i].GetPlayerIndex ()] = false; 
			}
			
			for (int i = 0 ; i < availablePlayers.Length ; i++) 
			{
				if(availablePlayers[i])
				{
					// Uses the lowest player slot not taken by an active player, or 1 if all four
					// are taken. For example, with players 0 and 2 active the offset is 1, and
					// with players 0 and 1 active it is 2.
					colorIndex = i; 
					break ;
				}
			}

			scenarioArea.colorOffset = colorIndex;
			scenarioArea.mainSide = 0;
		}

		// subscribed to be notified when the scenario size is set
		public void OnScenarioAreaChange(Event caller)
		{
		}

		public void OnPickUpCatched(Event caller)
		{
			if (!isActive) return;
			
			bool winner = false;
			List<PlayerStats> activePlayers = PlayerManager.main.activePlayers;
			for (int i = 0; i < activePlayers.Count; i++)
			{
				// Only an exact match with the goal counts here, and each player's own kills are
				// checked rather than team totals.
				winner |= (GetKillGoal() - activePlayers[i].GetTotalKills()) == 0;
			}
			UpdateSquareMark(null);
			
			if (!winner)
			{
				m_onPickUpCatch.Execute();
			}
			CalculateMatchPercentage();
		}

		public float GetKillGoal()
		{
			return m_scoreGoal;
		}

		/// <summary>
		/// A lower value is closer to winning. With a goal of 5 and a team at 3 kills, the value is
		/// 2. UpdateSquareMark compares these values.
		/// </summary>
		public override float GetTeamOfPlayerScore(PlayerStats player)
		{
			return m_scoreGoal - teams[player.GetTeam()].GetTotalKills();
		}

		public override float GetPlayerIndividualScore(PlayerStats player)
		{
			return m_scoreGoal - player.GetTotalKills();
		}

		public override float GetInitialScore(PlayerStats player)
		{
			return m_scoreGoal;
		}

		public override bool IsMatchPoint()
		{
			bool winner = false;
			List<PlayerStats> activePlayers = PlayerManager.main.activePlayers;
			for (int i = 0; i < activePlayers.Count; i++)
			{
				// Match point means some active player is exactly one kill short of the goal.
				winner |= (GetKillGoal() - activePlayers[i].GetTotalKills()) == 1;
			}
			return winner;
		}

		public override float CalculateMatchPercentage()
		{
			List<PlayerStats> activePlayers = PlayerManager.main.activePlayers;
			int maxKills = 0;
			for (int i = 0; i < activePlayers.Count; i++)
			{
				maxKills = Mathf.Max(maxKills, activePlayers[i].GetTotalKills());
			}
			
			// Progress follows the best single player. For example, 3 kills against a goal of 5
			// gives 0.6.
			UpdateCompletePercenage(maxKills / GetKillGoal());
			
			return m_currentMatchCompleted;
		}

		public override bool CheckWinCondition()
		{
			// Teams are checked in array order, so the first team at or above the goal becomes
			// winningTeam.
			for (int i = 0; i < teams.Length; i++)
			{
				if (teams[i].GetTotalKills() >= GetKillGoal())
				{
					winningTeam = teams[i];
					return true;
				}
			}
			return false;
		}

		public override bool CheckFailCondition()
		{
			return false;
		}

		public class SpawnDownAction : Action
		{
			public SpawnDownAction() { }

			protected override ActionStatus Step()
			{
				// Each active player keeps x and z and is moved to half the scenario height below
				// zero. The action returns Stopped after this single step.
				float height = - Game.Get().GetScenarioArea().GetHeight() * 0.5f;
				for (int i = 0; i < PlayerManager.main.activePlayers.Count; i++)
				{
					PlayerStats player = PlayerManager.main.activePlayers[i];
					Vector3 position = player.transform.position;
					position = new Vector3(position.x, height, position.z);
					player.transform.position = position;
				}

				return ActionStatus.Stopped;
			}
		}
	}
}
