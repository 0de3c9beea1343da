/*
 * Interpolates a Vector2 with an easing curve.
 */
using UnityEngine;
using System;

namespace lemon {

	public class Vector2Interpolation : Interpolation< Vector2 > 
	{		
		public Vector2Interpolation(Vector2 start, Vector2 end, float time, Ease style) : base(start, end, time, style) 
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
			var action = new Vector2Interpolation (m_end, m_start, GetTime(), easeFunction);
			action.CopyAttributes (this);
			return action;
		}

	}

}
