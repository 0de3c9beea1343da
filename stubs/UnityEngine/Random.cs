// Stand-in for the Unity engine's Random (UnityEngine): a xorshift128 generator seeded by InitState (fixed seed 0 until then, so runs repeat).
using System;

namespace UnityEngine
{
	public static class Random
	{
		[Serializable]
		public struct State { public uint s0, s1, s2, s3; }

		static State ms_state;
		static int ms_seed;
		static Random() { InitState(0); }

		public static void InitState(int seed)
		{
			ms_seed = seed;
			ms_state.s0 = (uint)seed;
			ms_state.s1 = ms_state.s0 * 1812433253u + 1u;
			ms_state.s2 = ms_state.s1 * 1812433253u + 1u;
			ms_state.s3 = ms_state.s2 * 1812433253u + 1u;
		}
		public static int seed { get => ms_seed; set => InitState(value); }
		public static State state { get => ms_state; set => ms_state = value; }

		static uint Next()
		{
			uint t = ms_state.s0 ^ (ms_state.s0 << 11);
			ms_state.s0 = ms_state.s1; ms_state.s1 = ms_state.s2; ms_state.s2 = ms_state.s3;
			ms_state.s3 = ms_state.s3 ^ (ms_state.s3 >> 19) ^ t ^ (t >> 8);
			return ms_state.s3;
		}

		public static float value => (Next() & 0x7FFFFFu) / 8388607f;
		public static float Range(float min, float max) => min + (max - min) * value;
		public static int Range(int min, int max)
		{
			if (min == max) return min;
			if (max > min) return (int)(min + (long)(Next() % (uint)((long)max - min)));
			return (int)(min - (long)(Next() % (uint)((long)min - max)));
		}

		public static Vector2 insideUnitCircle
		{
			get { while (true) { var v = new Vector2(Range(-1f, 1f), Range(-1f, 1f)); if (v.sqrMagnitude <= 1f) return v; } }
		}
		public static Vector3 insideUnitSphere
		{
			get { while (true) { var v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f)); if (v.sqrMagnitude <= 1f) return v; } }
		}
		public static Vector3 onUnitSphere
		{
			get { while (true) { var v = insideUnitSphere; if (v.sqrMagnitude > 1e-6f) return v.normalized; } }
		}
		public static Quaternion rotation => rotationUniform;
		public static Quaternion rotationUniform
		{
			get
			{
				float u1 = value, u2 = value * Mathf.PI * 2f, u3 = value * Mathf.PI * 2f;
				float a = Mathf.Sqrt(1f - u1), b = Mathf.Sqrt(u1);
				return new Quaternion(a * Mathf.Sin(u2), a * Mathf.Cos(u2), b * Mathf.Sin(u3), b * Mathf.Cos(u3));
			}
		}

		public static Color ColorHSV() => ColorHSV(0f, 1f, 0f, 1f, 0f, 1f, 1f, 1f);
		public static Color ColorHSV(float hueMin, float hueMax) => ColorHSV(hueMin, hueMax, 0f, 1f, 0f, 1f, 1f, 1f);
		public static Color ColorHSV(float hueMin, float hueMax, float saturationMin, float saturationMax) => ColorHSV(hueMin, hueMax, saturationMin, saturationMax, 0f, 1f, 1f, 1f);
		public static Color ColorHSV(float hueMin, float hueMax, float saturationMin, float saturationMax, float valueMin, float valueMax) => ColorHSV(hueMin, hueMax, saturationMin, saturationMax, valueMin, valueMax, 1f, 1f);
		public static Color ColorHSV(float hueMin, float hueMax, float saturationMin, float saturationMax, float valueMin, float valueMax, float alphaMin, float alphaMax)
		{
			Color c = Color.HSVToRGB(Mathf.Lerp(hueMin, hueMax, value), Mathf.Lerp(saturationMin, saturationMax, value), Mathf.Lerp(valueMin, valueMax, value), true);
			c.a = Mathf.Lerp(alphaMin, alphaMax, value);
			return c;
		}
	}
}
