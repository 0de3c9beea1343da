/*
 * Actions that work on physics components. They stop a Rigidbody, interpolate or set its linear or
 * angular velocity, and interpolate a sphere collider's radius or a capsule collider's height.
 * Each interpolation lets its Vector3 or float base compute val in Step and copies val onto the
 * component. OnFinish copies it again after the base has set val to the end value. The collider
 * interpolations can replace their start with the live component value when the action starts.
 */
using UnityEngine;

namespace lemon
{
    /// <summary>
    /// Zeroes both angular and linear velocity, and does so only in OnFinish. It has no Step of its
    /// own here.
    /// </summary>
    public class StopRigidbodyAction : Action
    {
        private Rigidbody m_target;

        public StopRigidbodyAction(Rigidbody target)
        {
            m_target = target;
        }

        protected override void OnFinish()
        {
            m_target.angularVelocity = Vector3.zero;
            m_target.velocity = Vector3.zero;
        }
    }

    public class VelocityInterpolation : Vector3Interpolation
    {
        private Rigidbody m_target;

        /// <summary>
        /// The start is the velocity at construction time, so velocity changes made before the
        /// action starts are not picked up.
        /// </summary>
        public VelocityInterpolation(Rigidbody target, Vector3 end, float time, Ease style)
            : base(target.velocity, end, time, style) 
        {
            m_target = target; 

        }

        public VelocityInterpolation(Rigidbody target, Vector3 start, Vector3 end, float time, Ease style)
            : base(start, end, time, style) 
        {
            m_target = target;
        }

        /// <summary>
        /// base.OnFinish must run first, because it sets val to the end value that is then written.
        /// </summary>
        protected override void OnFinish()
        {
            base.OnFinish();
            m_target.velocity = val;
        }

        /// <summary>
        /// Every step overwrites the body's velocity, so forces applied between steps are replaced
        /// by the interpolated value.
        /// </summary>
        protected override ActionStatus Step()
        {
            ActionStatus state = base.Step();
            m_target.velocity = val;
            return state;
        }
    }

    public class AngularVelocityInterpolation : Vector3Interpolation
    {
        private Rigidbody m_target;

        /// <summary>
        /// The start is the angular velocity read at construction time, not at start.
        /// </summary>
        public AngularVelocityInterpolation(Rigidbody target, Vector3 end, float time, Ease style)
            : base(target.angularVelocity, end, time, style) 
        {
            m_target = target;
        }

        public AngularVelocityInterpolation(Rigidbody target, Vector3 start, Vector3 end, float time, Ease style)
            : base(start, end, time, style)
        {
            m_target = target;
        }

        protected override void OnFinish()
        {
            base.OnFinish();
            m_target.angularVelocity = val;
        }

        /// <summary>
        /// Each step overwrites the angular velocity with the current interpolated value.
        /// </summary>
        protected override ActionStatus Step()
        {
            ActionStatus state = base.Step();
            m_target.angularVelocity = val;
            return state;
        }
    }

    /// <summary>
    /// Sets a Rigidbody's velocity once and ends in that same step.
    /// </summary>
    [System.Serializable]
    public class SetVelocityAction : Action
    {
        public Rigidbody target;
        public Vector3 val;

        public SetVelocityAction(Rigidbody target, Vector3 velocity)
        {
            Set(target, velocity);
        }

        public void Set(Rigidbody target, Vector3 velocity)
        {
            this.target = target;
            this.val = velocity;
        }

        protected override ActionStatus Step()
        {
            target.velocity = val;
            return ActionStatus.Stopped;
        }

        /// <summary>
        /// The inverse is a copy that sets the same velocity on the same body.
        /// </summary>
        public override Action GenerateInverse()
        {
            Action action = new SetVelocityAction(target, val);
            action.CopyAttributes(this);
            return action;
        }
    }

    /// <summary>
    /// Sets a Rigidbody's angular velocity once and ends in that same step.
    /// </summary>
    [System.Serializable]
    public class SetAngularVelocityAction : Action
    {
        public Rigidbody target;
        public Vector3 val;

        public SetAngularVelocityAction(Rigidbody target, Vector3 velocity)
        {
            Set(target, velocity);
        }

        public void Set(Rigidbody target, Vector3 velocity)
        {
            this.target = target;
            this.val = velocity;
        }

        protected override ActionStatus Step()
        {
            target.angularVelocity = val;
            return ActionStatus.Stopped;
        }

        /// <summary>
        /// The inverse is a copy that sets the same angular velocity on the same body.
        /// </summary>
        public override Action GenerateInverse()
        {
            Action action = new SetAngularVelocityAction(target, val);
            action.CopyAttributes(this);
            return action;
        }
    }

    /// <summary>
    /// Interpolates a SphereCollider's radius and writes the value back on every step and at
    /// finish.
    /// </summary>
    [System.Serializable]
    public class SphereColliderRadiusInterpolation : FloatInterpolation
    {
        public SphereCollider target;
        /// <summary>
        /// Neither constructor sets this, so it starts false. When set, OnStart replaces m_start
        /// with the live radius.
        /// </summary>
        public bool useCurrentValueAsStart;

        public SphereColliderRadiusInterpolation(SphereCollider target, float end, float time, Ease style)
            : base(target.radius, end, time, style)
        {
            this.target = target;
        }

        public SphereColliderRadiusInterpolation(SphereCollider target, float start, float end, float time, Ease style)
            : base(start, end, time, style)
        {
            this.target = target;
        }

        /// <summary>
        /// Restarts from the current radius of the given target, which replaces the stored one.
        /// </summary>
        public void Set(SphereCollider target, float end, float time, Ease style)
        {
            this.target = target;
            // The base four-argument Set also sets val to the current radius and resets the
            // accumulated time to zero.
            base.Set(target.radius, end, time, style);
        }

        /// <summary>
        /// Reading the radius here lets each run begin from whatever size the collider has when it
        /// starts.
        /// </summary>
        protected override void OnStart()
        {
            if (useCurrentValueAsStart)
                m_start = target.radius;
        }

        protected override void OnFinish()
        {
            base.OnFinish();
            target.radius = val;
        }

        protected override ActionStatus Step()
        {
            ActionStatus state = base.Step();
            target.radius = val;
            return state;
        }

        /// <summary>
        /// Swaps start and end, takes the opposite ease and keeps the duration. It also carries
        /// over useCurrentValueAsStart, so with that flag on the inverse begins from the live
        /// radius, not the stored end.
        /// </summary>
        public override Action GenerateInverse()
        {
            Ease inverseEase = Easings.GetOpposite(m_ease);

            SphereColliderRadiusInterpolation action = new SphereColliderRadiusInterpolation(target, m_end, m_start, GetTime(), inverseEase);
            action.useCurrentValueAsStart = useCurrentValueAsStart;
            action.CopyAttributes(this);
            return action;
        }
    }

    /// <summary>
    /// Interpolates a CapsuleCollider's height and moves its centre so the chosen pivot end stays
    /// where it is.
    /// </summary>
    [System.Serializable]
    public class CapsuleColliderHeightInterpolation : FloatInterpolation
    {
        public CapsuleCollider target;
        public bool useCurrentValueAsStart;
        /// <summary>
        /// Chooses which end of the capsule stays fixed while the height changes.
        /// </summary>
        public enum ScalePivot
        {
            Center,
            Top,
            Bot
        }
        /// <summary>
        /// Center is the first member, so by default the centre is reset to zero on every step.
        /// </summary>
        public ScalePivot scalePivot;

        public CapsuleColliderHeightInterpolation(CapsuleCollider target, float end, float time, Ease style)
            : base(target.height, end, time, style)
        {
            this.target = target;
        }

        public CapsuleColliderHeightInterpolation(CapsuleCollider target, float start, float end, float time, Ease style)
            : base(start, end, time, style)
        {
            this.target = target;
        }

        /// <summary>
        /// Restarts from the current height of the given target, which replaces the stored one.
        /// </summary>
        public void Set(CapsuleCollider target, float end, float time, Ease style)
        {
            this.target = target;
            base.Set(target.height, end, time, style);
        }

        protected override void OnStart()
        {
            if (useCurrentValueAsStart)
                m_start = target.height;
        }

        protected override void OnFinish()
        {
            base.OnFinish();
            target.height = val;
        }

        protected override ActionStatus Step()
        {
            ActionStatus state = base.Step();
            target.height = val;
            // Shifting the centre by half the height change keeps one end fixed; from height 2 to 1
            // with Bot the centre moves by -0.5 along y.
            switch (scalePivot)
            {
                // Uses the stored start, so with useCurrentValueAsStart the offset is measured
                // from the height at start. Growing from 2 to 3 moves the centre up by 0.5. The
                // centre is written as a whole vector, so any earlier x or z offset is replaced.
                case ScalePivot.Bot:
                    target.center = Vector3.up * -(start - target.height) * 0.5f;
                    break;
                case ScalePivot.Top:
                    target.center = Vector3.up * (start - target.height) * 0.5f;
                    break;
                // Writes the centre to zero on every step, whatever value it held before.
                case ScalePivot.Center:
                    target.center = Vector3.zero;
                    break;
            }
            return state;
        }

        public override Action GenerateInverse()
        {
            Ease inverseEase = Easings.GetOpposite(m_ease);

            // Swaps start and end, takes the opposite ease and keeps the duration. scalePivot is
            // not passed here, so the inverse keeps it only if CopyAttributes carries it.
            CapsuleColliderHeightInterpolation action = new CapsuleColliderHeightInterpolation(target, m_end, m_start, GetTime(), inverseEase);
            action.useCurrentValueAsStart = useCurrentValueAsStart;
            action.CopyAttributes(this);
            return action;
        }
    }
}
