/*
 * Enables or disables renderers in a single step, either for one given Renderer or for every
 * Renderer on a GameObject. Each constructor or Set call picks one mode and clears the other, and
 * GenerateInverse keeps the same mode with the flag flipped.
 */
using UnityEngine;
using System;

namespace lemon
{
	public class ActivateRenderer : Action {

		GameObject m_target;
		Renderer m_renderer;


		bool m_active;
		bool m_affectChildren;
		public ActivateRenderer ( Renderer renderer, bool active)
		{
			Set ( renderer, active );
		}

		public ActivateRenderer ( GameObject target, bool active, bool affectChildren)
		{
			m_target = target;
			m_active = active;
			m_affectChildren = affectChildren;
			m_renderer = null;

		}

		/// <summary>
		/// Switches to single-renderer mode; m_target is cleared so Step takes the renderer branch.
		/// </summary>
		public void Set ( Renderer renderer, bool active)
		{
			m_renderer = renderer;
			m_active = active;
			m_affectChildren = false;
			m_target = null;
		}
		protected override ActionStatus Step( )
		{
			if (m_target) {

				// Covers all renderers on the object itself; the children pass below also returns
				// these again.
				UnityEngine.Object[] renders = m_target.GetComponents (typeof(Renderer));
				foreach (Renderer render in renders)
					render.enabled = m_active;

				if (m_affectChildren) {

					renders = m_target.GetComponentsInChildren (typeof(Renderer));
					foreach (Renderer render in renders)
						render.enabled = m_active;
				}

			} else
				m_renderer.enabled = m_active;

			return ActionStatus.Stopped;

		}
		public override Action GenerateInverse()
		{
			
			Action action = null;
			// A null m_renderer marks GameObject mode.
			if (m_renderer == null) {
				action = new ActivateRenderer (m_target, !m_active, m_affectChildren);
			} else {
				action = new ActivateRenderer (m_renderer, !m_active);
			}
			action.CopyAttributes (this);
			return action;
		}
	}

}
