/*
 * Drives the trailers, the presentation, the editor and the test scenes through GameRun's
 * commands, then checks the words on screen, the log lines and the files left behind. Load boots
 * fresh, resets the engine once more and registers the scenes with no start state, so the named
 * scene runs without the boot scene that Boot began. Tests that change the data path or the
 * working folder put them back in a finally block.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class TrailerTests
{
	static void Load(string scene)
	{
		GameRun.Boot();
		Engine.Reset();
		Scenes.Register();
		Engine.LoadScene(scene);
	}

	[Fact]
	public void PresentationStepsSlidesBackAndForthAndHidesThemForTheDemo()
	{
		Load("presentation");
		Assert.True(GameRun.WaitFor("Flat heroes", 600));
		// Do with no commands only reads the screen.
		Assert.DoesNotContain("- local coop", GameRun.Do());
		Assert.DoesNotContain("- versus modes", GameRun.Do("0 NextItem", "wait 20"));
		// One NextItem is not enough; this bullet appears only after the second.
		Assert.Contains("- versus modes", GameRun.Do("0 NextItem", "wait 20"));
		Assert.Contains("Actions", GameRun.Do("0 NextSlide", "wait 40"));
		Assert.Contains("Flat heroes", GameRun.Do("0 PreviousSlide", "wait 40"));
		// Toggling twice goes to the demo and back, which gives the last two log entries checked
		// below.
		GameRun.Do("0 TogglePresention", "wait 40", "0 TogglePresention", "wait 40");
		Assert.Equal(new[] { "Presentation: slides", "Presentation: next slide, Actions", "Presentation: previous slide, Flat heroes", "Presentation: demo", "Presentation: slides" },
			GameRun.log.FindAll(l => l.StartsWith("Presentation: ")));
		Assert.Empty(GameRun.log.FindAll(l => l.Contains("Exception") && (l.Contains("slide") || l.Contains("Slide") || l.Contains("Presentation"))));
	}

	[Fact]
	public void OldPresentationPlaysItsStepsWhileHeldAndRewindsThem()
	{
		Load("presentationOld");
		GameRun.Do("input RB hold", "wait 30", "input RB release", "wait 60", "input RB hold", "wait 30", "input RB release");
		Assert.True(GameRun.WaitFor("Fucking Elsaza Coorporation", 120));
		Assert.Contains(" -flat style pioneers", GameRun.Do("wait 60"));
		GameRun.Do("input LButtonP1 hold", "wait 70", "input LButtonP1 release", "wait 200");
		Assert.DoesNotContain("Fucking Elsaza Coorporation", GameRun.Do());
		Assert.Empty(GameRun.Exceptions());
	}

	[Fact]
	public void EditorDrawsTheWaveSplinePlatformsAndStartsAndSavesLevelLists()
	{
		// Kept so that the finally block restores it for later tests, whatever the editor scene
		// sets.
		string dataPath = Engine.dataPath;
		try
		{
			Load("editor");
			GameRun.Do("wait 2");
			string view = GameRun.log.Find(l => l.StartsWith("Scene view:"));
			Assert.Contains("DrawableEnemyWave: line x101", view);
			Assert.Contains("DrawableEnemyWave: wire sphere x3", view);
			Assert.Contains("DrawablePlatform: cube x1", view);
			Assert.Contains("DrawablePlayerPosition: cube x1", view);
			Assert.Contains("wave spline: (0.0, 0.0, 0.0) (-2.0, 1.0, 0.0) (-3.0, 3.0, 0.0)", view);
			Assert.Contains("Level list loaded: 0, 1, 2", GameRun.log);
			// The level list is written under this run's save folder, which Boot makes fresh.
			Assert.True(File.Exists(Path.Combine(GameRun.saveDir, "editor project", "Assets", "Resources", "levels", "coop", "levelList.txt")));
			Assert.Empty(GameRun.Exceptions());
		}
		finally
		{
			Engine.dataPath = dataPath;
		}
	}

	[Fact]
	public void TestScenesBuildTheirShapesMosaicsSpawnsAndVoronoiCells()
	{
		Load("testScenes");
		GameRun.Do("wait 40");
		string view = GameRun.log.FindLast(l => l.StartsWith("Scene view:"));
		// The count must have at least two digits and no leading zero, so 10 lines or more.
		Assert.Matches("VoronoiDiagramTest: line x[1-9][0-9]+", view);
		Assert.Contains("meshes built under ShapeTest: 1", view);
		Assert.Contains("meshes built under LogoMosaic: 440", view);
		Assert.Contains("spawned: 5", view);
		// A small quad off the origin splits into pieces that tile it: no cell lost, no triangle overlapping.
		GameObject quad = GameObject.CreatePrimitive(PrimitiveType.Quad);
		// Unity's quad is 1 by 1 around the origin. Scaled by 0.4 and moved by (0.6, 0.6), it
		// covers 0.4 by 0.4, an area of 0.16, which the pieces' triangles must add up to.
		quad.GetComponent<MeshFilter>().mesh.vertices = System.Array.ConvertAll(quad.GetComponent<MeshFilter>().mesh.vertices, v => v * 0.4f + new Vector3(0.6f, 0.6f));
		lemon.VoronoiSplitter splitter = quad.AddComponent<lemon.VoronoiSplitter>();
		splitter.Init(quad, 10, 1, lemon.VoronoiSplitter.PointsComposition.linear, 0);
		float area = 0;
		for (int p = 0; p < splitter.numPieces; p++)
		{
			Mesh piece = splitter.pieces[p].GetComponent<MeshFilter>().mesh;
			Vector3[] v = piece.vertices;
			int[] t = piece.triangles;
			for (int i = 0; i < t.Length; i += 3)
				area += Mathf.Abs(Vector3.Cross(v[t[i + 1]] - v[t[i]], v[t[i + 2]] - v[t[i]]).z) / 2;
		}
		Assert.Equal(0.16f, area, 3);
		Assert.Empty(GameRun.Exceptions());
	}

	[Fact]
	public void ReadColorsFromFileColoursItsBarsFromThePalettePictureAndCopiesThemAsCode()
	{
		Load("ReadColorsFromFile");
		// A 4x2 PNG in the working folder: five pixels rgb(204, 51, 0), three rgb(0, 102, 255).
		File.WriteAllBytes("Vellerix.png", System.Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAQAAAACCAIAAADwyuo0AAAAGklEQVR4nGM8Y8wABCbG/8+cZWSBUEAEZAAAcU4KBYr0vU0AAAAASUVORK5CYII="));
		try
		{
			// If no line starts with "Clipboard: ", copied is null and the checks below fail.
			string copied = GameRun.Do("wait 2", "key X", "wait 1", "key LeftShift hold", "key C", "wait 1", "key LeftShift release").Find(l => l.StartsWith("Clipboard: "));
			// 204/255 = 0.8 and 51/255 = 0.2, the colour of the picture's five matching pixels.
			Assert.Equal(new Color(0.8f, 0.2f, 0f), GameObject.Find("colorBar0").GetComponent<Renderer>().material.color);
			Assert.Contains("Vellerix.players[0] = new Color(0.8f, 0.2f,  0f, 1.0f)", copied);
			Assert.Contains("Vellerix.players[1] = new Color(0f, 0.4f,  1f, 1.0f)", copied);
			Assert.Empty(GameRun.Exceptions());
		}
		finally
		{
			// The picture sits in the working folder that Boot returns to, so it is removed even
			// when a check fails.
			File.Delete("Vellerix.png");
		}
	}

	[Fact]
	public void BiggerTrailerPlaysItsReplaysFromTheEditorProjectToTheCredits()
	{
		GameRun.Boot("TrailerBigger");
		Assert.True(GameRun.WaitFor("@RalneVio", 1000));
		Assert.Contains("ReplayManager: finished replaying", GameRun.log);
		Assert.Empty(GameRun.Exceptions());
	}

	[Fact]
	public void TrailerFlipsItsLevelsPlatformsAndPlaysToItsEnd()
	{
		GameRun.Boot("Trailer");
		// Seeding after Game wakes replaces its clock seed, so the trailer plays the same way on
		// every run.
		GameRun.Seed(1);
		Assert.True(GameRun.WaitFor("enemies", 2200));
		// Allows up to 600 more frames for the Trailer action to leave the active list; the next
		// check fails if it is still there.
		for (int i = 0; i < 600 && lemon.ActionTaskManager.Get().m_activeActions.Exists(a => a is flatHeroes.Trailer); i++) Engine.Step();
		Assert.DoesNotContain(lemon.ActionTaskManager.Get().m_activeActions, a => a is flatHeroes.Trailer);
		Assert.Empty(GameRun.Exceptions());
	}

	/// <summary>
	/// Each row gives the start state, the words the screen must show and the most frames to wait
	/// for them.
	/// </summary>
	[Theory]
	[InlineData("NeatTrailer", "now", 1200)]
	[InlineData("TrailerFeelLikeThis", "Can these squares", 1600)]
	[InlineData("TrailerVersus", "Pow", 1500)]
	[InlineData("TrailerMinimal", "massive", 1400)]
	[InlineData("TrailerMinimalVersus", "smash", 1400)]
	public void TrailersLoadTheirTrailerLevelsAndPlatformsAndShowTheirWords(string state, string words, int frames)
	{
		GameRun.Boot(state);
		GameRun.Seed(1);
		Assert.True(GameRun.WaitFor(words, frames));
		Assert.Empty(GameRun.Exceptions());
	}
}
