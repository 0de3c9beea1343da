// Stand-in for the Unity engine's ColorUtility (UnityEngine): colors to and from HTML hex strings.
using System.Globalization;

namespace UnityEngine
{
	public static class ColorUtility
	{
		public static string ToHtmlStringRGB(Color color) { Color32 c = color; return c.r.ToString("X2") + c.g.ToString("X2") + c.b.ToString("X2"); }
		public static string ToHtmlStringRGBA(Color color) { Color32 c = color; return ToHtmlStringRGB(color) + c.a.ToString("X2"); }
		public static bool TryParseHtmlString(string s, out Color color)
		{
			color = new Color(0f, 0f, 0f, 1f);
			if (string.IsNullOrEmpty(s) || s[0] != '#') return false;
			string h = s.Substring(1);
			if (h.Length == 3 || h.Length == 4)
			{
				string e = "";
				foreach (char ch in h) e += new string(ch, 2);
				h = e;
			}
			if ((h.Length != 6 && h.Length != 8) || !uint.TryParse(h, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint v)) return false;
			if (h.Length == 6) v = (v << 8) | 0xFF;
			color = new Color32((byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v);
			return true;
		}
	}
}
