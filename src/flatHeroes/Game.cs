/*
 * Boots the game and owns the match lifecycle. Start sets up platform and test settings, then
 * builds managers, scenario objects, game modes and meta modes, either spread over frames by the
 * ParallelLoad coroutine or all at once by NormalLoad, and then picks the first screen.
 * GenerateActions assembles reusable action lists for starting, stopping and restarting a match.
 * SkipGame, Deactivate, DeactivateStayScenario and RestartGame combine those lists with side
 * effects that run at once. The current Mode and MetaMode pick entries of the static modes and
 * metaModes arrays and publish them through GameMode.current and GameMetaMode.current, and
 * everything reaches the single instance through Get, so nothing may run before Awake.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using Steamworks;
using flatHeroes.Maps;
using flatHeroes.Enemies;
using lemon;
using lemon.language;
using lemon.flat;
using lemon.statistics;
using Action = lemon.Action;
using Event = lemon.Event;

namespace flatHeroes
{
	/// <summary>
	/// Expected once in the scene: Awake stores the instance in ms_instance, and a second instance
	/// would replace the first.
	/// </summary>
	public class Game : MonoBehaviour
	{
		/// <summary>
		/// Count is both the size of the modes array and, during loading, a value that matches no
		/// real mode, so the next SetMode call always assigns.
		/// </summary>
		public enum Mode
		{
			Zones,
			DeathMatch,
			Runner,
			Catch,
			FlatBall,
			Challenges,
			TrialsSingle,
			Coop,
			Count
		}

		[SerializeField]
		public float pickUpAppearTime = 8;
		[SerializeField]
		public float timeBetweenPickUp = 25;
		[SerializeField]
		public bool showHud = true;
		/// <summary>
		/// Changed only through SetState, which also pushes the value to every player controller.
		/// </summary>
		private Game.State m_state;
		/// <summary>
		/// As with Mode, Count sizes the metaModes array and serves as a reset value during
		/// loading.
		/// </summary>
		public enum MetaMode
		{
			Transparent = 0,
			QuickMatch,
			Party,
			Count
		}

		private Game.MetaMode m_metaMode;

		public enum State
		{
			Menu,
			InGame,
			Results
		}

		/// <summary>
		/// RestartGame sets Restart; the field is public, so other values are assigned from outside
		/// this class.
		/// </summary>
		public enum StartMode
		{
			FromMenu,
			Restart,
			Count
		}

		/// <summary>
		/// Holds its default, Zones, until loading resets it to Count and then selects Coop.
		/// </summary>
		public Game.Mode mode { get; private set; }
		public Game.StartMode startMode;
		/// <summary>
		/// Static and created lazily by CreateMatchSetup, so one MatchSetup is shared through the
		/// static matchSetup accessor.
		/// </summary>
		private static MatchSetup ms_matchSetup;
        /// <summary>
        /// Static, so the nested DeactivateAction can use it directly; it is filled by
        /// FindObjectOfType during loading.
        /// </summary>
        private static ScenarioArea m_scenarioArea;
        private PlayerManager m_playerManager;
        public WaveExpansionEffect WaveExpansionEffectPrefab;
        public StartCountDown startCountDownPrefab;
        /// <summary>
        /// Instance created from startCountDownPrefab during loading; the static startCountDown
        /// accessor returns it.
        /// </summary>
        public StartCountDown m_startCountDown;
        private PickUp m_pickUp;
        private WaveExpansionEffect m_WaveExpansionEffect;
        /// <summary>
        /// Four winner squares, indices 0 to 3, built during loading and hidden or reset by the
        /// start, restart and deactivate paths.
        /// </summary>
        private WinerSquare[] m_winnerMark;
        [SerializeField]
        public bool showAddOnIcons = true;
        /// <summary>
        /// Created empty by GenerateBaseActions before loading and filled later by GenerateActions,
        /// so any reference taken early through StartGame() sees the final content.
        /// </summary>
        private ActionList m_startGame;
        private ActionList m_restartGame;
        /// <summary>
        /// A single shared parallel list that several teardown paths add as a child; it undoes the
        /// in-game setup done by the start list.
        /// </summary>
        private ActionParallelList m_deactivateGameObjects;
        private ActionParallelList m_stopGame;
        /// <summary>
        /// Kept so that RestartGame can hand the same action to GameMetaMode.centerAction while the
        /// restart list also runs it.
        /// </summary>
        private PlacePlayersOnCenter m_resetPlacePlayersOnCenter;
        private Action m_modeAction;
		private GameHUD m_gameHUD;
		private Leaderboard m_leaderboard;
		/// <summary>
		/// Updated by Unity's OnApplicationFocus callback and read through the static
		/// applicationFocus property.
		/// </summary>
		private bool m_applicationFocus = true;
		[SerializeField]
		public bool unitySplashScreenActive = true;
		[HideInInspector]
		[SerializeField]
		public bool quickStart;
        private RequestSteamGameStats m_requestSteamGameStats;
        /// <summary>
        /// Filled by the Steam stats request started at the end of Start; it is public so other
        /// code can read the result.
        /// </summary>
        public PetitionChecker<RequestSteamGameStats.Stats> m_steamGameStats;

        private static Game ms_instance;

        private Emitter emitter;
        private ChunksExplodeOriginAction m_chunksExplodeAction;

        private void Awake()
        {
            // The seed is the current second times the current minute, so it ranges from 0 to 3481
            // (59 × 59). At 10:05:07 the seed is 7 × 5 = 35, and any time whose minute or second
            // is 0 gives a seed of 0.
            UnityEngine.Random.InitState(DateTime.Now.Second * DateTime.Now.Minute);
            // Set in Awake, before any Start runs, so Get works from every Start method in the
            // scene.
            ms_instance = this;
        }

        private void Start()
        {
            Cursor.visible = false;

            // When TimeManager.IsAprilsFoolDay returns true, the text font, title style and button
            // icon border factor are switched globally before any UI is built.
            if(TimeManager.IsAprilsFoolDay())
            {
                TextObject.forceFont = FontType.ComicSans;
                StyleManager.useComicSansWithoutControl = true;
                StyleManager.titleStyle = FlatHeroesTitle.Style.Comic;
                ButtonIcon.Symbol.borderThicknessFactor = 2;
            }

            // Final builds reset TestSettings, so values stored there cannot steer a released
            // build.
            if(Publishing.Get().build == Publishing.Build.Final)
            {
                TestSettings.Get().Reset();
            }

            // Enables or disables all controller maps of Rewired player 4 to match Publishing's
            // allowUseKeyboard flag.
            if(!Publishing.Get().allowUseKeyboard)
            {
                Rewired.ReInput.players.GetPlayer(4).controllers.maps.SetAllMapsEnabled(false);
            }
            else
                Rewired.ReInput.players.GetPlayer(4).controllers.maps.SetAllMapsEnabled(true);

			// Must run before loading, so that m_startGame exists when StartGame() is called below
			// or inside ParallelLoad.
			GenerateBaseActions();

			SaveGameManager saveGameManager = new SaveGameManager();
			saveGameManager.Init();

			LocalizationManager localizationManager = new LocalizationManager();
			localizationManager.Init();

			PauseManager.Create();       

			// The player manager is set up before the HUD, which reads the full player list just
			// below.
			m_playerManager = PlayerManager.main;
			m_playerManager.Init(GameManagersSet.main);
			
			FastForwardIconManager.Get().Init();

			BackgroundFill.Get().SetColor(StyleManager.Get().GetBackgroundColour());
			MusicManager.Get().Init();
			Intro.Create();

			// FindObjectOfType requires a GameHUD in the scene; the HUD stays disabled until the
			// start list activates its scripts.
			m_gameHUD = FindObjectOfType(typeof(GameHUD)) as GameHUD;
			m_gameHUD.Init(m_playerManager.GetAllPlayers());
			m_gameHUD.enabled = false;

			OnlineLeaderboards.Get().Init();

			GameStats.OnGameStarts();
			
			// Gameobjects that require some time to be instantiated.
			ParallelLoadManager.Create();

			// Non-development builds and the development Intro state load through the ParallelLoad
			// coroutine, which starts 1.5 s later, unless avoidParallelLoad is set. Every other
			// case loads at once, so the development shortcuts below can call SetMode and
			// StartGame immediately.
			if((Publishing.Get().build != Publishing.Build.Development) || (TestSettings.Get().initialState == TestSettings.InitialState.Intro))
			{
				if(TestSettings.Get().avoidParallelLoad == false)
				{
					
					CoroutineAction coroutine = new CoroutineAction(ParallelLoad());
					DelayedAction delayedAction = new DelayedAction(coroutine, 1.5f);
					delayedAction.Execute();
				}
				else
				{
					// On the synchronous path LateInit follows loading directly; the coroutine
					// calls LateInit itself at its end.
					NormalLoad();
					m_playerManager.LateInit();
				}
			}
			else
			{
				NormalLoad();
				m_playerManager.LateInit();
			}		


			// A general player id named "-" is created on every launch, then given a Twitter
			// handle and a Steam id when those services are available.
			FHPlayerID.general = new FHPlayerID(null);
			FHPlayerID.general.SetName("-");


			PostOnTwitter postOnTwitter = PostOnTwitter.Get();
			if(postOnTwitter != null)
			{
				// The handle gets an "@" prefix and is set only when no Twitter id is stored yet
				// and PostOnTwitter reports it can tweet.
				if(FHPlayerID.general.twitterID == null && postOnTwitter.currentState == PostOnTwitter.State.CanTweet)
				{
					FHPlayerID.general.SetTwitterHandle(postOnTwitter.userID, "@" + postOnTwitter.userHandle);
				}
			}

			if(SteamManager.Initialized)
			{
				// Reads the local Steam id and persona name through Steamworks; skipped when
				// SteamManager did not initialise.
				FHPlayerID.general.SetSteamID(SteamUser.GetSteamID().ToString(), SteamFriends.GetPersonaName());
			}

            // Development builds jump to the state chosen in TestSettings. The checks run in order
            // and the first match wins, so trailerStage is read only when initialState matched
            // none of the earlier cases.
            if ((int)Publishing.Get().build == (int)Publishing.Build.Development)
            {
                if(TestSettings.Get().initialState == TestSettings.InitialState.Intro)
                {
                    Intro.Get().Execute();
                }
                else if(TestSettings.Get().initialState == TestSettings.InitialState.Menu)
                {
                    GameMenu.GetAction().Execute();
                }
                else if (TestSettings.Get().initialState == TestSettings.InitialState.GameBattle)
                {
                    this.SetMode(Game.Mode.DeathMatch);
                    StartGame().Execute();
                }
                else if (TestSettings.Get().initialState == TestSettings.InitialState.GameCatch)
                {
                    this.SetMode(Game.Mode.Catch);
                    StartGame().Execute();
                }
                else if (TestSettings.Get().initialState == TestSettings.InitialState.GameZones)
                {
                    this.SetMode(Game.Mode.Zones);
                    StartGame().Execute();
                }
                else if (TestSettings.Get().initialState == TestSettings.InitialState.GameRunner)
                {
                    this.SetMode(Game.Mode.Runner);
                    StartGame().Execute();
                }
                else if (TestSettings.Get().initialState == TestSettings.InitialState.GameWaves)
                {
                    // No SetMode call here, so the match starts in Coop, the mode that loading
                    // leaves selected.
                    StartGame().Execute();
                }
                else if (TestSettings.Get().initialState == TestSettings.InitialState.GameTrials)
                {
                    this.SetMode(Game.Mode.TrialsSingle);
                    StartGame().Execute();
                }
                else if(TestSettings.Get().initialState == TestSettings.InitialState.PartyScreen)
                {
                    PartyStagesScreen.Create();
                    PartyStagesScreen.Get().Execute();
                }
                else if(TestSettings.Get().trailerStage == true)
                {
                    Trailer demo = new Trailer();
                    demo.Execute();
                }
                else if ((TestSettings.Get().initialState == TestSettings.InitialState.LogoStageSmash) || (TestSettings.Get().initialState == TestSettings.InitialState.LogoStageFriends))
                {
                    this.SetMode(Game.Mode.DeathMatch);
                    StartGame().Execute();
                }
                else
                {
                    // Fallback when no development state matched: only an arrow shape is created
                    // and no screen is started.
                    GenericShape arrow = GenericShape.GenerateGameObject();
                    arrow.name = "arrow";
                    arrow.SetArrowMode(4, 0.5f, 0.2f, 0.4f, 4);
                }
            }
            else if (Publishing.Get().distribution == Publishing.Distribution.SurvivalDemo)
            {
                // The demo is fixed to the Challenges mode at level index 4 before the intro runs;
                // when modes are not filled yet, the parallel load applies this once they are.
                if (modes != null)
                {
                    matchSetup.metaMode = MetaMode.Transparent;
                    matchSetup.mode = Game.Mode.Challenges;
                    SetMode(Mode.Challenges);
                    matchSetup.mode = Mode.Challenges;
                    matchSetup.levelIndex = 4;
                }

                Intro.Get().Execute();
            }
            else
            {
                // Stays null unless the beta message is enabled; in that case the intro runs only
                // after the popup, shown 0.1 s later, has completed.
                ActionList nextAction = null;

                if(Publishing.Get().betaMessage == true)
                {
                    PopUpMessageBeta popUpMessage = PopUpMessageBeta.GenerateGameObject();

                    if(nextAction == null)
                    {
                        nextAction = new ActionList();
                    }
                    nextAction.Add(new DelayedAction(popUpMessage.Show(), 0.1f));
                }
                else if(PlayerPrefs.GetInt("SaveStats", -1) == -1)
                {
                    GameStats.sendStats = true;
                }

                if(nextAction != null)
                {
                    nextAction.Add(new ExecuteAction(Intro.Get()));
                    nextAction.Execute();
                }
                else
                {
                    Intro.Get().Execute();
                }
            }
            
            // Dispatched as soon as Start ends, which on the parallel path is before the coroutine
            // has finished creating modes and screens.
            onGameInitialized.Dispatch();

            // Starts the Steam game stats request; its result is collected in m_steamGameStats.
            m_steamGameStats = new PetitionChecker<RequestSteamGameStats.Stats>(new RequestSteamGameStats.Stats());
            m_requestSteamGameStats = new RequestSteamGameStats(m_steamGameStats);
            m_requestSteamGameStats.Execute();
        }

        //Coroutine to not involve managing threads to load the game.
        private IEnumerator ParallelLoad()
        {
            // Each yield return null ends the current frame, so the work below is spread over many
            // frames; this first yield pushes everything back one more frame after the delayed
            // start.
            yield return null;            

			UnlockableManager.Get().Init();

			if(TimeManager.IsAprilsFoolDay())
			{
				Intro.Get().onEnterMenu.Add(UnlockableManager.checkUnlocksAndShowMessageAction);
			}

			yield return null;
            // Each square is parked at (1000, 1000, 0), inactive and with no target, until a match
            // result uses it.
            m_winnerMark = new WinerSquare[4];
            for (int i = 0; i < m_winnerMark.Length; i++)
            {
                WinerSquare winnerMark = WinerSquare.GenerateGameObject();
                winnerMark.name = "winnerMark player " + i;
                winnerMark.Init();
                winnerMark.SetTarget(null);
                winnerMark.transform.position = new Vector3(1000, 1000, 0);
                winnerMark.gameObject.SetActive(false);
                winnerMark.enabled = true;
                m_winnerMark[i] = winnerMark;
            }

            yield return null;
            //Create the wave expansion
            m_WaveExpansionEffect = Instantiate(WaveExpansionEffectPrefab);
            m_WaveExpansionEffect.Init("SquareExpansion");
            m_WaveExpansionEffect.enabled = false;

            yield return null;
            //Init the leaderboard
            m_leaderboard = new Leaderboard();

            yield return null;
            //Create the countdown start game
            m_startCountDown = Instantiate(startCountDownPrefab);
            m_startCountDown.Init();

            yield return null;
			//Add winning marks to palete change
			for (int i = 0; i < m_winnerMark.Length; i++)
			{
				ChangeColorPaletteAction.Get().AddTwoSided(m_winnerMark[i].sidedMesh);
			}
           
            yield return null;
            // The scenario area must exist before the palette registration and the pickup
            // parenting below.
            m_scenarioArea = FindObjectOfType(typeof(ScenarioArea)) as ScenarioArea;
            m_scenarioArea.Init();
            m_scenarioArea.enabled = false;

            yield return null;
            //Add palette change action;
            if (TestSettings.Get().allowChangePaletteOnGame)
            {
                // Live walls 0 to 3 follow the Player1 to Player4 colours only when
                // allowChangePaletteOnGame is set; the replica walls below are always registered.
                ChangeColorPaletteAction.Get().AddLemonObject(m_scenarioArea.GetWall(0), Palette.ColorType.Player1);
                ChangeColorPaletteAction.Get().AddLemonObject(m_scenarioArea.GetWall(1), Palette.ColorType.Player2);
                ChangeColorPaletteAction.Get().AddLemonObject(m_scenarioArea.GetWall(2), Palette.ColorType.Player3);
                ChangeColorPaletteAction.Get().AddLemonObject(m_scenarioArea.GetWall(3), Palette.ColorType.Player4);
            }
            ChangeColorPaletteAction.Get().AddRendererShader(m_scenarioArea.replica.GetWall(0).GetComponent<Renderer>(), Palette.ColorType.Player1);
            ChangeColorPaletteAction.Get().AddRendererShader(m_scenarioArea.replica.GetWall(1).GetComponent<Renderer>(), Palette.ColorType.Player2);
            ChangeColorPaletteAction.Get().AddRendererShader(m_scenarioArea.replica.GetWall(2).GetComponent<Renderer>(), Palette.ColorType.Player3);
            ChangeColorPaletteAction.Get().AddRendererShader(m_scenarioArea.replica.GetWall(3).GetComponent<Renderer>(), Palette.ColorType.Player4);

            yield return null;

            m_pickUp = PickUp.GenerateObject();
            m_pickUp.transform.parent = m_scenarioArea.transform;
            m_pickUp.enabled = false;

            yield return null;
            //Creates the game meta modes
            metaModes = new GameMetaMode[(int)Game.MetaMode.Count];
            metaModes[(int)Game.MetaMode.Transparent] = new TransparentMetaMode();
            metaModes[(int)Game.MetaMode.Party] = new PartyMetaMode();
            metaModes[(int)Game.MetaMode.QuickMatch] = new QuickMatchMetaMode();

            //Creates the game modes
            modes = new GameMode[(int)Game.Mode.Count];
            modes[(int)Game.Mode.Coop] = new CoopWaves();

            yield return null;
            modes[(int)Game.Mode.DeathMatch] = new VersusMultiplayer();

            yield return null;
            modes[(int)Game.Mode.Catch] = new CatchVersus();

            yield return null;
            modes[(int)Game.Mode.Runner] = new RunnerVersus();

            yield return null;
            modes[(int)Game.Mode.Zones] = new ZonesVersus();

            yield return null;
            modes[(int)Game.Mode.TrialsSingle] = new TrialsSingle();            

            yield return null;
            modes[(int)Game.Mode.Challenges] = new ChallengeMode();

            yield return null;
            modes[(int)Game.Mode.FlatBall] = new FlatBallMultiplayer();

            yield return null;
			// Placed after the modes array is built, because SetMode and the demo settings just
			// after it use both modes and matchSetup.
			CreateMatchSetup();

			yield return null;
            // Resetting to Count defeats the equality checks in SetMode and SetMetaMode. With the
            // default values Zones and Transparent, SetMetaMode(Transparent) would otherwise
            // return early and leave GameMetaMode.current unset.
            mode = Game.Mode.Count;
            m_metaMode = Game.MetaMode.Count;
            SetMode(Game.Mode.Coop);
            SetMetaMode(Game.MetaMode.Transparent);
            // Repeats the demo setup from Start, because on the parallel path modes was still null
            // when Start checked it.
            if (Publishing.Get().build != Publishing.Build.Development && Publishing.Get().distribution == Publishing.Distribution.SurvivalDemo)
            {
                matchSetup.metaMode = MetaMode.Transparent;
                matchSetup.mode = Game.Mode.Challenges;
                SetMode(Mode.Challenges);
                matchSetup.mode = Mode.Challenges;
                matchSetup.levelIndex = 4;
            }
            // The number of active players comes from TestSettings.defaultNumberOfPlayers.
            m_playerManager.SetNumActivePlayers(TestSettings.Get().defaultNumberOfPlayers);

			yield return null;
			ModifierManager.Get().Init();
			yield return null;
			AddOnManager.Get().Init();
			yield return null;
            // GenerateActions needs the scenario area, wave effect, HUD, countdown and winner
            // squares created above, and it counts players, so it runs after the player manager is
            // set up.
            GenerateActions();

			yield return null;
            GameManagersSet.Init();

			yield return null;
            LevelManager.Get().Init();
			yield return null;
            //Init the options screen after the level manager because it depends on that.
            OptionsMenu.Get().Init();

			yield return null;
			VersionLabel.Get().Init();

			yield return null;
			UnlockItemMessage.Create();

			yield return null;
            ScoreScreen.Create();

			MatchToMatchTransition.Create();


			yield return null;
			CoopFailScreen.Create();

			yield return null;
			if(TestSettings.Get().finishWaveWithLogo == true)
				CoopClearScreen.Create(CoopClearScreen.Mode.ShowLogo, GameManagersSet.main);
			else
				CoopClearScreen.Create(CoopClearScreen.Mode.FinishLevel, GameManagersSet.main);

			// Marks the game part of loading as done for ParallelLoadManager; LateInit follows one
			// frame later.
			ParallelLoadManager.Get().SetLoaded(ParallelLoadManager.ItemsToLoad.Game);
			yield return null;
			m_playerManager.LateInit();
			yield return null;
            Debug.Log("Finished parallel load");
        }

		/// <summary>
		/// Performs the same setup as ParallelLoad in a single call without yielding, for paths
		/// where Start needs everything ready immediately.
		/// </summary>
		private void NormalLoad()
		{
			UnlockableManager.Get().Init();
			
			if(TimeManager.IsAprilsFoolDay())
			{
				Intro.Get().onEnterMenu.Add(UnlockableManager.checkUnlocksAndShowMessageAction);
			}
			
			m_winnerMark = new WinerSquare[4];
			for (int i = 0; i < m_winnerMark.Length; i++)
			{
				WinerSquare winnerMark = WinerSquare.GenerateGameObject();
				winnerMark.name = "winnerMark player" + i;
				winnerMark.Init();
				winnerMark.SetTarget(null);
				winnerMark.transform.position = new Vector3(1000, 1000, 0);
				winnerMark.gameObject.SetActive(false);
				winnerMark.enabled = true;
				m_winnerMark[i] = winnerMark;
			}


			//Create the wave expansion
			m_WaveExpansionEffect = Instantiate(WaveExpansionEffectPrefab);
			m_WaveExpansionEffect.Init("SquareExpansion");
			m_WaveExpansionEffect.enabled = false;

			//Init the leaderboard
			m_leaderboard = new Leaderboard();

			//Create the countdown start game
			m_startCountDown = Instantiate(startCountDownPrefab);
			m_startCountDown.Init();

			//Add winning marks to palete change
			for (int i = 0; i < m_winnerMark.Length; i++)
			{
				ChangeColorPaletteAction.Get().AddTwoSided(m_winnerMark[i].sidedMesh);
			}

			m_scenarioArea = FindObjectOfType(typeof(ScenarioArea)) as ScenarioArea;
			m_scenarioArea.Init();
			m_scenarioArea.enabled = false;

			//Add palette change action;
			if(TestSettings.Get().allowChangePaletteOnGame)
			{
				ChangeColorPaletteAction.Get().AddLemonObject(m_scenarioArea.GetWall(0), Palette.ColorType.Player1);
				ChangeColorPaletteAction.Get().AddLemonObject(m_scenarioArea.GetWall(1), Palette.ColorType.Player2);
				ChangeColorPaletteAction.Get().AddLemonObject(m_scenarioArea.GetWall(2), Palette.ColorType.Player3);
				ChangeColorPaletteAction.Get().AddLemonObject(m_scenarioArea.GetWall(3), Palette.ColorType.Player4);
			}
			ChangeColorPaletteAction.Get().AddRendererShader(m_scenarioArea.replica.GetWall(0).GetComponent<Renderer>(), Palette.ColorType.Player1);
			ChangeColorPaletteAction.Get().AddRendererShader(m_scenarioArea.replica.GetWall(1).GetComponent<Renderer>(), Palette.ColorType.Player2);
			ChangeColorPaletteAction.Get().AddRendererShader(m_scenarioArea.replica.GetWall(2).GetComponent<Renderer>(), Palette.ColorType.Player3);
			ChangeColorPaletteAction.Get().AddRendererShader(m_scenarioArea.replica.GetWall(3).GetComponent<Renderer>(), Palette.ColorType.Player4);

			m_pickUp = PickUp.GenerateObject();
			m_pickUp.transform.parent = m_scenarioArea.transform;
			m_pickUp.enabled = false;
			//Creates the game meta modes
			metaModes = new GameMetaMode[(int)Game.MetaMode.Count];
			metaModes[(int)Game.MetaMode.Transparent] = new TransparentMetaMode();
			metaModes[(int)Game.MetaMode.Party] = new PartyMetaMode();
			metaModes[(int)Game.MetaMode.QuickMatch] = new QuickMatchMetaMode();
			SetMetaMode(Game.MetaMode.Transparent);


			//Creates the game modes
			modes = new GameMode[(int)Game.Mode.Count];
			modes[(int)Game.Mode.Coop] = new CoopWaves();
			modes[(int)Game.Mode.DeathMatch] = new VersusMultiplayer();
			modes[(int)Game.Mode.Catch] = new CatchVersus();

			modes[(int)Game.Mode.Runner] = new RunnerVersus();

			modes[(int)Game.Mode.Zones] = new ZonesVersus();

			modes[(int)Game.Mode.TrialsSingle] = new TrialsSingle();            

			modes[(int)Game.Mode.Challenges] = new ChallengeMode();

			modes[(int)Game.Mode.FlatBall] = new FlatBallMultiplayer();

			CreateMatchSetup();

			// As in ParallelLoad, both values are reset to Count so the calls below always assign
			// GameMode.current and GameMetaMode.current.
			m_metaMode = Game.MetaMode.Count;
			mode = Game.Mode.Count;
			SetMode(Game.Mode.Coop);
			SetMetaMode(Game.MetaMode.Transparent);
			m_playerManager.SetNumActivePlayers(TestSettings.Get().defaultNumberOfPlayers);

			ModifierManager.Get().Init();

			AddOnManager.Get().Init();

			GenerateActions();

			GameManagersSet.Init();

			LevelManager.Get().Init();

			//Init the options screen after the level manager because it depends on that.
			OptionsMenu.Get().Init();

			VersionLabel.Get().Init();
			
			UnlockItemMessage.Create();
			
			ScoreScreen.Create();
			
			MatchToMatchTransition.Create();
			
			CoopFailScreen.Create();
			
			if(TestSettings.Get().finishWaveWithLogo == true)
				CoopClearScreen.Create(CoopClearScreen.Mode.ShowLogo, GameManagersSet.main);
			else
				CoopClearScreen.Create(CoopClearScreen.Mode.FinishLevel, GameManagersSet.main);
            
			ParallelLoadManager.Get().SetLoaded(ParallelLoadManager.ItemsToLoad.Game);
            Debug.Log("Finished load");
		}

		/// <summary>
		/// Raised by the restart list between stopping the old match and running the start list
		/// again.
		/// </summary>
		public static Event retryEvent = new Event();

		/// <summary>
		/// One-shot action: its first Step sets the game state and returns Stopped, so it finishes
		/// in that same step.
		/// </summary>
		public class SetStateAction : Action
		{
			public Game.State state;

			public SetStateAction(Game.State state)
			{
				this.state = state;
			}

			override protected ActionStatus Step()
			{
				Game.Get().SetState(state);
				return ActionStatus.Stopped;
			}
		}

		/// <summary>
		/// Idempotent: only the first call creates the MatchSetup, and later calls keep the
		/// existing one.
		/// </summary>
		public static void CreateMatchSetup()
		{
			if(ms_matchSetup == null)
			{
				ms_matchSetup = new MatchSetup();
			}
		}

		/// <summary>
		/// Shows the unlock message for SpeedRunWorld1, using a fresh list.
		/// </summary>
		private void Hola0()
		{
			UnlockItemMessage unlockItemMessage = UnlockItemMessage.Get();

			unlockItemMessage.unlockedItems = new List<UnlockableManager.UnlockItem>();
			unlockItemMessage.unlockedItems.Add(UnlockableManager.UnlockItem.SpeedRunWorld1);

			
			unlockItemMessage.Show().Execute();
		}

		/// <summary>
		/// Shows the unlock message for two items, using a fresh list.
		/// </summary>
		private void Hola1()
		{
			UnlockItemMessage unlockItemMessage = UnlockItemMessage.Get();

			unlockItemMessage.unlockedItems = new List<UnlockableManager.UnlockItem>();
			unlockItemMessage.unlockedItems.Add(UnlockableManager.UnlockItem.GameModeZones);
			unlockItemMessage.unlockedItems.Add(UnlockableManager.UnlockItem.PaletteSteampunk);

			unlockItemMessage.Show().Execute();    
		}

		/// <summary>
		/// Adds PaletteSteampunk to the list UnlockItemMessage already holds and shows the message.
		/// </summary>
		private void Hola2()
		{
			UnlockItemMessage unlockItemMessage = UnlockItemMessage.Get();

			unlockItemMessage.unlockedItems.Add(UnlockableManager.UnlockItem.PaletteSteampunk);

			unlockItemMessage.Show().Execute();    
		}

		/// <summary>
		/// Only creates and names the empty start list; GenerateActions fills this same object
		/// later.
		/// </summary>
		private void GenerateBaseActions()
		{
			m_startGame = new ActionList();
			m_startGame.name = "gameStart";
		}




		/// <summary>
		/// Dispatched once, at the end of Start.
		/// </summary>
		public static Event onGameInitialized = new Event();
		/// <summary>
		/// Added as the last entry of the start list, after the countdown-finish action.
		/// </summary>
		public static Event onGameStarted = new Event();

		/// <summary>
		/// Fired 0.5 s after the match set-up list starts.
		/// </summary>
		public static Event onScenarioSetUp = new Event();

		public static Event onNewLevelStarts = new Event();

		/// <summary>
		/// Builds the start, deactivate, stop and restart lists once and reuses them for every
		/// match, so the objects and player counts are captured when this runs.
		/// </summary>
		private void GenerateActions()
		{
			ActionList startGame = m_startGame;
			m_modeAction = new GameMode.CurrentModeAction();

			// Parallel setup at the head of the start list: it runs the current mode action,
			// enters InGame, activates the scenario, the wave effect and (when the HUD condition
			// allows) the HUD, resets objects and stats, and generates the scenario.
			ActionParallelList startGameList = new ActionParallelList();
			startGameList.name = "initialGameSetup";
			startGameList.Add(new ExecuteAction(m_modeAction));
			startGameList.Add(new IsQuickGameStartConditinalAction(Action.dummy, new FastForwardIconManager.SetTargetAction(m_startGame)));
			startGameList.Add(new BlockActivePlayersAtackAction());
			startGameList.Add(new ActivateScripts(m_scenarioArea, true, false, true));
			startGameList.Add(new ActivateScripts(m_WaveExpansionEffect, true, false, true));
			startGameList.Add(new Game.SetStateAction(Game.State.InGame));
			startGameList.Add(new ShowHudConditionalAction(new ActivateScripts(m_gameHUD, true, false, true)));

			startGameList.Add(new DelegateAction(ResetObjects));

			// For each player: reset the scale, store the die position and parent the player to
			// the main camera; m_deactivateGameObjects later parents players back to the scenario
			// area.
			for (int i = 0; i < m_playerManager.GetNumPlayer(); i++)
			{
				PlayerStats playerStats = m_playerManager.GetAllPlayers()[i];
				startGameList.Add(new SetScaleAction(playerStats.transform, Vector3.one * PlayerStats.defaultScale));
                startGameList.Add(new DelegateAction(playerStats.SetDiePosition));
                startGameList.Add(new SetParentAction(playerStats.transform, Camera.main.transform));
			}

            startGameList.Add(new SetPositionAction(m_scenarioArea.transform, Vector3.zero, false));
            startGameList.Add(new DelegateAction(m_scenarioArea.c_scenarioPlatforms.InitialSetup));
            startGameList.Add(new DelegateAction(m_scenarioArea.GenerateScenario));
            startGameList.Add(new GameStats.AddMatchPlayedAction());
            startGameList.Add(new ResetPlayersStatsAction());
            startGameList.Add(new PlayerManager.PlacePlayerChunksBeforeGameAction());

            startGameList.Add(new SetFieldOfViewAction(Camera.main, 30));
			ActionParallelList scenarioSetList = new ActionParallelList();
			scenarioSetList.name = "set up match";
			// In late spawn mode only the spawn preview is shown; otherwise players spawn here.
			scenarioSetList.Add(new IsLatePlatyersSpawnModeConditinalAction(new SpawnPreview.PreviewActivePlayersSpawnPos(), new SpawnPlayersAction()));
			scenarioSetList.Add(new DelayedAction(onScenarioSetUp, 0.5f));

			scenarioSetList.Add(new DelayedAction(m_startCountDown.Show(), 0));
            ActionParallelList generateScenario = new ActionParallelList();
			generateScenario.name = "scenarioSetup";
			// Scenario spawn starts at once, add-on icons after 1.5 s and the match set-up list
			// after 0.3 s, so onScenarioSetUp fires 0.8 s (0.3 + 0.5) after scenario setup begins.
			generateScenario.Add(m_scenarioArea.GetSpawnAction());

			generateScenario.AddWithDelay(new ShowAddOnIconsConditionalAction(AddOnManager.Get().Show()), 1.5f);
			generateScenario.AddWithDelay(scenarioSetList, 0.3f);
			// Entries of the start list: parallel setup, scenario setup, OnCountDownFinishAction,
			// then onGameStarted.
			startGame.Add(startGameList);
			startGame.Add(generateScenario);
			startGame.Add(new GameMode.OnCountDownFinishAction());
			startGame.Add(onGameStarted);
			//Deactivate game objects;
			m_deactivateGameObjects = new ActionParallelList();
			m_deactivateGameObjects.name = "deactivate game objects";
			m_deactivateGameObjects.Add(new EnemyManager.StopSpawn(EnemyManager.main));
			m_deactivateGameObjects.Add(new ActivateScripts(m_scenarioArea, false, false, true));
			m_deactivateGameObjects.Add(new ActivateScripts(m_WaveExpansionEffect, false, false, true));
			m_deactivateGameObjects.Add(new ActivateScripts(m_gameHUD, false, false, true));
			m_deactivateGameObjects.Add(new SetStateAction(State.Menu));
			m_deactivateGameObjects.Add(new SpawnPreview.HidePreviewPlayersSpawnPos());

			// Loops up to PlayerManager.numPlayers, as SetState does, and not up to GetNumPlayer.
			for (int i = 0; i < PlayerManager.numPlayers; i++)
			{
				m_deactivateGameObjects.Add(new SetParentAction(PlayerManager.main.allPlayers[i].transform, m_scenarioArea.transform));
			}

			//Stop game and hide all possibly enabled game objects
			m_stopGame = new ActionParallelList();
			m_stopGame.name = "stop game objects";
			m_stopGame.Add(new EnemyManager.StopSpawn(EnemyManager.main));
			m_resetPlacePlayersOnCenter = new PlacePlayersOnCenter();

			ActionParallelList restartObjectsList = new ActionParallelList();
			restartObjectsList.name = "reset game elements";
			for (int i = 0; i < m_winnerMark.Length; i++)
			{
				restartObjectsList.Add(m_winnerMark[i].Hide());
			}
			restartObjectsList.Add(m_startCountDown.Rewind());
			// Stops a start that is still running, because the restart list runs the same start
			// list again at its end.
			restartObjectsList.Add(new StopAction(StartGame()));
			restartObjectsList.Add(m_resetPlacePlayersOnCenter);
			
			
			m_restartGame = new ActionList();
			m_restartGame.name = "restartGame";
			// The restart list runs on real time, not game time.
			m_restartGame.timeMode = TimeMode.Real;
			m_restartGame.Add(restartObjectsList);
			// The current mode action is stopped before retryEvent fires and the new start begins.
			m_restartGame.Add(new StopAction(modeAction));
			m_restartGame.Add(retryEvent);
			m_restartGame.Add(new ExecuteAction(StartGame()));

		}

		public Game.Mode GetMode()
		{
			return this.mode;
		}

		public MetaMode metaMode
		{
			get{ return m_metaMode; }
			set{ SetMetaMode(value); }
		}

		public Action GetRestartAction()
		{
			return m_restartGame;
		}

        /// <summary>
        /// Pushes the state to every player controller, keeps menu input active outside InGame and
        /// enables KonamiCode only in Menu; Results therefore keeps menu input on but KonamiCode
        /// off.
        /// </summary>
        public void SetState(Game.State state)
		{
			m_state = state;
			for(int i = 0; i < PlayerManager.numPlayers; i++)
			{
				PlayerManager.main.allPlayers[i].c_playerController.SetMode(m_state);
			}
			MenuInput.Get().gameObject.SetActive(state != Game.State.InGame);
			KonamiCode.Get().enabled = (state == State.Menu);
		}

		public Game.State GetState()
		{
			return m_state;
		}

		/// <summary>
		/// Returns early when the value is unchanged. Otherwise metaModes must already exist and
		/// the value must be below Count, since it indexes the array directly.
		/// </summary>
		public void SetMetaMode(Game.MetaMode metaMode)
		{
			if(m_metaMode == metaMode)
			{
				return;
			}
			
			m_metaMode = metaMode;
			
			GameMetaMode.current = metaModes[(int)m_metaMode];
		}

		/// <summary>
		/// Follows the same rule as SetMetaMode for the modes array; for example,
		/// SetMode(Mode.Catch) after loading makes GameMode.current the CatchVersus instance.
		/// </summary>
		public void SetMode(Game.Mode mode)
		{
			if(this.mode == mode)
			{
				return;
			}

			this.mode = mode;
			GameMode.current = modes[(int)mode];
		}

		public bool isPresentation
		{
			// Always returns false.
			get{return false;}
		}

		public PickUp GetPickUp()
		{
			return m_pickUp;
		}

		public ScenarioArea GetScenarioArea()
		{
			return m_scenarioArea;
		}

		public WaveExpansionEffect GetWaveExpansionEffect()
		{
			return m_WaveExpansionEffect;
		}

		public static GameMetaMode[] metaModes { get; private set; }
		public static GameMode[] modes { get; private set; }
		/// <summary>
		/// Each typed accessor casts the slot filled during loading; calling one before loading has
		/// created the array throws on the null array.
		/// </summary>
		public static TransparentMetaMode normalMetaMode { get { return (TransparentMetaMode)metaModes[(int)(MetaMode.Transparent)]; } }
		public static PartyMetaMode partyMetaMode { get { return (PartyMetaMode)metaModes[(int)(MetaMode.Party)]; } }
		public static QuickMatchMetaMode quickMatchMetaMode { get { return (QuickMatchMetaMode)metaModes[(int)(MetaMode.QuickMatch)]; } }

		public static CoopWaves coopWaves { get { return (CoopWaves)(modes[(int)(Mode.Coop)]); } }
		public static TrialsSingle trialsSingle { get { return (TrialsSingle)(modes[(int)(Mode.TrialsSingle)]); } }
		public static ChallengeMode challengeMode { get { return (ChallengeMode)(modes[(int)(Mode.Challenges)]); } }
		public static VersusMultiplayer versusBattles { get { return (VersusMultiplayer)(modes[(int)(Mode.DeathMatch)]); } }
		public static RunnerVersus runnerMode { get { return (RunnerVersus)(modes[(int)(Mode.Runner)]); } }
		public static ZonesVersus zonesVersusMode { get { return (ZonesVersus)(modes[(int)(Mode.Zones)]); } }
		public static CatchVersus catchMode { get { return (CatchVersus)(modes[(int)(Mode.Catch)]); } }

		public static MatchSetup matchSetup { get { return ms_matchSetup; } }
		/// <summary>
		/// These static accessors go through Get, so Awake must have run first.
		/// </summary>
		public static PlayerManager playerManager { get { return Get().m_playerManager; } }
		public static StartCountDown startCountDown { get { return Get().m_startCountDown; } }
		public Action modeAction { get { return m_modeAction; } }
		public static GameHUD gameHUD { get { return Get().m_gameHUD; } }

		/// <summary>
		/// Some effects happen when this method is called, not when the returned list runs: the
		/// countdown is deactivated, the awesome player cleared and modifiers reset. The list then
		/// stops the start list, runs the shared deactivate list, hides winner squares and removes
		/// add-ons.
		/// </summary>
		public Action SkipGame()
		{
			m_startCountDown.Deactivate();
			m_playerManager.SetAwesomePlayer(-1);
			ModifierManager.Get().Reset();
			ActionParallelList skipGameList = new ActionParallelList();
			skipGameList.name = "skip game list";
			skipGameList.Add(new StopAction(m_startGame));
			skipGameList.Add(m_deactivateGameObjects);
			for (int i = 0; i < m_winnerMark.Length; i++)
			{
				skipGameList.Add(m_winnerMark[i].Hide());
			}
			skipGameList.Add(AddOnManager.Get().DissapearAction());
			skipGameList.Add(AddOnManager.Get().ClearAction());
			return skipGameList;
		}
		
		/// <summary>
		/// Like Deactivate, but leaves the scenario visible and the winner squares untouched; the
		/// pickup is still deactivated on call.
		/// </summary>
		public ActionParallelList DeactivateStayScenario()
		{
			m_pickUp.Deactivate();
			m_startCountDown.Deactivate();
			m_playerManager.SetAwesomePlayer(-1);
			ModifierManager.Get().Reset();
			ActionParallelList deactiveGameListStayScenario = new ActionParallelList();
			deactiveGameListStayScenario.name = "deactive game list stay scenario";
			deactiveGameListStayScenario.Add(new StopAction(m_startGame));
			deactiveGameListStayScenario.Add(m_deactivateGameObjects);
			deactiveGameListStayScenario.Add(m_gameHUD.DeactiveAction());
			deactiveGameListStayScenario.Add(AddOnManager.Get().Hide());
			for (int i = 0; i < m_playerManager.GetNumPlayer(); i++)
			{
				deactiveGameListStayScenario.Add(m_playerManager.GetAllPlayers()[i].Deactivate());
			}
			for (int i = 0; i < PlayerManager.main.activePlayers.Count; i++)
			{
				deactiveGameListStayScenario.Add(new SetPlayerModeAction(PlayerManager.main.activePlayers[i], PlayerStats.Mode.Icon));
			}
			return deactiveGameListStayScenario;
		}

		/// <summary>
		/// Builds a new list on every call. The scenario is hidden one frame later through
		/// DelayedFrameAction, and winner squares are hidden only when finishCatchWithLogo is
		/// false.
		/// </summary>
		public ActionParallelList Deactivate()
		{
			m_pickUp.Deactivate();
			m_startCountDown.Deactivate();
			m_playerManager.SetAwesomePlayer(-1);
			ModifierManager.Get().Reset();

			ActionParallelList deactiveGameList = new ActionParallelList();
			deactiveGameList.name = "deactive game list";

			deactiveGameList.Add(new StopAction(m_startGame));
			deactiveGameList.Add(m_deactivateGameObjects);

			deactiveGameList.Add(new DelayedFrameAction(m_scenarioArea.Hide()));


			if(TestSettings.Get().finishCatchWithLogo == false)
			{
				for (int i = 0; i < m_winnerMark.Length; i++)
				{
					deactiveGameList.Add(m_winnerMark[i].Hide());
				}
			}

			deactiveGameList.Add(m_gameHUD.DeactiveAction());

			deactiveGameList.Add(AddOnManager.Get().Hide());

			for (int i = 0; i < m_playerManager.GetNumPlayer(); i++)
			{
				deactiveGameList.Add(m_playerManager.GetAllPlayers()[i].Deactivate());
			}
			// All players are deactivated, and each active player is also switched to Icon mode.
			for (int i = 0; i < PlayerManager.main.activePlayers.Count; i++)
			{
				deactiveGameList.Add(new SetPlayerModeAction(PlayerManager.main.activePlayers[i], PlayerStats.Mode.Icon));
			}
			return deactiveGameList;
		}

		/// <summary>
		/// Parallel list holding the usual teardown children; its Step asks the game to restart.
		/// </summary>
		private class DeactivateAction : ActionParallelList
		{
			private GenericConditinalAction m_hidePlayersConditional;

			private DeactivateAction()
			{
				Game game = Game.Get();

				for (int i = 0; i < game.m_winnerMark.Length; i++)
				{
					Add(game.m_winnerMark[i].Hide());
				}
				Add(game.m_gameHUD.DeactiveAction());
				Add(AddOnManager.Get().Hide());
				Add(new DelayedFrameAction(m_scenarioArea.Hide()));

				ActionParallelList deactivatePlayers = new ActionParallelList();
				for(int i = 0; i < playerManager.numPlayers2; i++)
				{
					deactivatePlayers.Add(playerManager.allPlayers[i].Deactivate());
				}

				// Wraps the player deactivation; the hidePlayers property reads and sets this
				// wrapper's condition.
				m_hidePlayersConditional = new GenericConditinalAction(deactivatePlayers, null);
				Add(game.m_deactivateGameObjects);

			
			}

            public bool hidePlayers
            {
                get{ return m_hidePlayersConditional.condition; }
                set{ m_hidePlayersConditional.condition = value; }
            }

			/// <summary>
			/// The resets run when the action starts, and the start list is stopped only if it is
			/// active, all before the base start logic.
			/// </summary>
			protected override void OnStart()
			{
				Game game = Game.Get();
				playerManager.SetAwesomePlayer(-1);
				game.m_pickUp.Deactivate();
				game.m_startCountDown.Deactivate();
				ModifierManager.Get().Reset();

				if(game.m_startGame.IsActive())
				{
					game.m_startGame.Stop();
				}                
                base.OnStart();
			}

			/// <summary>
			/// Step calls RestartGame and returns Stopped.
			/// </summary>
			override protected ActionStatus Step()
			{
				Game.Get().RestartGame();
				return ActionStatus.Stopped;
			}
		}

		/// <summary>
		/// Called from the start list through a DelegateAction at the beginning of every match.
		/// </summary>
		public void ResetObjects()
		{
			m_startCountDown.Reset();
			m_pickUp.Reset();
			m_playerManager.SetAwesomePlayer(-1);
			for (int i = 0; i < m_winnerMark.Length; i++)
			{
				m_winnerMark[i].Reset();
			}
			m_gameHUD.Restart();
		}

		/// <summary>
		/// Marks a restart, lets the current mode react, resets modifiers and hides winner squares
		/// at once, then gives the meta mode the center placement action and sets up the match.
		/// </summary>
		public void RestartGame()
		{
            
			Game.Get().startMode = Game.StartMode.Restart;

			GameMode.current.OnRestart();
			
			ModifierManager.Get().Reset();

			for (int i = 0; i < m_winnerMark.Length; i++)
			{
				m_winnerMark[i].Hide().Execute();
			}

			//If we are starting the game again, the metaMode doesn't change so we want to restart the place on center with down platforms.
			//Otherwise we want to keep the way the scenario was set (to avoid violent animations in the main menu).
			if(Game.Get().startMode != Game.StartMode.Restart)
			{
				m_scenarioArea.c_scenarioPlatforms.DeactivateAction().Execute();
			}

			GameMetaMode.centerAction = m_resetPlacePlayersOnCenter;
			GameMetaMode.current.SetupMatch();
			// Stopping first lets a restart that is still running begin again.
			m_restartGame.Stop();
			m_restartGame.Execute();
		}

		public Action GetStopGameAction()
		{
			return m_stopGame;
		}

		/// <summary>
		/// Returns true with Publishing's limitDate only for Final builds whose content is
		/// TestEvent or that have expiryDate set; otherwise returns false with the current time.
		/// requireInternet is false on every path.
		/// </summary>
		public bool GetDateLimit(out DateTime dateLimit, out bool requireInternet)
		{
			if((Publishing.Get().content == Publishing.Content.TestEvent) || (Publishing.Get().expiryDate))
			{
				if(Publishing.Get().build == Publishing.Build.Final)
				{
					dateLimit = Publishing.Get().limitDate;
					requireInternet = false;
					return true;
				}
			}
			requireInternet = false;
			dateLimit = System.DateTime.Now;
			return false;
		}

		public WinerSquare[] GetWinningSquares()
		{
			return m_winnerMark;
		}

		public Action StartGame()
		{
			return m_startGame;
		}

		public Leaderboard GetLeaderboard()
		{
			return m_leaderboard;
		} 

		/// <summary>
		/// Passes a palette change on to the player manager, scenario, HUD, pickup and modifiers.
		/// </summary>
		public void OnPaletteChange()
		{
			m_playerManager.OnPaletteChange();
			m_scenarioArea.OnPaletteChange();
			m_gameHUD.OnPaleteChange();
			m_pickUp.OnPaletteChange();
			ModifierManager.Get().OnPaletteChange();
		}

		/// <summary>
		/// Unity calls this when the window gains or loses focus.
		/// </summary>
		private void OnApplicationFocus(bool focusStatus)
		{			
			m_applicationFocus = focusStatus;
		}

		public static bool applicationFocus
		{
			get{ return Get().m_applicationFocus; }
		}

		public static Game Get()
		{
			return ms_instance;
		}

		/// <summary>
		/// When Unity quits the application, gamepad vibration and lights are turned off and stats
		/// are saved.
		/// </summary>
		private void OnApplicationQuit()
		{
			GamePad.StopVibrate();
			GamePad.TurnOffAllLights();
			GameStats.SaveStats();
		}
	}
}
