/*
 * Owns an off-screen render setup for cutscenes: a camera that draws into its own RenderTexture,
 * and a CameraManager set up with that camera. StartRecording and FinishRecording switch the two
 * objects on and off and keep the recording flag.
 */
using UnityEngine;

namespace lemon
{
	[System.Serializable]
	public class CutsceneManager
	{
		public CameraManager cameraManager;
		public Camera camera;
		public RenderTexture output;

		bool m_isRecording;

		/// <summary>
		/// The defaults are a 16-bit depth buffer, ARGB32 and default colour-space read/write.
		/// </summary>
		public CutsceneManager(int width, int height) : this(width, height, 16, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Default)
		{
		}

		public CutsceneManager(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite)
		{
			output = new RenderTexture(width, height, depth, format, readWrite);

			GameObject camObject = new GameObject("cutscene camera");
			camera = camObject.AddComponent<Camera>();
			camera.targetTexture = output;

			GameObject cameraManagerObject = new GameObject();
			cameraManager = cameraManagerObject.AddComponent<CameraManager>();
			cameraManager.Init(camera);

			// Calling FinishRecording here means a new manager starts with both objects inactive
			// and not recording.
			FinishRecording();
		}

		public bool recording
		{
			get{return m_isRecording;}
		}

		public void StartRecording()
		{
			m_isRecording = true;

			camera.gameObject.SetActive(true);
			cameraManager.gameObject.SetActive(true);
		}

		public void FinishRecording()
		{
			m_isRecording = false;
			// Unparents the camera before hiding it. StartRecording does not restore any parent.
			camera.transform.parent = null;
			camera.gameObject.SetActive(false);
			cameraManager.gameObject.SetActive(false);
		}
	}
}
