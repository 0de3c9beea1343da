/*
 * One-step action that calls Restart on the stored player, then ends by returning Stopped.
 */
using System;
using lemon;

namespace flatHeroes
{
	class RestartPlayerAction : lemon.Action
	{
		PlayerStats m_target;
		
		public RestartPlayerAction(PlayerStats target)
		{
			m_target = target;
		}
		
		protected override ActionStatus Step()
		{
			m_target.Restart();
			return ActionStatus.Stopped;
		}
	}
}
