/*
 * Action that explodes a MeshSplitter's pieces from an origin point or from a followed Transform.
 * It can then give each piece a random size and drag, and add an extra velocity that weakens with
 * squared distance from the origin. Set reconfigures the action between runs, and all of the work
 * happens in one Step.
 */
using UnityEngine;

namespace lemon {
    public class ChunksExplodeOriginAction : Action {

        private MeshSplitter m_splitter;

        private Vector3 m_origin;
        private Transform m_originTransform;
        private float m_power;

        private Vector3 m_extraVelocity;

        /// <summary>
        /// When true, Step gives each piece a random uniform scale between 0.7 and 1, with a drag
        /// that matches that scale.
        /// </summary>
        public bool randomSizes;
        
        public ChunksExplodeOriginAction(MeshSplitter splitter, Vector3 origin, float power = 0) {
            m_splitter = splitter;
            Set(origin, power);
        }
        public ChunksExplodeOriginAction(MeshSplitter splitter, Transform originTransform, float power) {
            m_splitter = splitter;
            Set(originTransform, power);
        }
        public ChunksExplodeOriginAction(MeshSplitter splitter, Vector3 origin, float power, Vector3 extraVelocity) {
            m_splitter = splitter;
            Set(origin, power, extraVelocity);
        }
        /// <summary>
        /// The Vector3 overloads don't clear m_originTransform, so a transform set earlier still
        /// takes priority in Step.
        /// </summary>
        public void Set(Vector3 origin, float power) {
            
            m_extraVelocity = Vector3.zero;
            m_origin = origin;
            m_power = power;
        }
        /// <summary>
        /// Leaves m_origin as it was; Step copies the transform's position into it on each run.
        /// </summary>
        public void Set(Transform originTransform, float power) {
            m_extraVelocity = Vector3.zero;
            m_originTransform = originTransform;
            m_power = power;
        }
        public void Set(Vector3 origin, float power, Vector3 extraVelocity) {
            m_extraVelocity = extraVelocity;
            m_origin = origin;
            m_power = power;
        }
        protected override ActionStatus Step() {
            
            if (m_originTransform != null)
                m_origin = m_originTransform.transform.position;

            m_splitter.ExplodeOrigin(m_origin, m_power);
            if (randomSizes) {
                for (int i = 0; i < m_splitter.numPieces; ++i) {
                    GameObject gObj = m_splitter.pieces[i];
                    float rand = Random.Range(0.7f, 1);
                    gObj.transform.localScale = Vector3.one * rand;
                    // Drag grows slightly with size: rand 0.7 gives log10(10.7) * 5 ≈ 5.15, and
                    // rand 1 gives log10(11) * 5 ≈ 5.21.
                    gObj.GetComponent<Rigidbody>().drag = Mathf.Log10(rand + 10) * 5;
                }
            }

            // Extra velocity is added whether or not sizes were randomized.
            if (m_extraVelocity.sqrMagnitude > 0) {
                for (int i = 0; i < m_splitter.numPieces; ++i) {
                    GameObject gObj = m_splitter.pieces[i];
                    Vector3 pos = gObj.transform.position - m_origin;
                    // Dividing by the squared distance, floored at 1, gives the full extra
                    // velocity within one unit and a ninth of it at three units.
                    m_splitter.pieces[i].GetComponent<Rigidbody>().velocity += m_extraVelocity / Mathf.Max(pos.sqrMagnitude, 1);
                }
            }
            return ActionStatus.Stopped;
        }
    }
}
