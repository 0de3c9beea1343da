/*
 * Replay wrapper for the targeter. Explosions and get-ready-to-travel moments are recorded as
 * one-shot events and replayed at their times. The targeter is paused while the replay clock
 * stands still and resumed when the clock moves.
 */
using UnityEngine;

namespace flatHeroes
{
    public class ReplayableTargeter : ReplayableEnemy
    {
        #region variables

        private ReplayableTargeterData m_castedData;
        private Targeter m_castedOwner;

        private float m_lastReplayTime;
        private bool m_hasPaused;

        #endregion


        #region constructor

        public ReplayableTargeter(Enemy owner, ReplayableEnemyManager replayableEnemyManager)
            : base(owner, replayableEnemyManager)
        {
            m_castedData = new ReplayableTargeterData();
            m_currentReplayData = m_castedData;
            // The typed and base references share one data object.
            m_castedOwner = owner as Targeter;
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

            // When both are due in the same call, the explosion is applied before the
            // ready-to-travel step.
            ReplayableTargeterData.ExplosionKeyFrame.Apply(m_castedOwner, m_castedData.m_explosionFrames.GetNextFrameOneShot(m_currentReplayManager.currentTime));
            ReplayableTargeterData.ReadyToTravelKeyFrame.Apply(m_castedOwner, m_castedData.m_readyToTravelFrames.GetNextFrameOneShot(m_currentReplayManager.currentTime));

            float currentTime = m_currentReplayManager.currentTime;

            // Stall detection compares the current time with the previous call's time. For
            // example, 5.0 followed by 5.0 pauses once, and 5.0 followed by 5.03 resumes once.
            // Because m_lastReplayTime starts at 0, a first call at time 0 pauses.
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
            // Any other data type leaves m_castedData null.
            m_castedData = replayData as ReplayableTargeterData;
        }

        #endregion


        #region ReplayableTargeter methods

        /// <summary>
        /// Ignored unless recording.
        /// </summary>
        public void RegisterGetReadyToTravel()
        {
            if (IsRecording() == true)
            {
                m_castedData.m_readyToTravelFrames.AddFrame(
                    ReplayableTargeterData.ReadyToTravelKeyFrame.Generate(m_currentReplayManager.currentTime)
                );
            }
        }

        public void RegisterExplosion()
        {
            if (IsRecording() == true)
            {
                m_castedData.m_explosionFrames.AddFrame(
                    ReplayableTargeterData.ExplosionKeyFrame.Generate(m_currentReplayManager.currentTime)
                );
            }
        }

        #endregion
    }
}
