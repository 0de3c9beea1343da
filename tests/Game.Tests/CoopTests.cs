/*
 * Drives the campaign, trials and survival modes through GameRun and checks their results. Each
 * test boots a scene and then seeds Random. It feeds commands to numbered pads and waits on words
 * the screen shows, and it checks save data, static game state, the log, and the leaderboards
 * server or post list. StrikeTargets steers player 0 one frame at a time until the trial reaches
 * Results. The frame counts passed to "wait" and WaitFor limit how long a step may take before an
 * assertion fails. Most tests end by checking that no exception line was logged.
 */
using System.Globalization;
using System.Linq;
using flatHeroes;
using UnityEngine;
using Xunit;

public class CoopTests
{
	[Fact]
	public void ClearingAWavesLevelSavesItAndUnlocksTheNextOnes()
	{
		// Seed has to follow Boot. It steps frames until Game exists, because Game reseeds Random
		// from the clock when it wakes, and only then fixes the seed.
		GameRun.Boot("GameWaves");
		GameRun.Seed(0);
		TestSettings.Get().godMode = true;
		Assert.True(GameRun.WaitFor("Game: state InGame, mode Coop", 300));
		// Before the first level is cleared, world 0 has one unlocked level. Once "missiles" is
		// completed, two more open, which gives 3.
		Assert.Equal(1, Game.coopWaves.GetUnlockedLevelsInWorld(0));
		Assert.True(GameRun.WaitFor("Next", 4000));
		Assert.Equal(SaveGameManager.WavesLevelsState.CompletedSquare, SaveGameManager.Get().GetWavesLevelState("missiles"));
		Assert.Equal(3, Game.coopWaves.GetUnlockedLevelsInWorld(0));
		// Do returns the screen lines after the 30 frames have run, and the results screen must
		// offer Retry by then.
		Assert.Contains("Retry", GameRun.Do("wait 30"));
	}

	[Fact]
	public void StrikingEveryTrialTargetShowsTheTimeAndNextPlaysTheNextTrial()
	{
		GameRun.Boot("GameTrials");
		GameRun.Seed(0);
		// After 460 frames, the first trial has spawned its two targets.
		GameRun.Do("wait 460");
		Assert.Equal(2, EnemyManager.main.GetActiveEnemies().Count);
		Assert.True(StrikeTargets(900));
		Assert.True(GameRun.WaitFor("Next", 300));
		// The time is formatted with one decimal and the invariant culture, so a score of 12.34
		// becomes "12.3" whatever the machine's decimal separator is.
		string time = Game.trialsSingle.GetPlayerIndividualScore(null).ToString("0.0", CultureInfo.InvariantCulture);
		Assert.Contains(time, GameRun.Do("wait 1"));
		Assert.Equal(3, TrialsSingle.unlockedLevels);
		// Next is a hold of 40 frames followed by a release. After 200 more frames, the scheduler
		// is at index 2 with that trial's three targets.
		GameRun.Do("wait 30", "0 Next hold", "wait 40", "0 Next release", "wait 200");
		Assert.Equal(Game.State.InGame, Game.Get().GetState());
		Assert.Equal(2, Game.trialsSingle.levelScheduler.levelIndex);
		Assert.Equal(3, EnemyManager.main.GetActiveEnemies().Count);
		Assert.Empty(GameRun.Exceptions());
	}

	[Fact]
	public void ASurvivalRunFromTheMenuEndsInTheScoreBeatenPopUpWithTheLeaderboardsAndRetry()
	{
		// The board is cleared so that this run's score is its only entry, which is why the screen
		// should later show "#1. Player".
		LeaderboardsServer.Start();
		LeaderboardsServer.Clear();
		GameRun.Boot("Menu");
		GameRun.Seed(0);
		// Holding right for 3 frames moves the menu one step. The 60-frame wait lets it settle
		// before the next Select.
		GameRun.Do("wait 700", "4 MoveHorizontal 1", "wait 3", "4 MoveHorizontal 0", "wait 60");
		Assert.Contains("mix", GameRun.Do("4 Select", "wait 120"));
		GameRun.Do("4 Select", "wait 120", "4 PlayerJoin");
		Assert.True(GameRun.WaitFor("Ready", 300));
		GameRun.Do("4 StartGame");
		Assert.True(GameRun.WaitFor("Game: state InGame, mode Challenges", 600));
		GameRun.Do("wait 150");
		// Four rounds of double jumps, first to the right and then to the left, take 120 frames
		// each.
		for (int i = 0; i < 4; i++)
			GameRun.Do("4 MoveHorizontal 1", "4 Jump", "wait 30", "4 Jump", "wait 30", "4 MoveHorizontal -1", "4 Jump", "wait 30", "4 Jump", "wait 30");
		GameRun.Do("4 MoveHorizontal 0");
		// On a fresh save there is no earlier record, so the first finished run shows the new high
		// score.
		Assert.True(GameRun.WaitFor("New high score!", 3000));
		float best = Game.challengeMode.highScoreTimer;
		Assert.True(best > 0);
		// The uploaded entry must match highScoreTimer to within 0.01, which allows for float
		// rounding on the way to the server.
		Assert.Contains(LeaderboardsServer.Scores("easyScores"), e => e.name == "Player" && System.Math.Abs(e.score - best) < 0.01f);
		Assert.True(GameRun.WaitFor("#1. Player", 400));
		// The lines are joined with "|", so this is a substring check over the whole screen, not a
		// match on one exact line.
		Assert.Contains("Not enough for the leaderboard yet", string.Join("|", GameRun.Do("wait 1")));
		GameRun.Do("4 ShowLeaderboards hold", "wait 30", "4 ShowLeaderboards release");
		Assert.True(GameRun.WaitFor("1. Player", 200));
		Assert.Contains("Worldwide rank", GameRun.Do("wait 1"));
		// Pressing ShowLeaderboards again closes the board. Retry is then held for 50 frames.
		GameRun.Do("4 ShowLeaderboards hold", "wait 30", "4 ShowLeaderboards release", "wait 100", "4 Retry hold", "wait 50", "4 Retry release");
		Assert.True(GameRun.WaitFor("Game: state InGame, mode Challenges", 300));
		Assert.Empty(GameRun.Exceptions());
		// A shorter run on the same save does not beat the saved record.
		GameRun.Boot(null, keepSaves: true);
		GameRun.Seed(0);
		GameRun.Do("wait 700", "4 Select", "wait 200", "4 MoveHorizontal 1", "wait 3", "4 MoveHorizontal 0", "wait 60", "4 Select", "wait 120", "4 Select", "wait 120", "4 PlayerJoin");
		Assert.True(GameRun.WaitFor("Ready", 300));
		GameRun.Do("4 StartGame");
		Assert.True(GameRun.WaitFor("Game: state Results, mode Challenges", 3000));
		// The second run's time must fall short of the saved best. No "New high score!" may appear
		// within 300 frames, and the saved challenge score must still equal best.
		Assert.True(Game.challengeMode.currentLevelTime < best);
		Assert.False(GameRun.WaitFor("New high score!", 300));
		Assert.True(System.Math.Abs(SaveGameManager.Get().GetChallengeScore("challenges/easyChallenge") - best) < 0.01f);
		Assert.Empty(GameRun.Exceptions());
		LeaderboardsServer.Stop();
	}

	[Fact]
	public void PausingAWavesLevelResumesRetriesAndGoesBackToTheMenu()
	{
		GameRun.Boot("GameWaves");
		GameRun.Seed(0);
		// Pause is sent after 420 frames, and the pause screen then lists Menu.
		GameRun.Do("wait 420", "0 Pause", "wait 60");
		Assert.True(PauseManager.Get().isPaused);
		Assert.Contains("Menu", GameRun.Do("wait 1"));
		GameRun.Do("0 Pause", "wait 60");
		Assert.False(PauseManager.Get().isPaused);
		// Retrying from the pause screen unpauses the game and restarts it in InGame.
		GameRun.Do("0 Pause", "wait 60", "0 Retry hold", "wait 60", "0 Retry release", "wait 60");
		Assert.False(PauseManager.Get().isPaused);
		Assert.Equal(Game.State.InGame, Game.Get().GetState());
		// Holding Previous for 80 frames from the pause screen returns to the menu, which shows
		// "World 1".
		GameRun.Do("wait 200", "0 Pause", "wait 60", "0 Previous hold", "wait 80", "0 Previous release");
		Assert.True(GameRun.WaitFor("World 1", 200));
		Assert.Equal(Game.State.Menu, Game.Get().GetState());
		Assert.Empty(GameRun.Exceptions());
	}

	[Fact]
	public void DyingInAWavesLevelRunsTheFailScreenThatSlowsTimeAndRetriesTheSameLevel()
	{
		GameRun.Boot("GameWaves");
		GameRun.Seed(0);
		// godMode is not set here, so the player dies within 900 frames and Results is shown.
		Assert.True(GameRun.WaitFor("Game: state Results, mode Coop", 900));
		GameRun.Do("wait 10");
		// Ten frames later, time is slowed below half speed, the fail screen has counted one
		// retry, and Game already reports InGame.
		Assert.True(Time.timeScale < 0.5f);
		Assert.Equal(1, CoopFailScreen.Get().numRetries);
		Assert.Equal(Game.State.InGame, Game.Get().GetState());
		GameRun.Do("wait 200");
		// After 200 more frames, time runs at normal speed again and the same level index 1 is
		// playing with enemies.
		Assert.Equal(1f, Time.timeScale);
		Assert.Equal(1, Game.coopWaves.levelScheduler.levelIndex);
		Assert.NotEmpty(EnemyManager.main.GetActiveEnemies());
		Assert.Empty(GameRun.Exceptions());
	}

	[Fact]
	public void WorldOnePlaysToTheDasherBossAndBeatingItEarnsTheAchievementsUnlocksThePaletteAndRunnerAndCompletesTheWorld()
	{
		GameRun.Boot("GameWaves");
		GameRun.Seed(0);
		TestSettings.Get().godMode = true;
		bool beaten = false;
		// The listener only records that the boss was beaten, so the flag can be checked after the
		// screens have moved on.
		DasherBoss.onBeaten.Subscribe(e => beaten = true);
		Assert.True(GameRun.WaitFor("Next", 4000));
		GameRun.Do("wait 30", "0 Next hold", "wait 40", "0 Next release");
		Assert.True(GameRun.WaitFor("Boss fight", 4000));
		GameRun.Do("wait 60", "0 Next hold", "wait 80", "0 Next release");
		Assert.True(GameRun.WaitFor("new mode unlocked", 3000));
		Assert.True(GameRun.WaitFor("yumi", 600));
		Assert.True(beaten);
		Assert.Equal(SaveGameManager.WavesLevelsState.CompletedSquare, SaveGameManager.Get().GetWavesLevelState("dasherBoss"));
		Assert.Contains("Achievement Unlocked: Dash Crash", GameRun.log);
		Assert.Contains("Achievement Unlocked: World 1 Complete", GameRun.log);
		Assert.Equal(UnlockableManager.UnlockStatus.Unlocked, UnlockableManager.Get().GetUnlockStatus(UnlockableManager.UnlockItem.PaletteYumi));
		// The runner mode unlock is read straight from saveGame.dat in this run's save folder.
		Assert.Contains("Unlocks_GameModeRunner=1", System.IO.File.ReadAllText(System.IO.Path.Combine(GameRun.saveDir, "saveGame.dat")));
		Assert.True(GameRun.WaitFor("World 1 complete", 300));
		Assert.True(GameRun.WaitFor("Continue", 300));
		Assert.Empty(GameRun.Exceptions());
	}

	/// <summary>Player 0's pad aims at the nearest target, jumps, dashes three times and attacks, until the trial ends.</summary>
	static bool StrikeTargets(int frames)
	{
		PlayerStats player = PlayerManager.main.allPlayers[0];
		for (int f = 0; f < frames; f++)
		{
			if (Game.Get().GetState() == Game.State.Results) return true;
			// Targets are sorted by squared distance to player 0. With no enemies, FirstOrDefault
			// yields Vector3.zero, so the pad aims at the origin.
			Vector3 target = EnemyManager.main.GetActiveEnemies().Select(e => e.transform.position).OrderBy(p => (p - player.transform.position).sqrMagnitude).FirstOrDefault();
			// The normalized direction becomes the stick's horizontal and vertical axes, each
			// between -1 and 1.
			Vector3 d = (target - player.transform.position).normalized;
			GameRun.Do("0 MoveHorizontal " + d.x.ToString(CultureInfo.InvariantCulture), "0 MoveVertical " + d.y.ToString(CultureInfo.InvariantCulture));
			// Within every 60-frame cycle, Jump is sent on frames 0, 4, 10 and 16 and Attack on
			// frame 19.
			if (f % 60 == 0 || f % 60 == 4 || f % 60 == 10 || f % 60 == 16) GameRun.Do("0 Jump");
			if (f % 60 == 19) GameRun.Do("0 Attack");
			// Each pass of the loop advances exactly one frame, so frames counts game frames.
			GameRun.Do("wait 1");
		}
		// The trial never reached Results within the given number of frames.
		return false;
	}

	[Fact]
	public void ASurvivalRunPast25SecondsOffersThePostWithTheScoreAndTheGif()
	{
		GameRun.Boot("Menu");
		GameRun.Seed(0);
		GameRun.Do("wait 700", "4 MoveHorizontal 1", "wait 3", "4 MoveHorizontal 0", "wait 60", "4 Select", "wait 120", "4 Select", "wait 120", "4 PlayerJoin");
		Assert.True(GameRun.WaitFor("Ready", 300));
		// godMode is set only after the player has joined, before the run starts.
		TestSettings.Get().godMode = true;
		GameRun.Do("4 StartGame", "wait 1900");
		// After 1900 frames, every player's shield is hidden and its mode is set to the challenge
		// mode's shieldMode.
		foreach (PlayerStats p in PlayerManager.main.allPlayers) { p.c_shield.Hide(); p.c_shield.mode = Game.challengeMode.shieldMode; }
		Assert.True(GameRun.WaitFor("Tweet", 3000));
		GameRun.Do("wait 200");
		Assert.NotNull(AwesomenessTracker.Get().lastEncodedGif);
		// Holding Select for 60 frames on the post offer brings up a PIN prompt, and "type" enters
		// the PIN.
		Assert.Contains("PIN:", string.Join("|", GameRun.Do("4 Select hold", "wait 60", "4 Select release", "wait 60")));
		GameRun.Do("type 1234567", "wait 300");
		// The score is formatted the way leaderboard entries format it, with the challenge mode's
		// current score format. A post must contain that text and carry media.
		string score = OnlineLeaderboards.LeaderboardEntry.GetFormattedScore(Game.challengeMode.highScoreTimer, Game.challengeMode.GetCurrentScoreFormat());
		Assert.Contains(SocialIntegration.Twitter.API.posts, p => p.text.Contains(score) && p.media != null);
	}
}
