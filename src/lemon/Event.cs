/*
 * An action used as an event. Dispatch executes it, and Step calls every subscribed delegate with
 * the event, then stops. OnStart increments a counter and OnFinish decrements it. If the count is
 * still above zero, the status is set back to Started so the action runs again.
 */
using UnityEngine;

namespace lemon
{
	public class EventData
	{
		public EventData()
		{
		}
	}

	public class Event : Action
	{
		public EventData data;

		EventDelegate m_eventDelegate;

		int m_numEventsThisFrame;

		public Event()
		{
			couldBeDuplicated = true;
		}

		public void Subscribe(EventDelegate eventDelegate)
		{
			// Delegates combine, so subscribing the same handler twice calls it twice.
			m_eventDelegate += eventDelegate;
		}

		protected override void OnStart()
		{
			m_numEventsThisFrame++;
		}
		
		public void Dispatch()
		{
			ExecuteNow();
		}

		protected override ActionStatus Step()
		{
			if(m_eventDelegate != null){
				m_eventDelegate(this);
			}

			return ActionStatus.Stopped;
		}

		protected override void OnFinish()
		{
			m_numEventsThisFrame--;

			// if there are more events pending, let's run this action again

			if(m_numEventsThisFrame > 0){
				m_status = ActionStatus.Started;
			}
		}
	}
}
