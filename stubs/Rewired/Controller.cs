// Stand-in for Rewired's Controller and Joystick (Rewired input library): a connected device's
// identity, its extension (a DualShock 4 for a joystick named "...DualShock 4...") and its two
// vibration motor values, kept and read back; nothing vibrates.
using System;

namespace Rewired
{
	public abstract class Controller
	{
		private readonly Rewired.ControllerExtensions.ControllerExtension m_extension;

		public int id { get; }
		public string name { get; }
		public ControllerType type { get; }

		protected Controller(int id, string name, ControllerType type)
		{
			this.id = id;
			this.name = name;
			this.type = type;
			if (name.IndexOf("DualShock 4", StringComparison.OrdinalIgnoreCase) >= 0)
				m_extension = new Rewired.ControllerExtensions.DualShock4Extension();
		}

		public T GetExtension<T>() where T : Rewired.ControllerExtensions.ControllerExtension
		{
			return m_extension as T;
		}
	}

	public sealed class Joystick : Controller
	{
		public float vibrationLeftMotor { get; set; }
		public float vibrationRightMotor { get; set; }

		internal Joystick(int id, string name) : base(id, name, ControllerType.Joystick) { }
	}
}
