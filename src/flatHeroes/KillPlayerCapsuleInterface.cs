/*
 * Sets the contract for an owner of kill capsule triggers, which can spare a player and is told
 * when a trigger is removed.
 */
using UnityEngine;

namespace flatHeroes
{
	public interface KillPlayerCapsuleInterface
	{
		bool ShouldForgivePlayer(PlayerStats target);
		void ColliderHasBeenRemoved(KillPlayerCapsuleTrigger collider);
	}
}
