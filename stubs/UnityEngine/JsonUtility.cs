// Stand-in for the Unity engine's JsonUtility (UnityEngine): JSON over the fields Unity serializes (public, or
// [SerializeField], not [NonSerialized]; nested [Serializable] classes and structs, arrays and List<T>, enums as numbers).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
	public static class JsonUtility
	{
		const BindingFlags kFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		static IEnumerable<FieldInfo> Fields(Type t)
		{
			List<Type> chain = new List<Type>();
			for (Type b = t; b != null && b != typeof(object) && b != typeof(MonoBehaviour) && b != typeof(Behaviour) && b != typeof(Component) && b != typeof(Object); b = b.BaseType) chain.Insert(0, b);
			foreach (Type b in chain)
				foreach (FieldInfo f in b.GetFields(kFlags | BindingFlags.DeclaredOnly))
					if (!f.IsLiteral && !f.IsInitOnly && (f.Attributes & FieldAttributes.NotSerialized) == 0 && (f.IsPublic || f.GetCustomAttribute<SerializeField>() != null) && !typeof(Delegate).IsAssignableFrom(f.FieldType))
						yield return f;
		}

		static bool IsList(Type t) { return t.IsArray || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)); }
		static Type ElementType(Type t) { return t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0]; }

		public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }
		public static object FromJson(string json, Type type)
		{
			if (string.IsNullOrEmpty(json)) return null;
			if (typeof(Object).IsAssignableFrom(type)) throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
			object obj = Activator.CreateInstance(type, true);
			FromJsonOverwrite(json, ref obj);
			return obj;
		}
		static void FromJsonOverwrite(string json, ref object obj)
		{
			using (JsonDocument doc = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip }))
			{
				if (doc.RootElement.ValueKind != JsonValueKind.Object) throw new ArgumentException("JSON must represent an object type.");
				obj = ReadObject(doc.RootElement, obj, obj.GetType());
			}
		}

		static object ReadObject(JsonElement e, object target, Type t)
		{
			if (target == null) target = Activator.CreateInstance(t, true);
			foreach (FieldInfo f in Fields(t))
				if (e.TryGetProperty(f.Name, out JsonElement v))
				{
					if (typeof(Object).IsAssignableFrom(f.FieldType)) continue;
					f.SetValue(target, ReadValue(v, f.FieldType, f.GetValue(target)));
				}
			return target;
		}

		static object ReadValue(JsonElement e, Type t, object current)
		{
			try
			{
				if (t == typeof(string)) return e.ValueKind == JsonValueKind.String ? e.GetString() : e.ValueKind == JsonValueKind.Null ? current : e.GetRawText();
				if (t == typeof(bool)) return e.ValueKind == JsonValueKind.True || (e.ValueKind == JsonValueKind.Number && e.GetDouble() != 0);
				if (t.IsEnum) return Enum.ToObject(t, e.ValueKind == JsonValueKind.Number ? (object)e.GetInt64() : Enum.Parse(t, e.GetString()));
				if (t.IsPrimitive || t == typeof(decimal))
				{
					double d = e.ValueKind == JsonValueKind.String ? double.Parse(e.GetString(), CultureInfo.InvariantCulture) : e.GetDouble();
					return t == typeof(float) ? (float)d : t == typeof(double) ? d : Convert.ChangeType(Math.Truncate(d), t, CultureInfo.InvariantCulture);
				}
				// The element type goes back through ReadValue, so this stub also fills arrays of
				// arrays and lists of lists, which Unity's serializer skips.
				if (IsList(t))
				{
					if (e.ValueKind != JsonValueKind.Array) return current;
					Type et = ElementType(t);
					List<object> items = new List<object>();
					foreach (JsonElement x in e.EnumerateArray()) items.Add(ReadValue(x, et, null));
					if (t.IsArray)
					{
						Array a = Array.CreateInstance(et, items.Count);
						for (int i = 0; i < items.Count; i++) a.SetValue(items[i], i);
						return a;
					}
					IList l = (IList)Activator.CreateInstance(t);
					foreach (object x in items) l.Add(x);
					return l;
				}
				if (e.ValueKind != JsonValueKind.Object) return current;
				// This stub reads any class or struct this way, whether or not it carries
				// [Serializable]; Unity fills nested custom types only when they have that
				// attribute.
				return ReadObject(e, t.IsValueType ? (current ?? Activator.CreateInstance(t)) : current, t);
			}
			catch (Exception) { return current; }
		}
	}
}
