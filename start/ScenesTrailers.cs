using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using lemon;
using lemon.flat;
using lemon.slide;
using LemonSlide;
using flatHeroes;

/// <summary>
/// The scenes made for other things than the game: the slide presentations, the editor's level scene
/// (drawables, level lists), the test scenes, and the game with the test event content. Their names may
/// be given to the start in place of an initial state.
/// </summary>
public static partial class Scenes
{
	public static void RegisterTrailers()
	{
		Engine.RegisterScene("presentation", () => WithGame(() => Add<SlideShow>(new GameObject("Presentation"))));
		Engine.RegisterScene("presentationOld", BuildPresentationOld);
		Engine.RegisterScene("editor", BuildEditor);
		Engine.RegisterScene("testScenes", BuildTestScenes);
		Engine.RegisterScene("testEvent", () => WithGame(() =>
		{
			// The teaser's content, with its expiry date, long past: the title shows its notice in place of the start button.
			Publishing p = UnityEngine.Object.FindObjectOfType<Publishing>();
			p.content = Publishing.Content.TestEvent;
			p.expirationDate = new Publishing.PublishingDate { day = 30, month = 9, year = 2016 };
		}));
		if (initialState.ToString().Contains("Trailer")) TrailerProject();
	}

	/// <summary>The trailers read their replays from the editor's project folder (the working directory), whose
	/// Assets folder is the data folder: a folder in the save folder with Assets linked to it.</summary>
	static void TrailerProject()
	{
		string project = Path.Combine(Application.persistentDataPath, "trailer project"), assets = Path.Combine(project, "Assets");
		Directory.CreateDirectory(project);
		if (!Directory.Exists(assets)) Directory.CreateSymbolicLink(assets, Path.GetFullPath(Engine.dataPath));
		Directory.SetCurrentDirectory(project);
	}

	/// <summary>The boot scene, then the game scene with more in it.</summary>
	static void WithGame(System.Action more)
	{
		BuildPreload();
		Engine.RegisterScene("game", () => { BuildGame(); more(); });
	}

	/// <summary>Publishing, the lemon managers, the palettes (StyleManager disabled: no game to restyle) and the
	/// prefabs that the drawn objects take.</summary>
	static void Style()
	{
		Publishing p = Add<Publishing>(new GameObject("Publishing"));
		p.build = Publishing.Build.Development;
		p.content = Publishing.Content.Complete;
		p.distribution = Publishing.Distribution.Stable;
		Lemon();
		BuildPrefabs(Add<GamePrefabs>(new GameObject("GamePrefabs")));
		Add<StyleManager>(new GameObject("StyleManager")).enabled = false;
	}

	static void Lemon()
	{
		GameObject lemon = new GameObject("Lemon");
		Add<ShaderUtils>(lemon);
		Add<ActionTaskManager>(lemon);
		Add<TimeManager>(lemon);
	}

	public static void BuildPresentationOld()
	{
		MainCamera("Main Camera").transform.position = Vector3.back * 10f;
		Lemon();
		Text("simple3DTextLight");
		PresentationOld presentation = Add<PresentationOld>(new GameObject("Presentation"));
		presentation.mainLogo = Drawn(new GameObject("main logo"));
		presentation.cameraController = Add<CameraControl>(Camera.main.gameObject);
		presentation.testExample0 = Playground("playground 0", presentation);
		presentation.testExample1 = Playground("playground 1", presentation);
	}

	static MainObjectBehavior Playground(string name, PresentationOld presentation)
	{
		GameObject cube = GameObject.CreatePrimitive(PrimitiveType.Cube);
		cube.name = name;
		MainObjectBehavior playground = Add<MainObjectBehavior>(cube);
		playground.presentation = presentation;
		playground.c_cubeChild0 = Child(cube, "child 0", false);
		playground.c_cubeChild1 = Child(cube, "child 1", false);
		playground.c_cubeChild2 = Child(cube, "child 2", false);
		return playground;
	}

	/// <summary>The level editor's scene: a wave with its spline points, platforms, a player start; the editor
	/// draws their gizmos every frame (the wave selected) and saves and loads a level list.</summary>
	public static void BuildEditor()
	{
		MainCamera("Main Camera");
		Style();
		Add<EditorInfo>(new GameObject("EditorInfo"));
		DrawableEnemyWave wave = Add<DrawableEnemyWave>(new GameObject("wave"));
		wave.wave = new EnemyStage.EnemyWave { enemySpawner = new EnemySpawner { enemyType = flatHeroes.Enemy.Type.Missle, spawnerType = EnemySpawner.eSpawnerType.SplineSpawner, pointsAlongSpline = 3 } };
		wave.ReadPositions();
		wave.AddPoint().transform.position = new Vector3(-2f, 1f, 0f);
		wave.AddPoint().transform.position = new Vector3(-3f, 3f, 0f);
		DrawablePlatform platform = Add<DrawablePlatform>(new GameObject("platform"));
		platform.LoadValues(new PlatformSave { position = new Vector3(0f, -2f, 0f), length = 4f, upVector = new Vector3(0.3f, 1f, 0f) });
		Add<DrawablePlayerPosition>(new GameObject("player position")).transform.position = new Vector3(1f, -1f, 0f);
		Add<SceneView>(new GameObject("Scene view")).selected = wave.gameObject;
		Add<LevelListEditor>(new GameObject("Level lists"));
	}

	public static void BuildTestScenes()
	{
		MainCamera("Main Camera");
		Style();
		Add<ShapeTest>(new GameObject("ShapeTest"));
		GameObject spawner = new GameObject("TestSpawner");
		spawner.AddComponent<BoxCollider>().size = new Vector3(4f, 2f, 0f);
		TestSpawner testSpawner = Add<TestSpawner>(spawner);
		testSpawner.spawnArea = spawner.GetComponent<BoxCollider>();
		testSpawner.prefab = Drawn(Engine.CreateAsset("spawned"));
		testSpawner.unitsPerSecond = 10;
		testSpawner.stopAfter = 5;
		testSpawner.minScale = 0.5f;
		Add<VoronoiDiagramTest>(new GameObject("VoronoiDiagramTest")).relaxationIterations = 1;
		Add<TestXmas>(new GameObject("TestXmas"));
		Add<LogoMosaic>(new GameObject("LogoMosaic")).colorPattern = LogoMosaic.ColorPattern.RandomAvoidRepetition;
		MosaicImage mosaic = Add<MosaicImage>(new GameObject("MosaicImage"));
		mosaic.rows = 4;
		mosaic.columns = 6;
		Add<SceneView>(new GameObject("Scene view"));
	}
}

/// <summary>A presentation of the game's slides: each slide a title and a list shown item by item.</summary>
public class SlideShow : Presentation
{
	static readonly string[][] ms_slides = {
		new[] { "Flat heroes", "- local coop", "- versus modes" },
		new[] { "Actions", "- quick to program", "- reusable" },
		new[] { "Time control", "- time factor", "- seek" } };

	SideSlide m_side;
	List<Slide> m_shown = new List<Slide>();

	public override void Init()
	{
		base.Init();
		foreach (string[] texts in ms_slides)
		{
			FlatHeroesSlide slide = new GameObject("slide " + texts[0]).AddComponent<FlatHeroesSlide>();
			slide.Init();
			slide.CreateTitle(texts[0]);
			TextList list = slide.CreateTextList("");
			foreach (string text in texts.Skip(1)) list.AddElement(text);
			slide.AddStepsSlide(list);
			m_shown.Add(slide);
			Add(slide);
			slide.gameObject.SetActive(false);
		}
		m_side = SideSlide.GenerateGameObject();
		m_side.CreateText("demo", FontType.OpenSansLight);
		m_side.SetCamera(presentationCamera);
		bakgroundCamera = Camera.main;
	}

	void Update()
	{
		UpdatePresentation();
	}

	protected override void OnSlidesHide() { m_side.Show().Execute(); Debug.Log("Presentation: demo"); }

	protected override void OnSlidesUnhide() { if (m_currentSlide != null) m_side.Hide().Execute(); Debug.Log("Presentation: slides"); }

	protected override void OnNextSlide(Slide currentSlide, Slide nextSlide) { Debug.Log("Presentation: next slide, " + nextSlide.title.text); }

	protected override void OnPreviousSlide(Slide currentSlide, Slide previusSlide) { Debug.Log("Presentation: previous slide, " + previusSlide.title.text); }
}

/// <summary>The editor's scene view: draws every object's gizmos each frame (and the selected object's), and
/// says what was drawn and built when it changes.</summary>
public class SceneView : MonoBehaviour
{
	public GameObject selected;
	string m_last = "";

	void LateUpdate()
	{
		Dictionary<string, int> drawn = new Dictionary<string, int>();
		string owner = null;
		Action<string> count = line =>
		{
			string key = owner + ": " + line.Substring(0, line.IndexOf(" RGBA") < 0 ? line.IndexOf(' ') : line.IndexOf(" RGBA"));
			drawn[key] = drawn.TryGetValue(key, out int n) ? n + 1 : 1;
		};
		Gizmos.onDraw += count;
		try
		{
			foreach (MonoBehaviour b in FindObjectsOfType<MonoBehaviour>())
			{
				owner = b.GetType().Name;
				Call(b, "OnDrawGizmos");
				if (b.gameObject == selected) Call(b, "OnDrawGizmosSelected");
			}
		}
		finally { Gizmos.onDraw -= count; }
		List<string> lines = drawn.OrderBy(d => d.Key).Select(d => d.Key + " x" + d.Value).ToList();
		foreach (var g in FindObjectsOfType<MeshFilter>().Where(f => f.sharedMesh != null && f.sharedMesh.vertexCount > 0).GroupBy(f => f.transform.root.name).OrderBy(g => g.Key))
			lines.Add("meshes built under " + g.Key + ": " + g.Count());
		lines.Add("spawned: " + FindObjectsOfType<Transform>().Count(t => t.name.StartsWith("spawned")));
		DrawableEnemyWave wave = FindObjectOfType<DrawableEnemyWave>();
		if (wave != null) lines.Add("wave spline: " + string.Join(" ", wave.wave.enemySpawner.spawnSpline.GetBezierPoints().Select(p => p.position.ToString())));
		string now = string.Join("\n", lines);
		if (now != m_last) Debug.Log("Scene view:\n" + now);
		m_last = now;
	}

	static void Call(MonoBehaviour b, string message)
	{
		MethodInfo m = b.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
		if (m != null) m.Invoke(b, null);
	}
}

/// <summary>The editor's level list window: the editor's project is a folder in the save folder (its Assets
/// folder is what Resources reads); it saves a list of the levels for a mode, then loads it back as the game does.</summary>
public class LevelListEditor : MonoBehaviour
{
	public string mode = "coop";

	void Start()
	{
		string project = Path.Combine(Application.persistentDataPath, "editor project");
		Directory.CreateDirectory(Path.Combine(project, "Assets", "Resources", SaveLoadLevel.GetLevelsFolder(), mode));
		Directory.SetCurrentDirectory(project);
		Engine.dataPath = Path.Combine(project, "Assets");
		LevelListSave list = new LevelListSave { "0", "1", "2" };
		SaveLoadLevelList.SaveLevelList(mode, list);
		Debug.Log("Level list saved: " + Path.GetFullPath(SaveLoadLevel.GetLevelPath() + mode + "/levelList.txt"));
		LevelListSave loaded = SaveLoadLevelList.LoadLevelList(mode + "/levelList");
		Debug.Log("Level list loaded: " + (loaded == null ? "none" : string.Join(", ", loaded)));
	}
}
