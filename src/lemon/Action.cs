/*
 * Base class for time-driven actions. Each Update takes the frame delta from TimeManager for the
 * chosen timeMode, scales it by timeFactor and adds it to the accumulated time; once the delay has
 * passed, it calls the subclass's Step until Step returns Stopped. Start, Stop, Pause, Resume and
 * Reset move the status between Stopped, Started and Paused, and the status from before a pause is
 * kept so Resume can restore it. A negative delta rewinds through Seek, which replays Step in
 * fixed increments from a restart to reach the target time.
 */
using System;
using UnityEngine;

namespace lemon
{
    //when a new action is created, Step and Seek functions must be created
    [System.Serializable]
	public class  Action
    {
        protected Action()
        {
            name = this.GetType().ToString();            
            m_status = ActionStatus.Stopped;
            m_statusPreviusPaused = m_status;
            m_delayTime = 0;
            m_acccumTime = 0;
        }

        public bool couldBeDuplicated = false;
        public float timeFactor = 1;

        public bool timeOptionsCanBeOverriden = true;
        public TimeMode timeMode;

        /// <summary>
        /// m_statusPreviusPaused holds the status from before the first Pause. It is also forced to
        /// Stopped whenever the action finishes, so a finished action that is then paused still
        /// counts as inactive.
        /// </summary>
        protected ActionStatus m_status;
        protected ActionStatus m_statusPreviusPaused;

        protected float m_deltaTime;
        float m_delayTime;
        protected float m_acccumTime;

        public string name
        {
            get
            {
                return string.Empty;
            }
            set
            {

            }
        }

        public ActionStatus status
        {
            get
            {
                return m_status;
            }
        }

        public float accumTime
        {
            get
            {
                return m_acccumTime;
            }
        }

        public bool isActive
        {
            get
            {
                // Active means running, or paused from a running state; a pause taken while
                // stopped stays inactive.
                return !(m_status == ActionStatus.Stopped || (m_status == ActionStatus.Paused && m_statusPreviusPaused == ActionStatus.Stopped));
            }
        }
        
        public void Execute()
        {
            ActionTaskManager.Get().ExecuteAction(this);
        }
	
        public void ExecuteNow()
        {
            ActionTaskManager.Get().ExecuteActionNow(this);
        }

        /// <summary>
        /// When the action is not active it is handed to the task manager. When it is already
        /// active it is restarted in place with its accumulated time reset, instead of being handed
        /// over again.
        /// </summary>
        public void ExecuteMolon()
        {
            if(IsActive() == false)
            {
                ActionTaskManager.Get().ExecuteAction(this);
            }
            else
            {
                Start();
            }
        }

        public void Start()
        {
            m_status = ActionStatus.Started;
            m_statusPreviusPaused = m_status;
            m_acccumTime = 0;

            OnStart();
        }

        /// <summary>
        /// OnStop runs only for an action that was not already stopped, and it runs before the
        /// status changes, so overrides still see the running state.
        /// </summary>
        public void Stop()
        {
            if(m_status != ActionStatus.Stopped)
            {
                OnStop();
            }

            m_status = ActionStatus.Stopped;
            m_statusPreviusPaused = m_status;
        }

        public void Pause()
        {
            // Only the first of repeated Pause calls saves the prior status, so pausing twice does
            // not make Resume restore Paused.
            if(m_status != ActionStatus.Paused)
                m_statusPreviusPaused = m_status;

            m_status = ActionStatus.Paused;
        }

        public void Resume()
        {
            m_status = m_statusPreviusPaused;
        }

        public void Reset()
        {
            m_status = ActionStatus.Stopped;
            m_statusPreviusPaused = m_status;
            m_acccumTime = 0;
        }

        public bool IsActive()
        {
            return !(m_status == ActionStatus.Stopped || (m_status == ActionStatus.Paused && m_statusPreviusPaused == ActionStatus.Stopped));
        }

        public ActionStatus Status()
        {
            return m_status;
        }

        public float GetAccumTime()
        {
            return m_acccumTime;
        }

        public virtual void SetAccumTime(float time)
        {
            m_acccumTime = time;
        }

        protected float GetActiveTime()
        {
            return m_acccumTime - m_delayTime;
        }
        
        public void SetDelay(float delayTime)
        {
            m_delayTime = delayTime;
        }

        public float GetDelay()
        {
            return m_delayTime;
        }

        public bool IsDelayed()
        {
	        return m_acccumTime < m_delayTime && IsActive();
        }

        public static Action dummy = new WaitAction(0);

        protected virtual ActionStatus Step()
        {
            return ActionStatus.Stopped;
        }

        protected virtual void OnStart()
        {

        }

        protected virtual void OnStop()
        {

        }

        protected virtual void OnFinish()
        {
            Reset();
        }

        public ActionStatus Update()
        {
            if (m_status != ActionStatus.Paused)
            {
                float deltaTime = TimeManager.Get().GetDeltaTime(timeMode);
                m_deltaTime = deltaTime * timeFactor;

                float previousAccumTime = m_acccumTime;

                m_acccumTime += m_deltaTime;

                if(m_deltaTime > 0)
                {
                    // Step runs only for a positive delta, with a started status, after the delay;
                    // a zero delta leaves the status unchanged.
                    if (m_status == ActionStatus.Started && m_acccumTime >= m_delayTime)
                    {
                        m_status = Step();

                        if (m_status == ActionStatus.Stopped)
                        {
                            OnFinish();
                            m_statusPreviusPaused = ActionStatus.Stopped;
                        }
                    }
                }
                else if (m_deltaTime < 0)
                {
                    if (m_status == ActionStatus.Started)
                    {
                        float trash;
                        // Seek restarts when the target is earlier than the current accumulated
                        // time, so the old time is restored first and Seek then replays from zero
                        // up to the earlier target.
                        float next = m_acccumTime;
                        m_acccumTime = previousAccumTime;
                        m_status = Seek(next, out trash);
                    }
                }
            }

            return Status();
        }

        /// <summary>
        /// Copies this action's time mode and factor into other, not the other way round.
        /// </summary>
        public void CopyAttributes(Action other)
        {
            other.timeMode = timeMode;
            other.timeFactor = timeFactor;
        }

        protected static float m_seekStep = 0.05f;
        /// <summary>
        /// Restarts the action when it is stopped or when seeking backwards. It then replays Step
        /// with a fixed 0.05 delta until less than one increment remains, and finishes with one
        /// step of the leftover. E.g. seeking to 0.12 from a restart steps at 0.05 twice, then once
        /// with 0.02, leaving accumulated time at 0.12. A negative target leaves the action stopped
        /// at zero. timeFactor is forced to 1 during the replay and restored afterwards, and a
        /// pause held on entry is reapplied.
        /// </summary>
        public virtual ActionStatus Seek(float time, out float timeTaken)
        {
            float timeFactorCpy = timeFactor;

            timeFactor = 1;

            timeTaken = 0;
            bool pausedOnStart = m_status == ActionStatus.Paused;
            if (m_status == ActionStatus.Stopped || m_statusPreviusPaused == ActionStatus.Stopped || time < m_acccumTime)
            {
                Start();
            }

            if (time < 0)
            {
                OnStart();
                Reset();

                if (pausedOnStart)
                    Pause();

                return m_status;
            }

            time = Mathf.Clamp(time, 0, time);

            float trueTime = time;

            if (time > GetDelay())
            {
                // After a restart this is the full target; otherwise it is only the distance still
                // to cover from the current accumulated time.
                time -= m_acccumTime;
                m_deltaTime = m_seekStep;

                while (time > m_deltaTime)
                {
                    m_status = Step();
                    if (m_status == ActionStatus.Started)
                    {
                        m_acccumTime += m_deltaTime;
                        time -= m_deltaTime;
                    }
                    else
                    {
                        // A step that finishes early is charged one fixed-timestep delta before
                        // the loop ends.
                        m_deltaTime = Time.fixedDeltaTime;
                        m_acccumTime += m_deltaTime;
                        time -= m_deltaTime;
                        break;
                    }
                }

                if (m_status == ActionStatus.Started)
                {
                    m_deltaTime = time;

                    m_acccumTime = trueTime;

                    m_status = Step();
                }
            }
            else
            {
                m_acccumTime = trueTime;
            }

            // Read before OnFinish, whose default Reset would zero the accumulated time.
            timeTaken = m_acccumTime;

            if (m_status == ActionStatus.Stopped)
            {
                OnFinish();
                m_statusPreviusPaused = ActionStatus.Stopped;
            }

            if (pausedOnStart)
                Pause();

            timeFactor = timeFactorCpy;

            return m_status;
        }

        /// <summary>
        /// Runs the action to its end, starting it first if it was not running, then stepping in
        /// 0.05 increments until Step reports Stopped.
        /// </summary>
        public virtual void SetComplete()
        {
            if(m_status != ActionStatus.Started)
            {
                Start();
            }

            m_deltaTime = m_seekStep;

            while (m_status != ActionStatus.Stopped)
            {
                m_acccumTime += m_deltaTime;
                m_status = Step();
            }

            OnFinish();
        }

        public virtual Action Clone()
        {
            Debug.LogError("lemon:  " + this.GetType().ToString() + " clone has not been implemented");
            return null;
        }

        public virtual Action GenerateInverse()
        {
            Debug.LogError("Lemon:  " + this.GetType().ToString() + " is not invertible action");
            return null;
        }
	}
}
