/*
 * Unlocks this achievement, with the caller's value and a fixed title and text, when
 * DasherBoss.onBeaten fires.
 */
using System;
using lemon;

namespace flatHeroes
{
	public class AchievementDasherBossBeaten : Achievement
	{
		public AchievementDasherBossBeaten(AchievementManager manager, lemon.Achievement.Value value) : 
		base(manager, value, "Dash Crash", "Defeat world one boss")
		{
			DasherBoss.onBeaten.Subscribe(Unlock);
		}
	}
}
