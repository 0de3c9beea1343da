using flatHeroes;
using Xunit;

public class CoopTests
{
	[Fact]
	public void ClearingAWavesLevelSavesItAndUnlocksTheNextOnes()
	{
		GameRun.Boot("GameWaves");
		GameRun.Seed(0);
		Assert.True(GameRun.WaitFor("Game: state InGame, mode Coop", 400));
		Assert.Equal(1, Game.coopWaves.GetUnlockedLevelsInWorld(0));
		Assert.True(GameRun.WaitFor("Next", 4000));
		Assert.Equal(SaveGameManager.WavesLevelsState.CompletedSquare, SaveGameManager.Get().GetWavesLevelState("missiles"));
		Assert.Equal(3, Game.coopWaves.GetUnlockedLevelsInWorld(0));
		Assert.Contains("Retry", GameRun.Do("wait 30"));
	}
}
