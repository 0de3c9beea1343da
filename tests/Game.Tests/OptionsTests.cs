/*
 * Checks that choices made on the options screen take effect and are still there after another
 * boot. OpenOptions waits for the title, selects with pad 4 and opens the options menu. Push
 * nudges an axis for two frames and then centres it. A second Boot with keepSaves reads the same
 * save folder. The last test writes a save file by hand before booting into a waves level, then
 * checks which modes are unlocked.
 */
using System.IO;
using flatHeroes;
using Xunit;

public class OptionsTests
{
	/// <summary>
	/// The expected text goes through the same ArabicFixer.Fix, so it is in the joined form the
	/// screen shows.
	/// </summary>
	static readonly string ms_arabicOptions = ArabicSupport.ArabicFixer.Fix("الخيارات");

	static void OpenOptions()
	{
		Assert.True(GameRun.WaitFor("[title]", 1200));
		GameRun.Do("wait 480", "4 Select");
		// The || short-circuits: Versus is only waited for if Exit did not appear within 600
		// frames.
		Assert.True(GameRun.WaitFor("Exit", 600) || GameRun.WaitFor("Versus", 600));
		GameRun.Do("wait 200", "4 OptionsMenu", "wait 30");
	}

	static void Push(string axis, int value)
	{
		// The axis is held for 2 frames and then released for 2, so the menu moves by one entry.
		GameRun.Do("4 " + axis + " " + value, "wait 2", "4 " + axis + " 0", "wait 2");
	}

	[Fact]
	public void AChangedOptionTakesEffectIsSavedAndShownOnTheNextBoot()
	{
		GameRun.Boot();
		OpenOptions();
		// One step down and one step left lowers the value to [1]. The music volume is then
		// compared to three decimal places.
		Push("MoveVertical", -1);
		Push("MoveHorizontal", -1);
		Assert.Contains("[1]", GameRun.Do("wait 30"));
		GameRun.Do("4 OptionsMenu", "wait 30");
		Assert.Equal(0.35f / 3, MusicManager.Get().userVolume, 3);

		GameRun.Boot(keepSaves: true);
		OpenOptions();
		Assert.Contains("[1]", GameRun.Do("wait 10"));
		Assert.Equal(1, OptionsMenu.Get().GetMusicVolume());
		Assert.Equal(0.35f / 3, MusicManager.Get().userVolume, 3);
	}

	[Fact]
	public void ChoosingArabicShowsTheTextsJoinedAndKeepsThemOnTheNextBoot()
	{
		GameRun.Boot();
		OpenOptions();
		Push("MoveVertical", 1);
		Push("MoveHorizontal", 1);
		Assert.Contains(ms_arabicOptions, GameRun.Do("wait 60"));
		GameRun.Do("4 OptionsMenu", "wait 30");

		GameRun.Boot(keepSaves: true);
		OpenOptions();
		Assert.Contains(ms_arabicOptions, GameRun.Do());
		Assert.Empty(GameRun.Exceptions());
	}

	[Fact]
	public void AChosenPaletteIsTheOneTheNextBootStartsWith()
	{
		GameRun.Boot();
		OpenOptions();
		GameRun.Do("4 OptionsMenu", "wait 30");
		string before = GameRun.Do().Find(l => l.StartsWith("Palette: "));
		string after = GameRun.Do("4 ChangePaletteRight", "wait 120").Find(l => l.StartsWith("Palette: "));
		Assert.NotEqual(before, after);
		Assert.Empty(GameRun.Exceptions());

		GameRun.Boot(keepSaves: true);
		Assert.True(GameRun.WaitFor("Palette: ", 400));
		Assert.Contains(after, GameRun.Do());
	}

	[Fact]
	public void FiveMinutesOfCompetitivePlayUnlockZonesWithItsMessageAndTheUnlockIsSaved()
	{
		GameRun.Boot();
		// The first Boot creates saveDir. The file written there is what the next Boot, with
		// keepSaves, loads.
		File.WriteAllText(Path.Combine(GameRun.saveDir, "saveGame.dat"), "Option_GameVersion=1\nUnlocks_timeInCompetitiveModes=301000\n");
		GameRun.Boot("GameWaves", keepSaves: true);
		GameRun.Seed(0);
		Assert.True(GameRun.WaitFor("new mode unlocked", 4000));
		Assert.True(GameRun.WaitFor("zones", 200));

		GameRun.Boot(keepSaves: true);
		GameRun.Do("wait 500");
		// After a plain reboot, Zones must stay unlocked and Runner must stay locked.
		Assert.True(UnlockableManager.Get().IsModeUnlocked(Game.Mode.Zones));
		Assert.False(UnlockableManager.Get().IsModeUnlocked(Game.Mode.Runner));
	}
}
