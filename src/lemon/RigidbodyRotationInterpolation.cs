/*
 * Tweens a Rigidbody's rotation between two quaternions through the base QuaternionInterpolation,
 * applying each frame's val with MoveRotation. Euler-angle overloads convert through
 * Quaternion.Euler, and overloads without a start read the transform's localRotation at that
 * moment. OnStart switches the action to fixed time. It then either reads the body's current
 * rotation as the start or moves the body to the stored start. GenerateInverse swaps start and end
 * with the opposite easing.
 */
using UnityEngine;

namespace lemon
{
		[System.Serializable]
		public class RigidbodyRotationInterpolation : QuaternionInterpolation 
		{
			protected   Rigidbody     m_target;	
			public  	bool          useCurrentValueAsStart;
			
			/*---------------------Contructors---------------------*/
			public RigidbodyRotationInterpolation(Rigidbody target, Vector3 end, float time, Ease style) 
				:base(target.transform.localRotation, Quaternion.Euler(end), time, style)
			{
				// Start was taken from transform.localRotation, while OnStart's current-value path
				// reads Rigidbody.rotation; the two match only when the body has no rotated
				// parent.
				m_target = target;
			}
			
			public RigidbodyRotationInterpolation(Rigidbody target, Vector3 start, Vector3 end, float time, Ease style) 
				:base(Quaternion.Euler(start),Quaternion.Euler(end),time,style)
			{		
				m_target = target;
			}
			
			public RigidbodyRotationInterpolation(Rigidbody target, Quaternion start, Quaternion end, float time, Ease style) 
				:base(start,end,time,style)
			{		
				m_target = target;
			}
			
			public RigidbodyRotationInterpolation(Rigidbody target, Quaternion end, float time, Ease style) 
				:base(target.transform.localRotation, end, time, style)
			{
				m_target = target;
			}
			
			public void Set(Rigidbody target, Vector3 end, float time, Ease style)
			{
				m_target = target;
				base.Set(target.transform.localRotation, Quaternion.Euler(end), time, style);
			}
			
			public void Set(Vector3 end, float time, Ease style)
			{
				// Keeps the current target and reads its localRotation as the new start.
				base.Set(m_target.transform.localRotation, Quaternion.Euler(end), time, style);
			}
			
			public void Set(Vector3 start, Vector3 end, float time, Ease style)
			{
				// Keeps the current target; both angles are Euler degrees.
				base.Set(Quaternion.Euler(start), Quaternion.Euler(end), time, style);
			}
			
			/*---------------------Overriden Acton functions---------------------*/
			protected override void OnStart ()
			{
				// Set at start, so it overrides whatever time mode was set before the run begins.
				timeMode = TimeMode.Fixed;
				// Otherwise the body is first moved to the stored start, so the tween does not
				// begin from wherever the body happens to be.
				if (useCurrentValueAsStart)
					m_start = m_target.rotation;
				else
					m_target.MoveRotation(m_start);
			}
			
			protected override void OnFinish ()
			{
				base.OnFinish ();
				m_target.MoveRotation(val);				
			}


			protected override ActionStatus Step ()
			{
				var st = base.Step();
				// Applies the base step's val through the Rigidbody rather than the transform.
				m_target.MoveRotation(val);
				return st;
			}
			
			public override Action GenerateInverse ()
			{
				Ease opposite = Easings.GetOpposite(m_ease);
				// The inverse starts from this action's end and ends at its start, with the
				// opposite easing and the same duration.
				var inv = new RigidbodyRotationInterpolation(m_target, m_end, m_start, GetTime(), opposite);
				inv.CopyAttributes(this);
				return inv;
			}
		}
}
