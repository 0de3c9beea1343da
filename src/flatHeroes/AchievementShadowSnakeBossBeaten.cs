/*
 * Subscribes Unlock to FollowerTrailBoss.onBeaten, so this achievement, with the caller's value
 * and fixed text, unlocks when that boss is beaten.
 */
using System;
using lemon;

namespace flatHeroes
{
	public class AchievementShadowSnakeBossBeaten : Achievement
	{
		public AchievementShadowSnakeBossBeaten(AchievementManager manager, lemon.Achievement.Value value) : 
		base(manager, value, "Eat that Apple", "Defeat world five boss")
		{
			FollowerTrailBoss.onBeaten.Subscribe(Unlock);
		}
	}
}
