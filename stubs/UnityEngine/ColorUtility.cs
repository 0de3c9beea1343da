// Stand-in for the Unity engine's ColorUtility (UnityEngine): colors to and from HTML hex strings.
using System.Globalization;

namespace UnityEngine
{
	public static class ColorUtility
	{
		public static string ToHtmlStringRGB(Color color) { Color32 c = color; return c.r.ToString("X2") + c.g.ToString("X2") + c.b.ToString("X2"); }
		public static string ToHtmlStringRGBA(Color color) { Color32 c = color; return ToHtmlStringRGB(color) + c.a.ToString("X2"); }
	}
}
