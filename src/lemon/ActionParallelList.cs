/*
 * Runs a set of child actions side by side as one action. Children are added up front, all started
 * together in OnStart, and each Step updates every child once, lending each one this list's time
 * factor and mode where the child allows it. The list finishes according to finishCondition, which
 * is checked against how many children reported Stopped in that pass. Seek moves every child to
 * the same time past this list's own delay.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace lemon
{
	[Serializable]
	public class ActionParallelList : Action
	{
		List<Action> m_actions;
		/// <summary>
		/// Read on every Step and Seek, so a change takes effect on the next pass. Both
		/// constructors set it to OnAllFinish.
		/// </summary>
		public FinishCondition finishCondition ;

		public ActionParallelList()
		{
			m_actions = new List<Action> ();

			finishCondition = FinishCondition.OnAllFinish;
		}

		public ActionParallelList(int capacity){

			m_actions = new List<Action> ( capacity );

			finishCondition = FinishCondition.OnAllFinish;
		}

		public void Add  (Action action)
		{
			m_actions.Add (action);
		}

		/// <summary>
		/// A delay of zero or less adds the action as it is; a positive delay wraps it in a
		/// DelayedAction.
		/// </summary>
		public void AddWithDelay  (Action action, float delay )
		{
			if ( delay > 0f)
				m_actions.Add (new DelayedAction(action, delay ));
			else
				m_actions.Add ( action);
		}

		public void Remove (Action action )
		{
			m_actions.Remove ( action );
		}

		public void Clear(  )
		{
			m_actions.Clear ( );
		}


		public Action Get( int index )
		{
			return m_actions [index];
		}

		public int Count()
		{
			return m_actions.Count;
		}


		protected override void OnStart()
		{
			//start child actions
			long size = m_actions.Count;
			for( long indx =0; indx < size;  indx++)
			{
				m_actions[ (int) indx ].Start ();
			}
		}

		protected override void OnStop()
		{
			// stop child actions
			if (IsActive ()) {	

				long size = m_actions.Count;
				for (long indx = 0; indx < size; indx++) {
					Action action = m_actions [ (int)indx ];
					if (action.isActive)					
						action.Stop();
				}
			}
		}

		protected override ActionStatus Step()
		{
			// update child actions;
			int numActionsFinished = 0;

			int size = m_actions.Count;
			for( int indx =0; indx < size;  indx++)
			{
				Action action = m_actions[ (int) indx ];

				// The child's own settings are saved so the override lasts only for this one
				// update; without the restore, the multiply would compound each frame. Example: a
				// child factor of 2 under a list factor of 0.5 runs at 1, then goes back to 2.
				float timeFactorSaved = action.timeFactor;
				TimeMode timeModeSaved = action.timeMode;

				if (action.timeOptionsCanBeOverriden) {
					action.timeFactor *= timeFactor;
					action.timeMode = timeMode;
				}


				ActionStatus statusAction = action.Update ();

				if (statusAction == ActionStatus.Stopped)
					numActionsFinished++;

				action.timeFactor = timeFactorSaved;
				action.timeMode =  timeModeSaved;
			}

			bool checkValue = CheckFinishCondition( numActionsFinished ) ;
			return( checkValue )? ActionStatus.Stopped : ActionStatus.Started;
		}


		public override ActionStatus Seek(float time, out float timeTaken )
		{
			bool previusPauseStatus = (m_status == ActionStatus.Paused);

			timeTaken = 0;

			// Calls Start first when the list is stopped, or when the target time is behind the
			// accumulated time.
			if(m_status == ActionStatus.Stopped || m_statusPreviusPaused == ActionStatus.Stopped || time < m_acccumTime)
				Start();

			if (time < 0) {
				Reset();

				if(previusPauseStatus)
					Pause();

				return m_status;
			}


			m_acccumTime = time;
	
			int numActionsFinished = 0;

			int sizeActions = m_actions.Count;


			timeTaken = 0;

			// Children only see the time past this list's delay. Example: with a delay of 1,
			// seeking to 3 seeks each child to 2; if they report 1.5 and 2, timeTaken is 2 and the
			// accumulated time becomes 3.
			if( time > GetDelay())
			{
				time -= GetDelay();
				for (int indx = 0; indx < sizeActions; indx++)
				{
					float auxTimeTaken = 0 ;
					// Paused children are skipped and never count as finished.
					if (m_actions [ indx ].Status() != ActionStatus.Paused &&  m_actions[ indx ].Seek( time, out auxTimeTaken ) == ActionStatus.Stopped) 						
						numActionsFinished++;
					timeTaken = Mathf.Max( auxTimeTaken, timeTaken );
				}
				m_acccumTime =  timeTaken + GetDelay ();
			}
				
			m_status = CheckFinishCondition ( numActionsFinished ) ? ActionStatus.Stopped : ActionStatus.Started;


			//call on Finish
			if (m_status == ActionStatus.Stopped)
				OnFinish ();

			// keep action paused
			if(previusPauseStatus)
				Pause();
			
			return m_status;
		}

		/// <summary>
		/// OnAllFinish needs every child stopped, so an empty list finishes at once. OnOneFinish
		/// needs any one child. OnFirstFinish looks only at the first child and needs at least one.
		/// </summary>
		bool CheckFinishCondition( int numActionsFinished )
		{
			bool checkFinish = false;
			// check strategies
			switch (finishCondition) {
			case FinishCondition.OnAllFinish:
				checkFinish = (numActionsFinished == m_actions.Count);
				break;

			case FinishCondition.OnOneFinish:
				checkFinish = (numActionsFinished >= 1);
				break;

			case FinishCondition.OnFirstFinish:
				checkFinish = (m_actions [0].Status () == ActionStatus.Stopped);
				break;

			}
			return checkFinish;
		}


		public override Action GenerateInverse ()
		{
			var action = new ActionParallelList();
			action.CopyAttributes (this);

			int size = m_actions.Count;

			// Visits children from last to first, so the inverse holds them in reverse order.
			for (int i = size-1; i >=0 ; i--) {


				Action inverseAction = m_actions [ i ];

				Action subAction = inverseAction.GenerateInverse ();

				// A delayed child's inverse is put in an ActionList after a WaitAction of the same
				// delay.
				if (inverseAction.GetDelay () > 0f) {

					var sequenceAction = new ActionList ();
					sequenceAction.Add (new WaitAction (inverseAction.GetDelay ()));
					sequenceAction.Add ( subAction );
					subAction = sequenceAction;

				}

				action.Add ( subAction );
			}

			return action;
		}

	}

}
