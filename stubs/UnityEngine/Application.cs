// Stand-in for the Unity engine's Application (UnityEngine), RuntimePlatform and SystemLanguage: a standalone
// Linux player; persistentDataPath is $GAME_SAVE_DIR (default: "save" in the temp dir), dataPath is Engine.dataPath.
// Quit sends OnApplicationQuit, saves PlayerPrefs and sets Engine.quitRequested; OpenURL only logs; CaptureScreenshot
// writes a black PNG of the screen's size times superSize into persistentDataPath (a relative name).
using System;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2,
		WindowsEditor = 7, PS3 = 9, Android = 11, LinuxPlayer = 13,
		PSP2 = 24, PS4 = 25, XboxOne = 27
	}

	public enum SystemLanguage
	{
		Arabic, English,
		Russian
	}

	public sealed class Application
	{
		public static string persistentDataPath
		{
			get
			{
				string d = Environment.GetEnvironmentVariable("GAME_SAVE_DIR");
				if (string.IsNullOrEmpty(d)) d = Path.Combine(Path.GetTempPath(), "save");
				Directory.CreateDirectory(d);
				return d;
			}
		}
		public static string dataPath { get { return Engine.dataPath; } }
		public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
		public static bool isPlaying { get { return true; } }
		public static int targetFrameRate { get; set; } = -1;
		public static string version { get; set; } = "1.0";
		public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;

		public static void Quit()
		{
			if (Engine.quitRequested) return;
			Engine.quitRequested = true;
			Engine.SendToAll("OnApplicationQuit", null);
			PlayerPrefs.Save();
		}
		public static void OpenURL(string url) { Debug.Log("Application.OpenURL: " + url); }
		public static void CaptureScreenshot(string filename, int superSize)
		{
			int scale = Math.Max(1, superSize);
			File.WriteAllBytes(Path.Combine(persistentDataPath, filename), Texture2D.BlackPNG(Screen.width * scale, Screen.height * scale));
		}
	}
}
