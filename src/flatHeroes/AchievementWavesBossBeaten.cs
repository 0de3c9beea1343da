/*
 * Reuses the level-complete achievement with level index -1, so it unlocks when the given world's
 * final wave level is completed.
 */
using lemon;

namespace flatHeroes
{
	public class AchievementWavesBossBeaten : AchievementWavesLevelComplete
	{
		public AchievementWavesBossBeaten(AchievementManager manager, int worldIndex,
		                                  lemon.Achievement.Value value, string name, string details) :
		base(manager, worldIndex, -1, value, name, details)
		{
		}
	}
}
