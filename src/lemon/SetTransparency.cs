/*
 * Sets a Material's alpha to the stored value in one Step, keeping its current RGB, then returns
 * Stopped.
 */
using UnityEngine;

namespace lemon
{		
		public class SetTransparency : Action
		{
			private Material m_target;
			private float m_value;

			public SetTransparency(Material target, float value)
			{
				m_value = value;
				m_target = target;	
			}
			protected override ActionStatus Step ()
			{
				m_target.color = new Color(m_target.color.r, m_target.color.g, m_target.color.b, m_value);
				return ActionStatus.Stopped;
			}
		}
}
