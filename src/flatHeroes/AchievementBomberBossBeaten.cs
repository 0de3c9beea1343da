using System;
using lemon;

namespace flatHeroes
{
	public class AchievementBomberBossBeaten : Achievement
	{
		public AchievementBomberBossBeaten(AchievementManager manager, lemon.Achievement.Value value) : 
		base(manager, value, "The King of Flat", "Defeat world seven boss")
		{
			// Subscribes to HangingBoss, the same event as the world two class.
			HangingBoss.onBeaten.Subscribe(Unlock);
		}
	}
}
