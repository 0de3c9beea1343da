// Stand-in for Rewired's controller extensions (Rewired.ControllerExtensions): the DualShock 4
// light bar colour is kept (lightColor) and lights nothing.
using UnityEngine;

namespace Rewired.ControllerExtensions
{
	public abstract class ControllerExtension
	{
	}

	public sealed class DualShock4Extension : ControllerExtension
	{
		public Color lightColor { get; private set; }

		public void SetLightColor(Color color)
		{
			lightColor = color;
		}
	}
}
