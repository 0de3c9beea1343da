// Stand-in for the Unity engine's Physics (UnityEngine) and QueryTriggerInteraction: gravity, ray and
// sphere casts against the box, sphere and capsule colliders, and Simulate, the
// plain fixed step the frame loop runs: bodies move, solid contacts push them apart, and the
// OnCollision*/OnTrigger* messages go out.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Unity's enum also has Ignore = 1. Here an int cast to that value makes Cast skip triggers,
	/// as Unity does.
	/// </summary>
	public enum QueryTriggerInteraction { UseGlobal = 0, Collide = 2 }

	public static class Physics
	{
		public const int DefaultRaycastLayers = -5;
		// Bodies closer than this count as touching (Unity's default contact offset).
		const float kContactOffset = 0.01f;
		// Slower approaches than this do not bounce (Unity's default bounce threshold).
		const float kBounceThreshold = 2f;

		public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);
		public static bool queriesHitTriggers = true;

		static readonly bool[] ms_ignoreLayers = new bool[32 * 32];
		static readonly HashSet<long> ms_ignorePairs = new HashSet<long>();
		static Dictionary<long, Contact> ms_contacts = new Dictionary<long, Contact>();

		class Contact
		{
			public Collider a, b;
			public bool trigger;
			public Vector3 point, normal, relativeVelocity;
		}

		static long Key(Collider a, Collider b)
		{
			int x = a.m_id, y = b.m_id;
			return x < y ? ((long)x << 32) | (uint)y : ((long)y << 32) | (uint)x;
		}

		// Back to the start-up state (gravity, ignores, contacts); for Engine.Reset.
		internal static void ResetState()
		{
			gravity = new Vector3(0f, -9.81f, 0f);
			queriesHitTriggers = true;
			System.Array.Clear(ms_ignoreLayers, 0, ms_ignoreLayers.Length);
			ms_ignorePairs.Clear();
			ms_contacts = new Dictionary<long, Contact>();
		}

		static bool Live(Collider c) { return c != null && c.enabled && c.gameObject.activeInHierarchy; }

		static List<Collider> LiveColliders()
		{
			List<Collider> list = new List<Collider>();
			foreach (Collider c in Object.FindObjectsOfType<Collider>())
				if (Live(c)) list.Add(c);
			return list;
		}

		// ---- casts ----

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return SphereCast(origin, 0f, direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
		}

		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return SphereCastAll(origin, 0f, direction, maxDistance, layerMask, queryTriggerInteraction);
		}

		public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			List<RaycastHit> hits = Cast(origin, radius, direction, maxDistance, layerMask, queryTriggerInteraction);
			hitInfo = new RaycastHit();
			if (hits.Count == 0) return false;
			hitInfo = hits[0];
			return true;
		}

		public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return Cast(origin, radius, direction, maxDistance, layerMask, queryTriggerInteraction).ToArray();
		}

		// Every collider the swept sphere (a ray when radius is 0) meets, nearest first. Colliders the
		// cast starts inside are not met, as in Unity.
		static List<RaycastHit> Cast(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction query)
		{
			List<RaycastHit> hits = new List<RaycastHit>();
			float len = direction.magnitude;
			if (len < 1e-8f || maxDistance < 0f) return hits;
			Vector3 dir = direction / len;
			bool triggers = query == QueryTriggerInteraction.Collide || (query == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);
			foreach (Collider c in LiveColliders())
			{
				if (((1 << c.gameObject.layer) & layerMask) == 0 || (c.isTrigger && !triggers)) continue;
				float t;
				Vector3 n;
				if (!PhysGeom.CastShape(c.Shape(), origin, dir, radius, maxDistance, out t, out n)) continue;
				hits.Add(new RaycastHit { m_collider = c, distance = t, normal = n, point = origin + dir * t - n * radius });
			}
			// Hits are sorted nearest first, which Unity's RaycastAll and SphereCastAll do not
			// promise.
			hits.Sort((x, y) => x.distance.CompareTo(y.distance));
			return hits;
		}

		// ---- the fixed step ----

		public static void Simulate(float step)
		{
			if (step <= 0f) return;
			List<Rigidbody> bodies = new List<Rigidbody>();
			float fastest = 0f;
			foreach (Rigidbody rb in Object.FindObjectsOfType<Rigidbody>())
			{
				if (!rb.gameObject.activeInHierarchy) continue;
				rb.Integrate(step);
				if (rb.isKinematic || rb.m_sleeping) continue;
				bodies.Add(rb);
				fastest = Mathf.Max(fastest, rb.velocity.magnitude * step);
			}
			// Fast bodies move in smaller parts so they do not pass through thin colliders.
			int parts = Mathf.Clamp(Mathf.CeilToInt(fastest / 0.1f), 1, 8);
			List<Collider> colliders = LiveColliders();
			Dictionary<long, Contact> now = new Dictionary<long, Contact>();
			for (int i = 0; i < parts; i++)
			{
				foreach (Rigidbody rb in bodies)
					rb.transform.position += rb.FreezeLinear(rb.velocity) * (step / parts);
				Detect(colliders, now);
			}
			SendMessages(now);
		}

		static void Detect(List<Collider> colliders, Dictionary<long, Contact> now)
		{
			int n = colliders.Count;
			PhysShape[] shapes = new PhysShape[n];
			Vector3[] min = new Vector3[n], max = new Vector3[n];
			Rigidbody[] rbs = new Rigidbody[n];
			int[] order = new int[n];
			Vector3 margin = new Vector3(kContactOffset, kContactOffset, kContactOffset);
			for (int i = 0; i < n; i++)
			{
				shapes[i] = colliders[i].Shape();
				Vector3 c = shapes[i].Center, e = shapes[i].Extents() + margin;
				min[i] = c - e;
				max[i] = c + e;
				rbs[i] = colliders[i].attachedRigidbody;
				order[i] = i;
			}
			System.Array.Sort(order, (x, y) => { int c = min[x].x.CompareTo(min[y].x); return c != 0 ? c : x.CompareTo(y); });
			for (int oi = 0; oi < n; oi++)
			{
				int i = order[oi];
				for (int oj = oi + 1; oj < n && min[order[oj]].x <= max[i].x; oj++)
				{
					int j = order[oj];
					if (min[j].y > max[i].y || max[j].y < min[i].y || min[j].z > max[i].z || max[j].z < min[i].z) continue;
					int a = Mathf.Min(i, j), b = Mathf.Max(i, j);
					Collider ca = colliders[a], cb = colliders[b];
					Rigidbody ra = rbs[a], rb = rbs[b];
					if (ra == rb) continue;
					bool trigger = ca.isTrigger || cb.isTrigger;
					bool dynA = ra != null && !ra.isKinematic, dynB = rb != null && !rb.isKinematic;
					// Trigger pairs go on even when neither collider has a Rigidbody, so trigger
					// messages fire between two static colliders. Unity needs at least one
					// Rigidbody for them.
					if (!trigger && !dynA && !dynB) continue;
					if (ms_ignoreLayers[ca.gameObject.layer * 32 + cb.gameObject.layer]) continue;
					long key = Key(ca, cb);
					if (ms_ignorePairs.Contains(key)) continue;
					bool flat = (dynA && ra.Frozen(RigidbodyConstraints.FreezePositionZ)) || (dynB && rb.Frozen(RigidbodyConstraints.FreezePositionZ));
					Vector3 normal, point;
					float depth;
					if (!PhysGeom.Overlap(shapes[a], shapes[b], flat, out normal, out depth, out point)) continue;
					if (depth <= (trigger ? 0f : -kContactOffset)) continue;
					if (!now.ContainsKey(key))
					{
						Vector3 va = ra != null ? ra.velocity : Vector3.zero, vb = rb != null ? rb.velocity : Vector3.zero;
						now[key] = new Contact { a = ca, b = cb, trigger = trigger, point = point, normal = normal, relativeVelocity = vb - va };
					}
					if (!trigger) Resolve(ca, cb, dynA ? ra : null, dynB ? rb : null, normal, depth);
				}
			}
		}

		// Pushes the dynamic bodies apart along the normal (from b towards a) and takes away the
		// velocity with which they approach, keeping a bounce from the materials.
		static void Resolve(Collider ca, Collider cb, Rigidbody ra, Rigidbody rb, Vector3 normal, float depth)
		{
			float ia = ra != null ? ra.invMass : 0f, ib = rb != null ? rb.invMass : 0f, sum = ia + ib;
			if (sum <= 0f) return;
			if (depth > 0f)
			{
				if (ra != null) ra.transform.position += ra.FreezeLinear(normal * (depth * ia / sum));
				if (rb != null) rb.transform.position -= rb.FreezeLinear(normal * (depth * ib / sum));
			}
			Vector3 va = ra != null ? ra.velocity : Vector3.zero, vb = rb != null ? rb.velocity : Vector3.zero;
			// Only the velocity along the normal changes, so there is no friction and no spin from
			// contacts, unlike Unity's solver.
			float vn = Vector3.Dot(va - vb, normal);
			if (vn >= 0f) return;
			float e = -vn < kBounceThreshold ? 0f : Bounce(ca.sharedMaterial, cb.sharedMaterial);
			float j = -(1f + e) * vn / sum;
			if (ra != null) ra.velocity = ra.FreezeLinear(va + normal * (j * ia));
			if (rb != null) rb.velocity = rb.FreezeLinear(vb - normal * (j * ib));
		}

		static int Rank(PhysicMaterialCombine c)
		{
			return c == PhysicMaterialCombine.Maximum ? 3 : c == PhysicMaterialCombine.Multiply ? 2 : c == PhysicMaterialCombine.Minimum ? 1 : 0;
		}

		static float Bounce(PhysicMaterial a, PhysicMaterial b)
		{
			if ((object)a == null && (object)b == null) return 0f;
			float x = (object)a != null ? a.bounciness : 0f, y = (object)b != null ? b.bounciness : 0f;
			PhysicMaterialCombine ca = (object)a != null ? a.bounceCombine : PhysicMaterialCombine.Average;
			PhysicMaterialCombine cb = (object)b != null ? b.bounceCombine : PhysicMaterialCombine.Average;
			switch (Rank(ca) >= Rank(cb) ? ca : cb)
			{
				case PhysicMaterialCombine.Maximum: return Mathf.Max(x, y);
				case PhysicMaterialCombine.Multiply: return x * y;
				case PhysicMaterialCombine.Minimum: return Mathf.Min(x, y);
				default: return (x + y) * 0.5f;
			}
		}

		static void SendMessages(Dictionary<long, Contact> now)
		{
			Dictionary<long, Contact> before = ms_contacts;
			ms_contacts = now;
			foreach (KeyValuePair<long, Contact> kv in now)
			{
				Contact old;
				bool stay = before.TryGetValue(kv.Key, out old) && old.trigger == kv.Value.trigger;
				Send(kv.Value, kv.Value.trigger ? (stay ? "OnTriggerStay" : "OnTriggerEnter") : (stay ? "OnCollisionStay" : "OnCollisionEnter"), false);
			}
			foreach (KeyValuePair<long, Contact> kv in before)
			{
				Contact cur;
				if (now.TryGetValue(kv.Key, out cur) && cur.trigger == kv.Value.trigger) continue;
				if (!Live(kv.Value.a) || !Live(kv.Value.b)) continue;
				Send(kv.Value, kv.Value.trigger ? "OnTriggerExit" : "OnCollisionExit", true);
			}
		}

		static void Send(Contact c, string message, bool exit)
		{
			Rigidbody ra = c.a.attachedRigidbody, rb = c.b.attachedRigidbody;
			object toA = c.b, toB = c.a;
			if (!c.trigger)
			{
				Vector3 rel = c.relativeVelocity;
				if (exit) rel = (rb != null ? rb.velocity : Vector3.zero) - (ra != null ? ra.velocity : Vector3.zero);
				toA = new Collision { m_collider = c.b, m_rigidbody = rb, m_relativeVelocity = rel, m_contacts = exit ? new ContactPoint[0] : new[] { new ContactPoint { m_point = c.point, m_normal = c.normal, m_this = c.a, m_other = c.b } } };
				toB = new Collision { m_collider = c.a, m_rigidbody = ra, m_relativeVelocity = -rel, m_contacts = exit ? new ContactPoint[0] : new[] { new ContactPoint { m_point = c.point, m_normal = -c.normal, m_this = c.b, m_other = c.a } } };
			}
			SendTo(c.a, ra, message, toA);
			SendTo(c.b, rb, message, toB);
		}

		static void SendTo(Collider c, Rigidbody rb, string message, object arg)
		{
			if (c == null) return;
			GameObject go = c.gameObject;
			go.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
			if (rb != null && rb.gameObject != go) rb.gameObject.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
		}
	}

	// Shape geometry for Physics: distances, overlaps and casts of spheres, capsules and oriented boxes.
	internal static class PhysGeom
	{
		static float Comp(Vector3 v, int i) { return i == 0 ? v.x : i == 1 ? v.y : v.z; }
		static Vector3 Axis(int i) { return i == 0 ? Vector3.right : i == 1 ? Vector3.up : Vector3.forward; }

		public static Vector3 OnSegment(Vector3 a, Vector3 b, Vector3 p)
		{
			Vector3 d = b - a;
			float l = Vector3.Dot(d, d);
			return l < 1e-12f ? a : a + d * Mathf.Clamp01(Vector3.Dot(p - a, d) / l);
		}

		// Closest points between segments p1-q1 and p2-q2.
		static void SegmentPoints(Vector3 p1, Vector3 q1, Vector3 p2, Vector3 q2, out Vector3 c1, out Vector3 c2)
		{
			Vector3 d1 = q1 - p1, d2 = q2 - p2, r = p1 - p2;
			float a = Vector3.Dot(d1, d1), e = Vector3.Dot(d2, d2), f = Vector3.Dot(d2, r);
			float s, t;
			if (a < 1e-12f && e < 1e-12f) { c1 = p1; c2 = p2; return; }
			if (a < 1e-12f) { s = 0f; t = Mathf.Clamp01(f / e); }
			else
			{
				float c = Vector3.Dot(d1, r);
				if (e < 1e-12f) { t = 0f; s = Mathf.Clamp01(-c / a); }
				else
				{
					float b = Vector3.Dot(d1, d2), den = a * e - b * b;
					s = den > 1e-12f ? Mathf.Clamp01((b * f - c * e) / den) : 0f;
					t = (b * s + f) / e;
					if (t < 0f) { t = 0f; s = Mathf.Clamp01(-c / a); }
					else if (t > 1f) { t = 1f; s = Mathf.Clamp01((b - c) / a); }
				}
			}
			c1 = p1 + d1 * s;
			c2 = p2 + d2 * t;
		}

		static Vector3 BoxClosest(PhysShape s, Vector3 p)
		{
			Vector3 l = Quaternion.Inverse(s.q) * (p - s.c);
			return s.c + s.q * new Vector3(Mathf.Clamp(l.x, -s.h.x, s.h.x), Mathf.Clamp(l.y, -s.h.y, s.h.y), Mathf.Clamp(l.z, -s.h.z, s.h.z));
		}

		// Signed distance from p to the shape's surface, with the outward normal there.
		public static float Distance(PhysShape s, Vector3 p, out Vector3 n)
		{
			if (!s.box)
			{
				Vector3 d = p - OnSegment(s.a, s.b, p);
				float len = d.magnitude;
				n = len > 1e-7f ? d / len : Vector3.up;
				return len - s.r;
			}
			Vector3 l = Quaternion.Inverse(s.q) * (p - s.c);
			Vector3 o = new Vector3(Mathf.Abs(l.x) - s.h.x, Mathf.Abs(l.y) - s.h.y, Mathf.Abs(l.z) - s.h.z);
			Vector3 outside = new Vector3(Mathf.Max(o.x, 0f), Mathf.Max(o.y, 0f), Mathf.Max(o.z, 0f));
			float ol = outside.magnitude;
			if (ol > 0f)
			{
				n = s.q * new Vector3(Mathf.Sign(l.x) * outside.x, Mathf.Sign(l.y) * outside.y, Mathf.Sign(l.z) * outside.z) / ol;
				return ol;
			}
			int k = o.x >= o.y && o.x >= o.z ? 0 : o.y >= o.z ? 1 : 2;
			n = s.q * (Axis(k) * Mathf.Sign(Comp(l, k)));
			return Comp(o, k);
		}

		// Marches the ray (grown by radius) inside the shape's bounding sphere until it meets the surface.
		public static bool CastShape(PhysShape s, Vector3 o, Vector3 dir, float radius, float maxDistance, out float t, out Vector3 n)
		{
			t = 0f;
			Vector3 m = o - s.Center;
			float rb = s.BoundRadius + radius + 1e-3f;
			float b = Vector3.Dot(m, dir), c = Vector3.Dot(m, m) - rb * rb;
			float disc = b * b - c;
			if ((c > 0f && b > 0f) || disc < 0f) { n = Vector3.zero; return false; }
			float sq = Mathf.Sqrt(disc), t1 = Mathf.Min(-b + sq, maxDistance);
			// A cast that starts inside the shape, or within radius of it, counts as no hit.
			// Unity's SphereCastAll instead reports such colliders with distance 0 and a zero
			// point.
			if (Distance(s, o, out n) - radius <= 0f) return false;
			t = Mathf.Max(0f, -b - sq);
			for (int i = 0; i < 256 && t <= t1; i++)
			{
				float d = Distance(s, o + dir * t, out n) - radius;
				if (d < 1e-4f) return true;
				t += d;
			}
			return false;
		}

		// Overlap of a and b: normal points from b towards a; depth < 0 is the gap when apart.
		// With flat set (a body kept in its z plane), pushes along z are avoided where another axis serves.
		public static bool Overlap(PhysShape a, PhysShape b, bool flat, out Vector3 normal, out float depth, out Vector3 point)
		{
			if (!a.box && !b.box)
			{
				Vector3 pa, pb;
				SegmentPoints(a.a, a.b, b.a, b.b, out pa, out pb);
				Vector3 d = pa - pb;
				float len = d.magnitude;
				normal = len > 1e-6f ? d / len : Fallback(a.Center - b.Center);
				depth = a.r + b.r - len;
				point = pb + normal * b.r;
				return true;
			}
			if (a.box && b.box) return Boxes(a, b, flat, out normal, out depth, out point);
			bool swap = a.box;
			PhysShape round = swap ? b : a, box = swap ? a : b;
			Vector3 s = OnSegment(round.a, round.b, box.c);
			for (int i = 0; i < 4; i++) s = OnSegment(round.a, round.b, BoxClosest(box, s));
			Vector3 cp = BoxClosest(box, s), diff = s - cp;
			float dist = diff.magnitude;
			if (dist > 1e-6f)
			{
				normal = diff / dist;
				depth = round.r - dist;
				point = cp;
			}
			else
			{
				Vector3 l = Quaternion.Inverse(box.q) * (s - box.c);
				int best = -1;
				float pen = float.PositiveInfinity;
				for (int pass = 0; pass < 2 && best < 0; pass++)
					for (int k = 0; k < 3; k++)
					{
						float p = Comp(box.h, k) - Mathf.Abs(Comp(l, k));
						if ((pass == 0 && Avoid(box.q * Axis(k), Comp(box.h, k), flat)) || p >= pen) continue;
						best = k;
						pen = p;
					}
				float sign = Comp(l, best) >= 0f ? 1f : -1f;
				normal = box.q * Axis(best) * sign;
				depth = pen + round.r;
				point = s + normal * pen;
			}
			if (swap) normal = -normal;
			return true;
		}

		static bool Avoid(Vector3 axis, float half, bool flat)
		{
			return half < 1e-4f || (flat && Mathf.Abs(axis.z) > 0.99f);
		}

		static Vector3 Fallback(Vector3 d)
		{
			float l = d.magnitude;
			return l > 1e-6f ? d / l : Vector3.up;
		}

		// Separating axes of two oriented boxes (their face normals only).
		static bool Boxes(PhysShape a, PhysShape b, bool flat, out Vector3 normal, out float depth, out Vector3 point)
		{
			Vector3 d = a.c - b.c;
			Vector3[] axes = { a.q * Vector3.right, a.q * Vector3.up, a.q * Vector3.forward, b.q * Vector3.right, b.q * Vector3.up, b.q * Vector3.forward };
			float[] halves = { a.h.x, a.h.y, a.h.z, b.h.x, b.h.y, b.h.z };
			float[] over = new float[6];
			for (int i = 0; i < 6; i++)
			{
				float ra = 0f, rb = 0f;
				for (int k = 0; k < 3; k++)
				{
					ra += Mathf.Abs(Vector3.Dot(axes[k] * halves[k], axes[i]));
					rb += Mathf.Abs(Vector3.Dot(axes[k + 3] * halves[k + 3], axes[i]));
				}
				over[i] = ra + rb - Mathf.Abs(Vector3.Dot(d, axes[i]));
			}
			int best = -1;
			for (int i = 0; i < 6; i++)
				if (over[i] < 0f && (best < 0 || over[i] < over[best])) best = i;
			for (int pass = 0; pass < 2 && best < 0; pass++)
				for (int i = 0; i < 6; i++)
					if (!(pass == 0 && Avoid(axes[i], halves[i], flat)) && (best < 0 || over[i] < over[best])) best = i;
			depth = over[best];
			normal = Vector3.Dot(d, axes[best]) >= 0f ? axes[best] : -axes[best];
			// The contact point is the midpoint of each box's closest point to the other's centre,
			// a single rough point where Unity can give several contact points.
			point = (BoxClosest(b, a.c) + BoxClosest(a, b.c)) * 0.5f;
			return true;
		}
	}
}
