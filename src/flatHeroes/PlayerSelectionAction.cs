/*
 * Runs the player-selection screen as a long-lived action. Each Step polls join, leave, add-AI and
 * start input, keeps the four player squares springing around their rest spots, and fades scores
 * while the clear-scores button is held; after the start button fires it plays an exit animation
 * and stops. PlayerJoined and PlayerLeft keep the controller-to-slot map, the slot-to-controller
 * map, the playing flags and the player and participant counts in step. They then either animate
 * the slot at once or, if that slot's join list is still running, record the request in
 * m_actionStacked for Step to replay later. OnStart must run before Step or OnFinish because it
 * allocates every per-slot array and text; OnFinish destroys those texts and, unless the menu was
 * reversed, starts the game.
 */
using lemon;
using lemon.flat;
using Rewired;
using System.Collections.Generic;
using UnityEngine;

namespace flatHeroes
{
    public class PlayerSelectionAction : ActionList
    {
        /// <summary>
        /// A coloured horizontal bar for one team. Every scale change goes through m_stackAction,
        /// and every interpolation starts from the current scale, so a show, hide, thicken or thin
        /// request can cut into another one mid-way without the bar jumping.
        /// </summary>
        class TeamStripe 
        {
            public Rectangle    m_rectangle;
            public Color        m_stripeColor;
            /// <summary>
            /// Whether ShowBar has been called more recently than HideBar; it makes both calls
            /// idempotent and lets SetNoColor skip the thin-down on a bar that is not shown.
            /// </summary>
            private bool        m_visible;

            /// <summary>
            /// Holds the animation now running on the bar; ShowBar and HideBar stop and clear it
            /// before pushing theirs, while the colour setters may push onto it without clearing.
            /// </summary>
            private StackAction m_stackAction;
            private ActionList  m_showAction;
            private ActionParallelList m_hideAction;

            private ScaleInterpolation m_scaleUpAction;
            private ScaleInterpolation m_scaleDownAction;
            
            /// <summary>
            /// Creates the bar at (0, positionY, 0) with zero scale, so nothing is drawn until
            /// ShowBar. Target thickness is 0.005 when shown and 0.01, twice as thick, when a
            /// player colours it, always at x scale 3.
            /// </summary>
            public TeamStripe (float positionY) 
            {
                m_rectangle = Rectangle.GenerateObject();
                m_rectangle.name = "scoreSquare";
                m_rectangle.Init();
                m_rectangle.transform.position = new Vector3(0 , positionY, 0);
                m_rectangle.transform.localScale = Vector3.zero;

                m_stackAction    = new StackAction();
                m_showAction      = new ActionList();

                // Evaluates to 3.0 and is used as the x scale of every visible target.
                const float kTeamBarHalfWidth = 1.5f * 2;
                float teamBarVisibleScaleY = 0.005f ;
                float teamBarUpScaleY = 0.01f ;
                
                ScaleInterpolation scale;
                scale = new ScaleInterpolation(
                    m_rectangle.transform,
                    new Vector3(kTeamBarHalfWidth, teamBarVisibleScaleY, 1.0f),
                    0.5f,
                    Ease.InOutSin);

                // Starting from the current scale lets a show that interrupts a half-finished hide
                // grow from where the hide left off rather than from zero.
                scale.useCurrentValueAsStart = true;
                m_showAction.Add(scale);

                // Thickens to 0.01 in 0.2 s with an overshooting ease; SetPlayerColor queues it
                // and SetNoColor stops it.
                m_scaleUpAction = new ScaleInterpolation(
                    m_rectangle.transform,
                    new Vector3(kTeamBarHalfWidth, teamBarUpScaleY, 1.0f),
                    0.2f,
                    Ease.OutBack);
                m_scaleUpAction.useCurrentValueAsStart = true;

                // Thins back to the shown thickness 0.005 in 0.2 s; SetNoColor queues it and
                // SetPlayerColor stops it.
                m_scaleDownAction = new ScaleInterpolation(
                    m_rectangle.transform,
                    new Vector3(kTeamBarHalfWidth, teamBarVisibleScaleY, 1.0f),
                    0.2f,
                    Ease.InOutSin);
                m_scaleDownAction.useCurrentValueAsStart = true;

                // Shrinks the bar to zero in 0.5 s. Its isActive flag is what both colour setters
                // check so they neither resize nor re-show a bar that is being hidden.
                m_hideAction      = new ActionParallelList();

                scale = new ScaleInterpolation(
                    m_rectangle.transform,
                    Vector3.zero,
                    0.5f,
                    Ease.InOutSin);

                scale.useCurrentValueAsStart = true;
                m_hideAction.Add(scale);

                m_visible         = false;
            }

            /// <summary>
            /// Keeps x and y and places the bar 0.01 beyond the given depth; OnStart passes the
            /// depth of the first player square.
            /// </summary>
            public void SetPosZ (float posZ) 
            {
                m_rectangle.transform.position = new Vector3(
                    m_rectangle.transform.position.x,
                    m_rectangle.transform.position.y, posZ + 0.01f );
            }

            /// <summary>
            /// Marks the stripe as having no team member. On a shown bar that is not hiding, it
            /// stops any thickening and queues the thin-down; the colour is set in every case, even
            /// on a hidden bar.
            /// </summary>
            public void SetNoColor()
            {
                if (!m_hideAction.isActive && m_visible)
                {
                    m_scaleUpAction.Stop ();
                    // If the show is still running it is left in the stack and the thin-down is
                    // added after it; otherwise whatever was there is stopped and cleared first.
                    if (!m_showAction.isActive)
                    {
                        m_stackAction.Stop    ();
                        m_stackAction.Clear   ();
                    }
                    m_stackAction.Add     (m_scaleDownAction);
                    m_stackAction.ExecuteMolon  ();
                }
                // t = 0.9 makes the result 90% background colour and 10% special colour, a faint
                // tint.
                Color noneColor = Color.Lerp(
                    StyleManager.Get ()
                    .GetSpecialColor (),
                    StyleManager.Get ()
                    .GetBackgroundColour (), 
                    0.9f);
                m_rectangle.GetComponent<Renderer> ().material.color =
                    noneColor;
            }

            /// <summary>
            /// Marks the stripe as owned by a team member. Unless a hide is running, it shows the
            /// bar (a no-op if already shown) and queues the thickening. On a first call ShowBar
            /// has just pushed the show, so the check below finds it active and the thickening is
            /// added behind it instead of replacing it.
            /// </summary>
            public void SetPlayerColor (Color playerColor)
            {
                if(!m_hideAction.isActive)
                {
                    ShowBar();
                
                    m_scaleDownAction.Stop ();
                    if (!m_showAction.isActive)
                    {
                        m_stackAction.Stop    ();
                        m_stackAction.Clear   ();
                    }
                    m_stackAction.Add     (m_scaleUpAction);
                    m_stackAction.ExecuteMolon  ();
                }
                // t = 0.35 gives 65% player colour and 35% background; the result is also kept in
                // m_stripeColor.
                m_stripeColor = Color.Lerp (
                    playerColor,
                    StyleManager.Get ()
                    .GetBackgroundColour (),
                    0.35f);

                m_rectangle.GetComponent<Renderer> ().material.color =
                    m_stripeColor;
            }
            
            /// <summary>
            /// Does nothing if already shown; otherwise replaces whatever is animating, including a
            /// running hide, with the grow-to-shown animation.
            /// </summary>
            public void ShowBar()
            {
                if (m_visible) return;

                m_visible = true;
                m_stackAction.Stop  ();
                m_stackAction.Clear ();
                m_stackAction.Add   (m_showAction);
                m_stackAction.Execute ();
            }

            /// <summary>
            /// Mirror of ShowBar: does nothing if already hidden, otherwise replaces any running
            /// animation with the shrink to zero.
            /// </summary>
            public void HideBar()
            {
                if (!m_visible) return;
                m_visible = false;
                m_stackAction.Stop  ();
                m_stackAction.Clear ();
                m_stackAction.Add   (m_hideAction);
                m_stackAction.Execute ();
            }
        }
        /// <summary>
        /// Animation request for one slot that arrived while that slot's m_joinList was still
        /// playing; Step replays it once the list ends.
        /// </summary>
        enum eStackedAction
        {
            None,
            Join,
            Leave
        }

        /// <summary>
        /// Player squares indexed by slot 0 to 3, supplied by the caller; positions, controller
        /// indices and teams are read from and written to them.
        /// </summary>
        private PlayerStats[]                   m_playerSquares;
        
        private FlatHeroesTitle                 m_title;
        private TextMesh                        m_simple3DTextPrefab;
        private ButtonIcon                      m_startButton;
        private CountDownRoundedQuad            m_neededPlayersCountDown;
        private BuzzAction                      m_shakeOnNotEnoughtPlayers;

        /// <summary>
        /// Join prompt icon under each slot. These arrays are fixed at four entries, so
        /// PlayerManager.numPlayers must not exceed four.
        /// </summary>
        private ButtonIcon[]                    m_AButtons;
        private Vector3[]                       m_defaultPlayerPositions;
        /// <summary>
        /// Icon family each join prompt should show, recomputed by UpdateIconsSets.
        /// </summary>
        private InterfaceManager.IconSet[]      m_joinButtonsIconSet;

        /// <summary>
        /// Per-visit objects: created in OnStart and, for the texts, destroyed in OnFinish, so none
        /// of them may be used before OnStart.
        /// </summary>
        private TwoSidedWithTextControl[]       m_readyText;
        private ActionList[]                    m_appearList;
        private ActionParallelList              m_exitAnimation;

        /// <summary>
        /// Per-slot list that runs the join or leave animation; while it is active, new requests
        /// for the slot go to m_actionStacked.
        /// </summary>
        private ActionParallelList[]            m_joinList;
        private Action[]                        m_appearReadyText;
        private Action[]                        m_hideReadyText;
        private TextMeshColorInterpolation[]    m_appearScoreText;
        private PositionInterpolation[]         m_moveScoreText;
        /// <summary>
        /// Progress from 0 to 1 used to fade and lift the score texts while the reset button is
        /// held; it follows the hold upward at once and decays when the hold drops.
        /// </summary>
        private float clearScoresAlpha;
        /// <summary>
        /// Queue for the needed-players countdown updates; it begins with a 0.4 s wait, and each
        /// join or leave appends an update.
        /// </summary>
        private StackAction                     m_playerLeftIconAnimation;

        /// <summary>
        /// One float tween per slot toward a team stripe's y; MovePlayerToTeam restarts it from its
        /// current value.
        /// </summary>
        private FloatInterpolation[]            m_playerMoveToTeamPosition;
 
        /// <summary>
        /// True while a slot is occupied by a human or an AI; PlayerJoined sets it and PlayerLeft
        /// clears it.
        /// </summary>
        private bool[]                          m_playing;
        /// <summary>
        /// Velocity and rest position for the small spring motion that Step applies to each square.
        /// </summary>
        private Vector3[]                       m_playerSpeeds;
        private Vector3[]                       m_playerIdlePos;

        /// <summary>
        /// Controller index to slot, or -1 when the controller has no slot; sized to
        /// MenuInput.maxNumControllers.
        /// </summary>
        private int[]                           m_playerIndex;
        /// <summary>
        /// Slot to controller index, -1 for empty slots and for AI slots.
        /// </summary>
        private int[]                           m_indexPlayers;
        /// <summary>
        /// Occupied slots, AI included; compared with PlayerManager.numPlayers before a new join is
        /// accepted.
        /// </summary>
        private int                             m_numPlayers;
        /// <summary>
        /// Number of teams with a playing member when ShouldThereBeTeams holds, otherwise
        /// m_numPlayers; this is the value the minimum-player check uses.
        /// </summary>
        private int                             m_numParticipants;
        private int                             m_numAIPlaying;
        private bool                            m_showStartButton;
        /// <summary>
        /// Seconds the start button has been available; past 5 the start hint pulses.
        /// </summary>
        private float                           m_enoughtPlayersAccumTime;

        /// <summary>
        /// Controller joined automatically by OnStart when the leaderboard gives no one to rejoin.
        /// When it is a keyboard controller, OnStart gives symbol 2 to the first join prompt
        /// instead of to the one after the gamepads.
        /// </summary>
        public int                              startPlayerIndex;

        private Leaderboard                     m_leaderboard;
        /// <summary>
        /// Team of each player, indexed by player index, recorded by OnFinish when a game starts.
        /// </summary>
        private int[]                           m_latestTeams;
        private TextMesh[]                      m_scoreText;
        /// <summary>
        /// Local offset each score text rests at after appearing; the hold-to-clear lift is
        /// measured from it.
        /// </summary>
        private Vector3[]                       m_scoreTextOutsidePositions;
        private ButtonIcon                      m_resetButton;
        private ButtonIcon                      m_manageAIButton;
        private HideAndDeactivateAction         m_hideAndDeactivateResetButton;
        private HideAndDeactivateAction         m_hideAndDeactivateAIButton;
        /// <summary>
        /// Set by OnStart when any leaderboard score is above zero; PlayJoinAnimation shows scores
        /// only then.
        /// </summary>
        private bool                            m_playersHaveScores;

        private TeamStripe[]                    m_teamStripes;

        /// <summary>
        /// Pending Join or Leave per slot, None when nothing waits.
        /// </summary>
        private eStackedAction[]                m_actionStacked;
        /// <summary>
        /// True from the end of OnStart until OnFinish. TransformToIconSets uses it to choose
        /// instant icon changes over swap animations, and OnControllerChanged does nothing while it
        /// is false.
        /// </summary>
        private bool                            m_started;
        /// <summary>
        /// Set only when the exit animation completes in Step; OnFinish uses it to tell a game
        /// start from leaving the screen.
        /// </summary>
        private bool                            m_startingGame;

        /// <summary>
        /// Move every ready text and join prompt down 0.08, or back to the positions captured in
        /// OnStart, over 0.2 s.
        /// </summary>
        private ActionParallelList              m_onShowTeamBars;
        private ActionParallelList              m_onHideTeamBars;
        /// <summary>
        /// Single instance, set once by Create.
        /// </summary>
        private static PlayerSelectionAction	ms_instance = null;

        /// <summary>
        /// Builds the objects that outlive one visit to the screen: reset and AI buttons (hidden),
        /// start button, join prompts, countdown, shake and three team stripes. It also subscribes
        /// to controller connect and disconnect. Per-visit state is built later in OnStart.
        /// </summary>
        public PlayerSelectionAction(FlatHeroesTitle title, PlayerStats[] playerSquares)
        {
            m_playerSquares = playerSquares;
            m_title         = title;

            m_simple3DTextPrefab            = Resources.Load( "simple3DTextRegular",    typeof(TextMesh)) as TextMesh;
            // Starts in Icon mode so it cannot fire. OnStart switches it to Hold mode, where
            // holdTime 1.5 means it must be held 1.5 s before heldPercentage reaches 1.
            m_resetButton = ButtonIcon.Get(GamePad.XboxButton.X, "C", "ClearScores");
            
            LocalizationManager.TranslatedText resetScores = 
                LocalizationManager.Get().GetTranslatedText(LocalizationManager.FlatHeroesText.ClearScores);

            m_resetButton.SetSideText(resetScores.stringText, Horizontal.Left);
            // Registers the side text for re-translation; the AI button's side text is instead
            // rewritten on every Step.
            LocalizationManager.Get ().AddTranslatedTextMesh (
                m_resetButton.GetSideText (),
                LocalizationManager.FlatHeroesText.ClearScores);
            m_resetButton.SetColor(StyleManager.Get().GetSpecialColor());
            m_resetButton.transform.localScale = Vector3.one * 0.04f;
            m_resetButton.mode = ButtonIcon.Mode.Icon;
            m_resetButton.SetColor(StyleManager.Get().GetSpecialColor());
            m_resetButton.holdTime = 1.5f;
            m_resetButton.useReactColor = true;
            m_resetButton.gameObject.SetActive(false);

            InterfaceManager.Get().RegisterButton(m_resetButton);
            ChangeColorPaletteAction.Get().AddButton(m_resetButton);
            m_hideAndDeactivateResetButton = new HideAndDeactivateAction(m_resetButton);

            m_manageAIButton = ButtonIcon.Get(lemon.GamePad.XboxButton.Y, "I", "AddAI");

            LocalizationManager.TranslatedText manageAI =
                    LocalizationManager.Get().GetTranslatedText(LocalizationManager.FlatHeroesText.AddAI);

            m_manageAIButton.SetSideText(manageAI.stringText, Horizontal.Left);
            m_manageAIButton.SetColor(StyleManager.Get().GetSpecialColor());
            m_manageAIButton.transform.localScale = Vector3.one * 0.04f;
            m_manageAIButton.mode = ButtonIcon.Mode.Icon;
            m_manageAIButton.SetColor(StyleManager.Get().GetSpecialColor());
            m_manageAIButton.useReactColor = true;
            m_manageAIButton.gameObject.SetActive(false);

            InterfaceManager.Get().RegisterButton(m_manageAIButton);
            ChangeColorPaletteAction.Get().AddButton(m_manageAIButton);
            m_hideAndDeactivateAIButton = new HideAndDeactivateAction(m_manageAIButton);

            m_startButton = ButtonIcon.GenerateGameObject("StartGame");
            m_startButton.AddSymbol(lemon.GamePad.XboxButton.Start);
            m_startButton.AddSymbol(lemon.GamePad.PS4Button.Options);
            m_startButton.AddSymbol(KeyCode.Return);
            ChangeColorPaletteAction.Get().AddButton(m_startButton);
            m_startButton.name  = "startCircle";
            // Step fades the music when StartGame is first pressed and starts the exit once
            // pressed is set. A PlayerLeft press while delayPressStarted holds aborts it and
            // restores the volume.
            m_startButton.mode  = ButtonIcon.Mode.Delayed;
            m_startButton.transform.localScale = Vector3.one * 0.04f;
            m_startButton.holdTime = 0.8f;
            m_startButton.useReactColor = true;
            InterfaceManager.Get().RegisterButton(m_startButton);


            m_AButtons                      = new ButtonIcon[4];
            m_defaultPlayerPositions        = new Vector3[4];
            m_joinButtonsIconSet            = new InterfaceManager.IconSet[4];

            const float yAButtonHeightStep  = 0.12f;
            const float scale               = 0.04f;
            for (int i = 0; i < PlayerManager.numPlayers; i++)
            {
                m_AButtons[i]           = ButtonIcon.Get(lemon.GamePad.XboxButton.A, "__", "PlayerJoin");
                m_AButtons[i].mode      = ButtonIcon.Mode.Icon;
                m_AButtons[i].transform.localScale = Vector3.one * scale;
                ChangeColorPaletteAction.Get().AddButton(m_AButtons[i]);
            }

            m_latestTeams = new int[4];


            // Countdown of players still needed, built around the start button and positioned with
            // it in OnStart.
            m_neededPlayersCountDown                = CountDownRoundedQuad.GenerateObject(m_startButton);
            if(!TestSettings.Get().trailerStageHowTo)
                m_neededPlayersCountDown.SetColor       (StyleManager.Get().GetSpecialColor());
            ChangeColorPaletteAction.Get().AddLemonObject(m_neededPlayersCountDown);
            m_startButton.gameObject.SetActive      (false);

            // Shake played on the start button when start is pressed with too few participants.
            m_shakeOnNotEnoughtPlayers              = new BuzzAction(m_startButton.transform, 0.4f, 2, Vector3.right, 0.008f, Ease.OutCirc);


            // Countdown updates queued by joins and leaves run after this initial 0.4 s wait.
            m_playerLeftIconAnimation               = new StackAction();
            m_playerLeftIconAnimation.Add           (new WaitAction (0.4f));

            m_playerLeftIconAnimation.persitenceActions = 1;

            // Stripes sit at y = 0.13 * (i - 1), which gives -0.13, 0 and 0.13 for teams 0, 1 and
            // 2.
            m_teamStripes = new TeamStripe[3];
            float teamStripeDisplace = 0.13f;
            for (int i = 0; i < 3; i++)
            {
                m_teamStripes[i] = new TeamStripe(teamStripeDisplace * (i-1));
            }

            // Both events go to the same handler, which refreshes join icons only while the screen
            // is running.
            GamePad.onControllerConected.Subscribe(OnControllerChanged);
            GamePad.onControllerDisconected.Subscribe(OnControllerChanged);
        }

        /// <summary>
        /// Builds the singleton on the first call; later calls keep the first instance and ignore
        /// their arguments.
        /// </summary>
        public static void Create(FlatHeroesTitle title, PlayerStats[] playerSquares)
        {
            if (ms_instance == null)
            {
                ms_instance = new PlayerSelectionAction(title, playerSquares);
            }
        }

        public static PlayerSelectionAction Get()
        {
            return ms_instance;
        }

        /// <summary>
        /// Resets per-visit state, builds the per-slot texts and animation lists, and empties all
        /// four slots. It then rejoins players from the leaderboard or the start player and shows
        /// the reset and AI buttons. m_started is set only after base.OnStart, so icon changes made
        /// while joining here are applied instantly.
        /// </summary>
        protected override void OnStart ()
        {
            PoolPreloadManager poolManager = PoolPreloadManager.Get();
            EnemyManager.main.AddPriorityPoolsForLoadedLevel(poolManager);
            poolManager.generateEnabled = true;
            m_startingGame = false;

            PaletteChangeHint.Get().Abort();

            Camera cam = Camera.main;
            // Pixel sizes used to place the reset and AI buttons by screen fraction.
            float screenXScale      = cam.pixelWidth;
            float screenYScale      = cam.pixelHeight;
            const float marginX     = 0.05f;
            const float marginY     = 0.17f;
            MusicManager.Get().Play();
            MusicManager.Get().ActivateSongLayer(SongLayer.Type.Intro0);

            int numPlayers          = PlayerManager.numPlayers;
            int numControllers      = MenuInput.maxNumControllers;
            // The loop below temporarily maps controller i to slot i so the four PlayerLeft calls
            // further down can resolve each slot; those calls put the entries back to -1.
            m_playerIndex           = new int[numControllers];
            m_indexPlayers          = new int[numPlayers];
            m_actionStacked = new eStackedAction[4];
            for (int i = 0; i < m_actionStacked.Length; i++)
            {
                m_actionStacked[i] = eStackedAction.None;
            }

            m_playerSpeeds          = new Vector3[numPlayers];
            m_playerIdlePos         = new Vector3[numPlayers];
            m_numPlayers = 0;
            m_numParticipants = 0;
            m_showStartButton = false;
            m_enoughtPlayersAccumTime = 0;

            m_numAIPlaying = 0;

            for (int i = 0; i < numPlayers; i++)
            {
                m_playerIndex[i]    = i;
                m_indexPlayers[i]   = -1;
                m_playerSpeeds[i]   = Vector3.zero;
                m_playerIdlePos[i]  = m_playerSquares[i].transform.position;
                m_playerSquares[i].transform.rotation = Quaternion.identity;
            }

            // Stripes take the depth of the first square so they layer with the squares.
            for (int i = 0; i < 3; i++)
            {
                m_teamStripes[i].SetPosZ(m_playerSquares[0].transform.position.z);
            }


            ChangeColorPaletteAction    colorAction = ChangeColorPaletteAction.Get();
            Color specialColor = StyleManager.Get().GetSpecialColor();
            Color specialColorTransparent = new Color(specialColor.r, specialColor.g, specialColor.b, 0);
            m_readyText                 = new TwoSidedWithTextControl[4];
            m_scoreText                 = new TextMesh[4];
            m_scoreTextOutsidePositions = new Vector3[4];
            m_appearList                = new ActionList[4];
            m_exitAnimation             = new ActionParallelList();
            m_joinList                  = new ActionParallelList[4];
            m_appearReadyText           = new Action[4];
            m_hideReadyText             = new Action[4];
            m_appearScoreText           = new TextMeshColorInterpolation[4];
            m_moveScoreText             = new PositionInterpolation[4];

            m_playing                  = new bool[4];
            m_playerMoveToTeamPosition = new FloatInterpolation[4];

            const float yButtonDiff = -0.2f;

            m_onShowTeamBars = new ActionParallelList();
            m_onHideTeamBars = new ActionParallelList();
            m_leaderboard           = Game.Get().GetLeaderboard();

            // Create and position start button
            {
                Vector3 pos     = m_playerSquares[0].transform.position;
                // x halfway between the first square and the last square this mode uses. For
                // squares at -0.3 and 0.3 the start button lands at x 0, placed 0.5 below them.
                float playersSeparation = m_playerSquares[0].transform.position.x + 0.5f * (m_playerSquares[GameMode.current.GetMaxNumPlayers()-1].transform.position.x - m_playerSquares[0].transform.position.x);
                pos = new Vector3(playersSeparation, pos.y - 0.5f, pos.z);
                m_startButton.transform.position = pos;
                m_startButton.color = specialColor;
                m_startButton.AbortPress();
                m_startButton.gameObject.SetActive(false);
                m_neededPlayersCountDown.gameObject.SetActive(true);
                m_neededPlayersCountDown.transform.position = pos;
                // One countdown stage per required participant of the current meta mode.
                m_neededPlayersCountDown.SetNumStages(GameMetaMode.current.GetMinNumberOfPlayers());
            }

            // Stops hide-and-deactivate actions left from a previous visit so they cannot hide the
            // buttons shown below.
            m_hideAndDeactivateResetButton.Stop();
            m_hideAndDeactivateAIButton.Stop();

            for (int i = 0; i < PlayerManager.numPlayers; i++)
            {
                Vector3 pos     = m_playerSquares[i].transform.position + Vector3.up * yButtonDiff;
                m_AButtons[i].transform.position    = pos;
                m_AButtons[i].SetColor(specialColor);
                m_defaultPlayerPositions[i] = m_playerSquares[i].transform.position;

                // PlayerJoined later sets localized text and a width-based scale on this ready
                // text.
                m_readyText[i] = TwoSidedWithTextControl.GenerateObject(FontType.OpenSansLight);
                m_readyText[i].name = "ready text " + i;
                m_readyText[i].transform.position = m_playerSquares[i].transform.position + Vector3.down * 0.2f;
                m_readyText[i].transform.localScale = Vector3.one * 0.14f;
                m_readyText[i].SetText("READY!");
                m_readyText[i].SetTextColor(specialColor);
                m_appearReadyText           [i] = m_readyText[i].RotateToShowText(TwoSidedMeshControl.RotateDirection.HorizontalUp);
                m_hideReadyText             [i] = m_readyText[i].RotateToHideText(TwoSidedMeshControl.RotateDirection.HorizontalUp);
                colorAction                     .AddText(m_readyText[i].GetTextMesh());

                // Score text is a child of the square, transparent and empty until
                // PlayJoinAnimation fills it and fades it in.
                m_scoreText                 [i] = TextObject.GenerateObject(FontType.OpenSansRegular).textMesh;
                m_scoreText                 [i].transform.localScale = Vector3.one * 0.004f;
                m_scoreText                 [i].color = specialColorTransparent;
                m_scoreText                 [i].anchor = TextAnchor.LowerLeft;
                m_scoreText                 [i].text = string.Empty;
                m_scoreText                 [i].fontSize = 50;
                m_scoreText                 [i].name = "score text " + i;
                m_scoreText                 [i].transform.parent = m_playerSquares[i].transform;

                // Reused for every fade of this text. PlayJoinAnimation, PlayLeftAnimation and
                // HideScores retarget it with Set, and starting from the current colour avoids
                // jumps.
                m_appearScoreText           [i] = new TextMeshColorInterpolation(m_scoreText[i], specialColor, 0.5f, Ease.InCirc);
                m_appearScoreText           [i].useCurrentValueAsStart = true;

                colorAction                     .AddText(m_scoreText[i]);
                m_moveScoreText             [i] = new PositionInterpolation(m_scoreText[i].transform, Vector3.zero,  0.5f, Ease.InCirc);
                m_moveScoreText             [i].useLocalValues = true;
                m_appearList                [i] = new ActionList();
                m_joinList                  [i] = new ActionParallelList();
                m_joinList                  [i].name = "Join list " + i;
                m_playing                   [i] = false;

                // Exit animation: after 0.12 s the join prompt and ready text slide by the menu
                // transition's exit displacement, and the score fades out in 0.04 s.
                Action aButton = new PositionInterpolation(m_AButtons[i].transform, m_AButtons[i].transform.position + GameMenu.menuToPlayersTransition.exitDisplacement, GameMenu.menuToPlayersTransition.exitTime, Ease.InCirc);
                aButton.SetDelay(0.12f);
                Action readyText = new PositionInterpolation(m_readyText[i].transform, m_readyText[i].transform.position + GameMenu.menuToPlayersTransition.exitDisplacement , GameMenu.menuToPlayersTransition.exitTime, Ease.InCirc);
                readyText.SetDelay(0.12f);
                m_exitAnimation.Add(aButton); 
                m_exitAnimation.Add(readyText);
                m_exitAnimation.Add(new TextMeshColorAlphaInterpolation(m_scoreText[i], 0.0f, 0.04f, Ease.InCirc)); 

                // Created with a zero range; MovePlayerToTeam sets the real start and end.
                m_playerMoveToTeamPosition[i] = new FloatInterpolation(0,0,0.3f, Ease.OutSin);

                {
                    // Start and end positions are taken now, so the hide tweens return the texts
                    // and prompts to where OnStart placed them.
                    Vector3 teamTransitionDisplacement = Vector3.down * 0.08f;
                    float teamTransitionTime = 0.2f;

                    PositionInterpolation pos_aux1 = new PositionInterpolation(m_readyText[i].transform, m_readyText[i].transform.position + teamTransitionDisplacement , teamTransitionTime, Ease.InCirc);
                    pos_aux1.useCurrentValueAsStart = true;
                    PositionInterpolation pos_aux2 = new PositionInterpolation(m_AButtons[i].transform, m_AButtons[i].transform.position + teamTransitionDisplacement , teamTransitionTime, Ease.InCirc);
                    pos_aux2.useCurrentValueAsStart = true;

                    m_onShowTeamBars.Add(pos_aux1);
                    m_onShowTeamBars.Add(pos_aux2);
                    
                    PositionInterpolation pos_aux3 = new PositionInterpolation(m_readyText[i].transform, m_readyText[i].transform.position , teamTransitionTime, Ease.InCirc);
                    pos_aux3.useCurrentValueAsStart = true;
                    PositionInterpolation pos_aux4 = new PositionInterpolation(m_AButtons[i].transform, m_AButtons[i].transform.position , teamTransitionTime, Ease.InCirc);
                    pos_aux4.useCurrentValueAsStart = true;

                    m_onHideTeamBars.Add(pos_aux3);
                    m_onHideTeamBars.Add(pos_aux4);
                }
            }

            // Every join prompt is also hidden 0.3 s into the exit.
            for (int i = 0; i < m_AButtons.Length; i++)
            {
                Action hideAction = m_AButtons[i].Hide();
                m_exitAnimation.AddWithDelay(hideAction,0.3f);
            }
            // Counts joystick controllers known to Rewired. The prompt given symbol 2 is the one
            // whose index equals the pad count, or 0 when the start player is a keyboard
            // controller. Example: two pads and a gamepad start player mark prompt 2; the check
            // against 4 keeps the index inside the array.
            int numberXboxGamepads  = ReInput.controllers.GetControllerCount(ControllerType.Joystick);
            int drawingGamepads     = numberXboxGamepads;

            if (PlayerController.IsKeyboardController(startPlayerIndex))
            {
                drawingGamepads = 0;
            }
            
            if (PlatformUtils.IsDesktopPlatform() && numberXboxGamepads < 4)
            {
                m_AButtons[drawingGamepads].SetSymbol(2,true);
            }

            Action startButtonAction = new PositionInterpolation(m_startButton.transform, m_startButton.transform.position + GameMenu.menuToPlayersTransition.exitDisplacement , GameMenu.menuToPlayersTransition.exitTime, Ease.InCirc);
            startButtonAction.SetDelay(0.17f);
            m_exitAnimation.Add(startButtonAction);

            // Controllers beyond the first four start with no slot.
            for (int i = 4; i < m_playerIndex.Length; i++)
            {
                m_playerIndex[i] = -1;
            }

            // Empties every slot, and firstTime skips the shape change to a circle. Each call
            // decrements m_numPlayers, leaving -4, so both counters are reset right after.
            PlayerLeft(0, true);
            PlayerLeft(1, true);
            PlayerLeft(2, true);
            PlayerLeft(3, true);
            m_numPlayers                  = 0;
            m_numParticipants             = 0;
            m_neededPlayersCountDown.UpdateForegroundText();
            m_neededPlayersCountDown.UpdateCountDown();
            // The countdown appears after the queue's initial wait.
            m_playerLeftIconAnimation.Add(m_neededPlayersCountDown.Show());

            if (!m_playerLeftIconAnimation.IsActive())
            {
                m_playerLeftIconAnimation.ExecuteMolon();
            }

            m_playersHaveScores = false;
            bool joined = false;
            // Outside TestEvent content, every leaderboard entry with a score other than -1 is
            // rejoined, either through its stored gamepad (which holds controller index plus one)
            // or as an AI when that gamepad is negative and AI is allowed. joined becomes true for
            // any such entry even if neither join runs, which suppresses the start-player join
            // below.
            if (Publishing.Get().content != Publishing.Content.TestEvent)
            {
                for (int i = 0; i < 4; i++)
                {
                    if (m_leaderboard.GetPlayerScore(i) != -1)
                    {
                        bool joinedSucceedeed = false;
                        if (m_leaderboard.GetPlayerGamepad(i) >= 0)
                        {
                            PlayerJoined(m_leaderboard.GetPlayerGamepad(i) - 1);
                            joinedSucceedeed = true;
                        }
                        else if (GameMetaMode.current.allowsAI)
                        {
                            PlayerJoined(-2);
                            joinedSucceedeed = true;
                        }
                        joined = true;

                        if (m_leaderboard.GetPlayerScore(i) > 0)
                        {
                            m_playersHaveScores = true;
                        }
                    }
                }
            }

            // The clear-scores button appears only when someone was rejoined from the leaderboard
            // in a competitive meta mode. It is placed near the bottom-right in Hold mode, and its
            // hide is added to the exit animation.
            if (joined)
            {
                if (GameMetaMode.current.isCompetitive)
                {
                    m_resetButton.SetPosition2D(screenXScale * (1.0f - marginX), screenYScale * (0.0f + marginY), 2.35f);
                    m_resetButton.mode = ButtonIcon.Mode.Hold;
                    m_resetButton.gameObject.SetActive(true);
                    m_resetButton.Show().Execute();
                    m_exitAnimation.Add(m_hideAndDeactivateResetButton);
                }
            }
            else
            {
                // With no leaderboard entries, the start player is joined on entry.
                PlayerJoined(startPlayerIndex);

            }
            clearScoresAlpha = 0;


            if (GameMetaMode.current.allowsAI)
            {
                // The AI button sits below the reset button and responds to a plain press.
                m_manageAIButton.SetPosition2D(screenXScale * (1.0f - marginX), screenYScale * 0.0645f, 2.35f);
                m_manageAIButton.mode = ButtonIcon.Mode.Press;
                m_manageAIButton.gameObject.SetActive(true);
                m_manageAIButton.Show().Execute();
                m_exitAnimation.Add(m_hideAndDeactivateAIButton);
            }

            // Removes the menu transition's texts as part of the exit.
            m_exitAnimation.Add(GameMenu.menuToPlayersTransition.destroyTexts);

            base.OnStart();
            m_started = true;
        }

        /// <summary>
        /// Start is allowed once participants reach the meta mode's minimum. For example, with a
        /// minimum of 2 and one participant it stays off, the accumulated time resets to 0 and the
        /// pulse hint stops looping.
        /// </summary>
        public void UpdateShowCountDown ()
        {
            m_showStartButton = m_numParticipants >= GameMetaMode.current.GetMinNumberOfPlayers();
            if (!m_showStartButton)
            {
                m_enoughtPlayersAccumTime = 0;
                m_startButton.GetPulseHintAction().SetLooped(false);
            }
        }

        /// <summary>
        /// Refreshes the join prompt icons. Before m_started the icons are set instantly;
        /// afterwards each one changes through a swap animation, and a prompt already swapping is
        /// left as is until the next call.
        /// </summary>
        void TransformToIconSets ()
        {
            UpdateIconsSets();
            if(!m_started)
            {
                for (int i = 0; i < m_AButtons.Length; i++)
                {
                    int startIcon = (int) m_joinButtonsIconSet[i];
                    m_AButtons[i].SetSymbol(startIcon, true);
                }
            }
            else
            {
                for (int i = 0; i < m_AButtons.Length; i++)
                {
                    int destinyIcon = (int) m_joinButtonsIconSet[i];
                    if(!m_AButtons[i].swappingIcon)
                    {
                        m_AButtons[i].GenerateSwapIconAction(destinyIcon).Execute();
                    }
                }                
            }
        }

        /// <summary>
        /// Chooses an icon family for every slot in two passes. First, occupied human slots take
        /// their own controller's family and use up one device of that kind, occupied slots without
        /// a Rewired player keep their family, and empty slots are cleared. Then empty slots, in
        /// order, get the remaining devices: the preferred gamepad family, then the other one, then
        /// the single desktop keyboard, and any left over get the preferred family.
        /// </summary>
        void UpdateIconsSets()
        {
            // A keyboard-and-mouse preference is treated as XboxController for the gamepad passes.
            InterfaceManager.IconSet iconSet = InterfaceManager.Get().iconSet;
            if(iconSet == InterfaceManager.IconSet.KeyboardAndMouse)
            {
                iconSet = InterfaceManager.IconSet.XboxController;
            }
            int numKeyboards = 0;
            if(PlatformUtils.IsDesktopPlatform())
            {
                numKeyboards = 1;
            }
            int numXboxGamepads = GamePad.numXboxGamepads;
            int numPlayStation4Gamepads = GamePad.numPlaystationGamepads;

            // First assign available icons
            for (int i = 0; i < m_playerSquares.Length; i++)
            {
                if(m_playing[i])
                {
                    Player player = m_playerSquares[i].c_playerController.rewiredPlayer;
                    if( player != null)
                    {
                        InterfaceManager.IconSet currentPlayerIconSet = m_playerSquares[i].c_playerController.GetIconSet();
                        switch(currentPlayerIconSet)
                        {
                            case InterfaceManager.IconSet.KeyboardAndMouse:
                            {
                                m_joinButtonsIconSet[i] = InterfaceManager.IconSet.KeyboardAndMouse;
                                numKeyboards--;
                                break;
                            }
                            case InterfaceManager.IconSet.XboxController:
                            {
                                m_joinButtonsIconSet[i] = InterfaceManager.IconSet.XboxController;
                                numXboxGamepads--;
                                break;
                            }
                            case InterfaceManager.IconSet.PlayStationController:
                            {
                                m_joinButtonsIconSet[i] = InterfaceManager.IconSet.PlayStationController;
                                numPlayStation4Gamepads--;
                                break;
                            }
                        }
                    }
                    else
                    {
                        // An occupied slot with no Rewired player keeps the family it already had;
                        // XboxController is used only when it had none.
                        if(m_joinButtonsIconSet[i] == InterfaceManager.IconSet.None)
                        {
                            m_joinButtonsIconSet[i] = InterfaceManager.IconSet.XboxController;
                        }
                    }
                }
                else{
                    m_joinButtonsIconSet[i] = InterfaceManager.IconSet.None;
                }
            }

            // Second, assign active icons, preferring the one in the configuration
            int playerNum = 0;
            // playerNum is shared by all the loops below, so each continues from the slot where
            // the previous one stopped. Example: XboxController preferred, one free Xbox pad, no
            // PlayStation pads and slot 0 playing on the keyboard, so numKeyboards is 0. Slot 1
            // gets XboxController, the loop ends at playerNum 2, the keyboard loop does nothing,
            // and slots 2 and 3 get XboxController from the last loop.
            if(iconSet == InterfaceManager.IconSet.PlayStationController)
            {
                for (; playerNum < m_playerSquares.Length && numPlayStation4Gamepads > 0; playerNum++)
                {
                    if(m_joinButtonsIconSet[playerNum] == InterfaceManager.IconSet.None)
                    {
                        m_joinButtonsIconSet[playerNum] = InterfaceManager.IconSet.PlayStationController;
                        numPlayStation4Gamepads--;
                    }
                }
                for (; playerNum < m_playerSquares.Length && numXboxGamepads > 0; playerNum++)
                {
                    if(m_joinButtonsIconSet[playerNum] == InterfaceManager.IconSet.None)
                    {
                        m_joinButtonsIconSet[playerNum] = InterfaceManager.IconSet.XboxController;
                        numXboxGamepads--;
                    }
                }
            }
            else if(iconSet == InterfaceManager.IconSet.XboxController)
            {
                for (; playerNum < m_playerSquares.Length && numXboxGamepads > 0; playerNum++)
                {
                    if(m_joinButtonsIconSet[playerNum] == InterfaceManager.IconSet.None)
                    {
                        m_joinButtonsIconSet[playerNum] = InterfaceManager.IconSet.XboxController;
                        numXboxGamepads--;
                    }
                }
                for (; playerNum < m_playerSquares.Length && numPlayStation4Gamepads > 0; playerNum++)
                {
                    if(m_joinButtonsIconSet[playerNum] == InterfaceManager.IconSet.None)
                    {
                        m_joinButtonsIconSet[playerNum] = InterfaceManager.IconSet.PlayStationController;
                        numPlayStation4Gamepads--;
                    }
                }
            }
            else
            {
                Debug.LogError("Unexepected default icon set");
            }

            for (; playerNum < m_playerSquares.Length && numKeyboards > 0; playerNum++)
            {
                if(m_joinButtonsIconSet[playerNum] == InterfaceManager.IconSet.None)
                {
                    m_joinButtonsIconSet[playerNum] = InterfaceManager.IconSet.KeyboardAndMouse;
                    numKeyboards--;
                }
            }

            // Whatever is still unassigned shows the preferred family.
            for (; playerNum < m_playerSquares.Length; playerNum++)
            {
                if(m_joinButtonsIconSet[playerNum] == InterfaceManager.IconSet.None)
                {
                    m_joinButtonsIconSet[playerNum] = iconSet;
                }
            }
        }

        /// <summary>
        /// While the exit animation is inactive, handles pending animations, input, AI, square
        /// motion, the reset hold and the start button, and returns Started. Once the exit has
        /// begun it only advances that animation; when the animation stops it deactivates
        /// unoccupied players and returns Stopped, which ends the action.
        /// </summary>
        protected override ActionStatus Step ()
        {
            if (!m_exitAnimation.IsActive())
            {
                // A pending request is replayed only if it still matches the slot: a Join while
                // the slot is playing, a Leave while it is not; otherwise it is dropped. While the
                // list is busy it runs three times faster to catch up.
                for (int i = 0; i < 4; i++)
                {
                    if(m_actionStacked[i] != eStackedAction.None)
                    {
                        if(!m_joinList[i].IsActive())
                        {
                            m_joinList[i].timeFactor = 1;

                            if(m_actionStacked[i] == eStackedAction.Join && m_playing[i])
                            {
                                PlayJoinAnimation(i);
                            }
                            else if (m_actionStacked[i] == eStackedAction.Leave && !m_playing[i])
                            {
                                PlayLeftAnimation(i, false);
                            }
                            m_actionStacked[i] = eStackedAction.None;

                        }
                        else
                        {
                            m_joinList[i].timeFactor = 3;
                        }
                    }
                }
                
                // Slot of the first controller this frame that pressed AddAI. A controller with no
                // slot yields -1, so only joined players can add or clear AI.
                int requestAddAI = -1;
                // Check joins
                for (int i = 0; i < ReInput.players.playerCount; i++)
                {
                    int playerIndex = m_playerIndex[i];
                    // Controllers whose slot has a pending animation are ignored until Step
                    // replays it.
                    if(playerIndex == -1 || m_actionStacked[playerIndex] == eStackedAction.None)
                    {
                        bool buttonDown = ReInput.players.Players[i].GetButtonDown("PlayerJoin");
                        // Join only for a controller without a slot, while free slots remain.
                        if (buttonDown && m_playerIndex[i] == -1)
                        {
                            if (m_numPlayers < PlayerManager.numPlayers)
                            {
                                PlayerJoined(i);
                            }
                        }
                        else if (ReInput.players.Players[i].GetButtonDown("PlayerLeft"))
                        {
                            // PlayerLeft first cancels a start press in progress, restoring the
                            // music volume it faded. Otherwise it removes the controller's player,
                            // and a controller with no slot backs out of the selector.
                            if (m_startButton.delayPressStarted)
                            {
                                MusicManager.Get().SetGameVolume(1, 0.6f, Ease.InCubic);
                                m_startButton.AbortPress();
                            }
                            else if (m_playerIndex[i] != -1)
                            {
                                PlayerLeft(i, false);   
                            }
                            else 
                            {
                                // Exit the player selector

                                if(Publishing.Get().distribution != Publishing.Distribution.SurvivalDemo)
                                {
                                    // Reversing the menu action and returning Stopped leaves the
                                    // screen; OnFinish then sees the reversed menu and does not
                                    // start a game. The SurvivalDemo distribution never backs out
                                    // here.
                                    GameMenu.GetAction().SetReverse(true);
                                    GameMenu.menuToPlayersTransition.modeTextSlideAction.Stop();
                                    return ActionStatus.Stopped;
                                }
                            }
                        }

                        // Handle AI
                        if(requestAddAI == -1 &&
                           ReInput.players.Players[i].GetButtonDown("AddAI"))
                        {
                            requestAddAI = m_playerIndex[i];
                        }
                    }
                }

                // Handle AI
                if(GameMetaMode.current.allowsAI)
                {
                    // A slot counts as filled when it is playing or its leaderboard entry has a
                    // gamepad of 0 or more. The button offers Clear AI when all four slots are
                    // filled and Add AI otherwise.
                    bool allActive = true;
                    for (int i = 0; i < 4; i++)
                    {
                        if(!m_playing[i] && m_leaderboard.GetPlayerGamepad(i) < 0)
                        {
                            allActive = false;
                        }
                    }
                    string buttonStr = string.Empty;
                    if(allActive)
                    {
                        LocalizationManager.TranslatedText clearAI = LocalizationManager.Get().GetTranslatedText(LocalizationManager.FlatHeroesText.ClearAI);
                        buttonStr = clearAI.stringText;
                    }
                    else
                    {
                        LocalizationManager.TranslatedText addAI = LocalizationManager.Get().GetTranslatedText(LocalizationManager.FlatHeroesText.AddAI);
                        buttonStr = addAI.stringText;
                    }
                    m_manageAIButton.SetSideText(buttonStr, Horizontal.Left);

                    // Adds one AI when a slot is free; otherwise removes every square whose
                    // controller index is -2 or lower, the range used for AI.
                    if(requestAddAI >= 0)
                    {
                        if(!allActive)
                        {
                            int addID = PlayerJoined(-2);
                        }
                        else
                        {
                            for (int i = 0;i < 4; i++)
                            {
                                if(m_playerSquares[i].GetControllerIndex() <= -2)
                                {
                                    PlayerLeft(m_playerSquares[i].GetControllerIndex(), false);
                                }
                            }
                        }
                        
                    }
                }
                
                // Wiggle input: each of the first five controllers with a slot whose square has a
                // positive controller index takes its movement as the square's new speed when the
                // squared length exceeds 0.1.
                for (int i = 0; i < 5; i++)
                {
                    int playerIndex = m_playerIndex[i];
                    if (playerIndex != -1)
                    {
                        int controllerIndex = m_playerSquares[playerIndex].GetControllerIndex();
                        // Only players with an assigned controller
                        if (controllerIndex > 0)
                        {
                            Player player = m_playerSquares[playerIndex].c_playerController.rewiredPlayer;
                            Vector3 movement = m_playerSquares[playerIndex].c_playerController.GetMovement(m_playerSquares[playerIndex].c_playerMovement);
                            
                            if (movement.sqrMagnitude > 0.1f)
                            {
                                m_playerSpeeds[playerIndex] = movement;
                            }
                        }
                    }
                }
                
                for (int i = 0; i < PlayerManager.numPlayers; i++)
                {
                    // Speed is applied with a fixed 0.01 factor, not scaled by deltaTime.
                    m_playerSquares[i].transform.position += m_playerSpeeds[i] * 0.01f;
                    
                    // Example at dt = 0.016: a square 0.02 right of its rest point gains -0.16
                    // speed per frame from the spring, and the friction below removes 16% of the
                    // speed each frame.
                    Vector3 diff = m_playerIdlePos[i] - m_playerSquares[i].transform.position;
                    // If for some reason the position went too far away, just send it back.
                    if (diff.sqrMagnitude > Mathf.Pow(0.02f, 2))
                    {
                        // Puts the square back exactly 0.02 from its rest point, along the same
                        // direction.
                        m_playerSquares[i].transform.position = m_playerIdlePos[i] - diff.normalized * 0.02f;
                    }

                    // Now we try to maintain the player in the position with an acceleration based in the distance
                    m_playerSpeeds[i] += diff * Time.deltaTime * 500;

                    // Add a little bit of friction just to stop them and make the player keep teh movement only for a little bit
                    m_playerSpeeds[i] -= m_playerSpeeds[i] * Time.deltaTime * 10;

                }

                // Clear-scores hold, skipped while the reset button's hide is running. A full hold
                // hides the button, fades every score out, restarts the leaderboard and resets the
                // fade progress.
                if(!m_resetButton.Hide().IsActive())
                {
                    if(m_resetButton.heldPercentage >= 1)
                    {
                        m_resetButton.Hide().Execute();
                        HideScores().Execute();
                        m_leaderboard.Restart();
                        clearScoresAlpha = 0;
                    }
                    else if(m_resetButton.mode == ButtonIcon.Mode.Hold)
                    {
                        // Progress jumps up with the hold but decays smoothly: at 0.5 with dt 0.02
                        // it drops to 0.5 - 0.5 * 12 * 0.02 = 0.38.
                        if(clearScoresAlpha < m_resetButton.heldPercentage)
                        {
                            clearScoresAlpha = m_resetButton.heldPercentage;
                        }
                        else
                        {
                            clearScoresAlpha -= clearScoresAlpha * 12 * Time.deltaTime;
                        }

                        clearScoresAlpha = Mathf.Clamp01(clearScoresAlpha);

                        for (int i = 0; i < 4; i++)
                        {
                            // Only visible scores react. The alpha eases toward InQuad of the
                            // remaining progress at 5 * dt per frame, and the text rises up to
                            // 0.15 above its rest offset.
                            if(m_scoreText[i].color.a > 0)
                            {
                                float factor = 1-clearScoresAlpha;
                                Color color = m_scoreText[i].color;
                                Color colorOutside = new Color(color.r, color.g, color.b, Easings.InQuad(factor));
                                Color  newColor = Color.Lerp(color, colorOutside, Time.deltaTime * 5);
                                m_scoreText[i].color = newColor;

                                // Skipped while the appear move runs, so the two position writers
                                // do not fight.
                                if(!m_moveScoreText[i].IsActive())
                                {
                                    m_scoreText[i].transform.localPosition = m_scoreTextOutsidePositions[i] + Vector3.up * 0.15f * Easings.OutQuad(clearScoresAlpha);
                                }
                            }
                        }
                    }
                }

                if(m_showStartButton)
                {
                    m_enoughtPlayersAccumTime += Time.deltaTime;
                    // After 5 s of start being available, the hint pulses unless it is already
                    // pulsing or the exit has begun.
                    if(m_enoughtPlayersAccumTime > 5)
                    {
                        if(!m_startButton.GetPulseHintAction().isActive && !m_exitAnimation.isActive)
                        {
                            m_startButton.GetPulseHintAction().Execute();
                        }
                    }
                }

                // MenuInput.GetButtonDown returns -1 when no controller pressed StartGame.
                if (MenuInput.GetButtonDown("StartGame") != -1 && !m_exitAnimation.isActive)
                {
                    // Too few participants: the countdown flashes in attack colour, and the shake
                    // and sound play only when the button is not already shaking.
                    if (!m_showStartButton)
                    {
                        m_neededPlayersCountDown.UpdateReactColor(StyleManager.Get ()
                                                                  .GetAttackColor (-1));
                        m_neededPlayersCountDown.ColorReact().Execute();
                        if(!m_shakeOnNotEnoughtPlayers.isActive)
                        {
                            m_shakeOnNotEnoughtPlayers.Execute();
                            SoundEffectPlayer.main.PlaySound(SoundLibrary.EffectList.CouldntStartGame);
                        }
                    }
                    else
                    {
                        // With enough participants, the music fades to silence over 0.3 s when the
                        // expected level forces a default song that exists; a PlayerLeft press
                        // during the hold restores it.
                        if(LevelManager.expected != null && LevelManager.expected.hasDefaultSong && LevelManager.expected.forceSong &&
                            SongsLibrary.Get().DoesSongExists(LevelManager.expected.songDefault))
                        {
                            MusicManager.Get().SetGameVolume(0, 0.300f, Ease.OutQuad);
                        }
                    }
                }

                // Start confirmed: playing squares are collected as the match players, their
                // controllers are ignored by the start button, and their ready texts rotate away,
                // while empty squares slide out after 0.04 s. The centring action is registered
                // with the meta mode and added to the exit after the slide time plus 0.2 s, and
                // the exit starts. From the next Step only the else branch runs.
                if (m_startButton.pressed && !m_exitAnimation.isActive)
                {
                    List<PlayerStats> currentPlayers = new List<PlayerStats>();
                    for (int i = 0; i < PlayerManager.numPlayers; i++)
                    {
                        if(m_playing[i])
                        {
                            // The square stores controller index plus one, so subtracting one
                            // gives the index the start button uses.
                            m_startButton.AddIgnoredController(m_playerSquares[i].GetControllerIndex() - 1);
                            currentPlayers.Add(m_playerSquares[i]);
                            m_exitAnimation.Add(m_readyText[i].RotateToHideText(TwoSidedMeshControl.RotateDirection.HorizontalDown));
                        }
                        else
                        {
                            m_exitAnimation.AddWithDelay(new PositionInterpolation(m_playerSquares[i].transform, m_playerSquares[i].transform.position + GameMenu.menuToPlayersTransition.exitDisplacement , GameMenu.menuToPlayersTransition.exitTime, Ease.InCirc), 0.04f);
                        }
                    }

                    PlacePlayersOnCenter center = new PlacePlayersOnCenter(currentPlayers);
                    if(GameMode.current.lateMoveInPlayers)
                    {
                        center.downOffset = -0.9f;
                    }
                    
                    m_startButton.GetPulseHintAction().SetLooped(false);

                    GameMetaMode.centerAction = center; 
                    GameMetaMode.OverrideActivePlayers(currentPlayers); 
                    Game.matchSetup.Apply();

                    m_exitAnimation.Add(new DelayedAction(center, GameMenu.menuToPlayersTransition.exitTime + 0.2f));
                    // Started rather than executed; the else branch below updates it every frame.
                    m_exitAnimation.Start();
                }
            }
            else
            {
                if (m_exitAnimation.Update() == ActionStatus.Stopped)
                {
                    // allowPaletteRotate is true only for slots that PlayerJoined filled and
                    // PlayerLeft has not cleared, so this deactivates the empty slots.
                    for (int i = 0; i < 4; i++)
                    {
                        if (!m_playerSquares[i].allowPaletteRotate)
                            Game.playerManager.DeactivatePlayer(i);
                    }

                    m_startingGame = true;
                    return ActionStatus.Stopped;
                }
            }
            
            return ActionStatus.Started;
        }

        /// <summary>
        /// Runs both when the game starts and when the player backs out. It stops the countdown and
        /// per-slot animations and destroys the ready and score texts, which OnStart recreates next
        /// time. Depending on whether the menu action was reversed, it then records teams and
        /// starts the game or hides the reset and AI buttons.
        /// </summary>
        protected override void OnFinish ()
        {
            Game.onNewLevelStarts.Dispatch();
            PoolPreloadManager.Get().generateEnabled = false;
            m_started = false;

            m_playerLeftIconAnimation.Stop();
            m_neededPlayersCountDown.Hide().Execute();
            // Only a game start deactivates the countdown and start button at once.
            if(m_startingGame)
            {
                m_neededPlayersCountDown.gameObject.SetActive(false);
                m_startButton.gameObject.SetActive(false);
            }
            base.OnFinish();

            PlayerStats[] players       = Game.playerManager.allPlayers;
            ChangeColorPaletteAction    colorAction = ChangeColorPaletteAction.Get();

            for (int i = 0; i < m_appearReadyText.Length; i++)
            {
                m_appearReadyText[i].Stop();
                m_hideReadyText[i].Stop();
            }

            for (int i = 0; i < m_appearScoreText.Length; i++)
            {
                m_appearScoreText[i].Stop();
            }

            for (int i = 0; i < m_moveScoreText.Length; i++)
            {
                m_moveScoreText[i].Stop();
            }

            for (int i = 0; i < m_joinList.Length; i++)
            {
                m_joinList[i].Stop();
            }
            
            // Backing out hides each join prompt not already hiding, after 0.6 s and at 2.6 times
            // speed.
            if(!m_startingGame)
            {
                ActionParallelList buttonExit = new ActionParallelList();
                for (int i = 0; i < m_AButtons.Length; i++)
                {
                    if(!m_AButtons[i].Hide().isActive)
                    {
                        buttonExit.Add(m_AButtons[i].Hide());
                    }
                }
                DelayedAction da = new DelayedAction (buttonExit, 0.6f);
                da.timeFactor = 2.6f;
                da.Execute();
            }

            // Removed from the palette action before destruction so it no longer holds these
            // meshes.
            for (int i = 0; i < m_readyText.Length; i++)
            {
                colorAction.RemoveText(m_readyText[i].GetTextMesh());
                UnityEngine.Object.Destroy(m_readyText[i].gameObject);
            }

            for (int i = 0; i < m_scoreText.Length; i++)
            {
                colorAction.RemoveText(m_scoreText[i]);
                UnityEngine.Object.Destroy(m_scoreText[i].gameObject);
            }

            // Back to Icon mode so neither button reacts until the next OnStart sets its mode.
            m_resetButton.mode = ButtonIcon.Mode.Icon;
            m_manageAIButton.mode = ButtonIcon.Mode.Icon;

            if (!GameMenu.GetAction().IsReversed())
            {
                for (int i = 0; i < players.Length; i++)
                {
                    PlayerStats p = players[i];
                    // m_latestTeams is indexed by the player's own index, not by the loop index.
                    m_latestTeams[p.GetPlayerIndex()] = p.GetTeamIfThereAreTeams();
                }

                Game.Get().GetScenarioArea().SetGenerateModeGenerate();
                Game.Get().startMode = Game.StartMode.FromMenu;
                PlayerManager.main.PlacePlayerChunksOnTop();
                Game.matchSetup.Apply();

                GameMode.current.levelScheduler.SetLastLevelPlayed(0, 2);
                Game.Get().StartGame().Execute();
                FastForwardIconManager.Get().SetTarget(Game.Get().StartGame());
            }
            else
            {
                // Backing out runs the hide-and-deactivate actions, which OnStart stops on the
                // next visit.
                m_hideAndDeactivateAIButton.Execute();
                m_hideAndDeactivateResetButton.Execute();
            }

            for(int i = 0; i < GameMenu.menuToPlayersTransition.modeTextList.Count; i++)
            {
                colorAction.RemoveText(GameMenu.menuToPlayersTransition.modeTextList[i].GetTextMesh());
            }

            m_title.winnerSquare.gameObject.SetActive(false);
        }

        /// <summary>
        /// Retargets the reused per-slot fade tweens to a transparent special colour over 0.1 s and
        /// returns them as one unstarted parallel list for the caller to execute. A later
        /// PlayJoinAnimation retargets the same tweens back.
        /// </summary>
        private Action HideScores()
        {
            Color hidingColor = StyleManager.Get().GetSpecialColor();
            Color hideColor = new Color(hidingColor.r, hidingColor.g, hidingColor.b, 0);

            ActionParallelList action = new ActionParallelList();

            for (int i = 0; i < 4; i++)
            {
                m_appearScoreText[i].Set(hideColor, 0.1f, Ease.InCirc);
                action.Add(m_appearScoreText[i]);
            }
            
            return action;        
        }

        /// <summary>
        /// Gives each team's playing members display colours: a lone player keeps its original
        /// colour, two players swap colours, and three all take the special colour. Teams 0 to 3
        /// are checked, and a team with no members or four members is left unchanged.
        /// </summary>
        private void UpdatePlayerTeamColours()
        {
            for (int t = 0; t <= 3; t++)
            {
                List<PlayerStats> teamMembers = new List<PlayerStats>();

                for( int i = 0; i < GameMode.current.GetMaxNumPlayers(); i++)
                {
                    if(m_playing[i])
                    {
                        int team = m_playerSquares[i].GetTeamIfThereAreTeams();
                        if (team == t)
                        {
                            teamMembers.Add(m_playerSquares[i]); 
                        }
                    }
                }
                
                switch(teamMembers.Count)
                {
                   case 1:
                     teamMembers[0].SetTeam(t,teamMembers[0].GetOriginalColor());
                     break;
                   case 2:
                     teamMembers[0].SetTeam(t,teamMembers[1].GetOriginalColor());
                     teamMembers[1].SetTeam(t,teamMembers[0].GetOriginalColor());
                     break;
                   case 3:
                     teamMembers[0].SetTeam(t,StyleManager.Get().GetSpecialColor());
                     teamMembers[1].SetTeam(t,StyleManager.Get().GetSpecialColor());
                     teamMembers[2].SetTeam(t,StyleManager.Get().GetSpecialColor());
                     break;
                }
            }
        }

        /// <summary>
        /// Reads the tween's current value before stopping it, so the new move starts where the
        /// previous one was. The target is the team stripe's y, or 0 with no team; the team index
        /// must be 0, 1 or 2, as there are only three stripes.
        /// </summary>
        void MovePlayerToTeam (int i)
        {
            float startingPosition  = m_playerMoveToTeamPosition[i].val;
            m_playerMoveToTeamPosition[i].Stop();
            float teamPos = 0;
            if(m_playerSquares[i].GetTeamIfThereAreTeams() != -1)
            {
                teamPos = m_teamStripes[m_playerSquares[i].GetTeamIfThereAreTeams()].m_rectangle.transform.position.y;
            }
            m_playerMoveToTeamPosition[i].Set(startingPosition, teamPos);
            m_playerMoveToTeamPosition[i].Execute();
        }

        /// <summary>
        /// Counts teams below the mode's maxNumTeams that have at least one playing member; the
        /// break counts each team once. Example: playing members on teams 0, 0 and 2 give 2.
        /// </summary>
        public int GetNumActiveTeams()
        {
            int num = 0;

            List<PlayerStats> allPlayers = PlayerManager.main.activePlayers;
            for( int t = 0; t < GameMode.current.maxNumTeams; t++)
            {
                for( int i = 0; i < allPlayers.Count; i++ )
                {
                    if(m_playing[i])
                    {
                        if(allPlayers[i].GetTeam() == t)
                        {
                            num++;
                            break;
                        }
                    }
                }
            }

            return num;
        }

        /// <summary>
        /// Participants are teams when ShouldThereBeTeams holds, otherwise individual players.
        /// </summary>
        void UpdateParticipants ()
        {
            if(ShouldThereBeTeams())
            {
                m_numParticipants = GetNumActiveTeams();
            }
            else
            {
                m_numParticipants = m_numPlayers;
            }
        }

        /// <summary>
        /// Colours each of the three stripes after the first playing member of that team, or fades
        /// it to no colour when the team has none.
        /// </summary>
        void UpdateTeamColours()
        {
            for (int i = 0; i < 3; i++)
            {
                bool activeTeam = false;
                for( int j = 0; j < GameMode.current.GetMaxNumPlayers(); j++ )
                {
                    if(m_playing[j])
                    {
                        if (m_playerSquares[j].GetTeamIfThereAreTeams() == i)
                        {
                            m_teamStripes[i].SetPlayerColor(m_playerSquares[j].GetOriginalColor());
                            activeTeam = true;
                            break;
                        }   
                    }
                }
                if(!activeTeam)
                {
                    m_teamStripes[i].SetNoColor();
                }
            }
        }

        /// <summary>
        /// True only when some playing slot has a team other than -1 and 1, and not every slot,
        /// playing or not, carries the same team. Leading -1 values are skipped when picking the
        /// first team, but a -1 after it counts as different. Example: teams 1, 1, 1, 1 give false;
        /// slot 0 playing on team 0 with slot 1 on team 1 gives true.
        /// </summary>
        bool ShouldThereBeTeams()
        {
            bool shouldThereBeTeams = false;
            bool allTeamsAreTheSame = true;
            int firstTeam = -1;
            for( int i = 0; i < GameMode.current.GetMaxNumPlayers(); i++ )
            {
                int team = m_playerSquares[i].GetTeamIfThereAreTeams();
                if(m_playing[i] && team != -1 && team != 1)
                {
                    shouldThereBeTeams = true;
                }
                if(firstTeam == -1)
                {
                    firstTeam = team;
                }
                else if(team != firstTeam)
                {
                    allTeamsAreTheSame = false;
                }
            }
            return shouldThereBeTeams && !allTeamsAreTheSame;
        }

        /// <summary>
        /// Puts a controller (index 0 or more) or an AI (-2 or less) in a slot and returns the
        /// slot, or -1 when none fits. A slot whose leaderboard gamepad names this controller wins.
        /// Failing that, it takes the first free slot whose leaderboard gamepad is -1, or one
        /// reserved for an AI when a controller above 0 joins. It then updates maps, counters and
        /// countdown, refreshes icons, and animates the join or stacks it.
        /// </summary>
        int PlayerJoined (int controllerIndex)
        {
            int i;
            bool foundPlayer = false;
            int untagged = -1;
            for (i = 0; i < GameMode.current.GetMaxNumPlayers(); i++)
            {
                if(controllerIndex <= -2)
                {
                    controllerIndex = -2;
                    // For an AI the index is reset to -2 for each slot, and it is decremented down
                    // to -6 only when that slot's leaderboard entry is an AI and the slot is
                    // playing; otherwise it stays -2.
                    for(; m_leaderboard.GetPlayerGamepad(i) <= -2 && m_playing[i] && controllerIndex > -6; controllerIndex--){}
                }

                // An AI matches a free slot whose leaderboard gamepad equals its index; a human
                // matches when the stored gamepad minus one equals its index.
                if (       controllerIndex >= 0 && (m_leaderboard.GetPlayerGamepad(i) - 1) == controllerIndex
                   || controllerIndex <= -2 && m_leaderboard.GetPlayerGamepad(i) == controllerIndex && !m_playing[i])
                {
                    foundPlayer = true;
                    break;
                }
                else if (m_playing[i] == false && untagged == -1)
                {
                    if (m_leaderboard.GetPlayerGamepad(i) == -1 || m_leaderboard.GetPlayerGamepad(i) <= -2 && controllerIndex > 0)
                    {
                        untagged = i;
                    }
                }
            }

            if (foundPlayer == false)
            {
                if (untagged != -1)
                {
                    foundPlayer = true;
                    i = untagged;
                }
            }
            
            if (foundPlayer == false)
                return -1;

            // For humans, both maps are set, the square stores index plus one, and the start
            // button stops ignoring this controller.
            if (controllerIndex >= 0)
            {
                m_playerIndex[controllerIndex] = i;
                m_indexPlayers[i] = controllerIndex;

                m_playerSquares[i].SetControllerIndex(controllerIndex + 1);
                m_playerSquares[i].c_playerController.OnControllerAssigned();
                m_startButton.RemoveIgnoredController(controllerIndex);
                float baseSizeReadyText = 0.135f;
                LocalizationManager.TranslatedText readyText = LocalizationManager.Get().GetTranslatedText(LocalizationManager.FlatHeroesText.Ready);
                m_readyText[i].SetText(readyText.stringText);
                float textWidth = m_readyText[i].GetTextMesh().GetComponent<Renderer>().bounds.extents.x;
                // Long localized text is shrunk: scale = 0.135 - max(halfWidth - 0.12, 0) * 0.5. A
                // half-width of 0.16 gives 0.115, and anything up to 0.12 keeps 0.135.
                float scaleFactor = baseSizeReadyText - Mathf.Max(textWidth - 0.12f, 0) * 0.5f;
                m_readyText[i].transform.localScale = Vector3.one * scaleFactor;
            }
            else
            {
                // AIs have no controller entry; the square keeps the negative index, which
                // PlayerLeft and the AI clear use to find it.
                m_indexPlayers[i] = -1;
                m_numAIPlaying++;
                m_playerSquares[i].SetControllerIndex(controllerIndex);
                float baseSizeReadyText = 0.135f;
                LocalizationManager.TranslatedText readyText = LocalizationManager.Get().GetTranslatedText(LocalizationManager.FlatHeroesText.AI);
                m_readyText[i].SetText(readyText.stringText);
                float textWidth = m_readyText[i].GetTextMesh().GetComponent<Renderer>().bounds.extents.x;
                float scaleFactor = baseSizeReadyText - Mathf.Max(textWidth - 0.12f, 0) * 0.5f;
                m_readyText[i].transform.localScale = Vector3.one * scaleFactor;
            }

            m_numPlayers++;
            m_playerSquares[i].allowPaletteRotate = true;
            m_playing[i] = true;
            
            UpdateParticipants();

            // While participants are at or below the minimum, each join moves the countdown down
            // one stage and queues its update.
            if (m_numParticipants >= 0 && m_numParticipants <= GameMetaMode.current.GetMinNumberOfPlayers())
            {
                m_neededPlayersCountDown.gameObject.SetActive(true);
                m_neededPlayersCountDown.currentStage--;
                if (m_numParticipants == GameMetaMode.current.GetMinNumberOfPlayers())
                {
                    m_playerLeftIconAnimation.Add(m_neededPlayersCountDown.GenerateUpdateCountDown());

                }
                else
                {
                    m_playerLeftIconAnimation.Add(m_neededPlayersCountDown.GenerateUpdateCountDown());
                }


                if (!m_playerLeftIconAnimation.IsActive())
                {
                    m_playerLeftIconAnimation.ExecuteMolon();
                }
            }

            TransformToIconSets();

            // If the slot is still animating, a Join is recorded unless a Leave is pending; a kept
            // Leave is dropped later by Step while the slot is playing.
            if (m_joinList[i].IsActive())
            {
                if(m_actionStacked[i] != eStackedAction.Leave)
                {
                    m_actionStacked[i] = eStackedAction.Join;
                }
                return i;
            }

            PlayJoinAnimation(i);
            return i;
        }

        /// <summary>
        /// Shows the slot as joined: the join prompt hides, the ready text rotates in, and then the
        /// score moves out to its rest offset while fading in. In parallel the square jumps to a
        /// square shape and pulses after 0.3 s.
        /// </summary>
        void PlayJoinAnimation (int i)
        {
            int controllerIndex = m_playerSquares[i].GetControllerIndex();
            // The stored score is shown only in a competitive mode when scores exist, this slot
            // has one, and the joining controller matches the leaderboard's; otherwise the text is
            // empty.
            int playerScore = m_leaderboard.GetPlayerScore(i);
            
            // If is a competitive session, show previous scores
            if (m_playersHaveScores && playerScore != -1 && controllerIndex == m_leaderboard.GetPlayerGamepad(i) && GameMode.current.isCompetitive)
            {
                m_scoreText[i].text = "" + playerScore;
            }
            else
            {
                m_scoreText[i].text = "" + string.Empty;
            }
            Color specialColor = StyleManager.Get().GetSpecialColor();
            // The rest offset is (0.6, 0.6, 0) in the square's local space; the move tween runs
            // from the square's centre to it.
            m_scoreTextOutsidePositions[i] = (new Vector3(1,1)) * 0.6f;
            m_moveScoreText[i].Set(Vector3.zero ,m_scoreTextOutsidePositions[i], 0.3f, Ease.OutBackLight);
            m_appearScoreText[i].Set(specialColor, 0.1f, Ease.InCirc);
            ActionParallelList buttonHide = new ActionParallelList();
            buttonHide.Add(m_AButtons[i].Hide());
            m_appearList[i].Clear();
            m_appearList[i].Add(buttonHide);
            m_appearList[i].Add(m_readyText[i].RotateToShowText(TwoSidedMeshControl.RotateDirection.HorizontalUp));
            
            ActionParallelList scoreUpdate = new ActionParallelList();
            scoreUpdate.Add(m_appearScoreText[i]);
            scoreUpdate.Add(m_moveScoreText[i]);
            m_appearList[i].Add(scoreUpdate);

            m_joinList[i].Clear();
            m_joinList[i].Add(m_appearList[i]);
            m_joinList[i].Add(m_playerSquares[i].ConvertToSquaredShapeJump(0.2f));
            m_joinList[i].AddWithDelay(m_playerSquares[i].c_playerPulseEffects.PulseSubtleExecuteAction(), 0.3f);
            m_joinList[i].Execute();
            AudioSource joinSound = SoundEffectPlayer.main.PlaySound(SoundLibrary.EffectList.PlayerJoin);
            // Stereo pan by slot: 0 gives -0.8, 1 gives -0.4, 2 gives 0 and 3 gives 0.4.
            float pan = i * 0.4f -0.8f;
            joinSound.panStereo = pan;

            UpdateShowCountDown();
        }

        /// <summary>
        /// Frees the slot of a controller or AI index. For an AI it searches the playing slots for
        /// a square with that index. For a human it looks the slot up and clears both maps, so that
        /// controller must currently have a slot. Counters, countdown and icons are then updated,
        /// and the leave animation plays or is stacked.
        /// </summary>
        void PlayerLeft (int controllerIndex, bool firstTime)
        {
            int playerIndex = -1;
            if (controllerIndex <= -2)
            {
                m_numAIPlaying--;
                playerIndex = 0;

                for(; playerIndex < 4; playerIndex++)
                {
                    if(m_playing[playerIndex] && m_playerSquares[playerIndex].GetControllerIndex() == controllerIndex)
                    {
                        break;
                    }
                }
            }
            else
            {
                playerIndex = m_playerIndex[controllerIndex];
                m_playerIndex[controllerIndex] = -1;
                m_indexPlayers[playerIndex] = -1;
                m_playerSquares[playerIndex].c_playerController.OnControllerUnassigned();
            }
        
            m_numPlayers--;
            // The start button ignores controllers that are not playing.
            m_startButton.AddIgnoredController(controllerIndex);
            m_playerSquares[playerIndex].SetControllerIndex(0);
            m_playerSquares[playerIndex].allowPaletteRotate = false;
            m_playing[playerIndex] = false;
            
            UpdateParticipants();

            // Only strictly below the minimum. Example with a minimum of 2: joining to reach 2
            // moves the countdown one stage down in PlayerJoined, and leaving back to 1 moves it
            // one stage up here.
            if (m_numParticipants >= 0 && m_numParticipants < GameMetaMode.current.GetMinNumberOfPlayers())
            {
                m_neededPlayersCountDown.gameObject.SetActive(true);
                m_neededPlayersCountDown.currentStage++;
                m_playerLeftIconAnimation.Add(m_neededPlayersCountDown.GenerateUpdateCountDown());
                if (!m_playerLeftIconAnimation.IsActive())
                {
                    m_playerLeftIconAnimation.ExecuteMolon();
                }
                
            }

            TransformToIconSets();

            // A slot still animating records a Leave unless a Join is pending, and the leave sound
            // plays only when the animation runs at once.
            if (m_joinList[playerIndex].IsActive())
            {
                if(m_actionStacked[playerIndex] != eStackedAction.Join)
                {
                    m_actionStacked[playerIndex] = eStackedAction.Leave;
                }
                return;
            }
            else
            {
                AudioSource joinSound = SoundEffectPlayer.main.PlaySound(SoundLibrary.EffectList.PlayerLeft);
                float pan = playerIndex * 0.4f -0.8f;
                joinSound.panStereo = pan;
            }

            PlayLeftAnimation(playerIndex, firstTime);
        }

        /// <summary>
        /// Shifts the background colour for inactive squares. When the channel sum exceeds the
        /// threshold, each channel is darkened by the smaller step; otherwise it is lightened by
        /// the larger one. A mid-grey with channels of 0.5 sums to 1.5 and is darkened.
        /// </summary>
        Color GetInactiveColor()
        {
            Color backgroundColor   = StyleManager.Get().GetBackgroundColour();
            if(backgroundColor.r + backgroundColor.g + backgroundColor.b > 0.392156862f)
            {
                backgroundColor.r -= 0.058823530f;
                backgroundColor.g -= 0.058823530f;
                backgroundColor.b -= 0.058823530f;
            }
            else
            {
                backgroundColor.r += 0.078431375f;
                backgroundColor.g += 0.078431375f;
                backgroundColor.b += 0.078431375f;
            }
            return backgroundColor;
        }

        /// <summary>
        /// Shows the slot as empty: the score fades out, the ready text hides, and the join prompt
        /// is shown; after 0.2 s the text rotates hidden. Unless firstTime is set, the square also
        /// turns into a circle in the inactive colour.
        /// </summary>
        void PlayLeftAnimation(int i, bool firstTime)
        {
            Color specialColor = StyleManager.Get().GetSpecialColor();
            Color hideColor = new Color(specialColor.r, specialColor.g, specialColor.b, 0);

            m_appearScoreText[i].Set(hideColor, 0.1f, Ease.InCirc);
            m_appearList[i].Clear();
            m_appearList[i].Add(m_appearScoreText[i]);
            m_appearList[i].Add(m_hideReadyText[i]);
            m_appearList[i].Add(new ExecuteAction(m_AButtons[i].Show()));
            m_appearList[i].Add(new WaitAction(0.2f));
            
            m_appearList[i].Add(m_readyText[i].RotateToHideText(TwoSidedMeshControl.RotateDirection.HorizontalUp));
            
            m_joinList[i].Clear();
            m_joinList[i].Add(m_appearList[i]);

            Color squareColorLessTransparent = GetInactiveColor();
            if (!firstTime)
            {
                m_joinList[i].Add(m_playerSquares[i].ConvertToCircle(0.2f, squareColorLessTransparent));
            }

            m_joinList[i].Execute();
            UpdateShowCountDown ();
        }

        /// <summary>
        /// A controller connecting or disconnecting refreshes the icons only while the screen is
        /// running, since the per-slot arrays exist only after OnStart.
        /// </summary>
        private void OnControllerChanged(lemon.Event data)
        {
            if(m_started)
            {
                TransformToIconSets();
            }
        }
    }
}
