using System;
using UnityEngine;

namespace lemon
{
    /// <summary>
    /// Rewinds the target action
    /// </summary>
    public class RewindAction : WrapAction
    {
        /// <remarks>
        /// We tried to make a single reverse factor only making the Seek with the correct time, but Actions playing a sound
        /// are not controlled in the seek, so we can't. Instead of that we need to check what is the start time, and use the
        /// timeFactor to everything, it has a more complicated code than just the seek, but it doesn't seem that we have 
        /// another solution.
        /// </remarks>
        public float startTime;
        public bool useCurrrentActionTimeAsStart = true;

        /// <summary>
        /// The rewind speed is this wrapper's timeFactor, which Step passes to the target when it
        /// allows overrides.
        /// </summary>
        public RewindAction(Action target, float rewindFactor) : base(target)
        {
            timeFactor = rewindFactor;
            // For an already running target its current time is captured now, so the rewind starts
            // from that point instead of the time at start.
            if(target.IsActive())
            {
                useCurrrentActionTimeAsStart = false;
                startTime = target.GetAccumTime();
            }
        }

        /// <summary>
        /// The wrapper adopts the target's accumulated time so both clocks agree before rewinding.
        /// </summary>
        protected override void OnStart()
        {
            m_acccumTime = action.GetAccumTime();

            // StartTime Fixed
            if(!useCurrrentActionTimeAsStart && startTime != m_acccumTime)
            {
                float time = 0f;
                action.Seek(startTime, out time);
                m_acccumTime = action.GetAccumTime();
            }


            // A paused target would not advance, so it is resumed before the rewind drives it.
            if (action.status == ActionStatus.Paused)
                action.Resume();
        }

        protected override void OnStop()
        {
            base.OnStop();
        }

        protected override void OnFinish()
        {
            base.OnFinish();
        }

        protected override ActionStatus Step()
        {
            return base.Step();
        }

        public override ActionStatus Seek(float time, out float timeTaken)
        {
            ActionStatus state = base.Seek(time, out timeTaken);

            return state ;
        }
    }
}
