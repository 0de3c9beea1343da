// Stand-in for the Unity engine's Time (UnityEngine): game and real time, advanced by the frame loop (Engine.Step)
// at a fixed step of 1/60 s, so runs repeat. Inside FixedUpdate, time and deltaTime are the fixed ones, as in Unity.
namespace UnityEngine
{
	public static class Time
	{
		static double ms_time, ms_unscaled, ms_fixedTime, ms_levelLoad;
		static float ms_deltaTime, ms_timeScale = 1f, ms_fixedDeltaTime = 0.02f;
		static int ms_frameCount;
		static bool ms_inFixed;

		public static float time { get { return (float)timeAsDouble; } }
		public static double timeAsDouble { get { return ms_inFixed ? ms_fixedTime : ms_time; } }
		public static float deltaTime { get { return ms_inFixed ? fixedDeltaTime : ms_deltaTime; } }
		public static float unscaledTime { get { return (float)ms_unscaled; } }
		public static float unscaledDeltaTime { get { return ms_frameCount == 0 ? 0f : Engine.kFrameStep; } }
		public static float fixedDeltaTime { get { return ms_fixedDeltaTime; } set { ms_fixedDeltaTime = value > 0.0001f ? value : 0.0001f; } }
		public static float timeScale { get { return ms_timeScale; } set { ms_timeScale = value < 0f ? 0f : value; } }
		public static int frameCount { get { return ms_frameCount; } }
		/// <summary>
		/// Unity reads this from the real clock; this stub returns the unscaled time counted in
		/// fixed frame steps.
		/// </summary>
		public static float realtimeSinceStartup { get { return (float)ms_unscaled; } }
		public static float timeSinceLevelLoad { get { return (float)(ms_time - ms_levelLoad); } }

		internal static void BeginFrame()
		{
			ms_frameCount++;
			ms_deltaTime = Engine.kFrameStep * ms_timeScale;
			ms_time += ms_deltaTime;
			ms_unscaled += Engine.kFrameStep;
		}
		internal static bool NextFixedStep()
		{
			ms_inFixed = false;
			if (ms_fixedTime + ms_fixedDeltaTime > ms_time + 1e-7) return false;
			ms_fixedTime += ms_fixedDeltaTime;
			ms_inFixed = true;
			return true;
		}
		internal static void EndFixed() { ms_inFixed = false; }
		internal static void OnLevelLoad() { ms_levelLoad = ms_time; }
		internal static void ResetAll()
		{
			ms_time = ms_unscaled = ms_fixedTime = ms_levelLoad = 0;
			ms_deltaTime = 0f; ms_timeScale = 1f; ms_fixedDeltaTime = 0.02f; ms_frameCount = 0; ms_inFixed = false;
		}
	}
}
