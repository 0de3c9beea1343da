/*
 * Two shake actions share the same fading offset. A timer falls from 1 to 0 over the shake time
 * and scales a sine x offset and a cosine y offset. ShakeVector3Action only advances the timer and
 * exposes the offset through GetShake. ShakeAction adds the offset to a Transform's start position
 * on each step and restores that position at finish.
 */
using UnityEngine;

namespace lemon
{
    public class ShakeVector3Action : Action
    {
        private float m_totalShakeTime;
        /// <summary>
        /// Starts at 1 and drops by Time.deltaTime / m_totalShakeTime on each step. With a shake
        /// time of 0.5 and steps of 1/60, each step removes about 0.033, so it reaches 0 after
        /// about 30 steps.
        /// </summary>
        private float m_skahingTimer;
        private Vector2 m_shakeSpeed;
        private Vector2 m_shakeRange;

        public ShakeVector3Action(float shakeTime, Vector2 shakeSpeed, Vector2 shakeRange)
        {
            Set(shakeTime, shakeSpeed, shakeRange);
        }

        public void Set(float shakeTime, Vector2 shakeSpeed, Vector2 shakeRange)
        {
            m_totalShakeTime = shakeTime;
            // Resetting the timer to 1 means a later call to Set restarts the fade.
            m_skahingTimer = 1;
            m_shakeSpeed = shakeSpeed;
            m_shakeRange = shakeRange;
        }

        public Vector3 GetShake()
        {
            // z is 0. The timer is both the input to sine and cosine and the final scale, so the
            // offset shrinks to nothing as the timer falls, and speed sets how many swings happen
            // on the way.
            return new Vector3(Mathf.Sin(m_skahingTimer * m_shakeSpeed.x) * m_shakeRange.x,
                               Mathf.Cos(m_skahingTimer * m_shakeSpeed.y) * m_shakeRange.y) * m_skahingTimer;
        }

        protected override ActionStatus Step()
        {
            // Reads Time.deltaTime directly, not the action's own time, so the time factor and
            // time mode are not applied to this fade.
            m_skahingTimer -= Time.deltaTime / m_totalShakeTime;
            if (m_skahingTimer <= 0) return ActionStatus.Stopped;
            else return ActionStatus.Started;
        }
    }


    public class ShakeAction : Action
    {
        public Transform target;

        private Vector3 m_initialPosition;

        private float m_totalShakeTime;
        private float m_skahingTimer;
        private Vector2 m_shakeSpeed;
        private Vector2 m_shakeRange;

        public ShakeAction(Transform target, float shakeTime, Vector2 shakeSpeed, Vector2 shakeRange)
        {
            this.target = target;
            Set(shakeTime, shakeSpeed, shakeRange);
        }

        public void Set(float shakeTime, Vector2 shakeSpeed, Vector2 shakeRange)
        {
            m_totalShakeTime = shakeTime;
            m_skahingTimer = 1;
            m_shakeSpeed = shakeSpeed;
            m_shakeRange = shakeRange;
        }

        protected override void OnStart()
        {
            // The start position is taken when the action starts, not at construction.
            m_initialPosition = target.position;
        }

        protected override void OnFinish()
        {
            target.position = m_initialPosition;
        }

        public Vector3 GetShake()
        {
            return new Vector3(Mathf.Sin(m_skahingTimer * m_shakeSpeed.x) * m_shakeRange.x,
                               Mathf.Cos(m_skahingTimer * m_shakeSpeed.y) * m_shakeRange.y) * m_skahingTimer;
        }

        protected override ActionStatus Step()
        {
            // The offset uses the timer before it is decreased, so the first step applies the full
            // range.
            target.position = m_initialPosition + GetShake();

            m_skahingTimer -= Time.deltaTime / m_totalShakeTime;
            // The step that reaches zero has already written a small offset, and OnFinish puts the
            // start position back.
            if (m_skahingTimer <= 0) return ActionStatus.Stopped;
            else return ActionStatus.Started;
        }
    }
}
