/*
 * Drives the versus modes. It covers the menu path into a battle with a joined player and an AI, a
 * battle played to its kill goal with retries, and rounds of runner, zones and catch. Fight aims
 * player a at player b with typed commands and waits one frame each time. Steer sets the input
 * axes and presses directly, then steps the engine, so it does not read the screen every frame.
 * Both return true once the state is Results and false when their frames run out.
 */
using System.Collections.Generic;
using lemon;
using UnityEngine;
using flatHeroes;
using Xunit;

public class VersusTests
{
	[Fact]
	public void MenuVersusBattleWithAJoinedPlayerAndAnAIStartsTheMatch()
	{
		GameRun.Boot("Menu");
		GameRun.Seed(0);
		Assert.True(GameRun.WaitFor("Versus", 500));
		GameRun.Do("wait 150");
		// Two single steps to the right, each a 3-frame push followed by a 60-frame settle.
		GameRun.Do("4 MoveHorizontal 1", "wait 3", "4 MoveHorizontal 0", "wait 60", "4 MoveHorizontal 1", "wait 3", "4 MoveHorizontal 0", "wait 60");
		Assert.Contains("Battle", GameRun.Do("4 Select", "wait 120"));
		Assert.Contains("Medium", GameRun.Do("4 Select", "wait 120"));
		GameRun.Do("4 Select", "wait 200", "4 PlayerJoin");
		Assert.True(GameRun.WaitFor("Add AI", 300));
		GameRun.Do("4 AddAI");
		// WaitForLine matches an exact line "AI". WaitFor would also match any line that merely
		// contains it.
		Assert.True(WaitForLine("AI", 300));
		GameRun.Do("1 PlayerJoin", "wait 60");
		// After player 1 joins, pad 1's light intensity is 0.2, compared to three places.
		Assert.Equal(0.2f, GamePad.GetLightIntensity(1), 3);
		Assert.True(GameRun.WaitFor("Ready", 300));
		GameRun.Do("wait 60", "4 StartGame");
		Assert.True(GameRun.WaitFor("Game: state InGame, mode DeathMatch", 600));
		// Slot 1 of the active players is the AI that was added.
		Assert.Equal(MenuInput.ControllerType.AIBrain, PlayerManager.main.activePlayers[1].c_playerController.type);
		Assert.Empty(GameRun.Exceptions());
	}

	[Fact]
	public void BattleEndsAtTheKillGoalShowsTheScoresAndRetryPlaysTheNextArena()
	{
		GameRun.Boot("GameBattle");
		GameRun.Seed(0);
		GameRun.Do("wait 400");
		Assert.True(Fight(0, 1, 3000));
		// The winner's total kills equal the killGoal in TestSettings.
		Assert.Equal(TestSettings.Get().killGoal, PlayerManager.main.allPlayers[0].GetTotalKills());
		Assert.True(GameRun.WaitFor("Restart", 900));
		List<string> scores = GameRun.Do("wait 1");
		Assert.Contains("Match scores", scores);
		// The scores screen must contain a line that is exactly "4".
		Assert.Contains("4", scores);
		GameRun.Do("0 Retry hold", "wait 40", "0 Retry release");
		Assert.True(GameRun.WaitFor("Game: state InGame, mode DeathMatch", 300));
		// A retry from the pause menu counts as a restart of the battle.
		GameRun.Do("wait 120", "0 Pause", "wait 60", "0 Retry hold", "wait 60", "0 Retry release", "wait 60");
		// The count is 1 after both the results-screen retry and the pause-menu retry.
		Assert.Equal(1, GameStats.GetCurrentVersusMode().numRestarts);
		Assert.Empty(GameRun.Exceptions());
	}

	[Fact]
	public void RunnerIsWonByHoldingTheRunForTheGoalAndMenuLeavesTheScores()
	{
		GameRun.Boot("GameRunner");
		GameRun.Seed(1);
		GameRun.Do("wait 400");
		PickUp pickUp = Game.Get().GetPickUp();
		// While the pick-up is Active, the target is its mesh position. Otherwise it is the fixed
		// point (-3, -3, 0).
		Assert.True(Steer(0, () => pickUp.status == PickUp.Status.Active ? pickUp.c_twoSidedMeshControl.transform.position : new Vector3(-3f, -3f, 0f), 3600));
		Assert.Equal(0, PlayerManager.main.allPlayers[0].GetTeam());
		Assert.True(((RunnerVersus)GameMode.current).GetTeamOfPlayerScore(PlayerManager.main.allPlayers[0]) <= 0f);
		Assert.True(GameRun.WaitFor("Match scores", 900));
		Assert.True(GameRun.WaitFor("Restart", 600));
		// Holding Menu for 40 frames leaves the scores for the menu, which shows Campaign.
		GameRun.Do("0 Menu hold", "wait 40", "0 Menu release");
		Assert.True(GameRun.WaitFor("Campaign", 600));
		Assert.Empty(GameRun.Exceptions());
	}

	[Fact]
	public void ZonesIsWonByStayingInTheZoneForTheGoalAndShowsTheScores()
	{
		GameRun.Boot("GameZones");
		GameRun.Seed(7);
		GameRun.Do("wait 400");
		ZonesVersus zones = (ZonesVersus)GameMode.current;
		Assert.True(Steer(0, () => zones.zone.transform.position, 4500));
		Assert.True(zones.winningTeam.Contains(PlayerManager.main.allPlayers[0]));
		// The winning player's team score reads 0 when the match ends.
		Assert.Equal(0f, zones.GetTeamOfPlayerScore(PlayerManager.main.allPlayers[0]));
		Assert.True(GameRun.WaitFor("Match scores", 900));
		Assert.Empty(GameRun.Exceptions());
	}

	[Fact]
	public void CatchIsWonByCatchingTheBallForTheGoalAndShowsTheScores()
	{
		GameRun.Boot("GameCatch");
		GameRun.Seed(1);
		GameRun.Do("wait 400");
		PickUp pickUp = Game.Get().GetPickUp();
		// While the ball is not Active, the player heads for (0, -3, 0).
		Assert.True(Steer(0, () => pickUp.status == PickUp.Status.Active ? pickUp.currentPosition : new Vector3(0f, -3f, 0f), 1500));
		Assert.True(((CatchVersus)GameMode.current).winningTeam.Contains(PlayerManager.main.allPlayers[0]));
		Assert.Equal(((CatchVersus)GameMode.current).GetKillGoal(), PlayerManager.main.allPlayers[0].GetTotalKills());
		Assert.True(GameRun.WaitFor("Match scores", 900));
		Assert.Empty(GameRun.Exceptions());
	}

	/// <summary>Player a's pad steers at a moving target: the stick toward it, jumps (dashes and wall jumps in the
	/// air) while it is above or far, attacks when near; until the match has a winner.</summary>
	static bool Steer(int a, System.Func<Vector3> target, int frames)
	{
		for (int f = 0; f < frames; f++)
		{
			if (Game.Get().GetState() == Game.State.Results) return true;
			Vector3 d = target() - PlayerManager.main.allPlayers[a].transform.position;
			Rewired.ReInput.Simulate.SetAxis(a, "MoveHorizontal", d.normalized.x);
			Rewired.ReInput.Simulate.SetAxis(a, "MoveVertical", d.normalized.y);
			// Jump is sent every sixth frame while the target is more than 0.3 above the player or
			// more than 1.5 away.
			if ((d.y > 0.3f || d.magnitude > 1.5f) && f % 6 == 0) Rewired.ReInput.Simulate.Press(a, "Jump");
			// Attack is sent on frames 3, 13, 23 and so on, but only when the target is within 2
			// units.
			if (f % 10 == 3 && d.magnitude < 2f) Rewired.ReInput.Simulate.Press(a, "Attack");
			Engine.Step();
		}
		return false;
	}

	static bool WaitForLine(string line, int frames)
	{
		for (int f = 0; f < frames; f++)
			if (GameRun.Do("wait 1").Contains(line)) return true;
		return false;
	}

	/// <summary>Player a's pad aims at player b, jumps, dashes and attacks until the match has a winner.</summary>
	static bool Fight(int a, int b, int frames)
	{
		for (int f = 0; f < frames; f++)
		{
			if (Game.Get().GetState() == Game.State.Results) return true;
			Vector3 d = (PlayerManager.main.allPlayers[b].transform.position - PlayerManager.main.allPlayers[a].transform.position).normalized;
			GameRun.Do(a + " MoveHorizontal " + d.x.ToString(System.Globalization.CultureInfo.InvariantCulture), a + " MoveVertical " + d.y.ToString(System.Globalization.CultureInfo.InvariantCulture));
			// Within each 40-frame cycle, Jump is sent on frames 0 and 10 and Attack on frame 14.
			if (f % 40 == 0 || f % 40 == 10) GameRun.Do(a + " Jump");
			if (f % 40 == 14) GameRun.Do(a + " Attack");
			GameRun.Do("wait 1");
		}
		return false;
	}
}
