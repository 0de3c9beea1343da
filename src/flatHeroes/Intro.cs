/*
 * Builds and runs the game's opening sequence as one singleton action list. The constructor
 * prepares the title logo and player squares, then queues these steps in order: the switch to the
 * Menu state, a parallel block that plays the background intro, the credits and the start screen
 * at staggered delays, and a short wait. After that it queues either the transition into the main
 * menu or, for the survival demo distribution, the transition straight into player selection. The
 * nested actions share the title logo, the player squares, the background fill and the main
 * camera. The start screen reaches back through Intro.Get() while starting, so Create must have
 * finished before the list runs.
 */
using System.Collections.Generic;
using UnityEngine;
using lemon;
using lemon.flat;

namespace flatHeroes
{
    /// <summary>
    /// Singleton action list whose whole content is queued in the private constructor, so the
    /// instance is complete as soon as Create returns.
    /// </summary>
    public class Intro : ActionList
    {
        /// <summary>
        /// Set once by Create and returned by Get; it stays null until Create is first called.
        /// </summary>
        private static Intro ms_instance = null;

        /// <summary>
        /// Queued after the menu transition and the update message in the non-demo branch, so
        /// actions added to it elsewhere run when the menu is entered; the constructor itself adds
        /// nothing to it.
        /// </summary>
        public lemon.ActionParallelList onEnterMenu = new lemon.ActionParallelList();

        /// <summary>
        /// Collects objects to destroy one second after the menu or player transition;
        /// ShowStartScreenAction adds its start button here through Intro.Get().
        /// </summary>
        public DestroyBunchOfGameObjects destroyIntroObjects;
        /// <summary>
        /// Shared by the start screen, the menu, player selection and palette changes; it is
        /// created inactive and only activated by ShowStartScreenAction.OnStart.
        /// </summary>
        public FlatHeroesTitle titleLogo;

        // Constructor (it's a singleton class so constructor is private)
        private Intro() : base()
        {
            // Name of the action list.
            name = "intro";
            

            // The survival demo gets a title with the demo label text and a label follow factor of
            // 12; every other distribution uses the default title.
            if( Publishing.Get().distribution == Publishing.Distribution.SurvivalDemo ) {
                titleLogo = FlatHeroesTitle.GenerateGameObject(
                    style: StyleManager.titleStyle,
                    withoutO: false,
                    labelText: FlatHeroesTitle.LabelText.SurvivalDemo
                );
                titleLogo.labelFollowFactor = 12f;
            } else {
                titleLogo = FlatHeroesTitle.GenerateGameObject();
            }
            
            // Both the logo and its winner square start hidden; the start screen activates only
            // the logo and registers the winner square's mesh for palette changes.
            titleLogo.gameObject.SetActive( false );
            titleLogo.winnerSquare.gameObject.SetActive( false );
            
            // The same player objects become icon squares on the start screen; the loop assumes
            // allPlayers holds at least numPlayers entries.
            PlayerStats[] playerSquares = Game.playerManager.allPlayers;

            for( int i = 0; i < PlayerManager.numPlayers; ++i ) {
                playerSquares[i].SetMode( PlayerStats.Mode.Icon );
                playerSquares[i].allowPaletteRotate = true;
                playerSquares[i].Reparent();
            }

            // Created before any nested action runs, because ShowStartScreenAction.OnStart adds
            // the start button to it via Intro.Get().
            destroyIntroObjects = new DestroyBunchOfGameObjects();

            // One shared instance is queued in both branches below, so the one-second delayed
            // destruction follows whichever transition the distribution uses.
            Action destroyObjectsAfterTransition = new ExecuteAction(
                new DelayedAction(
                    action: destroyIntroObjects,
                    delay: 1f
                )
            );

            ActionParallelList enableMenu_to_activeGame = new ActionParallelList();

            // First step of the list: the game is in the Menu state before any intro visuals play.
            Add( new Game.SetStateAction( Game.State.Menu ) );

            // Player selection and the menu are built from the same logo and squares here, before
            // the branches below queue GameMenu.GetAction, GameMenu.menuToPlayersTransition and
            // PlayerSelectionAction.Get().
            PlayerSelectionAction.Create(titleLogo, playerSquares);
            GameMenu.Init(titleLogo, playerSquares);

            // Registering the squares and the logo lets every later palette change, manual or
            // automatic, recolor them.
            ChangeColorPaletteAction.Get().SetPlayers(playerSquares);
            ChangeColorPaletteAction.Get().AddLemonObject( titleLogo );

            //// show logo
            float unitySplashExtraDelay = Game.Get().unitySplashScreenActive ? 0.3f : 0f;
            
            // Both flags are fixed to true, so only the background slide branch runs. The start
            // screen then appears at 3.9 s, plus 0.3 s if the Unity splash screen was active, plus
            // the 0.3 s translation delay. Example: with the splash active, totalStartScreenTime =
            // 3.9 + 0.3 + 0.3 = 4.5 s; without it, 4.2 s.
            bool useFakeBoot = true;
            bool showLogo = true;
            float totalStartScreenTime = 3.9f + unitySplashExtraDelay;
            float traslationDelay = 0f;

            // Parallel block: every delay given to AddWithDelay below is measured from the moment
            // this block starts, not from the end of the previous child.
            ActionParallelList logo = new ActionParallelList();
            if( showLogo ) {
                // Logo showup
                if(useFakeBoot) {
                    // The background slide lasts bringBackgroundTime (0.4 s), while the credits
                    // start at the 0.3 s translation delay, so the two overlap by 0.1 s.
                    logo.Add( new ChangeBackgroundPosAndReset() );
                    traslationDelay = 0.3f;
                    totalStartScreenTime += traslationDelay;
                } else {
                    // Alternative path: the credits wait for 90% of the logo time, e.g. 4.5 * 0.9
                    // = 4.05 s, and the start screen moves back by the same amount.
                    ShowParallelCiclesLogo showParallelCiclesLogo = new ShowParallelCiclesLogo();
                    logo.Add( showParallelCiclesLogo );
                    traslationDelay = showParallelCiclesLogo.logoTime * 0.9f;
                    totalStartScreenTime += traslationDelay;
                }
            }

            // by
            logo.AddWithDelay(
                new ShowInitCreditsAction(),
                traslationDelay
            );

            // The start screen begins well after the credits start; with the values above, the
            // credits start at 0.3 s and the start screen at 4.2 s (4.5 s with the splash).
            logo.AddWithDelay(
                new ShowStartScreenAction(titleLogo, playerSquares),
                totalStartScreenTime
            );

            // The sequential list waits on the whole parallel block and then on a further 0.4 s
            // before the branch-specific steps.
            Add( logo );
            Add( new WaitAction(0.4f) );
                
            // Non-demo path: the menu transition, the delayed cleanup, the update message on
            // non-final builds, the onEnterMenu hook, and finally the menu action itself.
            if( Publishing.Get().distribution != Publishing.Distribution.SurvivalDemo ) {
                //// go to menu.
                Add( new GoMenuTransitionAction( titleLogo, playerSquares, GoMenuTransitionAction.ComeFrom.Intro ) );

                //// destroy stuff after transition
                Add( destroyObjectsAfterTransition );
                
                // The new-version pop-up is queued for every build except Final.
                if( Publishing.Get().build != Publishing.Build.Final ) {
                    Add( new PopUpMessageNewVersion.ShowUpdateMessage() );
                }

                // Runs after the transition and the optional update message, so hooked actions see
                // the menu already in place.
                Add( onEnterMenu );

                // The menu action is the last step of the intro list on this path.
                Add( GameMenu.GetAction() );

            } else {
                // Demo path: hide the title label, move from the menu layout to the players, clean
                // up, then hand control to player selection, skipping the main menu entirely.
                Add( titleLogo.textLabel.Hide() );
                Add( GameMenu.menuToPlayersTransition );
                Add( destroyObjectsAfterTransition );
                Add( enableMenu_to_activeGame );

                Add( PlayerSelectionAction.Get() );

                // Runs immediately during construction, not when the queued steps reach this
                // point.
                titleLogo.SetMode( FlatHeroesTitle.Mode.TextLabel );
            }

            // Outside the demo, the fast-forward icon first targets this whole list; the start
            // screen later retargets it to its own appear sequence, and clears it when that
            // sequence ends.
            if ( Publishing.Get().distribution != Publishing.Distribution.SurvivalDemo ) {
                FastForwardIconManager.Get().SetTarget( this );
            }
        }

        /// <summary>
        /// Only the first call creates the instance; later calls keep the existing one, so the
        /// constructor's side effects on the player squares and the palette changer happen once.
        /// </summary>
        public static void Create() {
            if( ms_instance == null ) {
                ms_instance = new Intro();
            }
        }

        /// <summary>
        /// Returns null until Create has been called.
        /// </summary>
        public static Intro Get() {
            return ms_instance;
        }

        /// <summary>
        /// Logo intro: shows the logo as a child of the main camera over a solid clear color, moves
        /// it along z for logoTime, and brings the background fill back near the end, which also
        /// destroys the logo.
        /// </summary>
        class ShowParallelCiclesLogo : ActionParallelList
        {
            CalreMexLogo m_logo;

            /// <summary>
            /// Total length of the logo step; the movement lasts 0.2 s less, matching the 0.2 s
            /// delay before the logo is shown.
            /// </summary>
            public float logoTime = 4.5f;
                    
            public Color backgroundColor = Color.white;

            public ShowParallelCiclesLogo() : base() {
                // The two z values bound the logo's movement away from the camera: 3.53 to 4.31.
                Vector3 initialPos = new Vector3(0f, 0f, 3.53f);
                Vector3 endPos = new Vector3(0f, 0f, 4.31f);
                
                // Created and parented to the main camera in the constructor, 8 units forward, so
                // the logo exists as soon as this action is built.
                m_logo = CalreMexLogo.GenerateGameObject( CalreMexLogo.Version.v0);
                m_logo.transform.SetParentAndReset( Camera.main.transform ); 
                m_logo.transform.localPosition = Vector3.forward * 8f;
                
                GameObject backgroundFill = BackgroundFill.Get().gameObject;
                // Built with the logo as objectToDestroy, so the logo object is destroyed once the
                // background has been brought back.
                Action positionBackground = new ChangeBackgroundPosAndReset( m_logo.gameObject );
                
                ActionParallelList sequence = new ActionParallelList();
                sequence.Add( new ActivateGameObject( backgroundFill, true ) );
                sequence.Add( positionBackground );

                // The camera clears to a solid color so the logo is seen over backgroundColor.
                Add(
                    new SetCameraClearFlags( Camera.main, CameraClearFlags.Color)
                );
                
                Add( new SetCameraBackgroundColor( Camera.main, backgroundColor ) );

                // Moves the logo for logoTime − 0.2 s = 4.3 s with a cubic ease-out.
                Add( 
                    new PositionInterpolation(
                        target: m_logo.transform,
                        start: initialPos,
                        end: endPos,
                        time: logoTime - 0.2f,
                        style: Ease.OutCubic
                    )
                );

                AddWithDelay( m_logo.Show(), 0.2f );

                // Keeps this parallel list running for the full logoTime even though the other
                // children finish earlier.
                Add( new WaitAction( logoTime ) );
                // Starts the background return bringBackgroundTime before the wait ends: 4.5 − 0.4
                // = 4.1 s, so it finishes together with the 4.5 s wait.
                AddWithDelay( positionBackground, logoTime - ChangeBackgroundPosAndReset.bringBackgroundTime );
            }
        }

        /// <summary>
        /// Slides the background fill up from an offset, optionally destroys a given object,
        /// restores the camera clear flags captured at construction, then puts the background back
        /// at its original local position.
        /// </summary>
        class ChangeBackgroundPosAndReset : ActionList
        {
            /// <summary>
            /// Duration of the slide; the logo intro also uses it to schedule this action so it
            /// ends on time.
            /// </summary>
            public static float bringBackgroundTime = 0.4f;
            
            /// <summary>
            /// Without an object to destroy, only the background slide and the restore steps are
            /// queued.
            /// </summary>
            public ChangeBackgroundPosAndReset() : this( null ) {}
            public ChangeBackgroundPosAndReset( GameObject objectToDestroy ) : base() {
                GameObject backgroundGo = BackgroundFill.Get().gameObject;

                // The original position is captured before the offset is applied, so the final
                // step can return the background to where it was.
                Vector3 originalBackgroundPos = backgroundGo.transform.localPosition;
                Vector3 offsetBackgroundPos = new Vector3(0f, -40.55f, 2f);
                Vector3 targetBackgroundPos = new Vector3(0f, -39.46f, 2f);

                // Applied immediately in the constructor, not when the action runs, so building
                // this action moves the background at once.
                backgroundGo.transform.localPosition = offsetBackgroundPos;

                // Captured at construction, before any action changes the flags, and restored
                // after the slide.
                CameraClearFlags initialClearFlags = Camera.main.clearFlags;
        
                // Moves the background 1.09 units up (y from −40.55 to −39.46) over 0.4 s with a
                // quadratic ease-out.
                Add( new PositionInterpolation(
                    target: backgroundGo.transform,
                    start: offsetBackgroundPos,
                    end: targetBackgroundPos,
                    time: bringBackgroundTime,
                    style: Ease.OutQuad
                ));

                // Null-checked, so the parameterless constructor adds no destroy step.
                if( objectToDestroy != null ) {
                    Add( new DestroyGameObject( objectToDestroy ) );
                }

                Add( new SetCameraClearFlags( Camera.main, initialClearFlags ) );
                // Final step: the background returns to the local position it had when this action
                // was built.
                Add( new SetPositionAction( backgroundGo.transform, originalBackgroundPos, true));
            }
        }

        /// <summary>
        /// Credits: on start it plays the intro song layer solo, then creates three text labels and
        /// three icons spread across the screen. Each icon appears, followed by its fading and
        /// rising label; after a wait all six move upward, and everything is destroyed on finish.
        /// </summary>
        class ShowInitCreditsAction : ActionList
        {
            /// <summary>
            /// Loaded by resource name in the constructor and used as the template for all three
            /// labels.
            /// </summary>
            TextMesh m_textPrefab;
            /// <summary>
            /// One label per icon, in the same order as the icons and their position variables.
            /// </summary>
            TextMesh[] m_awesomeGuys;

            RalneVioIcon       m_ralneVioIcon;
            EldeViaIcon      m_eldeViaIcon;
            ValrivelIcon         m_valrivelIcon;

            public ShowInitCreditsAction() : base() {
                m_textPrefab = Resources.Load("simple3DTextLight", typeof(TextMesh)) as TextMesh;
            }
            /// <summary>
            /// All the objects and the whole timeline are built when the action starts, so they
            /// exist only between OnStart and OnFinish.
            /// </summary>
            protected override void OnStart() {
                // Constants
                Color regularColor                   = StyleManager.Get().GetSpecialColor();
                // Same color with zero alpha; the labels start with it so they are invisible until
                // their fade runs.
                Color transparentColor              = new Color(regularColor.r, regularColor.g, regularColor.b, 0f);

                // Fractions of screen width and height; only the height fraction survives into the
                // final icon positions.
                float iconsAbsoluteScreenPosX       = 0.36f;
                float iconsAbsoluteScreenPosY       = 0.58f;
                float iconsRelativeScale            = 0.35f;

                Vector3 awesomeGuysSeparation       = Vector3.down * 0.32f;
                Vector3 awesomeGuysOffset           = new Vector3( 0f, -0.08f, 0f );
                Vector3 textOvershoot               = new Vector3( 0f, 2f, 0f );

                // The labels are spawned far away at (1000, 1000, 1000) and stay there until their
                // first interpolation moves them under the icons.
                Vector3 offsetScreenPos             = Vector3.one * 1000f;

                float totalTime                     = 0.5f;
                Ease easeType                       = Ease.OutCubic;
                
            
                // main song music
                MusicManager.Get().Play();
                // Only the intro layer of the song plays during the credits.
                MusicManager.Get().ActivateSongLayerSolo( SongLayer.Type.Intro0 );
            
                // Text 1
                int awesomeGuysCount = 3;
                // Three labels, each set to transparent and scaled to 0.016 before any animation
                // runs.
                m_awesomeGuys = new TextMesh[awesomeGuysCount];
                
                m_awesomeGuys[0] = GameObject.Instantiate<TextMesh>( m_textPrefab, offsetScreenPos, Quaternion.identity );
                m_awesomeGuys[0].text = "@RalneVio";
                m_awesomeGuys[0].color = transparentColor;
                m_awesomeGuys[0].transform.localScale = Vector3.one * 0.016f;
                
                m_awesomeGuys[1] = GameObject.Instantiate<TextMesh>( m_textPrefab, offsetScreenPos, Quaternion.identity );
                m_awesomeGuys[1].text = "@EldeVia";
                m_awesomeGuys[1].color = transparentColor;
                m_awesomeGuys[1].transform.localScale = Vector3.one * 0.016f;

                m_awesomeGuys[2] = GameObject.Instantiate<TextMesh>( m_textPrefab, offsetScreenPos, Quaternion.identity );
                m_awesomeGuys[2].text = "@Valrivel";
                m_awesomeGuys[2].color = transparentColor;
                m_awesomeGuys[2].transform.localScale = Vector3.one * 0.016f;



                // Sequence
                float w = Camera.main.pixelWidth;
                float h = Camera.main.pixelHeight;

                // The icons are spread evenly over the width minus a 4% margin on each side.
                // Example: for 1920 px, margin 76.8, usable 1766.4, spacing 1766.4 / 4 = 441.6, so
                // the icons land at 518.4, 960 and 1401.6 px, with the middle one at screen
                // centre.
                float sidesOffsetPixelX             = w * 0.04f;
                float spaceUsablePixelX             = (w - 2f * sidesOffsetPixelX);
                float spaceBetweenIconsOffset       = spaceUsablePixelX / (awesomeGuysCount + 1);

                // Each icon is placed at 58% of screen height and 4.5 units from the camera, with
                // its own scale factor on top of 0.35.
                m_ralneVioIcon = RalneVioIcon.GenerateGameObject();
                m_ralneVioIcon.transform.position = Camera.main.ScreenToWorldPoint( new Vector3( w * iconsAbsoluteScreenPosX, h * iconsAbsoluteScreenPosY, 4.5f ) );
                m_ralneVioIcon.transform.position      = Camera.main.ScreenToWorldPoint( new Vector3( sidesOffsetPixelX + spaceBetweenIconsOffset, h * iconsAbsoluteScreenPosY, 4.5f ) );
                m_ralneVioIcon.transform.localScale    = Vector3.one * iconsRelativeScale * 1.14f;
                
                m_eldeViaIcon = EldeViaIcon.GenerateGameObject( EldeViaIcon.Version.v1 );
                m_eldeViaIcon.transform.position     = Camera.main.ScreenToWorldPoint( new Vector3( w - w * iconsAbsoluteScreenPosX, h * iconsAbsoluteScreenPosY, 4.5f ) );
                m_eldeViaIcon.transform.position = Camera.main.ScreenToWorldPoint( new Vector3( sidesOffsetPixelX + spaceBetweenIconsOffset * 2f, h * iconsAbsoluteScreenPosY, 4.5f ) );
                m_eldeViaIcon.transform.localScale   = Vector3.one * iconsRelativeScale * 1.04f;
                
                m_valrivelIcon = ValrivelIcon.GenerateGameObject( ValrivelIcon.Version.v1 );
                m_valrivelIcon.transform.position        = Camera.main.ScreenToWorldPoint( new Vector3( sidesOffsetPixelX + spaceBetweenIconsOffset * 3f, h * iconsAbsoluteScreenPosY, 4.5f ) );
                m_valrivelIcon.transform.localScale      = Vector3.one * iconsRelativeScale * 1.08f;

                // Labels start 0.32 below their icon plus a further 0.08 lower, and end 0.32 below
                // it, so each rises 0.08 units while it fades in.
                Vector3 ralneVioPos    = m_ralneVioIcon.transform.position + awesomeGuysOffset + awesomeGuysSeparation*1f;
                Vector3 eldeViaPos   = m_eldeViaIcon.transform.position + awesomeGuysOffset + awesomeGuysSeparation*1f;
                Vector3 valrivelPos      = m_valrivelIcon.transform.position + awesomeGuysOffset + awesomeGuysSeparation*1f;
                
                Vector3 ralneVioPos2   =  m_ralneVioIcon.transform.position + awesomeGuysSeparation*1f;
                Vector3 eldeViaPos2  =  m_eldeViaIcon.transform.position + awesomeGuysSeparation*1f;
                Vector3 valrivelPos2     = m_valrivelIcon.transform.position + awesomeGuysSeparation*1f;

                // One slide per label, each lasting totalTime (0.5 s) with a cubic ease-out.
                PositionInterpolation[] awesomeGuysTransition = new PositionInterpolation[awesomeGuysCount];
                awesomeGuysTransition[0] = new PositionInterpolation(
                    target: m_awesomeGuys[0].transform,
                    start: ralneVioPos, 
                    end: ralneVioPos2, 
                    time: totalTime, 
                    style: easeType
                );
                awesomeGuysTransition[1] = new PositionInterpolation(
                    target: m_awesomeGuys[1].transform,
                    start: eldeViaPos, 
                    end: eldeViaPos2, 
                    time: totalTime, 
                    style: easeType
                );
                awesomeGuysTransition[2] = new PositionInterpolation(
                    target: m_awesomeGuys[2].transform,
                    start: valrivelPos, 
                    end: valrivelPos2, 
                    time: totalTime, 
                    style: easeType
                );

                // Pause between the end of the appear sequence and the upward exit.
                WaitAction finalWait = new WaitAction( 0.8f );
                Ease iconScaleBackEaseType = Ease.InQuad;
                float overshootTime = 0.008f;

                // Moves all six objects 2 units up over 0.5 s with a quadratic ease-in; the icons
                // start after 0.038 s and the labels after 0.088 s, so the labels trail the icons.
                ActionParallelList removeScale = new ActionParallelList();
                removeScale.AddWithDelay(
                    new PositionInterpolation(
                        target:         m_ralneVioIcon.transform,
                        start:          m_ralneVioIcon.transform.position,
                        end:            m_ralneVioIcon.transform.position + textOvershoot,
                        time:           0.5f,
                        style:          iconScaleBackEaseType
                    ),
                    delay: 0.03f + overshootTime
                );
                
                removeScale.AddWithDelay(
                    new PositionInterpolation(
                        target:         m_eldeViaIcon.transform,
                        start:          m_eldeViaIcon.transform.position,
                        end:            m_eldeViaIcon.transform.position + textOvershoot,
                        time:           0.5f,
                        style:          iconScaleBackEaseType
                    ),
                    delay: 0.03f + overshootTime
                );

                removeScale.AddWithDelay(
                    new PositionInterpolation(
                        target:         m_valrivelIcon.transform,
                        start:          m_valrivelIcon.transform.position,
                        end:            m_valrivelIcon.transform.position + textOvershoot,
                        time:           0.5f,
                        style:          iconScaleBackEaseType
                    ),
                    delay: 0.03f + overshootTime
                );

                // The labels start from their settled positions rather than their current far-away
                // spawn point, because by the time this runs they have finished sliding.
                removeScale.AddWithDelay(
                    new PositionInterpolation(
                        target:         m_awesomeGuys[0].transform,
                        start:          ralneVioPos2, 
                        end:            ralneVioPos2 + textOvershoot, 
                        time:           0.5f,
                        style:          iconScaleBackEaseType
                    ),
                    delay: 0.08f + overshootTime
                );

                removeScale.AddWithDelay(
                    new PositionInterpolation(
                        target:         m_awesomeGuys[1].transform,
                        start:          eldeViaPos2, 
                        end:            eldeViaPos2 + textOvershoot, 
                        time:           0.5f,
                        style:          iconScaleBackEaseType
                    ),
                    delay: 0.08f + overshootTime
                );

                removeScale.AddWithDelay(
                    new PositionInterpolation(
                        target:         m_awesomeGuys[2].transform,
                        start:          valrivelPos2, 
                        end:            valrivelPos2 + textOvershoot, 
                        time:           0.5f,
                        style:          iconScaleBackEaseType
                    ),
                    delay: 0.08f + overshootTime
                );

                // Construct sequence
                ActionParallelList appearSequence = new ActionParallelList();
                // Running timeline offset. Without the splash: icon one at 0.04 s, label one at
                // 0.44, icon two at 0.74, label two at 1.14, icon three at 1.44, label three at
                // 1.84. With the splash, the background swap takes 0.04 and everything after it
                // shifts 0.3 s later.
                float delayTime = 0.04f;

                // Only after the Unity splash screen: the background colors are swapped with
                // paletteB set to the current palette before the first icon shows.
                if( Game.Get().unitySplashScreenActive ) {
                        
                    SwapBackgroundColor swapBackgroundColor = new SwapBackgroundColor();
                    swapBackgroundColor.paletteA = null;
                    swapBackgroundColor.paletteB = StyleManager.currentPalette;
                    
                    appearSequence.Add( new DelayedAction(
                        action: swapBackgroundColor,
                        delay: delayTime
                    ));
                    delayTime += 0.3f;
                }

                appearSequence.Add( new DelayedAction(
                    action: m_ralneVioIcon.Show(),
                    delay: delayTime
                ));

                delayTime += 0.4f;
                appearSequence.Add( new DelayedAction(
                    action: awesomeGuysTransition[0],
                    delay: delayTime
                ));

                // Each label's fade starts together with its slide and lasts the same 0.5 s, from
                // fully transparent to the special color.
                appearSequence.Add( new DelayedAction(
                    action: new TextMeshColorInterpolation(
                        target:             m_awesomeGuys[0],
                        start:              transparentColor,
                        end:                regularColor,
                        time:               totalTime,
                        style:              easeType
                    ),
                    delay: delayTime
                ));
                
                // Second
                delayTime += 0.3f;
                appearSequence.Add( new DelayedAction(
                    action: m_eldeViaIcon.Show(),
                    delay: delayTime
                ));
                
                delayTime += 0.4f;
                appearSequence.Add( new DelayedAction(
                    action: awesomeGuysTransition[1],
                    delay: delayTime
                ));

                appearSequence.Add( new DelayedAction(
                    action: new TextMeshColorInterpolation(
                        target:             m_awesomeGuys[1],
                        start:              transparentColor,
                        end:                regularColor,
                        time:               totalTime,
                        style:              easeType
                    ),
                    delay: delayTime
                ));
                
                // Third
                delayTime += 0.3f;
                appearSequence.Add( new DelayedAction(
                    action: m_valrivelIcon.Show(),
                    delay: delayTime
                ));
                
                delayTime += 0.4f;
                appearSequence.Add( new DelayedAction(
                    action: awesomeGuysTransition[2],
                    delay: delayTime
                ));

                appearSequence.Add( new DelayedAction(
                    action: new TextMeshColorInterpolation(
                        target:             m_awesomeGuys[2],
                        start:              transparentColor,
                        end:                regularColor,
                        time:               totalTime,
                        style:              easeType
                    ),
                    delay: delayTime
                ));


                delayTime += 0.4f;
        

        
                // Sequential order: the whole parallel appear block, the 0.8 s wait, the upward
                // exit, and then the camera clear flags set to a solid color.
                Add( appearSequence );
                Add( finalWait );
                Add( removeScale );

                Add(
                    new SetCameraClearFlags( Camera.main, CameraClearFlags.Color)
                );

                // Called after all children are queued, so the list begins with the full sequence
                // in place.
                base.OnStart();
            }

            /// <summary>
            /// The destroyed fields are only assigned in OnStart, so this relies on the action
            /// having started before it finishes.
            /// </summary>
            protected override void OnFinish() {
                base.OnFinish();
                
                GameObject.Destroy( m_ralneVioIcon.gameObject );
                GameObject.Destroy( m_eldeViaIcon.gameObject );
                GameObject.Destroy( m_valrivelIcon.gameObject ); 
                for( int i = 0; i < m_awesomeGuys.Length; ++i ) {
                    GameObject.Destroy( m_awesomeGuys[i].gameObject ); 
                }
            }
        }

        /// <summary>
        /// Start screen: on start it animates the title and player squares into the chosen layout,
        /// sets up the start button and hints, and runs its appear sequence independently. Each
        /// Step then handles palette changes, waits for a start press, and pulses the button border
        /// with the music.
        /// </summary>
        class ShowStartScreenAction : Action
        {
            /// <summary>
            /// Chooses where the title and squares land; m_layout defaults to CenteredA.
            /// </summary>
            public enum Layout {
                Original,
                CenteredA,
                CenteredB,
                Minimal
            }

            /// <summary>
            /// Active time in seconds at which the next automatic palette change is due; it starts
            /// at timeBetweenTransition and is advanced by that amount each time a change is
            /// triggered.
            /// </summary>
            float m_nextTransitionGoal;

            /// <summary>
            /// Seconds between automatic palette changes.
            /// </summary>
            public float timeBetweenTransition = 5f;

            FlatHeroesTitle m_textTitle;

            PopUpMessageConnectGamepad m_gamepadMessage;

            PlayerStats[] m_playerSquares;

            /// <summary>
            /// Latch: once a start press is seen it stays true, so a press made while the appear
            /// sequence is still playing is acted on as soon as the sequence ends.
            /// </summary>
            bool m_startPressed;

            Layout m_layout = Layout.CenteredA;

            /// <summary>
            /// Independently executed sequence of the title, squares, hints and button; start input
            /// is only accepted after it is no longer active.
            /// </summary>
            ActionList m_appearSequence;
            TextObject m_pressAButtonText;

            lemon.flat.ButtonIcon m_startButton;
            /// <summary>
            /// Size of the spectrum buffer passed to GetSpectrumData, which needs a power of two
            /// between 64 and 8192.
            /// </summary>
            int m_numSamples = 64;     
            float[] m_musicSamples;

            /// <summary>
            /// The press hint is only created for the survival demo and stays null otherwise; every
            /// later use of it is behind the same distribution check.
            /// </summary>
            public ShowStartScreenAction( FlatHeroesTitle titleLogo, PlayerStats[] playerSquares ) {
                m_textTitle = titleLogo;
                m_playerSquares = playerSquares;
                m_musicSamples = new float[m_numSamples];

                if( Publishing.Get().distribution == Publishing.Distribution.SurvivalDemo ) {
                    m_pressAButtonText = TextObject.GenerateObject( FontType.OpenSansLight);
                }
            }

            /// <summary>
            /// Builds and launches the appear sequence, then starts this action, which keeps
            /// running through Step until start is accepted.
            /// </summary>
            protected override void OnStart() {
                Camera camera = Camera.main;
                
                // get xy screen coordinates
                float w = camera.pixelWidth;
                float h = camera.pixelHeight;

                // delay 
                float transitionTime = 0.5f;

                // inital and end positions
                Vector3 offset = Vector3.down * 1f;

                // Placeholder target: the chosen layout overwrites it, and titleAnimation.end is
                // set from it further down.
                Vector3 titleTargePos = Vector3.zero;
                Vector3[] squareTargerPositions = new Vector3[PlayerManager.numPlayers];

                //// Move title inside screen viewport.
                m_textTitle.gameObject.SetActive ( true );

                // Built before the target is known; with useCurrentValueAsStart it starts from
                // wherever the title is when it runs, which is target plus offset once the code
                // below has placed it.
                PositionInterpolation titleAnimation = new PositionInterpolation(
                    m_textTitle.transform,
                    titleTargePos,
                    transitionTime,
                    Ease.OutCubic
                );
                titleAnimation.useCurrentValueAsStart = true;
            
                // The winner square's two-sided mesh joins the palette changer now that the title
                // is visible.
                ChangeColorPaletteAction.Get().AddTwoSided( m_textTitle.winnerSquare.sidedMesh );

                ActionParallelList appearSequence = new ActionParallelList();
                appearSequence.Add( titleAnimation );
                // Each layout spreads the squares with Vector3.Lerp at t = i / (numPlayers − 1),
                // e.g. 0, 1/3, 2/3 and 1 for four players, then pushes them down by the layout's
                // offset so they can rise into place.
                switch( m_layout ) {
                    case Layout.Original:
                        offset = Vector3.down * 1f;

                        float squareSide = 0.2f;
                        // Original layout: squares from 20% to 80% of screen width at 30% height,
                        // 2.5 units from the camera.
                        Vector3 initialSquarePos = camera.ScreenToWorldPoint( new Vector3( squareSide * w, 0.3f * h, 2.5f) );
                        Vector3 finalSquarePos = camera.ScreenToWorldPoint( new Vector3( (1f - squareSide) * w, 0.3f * h, 2.5f ) );

                        for( int i = 0; i < PlayerManager.numPlayers; ++i ) {
                            squareTargerPositions[i] = Vector3.Lerp(
                                initialSquarePos,
                                finalSquarePos,
                                (1f * i)/(PlayerManager.numPlayers-1)
                            );
                            m_playerSquares[i].transform.position = squareTargerPositions[i];
                            m_playerSquares[i].SetColor( StyleManager.Get().GetPlayerColour( i ), false );
                        }  


                        // The title's x follows the first square, shifted by 0.334, while its y
                        // and z come from 75% of screen height.
                        float stackTitleX = m_playerSquares[0].transform.position.x+0.334f;

                        Vector3 finalTitlePos = Camera.main.ScreenToWorldPoint( new Vector3( 0f, 0.75f* Screen.height, 2.5f ) ); 
                        titleTargePos = new Vector3( stackTitleX, finalTitlePos.y, finalTitlePos.z );
            
                        PositionInterpolation[] squareAnimations = new PositionInterpolation[PlayerManager.numPlayers];
                    
                        for( int i = 0; i < PlayerManager.numPlayers; ++i ) {

                            // texts and squares are transparent at start
                            m_playerSquares[i].SetColor( StyleManager.Get().GetPlayerColour( i ), false );
                            
                            Vector3 offsetortedPos = squareTargerPositions[i] + offset;
                            m_playerSquares[i].transform.position = offsetortedPos;

                            // animations
                            Action sponge = squareAnimations[i];
                        
                            appearSequence.Add(
                                new DelayedAction(
                                    sponge,
                                    delay: 0.08f * i + 0.1f
                                )
                            );
                        }
                        break;
                    
                    case Layout.CenteredA: {
                        // CenteredA: squares start 3 units below their targets and rise over 0.7 s
                        // (0.5 × 1.4) with delays of 0.15, 0.19, 0.23 s and so on per player.
                        offset = Vector3.down * 3f;

                        Vector3 squareLayoutPosA = new Vector3( -0.9497769f, 0.07502569f, -9f );
                        Vector3 squareLayoutPosB = new Vector3( 0.9497769f, 0.07502569f, -9f );

                        for( int i = 0; i < PlayerManager.numPlayers; ++i ) {
                            squareTargerPositions[i] = Vector3.Lerp(
                                squareLayoutPosA,
                                squareLayoutPosB,
                                (1f * i)/(PlayerManager.numPlayers-1)
                            );
                            m_playerSquares[i].transform.position = squareTargerPositions[i];
                        }


                        // Title centred horizontally at 64% of screen height and 3.2 units deep;
                        // the demo raises it to 67% to make room for its label.
                        titleTargePos = Camera.main.ScreenToWorldPoint( new Vector3( 0.5f * w, 0.64f* h, 3.2f ) ); 
                        if( Publishing.Get().distribution == Publishing.Distribution.SurvivalDemo ) {
                            titleTargePos = Camera.main.ScreenToWorldPoint( new Vector3( 0.5f * w, 0.67f * h, 3.2f ) ); 
                        }

                        for( int i = 0; i < PlayerManager.numPlayers; ++i ) {

                            // texts and squares are transparent at start
                            m_playerSquares[i].SetColor( StyleManager.Get().GetPlayerColour( i ), false );
                            
                            Vector3 offsetortedPos = squareTargerPositions[i] + offset;
                            m_playerSquares[i].transform.position = offsetortedPos;

                            // animations
                            Action sponge = new PositionInterpolation(
                                target: m_playerSquares[i].transform,
                                start: offsetortedPos,
                                end: squareTargerPositions[i],
                                time: transitionTime*1.4f,
                                style: Ease.OutBackSuperSuperLight
                            );
                            
                            appearSequence.Add(
                                new DelayedAction(
                                    sponge,
                                    delay: 0.04f * i + 0.15f));
                        }
                        }
                        break;
                    
                    case Layout.CenteredB: {
                        // CenteredB matches CenteredA except for a 4-unit offset and a 0.6 s rise
                        // (0.5 × 1.2).
                        offset = Vector3.down * 4f;

                        Vector3 squareLayoutPosA = new Vector3( -0.9497769f, 0.07502569f, -9f );
                        Vector3 squareLayoutPosB = new Vector3( 0.9497769f, 0.07502569f, -9f );

                        for( int i = 0; i < PlayerManager.numPlayers; ++i ) {
                            squareTargerPositions[i] = Vector3.Lerp(
                                squareLayoutPosA,
                                squareLayoutPosB,
                                (1f * i)/(PlayerManager.numPlayers-1)
                            );
                            m_playerSquares[i].transform.position = squareTargerPositions[i];
                        }


                        titleTargePos = Camera.main.ScreenToWorldPoint( new Vector3( 0.5f * w, 0.64f* h, 3.2f ) ); 
                        for( int i = 0; i < PlayerManager.numPlayers; ++i ) {

                            // texts and squares are transparent at start
                            m_playerSquares[i].SetColor( StyleManager.Get().GetPlayerColour( i ), false );
                            
                            Vector3 offsetortedPos = squareTargerPositions[i] + offset;
                            m_playerSquares[i].transform.position = offsetortedPos;

                            // animations
                            Action sponge = new PositionInterpolation(
                                target: m_playerSquares[i].transform,
                                start: offsetortedPos,
                                end: squareTargerPositions[i],
                                time: transitionTime*1.2f,
                                style: Ease.OutBackSuperSuperLight
                            );
                            
                            appearSequence.Add(
                                new DelayedAction(
                                    sponge,
                                    delay: 0.04f * i + 0.15f));
                        }
                        }
                        break;

                    // Minimal uses fixed world positions for both the squares and the title
                    // instead of screen-derived ones.
                    case Layout.Minimal: {
                        offset = Vector3.down * 3f;

                        Vector3 squareLayoutPosA = new Vector3( 0.54f,  0.3f, -8.68f );
                        Vector3 squareLayoutPosB = new Vector3( 2.2f, 0.3f, -8.68f );

                        for( int i = 0; i < PlayerManager.numPlayers; ++i ) {
                            squareTargerPositions[i] = Vector3.Lerp(
                                squareLayoutPosA,
                                squareLayoutPosB,
                                (1f * i)/(PlayerManager.numPlayers-1)
                            );
                            m_playerSquares[i].transform.position = squareTargerPositions[i];
                        }


                        titleTargePos = new Vector3(-0.409f, 0.136f, -12.8f); 

                        for( int i = 0; i < PlayerManager.numPlayers; ++i ) {

                            // texts and squares are transparent at start
                            m_playerSquares[i].SetColor( StyleManager.Get().GetPlayerColour( i ), false );
                            
                            Vector3 offsetortedPos = squareTargerPositions[i] + offset;
                            m_playerSquares[i].transform.position = offsetortedPos;

                            // animations
                            Action sponge = new PositionInterpolation(
                                target: m_playerSquares[i].transform,
                                start: offsetortedPos,
                                end: squareTargerPositions[i],
                                time: transitionTime*1.4f,
                                style: Ease.OutBackSuperSuperLight
                            );
                            
                            appearSequence.Add(
                                new DelayedAction(
                                    sponge,
                                    delay: 0.04f * i + 0.15f));
                        }
                        }
                        break;
                }
            

                // ... add text
                if( Publishing.Get().distribution == Publishing.Distribution.SurvivalDemo ) {
                    // Demo only: the title label expands at 0.8 + 0.7 × 0.85 = 1.395 s into the
                    // appear block.
                    float waitTime = 0.7f;
                    appearSequence.AddWithDelay(
                        m_textTitle.textLabel.SetState( MenuLabel.State.Expanded ),
                        delay: 0.8f + waitTime * 0.85f
                    );
                }
            

                // Places the title below its target by the layout offset, e.g. 3 units for
                // CenteredA, and fixes the animation end at the target, so the title rises 3 units
                // in 0.5 s.
                m_textTitle.transform.position = titleTargePos + offset;
                titleAnimation.end = titleTargePos;
                
                // press a button
                Color btnColor = StyleManager.Get().GetSpecialColor();


                // Continue Button
                m_startButton = lemon.flat.ButtonIcon.Get( lemon.GamePad.XboxButton.A,"__", "Select" );
                m_startButton.useReactColor = true;
                // Button centred horizontally at 8% of screen height and 2 units from the camera.
                Vector3 buttonPos = new Vector3( 0.5f, 0.08f);
                Vector3 buttonScreenPos = Camera.main.ScreenToWorldPoint( new Vector3( buttonPos.x * w, buttonPos.y * h, 2f ) );
                m_startButton.transform.position = buttonScreenPos;
                m_startButton.transform.localScale = Vector3.one * 0.04f;
                m_startButton.SetColor( btnColor );
                m_startButton.borderSquare.numSegmentsPerCorner = 128;
                // Registered with the interface and the palette changer here; both are undone in
                // OnFinish.
                InterfaceManager.Get().RegisterButton( m_startButton );
                ChangeColorPaletteAction.Get().AddButton( m_startButton );

                // Press mode while waiting; it switches to Icon mode once start is accepted.
                m_startButton.mode = lemon.flat.ButtonIcon.Mode.Press;

                // The button object is destroyed through the intro's cleanup after the transition,
                // not in OnFinish, so it can finish its hide animation first.
                Intro.Get().destroyIntroObjects.Add( m_startButton.gameObject );

                // Hint sequence: wait 1 s, then show the connect-gamepad message.
                m_gamepadMessage = PopUpMessageConnectGamepad.GenerateGameObject();
                ActionList hintMesssageSequence = new ActionList();
                hintMesssageSequence.Add( new WaitAction( 1f ) );
                hintMesssageSequence.Add( m_gamepadMessage.Show() );

                m_appearSequence = new ActionList();
                m_appearSequence.name = "Intro animation";
                m_appearSequence.Add( appearSequence );
                
                // Only when keyboard play is not allowed: a conditional chooses between doing
                // nothing and the hint sequence, depending on whether a controller is connected.
                if( !Publishing.Get().allowUseKeyboard ) {
                    m_appearSequence.Add(
                        new IsAnyControllerConectedConditionalAction(
                            Action.dummy,
                            hintMesssageSequence
                        )
                    ); 
                }

                // Demo hint text depends on whether any gamepad is connected and is kept up to
                // date through the controller-connected event.
                if( Publishing.Get().distribution == Publishing.Distribution.SurvivalDemo ) {
                    m_pressAButtonText.name = "button hint";
                    
                    if( GamePad.numGamepadsConnected > 0 ) {
                        m_pressAButtonText.text = "press           on your gamepad";
                    } else {
                        m_pressAButtonText.text = "press           on your keyboard";
                    }
                    m_pressAButtonText.transform.position = new Vector3(-0.222f, -0.405f, -14f);
                    m_pressAButtonText.transform.localScale = Vector3.one * 0.007f;

                    m_pressAButtonText.SetOpaqueColor( StyleManager.currentPalette.special );
                    m_pressAButtonText.GenerateFadeMovementShow( 0.4f, 0.2f, Ease.OutQuad, Ease.OutQuad, Vector3.down * 0.02f, Vector3.up * 0.02f );
                    
                    GamePad.onControllerConected.Subscribe( OnControllerChanged );
                }
                
                
                System.DateTime dateLimit;
                bool isSoftLimit;
                // When no date limit is active, the start button simply appears. Otherwise a
                // conditional checks the date: before it, the button appears after 0.6 s; after
                // it, the expired message is shown instead, with isSoftLimit passed through to the
                // check.
                bool isActive = Game.Get().GetDateLimit( out dateLimit, out isSoftLimit ); 
                if( !isActive ) {         
                    m_appearSequence.Add( m_startButton.Show() );
                } else {
                    TextObject expiredDateText = TextObject.GenerateObject( FontType.CorbertRegular);
                    expiredDateText.text = "Sorry, this was a temporary teaser and is no longer playable";
                    expiredDateText.SetOpaqueColor( StyleManager.currentPalette.special );
                    expiredDateText.textMesh.anchor = TextAnchor.MiddleCenter;
                    expiredDateText.transform.position = buttonScreenPos + Vector3.up * 0.1f;
                    expiredDateText.transform.localScale = Vector3.one * 0.006f;
                    expiredDateText.GenerateFadeMovementShow( 0.4f, 0.3f, Ease.InQuad, Ease.InQuad, Vector3.up * 0.01f );
                    ChangeColorPaletteAction.Get().AddLemonObject( expiredDateText );
                    m_appearSequence.Add(
                        new IsBeforeThisDateConditionalAction( dateLimit, new DelayedAction( m_startButton.Show(), 0.6f ), expiredDateText.Show(), isSoftLimit  )
                    );
                }

                // Runs alongside this action, so Step keeps handling palettes and input while the
                // intro animation plays.
                m_appearSequence.Execute();
                // Outside the demo, fast-forward now acts on this appear sequence instead of the
                // whole intro list.
                if (Publishing.Get().distribution != Publishing.Distribution.SurvivalDemo) {
                    FastForwardIconManager.Get().SetTarget( m_appearSequence, false );
                }

                // First color change period
                m_nextTransitionGoal = timeBetweenTransition;

                

                // Called last, after the appear sequence and the first palette goal are set up.
                base.OnStart();
            }

            /// <summary>
            /// Returns Started to keep running, and Stopped only once a start press has been
            /// accepted and the exit animation launched.
            /// </summary>
            protected override ActionStatus Step() {
                ChangeColorPaletteAction changer = ChangeColorPaletteAction.Get();
                // MenuInput returns −1 when no player pressed the button; the left button requests
                // the previous palette and the right one the next. Neither counts while a palette
                // change is already active.
                bool goNewPalette = !changer.IsActive() && MenuInput.GetButtonUp("ChangePaletteLeft") != -1;
                bool goNextPalette = !changer.IsActive() && MenuInput.GetButtonUp("ChangePaletteRight") != -1;
                // An automatic change is due once the active time passes the goal, e.g. at 5, 10,
                // 15 s, unless a change is running or the palette is locked.
                bool changePaletteAutomatically = GetActiveTime() > m_nextTransitionGoal && !changer.IsActive() && !StyleManager.Get().lockPalette;
                if( goNewPalette || goNextPalette || changePaletteAutomatically ) {
                    // In the demo and in presentation mode nothing happens here and the goal is
                    // not advanced. While the gamepad message is showing, the goal still advances
                    // but no change is requested.
                    if( Publishing.Get().distribution != Publishing.Distribution.SurvivalDemo ) 
                    {
                        if (!Game.Get().isPresentation) {
                            m_nextTransitionGoal += timeBetweenTransition;
                            
                            if( !m_gamepadMessage.lemonActive ) {
                                if( goNextPalette ) {
                                    changer.AddChangeRequestNext();
                                } else if( goNewPalette ) {
                                    changer.AddChangeRequestPrevious();
                                } else {
                                    // Automatic changes use the Point style from the screen point
                                    // (0.5, 0.08), the same place as the start button, and go to
                                    // the palette returned by GetPreviousAvailablePalette.
                                    changer.AddChangeRequestSpecific(
                                        ChangeColorPaletteAction.ChangeStyle.Point, 
                                        Vector3.up * -3.6f,
                                        new Vector2( 0.5f, 0.08f ),
                                        0.6f,
                                        StyleManager.Get().GetPaletteName( StyleManager.Get().GetPreviousAvailablePalette() )
                                    );
                                }
                            }
                        }
                    }
                }

                // The intro's time factor decays 4% per step and is clamped to 1–4, e.g. 4.0 →
                // 3.84 → 3.69, settling at 1.
                Intro.Get().timeFactor *= 0.96f;
                Intro.Get().timeFactor = Mathf.Clamp( Intro.Get().timeFactor, 1.0f, 4.0f );

              

                // Start input is ignored until the button is active, but the palette handling
                // above still runs.
                if( !m_startButton.lemonActive ) {
                    return ActionStatus.Started; 
                }

                int startPlayerIndex = MenuInput.GetButtonDown( "Select" );
                int startPlayerIndexB = MenuInput.GetButtonDown( "StartGame" );

                // When keyboard play is not allowed and any key was typed this frame, the gamepad
                // message is shown in timer mode if it isn't showing already; start input is not
                // read on such frames.
                if( !Publishing.Get().allowUseKeyboard && Input.inputString.Length != 0 ) {
                    if( !m_gamepadMessage.lemonActive && !m_gamepadMessage.Show().isActive ) {
                        m_gamepadMessage.SetTimerMode();
                        m_gamepadMessage.Show().ExecuteNow();
                    }
                } else {
                    // A press from either button sets the latch, but it is only acted on once the
                    // appear sequence has ended and while the gamepad message is not showing.
                    if( ( m_startPressed || startPlayerIndex != -1 || startPlayerIndexB != -1 ) && !m_gamepadMessage.Show().isActive ) {

                        m_startPressed = true;

                        if( !m_appearSequence.IsActive() ) {
                            
                            if( Publishing.Get().distribution == Publishing.Distribution.SurvivalDemo ) {
                                // The event key is capped at 25 sessions, e.g. 40 sessions gives
                                // the key "Session Started 25", while the exact count goes into
                                // the "sessions" payload.
                                int numSessions = Mathf.Min( Game.coopWaves.numSessions, 25);
                                string gameBeginEventKey = "Session Started " + numSessions;
                                Dictionary<string, object> gameBeginEvent = new Dictionary<string, object>();
                                gameBeginEvent.Add("sessions", Game.coopWaves.numSessions );
                                UnityAnalyticsIntegration.CustomEvent( gameBeginEventKey, gameBeginEvent );

                                // The press hint is stopped mid-show if needed and hidden before
                                // player selection takes over.
                                if( m_pressAButtonText.lemonActive ) {
                                    m_pressAButtonText.Show().Stop();
                                    m_pressAButtonText.Hide().Execute();
                                } 
                                // Select takes priority over StartGame when both report a player
                                // in the same frame.
                                if( startPlayerIndex != -1) {
                                    PlayerSelectionAction.Get().startPlayerIndex = startPlayerIndex;
                                } else if( startPlayerIndexB != -1 ) {
                                    PlayerSelectionAction.Get().startPlayerIndex = startPlayerIndexB;
                                }
                            }

                            // Finish this action
                            Stop();

                            // The action has already been stopped at this point; the sound, mode
                            // switch and border growth play on as separate actions.
                            SoundEffectPlayer.main.PlaySound( SoundLibrary.EffectList.OnPressStart );
                            m_startButton.mode = lemon.flat.ButtonIcon.Mode.Icon;

                            // The border grows to 290 while keeping its thickness, over 1.2 s with
                            // preserved corner radius; it is rotated 45° first when the gamepad
                            // icon set is in use.
                            float endButtonSize = 290f;
                            if( InterfaceManager.Get().IsGamePadIconSet() ) {
                                m_startButton.borderSquare.transform.Rotate( Vector3.forward  * 45 );
                            }

                            lemon.flat.RoundedQuad.SizeInterpolation sizing = m_startButton.borderSquare.GenerateResizeInterpolation(
                                inWidth:        endButtonSize,
                                inHeight:       endButtonSize,
                                outWidth:       endButtonSize + m_startButton.borderSquare.widthThickness,
                                outHeight:      endButtonSize + m_startButton.borderSquare.heightThickness,
                                time:           1.2f,
                                insideDelay:    0f,
                                style:          Ease.InBackSuperSuperLight
                            );
                                
                            sizing.preserveCornerRadius = true;
                            sizing.Execute();

                            // set everything else to hide
                            DelayedAction hideButton = new DelayedAction(
                                m_startButton.Hide(),
                                0.54f
                            );
                            // The button hides 0.54 s after the press, partway through the 1.2 s
                            // growth.
                            hideButton.Execute();

                            return ActionStatus.Stopped;
                        }
                    } else if( Publishing.Get().distribution == Publishing.Distribution.SurvivalDemo && accumTime > 4.0f && !m_pressAButtonText.lemonActive ) {
                        m_pressAButtonText.Show().ExecuteNow();
                    }
                }

                // Once the appear sequence has ended, the fast-forward icon loses its target and
                // the button border pulses with the music every step.
                if( !m_appearSequence.IsActive() ) {
                    FastForwardIconManager.Get().SetNoTarget();

                    // get audio samples
                    MusicManager.Get().GetAudioSources( 1 );
                    MusicManager.Get().GetAudioSources( 1)[0].source.GetSpectrumData( m_musicSamples, 0, FFTWindow.BlackmanHarris );
                    
                    // Averages the lowest quarter of the spectrum (16 of 64 bins) and divides by a
                    // further 5, i.e. sum / 80. Example: a sum of 0.08 gives 0.001, times 330 adds
                    // 0.33 to the 1.68 base, for a target of 2.01.
                    int limit = m_numSamples / 4;
                    float rawSampleSum = 0.0f;
                    for( int i = 0; i < limit; ++i ) {
                        rawSampleSum += m_musicSamples[i];
                    }
                    rawSampleSum /= (limit*5);

                    float EKG_ImpulseSize = 330f;

                    bool isXbox = InterfaceManager.Get().IsGamePadIconSet();

                    float targetBorderSize;

                    // The base border size depends on whether the gamepad icon set is in use; that
                    // case also gets a circular border below.
                    if( isXbox ) {
                        targetBorderSize = 1.940703f;
                    } else {
                        targetBorderSize = 1.68f;
                    }
                    targetBorderSize += rawSampleSum * EKG_ImpulseSize;
                    // Eases the border toward the target by deltaTime × 16 of the gap each step;
                    // at 60 fps that is about 0.27 of the remaining distance per frame.
                    float newBorderSize = Mathf.Lerp( m_startButton.borderSquare.inWidth, targetBorderSize, Time.deltaTime * 16f );

                    // change shadow thickness
                    float xThickness = m_startButton.borderSquare.widthThickness;
                    float yThickness = m_startButton.borderSquare.heightThickness;

                    // Vertex updates are turned off while the four sizes change, then rebuilt once
                    // with UpdateVertices.
                    m_startButton.borderSquare.updateVerticesOnPreopertyChange = false;
                    m_startButton.borderSquare.inWidth = newBorderSize;
                    m_startButton.borderSquare.inHeight = newBorderSize;
                    m_startButton.borderSquare.outWidth = newBorderSize + xThickness;
                    m_startButton.borderSquare.outHeight = newBorderSize + yThickness;
                    
                    if( isXbox ) {
                        m_startButton.borderSquare.MakeItCircle();
                    }
                    m_startButton.borderSquare.UpdateVertices();
                }

                return ActionStatus.Started;
            }

            /// <summary>
            /// Undoes the palette and interface registration made in OnStart; the button object
            /// itself is destroyed through destroyIntroObjects.
            /// </summary>
            protected override void OnFinish() {
                ChangeColorPaletteAction.Get().RemoveButton( m_startButton );
                InterfaceManager.Get().UnRegisterButton( m_startButton );
            }


            /// <summary>
            /// Controller-connected handler, subscribed only in the demo, that keeps the hint text
            /// in line with the current gamepad count.
            /// </summary>
            void OnControllerChanged( lemon.Event caller ) {
                if( GamePad.numGamepadsConnected > 0 ) {
                    m_pressAButtonText.text = "press           on your gamepad";
                } else {
                    m_pressAButtonText.text = "press           on your keyboard";
                }
            }
        }
    }
}
