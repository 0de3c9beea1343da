/*
 * Interpolates a Vector3 with an easing curve.
 */
using UnityEngine;
using System;

namespace lemon {
	public class Vector3Interpolation : Interpolation< Vector3 > 
	{		
		public Vector3Interpolation(Vector3 start, Vector3 end, float time, Ease style) : base(start, end, time, style) 
		{

		}

		protected override ActionStatus Step( )
		{
			float normalizedTime = GetActiveTime() * m_inverseTime;
			float easeProgress = Easings.InterpolateEase (m_ease, normalizedTime);

			// Not clamped, so an ease that overshoots moves past the end point.
			this.val = m_start + (m_end - m_start) * easeProgress;

			// The step where normalized time reaches 1 reports Stopped.
			return normalizedTime < 1f ? ActionStatus.Started : ActionStatus.Stopped;
		}


		public override Action GenerateInverse()
		{
			Ease easeFunction = Easings.GetOpposite (m_ease);
			// Swaps the end points and uses the opposite ease.
			var action = new Vector3Interpolation (m_end, m_start, GetTime(), easeFunction);
			action.CopyAttributes (this);
			return action;
		}

	}

}
