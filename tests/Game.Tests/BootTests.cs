/*
 * Boots the game through GameRun and checks, after a number of frames, what the screen and the
 * built objects show: the order of the start screens, the menu that Select opens, a scene's
 * replacement message and a shape one start state builds. Every test ends with no exception in the
 * log.
 */
using System.Collections.Generic;
using Xunit;

public class BootTests
{
	[Fact]
	public void TheStartShowsTheLogoThenTheTitleAndOnSelectTheMainMenu()
	{
		GameRun.Boot();
		List<string> title = GameRun.Do("wait 700");
		int logo = GameRun.output.IndexOf("[logo]");
		// The logo must be found and must come before the title. If the title were missing, the
		// range would be 0 to -2 and the check would fail.
		Assert.InRange(logo, 0, GameRun.output.IndexOf("[title]") - 1);
		Assert.Contains("[title]", title);
		// Before Select, the title screen shows no menu entries.
		Assert.DoesNotContain("Campaign", title);

		List<string> menu = GameRun.Do("4 Select", "wait 200");
		// FindAll keeps the screen's order, so this checks the four entries and their order
		// together.
		Assert.Equal(new[] { "Campaign", "Survival", "Versus", "Options" }, menu.FindAll(l => l == "Campaign" || l == "Survival" || l == "Versus" || l == "Options"));
		Assert.Empty(GameRun.Exceptions());
	}

	[Fact]
	public void TheTestEventsTitleShowsThatTheTeaserHasExpiredInPlaceOfItsStartButton()
	{
		GameRun.Boot();
		UnityEngine.Engine.LoadScene("testEvent");
		Assert.True(GameRun.WaitFor("Sorry, this was a temporary teaser and is no longer playable", 900));
		Assert.DoesNotContain("Campaign", GameRun.Do("4 Select", "wait 200"));
		Assert.Empty(GameRun.Exceptions());
	}

	[Fact]
	public void LogoStageSmashShowsTheLogoUprightOverItsBattle()
	{
		GameRun.Boot("LogoStageSmash");
		GameRun.Do("wait 300");
		Assert.Equal(UnityEngine.Vector3.one, UnityEngine.GameObject.Find("logo level title").transform.localScale);
		Assert.Empty(GameRun.Exceptions());
	}

	[Fact]
	public void TheNoneStateShowsAnArrowWithFourSegmentsACorner()
	{
		GameRun.Boot("None");
		GameRun.Do("wait 300");
		lemon.flat.GenericShape arrow = UnityEngine.GameObject.Find("arrow").GetComponent<lemon.flat.GenericShape>();
		Assert.Equal(6 * (1 + 4), arrow.finalShape.numShapeVertices);
		Assert.Empty(GameRun.Exceptions());
	}
}
