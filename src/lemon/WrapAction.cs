using System;
using UnityEngine;

using lemon;

namespace lemon
{
    /// <summary>
    /// A WrapAction creates a wrapper that don't modifies the time
    /// of the action that wrapps. It's only purpose is to wrap another action to give it
    /// new properties
    /// </summary>
    /// <remarks>
    /// A new use to add is an action paused without calling the pause in the sons actions.
    /// This action is still being used, but you can implement a new wrap action that only
    /// wrap the action to pause it.
    /// 
    /// Also, you could make a wrap action that changes the timeMode of the derived action.
    /// </remarks>
    public class WrapAction : Action
    {
        public Action action;

        protected TimeMode m_previousActionTimeMode;

        public WrapAction(Action action)
        {
            this.action = action;
        }
        
        public WrapAction()
        {
        }

        public void SetAction(Action action)
        {
            this.action = action;
        }

        protected override void OnStart()
        {
            action.Start();
        }

        protected override void OnStop()
        {
            OnFinish();

            if (action != null)
            {
                action.Stop();
            }
        }


        /// <summary>
        /// The wrapped action's time settings are overridden only for this update and restored
        /// afterwards, so its own settings survive the wrap.
        /// </summary>
        protected override ActionStatus Step()
        {
            if (action == null)
            {
                 UnityEngine.Debug.Log("CUAC");
            }

            float factor = action.timeFactor;
            TimeMode actionTimeMode = action.timeMode;

            if (action.timeOptionsCanBeOverriden)
            {
                action.timeFactor = timeFactor;
                action.timeMode = timeMode;
            }

            ActionStatus state = action.Update();

            // Changed for this action to behave like a normal action.
            if (state == ActionStatus.Paused)
                state = ActionStatus.Started;

            action.timeFactor = factor;
            action.timeMode = actionTimeMode;

            return state;
        }

        /// <summary>
        /// Status is taken from the wrapped action's seek; finishing is only signalled through
        /// OnFinish when it reports Stopped.
        /// </summary>
        public override ActionStatus Seek(float time, out float timeTaken)
        {
            m_acccumTime = time;

            if (action == null)
            {
                UnityEngine.Debug.Break();
                UnityEngine.Debug.Log("Action null!");
                timeTaken = 0;
                return ActionStatus.Stopped;
            }
            ActionStatus state = action.Seek(time, out timeTaken);

            m_status = state;
            if (state == ActionStatus.Stopped)
            {
                OnFinish();
            }

            return state;
        }
    }
}
