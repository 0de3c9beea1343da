/*
 * Enables or disables every Behaviour on the sender's GameObject at start, or on it and its active
 * children. Behaviour also covers built-ins such as Camera or Animator.
 */
using UnityEngine;
using System;

namespace lemon
{
	public class ActivateScripts : Action 
	{
		Behaviour m_sender;
		bool m_active;

		bool m_affectChildren;
		bool m_affectSender;

		public ActivateScripts(Behaviour sender, bool active, bool affectChildren, bool affectSender)
		{
			m_sender = sender;
			m_active = active;
			m_affectChildren = affectChildren;
			m_affectSender = affectSender;
		}

		protected override void OnStart ()
		{
			if (m_affectChildren) {
				UnityEngine.Object[] scripts = m_sender.gameObject.GetComponentsInChildren (typeof(Behaviour));
				foreach (Behaviour script in scripts) {
					
					// The sender is left alone unless affectSender is true.
					if (script == m_sender && !m_affectSender)
						continue;

					script.enabled = m_active;
				}
				

			} else {
			
				UnityEngine.Object[] scripts = m_sender.gameObject.GetComponents (typeof(Behaviour));
				foreach (Behaviour script in scripts) {

					if (script == m_sender && !m_affectSender)
						continue;

					script.enabled = m_active;
				}
				

			}
		}
	}


}
