// Stand-in for the Unity engine's Debug (UnityEngine): log lines go to Engine.onLog and the console
// (exceptions as "Type: message" with the top stack frame that has a source file, as Unity prints them).
using System;
using System.Diagnostics;

namespace UnityEngine
{
	public static class Debug
	{
		public static void Log(object message) { Engine.Log(Str(message)); }
		public static void LogWarning(object message) { Engine.Log("Warning: " + Str(message)); }
		public static void LogError(object message) { Engine.Log("Error: " + Str(message)); }
		public static void LogException(Exception exception) { LogException(exception, null); }
		public static void LogException(Exception exception, Object context)
		{
			string frame = "";
			StackFrame[] frames = new StackTrace(exception, true).GetFrames();
			StackFrame top = frames == null ? null : Array.Find(frames, f => f.GetFileName() != null) ?? (frames.Length > 0 ? frames[0] : null);
			if (top != null && top.GetMethod() != null)
			{
				var m = top.GetMethod();
				frame = " at " + m.DeclaringType?.FullName + "." + m.Name + (top.GetFileName() != null ? " (" + System.IO.Path.GetFileName(top.GetFileName()) + ":" + top.GetFileLineNumber() + ")" : "");
			}
			Engine.Log(exception.GetType().Name + ": " + exception.Message + frame);
		}
		public static void Break() { }

		static string Str(object o) { return o == null ? "Null" : o is Object uo && !Object.Alive(uo) ? "null" : o.ToString(); }
	}
}
