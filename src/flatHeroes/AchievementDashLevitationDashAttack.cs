/*
 * Passes the small value plus a fixed title and description to the base achievement constructor.
 */
namespace flatHeroes
{
	public class AchievementDashLevitationDashAttack : lemon.Achievement
	{
		public AchievementDashLevitationDashAttack (lemon.AchievementManager manager) : 
		base(manager, lemon.Achievement.Value.Small, "The Path of the Ninja III", "Dash Dash Dash!")
		{
		}
	}
}
