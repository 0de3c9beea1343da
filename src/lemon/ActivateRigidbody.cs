/*
 * Switches rigidbody physics on or off at start by setting isKinematic to the opposite of the
 * active flag. Example: active true makes the body non-kinematic.
 */
using UnityEngine;
using System;

namespace lemon
{
	public class ActivateRigidbody : Action {

		GameObject m_target;
		bool m_active;
		bool m_affectChildren;

		public ActivateRigidbody ( GameObject target, bool active, bool affectChildren)
		{
			m_target = target;
			m_active = active;
			m_affectChildren = affectChildren;
		}

		protected override void OnStart( )
		{
			if (m_target.GetComponent<Rigidbody> () != null)
				m_target.GetComponent<Rigidbody> ().isKinematic = !m_active;

			// Also covers the root body; inactive children are not returned.
			if (m_affectChildren) {

				UnityEngine.Object[] rigidbodys = m_target.GetComponentsInChildren (typeof(Rigidbody));
				foreach (Rigidbody rb in rigidbodys)
					rb.isKinematic = !m_active;
			}
		}

	}

}
