/*
 * Ends once the condition delegate returns true or Abort has been called. The delegate is checked
 * on every step.
 */
using System;
using UnityEngine;

namespace lemon
{
    public class WaitUntilSatisfyConditionAction : Action
    {
        public BoolDelegate conditionDelegate;

        private bool m_abort;

        public WaitUntilSatisfyConditionAction(BoolDelegate conditionDelegate)
        {
            this.conditionDelegate = conditionDelegate;
        }

        public void Abort()
        {
            m_abort = true;
        }

        /// <summary>
        /// Resetting on start keeps an earlier Abort from ending a new run.
        /// </summary>
        protected override void OnStart()
        {
            m_abort = false;
        }

        protected override ActionStatus Step()
        {
            // The delegate is evaluated first, so it is still called on the step after Abort.
            return (conditionDelegate() || m_abort) ? ActionStatus.Stopped : ActionStatus.Started;
        }
    }
}
