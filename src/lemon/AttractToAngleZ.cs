using UnityEngine;

namespace lemon
{
    /// <summary>
    /// The rotation counterpart of AttractToPosition: pulls the target's local Z angle towards
    /// end (degrees) by changing its Rigidbody's angular velocity, and stops on overshoot,
    /// convergence or maxTime.
    /// </summary>
    public class AttractToAngleZ : Action
    {
        public Transform target;
        public float end;
        public float strenght; //in radians/sec^2
        public float squaredMagnetDistance = 0.0001f;
        public float maxTime = 2f;
        private float m_lastImpulseDir;

        public AttractToAngleZ( Transform target, float end, float strenght )
        {
            this.target = target;
            this.end = end;
            this.strenght = strenght;
        }

        private float Distance()
        {
            return Mathf.DeltaAngle( target.localEulerAngles.z, end ) * Mathf.Deg2Rad;
        }

        protected override void OnStart() {
            m_lastImpulseDir = Mathf.Sign( Distance() );
        }

        protected override ActionStatus Step() {
            float distance = Distance();
            float dir = Mathf.Sign( distance );
            Rigidbody body = target.GetComponent<Rigidbody>();

            if( dir != m_lastImpulseDir || distance * distance < squaredMagnetDistance || accumTime > maxTime ) {
                body.angularVelocity = new Vector3( body.angularVelocity.x, body.angularVelocity.y, 0 );
                return ActionStatus.Stopped;
            }

            float speed = body.angularVelocity.z;
            // Only the share of spin that already turns towards end is kept.
            if( speed * dir < 0 ) {
                speed = 0;
            }
            body.angularVelocity = new Vector3( body.angularVelocity.x, body.angularVelocity.y, speed + dir * m_deltaTime * strenght );
            m_lastImpulseDir = dir;

            return ActionStatus.Started;
        }
    }
}
