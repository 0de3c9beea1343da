/*
 * Lists the arena sizes from Small = 0; Count is 3, the number of real sizes.
 */
using UnityEngine;

namespace flatHeroes
{
	public enum ArenaSize
	{
		Small = 0,
		Medium,
		Big,
		Count
	}
}
