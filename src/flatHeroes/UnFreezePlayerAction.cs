using UnityEngine;
using lemon;

namespace flatHeroes
{
	class UnFreezePlayerAction : lemon.Action
	{
		public PlayerStats target;
        /// <summary>
        /// When false and the spawn animation is running, the step keeps waiting.
        /// </summary>
        public bool unfreezeIfSpawning;

		public UnFreezePlayerAction (PlayerStats target)
		{
			this.target = target;
		}
		
		protected override ActionStatus Step ()
		{
			// If the player is in its spawn animation, we will wait for it
            if (!unfreezeIfSpawning && target.c_dieAndRespawn.Spawn().isActive)
			{
				target.c_dieAndRespawn.UnFreeze();
				target.c_shield.UnFreeze();

				return ActionStatus.Started;
			}


			target.UnFreeze();
			
			return ActionStatus.Stopped;
		}

	}
}
