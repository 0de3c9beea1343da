// Part of the Unity engine stand-in (UnityEngine): what Object.Instantiate does. A GameObject is copied with its
// children and components; a script's fields that Unity serializes are copied (public non-static non-readonly, or
// [SerializeField], not [NonSerialized], of serializable types), an engine component's instance fields all are;
// references to objects inside the copied tree (also inside lists and arrays) point at the copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	internal static class Cloner
	{
		const BindingFlags kFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly Assembly ms_engine = typeof(Object).Assembly;
		static readonly Dictionary<Type, List<(FieldInfo f, bool all)>> ms_fields = new Dictionary<Type, List<(FieldInfo, bool)>>();

		internal static Object Clone(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot)
		{
			if (!Object.Alive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject srcGo = original as GameObject ?? (original as Component)?.m_gameObject;
			if (srcGo == null)
			{
				// Anything that is neither a GameObject nor a component (a ScriptableObject, say)
				// is copied field by field as it stands. Private fields that are not serialized
				// come along, arrays get their own copy, and lists and other referenced objects
				// stay shared with the original. Unity builds such a copy through serialization
				// instead.
				Object copy = (Object)CloneMemberwise(original);
				copy.m_id = Object.NextId();
				copy.name = original.name + "(Clone)";
				return copy;
			}
			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			GameObject root = CopyTree(srcGo, null, map);
			root.name = srcGo.name + "(Clone)";
			foreach (KeyValuePair<object, object> p in map)
				if (p.Key is Component sc && !(sc is Transform)) CopyFields(sc, (Component)p.Value, map);
			Transform t = root.m_transform, st = srcGo.m_transform;
			if (parent != null)
			{
				if (worldStays) { t.SetParent(parent, false); t.position = st.position; t.rotation = st.rotation; }
				else t.SetParent(parent, false);
			}
			else if (!pos.HasValue) { t.localPosition = st.position; t.localRotation = st.rotation; }
			if (pos.HasValue) { t.position = pos.Value; t.rotation = rot.Value; }
			Engine.SyncTree(root);
			return (Object)map[original];
		}

		static GameObject CopyTree(GameObject src, Transform parent, Dictionary<object, object> map)
		{
			GameObject go = new GameObject(src.name);
			map[src] = go;
			map[src.m_transform] = go.m_transform;
			go.m_activeSelf = src.m_activeSelf;
			go.tag = src.tag;
			go.layer = src.layer;
			go.isStatic = src.isStatic;
			Transform t = go.m_transform, st = src.m_transform;
			if (parent != null) { t.m_parent = parent; parent.m_children.Add(t); }
			t.localPosition = st.localPosition; t.localRotation = st.localRotation; t.localScale = st.localScale;
			foreach (Component c in src.m_components)
			{
				if (c is Transform || c.m_destroyed) continue;
				Component n;
				try { n = (Component)Activator.CreateInstance(c.GetType(), true); }
				catch (MissingMethodException) { n = (Component)RuntimeHelpers.GetUninitializedObject(c.GetType()); n.m_id = Object.NextId(); }
				n.m_gameObject = go;
				if (c is Behaviour b) ((Behaviour)n).m_enabled = b.m_enabled;
				go.m_components.Add(n);
				map[c] = n;
			}
			foreach (Transform child in st.m_children.ToArray())
				if (!child.m_destroyed) CopyTree(child.m_gameObject, t, map);
			return go;
		}

		static List<(FieldInfo, bool)> Fields(Type type)
		{
			if (ms_fields.TryGetValue(type, out List<(FieldInfo, bool)> list)) return list;
			list = new List<(FieldInfo, bool)>();
			for (Type t = type; t != null && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
			{
				// Every instance field of an engine component is copied, runtime state included.
				// An AudioSource copied while playing is playing in the copy too, at the same play
				// position. Unity copies only an engine component's serialized settings.
				bool all = t.Assembly == ms_engine;
				foreach (FieldInfo f in t.GetFields(kFlags))
				{
					if (f.IsLiteral) continue;
					if (all) { list.Add((f, true)); continue; }
					if (IsSerialized(f)) list.Add((f, false));
				}
			}
			ms_fields[type] = list;
			return list;
		}

		static bool IsSerialized(FieldInfo f)
		{
			if (f.IsInitOnly || (f.Attributes & FieldAttributes.NotSerialized) != 0) return false;
			if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) return false;
			return SerializableType(f.FieldType);
		}

		static bool Serial(Type t) { return (t.Attributes & TypeAttributes.Serializable) != 0 || t.IsPrimitive || t.IsEnum || t == typeof(string); }

		static bool SerializableType(Type t)
		{
			if (t.IsArray) return t.GetArrayRank() == 1 && SerializableElement(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return SerializableElement(t.GetGenericArguments()[0]);
			return SerializableElement(t);
		}
		static bool SerializableElement(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			if (t.IsArray || t.IsGenericType || t.IsAbstract || t.IsInterface || typeof(Delegate).IsAssignableFrom(t)) return false;
			if (t.Assembly == ms_engine) return t.IsValueType || Serial(t);
			return Serial(t);
		}

		static void CopyFields(Component src, Component dst, Dictionary<object, object> map)
		{
			foreach ((FieldInfo f, bool all) in Fields(src.GetType()))
				f.SetValue(dst, CopyValue(f.GetValue(src), all, map, 0));
		}

		static object CopyValue(object v, bool all, Dictionary<object, object> map, int depth)
		{
			if (v == null) return null;
			if (v is Object o) return map.TryGetValue(o, out object c) ? c : o;
			Type t = v.GetType();
			if (t.IsPrimitive || t.IsEnum || v is string || t.IsValueType) return v;
			if (depth > 8) return all ? v : null;
			if (v is Array a)
			{
				Array n = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) n.SetValue(CopyValue(a.GetValue(i), all, map, depth + 1), i);
				return n;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList n = (IList)Activator.CreateInstance(t);
				foreach (object e in (IList)v) n.Add(CopyValue(e, all, map, depth + 1));
				return n;
			}
			if (all || !Serial(t)) return v;
			object copy = Activator.CreateInstance(t, true);
			for (Type bt = t; bt != null && bt != typeof(object); bt = bt.BaseType)
				foreach (FieldInfo f in bt.GetFields(kFlags))
					if (!f.IsLiteral && IsSerialized(f)) f.SetValue(copy, CopyValue(f.GetValue(v), false, map, depth + 1));
			return copy;
		}

		static readonly MethodInfo ms_memberwise = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
		static object CloneMemberwise(object o)
		{
			object c = ms_memberwise.Invoke(o, null);
			for (Type t = o.GetType(); t != null && t != typeof(Object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(kFlags))
					if (!f.IsInitOnly && f.GetValue(o) is Array a) f.SetValue(c, a.Clone());
			return c;
		}
	}
}
