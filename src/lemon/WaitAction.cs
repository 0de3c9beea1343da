/*
 * Waits until accumulated time reaches waitTime, or until Abort is called, then ends. Seeking
 * clamps the time into that span.
 */
using System;
using UnityEngine;

namespace lemon
{
    public class WaitAction : Action
    {
    	public float waitTime;

        private bool m_abort;

        public WaitAction(float time)
        {
            waitTime = time;
        }

        public void Set(float time)
        {
            waitTime = time;
        }

        public void Abort()
        {
            m_abort = true;
        }

        /// <summary>
        /// Clearing the flag on start means an Abort from an earlier run cannot end a new run at
        /// once.
        /// </summary>
        protected override void OnStart()
        {
            m_abort = false;
        }

        protected override ActionStatus Step()
        {
            // A waitTime of 0 or less ends the wait on the first step.
            return (GetAccumTime() >= waitTime || m_abort) ? ActionStatus.Stopped : ActionStatus.Started;
        }

        public override Action GenerateInverse()
        {
            Action action = new WaitAction(waitTime);
            action.CopyAttributes(this);
            return action;
        }

        public override ActionStatus Seek(float seekTime, out float timeTaken)
        {
            // For example, with waitTime 2, a seek to 3 gives 2 and Stopped, and a seek to -1
            // gives 0 and Started.
            m_acccumTime = UnityEngine.Mathf.Clamp(seekTime, 0f, waitTime);
            timeTaken = m_acccumTime;
            return (m_acccumTime >= waitTime) ? ActionStatus.Stopped : ActionStatus.Started;
        }

    }
}
