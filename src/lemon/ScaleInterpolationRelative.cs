using UnityEngine;
using System;

namespace lemon
{
    /// <summary>
    /// Adds an eased amount to the target's local scale instead of setting it, so other scaling of
    /// the target during the interpolation is kept.
    /// </summary>
    [Serializable]
    public class ScaleInterpolationRelative : Vector3Interpolation
    {
        public Transform target;

        private Vector3 m_accumulated;

        public ScaleInterpolationRelative(Transform target, Vector3 end, float time, Ease style) : base(Vector3.zero, end, time, style)
        {
            this.target = target;
        }

        protected override void OnStart()
        {
            m_accumulated = Vector3.zero;
        }

        protected override void OnFinish()
        {
            base.OnFinish();
            Apply();
        }

        protected override ActionStatus Step()
        {
            ActionStatus status = base.Step();
            Apply();
            return status;
        }

        void Apply()
        {
            target.localScale += val - m_accumulated;
            m_accumulated = val;
        }
    }
}
