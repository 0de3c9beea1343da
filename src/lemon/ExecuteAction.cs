/*
 * Starts another action through its Execute and ends in that same step, without waiting for the
 * other action to finish.
 */
using System;
using UnityEngine;

using lemon;

namespace lemon
{
    /// <summary>
    /// Executes the other action and return as ended
    /// </summary>
    public class ExecuteAction : Action
    {
        private Action m_action;
        /// <summary>
        /// When this is false, seeking over this action does not start the wrapped one. The
        /// one-argument constructor sets it true.
        /// </summary>
        public bool executeOnSeek;

        public ExecuteAction(Action action)
        {
            m_action = action;
            executeOnSeek = true;
        }

        public ExecuteAction(Action action, bool executeOnSeek)
        {
            m_action = action;
            this.executeOnSeek = executeOnSeek;
        }

        protected override ActionStatus Step()
        {
            m_action.Execute();
            return ActionStatus.Stopped;
        }

        /// <summary>
        /// Ignores the target time and always reports zero time taken, because this action has no
        /// length.
        /// </summary>
        public override ActionStatus Seek(float time, out float timeTaken)
        {
            timeTaken = 0;
            if (executeOnSeek)
                return Step();
            return ActionStatus.Stopped;
        }
    }
}
