// Stand-in for the Unity engine's Material and Shader (UnityEngine): plain, a material keeps the shader and
// the property values set on it (color is "_Color", mainTexture is "_MainTex"); Shader.Find answers one
// named Shader per name. Nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Shader : Object
	{
		static readonly Dictionary<string, Shader> ms_shaders = new Dictionary<string, Shader>();
		static readonly Dictionary<string, int> ms_ids = new Dictionary<string, int>();
		static readonly List<string> ms_names = new List<string>();
		internal static readonly Dictionary<string, object> globals = new Dictionary<string, object>();

		public Shader() { }

		/// <summary>
		/// Unity returns null for a name that matches no shader; this stub makes and caches a
		/// Shader for any name that is not null.
		/// </summary>
		public static Shader Find(string name)
		{
			if (name == null) return null;
			Shader s;
			if (!ms_shaders.TryGetValue(name, out s)) { s = new Shader(); s.name = name; ms_shaders[name] = s; }
			return s;
		}

		public int renderQueue { get; set; } = 2000;

		public static int PropertyToID(string name)
		{
			int id;
			if (!ms_ids.TryGetValue(name, out id)) { id = ms_names.Count; ms_names.Add(name); ms_ids[name] = id; }
			return id;
		}
		internal static string IDToName(int id) { return id >= 0 && id < ms_names.Count ? ms_names[id] : ""; }

		public static void SetGlobalColor(int id, Color value) { globals[IDToName(id)] = value; }
		public static void SetGlobalFloat(int id, float value) { globals[IDToName(id)] = value; }
	}

	public class Material : Object
	{
		Dictionary<string, object> m_props = new Dictionary<string, object>();
		object m_propsOwner;
		Shader m_shader;
		int m_renderQueue = -1;
		internal object owner;

		public Material(Shader shader) { m_shader = shader; name = shader != null ? shader.name : ""; }
		public Material(Material source)
		{
			m_shader = source.m_shader;
			m_props = new Dictionary<string, object>(source.m_props);
			m_renderQueue = source.m_renderQueue;
			shaderKeywords = (string[])source.shaderKeywords.Clone();
			name = source.name;
		}
		Material() : this((Shader)null) { }

		public Shader shader { get { return m_shader; } set { m_shader = value; } }
		public int renderQueue { get { return m_renderQueue >= 0 ? m_renderQueue : (m_shader != null ? m_shader.renderQueue : 2000); } set { m_renderQueue = value; } }
		public string[] shaderKeywords { get; set; } = new string[0];

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
		public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }
		public Vector2 mainTextureScale { get { return GetTextureScale("_MainTex"); } set { SetTextureScale("_MainTex", value); } }

		// A memberwise copy (Object.Instantiate) shares the table until it first writes to it.
		void Set(string name, object value)
		{
			if (!ReferenceEquals(m_propsOwner, this)) { m_props = new Dictionary<string, object>(m_props); m_propsOwner = this; }
			m_props[name] = value;
		}

		T Get<T>(string name, T fallback) { object v; return m_props.TryGetValue(name, out v) && v is T t ? t : fallback; }
		static string N(int id) { return Shader.IDToName(id); }

		public void SetColor(string name, Color value) { Set(name, value); }
		public void SetColor(int id, Color value) { SetColor(N(id), value); }
		/// <summary>
		/// With no shader property defaults to draw on, only these two names fall back to white;
		/// Unity takes each unset property's default from the shader.
		/// </summary>
		public Color GetColor(string name) { return Get(name, name == "_Color" || name == "_TintColor" ? Color.white : new Color(0, 0, 0, 0)); }
		public void SetVector(string name, Vector4 value) { Set(name, value); }
		public void SetVector(int id, Vector4 value) { SetVector(N(id), value); }
		public void SetTexture(string name, Texture value) { Set(name, value); }
		public Texture GetTexture(string name) { return Get<Texture>(name, null); }
		public void SetTextureOffset(string name, Vector2 value) { Set(name + "_ST_offset", value); }
		public Vector2 GetTextureOffset(string name) { return Get(name + "_ST_offset", Vector2.zero); }
		public void SetTextureScale(string name, Vector2 value) { Set(name + "_ST_scale", value); }
		public Vector2 GetTextureScale(string name) { return Get(name + "_ST_scale", Vector2.one); }
	}
}
