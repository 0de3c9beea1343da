/*
 * Tweens a Transform's position, either all three axes through a Vector3 base or one axis through
 * a float base. Each base Step computes val, which is then written to the transform, and OnFinish
 * writes the final val once more. The Vector3 tween can work in local or world space, while the
 * single-axis tweens read and write world position only. Each tween may re-read its start from the
 * transform in OnStart. GenerateInverse swaps start and end with the opposite easing and the same
 * duration.
 */
using UnityEngine;
using System;

namespace lemon
{		
		[System.Serializable]
		public class PositionInterpolation : Vector3Interpolation 
		{
			public  Transform   target;
			public  bool        useLocalValues;			
			public  bool      	useCurrentValueAsStart;			
			
			public PositionInterpolation(Transform target, Vector3 start, Vector3 end, float time, Ease style) 
				:base(start,end,time,style)
			{
				// Defaults to local space, so the given start and end are taken as local values.
				useLocalValues = true;
				this.target = target;
			}
			
			/// <summary>
			/// The start is the local position, matching useLocalValues, which defaults to true,
			/// so the first step writes a local value into localPosition.
			/// </summary>
			public PositionInterpolation(Transform target, Vector3 end, float time, Ease style) 
				:base(target.localPosition, end, time, style)
			{
				// The constructor snapshot stays the start; set useCurrentValueAsStart to re-read
				// the position at start time instead.
				useCurrentValueAsStart = false;
				useLocalValues = true;
				this.target = target;
			}
			
			/// <summary>
			/// Changes only the target; start and end are kept and apply unchanged to the new
			/// transform.
			/// </summary>
			public virtual void Set(Transform target)
			{
				this.target = target;
			}
			
			public void SetLocal(bool local)
			{
				// Start and end are not converted when the space changes, so they must already be
				// in the chosen space; the end-only constructor's start came from localPosition.
				useLocalValues = local;
			}
			
			protected override void OnStart ()
			{
				if (useCurrentValueAsStart)
				{
					// Reads from the same space that Step will write to.
					if (useLocalValues)
						m_start = target.localPosition;
					else
						m_start = target.position;
				}
			}
			
			protected override void OnFinish ()
			{
				base.OnFinish ();
				if (useLocalValues)
					target.localPosition = val;
				else
					target.position = val;
			}
			
			protected override ActionStatus Step ()
			{
				var st = base.Step();
				
				if (useLocalValues)
					target.localPosition = val;
				else
					target.position = val;	
				
				return st;
			}
			
			public override Action GenerateInverse ()
			{
				Ease opposite = Easings.GetOpposite(m_ease);
				var inv = new PositionInterpolation(target, m_end, m_start, GetTime(), opposite);
				inv.CopyAttributes(this);
				// The inverse writes in the same space as this tween.
				inv.useLocalValues = useLocalValues;
				return inv;
			}
		}	

		[System.Serializable]
		public class PositionXInterpolation : FloatInterpolation
		{
			private Transform m_target;
			public  bool      useCurrentValueAsStart;

			/* --------------------------------------------------------------------------------- */
			public PositionXInterpolation(Transform target, float end, float time, Ease style) 
				:base(target.position.x, end, time, style)
			{
				// Start came from world x at construction; useCurrentValueAsStart is false unless
				// set.
				m_target = target;
			}
			
			/* --------------------------------------------------------------------------------- */
			public PositionXInterpolation(Transform target, float start, float end, float time, Ease style) 
				:base(start,end,time,style)
			{		
				m_target = target;
			}

			/* --------------------------------------------------------------------------------- */
			protected override void OnStart ()
			{
				// When set, world x at start time replaces the constructor's start before the base
				// start logic runs.
				if (useCurrentValueAsStart)			
					m_start = m_target.position.x;

				base.OnStart ();
			}

			protected override void OnFinish ()
			{
				base.OnFinish ();
				// Only x is replaced; y and z are read back from the current world position, so
				// movement on those axes by other code is kept.
				m_target.position = new Vector3(val, m_target.position.y, m_target.position.z);
			}
			
			protected override ActionStatus Step ()
			{
				var st = base.Step();
				m_target.position = new Vector3(val, m_target.position.y, m_target.position.z);
				return st;
			}

			public override Action GenerateInverse ()
			{
				Ease opposite = Easings.GetOpposite(m_ease);
				// Reverse tween on the same transform, from this end to this start.
				var inv = new PositionXInterpolation(m_target, m_end, m_start, GetTime(), opposite);
				inv.CopyAttributes(this);
				return inv;
			}
		}
	
		[System.Serializable]
		public class PositionYInterpolation : FloatInterpolation
		{
			private Transform m_target;
			public bool     useLocalValues;
			public bool      useCurrentValueAsStart;			
			
			public PositionYInterpolation(Transform target, float end, float time, Ease style) 
				:base(target.position.y, end, time, style)
			{
				m_target = target;
				// The end-only constructor turns on re-reading, so world y at start time replaces
				// the constructor's snapshot.
				useCurrentValueAsStart = true;
			}
			
			public PositionYInterpolation(Transform target, float start, float end, float time, Ease style) 
				:base(start,end,time,style)
			{		
				m_target = target;
			}


			protected override void OnStart ()
			{
				if (useCurrentValueAsStart)			
					m_start = m_target.position.y;
				
				base.OnStart ();
			}
			
			protected override void OnFinish ()
			{
				base.OnFinish ();
				m_target.position = new Vector3(m_target.position.x, val, m_target.position.z);
			}
			
			protected override ActionStatus Step ()
			{
				var st = base.Step();
				// Replaces only world y; x and z come from the current position.
				m_target.position = new Vector3(m_target.position.x, val, m_target.position.z);
				return st;
			}
			
			public override Action GenerateInverse ()
			{
				Ease opposite = Easings.GetOpposite(m_ease);
				var inv = new PositionYInterpolation(m_target, m_end, m_start, GetTime(), opposite);
				inv.CopyAttributes(this);
				return inv;
			}
		}


		[System.Serializable]
		public class PositionZInterpolation : FloatInterpolation
		{
			private Transform m_target;
			public bool     useLocalValues;
			public bool      useCurrentValueAsStart;			

			public PositionZInterpolation(Transform target, float end, float time, Ease style) 
				:base(target.position.z, end, time, style)
			{
				// Unlike the y tween, this end-only constructor leaves useCurrentValueAsStart
				// false, so the start stays world z at construction.
				m_target = target;
				useLocalValues = true;

			}

			public PositionZInterpolation(Transform target, float start, float end, float time, Ease style) 
				:base(start,end,time,style)
			{		
				m_target = target;
			}
			
			/* --------------------------------------------------------------------------------- */
			protected override void OnStart ()
			{
				if (useCurrentValueAsStart)			
					m_start = m_target.position.z;
				
				base.OnStart ();
			}

			protected override void OnFinish ()
			{
				base.OnFinish ();
				m_target.position = new Vector3(m_target.position.x, m_target.position.y, val);
			}
			
			protected override ActionStatus Step ()
			{
				var st = base.Step();
				// Replaces only world z; x and y come from the current position.
				m_target.position = new Vector3(m_target.position.x, m_target.position.y, val);
				return st;
			}

			public override Action GenerateInverse ()
			{
				Ease opposite = Easings.GetOpposite(m_ease);
				var inv = new PositionZInterpolation(m_target, m_end, m_start, GetTime(), opposite);
				inv.CopyAttributes(this);
				return inv;
			}
		}
}
