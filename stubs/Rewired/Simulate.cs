// Stand-in input source for the Rewired stand-in (no part of Rewired): the start's typed commands
// and the tests press, hold and release actions, set axes through
// ReInput.Simulate. An input given between two frames (or during one) takes effect from the next
// frame that UnityEngine.Engine.Step runs: frame Time.frameCount + 1.
using System;

namespace Rewired
{
	public static partial class ReInput
	{
		public static class Simulate
		{
			internal static int CurrentFrame { get { return UnityEngine.Time.frameCount; } }
			internal static int ApplyFrame { get { return UnityEngine.Time.frameCount + 1; } }
			internal static float FrameTime { get { return UnityEngine.Time.unscaledDeltaTime > 0f ? UnityEngine.Time.unscaledDeltaTime : 1f / 60f; } }

			private static Player Get(int player)
			{
				Player p = players.GetPlayer(player);
				if (p == null) throw new ArgumentOutOfRangeException(nameof(player), "no Rewired player " + player);
				return p;
			}

			private static Player.ButtonState Button(int player, string action)
			{
				Player p = Get(player);
				Player.ButtonState b;
				if (!p.buttons.TryGetValue(action, out b))
					p.buttons[action] = b = new Player.ButtonState();
				return b;
			}

			/// Down (and pressed) on the next frame only, Up on the frame after.
			public static void Press(int player, string action)
			{
				if (Hold(player, action))
					Button(player, action).upFrame = ApplyFrame + 1;
			}

			/// Down on the next frame, pressed from then until Release. False if already held.
			public static bool Hold(int player, string action)
			{
				Player.ButtonState b = Button(player, action);
				int f = ApplyFrame;
				bool down = !b.HeldAt(f);
				if (down) b.downFrame = f;
				b.upFrame = int.MaxValue;
				return down;
			}

			/// Up on the next frame, no longer pressed from then on.
			public static void Release(int player, string action)
			{
				Player.ButtonState b = Button(player, action);
				int f = ApplyFrame;
				if (b.HeldAt(f)) b.upFrame = Math.Max(f, b.downFrame + 1);
			}

			/// The axis reads value from the next frame on (0 to let go).
			public static void SetAxis(int player, string axis, float value)
			{
				Player p = Get(player);
				Player.AxisState a;
				if (!p.axes.TryGetValue(axis, out a))
					p.axes[axis] = a = new Player.AxisState();
				int f = ApplyFrame;
				a.previous = a.At(f - 1);
				a.value = value;
				a.fromFrame = f;
			}

			/// Back to the start state (tests): fresh players with every map enabled, no joystick,
			/// no input. Event subscribers stay.
			public static void Reset()
			{
				players.Reset();
				controllers.joysticks.Clear();
			}
		}
	}
}
