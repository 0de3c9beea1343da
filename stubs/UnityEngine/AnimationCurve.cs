// Stand-in for the Unity engine's AnimationCurve, Keyframe and WrapMode (UnityEngine): a curve of keys evaluated by cubic Hermite segments.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum WrapMode { Default = 0, Loop = 2, PingPong = 4 }

	[Serializable]
	public struct Keyframe
	{
		public float time;
	}

	[Serializable]
	public class AnimationCurve
	{
		List<Keyframe> m_keys = new List<Keyframe>();

		public AnimationCurve() { }

		static float Wrap(float time, float start, float len, WrapMode mode)
		{
			if (len <= 0f) return start;
			if (mode == WrapMode.Loop) return start + Mathf.Repeat(time - start, len);
			if (mode == WrapMode.PingPong) return start + Mathf.PingPong(time - start, len);
			return time;
		}
	}
}
