// Stand-in for the Unity engine's Input (UnityEngine): keys, buttons and typed text, set from code; axes, mouse
// and touches stay at rest. The start or a test drives it: Press(key) holds a key for one frame, Hold/Release
// keep it down or let it go; HoldButton/ReleaseButton the same for virtual buttons; AddInputString.
// A press made between frames is seen (GetKeyDown) during the next Engine.Step.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public struct Touch
	{
	}

	public sealed class Input
	{
		// Keys are KeyCode names; buttons are their own names ("Fire1"); state per key: down now, down last frame seen.
		static readonly HashSet<string> ms_held = new HashSet<string>();
		static readonly HashSet<string> ms_pressedOnce = new HashSet<string>();
		static HashSet<string> ms_now = new HashSet<string>(), ms_before = new HashSet<string>();
		static int ms_frame = -1;
		static readonly Dictionary<string, float> ms_axes = new Dictionary<string, float>();
		static string ms_inputString = "", ms_pendingString = "";

		public static Vector3 mousePosition { get; private set; }
		public static Touch[] touches { get; private set; } = new Touch[0];
		public static string inputString { get { return ms_inputString; } }
		public static bool anyKeyDown { get { return ms_now.Any(k => !ms_before.Contains(k)); } }

		// The state seen during a frame is fixed when the frame begins (Engine.Step).
		internal static void Sync()
		{
			if (ms_frame == Time.frameCount) return;
			ms_frame = Time.frameCount;
			ms_before = ms_now;
			ms_now = new HashSet<string>(ms_held);
			ms_now.UnionWith(ms_pressedOnce);
			ms_pressedOnce.Clear();
			ms_inputString = ms_pendingString;
			ms_pendingString = "";
		}
		static bool Down(string k) { return ms_now.Contains(k); }
		static bool Pressed(string k) { return ms_now.Contains(k) && !ms_before.Contains(k); }
		static bool Released(string k) { return !ms_now.Contains(k) && ms_before.Contains(k); }
		static string Key(KeyCode k) { return k.ToString(); }
		static string Button(string b) { return "button:" + b; }

		public static bool GetKey(KeyCode key) { return Down(Key(key)); }
		public static bool GetKeyDown(KeyCode key) { return Pressed(Key(key)); }
		public static bool GetKeyUp(KeyCode key) { return Released(Key(key)); }
		public static bool GetButton(string buttonName) { return Down(Button(buttonName)); }
		public static bool GetButtonDown(string buttonName) { return Pressed(Button(buttonName)); }
		public static bool GetButtonUp(string buttonName) { return Released(Button(buttonName)); }
		public static float GetAxis(string axisName) { return ms_axes.TryGetValue(axisName, out float v) ? v : 0f; }
		public static bool GetMouseButton(int button) { return Down("Mouse" + button); }
		public static bool GetMouseButtonDown(int button) { return Pressed("Mouse" + button); }

		// Driving input from code (the start, tests).
		public static void Press(KeyCode key) { ms_pressedOnce.Add(Key(key)); }
		public static void Hold(KeyCode key) { ms_held.Add(Key(key)); }
		public static void Release(KeyCode key) { ms_held.Remove(Key(key)); }
		public static void HoldButton(string buttonName) { ms_held.Add(Button(buttonName)); }
		public static void ReleaseButton(string buttonName) { ms_held.Remove(Button(buttonName)); }
		public static void AddInputString(string text) { ms_pendingString += text; }

		internal static void ResetAll()
		{
			ms_held.Clear(); ms_pressedOnce.Clear(); ms_now = new HashSet<string>(); ms_before = new HashSet<string>();
			ms_axes.Clear(); ms_frame = -1; ms_inputString = ms_pendingString = ""; mousePosition = Vector3.zero; touches = new Touch[0];
		}
	}
}
