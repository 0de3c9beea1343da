/*
 * Creates a small-value achievement that unlocks when PlayerMovement.onTripleDash fires, through
 * the Unlock subscription in the constructor.
 */
using lemon;

namespace flatHeroes
{
	public class AchievementDashDashDash : Achievement
	{
		public AchievementDashDashDash (AchievementManager manager) : 
		base(manager, lemon.Achievement.Value.Small, "The Path of the Ninja II", "Dash Dash Dash!")
		{
			PlayerMovement.onTripleDash.Subscribe(Unlock);
		}
	}
}
