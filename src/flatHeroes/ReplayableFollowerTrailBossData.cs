/*
 * Replay data for the trail boss: one-shot weak-point spawn events and rigidbody velocity samples,
 * both skipped by XmlSerializer in their live list form. BeforeSerializeIn snapshots both lists as
 * arrays into a nested serializable object. After loading, AfterSerializeOut restores both lists
 * from those arrays. Clear and StartFromBeginning reset both lists and then the base state.
 */
using UnityEngine;
using System.Xml.Serialization;

namespace flatHeroes
{
	public class ReplayableFollowerTrailBossData : ReplayableEnemyData
	{
		// Not serializable
		[XmlIgnore]
		public ReplayKeyFrameListOneShot<SpawnWeakPointKeyFrame>	m_spawnWeakPointFrames;
		[XmlIgnore]
		public ReplayKeyFrameListProgress<RigidbodyKeyFrame>		m_rigidbodyFrames;

		public ReplayableFollowerTrailBossData()
		{
			m_spawnWeakPointFrames = new ReplayKeyFrameListOneShot<SpawnWeakPointKeyFrame>();
			m_rigidbodyFrames = new ReplayKeyFrameListProgress<RigidbodyKeyFrame>();
		}

		public override void Clear()
		{
			// Clear resets both lists first, then the base's data.
			m_spawnWeakPointFrames.Clear();
			m_rigidbodyFrames.Clear();

			base.Clear();
		}

		public override void StartFromBeginning()
		{
			// StartFromBeginning rewinds both cursors, then the base's state.
			m_spawnWeakPointFrames.StartFromBeginning();
			m_rigidbodyFrames.StartFromBeginning();

			base.StartFromBeginning();
		}

		public override void BeforeSerializeIn()
		{
			serializableData = new SerializableReplayableFollowerTrailBossData(this);
		}

		public override void AfterSerializeOut()
		{
			serializableData.FillInfo(this);
		}

		/// <summary>
		/// Records one weak-point spawn: where it happened and with what delay, stamped with the
		/// recording time.
		/// </summary>
		[System.Serializable]
		public class SpawnWeakPointKeyFrame : ReplayKeyFrame
		{
			public Vector2	m_position;
			public float	m_delay;

			public SpawnWeakPointKeyFrame() { }
			protected SpawnWeakPointKeyFrame(float time, Vector2 position, float delay)
				: base(time)
			{
				this.m_position = position;
				this.m_delay = delay;
			}

			/// <summary>
			/// Takes a Vector3, but the conversion to Vector2 drops z.
			/// </summary>
			public static SpawnWeakPointKeyFrame Generate(float time, Vector3 position, float delay)
			{
				return new SpawnWeakPointKeyFrame(time, position, delay);
			}

			/// <summary>
			/// A null frame means no spawn is due at this time, so nothing happens.
			/// </summary>
			public static void Apply(FollowerTrailBoss target, SpawnWeakPointKeyFrame keyFrame)
			{
				if (keyFrame != null)
				{
					target.SpawnWeakPoint(keyFrame.m_position, keyFrame.m_delay);
				}
			}
		}

		[System.Serializable]
		public class SerializableReplayableFollowerTrailBossData : SerializableReplayableEnemyData
		{
			// Serializable
			// Data for keyframes
			public SpawnWeakPointKeyFrame[] spawnWeakPointFrames;
			public RigidbodyKeyFrame[] rigidbodyFrames;

			public SerializableReplayableFollowerTrailBossData() { }
			/// <summary>
			/// Copies both lists into arrays, which is the form that gets written out.
			/// </summary>
			public SerializableReplayableFollowerTrailBossData(ReplayableFollowerTrailBossData replayData)
				: base(replayData)
			{
				// Create serializable data from replayData
				spawnWeakPointFrames = replayData.m_spawnWeakPointFrames.ToArray();
				rigidbodyFrames = replayData.m_rigidbodyFrames.ToArray();
			}

			/// <summary>
			/// The `as` cast means data of another type fails with a null reference. Restoring does
			/// not rewind the cursors.
			/// </summary>
			public override void FillInfo(ReplayableEnemyData replayData)
			{
				ReplayableFollowerTrailBossData info = replayData as ReplayableFollowerTrailBossData;

				// Fill in replayData with info gotten from serializable data
				info.m_spawnWeakPointFrames.FromArray(spawnWeakPointFrames);
				info.m_rigidbodyFrames.FromArray(rigidbodyFrames);

				base.FillInfo(replayData);
			}
		}
	}
}
