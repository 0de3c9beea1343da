/*
 * Calls ExecuteMolon on another action and ends at once. It follows the same pattern as
 * ExecuteAction but uses that other entry point.
 */
using System;
using UnityEngine;

using lemon;

namespace lemon
{
    /// <summary>
    /// Executes the other action molon style and return as ended
    /// </summary>
    public class ExecuteMolonAction : Action
    {
        private Action m_action;
        public bool executeOnSeek;

        public ExecuteMolonAction(Action action)
        {
            m_action = action;
            executeOnSeek = true;
        }

        public ExecuteMolonAction(Action action, bool executeOnSeek)
        {
            m_action = action;
            this.executeOnSeek = executeOnSeek;
        }

        /// <summary>
        /// Fires ExecuteMolon and reports Stopped, so this action never waits for the target.
        /// </summary>
        protected override ActionStatus Step()
        {
            m_action.ExecuteMolon();
            return ActionStatus.Stopped;
        }

        /// <summary>
        /// Reports zero time taken. executeOnSeek decides whether seeking over this action fires
        /// the target.
        /// </summary>
        public override ActionStatus Seek(float time, out float timeTaken)
        {
            timeTaken = 0;
            if(executeOnSeek)
                return Step();
            return ActionStatus.Stopped;
        }

    }
}
