/*
 * Lists the gameplay modifier kinds, numbered from 0; Count is 9, the number of modifiers.
 */
using UnityEngine;

namespace flatHeroes
{
	public enum ModifierType
	{
		RotateContinuous = 0,
		IncreaseSpeed,
		SlowMo,
		SwitchGravity,
		NoGravity,
		ExtremeBouncing,
		Peace,
		Freeze,
		ChangeOthersColours,
		Count
	}

}
