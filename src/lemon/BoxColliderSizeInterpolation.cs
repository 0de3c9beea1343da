/*
 * Tweens a BoxCollider's size between two Vector3 values, using the base Vector3Interpolation to
 * compute val on each Step. After each base step the size is set to val. The center is then moved
 * so the chosen pivot face stays put, or reset to zero for the Center pivot. OnStart can replace
 * the start with the collider's size at that moment, and GenerateInverse builds the reverse tween.
 */
using UnityEngine;

namespace lemon
{
   		[System.Serializable]
		public class BoxColliderSizeInterpolation : Vector3Interpolation {	
			/// <summary>
			/// Picks which part of the box stays fixed as its height changes: the middle, the top
			/// face or the bottom face.
			/// </summary>
			public enum ScalePivot { Center, MidTop, MidBot }
			
			public   BoxCollider           target;		
			public   bool                  useCurrentValueAsStart;
			public   ScalePivot            scalePivot;				
			
			/*---------------------Contructors---------------------*/
			public BoxColliderSizeInterpolation(BoxCollider target, Vector3 end, float time, Ease style) 
			:base(target.size, end, time, style)
			{
				// The start is the collider's size at construction time, passed to the base before
				// this body runs.
				this.target = target;
			}

			public BoxColliderSizeInterpolation(BoxCollider target, Vector3 start, Vector3 end, float time, Ease style) 
			:base(start,end,time,style)
			{		
				this.target = target;
			}

			public BoxColliderSizeInterpolation(BoxCollider target, Vector3 start, Vector3 end, float time, Ease style, ScalePivot pivot) 
			:base(start,end,time,style)
			{		
				this.target = target;
				this.scalePivot = pivot;
			}

			public void Set(BoxCollider target, Vector3 end, float time, Ease style)
			{
				this.target = target;
				base.Set(target.size, end, time, style);
			}

			/*---------------------Overriden Acton functions---------------------*/
			protected override void OnStart ()
			{
				// When set, the constructor's start is discarded and the size the collider has
				// when the action starts is used instead.
				if (useCurrentValueAsStart)
					m_start = target.size;
			}
			
			protected override void OnFinish ()
			{
				base.OnFinish ();
				// Writes the final interpolated size; center is left as the last Step set it.
				target.size = val;				
			}

			public override Action GenerateInverse ()
			{
				Ease opposite = Easings.GetOpposite(m_ease);
				// Swaps start and end and uses the opposite easing with the same duration, then
				// carries over the start flag and the pivot.
				var inv = new BoxColliderSizeInterpolation(target, m_end, m_start, GetTime(), opposite);
				inv.useCurrentValueAsStart = useCurrentValueAsStart;
				inv.scalePivot = scalePivot;
				inv.CopyAttributes(this);
				return inv;
			}

			protected override ActionStatus Step ()
			{
				var st = base.Step();
				// The base step runs first so that val holds this frame's size before it is
				// applied.
				target.size = val;
				switch (scalePivot)
				{
				case ScalePivot.MidBot:
					{
						// Shifting the center down by half the height lost keeps the bottom face
						// fixed for a box that began centered at zero: start.y 2 and size.y 1 give
						// center y -0.5, so the bottom stays at -1.
						target.center = -Vector3.up * ((start.y - target.size.y) * 0.5f);	
						break;
					}
				case ScalePivot.MidTop:
					{
						// Mirror of MidBot: with the same numbers center y is +0.5 and the top
						// face stays at +1.
						target.center = Vector3.up * ((start.y - target.size.y) * 0.5f);	
						break;
					}
				case ScalePivot.Center:
					{
						target.center = Vector3.zero;
						break;
					}
				}					
				return st;
			}
		}
}
