using System;
using lemon;

namespace flatHeroes
{
	public class AchievementSuddenBombBossBeaten : Achievement
	{
		public AchievementSuddenBombBossBeaten(AchievementManager manager, lemon.Achievement.Value value) : 
		base(manager, value, "Pim Pam Pum", "Defeat world eight boss")
		{
			// Subscribes to HangingBoss, the same event as the world two class.
			HangingBoss.onBeaten.Subscribe(Unlock);
		}
	}
}
