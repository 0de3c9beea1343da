// Stand-in for the Unity engine's scene management (UnityEngine.SceneManagement): Scene, LoadSceneMode and
// SceneManager, whose loads run the scenes that the start registered with Engine.RegisterScene.
using System;
using System.Linq;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single = 0 }

	public struct Scene
	{
		internal string m_name;
		internal int m_index;
		public string name { get { return m_name; } }
	}

	public static class SceneManager
	{
		public static event Action<Scene, LoadSceneMode> sceneLoaded;
		public static event Action<Scene> sceneUnloaded;
		public static event Action<Scene, Scene> activeSceneChanged;

		public static Scene GetActiveScene() { return new Scene { m_name = Engine.ms_activeScene, m_index = Engine.ms_activeSceneIndex }; }

		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
		{
			AsyncOperation op = new AsyncOperation();
			op.m_sceneLoad = sceneName;
			Engine.ms_asyncLoads.Add(op);
			return op;
		}

		internal static void RaiseLoaded(string name)
		{
			Scene s = GetActiveScene();
			// Unity passes the previous active scene and then the new one, while this stub passes
			// the new scene as both.
			activeSceneChanged?.Invoke(s, s);
			sceneLoaded?.Invoke(s, LoadSceneMode.Single);
		}
		internal static void RaiseUnloaded() { if (Engine.ms_activeScene != "") sceneUnloaded?.Invoke(GetActiveScene()); }
		internal static void ResetEvents() { sceneLoaded = null; sceneUnloaded = null; activeSceneChanged = null; }
	}
}
