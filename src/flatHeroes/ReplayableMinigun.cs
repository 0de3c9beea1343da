/*
 * Records and replays the positions, rotations and velocities of a minigun's sub squares as one
 * progress keyframe per sample. While recording, samples are kept at most every 0.05 s of replay
 * time. While replaying, the sample pair around the current time is blended onto the sub squares.
 */
using UnityEngine;

namespace flatHeroes
{
	public class ReplayableMinigun : ReplayableEnemy
	{
		private ReplayableMinigunData	m_castedData;
		private MinigunSquared 			m_castedOwner;

		public ReplayableMinigun(Enemy owner, ReplayableEnemyManager replayableEnemyManager)
			: base(owner, replayableEnemyManager)
		{
			m_castedData = new ReplayableMinigunData();
			m_currentReplayData = m_castedData;
			// Null if the owner is not a MinigunSquared.
			m_castedOwner = owner as MinigunSquared;
		}

		public override void DoUpdateRecording()
		{
			base.DoUpdateRecording();

			// When the minigun has no sub squares, an empty frame with null arrays is stored.
			m_castedData.m_subEnemyTransforms.AddProgressFrame(
				ReplayableMinigunData.SubEnemiesTransformKeyFrame.GenerateKeyFrameFor(m_currentReplayManager.currentTime, m_castedOwner),
				0.05f);
		}

		public override void DoUpdateReplaying()
		{
			base.DoUpdateReplaying();

			ReplayableMinigunData.SubEnemiesTransformKeyFrame.Apply(m_castedOwner, m_castedData.m_subEnemyTransforms.GetNextFrameProgress(m_currentReplayManager.currentTime));
		}

		protected override void SetReplayData(ReplayableEnemyData replayData)
		{
			base.SetReplayData(replayData);

			m_castedData = replayData as ReplayableMinigunData;
		}
	}
}
