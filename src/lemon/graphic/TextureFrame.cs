using UnityEngine;

namespace lemon.graphic{
	/// <summary>
	/// Create a quad object with the specified width and height to display the specified texture on it.
	/// </summary>
	public class TextureFrame : LemonObject {

		//principal texture
		public Material m_material;
		private Texture m_texture;

		/// <summary>
		/// The QUad GameObject reference.
		/// </summary>
		protected GameObject m_quadGameObject;

		/// <summary>
		/// Gets the aspect ratio of the texture.
		/// </summary>
		/// <value>The aspect ratio.</value>
		public float aspectRatio {
			// For example a 1024x512 texture gives 2. A height of zero gives infinity.
			get { return m_texture.width / (float)m_texture.height; }
		}

		/// <summary>
		/// Gets the inverse aspect ratio of the texture.
		/// </summary>
		/// <value>The inverse aspect ratio.</value>
		public float inverseAspectRatio {
			get { return 1f / aspectRatio; }
		}

		/// <summary>
		/// Gets or sets the texture.
		/// </summary>
		/// <value>The texture.</value>
		public Texture texture {get { return m_texture; } set { SetTexture(value); } }
		
		/// <summary>
		/// Gets the Quad UnityEngine.GameObject.
		/// </summary>
		/// <value>The quad object.</value>
		public GameObject quadObject {get { return m_quadGameObject; }}

		/// <summary>
		/// Generates a game object with this component attached and proper materials.
		/// </summary>
		/// <returns>The new generated TextureFrame new instance.</returns>
		/// <param name="textureResourceName">The texture resoure name to load on the Resources folder.</param>
		public static TextureFrame GenerateGameObject(string textureResourceName){
			// The resource is loaded as a Texture2D; a missing resource yields null.
			Texture tex = Resources.Load(textureResourceName, typeof (Texture2D)) as Texture2D;
			return GenerateGameObject(tex);
		}
		
		/// <summary>
		/// Generates a game object with this component attached and proper materials.
		/// </summary>
		/// <returns>The new generated TextureFrame new instance.</returns>
		/// <param name="source">The texture to output.</param>
		public static TextureFrame GenerateGameObject(Texture source){
			return GenerateGameObject(source, source.width, source.height);
		}

		/// <summary>
		/// Generates a game object with this component attached and proper materials and parameters.
		/// </summary>
		/// <returns>The new generated TextureFrame new instance.</returns>
		/// <param name="source">The texture to output.</param>
		/// <param name="width">The generated quad objct width.</param>
		/// <param name="height">The generated quad objct height.</param>
		public static TextureFrame GenerateGameObject(Texture source, int width, int height){
			GameObject newGameObject = new GameObject("TextureFrame");
			TextureFrame result = newGameObject.AddComponent<TextureFrame>();
			result.Init(source, width, height);
			return result;
		}

		/// <summary>
		/// m_texture is set first because SetMaterial rebinds it to the material.
		/// </summary>
		protected void Init (Texture source, int width, int height) {
			m_texture = source;
			
			m_quadGameObject = GameObject.CreatePrimitive(PrimitiveType.Quad);
			// The collider is removed so the frame does not take part in raycasts or physics.
			Destroy(m_quadGameObject.GetComponent<Collider>());
			m_quadGameObject.name = "quad frame";
			m_quadGameObject.transform.parent = transform;

			// Same rule as aspect: the shorter side is 1, so a 1024x512 source gives a scale of
			// (2, 1, 1).
			float ratio = width/(float)height ;
			float size = 1f;
			if(ratio < size){
				size = size / ratio;
				ratio = 1;
			}
			
			m_quadGameObject.transform.localScale = new Vector3(ratio, size, 1);

			// Reading renderer.material after assigning the shared material gives a per-renderer
			// copy, so later colour changes do not reach the shared one.
			m_quadGameObject.GetComponent<Renderer>().material = ShaderUtils.transparentDiffuseMaterial;
			SetMaterial(m_quadGameObject.GetComponent<Renderer>().material);
			// White keeps the texture colours untinted.
			SetColor(Color.white);
		}

		/// <summary>
		/// Sets the texture.
		/// </summary>
		/// <param name="tex">Tex.</param>
		public void SetTexture(Texture tex){
			m_texture = tex;
			m_material.SetTexture("_MainTex", m_texture);
		}

		/// <summary>
		/// Returns the material.
		/// </summary>
		/// <returns>The material.</returns>
		public override Material GetMaterial() {
			return m_material;
		}

		/// <summary>
		/// Sets the shader.
		/// </summary>
		/// <param name="shader">Shader.</param>
		public void SetShader(Shader shader){
			m_quadGameObject.GetComponent<Renderer>().material.shader = shader;
		}

		/// <summary>
		/// Returns the Renderer.
		/// </summary>
		/// <returns>The quad renderer.</returns>
		public Renderer GetQuadRenderer(){
			return m_quadGameObject.GetComponent<Renderer>();
		}

		/// <summary>
		/// Set the texture material.
		/// </summary>
		/// <param name="material">Material.</param>
		public override void SetMaterial(Material material) {
			// The order matters: store the material, rebind the texture, apply the current colour,
			// then put it on the renderer.
			m_material = material;
			SetTexture(m_texture);
			m_material.color = color;
			m_quadGameObject.GetComponent<Renderer>().material = m_material;
		}
		
		/// <summary>
		/// Sets the color.
		/// </summary>
		/// <param name="color">Color.</param>
		public override void SetColor(Color color){
			// Both are set because m_material and the renderer's material can be different
			// instances.
			base.SetColor(color);
			m_material.color = color;
			m_quadGameObject.GetComponent<Renderer>().material.color = color;
		}

		public void CopyTextureAspect() {
			float ratio = m_texture.width / (float)m_texture.height;
			float size = 1f;
			if(ratio < size){
				size = size / ratio;
				ratio = 1;
			}
		}
	}

}
