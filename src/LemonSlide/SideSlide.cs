using UnityEngine;
using lemon;

namespace LemonSlide {
	/// <summary>
	/// A panel on the left side of a camera view. It slides in and out by its own width.
	/// </summary>
	public class SideSlide : LemonObject {

		/// <summary>
		/// The background game object.
		/// </summary>
		private GameObject m_background;

		public Color defaultTextColor = Color.white;
		public Color defaultBackgroundColor = new Color(0,0,0, .48f);

		/// <summary>
		/// Panel depth in front of the camera. The panel is sized from the view at 3.5 units.
		/// </summary>
		private const float deafaultZPosition = 3;

		/// <summary>
		/// Panel width as a fraction of the visible width.
		/// </summary>
		private float m_backgroundWidth = 0.3f;

		private Camera m_camera;

		private ActionParallelList m_showAnimation, m_hideAnimation;

		/// <summary>
		/// Crate a new SideSlide GameObject with this component attached.
		/// </summary>
		/// <returns>SideSlide instance.</returns>
		public static SideSlide GenerateGameObject() {
			SideSlide result = GameObjectUtils.GenerateObjectWithComponent<SideSlide>("SideSlide");
			result.Init();
			return result;
		}

		public virtual void Init() {
			// The alpha-blended particle shader is tinted through _TintColor, so the alpha of
			// defaultBackgroundColor gives translucency.
			Shader particleAdditiveBlend = Shader.Find("Particles/Alpha Blended");

			//init background
			m_background = GameObject.CreatePrimitive(PrimitiveType.Quad);
			Destroy(m_background.GetComponent<Collider>());
			m_background.name = "background";
			m_background.transform.parent = transform;
			m_background.transform.ResetLocal();
			// ensure up on vide presentation
			m_background.transform.localPosition = Vector3.forward * 0.5f;

			m_background.GetComponent<Renderer>().material = new Material(particleAdditiveBlend);
			m_background.GetComponent<Renderer>().material.SetColor("_TintColor", defaultBackgroundColor);

			m_showAnimation = new ActionParallelList();
			// The lists are registered with the inherited show and hide lists here; their contents
			// are filled in SetCamera.
			m_show.Add(m_showAnimation);

			m_hideAnimation = new ActionParallelList();
			m_hide.Add(m_hideAnimation);
		}

		/// <summary>
		/// Sets the camera to render the side.
		/// </summary>
		/// <param name="camera">Camera.</param>
		public void SetCamera(Camera camera) {
			SetCamera(camera, 0);
		}

		/// <summary>
		/// Sets the camera to render the side and a frame position offset.
		/// </summary>
		/// <param name="camera">Camera.</param>
		/// <param name="offsetX">X position offset.</param>
		public void SetCamera(Camera camera, float offsetX) {
			m_camera = camera;
			transform.parent = camera.transform;
			transform.ResetLocal();

			// W is the visible width at 3.5 units. With W = 10 the panel is 3 wide.
			Vector2 boundsSize = CameraUtils.GetAreaSize2(camera, 3.5f);

			m_background.transform.localScale = new Vector3 (boundsSize.x * m_backgroundWidth, boundsSize.y, 1);

			//set position
			if(lemonActive) {
				transform.localPosition = new Vector3((-boundsSize.x + boundsSize.x * m_backgroundWidth) * 0.5f + offsetX, 0, deafaultZPosition);
			} else {
				transform.localPosition = new Vector3((-boundsSize.x - boundsSize.x * m_backgroundWidth) * 0.5f + offsetX, 0, deafaultZPosition);
			}

			//init animations
			m_showAnimation.Clear();
			m_showAnimation.Add(new PositionInterpolationRelative(transform, Vector3.right * (boundsSize.x * m_backgroundWidth), 0.2f, Ease.OutQuad));

			m_hideAnimation.Clear();
			m_hideAnimation.Add(new PositionInterpolationRelative(transform, Vector3.left * (boundsSize.x * m_backgroundWidth), 0.2f, Ease.OutQuad));
		}

		/// <summary>
		/// Creates a text and initializes it with a child of this side.
		/// </summary>
		/// <returns>TextObject to setup.</returns>
		/// <param name="name">Name.</param>
		/// <param name="font">Font.</param>
		public TextObject CreateText(string name, FontType font) {
			TextObject text = TextObject.GenerateObject(font);
			text.name = name;
			text.text = name;
			text.textMesh.fontSize = 32;
			text.textMesh.alignment = TextAlignment.Center;
			text.textMesh.anchor = TextAnchor.MiddleLeft;
			text.SetOpaqueColor(defaultTextColor);
			text.transform.parent = transform;

			// Text is scaled to 0.08 of the panel's units at font size 32.
			text.transform.localScale = Vector3.one * 0.08f;

			text.transform.localPosition = Vector3.zero;
			text.transform.localRotation = Quaternion.identity;

			return text;
		}
	}
}
