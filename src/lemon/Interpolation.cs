namespace lemon
{
    /// <summary>
    /// Action that interpolates a variable over a period of time using an ease (Easings.cs).
    /// </summary>
    public class Interpolation<T> : Action
    {
        public T val;                           // Current value

        protected T m_start;
        protected T m_end;
        /// <summary>
        /// Stored as 1/time so the duration is recovered as 1f/m_inverseTime; a time of 0.5 is kept
        /// as 2.
        /// </summary>
        protected float m_inverseTime;          // Cached value so we don't need to make any divisions
        protected Ease m_ease;

        /// <summary>
        /// Set also resets val to start and clears the accumulated time, so a new interpolation
        /// begins at its start value.
        /// </summary>
        protected Interpolation(T start, T end, float time, Ease ease)
        {
            Set(start, end, time, ease);
        }

        public T start
        {
            get { return m_start; }
            set { m_start = value; }
        }

        public T end
        {
            get { return m_end; }
            set { m_end = value; }
        }

        public float time
        {
            get { return 1f/m_inverseTime; }
            set { SetTime(value); }
        }

        public Ease ease
        {
            get { return m_ease; }
            set { m_ease = value; }
        }

        /// <summary>
        /// Set new end value for interpolation
        /// </summary>
        public void Set(T end)
        {
            m_end = end;
        }

        /// <summary>
        /// Set new start and end value for interpolation
        /// </summary>
        public void Set(T start, T end)
        {
            m_start = start;
            m_end = end;
        }

        public void Set(Ease ease)
        {
            m_ease = ease;
        }

        /// <summary>
        /// Set new end value, time and ease for interpolation
        /// </summary>
        public void Set(T end, float time, Ease ease)
        {
            SetTime(time);
            m_end = end;
            m_ease = ease;

            m_acccumTime = 0;
        }

        /// <summary>
        /// Set new start, end, time and ease for interpolation
        /// </summary>
        public void Set(T start, T end, float time, Ease ease)
        {
            SetTime(time);
            val = start;
            m_start = start;
            m_end = end;
            m_ease = ease;

            m_acccumTime = 0;
        }

        /// <summary>
        /// Cannot use SetDuration since Action.duration can be zero
        /// </summary>
        public void SetTime(float time)
        {
            if (time == 0)
                time = 0.01f;
            m_inverseTime = 1f / time;
        }

        public float GetTime()
        {
            return 1f / m_inverseTime;
        }

        protected override void OnFinish()
        {
            val = m_end;
        }

        /// <summary>
        /// Seek to a time
        /// </summary>
        /// <remarks>
        /// In an interpolation, seek must call the step in order to keep the correct value in the interpolation in
        /// all the frame, if the step is stopped with a seek that doesn't finish, the interpolation will be shown with 
        /// the wrong value in the frame
        /// </remarks>
        public override ActionStatus Seek(float seekTime, out float timeTaken)
        {
            float interpolationTime = GetTime();
            float delay = GetDelay();
            seekTime -= delay;
            bool beforeStart = (seekTime < 0);
            //save if is paused
            bool wasPaused = (Status() == ActionStatus.Paused);


            // Clamping keeps the accumulated time within the interpolation, so a seek past the end
            // finishes it and a negative one stays at zero.
            m_acccumTime = UnityEngine.Mathf.Clamp(seekTime, 0, interpolationTime);
            timeTaken = m_acccumTime;

            //if both coincide 
            if (m_acccumTime == interpolationTime)
            {
                OnFinish();
                m_status = ActionStatus.Stopped;
            }
            else if (m_acccumTime > 0)
            {
                m_status = Step();
            }


            // Before the start the action is reset and stepped once at the start value, so the
            // frame shows the initial value rather than a stale one.
            if (beforeStart)
            {
                Reset();
                m_statusPreviusPaused = ActionStatus.Stopped;
                m_status = ActionStatus.Stopped;
                val = m_start;
                Step();
            }

            // Selección del estado
            if (wasPaused)
                Pause();

            return m_status;
        }

        /// <summary>
        /// Set final value and finishes the action
        /// </summary>
        public override void SetComplete()
        {
            OnFinish();
        }
    }

}
