// Part of the Unity engine stand-in (UnityEngine): the frame loop that the engine runs, for the start and the tests.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// The frame loop of the engine stand-in.
	/// RegisterScene(name, build): SceneManager.LoadScene(Async)(name) runs build.
	/// LoadScene(name): destroys the objects not marked DontDestroyOnLoad, runs build (no messages while it runs),
	/// then Awake and OnEnable for every active object of the scene in creation order; Start before the first Update.
	/// CreateAsset(name): a prefab GameObject (no messages, not found by Find/FindObjectOfType); Instantiate it for a live copy.
	/// Step(): one frame of 1/60 s (scaled by Time.timeScale): FixedUpdate (and physics) as often as the fixed step fits,
	/// Update, coroutines, Invoke, LateUpdate, end-of-frame coroutines, then the objects destroyed this frame go.
	/// Run(frames): Step that many times. Reset(): forget every object, scene, time and the prefs cache.
	/// onLog: every Debug line (also written to Console.Out unless quiet).
	/// dataPath: the folder Application.dataPath and Resources read (default: "data" beside Game.sln).
	/// Saves (persistentDataPath, PlayerPrefs) go to $GAME_SAVE_DIR (default: a "save" folder in the temp dir).
	/// quitRequested: set by Application.Quit.
	/// </summary>
	public static class Engine
	{
		public const float kFrameStep = 1f / 60f;

		public static event Action<string> onLog;
		public static bool quiet;
		public static bool quitRequested;
		public static string dataPath = DefaultDataPath();

		static readonly Dictionary<string, Action> ms_scenes = new Dictionary<string, Action>();
		static List<GameObject> ms_objects = new List<GameObject>();
		static List<MonoBehaviour> ms_pendingStart = new List<MonoBehaviour>();
		static List<Coroutine> ms_coroutines = new List<Coroutine>();
		static List<(Object obj, double time)> ms_destroy = new List<(Object, double)>();
		static List<Invocation> ms_invokes = new List<Invocation>();
		static bool ms_building;
		static int ms_order;
		internal static string ms_activeScene = "";
		internal static int ms_activeSceneIndex;
		internal static string ms_queuedScene;
		internal static List<AsyncOperation> ms_asyncLoads = new List<AsyncOperation>();
		internal static bool ms_inStep;

		class Invocation { public MonoBehaviour target; public string method; public double time; public float repeat; }

		static string DefaultDataPath()
		{
			for (DirectoryInfo d = new DirectoryInfo(AppContext.BaseDirectory); d != null; d = d.Parent)
				if (File.Exists(Path.Combine(d.FullName, "Game.sln"))) return Path.Combine(d.FullName, "data");
			return Path.Combine(AppContext.BaseDirectory, "data");
		}

		internal static void Log(string line)
		{
			if (!quiet) Console.Out.WriteLine(line);
			onLog?.Invoke(line);
		}

		// ---------------------------------------------------------------- scenes and assets
		public static void RegisterScene(string name, Action build) { ms_scenes[name] = build; }

		public static void LoadScene(string name)
		{
			if (!ms_scenes.TryGetValue(name, out Action build)) { Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings"); return; }
			foreach (GameObject go in ms_objects.ToArray())
				if (Object.Alive(go) && go.m_transform.m_parent == null && !go.m_asset && !go.m_dontDestroy) DestroyNow(go);
			SceneManagement.SceneManager.RaiseUnloaded();
			ms_activeScene = name;
			ms_activeSceneIndex = ms_scenes.Keys.ToList().IndexOf(name);
			Time.OnLevelLoad();
			int first = ms_objects.Count;
			ms_building = true;
			try { build(); }
			finally { ms_building = false; }
			foreach (GameObject go in ms_objects.ToArray()) if (Object.Alive(go)) SyncObject(go);
			SceneManagement.SceneManager.RaiseLoaded(name);
		}

		public static GameObject CreateAsset(string name)
		{
			bool b = ms_building;
			ms_building = true;
			GameObject go = new GameObject(name);
			go.m_asset = true;
			ms_building = b;
			return go;
		}

		// ---------------------------------------------------------------- frame loop
		public static void Step()
		{
			ms_inStep = true;
			try
			{
				Time.BeginFrame();
				Input.Sync();
				RunStarts();
				while (Time.NextFixedStep())
				{
					foreach (MonoBehaviour mb in Running()) Messages.Call(mb, "FixedUpdate", Messages.NoArgs);
					Physics.Simulate(Time.fixedDeltaTime);
					RunCoroutines(Coroutine.Wake.FixedUpdate);
					RunStarts();
				}
				Time.EndFixed();
				foreach (MonoBehaviour mb in Running()) Messages.Call(mb, "Update", Messages.NoArgs);
				RunCoroutines(Coroutine.Wake.Frame);
				RunInvokes();
				RunStarts();
				foreach (MonoBehaviour mb in Running()) Messages.Call(mb, "LateUpdate", Messages.NoArgs);
				RunCoroutines(Coroutine.Wake.EndOfFrame);
				RunDestroys();
				AsyncOperation op = null;
				foreach (AsyncOperation o in ms_asyncLoads.ToArray()) if (o.Advance() && op == null) op = o;
				if (op != null)
				{
					ms_asyncLoads.Remove(op);
					LoadScene(op.m_sceneLoad);
					op.Finish();
				}
				else if (ms_queuedScene != null)
				{
					string s = ms_queuedScene;
					ms_queuedScene = null;
					LoadScene(s);
				}
			}
			finally { ms_inStep = false; }
		}

		public static void Run(int frames) { for (int i = 0; i < frames; i++) Step(); }

		/// <summary>The player closing: Application.Quit's messages, then every object of the scene and every
		/// DontDestroyOnLoad object is destroyed (OnDisable, OnDestroy), and PlayerPrefs are saved.</summary>
		public static void Quit()
		{
			Application.Quit();
			foreach (GameObject go in ms_objects.ToArray())
				if (Object.Alive(go) && go.m_transform.m_parent == null && !go.m_asset) DestroyNow(go);
			PlayerPrefs.Save();
		}

		public static void Reset()
		{
			foreach (GameObject go in ms_objects) { go.m_destroyed = true; foreach (Component c in go.m_components) c.m_destroyed = true; }
			ms_objects = new List<GameObject>();
			ms_pendingStart = new List<MonoBehaviour>();
			ms_coroutines = new List<Coroutine>();
			ms_destroy = new List<(Object, double)>();
			ms_invokes = new List<Invocation>();
			ms_scenes.Clear();
			ms_building = false;
			ms_activeScene = "";
			ms_queuedScene = null; ms_asyncLoads.Clear();
			quitRequested = false;
			Time.ResetAll();
			Random.InitState(0);
			PlayerPrefs.ResetCache();
			Resources.ResetAll();
			Physics.ResetState();
			Input.ResetAll();
			SceneManagement.SceneManager.ResetEvents();
		}

		// The scripts running when a pass begins: one enabled or activated during the pass waits for the next pass
		// (as Unity's script lists do); one disabled or destroyed during it is skipped at once.
		static IEnumerable<MonoBehaviour> Running()
		{
			List<MonoBehaviour> running = new List<MonoBehaviour>();
			foreach (GameObject go in ms_objects)
				if (!go.m_destroyed && !go.m_asset && go.activeInHierarchy)
					foreach (Component c in go.m_components)
						if (c is MonoBehaviour mb && mb.m_started && mb.m_enabled && !mb.m_destroyed) running.Add(mb);
			foreach (MonoBehaviour mb in running)
				if (mb.m_enabled && !mb.m_destroyed && mb.m_gameObject != null && mb.m_gameObject.activeInHierarchy) yield return mb;
		}

		static void RunStarts()
		{
			while (ms_pendingStart.Count > 0)
			{
				List<MonoBehaviour> list = ms_pendingStart;
				ms_pendingStart = new List<MonoBehaviour>();
				foreach (MonoBehaviour mb in list)
				{
					if (mb.m_started || mb.m_destroyed || !mb.isActiveAndEnabled || !mb.m_awoken) continue;
					mb.m_started = true;
					Messages.Call(mb, "Start", Messages.NoArgs);
				}
			}
		}

		internal static void AddCoroutine(Coroutine c)
		{
			ms_coroutines.Add(c);
			c.Resume();
		}

		static void RunCoroutines(Coroutine.Wake phase)
		{
			foreach (Coroutine c in ms_coroutines.ToArray())
				if (c.IsReady(phase)) c.Resume();
			ms_coroutines.RemoveAll(c => c.m_done);
		}

		internal static void CancelInvoke(MonoBehaviour mb, string method) { ms_invokes.RemoveAll(i => i.target == (object)mb && (method == null || i.method == method)); }

		static void RunInvokes()
		{
			foreach (Invocation i in ms_invokes.OrderBy(i => i.time).ToArray())
			{
				if (!ms_invokes.Contains(i)) continue;
				if (i.target.m_destroyed) { ms_invokes.Remove(i); continue; }
				if (Time.timeAsDouble < i.time - 1e-6 || !i.target.m_gameObject.activeInHierarchy) continue;
				if (i.repeat > 0f) i.time += i.repeat; else ms_invokes.Remove(i);
				Messages.Call(i.target, i.method, Messages.NoArgs);
			}
		}

		// ---------------------------------------------------------------- objects and their messages
		internal static void Register(GameObject go)
		{
			go.m_order = ms_order++;
			ms_objects.Add(go);
		}
		internal static IEnumerable<GameObject> LiveObjects()
		{
			foreach (GameObject go in ms_objects.ToArray()) if (!go.m_destroyed && !go.isAsset) yield return go;
		}

		internal static void ComponentAdded(Component c) { SyncComponent(c); }
		internal static void EnabledChanged(Component c) { SyncComponent(c); }
		internal static void SyncTree(GameObject go) { foreach (Transform t in go.m_transform.SelfAndDescendants()) SyncObject(t.m_gameObject); }
		static void SyncObject(GameObject go) { foreach (Component c in go.m_components.ToArray()) SyncComponent(c); }

		// Brings one component's Awake/OnEnable/OnDisable state in line with its GameObject.
		static void SyncComponent(Component c)
		{
			if (c.m_destroyed || c.m_gameObject == null || ms_building) return;
			GameObject go = c.m_gameObject;
			if (go.isAsset) return;
			MonoBehaviour mb = c as MonoBehaviour;
			bool active = go.activeInHierarchy;
			if (active && !c.m_awoken)
			{
				c.m_awoken = true;
				if (mb != null) Messages.Call(mb, "Awake", Messages.NoArgs);
				if (c.m_destroyed) return;
				active = go.activeInHierarchy;
			}
			bool on = active && (!(c is Behaviour b) || b.m_enabled);
			if (on && !c.m_enabledSent)
			{
				c.m_enabledSent = true;
				if (mb != null)
				{
					if (!mb.m_started && !ms_pendingStart.Contains(mb)) ms_pendingStart.Add(mb);
					Messages.Call(mb, "OnEnable", Messages.NoArgs);
				}
				else c.EngineOnEnable();
			}
			else if (!on && c.m_enabledSent)
			{
				c.m_enabledSent = false;
				if (mb != null) Messages.Call(mb, "OnDisable", Messages.NoArgs); else c.EngineOnDisable();
			}
			if (mb != null && !go.activeInHierarchy && mb.m_coroutines.Count > 0) mb.StopAllCoroutines();
		}

		internal static void QueueDestroy(Object obj, float t)
		{
			if (obj.m_destroyQueued && t <= 0f) return;
			if (t <= 0f) obj.m_destroyQueued = true;
			ms_destroy.Add((obj, Time.timeAsDouble + t));
		}

		static void RunDestroys()
		{
			List<(Object obj, double time)> due = ms_destroy.Where(d => d.time <= Time.timeAsDouble + 1e-6).ToList();
			ms_destroy.RemoveAll(d => d.time <= Time.timeAsDouble + 1e-6);
			foreach ((Object obj, double _) in due) if (Object.Alive(obj)) DestroyNow(obj);
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj is GameObject go)
			{
				List<Transform> tree = go.m_transform.SelfAndDescendants().ToList();
				foreach (Transform t in tree)
					foreach (Component c in t.m_gameObject.m_components.ToArray()) Disable(c);
				foreach (Transform t in tree)
					foreach (Component c in t.m_gameObject.m_components.ToArray())
						if (c.m_awoken && c is MonoBehaviour mb) Messages.Call(mb, "OnDestroy", Messages.NoArgs);
						else if (!(c is MonoBehaviour)) c.EngineOnDestroy();
				foreach (Transform t in tree)
				{
					foreach (Component c in t.m_gameObject.m_components) c.m_destroyed = true;
					t.m_gameObject.m_destroyed = true;
					ms_objects.Remove(t.m_gameObject);
				}
				go.m_transform.m_parent?.m_children.Remove(go.m_transform);
				go.m_transform.m_parent = null;
			}
			else if (obj is Transform tr) Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject '" + tr.name + "' instead.");
			else if (obj is Component c)
			{
				Disable(c);
				if (c.m_awoken && c is MonoBehaviour mb) Messages.Call(mb, "OnDestroy", Messages.NoArgs);
				else if (!(c is MonoBehaviour)) c.EngineOnDestroy();
				c.m_destroyed = true;
				c.m_gameObject?.m_components.Remove(c);
			}
			else obj.m_destroyed = true;
		}

		static void Disable(Component c)
		{
			if (c.m_enabledSent)
			{
				c.m_enabledSent = false;
				if (c is MonoBehaviour mb) Messages.Call(mb, "OnDisable", Messages.NoArgs); else c.EngineOnDisable();
			}
			if (c is MonoBehaviour m) { m.StopAllCoroutines(); CancelInvoke(m, null); }
		}

		// Sends a message to every running script (OnApplicationFocus, OnApplicationPause, OnApplicationQuit).
		internal static void SendToAll(string message, object arg)
		{
			object[] args = arg == null ? Messages.NoArgs : new[] { arg };
			foreach (GameObject go in LiveObjects().ToList())
				if (go.activeInHierarchy)
					foreach (Component c in go.m_components.ToArray())
						if (c is MonoBehaviour mb && !mb.m_destroyed && mb.m_awoken) Messages.Call(mb, message, args);
		}

		static Dictionary<string, Type> ms_types;
		static int ms_typesAssemblies;
		internal static Type FindType(string name)
		{
			if (ms_types == null || (!ms_types.ContainsKey(name) && ms_typesAssemblies != AppDomain.CurrentDomain.GetAssemblies().Length))
			{
				ms_typesAssemblies = AppDomain.CurrentDomain.GetAssemblies().Length;
				ms_types = new Dictionary<string, Type>();
				foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
				{
					Type[] ts;
					try { ts = a.GetTypes(); } catch (ReflectionTypeLoadException e) { ts = e.Types.Where(t => t != null).ToArray(); }
					foreach (Type t in ts)
						if (typeof(Component).IsAssignableFrom(t))
						{
							if (!ms_types.ContainsKey(t.Name) || t.Namespace == "UnityEngine") ms_types[t.Name] = t;
							ms_types[t.FullName] = t;
						}
				}
			}
			return ms_types.TryGetValue(name, out Type r) ? r : null;
		}
	}
}
