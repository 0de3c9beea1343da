/*
 * Lists the player animation kinds; Count is 2, the number of kinds before it.
 */
using UnityEngine;

namespace flatHeroes
{
	public enum PlayerAnimationType
	{
		Spawn, 
		Die,
		Count
	}
}
