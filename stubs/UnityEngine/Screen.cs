// Stand-in for the Unity engine's Screen, Resolution, Cursor and QualitySettings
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

	public sealed class Screen
	{
		public static int width { get; private set; } = 1920;
		public static int height { get; private set; } = 1080;
		public static float dpi { get { return 96f; } }
		public static bool fullScreen { get; set; } = true;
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
		/// <summary>
		/// Unity applies a new resolution only after the current frame ends, while here width,
		/// height and fullScreen change at once.
		/// </summary>
		public static void SetResolution(int w, int h, bool full) { width = w; height = h; fullScreen = full; }
	}

	public sealed class Cursor
	{
		public static bool visible { get; set; } = true;
	}

	public sealed class QualitySettings
	{
		public static int antiAliasing { get; set; }
	}
}
