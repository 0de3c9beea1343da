/*
 * Sets a material color in OnStart, either on one Renderer or on a GameObject's Renderer and
 * optionally its children. Each Set overload picks a mode by clearing the other reference, except
 * Set(Color), which keeps the mode.
 */
using System;
using UnityEngine;

namespace lemon
{
	public class SetColor : Action
	{
		GameObject m_target;
		Renderer m_renderer;
		Color m_color;
		bool m_includeChildrens;

		public SetColor( Renderer renderer, Color color  )
		{
			Set (renderer, color);
		}

		public SetColor ( GameObject target, Color color, bool includeChildrens )
		{
			Set (target, color, includeChildrens);
		}

		public void Set( Renderer render, Color color )
		{
			m_color = color;
			m_renderer = render;

			m_includeChildrens = false;
			m_target =  null;
		}

		public void Set (Color color)
		{
			m_color = color;
		}

		public void Set ( GameObject target, Color color, bool includeChildrens )
		{
			m_color = color;
			m_target = target;
			m_includeChildrens = includeChildrens;

			m_renderer =  null;
		}

		protected override void OnStart ()
		{
			if (m_target != null) {

				// The target itself must have a Renderer. Reading .material gives that renderer
				// its own material instance.
				m_target.GetComponent<Renderer> ().material.color = m_color;

				if (m_includeChildrens) {
					
					// Also returns the root's renderer and skips inactive children.
					UnityEngine.Object[] renders = m_target.GetComponentsInChildren (typeof(Renderer));
					foreach (Renderer render in renders)
						render.material.color = m_color;
				}
			} else
				m_renderer.material.color = m_color;

		}
	}
}
