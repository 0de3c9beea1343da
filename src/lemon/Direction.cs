/*
 * Lists the four compass directions in counter-clockwise order from North; Count is 4.
 */
using UnityEngine;

namespace lemon {
	public enum Direction {
	    North, 
	    West,
	    South, 
	    East,
	    Count
	}
}
