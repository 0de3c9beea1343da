/*
 * Unlocks this achievement, with the caller's value and a fixed title and text, when
 * HangingBoss.onBeaten fires.
 */
using System;
using lemon;

namespace flatHeroes
{
	public class AchievementHangingBossBeaten : Achievement
	{
		public AchievementHangingBossBeaten(AchievementManager manager, lemon.Achievement.Value value) : 
		base(manager, value, "The King of Flat", "Defeat world two boss")
		{
			HangingBoss.onBeaten.Subscribe(Unlock);
		}
	}
}
