/*
 * Replay wrapper for the super bomb. Its explosions are recorded as one-shot events through
 * RegisterExplosion and triggered again during replay, after the base enemy replay step has run.
 */
using UnityEngine;

namespace flatHeroes
{
    public class ReplayableSuperBomb : ReplayableEnemy
    {
        #region variables

        private ReplayableSuperBombData m_castedData;
        private SuperBomb m_castedOwner;

        private float m_lastReplayTime;
        private bool m_hasPaused;

        #endregion


        #region constructor

        public ReplayableSuperBomb(Enemy owner, ReplayableEnemyManager replayableEnemyManager)
            : base(owner, replayableEnemyManager)
        {
            m_castedData = new ReplayableSuperBombData();
            // The typed and base references share one data object, so explosion frames land in the
            // base replay data.
            m_currentReplayData = m_castedData;
            m_castedOwner = owner as SuperBomb;
        }

        #endregion


        #region ReplayableObject methods

        /// <summary>
        /// Adds nothing beyond the base per-frame recording.
        /// </summary>
        override public void DoUpdateRecording()
        {
            base.DoUpdateRecording();
        }

        override public void DoUpdateReplaying()
        {
            base.DoUpdateReplaying();

            ReplayableSuperBombData.ExplosionKeyFrame.Apply(m_castedOwner, m_castedData.m_explosionFrames.GetNextFrameOneShot(m_currentReplayManager.currentTime));

            float currentTime = m_currentReplayManager.currentTime;

            if (Mathf.Approximately(m_lastReplayTime, currentTime))
            {
                if (m_hasPaused == false)
                {
                    m_hasPaused = true;
                }
            }
            else
            {
                if (m_hasPaused == true)
                {
                    m_hasPaused = false;
                }
            }

            m_lastReplayTime = currentTime;
        }

        override protected void SetReplayData(ReplayableEnemyData replayData)
        {
            base.SetReplayData(replayData);
            // Replay data of any other type leaves m_castedData null.
            m_castedData = replayData as ReplayableSuperBombData;
        }

        #endregion


        #region ReplayableSuperBomb methods

        public void RegisterExplosion()
        {
            // Ignored unless recording; each call adds one frame stamped with the manager's
            // current time.
            if (IsRecording() == true)
            {
                m_castedData.m_explosionFrames.AddFrame(
                    ReplayableSuperBombData.ExplosionKeyFrame.Generate(m_currentReplayManager.currentTime)
                );
            }
        }

        #endregion
    }
}
