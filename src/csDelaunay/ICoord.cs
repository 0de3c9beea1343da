/*
 * Gives any implementing type a 2D position that can be read and written.
 */
using UnityEngine;

namespace csDelaunay
{
	public interface ICoord
	{
		Vector2 Coord { get; set; }
	}
}
