// Part of the Unity engine stand-in (UnityEngine): calls script messages by name through reflection, as the
// engine does (any access level, methods of base classes too); a message that returns IEnumerator runs as a coroutine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Messages
	{
		internal static readonly object[] NoArgs = new object[0];
		static readonly Dictionary<(Type, string), MethodInfo[]> ms_cache = new Dictionary<(Type, string), MethodInfo[]>();
		const BindingFlags kFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		// [0] = the method taking no argument, [1] = the one taking one argument (most derived first).
		static MethodInfo[] Find(Type type, string name)
		{
			if (ms_cache.TryGetValue((type, name), out MethodInfo[] found)) return found;
			found = new MethodInfo[2];
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(kFlags))
				{
					if (m.Name != name || m.IsGenericMethodDefinition) continue;
					int n = m.GetParameters().Length;
					if (n < 2 && found[n] == null) found[n] = m;
				}
			ms_cache[(type, name)] = found;
			return found;
		}

		internal static bool Has(Component c, string name)
		{
			MethodInfo[] m = Find(c.GetType(), name);
			return m[0] != null || m[1] != null;
		}

		// Calls the message on one script; exceptions are logged and swallowed. Returns the method's result.
		internal static object Call(Component c, string name, object[] args, bool keepResult = false)
		{
			MethodInfo[] ms = Find(c.GetType(), name);
			MethodInfo m;
			object[] a;
			if (args.Length == 1 && ms[1] != null && Fits(ms[1], args[0])) { m = ms[1]; a = args; }
			else if (ms[0] != null) { m = ms[0]; a = NoArgs; }
			else if (ms[1] != null && args.Length == 0 && ms[1].GetParameters()[0].HasDefaultValue) { m = ms[1]; a = new[] { ms[1].GetParameters()[0].DefaultValue }; }
			else if (ms[1] != null && args.Length == 0) { m = ms[1]; a = new object[] { null }; }
			else return null;
			object r;
			try { r = m.Invoke(c, a); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, c); return null; }
			catch (Exception e) { Debug.LogException(e, c); return null; }
			if (!keepResult && r is IEnumerator e2 && c is MonoBehaviour mb) { mb.StartCoroutine(e2); return null; }
			return r;
		}

		static bool Fits(MethodInfo m, object arg)
		{
			Type p = m.GetParameters()[0].ParameterType;
			return arg == null ? !p.IsValueType : p.IsInstanceOfType(arg);
		}

		internal static void Send(IList<GameObject> targets, string name, object value, SendMessageOptions options)
		{
			bool received = false;
			object[] args = value == null ? NoArgs : new[] { value };
			foreach (GameObject go in targets)
			{
				if (!Object.Alive(go) || !go.activeInHierarchy) continue;
				foreach (Component c in go.m_components.ToArray())
				{
					if (!(c is MonoBehaviour) || c.m_destroyed || !Has(c, name)) continue;
					received = true;
					Call(c, name, args);
				}
			}
			if (!received && options == SendMessageOptions.RequireReceiver && targets.Count > 0)
				Debug.LogError("SendMessage " + name + " has no receiver!");
		}
	}
}
