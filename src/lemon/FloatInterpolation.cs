/*
 * Interpolates a float with an easing curve. val is set to the start in OnStart and to the end in
 * OnStop.
 */
using System;


namespace lemon
{
	public class FloatInterpolation : Interpolation<float> 
	{		
		public FloatInterpolation ( float start, float end, float time, Ease style ) : base ( start, end, time, style ) 
		{

		}
		protected override void OnStart() 
		{
			this.val = m_start;
			base.OnStart ();
		}

		protected override void OnStop ()
		{
			this.val = m_end;
			base.OnStop ();
		}

		protected override ActionStatus Step( )
		{
			float normalizedTime = GetActiveTime() * m_inverseTime;

			float easeProgress = Easings.InterpolateEase (m_ease, normalizedTime );

			// This is not clamped, so eases that overshoot pass the end. Example: from 10 to 20 at
			// progress 0.5 gives 15.
			this.val = m_start + (m_end - m_start) * easeProgress;

			return normalizedTime < 1f ? ActionStatus.Started : ActionStatus.Stopped;
		}


		public override Action GenerateInverse()
		{
			Ease easeFunction = Easings.GetOpposite (m_ease);
			var action = new FloatInterpolation (m_end, m_start, GetTime(), easeFunction);
			action.CopyAttributes (this);
			return action;
		}

	

	}

}
