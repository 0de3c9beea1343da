/*
 * Two party-mode checks. The party screen lists five stages, and in a battle a pick-up grabbed by
 * player 0 applies Freeze to player 1 until the modifier's time runs out. WaitUntilGone polls one
 * frame at a time until a screen line disappears.
 */
using System.Globalization;
using UnityEngine;
using flatHeroes;
using Xunit;

public class PartyTests
{
	[Fact]
	public void PartyScreenShowsTheSessionsFiveStages()
	{
		GameRun.Boot("PartyScreen");
		Assert.True(GameRun.WaitFor("Party stages: 5", 600));
		Assert.Empty(GameRun.Exceptions());
	}

	[Fact]
	public void BattlePickUpGrabbedFreezesTheOtherPlayerUntilTheModifierEnds()
	{
		GameRun.Boot("GameBattle");
		GameRun.Do("wait 500");
		PlayerStats grabber = PlayerManager.main.allPlayers[0], other = PlayerManager.main.allPlayers[1];
		// Random is seeded with 29 before GenerateAppearList, so the modifier list it draws is
		// fixed.
		Random.InitState(29);
		ModifierManager.Get().GenerateAppearList();
		PickUp pickUp = Game.Get().GetPickUp();
		// The pick-up is moved 1 unit right and 0.3 units up from the grabber, and its statusTime
		// is set to 1.
		pickUp.nextPosition = grabber.transform.position + new Vector3(1f, 0.3f, 0f);
		pickUp.statusTime = 1f;
		Assert.True(GameRun.WaitFor("[pick-up]", 200));
		// Player 0 steers toward the pick-up and attacks every 45 frames. The loop stops once a
		// modifier is current, or after 300 frames.
		for (int f = 0; f < 300 && ModifierManager.Get().currentModifier == null; f++)
		{
			Vector3 d = pickUp.currentPosition - grabber.transform.position;
			GameRun.Do("0 MoveHorizontal " + d.normalized.x.ToString(CultureInfo.InvariantCulture), f % 45 == 0 ? "0 Attack" : "", "wait 1");
		}
		Assert.Contains("Modifier: Freeze", GameRun.Do("wait 1"));
		// The freeze shows as gravity switched off on the other player's Rigidbody, while the
		// grabber keeps gravity.
		Assert.False(other.GetComponent<Rigidbody>().useGravity);
		Assert.True(grabber.GetComponent<Rigidbody>().useGravity);
		GameRun.Do("wait 60");
		// After 60 frames, the remaining modifier time must lie between 2.5 and 3.3.
		Assert.InRange(ModifierManager.Get().RemainingModifierTime(), 2.5f, 3.3f);
		Assert.True(WaitUntilGone("Modifier: Freeze", 400));
		Assert.True(other.GetComponent<Rigidbody>().useGravity);
		Assert.Empty(GameRun.Exceptions());
	}

	static bool WaitUntilGone(string line, int frames)
	{
		for (int f = 0; f < frames; f++)
			if (!GameRun.Do("wait 1").Contains(line)) return true;
		return false;
	}
}
