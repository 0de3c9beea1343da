// Stand-in for the Unity engine's Renderer and MeshRenderer (UnityEngine): plain, a renderer keeps its
// materials, enabled state and sorting values and draws nothing. `material` gives the renderer its own copy
// of the shared material on first access, as the engine does. bounds is the world box of the MeshFilter's
// mesh, or of the TextMesh's text (its size estimated from characters, font size and character size).
using UnityEngine.Rendering;

namespace UnityEngine
{
	public class Renderer : Component
	{
		Material[] m_materials = new Material[0];
		bool m_enabled = true;

		public bool enabled { get { return m_enabled; } set { m_enabled = value; } }
		public int sortingOrder { get; set; }
		public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
		public LightProbeUsage lightProbeUsage { get; set; } = LightProbeUsage.BlendProbes;
		public bool isVisible { get { return m_enabled && gameObject.activeInHierarchy; } }

		// A text's renderer starts with its font's material (the built-in font's when none is set).
		Material[] Mats()
		{
			if (m_materials.Length == 0)
			{
				TextMesh text = GetComponent<TextMesh>();
				if (text != null) m_materials = new[] { (text.font ?? Font.builtin).material };
			}
			return m_materials;
		}

		public Material sharedMaterial
		{
			get { return Mats().Length > 0 ? m_materials[0] : null; }
			set { if (m_materials.Length == 0) m_materials = new Material[1]; m_materials[0] = value; }
		}

		Material Own(int i)
		{
			Material m = m_materials[i];
			if (m != null && !ReferenceEquals(m.owner, this))
			{
				m = new Material(m);
				m.name = m_materials[i].name + " (Instance)";
				m.owner = this;
				m_materials[i] = m;
			}
			return m;
		}

		public Material material
		{
			get { if (Mats().Length == 0) sharedMaterial = new Material(Shader.Find("Standard")) { name = "Default-Material" }; return Own(0); }
			set { sharedMaterial = value; }
		}

		public Bounds bounds
		{
			get
			{
				Bounds local;
				TextMesh text = GetComponent<TextMesh>();
				MeshFilter filter = GetComponent<MeshFilter>();
				if (text != null) local = text.LocalBounds();
				else if (filter != null && filter.sharedMesh != null) local = filter.sharedMesh.bounds;
				else return new Bounds(transform.position, Vector3.zero);
				Vector3 c = local.center, e = local.extents;
				Bounds world = new Bounds(transform.TransformPoint(c - e), Vector3.zero);
				for (int i = 0; i < 7; i++)
					world.Encapsulate(transform.TransformPoint(c + new Vector3((i & 1) != 0 ? -e.x : e.x, (i & 2) != 0 ? -e.y : e.y, (i & 4) != 0 ? -e.z : e.z)));
				return world;
			}
		}
	}

	public class MeshRenderer : Renderer { }
}
