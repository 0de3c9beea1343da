/*
 * Single-step actions that invoke a stored delegate once, optionally passing a stored value.
 */
using System;
using UnityEngine;

namespace lemon
{
	public class DelegateAction : Action {

		VoidDelegate m_delegate;

		public DelegateAction (VoidDelegate voidDelegate)
		{
			m_delegate = voidDelegate;
		}

		protected override ActionStatus Step() {
			m_delegate();
			return ActionStatus.Stopped;
		}

	}

	public class DelegateActionInt : Action {

		/// <summary>
		/// Public, so the argument can be changed before the action runs.
		/// </summary>
		public int value;
		VoidDelegateInt m_delegate;

		public DelegateActionInt (VoidDelegateInt voidDelegateInt, int value )
		{
			m_delegate = voidDelegateInt;
			this.value = value;
		}

		protected override ActionStatus Step() {
			m_delegate( value );
			return ActionStatus.Stopped;
		}
	}

	public class DelegateActionFloat : Action {

		public float value;
		VoidDelegateFloat m_delegate;

		public DelegateActionFloat (VoidDelegateFloat voidDelegate, float value )
		{
			m_delegate = voidDelegate;
			this.value = value;
		}

		protected override ActionStatus Step() {
			m_delegate( value );
			return ActionStatus.Stopped;
		}

	}

	public class DelegateActionBool : Action {

		public bool value;
		VoidDelegateBool m_delegate;

		/// <summary>
		/// value stays false with this constructor.
		/// </summary>
		public DelegateActionBool (VoidDelegateBool voidDelegate )
		{
			m_delegate = voidDelegate;
		}

		public DelegateActionBool (VoidDelegateBool voidDelegate ,bool value )
		{
			m_delegate =  voidDelegate;
			this.value = value;
		}

		protected override ActionStatus Step() {
			m_delegate( value );
			return ActionStatus.Stopped;
		}

	}
}
