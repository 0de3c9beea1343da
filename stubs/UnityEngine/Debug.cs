// Stand-in for the Unity engine's Debug (UnityEngine): log lines go to Engine.onLog and the console
// (exceptions as "Type: message" with the top stack frame, as Unity prints them); the drawing calls draw nothing.
using System;
using System.Diagnostics;

namespace UnityEngine
{
	public static class Debug
	{
		public static bool isDebugBuild { get { return true; } }
		public static bool developerConsoleVisible { get; set; }

		public static void Log(object message) { Engine.Log(Str(message)); }
		public static void Log(object message, Object context) { Log(message); }
		public static void LogFormat(string format, params object[] args) { Log(string.Format(format, args)); }
		public static void LogWarning(object message) { Engine.Log("Warning: " + Str(message)); }
		public static void LogWarning(object message, Object context) { LogWarning(message); }
		public static void LogWarningFormat(string format, params object[] args) { LogWarning(string.Format(format, args)); }
		public static void LogError(object message) { Engine.Log("Error: " + Str(message)); }
		public static void LogError(object message, Object context) { LogError(message); }
		public static void LogErrorFormat(string format, params object[] args) { LogError(string.Format(format, args)); }
		public static void LogException(Exception exception) { LogException(exception, null); }
		public static void LogException(Exception exception, Object context)
		{
			string frame = "";
			StackFrame[] frames = new StackTrace(exception, true).GetFrames();
			if (frames != null && frames.Length > 0 && frames[0].GetMethod() != null)
			{
				var m = frames[0].GetMethod();
				frame = " at " + m.DeclaringType?.FullName + "." + m.Name + (frames[0].GetFileName() != null ? " (" + System.IO.Path.GetFileName(frames[0].GetFileName()) + ":" + frames[0].GetFileLineNumber() + ")" : "");
			}
			Engine.Log(exception.GetType().Name + ": " + exception.Message + frame);
		}
		public static void Assert(bool condition) { if (!condition) LogError("Assertion failed"); }
		public static void Assert(bool condition, object message) { if (!condition) LogError("Assertion failed: " + Str(message)); }
		public static void Assert(bool condition, string message) { if (!condition) LogError("Assertion failed: " + message); }
		public static void Break() { }
		public static void ClearDeveloperConsole() { }
		public static void DrawLine(Vector3 start, Vector3 end) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration, bool depthTest) { }
		public static void DrawRay(Vector3 start, Vector3 dir) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration, bool depthTest) { }

		static string Str(object o) { return o == null ? "Null" : o is Object uo && !Object.Alive(uo) ? "null" : o.ToString(); }
	}
}
