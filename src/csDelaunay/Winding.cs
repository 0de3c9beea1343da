/*
 * Describes the rotational order of points, with a third value, NONE, besides the two directions.
 */
using UnityEngine;

namespace csDelaunay
{
	public enum Winding
	{
		CLOCKWISE,
		COUNTERCLOCKWISE,
		NONE
	}
}
