/*
 * Runs the game headless from a console. Main picks the start scene and the initial state from the
 * argument, registers the scenes, loads one, and then feeds each standard-input line to
 * Commands.Run. After each command Words.Changed prints the screen's texts, but only when they
 * differ from the last printout, which Words keeps as shared state.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using flatHeroes;

/// <summary>The start: dotnet run --project start [INITIAL_STATE or SCENE], commands on standard input, one a line.</summary>
static class Program
{
	static int Main(string[] args)
	{
		LeaderboardsServer.Start();
		// An argument that names a TestSettings.InitialState, in any case, is taken as a state and
		// the boot scene "preload" loads; any other argument is a scene name loaded directly, with
		// the default state.
		bool scene = args.Length > 0 && !Enum.TryParse(args[0], true, out TestSettings.InitialState _);
		Scenes.Register(args.Length > 0 && !scene ? args[0] : null);
		Engine.LoadScene(scene ? args[0] : "preload");
		Commands.Print(Words.Changed());
		string line;
		// The loop ends on end of input, on quit, or when the engine asks to quit.
		while (!Engine.quitRequested && (line = Console.ReadLine()) != null)
			if (!Commands.Run(line)) break;
		Engine.Quit();
		LeaderboardsServer.Stop();
		return 0;
	}
}

/// <summary>Typed commands: `P ACTION` (one frame), `P ACTION hold|release`, `P AXIS value`, `key KEYCODE [hold|release]`, `chat NAME TEXT`, `wait N`, `quit`; an ACTION may hold spaces.</summary>
public static class Commands
{
	/// <summary>
	/// Every printed line goes through this sink, which can be replaced.
	/// </summary>
	public static Action<string> output = Console.WriteLine;

	/// <summary>Runs one command line; false once it is `quit`.</summary>
	public static bool Run(string line)
	{
		string[] w = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
		// Regroups player lines whose action name holds spaces. A trailing hold, release or number
		// stays as the third word and the rest is joined, so "0 Move Horizontal 0.5" becomes 0,
		// "Move Horizontal", 0.5 and "1 Jump Button" becomes 1, "Jump Button".
		if (w.Length > 2 && int.TryParse(w[0], out _) && (w.Length > 3 || !(w[2] == "hold" || w[2] == "release" || float.TryParse(w[2], NumberStyles.Float, CultureInfo.InvariantCulture, out _))))
			w = w[^1] == "hold" || w[^1] == "release" || float.TryParse(w[^1], NumberStyles.Float, CultureInfo.InvariantCulture, out _) ? new[] { w[0], string.Join(" ", w[1..^1]), w[^1] } : new[] { w[0], string.Join(" ", w[1..]) };
		if (w.Length == 0) return true;
		int player;
		float value;
		if (w[0] == "quit") return false;
		if (w[0] == "wait" && w.Length == 2 && int.TryParse(w[1], out int frames))
		{
			// Steps one frame at a time and prints after each step, so changes in between are
			// seen; it returns before the shared print below.
			for (int i = 0; i < frames && !Engine.quitRequested; i++)
			{
				Engine.Step();
				Print(Words.Changed());
			}
			return true;
		}
		// Substring(5) drops "type " from the trimmed line, so the typed text keeps its inner
		// spacing.
		if (w[0] == "type" && w.Length >= 2) Input.AddInputString(line.Trim().Substring(5) + "\n");
		else if (w[0] == "key" && w.Length >= 2 && Enum.TryParse(w[1], true, out KeyCode key))
			((Action<KeyCode>)(w.Length == 2 ? Input.Press : w[2] == "hold" ? Input.Hold : Input.Release))(key);
		else if (w[0] == "chat" && w.Length >= 3)
			TwitchChatter.TwitchChatClient.singleton.Receive(w[1], string.Join(" ", w.Skip(2)));
		else if (w[0] == "screenshot" && w.Length == 1 && UnityEngine.Object.FindObjectOfType<ScreenshotUtils>() is ScreenshotUtils shots)
			shots.TakeScreenShotPaused();
		else if (w[0] == "input" && w.Length == 3) { if (w[2] == "hold") Input.HoldButton(w[1]); else Input.ReleaseButton(w[1]); }
		else if (w.Length == 2 && int.TryParse(w[0], out player))
			Rewired.ReInput.Simulate.Press(player, w[1]);
		else if (w.Length == 3 && int.TryParse(w[0], out player) && w[2] == "hold")
			Rewired.ReInput.Simulate.Hold(player, w[1]);
		else if (w.Length == 3 && int.TryParse(w[0], out player) && w[2] == "release")
			Rewired.ReInput.Simulate.Release(player, w[1]);
		else if (w.Length == 3 && int.TryParse(w[0], out player) && float.TryParse(w[2], NumberStyles.Float, CultureInfo.InvariantCulture, out value))
			Rewired.ReInput.Simulate.SetAxis(player, w[1], value);
		else
			output("? " + line);
		// Every command other than wait and quit prints the screen afterwards, if it changed.
		Print(Words.Changed());
		return true;
	}

	public static void Print(List<string> lines)
	{
		if (lines != null) foreach (string l in lines) output(l);
	}
}

/// <summary>The screen in words: the logo and title when shown, the texts of the active TextMeshes and GUITexts
/// from top to bottom, then Game's state and mode, and the clipboard once it changed.</summary>
public static class Words
{
	static List<string> ms_last = new List<string>();
	/// <summary>
	/// The clipboard baseline is taken once and only Reset takes it again, so once the clipboard
	/// changes the line keeps showing.
	/// </summary>
	static string ms_clipboard = GUIUtility.systemCopyBuffer;

	public static List<string> Lines()
	{
		List<string> lines = new List<string>();
		Camera camera = Camera.main;
		if (Shown(UnityEngine.Object.FindObjectOfType<lemon.flat.CalreMexLogo>())) lines.Add("[logo]");
		if (Shown(UnityEngine.Object.FindObjectOfType<FlatHeroesTitle>())) lines.Add("[title]");
		List<(float y, float x, string text)> texts = new List<(float, float, string)>();
		foreach (TextMesh t in UnityEngine.Object.FindObjectsOfType<TextMesh>())
		{
			if (!t.gameObject.activeInHierarchy || string.IsNullOrWhiteSpace(t.text) || t.color.a <= 0.01f) continue;
			Renderer r = t.GetComponent<Renderer>();
			if (r != null && !r.enabled) continue;
			Camera seen = camera;
			// A camera among the text's ancestors projects it instead of the main camera, so texts
			// under a UI camera get that camera's screen point.
			for (Transform up = t.transform; up != null; up = up.parent)
				if (up.GetComponent<Camera>() != null) { seen = up.GetComponent<Camera>(); break; }
			Vector3 p = seen != null ? seen.WorldToScreenPoint(t.transform.position) : t.transform.position;
			// Texts behind the camera or off screen are dropped; with no camera at all, world
			// coordinates are used without this filter.
			if (seen != null && (p.z <= 0f || p.x < 0f || p.x > Screen.width || p.y < 0f || p.y > Screen.height)) continue;
			texts.Add((p.y, p.x, t.text.Replace("\n", " / ")));
		}
		// GUIText positions are screen fractions, so they are scaled to pixels to sort among the
		// TextMesh points.
		foreach (GUIText t in UnityEngine.Object.FindObjectsOfType<GUIText>())
			if (t.isActiveAndEnabled && !string.IsNullOrWhiteSpace(t.text) && t.color.a > 0.01f) texts.Add((t.transform.position.y * Screen.height, t.transform.position.x * Screen.width, t.text.Replace("\n", " / ")));
		texts.AddRange(Scenes.Widgets(camera));
		texts.AddRange(Scenes.PartyWidgets(camera));
		// Top to bottom by y rounded to whole pixels, since screen y grows upwards, then left to
		// right within a row.
		foreach (var t in texts.OrderByDescending(t => Mathf.Round(t.y)).ThenBy(t => t.x)) lines.Add(t.text);
		Game game = Game.Get();
		// The second test is the UnityEngine.Object bool conversion, which is false for a
		// destroyed Game.
		if (game != null && game) lines.Add("Game: state " + game.GetState() + ", mode " + game.mode);
		if (GUIUtility.systemCopyBuffer != ms_clipboard) lines.Add("Clipboard: " + GUIUtility.systemCopyBuffer.Replace("\n", " / "));
		return lines;
	}

	static bool Shown(Component c) { return c != null && c && c.gameObject.activeInHierarchy; }

	/// <summary>The lines when they differ from the last call's, else null.</summary>
	public static List<string> Changed()
	{
		List<string> now = Lines();
		if (now.SequenceEqual(ms_last)) return null;
		ms_last = now;
		List<string> shown = new List<string> { "--- frame " + Time.frameCount };
		shown.AddRange(now);
		return shown;
	}

	/// <summary>
	/// Forgets the last screen and retakes the clipboard baseline, so the next Changed prints
	/// everything.
	/// </summary>
	public static void Reset() { ms_last = new List<string>(); ms_clipboard = GUIUtility.systemCopyBuffer; }
}
