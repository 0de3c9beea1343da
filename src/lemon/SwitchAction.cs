/*
 * Picks one action from a list by index each time it starts, then runs it as the wrapped action.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace lemon
{
	public abstract class SwitchAction : WrapAction {

		List<Action> m_actions;
		Action m_selectedAction;

		public SwitchAction(List<Action> actions) {
			m_actions = actions;
		}

		protected abstract int SwitchCheck();


		protected override void OnStart() {
			// The index must lie within the list, or the indexer throws; it is read on every
			// start.
			m_selectedAction = m_actions[ SwitchCheck() ] ;

			// A null entry skips base.OnStart, and Step then stops at once.
			if (m_selectedAction != null) {
				SetAction(m_selectedAction);
				base.OnStart();
			}
		}

		protected override ActionStatus Step() {
			if (m_selectedAction == null)
				return ActionStatus.Stopped;

			return base.Step();
		}
	}

	
}
