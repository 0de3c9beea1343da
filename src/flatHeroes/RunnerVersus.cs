/*
 * Runs a competitive mode in which one team at a time is the runner team and earns time while its
 * members are alive. The first runner team comes from whoever destroys the pick-up, which is
 * enabled after the countdown. After that, killing the last living runner hands the role to the
 * killer's team, respawns the old runners and moves the awesome status. Step splits each frame's
 * time among living runners, the displayed score is the time left to the goal, and the first team
 * whose total reaches the goal wins.
 */
using UnityEngine;
using System;
using lemon;

namespace flatHeroes {
	public class RunnerVersus : CompetitiveGameMode {
		public float pickUpActiveTime = 15;
		public float pickUpAppearTimeMin;
		public float pickUpAppearTimeMax;
		public TextObject m_modeIcon;
		/// <summary>
		/// Time earned per player, indexed by player index, sized to PlayerManager.numPlayers and
		/// reset at each start.
		/// </summary>
		private float[] m_playerTimes;
		public Team runnerTeam;
	
		BackgroundVignetteExplosion m_backgroundEffect;

		public float[] playerTimes{
			get {
				return m_playerTimes;
			}
		}
		
		public RunnerVersus () {
			LevelSchedulerProgessiveArenas lp = new LevelSchedulerProgessiveArenas(this, "runner");
			lp.minPlatfomDensitity = 0.5f;
			lp.minPlatfomDensitity = 0.5f;
			levelScheduler = lp;
			
			automaticRespawn = false;
			isCompetitive = true;
			playersKillPlayers = true;
			allowsCharge = false;
			allowsGhosts = false;
			randomScenario = true;
			allowsTeams = true;
			allowsAI = true;
			numRankLevels = 0;
			quickRestart = false;
			
			HUDMode = GameHUD.Mode.Seconds;
			awesomeMode = RangeAttack.Mode.Multiple;
			awesomeTimeMode = RangeAttack.TimeMode.Infinite;
			shieldMode = Shield.Mode.Mantain;
			m_playerTimes = new float[PlayerManager.numPlayers];

			m_backgroundEffect = new BackgroundVignetteExplosion (0.5f, 0.15f);

			m_modeIcon = TextObject.GenerateObject (FontType.CorbertRegular);
			m_modeIcon.name = "cops icon";
			m_modeIcon.textMesh.text = "-<";
			m_modeIcon.SetOpaqueColor (StyleManager.currentPalette.special);
			m_icon = m_modeIcon;
			m_icon.gameObject.SetActive (false);

			m_iconOffset = new Vector3 (0.125f, 0.283f, 0);

			ScenarioArea.onSetScenarioSize.Subscribe(OnScenarioAreaChange);

			// Every player death triggers a recompute of the match percentage.
			DieAndRespawn.onSomePlayerDie.Subscribe(OnRecalculateMatchPercentage);
		}
		
		public override int GetMinNumPlayers () {
			return 2;
		}

		/// <summary>
		/// Enables the pick-up once the countdown ends and shows it a single time with this mode's
		/// appear and active timings; OnStart keeps it disabled until then.
		/// </summary>
		public override void OnCountDownFinish () {
			PickUp pickUp = Game.Get().GetPickUp();
			pickUp.enabled = true;
			pickUp.mode = PickUp.Mode.JustOnce;
			pickUp.SetStatus(PickUp.Status.Showing);
			pickUp.appearTimeMin = pickUpAppearTimeMin;
			pickUp.appearTimeMax = pickUpAppearTimeMax;
			pickUp.activeTime = pickUpActiveTime;
			base.OnCountDownFinish ();
		}
		
		/// <summary>
		/// Times and the runner team are cleared at each start, so no one earns time until a runner
		/// is chosen. The goal is 30.01 for every listed size, and any other size asks the scenario
		/// to use Medium next. UpdateScoreGoal then applies an override if one was set.
		/// </summary>
		protected override void OnStart () {
			base.OnStart ();
			for (int i = 0; i < m_playerTimes.Length; i++)
				m_playerTimes [i] = 0f;
			
			PickUp pickUp = Game.Get().GetPickUp();
			pickUp.enabled = false;
			runnerTeam = null;

			m_scoreGoal = 30 + 0.01f;
			switch(Game.Get().GetScenarioArea().scenarioSize) {
			case ScenarioArea.ScenarioSize.Medium:
				m_scoreGoal = 30 + 0.01f;
				break;
			case ScenarioArea.ScenarioSize.Big:
				m_scoreGoal = 30 + 0.01f;
				break;
			case ScenarioArea.ScenarioSize.Huge:
				m_scoreGoal = 30 + 0.01f;
				break;
			default:
				Game.Get().GetScenarioArea().DetermineNextSize(ScenarioArea.ScenarioSize.Medium);
				break;
			}
			UpdateScoreGoal ();

			for(int i = 0; i < m_squareMarks.Length; i++) {
				m_squareMarks[i].gameObject.SetActive(true);
				m_squareMarks[i].enabled = true;
			}

			MusicManager.Get().SetGameExperience();
		}

		/// <summary>
		/// After the base restart, the scheduler's next level is loaded.
		/// </summary>
		public override void OnRestart () {
			base.OnRestart();
			GameMode.current.levelScheduler.LoadNextLevel(GameManagersSet.main);
		}

		/// <summary>
		/// Splits each frame's time evenly among living runners, so the team total grows by
		/// deltaTime no matter how many are alive. Example: two runners alive in a 0.02 s frame
		/// each get 0.01. Nothing accrues while no runner team is set or none of its members is
		/// alive.
		/// </summary>
		protected override ActionStatus Step () {
			if (runnerTeam != null) {
				int aliveRunners = 0;
				for (int i = 0; i < runnerTeam.Count; i++) {
					if(runnerTeam[i].IsAlive())
						aliveRunners++;
				}
				
				for(int i = 0; i < runnerTeam.Count; i ++){
					if(runnerTeam[i].IsAlive())
					m_playerTimes[runnerTeam[i].GetPlayerIndex()] += Time.deltaTime / aliveRunners;
				}
			}
			CalculateMatchPercentage ();
			return base.Step ();
		}

		protected override void OnGameFinished () {
			base.OnGameFinished ();
			Game.Get().GetPickUp().enabled = false;
			Game.Get().GetPickUp().SetStatus(PickUp.Status.Deactive);
		}

		/// <summary>
		/// On a win, attacks are blocked, the Results state is set and time slows to 0.1 while each
		/// runner plays its end pulse. After 0.3 s time is restored, and then either the
		/// match-to-match transition or the score screen is shown.
		/// </summary>
		protected override void OnFinish () {
			if (finishMode == FinishMode.Won) {
				ActionList actionList = new ActionList ();
				actionList.Add (new BlockActivePlayersAtackAction ());
				actionList.Add (new Game.SetStateAction (Game.State.Results));
				actionList.Add (new MultiplyTimeAction (m_slowMoDummy, 0.1f));
				for (int i = 0; i < runnerTeam.Count; i++) {
					actionList.Add (runnerTeam [i].c_playerPulseEffects.WaveMatchEndExecuteAction ());
				}
				actionList.Add (new WaitAction (0.3f));
				actionList.Add (new FinishTimeMultiplierAction (m_slowMoDummy));
				
				if (GameMetaMode.current.quickTransitionBetweenMatches)
					actionList.Add (MatchToMatchTransition.Get ());
				else
					actionList.Add (ScoreScreen.Get ());
				actionList.Execute ();
			}
			base.OnFinish ();
		}

		public override void UpdateSquareMark (PlayerStats killer) {
		}

		#region private methods

		/// <summary>
		/// Called after runnerTeam has become the killer's team. The first loop gives awesome to
		/// every active player on another team, and the second takes it away from the new runners.
		/// </summary>
		private void ChangeSquareMarkTeam (PlayerStats killer) {
			FindWinningSquaresAndGiveToTeam (killer.GetTeam());
			m_markedPlayer = killer;

			//Awesome
			var activePlayers = PlayerManager.main.activePlayers;
			for(int i = 0; i < activePlayers.Count; i++) {
				if(activePlayers[i].GetTeam() != killer.GetTeam()) {
					if(!activePlayers[i].AreYouAwesome()) {
						activePlayers[i].YouAreAwesomeNow();
					}
				}
			}

			//Live without awesome
			if (runnerTeam != null) {
				for (int i = 0; i < runnerTeam.Count; i++) {
					PlayerStats player = runnerTeam [i];
					if (player != null && player.AreYouAwesome ()) {
						player.YouSucker ();
					}
				}
			}
		}

		#endregion
		
		#region events
		/// <summary>
		/// A kill counts when the victim is a current runner or the pick-up, and the killer is not
		/// the victim.
		/// </summary>
		public override bool EvaluateKill (GameObject killer, GameObject victim, PlayerStats.KillCause cause) {
			PlayerStats victimPlayerStats = victim.GetComponent<PlayerStats>();
			bool victimIsCurrentPlayer = victimPlayerStats != null && runnerTeam != null && runnerTeam.Contains(victimPlayerStats);
			bool killed = killer != victim && (victimIsCurrentPlayer || victim.CompareTag("PickUp"));
			if (killed)
				OnRunnerKilled(killer, victim);

			return killed;
		}

		/// <summary>
		/// Hands over the runner role only when the victim was the last living runner; otherwise it
		/// returns. The old runners respawn together after one second. The killer must carry
		/// PlayerStats. The background effect runs once per new runner.
		/// </summary>
		private void OnRunnerKilled(GameObject killer, GameObject victim) {
			if (runnerTeam != null) {
				for (int i = 0; i < runnerTeam.Count; i++) {
					if (runnerTeam [i].IsAlive () && runnerTeam [i].gameObject != victim)
						return;
				}
			}
			
			ActionParallelList respawnActions = new ActionParallelList();
			
			if (runnerTeam != null) {
				for (int i = 0; i < runnerTeam.Count; i++) {
					respawnActions.Add(runnerTeam [i].c_dieAndRespawn.Spawn());
				}
			}
			DelayedAction timedRespawnActions = new DelayedAction (respawnActions, 1.0f);
			timedRespawnActions.Execute ();
			
			PlayerStats killerPlayerStats = killer.GetComponent<PlayerStats>();
			runnerTeam = teams[killerPlayerStats.GetTeam()];
			
			ChangeSquareMarkTeam (killerPlayerStats);
			killerPlayerStats.c_playerPulseEffects.WaveFightAction().Execute();

			for (int i = 0; i < runnerTeam.Count; i++) {
				PlayerStats player = runnerTeam[i];
				player.c_shield.Hide ();
				m_backgroundEffect.Execute();
			}
		}
		
		public void OnScenarioAreaChange (Event caller) {
		}
		#endregion

		#region score
		public float GetKillGoal () {
			return m_scoreGoal;
		}

		public override float GetTeamOfPlayerScore (PlayerStats player) {
			// The score is the time left to the goal, floored at zero. Example: a goal of 30.01
			// with 12 s earned shows 18.01.
			return Mathf.Max (m_scoreGoal - teams [player.GetTeam ()].GetTotalTime (m_playerTimes), 0);
		}
		
		public override float GetPlayerIndividualScore (PlayerStats player) {
			return Mathf.Max (m_scoreGoal - m_playerTimes [player.GetPlayerIndex ()], 0);
		}

		public override float GetInitialScore (PlayerStats player) {
			return m_scoreGoal;
		}

		/// <summary>
		/// True when any active player's kill total is exactly one below GetKillGoal().
		/// </summary>
		public override bool IsMatchPoint () {
			bool result = false;
			var activePlayers = PlayerManager.main.activePlayers;
			
			for (int i = 0; i < activePlayers.Count; ++i)
				result |= (GetKillGoal () - activePlayers [i].GetTotalKills () == 1);

			return result;
		}
		
		
		/// <summary>
		/// Progress is the best team's time divided by the goal; 15 s of 30.01 gives about 0.5.
		/// </summary>
		public override float CalculateMatchPercentage ()
		{
			PlayerStats[] allPlayers = PlayerManager.main.allPlayers;
			float max = 0;
			
			for (int i = 0; i < teams.Length; i++)
				max = Mathf.Max (max, teams [i].GetTotalTime (m_playerTimes));
			
			UpdateCompletePercenage (max / m_scoreGoal);
			return m_currentMatchCompleted;
		}
		#endregion
		
		#region win or fail
		/// <summary>
		/// A team wins once its total time reaches the goal. CheckFailCondition below never reports
		/// a fail in this mode.
		/// </summary>
		public override bool CheckWinCondition () {
			for (int i = 0; i < teams.Length; i++) {
				if (m_scoreGoal - teams [i].GetTotalTime (m_playerTimes) <= 0)
					return true;
			}
			
			return false;
		}

		public override bool CheckFailCondition () {
			return false;
		}
		#endregion
	}
}
