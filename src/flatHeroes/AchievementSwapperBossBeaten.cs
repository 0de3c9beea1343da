/*
 * Unlocks this achievement, with the caller's value and a fixed title and text, when
 * SwapperBoss.onBeaten fires.
 */
using System;
using lemon;

namespace flatHeroes 
{
	public class AchievementSwapperBossBeaten : Achievement
	{
		public AchievementSwapperBossBeaten(AchievementManager manager, lemon.Achievement.Value value) : 
		base(manager, value, "Hit that Ball", "Defeat world three boss")
		{
			SwapperBoss.onBeaten.Subscribe(Unlock);
		}
	}
}
