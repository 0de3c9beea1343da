/*
 * Parallel action list that gives each MeshSplitter piece a delayed push and spin when it starts.
 * The delays are timed so that pieces farther from the origin react later, like a front moving
 * outward at expansionSpeed. All child actions are built in OnStart from where the pieces are at
 * that moment.
 */
using UnityEngine;

namespace lemon {
    public class ChunksImplodeAction : ActionParallelList {

        private MeshSplitter m_splitter;

        private Vector3 m_origin;
        private float m_power;
        private float m_expansionSpeed;

        public ChunksImplodeAction(MeshSplitter splitter, Vector3 origin, float power, float expansionSpeed) {
            m_splitter = splitter;
            Set(origin, power, expansionSpeed);
        }
        public void Set(Vector3 origin, float power, float expansionSpeed) {

            m_origin = origin;
            m_power = power;
            m_expansionSpeed = expansionSpeed;

        }

        protected override void OnStart() {
            float spread = 0.5f;
            
            //reset rigidBodies velocities for instant repeatable results
            for (int i = 0; i < m_splitter.numPieces; ++i) {
                Rigidbody rb = m_splitter.pieces[i].GetComponent<Rigidbody>();
                rb.velocity = Vector3.zero;
                rb.angularVelocity = Vector3.zero;
            }

            for (int i = 0; i < m_splitter.numPieces; ++i) {
                var dir = m_splitter.pieces[i].transform.position - m_origin;
                float distance = dir.magnitude;
                dir.Normalize();
                //randomly offsetting direction
                dir += new Vector3(Random.Range(-spread, spread), Random.Range(-spread, spread), Random.Range(-spread, spread));
                Rigidbody body = m_splitter.pieces[i].GetComponent<Rigidbody>();
                SetVelocityAction setVelocityAction = new SetVelocityAction(body, dir * m_power);
                SetAngularVelocityAction setAngularVelocityAction = new SetAngularVelocityAction(body, new Vector3(0, 0, Random.Range(-spread, spread) * dir.sqrMagnitude * m_power * m_power));
                // The delay is the time a front moving at m_expansionSpeed takes to reach the
                // piece: 2 units at speed 4 gives 0.5 s.
                float delay = distance / m_expansionSpeed;
                Add(new DelayedAction(setVelocityAction, delay));
                Add(new DelayedAction(setAngularVelocityAction, delay));
            }
            // Runs only after every delayed child has been added to the list.
            base.OnStart();
        }

    }
}
