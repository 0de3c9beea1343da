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
		GameRun.Boot("GameWaves");
		Assert.True(GameRun.WaitFor("Game: state InGame, mode Coop", 400));
		Assert.Equal(1, Game.coopWaves.GetUnlockedLevelsInWorld(0));
		Assert.True(GameRun.WaitFor("Next", 1500));
		Assert.Equal(SaveGameManager.WavesLevelsState.CompletedSquare, SaveGameManager.Get().GetWavesLevelState("missiles"));
		Assert.Equal(3, Game.coopWaves.GetUnlockedLevelsInWorld(0));
		Assert.Contains("Retry", GameRun.Do("wait 30"));
	}

	[Fact]
	public void StrikingEveryTrialTargetShowsTheTimeAndNextPlaysTheNextTrial()
	{
		GameRun.Boot("GameTrials");
		GameRun.Do("wait 460");
		Assert.Equal(2, EnemyManager.main.GetActiveEnemies().Count);
		Assert.True(StrikeTargets(900));
		Assert.True(GameRun.WaitFor("Next", 300));
		string time = Game.trialsSingle.GetPlayerIndividualScore(null).ToString("0.0", CultureInfo.InvariantCulture);
		Assert.Contains(time, GameRun.Do("wait 1"));
		Assert.Equal(3, TrialsSingle.unlockedLevels);
		GameRun.Do("wait 30", "0 Next hold", "wait 40", "0 Next release", "wait 200");
		Assert.Equal(Game.State.InGame, Game.Get().GetState());
		Assert.Equal(2, Game.trialsSingle.levelScheduler.levelIndex);
		Assert.Equal(3, EnemyManager.main.GetActiveEnemies().Count);
		Assert.Empty(GameRun.Exceptions());
	}

	/// <summary>Player 0's pad aims at the nearest target, jumps, dashes three times and attacks, until the trial ends.</summary>
	static bool StrikeTargets(int frames)
	{
		PlayerStats player = PlayerManager.main.allPlayers[0];
		for (int f = 0; f < frames; f++)
		{
			if (Game.Get().GetState() == Game.State.Results) return true;
			Vector3 target = EnemyManager.main.GetActiveEnemies().Select(e => e.transform.position).OrderBy(p => (p - player.transform.position).sqrMagnitude).FirstOrDefault();
			Vector3 d = (target - player.transform.position).normalized;
			GameRun.Do("0 MoveHorizontal " + d.x.ToString(CultureInfo.InvariantCulture), "0 MoveVertical " + d.y.ToString(CultureInfo.InvariantCulture));
			if (f % 60 == 0 || f % 60 == 4 || f % 60 == 10 || f % 60 == 16) GameRun.Do("0 Jump");
			if (f % 60 == 19) GameRun.Do("0 Attack");
			GameRun.Do("wait 1");
		}
		return false;
	}
}
