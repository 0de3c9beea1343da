/*
 * Wraps PlayerManager.DeactivatePlayer as a one-step action; without an explicit manager it keeps
 * the PlayerManager.main reference taken at construction, so later reassignment of main does not
 * affect it.
 */
using lemon;

namespace flatHeroes
{
	public class DeactivatePlayerAction : Action
	{
		public int playerIndex;
		public PlayerManager playerManager;
		
		public DeactivatePlayerAction(int playerIndex)
		{
			this.playerIndex = playerIndex;
			this.playerManager = PlayerManager.main;
		}
		
		public DeactivatePlayerAction(int playerIndex, PlayerManager playerManager)
		{
			this.playerIndex = playerIndex;
			this.playerManager = playerManager;
		}
		
		protected override ActionStatus Step()
		{
			playerManager.DeactivatePlayer(playerIndex);
			return ActionStatus.Stopped;
		}
	}
}
