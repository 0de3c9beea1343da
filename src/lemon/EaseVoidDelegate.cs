/*
 * Declares callback signatures taking nothing, a bool, an int or a float, all returning nothing.
 */
using UnityEngine;

namespace lemon
{
	public delegate void VoidDelegate();
	public delegate void VoidDelegateBool(bool value);
	public delegate void VoidDelegateInt(int value);
	public delegate void VoidDelegateFloat(float value);
}
