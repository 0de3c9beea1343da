// Stand-in for the Unity engine's Resources and TextAsset (UnityEngine). Load answers, in order:
// an asset the start registered under that path (Resources.Register), a TextAsset read from
// Engine.dataPath/Resources/<path>.* , or a blank placeholder of the asked type, kept for later loads (for a
// component type: an asset GameObject holding that component, which receives no messages).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		byte[] m_bytes;
		public TextAsset() : this("") { }
		public TextAsset(string text) { m_bytes = Encoding.UTF8.GetBytes(text ?? ""); }
		internal TextAsset(byte[] bytes, string name) { m_bytes = bytes; this.name = name; }
		public string text
		{
			get
			{
				int skip = m_bytes.Length >= 3 && m_bytes[0] == 0xEF && m_bytes[1] == 0xBB && m_bytes[2] == 0xBF ? 3 : 0;
				return Encoding.UTF8.GetString(m_bytes, skip, m_bytes.Length - skip);
			}
		}
		public override string ToString() { return text; }
	}

	public sealed class Resources
	{
		static readonly Dictionary<string, Object> ms_registered = new Dictionary<string, Object>();
		static readonly Dictionary<(string, Type), Object> ms_placeholders = new Dictionary<(string, Type), Object>();

		static string Key(string path) { return path.Replace('\\', '/').Trim('/').ToLowerInvariant(); }

		// Makes Load(path) answer this asset (a prefab made with Engine.CreateAsset, a texture, ...).
		public static void Register(string path, Object asset) { ms_registered[Key(path)] = asset; }
		internal static void ResetAll() { ms_registered.Clear(); ms_placeholders.Clear(); }

		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static Object Load(string path, Type systemTypeInstance)
		{
			Type type = systemTypeInstance ?? typeof(Object);
			if (ms_registered.TryGetValue(Key(path), out Object reg) && Object.Alive(reg))
			{
				if (type.IsInstanceOfType(reg)) return reg;
				if (reg is GameObject rg && typeof(Component).IsAssignableFrom(type)) return rg.GetComponent(type);
				return null;
			}
			if (type.IsAssignableFrom(typeof(TextAsset)))
			{
				TextAsset t = ReadText(path);
				if (t != null) return t;
				// Only a request for exactly TextAsset answers null when no file matches. Unity
				// answers null for any asset it cannot find, while here other types go on to a
				// placeholder.
				if (type == typeof(TextAsset)) return null;
			}
			if (ms_placeholders.TryGetValue((Key(path), type), out Object p) && Object.Alive(p)) return p;
			p = Placeholder(path, type);
			ms_placeholders[(Key(path), type)] = p;
			return p;
		}

		static TextAsset ReadText(string path)
		{
			string full = Path.Combine(Engine.dataPath, "Resources", path.Replace('\\', '/'));
			string dir = Path.GetDirectoryName(full);
			if (!Directory.Exists(dir)) return null;
			string file = Directory.GetFiles(dir).Where(f => Path.GetFileNameWithoutExtension(f) == Path.GetFileName(full) && !f.EndsWith(".meta")).OrderBy(f => f).FirstOrDefault();
			return file == null ? null : new TextAsset(File.ReadAllBytes(file), Path.GetFileName(full));
		}

		static Object Placeholder(string path, Type type)
		{
			string name = Path.GetFileName(path);
			if (type == typeof(Object) || type == typeof(GameObject)) return Engine.CreateAsset(name);
			if (typeof(Component).IsAssignableFrom(type))
			{
				if (type.IsAbstract || type == typeof(Transform)) return Engine.CreateAsset(name).transform;
				return Engine.CreateAsset(name).AddComponent(type);
			}
			if (type.IsAbstract) return null;
			Object o = New(type);
			o.name = name;
			return o;
		}

		internal static Object New(Type type)
		{
			ConstructorInfo c = type.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).OrderBy(x => x.GetParameters().Length).FirstOrDefault();
			if (c == null) { Object u = (Object)RuntimeHelpers.GetUninitializedObject(type); u.m_id = Object.NextId(); return u; }
			object[] args = c.GetParameters().Select(p => p.HasDefaultValue ? p.DefaultValue : p.ParameterType == typeof(int) ? 1 : p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null).ToArray();
			return (Object)c.Invoke(args);
		}
	}
}
