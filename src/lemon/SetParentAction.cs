/*
 * Reparents a transform in a single step.
 */
using UnityEngine;
using System;

namespace lemon {
	
	public class SetParentAction : Action 
	{
		Transform m_target;
		Transform m_parent;

		public SetParentAction ( Transform target, Transform parent)
		{
			m_target = target;
			m_parent = parent;
		}

		public void Set (Transform parent)
		{
			m_parent = parent;
		}

		protected override ActionStatus Step( )
		{
			// Assigning parent keeps the world position; a null parent moves the transform to the
			// scene root.
			m_target.parent = m_parent;
			return ActionStatus.Stopped;
		}

	}
}
