/*
 * Replay data for an enemy driven by a Rigidbody, holding its velocity samples in a progress list
 * that XmlSerializer skips. BeforeSerializeIn copies the list into a nested serializable object as
 * an array. After loading, AfterSerializeOut writes that array back into the live list. Clear and
 * StartFromBeginning reset this list and then defer to the base for its own state.
 */
using UnityEngine;
using System.Xml.Serialization;

namespace flatHeroes
{
	[XmlInclude(typeof(ReplayableFollowerTrailBossData))]
	public class ReplayableEnemyWithRigidbodyData : ReplayableEnemyData
	{
		// Not serializable
		[XmlIgnore]
		public ReplayKeyFrameListProgress<RigidbodyKeyFrame> m_rigidbodyFrames;

		public ReplayableEnemyWithRigidbodyData()
		{
			m_rigidbodyFrames = new ReplayKeyFrameListProgress<RigidbodyKeyFrame>();
		}

		public override void Clear()
		{
			// Clear resets this class's list first, then the base's data.
			m_rigidbodyFrames.Clear();

			base.Clear();
		}

		public override void StartFromBeginning()
		{
			m_rigidbodyFrames.StartFromBeginning();

			base.StartFromBeginning();
		}

		public override void BeforeSerializeIn()
		{
			// Takes a snapshot of the current frames; frames added later are not included until
			// this runs again.
			serializableData = new SerializableReplayableEnemyWithRigidbodyData(this);
		}

		public override void AfterSerializeOut()
		{
			serializableData.FillInfo(this);
		}

		[System.Serializable]
		public class SerializableReplayableEnemyWithRigidbodyData : SerializableReplayableEnemyData
		{
			// Serializable
			// Data for keyframes
			public RigidbodyKeyFrame[] rigidbodyFrames;

			public SerializableReplayableEnemyWithRigidbodyData() { }
			public SerializableReplayableEnemyWithRigidbodyData(ReplayableEnemyWithRigidbodyData replayData)
				: base(replayData)
			{
				// Create serializable data from replayData
				rigidbodyFrames = replayData.m_rigidbodyFrames.ToArray();
			}

			/// <summary>
			/// The `as` cast means passing data of another type fails with a null reference.
			/// FromArray does not rewind the cursor, so StartFromBeginning is still needed before
			/// replay.
			/// </summary>
			public override void FillInfo(ReplayableEnemyData replayData)
			{
				ReplayableEnemyWithRigidbodyData info = replayData as ReplayableEnemyWithRigidbodyData;

				// Fill in replayData with info gotten from serializable data
				info.m_rigidbodyFrames.FromArray(rigidbodyFrames);

				base.FillInfo(replayData);
			}
		}
	}
}
