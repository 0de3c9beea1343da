/*
 * Extends enemy replay data with a one-shot list of super bomb explosions, stored as time-only
 * keyframes. Its serializable form appends their array to the base enemy arrays. The overrides
 * handle the explosion list and then defer to the base.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using UnityEngine;

namespace flatHeroes
{
    public class ReplayableSuperBombData : ReplayableEnemyData
    {
        #region SERIALIZATION STRUCTS

        /// <summary>
        /// The XmlType name keeps this class apart in XML from the seeking mine's explosion
        /// keyframe, which has the same class name.
        /// </summary>
        [Serializable]
        [XmlType("SuperBombExplosionKeyFrame")]
        public class ExplosionKeyFrame : ReplayKeyFrame
        {
            /// <summary>
            /// XmlSerializer needs this public parameterless constructor to rebuild frames.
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

            public static void Apply(SuperBomb target, ExplosionKeyFrame keyFrame)
            {
                if (keyFrame != null)
                {
                    target.TriggerExplosion(null);
                }
            }

            #endregion
        }

        [Serializable]
        public class SerializableReplayableSuperBombData : ReplayableEnemyData.SerializableReplayableEnemyData
        {
            public ExplosionKeyFrame[] explosionFrames;

            public SerializableReplayableSuperBombData()
            { }

            public SerializableReplayableSuperBombData(ReplayableSuperBombData replayData)
                : base(replayData)
            {
                this.explosionFrames = replayData.m_explosionFrames.ToArray();
            }

            override public void FillInfo(ReplayableEnemyData replayData)
            {
                // Requires a ReplayableSuperBombData; any other type makes the cast null and the
                // next line throw.
                ReplayableSuperBombData superBombData = replayData as ReplayableSuperBombData;
                superBombData.m_explosionFrames.FromArray(this.explosionFrames);

                base.FillInfo(replayData);
            }
        }

        #endregion

        [XmlIgnore]
        public ReplayKeyFrameListOneShot<ExplosionKeyFrame> m_explosionFrames;

        public ReplayableSuperBombData()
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
            // Must run before writing XML so the explosion array is included alongside the base
            // arrays.
            serializableData = new SerializableReplayableSuperBombData(this);
        }

        /// <summary>
        /// After reading, serializableData must be the super bomb variant.
        /// </summary>
        override public void AfterSerializeOut()
        {
            (serializableData as SerializableReplayableSuperBombData).FillInfo(this);
        }
    }
}
