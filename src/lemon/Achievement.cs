/*
 * Tracks one achievement's progress and unlocking, reporting to an AchievementManager. Subclasses
 * feed progress through AddCompletion or UpdateCompletion, and reaching 1 unlocks the achievement,
 * which notifies the manager once. When completionStep is below 1, progress is split into evenly
 * spaced checkpoints, and the manager is told each time a new checkpoint is crossed.
 */
using UnityEngine;

namespace lemon
{
    public abstract class Achievement
    {
        AchievementManager m_manager;

        public enum Value { Small, Medium, Big };

        public string name
        {
            get; private set;
        }
        public string details
        {
            get; private set;
        }
        public Value value
        {
            get; private set;
        }
        public bool unlocked
        {
            get; private set;
        }

        public float completion
        {
            get;
            private set;
        }

        private float[] m_completionSteps = null;
        public float completionStep = 1;

        public Achievement(AchievementManager manager, Value value, string name, string details)
        {
            this.name = name;
            this.details = details;
            this.value = value;
            this.unlocked = false;
            m_manager = manager;
        }

        protected void AddCompletion(float additiveCompletion)
        {
            UpdateCompletion(completion + additiveCompletion);
        }

        /// <summary>
        /// Progress of 1 or more unlocks and returns without storing completion. Otherwise the
        /// descending checkpoint list is searched for the highest checkpoint at or below the new
        /// value, and the manager is notified only if the old value was below it. E.g. with steps
        /// 0.75, 0.5, 0.25, 0, going from 0.3 to 0.55 finds 0.5 and notifies; going from 0.55 to
        /// 0.6 also finds 0.5 but does not notify.
        /// </summary>
        protected void UpdateCompletion(float newCompletion)
        {
            if (newCompletion >= 1)
            {
                Unlock();
                return;
            }

            if (completionStep < 1)
            {
                if( m_completionSteps == null )
                    m_completionSteps = GetCompetionSteps(completionStep);

                for (int i = 0; i < m_completionSteps.Length; i++)
                {
                    if (newCompletion >= m_completionSteps[i])
                    {
                        if(completion < m_completionSteps[i])
                        {
                            completion = newCompletion;
                            m_manager.OnCompletionChecpointReached(this);
                        }
                        break;
                    }
                }

                completion = newCompletion;
            }
        }

        /// <summary>
        /// Builds the checkpoints from just under 1 downward. A step of 0.25 gives 0.75, 0.5, 0.25,
        /// 0; a step of 0.3 gives (int)3.33 = 3 entries of about 0.7, 0.4, 0.1.
        /// </summary>
        float[] GetCompetionSteps(float completionStep)
        {
            int steps = (int)(1 / completionStep);
            float[] result = new float[steps];

            float current = 1 - completionStep;
            for(int i = 0; i < steps; ++i)
            {
                result[i] = current;
                current -= completionStep;
            }

            return result;
        }

        protected void Unlock(Event caller)
        {
            Unlock();
        }

        /// <summary>
        /// A second call returns early, so the manager hears of each unlock only once.
        /// </summary>
        protected void Unlock()
        {
            if (unlocked)
                return;

            unlocked = true;

            m_manager.OnUnlock(this);
        }
    }
}
