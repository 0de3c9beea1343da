/*
 * Moves a Transform over time along simple paths: a sine swing on one axis, a circle in the plane
 * across an axis, and a decaying buzz along a direction. Each Step works out the position from
 * elapsed time, writes it while keeping the other coordinates, and reports Stopped once its
 * duration is reached. The circle writes local position and can land on the exact end angle in
 * OnFinish. The buzz puts the target back at its start position when it finishes.
 */
using UnityEngine;

namespace lemon
{
    /// <summary>
    /// Swings one world-space coordinate around the value that coordinate had when the action was
    /// built.
    /// </summary>
    public class MovementSinAction : Action
    {
        private UnityEngine.Transform m_target;

        /// <summary>
        /// Captured in the constructor, not at start, so every run swings around that first
        /// position even if the target has moved since.
        /// </summary>
        public float m_originPos;
        public float frequencyFactor;
        public float amplitude;
        public Axis m_axe;
        public float m_time;
        
        public MovementSinAction(Transform target, Axis axe, float time, float frequencyFactor, float amplitude)
        {
            m_target = target;
            m_time = time;
            m_axe = axe;

            this.frequencyFactor = frequencyFactor;
            this.amplitude = amplitude;

            switch (m_axe)
            {
                case Axis.X:
                    m_originPos = m_target.position.x;
                    break;
                case Axis.Y:
                    m_originPos = m_target.position.y;
                    break;
                case Axis.Z:
                    m_originPos = m_target.position.z;
                    break;
            }
        }

        protected override ActionStatus Step()
        {
            // Active time drives the phase. With frequencyFactor 2 and amplitude 0.5 the
            // coordinate moves within ±0.5 of the origin, and one full cycle takes π of active
            // time.
            float gameTime = GetActiveTime();

            float posValue = m_originPos + Mathf.Sin(gameTime * frequencyFactor) * amplitude;

            switch (m_axe)
            {
                case Axis.X:
                    m_target.position = new Vector3(posValue, m_target.position.y, m_target.position.z);
                    break;
                case Axis.Y:
                    m_target.position = new Vector3(m_target.position.x, posValue, m_target.position.z);
                    break;
                case Axis.Z:
                    m_target.position = new Vector3(m_target.position.x, m_target.position.y, posValue);
                    break;
            }

            // The step that reaches m_time still writes its position before reporting Stopped.
            // Nothing snaps the target to a final value.
            return (gameTime >= m_time) ? ActionStatus.Stopped : ActionStatus.Started;
        }

    }

    /// <summary>
    /// Moves a Transform around a circle in the plane across m_axe. One lap takes roundTime, and an
    /// ease shapes the speed within each lap.
    /// </summary>
    public class MovementCircleAction : Action
    {
        private UnityEngine.Transform m_target;

        /// <summary>
        /// These two fields hold the circle centre on the two moving coordinates. Set lowers the
        /// cos coordinate by the radius, so angle 0 falls exactly on the initial position.
        /// </summary>
        public float m_originPosSin;
        public float m_originPosCos;
        public float radious;
        private Axis m_axe;
        public float m_time;
        public float roundTime;
        /// <summary>
        /// Added to elapsed time before dividing by roundTime, so it shifts where on the lap the
        /// motion begins.
        /// </summary>
        public float timeOffset;
        public Ease style;
        /// <summary>
        /// When false, the angle is negated, so the motion runs the other way around the circle.
        /// </summary>
        public bool clockWise = true;
        private bool m_localPosition = true;

        /// <summary>
        /// This constructor takes the start from target's local position, which matches the
        /// local-space writes in CalculatePosition.
        /// </summary>
        public MovementCircleAction(Transform target, Axis axe, float time, float roundTime, float radious)
        {
            m_time = time;
            this.roundTime = roundTime;
            this.radious = radious;
            Set(target, target.transform.localPosition, axe);
        }

        public MovementCircleAction(Transform target, Vector3 startPos, Axis axe, float time, float roundTime, float radious)
        {
            m_time = time;
            this.roundTime = roundTime;
            this.radious = radious;
            Set(target, startPos, axe);
        }

        /// <summary>
        /// Picks the two coordinates that move. For Y, x carries the sine term and z carries the
        /// cosine term. The coordinate along the axis itself is never changed.
        /// </summary>
        public void Set(Transform target, Vector3 initialPos, Axis axe)
        {
            m_target = target;
            m_axe = axe;

            switch (m_axe)
            {
                case Axis.X:
                    m_originPosSin = initialPos.y;
                    m_originPosCos = initialPos.z;
                    break;
                case Axis.Y:
                    m_originPosSin = initialPos.x;
                    m_originPosCos = initialPos.z;
                    break;
                case Axis.Z:
                    m_originPosSin = initialPos.x;
                    m_originPosCos = initialPos.y;
                    break;
            }
            // Needs radious to be assigned already, and both constructors do that before calling
            // Set. For example, initial cos coordinate 3 and radius 1 give an origin of 2, and
            // angle 0 gives 2 + cos(0)·1 = 3.
            m_originPosCos -= radious;
        }

        /// <summary>
        /// Uses m_time instead of the measured time, so the final position is the exact angle for
        /// the full duration, whatever time the last frame reached.
        /// </summary>
        protected override void OnFinish()
        {
            float time = (m_time + timeOffset) / roundTime;
            time -= (int)(time);
            time = Easings.InterpolateEase(style, time);
            time *= 2 * Mathf.PI;
            if (!clockWise)
                time = -time;

            CalculatePosition(time);
        }

        protected override ActionStatus Step()
        {
            float relativeTime = GetActiveTime();

            // For example, roundTime 2, timeOffset 0 and elapsed time 5 give 2.5. The fraction 0.5
            // goes through the ease, then is multiplied by 2π. If the ease maps 0.5 to 0.5, the
            // angle is π, the point opposite the start.
            float time = (relativeTime + timeOffset) / roundTime;
            // Truncating keeps only the fraction of the current lap, so the eased value repeats
            // every roundTime.
            time -= (int)(time);
            time = Easings.InterpolateEase(style, time);
            time *= 2 * Mathf.PI;
            if(!clockWise)
                time = -time;

            CalculatePosition(time);

            return (relativeTime >= m_time) ? ActionStatus.Stopped : ActionStatus.Started;
        }

        /// <summary>
        /// alpha is in radians. The sine term and the cosine term each add up to ±radious around
        /// the centre.
        /// </summary>
        protected void CalculatePosition(float alpha)
        {
            float posValueSin = m_originPosSin + Mathf.Sin(alpha) * radious;
            float posValueCos = m_originPosCos + Mathf.Cos(alpha) * radious;

            switch (m_axe)
            {
                case Axis.X:
                    if(m_localPosition)
                        m_target.localPosition = new Vector3(m_target.localPosition.x, posValueSin, posValueCos);
                    else
                        m_target.position = new Vector3(m_target.position.x, posValueSin, posValueCos);
                    break;
                case Axis.Y:
                    if (m_localPosition)
                        m_target.localPosition = new Vector3(posValueSin, m_target.localPosition.y, posValueCos);
                    else
                        m_target.position = new Vector3(posValueSin, m_target.position.y, posValueCos);
                    break;
                case Axis.Z:
                    if (m_localPosition)
                        m_target.localPosition = new Vector3(posValueSin, posValueCos, m_target.localPosition.z);
                    else
                        m_target.position = new Vector3(posValueSin, posValueCos, m_target.position.z);
                    break;
            }
        }

        /// <summary>
        /// The inverse is built with the constructor that reads the target's current local
        /// position, so its circle is placed from wherever the target is when the inverse is made.
        /// clockWise is set after CopyAttributes, so the flip is kept.
        /// </summary>
        public override Action GenerateInverse()
        {
            MovementCircleAction action = new MovementCircleAction(m_target, m_axe, m_time, roundTime, radious);
            action.CopyAttributes(this);
            action.clockWise = !clockWise;
            return action;
        }
    }

    /// <summary>
    /// Shakes a Transform along a fixed direction with a sine wave whose reach shrinks as time
    /// passes. It restores the start position at finish.
    /// </summary>
    public class BuzzAction : Action
    {
        public Transform target;

        private Vector3 m_initialPosition;

        public int numWaves;
        public Vector3 direction;
        public float range;
        public float time;

        public Ease rangeFallDown;

        public BuzzAction(Transform target, float time, int numWaves, Vector3 direction, float range, Ease rangeFallDown)
        {
            this.target = target;
            this.time = time;
            this.range = range;
            this.numWaves = numWaves;
            this.direction = direction;
            this.rangeFallDown = rangeFallDown;
        }

        protected override void OnStart()
        {
            // The start position is captured on each start, so the buzz happens around wherever
            // the target is at that moment.
            m_initialPosition = target.position;
        }

        protected override void OnFinish()
        {
            target.position = m_initialPosition;
        }

        protected override ActionStatus Step()
        {
            // relativeTime goes from 0 to 1 over the duration. The ease receives 1 - relativeTime,
            // so the reach moves from the eased value at 1 toward the eased value at 0.
            float relativeTime = Mathf.Clamp01(m_acccumTime / time);
            float relativeRange = range * Easings.InterpolateEase(rangeFallDown, 1.0f- relativeTime);
            // numWaves full cycles fit into the duration. With time 1 and numWaves 4, one cycle
            // takes 0.25.
            float localBuzz = Mathf.Sin((m_acccumTime * numWaves * 2 * Mathf.PI) / time);

            target.position = m_initialPosition + (direction * localBuzz * relativeRange);

            // The last step can leave an offset from the start position. OnFinish writes the
            // captured start position back.
            return (m_acccumTime >= time) ? ActionStatus.Stopped : ActionStatus.Started;
        }
    }
}
