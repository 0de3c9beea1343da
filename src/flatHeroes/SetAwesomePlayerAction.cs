/*
 * One-step action that marks the given player through YouAreAwesomeNow and then returns Stopped.
 */
using UnityEngine;
using lemon;

namespace flatHeroes
{
	class SetAwesomePlayerAction : Action
	{
		public PlayerStats player;

		public SetAwesomePlayerAction(PlayerStats player)
		{
			this.player = player;
		}

		protected override ActionStatus Step ()
		{
			player.YouAreAwesomeNow ();

			return ActionStatus.Stopped;
		}
	}
}
