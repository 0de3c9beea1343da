// Stand-in for the Unity engine's Screen, Resolution, Cursor, CursorLockMode, SystemInfo and QualitySettings
// (UnityEngine): a 1920x1080 full-screen display at 60 Hz; the values set are kept.
namespace UnityEngine
{
	public struct Resolution
	{
		public int width { get; set; }
		public int height { get; set; }
		public int refreshRate { get; set; }
		public override string ToString() { return width + " x " + height + " @ " + refreshRate + "Hz"; }
	}

	public enum ScreenOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5, Landscape = 3 }
	public enum FullScreenMode { ExclusiveFullScreen = 0, FullScreenWindow = 1, MaximizedWindow = 2, Windowed = 3 }

	public sealed class Screen
	{
		public static int width { get; private set; } = 1920;
		public static int height { get; private set; } = 1080;
		public static float dpi { get { return 96f; } }
		public static bool fullScreen { get; set; } = true;
		public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;
		public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Landscape;
		public static int sleepTimeout { get; set; }
		public static bool showCursor { get { return Cursor.visible; } set { Cursor.visible = value; } }
		public static bool lockCursor { get { return Cursor.lockState == CursorLockMode.Locked; } set { Cursor.lockState = value ? CursorLockMode.Locked : CursorLockMode.None; } }
		public static Resolution currentResolution { get { return new Resolution { width = width, height = height, refreshRate = 60 }; } }
		public static Resolution[] resolutions
		{
			get
			{
				return new[] {
					new Resolution { width = 1280, height = 720, refreshRate = 60 },
					new Resolution { width = 1600, height = 900, refreshRate = 60 },
					new Resolution { width = 1920, height = 1080, refreshRate = 60 } };
			}
		}
		public static void SetResolution(int w, int h, bool full) { width = w; height = h; fullScreen = full; }
		public static void SetResolution(int w, int h, bool full, int preferredRefreshRate) { SetResolution(w, h, full); }
	}

	public enum CursorLockMode { None = 0, Locked = 1, Confined = 2 }

	public sealed class Cursor
	{
		public static bool visible { get; set; } = true;
		public static CursorLockMode lockState { get; set; }
	}

	public sealed class SystemInfo
	{
		public static string deviceUniqueIdentifier { get { return "0000000000000000"; } }
		public static string deviceName { get { return System.Environment.MachineName; } }
		public static string deviceModel { get { return "PC"; } }
		public static string operatingSystem { get { return System.Runtime.InteropServices.RuntimeInformation.OSDescription; } }
		public static int systemMemorySize { get { return 8192; } }
		public static int graphicsMemorySize { get { return 1024; } }
		public static string graphicsDeviceName { get { return "Stand-in"; } }
		public static int processorCount { get { return System.Environment.ProcessorCount; } }
		public static string processorType { get { return "CPU"; } }
		public static bool supportsImageEffects { get { return true; } }
		public static bool supportsRenderTextures { get { return true; } }
		public static int graphicsShaderLevel { get { return 50; } }
	}

	public sealed class QualitySettings
	{
		public static int antiAliasing { get; set; }
		public static int vSyncCount { get; set; } = 1;
		public static string[] names { get; } = { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" };
		static int ms_level = 5;
		public static int GetQualityLevel() { return ms_level; }
		public static void SetQualityLevel(int index) { ms_level = index; }
		public static void SetQualityLevel(int index, bool applyExpensiveChanges) { ms_level = index; }
		public static int pixelLightCount { get; set; } = 4;
		public static float shadowDistance { get; set; } = 150f;
	}
}
