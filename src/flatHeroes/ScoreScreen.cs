/*
 * Builds and runs the end-of-match score screen as a singleton action list that sets the game
 * state to Menu and then runs a nested transition action. The nested action builds its bars, texts
 * and buttons in a coroutine started from its constructor, spreads that work over several frames,
 * and reports to the parallel load manager when it is done. When the nested action starts, it
 * freezes the active players and sorts the non-empty teams by score. It then chains animations
 * that turn players into icons, grow stacked score bars, fly winner squares into the leaderboard
 * and reveal the buttons. Each step polls those held buttons, and the finish builds an outro that
 * either returns to the menu or restarts the match.
 */
using lemon;
using lemon.flat;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

namespace flatHeroes
{
    /// <summary>
    /// Singleton stage whose children are the two actions added in its constructor, in that order:
    /// a switch to the Menu game state, then the score transition.
    /// </summary>
    public class ScoreScreen : ActionList
    {

        #region Static
        /// <summary>
        /// Returns the single instance, which stays null until Create has run.
        /// </summary>
        public static ScoreScreen Get() { return ms_instance; }
        #endregion
        /// <summary>
        /// Private so that only Create can build the stage. Building it also builds the transition
        /// action, whose constructor starts loading the score-screen objects right away. It also
        /// reads the leaderboard from Game.Get(), so the game must already exist.
        /// </summary>
        private ScoreScreen()
        {
            this.name = "score screen stage";

            Add(new Game.SetStateAction(Game.State.Menu));
            Add(new GameToScoreScreenTransitionAction(Game.Get().GetLeaderboard()));
        }

        #region Static
        /// <summary>
        /// Static proxy for m_mode that reads and writes through Get(), so Create must run before
        /// it is used. The value decides how team scores are formatted and whether bullet-kill bars
        /// get any height.
        /// </summary>
        public static GameHUD.Mode mode { get { return Get().m_mode; } set { Get().m_mode = value; } }
        #endregion
        #region Static functions
        /// <summary>
        /// Idempotent: later calls keep the existing instance, so the transition objects are loaded
        /// only once.
        /// </summary>
        public static void Create()
        {
            if (ms_instance == null)
            {
                ms_instance = new ScoreScreen();
            }
        }
        #endregion

        #region Static private
        private static ScoreScreen ms_instance = null;
        #endregion

        #region Private atributes
        /// <summary>
        /// Starts in Points mode. OnStart also forces Points whenever the party meta mode is
        /// current.
        /// </summary>
        GameHUD.Mode m_mode = GameHUD.Mode.Points;
        #endregion
        #region Internal classes
        /// <summary>
        /// Action that lays out and animates the results, waits for a held button, and then runs
        /// either the menu return or the match restart.
        /// </summary>
        class GameToScoreScreenTransitionAction : ActionList
        {
            /// <summary>
            /// Records which button ended the screen. OnFinish branches on this value to choose the
            /// menu transition or the restart path.
            /// </summary>
            enum eChoosenOptionOnFinish
            {
                Restart,
                Menu,
            }
            /// <summary>
            /// Runs the loader at construction time, not on start, so every object exists before
            /// the screen is shown. OnStart indexes the arrays filled by the loader, so loading has
            /// to finish before this action starts.
            /// </summary>
            public GameToScoreScreenTransitionAction(Leaderboard leaderboard)
            {
                CoroutineAction loader = new CoroutineAction(ParallelLoad(leaderboard));
                loader.Execute();
            }

            #region Parallel Load
            /// <summary>
            /// Coroutine that creates every reusable object of the screen. Each yield hands control
            /// back for a frame, so the cost is spread out instead of causing one long stall.
            /// </summary>
            private IEnumerator ParallelLoad(Leaderboard leaderboard)
            {
                // Each per-player array is sized by the player count. OnStart indexes these arrays
                // by player index, not by position in the active list.
                int numPlayers = PlayerManager.numPlayers;

                // The growth time comes from the length of a library sound effect, so the bar
                // animation lasts as long as that clip. A zero length falls back to 0.7 seconds.
                m_growAnimationTime = SoundLibrary.Get().soundEffects[86].lenght;
                if (m_growAnimationTime == 0.0f)
                    m_growAnimationTime = 0.7f;

                m_scoreBars = new Shape[numPlayers];
                m_scoreBarQuadrilateral = new QuadRoundedCornersContour[numPlayers];
                m_scoreBarsScale = new QuadRoundedCornersContour.HeightInterpolation[numPlayers];
                m_scoreBarsPosition = new PositionInterpolation[numPlayers];
                m_scaleBarAction = new ActionParallelList[numPlayers];

                m_scoreBarBulletQuadrilateral = new QuadRoundedCornersContour[numPlayers];
                m_scoreBarsBullets = new Shape[numPlayers];
                m_scoreBarsBulletsScale = new QuadRoundedCornersContour.HeightInterpolation[numPlayers];

                m_scoreText = new TextMesh[numPlayers];
                m_scoreTextColor = new TextMeshColorInterpolation[numPlayers];

                // Title starts fully transparent (alpha 0) and waits for its fade-in. Font size
                // 100 at scale 0.01 gives a crisp mesh at a small world size. Registering it with
                // the palette changer keeps its color in step with palette swaps.
                m_titleText = GamePrefabs.Get().GenerateTextMeshCorbetRegular();
                m_titleText.color = new Color(0, 0, 0, 0);
                LocalizationManager.TranslatedText matchScoresText = LocalizationManager.Get().GetTranslatedText(LocalizationManager.FlatHeroesText.MatchScores);
                m_titleText.text = matchScoresText.stringText;
                m_titleText.fontSize = 100;
                m_titleText.transform.localScale = Vector3.one * 0.01f;
                ChangeColorPaletteAction.Get().AddText(m_titleText);

                // Zero-duration placeholder. OnStart gives it the real start color, end color and
                // fade time.
                m_titleTextColor = new TextMeshColorInterpolation(m_titleText, Color.white, 0, Ease.Linear);

                // Next-round button. Hold mode with a 0.4 s hold time means Step only reacts once
                // heldPercentage reaches 1. It stays inactive until the appear-buttons action
                // shows it.
                m_nextButton = ButtonIcon.Get(GamePad.XboxButton.A, "__", "Next");
                LocalizationManager.TranslatedText nextRoundText = LocalizationManager.Get().GetTranslatedText(LocalizationManager.FlatHeroesText.NextRound);
                m_nextButton.SetSideText(nextRoundText.stringText, Horizontal.Left);
                m_nextButton.transform.localScale = Vector3.one * 0.04f;
                m_nextButton.mode = ButtonIcon.Mode.Hold;
                m_nextButton.holdTime = 0.4f;
                m_nextButton.SetColor(StyleManager.Get().GetSpecialColor());
                m_nextButton.useReactColor = true;
                m_nextButton.gameObject.SetActive(false);
                ChangeColorPaletteAction.Get().AddButton(m_nextButton);

                // Retry button with the same hold setup. Its side text is replaced in OnStart by
                // the current meta mode's restart text.
                m_retryButton = ButtonIcon.Get(GamePad.XboxButton.X, "R", "Retry");
                LocalizationManager.TranslatedText restartText = LocalizationManager.Get().GetTranslatedText(LocalizationManager.FlatHeroesText.Restart);
                m_retryButton.SetSideText(restartText.stringText, Horizontal.Left);
                m_retryButton.transform.localScale = Vector3.one * 0.04f;
                m_retryButton.mode = ButtonIcon.Mode.Hold;
                m_retryButton.holdTime = 0.4f;
                m_retryButton.SetColor(StyleManager.Get().GetSpecialColor());
                m_retryButton.useReactColor = true;
                m_retryButton.gameObject.SetActive(false);
                ChangeColorPaletteAction.Get().AddButton(m_retryButton);

                // Menu button. Its hold progress also drives the music value in Step.
                m_menuButton = ButtonIcon.Get(GamePad.XboxButton.Y, "Esc", "Menu");
                LocalizationManager.TranslatedText menuText = LocalizationManager.Get().GetTranslatedText(LocalizationManager.FlatHeroesText.Menu);
                m_menuButton.SetSideText(menuText.stringText, Horizontal.Left);
                m_menuButton.transform.localScale = Vector3.one * 0.04f;
                m_menuButton.SetColor(StyleManager.Get().GetSpecialColor());
                m_menuButton.mode = ButtonIcon.Mode.Hold;
                m_menuButton.holdTime = 0.4f;
                m_menuButton.useReactColor = true;
                m_menuButton.gameObject.SetActive(false);
                ChangeColorPaletteAction.Get().AddButton(m_menuButton);

                // The title and buttons are ready; yield once before building the per-player
                // objects.
                yield return null;

                // Saved only after the first yield. OnStart is the first reader, so it depends on
                // loading having gone past this point.
                m_leaderboard = leaderboard;

                // Parent node for the title, bars, score texts and, later, the players. Moving
                // this one node slides the whole layout together.
                m_movingNode = new GameObject("scoreScreenNode");
                m_movingNodePosition = new PositionInterpolation(m_movingNode.transform, Vector3.zero, 0, Ease.Linear);
                // Makes the slide start from wherever the node is when the interpolation runs, not
                // from a fixed start position.
                m_movingNodePosition.useCurrentValueAsStart = true;

                m_titleText.transform.parent = m_movingNode.transform;

                // The score texts use the Comic Sans prefab when
                // StyleManager.useComicSansWithoutControl is set, and the Corbet prefab otherwise.
                TextMesh simple3DTextPrefab = StyleManager.useComicSansWithoutControl ? GamePrefabs.Get().textMeshComicSans : GamePrefabs.Get().textMeshCorbetRegular;
                // Looked up once and shared by every bullet bar material below.
                Shader opaqueDiffuseShader = Shader.Find("Diffuse");
                // Builds four slots, each with a score bar, a bullet bar, a score text and a grow
                // action. The work yields between pieces to keep each frame short.
                for (int i = 0; i < 4; i++)
                {
                    QuadRoundedCornersContour quadrillateral = new QuadRoundedCornersContour();

                    // Zero height keeps the bar invisible until its height interpolation grows it.
                    // The width is fixed at 0.15.
                    quadrillateral.width = 0.15f;
                    quadrillateral.height = 0;

                    quadrillateral.cornerRadius = StyleManager.scoreBarsRoundness;
                    quadrillateral.numSegmentsPerCorner = 4;

                    m_scoreBarQuadrilateral[i] = quadrillateral;

                    yield return null;

                    m_scoreBars[i] = Shape.GenerateGameObject();
                    m_scoreBars[i].name = "score bar " + i;
                    m_scoreBars[i].SetOutContour(quadrillateral);
                    m_scoreBars[i].transform.localScale = Vector3.one;
                    // Parked far off to the right (x = 1000) until OnStart places it under its
                    // team.
                    m_scoreBars[i].transform.position = Vector3.right * 1000;
                    // Zero-duration placeholder. OnStart sets the real height range and duration.
                    m_scoreBarsScale[i] = new QuadRoundedCornersContour.HeightInterpolation(quadrillateral, 0, 0, Ease.Linear);
                    m_scoreBarsPosition[i] = new PositionInterpolation(m_scoreBars[i].transform, Vector3.zero, 0, Ease.Linear);
                    // The position tween also starts from the bar's placed position, so OnStart
                    // only has to give the target.
                    m_scoreBarsPosition[i].useCurrentValueAsStart = true;
                    m_scoreBars[i].transform.parent = m_movingNode.transform;
                    // Registered as Player1 for palette swaps. OnStart switches each bar to the
                    // color type of the player who uses that slot.
                    ChangeColorPaletteAction.Get().m_styleSwaper.AddObject(m_scoreBars[i].GetComponent<Renderer>(), Palette.ColorType.Player1);

                    // Bullet bar contour with rounded bottom corners and square top corners,
                    // unlike the score bar, which rounds all four.
                    quadrillateral = new QuadRoundedCornersContour();

                    quadrillateral.width = 0.15f;
                    quadrillateral.height = 0;

                    quadrillateral.cornerDownLeftRadius = StyleManager.scoreBarsRoundness;
                    quadrillateral.cornerDownRightRadius = StyleManager.scoreBarsRoundness;
                    quadrillateral.cornerTopLeftRadius = 0;
                    quadrillateral.cornerTopRightRadius = 0;
                    quadrillateral.numSegmentsPerCorner = 4;

                    m_scoreBarBulletQuadrilateral[i] = quadrillateral;

                    m_scoreBarsBullets[i] = Shape.GenerateGameObject();
                    m_scoreBarsBullets[i].name = "bullets bar " + i;
                    m_scoreBarsBullets[i].SetOutContour(quadrillateral);
                    m_scoreBarsBullets[i].transform.position = Vector3.right * 1000;
                    // Bullet bars render with the opaque Diffuse shader instead of the shape's
                    // default material shader.
                    m_scoreBarsBullets[i].GetComponent<Renderer>().material.shader = opaqueDiffuseShader;

                    m_scoreBarsBulletsScale[i] = new QuadRoundedCornersContour.HeightInterpolation(quadrillateral, 0, 0, Ease.Linear);
                    m_scoreBarsBullets[i].transform.parent = m_movingNode.transform;
                    // Bullet bars follow the palette's Special color rather than a player color.
                    ChangeColorPaletteAction.Get().m_styleSwaper.AddObject(m_scoreBarsBullets[i].GetComponent<Renderer>(), Palette.ColorType.Special);

                    yield return null;

                    // Score text instantiated from the chosen prefab. It starts transparent and
                    // empty, and OnStart fills in its text and fades it in.
                    m_scoreText[i] = GameObject.Instantiate<TextMesh>(simple3DTextPrefab);
                    m_scoreText[i].color = new Color(0, 0, 0, 0);
                    m_scoreText[i].text = string.Empty;
                    m_scoreText[i].fontSize = 60;
                    m_scoreText[i].transform.localScale = Vector3.one * 0.01f;
                    // Zero-duration placeholder fade. OnStart and OnFinish set the real colors.
                    m_scoreTextColor[i] = new TextMeshColorInterpolation(m_scoreText[i], Color.white, 0, Ease.Linear);
                    m_scoreText[i].transform.parent = m_movingNode.transform;
                    ChangeColorPaletteAction.Get().AddText(m_scoreText[i]);

                    // Grows a bar's height and moves it upward in parallel, and starts the bullet
                    // bar after half the grow time. With the 0.7 s fallback, the bullet bar starts
                    // at 0.35 s.
                    m_scaleBarAction[i] = new ActionParallelList();
                    m_scaleBarAction[i].Add(m_scoreBarsScale[i]);
                    m_scaleBarAction[i].Add(m_scoreBarsPosition[i]);
                    m_scaleBarAction[i].AddWithDelay(m_scoreBarsBulletsScale[i], m_growAnimationTime * 0.5f);
                    yield return null;
                }

                // Real-time group for the winner-square rumble. It plays a strong pulse at once
                // and a weak one 0.07 s later.
                m_gamepadVibrate = new ActionParallelList();
                m_gamepadVibrate.timeMode = TimeMode.Real;

                // Both rumbles start on gamepad 0. OnStart re-targets them to the winner's
                // controller before they run.
                m_gamepadVibrateStrong = new GamePadVibrateAction(0, VibrateRotor.Strong, 1, 0.6f, 0.2f, Ease.OutCirc);
                m_gamepadVibrateWeak = new GamePadVibrateAction(0, VibrateRotor.Weak, 1, 0.6f, 0.13f, Ease.OutCirc);

                m_gamepadVibrate.Add(m_gamepadVibrateStrong);
                m_gamepadVibrate.Add(new DelayedAction(m_gamepadVibrateWeak, 0.07f));

                // Tells the parallel load manager that the score screen is ready. This is the last
                // step of the coroutine.
                ParallelLoadManager.Get().SetLoaded(ParallelLoadManager.ItemsToLoad.ScoreScreen);

                yield return null;
            }
            #endregion
            #region Private atributes
            /// <summary>
            /// Main result sequence, built in OnStart and handed to the fast-forward icon.
            /// </summary>
            private ActionList m_actionList;
            private ActionParallelList m_appearButtons;
            /// <summary>
            /// Stored in OnStart and reused in OnFinish, so both loops cover the same number of
            /// active players.
            /// </summary>
            private int m_numActivePlayers;
            private TextMesh m_titleText;
            private TextMeshColorInterpolation m_titleTextColor;
            private QuadRoundedCornersContour[] m_scoreBarQuadrilateral;
            private Shape[] m_scoreBars;
            private QuadRoundedCornersContour.HeightInterpolation[] m_scoreBarsScale;
            private PositionInterpolation[] m_scoreBarsPosition;
            private QuadRoundedCornersContour[] m_scoreBarBulletQuadrilateral;
            private Shape[] m_scoreBarsBullets;
            private QuadRoundedCornersContour.HeightInterpolation[] m_scoreBarsBulletsScale;
            private TextMesh[] m_scoreText;
            private TextMeshColorInterpolation[] m_scoreTextColor;
            private ActionParallelList[] m_scaleBarAction;
            private Leaderboard m_leaderboard;
            private GameObject m_movingNode;
            private PositionInterpolation m_movingNodePosition;
            private ButtonIcon m_nextButton;
            private ButtonIcon m_retryButton;
            private ButtonIcon m_menuButton;
            /// <summary>
            /// Duration that sets the bar growth, the player climb and the bullet delay.
            /// </summary>
            private float m_growAnimationTime;
            private ActionParallelList m_gamepadVibrate;
            private GamePadVibrateAction m_gamepadVibrateStrong;
            private GamePadVibrateAction m_gamepadVibrateWeak;
            /// <summary>
            /// Defaults to Menu, so any stop that is not a next or retry hold takes the menu branch
            /// in OnFinish.
            /// </summary>
            private eChoosenOptionOnFinish m_choosenOptionOnFinish = eChoosenOptionOnFinish.Menu;
            #endregion
            #region Protected functions
            /// <summary>
            /// Builds the whole results sequence from the current match state and starts it. It
            /// expects ParallelLoad to have filled every array and button.
            /// </summary>
            protected override void OnStart()
            {
                // In the party meta mode, the screen is forced to Points and the match winner gets
                // one party point before anything is laid out.
                if (GameMetaMode.current == Game.partyMetaMode)
                {
                    ScoreScreen.mode = GameHUD.Mode.Points;
                    PlayerStats winner = GetMatchWinner();
                    Game.partyMetaMode.AddPointToPlayerScore(winner.GetPlayerIndex());
                }

                // Turns pool generation on for the length of the screen. OnFinish turns it off
                // again.
                PoolPreloadManager.Get().generateEnabled = true;
                // Deactivate returns an action, and executing it here stops gameplay before the
                // results state is set.
                Game.Get().Deactivate().Execute();
                Game.Get().SetState(Game.State.Results);

                List<PlayerStats> activePlayers = PlayerManager.main.activePlayers;


                // Prepares the leaderboard before its appear, add-point and sort actions are built
                // below.
                m_leaderboard.Setup();


                m_numActivePlayers = activePlayers.Count;

                Color baseColor = StyleManager.Get().GetSpecialColor();
                Color invisibleBaseColor = new Color(baseColor.r, baseColor.g, baseColor.b, 0);

                // Freezes each active player, shows their symbols, empties their bar and tints it
                // with the player's original color.
                for (int i = 0; i < m_numActivePlayers; i++)
                {
                    activePlayers[i].Freeze();
                    activePlayers[i].c_playerSymbolsManager.Show();

                    int playerIndex = activePlayers[i].GetPlayerIndex();

                    // Resets the height to zero so a bar reused from an earlier match starts
                    // empty.
                    m_scoreBarQuadrilateral[playerIndex].height = 0;
                    m_scoreBars[playerIndex].GetComponent<Renderer>().material.color = activePlayers[i].GetOriginalColor();

                    // Casts the player index to a palette color type, so palette changes recolor
                    // the bar as that player.
                    ChangeColorPaletteAction.Get().m_styleSwaper.ChangeColorToSwap(m_scoreBars[playerIndex].GetComponent<Renderer>(), (Palette.ColorType)activePlayers[i].GetPlayerIndex());
                }

                CameraManager.Get().ResetCameraOffset();

                Camera camera = Camera.main;

                m_movingNode.transform.position = Vector3.zero;
                // Places the title at the horizontal center, 90% up the screen, at depth 2 in
                // front of the main camera.
                Vector3 titlePosition = camera.ScreenToWorldPoint(new Vector3(0.5f * Screen.width, 0.9f * Screen.height, 2));
                m_titleText.transform.position = titlePosition;

                // Next and retry share one position because the party-mode conditional shows only
                // one of them. Menu sits lower, at 8.5% of the screen height.
                Vector2 nextButtonPosition2D = new Vector2(Screen.width * 0.95f, Screen.height * 0.19049999f);

                m_nextButton.SetPosition2D(nextButtonPosition2D.x, nextButtonPosition2D.y);
                m_retryButton.SetPosition2D(nextButtonPosition2D.x, nextButtonPosition2D.y);
                m_menuButton.SetPosition2D(Screen.width * 0.95f, Screen.height * 0.085f);

                m_retryButton.SetSideText(GameMetaMode.current.GetRestartText(), Horizontal.Left);

                // All three buttons show icons for the controller type most common among the
                // active players.
                int iconSetIndex = InterfaceManager.Get().GetIconSetIndex(PlayerManager.main.ActivePlayersMostCommonControllerType());

                m_nextButton.SetSymbol(iconSetIndex, true);
                m_retryButton.SetSymbol(iconSetIndex, true);
                m_menuButton.SetSymbol(iconSetIndex, true);

                // Four slots indexed by player index, matching the four slots built in
                // ParallelLoad.
                PositionInterpolation[] squarePositionInter = new PositionInterpolation[4];
                ScaleInterpolation[] squareScaleInterpolation = new ScaleInterpolation[4];

                // Slides the layout 0.1 units to the left over 0.5 s. The slide only runs later,
                // as part of squaresOutPosition.
                m_movingNodePosition.Set(-(Vector3.right * 0.1f), 0.5f , Ease.InOutCubic);

                GameMode.Team[] fullTeams = GameMode.current.teams;

                // Filling teams
                List<GameMode.Team> teams = new List<GameMode.Team>();

                // Drops empty teams, so the team[0] reads below always find a player.
                for (int i = 0; i < fullTeams.Length; i++)
                {
                    if (fullTeams[i].Count > 0)
                        teams.Add(fullTeams[i]);
                }

                // Sorting the teams by score
                teams.Sort(new System.Comparison<GameMode.Team>(CompareTeamScores));

                // After the sort, the first team has the highest initial-minus-current score, and
                // its team gets the winning squares. This needs at least one non-empty team.
                GameMode.current.FindWinningSquaresAndGiveToTeam(teams[0][0].GetTeam());

                // Layout constants. blockHeight serves both as a fraction of screen height for the
                // anchor and as a world-space offset for the team positions.
                float singleSquareWidth = 0.1f;
                float blockWidth = 0.3f;
                float blockHeight = -0.17f;
                float barHeight = -0.05f;
                float barTextHeight = -0.1f;

                // Anchor at the screen center, 33% up the screen (0.5 - 0.17), at depth 2.
                Vector3 blockLeftBottomPos = camera.ScreenToWorldPoint(new Vector3(0.5f * Screen.width, (0.5f + blockHeight) * Screen.height, 2));

                // Sized by the active player count but indexed by team, which works because there
                // are never more teams than players.
                Vector3[] positionOnScreen = new Vector3[m_numActivePlayers];

                ActionParallelList squaresMove = new ActionParallelList();
                
                float squareWidth = 0.08f;
                float maxScore = GameMetaMode.current.GetMaxScore();
                
                ActionParallelList teamTransition = new ActionParallelList();
                ActionParallelList[] teamTransitionOneByOne = new ActionParallelList[m_numActivePlayers];

                int teamTransitionIndex = 0;

                // A full bar (a score equal to maxScore) reaches 55% of the world height visible
                // at depth 2.
                float maxPlayingAreaHeight = (camera.ScreenToWorldPoint(new Vector3(0.0f, Screen.height, 2)) - camera.ScreenToWorldPoint(new Vector3(0, 0, 2))).y * 0.55f;
                int numPlayerTotal = 0;
                for (int i = 0; i < teams.Count; i++)
                {
                    GameMode.Team team = teams[i];

                    // Centers the teams on the anchor, 0.3 apart. With three teams, the x offsets
                    // are -0.3, 0 and 0.3, and every team also drops by 0.17.
                    positionOnScreen[i] = blockLeftBottomPos + new Vector3(-blockWidth * (teams.Count-1) * 0.5f + blockWidth * i, blockHeight);

                    // Running height of the bars already stacked for this team, so each member's
                    // bar sits on top of the previous one.
                    float currentYHeight = 0;
                    // Example: an initial score of 10, a current team score of 4 and a maxScore of
                    // 10 give 0.6 of the bar area.
                    float teamScorePercentage = (GameMetaMode.current.GetInitialScore(team[0]) - GameMetaMode.current.GetTeamOfPlayerScore(team[0])) / maxScore;
                    float teamScoreHeight = maxPlayingAreaHeight * teamScorePercentage;
                    // Squares get closer as teams grow: 0.1 for one member, 0.075 for two, and
                    // 0.05 for three.
                    float squaredWidthWithPaddding = singleSquareWidth - 0.5f * 0.05f * (team.Count - 1);

                    for (int j = 0; j < team.Count; j++)
                    {
                        PlayerStats player = team[j];

                        int playerIndex = player.GetPlayerIndex();
                        // Puts this member's bar just below the team anchor, raised by the height
                        // of the bars beneath it.
                        m_scoreBars[playerIndex].transform.position = positionOnScreen[i] + Vector3.up * (barHeight + currentYHeight);
                        // The small push along negative z keeps the bullet bar off the exact depth
                        // of the score bar.
                        m_scoreBarsBullets[playerIndex].transform.position = positionOnScreen[i] + Vector3.up * (barHeight + currentYHeight) - Vector3.forward * 0.0002f;

                        // Re-enables the front renderer only for players still alive, so they are
                        // visible for the move.
                        if (player.IsAlive())
                            squaresMove.Add(new ActivateRenderer(player.GetTwoSidedMesh().GetFrontRenderer(), true));

                        ActionParallelList playerShrink = new ActionParallelList();
                        playerShrink.Add(new SetPlayerModeAction(player, PlayerStats.Mode.Icon));
                        // Switches each player to icon mode in turn, 0.3 s apart. The third player
                        // overall switches at 0.7 s.
                        squaresMove.AddWithDelay(playerShrink, numPlayerTotal * 0.3f + 0.1f);
                        squaresMove.Add(new DelegateAction(player.Reparent));

                        // Spreads members around the team center. For a two-member team the
                        // spacing is 0.075, so the offsets are -0.0375 and +0.0375.
                        Vector3 onScreenPosition = positionOnScreen[i] + Vector3.right * ((j - (team.Count - 1) * 0.5f) * squaredWidthWithPaddding);


                        squarePositionInter[playerIndex] = new PositionInterpolation(player.transform, onScreenPosition, 0.5f, Ease.Explosion);
                        // The move and the scale both start (i + 1) × 0.3 s in, so teams arrive
                        // one after another.
                        squaresMove.AddWithDelay(squarePositionInter[playerIndex], (i + 1) * 0.3f);

                        // Mixes a fixed 20% with 80% divided by team size. With squareWidth 0.08
                        // and two members, this gives 0.016 + 0.032 = 0.048.
                        float playerScale = squareWidth * 0.2f + squareWidth / team.Count * 0.8f;
                        squareScaleInterpolation[playerIndex] = new ScaleInterpolation(player.transform, Vector3.one * playerScale, 0.5f, Ease.InOutCirc);
                        squaresMove.AddWithDelay(squareScaleInterpolation[playerIndex], (i + 1) * 0.3f);

                        // Individual share of the bar area, using the player's own score instead
                        // of the team's.
                        float playerScorePercentage = (GameMetaMode.current.GetInitialScore(player) - GameMetaMode.current.GetPlayerIndividualScore(player)) / maxScore;

                        float playerScoreHeight = maxPlayingAreaHeight * playerScorePercentage;

                        // This player's part of the team stack. The 0.01 floor avoids dividing by
                        // zero when the team scored nothing.
                        float scoreBarPercentageOfTotal = playerScoreHeight / Mathf.Max(teamScoreHeight, 0.01f);

                        m_scoreBars[playerIndex].transform.localScale = new Vector3(1, 1, 1);
                        // The bar grows from 0 to its height in time proportional to its share of
                        // the team stack. At the same time, its center rises by half the final
                        // height.
                        m_scoreBarsScale[playerIndex].Set(0, playerScoreHeight, m_growAnimationTime * scoreBarPercentageOfTotal, Ease.OutQuad);
                        m_scoreBarsPosition[playerIndex].Set(m_scoreBars[playerIndex].transform.position + Vector3.up * playerScoreHeight * 0.5f, m_growAnimationTime * scoreBarPercentageOfTotal, Ease.OutQuad);

                        float playerBulletScore = 0.0f;

                        // Bullet-kill bars get height only in Points mode outside the party meta
                        // mode. Otherwise they stay at zero.
                        if (mode == GameHUD.Mode.Points && GameMetaMode.current != Game.partyMetaMode)
                        {
                            // Same scale as the score bars: the number of bullet kills divided by
                            // maxScore, times the bar area.
                            playerBulletScore = maxPlayingAreaHeight * player.GetKills(PlayerStats.KillCause.Bullet) / maxScore;
                        }

                        m_scoreBarBulletQuadrilateral[playerIndex].height = 0;
                        m_scoreBarsBullets[playerIndex].transform.localScale = new Vector3(1, 1, 1);
                        // Centers the bullet bar half its height above the score bar's placed
                        // position, nudged slightly toward the camera.
                        m_scoreBarsBullets[playerIndex].transform.position = m_scoreBars[playerIndex].transform.position + Vector3.up * playerBulletScore * 0.5f - Vector3.forward * 0.00001f;
                        m_scoreBarsBullets[playerIndex].color = StyleManager.currentPalette.special;
                        // The bullet bar grows over half the score bar's duration.
                        m_scoreBarsBulletsScale[playerIndex].Set(0, playerBulletScore, m_growAnimationTime * scoreBarPercentageOfTotal * 0.5f, Ease.OutQuad);

                        // Sets the same title fade-in on every pass, from transparent to the
                        // special color over 0.2 s.
                        m_titleTextColor.Set(invisibleBaseColor, baseColor, 0.2f, Ease.InCirc);

                        teamTransitionOneByOne[teamTransitionIndex] = new ActionParallelList();
                        Transform playerTransform = player.transform;
                        // The player square climbs from its slot to the top of the full team stack
                        // over the whole grow time.
                        PositionInterpolation pi = new PositionInterpolation(playerTransform, onScreenPosition, onScreenPosition + Vector3.up * teamScoreHeight, m_growAnimationTime, Ease.OutQuad);
                        teamTransitionOneByOne[teamTransitionIndex].Add(pi);

                        // Each bar starts growing at the point where the climbing square reaches
                        // its bottom. Example: with heights 0.3 and 0.1 and a grow time of 0.7,
                        // the second bar starts at 0.525 s.
                        teamTransitionOneByOne[teamTransitionIndex].AddWithDelay(m_scaleBarAction[playerIndex], m_growAnimationTime * currentYHeight / Mathf.Max(teamScoreHeight, 0.01f));

                        // The first team's members play the full fill sound. Members of later
                        // teams with a positive score play it for a time proportional to their
                        // share.
                        if(i == 0) // Only first play sound
                            teamTransitionOneByOne[teamTransitionIndex].Add(new SoundLibrary.PlaySoundActionDeprecated(SoundLibrary.EffectList.FillBar));
                        else if(playerScorePercentage > 0)
                            teamTransitionOneByOne[teamTransitionIndex].Add(new SoundLibrary.PlaySoundActionDeprecated(SoundLibrary.EffectList.FillBar,0.0f, playerScorePercentage * m_growAnimationTime));
                        // Each team's climb is delayed by 0.3 s per team rank.
                        teamTransition.AddWithDelay(teamTransitionOneByOne[teamTransitionIndex], i * 0.3f);

                        // Raises the stack so the next member's bar and delay start where this one
                        // ended.
                        currentYHeight += playerScoreHeight;
                        numPlayerTotal++;
                        teamTransitionIndex++;
                    }

                    // Score text sits 0.1 below the team anchor and fades in with the team's
                    // climb.
                    m_scoreText[i].transform.position = positionOnScreen[i] + Vector3.up * barTextHeight;
                    m_scoreTextColor[i].Set(invisibleBaseColor, baseColor, 0.5f, Ease.InCirc);

                    teamTransition.AddWithDelay(m_scoreTextColor[i], i * 0.3f);

                    // Points mode shows a whole number, Seconds mode shows one decimal place, and
                    // any other mode leaves the text empty.
                    if(mode == GameHUD.Mode.Points)
                        m_scoreText[i].text = (GameMetaMode.current.GetInitialScore(team[0]) - GameMetaMode.current.GetTeamOfPlayerScore(team[0])).ToString("0");
                    else if(mode == GameHUD.Mode.Seconds)
                        m_scoreText[i].text = (GameMetaMode.current.GetInitialScore(team[0]) - GameMetaMode.current.GetTeamOfPlayerScore(team[0])).ToString("0.0");
                    else
                        m_scoreText[i].text = string.Empty;
                }

                ActionParallelList winnerSquaresMove = new ActionParallelList();

                WinerSquare[] winners = Game.Get().GetWinningSquares();

                // Winner squares are scaled for the size of the top team, matching the player
                // squares of that team.
                int numMaxInTeam = teams[0].Count;

                for (int i = 0; i < winners.Length; i++)
                {
                    // Squares without a target are skipped, since their owner would be unknown.
                    WinerSquare winer = winners[i];
                    Transform target = winer.m_target;
                    if (target == null)
                        continue;

                    PlayerStats player = target.GetComponent<PlayerStats>();
                    // Example: a top team of two gives a width of 0.048, and sizeRatio rescales
                    // the square against the default player scale.
                    float newSquareWidth = squareWidth * 0.2f + squareWidth / numMaxInTeam * 0.8f;
                    float sizeRatio = newSquareWidth / PlayerStats.defaultScale;
                    WinnerSquareSetScaleAction winerSquareScale = new WinnerSquareSetScaleAction(winer, winer.GetScale() * sizeRatio, 0.5f, Ease.InOutCirc);
                    squaresMove.Add(winerSquareScale);
                    ActionParallelList winerSquareMovement = new ActionParallelList();
                    Vector3 targetPosition = m_leaderboard.GetPlayerSquarePosition(player.GetPlayerIndex());
                    // Moves the target slightly back in z so the square lands behind the
                    // leaderboard slot.
                    targetPosition.z += 0.015f;
                    // One-second flight from the square's current position, with a half turn added
                    // below.
                    PositionInterpolation positionInterpolation = new PositionInterpolation(winer.transform, targetPosition, 1, Ease.InBackLight);
                    positionInterpolation.useCurrentValueAsStart = true;
                    winerSquareMovement.Add(positionInterpolation);
                    winerSquareMovement.Add(new RotationInterpolationEuler(winer.transform, new Vector3(0, 0, -180), 1, Ease.OutCirc));

                    // Aims the shared rumble actions at this winner's controller. The rumble fires
                    // 0.9 s into the flight.
                    m_gamepadVibrateWeak.SetGamePadIndex(player.GetControllerIndex() - 1);
                    m_gamepadVibrateStrong.SetGamePadIndex(player.GetControllerIndex() - 1);
                    winerSquareMovement.AddWithDelay(new ExecuteAction(m_gamepadVibrate), 0.9f);

                    // Set player to the winner square
                    WinnerSquareSetFollowPlayerAction winerSquareStopFollow = new WinnerSquareSetFollowPlayerAction(winer, false);
                    WinnerSquareSetTargetAction winerSquareDropTarget = new WinnerSquareSetTargetAction(winer, null);

                    // In order: show the square, stop it following its player, fly it to the slot,
                    // clear its target, hide it, play the gain sound and add the point on the
                    // leaderboard.
                    ActionList winerSquareAction = new ActionList();

                    winerSquareAction.Add(winer.Show());
                    winerSquareAction.Add(winerSquareStopFollow);
                    winerSquareAction.Add(winerSquareMovement);
                    winerSquareAction.Add(winerSquareDropTarget);

                    winerSquareAction.Add(new ActivateGameObject(winer.gameObject, false));
                    winerSquareAction.Add(new SoundLibrary.CallPlaySoundAction(SoundLibrary.EffectList.GainWinnerSquare));

                    winerSquareAction.Add(m_leaderboard.GetAddPointToPlayerAction(player.GetPlayerIndex()));

                    // Squares leave one after another, 0.1 s apart.
                    winnerSquaresMove.AddWithDelay(winerSquareAction, i * 0.1f);
                }

                // Parents every player to the moving node so they slide with the layout.
                // Afterwards, Reparent restores their own parenting.
                ActionParallelList disapearPlayers = new ActionParallelList();
                ActionParallelList reparentPlayers = new ActionParallelList();
                for (int i = 0; i < m_numActivePlayers; i++)
                {
                    disapearPlayers.Add(new SetParentAction(activePlayers[i].transform, m_movingNode.transform));
                    reparentPlayers.Add(new DelegateAction(activePlayers[i].Reparent));
                }

                // The layout slides aside while the leaderboard appears.
                ActionParallelList squaresOutPosition = new ActionParallelList();
                squaresOutPosition.Add(m_movingNodePosition);
                squaresOutPosition.Add(m_leaderboard.GetAppearAction());

                m_appearButtons = new ActionParallelList();

                // In party mode the next button is shown; otherwise the retry button is shown in
                // the same spot.
                Action nextButtonAppear = new IsPartyModeConditinalAction(new ActivateAndShowAction(m_nextButton), new ActivateAndShowAction(m_retryButton));

                m_appearButtons.Add(nextButtonAppear);
                m_appearButtons.Add(new ActivateAndShowAction(m_menuButton));

                // Steps in order: icons and moves, title fade, bars, a short wait, parenting,
                // slide with leaderboard, reparenting, winner squares, leaderboard sort, unlock
                // check, buttons.
                m_actionList = new ActionList();
                m_actionList.Add(squaresMove);
                m_actionList.Add(m_titleTextColor);
                m_actionList.Add(teamTransition);
                m_actionList.Add(new WaitAction(0.1f));
                m_actionList.Add(disapearPlayers);
                m_actionList.Add(squaresOutPosition);
                m_actionList.Add(reparentPlayers);
                m_actionList.Add(winnerSquaresMove);
                m_actionList.Add(m_leaderboard.GetSortAction());
                m_actionList.Add(UnlockableManager.checkUnlocksAndShowMessageAction);
                m_actionList.Add(m_appearButtons);
                m_actionList.timeFactor = 1.0f;

                m_actionList.Execute();

                // Lets the fast-forward icon control this sequence.
                FastForwardIconManager.Get().SetTarget(m_actionList);

                // Puts the palette helper in loader mode. Step calls its Update every frame.
                ChangePaletteHelper.Get().mode = ChangePaletteHelper.Mode.Loader;
                ChangePaletteHelper.Get().Reset();

                base.OnStart();
            }

            /// <summary>
            /// Waits for a completed hold. Returning Stopped ends the action and leads into
            /// OnFinish.
            /// </summary>
            protected override ActionStatus Step()
            {
                ChangePaletteHelper.Get().Update();

                // A finished next hold loads the next level from a fresh generator and marks the
                // finish as Restart.
                if (m_nextButton.heldPercentage >= 1.0f)
                {
                   Game.Get().startMode = Game.StartMode.FromMenu;

                    Game.Get().GetScenarioArea().SetGenerateModeGenerate();
                    GameMode.current.levelScheduler.LoadNextLevel(GameManagersSet.main);

                    m_choosenOptionOnFinish = eChoosenOptionOnFinish.Restart;
                    GameStats.OnMatchRestarted(false, this);
                    return ActionStatus.Stopped;
                }

                // A finished retry hold takes exactly the same restart path as next.
                if (m_retryButton.heldPercentage >= 1.0f)
                {
                   Game.Get().startMode = Game.StartMode.FromMenu;

                    Game.Get().GetScenarioArea().SetGenerateModeGenerate();
                    GameMode.current.levelScheduler.LoadNextLevel(GameManagersSet.main);

                    m_choosenOptionOnFinish = eChoosenOptionOnFinish.Restart;
                    GameStats.OnMatchRestarted(false, this);
                    return ActionStatus.Stopped;
                }

                // Music fades as the menu button is held: half held gives 0.5, and a full hold
                // gives 0.
                MusicManager.gamePlayExperience = Mathf.Clamp01(1.0f - m_menuButton.heldPercentage);

                // Leaves for the menu on a full menu hold, or automatically in test-event builds
                // when the test event manager asks for it.
                bool goToMenu = m_menuButton.heldPercentage >= 1.0f
                                || (Publishing.Get().content == Publishing.Content.TestEvent
                                    && TestEventManager.Get().ShouldAutoGoToMenu());

                if (goToMenu)
                {
                    m_choosenOptionOnFinish = eChoosenOptionOnFinish.Menu;
                    GameStats.OnMatchAbort(false, this);
                    return ActionStatus.Stopped;
                }
                // Returning Started keeps the screen running while no button is fully held.
                return ActionStatus.Started;
            }

            /// <summary>
            /// Builds and starts the outro, then the chosen follow-up, right after the base finish
            /// runs.
            /// </summary>
            protected override void OnFinish()
            {
                base.OnFinish();
                // Stops the pool generation that OnStart turned on.
                PoolPreloadManager.Get().generateEnabled = false;
                ActionParallelList barsOutAndAppearMenu = new ActionParallelList();

                List<PlayerStats> activePlayers = PlayerManager.main.activePlayers;

                // Uses the count stored in OnStart, so the outro covers the same players who were
                // laid out.
                for (int i = 0; i < m_numActivePlayers; i++)
                {
                    int index = activePlayers[i].GetPlayerIndex();

                    // Sets the bullet height interpolation's target to zero.
                    m_scoreBarsBulletsScale[index].end = 0;

                    // Fades each score text from its current color to transparent.
                    Color baseScoreColor = m_scoreText[i].color;
                    m_scoreTextColor[i].Set(new Color(baseScoreColor.r, baseScoreColor.g, baseScoreColor.b, 0), 0.5f, Ease.InBack);

                    Vector3 scoreBarPosition = m_scoreBars[index].transform.localScale;
                    Vector3 bulletBarPosition = m_scoreBarsBullets[index].transform.localScale;
                    // Squashes each bar to zero width while keeping its height.
                    barsOutAndAppearMenu.Add(new ScaleInterpolation(m_scoreBars[index].transform, new Vector3(0, scoreBarPosition.y, 1), 0.3f, Ease.InBack));
                    // Delays the whole outro group by 0.2 s. It is set again on every pass with
                    // the same value.
                    barsOutAndAppearMenu.SetDelay(0.2f);
                    barsOutAndAppearMenu.Add(new ScaleInterpolation(m_scoreBarsBullets[index].transform, new Vector3(0, bulletBarPosition.y, 1), 0.18f, Ease.InBack));
                    barsOutAndAppearMenu.Add(m_scoreTextColor[i]);

                    if (m_choosenOptionOnFinish == eChoosenOptionOnFinish.Menu)
                    {
                        float playerDownDistance = 0.4f;

                        Action downPlayersAction = new PositionInterpolation(activePlayers[i].transform, activePlayers[i].transform.position - Vector3.down * playerDownDistance, 0.5f, Ease.InQuad);
                        downPlayersAction.SetDelay(0.3f);
                    }
                }

                // The title fades out from whatever color it has now.
                Color scoreScreenColor = m_titleText.color;
                m_titleTextColor.Set(new Color(scoreScreenColor.r, scoreScreenColor.g, scoreScreenColor.b, 0), 0.5f, Ease.InCirc);
                barsOutAndAppearMenu.Add(m_titleTextColor);


                // All three buttons hide and deactivate, even those never shown.
                barsOutAndAppearMenu.Add(new HideAndDeactivateAction(m_nextButton));
                barsOutAndAppearMenu.Add(new HideAndDeactivateAction(m_retryButton));
                barsOutAndAppearMenu.Add(new HideAndDeactivateAction(m_menuButton));
                barsOutAndAppearMenu.Add(ChangePaletteHelper.Get().GetHideLoadersAction());

                // Puntuaciones
                barsOutAndAppearMenu.Add(m_leaderboard.GetDisappearAction());

                // Plays the outro first, then either the menu transition or the new match.
                ActionList restoreGameList = new ActionList();

                restoreGameList.Add(barsOutAndAppearMenu);

                switch (m_choosenOptionOnFinish)
                {
                    // Brings the title logo and every player back for the menu, then runs the game
                    // menu action.
                    case eChoosenOptionOnFinish.Menu:
                        GoMenuTransitionAction gomeMenuAction = new GoMenuTransitionAction(Intro.Get().titleLogo, Game.playerManager.allPlayers, GoMenuTransitionAction.ComeFrom.Game);
                        gomeMenuAction.titleAppearDelay = 0.3f;
                        gomeMenuAction.delayBetweenPlayerBring = 0.1f;
                        restoreGameList.Add(gomeMenuAction);
                        restoreGameList.Add(GameMenu.GetAction());
                        break;
                    // The centering action runs inside the outro group, so players gather while
                    // the bars leave.
                    case eChoosenOptionOnFinish.Restart:

                        PlacePlayersOnCenter centerAction = new PlacePlayersOnCenter();
                        barsOutAndAppearMenu.Add(centerAction);

                        GameMetaMode.startMode = GameMetaMode.Startmode.RestartFromScoreScreen;

                        // Hands the centering action and the restart start mode to the meta mode
                        // before SetupMatch prepares the match.
                        GameMetaMode.centerAction = centerAction;
                        GameMetaMode.current.SetupMatch();

                        restoreGameList.Add(Game.Get().StartGame());
                        break;
                }


                // Starts the outro and the chosen follow-up as one sequence.
                restoreGameList.Execute();
            }
            #endregion
            #region Private functions
            /// <summary>
            /// Sorts players from high to low by initial score minus their team's score. For
            /// example, 7 against 3 returns -1, so the first player goes first.
            /// </summary>
            int CompareScores(PlayerStats a, PlayerStats b)
            {
                float aTemp = GameMetaMode.current.GetInitialScore(a) - GameMetaMode.current.GetTeamOfPlayerScore(a);
                float bTemp = GameMetaMode.current.GetInitialScore(b) - GameMetaMode.current.GetTeamOfPlayerScore(b);

                if (aTemp < bTemp)
                    return 1;
                if (aTemp > bTemp)
                    return -1;
                else
                    return 0;
            }

            /// <summary>
            /// Same high-to-low order for teams, judged by each team's first member. An empty team
            /// compares equal to any other team.
            /// </summary>
            int CompareTeamScores(GameMode.Team a, GameMode.Team b)
            {
                if (a.Count == 0 || b.Count == 0)
                    return 0;

                float aTemp = GameMetaMode.current.GetInitialScore(a[0]) - GameMetaMode.current.GetTeamOfPlayerScore(a[0]);
                float bTemp = GameMetaMode.current.GetInitialScore(b[0]) - GameMetaMode.current.GetTeamOfPlayerScore(b[0]);

                if (aTemp < bTemp)
                    return 1;
                if (aTemp > bTemp)
                    return -1;
                else
                    return 0;
            }

            /// <summary>
            /// Returns the first active player with the highest initial-minus-team score. On a tie
            /// the earlier player is kept, and at least one active player is required.
            /// </summary>
            private PlayerStats GetMatchWinner()
            {
                List<PlayerStats> players = PlayerManager.main.activePlayers;
                
                PlayerStats resultOfMatch = players[0];
                // Reads scores through GameMode.current, while the other score code goes through
                // GameMetaMode.current.
                float maxOfMatch = GameMode.current.GetInitialScore(resultOfMatch) - GameMode.current.GetTeamOfPlayerScore(resultOfMatch);


                int num = PlayerManager.main.numActivePlayers;

                for (int i = 1; i < num; ++i)
                {
                    float currentPoints = GameMode.current.GetInitialScore(players[i]) - GameMode.current.GetTeamOfPlayerScore(players[i]);

                    if (currentPoints > maxOfMatch)
                    {
                        resultOfMatch = players[i];
                        maxOfMatch = currentPoints;
                    }
                }

                return resultOfMatch;
            }
            #endregion
        }
        #endregion
    }
}
