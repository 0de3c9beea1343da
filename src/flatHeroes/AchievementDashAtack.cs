/*
 * Hands the small value, a fixed title and a description to the base achievement.
 */
namespace flatHeroes
{
	public class AchievementDashAtack : lemon.Achievement
	{
		public AchievementDashAtack (lemon.AchievementManager manager) : 
		base(manager, lemon.Achievement.Value.Small, "The Path of the Ninja", "Dash Atack!")
		{
		}
	}
}
