/*
 * Drives one gamepad rotor with an eased float over time in real-time mode. Each step sends val to
 * the pad, and finishing or stopping sets the rotor to 0. Seek only moves time and status and
 * never sends a vibration.
 */
using System;
using UnityEngine;

namespace lemon
{
	public class GamePadVibrateAction : FloatInterpolation 
	{
		int m_gamePadIndex;
		VibrateRotor m_rotor;
	

		public GamePadVibrateAction ( int gamepadIndex ,VibrateRotor rotor, float start, float end, float time, Ease style = Ease.OutCirc ) : base ( start, end, time, style ) 
		{
			m_gamePadIndex = gamepadIndex;
			m_rotor = rotor;
			// The constructor sets real-time mode.
			timeMode = TimeMode.Real;
		}

		public void SetGamePadIndex( int index )
		{
			m_gamePadIndex = index;		
		}

		public void SetRotor( VibrateRotor rotor )
		{
			m_rotor = rotor;
		}

		protected override void OnFinish ()
		{
			GamePad.Vibrate( m_gamePadIndex, m_rotor, 0.0f );
		}

		/// <summary>
		/// Replaces FloatInterpolation's OnStop, so val is not moved to the end; the pad is only
		/// silenced.
		/// </summary>
		protected override void OnStop ()
		{
			OnFinish ();
		}

		protected override ActionStatus Step ()
		{
			ActionStatus result = base.Step ();

			GamePad.Vibrate( m_gamePadIndex, m_rotor, val );

			return result;
		}


		public override Action GenerateInverse ()
		{
			// The inverse only waits the same length of time.
			return new WaitAction (GetTime ());
		}

		public override ActionStatus Seek (float seekTime, out float timeTaken )
		{
			bool previusPauseStatus = (m_status == ActionStatus.Paused);

			timeTaken = 0.0f;

			// Seeking to zero or below counts as stopped, but a paused action stays paused.
			if (seekTime <= 0) {

				m_statusPreviusPaused = ActionStatus.Stopped;

				m_status = previusPauseStatus ? ActionStatus.Paused : ActionStatus.Stopped;

				return m_status;
			}

			float actionTime = GetTime ();

			// The time taken never exceeds the action's own time.
			timeTaken = Mathf.Min(seekTime, actionTime);

			m_acccumTime = timeTaken;

			ActionStatus statusAction = ActionStatus.Started;

			// Example: with a time of 2, seeking to 5 takes 2 and stops; seeking to 1 takes 1 and
			// leaves it started.
			if (m_acccumTime >= actionTime || m_acccumTime == 0) {
				//then this action must be stoped!
				statusAction = ActionStatus.Stopped;
			} 

			// Kept even while paused, so the real status is known when the action resumes.
			m_statusPreviusPaused =  statusAction;
	
			if( m_status != ActionStatus.Paused )
				m_status = statusAction;

			// keep action paused
			if(previusPauseStatus)
				Pause();

			return m_status;
		}

	}

}
