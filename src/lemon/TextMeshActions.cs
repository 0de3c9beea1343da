/*
 * One-shot and tweened actions for a TextMesh: setting alpha, text, anchor or color, copying text
 * from another TextMesh, and interpolating font size, color and alpha. Each tween class lets its
 * float or color base compute val on each Step and then writes it to the TextMesh, and writes it
 * once more on finish. The one-shot setters write in Step and return Stopped, except the
 * transparency setter, which writes in OnStart.
 */
using UnityEngine;
using lemon;

namespace lemon
{		
		public class TextMeshSetTransparency : Action {
			public TextMesh target;
			public float transparency;
			public TextMeshSetTransparency(TextMesh target, float transparency)
			{
				this.transparency = transparency;
				this.target = target;
			}					

			protected override void OnStart ()
			{
				// RGB is taken from the Renderer's material color rather than TextMesh.color, and
				// the stored transparency becomes alpha; the result goes to TextMesh.color.
				var finalColor = new Color(target.GetComponent<Renderer>().material.color.r, 
				                           target.GetComponent<Renderer>().material.color.g,
				                           target.GetComponent<Renderer>().material.color.b,
				                           transparency);
				target.color = finalColor;
			}
		}

		public class TextMeshSizeInterpolation : FloatInterpolation
		{
			private TextMesh m_textMesh;
			
			/// <summary>
			/// The integer fontSize at construction becomes the float start.
			/// </summary>
			public TextMeshSizeInterpolation(TextMesh target, float end, float time, Ease style) 
				:base(target.fontSize, end, time, style)
			{
				m_textMesh = target;
			}
			
			public TextMeshSizeInterpolation(TextMesh target, float start, float end, float time, Ease style) 
				:base(start,end,time,style)
			{		
				m_textMesh = target;
			}
						
			protected override void OnFinish ()
			{
				base.OnFinish ();
				// The cast truncates toward zero, so a val of 11.8 sets size 11; the end size is
				// reached only when val ends exactly on it.
				m_textMesh.fontSize = (int)val;
			}

			protected override ActionStatus Step ()
			{
				var st = base.Step();
				m_textMesh.fontSize = (int)val;
				return st;
			}
		}
				
		public class TextMeshColorInterpolation : ColorInterpolation {
			private TextMesh m_textMesh;
			public  bool     useCurrentValueAsStart;

			/// <summary>
			/// Start is the text color at construction; useCurrentValueAsStart is false unless set,
			/// so that color is not re-read at start time.
			/// </summary>
			public TextMeshColorInterpolation(TextMesh target, Color end, float time, Ease style) 
				:base(target.color, end, time, style)
			{
				m_textMesh = target;
			}
			
			public TextMeshColorInterpolation(TextMesh target, Color start, Color end, float time, Ease style) 
				:base(start,end,time,style)
			{		
				m_textMesh = target;
			}				
			
			/* --------------------------------------------------------------------------------- */
			public void Set(TextMesh target, Color end, float time, Ease style)
			{
				m_textMesh = target;
				base.Set(m_textMesh.color, end, time, style);
			}						
			
			protected override void OnStart ()
			{
				// The base runs first and the start is replaced afterwards.
				base.OnStart ();
				if (useCurrentValueAsStart)
					m_start = m_textMesh.color;
			}
			
			protected override void OnFinish ()
			{
				base.OnFinish ();
				m_textMesh.color = val;
			}
			
			protected override ActionStatus Step ()
			{
				var st = base.Step();
				m_textMesh.color = val;
				return st;
			}
		}
		
		public class TextMeshColorAlphaInterpolation : FloatInterpolation
		{
			public TextMesh target;
			public bool     useCurrentValueAsStart;
			
			/// <summary>
			/// The end-only constructor turns on useCurrentValueAsStart, so the alpha read here is
			/// read again when the action starts.
			/// </summary>
			public TextMeshColorAlphaInterpolation(TextMesh target, float end, float time, Ease style) 
			:base(target.color.a, end, time, style)
			{
				this.target = target;
				useCurrentValueAsStart = true;
			}
			
			public TextMeshColorAlphaInterpolation(TextMesh target, float start, float end, float time, Ease style) 
			:base(start,end,time,style)
			{		
				this.target = target;
				useCurrentValueAsStart = false;
			}			
			
			public void Set(TextMesh target, float end, float time, Ease style)
			{
				this.target = target;
				base.Set(target.color.a, end, time, style);
			}	
			
			protected override void OnStart ()
			{
				// Alpha is re-read before the base start logic runs.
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
				// Only alpha changes; RGB is read back from the current color, so RGB written by
				// other code is kept.
				target.color = new Color(target.color.r, target.color.g, target.color.b, val);
				return st;
			}
		}
		
		public class TextMeshSetText : Action
		{
			private TextMesh     m_textMesh;		
			public string        text;
			
			public TextMeshSetText(TextMesh textMesh, string newText)
			{
				m_textMesh = textMesh;
				text = newText;
			}

			/// <summary>
			/// Changes only the text; the target TextMesh stays the one given to the constructor.
			/// </summary>
			public void Set(string newText)
			{
				text = newText;
			}
			
			protected override ActionStatus Step ()
			{
				m_textMesh.text = text;
				
				return ActionStatus.Stopped;
			}
		}

		public class CopyTextMeshText : Action
		{
			public TextMesh target;
			public TextMesh reference;
			
			public CopyTextMeshText(TextMesh target, TextMesh reference)
			{
				this.reference = reference;
				this.target = target;
			}
			
			protected override ActionStatus Step ()
			{
				// Text is copied when Step runs, so changes made to reference after construction
				// are picked up.
				target.text = reference.text;
				return ActionStatus.Stopped;
			}
		}

		public class TextMeshSetAnchor : Action
		{
			private TextMesh m_textMesh;			
			private TextAnchor m_newAnchor;
			
			public TextMeshSetAnchor(TextMesh textMesh, TextAnchor newAnchor)
			{
				m_textMesh = textMesh;
				m_newAnchor = newAnchor;
			}
			
			protected override ActionStatus Step ()
			{
				m_textMesh.anchor = m_newAnchor;
				return ActionStatus.Stopped;
			}
		}		

			public class TextMeshSetColor : Action
		{
			private TextMesh m_textMesh;		
			private Color    m_color;
			
			public TextMeshSetColor(TextMesh textMesh, Color color)
			{
				m_textMesh = textMesh;
				m_color = color;
			}

			/// <summary>
			/// Replaces the color that the next Step writes; the target is unchanged.
			/// </summary>
			public void Set(Color color)
			{
				m_color = color;
			}
			
			
			protected override ActionStatus Step ()
			{
				m_textMesh.color = m_color;
				return ActionStatus.Stopped;
			}
		}
}
