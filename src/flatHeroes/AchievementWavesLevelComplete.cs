using lemon;

namespace flatHeroes
{
	public class AchievementWavesLevelComplete : Achievement
	{
		public int worldIndex;
		public int levelIndex;

		public AchievementWavesLevelComplete(AchievementManager manager, int worldIndex, int levelIndex,
		                                      lemon.Achievement.Value value, string name, string details) : 
		base(manager, value, name, details)
		{
			this.worldIndex = worldIndex;
			this.levelIndex = levelIndex;
			// Subscribes to Game.coopWaves on construction, so that must exist first.
			Game.coopWaves.onLevelComplete.Subscribe(OnLevelComplete);
		}

		void OnLevelComplete(Event caller)
		{
			CoopWaves.LevelData levelData = (CoopWaves.LevelData)(caller.data);
			// Both world and level must match (levelIndex -1 is the world's last level); the unlocked check skips repeat unlocks.
			if (!unlocked && worldIndex == levelData.worldIndex && (levelIndex == levelData.levelIndex ||
				levelIndex == -1 && levelData.levelIndex == Game.coopWaves.GetNumLevelsInWorld(worldIndex) - 1))
			{
				Unlock();
			}
		}
	}
}
