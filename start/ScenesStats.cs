using UnityEngine;
using flatHeroes;
using FHStatisticsClient;

/// <summary>The stats scene "StatsTest": the game's scene without its intro, the stats server on this machine
/// and the StatsTest screen with its background quad.</summary>
public static partial class Scenes
{
	public static void RegisterStats()
	{
		Engine.RegisterScene("StatsTest", BuildStatsTest);
	}

	public static void BuildStatsTest()
	{
		initialState = TestSettings.InitialState.Menu;
		BuildGame();
		GameObject.Find("Main Camera").transform.position = new Vector3(0f, 0f, -10f);
		GameObject.Find("Main Camera").GetComponent<Camera>().fieldOfView = 60f;
		Drawn(new GameObject("Background"));
		Add<StatsServer>(new GameObject("StatsServer"));
		Add<StatsTest>(new GameObject("StatsTest"));
	}
}
