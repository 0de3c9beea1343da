/*
 * Single-step debugging actions that log a message and can pause the Editor with Debug.Break.
 */
using System;
using UnityEngine;

namespace lemon
{
	public class DebugLogAction : Action {

		private string text;

		public DebugLogAction() {

		}

		public DebugLogAction(string text) {
			this.text = text;
		}

		protected override ActionStatus Step() {
			Debug.Log (text);
			return ActionStatus.Stopped;
		}

	}

	public class DebugBreakAction : Action {

		public DebugBreakAction() {
		}

		protected override ActionStatus Step() {
			Debug.Log ("DebugBreakAction");
			Debug.Break ();
			return ActionStatus.Stopped;
		}

	}

	public class DebugMessageAction : Action {

		/// <summary>
		/// The one-argument constructor leaves m_break false, so it only logs.
		/// </summary>
		string m_message ;
		bool m_break;
		public DebugMessageAction( string message ) {

			m_message = message;
		}

		public DebugMessageAction( string message, bool stopGame ) {

			m_message = message;
			m_break = stopGame;
		}

		protected override ActionStatus Step() {

			Debug.Log (m_message);

			if( m_break )
				Debug.Break ();

			return ActionStatus.Stopped;
		}

	}
}
