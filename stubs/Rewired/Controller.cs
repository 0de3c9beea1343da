// Stand-in for Rewired's Controller and Joystick (Rewired input library): a device's identity,
// its extension and its two vibration motor values, kept and read back; nothing vibrates.
using System;

namespace Rewired
{
	public abstract class Controller
	{
		private readonly Rewired.ControllerExtensions.ControllerExtension m_extension;

		public int id { get; }
		public string name { get; }
		public ControllerType type { get; }

		public T GetExtension<T>() where T : Rewired.ControllerExtensions.ControllerExtension
		{
			return m_extension as T;
		}
	}

	public sealed class Joystick : Controller
	{
		public float vibrationLeftMotor { get; set; }
		public float vibrationRightMotor { get; set; }
	}
}
