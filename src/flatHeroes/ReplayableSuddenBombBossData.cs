/*
 * Extends enemy replay data with two one-shot lists: mini-bomb spawns and big explosions. Each
 * frame holds a time and a 2D position that Apply hands back to the boss. The serializable form
 * adds one array per list to the base enemy arrays, and each override handles these two lists
 * before calling the base.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using UnityEngine;

namespace flatHeroes
{
    public class ReplayableSuddenBombBossData : ReplayableEnemyData
    {
        #region SERIALIZATION STRUCTS

        [Serializable]
        public class SpawnBombKeyFrame : ReplayKeyFrame
        {
            /// <summary>
            /// Only x and y are kept; the Vector3 argument to Generate converts implicitly and
            /// loses z.
            /// </summary>
            public Vector2 m_position;

            /// <summary>
            /// XmlSerializer needs this public parameterless constructor to rebuild the frame.
            /// </summary>
            public SpawnBombKeyFrame()
            { }

            protected SpawnBombKeyFrame(float time, Vector2 position)
                : base(time)
            {
                m_position = position;
            }


            #region STATIC METHODS

            public static SpawnBombKeyFrame Generate(float time, Vector3 position)
            {
                return new SpawnBombKeyFrame(time, position);
            }

            public static void Apply(SuddenBombBoss target, SpawnBombKeyFrame keyFrame)
            {
                if (keyFrame != null)
                {
                    target.SpawnMiniBomb(keyFrame.m_position);
                }
            }

            #endregion
        }

        [Serializable]
        public class BigExplosionKeyFrame : ReplayKeyFrame
        {
            /// <summary>
            /// Like the spawn frame, this is a 2D position, so a Vector3 passed to Generate loses
            /// z.
            /// </summary>
            public Vector2 m_position;

            public BigExplosionKeyFrame()
            { }

            protected BigExplosionKeyFrame(float time, Vector2 position)
                : base(time)
            {
                m_position = position;
            }


            #region STATIC METHODS

            public static BigExplosionKeyFrame Generate(float time, Vector3 position)
            {
                return new BigExplosionKeyFrame(time, position);
            }

            public static void Apply(SuddenBombBoss target, BigExplosionKeyFrame keyFrame)
            {
                if (keyFrame != null)
                {
                    target.TriggerExplosion(keyFrame.m_position);
                }
            }

            #endregion
        }

        /// <summary>
        /// What gets written to XML for this boss: the base enemy arrays plus spawn and explosion
        /// arrays built from the live lists.
        /// </summary>
        [Serializable]
        public class SerializableReplayableSuddenBombBossData : ReplayableEnemyData.SerializableReplayableEnemyData
        {
            public SpawnBombKeyFrame[] spawnBombFrames;
            public BigExplosionKeyFrame[] bigExplosionFrames;

            public SerializableReplayableSuddenBombBossData()
            { }

            public SerializableReplayableSuddenBombBossData(ReplayableSuddenBombBossData replayData)
                : base(replayData)
            {
                this.spawnBombFrames = replayData.m_spawnBombFrames.ToArray();
                this.bigExplosionFrames = replayData.m_bigExplosionFrames.ToArray();
            }

            override public void FillInfo(ReplayableEnemyData replayData)
            {
                // The cast requires a ReplayableSuddenBombBossData; with any other type the
                // following lines throw on null.
                ReplayableSuddenBombBossData suddenBombBossData = replayData as ReplayableSuddenBombBossData;
                suddenBombBossData.m_spawnBombFrames.FromArray(this.spawnBombFrames);
                suddenBombBossData.m_bigExplosionFrames.FromArray(this.bigExplosionFrames);

                base.FillInfo(replayData);
            }
        }

        #endregion

        /// <summary>
        /// Ignored by XML and persisted only through serializableData.
        /// </summary>
        [XmlIgnore]
        public ReplayKeyFrameListOneShot<SpawnBombKeyFrame> m_spawnBombFrames;
        [XmlIgnore]
        public ReplayKeyFrameListOneShot<BigExplosionKeyFrame> m_bigExplosionFrames;

        public ReplayableSuddenBombBossData()
            : base()
        {
            m_spawnBombFrames = new ReplayKeyFrameListOneShot<SpawnBombKeyFrame>();
            m_bigExplosionFrames = new ReplayKeyFrameListOneShot<BigExplosionKeyFrame>();
        }

        override public void Clear()
        {
            this.m_spawnBombFrames.Clear();
            this.m_bigExplosionFrames.Clear();
            base.Clear();
        }

        override public void StartFromBeginning()
        {
            this.m_spawnBombFrames.StartFromBeginning();
            this.m_bigExplosionFrames.StartFromBeginning();
            base.StartFromBeginning();
        }

        /// <summary>
        /// Swaps in the boss variant so the spawn and explosion arrays are written with the base
        /// ones; must run before writing XML.
        /// </summary>
        override public void BeforeSerializeIn()
        {
            serializableData = new SerializableReplayableSuddenBombBossData(this);
        }

        /// <summary>
        /// After reading, serializableData must be the boss variant, otherwise the cast is null.
        /// </summary>
        override public void AfterSerializeOut()
        {
            (serializableData as SerializableReplayableSuddenBombBossData).FillInfo(this);
        }
    }
}
