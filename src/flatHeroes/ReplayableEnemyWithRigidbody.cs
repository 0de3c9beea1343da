/*
 * Adds rigidbody velocity recording and replay to the base enemy replay. While recording, each
 * update samples the body's velocities into a progress list, keeping at most one sample per 0.05 s
 * of replay time. While replaying, the velocities blended for the current time are pushed back
 * onto the body.
 */
using UnityEngine;

namespace flatHeroes
{
	public class ReplayableEnemyWithRigidbody : ReplayableEnemy
	{
		private ReplayableEnemyWithRigidbodyData	m_castedData;

		private Rigidbody							m_rigidbody;

		public ReplayableEnemyWithRigidbody(Enemy owner, ReplayableEnemyManager replayableEnemyManager)
			: base(owner, replayableEnemyManager)
		{
			m_castedData = new ReplayableEnemyWithRigidbodyData();
			// The base and this class share one data object, so base and derived keyframes end up
			// in the same recording.
			m_currentReplayData = m_castedData;

			m_rigidbody = m_owner.GetComponent<Rigidbody>();
		}

		public override void DoUpdateRecording()
		{
			base.DoUpdateRecording();

			m_castedData.m_rigidbodyFrames.AddProgressFrame(
				RigidbodyKeyFrame.GenerateKeyFrameFor(m_currentReplayManager.currentTime, m_rigidbody),
				0.05f);
		}

		public override void DoUpdateReplaying()
		{
			base.DoUpdateReplaying();

			RigidbodyKeyFrame.Apply(m_rigidbody, m_castedData.m_rigidbodyFrames.GetNextFrameProgress(m_currentReplayManager.currentTime));
		}

		protected override void SetReplayData(ReplayableEnemyData replayData)
		{
			base.SetReplayData(replayData);

			// The `as` cast yields null if the data is of another type.
			m_castedData = replayData as ReplayableEnemyWithRigidbodyData;
		}
	}
}
