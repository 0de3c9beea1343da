/*
 * Sets a camera's background color in a single step. Set lets one instance be reused with another
 * camera or color.
 */
using UnityEngine;

namespace lemon
{
	public class SetCameraBackgroundColor : Action
	{
		Camera m_target;
		Color m_color;

		public SetCameraBackgroundColor( Camera target, Color color)
		{
			Set (target, color);
		}

		public void Set( Camera target, Color color)
		{
			m_target = target;
			m_color = color;
		}

		protected override ActionStatus Step ()
		{
			m_target.backgroundColor = m_color;
			return ActionStatus.Stopped;
		}
	}
}
