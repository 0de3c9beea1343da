/*
 * Blends between two colors over time. Color.Lerp clamps progress to 0..1, so an ease that
 * overshoots cannot push the colors past start or end.
 */
using UnityEngine;
using System;

namespace lemon {

	public class ColorInterpolation : Interpolation< Color > 
	{		
		public ColorInterpolation(Color start, Color end, float time, Ease style) : base(start, end, time, style) 
		{

		}

		protected override ActionStatus Step( )
		{
			// The step where this product reaches 1 reports Stopped.
			float normalizedTime = GetActiveTime() * m_inverseTime;
			float easeProgress = Easings.InterpolateEase (m_ease, normalizedTime);

			// Example: from black to white at progress 0.25, the color channels are 0.25 and alpha
			// stays 1.
			this.val = Color.Lerp ( m_start , m_end,  easeProgress);

			return normalizedTime < 1f ? ActionStatus.Started : ActionStatus.Stopped;
		}


		public override Action GenerateInverse()
		{
			Ease easeFunction = Easings.GetOpposite (m_ease);
			var action = new ColorInterpolation (m_end, m_start, GetTime(), easeFunction);
			action.CopyAttributes (this);
			return action;
		}

	}

}
