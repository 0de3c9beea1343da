/*
 * Tweens only the alpha of a Material's color as a float. After each base step, and once more on
 * finish, the color is rebuilt from its current RGB and the new alpha. The end-only constructor
 * sets useCurrentValueAsStart, so its start is re-read from the material at OnStart; the
 * start-and-end constructor clears it and keeps the given start.
 */
using UnityEngine;

namespace lemon
{		
		public class ColorAlphaMaterialInterpolation : FloatInterpolation
		{
			public Material target;
			public bool      useCurrentValueAsStart;

			public ColorAlphaMaterialInterpolation(Material target, float end, float time, Ease style) 
			:base(target.color.a, end, time, style)
			{
				this.target = target;
				useCurrentValueAsStart = true;
			}
			
			public ColorAlphaMaterialInterpolation(Material target, float start, float end, float time, Ease style) 
			:base(start,end,time,style)
			{		
				this.target = target;
				useCurrentValueAsStart = false;
			}			
			
			public void Set(Material target, float end, float time, Ease style)
			{
				this.target = target;
				base.Set(target.color.a, end, time, style);
			}	
			
			protected override void OnStart ()
			{
				// The new start is in place before base.OnStart runs.
				if (useCurrentValueAsStart)			
					m_start = target.color.a;
				
				base.OnStart ();
			}
			
			protected override void OnFinish ()
			{
				base.OnFinish ();
				target.color = new Color(target.color.r, target.color.g, target.color.b, val);
			}

			protected override ActionStatus Step ()
			{
				var st = base.Step();
				target.color = new Color(target.color.r, target.color.g, target.color.b, val);
				return st;
			}
		}
}
