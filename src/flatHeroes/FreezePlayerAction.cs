/*
 * One-step action that calls Freeze on the target player given at construction, then returns
 * Stopped.
 */
using UnityEngine;
using lemon;

namespace flatHeroes
{
	class FreezePlayerAction : lemon.Action
	{
		public PlayerStats target;
		
		public FreezePlayerAction (PlayerStats target)
		{
			this.target = target;
		}

		protected override ActionStatus Step ()
		{
			target.Freeze ();
			
			return ActionStatus.Stopped;
		}
	}
}
