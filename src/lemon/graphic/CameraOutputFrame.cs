using UnityEngine;

namespace lemon.graphic {
	/// <summary>
	/// Create a quad object with the specified width and height to display the render texture with the specified depth and RenderTextureFormat on it.
	/// </summary>
	public class CameraOutputFrame : LemonObject {
		//principal texture
		public Material m_material;
		
		/// <summary>
		/// Gets the target camera to render on the frame.
		/// </summary>
		/// <value>The target camera.</value>
		public Camera targetCamera {get; private set;}

		/// <summary>
		/// Gets the render texture generated to output from the desired camera.
		/// </summary>
		/// <value>The render texture.</value>
		public RenderTexture renderTexture {get; private set;}

		/// <summary>
		/// Generates a game object with this component attached and proper materials.
		/// </summary>
		/// <returns>The new generated CameraOutputFrame new instance.</returns>
		/// <param name="width">The width of the texture to output.</param>
		/// <param name="height">The height of the texture to output.</param>
		public static CameraOutputFrame GenerateGameObject(int width, int height){
			// Defaults are a 16-bit depth buffer, ARGB32 colour and default read/write, with a new
			// camera created in Init because none is passed.
			return GenerateGameObject(null, width, height, 16, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Default);
		}

		/// <summary>
		/// Generates a game object with this component attached and proper materials.
		/// </summary>
		/// <returns>The new generated CameraOutputFrame new instance.</returns>
		/// <param name="width">The width of the texture to output.</param>
		/// <param name="height">The height of the texture to output.</param>
		/// <param name="camera">The desired camera to output.</param>
		public static CameraOutputFrame GenerateGameObject(Camera camera, int width, int height){
			return GenerateGameObject(camera, width, height, 16, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Default);
		}

		/// <summary>
		/// Generates a game object with this component attached and proper materials.
		/// </summary>
		/// <returns>The new generated CameraOutputFrame new instance.</returns>
		/// <param name="width">The width of the texture to output.</param>
		/// <param name="height">The height of the texture to output.</param>
		public static CameraOutputFrame GenerateGameObject(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite){
			return GenerateGameObject(null, width, height, depth, format, readWrite);
		}

		/// <summary>
		/// Generates a game object with this component attached and proper materials.
		/// </summary>
		/// <returns>The new generated CameraOutputFrame new instance.</returns>
		/// <param name="width">The width of the texture to output.</param>
		/// <param name="height">The height of the texture to output.</param>
		/// <param name="camera">The desired camera to output.</param>
		public static CameraOutputFrame GenerateGameObject(Camera camera, int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite){
			// The object starts bare; Init builds the camera, the render texture and the quad
			// under it.
			GameObject newGameObject = new GameObject("CameraOutputFrame");
			CameraOutputFrame result = newGameObject.AddComponent<CameraOutputFrame>();
			result.Init(camera, width, height, depth, format, readWrite);
			return result;
		}
		
		/// <summary>
		/// The camera is resolved first because GenerateRenderTexture assigns the new texture to
		/// targetCamera.
		/// </summary>
		private void Init (Camera camera, int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite) {
			targetCamera = camera;
			
			// With no camera given, one is created at depth -100 so it renders before cameras of
			// higher depth.
			if(targetCamera == null){
				GameObject newGameObject = new GameObject("output frame camera");
				targetCamera = newGameObject.AddComponent<Camera>();
				targetCamera.depth = -100;
			}

			targetCamera.targetTexture = renderTexture;
			
			GenerateRenderTexture(width, height, depth, format, readWrite);

			GameObject quad = GameObject.CreatePrimitive(PrimitiveType.Quad);
			quad.name = "quad frame";
			quad.transform.parent = transform;

			// The shorter side is always 1 and the longer side keeps the aspect. For example
			// 1920x1080 gives a scale of (1.78, 1, 1), and 1080x1920 gives a ratio of 0.5625, so
			// the scale becomes (1, 1.78, 1). A height of zero gives an infinite ratio.
			float ratio = width/(float)height ;
			float size = 1f;
			if(ratio < size){
				size = size / ratio;
				ratio = 1;
			}
			
			quad.transform.localScale = new Vector3(ratio, size, 1);
			
			// Unlit, so the camera image shows at full brightness regardless of the scene lights.
			quad.GetComponent<Renderer>().material.shader = Shader.Find ("Unlit/Texture");
			SetMaterial(quad.GetComponent<Renderer>().material);
		}

		/// <summary>
		/// Set the specified material for the CameraOutputFrame.
		/// </summary>
		/// <param name="material">Material.</param>
		public override void SetMaterial(Material material) {
			// Binds renderTexture as _MainTex of the given material, so renderTexture must already
			// exist when this is called.
			m_material = material;
			m_material.SetTexture("_MainTex", renderTexture);
		}

		/// <summary>
		/// Each call makes a new texture and points targetCamera at it.
		/// </summary>
		private void GenerateRenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite) {
			renderTexture = new RenderTexture (width, height, depth, format, readWrite);
			targetCamera.targetTexture = renderTexture;
		}

		/// <summary>
		/// Sets the camera on the CameraOutputFrame. The camera want to preview.
		/// </summary>
		/// <param name="camera">Camera.</param>
		public void SetCamera(Camera camera) {
			// Only the given camera's target changes; targetCamera keeps its previous value.
			camera.targetTexture = renderTexture;
		}
	}

}
