/*
 * Action that explodes a MeshSplitter's pieces along the current direction of travel of a given
 * Rigidbody.
 */
using UnityEngine;

namespace lemon {
    public class ChunksExplodeVelocityDirAction : Action {

        MeshSplitter m_splitter;
        public Rigidbody rigidBody;
        public float power;
        public float veloctiyFactor;

        public ChunksExplodeVelocityDirAction(MeshSplitter splitter, Rigidbody original, float veloctiyFactor, float power) {
            m_splitter = splitter;
            rigidBody = original;
            this.power = power;
            this.veloctiyFactor = veloctiyFactor;
        }
        protected override ActionStatus Step() {
            // Only the direction of the velocity is used; a zero velocity normalizes to a zero
            // vector.
            m_splitter.ExplodeDirection(rigidBody.velocity.normalized, power);
            return ActionStatus.Stopped;
        }
    }
}
