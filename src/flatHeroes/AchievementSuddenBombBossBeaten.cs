/*
 * Builds an achievement with the caller's value and a fixed title and text, tied to
 * SuddenBombBoss.onBeaten.
 */
using System;
using lemon;

namespace flatHeroes
{
	public class AchievementSuddenBombBossBeaten : Achievement
	{
		public AchievementSuddenBombBossBeaten(AchievementManager manager, lemon.Achievement.Value value) : 
		base(manager, value, "Pim Pam Pum", "Defeat world eight boss")
		{
			// Unlocks on the first SuddenBombBoss beaten event.
			SuddenBombBoss.onBeaten.Subscribe(Unlock);
		}
	}
}
