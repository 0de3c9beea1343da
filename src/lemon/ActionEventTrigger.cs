using System;
using UnityEngine;
using lemon;

namespace lemon
{
    /// <summary>
    /// An ActionEventTrigger is a class that subscribes to an already defined lemon Event and starts a given Action
    /// </summary>
    public class ActionEventTrigger
    {
        public Action action;
        private int m_numExecutions;
        public int numTimesToExecute;
        private int m_eventTimeCounter;
        public bool justOnce = true;

        public ActionEventTrigger(Event lemonEvent, Action action)
        {
            this.action = action;

            lemonEvent.Subscribe(new EventDelegate(OnEvent));
        }

        /// <summary>
        /// The first numTimesToExecute events are skipped; with justOnce the action then runs on
        /// one event only.
        /// </summary>
        protected void OnEvent(Event gameEvent)
        {
            if (m_eventTimeCounter >= numTimesToExecute)
            {
                if (!justOnce || m_numExecutions < 1)
                {

                    action.Execute();
                    m_numExecutions++;
                }
            }
            // The counter grows on every event, including skipped ones, so the threshold compares
            // against all events received.
            m_eventTimeCounter++;

        }
    }
}
