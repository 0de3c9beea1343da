/*
 * Blends between two rotations. Quaternion.Lerp clamps progress to 0..1 and returns a normalized
 * rotation.
 */
using UnityEngine;
using System;

namespace lemon {
	public class QuaternionInterpolation : Interpolation< Quaternion > 
	{		
		public QuaternionInterpolation(Quaternion start, Quaternion end, float time, Ease style) : base(start, end, time, style) 
		{

		}

		protected override ActionStatus Step( )
		{
			float normalizedTime = GetActiveTime() * m_inverseTime;
			float easeProgress = Easings.InterpolateEase (m_ease, normalizedTime);

			this.val = Quaternion.Lerp ( m_start, m_end, easeProgress ) ;

			// The step where normalized time reaches 1 reports Stopped.
			return normalizedTime < 1f ? ActionStatus.Started : ActionStatus.Stopped;
		}


		public override Action GenerateInverse()
		{
			Ease easeFunction = Easings.GetOpposite (m_ease);
			// Swaps start and end and uses the opposite ease.
			var action = new QuaternionInterpolation (m_end, m_start, GetTime(), easeFunction);
			action.CopyAttributes (this);
			return action;
		}

	}
}
