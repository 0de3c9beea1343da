/*
 * Builds two-entry action lists that put something ahead of a given action: DelayedAction puts a
 * WaitAction of the given delay first, and DelayedFrameAction puts Action.dummy first. The given
 * action sits at index 1.
 */
using UnityEngine;

namespace lemon
{
    public class DelayedAction : ActionList
    {
        public DelayedAction(Action action, float delay)
        {
            Add(new WaitAction(delay));
            Add(action);
        }

        /// <summary>
        /// Reads and writes waitTime on the entry at index 0, so it relies on that slot still
        /// holding the WaitAction the constructor added.
        /// </summary>
        public float delayTime
        {
            get
            {
                return (Get(0) as WaitAction).waitTime;
            }
            set
            {
                (Get(0) as WaitAction).waitTime = value;
            }
        }

        /// <summary>
        /// Replaces only index 1 and keeps the delay in place.
        /// </summary>
        public void SetAction(Action action)
        {
            Set(1, action);
        }
    }

    public class DelayedFrameAction : ActionList
    {
        public DelayedFrameAction(Action action)
        {
            Add(Action.dummy);
            Add(action);
        }

        public void SetAction(Action action)
        {
            Set(1, action);
        }
    }
}
