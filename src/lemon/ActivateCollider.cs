/*
 * Enables or disables the Collider on a GameObject, and optionally on its active children, when
 * the action starts. The root collider is looked up once, in the constructor.
 */
using UnityEngine;
using System;

namespace lemon
{
	public class ActivateCollider : Action {

		GameObject m_target;
		bool m_active;
		bool m_affectChildren;

		Collider m_collider;

		public ActivateCollider ( GameObject target, bool active, bool affectChildren = false)
		{
			m_target = target;
			m_active = active;
			m_affectChildren = affectChildren;

			// The target must be non-null here; a missing Collider leaves only the children path.
			m_collider = m_target.GetComponent<Collider> ();
		}

		protected override void OnStart ()
		{
			if (m_collider != null)
				m_collider.enabled = m_active;

			if (m_affectChildren) {

				// GetComponentsInChildren also returns the root's own collider and skips inactive
				// children.
				UnityEngine.Object[] colliders = m_target.GetComponentsInChildren (typeof(Collider));
				foreach (Collider col in colliders)
					col.enabled = m_active;
			}
		}

		public override Action GenerateInverse()
		{
			var action = new ActivateCollider (m_target, !m_active, m_affectChildren);
			action.CopyAttributes (this);
			return action;
		}

	}


}
