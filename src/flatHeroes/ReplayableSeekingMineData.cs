/*
 * Extends enemy replay data with a one-shot list of seeking-mine explosions. Its serializable form
 * adds an explosion array on top of the base enemy arrays. Each override handles the explosion
 * list and then calls the base, so the base lists are still processed.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using UnityEngine;

namespace flatHeroes
{
    public class ReplayableSeekingMineData : ReplayableEnemyData
    {
        #region SERIALIZATION STRUCTS

        /// <summary>
        /// The XmlType name keeps this nested class distinct in XML from the SuperBomb explosion
        /// keyframe, which has the same class name.
        /// </summary>
        [Serializable]
        [XmlType("SeekingMineExplosionKeyFrame")]
        public class ExplosionKeyFrame : ReplayKeyFrame
        {
            /// <summary>
            /// XmlSerializer needs this public parameterless constructor; Generate uses the
            /// protected one.
            /// </summary>
            public ExplosionKeyFrame()
            { }

            protected ExplosionKeyFrame(float time)
                : base(time)
            { }


            #region STATIC METHODS

            public static ExplosionKeyFrame Generate(float time)
            {
                return new ExplosionKeyFrame(time);
            }

            public static void Apply(SeekingMine target, ExplosionKeyFrame keyFrame)
            {
                if (keyFrame != null)
                {
                    target.TriggerExplosion();
                }
            }

            #endregion
        }

        [Serializable]
        public class SerializableReplayableSeekingMineData : ReplayableEnemyData.SerializableReplayableEnemyData
        {
            public ExplosionKeyFrame[] explosionFrames;

            public SerializableReplayableSeekingMineData()
            { }

            public SerializableReplayableSeekingMineData(ReplayableSeekingMineData replayData)
                : base(replayData)
            {
                this.explosionFrames = replayData.m_explosionFrames.ToArray();
            }

            override public void FillInfo(ReplayableEnemyData replayData)
            {
                // The target must be a seeking-mine data object; any other type makes the cast
                // null and the next line throw.
                ReplayableSeekingMineData seekingMineData = replayData as ReplayableSeekingMineData;
                seekingMineData.m_explosionFrames.FromArray(this.explosionFrames);

                base.FillInfo(replayData);
            }
        }

        #endregion

        [XmlIgnore]
        public ReplayKeyFrameListOneShot<ExplosionKeyFrame> m_explosionFrames;

        public ReplayableSeekingMineData()
            : base()
        {
            m_explosionFrames = new ReplayKeyFrameListOneShot<ExplosionKeyFrame>();
        }

        override public void Clear()
        {
            this.m_explosionFrames.Clear();
            base.Clear();
        }

        override public void StartFromBeginning()
        {
            this.m_explosionFrames.StartFromBeginning();
            base.StartFromBeginning();
        }

        override public void BeforeSerializeIn()
        {
            // Replaces the base serializableData with the seeking-mine variant so the explosion
            // array is written too.
            serializableData = new SerializableReplayableSeekingMineData(this);
        }

        /// <summary>
        /// After reading, serializableData must be the seeking-mine variant, otherwise the cast is
        /// null.
        /// </summary>
        override public void AfterSerializeOut()
        {
            (serializableData as SerializableReplayableSeekingMineData).FillInfo(this);
        }
    }
}
