/*
 * Lists the action lifecycle states, and adds a parameterless delegate that returns a bool.
 */
using UnityEngine;

namespace lemon {
	public enum ActionStatus {
	    Started, 
	    Paused, 
	    Stopped
	}

	public delegate bool BoolDelegate(); 
}
