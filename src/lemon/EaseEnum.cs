/*
 * Declares small option enums, plus vertical and horizontal side enums with explicit values.
 */
using UnityEngine;

namespace lemon
{
	public enum FinishCondition{OnAllFinish,OnFirstFinish,OnOneFinish}
	public enum RotationDirection{ClockWise,CounterClockWise}
	public enum TimeMode{Game,Real,Fixed}
	public enum VibrateRotor{Strong,Weak}
	public enum LockMode{LockScript,UnlockScript}
	/// <summary>
	/// Both side enums skip 1, so casting 1 to either gives an unnamed value.
	/// </summary>
	public enum Vertical{Top = 0,Down = 2}
	public enum Horizontal{Left = 0,Right = 2}
}
