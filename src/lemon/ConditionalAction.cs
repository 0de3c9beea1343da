/*
 * Picks one of two actions each time it starts, based on an overridable check, and runs it as the
 * wrapped action.
 */
using System;
using UnityEngine;

namespace lemon
{
	public abstract class ConditionalAction : WrapAction {

		Action m_actionA;
		Action m_actionB;
		Action m_selectedAction;

		public ConditionalAction(Action actionA, Action actionB) {
			m_actionA = actionA;
			m_actionB = actionB;

		}

		protected abstract bool ConditionCheck();


		protected override void OnStart() {
			// The condition is read on every start, not at construction; true picks A.
			m_selectedAction = ConditionCheck() ? m_actionA : m_actionB;

			// A null choice skips base.OnStart, and Step then stops at once.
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

	public class GenericConditinalAction : ConditionalAction
	{
		/// <summary>
		/// Public, so it can be set before a start; the default true selects actionA.
		/// </summary>
		public bool condition = true;

		public GenericConditinalAction(Action actionA, Action actionB) : base( actionA, actionB) {


		}

		protected override bool ConditionCheck() {
			return condition;
		}

	}

}
