/*
 * Runs child actions one after another as a single action: front to back, or back to front when
 * reversed, and restarting from the first when looped. Each Step updates only the current child.
 * It lends the child this list's time mode and multiplied time factor when the child allows it,
 * and starts the next child once the current one stops. Seek walks the children, letting each
 * consume part of the target time. GenerateInverse builds a list of the children's inverses in
 * reverse order.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

namespace lemon
{
	[System.Serializable]
	public class ActionList : Action 
	{
		private List<Action> m_actions;
		private int m_currentActionIndex;
		private bool m_looped;
		private bool m_reversed;

		public ActionList()
		{
			m_actions = new List<Action>();
			m_currentActionIndex = 0;
			m_looped = false;
		}
		
	    public void Add(Action action)
	    {
		    m_actions.Add(action);
	    }
	
		public void Clear()
		{
			m_currentActionIndex = 0;
			m_actions.Clear();

            if(m_acccumTime > 0)
                Stop();
        }

		public int Count()
		{
			return m_actions.Count;
		}

		public Action Get(int index)
		{
			return m_actions[index];
		}

	    public void Set(int index, Action action)
	    {
		    m_actions[index] = action;
	    }

		public bool IsLooped()
		{
			return m_looped;
		}
		
		public void SetLooped(bool looped)
		{
			m_looped = looped;
		}

        public void SetReverse(bool reversed)
        {
            m_reversed = reversed;
        }

        public bool IsReversed()
        {
            return m_reversed;
        }

        /// <summary>
        /// An empty list starts nothing, and the index is left at 0 or -1, so Step reports Stopped.
        /// </summary>
        protected override void OnStart()
        {
            if (m_reversed)
            {
                m_currentActionIndex = m_actions.Count - 1;
            }
            else
            {
                m_currentActionIndex = 0;
            }

          if(m_actions.Count > 0)  
            m_actions[m_currentActionIndex].Start();
        }

        /// <summary>
        /// Stop calls this before the status becomes Stopped, so IsActive here still reflects the
        /// running list.
        /// </summary>
        protected override void OnStop()
        {
            if (IsActive() && m_currentActionIndex < m_actions.Count)
            {
                Action actionToStop = m_actions[m_currentActionIndex];
                if(actionToStop != null)
                    actionToStop.Stop();
            }
        }

        protected override ActionStatus Step()
        {
            if(m_actions.Count > 0)
            {
                Action currentAction = m_actions[m_currentActionIndex];

                // The child's own time settings are saved and restored around its Update, so the
                // override lasts for this step only. E.g. a child with factor 2 under a list with
                // factor 0.5 runs at 1.
                float timeFactorBackup = currentAction.timeFactor;
                TimeMode timeModeBackup = currentAction.timeMode;

                if (currentAction.timeOptionsCanBeOverriden)
                {
                    currentAction.timeFactor = timeFactorBackup * timeFactor;
                    currentAction.timeMode = timeMode;
                }

                ActionStatus actionstatus = currentAction.Update();

                //restore original values
                currentAction.timeFactor = timeFactorBackup;
                currentAction.timeMode = timeModeBackup;

                if (actionstatus == ActionStatus.Stopped)
                {
                    if (m_reversed)
                    {
                        m_currentActionIndex--;
                    }
                    else
                    {
                        m_currentActionIndex++;
                    }

                    // Moving past either end leaves the index out of range, which the next line
                    // turns into Stopped.
                    if (m_currentActionIndex < m_actions.Count && m_currentActionIndex >= 0)
                        m_actions[m_currentActionIndex].Start();
                }
            }

            ActionStatus ret = m_currentActionIndex < m_actions.Count && m_currentActionIndex >= 0 ? ActionStatus.Started : ActionStatus.Stopped;
            // Looping calls Start, which resets the accumulated time and restarts the first (or,
            // when reversed, the last) child.
            if (ret == ActionStatus.Stopped && m_looped)
            {
                Start();
                ret = ActionStatus.Started;
            }

            return ret;
        }

        /// <summary>
        /// Seeks by passing the remaining time into the children in play order. The target is first
        /// converted into time for the current child by adding that child's accumulated time and
        /// subtracting the list's own. A child that stops hands its leftover time to the next one;
        /// a child that is still running, or is paused, ends the walk. E.g. with two children of
        /// about 1 s each, seeking to 1.5 from a stop lets the first run out after roughly 1 s and
        /// seeks the second to the remaining 0.5.
        /// </summary>
        public override ActionStatus Seek(float time, out float timeTaken)
        {
            bool pausedOnStart = m_status == ActionStatus.Paused;
            timeTaken = 0;
            if (time < 0)
            {
                if(m_acccumTime > 0)
                    Start();
                Reset();

                if (pausedOnStart)
                    Pause();

                return m_status;
            }

            if(m_status == ActionStatus.Stopped || m_statusPreviusPaused == ActionStatus.Stopped || time < m_acccumTime)
            {
                // Only a current child past index 0 is stopped here; Start then restarts the list
                // from its first child.
                if(m_currentActionIndex > 0 && m_currentActionIndex < m_actions.Count)
                    m_actions[m_currentActionIndex].Stop();
                Start();
            }

            int numActions = m_actions.Count;

            if (time >= GetDelay())
            {
                timeTaken = 0;
                bool actionFound = false;
                Action currentAction;
                float accumTime = 0;
                m_status = ActionStatus.Stopped;
                if (m_currentActionIndex < m_actions.Count)
                {
                    accumTime = m_actions[m_currentActionIndex].GetAccumTime();

                    actionFound = true;
                    m_status = ActionStatus.Started;
                }

                time += accumTime;
                time -= m_acccumTime;
                while (actionFound)
                {
                    float actionTimeTaken;
                    currentAction = m_actions[m_currentActionIndex];

                    // A paused child is not seeked, but the remaining time is counted as taken
                    // anyway.
                    if (currentAction.Status() == ActionStatus.Paused)
                    {
                        timeTaken += time;
                        actionFound = false;
                        break;
                    }

                    ActionStatus seekStatus = currentAction.Seek(time, out actionTimeTaken);
                    if (seekStatus != ActionStatus.Stopped)
                    {
                        timeTaken += actionTimeTaken;
                        actionFound = false;
                        break;
                    }

                    accumTime = 0;

                    time -= actionTimeTaken;
                    timeTaken += actionTimeTaken;

                    if (m_reversed)
                        m_currentActionIndex--;
                    else
                        m_currentActionIndex++;

                    m_status = (m_currentActionIndex < numActions && m_currentActionIndex >= 0) ? ActionStatus.Started : ActionStatus.Stopped;
                    actionFound = m_status == ActionStatus.Started;
                }

                // The list's own time becomes the time its children consumed plus its delay.
                m_acccumTime = timeTaken + GetDelay();
            }
            else
            {
                m_acccumTime = time;
                timeTaken = time;
            }

            if (m_status == ActionStatus.Stopped)
                OnFinish();

            if (pausedOnStart)
                Pause();

            return m_status;
        }
        
        /// <summary>
        /// Builds a sequence that plays the children's inverses last to first: children A, B give
        /// inverse(B), inverse(A). A child with a delay has its inverse followed by a WaitAction of
        /// that delay plus 1, wrapped together in a nested list. Time mode and factor are copied
        /// from this list.
        /// </summary>
        public override Action GenerateInverse()
        {
            ActionList ret = new ActionList();
            ret.CopyAttributes(this);

            int numActions = m_actions.Count;

            for(int i = numActions - 1; i >=0; --i)
            {
                Action invertedAction = m_actions[i];
                Action action = invertedAction.GenerateInverse();

                if (invertedAction.GetDelay() > 0)
                {
                    ActionList actionWithDelay = new ActionList();
                    actionWithDelay.Add(action);
                    actionWithDelay.Add(new WaitAction(invertedAction.GetDelay() + 1));
                    action = actionWithDelay;
                }

                ret.Add(action);
            }

            return ret;
        }
    }
}
