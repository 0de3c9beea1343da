/*
 * Three one-shot actions that write a Material's color: one replaces only RGB and keeps the
 * existing alpha, one replaces the whole color, and one replaces only alpha and keeps RGB. The
 * first two write in OnStart, while the alpha action writes in Step and returns Stopped after that
 * single write.
 */
using UnityEngine;

namespace lemon
{
		public class SetMaterialRGBColorAction : Action 
		{			
			private Material m_target;
			public Color     color;

			public SetMaterialRGBColorAction(Material target, Color color)
			{
				this.color = color;
				m_target = target;
			}

			protected override void OnStart ()
			{
				// Alpha is read from the material when the action starts, so alpha changes made
				// after construction are kept.
				m_target.color = new Color(color.r, color.g, color.b, m_target.color.a);
			}
		}

		public class SetMaterialColorAction : Action 
		{			
			private Material m_target;
			public Color     color;
			
			public SetMaterialColorAction(Material target, Color color)
			{
				this.color = color;
				m_target = target;
			}
			
			protected override void OnStart ()
			{
				m_target.color = color;
			}
		}

		public class SetMaterialColorAlphaAction : Action 
		{			
			private Material m_target;
			public float   alpha;
			
			public SetMaterialColorAlphaAction(Material target, float alpha)
			{
				this.alpha = alpha;
				m_target = target;
			}
			
			protected override ActionStatus Step ()
			{
				var col = m_target.color;				
				m_target.color = new Color(col.r, col.g, col.b,alpha);
				return ActionStatus.Stopped;
			}
		}
}
