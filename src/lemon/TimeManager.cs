/*
 * Drives Time.timeScale from requests made by other objects, and fetches a clock from a web page.
 * Objects register multipliers and minimum caps keyed by themselves, and every change recomputes a
 * target scale. Each frame, Update moves Time.timeScale towards that target, scales the fixed step
 * to match and measures unscaled frame time. The action classes wrap the register and remove
 * calls. A date-check action uses the web clock, or device time and the last saved web time, to
 * choose one of two child actions.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using UnityEngine;

namespace lemon
{
    public class TimeManager : MonoBehaviour
    {
        public class TimeMultiplierId : Object
        {
            /// <summary>
            /// The name argument is ignored; each instance is simply a distinct Object that can be
            /// passed as a request key.
            /// </summary>
            public TimeMultiplierId(string name)
            {
            }
        }

        public delegate void ReceivedTimeFromInternet(bool success, System.DateTime currentDate);

        /// <summary>
        /// Set in Awake, so the last TimeManager to awake wins and Get returns null before any has
        /// awoken; realDeltaTime and every action class go through it.
        /// </summary>
        private static TimeManager ms_instance;

        public bool allowScaleTime = true;

        private float m_desiredTime = 1;
        private float m_defaultFixedTimeStep;
        private float m_lastTimeSinceStartup;
        public float m_realDeltaTime;

        public static float realDeltaTime { get { return TimeManager.Get().m_realDeltaTime; } }

        private Dictionary<Object, float> m_timeModifierMultipliy;
        private Dictionary<Object, float> m_timeModifierMin;

        public static TimeManager Get()
        {
            return ms_instance;
        }

        void Awake()
        {
            ms_instance = this;
            ms_instance.Init();
        }

        void Start()
        {
            // The unscaled fixed step is captured once because Update later overwrites
            // Time.fixedDeltaTime with scaled values; real-time measuring starts from here.
            m_defaultFixedTimeStep = Time.fixedDeltaTime;
            m_lastTimeSinceStartup = Time.realtimeSinceStartup;
            m_realDeltaTime = 0;
        }

        public float GetDeltaTime(TimeMode mode)
        {
            float dt = 0;
            switch (mode)
            {
                case TimeMode.Game:
                    dt = Time.deltaTime;
                    break;
                case TimeMode.Real:
                    dt = m_realDeltaTime;
                    break;
                case TimeMode.Fixed:
                    dt = Time.fixedDeltaTime;
                    break;
                default:
                    dt = Time.deltaTime;
                    break;
            }
            return dt;
        }

        void Update()
        {
            float time = 1;

            // A target at or below 0.001 applies at once, as does any target while the scale is at
            // or below 0.001. Time.deltaTime is scaled, so from a paused scale the Lerp factor
            // would stay 0. Otherwise the scale eases with factor deltaTime × 50, which Lerp
            // clamps to 1; allowScaleTime affects only this easing branch.
            if(m_desiredTime <= 0.001f)
            {
                Time.timeScale = m_desiredTime;
            } else if(Time.timeScale <= 0.001f)
            {
                Time.timeScale = m_desiredTime;
            }
            else
            {
                time = Mathf.Lerp(Time.timeScale, m_desiredTime, Time.deltaTime * 50f);
                Time.timeScale = allowScaleTime ? time : 1;
            }

            // Keeps physics in step with scaled time: a default step of 0.02 at scale 0.5 becomes
            // 0.01. Skipped while paused, so the step is never set to about 0.
            if (Time.timeScale > 0.001f)
            {
                Time.fixedDeltaTime = m_defaultFixedTimeStep * Time.timeScale;
            }

            // Wall-clock time between frames, unaffected by timeScale; read through realDeltaTime
            // or GetDeltaTime in Real mode.
            m_realDeltaTime = Time.realtimeSinceStartup - m_lastTimeSinceStartup;
            m_lastTimeSinceStartup = Time.realtimeSinceStartup;
        }

        private void Init()
        {
            m_timeModifierMultipliy = new Dictionary<Object, float>();
            m_timeModifierMin = new Dictionary<Object, float>();
        }

        private void ComputeTime()
        {
            // Multipliers combine by product, then each minimum caps the result. Multipliers 0.5
            // and 0.5 give 0.25; a minimum of 0.1 lowers that to 0.1, while a minimum of 0.5
            // leaves 0.25. With no entries the target is 1.
            float time = 1;

            foreach (KeyValuePair<Object, float> item in m_timeModifierMultipliy)
            {
                time *= item.Value;
            }

            foreach (KeyValuePair<Object, float> item in m_timeModifierMin)
            {
                time = Mathf.Min(time, item.Value);
            }

            m_desiredTime = time;
        }

        public void SetTimeMin(Object scriptAsking, float multiplier)
        {
            // A second request from the same object is ignored rather than replacing its value, so
            // it must be removed before changing; removing an unknown object is likewise a no-op.
            if(m_timeModifierMin.ContainsKey(scriptAsking))
            {
                return;
            }

            m_timeModifierMin.Add(scriptAsking, multiplier);
            ComputeTime();
        }

        public void MultiplyTime(Object scriptAsking, float multiplier)
        {
            if (m_timeModifierMultipliy.ContainsKey(scriptAsking))
            {
                return;
            }
            
            m_timeModifierMultipliy.Add(scriptAsking, multiplier);
            ComputeTime();
        }

        public void RemoveMinTime(Object scriptAsking)
        {
            if (m_timeModifierMin.ContainsKey(scriptAsking) == false)
            {
                return;
            }

            m_timeModifierMin.Remove(scriptAsking);
            ComputeTime();
        }

        public void FinishMultiplier(Object scriptAsking)
        {
            if (m_timeModifierMultipliy.ContainsKey(scriptAsking) == false)
            {
                return;
            }

            m_timeModifierMultipliy.Remove(scriptAsking);
            ComputeTime();
        }

        public void GetTimeFromInternet(ReceivedTimeFromInternet callback)
        {
            // The coroutine runs on this component, so the callback arrives in a later frame
            // rather than during this call.
            StartCoroutine(GetTimeFromInternetCoroutine(callback));
        }

        IEnumerator GetTimeFromInternetCoroutine(ReceivedTimeFromInternet callback)
        {
            // The server base comes from the TIME_SERVER_URL environment variable when it is set;
            // the fixed path is appended either way.
            var wwwTime = new WWW((System.Environment.GetEnvironmentVariable("TIME_SERVER_URL") ?? "http://127.0.0.1") + "/clock/i530jhe7/n302/tluk/tt0/tw0/tm3/td2/th1/tb1");

            yield return wwwTime;
            bool done = false;

            if (!string.IsNullOrEmpty(wwwTime.error))
            {
                Debug.Log(wwwTime.error);
                callback(false, System.DateTime.Now);
                done = true;
            }
            else
            {
                // Takes the text of the first span with id t1 and expects
                // "day/month/year,hour:minute:second". A wrong count of comma, slash or colon
                // parts leaves done false, so failure is reported below with local device time.
                var regex = "<span id=t1>(.*?)</span>";
                string timeInfo = Regex.Match(wwwTime.text, regex).Groups[1].Value;

                if (!string.IsNullOrEmpty(timeInfo))
                {
                    string[] timeTxt = timeInfo.Split(',');

                    if (timeTxt.Length == 2)
                    {
                        string[] dateTxt = timeTxt[0].Split('/');

                        if (dateTxt.Length == 3)
                        {
                            int day = int.Parse(dateTxt[0]);
                            int month = int.Parse(dateTxt[1]);
                            int year = int.Parse(dateTxt[2]);

                            string[] hourTxt = timeTxt[1].Split(':');
                            if (hourTxt.Length == 3)
                            {
                                int hour = int.Parse(hourTxt[0]);
                                int minute = int.Parse(hourTxt[1]);
                                int second = int.Parse(hourTxt[2]);

                                var time = new System.DateTime(year, month, day, hour, minute, second);
                                Debug.Log("GetTimeFromInternet: " + timeInfo);
                                // Saves the parsed time as an OLE Automation date so
                                // GetLatestTimeFromInternet can offer it after a later failed
                                // request.
                                PlayerPrefs.SetFloat("latestInternetTime", (float)time.ToOADate());
                                callback(true, time);
                                done = true;
                            }
                        }
                    }
                }

                if (!done)
                {
                    Debug.Log("Couldn't connect to the internet!");
                    callback(false, System.DateTime.Now);
                }
            }
        }

        public System.DateTime GetLatestTimeFromInternet()
        {
            float epochOADate = (float) System.DateTime.UtcNow.ToOADate();
            // Without a saved value, the current UTC time is returned.
            float storedTime = PlayerPrefs.GetFloat("latestInternetTime", epochOADate);
            System.DateTime savedTimeFromInternet = System.DateTime.FromOADate(storedTime);
            return savedTimeFromInternet;
        }

        public static bool IsAprilsFoolDay()
        {
            System.DateTime date = System.DateTime.Now;
            // True only when the localization check passes and the local month is 4 and the day is
            // 1.
            return flatHeroes.LocalizationManager.IsDefaultCurrentLanguageJijijaja() && date.Month == 4 && date.Day == 1;
        }
    }

    /// <summary>
    /// Waits for the web clock, then adds and starts actionA if the date is earlier than
    /// dateToCheck, and actionB otherwise; after that, Step defers to ActionList.Step.
    /// </summary>
    public class IsBeforeThisDateConditionalAction : ActionList
    {
        private Action m_actionA;
        private Action m_actionB;

        private System.DateTime m_dateToCheck;
        private System.DateTime m_curentDate;
        private bool m_requireInternet;

        private enum State
        {
            WaitingForTime,
            TimeReceived,
            CouldntCheck,
            CheckDone
        }

        State m_state;

        public IsBeforeThisDateConditionalAction(System.DateTime dateToCheck, Action actionA, Action actionB, bool requireInternet)
        {
            m_actionA = actionA;
            m_actionB = actionB;

            m_state = State.WaitingForTime;
            m_dateToCheck = dateToCheck;
            m_requireInternet = requireInternet;
        }

        protected override void OnStart()
        {
            // Clear runs before the base start; the request's callback then sets m_state between
            // Steps.
            Clear();
            base.OnStart();
            TimeManager.Get().GetTimeFromInternet(GotTimeCallback);
        }

        void GotTimeCallback(bool success, System.DateTime currentDate)
        {
            if(success)
            {
                m_curentDate = currentDate;
                m_state = State.TimeReceived;
            }
            else
            {
                m_state = State.CouldntCheck;
            }
        }

        protected override ActionStatus Step()
        {
            // Returns Started while waiting and on the step that picks a branch; only from
            // CheckDone onward does base.Step give the status.
            switch (m_state)
            {
                case State.WaitingForTime:
                    return ActionStatus.Started;
                case State.TimeReceived:
                    {
                        if(m_curentDate < m_dateToCheck)
                        {
                            Add(m_actionA);
                            m_actionA.Start();
                        }
                        else
                        {
                            Add(m_actionB);
                            m_actionB.Start();
                        }
                        m_state = State.CheckDone;
                    }
                    break;

                case State.CouldntCheck:
                    {
                        // Without a web time, requireInternet forces actionB. Otherwise actionA
                        // runs only if both the device UTC time and the last saved web time are
                        // before the date.
                        if (m_requireInternet)
                        {
                            Add(m_actionB);
                            m_actionB.Start();
                        }
                        else
                        {
                            var curentDateHardware = System.DateTime.UtcNow;
                            var curentDateInternet = TimeManager.Get().GetLatestTimeFromInternet();

                            if (curentDateHardware < m_dateToCheck && curentDateInternet < m_dateToCheck)
                            {
                                Add(m_actionA);
                                m_actionA.Start();
                            }
                            else
                            {
                                Add(m_actionB);
                                m_actionB.Start();
                            }
                        }
                        m_state = State.CheckDone;
                    }
                    break;

                case State.CheckDone:
                    return base.Step();
            }
            return ActionStatus.Started;
        }
    }

    /// <summary>
    /// Registers its multiplier and returns Stopped from its first Step; a
    /// FinishTimeMultiplierAction with the same identifier removes it.
    /// </summary>
    public class MultiplyTimeAction : Action
    {
        public Object id;
        public float multiplier;

        public MultiplyTimeAction(Object identifier, float multiplier)
        {
            id = identifier;
            this.multiplier = multiplier;
        }

        protected override ActionStatus Step()
        {
            TimeManager.Get().MultiplyTime(id, multiplier);
            return ActionStatus.Stopped;
        }
    }

    public class FinishTimeMultiplierAction : Action
    {
        private Object m_id;
        public FinishTimeMultiplierAction(Object identifier)
        {
            m_id = identifier;
        }

        protected override ActionStatus Step()
        {
            TimeManager.Get().FinishMultiplier(m_id);
            return ActionStatus.Stopped;
        }
    }

    /// <summary>
    /// Registers a minimum cap; a FinishMinTimeAction with the same identifier removes it.
    /// </summary>
    public class SetMinTimeAction : Action
    {
        private Object m_id;
        public float minTime;

        public SetMinTimeAction(Object identifier, float multiplier)
        {
            m_id = identifier;
            minTime = multiplier;
        }

        protected override ActionStatus Step()
        {
            TimeManager.Get().SetTimeMin(m_id, minTime);
            return ActionStatus.Stopped;
        }
    }

    public class FinishMinTimeAction : Action
    {
        private Object m_id;

        public FinishMinTimeAction(Object identifier)
        {
            m_id = identifier;
        }

        protected override ActionStatus Step()
        {
            TimeManager.Get().RemoveMinTime(m_id);
            return ActionStatus.Stopped;
        }
    }
}
