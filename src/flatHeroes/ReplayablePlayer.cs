/*
 * Records and replays one player's motion and actions against a ReplayManager clock. While
 * recording, DoUpdate samples the transform and rigidbody on each call, and the Register methods
 * append attack, dash and death events. While replaying, DoUpdate feeds the frames due at the
 * manager's current time back into the transform, the rigidbody and the player components. Each
 * Start method stops the other mode first, and replaying locks the player's movement and attack
 * input until StopReplaying.
 */
using UnityEngine;

namespace flatHeroes
{
    public class ReplayablePlayer : MonoBehaviour, ReplayableObject<ReplayablePlayerData>
    {
        #region variables

        /// <summary>
        /// This object is shared between modes: StartReplaying replaces it with the caller's data,
        /// so a later StartRecording clears that caller's object.
        /// </summary>
        private ReplayablePlayerData m_currentReplayData = new ReplayablePlayerData();

        private bool m_isRecording;
        private bool m_isReplaying;
        private ReplayManager m_currentReplayManager;

        private PlayerStats m_playerOwner;
        private Rigidbody m_rigidbody;

        #endregion

        #region Mono

        /// <summary>
        /// Components are looked up here, so StartReplaying and StopReplaying, which use
        /// m_playerOwner, need Awake to have run.
        /// </summary>
        private void Awake()
        {
            m_playerOwner = GetComponent<PlayerStats>();
            m_rigidbody = GetComponent<Rigidbody>();
        }

        #endregion

        #region ReplayableObject methods

        public void DoUpdate()
        {
            if (m_isRecording)
            {
                // Both lists get one frame per DoUpdate call, stamped with the manager's time, so
                // the sample rate follows how often DoUpdate is driven.
                m_currentReplayData.m_transformFrames.AddProgressFrame(
                    TransformKeyFrame.GenerateKeyFrameFor(m_currentReplayManager.currentTime, transform)
                );
                m_currentReplayData.m_rigidbodyFrames.AddProgressFrame(
                    RigidbodyKeyFrame.GenerateKeyFrameFor(m_currentReplayManager.currentTime, m_rigidbody)
                );
            }
            else if (m_isReplaying)
            {
                TransformKeyFrame.Apply(transform, m_currentReplayData.m_transformFrames.GetNextFrameProgress(m_currentReplayManager.currentTime));
                RigidbodyKeyFrame.Apply(m_rigidbody, m_currentReplayData.m_rigidbodyFrames.GetNextFrameProgress(m_currentReplayManager.currentTime));
                // The one-shot Apply methods do nothing when given a null frame, so an event fires
                // only on calls where a frame is returned.
                ReplayablePlayerData.AttackKeyFrame.Apply(m_playerOwner, m_currentReplayData.m_attackFrames.GetNextFrameOneShot(m_currentReplayManager.currentTime));
                ReplayablePlayerData.DashKeyFrame.Apply(m_playerOwner, m_currentReplayData.m_dashFrames.GetNextFrameOneShot(m_currentReplayManager.currentTime));
                ReplayablePlayerData.DieKeyFrame.Apply(m_playerOwner, m_currentReplayData.m_dieFrames.GetNextFrameOneShot(m_currentReplayManager.currentTime));
            }
        }

        #endregion

        #region ReplayablePlayer methods

        public void RegisterAttack()
        {
            // Calls made while not recording, including during replay, are ignored.
            if (m_isRecording)
            {
                m_currentReplayData.m_attackFrames.AddFrame(
                    ReplayablePlayerData.AttackKeyFrame.Generate(m_currentReplayManager.currentTime, m_playerOwner)
                );
            }
        }

        public void RegisterDash(Vector3 dashDirection)
        {
            if (m_isRecording)
            {
                m_currentReplayData.m_dashFrames.AddFrame(
                    ReplayablePlayerData.DashKeyFrame.Generate(m_currentReplayManager.currentTime, m_playerOwner, dashDirection)
                );
            }
        }

        public void RegisterDie(PlayerStats killer, PlayerStats.KillCause cause)
        {
            if (m_isRecording)
            {
                m_currentReplayData.m_dieFrames.AddFrame(
                    ReplayablePlayerData.DieKeyFrame.Generate(m_currentReplayManager.currentTime, m_playerOwner, killer, cause)
                );
            }
        }

        #endregion

        #region ReplayableObject<ReplayablePlayerData> methods

        public bool IsRecording()
        {
            return this.m_isRecording;
        }

        public bool IsReplaying()
        {
            return this.m_isReplaying;
        }

        public bool IsReplayPaused()
        {
            // Outside replay this is always false; during replay it is true only in the
            // ReplayPaused or ReplayStoppedAfterPauseTime states.
            if (IsReplaying() == true)
            {
                return
                    m_currentReplayManager.state == ReplayManager.State.ReplayPaused
                    || m_currentReplayManager.state == ReplayManager.State.ReplayStoppedAfterPauseTime;
            }

            return false;
        }

        public void StartRecording(ReplayManager replayManager)
        {
            // Stopping replay first unlocks input even if no replay was running; the current data
            // object is then cleared rather than replaced.
            StopReplaying();
            this.m_isRecording = true;
            m_currentReplayManager = replayManager;
            m_currentReplayData.Clear();
        }

        /// <summary>
        /// Returns the live object, not a copy, so the next StartRecording clears what a caller is
        /// still holding.
        /// </summary>
        public ReplayablePlayerData GetRecordedData()
        {
            return this.m_currentReplayData;
        }

        public void StartReplaying(ReplayManager replayManager, ReplayablePlayerData replayData)
        {
            StopRecording();
            // Movement and attack-circle input are locked so the replayed frames drive the player;
            // StopReplaying unlocks both.
            m_playerOwner.c_playerInput.LockInput(m_playerOwner.c_playerMovement);
            m_playerOwner.c_playerInput.LockInput(m_playerOwner.c_attackCircle);
            this.m_isReplaying = true;
            this.m_currentReplayData = replayData;
            m_currentReplayManager = replayManager;
            // Rewinds every frame list so playback begins at the first frame.
            m_currentReplayData.StartFromBeginning();
        }

        public void StopRecording()
        {
            this.m_isRecording = false;
        }

        public void StopReplaying()
        {
            m_playerOwner.c_playerInput.UnlockInput(m_playerOwner.c_playerMovement);
            m_playerOwner.c_playerInput.UnlockInput(m_playerOwner.c_attackCircle);
            this.m_isReplaying = false;
        }

        #endregion
    }
}
