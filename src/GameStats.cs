/*
 * Collects gameplay statistics in static state for the whole run, all around one shared StatsData
 * object plus a few per-match and per-level counters. OnGameStarts must run first: it creates the
 * StatsData, loads persisted counters from PlayerPrefs and subscribes pickup tracking. Game events
 * (match start, finish, skip, restart, retry, abort, kills, pickups, palette changes, menu and
 * pause) then update that object and the counters. Analytics events are sent only while sendStats
 * is true. SaveStats flushes open timers, writes the data as XML to a timestamped file, persists
 * running totals to PlayerPrefs and, when STATS_SERVER_HOST is set, pushes the XML over TCP.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using lemon;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using flatHeroes;

public class GameStats
{
	/// <summary>
	/// Action that records a match start with the current number of active players; its Step does
	/// this and returns Stopped.
	/// </summary>
	public class AddMatchPlayedAction : lemon.Action 
	{
		public AddMatchPlayedAction()
		{
		}

		protected override ActionStatus Step()
		{
			OnMatchStarted(Game.playerManager.numActivePlayers);

			return lemon.ActionStatus.Stopped;
		}
	}

	public enum SerializationFormat
	{
		XML,
		ProtocolBuffers,
	}

	public enum GameStyle
	{
		Waves,
		Versus,
		Trials,
		Challenges,
		None,
	}

	/// <summary>
	/// Created lazily by OnGameStarts; most methods below dereference it without a null check, so
	/// they throw if called before OnGameStarts.
	/// </summary>
	private static StatsData m_statsData;
	public static bool saved = false;
	private static GameStyle m_gameStyle = GameStyle.None;

	private static bool m_saveStats = false;
	/// <summary>
	/// True whenever the STATS_SERVER_HOST environment variable is defined; SaveStats also reads it
	/// as the host to connect to.
	/// </summary>
	private static bool useOwnServers { get { return Environment.GetEnvironmentVariable("STATS_SERVER_HOST") != null; } }

	public static bool sendStats
	{
		// Sending needs all three: the player's stored opt-in, the publishing setting and a Final
		// build. The setter changes only the opt-in and persists it under "SaveStats".
		get { return m_saveStats && Publishing.Get().allowSendStats && Publishing.Get().build == Publishing.Build.Final; }
		set 
		{
			m_saveStats = value;
			PlayerPrefs.SetInt("SaveStats", Utils.BoolToInt(m_saveStats));
		}
	}

	/// <summary>
	/// Counts OnMatchStarted calls since the last finish, skip or abort, so in Coop it holds the
	/// tries spent on the current level.
	/// </summary>
	private static int m_numTries = 0;

	private static int m_numEnemiesKilled = 0;
	private static int m_numEnemiesSelfDestroyed = 0;

	/// <summary>
	/// Seconds spent on the current Coop level across all its tries; reset together with
	/// m_numTries.
	/// </summary>
	private static float m_levelTime = 0f;

	/// <summary>
	/// Palette currently being timed; with m_lastPaletteChangeTime it forms the open interval that
	/// OnPaletteChange closes.
	/// </summary>
	private static int m_currentPalette;
	private static int m_matchNumPickUpsUsed = 0;
	private static int m_totalNumPickUpsUsed = 0;
	public static int totalNumPickUpsUsed
	{
		get { return m_totalNumPickUpsUsed; }
	}

	private static float m_lastPaletteChangeTime = 0f;

	/// <summary>
	/// Match seconds accumulated in the current game style, while m_lastGameStyleStart holds its
	/// wall-clock start, so the style event can report both.
	/// </summary>
	private static float m_gameStyleTime = 0f;
	private static DateTime m_lastGameStyleStart;

	/// <summary>
	/// Zero means "not inside"; the Enter/Exit methods use 0 as the sentinel for an unmatched call.
	/// </summary>
	private static float m_pauseStartTime = 0f;
	private static float m_menuStartTime = 0f;

	/// <summary>
	/// Played time carried over from earlier sessions; GetTotalPlayedTime adds this session's
	/// realtime to it.
	/// </summary>
	private static float m_totalPlayedTime = 0f;

	public static void OnGameStarts()
	{	
		// The opt-in defaults to off when the key has never been stored.
		m_saveStats = Utils.IntToBool(PlayerPrefs.GetInt("SaveStats", 0));

		// Only the first call creates the data, so a later call keeps everything already
		// accumulated.
		if(m_statsData == null)
		{
			m_statsData = new StatsData();
			m_statsData.Init();
		}

		m_statsData.dateTimeStarted = System.DateTime.Now;

		m_currentPalette = StyleManager.currentPaletteIndex;
		m_lastPaletteChangeTime = Time.realtimeSinceStartup;

		// Session counter: reads the stored count, pre-increments it and stores it back, e.g. a
		// stored 4 becomes sesion 5 and 5 is saved.
		m_statsData.sesion = PlayerPrefs.GetInt("numSesionsPlayed", 0);
		m_totalPlayedTime = PlayerPrefs.GetFloat("totalPlayedTime", 0);
		PlayerPrefs.SetInt("numSesionsPlayed", ++m_statsData.sesion);

		m_totalNumPickUpsUsed = PlayerPrefs.GetInt("numPickUpsUsed", 0);

		m_statsData.versionNumber = Publishing.Get().versionNumber;

		PickUp.onUse.Subscribe(OnUsePickUp);
	}
	
	/// <summary>
	/// Sums totalTimePlayed over every mode index below Mode.Count except Coop, TrialsSingle and
	/// Challenges; null mode entries are skipped.
	/// </summary>
	public static float GetTotalTimeInCompetitiveModes()
	{
		float totalTime = 0f;

		for (int i = 0; i < (int)Game.Mode.Count; ++i) 
		{
			if(i == (int)Game.Mode.Coop || i == (int)Game.Mode.TrialsSingle || i == (int)Game.Mode.Challenges)
				continue;
			
			if(m_statsData.modesStats[i] != null)
				totalTime += m_statsData.modesStats[i].totalTimePlayed;
		}

		return totalTime;
	}

	/// <summary>
	/// Resets the per-match kill and pickup counters but leaves m_numTries and m_levelTime alone,
	/// so those keep adding up over repeated tries of one Coop level.
	/// </summary>
	public static void OnMatchStarted(int numPlayers)
	{
		StatsData.ModeStats modeStats = GetCurrentMode();
		modeStats.numGamesStarted++;
		m_numTries++;

		m_numEnemiesKilled = 0;
		m_numEnemiesSelfDestroyed = 0;
		m_matchNumPickUpsUsed = 0;

		// Passing false only closes the style session when the style of this match differs from
		// the previous one.
		CheckStyleChange(false);

		Game.Mode mode = Game.Get().GetMode();
		switch(mode)
		{   
			case Game.Mode.DeathMatch:
			{
				StatsData.VersusModeStats versusModeStat = GetCurrentVersusMode();
				versusModeStat.numGamesStarted++;
			}
			break;
		}
	}

	/// <summary>
	/// Adds the match time to the style, mode and DeathMatch per-scenario-size totals; in Coop it
	/// folds the whole level (all tries) into the level's averages and counts a completion, then
	/// sends a competitive or Coop analytics event.
	/// </summary>
	public static void OnMatchFinished()
	{
		float totalMatchTime = GameMode.current.GetAccumTime();
		AddGameStyleTime(totalMatchTime);

		// numGamesFinished is incremented before the average is updated, so the average takes
		// the count before this match.
		StatsData.ModeStats modeStats = m_statsData.modesStats[(int)Game.Get().GetMode()];
		modeStats.numGamesFinished++;
		modeStats.totalTimePlayed += totalMatchTime;
		modeStats.matchAverageTime = StatisticsUtils.AddToAverage(modeStats.matchAverageTime, (int)modeStats.numGamesFinished - 1, totalMatchTime);

		switch(Game.Get().GetMode())
		{
			case Game.Mode.DeathMatch:
			{
				StatsData.VersusModeStats versusModeStat = GetCurrentVersusMode();
				versusModeStat.numGamesFinished++;
				versusModeStat.totalTimePlayed += totalMatchTime;
				versusModeStat.matchAverageTime = StatisticsUtils.AddToAverage(versusModeStat.matchAverageTime, (int)versusModeStat.numGamesFinished - 1, totalMatchTime);
			}
			break;

			case Game.Mode.Coop:
			{	
				m_levelTime += totalMatchTime;

				StatsData.LevelStats levelStats = GetCurrentLevel();
				// The count passed is numTimesCompleted before the increment below, e.g. 0 on the
				// first completion; m_levelTime already includes this last try.
				levelStats.averageNumTries = StatisticsUtils.AddToAverage(levelStats.averageNumTries, (int)levelStats.numTimesCompleted, (float)m_numTries);
				levelStats.averageCompleteTime = StatisticsUtils.AddToAverage(levelStats.averageCompleteTime, (int)levelStats.numTimesCompleted, m_levelTime);

				levelStats.averageNumEnemiesKilled = StatisticsUtils.AddToAverage(levelStats.averageNumEnemiesKilled, (int)levelStats.numTimesCompleted, (float)m_numEnemiesKilled);
				levelStats.averageNumEnemiesSelfDestroyed = StatisticsUtils.AddToAverage(levelStats.averageNumEnemiesSelfDestroyed, (int)levelStats.numTimesCompleted, (float)m_numEnemiesSelfDestroyed);

				levelStats.totalLevelTime += m_levelTime;

				// These two totals only grow while the level has never been completed, so they
				// keep the effort spent up to the first clear.
				if (levelStats.numTimesCompleted == 0)
				{
					levelStats.numTriesBeforeCompletion += m_numTries;
					levelStats.timeBeforeCompletion += m_levelTime;
				}

				++levelStats.numTimesCompleted;
			}
			break;
		}

		if(sendStats)
		{
			// Competitive matches report one "player i score" entry per active player, taken from
			// that player's team score.
			if(GameMode.current.isCompetitive)
			{
				Dictionary<string, object> infoDictionary = new Dictionary<string, object>(4);
				infoDictionary.Add("num players", PlayerManager.main.numActivePlayers);
				infoDictionary.Add("time", totalMatchTime);
				infoDictionary.Add("pickups used", m_matchNumPickUpsUsed);
				infoDictionary.Add("scenario size", Game.Get().GetScenarioArea().GetWidth());
				
				for (int i = 0; i < PlayerManager.main.numActivePlayers; i++)
				{
					PlayerStats stat = PlayerManager.main.activePlayers[i];
					infoDictionary.Add("player " + i + " score", GameMode.current.GetTeamOfPlayerScore(stat));
				}
				
				UnityAnalyticsIntegration.CustomEvent("Match Competitive Finished: " + Game.Get().GetMode().ToString(), infoDictionary);
			}
			else if(Game.Get().GetMode() == Game.Mode.Coop)
			{
				StatsData.LevelStats levelStats = GetCurrentLevel();
				Dictionary<string, object> infoDictionary = new Dictionary<string, object>(16);
				infoDictionary.Add("num players", PlayerManager.main.numActivePlayers);
				infoDictionary.Add("time", m_levelTime);
				infoDictionary.Add("completion time", totalMatchTime);
				infoDictionary.Add("num tries", m_numTries);
				infoDictionary.Add("times completed", levelStats.numTimesCompleted);
				infoDictionary.Add("times before completion", levelStats.numTriesBeforeCompletion);
				UnityAnalyticsIntegration.CustomEvent("Waves Stage Finished: " + GetWorldLevelString(), infoDictionary);
			}
		}

		// Cleared so the next level starts counting tries and time from zero.
		m_numTries = 0;
		m_levelTime = 0f;
	}

	/// <summary>
	/// Handles a level left without completing it: time and averages are updated like in
	/// OnMatchFinished, but numGamesFinished and numTimesCompleted are not incremented.
	/// </summary>
	public static void OnMatchSkipped()
	{
		float totalMatchTime = GameMode.current.GetAccumTime();
		AddGameStyleTime(totalMatchTime);

		StatsData.ModeStats modeStats = m_statsData.modesStats[(int)Game.Get().GetMode()];
		modeStats.totalTimePlayed += totalMatchTime;
		// numGamesFinished is not incremented here, so the count passed is the current finished
		// count.
		modeStats.matchAverageTime = StatisticsUtils.AddToAverage(modeStats.matchAverageTime, (int)modeStats.numGamesFinished, totalMatchTime);

		switch(Game.Get().GetMode())
		{
			case Game.Mode.DeathMatch:
			{
				StatsData.VersusModeStats versusStats = GetCurrentVersusMode();
				versusStats.totalTimePlayed += totalMatchTime;
				versusStats.matchAverageTime = StatisticsUtils.AddToAverage(versusStats.matchAverageTime, (int)versusStats.numGamesFinished, totalMatchTime);
			}
			break;

			case Game.Mode.Coop:
			{
				m_levelTime += totalMatchTime;

				StatsData.LevelStats levelStats = GetCurrentLevel();
				levelStats.averageNumTries = StatisticsUtils.AddToAverage(levelStats.averageNumTries, (int)levelStats.numTimesCompleted, (float)m_numTries);
				levelStats.averageCompleteTime = StatisticsUtils.AddToAverage(levelStats.averageCompleteTime, (int)levelStats.numTimesCompleted, m_levelTime);

				levelStats.averageNumEnemiesKilled = StatisticsUtils.AddToAverage(levelStats.averageNumEnemiesKilled, (int)levelStats.numTimesCompleted, (float)m_numEnemiesKilled);
				levelStats.averageNumEnemiesSelfDestroyed = StatisticsUtils.AddToAverage(levelStats.averageNumEnemiesSelfDestroyed, (int)levelStats.numTimesCompleted, (float)m_numEnemiesSelfDestroyed);

				levelStats.totalLevelTime += m_levelTime;

				if (levelStats.numTimesCompleted == 0)
				{
					levelStats.numTriesBeforeCompletion += m_numTries;
					levelStats.timeBeforeCompletion += m_levelTime;
				}
			}
			break;
		}

		if(sendStats && Game.Get().GetMode() == Game.Mode.Coop)
		{
			StatsData.LevelStats levelStats = GetCurrentLevel();
			Dictionary<string, object> infoDictionary = new Dictionary<string, object>(16);
			infoDictionary.Add("num players", PlayerManager.main.numActivePlayers);
			infoDictionary.Add("time", m_levelTime);
			infoDictionary.Add("num tries", m_numTries);
			infoDictionary.Add("times completed", levelStats.numTimesCompleted);
			infoDictionary.Add("times before completion", levelStats.numTriesBeforeCompletion);
			UnityAnalyticsIntegration.CustomEvent("Waves: Level Skipped " + GetWorldLevelString(), infoDictionary);
		}

		m_numTries = 0;
		m_levelTime = 0f;
	}

	/// <summary>
	/// inGame tells a restart during play from one on the results screen; only in-game restarts add
	/// to played time and restart timings, while time on the results screen goes to
	/// scoreScreenTime.
	/// </summary>
	public static void OnMatchRestarted(bool inGame, lemon.Action stageAction)
	{
		float elapsedTime = stageAction.GetAccumTime();

		StatsData.ModeStats modeStats = GetCurrentMode();
		modeStats.numRestarts++;
		modeStats.numGamesStarted++; // yes again... but thats how we track success at games
		if(inGame)
		{
			AddGameStyleTime(elapsedTime);

			// numRestarts was already incremented above, so the count passed includes this
			// restart.
			modeStats.restartAverageTime = StatisticsUtils.AddToAverage(modeStats.restartAverageTime, (int)modeStats.numRestarts, elapsedTime);
			modeStats.restartMinTime = Mathf.Min(modeStats.restartMinTime, elapsedTime);
			modeStats.restartMaxTime = Mathf.Max(modeStats.restartMaxTime, elapsedTime);

			modeStats.totalTimePlayed += elapsedTime;
		}
		else
		{
			m_statsData.scoreScreenTime += stageAction.GetAccumTime();
		}

		switch(Game.Get().GetMode())
		{
			case Game.Mode.DeathMatch:
			{
				if(inGame)
				{
					StatsData.VersusModeStats versusStats = GetCurrentVersusMode();
					versusStats.numRestarts++;
					versusStats.restartAverageTime = StatisticsUtils.AddToAverage(versusStats.restartAverageTime, (int)versusStats.numRestarts, elapsedTime);
					versusStats.restartMinTime = Mathf.Min(versusStats.restartMinTime, elapsedTime);
					versusStats.restartMaxTime = Mathf.Max(versusStats.restartMaxTime, elapsedTime);
					versusStats.totalTimePlayed += elapsedTime;
				}
			}
			break;

			case Game.Mode.Coop:
			{
				StatsData.LevelStats levelStats = GetCurrentLevel();
				if(inGame)
				{
					// Time of the abandoned try stays in m_levelTime, so a later completion
					// reports the level's full time.
					m_levelTime += elapsedTime;
					levelStats.numInGameRetries++;
				}
				else
				{
					// numTimesCompleted is passed as the count, so this average is per completion
					// of the level.
					levelStats.averageTimeOnFinishScreen = StatisticsUtils.AddToAverage(levelStats.averageTimeOnFinishScreen, (int)levelStats.numTimesCompleted, stageAction.GetAccumTime());
					levelStats.numEndLevelRetries++;

					if(sendStats)
					{
						Dictionary<string, object> infoDictionary = new Dictionary<string, object>(4);
						infoDictionary.Add("num players", PlayerManager.main.numActivePlayers);
						infoDictionary.Add("times completed", levelStats.numTimesCompleted);
						UnityAnalyticsIntegration.CustomEvent("Waves: Level Played Again " + GetWorldLevelString(), infoDictionary);
					}
				}

			}
			break;
		}
	}

	/// <summary>
	/// Only accumulates time: the try's seconds go to the style total and, in Coop, to the level
	/// time; no counter changes.
	/// </summary>
	public static void OnMatchRetry(lemon.Action stageAction)
	{
		float lastMatchTime = stageAction.GetAccumTime();
		AddGameStyleTime(lastMatchTime);

		switch(Game.Get().GetMode())
		{
			case Game.Mode.DeathMatch:
				break;
				
			case Game.Mode.Coop:
			{
				m_levelTime += lastMatchTime;
			}
			break;
		}
	}

	/// <summary>
	/// Counts an abort for the mode and DeathMatch scenario size; in Coop it also records tries and
	/// time up to the abort and then resets all per-level counters, including the kill counters.
	/// </summary>
	public static void OnMatchAbort(bool inGame, lemon.Action stageAction)
	{
		float elapsedTime = stageAction.GetAccumTime();

		AddGameStyleTime(elapsedTime);

		StatsData.ModeStats modeStats = GetCurrentMode();
		modeStats.numAborts++;
		modeStats.abortAverageTime = StatisticsUtils.AddToAverage(modeStats.abortAverageTime, (int)modeStats.numAborts, elapsedTime);
		modeStats.totalTimePlayed += elapsedTime;

		if(!inGame)
		{
			m_statsData.scoreScreenTime += stageAction.GetAccumTime();
		}

		switch(Game.Get().GetMode())
		{
			case Game.Mode.DeathMatch:
			{
				StatsData.VersusModeStats versusStats = GetCurrentVersusMode();
				versusStats.numAborts++;
				versusStats.abortAverageTime = StatisticsUtils.AddToAverage(versusStats.abortAverageTime, (int)versusStats.numAborts, elapsedTime);
				versusStats.totalTimePlayed += elapsedTime;
			}
			break;

			case Game.Mode.Coop:
			{
				// Passing true closes and reports the current style session even when the style
				// has not changed.
				CheckStyleChange(true);

				StatsData.LevelStats levelStats = GetCurrentLevel();
				// Uses numInGameAborts before the in-game branch increments it below.
				levelStats.averageTriesAbort = StatisticsUtils.AddToAverage(levelStats.averageTriesAbort, (int)levelStats.numInGameAborts, (float)m_numTries);

				if(inGame)
				{
					m_levelTime += elapsedTime;

					levelStats.numInGameAborts++;
					if(sendStats)
					{
						Dictionary<string, object> infoDictionary = new Dictionary<string, object>(8);
						infoDictionary.Add("num players", PlayerManager.main.numActivePlayers);
						infoDictionary.Add("time", m_levelTime);
						infoDictionary.Add("num tries", m_numTries);
						infoDictionary.Add("times completed", levelStats.numTimesCompleted);
						UnityAnalyticsIntegration.CustomEvent("Waves: Aborted " + GetWorldLevelString(), infoDictionary);
					}
				}
				else
				{
					levelStats.averageTimeOnFinishScreen = StatisticsUtils.AddToAverage(levelStats.averageTimeOnFinishScreen, (int)levelStats.numTimesCompleted, stageAction.GetAccumTime());
					levelStats.numEndLevelAborts++;
				}

				// Only before the first completion: the first such abort records
				// timeBeforeFirstAbort, and each abort adds its tries and time to the
				// before-completion totals.
				if (levelStats.numTimesCompleted == 0)
				{
					if (levelStats.numAbortsBeforeCompletion == 0)
					{
						levelStats.timeBeforeFirstAbort = m_levelTime;
					}

					levelStats.numTriesBeforeCompletion += m_numTries;
					levelStats.timeBeforeCompletion += m_levelTime;
					++levelStats.numAbortsBeforeCompletion;
				}

				levelStats.totalLevelTime += m_levelTime;
			}
			break;
		}

		m_numTries = 0;
		m_numEnemiesKilled = 0;
		m_numEnemiesSelfDestroyed = 0;
		m_levelTime = 0f;
	}

	/// <summary>
	/// Called when moving on from the results screen; its time goes to scoreScreenTime and, in
	/// Coop, to the level's finish-screen average.
	/// </summary>
	public static void OnNextLevel(lemon.Action stageAction)
	{
		m_statsData.scoreScreenTime += stageAction.GetAccumTime();

		switch(Game.Get().GetMode())
		{
			case Game.Mode.Coop:
			{
				StatsData.LevelStats levelStats = GetCurrentLevel();
				levelStats.averageTimeOnFinishScreen = StatisticsUtils.AddToAverage(levelStats.averageTimeOnFinishScreen, (int)levelStats.numTimesCompleted, stageAction.GetAccumTime());
			}
			break;
		}
	}

	/// <summary>
	/// playerIndex indexes the mode's per-player array directly; an index outside it throws.
	/// </summary>
	public static void OnPlayerDead(int playerIndex)
	{
		GetCurrentMode().numPlayerDeads[playerIndex]++;
	}

	public static void OnPlayerKill(int playerIndex)
	{
		GetCurrentMode().numPlayerKills[playerIndex]++;
	}	

	public static void OnCombo(int playerIndex, int comboValue) 
	{
		switch(Game.Get().GetMode())
		{
			case Game.Mode.DeathMatch:
			{
				comboValue = Mathf.Max(comboValue -1, 5);
			}
			break;
		}

	}

	/// <summary>
	/// A negative index credits no player; in Coop an index of -1 counts as an enemy
	/// self-destruction instead of a kill.
	/// </summary>
	public static void OnEnemyDie(int playerIndex)
	{
		if(playerIndex >= 0)
		{
			m_statsData.modesStats[(int)Game.Get().GetMode()].numPlayerKills[playerIndex]++;
		}

		switch(Game.Get().GetMode())
		{
			case Game.Mode.Coop:
			{
				if(playerIndex != -1)
				{
					m_numEnemiesKilled++;
				}
				else
				{
					m_numEnemiesSelfDestroyed++;
				}
			}
			break;
		}
	}

	/// <summary>
	/// Pickups are counted only in DeathMatch and Zones; DeathMatch also bumps the
	/// per-scenario-size versus field once per use.
	/// </summary>
	public static void OnUsePickUp(lemon.Event caller)
	{
		switch(Game.Get().GetMode())
		{
			case Game.Mode.DeathMatch:
			{
				StatsData.VersusModeStats versusStats = GetCurrentVersusMode();
				versusStats.averageNumPickUpsUsed++;

				m_totalNumPickUpsUsed++;
				m_matchNumPickUpsUsed++;
			}
			break;

			case Game.Mode.Zones:
			{
				m_totalNumPickUpsUsed++;
				m_matchNumPickUpsUsed++;
			}
			break;
		}
	}
	
	/// <summary>
	/// Until the skill is marked learned, counts presses on each side; it becomes learned once
	/// there are at least 6 presses in total and both sides were used, e.g. 5 left + 1 right
	/// qualifies, 6 left + 0 right does not. The flag is saved at once.
	/// </summary>
	public static void OnHitPaletteChange(Horizontal side)
	{
		bool learned = SaveGameManager.Get().GetHaveLearnedToChangePalette();
		if(!learned)
		{
			if(side == Horizontal.Left)
			{
				m_statsData.menuStats.numPaletteChanges[(int)Horizontal.Left]++;
			}
			else
			{
				m_statsData.menuStats.numPaletteChanges[1]++;
			}

			int numTimesNeededToLearn = Mathf.RoundToInt(m_statsData.menuStats.numPaletteChanges[(int)Horizontal.Left] + 
						m_statsData.menuStats.numPaletteChanges[1]);
			if(numTimesNeededToLearn >= 6)
			{
				if(m_statsData.menuStats.numPaletteChanges[(int)Horizontal.Left] != numTimesNeededToLearn &&
					m_statsData.menuStats.numPaletteChanges[1] != numTimesNeededToLearn)
				{
					SaveGameManager.Get().SetHaveLearnedToChangePalette(true);
					SaveGameManager.Get().SaveData();

					if(sendStats)
					{
						Dictionary<string, object> infoDictionary = new Dictionary<string, object>(1);
						infoDictionary.Add("played time", GetTotalPlayedTime());
						UnityAnalyticsIntegration.CustomEvent("Skill: Learn Change Palette", infoDictionary);
					}
				}
			}
		}
	}

	/// <summary>
	/// Closes the current palette interval: its seconds go to the palette that was active, an event
	/// is sent only for intervals longer than 20 s, and a new interval starts with the now-current
	/// palette.
	/// </summary>
	public static void OnPaletteChange()
	{
		float changeTime = Time.realtimeSinceStartup - m_lastPaletteChangeTime;
		if(sendStats && changeTime > 20)
		{
			Dictionary<string, object> infoDictionary = new Dictionary<string, object>(2);
			infoDictionary.Add("time", changeTime);
			UnityAnalyticsIntegration.CustomEvent("Palette Changed: " + StyleManager.currentPalette.name, infoDictionary);
		}

		m_statsData.paletteTime[m_currentPalette] += changeTime;

		m_lastPaletteChangeTime = Time.realtimeSinceStartup;
		m_currentPalette = StyleManager.currentPaletteIndex;
	}

	public static void OnMenuEnter()
	{
		// A non-zero start means OnMenuEnter ran twice without an exit; it is logged and the start
		// is overwritten.
		if(m_menuStartTime != 0f)
		{
			Debug.LogError("Stats Menu missmatch");
		}

		m_menuStartTime = Time.realtimeSinceStartup;
	}

	public static void OnMenuExit()
	{
		if(m_menuStartTime == 0f)
		{
			Debug.LogError("Stats Menu missmatch");
		}

		m_statsData.menuStats.time += Time.realtimeSinceStartup - m_menuStartTime;
		m_menuStartTime = 0f;
	}

	public static void OnPauseEnter()
	{
		if(m_pauseStartTime != 0f)
		{
			Debug.LogError("Stats Pause missmatch");
		}

		m_pauseStartTime = Time.realtimeSinceStartup;
	}

	public static void OnPauseExit()
	{
		// No mismatch check here: without a matching OnPauseEnter the start is 0, so all realtime
		// since startup is added.
		m_statsData.timePaused += Time.realtimeSinceStartup - m_pauseStartTime;
		m_pauseStartTime = 0f;
	}

	/// <summary>
	/// Looks up stats for the game's current mode; DeathMatch stats are further split by scenario
	/// size in GetCurrentVersusMode.
	/// </summary>
	public static StatsData.ModeStats GetCurrentMode()
	{
		return m_statsData.GetMode(Game.Get().GetMode());
	}

	public static StatsData.VersusModeStats GetCurrentVersusMode()
	{
		return m_statsData.GetVersusMode(Game.Get().GetScenarioArea().scenarioSize);
	}

	/// <summary>
	/// Returns a level entry only in Coop, keyed by world, level and active player count, so the
	/// same level played with a different number of players is tracked separately; every other mode
	/// gets null.
	/// </summary>
	public static StatsData.LevelStats GetCurrentLevel()
	{
		switch(Game.Get().GetMode())
		{
			case Game.Mode.Coop:
			{
				int worldIndex = Game.coopWaves.levelSchedulerListWorlds.worldIndex;
				int levelIndex = Game.coopWaves.levelSchedulerListWorlds.levelIndex;
				int numPlayers = PlayerManager.main.numActivePlayers;

				return m_statsData.GetLevel(Game.Get().GetMode(),worldIndex,levelIndex, numPlayers);
			}
			case Game.Mode.TrialsSingle:
			{
				return null;
			}
			case Game.Mode.Challenges:
			{
				return null;
			}
		}

		return null;
	}

	/// <summary>
	/// Builds the "world - level" label used in event names, e.g. world 2, level 5 gives "2 - 5".
	/// </summary>
	public static string GetWorldLevelString()
	{
		string str = string.Empty;
		str += Game.coopWaves.levelSchedulerListWorlds.worldIndex + " - " + Game.coopWaves.levelSchedulerListWorlds.levelIndex;

		return str;
	}

	private static float GetTotalPlayedTime()
	{
		// Sum of earlier sessions' stored time and this session's realtime since startup.
		return m_totalPlayedTime + Time.realtimeSinceStartup;
	}

	public static bool SaveStats()
	{
		// Closes the style session and the palette interval first so their open time is counted
		// before writing.
		CheckStyleChange(true);

		OnPaletteChange();

		if(sendStats)
		{
			const int max = (int)Game.Mode.Count;
			const int slots = 10;
			Dictionary<string, object> infoDictionary = new Dictionary<string, object>(slots);
			
			for (int i = 0; i < Mathf.Min(max, slots); ++i) 
			{
				infoDictionary.Add(((Game.Mode)i).ToString() + " time ", m_statsData.modesStats[i]);
			}
		}

		// The folder is relative to the process working directory.
		string path = "./stats/";

		DirectoryInfo folderInfo = Directory.CreateDirectory(path);

		// File name stamp: day-month-year, then hours, minutes and seconds with no separators.
		string currentDate = System.DateTime.Now.ToString("dd-MM-yyyy HHmmss");
		
		string fileName = string.Empty;
		
		// If the folder could not be created, the file goes to the working directory instead.
		if(folderInfo.Exists)
			fileName = path + "statistics " + currentDate;
		else
			fileName = "statistics " + currentDate;
		
		using (FileStream file = File.Create(fileName + ".bin")) {}
		System.Xml.Serialization.XmlSerializer d = new System.Xml.Serialization.XmlSerializer(typeof(StatsData));
		Stream s = File.Open(fileName + ".xml", FileMode.Create);
		if (s == null)
		{
			Debug.Log("Couldn't open statistics file to save");
			return false;
		}

		d.Serialize(s, m_statsData);
		s.Close();

		Debug.Log("Saved stats: " + fileName);
		saved = true;

		PlayerPrefs.SetInt("numPickUpsUsed", m_totalNumPickUpsUsed);
		// Stores the cumulative time so the next session's GetTotalPlayedTime continues from it.
		PlayerPrefs.SetFloat("totalPlayedTime", GetTotalPlayedTime());
		LoadStats(fileName + ".bin", SerializationFormat.ProtocolBuffers);

		if(sendStats && useOwnServers)
		{
			SendTCP(Environment.GetEnvironmentVariable("STATS_SERVER_HOST") ?? "127.0.0.1", 29550);
		}
		
		return true;
	}

	private static void AddGameStyleTime(float matchTime)
	{
		m_gameStyleTime += matchTime;
	}

	/// <summary>
	/// Competitive is checked first, so any competitive mode maps to Versus; a non-competitive mode
	/// outside Coop, TrialsSingle and Challenges calls Debug.Break and returns None.
	/// </summary>
	private static GameStyle GetCurrentStyle()
	{
		if(GameMode.current.isCompetitive)
		{
			return GameStyle.Versus;
		}
		else if(Game.Get().GetMode() == Game.Mode.Coop)
		{
			return GameStyle.Waves;
		}
		else if(Game.Get().GetMode() == Game.Mode.TrialsSingle)
		{
			return GameStyle.Trials;
		}
		else if(Game.Get().GetMode() == Game.Mode.Challenges)
		{
			return GameStyle.Challenges;
		}

		Debug.Break();
		return GameStyle.None;
	}

	/// <summary>
	/// Closes the style session when the style differs or exit is true; it is reported only if the
	/// previous style was not None and more than 10 s of match time were gathered. E.g. 8 s of
	/// Waves then a switch sends nothing, but the timer still resets.
	/// </summary>
	private static void CheckStyleChange(bool exit)
	{
		GameStyle newGameStyle = GetCurrentStyle();
		if(newGameStyle != m_gameStyle || exit)
		{
			if(sendStats)
			{
				if(m_gameStyle != GameStyle.None && m_gameStyleTime > 10f)
				{
					float totalTime = (float)(System.DateTime.Now - m_lastGameStyleStart).TotalSeconds;
					Dictionary<string, object> infoDictionary = new Dictionary<string, object>(4);
					infoDictionary.Add("total time", totalTime);
					infoDictionary.Add("game time", m_gameStyleTime);
					UnityAnalyticsIntegration.CustomEvent("Game Style Sesion: " + m_gameStyle, infoDictionary);
				}
			}

			m_lastGameStyleStart = System.DateTime.Now;
			m_gameStyle = newGameStyle;
			m_gameStyleTime = 0f;
		}
	}

	/// <summary>
	/// Returns null when the file is missing or opening it throws IOException; the XML branch
	/// deserializes into StatsData, and the stream is closed after the switch.
	/// </summary>
	public static StatsData LoadStats(string fileName, SerializationFormat serializationFormat)
	{	
		FileStream fileStream = null;

		if (File.Exists(fileName))
		{
			try {fileStream = File.Open(fileName, FileMode.Open);}
			catch(IOException e) 
			{
				Debug.Log(""+e);
				return null; 
			}
		}
		if (fileStream == null)
		{
			return null;
		}

		StatsData statsData = null;
		
		switch (serializationFormat)
		{
			case SerializationFormat.XML:
				{
					System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(StatsData));
					statsData = serializer.Deserialize(fileStream) as StatsData;
				}
				break;

			case SerializationFormat.ProtocolBuffers:
				break;
		}
		fileStream.Close();

		return statsData;
	}

    private static string GetIP()
    {
		string ip = string.Empty;
		ip = Dns.GetHostName();
		IPHostEntry ipEntry = Dns.GetHostEntry(ip);
		IPAddress[] address = ipEntry.AddressList;
		
		return address[address.Length - 1].ToString();
	}
	
	/// <summary>
	/// Serializes the data with md5HashCode cleared, hashes those XML bytes, stores the hash in the
	/// data, serializes again and writes that second XML over TCP. Any exception is only logged;
	/// the finally block closes the stream and client.
	/// </summary>
	public static void SendTCP(string ipAdress, Int32 port)
	{
		TcpClient client = null;
		NetworkStream stream = null;
		try
		{
			MemoryStream mStream = new MemoryStream();
			
			// Cleared so the hash covers the XML without any hash value left from a previous send;
			// after the call the new hash stays in m_statsData.
			m_statsData.md5HashCode = null;
			new System.Xml.Serialization.XmlSerializer(typeof(StatsData)).Serialize(mStream, m_statsData);
			
			mStream.Position = 0;
			
			MD5 md5 = new MD5CryptoServiceProvider();
			
			// getting a MD5 hash
			mStream.Position = 0;
			m_statsData.md5HashCode = md5.ComputeHash(mStream.ToArray());

			MemoryStream memoryStream = new MemoryStream();
			new System.Xml.Serialization.XmlSerializer(typeof(StatsData)).Serialize(memoryStream, m_statsData);
			
			// data to be sent by TCP/IP
			byte[] data = memoryStream.ToArray();
			
			// Sending data by TCP/IP protocol
			client = new TcpClient();
			// One-second timeouts, in milliseconds.
			client.SendTimeout = 1000;
			client.ReceiveTimeout = 1000;
			client.Connect(ipAdress, port);

			stream = client.GetStream();

			//Sending file contents:
			stream.Write(data, 0, data.Length);
			
			//Closing connection and IP/TCP stream:
			client.Close();
		}
		catch(Exception e) 
		{
			Debug.Log("Error sending game stats " + e.Message);
		}
		finally
		{
			if(stream != null)
				stream.Close();

			if(client != null)
				client.Close();
		}
	
	}
}
