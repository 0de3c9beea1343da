using UnityEngine;
using System;

namespace lemon
{
    /// <summary>
    /// Turns the target about Z towards an angle in degrees by speeding up its Rigidbody's angular
    /// velocity, the way AttractToPosition pulls a position: strenght is an angular acceleration in
    /// radians per second squared. It stops on overshoot, when close enough or after maxTime, and
    /// then snaps to the angle.
    /// </summary>
    [Serializable]
    public class AttractToAngleZ : Action
    {
        public Transform target;
        public float end;
        public float strenght;
        public float minDrag = 0;

        public float magnetAngle = 0.5f;
        public float maxTime = 2f;

        private float m_lastImpulseSign;

        public AttractToAngleZ(Transform target, float end, float strenght)
        {
            DebugTools.AssertWarning(strenght > 0, "strenght should be major than 0.0f");

            this.target = target;
            this.end = end;
            this.strenght = strenght;
        }

        float GetDelta()
        {
            return Mathf.DeltaAngle(target.localEulerAngles.z, end);
        }

        protected override void OnStart()
        {
            m_lastImpulseSign = Mathf.Sign(GetDelta());
        }

        protected override void OnFinish()
        {
            base.OnFinish();

            Vector3 euler = target.localEulerAngles;
            target.localRotation = Quaternion.Euler(euler.x, euler.y, end);
        }

        protected override ActionStatus Step()
        {
            float delta = GetDelta();
            float sign = Mathf.Sign(delta);
            Rigidbody body = target.GetComponent<Rigidbody>();

            if (sign != m_lastImpulseSign || Mathf.Abs(delta) < magnetAngle || accumTime > maxTime)
            {
                body.angularVelocity = Vector3.zero;
                return ActionStatus.Stopped;
            }

            // Keeps only the spin that already turns towards the angle, as AttractToPosition does
            // with velocity.
            Vector3 angularVelocity = body.angularVelocity;
            float drag = Mathf.Clamp01(Mathf.Max(minDrag, angularVelocity.z * sign > 0 ? 1f : 0f));
            angularVelocity.z = angularVelocity.z * drag + sign * m_deltaTime * strenght;
            body.angularVelocity = angularVelocity;

            m_lastImpulseSign = sign;

            return ActionStatus.Started;
        }
    }
}
