// Stand-in for the Unity engine's Collision, ContactPoint and RaycastHit (UnityEngine): what
// Physics.Simulate hands to OnCollision* messages and what the casts answer.
namespace UnityEngine
{
	public struct ContactPoint
	{
		internal Vector3 m_point, m_normal;
		internal Collider m_this, m_other;
		public Vector3 point { get { return m_point; } }
		// Points away from the other collider, towards the one that receives the message.
		public Vector3 normal { get { return m_normal; } }
	}

	public class Collision
	{
		internal Collider m_collider;
		internal Rigidbody m_rigidbody;
		internal Vector3 m_relativeVelocity;
		internal ContactPoint[] m_contacts;

		public Collider collider { get { return m_collider; } }
		public Rigidbody rigidbody { get { return m_rigidbody; } }
		public GameObject gameObject { get { return m_rigidbody != null ? m_rigidbody.gameObject : m_collider.gameObject; } }
		public Transform transform { get { return m_rigidbody != null ? m_rigidbody.transform : m_collider.transform; } }
		public Component other { get { return m_rigidbody != null ? (Component)m_rigidbody : m_collider; } }
		// The other body's velocity less this one's, taken before the contact was resolved.
		public Vector3 relativeVelocity { get { return m_relativeVelocity; } }
		public ContactPoint[] contacts { get { return m_contacts; } }
	}

	public struct RaycastHit
	{
		internal Collider m_collider;
		public Vector3 point;
		public Vector3 normal;
		public float distance;
		public Collider collider { get { return m_collider; } }
	}
}
