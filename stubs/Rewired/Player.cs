// Stand-in for Rewired's Player and its controller and map helpers (Rewired input library).
// Actions are plain names; their state comes from ReInput.Simulate. Maps are not tied to actions
// (the game's Rewired configuration is not in the project): a player sees its input while at
// least one of its maps is enabled, and nothing while all are disabled.
using System.Collections.Generic;

namespace Rewired
{
	public class Player
	{
		internal sealed class ButtonState
		{
			public int downFrame = int.MinValue;
			public int upFrame = int.MinValue;
			public bool HeldAt(int frame) { return downFrame <= frame && frame < upFrame; }
		}

		internal sealed class AxisState
		{
			public float previous;
			public float value;
			public int fromFrame = int.MinValue;
			public float At(int frame) { return frame >= fromFrame ? value : previous; }
		}

		internal readonly Dictionary<string, ButtonState> buttons = new Dictionary<string, ButtonState>();
		internal readonly Dictionary<string, AxisState> axes = new Dictionary<string, AxisState>();

		public int id { get; }
		public string name { get; }
		public ControllerHelper controllers { get; }

		internal Player(int id, string name)
		{
			this.id = id;
			this.name = name;
			controllers = new ControllerHelper();
		}

		private static int Frame { get { return ReInput.Simulate.CurrentFrame; } }
		private bool Sees { get { return controllers.maps.AnyEnabled; } }

		private ButtonState Button(string action)
		{
			ButtonState b;
			return action != null && buttons.TryGetValue(action, out b) ? b : null;
		}

		private float Axis(string action)
		{
			AxisState a;
			return action != null && axes.TryGetValue(action, out a) ? a.At(Frame) : 0f;
		}

		public bool GetButton(string actionName)
		{
			if (!Sees) return false;
			ButtonState b = Button(actionName);
			return (b != null && b.HeldAt(Frame)) || Axis(actionName) != 0f;
		}

		public bool GetButtonDown(string actionName)
		{
			ButtonState b = Button(actionName);
			return Sees && b != null && b.downFrame == Frame;
		}

		public bool GetButtonUp(string actionName)
		{
			ButtonState b = Button(actionName);
			return Sees && b != null && b.upFrame == Frame;
		}

		/// True on the one frame at which the button has been held for `time` seconds of unscaled time.
		public bool GetButtonTimedPressDown(string actionName, float time)
		{
			ButtonState b = Button(actionName);
			if (!Sees || b == null || !b.HeldAt(Frame)) return false;
			float dt = ReInput.Simulate.FrameTime;
			int held = Frame - b.downFrame;
			return held * dt >= time && (held == 0 || (held - 1) * dt < time);
		}

		public bool GetAnyButtonDown()
		{
			if (!Sees) return false;
			foreach (ButtonState b in buttons.Values)
				if (b.downFrame == Frame) return true;
			return false;
		}

		/// An axis set through ReInput.Simulate.SetAxis; a button action held reads as 1.
		public float GetAxis(string actionName)
		{
			if (!Sees) return 0f;
			float v = Axis(actionName);
			if (v != 0f) return v;
			ButtonState b = Button(actionName);
			return b != null && b.HeldAt(Frame) ? 1f : 0f;
		}

		public sealed class ControllerHelper
		{
			internal readonly List<Joystick> joysticks = new List<Joystick>();

			public MapHelper maps { get; } = new MapHelper();
			public bool hasKeyboard { get; private set; }
			public bool hasMouse { get; private set; }
			public int joystickCount { get { return joysticks.Count; } }
			public IList<Joystick> Joysticks { get { return joysticks.AsReadOnly(); } }

			internal void AddKeyboardAndMouse()
			{
				hasKeyboard = true;
				hasMouse = true;
			}
		}

		public sealed class MapHelper
		{
			private bool m_all = true;
			private readonly HashSet<string> m_enabled = new HashSet<string>();

			internal bool AnyEnabled { get { return m_all || m_enabled.Count > 0; } }

			public void SetAllMapsEnabled(bool state)
			{
				m_all = state;
				m_enabled.Clear();
			}

			public void SetMapsEnabled(bool state, ControllerType controllerType, string categoryName, string layoutName)
			{
				string key = controllerType + "/" + categoryName + "/" + layoutName;
				if (state) m_enabled.Add(key);
				else m_enabled.Remove(key);
			}
		}
	}
}
