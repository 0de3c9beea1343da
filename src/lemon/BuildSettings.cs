namespace lemon
{
	/// <summary>
	/// The running build's settings, made once when Lemon wakes, as DebugTools is.
	/// </summary>
	public class BuildSettings
	{
		private static BuildSettings ms_buildSettings;

		public static void Create()
		{
			ms_buildSettings = new BuildSettings();
		}
	}
}
