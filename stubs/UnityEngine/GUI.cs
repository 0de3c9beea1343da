// Stand-in for the Unity engine's immediate-mode GUI and debug drawing: GUI, GUILayout, GUIUtility and Gizmos
// (UnityEngine). Plain: they keep their color/matrix values and draw nothing; the controls answer their
// unchanged value; the clipboard (GUIUtility.systemCopyBuffer) is a string in memory. Each Gizmos draw is told
// to onDraw listeners (a line naming the shape, its color and points).
namespace UnityEngine
{
	public static class GUI
	{
		public static Color color { get; set; } = Color.white;
		public static void DrawTexture(Rect position, Texture image) { }
	}

	public static class GUILayout
	{
		public static float VerticalSlider(float value, float topValue, float bottomValue) { return value; }
	}

	public static class GUIUtility
	{
		public static string systemCopyBuffer { get; set; } = "";
	}

	public static class Gizmos
	{
		public static event System.Action<string> onDraw;
		public static Color color { get; set; } = Color.white;
		public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
		public static void DrawLine(Vector3 from, Vector3 to) { Drawn("line", from, to); }
		public static void DrawRay(Vector3 from, Vector3 direction) { Drawn("ray", from, direction); }
		public static void DrawCube(Vector3 center, Vector3 size) { Drawn("cube", center, size); }
		public static void DrawWireCube(Vector3 center, Vector3 size) { Drawn("wire cube", center, size); }
		public static void DrawSphere(Vector3 center, float radius) { Drawn("sphere", center, Vector3.one * radius); }
		public static void DrawWireSphere(Vector3 center, float radius) { Drawn("wire sphere", center, Vector3.one * radius); }
		static void Drawn(string shape, Vector3 a, Vector3 b) { onDraw?.Invoke(shape + " " + color + " " + matrix.MultiplyPoint(a) + " " + b); }
	}
}
