/*
 * Records BomberBoss enemies the same way as any enemy. On playback it applies transform frames
 * with an extra -0.1 argument to TransformKeyFrame.Apply, then fires the recorded death once its
 * time is due.
 */
using System.Xml.Serialization;
using UnityEngine;

namespace flatHeroes
{
	public class ReplayableBomberBoss : ReplayableEnemy
	{
		BomberBoss m_castedOwner;
		
		public ReplayableBomberBoss(Enemy owner, ReplayableEnemyManager replayableEnemyManager):base(owner, replayableEnemyManager)
		{
			m_castedOwner = owner as BomberBoss;
		}

        override public void DoUpdateRecording()
        {
            base.DoUpdateRecording();
        }

		override public void DoUpdateReplaying()
		{
			TransformKeyFrame.Apply(m_transform, m_currentReplayData.m_transformFrames.GetNextFrameProgress(m_currentReplayManager.currentTime), -0.1f);
			// A null one-shot frame means no death is due at this time, and Apply does nothing
			// then.
			ReplayableEnemyData.DieKeyFrame.Apply(m_owner, m_currentReplayData.m_dieFrames.GetNextFrameOneShot(m_currentReplayManager.currentTime));
		}
	}
}
