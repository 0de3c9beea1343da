/*
 * Collects GameObjects and destroys all of them in one step, then empties the list when it
 * finishes.
 */
using System.Collections.Generic;
using UnityEngine;

namespace lemon
{
    public class DestroyBunchOfGameObjects : Action
    {
        private List<GameObject> m_objects;

        public DestroyBunchOfGameObjects()
        {
            m_objects = new List<GameObject>();
        }

        public void Add(GameObject objectToDestroy)
        {
            m_objects.Add(objectToDestroy);  
        }

        /// <summary>
        /// Destroys every collected object in one pass and reports Stopped on that step. An empty
        /// list does nothing.
        /// </summary>
        protected override ActionStatus Step()
        {
            for (int i = 0; i < m_objects.Count; i++)
            {
                Object.Destroy(m_objects[i]);
            }
            return ActionStatus.Stopped;
        }

        /// <summary>
        /// After clearing, a later run destroys only objects added after this point.
        /// </summary>
        protected override void OnFinish()
        {
            m_objects.Clear();
        }
    }
}
