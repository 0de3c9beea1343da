/*
 * Builds in code the objects of the two scenes and the prefabs that the game looks up. Register
 * turns the state name into initialState and hands Engine the two builders; BuildGame reads
 * initialState when it runs. Every component goes through Add, which fills null serialized fields
 * the way loading a scene would. Visual and Drawn give objects a mesh filter and renderer. Prefabs
 * are made with Engine.CreateAsset, and many are also handed to Resources.Register under a path.
 * Objects are created in a fixed order, with TestSettings after Game.
 */
using System;
using System.Collections;
using System.Reflection;
using UnityEngine;
using lemon;
using lemon.flat;
using flatHeroes;

/// <summary>
/// The two scenes and the prefabs, as the engine loads them from the project's scene files: the boot scene
/// "preload" and the scene "game" with the game's singletons.
/// </summary>
public static partial class Scenes
{
	public static TestSettings.InitialState initialState = TestSettings.InitialState.Intro;

	/// <summary>Registers "preload" and "game"; initialState is TestSettings' state (a name of TestSettings.InitialState).</summary>
	public static void Register(string state = null)
	{
		// Names are matched ignoring case; a name that is not a state makes Enum.Parse throw.
		initialState = string.IsNullOrEmpty(state) ? TestSettings.InitialState.Intro : (TestSettings.InitialState)Enum.Parse(typeof(TestSettings.InitialState), state, true);
		Engine.RegisterScene("preload", BuildPreload);
		Engine.RegisterScene("game", BuildGame);
		RegisterStats();
		RegisterOptions();
		RegisterAI();
		RegisterTrailers();
	}

	public static void BuildPreload()
	{
		MainCamera("Main Camera");
		// Unlike the game scene's object of the same name, this one has no Lemon component.
		GameObject lemon = new GameObject("Lemon");
		Add<ShaderUtils>(lemon);
		Add<ActionTaskManager>(lemon);
		Add<TimeManager>(lemon);
		PreloadGameScene preload = Add<PreloadGameScene>(new GameObject("PreloadGameScene"));
		// The loading screen's progress circle is a drawn Circle on its own object.
		preload.loadProgressCircle = Visual<Circle>(new GameObject("load progress circle"));
	}

	public static void BuildGame()
	{
		GameObject publishing = new GameObject("Publishing");
		Publishing p = Add<Publishing>(publishing);
		// The Intro start counts as a final build; every other state counts as a development
		// build.
		p.build = initialState == TestSettings.InitialState.Intro ? Publishing.Build.Final : Publishing.Build.Development;
		p.content = Publishing.Content.Complete;
		p.distribution = Publishing.Distribution.Stable;
		p.allowUseKeyboard = true;
		p.expiryDate = false;
		p.versionNumber = 0.55f;
		// The chained assignment clears all three unlock flags.
		p.modesUnlocked = p.palletesUnlocked = p.levelsUnlocked = false;
		Add<PublishingComponents>(publishing);

		GameObject lemon = new GameObject("Lemon");
		Add<ShaderUtils>(lemon);
		Add<Lemon>(lemon);
		Add<ActionTaskManager>(lemon);
		Add<TimeManager>(lemon);
		Add<TrailTailManager>(lemon);
		Add<MenuInput>(new GameObject("MenuInput"));
		Add<KonamiCode>(lemon);

		GameObject camera = MainCamera("Main Camera");
		// Placed 9.55 units behind the origin on Z, facing it with the default rotation.
		camera.transform.position = Vector3.back * 9.55f;
		Add<CameraManager>(camera);

		GamePrefabs prefabs = Add<GamePrefabs>(new GameObject("GamePrefabs"));
		BuildPrefabs(prefabs);

		Add<StyleManager>(new GameObject("StyleManager"));

		GameObject sound = new GameObject("Sound");
		Add<SoundLibrary>(sound);
		Add<SongsLibrary>(sound);
		Add<MusicManager>(sound);
		Add<SoundEffectPlayer>(sound);

		BuildCoop();
		// Add has already set this null array to an empty one; it is replaced here by numPlayers
		// empty slots.
		Add<PlayerManager>(new GameObject("PlayerManager")).allPlayers = new PlayerStats[PlayerManager.numPlayers];
		Add<EnemyManager>(new GameObject("EnemyManager"));
		Add<ReplayManager>(new GameObject("ReplayManager"));
		Scenario(new GameObject("ScenarioArea"));
		Visual<BackgroundFill>(new GameObject("Background"));
		Add<AIHelper>(new GameObject("AIHelper"));

		GameObject managers = new GameObject("Managers");
		Add<ModifierManager>(managers);
		Add<AddOnManager>(managers);
		Add<LevelManager>(managers);
		Add<UnlockableManager>(managers);
		Add<OnlineLeaderboards>(managers);
		Add<PoolPreloadManager>(managers);
		Add<QualityManager>(managers);
		Add<PostOnTwitter>(managers);
		Add<SteamManager>(new GameObject("SteamManager"));
		Add<PauseManager>(new GameObject("PauseManager"));
		Add<ScreenshotUtils>(new GameObject("ScreenshotUtils"));
		FPSCounter fps = Add<FPSCounter>(new GameObject("FPSCounter"));
		// A plain child, not an asset, holds the counter's GUIText.
		Child(fps.gameObject, "fps text", false).AddComponent<GUIText>();

		Visual<GameHUD>(new GameObject("GameHUD"));
		Visual<OptionsMenu>(new GameObject("OptionsMenu"));
		Visual<VersionLabel>(new GameObject("VersionLabel"));
		Visual<PlayerCursor>(new GameObject("PlayerCursor"));
		FastForwardIconManager fastForward = Add<FastForwardIconManager>(new GameObject("FastForwardIconManager"));
		fastForward.fastForwardIcon = Visual<FastForwardIcon>(Child(fastForward.gameObject, "fast forward icon", false));

		Game game = Add<Game>(new GameObject("Game"));
		game.WaveExpansionEffectPrefab = Visual<WaveExpansionEffect>(Engine.CreateAsset("WaveExpansionEffect"));
		game.startCountDownPrefab = Add<StartCountDown>(Engine.CreateAsset("StartCountDown"));
		Add<FHAchievementManager>(new GameObject("FHAchievementManager"));

		// Last, so that its Start comes after Game's, which loads the scenario it sizes.
		TestSettings settings = Add<TestSettings>(new GameObject("TestSettings"));
		settings.initialState = initialState;
		// Replays are recorded only when the RECORD_REPLAYS variable is exactly "1".
		settings.recordReplay = Environment.GetEnvironmentVariable("RECORD_REPLAYS") == "1";
		// Wave and trial starts begin at level index 1.
		if (initialState == TestSettings.InitialState.GameWaves || initialState == TestSettings.InitialState.GameTrials) settings.levelIndex = 1;
		if (settings.trailerStage) settings.defaultNumberOfPlayers = 4;
		BuildVersus();
	}

	/// <summary>The prefabs that GamePrefabs holds, also given to Resources.Load under the paths the code loads them by.</summary>
	static void BuildPrefabs(GamePrefabs prefabs)
	{
		prefabs.shape = Visual<Shape>(Engine.CreateAsset("shape"));
		prefabs.circlePrefab = Visual<Circle>(Engine.CreateAsset("circle"));
		prefabs.circleElasticPrefab = Visual<CircleElastic>(Engine.CreateAsset("circleElastic"));
		prefabs.textMeshCorbetRegular = Text("simple3DTextRegular");
		prefabs.textOpenSansLight = Text("simple3DTextLight");
		prefabs.textMeshComicSans = Text("simple3DTextComicSans");
		// These two fonts are only registered under their paths and are not kept in GamePrefabs.
		Text("simple3DTextSemiBold");
		Text("simple3DTextFancyFont");
		prefabs.playerPrefab = Player();
		prefabs.scenarioPrefab = Scenario(Engine.CreateAsset("scenario"));
		prefabs.gettingAwesomeParticle = Visual<GettingAwesomeParticle>(Engine.CreateAsset("gettingAwesomeParticle"));
		prefabs.gettingAwesomeParticle.circleElastic = Visual<CircleElastic>(Child(prefabs.gettingAwesomeParticle.gameObject, "circle elastic"));
		prefabs.playCountDown = CountDown();
		prefabs.gifMovie = new MovieTexture();
		prefabs.trailerMovie = new MovieTexture();
		// Each of these paths gets a bare drawn object registered under it.
		foreach (string path in new[] { "simplePlane", "PivotedQuad", "spring", "brush", "toolIcon", "gamepadIcon" }) Resources.Register(path, Drawn(Engine.CreateAsset(path)));
		// The player trail has two widths of 0.05 and is drawn with the alpha-blended particle
		// shader.
		TrailTail trail = Add<TrailTail>(Engine.CreateAsset("playerTrail"));
		trail.trailWidths = new float[] { 0.05f, 0.05f };
		trail.trailMaterial = new Material(Shader.Find("Particles/Alpha Blended"));
		Resources.Register("playerTrail", trail.gameObject);
		Resources.Register("circle", prefabs.circlePrefab.gameObject);
		Resources.Register("triangle", Visual<Triangle>(Engine.CreateAsset("triangle")).gameObject);
		// The volley ball gets a physics body and a trail child twice as wide as the player's
		// trail.
		GameObject ball = Drawn(Engine.CreateAsset("volleyBall"));
		ball.AddComponent<SphereCollider>();
		ball.AddComponent<Rigidbody>();
		Add<VolleyBall>(ball).c_trailTail = Add<TrailTail>(Child(ball, "trail"));
		// GetComponentInChildren finds the child's TrailTail, since the ball object itself has
		// none.
		ball.GetComponentInChildren<TrailTail>().trailWidths = new float[] { 0.1f, 0.1f };
		Resources.Register("flatBall/volleyBall", ball);
		GameObject goal = Drawn(Engine.CreateAsset("flatGoal"));
		// The goal's box is a trigger, so balls pass through it and raise trigger events.
		goal.AddComponent<BoxCollider>().isTrigger = true;
		Add<FlatBallGoal>(goal);
		Resources.Register("flatBall/flatGoal", goal);
		Resources.Register("SquareExpansion", Visual<ShapeExpansion>(Engine.CreateAsset("SquareExpansion")).gameObject);
		// Registered last, once Player has built the full object above.
		Resources.Register("player", prefabs.playerPrefab.gameObject);
	}

	/// <summary>The hero: PlayerStats with the components it and PlayerController look up, the visual parts as children.</summary>
	static PlayerStats Player()
	{
		GameObject go = Engine.CreateAsset("player");
		go.AddComponent<MeshFilter>();
		go.AddComponent<MeshRenderer>();
		go.AddComponent<BoxCollider>();
		go.AddComponent<Rigidbody>();
		PlayerStats player = Add<PlayerStats>(go);
		// Each c_ field points at the component added on the same line or just above.
		player.c_rigidBody = go.GetComponent<Rigidbody>();
		player.c_playerMovement = Add<PlayerMovement>(go);
		player.c_playerController = Add<PlayerController>(go);
		player.c_playerInput = Add<lemon.PlayerInput>(go);
		player.c_dieAndRespawn = Add<DieAndRespawn>(go);
		player.c_multikillListener = Add<MultikillListener>(go);
		player.c_playerExperience = Add<PlayerExperience>(go);
		player.c_playerSymbolsManager = Add<PlayerSymbolsManager>(go);
		player.c_replayablePlayer = Add<ReplayablePlayer>(go);
		player.c_playerRocket = Add<PlayerRocket>(go);
		player.c_playerSummoning = Add<PlayerSummoning>(go);
		player.c_playerTaunt = Add<PlayerTaunt>(go);
		player.c_playerGhost = Add<PlayerGhost>(go);
		player.c_playerScoreText = Add<PlayerScoreText>(go);
		player.c_shield = Add<Shield>(go);
		player.c_charge = Visual<Charge>(Child(go, "charge"));
		player.c_charge.c_shape = Visual<Shape>(Child(player.c_charge.gameObject, "charge shape"));
		go.tag = PlayerStats.playerTag;
		go.layer = LayerMask.NameToLayer("Player");
		// The attack circle shares the player's layer and is a trigger sphere tagged AttackCircle.
		GameObject attack = Child(go, "attack circle");
		attack.tag = "AttackCircle";
		attack.layer = go.layer;
		attack.AddComponent<SphereCollider>().isTrigger = true;
		player.c_attackCircle = Visual<AttackCircle>(attack);
		player.c_rangeAttack = Visual<RangeAttack>(Child(go, "range attack"));
		// Both fields point at the same RangeAttack.
		player.rangeAttack = player.c_rangeAttack;
		player.c_speedLines = Visual<SpeedLines>(Child(go, "speed lines"));
		player.c_spawnPreview = Visual<SpawnPreview>(Child(go, "spawn preview"));
		PlayerPulseEffects pulse = Visual<PlayerPulseEffects>(Child(go, "pulse effects"));
		pulse.c_circle = Visual<Circle>(Child(pulse.gameObject, "circle"));
		pulse.c_borderCircle = Visual<Circle>(Child(pulse.gameObject, "border circle"));
		pulse.c_roundedQuad = Visual<RoundedQuad>(Child(pulse.gameObject, "rounded quad"));
		player.c_playerPulseEffects = pulse;
		player.c_dashParticles = Child(go, "dash particles").AddComponent<ParticleSystem>();
		// PlayerMovement and PlayerStats share the one dash particle system.
		player.c_playerMovement.dashParticles = player.c_dashParticles;
		// Death chunks are separate assets with their own collider and body; the rounded one is
		// also drawn as a RoundedQuad.
		player.c_dieAndRespawn.chunkPrefab = Chunk("chunk").gameObject;
		player.c_dieAndRespawn.chunkPrefabRounded = Visual<RoundedQuad>(Chunk("rounded chunk").gameObject).gameObject;
		return player;
	}

	static PlayerChunk Chunk(string name)
	{
		GameObject go = Drawn(Engine.CreateAsset(name));
		go.AddComponent<BoxCollider>();
		go.AddComponent<Rigidbody>();
		return Add<PlayerChunk>(go);
	}

	static PlayCountDown CountDown()
	{
		PlayCountDown countDown = Add<PlayCountDown>(Engine.CreateAsset("playCountDown"));
		GameObject go = countDown.gameObject;
		// Each countdown part is a drawn child asset.
		countDown.m_playIcon = Visual<Shape>(Child(go, "play icon"));
		countDown.m_squareBoneA = Visual<Shape>(Child(go, "square bone A"));
		countDown.m_squareBoneB = Visual<Shape>(Child(go, "square bone B"));
		countDown.m_waveCircleA = Visual<Circle>(Child(go, "wave circle A"));
		countDown.m_auxCircle = Visual<Circle>(Child(go, "aux circle"));
		return countDown;
	}

	static ScenarioArea Scenario(GameObject go)
	{
		// The body is kinematic, so forces and collisions don't move the scenario.
		go.AddComponent<Rigidbody>().isKinematic = true;
		ScenarioArea area = Add<ScenarioArea>(go);
		area.c_scenarioPlatforms = Add<ScenarioPlatforms>(go);
		area.c_scenarioBehaviour = Add<ScenarioBehaviour>(go);
		return area;
	}

	static GameObject MainCamera(string name)
	{
		GameObject go = new GameObject(name);
		go.tag = "MainCamera";
		// Field of view is 30 degrees; the MainCamera tag is what Camera.main finds.
		go.AddComponent<Camera>().fieldOfView = 30f;
		go.AddComponent<AudioListener>();
		return go;
	}

	static TextMesh Text(string path)
	{
		GameObject go = Engine.CreateAsset(path);
		go.AddComponent<MeshRenderer>();
		TextMesh text = go.AddComponent<TextMesh>();
		// TextMesh is added directly rather than through Add, so its text is set to empty here.
		text.text = "";
		Resources.Register(path, go);
		return text;
	}

	static GameObject Child(GameObject parent, string name, bool asset = true)
	{
		// By default the child is made with Engine.CreateAsset; false makes a plain GameObject.
		GameObject go = asset ? Engine.CreateAsset(name) : new GameObject(name);
		go.transform.parent = parent.transform;
		return go;
	}

	/// <summary>A drawn component: mesh filter and renderer, then the component.</summary>
	static T Visual<T>(GameObject go) where T : Component
	{
		// Drawn runs first, so the mesh filter and renderer are already on the object when the
		// component is added.
		return Add<T>(Drawn(go));
	}

	static GameObject Drawn(GameObject go)
	{
		// Only missing parts are added, so Drawn on an object that already has them adds nothing;
		// a new empty mesh fills the filter.
		if (go.GetComponent<MeshFilter>() == null) go.AddComponent<MeshFilter>().sharedMesh = new Mesh();
		if (go.GetComponent<MeshRenderer>() == null) go.AddComponent<MeshRenderer>();
		return go;
	}

	/// <summary>Adds the component with its serialized fields as a loaded scene holds them: strings, arrays,
	/// lists and [Serializable] classes are never null there.</summary>
	public static T Add<T>(GameObject go) where T : Component
	{
		// Fields are filled only after AddComponent returns, so code that runs inside AddComponent
		// sees them unfilled.
		T c = go.AddComponent<T>();
		Deserialized(c);
		return c;
	}

	static void Deserialized(object o)
	{
		// Walks from the component's own type up through its bases, stopping at types from Unity's
		// own assembly; DeclaredOnly visits each field once, in the type that declares it.
		for (Type t = o.GetType(); t != null && t.Assembly != typeof(GameObject).Assembly; t = t.BaseType)
			foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				// Skipped: readonly fields, fields already set by an initializer, private fields
				// without SerializeField, and NonSerialized ones. Value-type fields are never
				// null, so they are skipped too.
				if (f.IsInitOnly || f.GetValue(o) != null || (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) || f.GetCustomAttribute<NonSerializedAttribute>() != null) continue;
				Type ft = f.FieldType;
				// Strings become "", one-dimensional arrays become empty arrays and List<T> an
				// empty list; multi-dimensional arrays, other collections and UnityEngine.Object
				// references stay null.
				if (ft == typeof(string)) f.SetValue(o, "");
				else if (ft.IsArray && ft.GetArrayRank() == 1) f.SetValue(o, Array.CreateInstance(ft.GetElementType(), 0));
				else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(System.Collections.Generic.List<>)) f.SetValue(o, Activator.CreateInstance(ft));
				else if (ft.IsClass && !typeof(UnityEngine.Object).IsAssignableFrom(ft) && ft.GetCustomAttribute<SerializableAttribute>() != null && !ft.IsAbstract && ft.GetConstructor(Type.EmptyTypes) != null && !typeof(Delegate).IsAssignableFrom(ft))
				{
					// The new instance is not walked in turn, so its own null fields stay null.
					object v = Activator.CreateInstance(ft);
					f.SetValue(o, v);
				}
			}
	}
}
