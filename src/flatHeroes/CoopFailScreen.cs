/*
 * Builds, once, the parallel sequence played when a cooperative run fails and the level restarts.
 * It slows time through a dummy object, stops the game, rotates platforms and hides enemies.
 * Depending on whether the challenge record was beaten and whether a boss battle is running, a
 * different branch starts the game again. The slow-motion multiplier and the wait before the
 * record message come from a per-player-count table and the retry counter. That counter resets
 * whenever a new level starts or a retry event fires, and grows on each fail.
 */
using UnityEngine;
using flatHeroes;
using lemon.flat;
using lemon;

namespace flatHeroes
{
	public class CoopFailScreen : ActionParallelList
	{
		Action m_hideEnemies;
		Action m_rotatePlatforms;
		public int numRetries = 0;
		public MultiplyTimeAction m_slowMoIntro;
		public WaitAction m_slowMoTime;
		public PopUpMessageScoreBeatenWithLeaderboards scoreBeatenMessage;
		/// <summary>
		/// Shared handle for m_slowMoIntro and the later FinishTimeMultiplierAction, so the
		/// multiplier started at the beginning is ended through the same object.
		/// </summary>
		GameObject m_dummyTime = new GameObject("CoopFailScreen_dummyTime");
		public float hideEnemiesTime = 0.2f;
		static CoopFailScreen ms_instance = null;

		static public lemon.Event s_levelRestartEvent = new lemon.Event();
		/// <summary>
		/// Indexed by active player count minus one. Only entry 0 gets tuned values; the others
		/// keep the RespawnTimeInfo defaults.
		/// </summary>
		RespawnTimeInfo[] m_respawnTimeInfo;
			

		CoopFailScreen() : base()
		{
			scoreBeatenMessage = PopUpMessageScoreBeatenWithLeaderboards.GenerateGameObject();
			scoreBeatenMessage.SetShowTimeMode(TimeMode.Real);
			scoreBeatenMessage.SetShowOverrideTimeMode(false);

			// Puts the shared unlock-check action on real time and blocks later overrides,
			// matching the score message set up above.
			UnlockableManager.checkUnlocksAndShowMessageAction.timeOptionsCanBeOverriden = false;
			UnlockableManager.checkUnlocksAndShowMessageAction.timeMode =  TimeMode.Real;

			m_slowMoIntro = new MultiplyTimeAction(m_dummyTime, 0.2f);
			m_slowMoTime = new WaitAction(0.2f);

			// Record-beaten branch: wait the retry-tuned slow-mo time, show the score message,
			// check unlocks, then start the game.
			ActionList challengeRecordBeatenAction = new ActionList();
			challengeRecordBeatenAction.Add(m_slowMoTime);
			challengeRecordBeatenAction.Add(scoreBeatenMessage.Show());
			challengeRecordBeatenAction.Add(UnlockableManager.checkUnlocksAndShowMessageAction);
			challengeRecordBeatenAction.Add(new ExecuteAction(Game.Get().StartGame()));

			ChallengeMode.ChallengeRecordBeatenConditionalAction actionOnHighscore = new ChallengeMode.ChallengeRecordBeatenConditionalAction(
				Game.challengeMode,
				challengeRecordBeatenAction,
				Action.dummy
				);

			ChallengeMode.ChallengeRecordBeatenConditionalAction wait = new ChallengeMode.ChallengeRecordBeatenConditionalAction(
				Game.challengeMode,
				new WaitAction(0.25f),  // when new highscore
				new WaitAction(0.1f) // when no highscore
				);
			
			// In challenge mode this runs the challenge mode's missile demo restart handler; in
			// other modes it does nothing.
			Action demoRestart = new IsGameModeConditinalAction(Game.Mode.Challenges, new ExecuteAction(Game.challengeMode.onMissileDemoRestart), Action.dummy);

			// Starts the game only during a boss battle. It runs right after the enemies are
			// hidden.
			Level.IsBossBattleConditionalAction isBossBattle = new Level.IsBossBattleConditionalAction(
				Game.Get().StartGame(),
				Action.dummy
				);

			// Mirror of isBossBattle: starts the game only outside a boss battle. The no-record
			// branch below uses it.
			Level.IsBossBattleConditionalAction isNotBossBattle = new Level.IsBossBattleConditionalAction(
				Action.dummy,
				Game.Get().StartGame()
				);

			// Rotates nothing itself. With no new record it runs isNotBossBattle, and with a new
			// record it does nothing.
			ChallengeMode.ChallengeRecordBeatenConditionalAction rotatePlatforms = new ChallengeMode.ChallengeRecordBeatenConditionalAction(
				Game.challengeMode,
				Action.dummy, // when new highscore
				isNotBossBattle // when no highscore
				);

			// Hide enemies
			m_hideEnemies = new EnemyManager.HideAllAction(EnemyManager.main);
			// The rotation length is read from hideEnemiesTime here, at construction.
			// DoesKillCount and StopRotatingPlatforms both use this instance.
			m_rotatePlatforms = new ScenarioPlatforms.RotatePlatformsAction(hideEnemiesTime, Vector3.down);



			// Hide enemies
			ActionList hideEnemiesWithBossActionList = new ActionList();
			hideEnemiesWithBossActionList.Add(m_hideEnemies);
			hideEnemiesWithBossActionList.Add(isBossBattle);

			ActionParallelList hideEnemiesAndTimeActionList = new ActionParallelList();
			hideEnemiesAndTimeActionList.Add(hideEnemiesWithBossActionList);
			// Ends the slow-motion multiplier at half of hideEnemiesTime, which is 0.1 s with the
			// default 0.2. The delay is fixed at construction.
			hideEnemiesAndTimeActionList.AddWithDelay(new FinishTimeMultiplierAction(m_dummyTime), hideEnemiesTime * 0.5f);

			// Sequential tail: pause, record branch, demo restart, then enemy hiding alongside the
			// time reset.
			ActionList actionList1 = new ActionList();
			actionList1.Add(wait);
			actionList1.Add(actionOnHighscore);
			actionList1.Add(demoRestart);
			actionList1.Add(hideEnemiesAndTimeActionList);

			{
				// These children, plus the music interpolation below, run in parallel under this
				// list.
				Add(m_slowMoIntro);
				Add(Game.Get().GetStopGameAction());
				Add(rotatePlatforms);
				Add(m_rotatePlatforms);
				Add(actionList1);
			}

			MusicManager.GameExperienceInterpolarion musicGradeInterpolation = new MusicManager.GameExperienceInterpolarion(0.0f, 0.4f, Ease.OutCubic);
			musicGradeInterpolation.timeMode = TimeMode.Real;
			Add(musicGradeInterpolation);

			m_respawnTimeInfo = new RespawnTimeInfo[PlayerManager.numPlayers];
			for(int i = 0; i < PlayerManager.numPlayers; ++i)
			{
				m_respawnTimeInfo[i] = new RespawnTimeInfo();
			}

			// One-player tuning. Speed starts rising after 2 retries and reaches 0.8 at 12. The
			// wait shrinks from the first retry and reaches 0.18 s at 4.
			m_respawnTimeInfo[0].numDiesUntilStartReducingSlowMoSpeed = 2;
			m_respawnTimeInfo[0].numRetryTimesToMaxSlowMoSpeed = 10;
			m_respawnTimeInfo[0].initialSlowMoFactor = 0.2f;
			m_respawnTimeInfo[0].finalSlowMoFactor = 0.8f;
			m_respawnTimeInfo[0].numDiesUntilStartReducingSlowMoTime = 0;
			m_respawnTimeInfo[0].numRetryTimesToMaxSlowMoTime = 4;
			m_respawnTimeInfo[0].initialSlowMoTime = 0.26f;
			m_respawnTimeInfo[0].finalSlowMoTime = 0.18f;
			

			// Both hooks reset numRetries and recompute the slow-mo values for the new match.
			Game.onNewLevelStarts.Subscribe(OnMatchStarts);
			Game.retryEvent.Subscribe(OnMatchStarts);
		}

		public static void Create()
		{
			if(ms_instance == null)
			{
				ms_instance = new CoopFailScreen();
			}
		}

		/// <summary>
		/// Outside the sequence kills always count. While it plays, they count only once the
		/// rotation and the hiding have both stopped and accumTime exceeds a tenth of
		/// hideEnemiesTime (0.02 s by default).
		/// </summary>
		public bool DoesKillCount()
		{
			if (isActive)
			{
				return m_rotatePlatforms.status == ActionStatus.Stopped && m_hideEnemies.status == ActionStatus.Stopped && accumTime > hideEnemiesTime * 0.1f;
			}
			return true;
		}

		/// <summary>
		/// Returns a new action that stops the shared platform rotation whenever it runs.
		/// </summary>
		public Action StopRotatingPlatforms()
		{
			return new StopAction(m_rotatePlatforms);
		}

		public void OnMatchStarts(lemon.Event caller)
		{
			numRetries = 0;
			UpdateSlowMoFactor();
		}

		/// <summary>
		/// The index numActivePlayers - 1 needs at least one active player and at most
		/// PlayerManager.numPlayers. For one player at numRetries 7: speed t = (7-2)/10 = 0.5, so
		/// the multiplier is 0.5. For time, t = 7/4 is clamped by Mathf.Lerp to 1, giving 0.18.
		/// </summary>
		void UpdateSlowMoFactor()
		{
			int numPlayers =  PlayerManager.main.numActivePlayers;
			RespawnTimeInfo respawnInfo = m_respawnTimeInfo[numPlayers - 1];

			// Slow Mo speed
			{
				if (numRetries > respawnInfo.numDiesUntilStartReducingSlowMoSpeed)
				{
					m_slowMoIntro.multiplier = Mathf.Lerp(respawnInfo.initialSlowMoFactor, respawnInfo.finalSlowMoFactor, (numRetries - respawnInfo.numDiesUntilStartReducingSlowMoSpeed) / (float)respawnInfo.numRetryTimesToMaxSlowMoSpeed);
				}
				else
				{
					m_slowMoIntro.multiplier = respawnInfo.initialSlowMoFactor;
				}
			}

			// Slow Mo time
			{
				if (numRetries > respawnInfo.numDiesUntilStartReducingSlowMoTime)
				{
					m_slowMoTime.waitTime = Mathf.Lerp(respawnInfo.initialSlowMoTime, respawnInfo.finalSlowMoTime, (numRetries - respawnInfo.numDiesUntilStartReducingSlowMoTime) / (float)respawnInfo.numRetryTimesToMaxSlowMoTime);
				}
				else
				{
					m_slowMoTime.waitTime = respawnInfo.initialSlowMoTime;
				}
			}
		}

		protected override void OnStart()
		{
			// With the pause menu open, the sequence is skipped: enemies are hidden at once and
			// the list stops before base.OnStart.
			if (PauseManager.Get().goMenu != null && PauseManager.Get().goMenu.isActive)
			{
				m_hideEnemies.Execute();
				Stop();
			}
			else
			{
				Game.Get().SetState(Game.State.Results);

				ChallengeMode cMode = Game.challengeMode;
				if (GameMode.current == cMode)
				{
					if (cMode.challengeRecordBeaten || (cMode.currentLevelTime > 1000.0f && cMode.IsStreamerLevel())) // sometimes level time value is not recognized as highscore, so it is forced
					{
						scoreBeatenMessage.SetHighScore(Game.challengeMode.highScoreTimer, cMode.currentLevelTime);
					}
				}

				// Sets the next start up as a restart that reuses the current platforms with
				// adaptive generation.
				Game.Get().startMode = Game.StartMode.Restart;
				Game.Get().GetScenarioArea().SetGenerateModeAdapt();
				Game.Get().GetScenarioArea().c_scenarioPlatforms.reusePlatforms = true;
				Game.Get().quickStart = true; // because we don't need countdown back, it is retry only
				// Factors use the count before this fail is added, so the first fail after a level
				// start sees numRetries 0.
				UpdateSlowMoFactor();
				numRetries++;

				base.OnStart();
				GameStats.OnMatchRetry(GameMode.current);
			}
		}

		public static CoopFailScreen Get()
		{
			return ms_instance;
		}

		protected override void OnFinish()
		{
			base.OnFinish();
			Game.Get().ResetObjects();
		}

		/// <summary>
		/// Defaults for every entry but the first. Speed ramps after 3 retries over 8 more, and the
		/// wait after 3 over 6 more.
		/// </summary>
		private class RespawnTimeInfo
		{
			public int numDiesUntilStartReducingSlowMoSpeed = 3;
			public int numRetryTimesToMaxSlowMoSpeed = 8;
			public float initialSlowMoFactor = 0.2f;
			public float finalSlowMoFactor = 0.8f;

			public int numRetryTimesToMaxSlowMoTime = 6;
			public int numDiesUntilStartReducingSlowMoTime = 3;
			public float initialSlowMoTime = 0.28f;
			public float finalSlowMoTime = 0.2f;
		}
	}
}
