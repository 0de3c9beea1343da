/*
 * Declares a callback signature that takes an Event and returns nothing.
 */
using UnityEngine;

namespace lemon
{
	public delegate void EventDelegate(Event caller);
}
