/*
 * Extends enemy replay data with two time-only one-shot lists, explosions and get-ready-to-travel
 * events, whose Apply methods call the matching Targeter action. The serializable form adds one
 * array per list to the base enemy arrays. Each override handles these lists first and then calls
 * the base. BeforeSerializeIn must run before writing XML and AfterSerializeOut after reading.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using UnityEngine;

namespace flatHeroes
{
    public class ReplayableTargeterData : ReplayableEnemyData
    {
        #region SERIALIZATION STRUCTS

        [Serializable]
        public class ExplosionKeyFrame : ReplayKeyFrame
        {
            /// <summary>
            /// XmlSerializer needs this public parameterless constructor to rebuild the frame.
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

            public static void Apply(Targeter target, ExplosionKeyFrame keyFrame)
            {
                if (keyFrame != null)
                {
                    target.TriggerExplosion();
                }
            }

            #endregion
        }

        [Serializable]
        public class ReadyToTravelKeyFrame : ReplayKeyFrame
        {
            /// <summary>
            /// XmlSerializer needs this public parameterless constructor to rebuild the frame.
            /// </summary>
            public ReadyToTravelKeyFrame()
            { }

            protected ReadyToTravelKeyFrame(float time)
                : base(time)
            { }


            #region STATIC METHODS

            public static ReadyToTravelKeyFrame Generate(float time)
            {
                return new ReadyToTravelKeyFrame(time);
            }

            public static void Apply(Targeter target, ReadyToTravelKeyFrame keyFrame)
            {
                if (keyFrame != null)
                {
                    target.GetReadyToTravel();
                }
            }

            #endregion
        }

        /// <summary>
        /// What gets written to XML for a targeter: the base enemy arrays plus the explosion and
        /// ready-to-travel arrays.
        /// </summary>
        [Serializable]
        public class SerializableReplayableTargeterData : ReplayableEnemyData.SerializableReplayableEnemyData
        {
            public ExplosionKeyFrame[] explosionFrames;
            public ReadyToTravelKeyFrame[] readyToTravelFrames;

            public SerializableReplayableTargeterData()
            { }

            public SerializableReplayableTargeterData(ReplayableTargeterData replayData)
                : base(replayData)
            {
                this.explosionFrames = replayData.m_explosionFrames.ToArray();
                this.readyToTravelFrames = replayData.m_readyToTravelFrames.ToArray();
            }

            override public void FillInfo(ReplayableEnemyData replayData)
            {
                // The cast requires a ReplayableTargeterData; otherwise the next line throws on
                // null.
                ReplayableTargeterData targeterData = replayData as ReplayableTargeterData;
                targeterData.m_explosionFrames.FromArray(this.explosionFrames);
                targeterData.m_readyToTravelFrames.FromArray(this.readyToTravelFrames);

                base.FillInfo(replayData);
            }
        }

        #endregion

        /// <summary>
        /// Both lists are ignored by XML and persisted only through serializableData.
        /// </summary>
        [XmlIgnore]
        public ReplayKeyFrameListOneShot<ExplosionKeyFrame> m_explosionFrames;
        [XmlIgnore]
        public ReplayKeyFrameListOneShot<ReadyToTravelKeyFrame> m_readyToTravelFrames;

        /// <summary>
        /// Both lists are created after the base constructor, so neither is null when Clear or
        /// StartFromBeginning runs.
        /// </summary>
        public ReplayableTargeterData()
            : base()
        {
            m_explosionFrames = new ReplayKeyFrameListOneShot<ExplosionKeyFrame>();
            m_readyToTravelFrames = new ReplayKeyFrameListOneShot<ReadyToTravelKeyFrame>();
        }

        override public void Clear()
        {
            this.m_explosionFrames.Clear();
            this.m_readyToTravelFrames.Clear();
            base.Clear();
        }

        override public void StartFromBeginning()
        {
            this.m_explosionFrames.StartFromBeginning();
            this.m_readyToTravelFrames.StartFromBeginning();
            base.StartFromBeginning();
        }

        override public void BeforeSerializeIn()
        {
            // Replaces serializableData with the targeter variant so both event arrays are
            // written.
            serializableData = new SerializableReplayableTargeterData(this);
        }

        /// <summary>
        /// After reading, serializableData must be the targeter variant.
        /// </summary>
        override public void AfterSerializeOut()
        {
            (serializableData as SerializableReplayableTargeterData).FillInfo(this);
        }
    }
}
