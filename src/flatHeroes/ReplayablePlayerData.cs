/*
 * Holds one player's replay: two per-frame lists for transform and rigidbody samples, and three
 * one-shot lists for attacks, dashes and deaths. Each keyframe type builds itself from live state
 * and re-applies itself to a PlayerStats. The lists are excluded from XML. BeforeSerializeIn
 * copies them into the arrays of a SerializableReplayablePlayerData, and AfterSerializeOut copies
 * the arrays back, so the first must run before writing and the second after reading.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using UnityEngine;

namespace flatHeroes
{
    public class ReplayablePlayerData : ReplayData
    {
        #region SERIALIZATION STRUCTS

        [Serializable]
        public class AttackKeyFrame : ReplayKeyFrame
        {
            /// <summary>
            /// XmlSerializer needs a public parameterless constructor to rebuild keyframes;
            /// Generate uses the protected one.
            /// </summary>
            public AttackKeyFrame()
            { }

            protected AttackKeyFrame(float time)
                : base(time)
            { }


            #region STATIC METHODS

            /// <summary>
            /// The target is not read; an attack frame carries only its time.
            /// </summary>
            public static AttackKeyFrame Generate(float time, PlayerStats target)
            {
                return new AttackKeyFrame(time);
            }

            public static void Apply(PlayerStats target, AttackKeyFrame keyFrame)
            {
                if (keyFrame != null)
                {
                    target.c_attackCircle.TriggerAttack();
                }
            }

            #endregion
        }

        [Serializable]
        public class DashKeyFrame : ReplayKeyFrame
        {
            /// <summary>
            /// The direction is two-dimensional: the Vector3 passed to Generate converts implicitly
            /// and drops z.
            /// </summary>
            public Vector2 m_direction;

            public DashKeyFrame()
            { }

            protected DashKeyFrame(float time, Vector3 direction)
                : base(time)
            {
                this.m_direction = direction;
            }


            #region STATIC METHODS

            public static DashKeyFrame Generate(float time, PlayerStats target, Vector3 direction)
            {
                return new DashKeyFrame(time, direction);
            }

            public static void Apply(PlayerStats target, DashKeyFrame keyFrame)
            {
                if (keyFrame != null)
                {
                    target.c_playerMovement.StartDashing(keyFrame.m_direction);
                }
            }

            #endregion
        }

        [Serializable]
        public class DieKeyFrame : ReplayKeyFrame
        {
            private PlayerStats m_killer;
            public PlayerStats.KillCause m_cause;
            public bool m_ghostSpawned;

            public DieKeyFrame()
            { }

            protected DieKeyFrame(float time, PlayerStats killer, PlayerStats.KillCause cause, bool spawnGhost)
                : base(time)
            {
                this.m_killer = killer;
                this.m_cause = cause;
                this.m_ghostSpawned = spawnGhost;
            }


            #region STATIC METHODS

            public static DieKeyFrame Generate(float time, PlayerStats target, PlayerStats killer, PlayerStats.KillCause cause)
            {
                // A ghost is recorded if the player's PlayerGhost forces one or the current game
                // mode allows ghosts, and Apply then uses this stored flag instead of the game
                // mode active at playback.
                bool spawnGhost = target.GetComponent<PlayerGhost>().forceGhost || GameMode.current.allowsGhosts;

                return new DieKeyFrame(time, killer, cause, spawnGhost);
            }

            public static void Apply(PlayerStats target, DieKeyFrame keyFrame)
            {
                if (keyFrame != null)
                {
                    PlayerStats killer = keyFrame.m_killer;
                    // A missing killer falls back to the dying player, so Die always receives a
                    // non-null killer.
                    if (killer == null)
                    {
                        killer = target;
                    }

                    // forceGhost is set and the ghost restarted before Die runs, so the recorded
                    // ghost choice is in place when the death happens.
                    if (keyFrame.m_ghostSpawned == true)
                    {
                        target.GetComponent<PlayerGhost>().forceGhost = true;
                        target.GetComponent<PlayerGhost>().Restart();
                    }

                    target.c_dieAndRespawn.Die(killer, PlayerStats.KillCause.Replay);
                }
            }

            #endregion
        }

        /// <summary>
        /// A plain-array mirror of the five frame lists; this is what gets written to XML.
        /// </summary>
        [Serializable]
        public class SerializableReplayablePlayerData
        {
            public TransformKeyFrame[] transformFrames;
            public RigidbodyKeyFrame[] rigidbodyFrames;
            public AttackKeyFrame[] attackFrames;
            public DashKeyFrame[] dashFrames;
            public DieKeyFrame[] dieFrames;

            public SerializableReplayablePlayerData()
            { }

            public SerializableReplayablePlayerData(ReplayablePlayerData replayData)
            {
                this.transformFrames = replayData.m_transformFrames.ToArray();
                this.rigidbodyFrames = replayData.m_rigidbodyFrames.ToArray();
                this.attackFrames = replayData.m_attackFrames.ToArray();
                this.dashFrames = replayData.m_dashFrames.ToArray();
                this.dieFrames = replayData.m_dieFrames.ToArray();
            }

            /// <summary>
            /// Loads each list in replayData from the matching array, reversing what the
            /// constructor above builds.
            /// </summary>
            public void FillInfo(ReplayablePlayerData replayData)
            {
                replayData.m_transformFrames.FromArray(this.transformFrames);
                replayData.m_rigidbodyFrames.FromArray(this.rigidbodyFrames);
                replayData.m_attackFrames.FromArray(this.attackFrames);
                replayData.m_dashFrames.FromArray(this.dashFrames);
                replayData.m_dieFrames.FromArray(this.dieFrames);
            }
        }

        #endregion

        /// <summary>
        /// XmlIgnore keeps the lists out of the XML; only serializableData carries them.
        /// </summary>
        [XmlIgnore]
        public ReplayKeyFrameListProgress<TransformKeyFrame> m_transformFrames;
        [XmlIgnore]
        public ReplayKeyFrameListProgress<RigidbodyKeyFrame> m_rigidbodyFrames;
        [XmlIgnore]
        public ReplayKeyFrameListOneShot<AttackKeyFrame> m_attackFrames;
        [XmlIgnore]
        public ReplayKeyFrameListOneShot<DashKeyFrame> m_dashFrames;
        [XmlIgnore]
        public ReplayKeyFrameListOneShot<DieKeyFrame> m_dieFrames;

        public SerializableReplayablePlayerData serializableData;

        /// <summary>
        /// Every list is created here, so Clear, StartFromBeginning and the serialize hooks can
        /// assume none is null.
        /// </summary>
        public ReplayablePlayerData()
        {
            m_transformFrames = new ReplayKeyFrameListProgress<TransformKeyFrame>();
            m_rigidbodyFrames = new ReplayKeyFrameListProgress<RigidbodyKeyFrame>();
            m_attackFrames = new ReplayKeyFrameListOneShot<AttackKeyFrame>();
            m_dashFrames = new ReplayKeyFrameListOneShot<DashKeyFrame>();
            m_dieFrames = new ReplayKeyFrameListOneShot<DieKeyFrame>();
        }

        public void Clear()
        {
            this.m_transformFrames.Clear();
            this.m_rigidbodyFrames.Clear();
            this.m_attackFrames.Clear();
            this.m_dashFrames.Clear();
            this.m_dieFrames.Clear();
        }

        public void StartFromBeginning()
        {
            this.m_transformFrames.StartFromBeginning();
            this.m_rigidbodyFrames.StartFromBeginning();
            this.m_attackFrames.StartFromBeginning();
            this.m_dashFrames.StartFromBeginning();
            this.m_dieFrames.StartFromBeginning();
        }

        /// <summary>
        /// Must run before the XML write, since the serializer ignores the lists themselves.
        /// </summary>
        public override void BeforeSerializeIn()
        {
            serializableData = new SerializableReplayablePlayerData(this);
        }

        /// <summary>
        /// Must run after an XML read, once serializableData is filled but the ignored lists are
        /// not.
        /// </summary>
        public override void AfterSerializeOut()
        {
            serializableData.FillInfo(this);
        }
    }
}
