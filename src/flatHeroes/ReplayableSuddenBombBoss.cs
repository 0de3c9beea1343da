/*
 * Replay wrapper for the sudden bomb boss. The Register methods record mini-bomb spawns and big
 * explosions with their positions. During replay these are applied as one-shot events after the
 * base enemy replay step.
 */
using UnityEngine;

namespace flatHeroes
{
    public class ReplayableSuddenBombBoss : ReplayableEnemy
    {
        #region variables

        private ReplayableSuddenBombBossData m_castedData;
        private SuddenBombBoss m_castedOwner;

        #endregion


        #region constructor

        public ReplayableSuddenBombBoss(Enemy owner, ReplayableEnemyManager replayableEnemyManager)
            : base(owner, replayableEnemyManager)
        {
            m_castedData = new ReplayableSuddenBombBossData();
            // Both references share one data object, so frames added through m_castedData are part
            // of the base replay data.
            m_currentReplayData = m_castedData;
            m_castedOwner = owner as SuddenBombBoss;
        }

        #endregion


        #region ReplayableObject methods

        /// <summary>
        /// Does not call the base recording step; everything recorded for this enemy comes from
        /// RegisterSpawnBomb and RegisterBigExplosion.
        /// </summary>
        override public void DoUpdateRecording()
        {
        }

        override public void DoUpdateReplaying()
        {
            base.DoUpdateReplaying();

            // When both are due in the same call, spawns are applied before big explosions.
            ReplayableSuddenBombBossData.SpawnBombKeyFrame.Apply(m_castedOwner, m_castedData.m_spawnBombFrames.GetNextFrameOneShot(m_currentReplayManager.currentTime));
            ReplayableSuddenBombBossData.BigExplosionKeyFrame.Apply(m_castedOwner, m_castedData.m_bigExplosionFrames.GetNextFrameOneShot(m_currentReplayManager.currentTime));
        }

        override protected void SetReplayData(ReplayableEnemyData replayData)
        {
            base.SetReplayData(replayData);
            // Any type other than ReplayableSuddenBombBossData leaves m_castedData null.
            m_castedData = replayData as ReplayableSuddenBombBossData;
        }

        #endregion


        #region ReplayableSuddenBombBoss methods

        /// <summary>
        /// The position is stored as a Vector2, so its z component is not kept.
        /// </summary>
        public void RegisterSpawnBomb(Vector3 position)
        {
            if (IsRecording() == true)
            {
                m_castedData.m_spawnBombFrames.AddFrame(
                    ReplayableSuddenBombBossData.SpawnBombKeyFrame.Generate(m_currentReplayManager.currentTime, position)
                );
            }
        }

        public void RegisterBigExplosion(Vector3 position)
        {
            if (IsRecording() == true)
            {
                m_castedData.m_bigExplosionFrames.AddFrame(
                    ReplayableSuddenBombBossData.BigExplosionKeyFrame.Generate(m_currentReplayManager.currentTime, position)
                );
            }
        }

        #endregion
    }
}
