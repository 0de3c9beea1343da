using UnityEngine;
using System;

namespace lemon {

	/// <summary>
	/// Fades a gamepad's light color and sends each step's value to the pad. It can start from a
	/// given color or from the pad's current one.
	/// </summary>
	public class GamepadLightInterpolation : ColorInterpolation 
	{	
		public int controllerIndex;

		public bool useCurrentValueAsStart;

		public GamepadLightInterpolation(int controllerIndex, Color end, float time, Ease style) : base(Color.black, end , time, style) 
		{
			useCurrentValueAsStart = true;
			this.controllerIndex = controllerIndex;
		}

		public GamepadLightInterpolation(int controllerIndex, Color start, Color end, float time, Ease style) : base(start, end, time, style) 
		{
			useCurrentValueAsStart = false;
			this.controllerIndex = controllerIndex;
		}

		protected override void OnStart ()
		{
			// Reads the pad's light when the action starts, not when it is built.
			if (useCurrentValueAsStart) {

			
				start = GamePad.GetLightColor (controllerIndex);
			}
		}

		protected override void OnFinish ()
		{
			base.OnFinish ();
			GamePad.SetLightColor (controllerIndex, val);
		}

		protected override ActionStatus Step ()
		{
			var result = base.Step ();
			GamePad.SetLightColor (controllerIndex, val);
			return result;
		}


		public override Action GenerateInverse()
		{
			Ease easeFunction = Easings.GetOpposite (m_ease);
			// Uses the explicit-start constructor, so the inverse starts from this action's end
			// color instead of reading the pad.
			var action = new GamepadLightInterpolation (controllerIndex,  m_end, m_start, GetTime(), easeFunction);
			action.CopyAttributes (this);
			return action;
		}

	}
}
