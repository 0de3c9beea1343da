/*
 * Unlocks an achievement when a level of its world completes and Game.coopWaves reports that whole
 * world as completed; once unlocked, the handler skips the check.
 */
using lemon;

namespace flatHeroes
{
	public class AchievementWavesWorldComplete : Achievement
	{
		public int worldIndex;
		
		public AchievementWavesWorldComplete(AchievementManager manager, int worldIndex, lemon.Achievement.Value value, string name, string details) : 
		base(manager, value, name, details)
		{
			this.worldIndex = worldIndex;
			Game.coopWaves.onLevelComplete.Subscribe(OnLevelComplete);
		}
		
		void OnLevelComplete(Event caller)
		{
			CoopWaves.LevelData levelData = (CoopWaves.LevelData)(caller.data);
			// The event's world must match first, so completions in other worlds never unlock this
			// one.
			if (!unlocked && worldIndex == levelData.worldIndex && Game.coopWaves.IsWorldCompleted(worldIndex))
			{
				Unlock();
			}
		}
	}
}
