// Stand-in for the Unity engine's UnityEngineInternal namespace: ScreenShotTaker names it in a using
// directive and calls nothing in it; one empty helper class keeps the namespace in existence.
namespace UnityEngineInternal
{
	public static class APIUpdaterRuntimeServices { }
}
