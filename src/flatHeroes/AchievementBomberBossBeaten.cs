using System;
using lemon;

namespace flatHeroes
{
	public class AchievementBomberBossBeaten : Achievement
	{
		public AchievementBomberBossBeaten(AchievementManager manager, lemon.Achievement.Value value) : 
		base(manager, value, "The King of Flat", "Defeat world seven boss")
		{
			// Unlocks on the first BomberBoss beaten event.
			BomberBoss.onBeaten.Subscribe(Unlock);
		}
	}
}
