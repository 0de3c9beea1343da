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
		OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, OSXWebPlayer = 3, OSXDashboardPlayer = 4, WindowsWebPlayer = 5,
		WindowsEditor = 7, IPhonePlayer = 8, PS3 = 9, XBOX360 = 10, Android = 11, LinuxPlayer = 13, LinuxEditor = 16,
		WebGLPlayer = 17, WSAPlayerX86 = 18, WSAPlayerX64 = 19, WSAPlayerARM = 20, PSP2 = 24, PS4 = 25, XboxOne = 27,
		tvOS = 31, Switch = 32
	}

	public enum SystemLanguage
	{
		Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian,
		Faroese, Finnish, French, German, Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian, Japanese, Korean,
		Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish,
		Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown, Hungarian = 18
	}

	public enum ThreadPriority { Low = 0, BelowNormal = 1, Normal = 2, High = 4 }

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
		public static string streamingAssetsPath { get { return Path.Combine(Engine.dataPath, "StreamingAssets"); } }
		public static string temporaryCachePath { get { return Path.GetTempPath(); } }
		public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
		public static bool isEditor { get { return false; } }
		public static bool isPlaying { get { return true; } }
		public static bool isMobilePlatform { get { return false; } }
		public static bool isConsolePlatform { get { return false; } }
		public static bool isFocused { get; internal set; } = true;
		public static bool runInBackground { get; set; }
		public static int targetFrameRate { get; set; } = -1;
		public static string version { get; set; } = "1.0";
		public static string unityVersion { get { return "5.6.0f3"; } }
		public static string productName { get; set; } = "Game";
		public static string companyName { get; set; } = "";
		public static string identifier { get; set; } = "";
		public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
		public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.Normal;
		public static int loadedLevel { get { return Engine.ms_activeSceneIndex; } }
		public static string loadedLevelName { get { return Engine.ms_activeScene; } }
		public static bool isLoadingLevel { get { return Engine.ms_queuedScene != null; } }
		public static int levelCount { get { return SceneManagement.SceneManager.sceneCountInBuildSettings; } }
		public static void LoadLevel(string name) { SceneManagement.SceneManager.LoadScene(name); }
		public static void LoadLevel(int index) { SceneManagement.SceneManager.LoadScene(index); }
		public static AsyncOperation LoadLevelAsync(string name) { return SceneManagement.SceneManager.LoadSceneAsync(name); }

		public static void Quit()
		{
			if (Engine.quitRequested) return;
			Engine.quitRequested = true;
			Engine.SendToAll("OnApplicationQuit", null);
			PlayerPrefs.Save();
		}
		public static void OpenURL(string url) { Debug.Log("Application.OpenURL: " + url); }
		public static void CaptureScreenshot(string filename) { CaptureScreenshot(filename, 1); }
		public static void CaptureScreenshot(string filename, int superSize)
		{
			int scale = Math.Max(1, superSize);
			File.WriteAllBytes(Path.Combine(persistentDataPath, filename), Texture2D.BlackPNG(Screen.width * scale, Screen.height * scale));
		}
		public static void ExternalCall(string functionName, params object[] args) { }

		// The focus and pause messages the window system would send.
		public static void SendFocus(bool focus) { isFocused = focus; Engine.SendToAll("OnApplicationFocus", focus); }
		public static void SendPause(bool pause) { Engine.SendToAll("OnApplicationPause", pause); }
	}
}
