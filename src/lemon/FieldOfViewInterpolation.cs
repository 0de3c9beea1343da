/*
 * Animates a camera's field of view. The start is either given or read from the camera at
 * construction. Each step writes the value, and OnFinish writes the last value again.
 */
using UnityEngine;

namespace lemon
{
	public class FieldOfViewInterpolation : FloatInterpolation {

		Camera m_target;

		public FieldOfViewInterpolation ( Camera target, float fieldOfView, float time, Ease style ) : base ( target.fieldOfView, fieldOfView, time, style ) 
		{
			this.m_target = target;
		}

		public FieldOfViewInterpolation ( Camera target, float fieldOfViewStart, float fieldOfView, float time, Ease style ) : base ( fieldOfViewStart, fieldOfView, time, style ) 
		{
			this.m_target = target;
		}

		protected override void OnFinish ()
		{
			base.OnFinish ();
			m_target.fieldOfView = val;
		}

		protected override ActionStatus Step ()
		{
			var result = base.Step ();

			m_target.fieldOfView = val;

			return result;
		}

	}

}
