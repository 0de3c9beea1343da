/*
 * Extension helpers on Unity's Color that rebuild a colour with one part swapped, or compare two
 * colours while ignoring alpha.
 */
using UnityEngine;

namespace lemon
{
	public static class ColorExtensionMethods
	{
		public static Color CopyWithAlpha(this Color color, float alpha)
		{
			return new Color(color.r, color.g, color.b, alpha);
		}

		public static Color A(this Color color, float alpha)
		{
			return color.CopyWithAlpha(alpha);
		}

		/// <summary>
		/// The colour channels of rgb with this colour's alpha.
		/// </summary>
		public static Color CopyRGB(this Color color, Color rgb)
		{
			return new Color(rgb.r, rgb.g, rgb.b, color.a);
		}

		public static bool ItsSameOpaque(this Color color, Color other)
		{
			// Both sides are forced to alpha 1, so colours that differ only in transparency count
			// as the same.
			return color.CopyWithAlpha(1) == other.CopyWithAlpha(1);
		}
	}
}
