/*
 * An action that, when stepped, locks or unlocks one script's input on a PlayerInput and then
 * finishes at once.
 */
using UnityEngine;

namespace lemon
{
	public class LockInputAction : Action
	{
		PlayerInput m_input;
		Behaviour m_script;
		LockMode m_lockMode;

		public LockInputAction(PlayerInput input, Behaviour script, LockMode lockMode)
		{
			m_input = input;
			m_script = script;
			m_lockMode = lockMode;
		}

		protected override ActionStatus Step()
		{
			// Any mode other than LockScript unlocks.
			if(m_lockMode == LockMode.LockScript)
			{
				m_input.LockInput(m_script);
			}
			else
			{
				m_input.UnlockInput(m_script);
			}

			return ActionStatus.Stopped;
		}
	}
}
