/*
 * Stores a player index, which Set can change before the action runs, and on its step passes it to
 * Game.playerManager.SetAwesomePlayer.
 */
using System;
using lemon;
namespace flatHeroes
{
	class SetAwesomePlayerActionByController : lemon.Action
	{
		int m_playerIndexByController;

		public SetAwesomePlayerActionByController (int playerIndex)
		{
			Set (playerIndex);
		}

		public void Set (int playerIndex)
		{
			m_playerIndexByController = playerIndex;
		}

		protected override ActionStatus Step ()
		{
			Game.playerManager.SetAwesomePlayer(m_playerIndexByController);
			
			return ActionStatus.Stopped;
		}
	}
}
