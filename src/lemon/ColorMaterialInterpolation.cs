/*
 * Tweens a Material's full color through the base ColorInterpolation, writing each frame's val to
 * the material after the base step and once more on finish. Constructors without a start read the
 * material's color at construction. useCurrentValueAsStart, false unless set, re-reads the color
 * at start time.
 */
using UnityEngine;

namespace lemon
{
    	public class ColorMaterialInterpolation: ColorInterpolation 
	 	{
			private Material m_tarjet;
			public  bool     useCurrentValueAsStart;
			
			public ColorMaterialInterpolation(Material target, Color end, float time, Ease style) 
				:base(target.color, end, time, style)
			{
				m_tarjet = target;
			}
			
			public ColorMaterialInterpolation(Material target, Color start, Color end, float time, Ease style) 
				:base(start,end,time,style)
			{		
				m_tarjet = target;
			}				
			
			/* --------------------------------------------------------------------------------- */
			public void Set(Material target, Color end, float time, Ease style)
			{
				m_tarjet = target;
				base.Set(target.color, end, time, style);
			}						
			
			protected override void OnStart ()
			{
				base.OnStart ();
				// Unlike the alpha tween, this replaces the start after base.OnStart has run.
				if (useCurrentValueAsStart)
					m_start = m_tarjet.color;
			}
			
			protected override void OnFinish ()
			{
				base.OnFinish ();
				m_tarjet.color = val;
			}
			
			protected override ActionStatus Step ()
			{
				ActionStatus st = base.Step();
				m_tarjet.color = val;
				return st;
			}
			
			public override Action GenerateInverse ()
			{
				Ease opposite = Easings.GetOpposite(m_ease);
				// The inverse runs from this end back to this start, with the opposite easing and
				// the same duration.
				Action inv = new ColorMaterialInterpolation(m_tarjet, m_end, m_start, GetTime(), opposite);
				inv.CopyAttributes(this);
				return inv;
			}
		}	
}
