/*
 * Names the three spatial axes.
 */
using UnityEngine;

namespace lemon {
	public enum Axis {
	    X, 
	    Y,
	    Z
	}
}
