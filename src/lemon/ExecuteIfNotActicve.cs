/*
 * Calls Execute on another action only when that action is not active, then ends in the same step.
 * A target that is already running is left as it is.
 */
using System;
using UnityEngine;

using lemon;

namespace lemon
{
    /// <summary>
    /// Executes the other action if it is not active and return as ended
    /// </summary>
    public class ExecuteIfNotActicve : Action
    {
        private Action action;
        public bool executeOnSeek;

        public ExecuteIfNotActicve(Action action)
        {
            this.action = action; 
            executeOnSeek = true;
        }

        public ExecuteIfNotActicve(Action action, bool executeOnSeek)
        {
            this.action = action;
            this.executeOnSeek = executeOnSeek;
        }

        /// <summary>
        /// The isActive check runs each time the step runs, so repeated triggers while the target
        /// runs have no effect.
        /// </summary>
        protected override ActionStatus Step()
        {
            if (!action.isActive)
                action.Execute();
            return ActionStatus.Stopped;
        }

        /// <summary>
        /// Takes no time. With executeOnSeek false it reports Stopped without touching the target.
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
