/*
 * Fades a camera's background color. The start color is either given or read from the camera when
 * the action is built or Set. Every step writes the blended color to the camera, and OnFinish
 * writes the last value again.
 */
using System;
using UnityEngine;

namespace lemon
{

	public class ColorBackgrounInterpolation: ColorInterpolation {

		Camera m_tarjet;

		/// <summary>
		/// The start is sampled here, not when the action starts.
		/// </summary>
		public ColorBackgrounInterpolation ( Camera target, Color end, float time, Ease style ) : base ( target.backgroundColor, end, time, style ) 
		{
			this.m_tarjet = target;
		}

		public ColorBackgrounInterpolation( Camera target, Color start, Color end, float time, Ease style ) : base ( start, end, time, style ) 
		{
			this.m_tarjet = target;
		}

		public void Set ( Camera target,  Color end, float time, Ease style ) 
		{
			this.m_tarjet = target;
			base.Set ( target.backgroundColor, end, time, style );
		}

		protected override void OnFinish ()
		{
			base.OnFinish ();
			m_tarjet.backgroundColor = this.val;
		}

		protected override ActionStatus Step ()
		{
			var result =  base.Step ();
			m_tarjet.backgroundColor = val;
			return result;
		}


		public override Action GenerateInverse ()
		{
			// Swaps start and end and uses the opposite ease, keeping the same duration.
			Ease easeFunction = Easings.GetOpposite (m_ease);
			var action = new ColorBackgrounInterpolation( m_tarjet, m_end, m_start, GetTime(), easeFunction);
			action.CopyAttributes (this);
			return action;
		}
	}
}
