/*
 * Action that calls PreExplodeOrigin on a MeshSplitter from a Transform's position, read when it
 * runs, with the third argument fixed at 0.5.
 */
using UnityEngine;

namespace lemon {
    public class ChunksPreExplodeFromReferenceAction : Action {

        MeshSplitter m_splitter;
        public Transform reference;
        public float power;

        public ChunksPreExplodeFromReferenceAction(MeshSplitter splitter, Transform reference, float power) {
            m_splitter = splitter;
            this.reference = reference;
            this.power = power;
        }
        protected override ActionStatus Step() {
            m_splitter.PreExplodeOrigin(reference.position, power, 0.5f);
            return ActionStatus.Stopped;
        }
    }
}
