/*
 * Displays the version text in the bottom-right corner, attached to the main camera, in the
 * palette's special colour. Awake stores the instance that Get returns. Init, run afterwards,
 * creates the text mesh, places it and prepares a fade-in from full transparency.
 */
using UnityEngine;
using lemon;
using lemon.flat;

namespace flatHeroes {
	public class VersionLabel : LemonObject {

		public float currentVersion = 0.55f; // format is: major_version_number.minor_version_number"0"[increment there only for localization-only changes]
		
		TextMesh m_versionLabel;
		
		/// <summary>
		/// Scales the version by 1000 and truncates toward zero.
		/// </summary>
		public int versionInt {get { return (int)(currentVersion * 1000); } } // must have 3 figures

		string m_currentVersion;

		private static VersionLabel ms_instance;

		protected override void Awake ()
		{
			base.Awake ();

			ms_instance = this;
		}

		public static VersionLabel Get()
		{
			return ms_instance;
		}

		public void Init()
		{
			transform.parent = Camera.main.transform;
			
			TextMesh textDe = StyleManager.useComicSansWithoutControl ? GamePrefabs.Get().textMeshComicSans : GamePrefabs.Get().textMeshCorbetRegular;
			
			m_currentVersion = "v" + currentVersion;
			m_versionLabel = Instantiate(textDe, transform.position, Quaternion.identity);
			m_versionLabel.fontSize = 40;
			m_versionLabel.anchor = TextAnchor.MiddleRight;
			m_versionLabel.text = m_currentVersion;
			m_versionLabel.transform.localScale = Vector3.one * 0.01f;
			m_versionLabel.transform.parent = transform;
			m_versionLabel.GetComponent<Renderer>().sortingOrder = 3;
	

			// The margin is 1.5% of screen width from the right and bottom edges, placed 3 units
			// in front of the camera.
			float margin = Screen.width * 0.015f;
			Vector3 posNow = CameraManager.Get().ScreenToWorldPoint(new Vector3(Screen.width - margin, margin, 3));
			transform.position = posNow;

			GenerateFadeMovementShow(0.4f, 0.3f, Ease.InOutSin, Ease.InOutSin, Vector3.down * 0.1f, Vector3.down * 0.1f);
			Color c = StyleManager.Get().GetSpecialColor();
			// Alpha 0 keeps the label invisible until it is shown.
			color = new Color(c.r, c.g, c.b, 0);

			ChangeColorPaletteAction.Get().AddLemonObject(this, Palette.ColorType.Special);
		}

		/// <summary>
		/// Also colours the text mesh so palette changes reach the visible label; requires Init to
		/// have run.
		/// </summary>
		public override void SetColor (Color color)
		{
			base.SetColor (color);
			m_versionLabel.color = color;
		}
	}
}
