using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs the game as the start does: a fresh engine and save folder, the start's scenes, the boot
/// scene loaded, typed commands through the start's Commands, the screen through its Words.
/// </summary>
public static class GameRun
{
	public static List<string> log = new List<string>();
	public static List<string> output = new List<string>();
	public static string saveDir;

	public static void Boot(string initialState = null, bool keepSaves = false)
	{
		if (!keepSaves || saveDir == null)
		{
			saveDir = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(saveDir);
			Environment.SetEnvironmentVariable("GAME_SAVE_DIR", saveDir);
		}
		Engine.Reset();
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
