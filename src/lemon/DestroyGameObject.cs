/*
 * Destroys one GameObject in a single step. The target is given at construction and can be
 * replaced later through Set.
 */
using UnityEngine;

namespace lemon
{
    public class DestroyGameObject : Action
    {
        private GameObject m_target;

        public DestroyGameObject(GameObject target)
        {
            Set(target);
        }

        public void Set(GameObject target)
        {
            m_target = target;
        }

        /// <summary>
        /// Destroys whichever target is set when the step runs.
        /// </summary>
        protected override ActionStatus Step()
        {
            Object.Destroy(m_target);
            return ActionStatus.Stopped;
        }
    }
}
