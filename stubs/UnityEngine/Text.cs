// Stand-in for the Unity engine's TextMesh, TextAnchor, TextAlignment, Font, GUIText and
// TextEditor (UnityEngine): plain. A TextMesh keeps its text exactly as set (the start prints it) and the
// other values; its box (used by Renderer.bounds) is estimated from the lines' lengths at about half an
// em per character, one em being fontSize (16 when 0) times characterSize over ten. TextEditor copies and
// pastes through GUIUtility.systemCopyBuffer, one clipboard string in memory.
namespace UnityEngine
{
	public enum TextAnchor { UpperLeft, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
	public enum TextAlignment { Left, Center, Right }

	public sealed class Font : Object
	{
		internal static readonly Font builtin = new Font("Arial");
		public Font() { }
		public Font(string name) { this.name = name; }
		Material m_material;
		public Material material { get { return m_material ?? (m_material = new Material(Shader.Find("GUI/Text Shader")) { name = "Font Material" }); } set { m_material = value; } }
	}

	[RequireComponent(typeof(MeshRenderer))]
	public sealed class TextMesh : Component
	{
		public string text { get; set; } = "";
		public Color color { get; set; } = Color.white;
		public Font font { get; set; }
		public int fontSize { get; set; }
		public float characterSize { get; set; } = 1f;
		public float lineSpacing { get; set; } = 1f;
		public float offsetZ { get; set; }
		public TextAnchor anchor { get; set; } = TextAnchor.UpperLeft;
		public TextAlignment alignment { get; set; } = TextAlignment.Left;

		internal Bounds LocalBounds()
		{
			string[] lines = (text ?? "").Replace("\r", "").Split('\n');
			int longest = 0;
			foreach (string l in lines) longest = Mathf.Max(longest, System.Text.RegularExpressions.Regex.Replace(l, "<[^>]*>", "").Length);
			float em = (fontSize == 0 ? 16 : fontSize) * characterSize * 0.1f;
			float w = longest * em * 0.5f, h = em * (1 + (lines.Length - 1) * lineSpacing);
			if (text == null || text.Length == 0) h = 0f;
			int a = (int)anchor;
			float x = a % 3 == 0 ? w * 0.5f : a % 3 == 1 ? 0f : -w * 0.5f;
			float y = a / 3 == 0 ? -h * 0.5f : a / 3 == 1 ? 0f : h * 0.5f;
			return new Bounds(new Vector3(x, y, offsetZ), new Vector3(w, h, 0f));
		}
	}

	public sealed class GUIText : Behaviour
	{
		public string text { get; set; } = "";
		public Color color { get; set; } = Color.white;
	}

	public class TextEditor
	{
		public string text { get; set; } = "";
		public void SelectAll() { }
		public void Copy() { GUIUtility.systemCopyBuffer = text; }
		public void Paste() { text += GUIUtility.systemCopyBuffer; }
	}
}
