/*
 * Counterpart of ChunksExplodeOriginAction that calls PreExplodeOrigin, with a fixed third
 * argument of 0.5, instead of ExplodeOrigin. It takes an origin point or a followed Transform and
 * can randomize each piece's size and drag. It also adds an extra velocity scaled down by squared
 * distance from the origin, all within one Step.
 */
using UnityEngine;

namespace lemon {
    public class ChunksPreExplodeOriginAction : Action {

        private MeshSplitter m_splitter;

        private Vector3 m_origin;
        private Transform m_originTransform;
        private float m_power;

        private Vector3 m_extraVelocity;

        public bool randomSizes;
        
        public ChunksPreExplodeOriginAction(MeshSplitter splitter, Vector3 origin, float power) {
            m_splitter = splitter;
            Set(origin, power);
        }
        /// <summary>
        /// The transform's position is read at each Step, so the origin follows the transform if it
        /// moves between runs.
        /// </summary>
        public ChunksPreExplodeOriginAction(MeshSplitter splitter, Transform originTransform, float power) {
            m_splitter = splitter;
            Set(originTransform, power);
        }
        public ChunksPreExplodeOriginAction(MeshSplitter splitter, Vector3 origin, float power, Vector3 extraVelocity) {
            m_splitter = splitter;
            Set(origin, power, extraVelocity);
        }
        /// <summary>
        /// None of the Vector3 overloads reset m_originTransform, so once a transform has been set
        /// it overrides these origins.
        /// </summary>
        public void Set(Vector3 origin, float power) {
            
            m_extraVelocity = Vector3.zero;
            m_origin = origin;
            m_power = power;
        }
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

            m_splitter.PreExplodeOrigin(m_origin, m_power, 0.5f);
            if (randomSizes) {
                for (int i = 0; i < m_splitter.numPieces; ++i) {
                    GameObject gObj = m_splitter.pieces[i];
                    // Scale is uniform and random between 0.7 and 1; drag is log10(rand + 10) * 5,
                    // which is roughly 5.15 to 5.21.
                    float rand = Random.Range(0.7f, 1);
                    gObj.transform.localScale = Vector3.one * rand;
                    gObj.GetComponent<Rigidbody>().drag = Mathf.Log10(rand + 10) * 5;
                }
            }

            // Added whether or not randomSizes is set.
            if (m_extraVelocity.sqrMagnitude > 0) {
                for (int i = 0; i < m_splitter.numPieces; ++i) {
                    GameObject gObj = m_splitter.pieces[i];
                    Vector3 pos = gObj.transform.position - m_origin;
                    // Uses m_origin after it has been refreshed from the transform: a piece two
                    // units away gets a quarter of m_extraVelocity, and any piece within one unit
                    // gets all of it.
                    m_splitter.pieces[i].GetComponent<Rigidbody>().velocity += m_extraVelocity / Mathf.Max(pos.sqrMagnitude, 1);
                }
            }
            return ActionStatus.Stopped;
        }
    }
}
