/*
 * Action that explodes a MeshSplitter's pieces away from a Transform's position, which is read at
 * the moment the step runs.
 */
using UnityEngine;

namespace lemon {
    public class ChunksExplodeFromReferenceAction : Action {

        MeshSplitter m_splitter;
        public Transform reference;
        public float power;
        public float veloctiyFactor;

        public ChunksExplodeFromReferenceAction(MeshSplitter splitter, Transform reference, float veloctiyFactor, float power) {
            m_splitter = splitter;
            this.reference = reference;
            this.power = power;
            this.veloctiyFactor = veloctiyFactor;
        }
        protected override ActionStatus Step() {
            // One call performs the whole explosion, and the action then reports Stopped.
            m_splitter.ExplodeOrigin(reference.position, power);
            return ActionStatus.Stopped;
        }
    }
}
