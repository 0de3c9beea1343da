/*
 * Runs the in-game pause overlay: two bars slide in, a tinted backdrop fades in and three
 * hold-to-confirm buttons appear for skip, retry and menu. Update polls a list of pause inputs and
 * calls SetPaused, which routes to EnterPause or ExitPause; these stop or restore time, freeze or
 * unfreeze players and run the show and hide action lists built once in Init. While paused, Update
 * reads how far each button has been held, uses that to slide the bars, backdrop and scenery, and
 * at a full hold builds and runs the skip, restart or go-to-menu transition. Awake and then Create
 * must run before the game reaches the InGame state, because Init creates every object and list
 * that Update touches.
 */
using UnityEngine;
using lemon;
using lemon.flat;
using GamePad = lemon.GamePad;
using System.Collections.Generic;

namespace flatHeroes
{
	/// <summary>
	/// Singleton MonoBehaviour; all of its animations use real time because the pause sets the
	/// game's time multiplier to zero.
	/// </summary>
	public class PauseManager : MonoBehaviour 
	{
		/// <summary>
		/// Set in Awake, so the last instance to wake wins; Get returns null until then.
		/// </summary>
		private static PauseManager ms_instance;

        #region Variables

        //time it takes for the bar to appear
        public float barAppearTime = 0.2f;
		//distance between the two paused bars
		public float pauseSeparationSpace = 0.05f;

		/// <summary>
		/// Bar size in world units; barHeigth is also the sideways distance EnterPause adds to push
		/// each bar past the screen edge.
		/// </summary>
		public float barWidth = 0.07f;
		public float barHeigth = 0.21f;
        /// <summary>
        /// Its alpha (0.5) is the fade-in target; Init starts the backdrop material at alpha 0.
        /// </summary>
        public Color backgroundColor = new Color(0.1f, 0.1f, 0.1f, 0.5f);

        /// <summary>
        /// Chosen before unpausing so that ExitPause can tell a plain resume (which restarts the
        /// countdown) from skip, retry or menu; EnterPause resets it to Count, meaning nothing is
        /// chosen yet.
        /// </summary>
        private ExitMode m_exitMode;

        /// <summary>
        /// Polled in list order each frame; an entry's index is what m_pausedUser and
        /// m_lastPausedUser store.
        /// </summary>
        private List<PauseInput> m_pauseInput;

        /// <summary>
        /// Makes sure the countdown's OnPause action is appended to m_show only once, on the first
        /// EnterPause, because the countdown object is not touched during Init.
        /// </summary>
        private bool addedPauseActions = false;

        /// <summary>
        /// Index of the input that owns the current pause, or -1 when nobody owns it (focus loss,
        /// or a pause entered with no player); only the owner can unpause an owned pause.
        /// </summary>
        private int m_pausedUser;
        /// <summary>
        /// Survives the unpause, so the same input can pause again even while the bars are still
        /// sliding out.
        /// </summary>
        private int m_lastPausedUser;

        private GameObject m_background;

        /// <summary>
        /// Ramps from 0 to 1 over m_animTime real seconds after each enter or exit; it only times
        /// when the zero time multiplier is released after unpausing.
        /// </summary>
        private float m_pauseBarAlpha;

        private ButtonIcon m_skipButton;
        private ButtonIcon m_retryButton;
        private ButtonIcon m_menuButton;

        /// <summary>
        /// Cleared by the skip, retry and menu paths, which zero the music value themselves, so
        /// ExitPause does not put back the value stored at pause time.
        /// </summary>
        private bool m_restorePlayerExperiece = false;
        private float m_gamePlayExperienceOnPaused = 0f;

        /// <summary>
        /// Reset to 0 on each EnterPause and compared against the current skip-hold progress in
        /// Update.
        /// </summary>
        private float m_previousNextPercentage = 0f;
        /// <summary>
        /// Eased progress of the scenery push driven by the skip hold; it decays toward 0 when the
        /// hold stops rising.
        /// </summary>
        private float m_lastSendAlpha = 0f;
        /// <summary>
        /// Highest hold progress reached so far; once the hold drops it shrinks by 0.986 each frame
        /// and pulls the bars back to the center.
        /// </summary>
        private float m_lastLeftAlpha = 0f;

        /// <summary>
        /// m_show runs its parts in parallel; m_hide is sequential, so objects are deactivated only
        /// after the parallel hide animation ends.
        /// </summary>
        private ActionParallelList m_show;
        private ActionList m_hide;

        private float m_animTime = 0.1f;		
		/// <summary>
		/// Show actions move the bars from off screen to the center and Left actions move them back
		/// out; EnterPause sets their targets on every pause because the screen size can change.
		/// </summary>
		private PositionInterpolation m_rightBarPositionShowAction;
		private PositionInterpolation m_leftBarPositionShowAction;
		private PositionInterpolation m_rightBarPositionLeftAction;
		private PositionInterpolation m_leftBarPositionLeftAction;

        /// <summary>
        /// Has no target until a skip or speed-run retry sets it to the scenery transform.
        /// </summary>
        private PositionInterpolation m_leaveLevel;

        private ActionParallelList m_hideAllButtons;

        /// <summary>
        /// Shakes both bars when a player who does not own the pause presses pause.
        /// </summary>
        private ActionParallelList m_couldntUnpauseAction;

		private GameObject m_leftBar;
		private GameObject m_rightBar;

        /// <summary>
        /// Set by ExitPause; Update then releases the time multiplier once m_pauseBarAlpha reaches
        /// about 1.
        /// </summary>
        private bool m_unpausing = false;

        /// <summary>
        /// Indexed by GetPlayerIndex and sized to GetNumPlayer in Init, so every player index must
        /// be below that count.
        /// </summary>
        private bool[] m_alreadyFrozenBeforePause;

        public bool isPaused
        {
            get;
            private set;
        }

        /// <summary>
        /// True once the retry hold completes; EnterPause clears it, and SetRetrying can also set
        /// it from outside.
        /// </summary>
        public bool retrying
        {
            get;
            private set;
        }

        /// <summary>
        /// Static, so listeners survive a change of instance; they fire at the very end of
        /// EnterPause and ExitPause.
        /// </summary>
        public static lemon.Event onPauseEnter = new lemon.Event();
        public static lemon.Event onPauseExit = new lemon.Event();

        /// <summary>
        /// While this action list is active, Update ignores all pause inputs so the high-score
        /// message cannot be interrupted.
        /// </summary>
        private ActionList m_showHighScore;
        #endregion

        #region Init
        public static PauseManager Get()
		{
			return ms_instance;
		}

        /// <summary>
        /// Rebuilt each time the menu hold completes, and null before the first time.
        /// </summary>
        public ActionParallelList goMenu
        {
            get;
            private set;
        }

        private void Awake()
		{
			ms_instance = this;
		}

		/// <summary>
		/// Needs ms_instance to have been set by Awake; otherwise the call throws a
		/// NullReferenceException.
		/// </summary>
		public static void Create()
		{
			ms_instance.Init();
		}

		/// <summary>
		/// Builds every visual object and every reusable action list once; EnterPause and ExitPause
		/// later only retarget and run them.
		/// </summary>
		private void Init()
		{
			// Bars, backdrop and buttons are parented to the main camera so that they follow it.
			Transform parent = Camera.main.transform;

            // Sized from the total player count rather than the number of active players, because
            // it is indexed by player index.
            m_alreadyFrozenBeforePause = new bool[PlayerManager.main.GetNumPlayer()];

			m_pauseInput = new List<PauseInput>();
			isPaused = false;
            m_pausedUser = -1;
            m_lastPausedUser = -1;

            #region Bars setup
            //create left side bar
            QuadRoundedCornersContour quad = new QuadRoundedCornersContour();
			// One contour instance supplies the outline for both bar shapes.
			quad.width = barWidth;
			quad.height = barHeigth;
			quad.cornerRadius = 0.012f;

			Shape shape = Shape.GenerateGameObject();
			shape.SetOutContour(quad);

			m_leftBar = shape.gameObject;
			m_leftBar.transform.parent = parent;
			// Each bar gets its own new material, so SetPaused can tint it without changing other
			// objects that use the diffuse shader.
			m_leftBar.GetComponent<Renderer>().material = new Material(lemon.ShaderUtils.diffuse);
			m_leftBar.gameObject.SetActive(false);

			//generate actions for the left bar
			m_leftBarPositionShowAction = new PositionInterpolation(m_leftBar.transform, Vector3.zero, barAppearTime, Ease.OutSin);
			// useCurrentValueAsStart makes the slide begin wherever EnterPause has just placed the
			// bar off screen; world values match the targets EnterPause computes with
			// ScreenToWorldPoint; real time keeps the slide running while the game time multiplier
			// is zero.
			m_leftBarPositionShowAction.useCurrentValueAsStart = true;
			m_leftBarPositionShowAction.useLocalValues = false;
            m_leftBarPositionShowAction.timeMode = TimeMode.Real;
            // The slide out takes 60% of the appear time, for example 0.2 × 0.6 = 0.12 s.
            m_leftBarPositionLeftAction = new PositionInterpolation(m_leftBar.transform, Vector3.zero, barAppearTime*0.6f, Ease.OutSin);			
			m_leftBarPositionLeftAction.useCurrentValueAsStart = true;
			m_leftBarPositionLeftAction.useLocalValues = false;
            m_leftBarPositionLeftAction.timeMode = TimeMode.Real;
            //create right side bar
            shape = Shape.GenerateGameObject();
			shape.SetOutContour(quad);

			m_rightBar = shape.gameObject;

			// The right bar is set up the same way as the left one: its own material and hidden
			// until m_show activates it.
			m_rightBar.GetComponent<Renderer>().material = new Material(lemon.ShaderUtils.diffuse);
			m_rightBar.gameObject.SetActive(false);
			m_rightBar.transform.parent = parent;

			//generate actions for the right bar
			m_rightBarPositionShowAction = new PositionInterpolation(m_rightBar.transform, Vector3.zero, barAppearTime, Ease.OutSin);
			m_rightBarPositionShowAction.useLocalValues = false;
            m_rightBarPositionShowAction.timeMode = TimeMode.Real;
            m_rightBarPositionShowAction.useCurrentValueAsStart = true;
            // Like the left bar's slide out, this one is faster than the slide in.
            m_rightBarPositionLeftAction = new PositionInterpolation(m_rightBar.transform, Vector3.zero, barAppearTime*0.6f, Ease.OutSin);
			m_rightBarPositionLeftAction.useLocalValues = false;
            m_rightBarPositionLeftAction.timeMode = TimeMode.Real;
            m_rightBarPositionLeftAction.useCurrentValueAsStart = true;


            #endregion Bars setup

            // Loads a plane prefab from Resources to serve as the full-view backdrop.
            Object background = Resources.Load("SimplePlane", typeof(GameObject));
            // Scaled by 50 so that it covers the view; its spawn position does not matter because
            // it is reparented and moved just below.
            m_background = GameObject.Instantiate(background, Vector3.one*10, Quaternion.identity) as GameObject;
            m_background.transform.localScale = Vector3.one*50;
            Shader diffuse = Shader.Find("Transparent/Diffuse");
            m_background.GetComponent<Renderer>().material.shader = diffuse;
            // Starts fully transparent so that the fade-in begins from invisible.
            m_background.GetComponent<Renderer>().material.color = new Color(backgroundColor.r, backgroundColor.g, backgroundColor.b, 0);
            m_background.transform.parent = Camera.main.transform;
            // Sits 2.5 units in front of the camera, further away than the bars, which EnterPause
            // places at depth 2.
            m_background.transform.localPosition = Vector3.forward * 2.5f;
            m_background.gameObject.SetActive(false);

            // Fades in to backgroundColor.a over half the appear time (0.1 s by default); the
            // fade-out lasts 0.2 × 0.2 = 0.04 s and starts from the current alpha, because Update
            // may already have lowered it during a hold.
            ColorAlphaMaterialInterpolation backgroundAlphaIn = new ColorAlphaMaterialInterpolation(m_background.GetComponent<Renderer>().material, backgroundColor.a, barAppearTime * 0.5f, Ease.InQuad);
            backgroundAlphaIn.timeMode = TimeMode.Real;
            ColorAlphaMaterialInterpolation backgroundAlphaOut = new ColorAlphaMaterialInterpolation(m_background.GetComponent<Renderer>().material, 0f, barAppearTime * 0.2f, Ease.InQuad);
            backgroundAlphaOut.useCurrentValueAsStart = true;
            backgroundAlphaOut.timeMode = TimeMode.Real;

            #region Buttons Setup
            // Each button is hidden and stays in Icon mode until EnterPause switches it to Hold
            // mode.
            m_skipButton = ButtonIcon.Get(GamePad.XboxButton.A, "__", "Next");
			LocalizationManager.TranslatedText translatedSkipTextMesh = LocalizationManager.Get().GetTranslatedText(LocalizationManager.FlatHeroesText.SkipLevel);
			m_skipButton.SetSideText(translatedSkipTextMesh.stringText, Horizontal.Left);
			LocalizationManager.Get().AddTranslatedTextMesh(m_skipButton.GetSideText(), LocalizationManager.FlatHeroesText.SkipLevel);
            m_skipButton.SetTimeMode(TimeMode.Real);
            m_skipButton.transform.localScale = Vector3.one * 0.04f;
			m_skipButton.mode = ButtonIcon.Mode.Icon;
			m_skipButton.SetColor(StyleManager.Get().GetSpecialColor());
			m_skipButton.transform.parent = parent;
			m_skipButton.gameObject.SetActive(false);
			// The skip and retry buttons need a 0.4 s hold; the menu button needs 1 s, so leaving
			// to the menu takes a longer hold.
			m_skipButton.holdTime = 0.4f;
			ChangeColorPaletteAction.Get().AddButton(m_skipButton);

            m_retryButton = ButtonIcon.Get(GamePad.XboxButton.X, "R", "Retry");
            LocalizationManager.TranslatedText translatedRetryTextMesh = LocalizationManager.Get().GetTranslatedText(LocalizationManager.FlatHeroesText.Restart);
			m_retryButton.SetSideText(translatedRetryTextMesh.stringText, Horizontal.Left);
            m_retryButton.SetTimeMode(TimeMode.Real);
            m_retryButton.transform.localScale = Vector3.one * 0.04f;
			m_retryButton.mode = ButtonIcon.Mode.Icon;
			m_retryButton.SetColor(StyleManager.Get().GetSpecialColor());
			m_retryButton.transform.parent = parent;
			m_retryButton.gameObject.SetActive(false);
			m_retryButton.holdTime = 0.4f;
			ChangeColorPaletteAction.Get().AddButton(m_retryButton);

            m_menuButton = ButtonIcon.Get(GamePad.XboxButton.B, "Esc", "Back");
            LocalizationManager.TranslatedText translatedMenuTextMesh = LocalizationManager.Get().GetTranslatedText(LocalizationManager.FlatHeroesText.Menu);
			m_menuButton.SetSideText(translatedMenuTextMesh.stringText, Horizontal.Left);
			LocalizationManager.Get().AddTranslatedTextMesh(m_menuButton.GetSideText(), LocalizationManager.FlatHeroesText.Menu);
            m_menuButton.transform.localScale = Vector3.one * 0.04f;
            m_menuButton.SetTimeMode(TimeMode.Real);
            m_menuButton.SetColor(StyleManager.Get().GetSpecialColor());
			m_menuButton.mode = ButtonIcon.Mode.Icon;
			m_menuButton.transform.parent = parent;
			m_menuButton.gameObject.SetActive(false);
			m_menuButton.holdTime = 1f;
			ChangeColorPaletteAction.Get().AddButton(m_menuButton);
            #endregion

            #region Changing buttons position

            // Stagger between buttons appearing: with all three shown, skip appears at 0 s, retry
            // at 0.1 s and menu at 0.2 s.
            float buttonDelay = 0.1f;

            // Buzz settings: two shakes along x with a magnitude of 0.02 over 0.3 s.
            float buzzTime = 0.3f;
            int buzzCount = 2;
            Vector3 buzzDir = Vector3.right;
            float buzzMag = 0.02f;
            Ease buzzEase = Ease.OutQuintic;

            // Runs in real time so that it can play while the game is frozen.
            m_couldntUnpauseAction = new ActionParallelList();
            m_couldntUnpauseAction.timeMode = TimeMode.Real;
            m_couldntUnpauseAction.Add(new BuzzAction(m_rightBar.transform, buzzTime, buzzCount, buzzDir, buzzMag, buzzEase));
            m_couldntUnpauseAction.Add(new BuzzAction(m_leftBar.transform, buzzTime, buzzCount, buzzDir, buzzMag, buzzEase));

            // Four button layouts; ShowButtonsSwitchAction picks one when m_show runs, so the
            // layout reflects the game mode at the moment of pausing.
            ActionParallelList showAllButtons = new ActionParallelList();
            showAllButtons.Add(new ActivateAndShowAction(m_skipButton));
            showAllButtons.Add(new DelayedAction(new ActivateAndShowAction(m_retryButton), buttonDelay));
            showAllButtons.Add(new DelayedAction(new ActivateAndShowAction(m_menuButton), buttonDelay*2f));

            ActionParallelList showNoSkip = new ActionParallelList();
            showNoSkip.Add(new ActivateAndShowAction(m_retryButton));
            showNoSkip.Add(new DelayedAction(new ActivateAndShowAction(m_menuButton), buttonDelay));

            ActionParallelList showNoRetry = new ActionParallelList();
            showNoRetry.Add(new ActivateAndShowAction(m_skipButton));
            showNoRetry.Add(new DelayedAction(new ActivateAndShowAction(m_menuButton), buttonDelay));

            ActionParallelList showMenuOnly = new ActionParallelList();
            showMenuOnly.Add(new ActivateAndShowAction(m_menuButton));

            ShowButtonsSwitchAction showButtonsSwitchAction = ShowButtonsSwitchAction.Generate(showAllButtons, showNoSkip, showNoRetry, showMenuOnly);

            // useCurrentValueAsStart lets the scenery leave from wherever the skip hold has pushed
            // it.
            m_leaveLevel = new PositionInterpolation(null , Vector3.zero, Vector3.one, 0.3f, Ease.InQuad);
            m_leaveLevel.useCurrentValueAsStart = true;
            #endregion

            // Activates the bars and backdrop, slides the bars in and reveals the chosen buttons,
            // all in parallel.
            m_show = new ActionParallelList();
			m_show.name = "pauseShow";
            m_show.timeMode = TimeMode.Real;
            m_show.Add(new ActivateGameObject(m_leftBar.gameObject, true));
            m_show.Add(new ActivateGameObject(m_rightBar.gameObject, true));
            m_show.Add(new ActivateGameObject(m_background.gameObject, true));
			m_show.Add(m_leftBarPositionShowAction);
			m_show.Add(m_rightBarPositionShowAction);

            // In presentation mode the backdrop is still activated but keeps alpha 0, because
            // every alpha change, including those in Update, is skipped.
            if (!Game.Get().isPresentation)
            {
                m_show.Add(backgroundAlphaIn);
            }

            m_show.Add(showButtonsSwitchAction);

            // Used by the skip and speed-run retry transitions to remove the buttons as the level
            // leaves.
            m_hideAllButtons = new ActionParallelList();
            m_hideAllButtons.Add(new HideAndDeactivateAction(m_skipButton));
            m_hideAllButtons.Add(new HideAndDeactivateAction(m_menuButton));
            m_hideAllButtons.Add(new HideAndDeactivateAction(m_retryButton));

            // Parallel part of the hide; it stops any running buzz first so that the buzz does not
            // fight the slide out.
            ActionParallelList hide = new ActionParallelList();
			hide.name = "pauseHide";
            hide.timeMode = TimeMode.Real;
            hide.Add(new StopAction(m_couldntUnpauseAction));
			hide.Add(m_leftBarPositionLeftAction);
			hide.Add(m_rightBarPositionLeftAction);

            if (!Game.Get().isPresentation)
            {
                hide.Add(backgroundAlphaOut);
            }  

            // Each button is hidden only if the same condition that decided its appearance still
            // holds, and Action.dummy is used otherwise; the menu button is hidden in every case.
            hide.Add(new ShouldSkipButtonAppear(new HideAndDeactivateAction(m_skipButton), Action.dummy));
            hide.Add(new HideAndDeactivateAction(m_menuButton));
            hide.Add(new ShouldRetryButtonAppear(new HideAndDeactivateAction(m_retryButton), Action.dummy));
            m_hide = new ActionList();
			m_hide.Add(hide);
			m_hide.Add(new ActivateGameObject(m_leftBar.gameObject, false));
			m_hide.Add(new ActivateGameObject(m_rightBar.gameObject, false));
            m_hide.Add(new ActivateGameObject(m_background.gameObject, false));

        }

        /// <summary>
        /// Stacks the buttons near the right edge at 95% of the pixel width. The whole stack is
        /// offset by -0.12 of the height unless an active player has index 3, in which case the
        /// offset is 0. For example, at a height of 1080 in a normal mode, skip, retry and menu sit
        /// at y of about 319.7, 205.7 and 91.8.
        /// </summary>
        public void PlaceButtonsOnScreen()
        {
            float vertOffset = -0.12f;
            Camera mainCamera = Camera.main;
            float width = mainCamera.pixelWidth;
            float height = mainCamera.pixelHeight;
            for (int i = 0; i < PlayerManager.main.numActivePlayers; i++)
            {
                // Any active player with index 3 cancels the offset.
                if(PlayerManager.main.activePlayers[i].GetPlayerIndex() == 3)
                {
                    vertOffset = 0f;
                }
            }
            if (GameMode.current == Game.challengeMode)
            {
            
                // Challenge mode has no retry button, so skip moves into retry's usual slot.
                m_skipButton.SetPosition2D(width * 0.95f, height * (0.3105f + vertOffset));
                m_menuButton.SetPosition2D(width * 0.95f, height * (0.205f + vertOffset));
            }
            else
            {
                m_skipButton.SetPosition2D(width * 0.95f, height * (0.416f+ vertOffset));
                m_retryButton.SetPosition2D(width * 0.95f, height * (0.3105f + vertOffset));
                m_menuButton.SetPosition2D(width * 0.95f, height * (0.205f + vertOffset));
            }
        }

        /// <summary>
        /// One-shot action: Step places the buttons and returns Stopped, so the action ends on its
        /// first step.
        /// </summary>
        public class PlaceButtonsAction : Action
        {
            public PlaceButtonsAction()
                :base()
            {
            }

            protected override ActionStatus Step()
            {
                PauseManager.Get().PlaceButtonsOnScreen();
                return ActionStatus.Stopped;
            }
        }
		#endregion
			
		#region PauseInputMethods
		//Allows the use of additional keys for setting paused status
		public void AddPauseKey(KeyCode key, Color color)
        {
            // A key has no player, so a pause started from it gives no controller binding and no
            // detection of other players trying to unpause.
            m_pauseInput.Add(new PauseKey(key, color));
		}

        /// <summary>
        /// Returns the new instance so that the caller can later pass it to RemovePauseButton.
        /// </summary>
        public PauseButton AddPauseButton(PlayerStats player, Color color)
        {
            PauseButton pauseButton = new PauseButton(player, color);
            m_pauseInput.Add(pauseButton);
            return pauseButton;
        }

        public void AddPauseButton(PauseButton pauseButton)
        {
            m_pauseInput.Add(pauseButton);
        }

        /// <summary>
        /// List.Remove drops the first matching reference and shifts later entries down by one;
        /// m_pausedUser and m_lastPausedUser are plain indices into this list.
        /// </summary>
        public void RemovePauseButton(PauseButton pauseButton)
        {
            m_pauseInput.Remove(pauseButton);
        }

        /// <summary>
        /// color tints the bars when this input pauses; player is null for keys.
        /// </summary>
        public abstract class PauseInput
        {
            public Color color;
            public PlayerStats player;

            protected PauseInput()
            {
            }

            /// <summary>
            /// The base input never triggers; subclasses override this.
            /// </summary>
            public virtual bool GetInputDown()
            {
                return false;
            }

        }

        public class PauseKey : PauseInput
        {
            public KeyCode keyCode;

            public PauseKey(KeyCode keyCode, Color color)
                :base()
            {
                this.keyCode = keyCode;
                this.color = color;
            }
            
            public override bool GetInputDown()
            {
                // Input.GetKeyDown is true only on the frame the key goes down, so holding the key
                // does not toggle the pause repeatedly.
                return Input.GetKeyDown(keyCode);
            }
        }

        public class PauseButton: PauseInput
        {
            public string button;

            public PauseButton(PlayerStats player, Color color)
                : base()
            {
                this.player = player;
                this.color = color;
            }
            
            public override bool GetInputDown()
            {
                // Returns false while the player's controller has no Rewired player assigned.
                if (player.c_playerController.rewiredPlayer != null)
                {
                    return player.c_playerController.rewiredPlayer.GetButtonDown("Pause");
                }
                return false;
            }
        }
		#endregion
			
		/// <summary>
		/// Each frame: handle pause toggles while in game, release the time multiplier after an
		/// unpause, then, while paused, turn the button hold progress into bar, backdrop and
		/// scenery motion and run whichever exit has completed its hold.
		/// </summary>
		private void Update() 
		{
			// Pause toggling only happens in the InGame state; in any other state a pause owned by
			// an input is forced off.
			if (Game.Get() != null && Game.Get().GetState() == Game.State.InGame)
            {
                //manage input to pause the levels
                if (m_showHighScore == null || !m_showHighScore.isActive)
                {
                    // Several presses in one frame are handled in order against the changing
                    // state: if inputs 0 and 1 both press while unpaused, 0 pauses and becomes the
                    // owner, then 1 is ignored because it is not the owner.
                    for (int index = 0; index < m_pauseInput.Count; ++index)
                    {
                        PauseInput pauseInput = m_pauseInput[index];
                        if (pauseInput.GetInputDown())
                        {
                            if (isPaused)
                            {
                                if (index != -1)
                                {
                                    // Only the owning input can end an owned pause; an unowned
                                    // pause (m_pausedUser -1) can be ended by any input, with the
                                    // special palette color, since the color is unused when
                                    // unpausing.
                                    if (m_pausedUser == index)
                                    {
                                        m_exitMode = ExitMode.Game;
                                        SetPaused(!isPaused, pauseInput.color, pauseInput.player);
                                        m_pausedUser = -1;
                                    }
                                    else if (m_pausedUser == -1)
                                    {
                                        m_exitMode = ExitMode.Game;
                                        SetPaused(!isPaused, StyleManager.currentPalette.special, null);
                                    }   
                                }
                            }
                            else
                            {
                                // A new pause is accepted at any time from the last input that
                                // paused, and from other inputs only once the left bar has
                                // finished sliding out.
                                if (index == m_lastPausedUser || !m_leftBarPositionLeftAction.isActive)
                                {
                                    SetPaused(!isPaused, pauseInput.color, pauseInput.player);
                                    // Set after SetPaused, because EnterPause sets m_pausedUser to
                                    // -1 for a null player, as with keys.
                                    m_pausedUser = index;
                                    m_lastPausedUser = m_pausedUser;
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                if (m_pausedUser >= 0 && m_pausedUser < m_pauseInput.Count)
                {
                    // Leaving InGame while an input owns the pause unpauses with that input's
                    // data.
                    SetPaused(false, m_pauseInput[m_pausedUser].color, m_pauseInput[m_pausedUser].player);
                    m_pausedUser = -1;
                }
            }

            // Real delta time is used because the game time multiplier is zero while paused.
            float timeLapsed = TimeManager.realDeltaTime;
            // With m_animTime 0.1 at 60 fps, each frame adds about 0.167, so the value caps at 1
            // after about six frames.
            m_pauseBarAlpha = Mathf.Min(m_pauseBarAlpha + timeLapsed / m_animTime, 1f);

            if(m_unpausing && m_pauseBarAlpha >= 0.9999999f)
            {
                // Releases the zero multiplier that EnterPause registered under this same key.
                TimeManager.Get().FinishMultiplier(this);
                m_unpausing = false;
            }

            //Strange execution order... this should be here so freeze is the first thing called
            if(m_hide != null && m_hide.isActive && CameraManager.numFrameOffsets == 0)
            {
                //only need to freeze if were not already frozen for other reasons
                CameraManager.freezeThisFrame = true;
            }


            //if paused
            if (isPaused)
            {
                // Fetched here because both the scenery push and the skip and retry transitions
                // below move it.
                ScenarioArea scenarioArea = Game.Get().GetScenarioArea();
                // Vibration is stopped every paused frame, not only on entry.
                GamePad.StopVibrate();
                //if game is paused permanently, can not be vibrating!
                CameraManager.freezeThisFrame = true;

                // Only an owned pause with a real player can tell another player's press apart.
                if (m_pausedUser != -1 && m_pauseInput[m_pausedUser].player != null)
                {
                    //detect if any other player tries to unpause
                    int playerPausedWithButton = MenuInput.GetButtonDown("Pause");
                    // The controller index is reduced by one to match the numbering MenuInput
                    // returns; MenuInput returns -1 when nobody pressed.
                    int playerControllerId = m_pauseInput[m_pausedUser].player.GetControllerIndex() - 1;
                    // The buzz is not restarted while it is still running or while the bars are
                    // still sliding in.
                    if (playerPausedWithButton != -1 && playerPausedWithButton != playerControllerId && !m_couldntUnpauseAction.isActive && !m_leftBarPositionShowAction.isActive)
                    {
                        m_couldntUnpauseAction.Execute();
                    }
                }

                //update hud
                float percentage = Mathf.Max(m_skipButton.heldPercentage, m_retryButton.heldPercentage);
                // The three holds are combined by taking the largest, so the hold furthest along
                // drives the feedback.
                percentage = Mathf.Max(percentage, m_menuButton.heldPercentage);

                if(Publishing.Get().distribution == Publishing.Distribution.SurvivalDemo || GameMode.current == Game.challengeMode) //no option to skip shown in demo, so no need to trigger the transition for it
                {
                    percentage = 0f;
                }

                if (Publishing.Get().distribution != Publishing.Distribution.SurvivalDemo)
                {
                    // The music value follows the hold progress while paused; ExitPause restores
                    // the stored value unless an exit path cleared the flag.
                    MusicManager.gamePlayExperience = percentage;
                }

                // Manual positioning is skipped while any slide action runs.
                bool barMoving = m_leftBarPositionShowAction.isActive || m_rightBarPositionShowAction.isActive || m_leftBarPositionLeftAction.isActive || m_rightBarPositionLeftAction.isActive;

                if (!barMoving) //if bar is moving, dont touch it or it will bug
                {
                    // Rising hold: the first half of the hold leaves the bars at the center, and
                    // the second half maps onto the full slide out, for example p 0.4 gives 0,
                    // 0.75 gives 0.5 and 1 gives 1.
                    if (m_lastLeftAlpha < percentage)
                    {
                        float tempPercentage = Mathf.Clamp01((percentage - 0.5f)*2f);

                        if (!Game.Get().isPresentation)
                        {
                            // Can only lower the alpha: at a temp value of 0.8 the alpha becomes
                            // at most 0.2.
                            float alpha = Mathf.Min(m_background.GetComponent<Renderer>().material.color.a, 1f - tempPercentage);
                            m_background.GetComponent<Renderer>().material.color = m_background.GetComponent<Renderer>().material.color.CopyWithAlpha(alpha);
                        }


                        m_leftBar.transform.position = Vector3.Lerp(m_leftBarPositionLeftAction.start, m_leftBarPositionLeftAction.end, tempPercentage);
                        m_rightBar.transform.position = Vector3.Lerp(m_rightBarPositionLeftAction.start, m_rightBarPositionLeftAction.end, tempPercentage);
                        m_lastLeftAlpha = percentage;
                    }
                    else
                    {
                        // Also runs with no hold, when both values are 0, which pins the bars at
                        // the center (the Left actions' start); the bars are left alone while the
                        // buzz is shaking them.
                        if (!m_couldntUnpauseAction.isActive)
                        {
                            float tempPercentage = Mathf.Clamp01((m_lastLeftAlpha - 0.5f)*2f);

                            if (!Game.Get().isPresentation)
                            {
                                // Can only raise the alpha, back toward backgroundColor.a as temp
                                // falls.
                                float alpha = Mathf.Max(m_background.GetComponent<Renderer>().material.color.a, (1f - tempPercentage) * backgroundColor.a);
                                m_background.GetComponent<Renderer>().material.color = m_background.GetComponent<Renderer>().material.color.CopyWithAlpha(alpha);
                            }

                            float easingPercentage = Easings.InterpolateEase(Ease.InSin, tempPercentage);
                            m_leftBar.transform.position = Vector3.Lerp(m_leftBarPositionLeftAction.start, m_leftBarPositionLeftAction.end, easingPercentage);
                            m_rightBar.transform.position = Vector3.Lerp(m_rightBarPositionLeftAction.start, m_rightBarPositionLeftAction.end, easingPercentage);
                            // For example, from 1 it takes about 50 frames (0.986^50 ≈ 0.49) for
                            // the temp value to reach 0 and the bars to return to the center.
                            m_lastLeftAlpha *= 0.986f; //lerps do not reach the end perfectly
                        }
                    }
                }

				// Vector3.back times -2 points along +z, so the scenery is pushed up to 2 units
				// away; its whole position is overwritten, which leaves x and y at 0.
				float nextXOffset = -2f;
                if (Publishing.Get().distribution != Publishing.Distribution.SurvivalDemo && GameMode.current != Game.challengeMode)
                {
                    float nextPercentage = m_skipButton.heldPercentage;
                    // In coop speed-run mode past level index 1, the retry hold drives the push,
                    // since that retry also sends the level away.
                    if (Game.Get().GetMode() == Game.Mode.Coop && Game.coopWaves.speedRunMode && Game.coopWaves.levelSchedulerListWorlds.levelIndex != 1)
                    {
                        nextPercentage = m_retryButton.heldPercentage;
                    }

                    if (m_previousNextPercentage < nextPercentage && !barMoving)
                    {
                        // Same half-hold threshold as the bars: the push starts only past 50% of
                        // the hold.
                        float percentageX = Mathf.Clamp01((nextPercentage - 0.5f) * 2f);
                        scenarioArea.transform.position = Vector3.back * Easings.InQuad(percentageX) * nextXOffset;
						m_lastSendAlpha = percentageX;
                    }
                    else
                    {
                        
                        // Decay on release: at 60 fps each frame keeps 1 − 12/60 = 0.8 of the
                        // previous value.
                        float percentageX = m_lastSendAlpha - m_lastSendAlpha * 12f * TimeManager.realDeltaTime;
                        scenarioArea.transform.position = Vector3.back * Easings.InQuad(percentageX) * nextXOffset;
                        m_lastSendAlpha = percentageX;
                    }
                }

                // Skip hold complete: outside the demo and challenge mode this skips the level;
                // otherwise it shows the high-score message.
                if (m_skipButton.heldPercentage >= 1f)
                {
                    if (Publishing.Get().distribution != Publishing.Distribution.SurvivalDemo && GameMode.current != Game.challengeMode)
                    {
                        m_exitMode = ExitMode.SkipLevel;
                        MusicManager.gamePlayExperience = 0f;
                        m_restorePlayerExperiece = false;
                        // The music moves to the next song only if the current one belongs to none
                        // of the lists.
                        if (!MusicManager.Get().IsCurrentSongInAnyList())
                        {
                            MusicManager.Get().Next();
                        }

                        // Resets the scenario, start mode and objects before the players are moved
                        // and the new level starts.
                        Game.Get().GetScenarioArea().SetGenerateModeGenerate();
                        Game.Get().startMode = Game.StartMode.FromMenu;
                        Game.Get().quickStart = false;
                        Game.Get().ResetObjects();

                        //place players on the die area. They are freezed so they dont move
                        List<PlayerStats> activePlayers = PlayerManager.main.activePlayers;
                        for (int i = 0, activePlayersCount = activePlayers.Count; i < activePlayersCount; i++)
                        {
                            PlayerStats playerStats = activePlayers[i];
                            playerStats.SetDiePosition();
                        }

                        // The scenery leaves to the left by two widths in 0.3 s.
                        m_leaveLevel.target = scenarioArea.transform;
                        m_leaveLevel.time = 0.3f;
                        m_leaveLevel.Set(Vector3.left * scenarioArea.GetWidth() * 2f);
                        m_leaveLevel.timeMode = TimeMode.Real;

                        PlacePlayersOnCenter centerAction = new PlacePlayersOnCenter();
                        GameMetaMode.centerAction = centerAction;
                        centerAction.moveTime = 0.2f;
                        centerAction.downOffset = -0.9f; //players should actually be in the ground
                        

                        // First the level leaves and the players move to the center in parallel;
                        // then newStart clears add-ons, unpauses, removes enemies and starts the
                        // next game.
                        ActionParallelList transition = new ActionParallelList();
                        transition.Add(new EnemyManager.FreezeAllAction(EnemyManager.main));

                        transition.Add(m_leaveLevel);
                        transition.Add(m_hideAllButtons);
                        transition.Add(centerAction);
                        transition.Add(Game.startCountDown.playCountDownObject.Hide());

						ActionList start = new ActionList ();		
						start.Add( Game.Get().SkipGame() );
						start.Add(new ExecuteAction(Game.Get().StartGame()));

                        ActionParallelList newStart = new ActionParallelList();
                        newStart.Add(AddOnManager.Get().DissapearAction());
                        newStart.Add(AddOnManager.Get().ClearAction());
                        newStart.Add(new DelegateAction(ExitPause));
                        newStart.Add(new EnemyManager.RemoveAllAction(EnemyManager.main));
                        newStart.Add(start);

                        ActionList transitionAndStart = new ActionList();
                        transitionAndStart.timeMode = TimeMode.Real;
                        transitionAndStart.Add(transition);
                        transitionAndStart.Add(newStart);
                        // The coop level is skipped before the transition runs.
                        Game.coopWaves.SkipLevel();
                        
                        transitionAndStart.Execute();
                        GameStats.OnMatchSkipped();
                        // isPaused is true here, so this unpauses; the black color is not used
                        // when unpausing.
                        SetPaused(!isPaused, new Color(0, 0, 0), null);

                        FastForwardIconManager.Get().SetTarget(Game.Get().StartGame());
                    }
                    else
                    {
                        // The high-score view is built only if the message is not already showing;
                        // it hides skip and menu while it shows the message, then shows them
                        // again.
                        if (!CoopFailScreen.Get().scoreBeatenMessage.Show().isActive)
                        {
                            ActionParallelList showAllButText = new ActionParallelList();
                            showAllButText.Add(CoopFailScreen.Get().scoreBeatenMessage.ShowFromPause());
                            showAllButText.Add(m_skipButton.Hide());
                            showAllButText.Add(m_menuButton.Hide());

                            m_showHighScore = new ActionList();
                            m_showHighScore.timeMode = TimeMode.Real;
                            m_showHighScore.Add(showAllButText);
                            m_showHighScore.Add(m_skipButton.Show());
                            m_showHighScore.Add(m_menuButton.Show());

                            m_showHighScore.Execute();
                        }
                    }
                }

                // Retry hold complete: coop speed-run past the first level restarts the world with
                // a transition; every other case restarts the current game directly.
                if (m_retryButton.heldPercentage >= 1f)
                {
                    GameMetaMode.startMode = GameMetaMode.Startmode.RestartFromPause;
                    retrying = true;
                    m_exitMode = ExitMode.Retry;
                    // Mirrors the skip path, but the scenery leaves to the right in 0.12 s,
                    // players move in 0.1 s and the world is restarted instead of the level
                    // skipped.
                    if (Game.Get().GetMode() == Game.Mode.Coop && Game.coopWaves.speedRunMode && Game.coopWaves.levelSchedulerListWorlds.levelIndex != 1)
                    {
                        MusicManager.gamePlayExperience = 0f;
                        m_restorePlayerExperiece = false;
                        if (!MusicManager.Get().IsCurrentSongInAnyList())
                        {
                            MusicManager.Get().Next();
                        }

                        Game.Get().GetScenarioArea().SetGenerateModeGenerate();
                        Game.Get().startMode = Game.StartMode.FromMenu;
                        Game.Get().quickStart = false;
                        Game.Get().ResetObjects();

                        //place players on the die area. They are freezed so they dont move
                        List<PlayerStats> activePlayers = PlayerManager.main.activePlayers;
                        for (int i = 0, activePlayersCount = activePlayers.Count; i < activePlayersCount; i++)
                        {
                            PlayerStats playerStats = activePlayers[i];
                            playerStats.SetDiePosition();
                        }

                        m_leaveLevel.target = scenarioArea.transform;
                        m_leaveLevel.time = 0.12f;
                        m_leaveLevel.Set(Vector3.right * scenarioArea.GetWidth() * 2f);
                        m_leaveLevel.timeMode = TimeMode.Real;


                        PlacePlayersOnCenter centerAction = new PlacePlayersOnCenter();
                        GameMetaMode.centerAction = centerAction;
                        centerAction.moveTime = 0.1f;
                        centerAction.downOffset = -0.9f; //players should actually be in the ground

                        ActionParallelList transition = new ActionParallelList();
                        transition.Add(new EnemyManager.FreezeAllAction(EnemyManager.main));

                        transition.Add(Game.startCountDown.playCountDownObject.Hide());

                        transition.Add(m_leaveLevel);
                        transition.Add(m_hideAllButtons);
                        transition.Add(centerAction);

                        ActionList start = new ActionList();
                        start.Add(Game.Get().SkipGame());
                        start.Add(new ExecuteAction(Game.Get().StartGame()));

                        ActionParallelList newStart = new ActionParallelList();
                        newStart.Add(AddOnManager.Get().DissapearAction());
                        newStart.Add(AddOnManager.Get().ClearAction());
                        newStart.Add(new DelegateAction(ExitPause));
                        newStart.Add(new EnemyManager.RemoveAllAction(EnemyManager.main));
                        newStart.Add(start);

                        ActionList transitionAndStart = new ActionList();
                        transitionAndStart.timeMode = TimeMode.Real;
                        transitionAndStart.Add(transition);
                        transitionAndStart.Add(newStart);

                        Game.coopWaves.RestartWorld();
                        transitionAndStart.Execute();
                        SetPaused(!isPaused, new Color(0, 0, 0), null);

                        FastForwardIconManager.Get().SetNoTarget();
                    }
                    else
                    {

                        MusicManager.gamePlayExperience = 0f;
                        m_restorePlayerExperiece = false;
                        // Plain restart: the scenario switches to adapt mode rather than generate
                        // mode.
                        Game.Get().GetScenarioArea().SetGenerateModeAdapt();

                        Game.startCountDown.playCountDownObject.Hide().Execute();
                        // The pause ends before RestartGame is called, so the restart begins with
                        // the overlay already hiding.
                        SetPaused(!isPaused, new Color(0, 0, 0), null);
                        GameStats.OnMatchRestarted(true, GameMode.current);

                        Game.Get().RestartGame();
                        FastForwardIconManager.Get().SetNoTarget();
                    }
                }
				
				if(m_menuButton.heldPercentage >= 1f)
				{
                    // In the demo, the menu button quits the application.
                    if (Publishing.Get().distribution == Publishing.Distribution.SurvivalDemo)
                    {
                        m_menuButton.Hide().Execute();
                        Application.Quit();
                    }
                    else
                    {                        
                        m_exitMode = ExitMode.Menu;
                        MusicManager.gamePlayExperience = 0f;
                        m_restorePlayerExperiece = false;
                        if (!MusicManager.Get().IsCurrentSongInAnyList())
                        {
                            MusicManager.Get().Next();
                        }

                        // Unpauses before the menu transition is built and run.
                        SetPaused(!isPaused, new Color(0, 0, 0), null);
                        GameStats.OnMatchAbort(true, GameMode.current);

						GoMenuTransitionAction goMenuTransitionAction = new GoMenuTransitionAction(Intro.Get().titleLogo, Game.playerManager.allPlayers, GoMenuTransitionAction.ComeFrom.Game);
						goMenuTransitionAction.titleAppearDelay = 0.3f;
						goMenuTransitionAction.delayBetweenPlayerBring = 0.1f;
						ActionList goMenuAction = new ActionList();
						goMenuAction.Add(goMenuTransitionAction);
						goMenuAction.Add(GameMenu.GetAction());
                        // Deactivates the game, hides the countdown, stops the rotating platforms
                        // and the mode and restart actions, and runs the title transition followed
                        // by the menu action.
                        goMenu = new ActionParallelList();
                        goMenu.Add(Game.Get().Deactivate());
                        goMenu.Add(Game.startCountDown.playCountDownObject.Hide());
                        goMenu.Add(CoopFailScreen.Get().StopRotatingPlatforms());
                        goMenu.Add(new StopAction(Game.Get().modeAction));
                        goMenu.Add(new StopAction(Game.Get().GetRestartAction()));
                        goMenu.Add(goMenuAction);
                        goMenu.Execute();
                        FastForwardIconManager.Get().SetNoTarget();
                    }
                }
			}
		}

		/// <summary>
		/// The color tints the bars only when pausing; unpausing ignores it.
		/// </summary>
		public void SetPaused(bool paused, Color color, PlayerStats playerStats)
		{
			isPaused = paused;
			if (isPaused)
			{
                m_rightBar.GetComponent<Renderer>().material.color = color;
                m_leftBar.GetComponent<Renderer>().material.color = color;
				EnterPause (playerStats);
			}
			else
			{
				ExitPause ();
			}
		}

		public void SetRetrying(bool status)
		{
			retrying = status;
		}

		/// <summary>
		/// Freezes time and players, places the bars off screen and retargets their slides,
		/// configures the buttons for whoever paused, and starts m_show.
		/// </summary>
		private void EnterPause (PlayerStats playerStats)
		{
			GamePad.StopVibrate();
			retrying = false;
            // Count stands for "no exit chosen yet", so an unpause with no chosen mode does not
            // restart the countdown.
            m_exitMode = ExitMode.Count;
            Camera camera = Camera.main;
			float width = camera.pixelWidth;
			float height = camera.pixelHeight;
            SoundEffectPlayer.main.PlaySound(SoundLibrary.EffectList.PauseIn);

            // Keyed by this instance, so that FinishMultiplier(this) in Update releases exactly
            // this multiplier.
            TimeManager.Get().MultiplyTime(this, 0f);
			

			m_pauseBarAlpha = 0f;

			// Bars are placed 2 world units in front of the camera.
			Vector3 center = Camera.main.ScreenToWorldPoint(new Vector3(width * 0.5f, height * 0.5f, 2f));

			// Starting points just past the left and right screen edges at mid height.
			Vector3 leftTop = Camera.main.ScreenToWorldPoint(new Vector3(0, height * 0.5f, 2f)) + Vector3.left*barHeigth;
			Vector3 rightTop = Camera.main.ScreenToWorldPoint(new Vector3(width, height * 0.5f, 2f)) + Vector3.right*barHeigth;

			// Each bar is offset by half of (width + space): with 0.07 and 0.05 that is ±0.06,
			// leaving a 0.05 gap between the bars' inner edges.
			Vector3 leftCenter = center + Vector3.left * (barWidth + pauseSeparationSpace) *0.5f;
			Vector3 rightCenter = center + Vector3.right * (barWidth + pauseSeparationSpace) *0.5f;

            // The bars snap off screen first, so the show slides (current value as start) begin
            // there.
            m_rightBar.transform.position = rightTop;
            m_leftBar.transform.position = leftTop;

			m_leftBarPositionShowAction.Set(leftCenter);
			m_rightBarPositionShowAction.Set(rightCenter);
			
			m_leftBarPositionLeftAction.Set(leftTop);
			m_rightBarPositionLeftAction.Set(rightTop);
			
			// The start is set explicitly because Update interpolates between start and end
			// without running these actions.
			m_leftBarPositionLeftAction.start = leftCenter;
			m_rightBarPositionLeftAction.start = rightCenter;

            if (!addedPauseActions)
            {                
                addedPauseActions = true;
                m_show.Add(Game.startCountDown.playCountDownObject.OnPause());
            }

            // No player means no owner; when the pause comes from an input, Update writes the
            // index afterward.
            if (playerStats == null)
            {
                m_pausedUser = -1;
            }

            // Icons follow the pausing player's controller, or, with no player, the interface's
            // current set if any active player uses a gamepad, and keyboard and mouse otherwise.
            InterfaceManager.IconSet iconSet;
            if (playerStats != null)
            {
                iconSet = playerStats.c_playerController.GetIconSet();
            }
            else if (PlayerManager.main.AnyActivePlayerUsingGamepad())
            {
                iconSet = InterfaceManager.Get().iconSet;
            }
            else
            {
                iconSet = InterfaceManager.IconSet.KeyboardAndMouse;
            }
            int iconSetIndex = InterfaceManager.Get().GetIconSetIndex(iconSet);

            // In challenge mode the skip button is relabeled to view high scores.
            if(GameMode.current == Game.challengeMode)
            { 
                m_skipButton.SetSideText(LocalizationManager.Get().GetTranslatedText(LocalizationManager.FlatHeroesText.ViewHighscores).stringText, Horizontal.Left);
            }
            else
            {
                LocalizationManager.TranslatedText translatedSkipTextMesh = LocalizationManager.Get().GetTranslatedText(LocalizationManager.FlatHeroesText.SkipLevel);
                m_skipButton.SetSideText(translatedSkipTextMesh.stringText, Horizontal.Left);

            }


            if (Publishing.Get().distribution == Publishing.Distribution.SurvivalDemo)
            {
                m_menuButton.SetSideText("quit", Horizontal.Left);
            }

            PlaceButtonsOnScreen();

            // Hold mode makes the buttons fill while held; ExitPause puts them back in Icon mode.
            m_skipButton.mode = ButtonIcon.Mode.Hold;
            m_skipButton.useReactColor = true;
            m_skipButton.SetSymbol(iconSetIndex, true);

            m_retryButton.SetSideText(GameMetaMode.current.GetRestartText(), Horizontal.Left);
            m_retryButton.mode = ButtonIcon.Mode.Hold;
            m_retryButton.useReactColor = true;
            m_retryButton.SetSymbol(iconSetIndex, true);

            m_menuButton.mode = ButtonIcon.Mode.Hold;
            m_menuButton.useReactColor = true;
            m_menuButton.SetSymbol(iconSetIndex, true);

			// With a player, the buttons answer only that player's controller and react in its
			// color; without one, the code is set with a null controller.
			if (playerStats != null)
            {
                m_skipButton.SetButtonCode("Next", playerStats.c_playerController.rewiredPlayer);
                m_skipButton.defaultColorReactIndex = playerStats.GetControllerIndex() - 1;

                m_retryButton.SetButtonCode("Retry", playerStats.c_playerController.rewiredPlayer);
                m_retryButton.defaultColorReactIndex = playerStats.GetControllerIndex() - 1;

                m_menuButton.SetButtonCode("Previous", playerStats.c_playerController.rewiredPlayer);
                m_menuButton.defaultColorReactIndex = playerStats.GetControllerIndex() - 1;
			}
			else
			{
				m_skipButton.SetButtonCode("Next", null);
				m_retryButton.SetButtonCode("Retry", null);
				m_menuButton.SetButtonCode("Previous", null);
			}

            // Stored so that a plain resume can put back the music value that the holds change.
            m_gamePlayExperienceOnPaused = MusicManager.gamePlayExperience;
            m_restorePlayerExperiece = true;
            m_previousNextPercentage = 0f;
			m_lastSendAlpha = 0f;
			m_lastLeftAlpha = 0f;

            //this is necesary because a player could have died and did not move in the last frame
            //store player frozen/unfrozen due to prolonging death

            for (int i = 0; i < m_alreadyFrozenBeforePause.Length; i++)
            {
                // Cleared first because the array is reused from the previous pause.
                m_alreadyFrozenBeforePause[i] = false;
            }

            List<PlayerStats> playerStatses = PlayerManager.main.activePlayers;
            foreach (PlayerStats player in playerStatses)
            {
                // Players already frozen, for example during a prolonged death, are recorded and
                // left untouched so that ExitPause keeps them frozen.
                if (player.IsFrozen())
                {
                    m_alreadyFrozenBeforePause[player.GetPlayerIndex()] = true;
                }
                else
                {
                    FreezePlayerAction freezePlayerAction = new FreezePlayerAction(player);
                    freezePlayerAction.Execute();
                }
            }

            // Cancels any pending release from an earlier unpause, so the new zero multiplier
            // stays in force.
            m_unpausing = false;

			// The hide is stopped before the show starts, so an unfinished hide cannot deactivate
			// the bars just shown.
			m_hide.Stop();
			m_show.Execute();

			//Camera should be freezed
			CameraManager.freezeThisFrame = true;

            GameStats.OnPauseEnter();

            onPauseEnter.Dispatch();
		}



		private void ExitPause()
		{
            // The exit sound is skipped when the right bar already sits at its off-screen end.
            if (m_rightBar.transform.position != m_rightBarPositionLeftAction.end)
            {
                SoundEffectPlayer.main.PlaySound(SoundLibrary.EffectList.PauseOut);
            }

            m_unpausing = true;//there is a final adjustment in the next frame once pauseAlpha >= 0.999f

            // Restarts the ramp that, in Update, releases the time multiplier about m_animTime
            // real seconds later.
            m_pauseBarAlpha = 0f;
			m_skipButton.mode = ButtonIcon.Mode.Icon;
			m_retryButton.mode = ButtonIcon.Mode.Icon;
			m_menuButton.mode = ButtonIcon.Mode.Icon;

			List<PlayerStats> players = PlayerManager.main.activePlayers;
			foreach (PlayerStats player in players)
			{
				//only unfreeze non prolonging death frozen
				if (m_alreadyFrozenBeforePause[player.GetPlayerIndex()] == false)
				{
					// ExecuteNow unfreezes immediately.
					UnFreezePlayerAction unFreezePlayerAction = new UnFreezePlayerAction (player);
					unFreezePlayerAction.ExecuteNow();
				}
			}

            // Only a plain resume to the game resumes the countdown; skip, retry and menu handle
            // it themselves.
            if (m_exitMode == ExitMode.Game)
            {
                Game.startCountDown.playCountDownObject.OnUnpause().Execute();
            }

			// The hide starts and the show stops in the same call, so the overlay reverses even in
			// mid-appearance.
			m_hide.Execute();
			m_show.Stop();

			//Camera is still active this frame but that one frame shouldnt be relevant
			CameraManager.freezeThisFrame = true;

            // Restores the music value from pause time unless an exit path already set it to 0.
            if (m_restorePlayerExperiece)
            {
                MusicManager.gamePlayExperience = m_gamePlayExperienceOnPaused;
            }

            GameStats.OnPauseExit();

            onPauseExit.Dispatch();
        }


		/// <summary>
		/// Auto-pause on focus loss: in game, not already paused, with autoPause enabled and
		/// outside the demo; the pause has no owner, so any input can resume it.
		/// </summary>
		private void OnApplicationFocus(bool focusStatus)
		{
            bool gameAndTestExist = Game.Get() != null && TestSettings.Get() != null;
            if (gameAndTestExist && !focusStatus && !isPaused && Game.Get().GetState() == Game.State.InGame && TestSettings.Get().autoPause && Publishing.Get().distribution != Publishing.Distribution.SurvivalDemo)
			{
				SetPaused(true, StyleManager.currentPalette.special, null);
			}
        }

        /// <summary>
        /// Decides, when m_hide runs, whether the skip button gets hidden; it shares its test with
        /// ShowButtonsSwitchAction so that show and hide agree.
        /// </summary>
        private class ShouldSkipButtonAppear : ConditionalAction
        {
            public ShouldSkipButtonAppear(Action actionA, Action actionB)
                :base(actionA, actionB)
            {
            }

            protected override bool ConditionCheck()
            {
                return GetShouldSkipButtonAppear();
            }

            public static bool GetShouldSkipButtonAppear()
            {

                // In challenge mode the skip slot (view high scores) appears only once
                // highScoreTimer passes 2.
                if (GameMode.current == Game.challengeMode)
                {
                    return Game.challengeMode.highScoreTimer > 2f;
                }
                else
                {
                    // Otherwise it needs coop waves with the next level unlocked, a mode with
                    // levels, a non-boss level and speed-run mode off.
                    bool isCoopWavesAndNextLevelIsUnlocked = GameMode.current == Game.coopWaves && Game.coopWaves.IsNextLevelUnlocked();

                    return GameMode.current.hasLevels && isCoopWavesAndNextLevelIsUnlocked && !LevelManager.current.isBoss && (GameMode.current != Game.coopWaves || !Game.coopWaves.speedRunMode);
                }
            }
        }

        /// <summary>
        /// Retry is hidden only in challenge mode.
        /// </summary>
        private class ShouldRetryButtonAppear : ConditionalAction
        {
            public ShouldRetryButtonAppear(Action actionA, Action actionB)
                : base(actionA, actionB)
            {
            }

            protected override bool ConditionCheck()
            {
                return GetShouldRetryButtonAppear();
            }

            public static bool GetShouldRetryButtonAppear()
            {
                if (GameMode.current == Game.challengeMode)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Chooses which of the four button layouts to show at the moment m_show runs.
        /// </summary>
        private class ShowButtonsSwitchAction : SwitchAction
        {
            private ShowButtonsSwitchAction(List<Action> actions)
                : base(actions)
            {
                
            }

            public static ShowButtonsSwitchAction Generate(Action showAllButtons, Action showNoSkip, Action showNoRetry, Action showMenuOnly)
            {
                // The list order must match the indices SwitchCheck returns: 0 all, 1 no skip, 2
                // no retry, 3 menu only.
                List<Action> actions = new List<Action>(4);
                actions.Add(showAllButtons);
                actions.Add(showNoSkip);
                actions.Add(showNoRetry);
                actions.Add(showMenuOnly);
                return new ShowButtonsSwitchAction(actions);
            }

            /// <summary>
            /// Example: challenge mode with highScoreTimer 3 gives skip true and retry false, so
            /// index 2 shows skip and menu.
            /// </summary>
            protected override int SwitchCheck()
            {
                bool skipButtonAppears = ShouldSkipButtonAppear.GetShouldSkipButtonAppear();
                bool retryButtonAppears = ShouldRetryButtonAppear.GetShouldRetryButtonAppear();

                if (skipButtonAppears && retryButtonAppears)
                {
                    return 0;
                }
                else if (retryButtonAppears)
                {
                    return 1;
                }
                else if (skipButtonAppears)
                {
                    return 2;
                }
                else
                {
                    return 3;
                }
            }
        }

        /// <summary>
        /// Count is not an exit; EnterPause uses it to mark that no exit has been chosen yet.
        /// </summary>
        public enum ExitMode
        {
            Game,
            SkipLevel,
            Retry,
            Menu,
            Count
        }
    }
}
