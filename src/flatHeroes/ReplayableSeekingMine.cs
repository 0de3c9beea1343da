/*
 * Adds seeking-mine behaviour to the generic enemy replay. Explosions are recorded as one-shot
 * events and replayed at their times. The mine is paused while the replay clock stands still and
 * resumed once the clock moves again.
 */
using UnityEngine;

namespace flatHeroes
{
    public class ReplayableSeekingMine : ReplayableEnemy
    {
        #region variables

        private ReplayableSeekingMineData m_castedData;
        private SeekingMine m_castedOwner;

        private float m_lastReplayTime;
        private bool m_hasPaused;

        #endregion


        #region constructor

        public ReplayableSeekingMine(Enemy owner, ReplayableEnemyManager replayableEnemyManager)
            : base(owner, replayableEnemyManager)
        {
            m_castedData = new ReplayableSeekingMineData();
            // The typed reference and the base reference point to the same data object, so frames
            // recorded through either end up together.
            m_currentReplayData = m_castedData;
            m_castedOwner = owner as SeekingMine;
        }

        #endregion


        #region ReplayableObject methods

        override public void DoUpdateRecording()
        {
            base.DoUpdateRecording();
        }

        override public void DoUpdateReplaying()
        {
            base.DoUpdateReplaying();

            ReplayableSeekingMineData.ExplosionKeyFrame.Apply(m_castedOwner, m_castedData.m_explosionFrames.GetNextFrameOneShot(m_currentReplayManager.currentTime));

            float currentTime = m_currentReplayManager.currentTime;

            // A stall is two consecutive calls with approximately the same time. For example, 3.0
            // then 3.0 pauses once, and 3.0 then 3.02 resumes once. Because m_lastReplayTime
            // starts at 0, a replay whose first call is at time 0 pauses immediately.
            if (Mathf.Approximately(m_lastReplayTime, currentTime))
            {
                if (m_hasPaused == false)
                {
                    m_hasPaused = true;
                    m_castedOwner.Pause();
                }
            }
            else
            {
                if (m_hasPaused == true)
                {
                    m_hasPaused = false;
                    m_castedOwner.Resume();
                }
            }

            m_lastReplayTime = currentTime;
        }

        override protected void SetReplayData(ReplayableEnemyData replayData)
        {
            base.SetReplayData(replayData);
            // The incoming data must be a ReplayableSeekingMineData; any other type leaves
            // m_castedData null.
            m_castedData = replayData as ReplayableSeekingMineData;
        }

        #endregion


        #region ReplayableSeekingMine methods

        public void RegisterExplosion()
        {
            if (IsRecording() == true)
            {
                m_castedData.m_explosionFrames.AddFrame(
                    ReplayableSeekingMineData.ExplosionKeyFrame.Generate(m_currentReplayManager.currentTime)
                );
            }
        }

        #endregion
    }
}
