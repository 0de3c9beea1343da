/*
 * Covers stats, store, leaderboard, achievement and replay behaviour. These are the StatsTest
 * scene receiving a session over TCP, that scene with its server switched off, a store price
 * request, the leaderboard helper, a world-completion achievement, and replay recording and
 * playback. Tests that write files move the current directory to saveDir, so relative folders land
 * in the temporary save folder. The next Boot sets the directory back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using flatHeroes;
using lemon;
using Steamworks;
using UnityEngine;
using Xunit;

public class StatsTests
{
	[Fact]
	public void StatsTestScreenKeepsTheSessionThatGameStatsSends()
	{
		GameRun.Boot();
		// The relative "stats" folder read later resolves under saveDir.
		Directory.SetCurrentDirectory(GameRun.saveDir);
		Engine.LoadScene("StatsTest");
		Assert.Contains(GameRun.Do("wait 30"), l => l.StartsWith("Listening on port 29550") && l.Contains("Sessions kept: 0"));

		GameStats.OnMatchStarted(1);
		// One match is started in GameStats, and its data is sent to the screen's server on the
		// local machine, port 29550.
		GameStats.SendTCP("127.0.0.1", 29550);

		// After 5 frames, the screen counts one connection and one kept session.
		Assert.Contains(GameRun.Do("wait 5"), l => l.Contains("Connections: 1 / Sessions kept: 1"));
		Assert.Contains("1", GameRun.Do("key RightArrow", "wait 240"));
		// The first XML file the server wrote under "stats" is loaded back, and it must carry an
		// md5HashCode.
		StatsData kept = GameStats.LoadStats(Directory.GetFiles("stats", "*.xml")[0], GameStats.SerializationFormat.XML);
		Assert.NotNull(kept.md5HashCode);
		// Only exception lines that mention Stats fail this test.
		Assert.Empty(GameRun.Exceptions().FindAll(e => e.Contains("Stats")));
	}

	[Fact]
	public void StatsTestScreenWithoutAServerStopsAtItsLastPage()
	{
		GameRun.Boot();
		Directory.SetCurrentDirectory(GameRun.saveDir);
		Engine.LoadScene("StatsTest");
		// With the StatsServer component disabled, three RightArrow presses walk the pages without
		// any connection.
		UnityEngine.Object.FindObjectOfType<FHStatisticsClient.StatsServer>().enabled = false;
		GameRun.Do("wait 30", "key RightArrow", "wait 30", "key RightArrow", "wait 30", "key RightArrow", "wait 30");
		Assert.Empty(GameRun.Exceptions().FindAll(e => e.Contains("Stats")));
	}

	[Fact]
	public void SteamGameStatsReadThePriceTheStoreAnswers()
	{
		// The leaderboards server is started before Boot so the request has something to answer
		// it.
		LeaderboardsServer.Start();
		GameRun.Boot();
		Engine.LoadScene("game");
		PetitionChecker<RequestSteamGameStats.Stats> stats = new PetitionChecker<RequestSteamGameStats.Stats>(new RequestSteamGameStats.Stats());
		new RequestSteamGameStats(stats).Execute();
		// Engine steps run while the request is Processing, up to 60 frames.
		for (int i = 0; i < 60 && stats.state == PetitionChecker<RequestSteamGameStats.Stats>.State.Processing; i++) Engine.Step();

		Assert.Equal(PetitionChecker<RequestSteamGameStats.Stats>.State.Succeeded, stats.state);
		Assert.Equal(1499, stats.result.data.price_overview.final);
		LeaderboardsServer.Stop();
	}

	[Fact]
	public void SteamLeaderboardKeepsTheBestScoreAndRanksTheUser()
	{
		GameRun.Boot();
		Engine.LoadScene("game");
		Assert.True(SteamManager.Initialized);
		SteamLeaderboardsHelper helper = new SteamLeaderboardsHelper();

		// An upload before any leaderboard has been found fails at once.
		Assert.Equal(PetitionChecker<bool>.State.Failed, helper.UploadScore(10).state);
		// One Engine.Step follows each request before its state is read.
		Engine.Step();
		PetitionChecker<bool> found = helper.FindOrCreateLeaderboardIfNeeded("waves", ELeaderboardSortMethod.k_ELeaderboardSortMethodDescending, ELeaderboardDisplayType.k_ELeaderboardDisplayTypeNumeric);
		Engine.Step();
		Assert.Equal(PetitionChecker<bool>.State.Succeeded, found.state);
		// The board sorts descending, so after uploads of 30 and then 20 it keeps 30. The lower
		// upload still reports Succeeded.
		helper.UploadScore(30);
		Engine.Step();
		PetitionChecker<bool> worse = helper.UploadScore(20);
		Engine.Step();
		Assert.Equal(PetitionChecker<bool>.State.Succeeded, worse.state);
		PetitionChecker<List<LeaderboardEntry_t>> scores = helper.DownloadScores(ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal, 1, 10);
		Engine.Step();

		Assert.Equal(PetitionChecker<List<LeaderboardEntry_t>>.State.Succeeded, scores.state);
		// The user is the board's only entry, at global rank 1 with score 30.
		LeaderboardEntry_t entry = Assert.Single(scores.result);
		Assert.Equal(30, entry.m_nScore);
		Assert.Equal(1, entry.m_nGlobalRank);
		Assert.Equal(SteamUser.GetSteamID().m_SteamID, entry.m_steamIDUser.m_SteamID);

		// A failed lookup of "missing" also makes the next upload fail.
		PetitionChecker<bool> missing = helper.FindLeaderboardIfNeeded("missing");
		Engine.Step();
		Assert.Equal(PetitionChecker<bool>.State.Failed, missing.state);
		Assert.Equal(PetitionChecker<bool>.State.Failed, helper.UploadScore(40).state);
	}

	[Fact]
	public void CompletingEveryLevelOfAWorldUnlocksItsAchievementAndShowsTheMessage()
	{
		GameRun.Boot("GameWaves");
		GameRun.Seed(0);
		Assert.True(GameRun.WaitFor("Game: state InGame, mode Coop", 400));
		Environment.SetEnvironmentVariable("RECORD_REPLAYS", null);
		// Every level of world 0 except index 0 is marked complete, from the last one down.
		for (int i = Game.coopWaves.GetNumLevelsInWorld(0) - 1; i >= 1; i--) Game.coopWaves.SetLevelComplete(0, i);

		Assert.True(GameRun.WaitFor("World 1 Complete", 120));
		// Assert.Single requires the achievement line to be logged exactly once.
		Assert.Single(GameRun.log, l => l == "Achievement Unlocked: World 1 Complete");
		Assert.Empty(GameRun.Exceptions());
	}

	[Fact]
	public void ARecordedMatchIsSavedThenLoadedAndPlayedBack()
	{
		// RECORD_REPLAYS has to be set before Boot for the match to record. It is cleared once the
		// game is running, because the variable belongs to the whole process.
		Environment.SetEnvironmentVariable("RECORD_REPLAYS", "1");
		GameRun.Boot("GameWaves");
		GameRun.Seed(0);
		Directory.SetCurrentDirectory(GameRun.saveDir);
		// The path is relative, so the replays folder is created under saveDir.
		string replays = Directory.CreateDirectory("Assets/Resources/NotGameStuff/Replays").FullName;
		Assert.True(GameRun.WaitFor("Game: state InGame, mode Coop", 400));
		Environment.SetEnvironmentVariable("RECORD_REPLAYS", null);
		GameRun.Do("wait 240");
		Assert.Equal(ReplayManager.State.Recording, ReplayManager.main.state);
		// Stopping the game mode ends the recording, which must leave exactly one replay file.
		GameMode.current.Stop();
		GameRun.Do("wait 1");

		string saved = Assert.Single(Directory.GetFiles(replays));
		ReplayManager.main.UsePreloadData(ReplayManager.main.PreloadData(Path.GetFileName(saved)));
		// The loaded replay must last between 3.9 and 4.1 seconds.
		Assert.InRange(ReplayManager.main.replayDataSet.replayDuration, 3.9f, 4.1f);
		ReplayManager.main.ReplayFromSave();
		Assert.Equal(ReplayManager.State.Replaying, ReplayManager.main.state);
		// Playback runs for up to 300 frames, until the state leaves Replaying.
		for (int i = 0; i < 300 && ReplayManager.main.state == ReplayManager.State.Replaying; i++) Engine.Step();
		Assert.Contains("ReplayManager: finished replaying", GameRun.log);
		Assert.Empty(GameRun.Exceptions());
	}

	[Fact]
	public void ARecordedMatchWhereThePlayerDiesPlaysInTheReplaysCarrouselOfTheFriendsTrailer()
	{
		Environment.SetEnvironmentVariable("RECORD_REPLAYS", "1");
		GameRun.Boot("GameWaves");
		GameRun.Seed(0);
		Directory.SetCurrentDirectory(GameRun.saveDir);
		string replays = Directory.CreateDirectory("Assets/Resources/NotGameStuff/Replays").FullName;
		Assert.True(GameRun.WaitFor("Game: state InGame, mode Coop", 400));
		Environment.SetEnvironmentVariable("RECORD_REPLAYS", null);
		Assert.True(GameRun.WaitFor("Game: state Results, mode Coop", 900));
		string saved = Assert.Single(Directory.GetFiles(replays));

		string shipped = Path.Combine(Engine.dataPath, "Resources", "NotGameStuff", "Replays");
		// Every shipped .txt replay is copied into a "trailer project" tree under saveDir. Any
		// file whose path contains TrailerBWF is replaced by the replay just recorded.
		foreach (string file in Directory.GetFiles(shipped, "*.txt", SearchOption.AllDirectories))
		{
			string to = Path.Combine(GameRun.saveDir, "trailer project", "Assets", "Resources", "NotGameStuff", "Replays", Path.GetRelativePath(shipped, file));
			Directory.CreateDirectory(Path.GetDirectoryName(to));
			File.Copy(file.Contains("TrailerBWF") ? saved : file, to);
		}
		// The second argument is keepSaves, so the copied tree in saveDir stays.
		GameRun.Boot("TrailerBetterWithFriends", true);
		// The loop steps until "Finished Prewarm" is logged, up to 1200 frames.
		for (int i = 0; i < 1200 && !GameRun.log.Contains("Finished Prewarm"); i++) Engine.Step();
		Assert.Contains("Finished Prewarm", GameRun.log);
		Assert.Empty(GameRun.Exceptions());
	}
}
