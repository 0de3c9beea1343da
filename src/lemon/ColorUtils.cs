/*
 * Splits a 0xRRGGBB integer into red (bits 16–23), green (8–15) and blue (0–7) bytes with full
 * alpha; higher bits are dropped.
 */
using UnityEngine;

namespace lemon
{
    public class ColorUtils
    {
        public static Color32 FromHex(int hexValue)
        {
            byte r = (byte)((hexValue >> 16) & 0xFF);
            byte g = (byte)((hexValue >> 8) & 0xFF);
            byte b = (byte)((hexValue >> 0) & 0xFF);

            return new Color32(r, g, b, 0xff);
        }
    }
}
