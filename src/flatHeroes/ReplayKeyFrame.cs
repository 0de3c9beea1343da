/*
 * Captures timestamped snapshots of a Transform or Rigidbody and plays them back by blending
 * between snapshots. Each keyframe type reads its state through a static GenerateKeyFrameFor and
 * writes it back through a static Apply that takes a from/to pair with a blend fraction. Two lists
 * hold keyframes in time order. The one-shot list hands out each frame once when its time is
 * reached. The progress list finds the pair around a given time and computes the fraction. Both
 * lists keep a cursor that only moves forward, so StartFromBeginning must be called before
 * replaying from an earlier time, and ToArray/FromArray move the frames in and out of plain arrays
 * for serialization.
 */
using UnityEngine;
using System.Collections.Generic;

namespace flatHeroes
{
	[System.Serializable]
	public class ReplayKeyFrame
	{
		/// <summary>
		/// Recording time of the snapshot, compared against the replay manager's currentTime by
		/// both lists.
		/// </summary>
		public float time;

		public ReplayKeyFrame() { }
		/// <summary>
		/// Protected, so captured frames come only from the static factories; the public
		/// parameterless constructor is what XmlSerializer needs to rebuild instances.
		/// </summary>
		protected ReplayKeyFrame(float time)
		{
			this.time = time;
		}
	}

	[System.Serializable]
	public class TransformKeyFrame : ReplayKeyFrame
	{
		public Vector2 m_position;
		public float m_rotationZ;

		public TransformKeyFrame() { }
		protected TransformKeyFrame(float time, Transform target)
			: base(time)
		{
			// Converting to Vector2 keeps x and y only.
			m_position = target.position;
			// Only the z angle is kept, as Unity reports it in the range 0 to 360.
			m_rotationZ = target.rotation.eulerAngles.z;
		}

		public static TransformKeyFrame GenerateKeyFrameFor(float time, Transform target)
		{
			return new TransformKeyFrame(time, target);
		}

		/// <summary>
		/// A null progress (empty list) leaves the transform untouched. The Vector2 positions widen
		/// with z = 0, so localPosition.z ends at 0. Vector3.Lerp and Quaternion.Lerp clamp the
		/// fraction to 0..1, and the quaternion blend takes the short way round, so 350 to 10
		/// degrees passes through 0, not 180.
		/// </summary>
		public static void Apply(Transform target, ReplayKeyFrameProgress<TransformKeyFrame> keyFrameProgress)
		{
			if (keyFrameProgress != null)
			{
				target.localPosition = Vector3.Lerp(keyFrameProgress.keyframeFrom.m_position, keyFrameProgress.keyframeTo.m_position, keyFrameProgress.progress);
				target.rotation = Quaternion.Lerp(
					Quaternion.Euler(Vector3.forward * keyFrameProgress.keyframeFrom.m_rotationZ),
					Quaternion.Euler(Vector3.forward * keyFrameProgress.keyframeTo.m_rotationZ),
					keyFrameProgress.progress	);
			}
		}

		/// <summary>
		/// Same blend as the overload above, but z is forced to offsetZ instead of 0.
		/// </summary>
		public static void Apply(Transform target, ReplayKeyFrameProgress<TransformKeyFrame> keyFrameProgress, float offsetZ)
		{
			if (keyFrameProgress != null)
			{
				Vector3 pos = Vector3.Lerp(keyFrameProgress.keyframeFrom.m_position, keyFrameProgress.keyframeTo.m_position, keyFrameProgress.progress);
				pos = new Vector3(pos.x, pos.y, offsetZ);
				target.localPosition = pos;
				target.rotation = Quaternion.Lerp(
					Quaternion.Euler(Vector3.forward * keyFrameProgress.keyframeFrom.m_rotationZ),
					Quaternion.Euler(Vector3.forward * keyFrameProgress.keyframeTo.m_rotationZ),
					keyFrameProgress.progress	);
			}
		}
	}

	[System.Serializable]
	public class RigidbodyKeyFrame : ReplayKeyFrame
	{
		public Vector2 m_velocity;
		public float m_angularVelocityZ;

		public RigidbodyKeyFrame() { }
		protected RigidbodyKeyFrame(float time, Rigidbody target)
			: base(time)
		{
			// Linear velocity keeps x and y; angular velocity keeps only the z spin.
			m_velocity = target.velocity;
			m_angularVelocityZ = target.angularVelocity.z;
		}

		public static RigidbodyKeyFrame GenerateKeyFrameFor(float time, Rigidbody target)
		{
			return new RigidbodyKeyFrame(time, target);
		}

		/// <summary>
		/// Skipped entirely for kinematic bodies or a null progress; angular velocity is rebuilt as
		/// a pure z spin.
		/// </summary>
		public static void Apply(Rigidbody target, ReplayKeyFrameProgress<RigidbodyKeyFrame> keyFrameProgress)
		{
			if (!target.isKinematic && keyFrameProgress != null)
			{
				target.velocity = Vector3.Lerp(keyFrameProgress.keyframeFrom.m_velocity, keyFrameProgress.keyframeTo.m_velocity, keyFrameProgress.progress);
				target.angularVelocity = Vector3.Lerp(Vector3.forward * keyFrameProgress.keyframeFrom.m_angularVelocityZ, Vector3.forward * keyFrameProgress.keyframeTo.m_angularVelocityZ, keyFrameProgress.progress);
			}
		}
	}

	/// <summary>
	/// One blend step: two neighbouring keyframes and how far between them the current time lies.
	/// </summary>
	[System.Serializable]
	public class ReplayKeyFrameProgress<T> where T : ReplayKeyFrame
	{
		public T keyframeFrom;
		public T keyframeTo;
		/// <summary>
		/// 0 means keyframeFrom and 1 means keyframeTo. Values outside 0..1 are clamped by the Lerp
		/// calls in Apply.
		/// </summary>
		public float progress;

		public ReplayKeyFrameProgress(T from, T to, float keyframeProgress)
		{
			keyframeFrom = from;
			keyframeTo = to;
			progress = keyframeProgress;
		}
	}

	/// <summary>
	/// Frames that fire once each, such as discrete events, handed out in list order as their time
	/// is reached.
	/// </summary>
	public class ReplayKeyFrameListOneShot<T> where T : ReplayKeyFrame
	{
		/// <summary>
		/// Index of the next frame not yet handed out.
		/// </summary>
		private int m_currentOneShotFrame;

		private List<T> m_keyframes;

		public ReplayKeyFrameListOneShot()
		{
			m_keyframes = new List<T>();
			StartFromBeginning();
		}

		public void AddFrame(T keyframe)
		{
			m_keyframes.Add(keyframe);
		}

		public void Clear()
		{
			StartFromBeginning();

			m_keyframes.Clear();
		}

		public void StartFromBeginning()
		{
			m_currentOneShotFrame = 0;
		}

		/// <summary>
		/// Checks only the cursor frame, so frames must be stored in ascending time. It returns at
		/// most one frame per call: with frames at 1.0 and 1.1 and a call at 2.0, it returns 1.0
		/// now and 1.1 on the next call. It returns null when nothing is due or the list is used
		/// up.
		/// </summary>
		public T GetNextFrameOneShot(float currentTime)
		{
			if (m_keyframes.Count > 0 && m_currentOneShotFrame < m_keyframes.Count)
			{
				if (m_keyframes[m_currentOneShotFrame].time <= currentTime)
				{
					T retFrame = m_keyframes[m_currentOneShotFrame];
					++m_currentOneShotFrame;

					return retFrame;
				}
			}

			return null;
		}

		public T[] ToArray()
		{
			return m_keyframes.ToArray();
		}

		/// <summary>
		/// Replaces the list but leaves the cursor where it was.
		/// </summary>
		public void FromArray(T[] array)
		{
			m_keyframes = new List<T>(array);
		}

		/// <summary>
		/// Exposes the live list, not a copy.
		/// </summary>
		public List<T> keyframes { get { return m_keyframes; } }
	}

	/// <summary>
	/// Continuous samples that are read back as a blend between the two frames around the current
	/// time.
	/// </summary>
	public class ReplayKeyFrameListProgress<T> where T : ReplayKeyFrame
	{
		private int m_currentProgressFrame;

		private List<T> m_keyframes;

		public ReplayKeyFrameListProgress()
		{
			m_keyframes = new List<T>();
			StartFromBeginning();
		}

		/// <summary>
		/// The first frame is always kept. Later frames are dropped if they come less than
		/// minTimeDifference after the last kept one: with the last frame at 1.00 and a minimum of
		/// 0.05, a frame at 1.03 is discarded.
		/// </summary>
		public void AddProgressFrame(T keyframe, float minTimeDifference = 0f)
		{
			if (m_keyframes.Count == 0)
			{
				m_keyframes.Add(keyframe);
			}
			else
			{
				T lastFrame = m_keyframes[m_keyframes.Count - 1];
				float currTimeDiff = keyframe.time - lastFrame.time;

				if (currTimeDiff >= minTimeDifference)
				{
					m_keyframes.Add(keyframe);
				}
			}
		}

		public void Clear()
		{
			StartFromBeginning();

			m_keyframes.Clear();
		}

		public void StartFromBeginning()
		{
			m_currentProgressFrame = 0;
		}

		/// <summary>
		/// The cursor moves forward past every frame whose successor is already due. With frames at
		/// 0, 1 and 2 and a time of 1.5, it stops at index 1, giving from = 1, to = 2 and progress
		/// 0.5. At or after the last frame, or with only one frame, it returns that frame twice
		/// with progress 0. An empty list returns null.
		/// </summary>
		public ReplayKeyFrameProgress<T> GetNextFrameProgress(float currentTime)
		{
			if (m_keyframes.Count > 0)
			{
				while (m_currentProgressFrame < m_keyframes.Count - 1 && m_keyframes[m_currentProgressFrame + 1].time <= currentTime)
				{
					++m_currentProgressFrame;
				}

				if (m_currentProgressFrame >= m_keyframes.Count - 1)
				{
					return new ReplayKeyFrameProgress<T>(m_keyframes[m_currentProgressFrame], m_keyframes[m_currentProgressFrame], 0.0f);
				}
				else
				{
					T keyframeFrom = m_keyframes[m_currentProgressFrame];
					T keyframeTo = m_keyframes[m_currentProgressFrame + 1];

					float keyframesTimeDiff = keyframeTo.time - keyframeFrom.time;
					float currTimeDiff = (currentTime - keyframeFrom.time);
					float progress = currTimeDiff / keyframesTimeDiff;

					return new ReplayKeyFrameProgress<T>(keyframeFrom, keyframeTo, progress);
				}
			}

			return null;
		}

		public T[] ToArray()
		{
			return m_keyframes.ToArray();
		}

		/// <summary>
		/// Replaces the list without resetting the cursor.
		/// </summary>
		public void FromArray(T[] array)
		{
			m_keyframes = new List<T>(array);
		}
	}
}
