// Stand-in for the SteamManager helper script that ships with Steamworks.NET (global namespace):
// a MonoBehaviour that starts the Steam stand-in in Awake, runs its callbacks every Update and
// shuts it down when destroyed. Initialized is true while one such object lives and SteamAPI.Init
// succeeded. s_appID is the app id the code puts in its store query: the environment variable
// STEAM_APP_ID, default 480 (Steamworks' public test app).
using Steamworks;
using UnityEngine;

[DisallowMultipleComponent]
public class SteamManager : MonoBehaviour
{
	private static SteamManager ms_instance;
	private bool m_initialized;

	public static AppId_t s_appID = new AppId_t(uint.TryParse(System.Environment.GetEnvironmentVariable("STEAM_APP_ID"), out uint id) ? id : 480u);

	public static bool Initialized
	{
		get { return ms_instance != null && ms_instance.m_initialized; }
	}

	private void Awake()
	{
		if (ms_instance != null)
		{
			Destroy(gameObject);
			return;
		}
		ms_instance = this;
		DontDestroyOnLoad(gameObject);
		m_initialized = SteamAPI.Init();
	}

	private void Update()
	{
		if (m_initialized)
			SteamAPI.RunCallbacks();
	}

	private void OnDestroy()
	{
		if (ms_instance != this) return;
		ms_instance = null;
		if (m_initialized)
			SteamAPI.Shutdown();
	}
}
