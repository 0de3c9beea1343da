// Stand-in for the Unity engine's Camera, CameraClearFlags, RenderingPath, Light and LightType (UnityEngine):
// plain, they keep their values and draw nothing. The point conversions between screen, viewport and world
// are computed for real, orthographic and perspective, from the camera's transform (position and rotation)
// and its pixel size (Screen's size, or the target texture's). Camera.main is the first enabled camera
// tagged "MainCamera".
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Every constructed Camera joins a static list that drops destroyed cameras on each lookup,
	/// and main scans that list in creation order; screen points reach world space in two steps,
	/// first through pixelRect to the viewport, then through HalfHeight and the camera's transform.
	/// </summary>
	public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3 }
	public enum RenderingPath { UsePlayerSettings = -1, Forward = 1 }

	public sealed class Camera : Behaviour
	{
		static readonly List<Camera> ms_cameras = new List<Camera>();
		float m_aspect = -1f;

		public Camera() { ms_cameras.Add(this); }

		static List<Camera> Live()
		{
			ms_cameras.RemoveAll(c => c == null);
			return ms_cameras;
		}

		bool live { get { return isActiveAndEnabled && !gameObject.isAsset; } }

		public static Camera main
		{
			get
			{
				foreach (Camera c in Live()) if (c.live && c.gameObject.CompareTag("MainCamera")) return c;
				return null;
			}
		}

		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5f;
		public float fieldOfView { get; set; } = 60f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
		public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
		public float depth { get; set; }
		public RenderingPath renderingPath { get; set; } = RenderingPath.UsePlayerSettings;
		public RenderTexture targetTexture { get; set; }
		public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);

		public int pixelWidth { get { return targetTexture != null ? targetTexture.width : Mathf.RoundToInt(Screen.width * rect.width); } }
		public int pixelHeight { get { return targetTexture != null ? targetTexture.height : Mathf.RoundToInt(Screen.height * rect.height); } }
		public Rect pixelRect
		{
			get { return targetTexture != null ? new Rect(0, 0, pixelWidth, pixelHeight) : new Rect(Screen.width * rect.x, Screen.height * rect.y, pixelWidth, pixelHeight); }
		}

		public float aspect
		{
			get { return m_aspect > 0f ? m_aspect : (pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f); }
			set { m_aspect = value; }
		}

		/// <summary>
		/// Render does nothing in this stub, unlike Unity, where it renders the camera's view at
		/// once.
		/// </summary>
		public void Render() { }

		// Half the view's height at distance z in front of the camera.
		float HalfHeight(float z) { return orthographic ? orthographicSize : z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad); }

		public Vector3 ViewportToWorldPoint(Vector3 p)
		{
			float h = HalfHeight(p.z);
			Vector3 local = new Vector3((p.x * 2f - 1f) * h * aspect, (p.y * 2f - 1f) * h, p.z);
			return transform.position + transform.rotation * local;
		}

		public Vector3 WorldToViewportPoint(Vector3 world)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (world - transform.position);
			float h = HalfHeight(local.z);
			if (h == 0f) return new Vector3(0.5f, 0.5f, local.z);
			return new Vector3(local.x / (h * aspect) * 0.5f + 0.5f, local.y / h * 0.5f + 0.5f, local.z);
		}

		public Vector3 ScreenToViewportPoint(Vector3 p)
		{
			Rect r = pixelRect;
			return new Vector3((p.x - r.x) / r.width, (p.y - r.y) / r.height, p.z);
		}

		public Vector3 ViewportToScreenPoint(Vector3 p)
		{
			Rect r = pixelRect;
			return new Vector3(r.x + p.x * r.width, r.y + p.y * r.height, p.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 p) { return ViewportToWorldPoint(ScreenToViewportPoint(p)); }
		public Vector3 WorldToScreenPoint(Vector3 p) { return ViewportToScreenPoint(WorldToViewportPoint(p)); }
	}

	public enum LightType { Point = 2 }

	public sealed class Light : Behaviour
	{
		public LightType type { get; set; } = LightType.Point;
		public Color color { get; set; } = Color.white;
		public float intensity { get; set; } = 1f;
	}
}
