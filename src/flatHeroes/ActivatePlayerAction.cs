/*
 * Wraps PlayerManager.ActivatePlayer as a one-step action; the one-argument constructor captures
 * PlayerManager.main when the action is built, not when it runs.
 */
using lemon;

namespace flatHeroes
{
	public class ActivatePlayerAction : Action
	{
		public int playerIndex;
		public PlayerManager playerManager;

		public ActivatePlayerAction(int playerIndex)
		{
			this.playerIndex = playerIndex;
			this.playerManager = PlayerManager.main;
		}

		public ActivatePlayerAction(int playerIndex, PlayerManager playerManager)
		{
			this.playerIndex = playerIndex;
			this.playerManager = playerManager;
		}

		protected override ActionStatus Step()
		{
			playerManager.ActivatePlayer(playerIndex);
			// Returning Stopped ends the action after this single call.
			return ActionStatus.Stopped;
		}
	}
}
