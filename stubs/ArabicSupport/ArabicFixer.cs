// Stand-in for the ArabicSupport library's ArabicFixer (outside Unity plugin): a small working
// replacement. Fix drops the short-vowel marks (tashkeel), turns each Arabic letter into its
// joined presentation form (Unicode Arabic Presentation Forms-B: isolated, final, initial, medial),
// joins lam + alef into their ligatures, and orders each line right to left for a renderer that
// draws left to right, keeping runs of Latin letters and digits in their own order.
using System.Collections.Generic;
using System.Text;

namespace ArabicSupport
{
	public static class ArabicFixer
	{
		// Letter -> isolated form; right-joining letters have 2 forms (isolated, final),
		// dual-joining ones 4 (isolated, final, initial, medial) at consecutive code points.
		static readonly Dictionary<char, char> ms_isolated = new Dictionary<char, char>();
		static readonly HashSet<char> ms_rightJoining = new HashSet<char>();
		const char Lam = '\u0644';
		const char Tatweel = '\u0640';

		static ArabicFixer()
		{
			// Hamza has one form only and joins neither side.
			ms_isolated['\u0621'] = '\uFE80';
			char form = '\uFE81';
			string right = "\u0622\u0623\u0624\u0625\u0627\u0629\u062F\u0630\u0631\u0632\u0648\u0649";
			for (char c = '\u0622'; c <= '\u064A'; c++)
			{
				if (c > '\u063A' && c < '\u0641')
					continue;
				ms_isolated[c] = form;
				bool r = right.IndexOf(c) >= 0;
				if (r)
					ms_rightJoining.Add(c);
				form += (char)(r ? 2 : 4);
			}
		}

		public static string Fix(string str)
		{
			if (string.IsNullOrEmpty(str))
				return str;
			string[] lines = str.Split('\n');
			for (int i = 0; i < lines.Length; i++)
				lines[i] = Order(Shape(lines[i]));
			return string.Join("\n", lines);
		}

		static bool IsTashkeel(char c)
		{
			return (c >= '\u064B' && c <= '\u065F') || c == '\u0670';
		}

		static bool JoinsLeft(char c)
		{
			return c == Tatweel || (ms_isolated.ContainsKey(c) && c != '\u0621' && !ms_rightJoining.Contains(c));
		}

		static bool JoinsRight(char c)
		{
			return c == Tatweel || (ms_isolated.ContainsKey(c) && c != '\u0621');
		}

		static int LamAlef(char alef)
		{
			switch (alef)
			{
				case '\u0622': return 0xFEF5;
				case '\u0623': return 0xFEF7;
				case '\u0625': return 0xFEF9;
				case '\u0627': return 0xFEFB;
			}
			return 0;
		}

		static string Shape(string line)
		{
			StringBuilder plain = new StringBuilder(line.Length);
			foreach (char c in line)
				if (!IsTashkeel(c))
					plain.Append(c);
			string s = plain.ToString();

			StringBuilder sb = new StringBuilder(s.Length);
			for (int i = 0; i < s.Length; i++)
			{
				char c = s[i];
				char iso;
				if (!ms_isolated.TryGetValue(c, out iso))
				{
					sb.Append(c);
					continue;
				}
				bool joinPrev = i > 0 && JoinsLeft(s[i - 1]) && JoinsRight(c);
				if (c == Lam && i + 1 < s.Length && LamAlef(s[i + 1]) != 0)
				{
					sb.Append((char)(LamAlef(s[i + 1]) + (joinPrev ? 1 : 0)));
					i++;
					continue;
				}
				if (iso == '\uFE80')
				{
					sb.Append(iso);
					continue;
				}
				bool joinNext = JoinsLeft(c) && i + 1 < s.Length && JoinsRight(s[i + 1]);
				int offset = joinPrev ? (joinNext ? 3 : 1) : (joinNext ? 2 : 0);
				sb.Append((char)(iso + offset));
			}
			return sb.ToString();
		}

		static bool IsLtr(char c)
		{
			return char.IsDigit(c) || (char.IsLetter(c) && c < '\u0590');
		}

		static char Mirror(char c)
		{
			switch (c)
			{
				case '(': return ')';
				case ')': return '(';
				case '[': return ']';
				case ']': return '[';
				case '{': return '}';
				case '}': return '{';
				case '<': return '>';
				case '>': return '<';
			}
			return c;
		}

		// Reverses the line, except that a run starting and ending with a Latin letter or digit
		// (with only such characters, spaces and punctuation inside) keeps its order.
		static string Order(string s)
		{
			StringBuilder sb = new StringBuilder(s.Length);
			int i = s.Length - 1;
			while (i >= 0)
			{
				if (!IsLtr(s[i]))
				{
					sb.Append(Mirror(s[i]));
					i--;
					continue;
				}
				int end = i;
				int start = i;
				for (int j = i - 1; j >= 0 && !ms_isolated.ContainsKey(s[j]) && !(s[j] >= '\uFE70' && s[j] <= '\uFEFF'); j--)
					if (IsLtr(s[j]))
						start = j;
				sb.Append(s, start, end - start + 1);
				i = start - 1;
			}
			return sb.ToString();
		}
	}
}
