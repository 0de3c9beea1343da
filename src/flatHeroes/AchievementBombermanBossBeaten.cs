/*
 * Unlocks this achievement, with the caller's value and a fixed title and text, when
 * BombermanBoss.onBeaten fires.
 */
using System;
using lemon;

namespace flatHeroes
{
	public class AchievementBombermanBossBeaten : Achievement
	{
		public AchievementBombermanBossBeaten(AchievementManager manager, lemon.Achievement.Value value) : 
		base(manager, value, "The King of Flat", "Defeat world six boss")
		{
			BombermanBoss.onBeaten.Subscribe(Unlock);
		}
	}
}
