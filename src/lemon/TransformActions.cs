/*
 * One-shot Transform actions that set rotation, position, one position axis, scale or one scale
 * axis, add a local offset, or copy another transform's position. Each writes in Step and returns
 * Stopped. Most offer GenerateInverse, which builds a new action with the same target and values
 * and then calls CopyAttributes with this one; only the relative move negates its value.
 * SetRandomZRotationAction reuses the rotation setter's Step and fields, and replaces the stored
 * rotation with a random z angle each time it starts.
 */
using System;

using UnityEngine;

namespace lemon
{
		[System.Serializable]
		public class SetRotationAction : Action {
			protected   Transform m_target;
			/// <summary>
			/// Protected so the random subclass can overwrite the rotation before the inherited
			/// Step writes it.
			/// </summary>
			protected	Quaternion m_rotation;
			protected	bool m_local;
			
			// ---------------------------------------------------------
			public SetRotationAction(Transform target, Vector3 eulerRotation, bool local)
			{
				// Both constructors route through Set, so construction and later reuse store the
				// same fields.
				Set(target, eulerRotation, local);
			}
			
			// ---------------------------------------------------------
			public SetRotationAction(Transform target, Quaternion rotation, bool local)
			{
				Set(target, rotation, local);
			}

			public void Set(Transform target, Vector3 eulerRotation, bool local)
			{
				m_target = target;
				// Euler angles are in degrees and are converted once here, not on each Step.
				m_rotation = Quaternion.Euler(eulerRotation);
				m_local = local;
			}

			public void Set(Transform target, Quaternion rotation, bool local)
			{
				m_target = target;
				m_rotation = rotation;
				m_local = local;
			}
			
			// ---------------------------------------------------------
			protected override ActionStatus Step ()
			{
				// The flag picks localRotation, which is relative to the parent, or rotation in
				// world space.
				if (m_local)
					m_target.localRotation = m_rotation;
				else
					m_target.rotation = m_rotation;
				
				return ActionStatus.Stopped;
			}

			public override Action GenerateInverse ()
			{
				// Same target, rotation and space, so the inverse writes the same rotation again.
				var inv = new SetRotationAction(m_target, m_rotation, m_local);
				inv.CopyAttributes(this);
				return inv;
			}
		}	

		[System.Serializable]
		public class SetPositionAction : Action {
			public   Transform target;
			public   Vector3   position;
			/// <summary>
			/// Defaults to local space; only the three-argument constructor or a Set call changes
			/// it.
			/// </summary>
			public	 bool      local = true;

			// ---------------------------------------------------------
			public SetPositionAction(Transform target, Vector3 position)
			{
				this.target = target;
				this.position = position;
			}
			// ---------------------------------------------------------
			public SetPositionAction(Transform target, Vector3 position, bool local)
			{
				this.target = target;
				this.position = position;
				this.local = local;
			}

			// ---------------------------------------------------------
			public void Set(Transform target, Vector3 position, bool local)
			{
				this.target = target;
				this.position = position;
				this.local = local;
			}
			
			// ---------------------------------------------------------
			public void Set(Vector3 position, bool local)
			{
				// Keeps the current target.
				this.position = position;
				this.local = local;
			}

			// ---------------------------------------------------------
			protected override ActionStatus Step ()
			{
				if (local)
					target.localPosition = position;
				else
					target.position = position;

				return ActionStatus.Stopped;
			}

			public override Action GenerateInverse ()
			{
				var inv = new SetPositionAction(target, position, local);
				inv.CopyAttributes(this);
				return inv;
			}
		}
	
		[System.Serializable]
		public class SetPositionXAction : Action {
			public   Transform target;
			public   float   positionX;
			public   bool    local = true;

			/* --------------------------------------------------------------------------------- */
			public SetPositionXAction(Transform target, float positionX, bool local)
			{
				this.target = target;
				this.positionX = positionX;
				this.local = local;
			}

			/* --------------------------------------------------------------------------------- */
			protected override ActionStatus Step ()
			{
				// Only x is replaced; y and z are read back from the same space first, so they
				// stay as they are.
				if (local)
				{
					var v = target.localPosition;
					target.localPosition = new Vector3(positionX, v.y, v.z);
				}
				else
				{
					var v = target.position;
					target.position = new Vector3(positionX, v.y, v.z);
				}

				return ActionStatus.Stopped;
			}

			public override Action GenerateInverse ()
			{
				var inv = new SetPositionXAction(target, positionX, local);
				inv.CopyAttributes(this);
				return inv;
			}
		}

		[System.Serializable]
		public class SetPositionRelativeAction : Action {
			public   Transform target;
			public   Vector3   position;
			
			// ---------------------------------------------------------
			public SetPositionRelativeAction(Transform target, Vector3 position)
			{
				this.target = target;
				this.position = position;
			}

			// ---------------------------------------------------------
			protected override ActionStatus Step ()
			{
				// Adds to the current local position, so each run moves further: running twice
				// with (1,0,0) moves 2 on x.
				target.localPosition += position;				
				
				return ActionStatus.Stopped;
			}

			/// <summary>
			/// The inverse adds the negative of the offset, so it undoes
			/// this move.
			/// </summary>
			public override Action GenerateInverse ()
			{
				var inv = new SetPositionRelativeAction(target, -position);
				inv.CopyAttributes(this);
				return inv;
			}
		}

		[System.Serializable]
		public class SetScaleAction : Action {
			private Transform m_target;
			public Vector3 scale;
			
			/* --------------------------------------------------------------------------------- */
			public SetScaleAction(Transform target, Vector3 scale)
			{
				Set(target, scale);
			}

			/* --------------------------------------------------------------------------------- */
			public SetScaleAction(Transform target, float scale)
			{
				// A single float becomes a uniform scale: 2 gives (2,2,2).
				Set(target, Vector3.one * scale);
			}

			/* --------------------------------------------------------------------------------- */
			public void Set(Transform target, Vector3 scale)
			{
				m_target = target;
				this.scale = scale;
			}

			/* --------------------------------------------------------------------------------- */
			protected override ActionStatus Step ()
			{
				// Writes local scale, which is relative to the parent.
				m_target.localScale = scale;
				return ActionStatus.Stopped;
			}

			public override Action GenerateInverse ()
			{
				var inv = new SetScaleAction(m_target, scale);
				inv.CopyAttributes(this);
				return inv;
			}
		}

		[System.Serializable]
		public class SetScaleXAction : Action {
			public   Transform target;
			public   float     scaleX;
			
			// ---------------------------------------------------------
			public SetScaleXAction(Transform target, float scaleX)
			{
				this.target = target;
				this.scaleX = scaleX;
			}

			// ---------------------------------------------------------
			protected override ActionStatus Step() 
			{
				// Keeps y and z from the current local scale and replaces only x.
				var v = target.localScale;
				target.localScale = new Vector3(scaleX, v.y, v.z);				
				
				return ActionStatus.Stopped;
			}

			public override Action GenerateInverse ()
			{
				var inv = new SetScaleXAction(target, scaleX);
				inv.CopyAttributes(this);
				return inv;
			}
		}

		[System.Serializable]
		public class SetScaleYAction : Action {
			public   Transform   target;
			public   float      scaleY;
			
			// ---------------------------------------------------------
			public SetScaleYAction(Transform target, float scaleY)
			{
				this.target = target;
				this.scaleY = scaleY;
			}
			
			// ---------------------------------------------------------
			protected override ActionStatus Step() 
			{
				var v = target.localScale;
				// Replaces only y, keeping x and z.
				target.localScale = new Vector3(v.x, scaleY, v.z);
				
				return ActionStatus.Stopped;
			}

			public override Action GenerateInverse ()
			{
				var inv = new SetScaleYAction(target, scaleY);
				inv.CopyAttributes(this);
				return inv;
			}
		}

		[System.Serializable]
		public class SetScaleZAction : Action {
			public   Transform   target;
			public   float      scaleZ;
			
			// ---------------------------------------------------------
			public SetScaleZAction(Transform target, float scaleZ)
			{
				this.target = target;
				this.scaleZ = scaleZ;
			}
			
			// ---------------------------------------------------------
			protected override ActionStatus Step() 
			{
				var v = target.localScale;
				// Replaces only z, keeping x and y.
				target.localScale = new Vector3(v.x, v.y, scaleZ);				
				
				return ActionStatus.Stopped;
			}

			public override Action GenerateInverse ()
			{
				var inv = new SetScaleZAction(target, scaleZ);
				inv.CopyAttributes(this);
				return inv;
			}
		}		

		[System.Serializable]
		public class CopyPositionAction : Action {
			public   Transform target;
			public   Transform copyFrom;
			/// <summary>
			/// Added to the copied position; no constructor or Set assigns it, so it stays zero
			/// unless the field is set directly.
			/// </summary>
			public   Vector3   offset;
			public   bool      local;
			
			// ---------------------------------------------------------
			public CopyPositionAction(Transform target, Transform copyFrom, bool local)
			{
				Set(target, copyFrom, local);
			}

			// ---------------------------------------------------------
			public void Set(Transform target, Transform copyFrom, bool local)
			{
				this.target = target;
				this.copyFrom = copyFrom;
				this.local = local;
			}

			// ---------------------------------------------------------
			public void Set(Transform copyFrom, bool local)
			{				
				// Keeps the current target and changes only the source and the space.
				this.copyFrom = copyFrom;
				this.local = local;
			}
			
			// ---------------------------------------------------------
			protected override ActionStatus Step() 
			{
				// Local mode copies localPosition, which is relative to each transform's own
				// parent, so the two match in world space only when they share a parent.
				if (local)
					target.localPosition = copyFrom.localPosition + offset;
				else
					target.position = copyFrom.position + offset;
				
				return ActionStatus.Stopped;
			}
		}

		[System.Serializable]
		public class SetRandomZRotationAction : SetRotationAction
		{			
			/// <summary>
			/// Range bounds in degrees for the random z angle; min defaults to 0 and max to 360.
			/// </summary>
			public float min;
			/// <summary>
			/// Angles are rounded down to a multiple of step, which must not be zero: dividing by
			/// zero yields an infinite or NaN angle.
			/// </summary>
			public float step = 0.01f;
			public float max = 360f;

			/* --------------------------------------------------------------------------------- */
			public SetRandomZRotationAction (Transform target, bool local = true) 
				: base(target, Quaternion.identity, local){}

			/* --------------------------------------------------------------------------------- */
			public SetRandomZRotationAction (Transform target, float step, bool local) 
				: base(target, Quaternion.identity, local)
			{
				this.step = step;
			}

			/* --------------------------------------------------------------------------------- */
			protected override void OnStart ()
			{ 	
				// A new angle is drawn each time the action starts; the inherited Step then
				// applies it in the local or world space chosen in the constructor.
				float value = UnityEngine.Random.Range(min, max);
				// Rounds down to the step grid: with step 15 a draw of 100 gives floor(6.67) = 6,
				// so 90 degrees; with step 0.01 a draw of 123.4567 gives 123.45.
				value = Mathf.Floor(value/step)*step;
				// Only z is set; x and y rotation become zero.
				m_rotation = Quaternion.Euler(new Vector3(0,0,value));
			}

			public override Action GenerateInverse ()
			{
				// The inverse gets the same range and step but draws its own angle when it starts.
				var inv = new SetRandomZRotationAction(m_target, step, m_local);
				inv.step = step;
				inv.min = min;
				inv.max = max;
				inv.CopyAttributes(this);
				return inv;
			}
		}
}
