// Stand-in for the Unity engine's AnimationCurve, Keyframe and WrapMode (UnityEngine): a curve of keys evaluated by cubic Hermite segments.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }

	[Serializable]
	public struct Keyframe
	{
		public float time, value, inTangent, outTangent;
		public Keyframe(float time, float value) { this.time = time; this.value = value; inTangent = 0f; outTangent = 0f; }
		public Keyframe(float time, float value, float inTangent, float outTangent) { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; }
	}

	[Serializable]
	public class AnimationCurve
	{
		List<Keyframe> m_keys = new List<Keyframe>();
		public WrapMode preWrapMode = WrapMode.ClampForever, postWrapMode = WrapMode.ClampForever;

		public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }
		public AnimationCurve() { }

		public Keyframe[] keys
		{
			get => m_keys.ToArray();
			set { m_keys = new List<Keyframe>(value ?? new Keyframe[0]); m_keys.Sort((a, b) => a.time.CompareTo(b.time)); }
		}
		public int length => m_keys.Count;
		public Keyframe this[int index] => m_keys[index];
		public int AddKey(float time, float value) => AddKey(new Keyframe(time, value));
		public int AddKey(Keyframe key)
		{
			int i = 0;
			while (i < m_keys.Count && m_keys[i].time < key.time) i++;
			if (i < m_keys.Count && m_keys[i].time == key.time) return -1;
			m_keys.Insert(i, key);
			return i;
		}
		public int MoveKey(int index, Keyframe key) { m_keys.RemoveAt(index); return AddKey(key); }
		public void RemoveKey(int index) => m_keys.RemoveAt(index);

		public float Evaluate(float time)
		{
			int n = m_keys.Count;
			if (n == 0) return 0f;
			if (n == 1) return m_keys[0].value;
			float start = m_keys[0].time, end = m_keys[n - 1].time, len = end - start;
			if (time < start) time = Wrap(time, start, len, preWrapMode);
			else if (time > end) time = Wrap(time, start, len, postWrapMode);
			if (time <= start) return m_keys[0].value;
			if (time >= end) return m_keys[n - 1].value;
			int i = 1;
			while (m_keys[i].time < time) i++;
			Keyframe a = m_keys[i - 1], b = m_keys[i];
			float dt = b.time - a.time;
			if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return a.value;
			float t = (time - a.time) / dt, t2 = t * t, t3 = t2 * t;
			return (2f * t3 - 3f * t2 + 1f) * a.value + (t3 - 2f * t2 + t) * a.outTangent * dt + (t3 - t2) * b.inTangent * dt + (-2f * t3 + 3f * t2) * b.value;
		}
		static float Wrap(float time, float start, float len, WrapMode mode)
		{
			if (len <= 0f) return start;
			if (mode == WrapMode.Loop) return start + Mathf.Repeat(time - start, len);
			if (mode == WrapMode.PingPong) return start + Mathf.PingPong(time - start, len);
			return time;
		}

		public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			float s = timeStart == timeEnd ? 0f : (valueEnd - valueStart) / (timeEnd - timeStart);
			return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, s), new Keyframe(timeEnd, valueEnd, s, 0f));
		}
		public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd) =>
			new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));
		public static AnimationCurve Constant(float timeStart, float timeEnd, float value) =>
			new AnimationCurve(new Keyframe(timeStart, value), new Keyframe(timeEnd, value));
	}
}
