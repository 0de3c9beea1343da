/*
 * Builds scripted presentation sequences as nested action lists inside Trailer. Each constructor
 * or start hook first puts the game into a fixed state (mode, camera, music, walls, players) and
 * then queues timed show, move and sound actions onto itself, which the action framework plays out
 * frame by frame. One sequence stages camera-attached captions, an entry animation for players, a
 * five-stage countdown circle and an arrow. One lays out three character icons with fading labels
 * on a camera-attached node that drifts into place. Another changes game options at start and
 * restores the shield mode at finish. Delays are running sums of seconds, so inserting a step
 * shifts every later one.
 */
using UnityEngine;
using lemon;
using lemon.flat;

namespace flatHeroes
{
    public partial class Trailer : ActionList
    {
        partial class BetterWithFriendsTrailer : ActionParallelList
        {
            /// <summary>
            /// Advances the countdown circle. The stage shown is set to currentStep before the
            /// counter is incremented, so the circle displays the step just reached.
            /// updateCountDownAction is then re-pointed at a new UpdateCountDown action, so the
            /// wrapper plays the animation for this stage instead of the previous one.
            /// </summary>
            void OnNextStep ()
            {
                stepsCircle.currentStage = currentStep;

                // Only steps 4 and 5 change the direction the circle's content appears from (down,
                // then up); step 2 and any other value leave appearDirection as it was.
                switch (currentStep)
                {
                    case 2:
                        break;

                    
                    case 4:
                        stepsCircle.appearDirection = Vector3.down;
                    break;

                    case 5:
                        stepsCircle.appearDirection = Vector3.up;
                        break;
                }

                // Incrementing after the switch means the first call acts on currentStep's
                // starting value and the next call sees that value plus one.
                currentStep ++;
                updateCountDownAction.action = stepsCircle.UpdateCountDown   ();
            }

            /// <summary>
            /// Applies the game settings before base.OnStart, so child actions start against coop
            /// mode, a restart start mode, a hidden HUD and no shields.
            /// </summary>
            protected override void OnStart ()
            {
                GameMode.current.randomScenario = false;
                Game.Get().showAddOnIcons = false;
                Game.Get().quickStart = true;
                Game.Get().showHud = false;
                Game.Get().startMode = Game.StartMode.Restart;
                Game.Get().SetMode (Game.Mode.Coop);
                // Shields are off for the sequence; OnFinish sets AutoHide back.
                Game.coopWaves.shieldMode = Shield.Mode.NoShield;

                base.OnStart ();
            }

            /// <summary>
            /// Stops Step from easing the selected arrow, leaving it wherever the last frame put
            /// it.
            /// </summary>
            protected void StopMovingArrow () {
                moveArrow = false;
            }

        
            /// <summary>
            /// Action that, on each step, copies its target's x into the trailer's arrow
            /// destination and keeps the destination's y and z. The arrow therefore slides sideways
            /// under the target but holds its own height and depth.
            /// </summary>
            class SetArrowFollowTargetX : Action
            {
                Transform target;
                BetterWithFriendsTrailer trailer;

                public SetArrowFollowTargetX (BetterWithFriendsTrailer trailer, Transform target) {
                    this.target = target;
                    this.trailer = trailer;
                }

                protected override ActionStatus Step () {
                    trailer.selectedArrowTargetPos = new Vector3(target.position.x, trailer.selectedArrowTargetPos.y, trailer.selectedArrowTargetPos.z);
                    return base.Step ();
                }
            }

            /// <summary>
            /// While moveArrow is set, moves the arrow a fraction of the remaining way to
            /// selectedArrowTargetPos each frame. At 60 fps, deltaTime * 12 is 0.2, so 20% of the
            /// gap closes per frame, giving an eased approach. A frame of 1/12 s or longer makes t
            /// reach 1, and the arrow lands on the target.
            /// </summary>
            protected override ActionStatus Step ()
            {
                if (moveArrow)
                    selectedArrow.transform.position = Vector3.Lerp(selectedArrow.transform.position, selectedArrowTargetPos, Time.deltaTime * 12);

                return base.Step ();
            }

            /// <summary>
            /// Restores the shield mode that OnStart set to NoShield.
            /// </summary>
            protected override void OnFinish ()
            {
                Game.coopWaves.shieldMode = Shield.Mode.AutoHide;
                base.OnStop ();
            }
        }

        /// <summary>
        /// Caption-led sequence. The constructor builds camera-relative text, a countdown circle,
        /// an arrow, the title and a player entry animation, then schedules its start sequence on
        /// itself.
        /// </summary>
        class FeelLikeThisTrailer : ActionParallelList
        {
            float pickupAppear;

            int m_preloadedDataIndex;

            CountDownCircle stepsCircle;
            WrapAction updateCountDownAction;
            PlayerStats selectedPlayer;
            Triangle selectedArrow;
            Vector3 selectedArrowTargetPos;

            Transform textParent;

            FlatHeroesTitle title;

            ReplaysCarrousel    m_replaysCarrousel;
            Transform m_pizzaAndFriendsParent;
            Transform m_powHandler;

            ActionParallelList hideSurviveAsManyLevels;
            ActionParallelList hidePauseGameText;
            ActionParallelList hideGetSomePizza;
            ActionParallelList m_cleanUpPizzaStuff;
            ActionParallelList m_pauseEffect;
            ActionParallelList m_unpauseEffect;
            PositionInterpolationRelative m_moveOutPauseBar;
            PositionInterpolationRelative m_moveInPauseBar;

            ActionParallelList m_playersJoinIn;

            int currentStep = 1;
            bool moveArrow = true;
        
            /// <summary>
            /// Every object is created and positioned when the trailer is constructed, so the main
            /// camera, player manager, style manager and game singletons must already exist. Only
            /// the actions passed to Add and AddWithDelay are played later, timed in seconds from
            /// the start of this list.
            /// </summary>
            public FeelLikeThisTrailer()
            {
                // A new object's audio source holds the intro clip loaded from Resources.
                // Resources.Load returns null for a missing path, and the as cast then leaves the
                // clip null.
                GameObject audioObject = new GameObject();
                
                AudioSource introClipAudioSource = audioObject.AddComponent<AudioSource>();
                AudioClip introClipAudioClip = Resources.Load ("NotGameStuff/promotion/trailer/FH_trailer_audio")      as AudioClip;
                introClipAudioSource.clip = introClipAudioClip;

                BackgroundFill.Get().mode = BackgroundFill.Mode.Innactive;

                // The text root is parented to the main camera, so captions keep their place on
                // screen when HackStuff moves the camera. Its position is assigned after parenting
                // and is therefore a world position; the 0.55 scale shrinks every caption under
                // it.
                textParent = new GameObject ("text parent").transform;
                textParent.parent = Camera.main.transform;
                textParent.position = new Vector3 (0.24f, -0.24f, -1.99f);
                textParent.localScale =  Vector3.one * 0.55f;

                // Shared parameters for every caption's GenerateFadeMovementShow: a 0.6 s appear
                // time, a 0.3-unit downward offset for appearing and a 0.3-unit upward offset for
                // returning.
                float appearDelay = 0.0f;
                float appearTime = 0.6f;
                Vector3 appearDirection = Vector3.down * 0.3f;
                Vector3 appearReturnDirection = Vector3.up * 0.3f;

                #region CAN THESE SQUARES

                // Each caption line hangs under its own node, so the whole line is placed with one
                // local position; ResetLocal clears inherited offsets before that position is set.
                Transform howToPlayParentTransform = new GameObject("howToPlayParent").transform;
                howToPlayParentTransform.parent = textParent;

                howToPlayParentTransform.ResetLocal ();

                howToPlayParentTransform.transform.localPosition = new Vector3(-4.35f, 1.54f, 5.64f);

                TextObject canTheseSquares = CreateText ("Can these squares", FontType.CorbertRegular);
                canTheseSquares.transform.parent = howToPlayParentTransform;
                canTheseSquares.transform.localPosition = new Vector3 (0f, 0.644f, 0.0f);
                // MiddleLeft anchoring makes each word's local x its left edge, so later words are
                // placed by x offsets along the same line (for example 1.887 and 2.894 on the
                // first line) at the same y of 0.644. The 0.25 * 0.3 factor gives a local scale of
                // 0.075.
                canTheseSquares.textMesh.anchor = TextAnchor.MiddleLeft;
                canTheseSquares.textMesh.fontSize = 100;
                canTheseSquares.transform.localScale = Vector3.one * 0.25f * 0.3f;
                canTheseSquares.GenerateFadeMovementShow (appearTime, 0.4f, Ease.OutCubic, Ease.OutCubic, appearDirection, appearReturnDirection);

                TextObject these = CreateText ("these", FontType.CorbertRegular);
                // Copies the first word's text settings onto this word; its local position is then
                // overwritten to place it further along the line.
                CopyTextProperties (canTheseSquares, these);
                these.transform.localPosition = new Vector3 (1.887f, 0.644f, 0.0f);
                these.GenerateFadeMovementShow (appearTime, 0.4f, Ease.OutCubic, Ease.OutCubic, appearDirection, appearReturnDirection);

                TextObject squares = CreateText ("squares", FontType.CorbertRegular);
                CopyTextProperties (canTheseSquares, squares);
                squares.transform.localPosition = new Vector3 (2.894f, 0.644f, 0.0f);
                squares.GenerateFadeMovementShow (appearTime, 0.4f, Ease.OutCubic, Ease.OutCubic, appearDirection, appearReturnDirection);

                #endregion

                #region make you feel like this?

                Transform makeYouFeelLikeThisTransform = new GameObject("makeYouFeelLikeThis").transform;
                makeYouFeelLikeThisTransform.parent = textParent;

                makeYouFeelLikeThisTransform.ResetLocal ();

                makeYouFeelLikeThisTransform.transform.localPosition = new Vector3(-3.39f, -0.99f, 6.10f);

                TextObject makeYouFeelLikeThis = CreateText ("make you feel like this?", FontType.CorbertRegular);
                makeYouFeelLikeThis.transform.parent = makeYouFeelLikeThisTransform;
                makeYouFeelLikeThis.transform.localPosition = new Vector3 (0f, 0.644f, 0.0f);
                makeYouFeelLikeThis.textMesh.anchor = TextAnchor.MiddleLeft;
                makeYouFeelLikeThis.textMesh.fontSize = 100;
                makeYouFeelLikeThis.transform.localScale = Vector3.one * 0.25f * 0.3f;
                makeYouFeelLikeThis.GenerateFadeMovementShow (appearTime, 0.4f, Ease.OutCubic, Ease.OutCubic, appearDirection, appearReturnDirection);

                TextObject you = CreateText ("you", FontType.CorbertRegular);
                CopyTextProperties (makeYouFeelLikeThis, you);
                you.transform.localPosition = new Vector3 (1.078f, 0.644f, 0.0f);
                you.GenerateFadeMovementShow (appearTime, 0.4f, Ease.OutCubic, Ease.OutCubic, appearDirection, appearReturnDirection);

                TextObject feel = CreateText ("feel", FontType.CorbertRegular);
                CopyTextProperties (makeYouFeelLikeThis, feel);
                feel.transform.localPosition = new Vector3 (1.951f, 0.644f, 0.0f);
                feel.GenerateFadeMovementShow (appearTime, 0.4f, Ease.OutCubic, Ease.OutCubic, appearDirection, appearReturnDirection);

                TextObject like = CreateText ("like", FontType.CorbertRegular);
                CopyTextProperties (makeYouFeelLikeThis, like);
                like.transform.localPosition = new Vector3 (1.951f, 0.644f, 0.0f);
                like.GenerateFadeMovementShow (appearTime, 0.4f, Ease.OutCubic, Ease.OutCubic, appearDirection, appearReturnDirection);

                TextObject thisSentence = CreateText ("this?", FontType.CorbertRegular);
                CopyTextProperties (makeYouFeelLikeThis, thisSentence);
                thisSentence.transform.localPosition = new Vector3 (1.951f, 0.644f, 0.0f);
                thisSentence.GenerateFadeMovementShow (appearTime, 0.4f, Ease.OutCubic, Ease.OutCubic, appearDirection, appearReturnDirection);

                #endregion

                

                // Countdown circle with five stages, scaled by 6 and tinted with the palette's
                // special color; OnNextStep later sets its current stage.
                stepsCircle = CountDownCircle.GenerateObject();
                stepsCircle.name = "Steps Circle";
                stepsCircle.borderMode = CountDownCircle.BorderMode.ToEmpty;
                stepsCircle.transform.position = new Vector3(0.9147f, -1.5129f, 3.6940f);
                stepsCircle.transform.localScale = Vector3.one * 6;
                stepsCircle.SetColor (StyleManager.Get().GetSpecialColor());
                stepsCircle.SetNumStages (5);
                stepsCircle.UpdateForegroundText();
                // Wrapping UpdateCountDown in a WrapAction lets the wrapped action be replaced for
                // each step while the wrapper object stays the same.
                updateCountDownAction = new WrapAction (stepsCircle.UpdateCountDown ());
                stepsCircle.borderCircle.gameObject.SetActive(true);

                // Groups showing the circle with filling its border to 0.31 counterclockwise, so
                // both run together.
                ActionParallelList showStepsAction = new ActionParallelList();
                showStepsAction.Add(stepsCircle.Show());
                showStepsAction.Add(new Circle.FillCircleAction(stepsCircle.borderCircle, 0.31f, RotationDirection.CounterClockWise));

                #region BUTTON_YPLAYERA
                // Arrow shape tinted with the palette's special color and turned a quarter turn
                // about the z axis.
                GenericShape arrow = GenericShape.GenerateGameObject();
                arrow.name = "yepa";
                arrow.SetArrowMode(20.44f, 2.054f, 1, 2.168f, 8, Vector2.right * 5);
                arrow.transform.Rotate(Vector3.back * 90);
                arrow.transform.position = new Vector3(4.18f, 0, 3.45f);
                arrow.color = StyleManager.currentPalette.special;
                #endregion

                // Hide actions for the caption words are grouped per line, so one action can hide
                // a whole line.
                ActionParallelList hideCanTheseSquaresThese = new ActionParallelList();
                hideCanTheseSquaresThese.Add(canTheseSquares.Hide());
                hideCanTheseSquaresThese.Add(these.Hide());
                hideCanTheseSquaresThese.Add(squares.Hide());

                ActionParallelList hideMakeYouFeelLikeYouThisThis = new ActionParallelList();
                hideMakeYouFeelLikeYouThisThis.Add(makeYouFeelLikeThis.Hide());
                hideMakeYouFeelLikeYouThisThis.Add(thisSentence.Hide());

                #region powHandler

                // The node has no parent, so its localPosition equals its world position.
                m_powHandler = new GameObject ("pow handler").transform;
                m_powHandler.localPosition = new Vector3 (-17, 25.41f, -128f);

                // Centres the players with 1.65 units between them over 0.2 s; it is the first
                // action of the start sequence.
                PlacePlayersOnCenter placePlayersOnCenter = new PlacePlayersOnCenter ();
                placePlayersOnCenter.overrideSpaceBetweenPlayers = 1.65f;
                placePlayersOnCenter.moveTime = 0.2f;

                // Builds staggered entries. With distance 0.85, startX begins at -1.275, so four
                // players land at x -1.275, -0.425, 0.425 and 1.275, centred on 0 at y 0.24. Each
                // rises from 2 units below and starts 0.12 s after the previous one (0, 0.12,
                // 0.24, 0.36).
                ActionParallelList playersIn = new ActionParallelList ();
                float startDelay = 0f;
                float step = 0.12f;
                float appearTimeMax = 0.6f;
                float appearTimeMin = 0.6f;
                float distance = 0.85f;
                float startX = distance * -1.5f;
                float y = 0.24f;
                float z = 0;

                int numPlayers = PlayerManager.numPlayers;

                for (int i = 0; i < numPlayers; i++)
                {
                    Vector3 position = new Vector3 (startX, y, z);
                    Vector3 from     = position + Vector3.down * 2f;
                    startX += distance;

                    // appearTimeMax and appearTimeMin are both 0.6, so with two or more players
                    // the lerp gives 0.6 s for every player.
                    float factor = i / (float) (numPlayers - 1);
                    float playerAppearTime = Mathf.Lerp (appearTimeMax, appearTimeMin, factor);

                    // Showing and squaring each player run immediately at construction, not on the
                    // timeline; only the upward moves are scheduled.
                    PlayerManager.main.allPlayers [i].Show ().Execute ();
                    PlayerManager.main.allPlayers [i].ConvertToSquaredShape (0.2f).Execute ();
                    playersIn.AddWithDelay (new PositionInterpolation (PlayerManager.main.allPlayers [i].transform, from, position, playerAppearTime, Ease.OutBackSuperSuperLight), startDelay);
                    startDelay += step;
                }

                #endregion

                #region FH HEROA

                // The title is scaled to 3 and parked 5 units below the origin. Its label dodges
                // player index 3, so allPlayers must hold at least four entries.
                title = FlatHeroesTitle.GenerateGameObject ();
                title.transform.localScale = Vector3.one * 3;
                title.winnerSquare.SetScale (1);
                title.winnerSquare.Show ().Execute ();
                title.transform.position = Vector3.down * 5;
                title.labelPositionOffset = new Vector3 (0.56f, -0.31f, 0);
                title.textLabel.m_pointToBox.SetMaterial (ShaderUtils.transparentDiffuseMaterial);
                title.objectToDodge = PlayerManager.main.allPlayers [3].transform;
                title.dodgeRadius = 0.225f;
                title.labelFollowFactor = 16.4f;

                // Title entrance: it slides from 2.5 below the origin to 0.26 above it in 0.6 s
                // while showing, and the player entries start 0.5 s in.
                ActionParallelList flatHeroaOut = new ActionParallelList ();
                flatHeroaOut.Add (new PositionInterpolation (title.transform, Vector3.down * 2.5f, Vector3.up * 0.26f, 0.6f, Ease.OutQuad));
                flatHeroaOut.Add (title.Show ());
                flatHeroaOut.AddWithDelay (playersIn, 0.5f);

                #endregion

                // The game enters the InGame state at construction, before any scheduled action
                // runs.
                new Game.SetStateAction (Game.State.InGame).Execute ();

                #region Start Sequence

                // Timeline in seconds from the start of the list: centring at 0, HackStuff at 2.0
                // with the clip 0.03 s earlier at 1.97, and the first caption line at 2.1.
                // HackStuff runs again with the player entries at 2.74, and the second line shows
                // at 3.54. The arrow and an empty ActionList follow at 4.84, after increments of
                // 0.12, 0.14, 0.8, 0.12 and 0.12.
                appearDelay = 0f;

                Add (placePlayersOnCenter);

                appearDelay += 2f;

                AddWithDelay (new DelegateAction (HackStuff), appearDelay);
                AddWithDelay (new SoundPlayAction (introClipAudioSource), appearDelay - 0.03f);

                appearDelay += 0.1f;

                AddWithDelay (canTheseSquares.Show (), appearDelay);

                // Increments with no action after them still push later entries back; removing one
                // moves everything after it earlier.
                appearDelay += 0.12f;

                appearDelay += 0.12f;

                appearDelay += 0.4f;
                // The second HackStuff call repeats the same camera, wall and player assignments
                // at the moment the player entries start.
                AddWithDelay (new DelegateAction (HackStuff), appearDelay);

                AddWithDelay (playersIn, appearDelay);
            
                appearDelay += 0.8f;

                AddWithDelay (makeYouFeelLikeThis.Show (), appearDelay);

                appearDelay += 0.12f;

                appearDelay += 0.14f;


                appearDelay += 0.8f;

                appearDelay += 0.12f;

                appearDelay += 0.12f;

                #region Arrow

                AddWithDelay (arrow.Show (), appearDelay);

                #endregion

                ActionList showStepsAndArrowsAction = new ActionList ();
                AddWithDelay (showStepsAndArrowsAction, appearDelay);

                #endregion

            }

            /// <summary>
            /// Forces the presentation state. It sets the camera z to -9.55 through both the camera
            /// manager and the camera itself, mutes music through userVolume and hides the
            /// renderers of walls 0 to 3. Each player is then reset to a frozen, upright icon with
            /// movement off.
            /// </summary>
            void HackStuff  ()
            {
                    CameraManager.Get ().SetCameraPosition (Vector3.back * 9.55f);
                    Camera.main.transform.position = new Vector3 (Camera.main.transform.position.x, Camera.main.transform.position.y, -9.55f);

                    MusicManager.Get ().userVolume = 0f;

                ScenarioArea scenarioArea = Game.Get().GetScenarioArea();

                scenarioArea.GetWall(0).ActivateRenderer(false);
                scenarioArea.GetWall(1).ActivateRenderer(false);
                scenarioArea.GetWall(2).ActivateRenderer(false);
                scenarioArea.GetWall(3).ActivateRenderer(false);

                // Row spacing of 0.6 starting at -0.9 puts four players at x -0.9, -0.3, 0.3 and
                // 0.9, at y -2.853 (-0.853 plus 2 down).
                float distance = 0.6f;
                float startX = distance * -1.5f;
                float playerY = -0.853f;
                float playerZ = 0;

                for (int i = 0; i < PlayerManager.numPlayers; i++)
                {
                    PlayerManager.main.allPlayers[i].transform.position = new Vector3 (startX, playerY, playerZ) + Vector3.down * 2;
                    PlayerManager.main.allPlayers[i].transform.rotation = Quaternion.identity;
                    PlayerManager.main.allPlayers[i].Freeze();
                    PlayerManager.main.allPlayers[i].SetMode (PlayerStats.Mode.Icon);
                    PlayerManager.main.allPlayers[i].c_playerMovement.SetMode (PlayerMovement.Mode.Off);
            
                    startX += distance;
                }
            }
        }

        partial class BiggerTrailer : ActionParallelList
        {
            float pickupAppear;

            int m_preloadedDataIndex;

            WrapAction updateCountDownAction;
            PlayerStats selectedPlayer;
            Triangle selectedArrow;
            Vector3 selectedArrowTargetPos;

            Transform textParent;

            FlatHeroesTitle title;

            ReplaysCarrousel    m_replaysCarrousel;
            Transform m_pizzaAndFriendsParent;
            Transform m_powHandler;

            ActionParallelList hideSurviveAsManyLevels;
            ActionParallelList hidePauseGameText;
            ActionParallelList hideGetSomePizza;
            ActionParallelList m_cleanUpPizzaStuff;
            ActionParallelList m_pauseEffect;
            ActionParallelList m_unpauseEffect;
            PositionInterpolationRelative m_moveOutPauseBar;
            PositionInterpolationRelative m_moveInPauseBar;

            ActionParallelList m_playersJoinIn;

            ReplayScenario replayMissilesAndLaser;

            /// <summary>
            /// Created at field initialisation, so it already exists when the constructor places it
            /// in the sequence.
            /// </summary>
            ActionParallelList   resetFlashes = new ActionParallelList ();

            Transform firstStuffNode;
            int numeplays;
            bool slowMoOnDie;
            PaletteName previousPalette;

            ReplayScenario previuosReplayObject;
            AudioSource introClipAudioSource;
            int numSceneDies;

            int numScene;
            TextInfo textInfoDummy;

            /// <summary>
            /// Sets the whole scene up at construction and queues one ActionList whose parts run in
            /// turn: HackStuff, resetFlashes, PlayIntroClip, the character intro, the sound pair,
            /// flashes and credits.
            /// </summary>
            public BiggerTrailer()
            {
                GameObject audioObject = new GameObject();
                
                AudioSource clipAudioSource = audioObject.AddComponent<AudioSource>();
                // The song source starts 1.05 s into its clip when played.
                AudioClip clipAudioClip = Resources.Load ("promotion/trailer/Trailer August - Final Cut 6 - Just song and New ending") as AudioClip;
                clipAudioSource.clip = clipAudioClip;
                clipAudioSource.time = 1.05f;

                MusicManager.Get ().userVolume = 0.0f;

                // A second source plays the noise clip at volume 0.3 as intro audio.
                AudioClip audioClip = Resources.Load ("promotion/trailer/Vinyl Noise 3") as AudioClip;

                GameObject introAudio = new GameObject("introAudio");
                introClipAudioSource = introAudio.AddComponent<AudioSource> ();
                introClipAudioSource.clip = audioClip;
                introClipAudioSource.volume = 0.3f;

                CameraManager.Get().shakeEnabled = false;

                StyleManager.Get ().LoadUnusedPalettes ();
                StyleManager.Get ().LoadPalette (11);

                // FindObjectOfType returns null when no ScenarioArea exists, and the next lines
                // dereference the result, so the scene must contain one.
                ScenarioArea scenarioArea = Object.FindObjectOfType<ScenarioArea> ();

                BackgroundFill.Get().mode = BackgroundFill.Mode.Innactive;
                scenarioArea.fitCamera = false;


                scenarioArea.c_scenarioPlatforms.PreCreatePlatforms (true);

                Game.Get ().SetMode (Game.Mode.Coop);

                EnemyManager.main.block = false;

                // Node parented to the main camera and reset, so anything under it moves with the
                // camera; GenerateHeroesAction attaches the icons to it and slides it.
                firstStuffNode = new GameObject ().transform;
                firstStuffNode.SetParentAndReset (Camera.main.transform);

                // This text root stays at the world origin with scale 0.55; it is not parented to
                // the camera.
                textParent = new GameObject ("text parent").transform;
                textParent.position = Vector3.zero;
                textParent.localScale =  Vector3.one * 0.55f;

                GameObject   dummy = new GameObject ();

                new Game.SetStateAction (Game.State.InGame).Execute ();

                // Sound step: the song action is wrapped in an ExecuteAction around a 0.45 s
                // DelayedAction and runs alongside a volume interpolation on the noise source.
                ActionParallelList sound = new ActionParallelList ();

                sound.Add (new ExecuteAction (new DelayedAction (new SoundPlayAction (clipAudioSource), 0.45f)));
                sound.Add (new VolumeInterpolation (introClipAudioSource, 0, 0.4f, Ease.Linear));

                ActionParallelList parallel = new ActionParallelList ();


                parallel.Add (new FinishTimeMultiplierAction (dummy));

                ActionList parallel2 = new ActionList ();

                parallel2.Add (new DelegateAction (HackStuff));
                parallel2.Add (resetFlashes);
                parallel2.Add (new DelegateAction (PlayIntroClip));
                parallel2.Add (GenerateHeroesAction ());
                parallel2.Add (sound);
                parallel2.Add (GenerateFlashesAction ());
                parallel2.Add (GenerateCreditsAction ());

                // Only parallel2 is added to this list.
                Add (parallel2);

                // OnPlayerDie is registered for player deaths from construction onward.
                DieAndRespawn.onSomePlayerDie.Subscribe (OnPlayerDie);
            }

            /// <summary>
            /// Builds the character introduction as one parallel action. Three icons are spread
            /// evenly across the screen, each followed by a label that rises 0.08 units and fades
            /// in from transparent accent color. The title shows at 0.8 s, and the camera-attached
            /// node slides into place.
            /// </summary>
            Action GenerateHeroesAction ()
            {
                Transform iconsParent = new GameObject ("icons").transform;

                TextMesh textDummy = Resources.Load ("simple3DTextLight", typeof(TextMesh)) as TextMesh;

                Color accentColor = StyleManager.Get ().GetSpecialColor ();
                Color transparentAccentColor = new Color (accentColor.r, accentColor.g, accentColor.b, 0);
                float horizontalMargin = 0.36f;
                float verticalMargin = 0.58f;

                float iconScale = 0.35f;

                Vector3 sourceTextPos = Vector3.down * 0.32f;
                Vector3 firstAppearDirection = new Vector3 (0, -0.08f, 0);

                // Labels are instantiated at (1000, 1000, 1000) and fully transparent, so they
                // stay out of sight until their position and color interpolations run.
                Vector3 destinyTextPos = Vector3.one * 1000f;
                float appearTime = 0.5f;
                Ease ease = Ease.OutCubic;
                int numCharacters = 3;

                TextMesh[] textMess = new TextMesh[numCharacters];

                textMess [0] = Object.Instantiate (textDummy, destinyTextPos, Quaternion.identity);
                textMess [0].text = "@RalneVio";
                textMess [0].color = transparentAccentColor;
                textMess [0].transform.localScale = Vector3.one * 0.016f;
                textMess [0].transform.parent = iconsParent;

                textMess [1] = Object.Instantiate (textDummy, destinyTextPos, Quaternion.identity);
                textMess [1].text = "@EldeVia";
                textMess [1].color = transparentAccentColor;
                textMess [1].transform.localScale = Vector3.one * 0.016f;
                textMess [1].transform.parent = iconsParent;

                textMess [2] = Object.Instantiate (textDummy, destinyTextPos, Quaternion.identity);
                textMess [2].text = "@Valrivel";
                textMess [2].color = transparentAccentColor;
                textMess [2].transform.localScale = Vector3.one * 0.016f;
                textMess [2].transform.parent = iconsParent;

                // Icons are spaced evenly inside a margin of 4% of screen width on each side. On a
                // 1920-pixel-wide screen the margin is 76.8 and the gap is (1920 - 153.6) / 4 =
                // 441.6, so the three icons sit at x 518.4, 960 and 1401.6, with the middle one
                // centred.
                float   initialIconX = (Screen.width * 0.04f);
                float   numIcons = numCharacters;
                float   iconSeparationX = (Screen.width - initialIconX * 2) / (numIcons + 1);

                RalneVioIcon ralneVioIcon = RalneVioIcon.GenerateGameObject ();
                // Screen points at 58% of screen height and 4.5 units in front of the camera
                // become world positions while iconsParent still sits at the world origin.
                ralneVioIcon.transform.position = Camera.main.ScreenToWorldPoint (new Vector3 (Screen.width * horizontalMargin, Screen.height * verticalMargin, 4.5f));
                ralneVioIcon.transform.position = Camera.main.ScreenToWorldPoint (new Vector3 (initialIconX + iconSeparationX, Screen.height * verticalMargin, 4.5f));
                ralneVioIcon.transform.localScale = Vector3.one * iconScale * 1.14f;
                ralneVioIcon.transform.parent = iconsParent;

                EldeViaIcon eldeViaIcon = EldeViaIcon.GenerateGameObject (EldeViaIcon.Version.v1);
                eldeViaIcon.transform.position = Camera.main.ScreenToWorldPoint (new Vector3 (Screen.width - Screen.width * horizontalMargin, Screen.height * verticalMargin, 4.5f)); 
                eldeViaIcon.transform.position = Camera.main.ScreenToWorldPoint (new Vector3 (initialIconX + iconSeparationX * 2, Screen.height * verticalMargin, 4.5f)); 
                eldeViaIcon.transform.localScale = Vector3.one * iconScale * 1.04f;
                eldeViaIcon.transform.parent = iconsParent;

                ValrivelIcon valrivelIcon = ValrivelIcon.GenerateGameObject (ValrivelIcon.Version.v1);
                valrivelIcon.transform.position = Camera.main.ScreenToWorldPoint (new Vector3 (initialIconX + iconSeparationX * 3, Screen.height * verticalMargin, 4.5f));
                valrivelIcon.transform.localScale = Vector3.one * iconScale * 1.08f;
                valrivelIcon.transform.parent = iconsParent;

                // Each label ends 0.32 below its icon and starts a further 0.08 below that.
                Vector3 firstPos0 = ralneVioIcon.transform.position + firstAppearDirection + sourceTextPos;
                Vector3 firstPos1 = eldeViaIcon.transform.position + firstAppearDirection + sourceTextPos;
                Vector3 firstPos2 = valrivelIcon.transform.position + firstAppearDirection + sourceTextPos;

                Vector3 destinyPos0 = ralneVioIcon.transform.position + sourceTextPos;
                Vector3 destinyPos1 = eldeViaIcon.transform.position + sourceTextPos;
                Vector3 destinyPos2 = valrivelIcon.transform.position + sourceTextPos;

                PositionInterpolation[] textMessageInterpolation = new PositionInterpolation[numCharacters];
                textMessageInterpolation [0] = new PositionInterpolation(textMess[0].transform, firstPos0, destinyPos0, appearTime, ease);
                textMessageInterpolation [1] = new PositionInterpolation(textMess[1].transform, firstPos1, destinyPos1, appearTime, ease);
                textMessageInterpolation [2] = new PositionInterpolation(textMess[2].transform, firstPos2, destinyPos2, appearTime, ease);


                // Parented under iconsParent with its scale reset to 2.5, so the title moves with
                // the icons when firstStuffNode slides.
                title = FlatHeroesTitle.GenerateGameObject();
                title.transform.localScale = Vector3.one * 3;
                title.winnerSquare.SetScale (1);
                title.winnerSquare.Show().Execute();
                title.transform.SetParentAndReset (iconsParent);
                title.transform.localPosition = new Vector3 (0, -1.25f, -10);
                title.transform.localScale =  Vector3.one * 2.5f;
                title.labelPositionOffset = new Vector3(0.56f, -0.31f, 0);
                title.textLabel.m_pointToBox.SetMaterial (ShaderUtils.transparentDiffuseMaterial);
                title.dodgeRadius = 0.225f;
                title.labelFollowFactor = 16.4f;

                // Delays accumulate: first icon at 0.04 s and its label at 0.44, second icon at
                // 0.74 and its label at 1.14, third icon at 1.44 and its label at 1.84. Each
                // label's move and fade start together and last 0.5 s.
                ActionParallelList bigAction = new ActionParallelList ();

                float delay = 0.04f;

                bigAction.Add(new DelayedAction(ralneVioIcon.Show(), delay));
                delay += 0.4f;
                bigAction.Add(new DelayedAction(textMessageInterpolation [0], delay));
                bigAction.Add(new DelayedAction(new TextMeshColorInterpolation(textMess [0], transparentAccentColor, accentColor, appearTime, ease), delay));
                delay += 0.3f;
                bigAction.Add(new DelayedAction(eldeViaIcon .Show(), delay));
                delay += 0.4f;
                bigAction.Add(new DelayedAction(textMessageInterpolation [1], delay));
                bigAction.Add(new DelayedAction(new TextMeshColorInterpolation(textMess [1], transparentAccentColor, accentColor, appearTime, ease), delay));
                delay += 0.3f;
                bigAction.Add(new DelayedAction(valrivelIcon .Show(), delay));
                delay += 0.4f;
                bigAction.Add(new DelayedAction(textMessageInterpolation [2], delay));
                bigAction.Add(new DelayedAction(new TextMeshColorInterpolation(textMess [2], transparentAccentColor, accentColor, appearTime, ease), delay));
                delay += 0.4f;

                // Assigning parent keeps iconsParent's world pose; the new local position then
                // shifts it, carrying icons, labels and title by that offset relative to the
                // camera-attached node.
                iconsParent.parent = firstStuffNode;
                iconsParent.localPosition = new Vector3 (-2.78f, 2.3f, 9.13f);

                Vector3 backPos = new Vector3 (2.8f, 0, 6.4f);
                // The node rises from 3 units below backPos to backPos over 6.2 s, starting at 0.2
                // s, so the group finishes settling 6.4 s into the action.
                bigAction.AddWithDelay (new PositionInterpolation(firstStuffNode, backPos + Vector3.down * 3, backPos, 6.2f, Ease.InOutSin), 0.2f);
                bigAction.AddWithDelay (title.Show (), 0.8f);

                return bigAction; 
            }
        }
    }
}
