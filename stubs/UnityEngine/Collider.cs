// Stand-in for the Unity engine's colliders (UnityEngine): Collider, BoxCollider, SphereCollider,
// CapsuleCollider and PhysicMaterial. Each gives its world shape to Physics for overlaps and casts.
namespace UnityEngine
{
	public enum PhysicMaterialCombine { Average = 0, Minimum = 2, Multiply = 1, Maximum = 3 }

	public class PhysicMaterial : Object
	{
		public float bounciness;
		public PhysicMaterialCombine bounceCombine;
	}

	// A world-space shape: a sphere (a == b), a capsule (segment a-b) or an oriented box.
	internal struct PhysShape
	{
		public bool box;
		public Vector3 a, b;
		public float r;
		public Vector3 c, h;
		public Quaternion q;

		public Vector3 Center { get { return box ? c : (a + b) * 0.5f; } }
		public float BoundRadius { get { return box ? h.magnitude : r + (b - a).magnitude * 0.5f; } }

		// Half size of the world axis-aligned box around the shape.
		public Vector3 Extents()
		{
			if (!box)
			{
				Vector3 d = (b - a) * 0.5f;
				return new Vector3(Mathf.Abs(d.x) + r, Mathf.Abs(d.y) + r, Mathf.Abs(d.z) + r);
			}
			Vector3 ax = q * new Vector3(h.x, 0, 0), ay = q * new Vector3(0, h.y, 0), az = q * new Vector3(0, 0, h.z);
			return new Vector3(Mathf.Abs(ax.x) + Mathf.Abs(ay.x) + Mathf.Abs(az.x), Mathf.Abs(ax.y) + Mathf.Abs(ay.y) + Mathf.Abs(az.y), Mathf.Abs(ax.z) + Mathf.Abs(ay.z) + Mathf.Abs(az.z));
		}
	}

	public class Collider : Component
	{
		public bool enabled = true;
		public bool isTrigger;
		public PhysicMaterial sharedMaterial;

		public Rigidbody attachedRigidbody
		{
			get
			{
				for (Transform t = transform; t != null; t = t.parent)
				{
					Rigidbody rb = t.GetComponent<Rigidbody>();
					if (rb != null) return rb;
				}
				return null;
			}
		}

		/// <summary>
		/// This is the shape's box even when the collider is disabled or its GameObject is
		/// inactive, where Unity gives an empty Bounds.
		/// </summary>
		public Bounds bounds
		{
			get
			{
				PhysShape s = Shape();
				return new Bounds(s.Center, s.Extents() * 2f);
			}
		}

		internal static Vector3 Abs(Vector3 v) { return new Vector3(Mathf.Abs(v.x), Mathf.Abs(v.y), Mathf.Abs(v.z)); }
		internal static float MaxComp(Vector3 v) { return Mathf.Max(v.x, Mathf.Max(v.y, v.z)); }

		internal virtual PhysShape Shape()
		{
			Vector3 p = transform.position;
			return new PhysShape { a = p, b = p, r = 0f };
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center = Vector3.zero;
		public Vector3 size = Vector3.one;

		internal override PhysShape Shape()
		{
			Vector3 s = Abs(transform.lossyScale);
			return new PhysShape { box = true, c = transform.TransformPoint(center), q = transform.rotation, h = Vector3.Scale(size, s) * 0.5f };
		}
	}

	public class SphereCollider : Collider
	{
		public Vector3 center = Vector3.zero;
		public float radius = 0.5f;

		internal override PhysShape Shape()
		{
			Vector3 p = transform.TransformPoint(center);
			return new PhysShape { a = p, b = p, r = Mathf.Abs(radius) * MaxComp(Abs(transform.lossyScale)) };
		}
	}

	public class CapsuleCollider : Collider
	{
		public Vector3 center = Vector3.zero;
		public float radius = 0.5f;
		public float height = 2f;
		public int direction = 1;

		internal override PhysShape Shape()
		{
			Vector3 s = Abs(transform.lossyScale);
			Vector3 axis = direction == 0 ? Vector3.right : direction == 2 ? Vector3.forward : Vector3.up;
			float along = direction == 0 ? s.x : direction == 2 ? s.z : s.y;
			float across = direction == 0 ? Mathf.Max(s.y, s.z) : direction == 2 ? Mathf.Max(s.x, s.y) : Mathf.Max(s.x, s.z);
			float r = Mathf.Abs(radius) * across;
			float half = Mathf.Max(0f, Mathf.Abs(height) * along * 0.5f - r);
			Vector3 c = transform.TransformPoint(center), d = transform.rotation * axis * half;
			return new PhysShape { a = c - d, b = c + d, r = r };
		}
	}
}
