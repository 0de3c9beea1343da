using System.Security.Cryptography;
using System.Text;

namespace lemon
{
	/// <summary>
	/// Small conversions between flags, signs and numbers, and the hash the leaderboard requests sign
	/// with.
	/// </summary>
	public static class Utils
	{
		/// <summary>
		/// true gives 1, false gives -1.
		/// </summary>
		public static int BoolToSign(bool value)
		{
			return value ? 1 : -1;
		}

		public static float BoolToFloat(bool value)
		{
			return value ? 1f : 0f;
		}

		public static int BoolToInt(bool value)
		{
			return value ? 1 : 0;
		}

		/// <summary>
		/// Any value other than 0 counts as true.
		/// </summary>
		public static bool IntToBool(int value)
		{
			return value != 0;
		}

		/// <summary>
		/// Negative values give -1 and the rest, zero included, give 1.
		/// </summary>
		public static float FloatToSign(this float value)
		{
			return value < 0f ? -1f : 1f;
		}

		public static int SideToSign(Horizontal side)
		{
			return side == Horizontal.Right ? 1 : -1;
		}

		public static int VerticalToSign(Vertical vertical)
		{
			return vertical == Vertical.Top ? 1 : -1;
		}

		/// <summary>
		/// MD5 of the UTF-8 bytes of the text, as 32 lowercase hex digits.
		/// </summary>
		public static string Md5Sum(string text)
		{
			byte[] hash = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(text));

			StringBuilder result = new StringBuilder(hash.Length * 2);
			for (int i = 0; i < hash.Length; i++)
				result.Append(hash[i].ToString("x2"));

			return result.ToString();
		}
	}
}
