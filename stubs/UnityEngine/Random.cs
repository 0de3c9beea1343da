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
	}
}
