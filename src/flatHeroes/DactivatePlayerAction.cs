/*
 * One-step action that deactivates a player index through Game.playerManager, which is looked up
 * when the step runs.
 */
using System;
using lemon;

namespace flatHeroes
{
	class DactivatePlayerAction : lemon.Action
	{
		public int playerIndex;
		
		public DactivatePlayerAction(int playerIndex)
		{
			this.playerIndex = playerIndex;
		}
		
		protected override ActionStatus Step()
		{
			Game.playerManager.DeactivatePlayer(playerIndex);
			
			return ActionStatus.Stopped;
		}
	}
}
