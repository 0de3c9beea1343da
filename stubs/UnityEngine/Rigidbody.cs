// Stand-in for the Unity engine's Rigidbody (UnityEngine) with ForceMode and RigidbodyConstraints:
// a body moved by Physics.Simulate (velocity, forces, gravity, drag, frozen axes); plain inertia.
using System;

namespace UnityEngine
{
	public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }

	[Flags]
	public enum RigidbodyConstraints
	{
		FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8,
		FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64,
		FreezeRotation = 112
	}

	public class Rigidbody : Component
	{
		Vector3 m_velocity, m_angularVelocity;
		internal Vector3 m_force, m_torque;
		internal bool m_sleeping;
		public float mass = 1f;
		public float drag = 0f;
		public float angularDrag = 0.05f;
		public bool useGravity = true;
		public bool isKinematic;
		public RigidbodyConstraints constraints;
		public float maxAngularVelocity = 7f;

		public Vector3 velocity { get { return m_velocity; } set { m_velocity = value; m_sleeping = false; } }
		public Vector3 angularVelocity { get { return m_angularVelocity; } set { m_angularVelocity = value; m_sleeping = false; } }
		public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }

		internal float invMass { get { return isKinematic || mass <= 0f ? 0f : 1f / mass; } }
		// Inertia taken as that of a solid ball of radius 0.5 (2/5 m r^2).
		float invInertia { get { return isKinematic || mass <= 0f ? 0f : 1f / (0.1f * mass); } }

		public void AddForce(Vector3 force) { AddForce(force, ForceMode.Force); }
		public void AddForce(Vector3 force, ForceMode mode)
		{
			if (isKinematic) return;
			m_sleeping = false;
			switch (mode)
			{
				case ForceMode.Force: m_force += force; break;
				case ForceMode.Acceleration: m_force += force * mass; break;
				case ForceMode.Impulse: m_velocity += force * invMass; break;
				case ForceMode.VelocityChange: m_velocity += force; break;
			}
		}

		public void AddRelativeForce(Vector3 force, ForceMode mode) { AddForce(transform.rotation * force, mode); }

		public void AddTorque(Vector3 torque, ForceMode mode)
		{
			if (isKinematic) return;
			m_sleeping = false;
			switch (mode)
			{
				case ForceMode.Force: m_torque += torque; break;
				case ForceMode.Acceleration: m_torque += torque * (0.1f * mass); break;
				case ForceMode.Impulse: m_angularVelocity += torque * invInertia; break;
				case ForceMode.VelocityChange: m_angularVelocity += torque; break;
			}
		}

		public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode)
		{
			AddForce(force, mode);
			// The lever arm runs from the transform's position. Unity measures it from the body's
			// centre of mass, so the torque differs wherever those two points are apart.
			AddTorque(Vector3.Cross(position - transform.position, force), mode);
		}

		// The push falls off linearly to nothing at the radius, along the line from the origin.
		public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius)
		{
			Vector3 d = transform.position - explosionPosition;
			float dist = d.magnitude;
			if (explosionRadius > 0f && dist > explosionRadius) return;
			float f = explosionRadius > 0f ? 1f - dist / explosionRadius : 1f;
			Vector3 dir = dist > 1e-5f ? d / dist : Vector3.up;
			AddForce(dir * (explosionForce * f), ForceMode.Force);
		}

		/// <summary>
		/// Unity applies this turn during the next physics step, while this stub sets the
		/// transform's rotation at once.
		/// </summary>
		public void MoveRotation(Quaternion rot) { transform.rotation = rot; }
		public void WakeUp() { m_sleeping = false; }

		internal bool Frozen(RigidbodyConstraints c) { return (constraints & c) != 0; }

		internal Vector3 FreezeLinear(Vector3 v)
		{
			if (Frozen(RigidbodyConstraints.FreezePositionX)) v.x = 0f;
			if (Frozen(RigidbodyConstraints.FreezePositionY)) v.y = 0f;
			if (Frozen(RigidbodyConstraints.FreezePositionZ)) v.z = 0f;
			return v;
		}

		Vector3 FreezeAngular(Vector3 w)
		{
			if (Frozen(RigidbodyConstraints.FreezeRotationX)) w.x = 0f;
			if (Frozen(RigidbodyConstraints.FreezeRotationY)) w.y = 0f;
			if (Frozen(RigidbodyConstraints.FreezeRotationZ)) w.z = 0f;
			return w;
		}

		// Forces, gravity and drag into velocity, then the turn for the whole step.
		internal void Integrate(float dt)
		{
			if (isKinematic) { m_force = m_torque = Vector3.zero; return; }
			if (m_sleeping) return;
			Vector3 v = m_velocity + m_force * (invMass * dt);
			if (useGravity) v += Physics.gravity * dt;
			v *= Mathf.Clamp01(1f - drag * dt);
			m_velocity = FreezeLinear(v);
			Vector3 w = (m_angularVelocity + m_torque * (invInertia * dt)) * Mathf.Clamp01(1f - angularDrag * dt);
			if (w.magnitude > maxAngularVelocity) w = w.normalized * maxAngularVelocity;
			m_angularVelocity = FreezeAngular(w);
			m_force = m_torque = Vector3.zero;
			float angle = m_angularVelocity.magnitude * dt;
			if (angle > 1e-7f)
				transform.rotation = Quaternion.AngleAxis(angle * Mathf.Rad2Deg, m_angularVelocity.normalized) * transform.rotation;
		}
	}
}
