/*
 * Builds a scripted promotional sequence for the game as a tree of timed actions. The constructor
 * prepares the scene, schedules the opening captions, title and player rise with AddWithDelay,
 * then appends one sequential list of segments made by the Generate methods. Each generator
 * creates its caption text objects and returns a parallel list of show, move, replay and
 * slow-motion actions. Several also store a hide list, carousel or replay in a field that a later
 * generator plays or reads, so they must be built in the constructor's order. A five-stage circle
 * counts segments through OnNextStep, and the Step override runs an on-screen stopwatch shown by
 * two alternating texts.
 */
using lemon;
using lemon.flat;
using lemon.graphic;
using UnityEngine;

namespace flatHeroes
{
    public class ImpossibleIsNothingTrailer : TrailerBase
    {
        float pickupAppear = 0;
        int m_preloadedDataIndex;
        /// <summary>
        /// Counter circle with five stages. OnNextStep sets its stage, and several segments move it
        /// or attach it to and detach it from the camera.
        /// </summary>
        CountDownCircle stepsCircle;
        /// <summary>
        /// One wrapper instance is shared by every segment's step-advance list. OnNextStep replaces
        /// its inner action with a fresh UpdateCountDown from the circle, so each time the wrapper
        /// runs it plays the update for the stage that was set just before.
        /// </summary>
        WrapAction updateCountDownAction;
        /// <summary>
        /// Next stage number for the circle. OnNextStep writes it to the circle and then increments
        /// it, so the first call shows stage 1 and leaves 2 here.
        /// </summary>
        int currentStep = 1;
        /// <summary>
        /// Camera distance used for the pull-back after the start segment and for the caption depth
        /// (-cameraFar + 11.68). Captions read it while the constructor runs, so changing it later
        /// does not move captions already built.
        /// </summary>
        public float cameraFar = 14.8f;
        /// <summary>
        /// Set to player 1 in the start segment. The expanding select wave copies its position.
        /// </summary>
        PlayerStats selectedPlayer;
        Triangle selectedArrow;
        /// <summary>
        /// Only written, by SetArrowFollowTargetX, which replaces its x with a target's x and keeps
        /// y and z.
        /// </summary>
        Vector3 selectedArrowTargetPos;
        /// <summary>
        /// Root of every caption group built through CreateText here. Its 0.55 scale multiplies
        /// each caption's own scale, and segments move it or attach it to the camera.
        /// </summary>
        Transform textParent;
        FlatHeroesTitle title;
        /// <summary>
        /// Card-style carousel made in the die segment. The bring-friends segment takes its players
        /// from replay 4, and the unlock segment scrolls it away together with the second carousel.
        /// </summary>
        ReplaysCarrousel m_replaysCarrousel;
        /// <summary>
        /// Carousel with replays stacked 13 units apart. The unlock segment scrolls it into view,
        /// and the final segment hides it.
        /// </summary>
        ReplaysCarrousel m_replaysCarrouselUnlockThem;
        /// <summary>
        /// Last replay of the unlock carousel. The final segment uses its game set for the logo
        /// screen, player hops and sound fade, and stops it.
        /// </summary>
        ReplayScenario m_finalReplay;
        Transform m_powHandler;
        /// <summary>
        /// Two stopwatch texts take turns. A swap fades one out while the other slides in, so the
        /// time seems to restart without a jump.
        /// </summary>
        TextObject m_timerTextA;
        TextObject m_timerTextB;
        /// <summary>
        /// The text that Step writes the running time into. The two start callbacks switch it
        /// between A and B.
        /// </summary>
        TextObject m_selectedTimeText;
        /// <summary>
        /// Holds the latest formatted time. The TextMeshSetText actions receive its value when they
        /// are built, which is the formatted zero, because a later assignment to this field does
        /// not change the string already passed.
        /// </summary>
        string m_stopwatchText = "";
        /// <summary>
        /// Built with a reset interpolation and a color change, but no segment here plays it.
        /// </summary>
        ActionParallelList m_resetStopWatch;
        /// <summary>
        /// Swap to timer B: seeds the time, retargets Step, fades B in and A out, and slides both.
        /// The die segment plays this instance, and the repeat segment plays it again.
        /// </summary>
        ActionParallelList m_swapStopWatchToB;
        /// <summary>
        /// Mirror of the swap to B. The repeat segment and the beat-your-record segment both play
        /// this same instance.
        /// </summary>
        ActionParallelList m_swapStopWatchToA;
        /// <summary>
        /// Seconds shown by the stopwatch. UpdateStopwatchTime seeds it on each start, and Step
        /// adds frame time while the stopwatch runs.
        /// </summary>
        float m_stopwatchTimeA;
        /// <summary>
        /// Counts stopwatch starts. UpdateStopwatchTime uses it to pick the seed time for the next
        /// run and then increments it.
        /// </summary>
        int m_numStopwatchRestarts;
        float m_stopwatchTimeB;
        /// <summary>
        /// While true, Step advances and displays the stopwatch. The start callbacks set it, and
        /// StopStopWatch clears it during slow motion.
        /// </summary>
        bool m_runningStopwatch;
        /// <summary>
        /// Hide lists are stored by the generator that creates the words and played by the next
        /// segment. Each must be assigned before the next generator runs, because that generator
        /// adds the field's current value to its list.
        /// </summary>
        ActionParallelList hideDieCool;
        ActionParallelList hideSurviviveUntilThingsGetIntense;
        ActionParallelList hideRepeatText;
        ActionParallelList hideBeatYourRecord;
        ActionParallelList hideTwitchIntegration;
        ActionParallelList hideBringYourFriends;
        ActionParallelList hideUnlockAllTheMaps;
        /// <summary>
        /// Joining animation for players 1 to 3, built in the bring-friends generator and started
        /// by its step.
        /// </summary>
        ActionParallelList m_playersJoinIn;
        /// <summary>
        /// Created in the final segment. HackStuff changes its logo distance only when it already
        /// exists.
        /// </summary>
        CoopClearScreen coopClearScreen;
        /// <summary>
        /// Hide for the "Start the game" caption. It is built in the start generator and played at
        /// the start of the next segment.
        /// </summary>
        ActionParallelList startTheGameHide;
        /// <summary>
        /// Index into the three player ids used by HackChunksReact. It advances on every call, so
        /// only three calls stay inside that array.
        /// </summary>
        int playerIndex;

        /// <summary>
        /// Sets up audio, scene, captions, title and circle, and schedules the intro timeline on
        /// this action list. It then builds every segment and appends them as one sequential list
        /// that starts once the intro captions have been hidden.
        /// </summary>
        public ImpossibleIsNothingTrailer()
        {

            // Music gets its own AudioSource on a new object. A SoundPlayAction starts it later in
            // the timeline rather than here.
            GameObject musicObject = new GameObject();
            AudioSource musicSource = musicObject.AddComponent<AudioSource>();
            AudioClip musicClip = Resources.Load("NotGameStuff/promotion/trailer/FH_trailer_audio") as AudioClip;
            musicSource.clip = musicClip;

            // Takes the scene's ScenarioArea, stops camera fitting and pre-creates platforms
            // before co-op mode is set and enemies are unblocked.
            ScenarioArea scenarioArea = GameObject.FindObjectOfType<ScenarioArea>();
            BackgroundFill.Get().mode = BackgroundFill.Mode.Innactive;
            scenarioArea.fitCamera = false;
            scenarioArea.c_scenarioPlatforms.PreCreatePlatforms(true);
            Game.Get().SetMode(Game.Mode.Coop);
            EnemyManager.main.block = false;

            // All intro captions sit under this root, so its 0.55 scale turns each word's 0.075
            // scale into about 0.041 in world units.
            this.textParent = new GameObject("text parent").transform;
            this.textParent.position = new Vector3(0, 0.30999997f, 1.12f);
            this.textParent.localScale = Vector3.one * 0.55f;

            // Running schedule time in seconds. The block below advances it between each
            // AddWithDelay call.
            float time = 0;
            // Shared show settings for the intro words: 0.6 s appearance, entering pushed 0.3 down
            // and leaving 0.3 up.
            float aparitionSpeed24 = 0.6f;
            Vector3 pushDistance2 = Vector3.down * 0.3f;
            Vector3 pushDistance3 = Vector3.up * 0.3f;

            // HOW TO PLAY
            // ---------------------------------
            Transform howToPlayParent = new GameObject("howToPlayParent").transform;
            // ResetLocal clears the inherited transform before the group gets its local offset
            // inside the text root.
            howToPlayParent.parent = this.textParent;
            howToPlayParent.ResetLocal();
            howToPlayParent.transform.localPosition = new Vector3(-4.29f, 1.54f, 5.64f);

            // The first word sets parent, anchor, font size and scale. SetStartSentence marks it
            // as the start, and the next words copy its settings through
            // CopyTextPropertiesAndSetPosition, which also gives them their positions.
            TextObject howText = this.CreateText("How", FontType.CorbertRegular);
            howText.transform.parent = howToPlayParent;
            howText.transform.localPosition = new Vector3(0, 0.644f, 0f);
            howText.textMesh.anchor = TextAnchor.MiddleLeft;
            howText.textMesh.fontSize = 100;
            // 0.25 × 0.3 = 0.075 local scale, used by every full-size caption word in this class.
            howText.transform.localScale = Vector3.one * 0.25f * 0.3f;
            howText.GenerateFadeMovementShow(aparitionSpeed24, 0.4f, Ease.OutCubic, Ease.OutCubic, pushDistance2, pushDistance3);
            SetStartSentence(howText);

            TextObject toText = this.CreateText("to", FontType.CorbertRegular);
            CopyTextPropertiesAndSetPosition(howText, toText);
            toText.GenerateFadeMovementShow(aparitionSpeed24, 0.4f, Ease.OutCubic, Ease.OutCubic, pushDistance2, pushDistance3);

            TextObject playText = this.CreateText("play", FontType.CorbertRegular);
            CopyTextPropertiesAndSetPosition(howText, playText);
            playText.GenerateFadeMovementShow(aparitionSpeed24, 0.4f, Ease.OutCubic, Ease.OutCubic, pushDistance2, pushDistance3);

            TextObject theText = this.CreateText("the", FontType.CorbertRegular);
            CopyTextPropertiesAndSetPosition(howText, theText);
            theText.GenerateFadeMovementShow(aparitionSpeed24, 0.4f, Ease.OutCubic, Ease.OutCubic, pushDistance2, pushDistance3);

            TextObject newText = this.CreateText("new", FontType.CorbertMedium);
            CopyTextPropertiesAndSetPosition(howText, newText);
            newText.GenerateFadeMovementShow(aparitionSpeed24, 0.4f, Ease.OutCubic, Ease.OutCubic, pushDistance2, pushDistance3);
            // ---------------------------------

            // IN 5 STEPS
            // ---------------------------------
            Transform in5StepsParent = new GameObject("in5StepsParent").transform;
            in5StepsParent.parent = this.textParent;
            in5StepsParent.ResetLocal();
            in5StepsParent.transform.localPosition = new Vector3(0.38f, -3.94f, 4.68f);

            // The "in … steps" words are placed by hand; the gap between x 0 and 1.951 is where
            // the circle is placed.
            TextObject inText = this.CreateText("in", FontType.CorbertRegular);
            inText.transform.parent = in5StepsParent;
            inText.transform.localPosition = new Vector3(0, 0.644f, 0f);
            inText.textMesh.anchor = TextAnchor.MiddleLeft;
            inText.textMesh.fontSize = 100;
            inText.transform.localScale = Vector3.one * 0.25f * 0.3f;
            inText.GenerateFadeMovementShow(aparitionSpeed24, 0.4f, Ease.OutCubic, Ease.OutCubic, pushDistance2, pushDistance3);

            TextObject x5Text = this.CreateText("5", FontType.CorbertRegular);
            CopyTextProperties(inText, x5Text);
            x5Text.transform.localPosition = new Vector3(1.078f, 0.644f, 0);
            x5Text.GenerateFadeMovementShow(aparitionSpeed24, 0.4f, Ease.OutCubic, Ease.OutCubic, pushDistance2, pushDistance3);

            TextObject stepsText = this.CreateText("steps", FontType.CorbertRegular);
            this.CopyTextProperties(inText, stepsText);
            stepsText.transform.localPosition = new Vector3(1.951f, 0.644f, 0f);
            stepsText.GenerateFadeMovementShow(aparitionSpeed24, 0.4f, Ease.OutCubic, Ease.OutCubic, pushDistance2, pushDistance3);

            // The circle is made in world space rather than under the text root. It is given five
            // stages, the special color and an initial foreground text before the wrapper takes
            // its first UpdateCountDown.
            this.stepsCircle = CountDownCircle.GenerateObject();
            this.stepsCircle.name = "Steps Circle";
            this.stepsCircle.borderMode = CountDownCircle.BorderMode.ToEmpty;
            this.stepsCircle.transform.position = new Vector3(0.9147f, -1.5129f, 3.694f);
            this.stepsCircle.transform.localScale = Vector3.one * 6;
            this.stepsCircle.SetColor(StyleManager.Get().GetSpecialColor());
            this.stepsCircle.SetNumStages(5);
            this.stepsCircle.UpdateForegroundText();
            // Takes the circle's first countdown update. OnNextStep later replaces the inner
            // action on each step.
            this.updateCountDownAction = new WrapAction(this.stepsCircle.UpdateCountDown());
            this.stepsCircle.borderCircle.gameObject.SetActive(true);
            // Shows the circle and fills its border to 0.31 counter-clockwise at the same time.
            ActionParallelList showStepsCircle = new ActionParallelList();
            showStepsCircle.Add(this.stepsCircle.Show());
            showStepsCircle.Add(new Circle.FillCircleAction(stepsCircle.borderCircle, 0.31f, RotationDirection.CounterClockWise));

            // Hide lists for the intro words, scheduled once the title flash and the steps circle
            // have appeared.
            ActionParallelList hideHowtoPlay = new ActionParallelList();
            hideHowtoPlay.Add(howText.Hide());
            hideHowtoPlay.Add(toText.Hide());
            hideHowtoPlay.Add(playText.Hide());
            hideHowtoPlay.Add(theText.Hide());
            hideHowtoPlay.Add(newText.Hide());

            ActionParallelList hideIn5WordsTime = new ActionParallelList();
            hideIn5WordsTime.Add(inText.Hide());
            hideIn5WordsTime.Add(stepsText.Hide());

            // Created at a far position, and nothing else here refers to it.
            m_powHandler = new GameObject("pow handler").transform;
            m_powHandler.localPosition = new Vector3(-17, 25.41f, -128);

            // Centres the players 1.65 apart over 0.2 s. It is added at time 0 of the intro.
            PlacePlayersOnCenter placePlayers = new PlacePlayersOnCenter();
            placePlayers.overrideSpaceBetweenPlayers = 1.65f;
            placePlayers.moveTime = 0.2f;

            // Players rise one by one, 0.12 s apart, along a row 0.87 wide.
            ActionParallelList playersRise = new ActionParallelList();
            float delay = 0;
            float delayBetween = 0.12f;
            float playerSpeed = 0.6f;
            float playerSpeedScaleSpeed = 0.6f;
            float space = 0.87f;

            // Row starts 1.5 spacings left of centre. With four players the x values are -1.305,
            // -0.435, 0.435 and 1.305.
            float ppospx = space * -1.5f;
            float ppospy = -0.4f;
            float ppospz = 0f;

            for (int i = 0; i < PlayerManager.numPlayers; i++)
            {
                Vector3 ppos = new Vector3(ppospx, ppospy, ppospz);
                // Each player starts 2 units below its slot and rises into it.
                Vector3 ppos2 = ppos + Vector3.down * 2;
                ppospx += space;

                // Fraction across the row for the lerp. Both speed values are 0.6, so every rise
                // takes 0.6 s whatever this gives.
                float perc = i / (float)(PlayerManager.numPlayers - 1);

                // Explicit start and end points mean the rise ignores where HackStuff left the
                // players. The delay grows by 0.12 per player.
                playersRise.AddWithDelay(new PositionInterpolation(PlayerManager.main.allPlayers[i].transform, ppos2, ppos, Mathf.Lerp(playerSpeed, playerSpeedScaleSpeed, perc), Ease.OutBackSuperLight), delay);
                delay += delayBetween;
            }

            // Title in survival label mode, three times larger, with its winner square shown at
            // once.
            this.title = FlatHeroesTitle.GenerateGameObject(StyleManager.titleStyle, false, FlatHeroesTitle.LabelText.SurvivalMode);
            this.title.transform.localScale = Vector3.one * 3;
            this.title.winnerSquare.SetScale(1);
            this.title.winnerSquare.Show().Execute();
            this.title.transform.position = Vector3.down * 5;
            this.title.labelPositionOffset = new Vector3(0.256f, -0.33f, 0);
            this.title.textLabel.m_pointToBox.SetMaterial(new Material(ShaderUtils.transparentDiffuse));
            this.title.textLabel.m_pointToBox.GetComponent<Renderer>().material.color = StyleManager.currentPalette.special;
            // The title label dodges player 3, so allPlayers needs at least four entries.
            this.title.objectToDodge = PlayerManager.main.allPlayers[3].transform;
            this.title.dodgeRadius = 0.27f;
            this.title.labelFollowFactor = 16.4f;

            float ti = 1;
            float delayToExplotion = 0.9f;

            // Flash bar behind the title label. The inner width is 0.1 less than the outer width
            // and the height matches, so only the sides show a border.
            RoundedQuad flashBar = RoundedQuad.GenerateGameObject();
            flashBar.outWidth = 4.16322f;
            flashBar.outHeight = 0.66f;
            flashBar.inWidth = flashBar.outWidth - 0.1f;
            flashBar.inHeight = flashBar.outHeight;
            flashBar.outCornerRadius = 0.1f;
            flashBar.MakeInsideRadiusRelativeToOutside();
            flashBar.Init();
            flashBar.GetComponent<Renderer>().material.shader = ShaderUtils.transparentDiffuse;
            flashBar.GetComponent<Renderer>().material.color = StyleManager.currentPalette.special;
            // Parented to the label so it follows it. It stays inactive until the flash activates
            // it.
            flashBar.transform.SetParentAndReset(this.title.textLabel.transform);
            flashBar.transform.localPosition = new Vector3(-0.5f, 0, -0.1f);
            flashBar.gameObject.SetActive(false);


            Color endColor = StyleManager.currentPalette.enemy;
            Ease explotionOut = Ease.OutQuad;

            // Flash: the bar widens to 2 on X while fading from the special color to a fully
            // transparent enemy color over 0.2 s. The label itself turns to the enemy color over
            // 0.6 s.
            ActionParallelList titleFlash = new ActionParallelList();
            titleFlash.Add(new ScaleXInterpolation(flashBar.transform, 2f, 0.2f, Ease.OutQuadCubic));
            titleFlash.Add(new ActivateGameObject(flashBar.gameObject, true));
            LemonObject.ColorObjectInterpolation flashBarFade = new LemonObject.ColorObjectInterpolation(flashBar, StyleManager.currentPalette.special, new Color(endColor.r, endColor.g, endColor.b, 0), 0.2f, Ease.Linear);
            titleFlash.Add(flashBarFade);
            LemonObject.ColorObjectInterpolation titleLabelToEnemyColor = new LemonObject.ColorObjectInterpolation(this.title.textLabel, StyleManager.currentPalette.special, endColor, 0.6f, explotionOut);
            titleFlash.Add(titleLabelToEnemyColor);

            // Title rises from y -2.5 to 0.26 over 0.6 s. The players start rising 0.5 s into it.
            ActionParallelList titleRise = new ActionParallelList();
            titleRise.Add(new PositionInterpolation(this.title.transform, Vector3.down * 2.5f, Vector3.up * 0.26f, 0.6f, Ease.OutQuad));
            titleRise.Add(this.title.Show());
            titleRise.AddWithDelay(playersRise, 0.5f);

            // HackStuffTitle runs first to switch the title to label mode and place the label; the
            // expanded state is set 0.2 s later.
            ActionParallelList titleExpand = new ActionParallelList();
            titleExpand.Add(new DelegateAction(new VoidDelegate(HackStuffTitle)));
            titleExpand.AddWithDelay(this.title.textLabel.SetState(MenuLabel.State.Expanded), 0.2f);

            // Executed now, during construction, not scheduled in the timeline.
            new Game.SetStateAction(Game.State.InGame).Execute();

            // Intro timeline: game start at 0, HackStuff at 2, music at 2.87, words from 3.0 every
            // 0.12 s, title rise at 3.8, expand at 4.3, flash at 5.1, circle at 5.72, hides at
            // 6.66 and 6.78, and segments from 6.9.
            time = 0;
            Add(placePlayers);
            AddWithDelay(Game.Get().StartGame(), time);
            time += 2;
            AddWithDelay(new DelegateAction(new VoidDelegate(HackStuff)), time);
            time += 0.9f;
            // Music starts 0.03 s before the 2.9 mark, so it leads the first word by 0.13 s.
            AddWithDelay(new SoundPlayAction(musicSource), time - 0.03f);
            time += 0.1f;
            AddWithDelay(howText.Show(), time);
            time += 0.12f;
            AddWithDelay(toText.Show(), time);
            time += 0.12f;
            AddWithDelay(playText.Show(), time);
            time += 0.12f;
            AddWithDelay(theText.Show(), time);
            time += 0.12f;
            AddWithDelay(newText.Show(), time);
            time += 0.12f;
            time += 0.2f;
            AddWithDelay(titleRise, time);
            time += 0.5f;
            AddWithDelay(titleExpand, time);
            time += 0.5f;
            time += 0.3f;
            AddWithDelay(titleFlash, time);
            time += 0.3f;
            AddWithDelay(inText.Show(), time);
            time += 0.12f;
            time += 0.2f;
            AddWithDelay(showStepsCircle, time);
            time += 0.14f;
            AddWithDelay(stepsText.Show(), time);
            time += 0.8f;

            AddWithDelay(hideHowtoPlay, time);
            time += 0.12f;
            AddWithDelay(hideIn5WordsTime, time);
            time += 0.12f;

            // =======================================
            // =======  W H A T    E L S E ? ==========
            // =======================================
            Action startTheGame = GenerateStartTheGameAction();
            Action untilThingsGetIntenseAction = GenerateUntilThingsGetIntenseAction();
            Action dieInACoolWayAction = GenerateDieInACoolWayAction();
            Action repeat = GenerateRepeatAction();
            Action beatYourRecord = BeatYourRecord();
            Action twitchIntegration = GenerateTwitchIntegrationAction();
            Action bringFriends = GenerateBringFriendsAction();
            Action unlockAllMaps = GenerateUnlockAllMaps();
            Action becomeAHero = GenerateBecomeAHero();

            // Segments run one after another with pauses between them. The repeat segment follows
            // the die segment with no pause.
            ActionList mainList = new ActionList();
            mainList.Add(startTheGame);
            mainList.Add(new WaitAction(4.3f));
            mainList.Add(untilThingsGetIntenseAction);
            mainList.Add(new WaitAction(2.8f));
            mainList.Add(dieInACoolWayAction);
            mainList.Add(repeat);
            mainList.Add(new WaitAction(2.08f));
            mainList.Add(beatYourRecord);
            mainList.Add(new WaitAction(0.08f));
            mainList.Add(twitchIntegration);
            mainList.Add(new WaitAction(1.8f));
            mainList.Add(bringFriends);
            mainList.Add(new WaitAction(2.08f));
            mainList.Add(unlockAllMaps);
            mainList.Add(new WaitAction(1.2f));
            mainList.Add(becomeAHero);

            AddWithDelay(mainList, time);
        }

        /// <summary>
        /// Start segment: shows "Start the game", sends a select wave from player 1, flies the
        /// other players and the title away and pulls the camera back. It then starts the first
        /// preloaded replay with a countdown and starts the stopwatch. It also builds the stopwatch
        /// texts and the swap lists that later segments play.
        /// </summary>
        private Action GenerateStartTheGameAction()
        {
            // "Start the game"
            // ==================================
            Vector3 pushDistance = Vector3.left * 0.6f;
            Vector3 pushDistance2 = Vector3.down * 0.3f;
            float aparitionSpeed = 0.4f;
            float aparitionSpeed2 = 0.2f;

            Transform startTheGameParent = new GameObject("Start the game").transform;
            startTheGameParent.parent = this.textParent;
            startTheGameParent.ResetLocal();
            startTheGameParent.transform.localPosition = new Vector3(-2.77f, -3.27f, 4.68f);

            // The whole phrase is one text object, and only it is shown and hidden.
            TextObject startText = this.CreateText("Start the game", FontType.CorbertRegular);
            startText.transform.parent = startTheGameParent;
            startText.transform.localPosition = new Vector3(0, 0f, 0f);
            startText.textMesh.anchor = TextAnchor.MiddleLeft;
            startText.textMesh.fontSize = 100;
            startText.transform.localScale = Vector3.one * 0.25f * 0.3f;
            startText.GenerateFadeMovementShow(aparitionSpeed, aparitionSpeed2, Ease.OutCubic, Ease.OutCubic, pushDistance, pushDistance2);

            TextObject theText = this.CreateText("the", FontType.CorbertRegular);
            CopyTextProperties(startText, theText);
            theText.transform.localPosition = new Vector3(1.721f, 0, 0);
            theText.GenerateFadeMovementShow(aparitionSpeed, aparitionSpeed2, Ease.OutCubic, Ease.OutCubic, pushDistance, pushDistance2);

            TextObject gameText = this.CreateText("game", FontType.CorbertRegular);
            CopyTextProperties(startText, gameText);
            gameText.transform.localPosition = new Vector3(2.385f, 0, 0);
            gameText.GenerateFadeMovementShow(aparitionSpeed, aparitionSpeed2, Ease.OutCubic, Ease.OutCubic, pushDistance, pushDistance2);

            float time = 0;

            ActionParallelList al0 = new ActionParallelList();
            al0.Add(startText.Show());

            time = 0.1f;
            time = 0.12f;

            // Stored in a field because the next segment plays it, not this one.
            startTheGameHide = new ActionParallelList();
            startTheGameHide.Add(startText.Hide());

            // Scales player 0 from its current scale to 0.4 over 0.3 s with an overshoot ease.
            ScaleInterpolation scale = new ScaleInterpolation(PlayerManager.main.allPlayers[0].transform, 0.4f, 0.3f, Ease.OutBack);
            scale.useCurrentValueAsStart = true;

            ActionParallelList generalList = new ActionParallelList();
            generalList.Add(scale);

            selectedPlayer = PlayerManager.main.allPlayers[1];

            // Two rounded squares make a ring. The inner one is 85% of the outer, and its corner
            // radius is scaled by the same factor so both corners match.
            QuadRoundedCornersContour quadContour = new QuadRoundedCornersContour();
            quadContour.width = 1;
            quadContour.height = 1;
            quadContour.cornerRadius = StyleManager.Get().playerRoundness;
            quadContour.numSegmentsPerCorner = 8;
            float mul = 0.85f;

            QuadRoundedCornersContour quadContour2 = new QuadRoundedCornersContour();
            quadContour2.width = quadContour.width * mul;
            quadContour2.height = quadContour.height * mul;
            quadContour2.cornerRadius = StyleManager.Get().playerRoundness * mul;
            quadContour2.numSegmentsPerCorner = 8;

            // The wave shape starts inactive at scale 0.42. The start actions activate it, move it
            // onto the selected player and expand it.
            Shape square = Shape.GenerateGameObject();
            square.name = "select wave";
            square.SetOutContour(quadContour);
            square.SetInContour(quadContour2);
            square.transform.ResetLocal();
            square.color = StyleManager.currentPalette.special;
            square.transform.localScale = Vector3.one * 0.42f;
            square.gameObject.SetActive(false);

            // Expands both contours with the 11 size value and explosion ease over 0.8 s.
            RoundedQuadrilateralExpand expansion = new RoundedQuadrilateralExpand(quadContour, quadContour2,
                Vector2.one * 11f, Vector2.one * 11f, StyleManager.Get().playerRoundness, StyleManager.Get().playerRoundness, 0.8f, 0, Ease.Explosion, Ease.Explosion);

            ActionParallelList al3 = new ActionParallelList();
            al3.Add(scale);
            al3.Add(new ActivateGameObject(square.gameObject, true));
            al3.Add(new CopyPositionAction(square.transform, selectedPlayer.transform, false));
            al3.Add(expansion);

            // The start caption and the circle shift by the same offset; the text root shifts 1.69
            // left at the same time.
            Vector3 transformThisThing = new Vector3(-1.5165f, -1.5814999f, 0);

            PositionInterpolationRelative pospar1 = new PositionInterpolationRelative(startTheGameParent.transform, transformThisThing, 0.2f, Ease.Explosion);
            PositionInterpolationRelative pospar2 = new PositionInterpolationRelative(this.stepsCircle.transform, transformThisThing, 0.2f, Ease.Explosion);
            PositionInterpolationRelative pospar3 = new PositionInterpolationRelative(this.textParent.transform, Vector3.left * 1.69f, 0.2f, Ease.Explosion);

            float disappearSpeed = 0.2f;
            // Title exit: it moves up 1.4 and fades its object, its player renderer and its label
            // over 0.2 s, and its attack circle expands. HackStuff3 hides the winner square.
            ActionParallelList hidePlayersAndTitle = new ActionParallelList();
            hidePlayersAndTitle.Add(new PositionInterpolationRelative(title.transform, Vector3.up * 1.4f, disappearSpeed, Ease.Explosion));
            hidePlayersAndTitle.Add(new LemonObject.ColorAlphaObjectInterpolation(this.title, 0, disappearSpeed, Ease.Linear));
            hidePlayersAndTitle.Add(new ColorAlphaMaterialInterpolation(title.m_player.GetFrontRenderer().material, 0, disappearSpeed, Ease.Linear));
            hidePlayersAndTitle.Add(new LemonObject.ColorAlphaObjectInterpolation(this.title, 0, disappearSpeed, Ease.Linear));
            hidePlayersAndTitle.Add(this.title.attackCircle.Expand(this.title.attackCircle.inRadius, this.title.attackCircle.outRadius, this.title.attackCircle.outRadius * 1.4f,
                this.title.attackCircle.outRadius * 1.2f, disappearSpeed, 1, 0, Ease.OutQuad));
            hidePlayersAndTitle.Add(new DelegateAction(new VoidDelegate(HackStuff3)));

            hidePlayersAndTitle.Add(this.title.textLabel.GenerateFadeOutAction(0.2f, Ease.Explosion));
            ActionParallelList hidePlayers = new ActionParallelList();

            // Players 0, 2 and 3 are thrown off screen. Player 1, the selected one, stays, and
            // player 2 leaves 0.04 s later.
            PositionInterpolationRelative flyOutPlayer0 = new PositionInterpolationRelative(PlayerManager.main.allPlayers[0].transform, Vector3.left * 10.3f, disappearSpeed, Ease.Explosion);
            PositionInterpolationRelative flyOutPlayer2 = new PositionInterpolationRelative(PlayerManager.main.allPlayers[2].transform, Vector3.right * 12.3f, disappearSpeed, Ease.Explosion);
            PositionInterpolationRelative flyOutPlayer3 = new PositionInterpolationRelative(PlayerManager.main.allPlayers[3].transform, Vector3.right * 10.3f, disappearSpeed, Ease.Explosion);

            hidePlayers.Add(flyOutPlayer0);
            hidePlayers.AddWithDelay(flyOutPlayer2, 0.04f);
            hidePlayers.Add(flyOutPlayer3);

            al3.Add(hidePlayersAndTitle);
            al3.Add(hidePlayers);
            // Pulls the camera to z -14.8 over 0.3 s, matching cameraFar at build time.
            al3.AddWithDelay(new CameraPositionInterpolation(Vector3.back * cameraFar, 0.3f, Ease.Explosion), 0);
            al3.Add(pospar2);
            al3.AddWithDelay(pospar1, 0.09f);
            al3.Add(pospar3);

            // The countdown is a child of the camera, 8 units in front of it, so it stays in view
            // after the camera moves.
            PlayCountDown playCountDown = GameObject.Instantiate(GamePrefabs.Get().playCountDown);
            playCountDown.transform.SetParentAndReset(Camera.main.transform);
            playCountDown.transform.localPosition = new Vector3(0, 0.15f, 8);
            playCountDown.Init();

            ActionParallelList showCountDown = new ActionParallelList();
            showCountDown.timeFactor = 1.8f;
            showCountDown.Add(playCountDown.Show());


            Color triangleColor = StyleManager.currentPalette.special;
            triangleColor = new Color(triangleColor.r, triangleColor.g, triangleColor.b, StyleManager.Get().GetBackgroundInfoAlpha());

            Triangle prefabTriangle = Resources.Load("triangle", typeof(Triangle)) as Triangle;
            Triangle triangle = GameObject.Instantiate(prefabTriangle);
            triangle.Init();
            triangle.transform.position = new Vector3(-0.5f, 0, 0.2f) + Vector3.up * 0.248f;
            triangle.transform.Rotate(Vector3.forward * 270f);
            triangle.GetComponent<Renderer>().material.color = triangleColor;
            triangle.topPos = 0;
            triangle.downPos = 0;
            triangle.overture = 0.9424779f;

            ActionParallelList closeTriangle = new ActionParallelList();
            closeTriangle.Add(new Triangle.SetEdgeAction(triangle, Vertical.Top, 0f));
            closeTriangle.Add(new Triangle.SetEdgeAction(triangle, Vertical.Down, 0f));

            ActionParallelList bumpAppearTriangle = new ActionParallelList();
            bumpAppearTriangle.Add(closeTriangle);
            bumpAppearTriangle.Add(triangle.MoveTop(1.2f, 0.3f, Ease.OutBack));

            bumpAppearTriangle.Add(new DelayedAction(triangle.MoveDown(1.2f, 0.2f, Ease.InCirc), 0.4f));

            // The timer anchor is 80% across and 93.5% up the screen, 15 units from the camera. It
            // is computed once from the camera transform at build time.
            Camera mainCamera = Camera.main;
            Vector3 pos = mainCamera.ScreenToWorldPoint(new Vector3(mainCamera.pixelWidth * 0.8f, mainCamera.pixelHeight * 0.935f, 15f));

            // Formats zero seconds. Both timer texts start with that text.
            StringUtils.SecondsToStopwatchResult(0, out m_stopwatchText);
            m_timerTextA = TextObject.GenerateObject(FontType.CorbertRegular);
            m_timerTextA.name = "timer text A";
            // Transparent color first, so its show animation can fade it in. Timer A stays
            // inactive until the start segment activates it.
            m_timerTextA.color = new Color(0, 0, 0, 0);
            m_timerTextA.SetOpaqueColor(StyleManager.currentPalette.special);
            m_timerTextA.textMesh.text = m_stopwatchText;
            m_timerTextA.transform.localScale = Vector3.one * 0.04f;
            m_timerTextA.transform.localPosition = pos;
            m_timerTextA.GenerateFadeMovementShow3(0.6f, 0.2f, Ease.OutCubic, Ease.OutQuad, new Vector3(0, 6, 0), new Vector3(0, 0.6f, 0));
            // Both timers are registered for palette changes under the attack color type.
            ChangeColorPaletteAction.Get().AddLemonObject(m_timerTextA, Palette.ColorType.Attack);
            m_timerTextA.gameObject.SetActive(false);

            m_timerTextB = TextObject.GenerateObject(FontType.CorbertRegular);
            m_timerTextB.name = "timer text B";
            m_timerTextB.SetOpaqueColor(StyleManager.currentPalette.special);
            m_timerTextB.textMesh.text = m_stopwatchText;
            m_timerTextB.transform.localScale = Vector3.one * 0.04f;
            m_timerTextB.transform.position = pos;
            // A is selected from the start, so Step has a target before any start callback runs.
            m_selectedTimeText = m_timerTextA;
            ChangeColorPaletteAction.Get().AddLemonObject(m_timerTextB, Palette.ColorType.Attack);
            m_timerTextB.gameObject.SetActive(true);

            LemonObject.ColorObjectInterpolation timerTextAToSpecialColor = new StyleManager.ColorFHObjectInterpolation(m_timerTextA, Palette.ColorType.Special, 0.3f, Ease.InOutSin);
            timerTextAToSpecialColor.useCurrentValueAsStart = true;

            m_resetStopWatch = new ActionParallelList();
            m_resetStopWatch.Add(new ChallengeMode.StopWatchInterpolation(m_timerTextA, 0, 0, 0.3f, Ease.OutQuad));
            m_resetStopWatch.Add(timerTextAToSpecialColor);

            // Swap stuff
            float speedSwapText = 0.6f;
            Ease swapEase = Ease.OutQuad;
            Vector3 swapPos = new Vector3(-1.2f, 0, 0);

            m_swapStopWatchToB = new ActionParallelList();
            // Seeds the time and switches Step to B as the swap starts, so the new text shows the
            // seed while it slides in.
            m_swapStopWatchToB.Add(new DelegateAction(new VoidDelegate(OnStopWatchBStarts)));
            m_swapStopWatchToB.Add(new LemonObject.ColorAlphaObjectInterpolation(m_timerTextB, 1, speedSwapText, swapEase));
            m_swapStopWatchToB.Add(new LemonObject.ColorAlphaObjectInterpolation(m_timerTextA, 0, speedSwapText, swapEase));

            // Moves B 1.2 to the right, then slides it 1.2 left back to its spot. Its net position
            // is unchanged, so the swap can be played again.
            SetPositionRelativeAction offsetTimerB = new SetPositionRelativeAction(m_timerTextB.transform, -swapPos);

            PositionInterpolationRelative slideInTimerB = new PositionInterpolationRelative(m_timerTextB.transform, swapPos, speedSwapText, swapEase);
            slideInTimerB.useLocalValues = true;

            ActionList moveInTimerB = new ActionList();
            moveInTimerB.name = "move in sequence";
            moveInTimerB.Add(new TextMeshSetText(m_timerTextB.textMesh, m_stopwatchText));
            moveInTimerB.Add(offsetTimerB);
            moveInTimerB.Add(slideInTimerB);
            m_swapStopWatchToB.Add(moveInTimerB);

            // Slides A 1.2 left while it fades, then moves it 1.2 right again. It ends where it
            // started, ready to slide in on the next swap.
            PositionInterpolationRelative slideOutTimerA = new PositionInterpolationRelative(m_timerTextA.transform, swapPos, speedSwapText, swapEase);
            slideOutTimerA.useLocalValues = true;

            SetPositionRelativeAction resetTimerA = new SetPositionRelativeAction(m_timerTextA.transform, -swapPos);

            ActionList moveOutTimerA = new ActionList();
            moveOutTimerA.name = "move out sequence";
            moveOutTimerA.Add(slideOutTimerA);
            moveOutTimerA.Add(resetTimerA);
            m_swapStopWatchToB.Add(moveOutTimerA);

            // Mirror of the swap to B, with the roles of A and B reversed.
            m_swapStopWatchToA = new ActionParallelList();
            m_swapStopWatchToA.Add(new DelegateAction(new VoidDelegate(OnStopWatchAStarts)));
            m_swapStopWatchToA.Add(new LemonObject.ColorAlphaObjectInterpolation(m_timerTextA, 1, speedSwapText, swapEase));
            m_swapStopWatchToA.Add(new LemonObject.ColorAlphaObjectInterpolation(m_timerTextB, 0, speedSwapText, swapEase));

            SetPositionRelativeAction offsetTimerA = new SetPositionRelativeAction(m_timerTextA.transform, -swapPos);

            PositionInterpolationRelative slideInTimerA = new PositionInterpolationRelative(m_timerTextA.transform, swapPos, speedSwapText, swapEase);
            slideInTimerA.useLocalValues = true;

            ActionList moveInTimerA = new ActionList();
            moveInTimerA.name = "move in sequence";
            moveInTimerA.Add(new TextMeshSetText(m_timerTextA.textMesh, m_stopwatchText));
            moveInTimerA.Add(offsetTimerA);
            moveInTimerA.Add(slideInTimerA);
            m_swapStopWatchToA.Add(moveInTimerA);

            PositionInterpolationRelative slideOutTimerB = new PositionInterpolationRelative(m_timerTextB.transform, swapPos, speedSwapText, swapEase);
            slideOutTimerB.useLocalValues = true;

            SetPositionRelativeAction resetTimerB = new SetPositionRelativeAction(m_timerTextB.transform, -swapPos);

            ActionList moveOutTimerB = new ActionList();
            moveOutTimerB.name = "move out sequence";
            moveOutTimerB.Add(slideOutTimerB);
            moveOutTimerB.Add(resetTimerB);
            m_swapStopWatchToA.Add(moveOutTimerB);

            // First stopwatch start: activates and shows A and calls the A start. This call is
            // start number 0, so the seed is 0 seconds.
            ActionParallelList needActivateAsap = new ActionParallelList();
            needActivateAsap.Add(new ActivateGameObject(m_timerTextA.gameObject, true));
            needActivateAsap.Add(m_timerTextA.Show());
            needActivateAsap.Add(new DelegateAction(new VoidDelegate(OnStopWatchAStarts)));

            time = 0;
            // Moves the circle from its current position to x -1.9147 over 0.4 s, about 2.83 left
            // of where the constructor placed it.
            PositionInterpolation moveStepsCircle = new PositionInterpolation(this.stepsCircle.transform, new Vector3(-1.9147f, -1.5129f, 3.694f), 0.4f, Ease.OutCubic);
            moveStepsCircle.useCurrentValueAsStart = true;

            // =============
            // replay things
            // =============
            EnemyManager.main.block = true;
            ScenarioArea scenario = Game.Get().GetScenarioArea();

            Game.coopWaves.levelSchedulerListWorlds.LoadLevel("waves/trailer/TrailerIINMainDie1", GameManagersSet.main);

            // Preloads the replay data during construction. The returned index selects it when the
            // replay actions run.
            int preloadedDataIndex = ReplayManager.main.PreloadData("/TrailerIIN/MainDie1");

            // Runs in order: select the preloaded data, then replay save slot 0.
            ActionList playPreloadedReplay = new ActionList();
            playPreloadedReplay.Add(ReplayManager.main.GenerateUsePreloadDataAction(preloadedDataIndex));
            playPreloadedReplay.Add(ReplayManager.main.GenerateReplayFromSaveAction(0));

            // Start timeline: step, caption to camera and circle move at 0; caption at 0.3; circle
            // to camera at 0.7; wave and exits at 0.8; game restart, countdown and replay at 1.3;
            // stopwatch at 1.9.
            ActionParallelList die1 = new ActionParallelList();
            // Listed before the wrapper in the same parallel list. The later segments use a
            // sequential list to make sure the step advance comes first.
            die1.Add(new DelegateAction(new VoidDelegate(OnNextStep)));

            die1.Add(new SetParentAction(startTheGameParent, Camera.main.transform));
            die1.Add(moveStepsCircle);
            die1.Add(updateCountDownAction);
            time += 0.3f;
            die1.AddWithDelay(al0, time);
            time += 0.4f;
            // The circle is attached to the camera just before the pull-back, so it keeps its
            // place on screen as the camera moves.
            die1.AddWithDelay(new SetParentAction(stepsCircle.transform, Camera.main.transform), time);
            time += 0.1f;
            die1.AddWithDelay(al3, time);
            time += 0.2f;
            die1.AddWithDelay(new DelegateAction(new VoidDelegate(RemoveOtherPlayersHack)), time);
            time += 0.3f;
            // At 1.3 s the scene is raised by HackStuff2, the state is set to in-game, the game
            // restarts and the replay starts, all at once.
            die1.AddWithDelay(new DelegateAction(new VoidDelegate(HackStuff2)), time);
            die1.AddWithDelay(new Game.SetStateAction(Game.State.InGame), time);
            die1.AddWithDelay(Game.Get().StartGame(), time);
            die1.AddWithDelay(showCountDown, time);
            die1.AddWithDelay(playPreloadedReplay, time);
            time += 0.6f;
            die1.AddWithDelay(needActivateAsap, time);

            return die1;
        }

        /// <summary>
        /// Shows "Survive until things get intense" and advances the circle. It plays the start
        /// caption's hide and detaches the circle from the camera. It also stores the hide list
        /// that the die segment plays.
        /// </summary>
        private Action GenerateUntilThingsGetIntenseAction()
        {
            Vector3 pushDistance = Vector3.left * 0.6f;
            Vector3 pushDistance2 = Vector3.down * 0.6f;
            float aparitionSpeed = 0.4f;
            Vector3 pushDistanceOut = Vector3.down * 0.6f;

            // 0.58 - 1 + 1 = 0.58, so the offset is (0.58, 0.52, 0). The group lands at (-2.85,
            // -6.61, -3.12) with cameraFar at 14.8.
            Vector3 captionOffset = new Vector3(0.58f - 1 + 1, 0.52f, 0f);
            Transform untilThingsGetIntense = new GameObject("Survive until things get intense").transform;
            untilThingsGetIntense.parent = this.textParent;
            untilThingsGetIntense.ResetLocal();
            untilThingsGetIntense.transform.localPosition = new Vector3(-3.43f, -7.13f, -this.cameraFar + 11.68f);
            untilThingsGetIntense.transform.localPosition += captionOffset;

            TextObject appText = this.CreateText("Survive", FontType.CorbertRegular);
            appText.transform.parent = untilThingsGetIntense;
            appText.transform.localPosition = new Vector3(0, 0f, 0f);
            appText.textMesh.fontSize = 100;
            appText.transform.localScale = Vector3.one * 0.25f * 0.3f;
            appText.GenerateFadeMovementShow3(aparitionSpeed, 0.4f, Ease.OutCubic, Ease.OutCubic, pushDistance, pushDistanceOut);
            // The later words copy this word's settings and get their positions from the helper.
            SetStartSentence(appText);

            TextObject inText = this.CreateText("until", FontType.CorbertRegular);
            this.CopyTextPropertiesAndSetPosition(appText, inText);
            inText.GenerateFadeMovementShow3(aparitionSpeed, 0.4f, Ease.OutCubic, Ease.OutCubic, pushDistance, pushDistanceOut);

            TextObject theText = this.CreateText("things", FontType.CorbertRegular);
            this.CopyTextPropertiesAndSetPosition(appText, theText);
            theText.GenerateFadeMovementShow3(aparitionSpeed, 0.4f, Ease.OutCubic, Ease.OutCubic, pushDistance, pushDistanceOut);

            TextObject getText = this.CreateText("get", FontType.CorbertRegular);
            this.CopyTextPropertiesAndSetPosition(appText, getText);
            getText.GenerateFadeMovementShow3(aparitionSpeed, 0.4f, Ease.OutCubic, Ease.OutCubic, pushDistance, pushDistanceOut);

            TextObject hardText = this.CreateText("\"intense\"", "as2", FontType.CorbertMedium);
            this.CopyTextPropertiesAndSetPosition(appText, hardText);
            hardText.GenerateFadeMovementShow3(aparitionSpeed, 0.6f, Ease.OutCubic, Ease.OutCubic, pushDistance2, pushDistanceOut);


            // Footnote at 0.032 scale. Its show and hide lists below are built, but no step list
            // adds them.
            TextObject footnoteText = this.CreateText("*Over 100 beautifully challenging handcrafted levels + epic bosses", FontType.CorbertRegular);
            footnoteText.transform.parent = untilThingsGetIntense;
            footnoteText.transform.localPosition = new Vector3(0.58f, -0.88f, 0);
            footnoteText.textMesh.anchor = TextAnchor.MiddleLeft;
            footnoteText.textMesh.fontSize = 100;
            footnoteText.transform.localScale = Vector3.one * 0.032f;
            footnoteText.GenerateFadeMovementShow3(aparitionSpeed, 0.4f, Ease.OutCubic, Ease.OutCubic, Vector3.up * 0.1f);

            PositionInterpolation moveInTextRight = new PositionInterpolation(inText.transform, new Vector3(8.8f, 0, 0), 0.2f, Ease.OutQuad);
            moveInTextRight.useCurrentValueAsStart = true;

            ActionParallelList addAsterisk = new ActionParallelList();
            addAsterisk.Add(moveInTextRight);
            addAsterisk.AddWithDelay(new TextMeshSetText(appText.textMesh, "Survive as many levels*"), 0.15f);

            ActionList showFootnote = new ActionList();
            showFootnote.Add(addAsterisk);
            showFootnote.Add(new WaitAction(0.1f));
            showFootnote.Add(footnoteText.Show());

            PositionInterpolation moveInTextBack = new PositionInterpolation(inText.transform, new Vector3(8.55f, 0, 0), 0.2f, Ease.OutQuad);
            moveInTextBack.useCurrentValueAsStart = true;

            ActionParallelList removeAsterisk = new ActionParallelList();
            removeAsterisk.Add(new TextMeshSetText(appText.textMesh, "Survive as many levels"));
            removeAsterisk.Add(moveInTextBack);

            ActionList hideFootnote = new ActionList();
            hideFootnote.Add(removeAsterisk);
            hideFootnote.Add(footnoteText.Hide());

            // Word delays: 0, 0.09, 0.18, 0.27, then "intense" at 1.07.
            float delay = 0;

            ActionParallelList al0 = new ActionParallelList();
            al0.Add(appText.Show());
            delay += 0.09f;
            al0.AddWithDelay(inText.Show(), delay);
            delay += 0.09f;
            al0.AddWithDelay(theText.Show(), delay);
            delay += 0.09f;
            al0.AddWithDelay(getText.Show(), delay);
            delay += 0.8f;
            al0.AddWithDelay(hardText.Show(), delay);

            delay = 0;

            ActionParallelList gen = new ActionParallelList();
            gen.Add(al0);

            // Uses TimeMode.Real and blocks overrides from enclosing lists. The die segment plays
            // it at the same moment as its slow motion.
            hideSurviviveUntilThingsGetIntense = new ActionParallelList();
            hideSurviviveUntilThingsGetIntense.timeMode = TimeMode.Real;
            hideSurviviveUntilThingsGetIntense.timeOptionsCanBeOverriden = false;
            hideSurviviveUntilThingsGetIntense.Add(appText.Hide());
            hideSurviviveUntilThingsGetIntense.Add(inText.Hide());
            hideSurviviveUntilThingsGetIntense.Add(theText.Hide());
            hideSurviviveUntilThingsGetIntense.Add(getText.Hide());
            hideSurviviveUntilThingsGetIntense.Add(hardText.Hide());

            delay = 0;

            // Sequential, so OnNextStep replaces the wrapped update before the wrapper runs it.
            ActionList nextClick = new ActionList();
            nextClick.Add(new DelegateAction(new VoidDelegate(OnNextStep)));
            nextClick.Add(updateCountDownAction);

            ActionParallelList untilThingsGetIntenseStep = new ActionParallelList();
            // Removes the circle from the camera it was attached to in the start segment.
            untilThingsGetIntenseStep.Add(new SetParentAction(stepsCircle.transform, null));
            untilThingsGetIntenseStep.AddWithDelay(startTheGameHide, delay);
            untilThingsGetIntenseStep.AddWithDelay(nextClick, delay);
            untilThingsGetIntenseStep.AddWithDelay(gen, delay);

            return untilThingsGetIntenseStep;
        }

        /// <summary>
        /// Die segment: shows "Die in a cool dramatic slow-mo way" in real-time mode, slows time
        /// and stops the stopwatch. It brings in the first replay carousel, moves the live scene
        /// away and swaps the stopwatch to B. It stores the hide list the repeat segment plays.
        /// </summary>
        private Action GenerateDieInACoolWayAction()
        {
            Vector3 pushDistance = Vector3.left * 0.4f;
            Vector3 pushDistance2 = Vector3.up * 0.6f;
            float aparitionSpeed = 0.4f;
            Vector3 pushDistanceOut = Vector3.down * 0.6f;
            Ease aparitionEase2 = Ease.OutBackLight;

            // Same caption placement as the other segments: (-2.85, -6.61, -3.12) with cameraFar
            // at 14.8.
            Vector3 captionOffset = new Vector3(0.58f - 1 + 1, 0.52f, 0f);
            Transform dieInACoolWay = new GameObject("DieCool").transform;
            dieInACoolWay.parent = this.textParent;
            dieInACoolWay.ResetLocal();
            dieInACoolWay.transform.localPosition = new Vector3(-3.43f, -7.13f, -this.cameraFar + 11.68f);
            dieInACoolWay.transform.localPosition += captionOffset;

            TextObject dieText = this.CreateText("Die", FontType.CorbertRegular);
            dieText.transform.parent = dieInACoolWay;
            dieText.transform.localPosition = new Vector3(0, 0f, 0f);
            dieText.textMesh.anchor = TextAnchor.MiddleLeft;
            dieText.textMesh.fontSize = 100;
            dieText.transform.localScale = Vector3.one * 0.25f * 0.3f;
            dieText.GenerateFadeMovementShow3(aparitionSpeed, 1f, Ease.OutCubic, Ease.OutCubic, pushDistance2, pushDistanceOut);

            TextObject inText = this.CreateText("in", "in2", FontType.CorbertRegular);
            CopyTextProperties(dieText, inText);
            inText.transform.localPosition = new Vector3(1.41f, 0, 0);
            inText.GenerateFadeMovementShow3(aparitionSpeed, 0.4f, Ease.OutCubic, Ease.OutCubic, pushDistance, pushDistanceOut);

            TextObject aText = this.CreateText("a", FontType.CorbertRegular);
            CopyTextProperties(dieText, aText);
            aText.transform.localPosition = new Vector3(2.276f, 0f, 0f);
            aText.GenerateFadeMovementShow3(aparitionSpeed, 0.4f, Ease.OutCubic, Ease.OutCubic, pushDistance, pushDistanceOut);

            TextObject coolText = this.CreateText("cool", FontType.CorbertRegular);
            CopyTextProperties(dieText, coolText);
            coolText.transform.localPosition = new Vector3(2.94f, 0f, 0f);
            coolText.GenerateFadeMovementShow3(aparitionSpeed, 0.4f, aparitionEase2, Ease.OutCubic, pushDistance2, pushDistanceOut);

            TextObject wayText = this.CreateText("dramatic", FontType.CorbertRegular);
            CopyTextProperties(dieText, wayText);
            wayText.transform.localPosition = new Vector3(4.77f, 0f, 0f);
            wayText.GenerateFadeMovementShow3(aparitionSpeed, 0.4f, aparitionEase2, Ease.OutCubic, pushDistance2, pushDistanceOut);

            TextObject wayText2 = this.CreateText("slow-mo", FontType.CorbertRegular);
            CopyTextProperties(dieText, wayText2);
            wayText2.transform.localPosition = new Vector3(8.18f, 0f, 0f);
            wayText2.GenerateFadeMovementShow3(aparitionSpeed, 0.6f, aparitionEase2, Ease.OutCubic, pushDistance2, pushDistanceOut);

            TextObject wayText3 = this.CreateText("way", FontType.CorbertRegular);
            CopyTextProperties(dieText, wayText3);
            wayText3.transform.localPosition = new Vector3(11.67f, 0f, 0f);
            wayText3.GenerateFadeMovementShow3(aparitionSpeed, 0.2f, Ease.OutCubic, Ease.OutCubic, pushDistance, pushDistanceOut);

            // Word delays: 0, 0.6, 0.68, 1.02, 1.36, 1.70 and 2.10.
            float delay = 0;
            ActionParallelList al0 = new ActionParallelList();
            // Real time and locked, so the words keep their timing during the 0.12 time multiplier
            // that starts with them.
            al0.timeMode = TimeMode.Real;
            al0.timeOptionsCanBeOverriden = false;
            al0.Add(dieText.Show());
            delay += 0.6f;
            al0.AddWithDelay(inText.Show(), delay);
            delay += 0.08f;
            al0.AddWithDelay(aText.Show(), delay);
            delay += 0.34f;
            al0.AddWithDelay(coolText.Show(), delay);
            delay += 0.34f;
            al0.AddWithDelay(wayText.Show(), delay);
            delay += 0.34f;
            al0.AddWithDelay(wayText2.Show(), delay);
            delay += 0.4f;
            al0.AddWithDelay(wayText3.Show(), delay);

            hideDieCool = new ActionParallelList();
            hideDieCool.Add(dieText.Hide());
            hideDieCool.Add(inText.Hide());
            hideDieCool.Add(aText.Hide());
            hideDieCool.Add(coolText.Hide());
            hideDieCool.Add(wayText.Hide());
            hideDieCool.Add(wayText2.Hide());
            hideDieCool.Add(wayText3.Hide());

            // The scenario, players and enemies all move 20 to the left over 0.8 s. At 0.8 s the
            // scenario is then set to x -200.
            Vector3 positionOfOutScenario = Vector3.left * 20;
            float timeMoveOut = 0.8f;
            Ease quadOut = Ease.OutQuadCubic;

            ActionParallelList moveOutScenario = new ActionParallelList();
            moveOutScenario.name = "moveOutScenario";
            moveOutScenario.Add(new PositionInterpolationRelative(Game.Get().GetScenarioArea().transform, positionOfOutScenario, timeMoveOut, quadOut));
            moveOutScenario.Add(new PositionInterpolationRelative(PlayerManager.main.transform, positionOfOutScenario, timeMoveOut, quadOut));
            moveOutScenario.Add(new PositionInterpolationRelative(EnemyManager.main.transform, positionOfOutScenario, timeMoveOut, quadOut));
            moveOutScenario.AddWithDelay(new SetPositionAction(Game.Get().GetScenarioArea().transform, Vector3.left * 200, false), timeMoveOut);

            ScenarioArea scenario = Game.Get().GetScenarioArea();

            // replay things
            int replaysArrayLength = 5;
            ReplayScenario.ReplayInfo[] replaysArray = new ReplayScenario.ReplayInfo[replaysArrayLength];
            float[] waveReplays = new float[replaysArrayLength];

            replaysArray[0] = new ReplayScenario.ReplayInfo();
            replaysArray[0].levelPath = "waves/trailer/TrailerIINMainDie1";
            replaysArray[0].replayPath = "/TrailerIIN/Die2New";
            replaysArray[0].startTime = 5f;
            waveReplays[0] = 0;

            replaysArray[1] = new ReplayScenario.ReplayInfo();
            replaysArray[1].levelPath = "waves/trailer/TrailerIINMainDie1";
            replaysArray[1].replayPath = "/TrailerIIN/Die3New";
            replaysArray[1].startTime = 2.7f;
            waveReplays[1] = 0;

            replaysArray[2] = new ReplayScenario.ReplayInfo();
            replaysArray[2].levelPath = "waves/trailer/TrailerIINMainDie1";
            replaysArray[2].replayPath = "/TrailerIIN/Beat";
            replaysArray[2].startTime = 0.7f;
            waveReplays[2] = 2;

            replaysArray[3] = new ReplayScenario.ReplayInfo();
            replaysArray[3].levelPath = "waves/trailer/TrailerIINTwitch";
            replaysArray[3].replayPath = "/TrailerIIN/twitch5";
            replaysArray[3].startTime = 5f;
            waveReplays[3] = 3;

            replaysArray[4] = new ReplayScenario.ReplayInfo();
            replaysArray[4].levelPath = "waves/trailer/TrailerIINMainDie1";
            replaysArray[4].replayPath = "/TrailerIIN/Beat";
            replaysArray[4].startTime = 6.5f;
            waveReplays[4] = 100;

            // Cards mode, 2.2 s show time, 1 s in and 0.8 s out. Prewarm runs now, during
            // construction, not in the timeline.
            m_replaysCarrousel = ReplaysCarrousel.GenerateObject();
            m_replaysCarrousel.showMode = ReplaysCarrousel.ShowMode.Cards;
            m_replaysCarrousel.showTime = 2.2f;
            m_replaysCarrousel.easeStyleIn = Ease.InQuadCubic;
            m_replaysCarrousel.moveInTime = 1f;
            m_replaysCarrousel.easeStyleOut = Ease.OutQuadCubic;
            m_replaysCarrousel.moveOutTime = 0.8f;
            m_replaysCarrousel.timeBetweenReplaysFactor = 0.62f;
            m_replaysCarrousel.scaleTarget = 6.6f;
            m_replaysCarrousel.mandangaLoca = false;
            m_replaysCarrousel.Init(replaysArray, waveReplays);
            m_replaysCarrousel.transform.localScale = Vector3.one * 1f;
            m_replaysCarrousel.transform.localPosition = Vector3.up * 0.41f;
            m_replaysCarrousel.Prewarm().Execute();

            Color triangleColor = StyleManager.currentPalette.special;
            triangleColor = new Color(triangleColor.r, triangleColor.g, triangleColor.b, StyleManager.Get().GetBackgroundInfoAlpha());

            Triangle prefabTriangle = Resources.Load("triangle", typeof(Triangle)) as Triangle;
            Triangle triangle = GameObject.Instantiate(prefabTriangle);
            triangle.Init();
            triangle.transform.position = new Vector3(-0.5f, 0, 0.2f) + Vector3.up * 0.248f;
            triangle.transform.Rotate(Vector3.forward * 270f);
            triangle.GetComponent<Renderer>().material.color = triangleColor;
            triangle.topPos = 0;
            triangle.downPos = 0;
            triangle.overture = 0.9424779f;

            ActionParallelList closeTriangle = new ActionParallelList();
            closeTriangle.Add(new Triangle.SetEdgeAction(triangle, Vertical.Top, 0f));
            closeTriangle.Add(new Triangle.SetEdgeAction(triangle, Vertical.Down, 0f));

            ActionParallelList bumpAppearTriangle = new ActionParallelList();
            bumpAppearTriangle.Add(closeTriangle);
            bumpAppearTriangle.Add(triangle.MoveTop(1.2f, 0.3f, Ease.OutBack));

            bumpAppearTriangle.Add(new DelayedAction(triangle.MoveDown(1.2f, 0.2f, Ease.InCirc), 0.4f));

            Vector3 position = Vector3.forward * 1.58f;
            delay = 0;

            ActionList nextClick = new ActionList();
            nextClick.Add(new DelegateAction(new VoidDelegate(OnNextStep)));
            nextClick.Add(updateCountDownAction);

            // The new object is the handle shared by the multiply and finish actions for this slow
            // motion.
            GameObject multTarget = new GameObject();
            // Slow motion: time is multiplied by 0.12 and the stopwatch freezes on the current
            // value, then the multiplier ends after a 0.4 wait.
            ActionList slowMotion = new ActionList();
            slowMotion.Add(new MultiplyTimeAction(multTarget, 0.12f));
            slowMotion.Add(new DelegateAction(new VoidDelegate(StopStopWatch)));
            slowMotion.Add(new WaitAction(0.4f));
            slowMotion.Add(new FinishTimeMultiplierAction(multTarget));

            // Timeline: step, hide, words and slow motion at 0; carousel show at 0.18; scene move
            // at 0.38; stopwatch swap to B at 0.48.
            ActionParallelList dieInACoolWayStep = new ActionParallelList();
            dieInACoolWayStep.AddWithDelay(nextClick, delay);
            dieInACoolWayStep.AddWithDelay(hideSurviviveUntilThingsGetIntense, delay);
            dieInACoolWayStep.AddWithDelay(al0, delay);
            dieInACoolWayStep.AddWithDelay(slowMotion, delay);
            delay += 0.18f;
            // ExecuteAction fires the carousel show from inside this list.
            dieInACoolWayStep.AddWithDelay(new ExecuteAction(m_replaysCarrousel.Show()), delay);
            delay += 0.2f;
            dieInACoolWayStep.AddWithDelay(moveOutScenario, delay);
            delay += 0.1f;
            dieInACoolWayStep.AddWithDelay(m_swapStopWatchToB, delay);
            return dieInACoolWayStep;
        }

        /// <summary>
        /// Repeat segment: three "Repeat" texts in one spot replace each other. Each swap comes
        /// after a short slow motion that freezes the stopwatch, then the stopwatch swaps to the
        /// other text with a new seed time. It stores the hide list the beat-your-record segment
        /// plays.
        /// </summary>
        private Action GenerateRepeatAction()
        {
            Vector3 pushDistance = Vector3.left * 0.6f;
            Vector3 pushDistance2 = Vector3.down * 0.6f;
            float aparitionSpeed = 0.4f;
            Vector3 pushDistanceOut = Vector3.down * 0.6f;

            Vector3 captionOffset = new Vector3(0.58f, 0.52f, 0f);
            Transform repeatParent = new GameObject("Repeat x3").transform;
            repeatParent.parent = this.textParent;
            repeatParent.ResetLocal();
            repeatParent.transform.localPosition = new Vector3(-3.43f, -7.13f, -this.cameraFar + 11.68f);
            repeatParent.transform.localPosition += captionOffset;

            TextObject repeatText = this.CreateText("Repeat", FontType.CorbertRegular);
            repeatText.transform.parent = repeatParent;
            repeatText.transform.localPosition = new Vector3(0, 0f, 0f);
            repeatText.textMesh.anchor = TextAnchor.MiddleLeft;
            repeatText.textMesh.fontSize = 100;
            repeatText.transform.localScale = Vector3.one * 0.25f * 0.3f;
            repeatText.GenerateFadeMovementShow3(aparitionSpeed, 0.4f, Ease.OutQuad, Ease.OutQuad, pushDistance, pushDistanceOut);

            // The copies sit exactly on the first word's position and enter from below instead of
            // the left.
            TextObject repeatText2 = this.CreateText("Repeat", "Repeat2", FontType.CorbertRegular);
            CopyTextProperties(repeatText, repeatText2);
            repeatText2.transform.localPosition = repeatText.transform.localPosition;
            repeatText2.GenerateFadeMovementShow3(aparitionSpeed, 0.4f, Ease.OutQuad, Ease.OutQuad, pushDistance2, pushDistanceOut);

            TextObject repeatText3 = this.CreateText("Repeat", "Repeat3", FontType.CorbertRegular);
            CopyTextProperties(repeatText, repeatText3);
            repeatText3.transform.localPosition = repeatText.transform.localPosition;
            repeatText3.GenerateFadeMovementShow3(aparitionSpeed, 0.4f, Ease.OutQuad, Ease.OutQuad, pushDistance2, pushDistanceOut);

            hideRepeatText = new ActionParallelList();
            hideRepeatText.Add(repeatText.Hide());
            hideRepeatText.Add(repeatText2.Hide());
            hideRepeatText.Add(repeatText3.Hide());

            float time = 0;

            ActionList nextClick = new ActionList();
            nextClick.Add(new DelegateAction(new VoidDelegate(OnNextStep)));
            nextClick.Add(updateCountDownAction);

            // Slow motion at 0.18 for a 0.12 wait. The same instance is scheduled twice below.
            GameObject multTarget = new GameObject();
            ActionList slowMotion = new ActionList();
            slowMotion.Add(new MultiplyTimeAction(multTarget, 0.18f));
            slowMotion.Add(new DelegateAction(new VoidDelegate(StopStopWatch)));
            slowMotion.Add(new WaitAction(0.12f));
            slowMotion.Add(new FinishTimeMultiplierAction(multTarget));

            // Timeline: 0 step and first word; 2.08 slow motion; 2.30 swap to A; 2.52 second word;
            // 4.21 slow motion; 4.61 swap to B; 5.01 third word.
            ActionParallelList repeatList = new ActionParallelList();
            repeatList.AddWithDelay(nextClick, time);
            repeatList.AddWithDelay(hideDieCool, time);
            repeatList.AddWithDelay(repeatText.Show(), time);
            time += 2.08f;
            repeatList.AddWithDelay(slowMotion, time);
            time += 0.22f;
            // Second start overall, so the seed is 14.6 s. The swap to B at 4.61 is the third
            // start and seeds 48.1 s.
            repeatList.AddWithDelay(m_swapStopWatchToA, time);
            time += 0.22f;
            repeatList.AddWithDelay(repeatText.Hide(), time);
            repeatList.AddWithDelay(repeatText2.Show(), time);
            time += 1.69f;
            repeatList.AddWithDelay(slowMotion, time);
            time += 0.4f;
            repeatList.AddWithDelay(m_swapStopWatchToB, time);
            time += 0.4f;
            repeatList.AddWithDelay(repeatText2.Hide(), time);
            repeatList.AddWithDelay(repeatText3.Show(), time);

            return repeatList;
        }

        /// <summary>
        /// Beat-your-record segment: shows the caption in real time and slows time for 1.3 s. A
        /// slanted panel slides in with a GIF caption and player, then a leaderboard caption and an
        /// eight-row icon whose bottom row climbs to the top. The panel then leaves with a camera
        /// zoom, and the stopwatch swaps to A.
        /// </summary>
        private Action BeatYourRecord()
        {
            Vector3 pushDistance = Vector3.forward * 0.6f;
            float aparitionSpeed = 0.4f;
            Vector3 pushDistanceOut = Vector3.down * 0.6f;

            Vector3 captionOffset = new Vector3(0.58f, 0.52f, 0f);
            Transform beatParent = new GameObject("Beat your Record").transform;
            beatParent.parent = this.textParent;
            beatParent.ResetLocal();
            beatParent.transform.localPosition = new Vector3(-3.43f, -7.13f, -this.cameraFar + 11.68f);
            beatParent.transform.localPosition += captionOffset;

            TextObject beatText = this.CreateText("Beat", FontType.CorbertRegular);
            beatText.transform.parent = beatParent;
            beatText.transform.localPosition = new Vector3(0, 0f, 0f);
            beatText.textMesh.anchor = TextAnchor.MiddleLeft;
            beatText.textMesh.fontSize = 100;
            beatText.transform.localScale = Vector3.one * 0.25f * 0.3f;
            beatText.GenerateFadeMovementShow3(aparitionSpeed, 0.4f, Ease.OutQuad, Ease.OutQuad, pushDistance, pushDistanceOut);

            TextObject yourText = this.CreateText("your", FontType.CorbertRegular);
            CopyTextProperties(beatText, yourText);
            yourText.transform.localPosition = new Vector3(1.927f, 0, 0);
            yourText.GenerateFadeMovementShow3(aparitionSpeed, 0.4f, Ease.OutQuad, Ease.OutQuad, pushDistance, pushDistanceOut);

            TextObject recordText = this.CreateText("record", FontType.CorbertRegular);
            CopyTextProperties(beatText, recordText);
            recordText.transform.localPosition = new Vector3(3.775f, 0, 0);
            recordText.GenerateFadeMovementShow3(aparitionSpeed, 0.4f, Ease.OutQuad, Ease.OutQuad, pushDistance, pushDistanceOut);

            float time = 0;
            ActionParallelList showBeatYourRecord = new ActionParallelList();
            showBeatYourRecord.timeMode = TimeMode.Real;
            showBeatYourRecord.timeOptionsCanBeOverriden = false;
            showBeatYourRecord.Add(beatText.Show());
            time += 0.5f;
            showBeatYourRecord.AddWithDelay(yourText.Show(), time);
            time += 0.5f;
            showBeatYourRecord.AddWithDelay(recordText.Show(), time);

            hideBeatYourRecord = new ActionParallelList();
            hideBeatYourRecord.timeMode = TimeMode.Real;
            hideBeatYourRecord.timeOptionsCanBeOverriden = false;
            hideBeatYourRecord.Add(beatText.Hide());
            hideBeatYourRecord.Add(yourText.Hide());
            hideBeatYourRecord.Add(recordText.Hide());

            // Panel corners: the top edge runs from x -2 to 12 and the bottom from -1 to 12, 1.35
            // above and below centre, so the left side is slanted.
            QuadContour panelContour = new QuadContour();
            float panelHalfHeight = 1.35f;
            panelContour.quadVertices[0] = new Vector3(-2, panelHalfHeight, 0);
            panelContour.quadVertices[1] = new Vector3(12, panelHalfHeight, 0);
            panelContour.quadVertices[2] = new Vector3(-1, -panelHalfHeight, 0);
            panelContour.quadVertices[3] = new Vector3(12f, -panelHalfHeight, 0);
            float panelBackgroundBlend = 0.98f;
            // 98% of the way from the special color to the background, so the panel is barely
            // lighter than the background.
            Color panelColor = Color.Lerp(StyleManager.currentPalette.special, StyleManager.currentPalette.background, panelBackgroundBlend);
            Shape panel = Shape.GenerateGameObject();
            panel.SetOutContour(panelContour);
            panel.color = panelColor;
            panel.transform.localPosition = new Vector3(10, 0, -4);
            panel.transform.localScale = new Vector3(1, 1, 1);

            float timeMove = 0.4f;
            Ease moveEase = Ease.Explosion;
            float moveDist = -0.95f;
            float scaleMove = 2.8f;
            float zoomOutTime = 0.8f;
            float lineOffset = 0.55f;

            // Slides the panel from x 8.4 to -5 over 0.4 s.
            PositionInterpolation slidePanelIn = new PositionInterpolation(panel.transform, new Vector3(8.4f, 0, -4), new Vector3(-5, 0, -4), timeMove, moveEase);

            // The movie frame is parented to the panel and fades in. Its audio source is disabled
            // and its object stays inactive until the activate-and-show action runs.
            MovieTexture gifMovie = GamePrefabs.Get().gifMovie;
            MovieTextureFrame trailerGif = MovieTextureFrame.GenerateGameObject(gifMovie);
            trailerGif.transform.SetParentAndReset(panel.transform);
            trailerGif.transform.localPosition = new Vector3(6.43f, 0, -0.84f);
            trailerGif.transform.localScale = Vector3.one * 1.8f;
            trailerGif.material.shader = ShaderUtils.unlit;
            trailerGif.GenerateFadeMovementShow3(0.2f, 0.2f, Ease.Explosion, Ease.Explosion, Vector3.forward);
            trailerGif.color = new Color(1, 1, 1, 0);
            trailerGif.audioSource.enabled = false;
            trailerGif.gameObject.SetActive(false);

            // From here the captions move toward the camera axis and use a 0 first show value.
            pushDistance = Vector3.forward;
            aparitionSpeed = 0f;

            Transform gifParent = new GameObject("And get an awesome GIF").transform;
            gifParent.parent = panel.transform;
            gifParent.ResetLocal();
            gifParent.transform.localPosition = new Vector3(4.6f, 0.4111111f, -0.28f);
            gifParent.transform.localScale = new Vector3(0.54f, 0.54f, 0.54f);

            TextObject getText = this.CreateText("Get", FontType.CorbertMedium);
            getText.transform.parent = gifParent;
            getText.transform.localPosition = new Vector3(-1.119f, lineOffset, 0f);
            getText.textMesh.anchor = TextAnchor.MiddleRight;
            getText.textMesh.alignment = TextAlignment.Right;
            getText.textMesh.fontSize = 100;
            getText.transform.localScale = Vector3.one * 0.25f * 0.3f;
            getText.GenerateFadeMovementShow3(aparitionSpeed, 0.4f, Ease.OutQuad, Ease.OutQuad, pushDistance, pushDistanceOut);

            TextObject anText = this.CreateText("an", FontType.CorbertMedium);
            CopyTextProperties(getText, anText);
            anText.transform.localPosition = new Vector3(0, lineOffset, 0f);
            anText.GenerateFadeMovementShow3(aparitionSpeed, 0.4f, Ease.OutQuad, Ease.OutQuad, pushDistance, pushDistanceOut);

            TextObject awesomeText = this.CreateText("awesome", FontType.CorbertMedium);
            CopyTextProperties(getText, awesomeText);
            awesomeText.transform.localPosition = new Vector3(-1.45f, -lineOffset, 0f);
            awesomeText.GenerateFadeMovementShow3(aparitionSpeed, 0.4f, Ease.OutQuad, Ease.OutQuad, pushDistance, pushDistanceOut);

            TextObject gifText = this.CreateText("GIF", FontType.CorbertMedium);
            CopyTextProperties(getText, gifText);
            gifText.transform.localPosition = new Vector3(0, -lineOffset, 0f);
            gifText.GenerateFadeMovementShow3(aparitionSpeed, 0.4f, Ease.OutQuad, Ease.OutQuad, pushDistance, pushDistanceOut);

            time = 0;
            ActionParallelList showGetGif = new ActionParallelList();
            showGetGif.Add(getText.Show());
            time += 0.22f;
            showGetGif.AddWithDelay(anText.Show(), time);
            time += 0.22f;
            showGetGif.AddWithDelay(awesomeText.Show(), time);
            time += 0.22f;
            showGetGif.AddWithDelay(gifText.Show(), time);

            Transform leaderboardsParent = new GameObject("Climb in the leaderboards").transform;
            leaderboardsParent.parent = panel.transform;
            leaderboardsParent.ResetLocal();
            leaderboardsParent.transform.localPosition = new Vector3(5.07f, 0.28f, -2.77f);
            leaderboardsParent.transform.localScale = new Vector3(0.4f, 0.4f, 0.4f);

            // Starts the leaderboard sentence. A separate "And" is placed on top of it and is the
            // one that is shown.
            TextObject andStartText = this.CreateText("And", "And4", FontType.CorbertMedium);
            andStartText.transform.parent = leaderboardsParent;
            andStartText.transform.localPosition = new Vector3(-3.158f, lineOffset, 0f);
            andStartText.textMesh.anchor = TextAnchor.MiddleLeft;
            andStartText.textMesh.alignment = TextAlignment.Right;
            andStartText.textMesh.fontSize = 100;
            andStartText.transform.localScale = Vector3.one * 0.25f * 0.3f;
            andStartText.GenerateFadeMovementShow3(aparitionSpeed, 0.4f, Ease.OutQuad, Ease.OutQuad, pushDistance, pushDistanceOut);
            SetStartSentence(andStartText);

            TextObject andText = this.CreateText("And", FontType.CorbertMedium);
            CopyTextProperties(andStartText, andText);
            andText.transform.localPosition = andStartText.transform.localPosition;
            andText.GenerateFadeMovementShow3(aparitionSpeed, 0.4f, Ease.OutQuad, Ease.OutQuad, pushDistance, pushDistanceOut);

            TextObject beText = this.CreateText("be", FontType.CorbertMedium);
            CopyTextPropertiesAndSetPosition(andStartText, beText);
            beText.GenerateFadeMovementShow3(aparitionSpeed, 0.4f, Ease.OutQuad, Ease.OutQuad, pushDistance, pushDistanceOut);

            TextObject theText = this.CreateText("the", FontType.CorbertMedium);
            CopyTextPropertiesAndSetPosition(andStartText, theText);
            theText.GenerateFadeMovementShow3(aparitionSpeed, 0.4f, Ease.OutQuad, Ease.OutQuad, pushDistance, pushDistanceOut);

            TextObject firstText = this.CreateText("first", FontType.CorbertMedium);
            CopyTextProperties(andStartText, firstText);
            firstText.SetOpaqueColor(StyleManager.currentPalette.enemy);
            // "first" is set apart by the enemy color, its own position and a larger 0.12 scale.
            firstText.transform.localPosition = new Vector3(-3.06f, -0.59f, -0.71f);
            firstText.transform.localScale = Vector3.one * 0.12f;
            firstText.GenerateFadeMovementShow3(aparitionSpeed, 0.4f, Ease.OutQuad, Ease.OutQuad, pushDistance, pushDistanceOut);

            TextObject onText = this.CreateText("on", FontType.CorbertMedium);
            CopyTextProperties(andStartText, onText);
            onText.transform.localPosition = new Vector3(-0.034f, -0.203f, 0f);
            onText.GenerateFadeMovementShow3(aparitionSpeed, 0.4f, Ease.OutQuad, Ease.OutQuad, pushDistance, pushDistanceOut);

            TextObject theText2 = this.CreateText("the", FontType.CorbertMedium);
            CopyTextProperties(andStartText, theText2);
            theText2.transform.localPosition = theText.transform.localPosition;
            theText2.transform.localPosition = new Vector3(theText2.transform.localPosition.x, -0.987f, 0f);
            theText2.GenerateFadeMovementShow3(aparitionSpeed, 0.4f, Ease.OutQuad, Ease.OutQuad, pushDistance, pushDistanceOut);

            TextObject leaderboardsText = this.CreateText("leaderboards", FontType.CorbertMedium);
            CopyTextProperties(andStartText, leaderboardsText);
            leaderboardsText.transform.localPosition = new Vector3(-4.01f, -1.761f, 0f);
            leaderboardsText.GenerateFadeMovementShow3(aparitionSpeed, 0.4f, Ease.OutQuad, Ease.OutQuad, pushDistance, pushDistanceOut);

            Transform leaderboardIcon = new GameObject("Leaderboard Icon").transform;
            leaderboardIcon.SetParentAndReset(panel.transform);
            leaderboardIcon.transform.localPosition = new Vector3(6.75f, 0.66f, -1.141f);

            // Eight rows, 0.2 apart, going down from the icon origin. Each fades in 0.08 s after
            // the previous one, starting 0.56 s into the row list.
            ActionParallelList climbRows = new ActionParallelList();
            ActionParallelList showRows = new ActionParallelList();
            Vector3 rowSpacing = Vector3.down * 0.2f;
            Vector3 rowPosition = Vector3.zero;
            float climbDelayStep = 0.08f;
            float rowShowStep = 0.08f;
            float rowShowDelay = rowShowStep * 7;
            for (int i = 0; i < 8; i++)
            {
                RoundedQuad row = RoundedQuad.GenerateGameObject();
                row.outWidth = 1.13f;
                row.outHeight = 0.040799998f;
                row.inWidth = 0;
                row.inHeight = 0;
                row.outCornerRadius = 0.01f;
                row.inCornerRadius = 0;
                row.Init();
                row.GetComponent<Renderer>().material.shader = ShaderUtils.transparentDiffuse;
                row.color = StyleManager.currentPalette.special;
                row.color = new Color(row.color.r, row.color.g, row.color.b, 0);
                row.transform.SetParentAndReset(leaderboardIcon.transform);
                row.transform.localPosition = rowPosition;
                row.GenerateFadeMovementShow3(0.24f, 0.4f, Ease.OutQuad, Ease.OutSin, Vector3.left * 0.3f);
                showRows.AddWithDelay(row.Show(), rowShowDelay);

                // Rows 0 to 6 each move down one slot. Their delays start from the 0.66 left in
                // time and drop by 0.08 per row: 0.66, 0.58 and so on to 0.18.
                if (i < 7)
                {
                    climbRows.AddWithDelay(new PositionInterpolationRelative(row.transform, rowSpacing, 0.4f, Ease.OutQuad), time);
                    time -= climbDelayStep;
                }

                // The bottom row, at y -1.4, climbs 1.4 to y 0 over 0.6 s, takes the attack color
                // and jumps 2.2 along back and then forward. It ends in first place above the
                // others.
                if (i == 7)
                {
                    float climbTime = 0.6f;
                    float jumpDistance = 2.2f;
                    ActionList jump = new ActionList();
                    jump.Add(new PositionInterpolationRelative(row.transform, Vector3.back * jumpDistance, climbTime * 0.7f, Ease.OutQuad));
                    jump.Add(new PositionInterpolationRelative(row.transform, Vector3.forward * jumpDistance, climbTime * 0.7f, Ease.InCubic));
                    climbRows.Add(new PositionInterpolationRelative(row.transform, -rowSpacing * 7, climbTime, Ease.OutQuad));
                    climbRows.Add(new LemonObject.ColorObjectInterpolation(row, StyleManager.currentPalette.attack, 0.2f, Ease.Explosion));
                    climbRows.Add(jump);
                }

                rowPosition += rowSpacing;
                rowShowDelay += rowShowStep;
            }

            // Caption word delays grow by 0.22: from 0 to 1.32.
            time = 0;
            ActionParallelList showClimb = new ActionParallelList();
            showClimb.AddWithDelay(andText.Show(), time);
            time += 0.22f;
            showClimb.AddWithDelay(beText.Show(), time);
            time += 0.22f;
            showClimb.AddWithDelay(theText.Show(), time);
            time += 0.22f;
            showClimb.AddWithDelay(firstText.Show(), time);
            time += 0.22f;
            showClimb.AddWithDelay(onText.Show(), time);
            time += 0.22f;
            showClimb.AddWithDelay(theText2.Show(), time);
            time += 0.22f;
            showClimb.AddWithDelay(leaderboardsText.Show(), time);

            // Panel timeline: 0 slide in and camera to z -13.85 over 2.8 s; 0.4 GIF caption; 1.6
            // GIF show and play; 3.6 both slide 9 left; 3.8 climb caption; 4.2 rows; 5.6 climb.
            time = 0;
            ActionParallelList panelIn = new ActionParallelList();
            panelIn.Add(slidePanelIn);
            // The camera distance is cameraFar + moveDist = 14.8 - 0.95. The 2.8 value is passed
            // as the duration.
            panelIn.Add(new CameraPositionInterpolation(Vector3.back * (cameraFar + moveDist), scaleMove, Ease.Explosion));
            time += 0.4f;
            panelIn.AddWithDelay(showGetGif, time);
            time += 1.2f;
            panelIn.AddWithDelay(new ActivateAndShowAction(trailerGif), time);
            panelIn.AddWithDelay(trailerGif.GetPlayAction(), time);
            time += 2f;
            panelIn.AddWithDelay(new PositionInterpolationRelative(gifParent, Vector3.left * 9, 0.4f, Ease.OutQuad), time);
            panelIn.AddWithDelay(new PositionInterpolationRelative(trailerGif.transform, Vector3.left * 9, 0.4f, Ease.OutQuad), time);
            time += 0.2f;
            panelIn.AddWithDelay(showClimb, time);
            time += 0.4f;
            panelIn.AddWithDelay(showRows, time);
            time += 1.4f;
            panelIn.AddWithDelay(climbRows, time);

            ActionParallelList panelOut = new ActionParallelList();
            panelOut.Add(new PositionInterpolationRelative(panel.transform, new Vector3(-13.5f, 0, 0), timeMove, moveEase));
            // The camera goes to z -(14.8 + 0.95) = -15.75, farther than before the panel came in.
            panelOut.Add(new CameraPositionInterpolation(Vector3.back * (cameraFar - moveDist), zoomOutTime, Ease.OutQuad));

            // In, wait 0.9, then out. It runs in locked real time, so the 0.14 slow motion does
            // not stretch the panel.
            ActionList panelSequence = new ActionList();
            panelSequence.timeMode = TimeMode.Real;
            panelSequence.timeOptionsCanBeOverriden = false;
            panelSequence.Add(panelIn);
            panelSequence.Add(new WaitAction(0.9f));
            panelSequence.Add(panelOut);

            time = 0;

            ActionList nextClick = new ActionList();
            nextClick.Add(new DelegateAction(new VoidDelegate(OnNextStep)));
            nextClick.Add(updateCountDownAction);

            GameObject multTarget = new GameObject();
            ActionList slowMotion = new ActionList();
            slowMotion.Add(new MultiplyTimeAction(multTarget, 0.14f));
            slowMotion.Add(new WaitAction(1.3f));
            slowMotion.Add(new FinishTimeMultiplierAction(multTarget));

            // Timeline: 0 step and hide repeat; 0.2 slow motion and caption; 0.5 panel; 1.6 swap
            // to A, the fourth start, which seeds 18.3 s.
            ActionParallelList beatList = new ActionParallelList();
            beatList.AddWithDelay(nextClick, time);
            beatList.AddWithDelay(hideRepeatText, time);
            time += 0.2f;
            beatList.AddWithDelay(slowMotion, time);
            beatList.AddWithDelay(showBeatYourRecord, time);
            time += 0.3f;
            beatList.AddWithDelay(panelSequence, time);
            time += 1.1f;
            beatList.AddWithDelay(m_swapStopWatchToA, time);
            return beatList;
        }

        void RemoveOtherPlayersHack()
        {
        }

        /// <summary>
        /// Called first in the join animation. Activates players 1 to 3 and sets them to icon mode
        /// before they rise.
        /// </summary>
        void ActivateOtherPlayersHack()
        {
            Game.playerManager.ActivatePlayer(1);
            Game.playerManager.ActivatePlayer(2);
            Game.playerManager.ActivatePlayer(3);
            Game.playerManager.allPlayers[1].SetMode(PlayerStats.Mode.Icon);
            Game.playerManager.allPlayers[2].SetMode(PlayerStats.Mode.Icon);
            Game.playerManager.allPlayers[3].SetMode(PlayerStats.Mode.Icon);
        }

        void HackStuffFinal()
        {
            SoundEffectPlayer.main.volume = 0;
        }

        /// <summary>
        /// Puts the title into label mode and places the label; the later assignment is the one
        /// that remains. It also sets the music manager's user volume to 0.
        /// </summary>
        void HackStuffTitle()
        {
            this.title.SetMode(FlatHeroesTitle.Mode.TextLabel);
            this.title.textLabel.transform.position = new Vector3(1.327003f, -2.71f, -0.1147036f);
            this.title.textLabel.transform.position = new Vector3(1.034f, -0.08f, -0.1147036f);

            MusicManager.Get().userVolume = 0;
        }

        /// <summary>
        /// Scheduled 2 s into the intro. It hides the fast-forward icon, HUD and walls, sets the
        /// camera to z -9.55 through the manager and directly, and lays the players out frozen as
        /// icons.
        /// </summary>
        void HackStuff()
        {
            if (coopClearScreen != null)
            {
                coopClearScreen.farPlayersLogoFromCamera = 7f;
            }

            FastForwardIconManager.Get().gameObject.SetActive(false);
            CameraManager.Get().SetCameraPosition(Vector3.back * 9.55f);
            Camera.main.transform.position = new Vector3(Camera.main.transform.position.x, Camera.main.transform.position.y, -9.55f);

            MusicManager.Get().userVolume = 0;
            Game.gameHUD.enabled = false;

            ScenarioArea se = Game.Get().GetScenarioArea();
            se.GetWall(0).ActivateRenderer(false);
            se.GetWall(1).ActivateRenderer(false);
            se.GetWall(2).ActivateRenderer(false);
            se.GetWall(3).ActivateRenderer(false);

            float spaceBetween = 0.6f;

            // A 0.6-spaced row centred on 0: x -0.9, -0.3, 0.3 and 0.9, at y -2.853 once the
            // 2-unit drop is added.
            float ppospx = spaceBetween * -1.5f;
            float ppospy = -0.853f;
            float ppospz = 0f;

            for (int i = 0; i < PlayerManager.numPlayers; i++)
            {
                PlayerManager.main.allPlayers[i].transform.position = new Vector3(ppospx, ppospy, ppospz) + Vector3.down * 2;
                PlayerManager.main.allPlayers[i].transform.rotation = Quaternion.identity;
                PlayerManager.main.allPlayers[i].Freeze();
                PlayerManager.main.allPlayers[i].SetMode(PlayerStats.Mode.Icon);
                ppospx += spaceBetween;
            }
        }

        /// <summary>
        /// Sets the scenario, players and enemies to an absolute 0.34 above the origin, which
        /// undoes any earlier relative moves. It runs together with the first replay start.
        /// </summary>
        void HackStuff2()
        {
            Vector3 sceneOffset = Vector3.up * 0.34f;
            Game.Get().GetScenarioArea().transform.position = sceneOffset;
            PlayerManager.main.transform.position = sceneOffset;
            EnemyManager.main.transform.position = sceneOffset;
        }

        /// <summary>
        /// Pushes the death chunks of player 2 in the first carousel's second replay away from one
        /// live player: 0, then 1, then 3 on later calls.
        /// </summary>
        void HackChunksReact()
        {
            int[] usedPlayers = { 0, 1, 3 };
            int indexxClass = usedPlayers[playerIndex++];

            GameObject[] chunks = m_replaysCarrousel.secondReplay.playerManager.allPlayers[2].c_dieAndRespawn.chunks;
            Vector3 reactPos = PlayerManager.main.allPlayers[indexxClass].transform.position;
            for (int i = 0; i < chunks.Length; i++)
            {
                Rigidbody chunkBody = chunks[i].GetComponent<Rigidbody>();
                Vector3 awayFromPlayer = chunkBody.transform.position - reactPos;
                // The push grows with distance. A chunk 1 unit to the right of the player gains
                // 0.4 units of velocity to the right.
                chunkBody.velocity += awayFromPlayer * 0.4f;
            }
        }

        /// <summary>
        /// Called inside slow-motion lists so the displayed time stays frozen until the next swap
        /// starts it again.
        /// </summary>
        void StopStopWatch()
        {
            m_runningStopwatch = false;
        }

        /// <summary>
        /// Picks the seed for the next run from the number of earlier starts. Start 0 gives 0 s,
        /// starts 1 to 4 give the four listed times, and any later start gives 0.
        /// </summary>
        void UpdateStopwatchTime()
        {
            float value = 0;

            if (m_numStopwatchRestarts == 1)
            {
                value = 26.4f;
            }
            else if (m_numStopwatchRestarts == 2)
            {
                value = 14.6f;
            }
            else if (m_numStopwatchRestarts == 3)
            {
                value = 48.1f;
            }
            else if (m_numStopwatchRestarts == 4)
            {
                value = 18.3f;
            }

            // Both fields get the same seed. Step only advances A's value but writes into either
            // text, so the seed shown is the same whichever text is selected.
            m_stopwatchTimeA = value;
            m_stopwatchTimeB = value;
            m_numStopwatchRestarts++;
        }

        /// <summary>
        /// Seeds the time, restarts the stopwatch and makes Step write into timer A.
        /// </summary>
        void OnStopWatchAStarts()
        {
            UpdateStopwatchTime();
            m_runningStopwatch = true;
            m_selectedTimeText = m_timerTextA;
        }

        void OnStopWatchBStarts()
        {
            UpdateStopwatchTime();
            m_runningStopwatch = true;
            m_selectedTimeText = m_timerTextB;
        }

        /// <summary>
        /// While running, adds Unity's scaled frame time to the seconds, formats them and writes
        /// them to the selected text. It then lets the base list advance its actions.
        /// </summary>
        protected override ActionStatus Step()
        {
            if (m_runningStopwatch)
            {
                m_stopwatchTimeA += Time.deltaTime;
                StringUtils.SecondsToStopwatchResult(m_stopwatchTimeA, out m_stopwatchText);
                m_selectedTimeText.text = m_stopwatchText;
            }

            return base.Step();
        }

        void HackGif()
        {
            m_replaysCarrousel.transform.localPosition = Vector3.zero;
        }

        /// <summary>
        /// Run from the title exit so the winner square hides with the rest of the title.
        /// </summary>
        void HackStuff3()
        {
            title.winnerSquare.Hide().Execute();
        }

        /// <summary>
        /// Applies the current step number as the circle stage. Steps 4 and 5 change the direction
        /// numbers appear from, and other steps keep the last direction set. It then rebuilds the
        /// wrapper's inner update for the next run.
        /// </summary>
        void OnNextStep()
        {
            this.stepsCircle.currentStage = this.currentStep;

            switch (currentStep)
            {
                case 4:
                    this.stepsCircle.appearDirection = Vector3.down;
                    break;
                case 5:
                    this.stepsCircle.appearDirection = Vector3.up;
                    break;
            }

            this.currentStep++;
            this.updateCountDownAction.action = this.stepsCircle.UpdateCountDown();
        }

        /// <summary>
        /// Bring-friends segment: hides the Twitch caption and shows "Bring your friends and help
        /// each other". Players 1 to 3 join, rise and fly into the first carousel's replay 4, where
        /// their replay counterparts replace them. Its footnote, slow-motion and step lists are
        /// built but not added to the step.
        /// </summary>
        Action GenerateBringFriendsAction()
        {
            Vector3 pushDistance = Vector3.left * 0.6f;
            float aparitionSpeed = 0.4f;
            Vector3 pushDistance2 = Vector3.down * 0.6f;
            Vector3 captionOffset = new Vector3(0.58f - 1 + 1, 0.52f, 0f);
            Transform untilThingsGetIntense = new GameObject("Also...").transform;
            untilThingsGetIntense.parent = this.textParent;
            untilThingsGetIntense.ResetLocal();
            untilThingsGetIntense.transform.localPosition = new Vector3(-3.43f, -7.13f, -this.cameraFar + 11.68f);
            untilThingsGetIntense.transform.localPosition += captionOffset;

            TextObject appText = this.CreateText("Bring", FontType.CorbertRegular);
            appText.transform.parent = untilThingsGetIntense;
            appText.transform.localPosition = new Vector3(0, 0f, 0f);
            appText.textMesh.fontSize = 100;
            appText.transform.localScale = Vector3.one * 0.25f * 0.3f;
            appText.GenerateFadeMovementShow3(aparitionSpeed, 0.4f, Ease.OutCubic, Ease.OutCubic, pushDistance, pushDistance2);
            SetStartSentence(appText);

            TextObject inText = this.CreateText("your", "your2", FontType.CorbertRegular);
            this.CopyTextPropertiesAndSetPosition(appText, inText);
            inText.GenerateFadeMovementShow3(aparitionSpeed, 0.4f, Ease.OutCubic, Ease.OutCubic, pushDistance, pushDistance2);

            TextObject theText = this.CreateText("friends", "friends2", FontType.CorbertRegular);
            this.CopyTextPropertiesAndSetPosition(appText, theText);
            theText.GenerateFadeMovementShow3(aparitionSpeed, 0.4f, Ease.OutCubic, Ease.OutCubic, pushDistance, pushDistance2);

            TextObject getText = this.CreateText("and", "and2", FontType.CorbertRegular);
            this.CopyTextPropertiesAndSetPosition(appText, getText);
            getText.GenerateFadeMovementShow3(aparitionSpeed, 0.4f, Ease.OutCubic, Ease.OutCubic, pushDistance, pushDistance2);

            TextObject hardText = this.CreateText("help", FontType.CorbertRegular);
            this.CopyTextPropertiesAndSetPosition(appText, hardText);
            hardText.GenerateFadeMovementShow3(aparitionSpeed, 0.4f, Ease.OutCubic, Ease.OutCubic, pushDistance, pushDistance2);

            TextObject hardtText = this.CreateText("each", FontType.CorbertRegular);
            this.CopyTextPropertiesAndSetPosition(appText, hardtText);
            hardtText.GenerateFadeMovementShow3(aparitionSpeed, 0.4f, Ease.OutCubic, Ease.OutCubic, pushDistance, pushDistance2);

            TextObject hardssText = this.CreateText("other", FontType.CorbertRegular);
            this.CopyTextPropertiesAndSetPosition(appText, hardssText);
            hardssText.GenerateFadeMovementShow3(aparitionSpeed, 0.4f, Ease.OutCubic, Ease.OutCubic, pushDistance, pushDistance2);

            TextObject footnoteText = this.CreateText("*Over 100 beautifully challenging handcrafted levels + epic bosses", FontType.CorbertRegular);
            footnoteText.transform.parent = untilThingsGetIntense;
            footnoteText.transform.localPosition = new Vector3(0.58f, -0.88f, 0);
            footnoteText.textMesh.anchor = TextAnchor.MiddleLeft;
            footnoteText.textMesh.fontSize = 100;
            footnoteText.transform.localScale = Vector3.one * 0.032f;
            footnoteText.GenerateFadeMovementShow3(aparitionSpeed, 0.4f, Ease.OutCubic, Ease.OutCubic, Vector3.up * 0.1f);

            PositionInterpolation moveInTextRight = new PositionInterpolation(inText.transform, new Vector3(8.8f, 0, 0), 0.2f, Ease.OutQuad);
            moveInTextRight.useCurrentValueAsStart = true;

            ActionParallelList addAsterisk = new ActionParallelList();
            addAsterisk.Add(moveInTextRight);
            addAsterisk.AddWithDelay(new TextMeshSetText(appText.textMesh, "Survive as many levels*"), 0.15f);

            ActionList showFootnote = new ActionList();
            showFootnote.Add(addAsterisk);
            showFootnote.Add(new WaitAction(0.1f));
            showFootnote.Add(footnoteText.Show());

            PositionInterpolation moveInTextBack = new PositionInterpolation(inText.transform, new Vector3(8.55f, 0, 0), 0.2f, Ease.OutQuad);
            moveInTextBack.useCurrentValueAsStart = true;

            ActionParallelList removeAsterisk = new ActionParallelList();
            removeAsterisk.Add(new TextMeshSetText(appText.textMesh, "Survive as many levels"));
            removeAsterisk.Add(moveInTextBack);

            ActionList hideFootnote = new ActionList();
            hideFootnote.Add(removeAsterisk);
            hideFootnote.Add(footnoteText.Hide());

            // Player list of replay 4 in the first carousel. It is indexed by player ids 1 to 3,
            // so it needs at least four entries.
            PlayerStats[] replayPlayers = m_replaysCarrousel.GetReplayScenario(4).replayGameSet.playerManager.GetAllPlayers();
            // Fly targets are the replay offset plus per-player spots: (18.81, -0.11, 1.58),
            // (17.81, -0.11, 1.58) and (16.81, 0.16, 1.58).
            Vector3 replayOffset = new Vector3(20f, -0.34f, 0f);
            Vector3[] targetPositions = new Vector3[]
            {
                replayOffset + new Vector3(-1.19f, 0.23f, 1.58f),
                replayOffset + new Vector3(-2.19f, 0.23f, 1.58f),
                replayOffset + new Vector3(-3.19f, 0.5f, 1.58f)
            };
            // Join spots start at x 19.5 and step 0.5 right per player. Each player also starts
            // 0.1 s after the previous one.
            Vector3 joinStart = new Vector3(19.5f, -1.63f, -7.04f);
            Vector3 joinPosition = joinStart;
            Vector3 joinSpacing = Vector3.right * 0.5f;

            m_playersJoinIn = new ActionParallelList();
            m_playersJoinIn.Add(new DelegateAction(new VoidDelegate(ActivateOtherPlayersHack)));

            int[] joiningPlayers = new int[] { 1, 2, 3 };
            float joinDelay = 0;
            float joinDelayStep = 0.1f;
            for (int i = 0; i < 3; i++)
            {
                int playerId = joiningPlayers[i];
                Transform playerTransform = PlayerManager.main.allPlayers[playerId].transform;

                // Rises 2.2 into its join spot in local coordinates over 0.4 s.
                PositionInterpolation rise = new PositionInterpolation(playerTransform, joinPosition + Vector3.down * 2.2f, joinPosition, 0.4f, Ease.OutBackLight);
                rise.useLocalValues = true;

                float flyTime = 1.2f;
                // Flies from wherever the rise left it to its target over 1.2 s, speeding up.
                PositionInterpolation fly = new PositionInterpolation(playerTransform, targetPositions[i], flyTime, Ease.InQuad);
                fly.useCurrentValueAsStart = true;

                ActionParallelList flyList = new ActionParallelList();
                flyList.Add(fly);

                PlayerStats replayPlayer = replayPlayers[playerId];
                // The replay player is activated and its speed lines enabled; the lines turn on
                // 0.2 s later.
                ActionParallelList showReplayPlayer = new ActionParallelList();
                showReplayPlayer.Add(new ActivateScript(replayPlayer.c_speedLines, true));
                showReplayPlayer.Add(new ActivateGameObject(replayPlayer.gameObject, true));
                showReplayPlayer.AddWithDelay(replayPlayer.c_speedLines.TurnOn(), 0.2f);

                ActionParallelList swapPlayers = new ActionParallelList();
                swapPlayers.Add(showReplayPlayer);
                // The live player is turned off at the moment its replay counterpart appears, so
                // only one of the two is visible.
                swapPlayers.Add(new ActivateGameObject(PlayerManager.main.allPlayers[playerId].gameObject, false));

                // Rise, a 0.8 pause, fly, then swap, one after another.
                ActionList joinSequence = new ActionList();
                joinSequence.Add(rise);
                joinSequence.Add(new WaitAction(0.8f));
                joinSequence.Add(flyList);
                joinSequence.Add(swapPlayers);

                ActionParallelList joinWithShake = new ActionParallelList();
                joinWithShake.Add(joinSequence);
                // The shake is timed from the start of the join, at 1.152 s: 0.96 of the fly time.
                joinWithShake.AddWithDelay(new ShakeCameraAction(0.2f, 15, 0.05f), flyTime * 0.96f);

                m_playersJoinIn.AddWithDelay(joinWithShake, joinDelay);
                joinDelay += joinDelayStep;
                joinPosition += joinSpacing;
            }

            float time = 0;

            // Word delays: 0, 0.08, 0.16, then 1.56, 1.64, 1.72 and 1.80.
            ActionParallelList al0 = new ActionParallelList();
            al0.Add(appText.Show());
            time += 0.08f;
            al0.AddWithDelay(inText.Show(), time);
            time += 0.08f;
            al0.AddWithDelay(theText.Show(), time);
            time += 1.4f;
            al0.AddWithDelay(getText.Show(), time);
            time += 0.08f;
            al0.AddWithDelay(hardText.Show(), time);
            time += 0.08f;
            al0.AddWithDelay(hardtText.Show(), time);
            time += 0.08f;
            al0.AddWithDelay(hardssText.Show(), time);

            time = 0;

            hideBringYourFriends = new ActionParallelList();
            hideBringYourFriends.timeMode = TimeMode.Real;
            hideBringYourFriends.timeOptionsCanBeOverriden = false;
            hideBringYourFriends.Add(appText.Hide());
            hideBringYourFriends.Add(inText.Hide());
            hideBringYourFriends.Add(theText.Hide());
            hideBringYourFriends.Add(getText.Hide());
            hideBringYourFriends.Add(hardText.Hide());
            hideBringYourFriends.Add(hardtText.Hide());
            hideBringYourFriends.Add(hardssText.Hide());

            time = 0;

            ActionList nextClick = new ActionList();
            nextClick.Add(new DelegateAction(new VoidDelegate(OnNextStep)));
            nextClick.Add(updateCountDownAction);

            GameObject multTarget = new GameObject();
            ActionList slowMotion = new ActionList();
            slowMotion.Add(new MultiplyTimeAction(multTarget, 0.2f));
            slowMotion.Add(new WaitAction(0.04f));
            slowMotion.Add(new FinishTimeMultiplierAction(multTarget));

            // Hide at 0; words and the join animation both at 0.4.
            ActionParallelList bringFriendsStep = new ActionParallelList();
            bringFriendsStep.AddWithDelay(hideTwitchIntegration, time);
            time += 0.4f;
            bringFriendsStep.AddWithDelay(al0, time);
            bringFriendsStep.AddWithDelay(m_playersJoinIn, time);

            return bringFriendsStep;
        }

        /// <summary>
        /// Unlock segment: advances the circle and hides the bring-friends caption, then shows
        /// "Unlock all the maps". A second carousel of five stacked replays scrolls in while the
        /// first carousel scrolls away and the scene moves off again. It stores the final replay
        /// and the hide list the last segment uses.
        /// </summary>
        Action GenerateUnlockAllMaps()
        {
            Vector3 pushDistance = Vector3.left * 0.4f;
            Vector3 pushDistance2 = Vector3.up * 0.6f;
            float aparitionSpeed = 0.4f;
            Vector3 pushDistanceOut = Vector3.down * 0.6f;
            Ease aparitionEase2 = Ease.OutBackLight;

            Vector3 captionOffset = new Vector3(0.58f - 1 + 1, 0.52f, 0f);
            Transform dieInACoolWay = new GameObject("UnlockAllTheMaps").transform;
            dieInACoolWay.parent = this.textParent;
            dieInACoolWay.ResetLocal();
            dieInACoolWay.transform.localPosition = new Vector3(-3.43f, -7.13f, -this.cameraFar + 11.68f);
            dieInACoolWay.transform.localPosition += captionOffset;

            // Caption words use CopyTextPropertiesAndSetPosition from this first word.
            TextObject dieText = this.CreateText("Unlock", FontType.CorbertRegular);
            dieText.transform.parent = dieInACoolWay;
            dieText.transform.localPosition = new Vector3(0, 0f, 0f);
            dieText.textMesh.fontSize = 100;
            dieText.transform.localScale = Vector3.one * 0.25f * 0.3f;
            dieText.GenerateFadeMovementShow3(aparitionSpeed, 0.4f, Ease.OutCubic, Ease.OutCubic, pushDistance, pushDistanceOut);
            SetStartSentence(dieText);

            TextObject inText = this.CreateText("all", "all2", FontType.CorbertRegular);
            CopyTextPropertiesAndSetPosition(dieText, inText);
            inText.GenerateFadeMovementShow3(aparitionSpeed, 0.4f, Ease.OutCubic, Ease.OutCubic, pushDistance, pushDistanceOut);

            TextObject aText = this.CreateText("the", "the2", FontType.CorbertRegular);
            CopyTextPropertiesAndSetPosition(dieText, aText);
            aText.GenerateFadeMovementShow3(aparitionSpeed, 0.4f, Ease.OutCubic, Ease.OutCubic, pushDistance, pushDistanceOut);

            TextObject coolText = this.CreateText("maps", FontType.CorbertRegular);
            CopyTextPropertiesAndSetPosition(dieText, coolText);
            coolText.GenerateFadeMovementShow3(aparitionSpeed, 0.4f, Ease.OutCubic, Ease.OutCubic, pushDistance, pushDistanceOut);

            TextObject wayText = this.CreateText("*They could get really intense...", FontType.CorbertRegular);
            wayText.transform.parent = dieInACoolWay;
            wayText.transform.localPosition = new Vector3(0.58f, -0.88f, 0);
            wayText.textMesh.anchor = TextAnchor.MiddleLeft;
            wayText.textMesh.fontSize = 100;
            wayText.transform.localScale = Vector3.one * 0.032f;
            wayText.GenerateFadeMovementShow3(aparitionSpeed, 0.4f, Ease.OutCubic, Ease.OutCubic, Vector3.up * 0.1f);

            PositionInterpolation moveInTextRight = new PositionInterpolation(inText.transform, new Vector3(8.8f, 0, 0), 0.2f, Ease.OutQuad);
            moveInTextRight.useCurrentValueAsStart = true;

            ActionParallelList addAsterisk = new ActionParallelList();
            addAsterisk.Add(moveInTextRight);
            addAsterisk.AddWithDelay(new TextMeshSetText(dieText.textMesh, "*"), 0.15f);

            ActionList showFootnote = new ActionList();
            showFootnote.Add(addAsterisk);
            showFootnote.Add(new WaitAction(0.1f));
            showFootnote.Add(wayText.Show());

            PositionInterpolation moveInTextBack = new PositionInterpolation(inText.transform, new Vector3(8.55f, 0, 0), 0.2f, Ease.OutQuad);
            moveInTextBack.useCurrentValueAsStart = true;

            ActionParallelList removeAsterisk = new ActionParallelList();
            removeAsterisk.Add(new TextMeshSetText(dieText.textMesh, "Survive as many levels"));
            removeAsterisk.Add(moveInTextBack);

            ActionList hideFootnote = new ActionList();
            hideFootnote.Add(removeAsterisk);
            hideFootnote.Add(wayText.Hide());

            float time = 0;
            ActionParallelList al0 = new ActionParallelList();
            al0.Add(dieText.Show());
            time += 0.08f;
            al0.AddWithDelay(inText.Show(), time);
            time += 0.08f;
            al0.AddWithDelay(aText.Show(), time);
            time += 0.4f;
            al0.AddWithDelay(coolText.Show(), time);

            hideUnlockAllTheMaps = new ActionParallelList();
            hideUnlockAllTheMaps.timeMode = TimeMode.Real;
            hideUnlockAllTheMaps.timeOptionsCanBeOverriden = false;
            hideUnlockAllTheMaps.Add(dieText.Hide());
            hideUnlockAllTheMaps.Add(inText.Hide());
            hideUnlockAllTheMaps.Add(aText.Hide());
            hideUnlockAllTheMaps.Add(coolText.Hide());

            // Second move of the scene: 20 more to the left over 0.8 s, then the scenario is set
            // to x -200.
            Vector3 positionOfOutScenario = Vector3.left * 20;
            float timeMoveOut = 0.8f;
            Ease quadOut = Ease.OutQuadCubic;

            ActionParallelList moveOutScenario = new ActionParallelList();
            moveOutScenario.name = "moveOutScenario";
            moveOutScenario.Add(new PositionInterpolationRelative(Game.Get().GetScenarioArea().transform, positionOfOutScenario, timeMoveOut, quadOut));
            moveOutScenario.Add(new PositionInterpolationRelative(PlayerManager.main.transform, positionOfOutScenario, timeMoveOut, quadOut));
            moveOutScenario.Add(new PositionInterpolationRelative(EnemyManager.main.transform, positionOfOutScenario, timeMoveOut, quadOut));
            moveOutScenario.AddWithDelay(new SetPositionAction(Game.Get().GetScenarioArea().transform, Vector3.left * 200, false), timeMoveOut);

            time = 0;
            ScenarioArea scenario = Game.Get().GetScenarioArea();

            // replay things
            int replaysArrayLength = 5;
            ReplayScenario.ReplayInfo[] replaysArray = new ReplayScenario.ReplayInfo[replaysArrayLength];
            float[] waveReplays = new float[replaysArrayLength];

            replaysArray[0] = new ReplayScenario.ReplayInfo();
            replaysArray[0].levelPath = "waves/trailer/TrailerIINMainDie1";
            replaysArray[0].replayPath = "/TrailerIIN/Die3Light";
            replaysArray[0].startTime = 9.3f;
            waveReplays[0] = 0;

            replaysArray[1] = new ReplayScenario.ReplayInfo();
            replaysArray[1].levelPath = "waves/trailer/TrailerIINMainDie1";
            replaysArray[1].replayPath = "/TrailerIIN/Die2";
            replaysArray[1].startTime = 5.2f;
            waveReplays[1] = 0;

            replaysArray[2] = new ReplayScenario.ReplayInfo();
            replaysArray[2].levelPath = "waves/trailer/TrailerIINMainDie1";
            replaysArray[2].replayPath = "/TrailerIIN/Beat";
            replaysArray[2].startTime = 0.7f;
            waveReplays[2] = 2;

            replaysArray[3] = new ReplayScenario.ReplayInfo();
            replaysArray[3].levelPath = "waves/trailer/TrailerIINMainDie1";
            replaysArray[3].replayPath = "/TrailerIIN/Die2";
            replaysArray[3].startTime = 8.5f;
            waveReplays[3] = 0;

            replaysArray[4] = new ReplayScenario.ReplayInfo();
            replaysArray[4].levelPath = "waves/trailer/TrailerINNArrowEnd";
            replaysArray[4].replayPath = "/TrailerIIN/MissileFinal";
            replaysArray[4].startTime = 17.2f;
            waveReplays[4] = 0;

            // JustPlace mode with each replay 13 units above the previous. It is prewarmed during
            // construction.
            m_replaysCarrouselUnlockThem = ReplaysCarrousel.GenerateObject();
            m_replaysCarrouselUnlockThem.showMode = ReplaysCarrousel.ShowMode.JustPlace;
            m_replaysCarrouselUnlockThem.offsetBetweenReplays = new Vector3(0, 13, 0);
            m_replaysCarrouselUnlockThem.scaleTarget = 6.6f;
            m_replaysCarrouselUnlockThem.mandangaLoca = false;
            m_replaysCarrouselUnlockThem.Init(replaysArray, waveReplays);
            m_replaysCarrouselUnlockThem.transform.localScale = Vector3.one * 1f;
            m_replaysCarrouselUnlockThem.transform.localPosition = Vector3.up * 0.41f;
            m_replaysCarrouselUnlockThem.Prewarm().Execute();
            // Index length - 1 is 4, the last replay.
            m_finalReplay = m_replaysCarrouselUnlockThem.GetReplayScenario(replaysArrayLength - 1);

            Color triangleColor = StyleManager.currentPalette.special;
            triangleColor = new Color(triangleColor.r, triangleColor.g, triangleColor.b, StyleManager.Get().GetBackgroundInfoAlpha());

            Triangle prefabTriangle = Resources.Load("triangle", typeof(Triangle)) as Triangle;
            Triangle triangle = GameObject.Instantiate(prefabTriangle);
            triangle.Init();
            triangle.transform.position = new Vector3(-0.5f, 0, 0.2f) + Vector3.up * 0.248f;
            triangle.transform.Rotate(Vector3.forward * 270f);
            triangle.GetComponent<Renderer>().material.color = triangleColor;
            triangle.topPos = 0;
            triangle.downPos = 0;
            triangle.overture = 0.9424779f;

            ActionParallelList closeTriangle = new ActionParallelList();
            closeTriangle.Add(new Triangle.SetEdgeAction(triangle, Vertical.Top, 0f));
            closeTriangle.Add(new Triangle.SetEdgeAction(triangle, Vertical.Down, 0f));

            ActionParallelList bumpAppearTriangle = new ActionParallelList();
            bumpAppearTriangle.Add(closeTriangle);
            bumpAppearTriangle.Add(triangle.MoveTop(1.2f, 0.3f, Ease.OutBack));

            bumpAppearTriangle.Add(new DelayedAction(triangle.MoveDown(1.2f, 0.2f, Ease.InCirc), 0.4f));

            Vector3 position = Vector3.forward * 1.58f;
            time = 0;

            Ease appear = Ease.InBackOutQuad;

            ActionList nextClick = new ActionList();
            nextClick.Add(new DelegateAction(new VoidDelegate(OnNextStep)));
            nextClick.Add(updateCountDownAction);

            GameObject multTarget = new GameObject();
            ActionList slowMotion = new ActionList();
            slowMotion.Add(new MultiplyTimeAction(multTarget, 0.12f));
            slowMotion.Add(new WaitAction(0.4f));
            slowMotion.Add(new FinishTimeMultiplierAction(multTarget));

            // Timeline: step, hide, words, circle and text root to camera, and carousel show at 0;
            // scroll at 0.2; scene move at 0.6.
            ActionParallelList unlockAllMapsStep = new ActionParallelList();
            unlockAllMapsStep.AddWithDelay(nextClick, time);
            unlockAllMapsStep.AddWithDelay(hideBringYourFriends, time);
            unlockAllMapsStep.AddWithDelay(al0, time);
            // The circle and the caption root follow the camera from here.
            unlockAllMapsStep.AddWithDelay(new SetParentAction(stepsCircle.transform, Camera.main.transform), time);
            unlockAllMapsStep.AddWithDelay(new SetParentAction(textParent, Camera.main.transform), time);
            unlockAllMapsStep.AddWithDelay(new ExecuteAction(m_replaysCarrouselUnlockThem.Show()), time);
            time += 0.2f;
            // Both carousels move down 65, five times the 13-unit spacing, over 2.2 s with the
            // same ease, so they move together.
            unlockAllMapsStep.AddWithDelay(new PositionInterpolationRelative(m_replaysCarrouselUnlockThem.transform, m_replaysCarrouselUnlockThem.offsetBetweenReplays * -5, 2.2f, appear), time);
            unlockAllMapsStep.AddWithDelay(new PositionInterpolationRelative(m_replaysCarrousel.transform, m_replaysCarrouselUnlockThem.offsetBetweenReplays * -5, 2.2f, appear), time);
            time += 0.2f;

            time += 0.2f;
            unlockAllMapsStep.AddWithDelay(moveOutScenario, time);

            return unlockAllMapsStep;
        }

        /// <summary>
        /// Twitch segment: hides the record caption and shows "Twitch integration". A fake chat
        /// posts fourteen messages, then a crowd-vote component receives eight fake votes. Finally
        /// the chat slides out and the crowd component is turned off. It stores the hide list the
        /// bring-friends segment plays.
        /// </summary>
        Action GenerateTwitchIntegrationAction()
        {
            Vector3 pushDistance = Vector3.left * 0.6f;
            Vector3 pushDistance2 = Vector3.down * 0.6f;
            float aparitionSpeed = 0.4f;
            Vector3 pushDistanceOut = Vector3.down * 0.6f;

            Vector3 captionOffset = new Vector3(0.58f - 1 + 1, 0.52f, 0f);
            Transform untilThingsGetIntense = new GameObject("Twitch integration").transform;
            untilThingsGetIntense.parent = this.textParent;
            untilThingsGetIntense.ResetLocal();
            untilThingsGetIntense.localPosition = new Vector3(-3.43f, -7.13f, -this.cameraFar + 11.68f);
            untilThingsGetIntense.localPosition += captionOffset;

            // Created with start-sentence settings, but only the two words below are shown.
            TextObject appText = this.CreateText("Also...", FontType.CorbertRegular);
            appText.transform.parent = untilThingsGetIntense;
            appText.transform.localPosition = new Vector3(0, 0f, 0f);
            appText.textMesh.fontSize = 100;
            appText.transform.localScale = Vector3.one * 0.25f * 0.3f;
            appText.GenerateFadeMovementShow3(aparitionSpeed, 0.4f, Ease.OutCubic, Ease.OutCubic, pushDistance, pushDistanceOut);
            SetStartSentence(appText);

            // Starts its own sentence at the group origin, and "integration" is placed after it.
            TextObject inText = this.CreateText("Twitch", FontType.CorbertRegular);
            inText.transform.parent = untilThingsGetIntense;
            inText.transform.localPosition = new Vector3(0, 0f, 0f);
            inText.textMesh.fontSize = 100;
            inText.transform.localScale = Vector3.one * 0.25f * 0.3f;
            inText.GenerateFadeMovementShow3(aparitionSpeed, 0.4f, Ease.OutCubic, Ease.OutCubic, pushDistance, pushDistanceOut);
            SetStartSentence(inText);

            TextObject theText = this.CreateText("integration", FontType.CorbertRegular);
            this.CopyTextPropertiesAndSetPosition(inText, theText);
            theText.GenerateFadeMovementShow3(aparitionSpeed, 0.4f, Ease.OutCubic, Ease.OutCubic, pushDistance, pushDistanceOut);

            // Chat manager placed in the top left, in real time, with up to 24 messages, 1.3
            // maximum width and 10 s per message. Init is called after the settings are in place.
            InGameMessageManager twitchChat = new GameObject("twitchChat").AddComponent<InGameMessageManager>();
            twitchChat.transform.position = new Vector3(-6.23f, 9.41f, 0);
            twitchChat.timeMode = TimeMode.Real;
            twitchChat.initPosX = 0.05f;
            twitchChat.initPosY = 0.8f;
            twitchChat.anchorTransform = twitchChat.transform;
            twitchChat.messagesCanPush = true;
            twitchChat.maxWidth = 1.3f;
            twitchChat.maxMessages = 24;
            twitchChat.textSize = 0.033f;
            twitchChat.fontType = FontType.OpenSansRegular;
            twitchChat.appearOffset = new Vector3(-100, 0, 0);
            twitchChat.timePerMessage = 10f;
            twitchChat.Init();

            // Messages use rich-text bold and size tags for names. They are 0.1 s apart, some
            // sharing a slot, and the last lands at 1.1 s.
            ActionParallelList chatMessages = new ActionParallelList();
            float time = 0;
            chatMessages.AddWithDelay(new InGameMessageManager.ShowMessageAction(twitchChat, "<b><size=40>Hooman788</size></b>: there's no way you can survive this!"), time);
            time += 0.1f;
            chatMessages.AddWithDelay(new InGameMessageManager.ShowMessageAction(twitchChat, "<b><size=40>MoonMoon</size></b>: LOL!"), time);
            time += 0.1f;
            chatMessages.AddWithDelay(new InGameMessageManager.ShowMessageAction(twitchChat, "<b><size=40>Hooman788</size></b>: close one!"), time);
            time += 0.1f;
            chatMessages.AddWithDelay(new InGameMessageManager.ShowMessageAction(twitchChat, "<b><size=40>SuchViewer</size></b>: this is game is the best!"), time);

            chatMessages.AddWithDelay(new InGameMessageManager.ShowMessageAction(twitchChat, "<b><size=40>Hooman788</size></b>: noob!!"), time);
            time += 0.1f;
            chatMessages.AddWithDelay(new InGameMessageManager.ShowMessageAction(twitchChat, "<b><size=40>SirHonkalot</size></b>: Always the hardest option!"), time);
            time += 0.1f;
            chatMessages.AddWithDelay(new InGameMessageManager.ShowMessageAction(twitchChat, "<b><size=40>_Senpai_</size></b>: Did you ever hear the tragedy of Darth Plagueis The Wise?"), time);
            time += 0.1f;
            chatMessages.AddWithDelay(new InGameMessageManager.ShowMessageAction(twitchChat, "<b><size=40>Hooman788</size></b>: stop trolling pls!"), time);
            chatMessages.AddWithDelay(new InGameMessageManager.ShowMessageAction(twitchChat, "<b><size=40>_Senpai_</size></b>: I thought not"), time);
            time += 0.1f;
            chatMessages.AddWithDelay(new InGameMessageManager.ShowMessageAction(twitchChat, "<b><size=40>EldeVia</size></b>: We made this"), time);
            time += 0.1f;
            chatMessages.AddWithDelay(new InGameMessageManager.ShowMessageAction(twitchChat, "<b><size=40>DetectiveGrowl</size></b>: Cuac!"), time);
            time += 0.1f;
            chatMessages.AddWithDelay(new InGameMessageManager.ShowMessageAction(twitchChat, "<b><size=40>MuchViewer</size></b>: Oooh, that's Flat Heroes!"), time);
            time += 0.1f;
            chatMessages.AddWithDelay(new InGameMessageManager.ShowMessageAction(twitchChat, "<b><size=40>DogesAndBirbs</size></b>: Send n***s"), time);
            time += 0.1f;
            chatMessages.AddWithDelay(new InGameMessageManager.ShowMessageAction(twitchChat, "<b><size=40>SuchViewer</size></b>: is it up to 4 players? yay!"), time);

            // Slides the chat 5 to the left over 0.5 s.
            Action moveChatOut = new PositionInterpolationRelative(twitchChat.transform, new Vector3(-5, 0, 0), 0.5f, Ease.InBackLight);

            // The crowd component starts inactive. It is activated and its level-start method
            // called at the start of the vote list.
            CrowdSpawning crowdSpawning = new GameObject("crowdSpawning").AddComponent<CrowdSpawning>();
            crowdSpawning.gameObject.SetActive(false);
            ActionParallelList willStayFake = new ActionParallelList();
            // Votes start at 2 s and end at 4.2 s. The last number given to each vote selects one
            // of options 0 to 2.
            float voteTime = 0;
            willStayFake.AddWithDelay(new ActivateGameObject(crowdSpawning.gameObject, true), voteTime);
            willStayFake.AddWithDelay(new DelegateAction(new VoidDelegate(crowdSpawning.OnLevelStart)), voteTime);
            voteTime += 2f;
            willStayFake.AddWithDelay(new CrowdSpawning.AddFakeVoteToOptionAction(crowdSpawning, "Hooman788", 2), voteTime);
            voteTime += 0.3f;
            willStayFake.AddWithDelay(new CrowdSpawning.AddFakeVoteToOptionAction(crowdSpawning, "_Senpai_", 1), voteTime);
            voteTime += 0.5f;
            willStayFake.AddWithDelay(new CrowdSpawning.AddFakeVoteToOptionAction(crowdSpawning, "EldeVia", 2), voteTime);
            voteTime += 0.5f;
            willStayFake.AddWithDelay(new CrowdSpawning.AddFakeVoteToOptionAction(crowdSpawning, "DetectiveGrowl", 2), voteTime);
            voteTime += 0.2f;
            willStayFake.AddWithDelay(new CrowdSpawning.AddFakeVoteToOptionAction(crowdSpawning, "MuchViewer", 0), voteTime);
            voteTime += 0.2f;
            willStayFake.AddWithDelay(new CrowdSpawning.AddFakeVoteToOptionAction(crowdSpawning, "SuchViewer", 1), voteTime);
            voteTime += 0.2f;
            willStayFake.AddWithDelay(new CrowdSpawning.AddFakeVoteToOptionAction(crowdSpawning, "DogesAndBirbs", 0), voteTime);
            voteTime += 0.3f;
            willStayFake.AddWithDelay(new CrowdSpawning.AddFakeVoteToOptionAction(crowdSpawning, "MoonMoon", 2), voteTime);

            Action deactivateCrowdSpawning = new ActivateGameObject(crowdSpawning.gameObject, false);

            float delay = 0;
            ActionParallelList al2 = new ActionParallelList();
            al2.Add(inText.Show());
            delay += 0.09f;
            al2.AddWithDelay(theText.Show(), delay);

            delay = 0;
            ActionParallelList showTwitchIntegration = new ActionParallelList();
            showTwitchIntegration.Add(al2);

            hideTwitchIntegration = new ActionParallelList();
            hideTwitchIntegration.timeMode = TimeMode.Real;
            hideTwitchIntegration.timeOptionsCanBeOverriden = false;
            hideTwitchIntegration.Add(inText.Hide());
            hideTwitchIntegration.Add(theText.Hide());

            // Timeline: hide record, show words and chat at 0; votes at 1.1 - 0.5 = 0.6 s; chat
            // out and crowd off at 0.6 + 4.2 = 4.8 s.
            ActionParallelList twitchIntegrationStep = new ActionParallelList();
            // Removes the circle from the camera again.
            twitchIntegrationStep.Add(new SetParentAction(stepsCircle.transform, null));
            twitchIntegrationStep.AddWithDelay(hideBeatYourRecord, delay);
            twitchIntegrationStep.AddWithDelay(showTwitchIntegration, delay);
            twitchIntegrationStep.AddWithDelay(chatMessages, delay);
            delay += time - 0.5f;
            twitchIntegrationStep.AddWithDelay(willStayFake, delay);
            delay += voteTime;
            twitchIntegrationStep.AddWithDelay(moveChatOut, delay);
            twitchIntegrationStep.AddWithDelay(deactivateCrowdSpawning, delay);

            return twitchIntegrationStep;
        }

        /// <summary>
        /// Final segment: lowers the circle and caption root, shows "Become a hero (or heroes)" and
        /// opens the logo screen over the final replay. It fades all sound, hides the carousel and
        /// adds a short tagline, player hops, a demo line and a badge.
        /// </summary>
        private Action GenerateBecomeAHero()
        {
            // Zero push and a 0 first show value for the main caption.
            Vector3 pushDistance = Vector3.zero;
            float aparitionSpeed = 0f;
            Vector3 pushDistance2 = Vector3.down * 0.4f;

            Transform beAHeroParent = new GameObject("BeAHero").transform;
            beAHeroParent.parent = this.textParent;
            beAHeroParent.ResetLocal();
            beAHeroParent.localPosition = new Vector3(-3.43f, -7.13f, -this.cameraFar + 11.68f);

            TextObject beText = this.CreateText("Become", FontType.CorbertRegular);
            beText.transform.parent = beAHeroParent;
            beText.transform.localPosition = new Vector3(0, 0, 0f);
            beText.textMesh.anchor = TextAnchor.MiddleLeft;
            beText.textMesh.fontSize = 100;
            beText.transform.localScale = Vector3.one * 0.25f * 0.3f;
            beText.GenerateFadeMovementShow(aparitionSpeed, 0.4f, Ease.OutCubic, Ease.OutCubic, pushDistance, pushDistance2);
            SetStartSentence(beText);

            TextObject heText = this.CreateText("a", "a2", FontType.CorbertRegular);
            this.CopyTextPropertiesAndSetPosition(beText, heText);
            heText.GenerateFadeMovementShow(aparitionSpeed, 0.4f, Ease.OutCubic, Ease.OutCubic, pushDistance, pushDistance2);

            TextObject heroText = this.CreateText("hero", FontType.CorbertRegular);
            this.CopyTextPropertiesAndSetPosition(beText, heroText);
            heroText.GenerateFadeMovementShow(aparitionSpeed, 0.4f, Ease.OutCubic, Ease.OutCubic, pushDistance, pushDistance2);

            TextObject openText = this.CreateText("(", FontType.CorbertRegular);
            this.CopyTextPropertiesAndSetPosition(beText, openText);
            openText.GenerateFadeMovementShow(aparitionSpeed, 0.4f, Ease.OutCubic, Ease.OutCubic, pushDistance, pushDistance2);

            TextObject orText = this.CreateText("or", FontType.CorbertRegular);
            this.CopyTextPropertiesAndSetPosition(beText, orText);
            orText.GenerateFadeMovementShow(aparitionSpeed, 0.4f, Ease.OutCubic, Ease.OutCubic, pushDistance, pushDistance2);

            TextObject herosText = this.CreateText("heroes", FontType.CorbertRegular);
            this.CopyTextPropertiesAndSetPosition(beText, herosText);
            herosText.GenerateFadeMovementShow(aparitionSpeed, 0.4f, Ease.OutCubic, Ease.OutCubic, pushDistance, pushDistance2);

            TextObject closeText = this.CreateText(")", FontType.CorbertRegular);
            this.CopyTextPropertiesAndSetPosition(beText, closeText);
            closeText.GenerateFadeMovementShow(aparitionSpeed, 0.4f, Ease.OutCubic, Ease.OutCubic, pushDistance, pushDistance2);

            // Word delays: 0, 0.4, 0.8, then 1.8, 1.88, 1.96 and 2.04. The tagline list below
            // continues from that last value.
            float time = 0;
            ActionParallelList al0 = new ActionParallelList();
            al0.Add(beText.Show());
            time += 0.4f;
            al0.AddWithDelay(heText.Show(), time);
            time += 0.4f;
            al0.AddWithDelay(heroText.Show(), time);
            time += 1;
            al0.AddWithDelay(openText.Show(), time);
            time += 0.08f;
            al0.AddWithDelay(orText.Show(), time);
            time += 0.08f;
            al0.AddWithDelay(herosText.Show(), time);
            time += 0.08f;
            al0.AddWithDelay(closeText.Show(), time);

            ActionParallelList hideBecomeAHero = new ActionParallelList();
            hideBecomeAHero.Add(beText.Hide());
            hideBecomeAHero.Add(heText.Hide());
            hideBecomeAHero.Add(heroText.Hide());
            hideBecomeAHero.Add(openText.Hide());
            hideBecomeAHero.Add(orText.Hide());
            hideBecomeAHero.Add(herosText.Hide());
            hideBecomeAHero.Add(closeText.Hide());

            float distancee = 0.588f;
            pushDistance = Vector3.down * 0.1f;
            Vector3 noPushDistance = Vector3.zero;
            aparitionSpeed = 0.4f;
            pushDistance2 = Vector3.up * 0.3f;

            // Tagline words come from the static Trailer helper and get no parent under the
            // caption root.
            TextObject aText = Trailer.CreateText("A", FontType.CorbertRegular);
            aText.transform.localPosition = new Vector3(-1.12f, distancee, 0f);
            aText.textMesh.anchor = TextAnchor.MiddleLeft;
            aText.textMesh.fontSize = 100;
            aText.transform.localScale = Vector3.one * 0.028f;
            aText.GenerateFadeMovementShow(aparitionSpeed, 0.4f, Ease.OutCubic, Ease.OutCubic, pushDistance, pushDistance2);
            SetStartSentence(aText);

            TextObject minimalisticText = Trailer.CreateText("minimalistic", FontType.CorbertRegular);
            CopyTextPropertiesAndSetPosition(aText, minimalisticText);
            minimalisticText.GenerateFadeMovementShow(aparitionSpeed, 0.4f, Ease.OutCubic, Ease.OutCubic, pushDistance, pushDistance2);

            TextObject actionText = Trailer.CreateText("action", FontType.CorbertRegular);
            CopyTextPropertiesAndSetPosition(aText, actionText);
            actionText.GenerateFadeMovementShow(aparitionSpeed, 0.4f, Ease.OutCubic, Ease.OutCubic, noPushDistance, pushDistance2);

            TextObject gameText = Trailer.CreateText("game", FontType.CorbertRegular);
            CopyTextPropertiesAndSetPosition(aText, gameText);
            gameText.GenerateFadeMovementShow(aparitionSpeed, 0.4f, Ease.OutCubic, Ease.OutCubic, pushDistance, pushDistance2);

            // The tagline starts at the carried-over time: "A" at 2.04, "minimalistic" at 2.16,
            // "action" at 2.40 and "game" at 2.52 after the list starts.
            ActionParallelList al30 = new ActionParallelList();

            al30.AddWithDelay(aText.Show(), time);
            time += 0.12f;
            al30.AddWithDelay(minimalisticText.Show(), time);
            time += 0.12f;
            time += 0.12f;
            al30.AddWithDelay(actionText.Show(), time);
            time += 0.12f;
            al30.AddWithDelay(gameText.Show(), time);

            // Set at 80 font size and 0.06 scale. It is shown near the end of the step.
            TextObject getTheDemoText = Trailer.CreateText("Get the demo like now!", FontType.CorbertRegular);
            getTheDemoText.transform.localPosition = new Vector3(-2.66f, -2.01f, -0.02999973f);
            getTheDemoText.textMesh.anchor = TextAnchor.MiddleLeft;
            getTheDemoText.textMesh.fontSize = 80;
            getTheDemoText.transform.localScale = Vector3.one * 0.06f;
            getTheDemoText.GenerateFadeMovementShow(aparitionSpeed, 0.4f, Ease.OutCubic, Ease.OutCubic, pushDistance, pushDistance2);

            // Over 0.8 s the circle moves to y -2.98 and the caption root to y 0.222.
            ActionParallelList lowerCircleAndText = new ActionParallelList();
            time = 0;
            lowerCircleAndText.Add(new PositionYInterpolation(stepsCircle.transform, -2.98f, 0.8f, Ease.OutQuad));
            lowerCircleAndText.Add(new PositionYInterpolation(textParent.transform, 0.222f, 0.8f, Ease.OutQuad));
            time += 0.2f;

            GameObject multTarget = new GameObject();
            ActionList slowMotion = new ActionList();
            slowMotion.Add(new MultiplyTimeAction(multTarget, 0.22f));
            slowMotion.Add(new WaitAction(0.2f));
            slowMotion.Add(new FinishTimeMultiplierAction(multTarget));

            time = 0;
            // A global test setting changed during construction, before the clear screen is made.
            TestSettings.Get().finishWaveWithLogo = true;
            coopClearScreen = CoopClearScreen.Create(CoopClearScreen.Mode.ShowLogo, m_finalReplay.replayGameSet);
            coopClearScreen.logoScaleFactor = 1.28f;
            coopClearScreen.logoUpFactor = 0.548f;

            // Each final-replay player hops 0.085 up and back over 0.36 s. Each starts 0.06 s
            // after the previous.
            ActionParallelList playersHop = new ActionParallelList();
            Vector3 teleportDistance = Vector3.up * 0.085f;
            time = 0;

            for (int i = 0; i < m_finalReplay.playerManager.numPlayers2; i++)
            {

                Transform transform1 = m_finalReplay.playerManager.allPlayers[i].transform;

                ActionList playerHop = new ActionList();
                playerHop.Add(new PositionInterpolationRelative(transform1, teleportDistance, 0.18f, Ease.OutCubic));
                playerHop.Add(new PositionInterpolationRelative(transform1, -teleportDistance, 0.18f, Ease.InQuad));
                playersHop.AddWithDelay(playerHop, time);
                time += 0.06f;
            }

            // Badges enter 0.06 from below. The three that start transparent in the special color
            // are created but not scheduled.
            Vector3 logoShowDistance = Vector3.up * 0.06f;
            Color transparentSpecial = new Color(StyleManager.currentPalette.special.r, StyleManager.currentPalette.special.g, StyleManager.currentPalette.special.b, 0);

            TextureFrame steamLogo = TextureFrame.GenerateGameObject("NotGameStuff/promotion/Trailer/steam_white");
            steamLogo.transform.localPosition = new Vector3(-0.6f, -0.97f, -5);
            steamLogo.transform.localScale = Vector3.one * 0.2f;
            steamLogo.GenerateFadeMovementShow3(0.4f, 0.2f, Ease.OutQuad, Ease.Explosion, logoShowDistance);
            steamLogo.color = transparentSpecial;

            TextureFrame windy = TextureFrame.GenerateGameObject("NotGameStuff/promotion/Trailer/windowsLogo_white");
            windy.transform.localPosition = new Vector3(-0.2f, -0.97f, -5);
            windy.transform.localScale = Vector3.one * 0.18f;
            windy.GenerateFadeMovementShow3(0.4f, 0.2f, Ease.OutQuad, Ease.OutQuad, logoShowDistance);
            windy.color = transparentSpecial;

            TextureFrame sorryWrongOsx = TextureFrame.GenerateGameObject("NotGameStuff/promotion/Trailer/OsxMavericksLogo_white2");
            sorryWrongOsx.transform.localPosition = new Vector3(0.21f, -0.97f, -5);
            sorryWrongOsx.transform.localScale = Vector3.one * 0.2f;
            sorryWrongOsx.GenerateFadeMovementShow3(0.4f, 0.2f, Ease.OutQuad, Ease.OutQuad, logoShowDistance);
            sorryWrongOsx.color = transparentSpecial;

            TextureFrame itchio = TextureFrame.GenerateGameObject("NotGameStuff/promotion/Trailer/availableOnItchIOBadge");
            itchio.transform.localPosition = new Vector3(0.62f, -0.97f, -5);
            itchio.GenerateFadeMovementShow3(0.5f, 0.2f, Ease.OutQuad, Ease.OutQuad, logoShowDistance);

            itchio.transform.localScale = Vector3.one * 0.6f;
            itchio.color = transparentSpecial;

            // Replay and main effect volumes both fade to 0 over 0.2 s.
            Action fadeOutReplaySound = new SoundEffectPlayer.PlayerVolumeInterpolation(m_finalReplay.replayGameSet.soundEffectPlayer, 0, 0.2f, Ease.OutQuad);

            Action fadeOutMainSound = new SoundEffectPlayer.PlayerVolumeInterpolation(SoundEffectPlayer.main, 0, 0.2f, Ease.OutQuad);

            time = 0;
            // The clear screen runs as an action together with the hide of the hero words. The
            // final replay stops 0.1 s in, and timer A moves 2.4 up.
            ActionParallelList showLogo = new ActionParallelList();
            showLogo.Add(coopClearScreen);
            showLogo.Add(hideBecomeAHero);
            showLogo.AddWithDelay(m_finalReplay.StopAction(), 0.1f);
            showLogo.Add(new PositionInterpolationRelative(m_timerTextA.transform, Vector3.up * 2.4f, 0.4f, Ease.Explosion));

            // Timeline: 0 lower and hide unlock; 0.2 words; 1.3 logo; 1.7 sound fades; 2.5
            // carousel hide; 3.3 tagline; 5.1 hops; 6.1 demo line; 6.6 badge.
            ActionParallelList becomeAHeroStep = new ActionParallelList();

            becomeAHeroStep.Add(lowerCircleAndText);
            becomeAHeroStep.Add(hideUnlockAllTheMaps);
            time += 0.2f;
            becomeAHeroStep.AddWithDelay(al0, time);
            time += 1.1f;
            becomeAHeroStep.AddWithDelay(showLogo, time);
            time += 0.4f;
            becomeAHeroStep.AddWithDelay(fadeOutReplaySound, time);
            becomeAHeroStep.AddWithDelay(fadeOutMainSound, time);
            time += 0.8f;
            becomeAHeroStep.AddWithDelay(m_replaysCarrouselUnlockThem.Hide(), time);
            time += 0.8f;
            becomeAHeroStep.AddWithDelay(al30, time);
            time += 1.8f;
            becomeAHeroStep.AddWithDelay(playersHop, time);
            time += 1;
            becomeAHeroStep.AddWithDelay(getTheDemoText.Show(), time);
            time += 0.5f;
            becomeAHeroStep.AddWithDelay(itchio.Show(), time);

            return becomeAHeroStep;
        }

        /// <summary>
        /// Sets quick restart, hides HUD and add-on icons, selects co-op and turns off shields
        /// before the base start runs. It also puts a large background quad behind everything.
        /// </summary>
        protected override void OnStart()
        {
            GameMode.current.randomScenario = false;
            Game.Get().showAddOnIcons = false;
            Game.Get().quickStart = true;
            Game.Get().showHud = false;
            Game.Get().startMode = Game.StartMode.Restart;
            Game.Get().SetMode(Game.Mode.Coop);
            Game.coopWaves.shieldMode = Shield.Mode.NoShield;
            Camera.main.clearFlags = CameraClearFlags.SolidColor;

            // A quad 100 units wide, attached to the camera 45 units ahead, fills the view behind
            // the scene in the palette's background color.
            GameObject backgroundQuad = GameObject.CreatePrimitive(PrimitiveType.Quad);
            backgroundQuad.GetComponent<Renderer>().material.shader = ShaderUtils.background;
            backgroundQuad.GetComponent<Renderer>().material.color = StyleManager.currentPalette.background;
            backgroundQuad.transform.localScale = Vector3.one * 100;
            backgroundQuad.transform.parent = Camera.main.transform;
            backgroundQuad.transform.localPosition = Vector3.forward * 45;
            backgroundQuad.name = "estas o que?";

            base.OnStart();
        }

        protected override void OnFinish()
        {
            // Sets the co-op shield mode to AutoHide before calling the base stop.
            Game.coopWaves.shieldMode = Shield.Mode.AutoHide;
            base.OnStop();
        }

        /// <summary>
        /// Action that, on each step, copies a target's x into the trailer's arrow target position
        /// and keeps its y and z. As a nested class it can write the trailer's private field.
        /// </summary>
        class SetArrowFollowTargetX : Action
        {
            Transform target;
            ImpossibleIsNothingTrailer trailer;

            public SetArrowFollowTargetX(ImpossibleIsNothingTrailer trailer, Transform target)
            {
                this.target = target;
                this.trailer = trailer;
            }

            /// <summary>
            /// Updates the x every step before the base Action decides the status.
            /// </summary>
            protected override ActionStatus Step()
            {
                trailer.selectedArrowTargetPos = new Vector3(target.position.x, trailer.selectedArrowTargetPos.y, trailer.selectedArrowTargetPos.z);
                return base.Step();
            }
        }
    }
}
