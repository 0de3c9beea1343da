// Stand-in for the Unity engine's GameObject (UnityEngine): active state, layer, tag, its components, the
// finds over live objects and CreatePrimitive (a MeshFilter, MeshRenderer and collider when those stand-ins exist).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_components = new List<Component>();
		internal Transform m_transform;
		internal bool m_activeSelf = true;
		internal bool m_asset;
		internal bool m_dontDestroy;
		internal int m_order;
		string m_tag = "Untagged";

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, null) { }
		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			m_transform = new Transform();
			m_transform.m_gameObject = this;
			m_components.Add(m_transform);
			Engine.Register(this);
			if (components != null) foreach (Type t in components) AddComponent(t);
		}

		public Transform transform { get { return m_transform; } }
		public GameObject gameObject { get { return this; } }
		/// <summary>
		/// Any int is kept here; Unity accepts only layers 0 to 31 and reports an error for others.
		/// </summary>
		public int layer { get; set; }
		public bool isStatic { get; set; }
		/// <summary>
		/// Any string is kept here; Unity reports an error for a tag that is not defined in its tag
		/// list, and does the same in CompareTag.
		/// </summary>
		public string tag { get { return m_tag; } set { m_tag = value ?? "Untagged"; } }
		public bool CompareTag(string tag) { return m_tag == tag; }

		public bool activeSelf { get { return m_activeSelf; } }
		public bool activeInHierarchy
		{
			get
			{
				for (Transform t = m_transform; t != null; t = t.m_parent)
					if (!t.m_gameObject.m_activeSelf) return false;
				return true;
			}
		}
		internal bool isAsset { get { return m_transform.root.m_gameObject.m_asset; } }

		public void SetActive(bool value)
		{
			if (m_activeSelf == value) return;
			m_activeSelf = value;
			Engine.SyncTree(this);
		}

		public Component AddComponent(Type componentType)
		{
			foreach (RequireComponent r in componentType.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (Type t in new[] { r.m_Type0, r.m_Type1, r.m_Type2 })
					if (t != null && GetComponent(t) == null) AddComponent(t);
			Component c = (Component)Activator.CreateInstance(componentType, true);
			c.m_gameObject = this;
			m_components.Add(c);
			Engine.ComponentAdded(c);
			return c;
		}
		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		internal IEnumerable<Component> Live(Type type)
		{
			foreach (Component c in m_components) if (!c.m_destroyed && type.IsInstanceOfType(c)) yield return c;
		}
		static T[] Cast<T>(IEnumerable<Component> e) { return e.Cast<object>().Cast<T>().ToArray(); }
		static Component[] Typed(IEnumerable<Component> e, Type t)
		{
			List<Component> l = e.ToList();
			Array a = Array.CreateInstance(typeof(Component).IsAssignableFrom(t) ? t : typeof(Component), l.Count);
			for (int i = 0; i < l.Count; i++) a.SetValue(l[i], i);
			return (Component[])a;
		}

		public Component GetComponent(Type type) { return Live(type).FirstOrDefault(); }
		public T GetComponent<T>() { object c = GetComponent(typeof(T)); return c == null ? default : (T)c; }
		public Component GetComponent(string type) { Type t = Engine.FindType(type); return t == null ? null : GetComponent(t); }
		public Component[] GetComponents(Type type) { return Typed(Live(type), type); }
		public T[] GetComponents<T>() { return Cast<T>(Live(typeof(T))); }

		IEnumerable<Component> InChildren(Type type, bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy) yield break;
			foreach (Transform t in m_transform.SelfAndDescendants(includeInactive))
				foreach (Component c in t.m_gameObject.Live(type)) yield return c;
		}
		public Component GetComponentInChildren(Type type) { return GetComponentInChildren(type, false); }
		public Component GetComponentInChildren(Type type, bool includeInactive) { return InChildren(type, includeInactive).FirstOrDefault(); }
		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
		public T GetComponentInChildren<T>(bool includeInactive) { object c = GetComponentInChildren(typeof(T), includeInactive); return c == null ? default : (T)c; }
		public Component[] GetComponentsInChildren(Type type) { return GetComponentsInChildren(type, false); }
		public Component[] GetComponentsInChildren(Type type, bool includeInactive) { return Typed(InChildren(type, includeInactive), type); }
		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return Cast<T>(InChildren(typeof(T), includeInactive)); }

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			Messages.Send(new[] { this }, methodName, value, options);
		}

		public static GameObject Find(string name)
		{
			if (string.IsNullOrEmpty(name)) return null;
			if (name.Contains('/'))
			{
				string[] parts = name.TrimStart('/').Split('/');
				foreach (GameObject root in Engine.LiveObjects())
				{
					if (root.m_transform.m_parent != null || root.name != parts[0] || !root.activeInHierarchy) continue;
					Transform t = root.m_transform.Find(string.Join("/", parts.Skip(1)));
					if (parts.Length == 1) return root;
					if (t != null && t.m_gameObject.activeInHierarchy) return t.m_gameObject;
				}
				return null;
			}
			return Engine.LiveObjects().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
		}

		public static GameObject CreatePrimitive(PrimitiveType type)
		{
			GameObject go = new GameObject(type.ToString());
			string collider = type == PrimitiveType.Sphere ? "SphereCollider" : type == PrimitiveType.Capsule ? "CapsuleCollider"
				: type == PrimitiveType.Cube ? "BoxCollider" : "MeshCollider";
			// Each of these is added only when a component type of that name is found, unlike
			// Unity, which always gives a primitive its mesh filter, renderer and collider.
			foreach (string n in new[] { "MeshFilter", "MeshRenderer", collider })
			{
				Type t = Engine.FindType(n);
				if (t != null) go.AddComponent(t);
			}
			MeshFilter.SetUpPrimitive(go, type);
			return go;
		}
	}
}
