using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs the game as the start does: a fresh engine and save folder, the first working directory, the start's scenes, the boot
/// scene loaded, typed commands through the start's Commands, the screen through its Words.
/// </summary>
public static class GameRun
{
	public static List<string> log = new List<string>();
	public static List<string> output = new List<string>();
	public static string saveDir;
	static readonly string ms_startDir = Directory.GetCurrentDirectory();

	public static void Boot(string initialState = null, bool keepSaves = false)
	{
		if (!keepSaves || saveDir == null)
		{
			saveDir = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(saveDir);
			Environment.SetEnvironmentVariable("GAME_SAVE_DIR", saveDir);
		}
		Directory.SetCurrentDirectory(ms_startDir);
		Engine.Reset();
		ResetStatics(typeof(flatHeroes.Game).Assembly);
		Rewired.ReInput.Simulate.Reset();
		Steamworks.SteamAPI.Reset();
		TwitchChatter.TwitchChatClient.Reset();
		Words.Reset();
		log.Clear();
		output.Clear();
		Engine.quiet = true;
		Engine.onLog -= Log;
		Engine.onLog += Log;
		Commands.output = output.Add;
		Scenes.Register(initialState);
		Engine.LoadScene("preload");
	}

	static void Log(string line) { log.Add(line); }

	static List<(FieldInfo field, object start)> ms_statics;

	/// <summary>
	/// Gives the game's static references the values they had before the first run (each field read once, which runs its class's initializer) (each run of the
	/// program is a process of its own; the tests share one): the caches the last run filled are empty
	/// again, and its objects' listeners are off the static events.
	/// </summary>
	static void ResetStatics(Assembly assembly)
	{
		if (ms_statics == null)
		{
			ms_statics = new List<(FieldInfo, object)>();
			foreach (Type type in assembly.GetTypes())
				if (!type.IsGenericTypeDefinition)
					foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (!field.IsLiteral && !field.IsInitOnly)
							ms_statics.Add((field, field.GetValue(null)));
			return;
		}
		foreach ((FieldInfo field, object start) in ms_statics)
			if (start == null || field.FieldType.IsValueType) field.SetValue(null, start);
			else if (start is lemon.Event) field.SetValue(null, new lemon.Event());
	}

	/// <summary>
	/// Runs frames until the game scene's Game has woken (it seeds Random from the clock), then seeds
	/// Random with seed, so the rest of the run repeats.
	/// </summary>
	public static void Seed(int seed)
	{
		while (flatHeroes.Game.Get() == null) Engine.Step();
		UnityEngine.Random.InitState(seed);
	}

	/// <summary>Runs the commands and answers the screen in words after them.</summary>
	public static List<string> Do(params string[] commands)
	{
		foreach (string c in commands) Commands.Run(c);
		return Words.Lines();
	}

	/// <summary>Runs frames until the screen shows text, at most maxFrames; true when it did.</summary>
	public static bool WaitFor(string text, int maxFrames = 1200)
	{
		for (int i = 0; i < maxFrames; i++)
		{
			if (Words.Lines().Exists(l => l.Contains(text))) return true;
			Engine.Step();
		}
		return false;
	}

	/// <summary>The exception lines the engine logged (a failing message or coroutine).</summary>
	public static List<string> Exceptions()
	{
		return log.FindAll(l => l.Contains("Exception"));
	}
}
