/*
 * Fades a renderer's material alpha, starting from the alpha it has at construction.
 */
using UnityEngine;


namespace lemon
{
	public class TransparencyInterpolation : FloatInterpolation {

		Renderer m_target;

		public TransparencyInterpolation ( Renderer target, float end, float time, Ease style ) : base ( target.material.color.a, end, time, style ) 
		{
			this.m_target = target;
		}

		protected override void OnFinish ()
		{
			base.OnFinish ();
			m_target.material.color = new Color ( m_target.material.color.r, m_target.material.color.g, m_target.material.color.b, val);
		}

		protected override ActionStatus Step ()
		{
			var result = base.Step ();

			// Keeps the current RGB and replaces only alpha. Example: red at alpha 1 fading to 0
			// with linear progress 0.5 gives alpha 0.5.
			m_target.material.color = new Color ( m_target.material.color.r, m_target.material.color.g, m_target.material.color.b, val);

			return result;
		}
	}
}
