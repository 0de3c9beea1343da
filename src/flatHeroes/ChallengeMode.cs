/*
 * Runs the survival challenge game mode: during a run it counts time, or a score when the level
 * turns the auto timer off, and compares it against the saved high score and a goal bar. When the
 * run ends it awards survival points, and players spend those points in a store lock to unlock
 * other challenge levels. Per-level settings live in a dictionary of ChallengeInfo keyed by the
 * level name that the level scheduler returns for an index. The constructor builds the persistent
 * point texts and their animation lists, and the first OnStart builds the timer and goal bar. From
 * then on, OnPlayersStartSpawning resets the per-run flags, Step updates the display every frame,
 * OnFinish awards points and saves records, and OnStop tears the run down. m_currentChallenge is
 * chosen in OnStart and read by Step, AddScore and OnCountDownFinish, so OnStart has to run before
 * them.
 */
namespace flatHeroes
{
	using UnityEngine;
	using lemon;
	using lemon.sputnik;
	using System.Collections.Generic;
	using Rewired;
	using flatHeroes.vfx;

	/// <summary>
	/// Game mode for challenge levels. It keeps the survival-point total, the current run's time or
	/// score, and the per-level unlock state shown in the store.
	/// </summary>
	public class ChallengeMode : GameMode
	{
		/// <summary>
		/// Sub-folder name handed to LevelSchedulerList in the constructor.
		/// </summary>
		string 										modeSubFolder = "challenges";
		EnemyManager.StartSpawn						m_startSpawn;
		EnemyManager.StopSpawn						m_stopSpawn;
		public TextObject 							m_modeIcon;
		AddOnIconLevel 								m_levelIcon;			
		MenuStoreLock								m_storeLock;
		/// <summary>
		/// Set by HoldBuyThisFrame. The next UpdateSurvivalStore call on a locked, non-crowd level
		/// reads it and clears it.
		/// </summary>
		bool 										m_holdBuyThisFrame;
		public TextObject 							m_timerText;
		/// <summary>
		/// Latched by Step once the run passes highScoreTimer, or forced by OnFinish at the demo
		/// time limit. It is cleared on each OnPlayersStartSpawning.
		/// </summary>
		bool 										m_challengeRecordBeaten;
		ActionParallelList 							m_endOfDemoSlowmo;
		/// <summary>
		/// Makes sure the end-of-demo sequence plays at most once. It is cleared in OnStart and
		/// OnRestart.
		/// </summary>
		bool 										m_alreadyAppliedEndOfDemo;

		
		/// <summary>
		/// Latched when the goal bar reaches full. From then until the next spawn, Step stops
		/// resizing the bar and replaying the goal action.
		/// </summary>
		bool										m_challengeGoalAchieved = false;
		Transform 									m_goalBarNode;
		GameObject									m_goalBar;

		TextObject 									m_totalPointsText;
		TextObject 									m_earnedPointsText;
		TextObject 									m_spentPointsText;
		ActionParallelList 							m_showCurrentPoints;
		ActionParallelList	 						m_hideCurrentPoints;
		TextMeshSetText 							m_addPointsAction;
		ActionParallelList							m_pointsEarnedAction;
		TextMeshSetText 							m_spendPointsAction;
		ActionParallelList							m_pointsSpentAction;

		PositionInterpolation						m_movePointsToTotal;
		ActionParallelList							m_onScoreBeaten;
		ActionParallelList							m_onGoalAchived;
		StopWatchInterpolation						m_missileStopWatchInterpolation;
		LemonObject.ColorObjectInterpolation		m_missileStopWatchColorInterpolation;
		LemonObject.ColorObjectInterpolation		m_challengeBeatRecordStopWatchColorInterpolation;
		ColorMaterialInterpolation					m_setBarAttackColor;

		/// <summary>
		/// Holds seconds survived when the challenge uses the auto timer, or the total passed to
		/// AddScore when it does not.
		/// </summary>
		ProtectedFloat m_currentLevelTime = new ProtectedFloat(0f);
		/// <summary>
		/// Starts at -1, so the first OnStart always counts as a level change and loads that
		/// level's high score.
		/// </summary>
		int 										m_lastLevelPlayed = -1;
		/// <summary>
		/// X scale of the goal bar node at 100% progress.
		/// </summary>
		float										m_scaleGoal = 1.31f;
		string 										m_stopwatchText = string.Empty;

		/// <summary>
		/// Save-game key for the survival-point total. It goes through the same SetChallengeScore
		/// store as the per-level high scores, which are keyed by level name.
		/// </summary>
		string										m_survivalPointsString = "ActualPoints";
		ProtectedInt 								m_currentSurvivalPoints = new ProtectedInt(0);
		/// <summary>
		/// Stays true until players spawn. While it is true, Step leaves the timer, goal bar and
		/// record checks alone. CheckFailCondition recomputes it.
		/// </summary>
		bool										m_allPlayersDead = true;
		AwesomenessTracker							m_awesomenessTracker = null;
		CrowdSpawning 								m_crowdSpawning = null;
		/// <summary>
		/// Keyed by ChallengeInfo.levelName. Lookups go through levelSchedulerList.GetLevelName, so
		/// a scheduler name with no entry falls back to each getter's default.
		/// </summary>
		Dictionary<string, ChallengeInfo> m_challengeInfos;
		/// <summary>
		/// Chosen in OnStart from the current level name, and null when that name has no entry.
		/// </summary>
		ChallengeInfo m_currentChallenge;

		public LevelSchedulerList 					levelSchedulerList{ get; private set;}
		/// <summary>
		/// Static, so it reads the scheduler of the Game.challengeMode instance rather than of this
		/// object.
		/// </summary>
		public static int numLevels { get { return Game.challengeMode.levelScheduler.numLevels; } }
		public float currentLevelTime { get { return m_currentLevelTime.val; }}
		public int numSessions { get; private set; }
		public float highScoreTimer { get; private set; }
		/// <summary>
		/// Counts spawns since the timer was built or since OnStop. A value of 0 makes the next
		/// spawn play the timer entry placement.
		/// </summary>
		public int numMissileDemoAttemps { get; private set; }
		/// <summary>
		/// Time cap in seconds for the SurvivalDemo distribution, enforced in Step and checked in
		/// OnFinish.
		/// </summary>
		public float timeLimitDemo = 90f;
		public bool challengeRecordBeaten { get { return m_challengeRecordBeaten; } }
		public ZoneSlowMo 							slowMoZone { get; private set; }

		/// <summary>
		/// Built on the first OnStart: it counts the stopwatch back and shrinks the goal bar. While
		/// it runs, Step does not update the goal bar.
		/// </summary>
		ActionParallelList 							m_onMissileDemoRestart = new ActionParallelList();
		public ActionParallelList onMissileDemoRestart { get { return m_onMissileDemoRestart; } }

		// ---------------------------
		// Startup
		// ---------------------------
		public ChallengeMode()
		{
			// Mode flags read by the base GameMode. Challenges are non-competitive, have no teams
			// or AI, and do not respawn players automatically.
			automaticRespawn = false;
			allowsCharge = false;
			allowsGhosts = true;
			isCompetitive = false;
			lateMoveInPlayers = true;
			playersKillPlayers = false;
			hasLevels = true;
			randomScenario = false;
			numRankLevels = 3;
			needsEnemyManager = true;
			allowsTeams = false;
			allowsAI = false;

			// Loads the saved point total, rounds it to an int and clamps negatives to 0.
			m_currentSurvivalPoints.val = Mathf.Max(0, Mathf.RoundToInt(SaveGameManager.Get().GetChallengeScore(m_survivalPointsString)));
			// Development and TestEvent builds start with 100000 points, which is more than the
			// largest pointsToUnlock (10000) set in InitChallenges.
			if ((Publishing.Get().build == Publishing.Build.Development) || (Publishing.Get().content == Publishing.Content.TestEvent))
				m_currentSurvivalPoints.val = 100000;


			// The same instance is stored in the base levelScheduler, so both fields refer to one
			// scheduler.
			levelSchedulerList = new LevelSchedulerList(this, modeSubFolder);
			levelScheduler = levelSchedulerList;

			HUDMode = GameHUD.Mode.NoScore;
			quickRestart = true;

			// Spawn actions bound to EnemyManager.main. OnPlayersStartSpawning executes the start
			// action; OnFinish and OnStop execute the stop action.
			m_startSpawn = new EnemyManager.StartSpawn(EnemyManager.main);
			m_stopSpawn = new EnemyManager.StopSpawn(EnemyManager.main);

			// Created once and left deactivated. OnCountDownFinish arms it only for challenges
			// whose hasSlowMoAreas is set.
			slowMoZone = ZoneSlowMo.GenerateGameObject();
			slowMoZone.transform.parent = Game.Get().GetScenarioArea().transform;
			slowMoZone.SetState(Zone.State.Deactive);


			m_modeIcon = TextObject.GenerateObject(FontType.CorbertRegular); 
			m_modeIcon.name = "challenge icon";
			m_modeIcon.SetOpaqueColor(StyleManager.currentPalette.special);
			m_modeIcon.textMesh.text = string.Empty;
			// The base icon fields point at this text object, which stays hidden with an empty
			// string.
			m_icon = m_modeIcon;
			m_icon.gameObject.SetActive(false);
			m_iconOffset = new Vector3(0.125f, 0.283f, 0f);

			m_levelIcon = AddOnIconLevel.GenerateObject("0");

			// Both enemy death and enemy damage trigger the base match-percentage recalculation.
			Enemy.onEnemyDie.Subscribe(OnRecalculateMatchPercentage);
			Enemy.onEnemyDamaged.Subscribe(OnRecalculateMatchPercentage);

			//Session info
			string numSessionsString = "num sessions challenges";
			// Persistent counter raised once per construction. On a clean profile it reads 0 and
			// stores 1.
			numSessions = UnityEngine.PlayerPrefs.GetInt(numSessionsString, 0) + 1;
			UnityEngine.PlayerPrefs.SetInt(numSessionsString, numSessions);

			//SPENT SCORE DISPLAY
			m_totalPointsText = TextObject.GenerateObject(FontType.CorbertRegular); 
			m_totalPointsText.name = "survival points";
			m_totalPointsText.SetOpaqueColor(StyleManager.currentPalette.special);
			m_totalPointsText.textMesh.text = string.Empty;
			m_totalPointsText.textMesh.anchor = TextAnchor.LowerRight;
			ChangeColorPaletteAction.Get().AddLemonObject(m_totalPointsText, Palette.ColorType.Special);

			m_totalPointsText.gameObject.SetActive(false);
			// The total-points text slides in from 3 units to the left when shown.
			m_totalPointsText.GenerateFadeMovementShow2(0.3f, 0.1f, Ease.OutBack, Ease.InSin, Vector3.left * 3f);

			m_earnedPointsText = TextObject.GenerateObject(FontType.CorbertRegular); 
			m_earnedPointsText.name = "earned survival points";
			m_earnedPointsText.SetOpaqueColor(StyleManager.currentPalette.special);
			m_earnedPointsText.textMesh.text = string.Empty;
			m_earnedPointsText.textMesh.anchor = TextAnchor.LowerLeft;
			m_earnedPointsText.transform.localScale = Vector3.one * 0.035f;
			ChangeColorPaletteAction.Get().AddLemonObject(m_earnedPointsText, Palette.ColorType.Special);

			m_earnedPointsText.gameObject.SetActive(false);
			m_earnedPointsText.GenerateFadeMovementShow2(0.3f, 0.1f, Ease.OutQuad, Ease.OutSin, Vector3.down * 0.2f, Vector3.zero);

			m_spentPointsText = TextObject.GenerateObject(FontType.CorbertRegular); 
			m_spentPointsText.name = "spent survival points";
			m_spentPointsText.SetOpaqueColor(StyleManager.currentPalette.attack);
			m_spentPointsText.textMesh.text = string.Empty;
			m_spentPointsText.textMesh.anchor = TextAnchor.LowerRight;
			m_spentPointsText.transform.localScale = Vector3.one * 0.03f;
			ChangeColorPaletteAction.Get().AddLemonObject(m_spentPointsText, Palette.ColorType.Attack);

			m_spentPointsText.gameObject.SetActive(false);
			m_spentPointsText.GenerateFadeMovementShow2(0.8f, 0.5f, Ease.OutBackLight, Ease.OutSin, Vector3.down * 0.5f, Vector3.zero);

			// Its text is filled in later by AddSurvivalPointsForCurrentLevel, so the total
			// switches to the new value partway through the earned-points animation.
			m_addPointsAction = new TextMeshSetText(m_totalPointsText.textMesh, string.Empty);

			m_movePointsToTotal = new PositionInterpolation(m_earnedPointsText.transform, Vector3.zero, 0.1f, Ease.OutSin);
			m_movePointsToTotal.useCurrentValueAsStart = true;
			float displayScale = 0.04f;
			float addScale = 0.025f;

			// Repositions the point texts, writes the current total and fades it in at scale 0.04.
			m_showCurrentPoints = new ActionParallelList();
			m_showCurrentPoints.timeMode = TimeMode.Real;
			m_showCurrentPoints.Add(new DelegateAction(UpdatePointsText));
			m_showCurrentPoints.Add( new SetScaleAction(m_totalPointsText.gameObject.transform, displayScale));
			m_showCurrentPoints.Add(new ActivateAndShowAction(m_totalPointsText));

			m_hideCurrentPoints= new ActionParallelList();
			m_hideCurrentPoints.timeMode = TimeMode.Real;
			m_hideCurrentPoints.Add(new SetScaleAction(m_totalPointsText.gameObject.transform, displayScale) );
			m_hideCurrentPoints.Add(new HideAndDeactivateAction(m_totalPointsText) );

			// Timeline for earned points. At 0 s the texts are repositioned. At 0.2 s the earned
			// text shows and at 0.8 s the total shows. At 2.8 s the earned text moves onto the
			// total, the total shrinks to 0.025 and the earned text hides. At 2.83 s the total
			// switches to the new value and at 2.85 s it scales back to 0.04. At 5.8 s the total
			// hides.
			m_pointsEarnedAction = new ActionParallelList();
			m_pointsEarnedAction.timeMode = TimeMode.Real;
			float time = 0f;
			m_pointsEarnedAction.Add(new DelegateAction(UpdatePointsTextPositionOnly) );
			m_pointsEarnedAction.Add(new SetScaleAction(m_totalPointsText.gameObject.transform, displayScale) );
			time += 0.2f;
			m_pointsEarnedAction.AddWithDelay(new ActivateAndShowAction(m_earnedPointsText), time);
			time += 0.6f;
			m_pointsEarnedAction.AddWithDelay(new ActivateAndShowAction(m_totalPointsText), time);
			time += 2f;
			m_pointsEarnedAction.AddWithDelay(m_movePointsToTotal, time);
			m_pointsEarnedAction.AddWithDelay(new ScaleInterpolation(m_totalPointsText.gameObject.transform, displayScale, addScale, 0.05f, Ease.OutSin), time);
			m_pointsEarnedAction.AddWithDelay(new HideAndDeactivateAction(m_earnedPointsText), time);
			m_pointsEarnedAction.AddWithDelay(m_addPointsAction, time + 0.03f);
			m_pointsEarnedAction.AddWithDelay(new ScaleInterpolation(m_totalPointsText.gameObject.transform, addScale, displayScale, 0.05f, Ease.OutSin), time + 0.05f);
			time += 3f;
			m_pointsEarnedAction.AddWithDelay(new HideAndDeactivateAction(m_totalPointsText), time);

			m_spendPointsAction = new TextMeshSetText(m_totalPointsText.textMesh, string.Empty);

			// Timeline for spent points. At 0.1 s the total shrinks and the spent text shows. At
			// 0.13 s the total switches to the new value and at 0.15 s it grows back. At 0.6 s the
			// spent text hides.
			m_pointsSpentAction = new ActionParallelList();
			m_pointsSpentAction.timeMode = TimeMode.Real;
			time = 0f;
			m_pointsSpentAction.AddWithDelay(new SetScaleAction(m_totalPointsText.gameObject.transform, displayScale), time);
			time += 0.1f;
			m_pointsSpentAction.AddWithDelay(new ScaleInterpolation(m_totalPointsText.gameObject.transform, displayScale, addScale, 0.05f, Ease.OutSin), time);
			m_pointsSpentAction.AddWithDelay(new ActivateAndShowAction(m_spentPointsText), time);
			m_pointsSpentAction.AddWithDelay(m_spendPointsAction, time + 0.03f);
			m_pointsSpentAction.AddWithDelay(new ScaleInterpolation(m_totalPointsText.gameObject.transform, addScale, displayScale, 0.05f, Ease.OutSin), time + 0.05f);
			time += 0.5f;
			m_pointsSpentAction.AddWithDelay(new HideAndDeactivateAction(m_spentPointsText), time);


			//LOCK SCREEN
			GameObject storeLockObject = new GameObject("storeLock");
			m_storeLock = storeLockObject.AddComponent<MenuStoreLock>();
			m_storeLock.transform.localPosition = new Vector3(0f, 0.053f, -14.117f);
			m_storeLock.transform.localScale = Vector3.one * 0.0313f;
			m_storeLock.transform.parent = Camera.main.transform;


			//Special demo mode
			m_endOfDemoSlowmo = new ActionParallelList();
			m_endOfDemoSlowmo.Add(new SetMinTimeAction(m_totalPointsText, 0.05f));
			m_endOfDemoSlowmo.AddWithDelay(new PlayerManager.KillActivePlayers(PlayerManager.main), 0.100f);
			m_endOfDemoSlowmo.AddWithDelay(new FinishMinTimeAction(m_totalPointsText), 0.080f);

			//INIT CHALLENGES
			InitChallenges();
		}

		/// <summary>
		/// Rebuilds the challenge dictionary from scratch. Each ChallengeInfo with pointsToUnlock 0
		/// also writes an Unlocked state to the save game. Adding two entries with the same level
		/// name would throw from Dictionary.Add.
		/// </summary>
		public void InitChallenges()
		{
			m_challengeInfos = new Dictionary<string, ChallengeInfo>();
			//EASY
			ChallengeInfo info = new ChallengeInfo("easyChallenge", "mix", 0, 1f, OnlineLeaderboards.LeaderboardId.Easy, 1, 4, true);

			// Score thresholds for share messages. GetTweetMessageForScore takes the highest
			// threshold strictly below the score, so the order they are added in does not matter.
			info.AddTweetMessage(300f, LocalizationManager.FlatHeroesText.TweetHighScore5);
			info.AddTweetMessage(120f, LocalizationManager.FlatHeroesText.TweetHighScore4);
			info.AddTweetMessage(90f, LocalizationManager.FlatHeroesText.TweetHighScore3);
			info.AddTweetMessage(60f, LocalizationManager.FlatHeroesText.TweetHighScore2);
			info.AddTweetMessage(0f, LocalizationManager.FlatHeroesText.TweetHighScore1);
			m_challengeInfos.Add(info.levelName, info);

			//VERTICAL
			info = new ChallengeInfo("verticalChallenge", "vertical", 1000, 1.25f, OnlineLeaderboards.LeaderboardId.Vertical, 1, 4, true);

			info.AddTweetMessage(250f, LocalizationManager.FlatHeroesText.TweetHighScore5);
			info.AddTweetMessage(90f, LocalizationManager.FlatHeroesText.TweetHighScore4);
			info.AddTweetMessage(60f, LocalizationManager.FlatHeroesText.TweetHighScore3);
			info.AddTweetMessage(45f, LocalizationManager.FlatHeroesText.TweetHighScore2);
			info.AddTweetMessage(0f, LocalizationManager.FlatHeroesText.TweetHighScore1);
			m_challengeInfos.Add(info.levelName, info);


			//MINI VERTICAL
			info = new ChallengeInfo("miniVerticalChalleng", "solo", 2500, 1.50f, OnlineLeaderboards.LeaderboardId.MiniVertical, 1, 1, true);

			info.AddTweetMessage(250f, LocalizationManager.FlatHeroesText.TweetHighScore5);
			info.AddTweetMessage(90f, LocalizationManager.FlatHeroesText.TweetHighScore4);
			info.AddTweetMessage(60f, LocalizationManager.FlatHeroesText.TweetHighScore3);
			info.AddTweetMessage(45f, LocalizationManager.FlatHeroesText.TweetHighScore2);
			info.AddTweetMessage(0f, LocalizationManager.FlatHeroesText.TweetHighScore1);
			m_challengeInfos.Add(info.levelName, info);


			//MULTIPLAYER
			info = new ChallengeInfo("multiplayerChallenge", "steep", 5000, 1.75f, OnlineLeaderboards.LeaderboardId.Multiplayer, 1, 4, true);

			info.AddTweetMessage(300f, LocalizationManager.FlatHeroesText.TweetHighScore5);
			info.AddTweetMessage(90f, LocalizationManager.FlatHeroesText.TweetHighScore4);
			info.AddTweetMessage(60f, LocalizationManager.FlatHeroesText.TweetHighScore3);
			info.AddTweetMessage(45f, LocalizationManager.FlatHeroesText.TweetHighScore2);
			info.AddTweetMessage(0f, LocalizationManager.FlatHeroesText.TweetHighScore1);
			m_challengeInfos.Add(info.levelName, info);

			// ARROWS
			info = new ChallengeInfo("arrowsChallenge", "arrows", 10000, 2f, OnlineLeaderboards.LeaderboardId.Arrows, 1, 1, true);

			info.AddTweetMessage(300f, LocalizationManager.FlatHeroesText.TweetHighScore5);
			info.AddTweetMessage(90f, LocalizationManager.FlatHeroesText.TweetHighScore4);
			info.AddTweetMessage(60f, LocalizationManager.FlatHeroesText.TweetHighScore3);
			info.AddTweetMessage(45f, LocalizationManager.FlatHeroesText.TweetHighScore2);
			info.AddTweetMessage(0f, LocalizationManager.FlatHeroesText.TweetHighScore1);
			m_challengeInfos.Add(info.levelName, info);

			// This entry exists only in the SurvivalDemo distribution and shares the Multiplayer
			// leaderboard.
			if (Publishing.Get().distribution == Publishing.Distribution.SurvivalDemo)
			{
				info = new ChallengeInfo("survivalDemo", "steep", 5000, 1.75f, OnlineLeaderboards.LeaderboardId.Multiplayer, 1, 4, true);

				info.AddTweetMessage(300f, LocalizationManager.FlatHeroesText.TweetHighScore5);
				info.AddTweetMessage(90f, LocalizationManager.FlatHeroesText.TweetHighScore4);
				info.AddTweetMessage(60f, LocalizationManager.FlatHeroesText.TweetHighScore3);
				info.AddTweetMessage(45f, LocalizationManager.FlatHeroesText.TweetHighScore2);
				info.AddTweetMessage(0f, LocalizationManager.FlatHeroesText.TweetHighScore1);
				m_challengeInfos.Add(info.levelName, info);
			}

			//CROWD CHALLENGE
			info = new ChallengeInfo("twitchChallenge", "twitch", 0, 0f, OnlineLeaderboards.LeaderboardId.Twitch, 1, 4, false);
			info.AddTweetMessage(0f, LocalizationManager.FlatHeroesText.TweetTwitch);
			info.allowsCrowdSpawning = true;
			m_challengeInfos.Add(info.levelName, info);
		}

		/// <summary>
		/// Unknown level names fall back to the Arrows leaderboard.
		/// </summary>
		public OnlineLeaderboards.LeaderboardId GetCurrentLeaderboard()
		{
			string levelName = GetCurrentLevelName();
			if (m_challengeInfos.ContainsKey(levelName))
			{
				return m_challengeInfos[levelName].leaderboardId;
			}
			return OnlineLeaderboards.LeaderboardId.Arrows;
		}

		/// <summary>
		/// Unknown level names fall back to 1 player.
		/// </summary>
		public override int GetMinNumPlayers()
		{
			string levelName = GetCurrentLevelName();
			if (m_challengeInfos.ContainsKey(levelName))
			{
				return m_challengeInfos[levelName].minPlayers;
			}
			return 1;
		}

		/// <summary>
		/// Unknown level names fall back to 4 players.
		/// </summary>
		public override int GetMaxNumPlayers()
		{
			string levelName = GetCurrentLevelName();
			if (m_challengeInfos.ContainsKey(levelName))
			{
				return m_challengeInfos[levelName].maxPlayers;
			}
			return 4;
		}

		bool CurrentLevelAllowsCrowdSpawning()
		{
			string levelName = GetCurrentLevelName();
			if (m_challengeInfos.ContainsKey(levelName))
			{
				return m_challengeInfos[levelName].allowsCrowdSpawning;
			}
			return false;
		}

		/// <summary>
		/// Unknown level names get the literal ":D" instead of a translated message.
		/// </summary>
		public string GetTweetForScoreOnCurrentLevel(float score)
		{
			string levelName = GetCurrentLevelName();
			if (m_challengeInfos.ContainsKey(levelName))
			{
				return m_challengeInfos[levelName].GetTweetMessageForScore(score);
			}
			return ":D";
		}

		/// <summary>
		/// Resolves through Game.matchSetup.levelIndex, whereas OnStart's level-change check uses
		/// levelScheduler.levelIndex.
		/// </summary>
		string GetCurrentLevelName()
		{
			return levelSchedulerList.GetLevelName(Game.matchSetup.levelIndex);
		}

		public int GetMinNumPlayersOnLevel(int level)
		{
			string levelName = levelSchedulerList.GetLevelName(level); 
			if (m_challengeInfos.ContainsKey(levelName))
			{
				return m_challengeInfos[levelName].minPlayers;
			}
			return 1;
		}

		/// <summary>
		/// Returns 1 for unknown names, while GetMaxNumPlayers returns 4 in the same case.
		/// </summary>
		public int GetMaxNumPlayersOnLevel(int level)
		{
			string levelName = levelSchedulerList.GetLevelName(level); 
			if (m_challengeInfos.ContainsKey(levelName))
			{
				return m_challengeInfos[levelName].maxPlayers;
			}
			return 1;
		}

		/// <summary>
		/// Always reports unlocked and UnlockNext does nothing; unlocking is handled by
		/// BuySurvivalLevel and the save-game state.
		/// </summary>
		public bool IsNextLevelUnlocked()
		{
			return true;
		}

		public void UnlockNext()
		{
		}

		public int GetNumChallenges()
		{
			return m_challengeInfos.Count;
		}

		public string GetMenuName(int levelIndex)
		{
			string levelName = levelSchedulerList.GetLevelName(levelIndex); 
			return GetMenuName(levelName);
		}

		/// <summary>
		/// Returns null when the name is not in the dictionary.
		/// </summary>
		public string GetMenuName(string levelName)
		{
			if (m_challengeInfos.ContainsKey(levelName))
			{
				return m_challengeInfos[levelName].menuName;
			}
			return null;
		}

		public string GetMenuNameOnCurrentLevel()
		{
			string levelName = GetCurrentLevelName();
			return GetMenuName(levelName);
		}

		/// <summary>
		/// Builds the hide animation without running it; the caller executes it. It needs
		/// m_timerText, m_goalBarNode and m_goalBar, which the first OnStart creates.
		/// </summary>
		public Action HideStopWatch()
		{
			Vector3 disp = Vector3.up * 1f;
			float time = 0.1f;
			// Regenerates the timer's show/hide movement with a one-unit downward offset, which
			// Hide then uses. The bar moves one unit up and fades to zero alpha.
			m_timerText.GenerateFadeMovementShow2(time, time, Ease.OutQuad, Ease.OutQuad, -disp);
			var goalBarAction = new PositionInterpolationRelative(m_goalBarNode.transform, disp, time, Ease.OutQuad);
			var goalBarFade = new ColorAlphaMaterialInterpolation(m_goalBar.GetComponent<Renderer>().material, 0f, time, Ease.OutQuad);

			var all = new ActionParallelList();
			all.Add(m_timerText.Hide());
			all.AddWithDelay(goalBarAction, 0.02f);
			all.AddWithDelay(goalBarFade, 0.02f);

			return all;
		}

		/// <summary>
		/// Arms the slow-motion zone after the countdown. Radii are scaled by 1.4 to give 1.4 to
		/// 2.1, with 8 s of active time, and the zone starts in Sleep.
		/// </summary>
		public override void OnCountDownFinish()
		{
			base.OnCountDownFinish();

			if (m_currentChallenge.hasSlowMoAreas)
			{
				float minRadius = 1f;
				float maxRadius = 1.5f;
				float activeTime = 8;
				slowMoZone.transform.parent = Game.Get().GetScenarioArea().transform;
				slowMoZone.minRadius = minRadius*1.4f;
				slowMoZone.maxRadius = maxRadius*1.4f;
				slowMoZone.activeTime = activeTime;
				slowMoZone.thickness = 0.08f;
				slowMoZone.sleepTime = 0.01f;
				slowMoZone.mode = Zone.Mode.Zone;
				slowMoZone.SetState(Zone.State.Sleep);
			}
		}

		protected override void OnStart()
		{
			// Set before base.OnStart. CheckWinCondition sets it to false after a win.
			resetScoreOnRestart = true;
			HUDMode = GameHUD.Mode.NoScore;
			base.OnStart();

			// The tracker and the crowd spawner are created once and then only toggled. Crowd
			// spawning stays off until OnPlayersStartSpawning checks the level.
			if (m_awesomenessTracker == null)
			{
				m_awesomenessTracker = Camera.main.gameObject.AddComponent<AwesomenessTracker>();
			}

			if (m_crowdSpawning == null)
			{
				GameObject go = new GameObject("CrowdSpawning");
				m_crowdSpawning = go.AddComponent<CrowdSpawning>();
			}

			m_awesomenessTracker.enabled = true;
			m_crowdSpawning.enabled = false;

			int currentLevel = levelScheduler.levelIndex;
			string levelName = GetCurrentLevelName();
			if (m_challengeInfos.ContainsKey(levelName))
			{
				m_currentChallenge = m_challengeInfos[levelName];
			}
			else
			{
				m_currentChallenge = null;
			}

			// Runs only on the first start. It builds the timer text, the goal bar and the action
			// lists that later methods reuse. numMissileDemoAttemps is set to 0 so the next spawn
			// places the timer.
			if (m_timerText == null)
			{
				numMissileDemoAttemps = 0;

				LoadHighScore();
				StringUtils.SecondsToStopwatchResult(0f, out m_stopwatchText);
				m_timerText = TextObject.GenerateObject(FontType.CorbertRegular); 
				m_timerText.name = "timer text";
				m_timerText.SetOpaqueColor(StyleManager.currentPalette.special);
				m_timerText.textMesh.text = m_stopwatchText;
				m_timerText.transform.localScale = Vector3.one * 0.04f;
				ChangeColorPaletteAction.Get().AddLemonObject(m_timerText, Palette.ColorType.Attack);
				m_timerText.gameObject.SetActive(false);

				m_challengeBeatRecordStopWatchColorInterpolation = new LemonObject.ColorObjectInterpolation(
					m_timerText, StyleManager.Get().GetAttackColor(-1), 0.4f, Ease.OutQuad);
				m_challengeBeatRecordStopWatchColorInterpolation.useCurrentValueAsStart = true;


				m_goalBarNode = new GameObject("goal bar node").transform;
				// Thin bar of height 0.0128. The unit quad is shifted 0.5 to the right so its left
				// edge sits on the node origin, which makes the bar grow rightwards as the node's
				// X scale rises.
				m_goalBarNode.localScale = new Vector3(1f, 0.0128f,1f);
				m_goalBarNode.gameObject.SetActive(false);
				m_goalBar = GameObject.CreatePrimitive(PrimitiveType.Quad);
				m_goalBar.GetComponent<Renderer>().material.shader = ShaderUtils.transparentDiffuse;
				m_goalBar.GetComponent<Renderer>().material.color = StyleManager.currentPalette.special;
				m_goalBar.transform.parent = m_goalBarNode;
				m_goalBar.transform.ResetLocal();
				m_goalBar.transform.localPosition = Vector3.right * 0.5f;
				ChangeColorPaletteAction.Get().AddRenderer(m_goalBar.GetComponent<Renderer>());

				m_setBarAttackColor = new ColorMaterialInterpolation(m_goalBar.GetComponent<Renderer>().material, 
					StyleManager.currentPalette.attack, 0.4f, Ease.OutQuad);
				m_setBarAttackColor.useCurrentValueAsStart = true;
				//Goal Action
				ActionList achiveGoalSecondState = new ActionList();
				achiveGoalSecondState.Add(new ScaleYInterpolation(m_goalBarNode, m_goalBarNode.localScale.y* 2.3f, 0.3f, Ease.Explosion));
				achiveGoalSecondState.Add(new ScaleYInterpolation(m_goalBarNode, m_goalBarNode.localScale.y, 0.15f, Ease.OutQuad));


				//On Score Beaten
				m_onScoreBeaten = new ActionParallelList();
				m_onScoreBeaten.Add(m_challengeBeatRecordStopWatchColorInterpolation);
				m_onScoreBeaten.Add(new SoundLibrary.PlaySoundAction(SoundLibrary.EffectList.GainWinnerSquare));

				m_onGoalAchived = new ActionParallelList();
				m_onGoalAchived.Add(m_setBarAttackColor);
				m_onGoalAchived.Add(achiveGoalSecondState);

				//Demo Restart
				m_missileStopWatchInterpolation	= new StopWatchInterpolation(m_timerText, 0f, 0f, 0.3f, Ease.OutQuad);
				m_missileStopWatchColorInterpolation = new LemonObject.ColorObjectInterpolation(
					m_timerText, StyleManager.Get().GetSpecialColor(), 0.3f, Ease.InOutSin);
				m_missileStopWatchColorInterpolation.useCurrentValueAsStart = true;

				ScaleXInterpolation goalBarReset = new ScaleXInterpolation(m_goalBarNode.transform, 0.001f, 0.4f, Ease.OutSin);
				goalBarReset.useCurrentValueAsStart = true;

				m_onMissileDemoRestart.AddWithDelay(m_missileStopWatchInterpolation,0.2f);
				m_onMissileDemoRestart.AddWithDelay(m_missileStopWatchColorInterpolation,0.2f);
				m_onMissileDemoRestart.AddWithDelay(goalBarReset, 0.1f);
			}

			// Each start clears every square mark's target and re-enables the marks.
			for (int i = 0; i < m_squareMarks.Length; i++)
			{
				m_squareMarks[i].gameObject.SetActive(true);
				m_squareMarks[i].enabled = true;
				m_squareMarks[i].SetTarget(null);
			}
				
			// Only on a level change: reload the high score, hide the timer and bar, reset the
			// score-beaten message and request the player's leaderboard score.
			if (currentLevel != m_lastLevelPlayed)
			{
				LoadHighScore();
				m_timerText.gameObject.SetActive(false);
				m_goalBarNode.gameObject.SetActive(false);
				m_lastLevelPlayed = currentLevel;

				CoopFailScreen.Get().scoreBeatenMessage.Reset();

				new OnlineLeaderboards.RequestPlayerScore(OnlineLeaderboards.Get(), FHPlayerID.general,
				                                          Game.challengeMode.GetCurrentLeaderboard()).Execute();
			}

			EnemyManager.main.ResetCount();

			if (!CoopClearScreen.Get().isActive)
			{
				MusicManager.Get().SetGameExperience(0f, 0.4f, Ease.InQuad);
			}

			// When the level forces its default song, it starts only if a different song is
			// playing; otherwise just the volume fades back up.
			if (LevelManager.current.hasDefaultSong && LevelManager.current.forceSong)
			{
				Song debugSong = SongsLibrary.Get().GetSong(LevelManager.current.songDefault);

				if (MusicManager.currentSong != debugSong)
				{
					MusicManager.Get().PlaySong(LevelManager.current.songDefault);
					MusicManager.Get().gameVolume = 1f;
				}
				else
				{
					MusicManager.Get().SetGameVolume(1f, 0.4f, Ease.InQuad);
				}
				MusicManager.Get().loop = true;
			}
			else
			{
				MusicManager.Get().SetGameVolume(1f, 0.4f, Ease.InQuad);
			}

			m_alreadyAppliedEndOfDemo = false;
		}

		/// <summary>
		/// Restart reuses the scenario's platforms and starts quickly. This override does not call
		/// the base implementation.
		/// </summary>
		public override void OnRestart()
		{
			Game.Get().quickStart = true;


			ScenarioArea area = Game.Get().GetScenarioArea();
			area.c_scenarioPlatforms.reusePlatforms = true;

			m_alreadyAppliedEndOfDemo = false;
		}

		/// <summary>
		/// Only counts when the auto timer is off. Two calls with 50 bring the counter to 100,
		/// which Step shows as "100".
		/// </summary>
		public void AddScore(float score)
		{
			if (!m_currentChallenge.useAutoTimer)
				m_currentLevelTime.val += score;
		}

		protected override ActionStatus Step()
		{
			// Time accumulates first, so the demo cap, the display and the goal checks below all
			// see this frame's value.
			if (m_currentChallenge.useAutoTimer)
				m_currentLevelTime.val += Time.deltaTime;
			if (Publishing.Get().distribution == Publishing.Distribution.SurvivalDemo)
			{
				// Requires more than 5 s of base accumulated time. It clamps the value to the cap
				// and plays the end-of-demo slow-motion once: 90.02 becomes 90.
				if (m_acccumTime > 5f && m_currentLevelTime.val >= timeLimitDemo)
				{
					m_currentLevelTime.val = Mathf.Min(m_currentLevelTime.val, timeLimitDemo);
					if (!m_alreadyAppliedEndOfDemo)
					{
						m_endOfDemoSlowmo.Execute();
						m_alreadyAppliedEndOfDemo = true;
					}
				}
			}

			// The display and the record checks run only while someone is alive, so the shown
			// value freezes when the run fails.
			if (m_timerText != null && !m_allPlayersDead)
			{
				if (m_currentChallenge.useAutoTimer)
					StringUtils.SecondsToStopwatchResult(m_currentLevelTime.val, out m_stopwatchText);
				else
					m_stopwatchText = m_currentLevelTime.val.ToString("N0");
				m_timerText.text = m_stopwatchText;

				// Progress is time divided by the goal, capped at 1, and scaled by 1.31. With a 30
				// s goal, 15 s gives 0.5 and an X scale of 0.655. At 30 s the value reaches
				// exactly 1 and latches m_challengeGoalAchieved.
				float nextTimeGoal = GetNextGoalTime();
				if (nextTimeGoal > 0f && !m_challengeGoalAchieved && !m_onMissileDemoRestart.isActive)
				{
					float value = Mathf.Min(m_currentLevelTime.val / nextTimeGoal, 1f); 

					m_goalBarNode.transform.localScale = new Vector3(value * m_scaleGoal, m_goalBarNode.transform.localScale.y, 1f);
					MusicManager.gamePlayExperience = value;

					if (value == 1f)
					{
						m_challengeGoalAchieved = true;
						m_onGoalAchived.Execute();
					}
				}

				// In logo mode, after 5 s all active players get square marks. This needs at least
				// as many marks as active players.
				if (m_squareMarks[0].m_target == null && TestSettings.Get().logoMode != TestSettings.LogoMode.None && m_currentLevelTime.val > 5f)
				{
					List<PlayerStats> players = PlayerManager.main.activePlayers;
					for (int i = 0; i < players.Count; i++)
						m_squareMarks[i].SetTarget(players[i].transform);

				}

				// Fires once per run, when the value first exceeds the saved high score. It marks
				// the players and plays the record colour and sound.
				if (!m_challengeRecordBeaten && m_currentLevelTime.val > highScoreTimer)
				{
					m_challengeRecordBeaten = true;
					List<PlayerStats> players = PlayerManager.main.activePlayers;
					for (int i = 0; i < players.Count; i++)
						m_squareMarks[i].SetTarget(players[i].transform);
					m_onScoreBeaten.Execute();
				}
			}

			return base.Step();
		}

		/// <summary>
		/// In Demo content the goal is 30, 45, 60, 90, 120 or 180 s for the first still-locked
		/// palette in this order, or -1 once all are unlocked, which Step treats as no goal.
		/// Otherwise the goal is the high score with a floor of 30: 42.5 stays 42.5, and the
		/// default of 1 becomes 30.
		/// </summary>
		float GetNextGoalTime()
		{
			if (Publishing.Get().content == Publishing.Content.Demo)
			{
				float nextTimeGoal = -1f;
				if(!UnlockableManager.Get().IsPalletteUnlocked(PaletteName.Yumi))
				{
					nextTimeGoal = 30f;
				}
				else if(!UnlockableManager.Get().IsPalletteUnlocked(PaletteName.FastFlow))
				{
					nextTimeGoal = 45f;
				}
				else if(!UnlockableManager.Get().IsPalletteUnlocked(PaletteName.Neat))
				{
					nextTimeGoal = 60f;
				}
				else if(!UnlockableManager.Get().IsPalletteUnlocked(PaletteName.Steampunk))
				{
					nextTimeGoal = 90f;
				}
				else if(!UnlockableManager.Get().IsPalletteUnlocked(PaletteName.Minimal))
				{
					nextTimeGoal = 120f;
				}
				else if(!UnlockableManager.Get().IsPalletteUnlocked(PaletteName.NeonPunk))
				{
					nextTimeGoal = 180f;
				}
				return nextTimeGoal;
			}
			return Mathf.Max(30f, highScoreTimer);
		}

		/// <summary>
		/// Ignored unless this mode is current. It resets the run value and, once the timer exists,
		/// the per-run flags and colours, so a palette changed between runs takes effect.
		/// </summary>
		protected override void OnPlayersStartSpawning(lemon.Event eventCaller)
		{
			if(GameMode.current != this)
				return;

			m_currentLevelTime.val = 0f;
			if (m_timerText != null)
			{
				m_challengeRecordBeaten = false;
				m_challengeGoalAchieved = false;
				m_allPlayersDead = false;
				m_missileStopWatchColorInterpolation.end = StyleManager.currentPalette.special;
				m_challengeBeatRecordStopWatchColorInterpolation.end = StyleManager.currentPalette.attack;
				m_setBarAttackColor.end = StyleManager.currentPalette.attack;
				m_goalBar.GetComponent<Renderer>().material.color = StyleManager.currentPalette.special;
				m_timerText.color = StyleManager.currentPalette.special;


				// First spawn only. The timer goes at screen x = width/2 + 0.48·height and y =
				// 0.97·height, 15 units deep. On 1920x1080 that is x 1478.4, y 1047.6.
				if (numMissileDemoAttemps == 0)
				{
					Camera cam = Camera.main;
					Vector3 position = cam.ScreenToWorldPoint(new Vector3(cam.pixelWidth*0.5f + cam.pixelHeight*0.48f, cam.pixelHeight*0.97f, 15f));
					var textEntry = new PositionInterpolation(m_timerText.transform, position + Vector3.down, position, 0.3f, Ease.OutCubic);
					textEntry.Execute();

					Color initialTextColor = new Color(StyleManager.currentPalette.special.r, StyleManager.currentPalette.special.g, StyleManager.currentPalette.special.b, 0f);
					m_timerText.transform.position = position;
					m_timerText.gameObject.SetActive(true);
					m_timerText.color = initialTextColor;
					// Fades the timer's alpha from 0 to the special colour over 0.5 s.
					new LemonObject.ColorObjectInterpolation(m_timerText, initialTextColor, StyleManager.currentPalette.special, 0.5f, Ease.Linear).ExecuteNow();

					Vector3 barPosition = position + new Vector3(0.03f, -0.4f, 0);
					m_goalBarNode.transform.position = barPosition;
					m_goalBarNode.gameObject.SetActive(true);

					Vector3 currentTextPosition = m_timerText.transform.position;
					// The total text sits 3 world units right of a point 30 pixels from the left
					// screen edge, 0.8 units below the timer. The earned text sits 0.6 units below
					// the timer.
					Vector3 pointsPosition = cam.ScreenToWorldPoint(new Vector3(30f, 0f, cam.transform.position.z - currentTextPosition.z));
					m_totalPointsText.transform.position  = new Vector3(pointsPosition.x + 3f, currentTextPosition.y - 0.8f, currentTextPosition.z);
					m_earnedPointsText.transform.position = currentTextPosition + new Vector3(0, -0.6f, 0f);


					// The earned text flies to 3 units left of the total's position.
					m_movePointsToTotal.Set(m_earnedPointsText.transform.position, m_totalPointsText.transform.position - Vector3.right * 3f);
				}
				numMissileDemoAttemps ++;
			}

			m_awesomenessTracker.Reset();
			// Crowd spawning is enabled only on levels whose ChallengeInfo allows it, and it gets
			// OnLevelStart only when its component is active.
			m_crowdSpawning.enabled = CurrentLevelAllowsCrowdSpawning();
			if (m_crowdSpawning.isActiveAndEnabled)
			{
				m_crowdSpawning.OnLevelStart();
			}

			base.OnPlayersStartSpawning(eventCaller);
			m_startSpawn.Execute();
		}


		protected override void OnFinish()
		{
			// Points are awarded from the final value before any high-score handling.
			AddSurvivalPointsForCurrentLevel(m_currentLevelTime.val);

			ActionList finishActions = new ActionList();
			finishActions.Add(new Game.SetStateAction(Game.State.Results));

			// A win shows the clear screen and stops music looping. A failure may record a new
			// high score and shows the fail screen.
			switch (finishMode)
			{
				case FinishMode.Won:
					MusicManager.Get().loop = false;
					finishActions.Add(CoopClearScreen.Get());
				break;

				case FinishMode.Failed:
				// In SurvivalDemo, ending within 0.5 s of the cap counts as a record. Step clamps
				// the value to exactly 90, which passes this test.
				if (Publishing.Get().distribution == Publishing.Distribution.SurvivalDemo &&
					Mathf.Abs(m_currentLevelTime.val - timeLimitDemo) < 0.5f)
				{
					m_challengeRecordBeaten = true;
				}

				// A record creates a GIF, stores the final value as the high score, stops the
				// record animation and saves.
				if (m_challengeRecordBeaten)
				{
					m_awesomenessTracker.CreateGif();
					highScoreTimer = m_currentLevelTime.val;
					m_onScoreBeaten.Stop();
					SaveHighScore();
				}
				// Seeds the restart count-down with this run's final value.
				m_missileStopWatchInterpolation.start = m_currentLevelTime.val;
					finishActions.Add(CoopFailScreen.Get());
				break;
			}

			for (int i = 0; i < m_squareMarks.Length; i++)
				m_squareMarks[i].SetTarget(null);

			m_awesomenessTracker.enabled = false;
			m_crowdSpawning.enabled = false;

			// Spawning stops before the finish actions run, and the base finish runs last.
			m_stopSpawn.Execute();
			finishActions.Execute();
			base.OnFinish();
		}


		/// <summary>
		/// Drives the store display for the level at levelIndex. It returns true when the lock is
		/// shown: a crowd level without a channel name, or a level that is not unlocked. It returns
		/// false for negative indices, unknown names and unlocked levels, and whenever show is
		/// false.
		/// </summary>
		public bool UpdateSurvivalStore(bool show, int levelIndex)
		{
			if (show)
			{
				// Shows the total only when it is not already visible and no show or hide is
				// running, so calling this every frame does not restart the animation.
				if (!m_totalPointsText.gameObject.activeInHierarchy && !m_hideCurrentPoints.isActive && !m_showCurrentPoints.isActive)
				{
					m_showCurrentPoints.Execute();
				}

				if (levelIndex < 0)
				{
					m_storeLock.HideLock();
				}
				else
				{
					string levelName = levelSchedulerList.GetLevelName(levelIndex);
					if (m_challengeInfos.ContainsKey(levelName))
					{
						ChallengeInfo challengeInfo = m_challengeInfos[levelName];

						if (challengeInfo.allowsCrowdSpawning)
						{
							// A channel name of at least 4 characters counts as configured.
							// Without one, the lock shows with a cost of -1 and the label
							// "[disabled]".
							bool hasChannel = OptionsMenu.Get().GetTwitchChannel().Length >= 4;
							if (hasChannel)
							{
								m_storeLock.HideLock();
							}
							else
							{
								m_storeLock.UpdateLock(levelIndex, -1, 
									challengeInfo.minPlayers, challengeInfo.maxPlayers, false, "[disabled]");
								return true;
							}
						}
						else
						{
							SaveGameManager.ChallengeState challengeState = SaveGameManager.Get().GetChallengeState(levelName);

							if (challengeState == SaveGameManager.ChallengeState.Unlocked)
							{
								m_storeLock.HideLock();
							}
							else if (m_challengeInfos.ContainsKey(levelName))
							{
								// A buy press without enough points shakes the lock. The flag is
								// cleared after the lock update either way, so each press counts
								// for one call.
								if (m_holdBuyThisFrame && !CanIBuyThisLevel(levelName))
								{
									m_storeLock.ShakeIt();
									m_holdBuyThisFrame = false;
								}
								m_storeLock.UpdateLock(levelIndex, challengeInfo.pointsToUnlock, 
									challengeInfo.minPlayers, challengeInfo.maxPlayers, m_holdBuyThisFrame, null);
								m_holdBuyThisFrame = false;
								return true;
							}
						}
					}
				}
			}
			else
			{
				// Hides the total only if it is visible and no animation is running, and always
				// hides the lock.
				if (m_totalPointsText.gameObject.activeInHierarchy && !m_hideCurrentPoints.isActive && !m_showCurrentPoints.isActive)
				{
					m_hideCurrentPoints.Execute();
				}
				m_storeLock.HideLock();
			}
			return false;
		}

		/// <summary>
		/// Used by m_showCurrentPoints. It places the texts and writes the current total.
		/// </summary>
		void UpdatePointsText()
		{
			UpdatePointsTextPositionOnly();
			m_totalPointsText.text = GetPointsString(m_currentSurvivalPoints.val);
		}

		/// <summary>
		/// Uses the same placement as the first-spawn code in OnPlayersStartSpawning, but starts
		/// from the computed timer position instead of the timer's actual transform.
		/// </summary>
		void UpdatePointsTextPositionOnly()
		{
			Camera cam = Camera.main;
			Vector3 singlePlayerpos = cam.ScreenToWorldPoint(new Vector3(cam.pixelWidth*0.5f + cam.pixelHeight*0.48f, cam.pixelHeight*0.97f, 15f));
			Vector3 posTotalAtZero = cam.ScreenToWorldPoint(new Vector3(30f, 0f, cam.transform.position.z - singlePlayerpos.z));
			m_totalPointsText.transform.position  = new Vector3(posTotalAtZero.x + 3f, singlePlayerpos.y - 0.8f, singlePlayerpos.z);
			m_earnedPointsText.transform.position = singlePlayerpos + new Vector3(0, -0.6f, 0f);

			m_movePointsToTotal.Set(m_earnedPointsText.transform.position, m_totalPointsText.transform.position - Vector3.right * 3f);
		}


		/// <summary>
		/// Appends a rich-text size tag. For example, 1250 gives
		/// "1250&lt;size=40&gt;sp&lt;/size&gt;".
		/// </summary>
		public static string GetPointsString(int points)
		{
			return points + "<size=40>sp</size>";
		}

		/// <summary>
		/// Awards nothing in SurvivalDemo, below 20 s, for unknown levels, or when the multiplier
		/// is below 0.01. Otherwise it adds a time bonus to the multiplier, saves the new total and
		/// plays the earned animation.
		/// </summary>
		void AddSurvivalPointsForCurrentLevel(float survivedTime)
		{
			if (Publishing.Get().distribution == Publishing.Distribution.SurvivalDemo)
				return;

			if (survivedTime < 20f) // did she not earn any surival points??
				return;

			string levelName = GetCurrentLevelName();
			if (m_challengeInfos.ContainsKey(levelName))
			{
				float pointsMultiplier = m_challengeInfos[levelName].pointsMultiplier;

				if (pointsMultiplier < 0.01f)
					return;

				// for every minute survived
				if (survivedTime > 300f)
				{
					// +100% points!
					pointsMultiplier += 1;
				}
				else if (survivedTime > 240f)
				{
					// +70% points!
					pointsMultiplier += 0.7f;
				}
				else if (survivedTime > 180f)
				{
					// +50% points!
					pointsMultiplier += 0.5f;
				}
				else if (survivedTime > 120f)
				{
					// +20% points!
					pointsMultiplier += 0.2f;
				}
				else if (survivedTime > 60f)
				{
					// +10% points!
					pointsMultiplier += 0.1f;
				}

				// Whole seconds are multiplied and rounded up. For 75.4 s on the easy level, the
				// multiplier is 1 + 0.1 = 1.1, so 75 × 1.1 = 82.5 becomes 83 points.
				int survivedTimeInt = Mathf.FloorToInt(survivedTime);
				int pointsEarned = Mathf.CeilToInt(survivedTimeInt*pointsMultiplier);
				int currentPoints = m_currentSurvivalPoints.val;
				m_currentSurvivalPoints.val += pointsEarned;

				// The new total is saved before the animation, so the points are kept even if the
				// display is interrupted.
				SaveGameManager.Get().SetChallengeScore(m_survivalPointsString, m_currentSurvivalPoints.val);
				SaveGameManager.Get().SaveData();

				// The multiplier suffix appears only when a bonus or non-unit multiplier applies:
				// the example above shows "+75 x1.1", while 45 s on easy shows "+45".
				if (!Mathf.Approximately(pointsMultiplier, 1f))
				{
					m_earnedPointsText.text = "+"+survivedTimeInt+"<size=55> x"+pointsMultiplier+"</size>";
				}
				else
				{
					m_earnedPointsText.text = "+"+survivedTimeInt;
				}
				// The total first shows the old amount; m_addPointsAction switches it to the new
				// amount mid-animation.
				m_totalPointsText.text  = GetPointsString(currentPoints);

				m_addPointsAction.Set(GetPointsString(m_currentSurvivalPoints.val));

				m_pointsEarnedAction.Execute();
			}
		}

		/// <summary>
		/// Call this before UpdateSurvivalStore in the same frame to request a purchase animation
		/// or shake.
		/// </summary>
		public void HoldBuyThisFrame()
		{
			m_holdBuyThisFrame = true;
		}

		/// <summary>
		/// Negative indices count as unlocked. Otherwise the level is locked only if its saved
		/// state is exactly Locked.
		/// </summary>
		public bool IsLevelLocked(int levelIndex)
		{
			if (levelIndex < 0)
				return false;

			string levelName = levelSchedulerList.GetLevelName(levelIndex);
			return SaveGameManager.Get().GetChallengeState(levelName) == SaveGameManager.ChallengeState.Locked;
		}

		public bool CanIBuyThisLevel(int levelIndex)
		{
			if (levelIndex < 0)
				return false;

			string levelName = levelSchedulerList.GetLevelName(levelIndex);
			return CanIBuyThisLevel(levelName);
		}

		/// <summary>
		/// Affordable when the cost is at most the current total, so a cost of 0 is always
		/// affordable. Unknown names return false.
		/// </summary>
		public bool CanIBuyThisLevel(string levelName)
		{
			if (m_challengeInfos.ContainsKey(levelName))
			{
				var challengeInfo = m_challengeInfos[levelName];
				return challengeInfo.pointsToUnlock <= m_currentSurvivalPoints.val;
			}
			return false;
		}

		public bool BuySurvivalLevel(int levelIndex)
		{
			if (levelIndex < 0)
				return false;

			string levelName = levelSchedulerList.GetLevelName(levelIndex);
			return BuySurvivalLevel(levelName);
		}

		/// <summary>
		/// Deducts the cost, saves the total and the unlocked state, then shows the spent text at
		/// the total's position. With 12000 points, buying the 10000-point level leaves 2000. If
		/// the level is unaffordable or unknown, nothing changes and it returns false.
		/// </summary>
		public bool BuySurvivalLevel(string levelName)
		{
			if (m_challengeInfos.ContainsKey(levelName))
			{
				var challengeInfo = m_challengeInfos[levelName];
				int cost = challengeInfo.pointsToUnlock;
				if (cost <= m_currentSurvivalPoints.val)
				{
					m_currentSurvivalPoints.val -= cost;
					SaveGameManager.Get().SetChallengeScore(m_survivalPointsString, m_currentSurvivalPoints.val);
					
					SaveGameManager.Get().SetChallengeState(levelName, SaveGameManager.ChallengeState.Unlocked);
					SaveGameManager.Get().SaveData();

					m_spentPointsText.text = "-"+GetPointsString(cost);
					m_spentPointsText.transform.position = m_totalPointsText.transform.position;

					m_spendPointsAction.Set(GetPointsString(m_currentSurvivalPoints.val));
					m_pointsSpentAction.Execute();

					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// True while the earned-points sequence or the show action is running.
		/// </summary>
		public bool IsShowingTotalScore()
		{
			return m_pointsEarnedAction.isActive || m_showCurrentPoints.isActive;
		}

		public bool IsStreamerLevel()
		{
			return CurrentLevelAllowsCrowdSpawning();
		}

		/// <summary>
		/// Uses the Time format for auto-timed challenges and Points otherwise, including when no
		/// challenge is selected.
		/// </summary>
		public OnlineLeaderboards.ScoreFormat GetCurrentScoreFormat()
		{
			if (m_currentChallenge == null) return OnlineLeaderboards.ScoreFormat.Points;
			if (m_currentChallenge.useAutoTimer) return OnlineLeaderboards.ScoreFormat.Time;
			return OnlineLeaderboards.ScoreFormat.Points;
		}


		void SaveHighScore()
		{
			// Demo content keeps a single high score in PlayerPrefs for all levels.
			if (Publishing.Get().content == Publishing.Content.Demo)
			{
				UnityEngine.PlayerPrefs.SetFloat("demoHighScore", highScoreTimer);
				UnityEngine.PlayerPrefs.Save();
			}
			else
			{
				// Outside the demo, scores are stored by level name, where LoadHighScore reads them.
				string levelName = levelScheduler.currentlevelName;
				SaveGameManager.Get().SetChallengeScore(levelName, highScoreTimer);
				SaveGameManager.Get().SaveData();
				Debug.Log("SaveHighScore"+levelName+":"+highScoreTimer);
			}
		}

		void LoadHighScore()
		{
			// Both paths default to 1. The non-demo path also floors the value at 1, so on a fresh
			// level the record is beaten once the run passes 1 s.
			if (Publishing.Get().content == Publishing.Content.Demo)
				highScoreTimer = UnityEngine.PlayerPrefs.GetFloat("demoHighScore", 1f);
			else
				highScoreTimer = Mathf.Max(1f, SaveGameManager.Get().GetChallengeScore(levelScheduler.currentlevelName));
		}

		public CrowdSpawning GetCrowdSpawning()
		{
			// Returns the spawner only on crowd levels and null everywhere else.
			if (CurrentLevelAllowsCrowdSpawning())
			{
				return m_crowdSpawning;
			}
			return null;
		}

		// ---------------------------
		// Finish
		// ---------------------------
		protected override void OnStop()
		{
			// Resetting the attempt count makes the next spawn replay the timer placement. This
			// needs OnStart to have created the tracker, the crowd spawner and the timer objects.
			numMissileDemoAttemps = 0;
			MusicManager.Get().loop = false;
			CoopClearScreen.Get().Stop();

			AddOnManager.Get().Clear();

			new EnemyManager.HideAllAction( EnemyManager.main).Execute();

			m_stopSpawn.Execute();

			HideStopWatch().Execute();

			m_awesomenessTracker.enabled = false;
			m_crowdSpawning.enabled = false;

			base.OnStop();
		}

		/// <summary>
		/// Chooses the lowest of the four player indices that no active player uses as the scenario
		/// colour offset. With players 0 and 2 active it picks 1; with all four active it stays 1.
		/// The test setting overrides it when not -1.
		/// </summary>
		protected override void SetScenarioParams(ScenarioArea scenarioArea)
		{
			int setIndex = 1;
			bool[] possibleOffsets = new bool[4]{true,true,true,true};
			for (int i = 0; i < PlayerManager.main.numActivePlayers; i++)
			{
				possibleOffsets[PlayerManager.main.activePlayers[i].GetPlayerIndex()] = false;
			}

			for (int i = 0; i < possibleOffsets.Length; i++)
			{
				if (possibleOffsets[i])
				{
					setIndex = i;
					break;
				}
			}


			if (TestSettings.Get().colorOffset != -1)
				setIndex = TestSettings.Get().colorOffset;

			scenarioArea.colorOffset = setIndex;
			scenarioArea.mainSide = 0;
		}

		// -------------------------
		// Score
		// -------------------------
		public override float GetTeamOfPlayerScore(PlayerStats player)
		{
			// Every player scores 1, so challenge results do not rank players by score.
			return GetPlayerIndividualScore(player);
		}

		public override float GetPlayerIndividualScore(PlayerStats player)
		{
			return 1f;
		}

		// -------------------------
		// Rank
		// -------------------------
		public override string GetStageText()
		{
			return levelScheduler.levelIndex.ToString();
		}

		// ---------------------------
		// Success/Fail
		// ---------------------------
		public override float CalculateMatchPercentage()
		{
			// Returns the base field that OnRecalculateMatchPercentage updates on enemy deaths and
			// damage.
			return m_currentMatchCompleted;
		}

		/// <summary>
		/// A win means every enemy is killed; it also keeps the score across the next restart.
		/// </summary>
		public override bool CheckWinCondition()
		{
			bool hasWon = EnemyManager.main.KilledAll();

			if (hasWon)
			{
				resetScoreOnRestart = false;
			}
			return hasWon; 
		} 

		/// <summary>
		/// Fails when every active player is dead. With no active players the counts are both 0, so
		/// it reports failure. It also updates m_allPlayersDead, which Step reads.
		/// </summary>
		public override bool CheckFailCondition()
		{
			int deadPlayers = 0;
			List<PlayerStats> activePlayers = PlayerManager.main.activePlayers;
			int numPlayers = activePlayers.Count;
			for (int i = 0; i < numPlayers; i ++)
			{
				if (!activePlayers[i].IsAlive())
				{
					deadPlayers++;
				}
			}
			m_allPlayersDead = (deadPlayers == numPlayers);
			return m_allPlayersDead;
		}
		 
		// ----------------
		// Inner Workings
		// ----------------
		class ChallengeInfo
		{
			/// <summary>
			/// Per-level settings: unlock cost, points multiplier, player limits, leaderboard,
			/// timer mode and share-message thresholds.
			/// </summary>
			public string levelName;
			public string menuName;
			public int  pointsToUnlock;
			public float  pointsMultiplier;
			public int minPlayers;
			public int maxPlayers;
			public OnlineLeaderboards.LeaderboardId leaderboardId;
			List<KeyValuePair<float, LocalizationManager.FlatHeroesText>> m_tweetMessages;
			public bool useAutoTimer;
			public bool allowsCrowdSpawning;
			public bool hasSlowMoAreas;

			public ChallengeInfo(string levelName, string menuName, int pointsToUnlock, float pointsMultiplier, 
				OnlineLeaderboards.LeaderboardId leaderboardId, int minPlayers, int maxPlayers, bool useAutoTimer)
			{
				this.levelName = levelName;
				this.menuName = menuName;
				this.pointsToUnlock = pointsToUnlock;
				this.pointsMultiplier = pointsMultiplier;
				this.leaderboardId = leaderboardId;
				this.minPlayers = minPlayers;
				this.maxPlayers = maxPlayers;
				this.useAutoTimer = useAutoTimer;
				m_tweetMessages = new List<KeyValuePair<float, LocalizationManager.FlatHeroesText>>();

				// Building an entry with a cost of 0 writes Unlocked to the save game, so free
				// levels are unlocked every time the mode is constructed.
				if (pointsToUnlock == 0)
				{
					SaveGameManager.Get().SetChallengeState(levelName, SaveGameManager.ChallengeState.Unlocked);
				}
			}

			public void AddTweetMessage(float score, LocalizationManager.FlatHeroesText messageId)
			{
				m_tweetMessages.Add(new KeyValuePair<float, LocalizationManager.FlatHeroesText>(score, messageId));
			}

			/// <summary>
			/// Picks the message with the highest threshold strictly below the score. With easy
			/// thresholds 300, 120, 90, 60 and 0, a score of 95 picks 90 and exactly 300 picks 120.
			/// A score of 0 matches nothing and keeps TweetHighScore1.
			/// </summary>
			public string GetTweetMessageForScore(float score)
			{
				float closestScoreBelow = -1f;
				LocalizationManager.FlatHeroesText bestMessage = LocalizationManager.FlatHeroesText.TweetHighScore1;
				for (int i = 0; i < m_tweetMessages.Count; i++)
				{
					KeyValuePair<float, LocalizationManager.FlatHeroesText> message = m_tweetMessages[i];
					float messageScore = message.Key;
					if (messageScore > closestScoreBelow && score > messageScore)
					{
						closestScoreBelow = messageScore;
						bestMessage = message.Value;
					}
				}
				return LocalizationManager.Get().GetTranslatedText(bestMessage).stringText;
			}
		}

		/// <summary>
		/// Interpolates a float and writes it as stopwatch text each step and again on finish, so
		/// the last frame shows the exact end value.
		/// </summary>
		public class StopWatchInterpolation : FloatInterpolation
		{
			TextObject timerText;
			string result = string.Empty;

			public StopWatchInterpolation(TextObject timerText, float start, float end, float time, Ease style) : base(start, end, time, style)
			{
				this.timerText = timerText;
			}

			protected override void OnFinish ()
			{
				base.OnFinish ();
				StringUtils.SecondsToStopwatchResult(val, out result);
				timerText.text = result;
			}

			protected override ActionStatus Step ()
			{
				ActionStatus status = base.Step();
				StringUtils.SecondsToStopwatchResult(val, out result);
				timerText.text = result;

				return status;
			}
		}

		/// <summary>
		/// Passes when challenge mode is current and either the record was beaten, or this is a
		/// crowd level whose value exceeds 1000. On crowd levels that value is AddScore points.
		/// </summary>
		public class ChallengeRecordBeatenConditionalAction : ConditionalAction
		{
			public ChallengeMode challengeMode;

			public ChallengeRecordBeatenConditionalAction(ChallengeMode challengeMode, Action actionA, Action actionB) : base(actionA, actionB)
			{
				this.challengeMode = challengeMode;
			}

			protected override bool ConditionCheck()
			{
				return GameMode.current == Game.challengeMode && (challengeMode.challengeRecordBeaten ||
					(challengeMode.currentLevelTime>1000f && challengeMode.IsStreamerLevel()));
			}
		}

		/// <summary>
		/// Passes when challenge mode is current and the loaded high score exceeds 2. The default
		/// of 1 that LoadHighScore sets never passes.
		/// </summary>
		public class HasAHighscoreConditionalAction : ConditionalAction
		{
			public HasAHighscoreConditionalAction(Action actionA, Action actionB) : base(actionA, actionB)
			{
			}

			protected override bool ConditionCheck()
			{
				return GameMode.current == Game.challengeMode && Game.challengeMode.highScoreTimer > 2f;
			}
		}
	}
}
