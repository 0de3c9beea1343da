/*
 * Builds and runs an in-game options panel that slides in from the right edge of the main camera
 * and lists eight settings. The settings are palette lock, music volume, effects volume,
 * vibration, screen shake, leaderboard id, Twitch channel and language. Init must run once first:
 * it reads each saved state, applies it to the system it controls, and creates one option object
 * per setting in an array indexed by the Options enum. EnableOptionsMenu shows a corner button.
 * Update then polls menu input every frame: it opens the panel (freezing game time), moves the
 * selection, and runs the action the current option returns for Select or left/right, applying
 * volume, vibration, shake and palette changes at once. Closing the panel writes every value back
 * to the save data and PlayerPrefs. The nested option classes each own their widget and append its
 * select and deselect tweens to shared lists.
 */
using Rewired;
using System.Collections.Generic;
using UnityEngine;

namespace flatHeroes
{
    /// <summary>
    /// Reached as a singleton through Get; ms_instance is assigned in Awake, so Get returns null
    /// before any instance has awoken and the most recently awoken instance afterwards.
    /// </summary>
    public class OptionsMenu : lemon.LemonObject
    {
        /// <summary>
        /// Each value serves three roles: an index into m_options, the key passed to
        /// SaveGameManager, and the row number used for vertical layout. Count sizes the array and
        /// the layout divisor, so it must stay last, and reordering entries changes which saved
        /// state each option reads.
        /// </summary>
        public enum Options
        {
            LockPalette = 0,
            MusicVolume,
            SfxVolume,
            Vibration,
            ScreenShake,
            LeaderboardId,
            TwitchChannel,
            Language,
            Count,
        }

        /// <summary>
        /// Saved as its int value under Options.LeaderboardId; LeaderboardIdOption maps positions
        /// in its visible list back to these values.
        /// </summary>
        public enum LeaderboardId
        {
            Steam = 0,
            Twitter,
            Count
        }

        /// <summary>
        /// Panel quad parented to the camera; every option text mesh and widget is parented to it,
        /// so moving it slides the whole panel.
        /// </summary>
        lemon.Quadrilateral m_menuBackground;
        /// <summary>
        /// Full-view overlay faded to backgroundColor's alpha while the panel is open.
        /// </summary>
        lemon.Quadrilateral m_dimBackground;
        /// <summary>
        /// Distance in camera-local units that the panel moves left from its off-screen resting
        /// point when shown.
        /// </summary>
        float m_menuWidth = 0.385f;
        float m_titleTextMeshScale = 0.007f;
        /// <summary>
        /// True while the corner button is enabled; whether the panel itself is open is read from
        /// lemonActive instead.
        /// </summary>
        bool m_isEnabled = false;
        /// <summary>
        /// The alpha of 0.5 is the target of the dim overlay fade; the overlay material starts with
        /// the same RGB and alpha 0.
        /// </summary>
        Color backgroundColor = new Color(0.1f, 0.1f, 0.1f, 0.5f);

        TextMesh m_optionsTitleTextMesh;

        /// <summary>
        /// Filled in Init in enum order; the getters cast each slot to a specific subclass, so the
        /// type stored in each slot must match its getter.
        /// </summary>
        OptionBase[] m_options;

        /// <summary>
        /// Index of the highlighted row, kept within 0..Count-1 by the wraparound in NextOption and
        /// PreviousOption and reset to 0 on every open.
        /// </summary>
        int m_currentOption = 0;

        /// <summary>
        /// One shared list reused for every selection change; AnimateOptionChange stops and refills
        /// it.
        /// </summary>
        lemon.ActionParallelList m_optionsChangeAction;
        lemon.flat.ButtonIcon m_buttonIcon;

        /// <summary>
        /// Shows the corner button, then slides it 0.2 units down after a 5 second delay.
        /// </summary>
        lemon.ActionParallelList m_showAndHideOptionsButton;
        /// <summary>
        /// Targets for these two are set on every EnableOptionsMenu, so the button rises to its
        /// placed position when the panel opens and drops again when it closes.
        /// </summary>
        lemon.PositionInterpolation m_bringUpOptionsButton;
        lemon.PositionInterpolation m_putDownOptionsButton;

        public Player rewiredPlayer;

        lemon.ActionParallelList m_vibrationActiveFeedback;
        lemon.ActionParallelList m_screenShakeActiveFeedback;

        /// <summary>
        /// Real time of the last enable, used with m_haveButtonsBeenUp to ignore input until the
        /// options button is released.
        /// </summary>
        float m_timeEnabled = -1;
        bool m_haveButtonsBeenUp = false;

        private static OptionsMenu ms_instance;

        /// <summary>
        /// Returns whatever instance last ran Awake, or null before that.
        /// </summary>
        public static OptionsMenu Get()
        {
            return ms_instance;
        }

        /// <summary>
        /// Registers this instance for Get after the base class's own Awake work.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            ms_instance = this;
        }

        /// <summary>
        /// Must run before EnableOptionsMenu or Update, because both dereference m_buttonIcon and
        /// m_options. Inside, the panel background has to exist before SetupTextMesh, which parents
        /// every row to it.
        /// </summary>
        public void Init()
        {
            Camera camera = Camera.main;

            float pixelWidth = camera.pixelWidth;
            float pixelHeight = camera.pixelHeight;

            Shader transparentDiffuse = Shader.Find("Transparent/Diffuse");

            m_dimBackground = lemon.Quadrilateral.GenerateGameObject();
            m_dimBackground.name = "options dim background";

            // A 100 by 100 quad 1.5 units in front of the camera covers the whole view; it starts
            // fully transparent and inactive until m_show activates and fades it.
            m_dimBackground.transform.localScale = new Vector3(100, 100, 1);
            m_dimBackground.transform.parent = Camera.main.transform;
            m_dimBackground.transform.localPosition = Vector3.forward * 1.5f;
            m_dimBackground.GetComponent<Renderer>().material.shader = transparentDiffuse;
            m_dimBackground.GetComponent<Renderer>().material.color = new Color(backgroundColor.r, backgroundColor.g, backgroundColor.b, 0);
            m_dimBackground.gameObject.SetActive(false);

            // Screen x at 110% of the pixel width lies just past the right edge, so this is the
            // hidden resting point. With a width of 1920 the point is x 2112, y at half height,
            // depth 1. It is then converted to camera-local space because the panel is parented to
            // the camera.
            Vector3 finalMenuPosition = Camera.main.ScreenToWorldPoint(new Vector3(pixelWidth * 1.1f, pixelHeight * 0.5f, 1));
            finalMenuPosition = Camera.main.transform.InverseTransformPoint(finalMenuPosition);

            // The show tween targets this point, which is m_menuWidth left of the hidden point;
            // the hide tween returns to finalMenuPosition.
            Vector3 initialMenuPosition = finalMenuPosition - Vector3.right * m_menuWidth;

            // The icon carries gamepad and keyboard bindings; its side text is registered with
            // localization so a language change retranslates it.
            m_buttonIcon = lemon.flat.ButtonIcon.GenerateGameObject("OptionsMenu");
            m_buttonIcon.AddSymbol(lemon.GamePad.XboxButton.Y);
            m_buttonIcon.AddSymbol(lemon.GamePad.PS4Button.Triangle);
            m_buttonIcon.AddSymbol(KeyCode.O);
            LocalizationManager.TranslatedText optionsText = LocalizationManager.Get().GetTranslatedText(LocalizationManager.FlatHeroesText.Options);
            m_buttonIcon.SetSideText(optionsText.stringText, lemon.Horizontal.Right);
            LocalizationManager.Get().AddTranslatedTextMesh(m_buttonIcon.GetSideText(), LocalizationManager.FlatHeroesText.Options);
            m_buttonIcon.SetColor(StyleManager.Get().GetSpecialColor());
            m_buttonIcon.transform.localScale = Vector3.one * 0.015f;
            m_buttonIcon.mode = lemon.flat.ButtonIcon.Mode.Press;
            m_buttonIcon.gameObject.SetActive(false);

            // Registered with the interface and palette systems so the icon follows their shared
            // handling and colour changes.
            InterfaceManager.Get().RegisterButton(m_buttonIcon);

            ChangeColorPaletteAction.Get().AddButton(m_buttonIcon);

            m_menuBackground = lemon.Quadrilateral.GenerateGameObject();
            m_menuBackground.name = "options menu background";

            m_menuBackground.SetShapeSquare(20);

            m_menuBackground.AddOffset(Vector3.right * 20);

            m_menuBackground.transform.parent = Camera.main.transform;
            m_menuBackground.transform.localScale = Vector3.one;
            m_menuBackground.transform.localPosition = finalMenuPosition;

            Renderer renderer = m_menuBackground.GetComponent<Renderer>();
            renderer.material.shader = transparentDiffuse;
            renderer.material.color = StyleManager.Get().GetBackgroundColour();

            m_menuBackground.gameObject.SetActive(false);

            // Title and all rows share one prefab chosen from the style flag, so they always use
            // the same font.
            TextMesh prefab = StyleManager.useComicSansWithoutControl ? GamePrefabs.Get().textMeshComicSans : GamePrefabs.Get().textMeshCorbetRegular;

            // Spawned far off at x 1000 and only placed after being parented to the panel, at the
            // local offset set below.
            m_optionsTitleTextMesh = Object.Instantiate(prefab, Vector3.right * 1000, Quaternion.identity);
            m_optionsTitleTextMesh.fontSize = 40;
            m_optionsTitleTextMesh.anchor = TextAnchor.MiddleLeft;

            LocalizationManager.TranslatedText translatedText = LocalizationManager.Get().GetTranslatedText(LocalizationManager.FlatHeroesText.Options);
            LocalizationManager.Get().AddTranslatedTextMesh(m_optionsTitleTextMesh, LocalizationManager.FlatHeroesText.Options);

            m_optionsTitleTextMesh.text = translatedText.stringText;
            m_optionsTitleTextMesh.transform.localScale = Vector3.one * m_titleTextMeshScale;
            m_optionsTitleTextMesh.transform.parent = m_menuBackground.transform;
            m_optionsTitleTextMesh.transform.localPosition = new Vector3(0.01f, 0.2f, -0.1f);

            // Array length equals Options.Count; each following block fills one slot and applies
            // its loaded value to the system it controls.
            m_options = new OptionBase[(int)Options.Count];

            // States come back as ints; toggles compare against 1, so any other stored value reads
            // as off.
            bool lockPaletteState = (SaveGameManager.Get().GetOptionState(Options.LockPalette, 0) == 1);
            m_options[(int)Options.LockPalette] = new OptionToggle(SetupTextMesh(prefab, LocalizationManager.FlatHeroesText.LockPalette, 0, true), lockPaletteState);
            StyleManager.Get().lockPalette = lockPaletteState;

            int musicVolumeState = SaveGameManager.Get().GetOptionState(Options.MusicVolume, 2);
            // The stored int is handed to the progression widget, whose value01 is then used as
            // the volume fraction.
            OptionProgressive musicVolume = new OptionProgressive(SetupTextMesh(prefab, LocalizationManager.FlatHeroesText.MusicVolume, 1, true), musicVolumeState);
            m_options[(int)Options.MusicVolume] = musicVolume;

            // Music uses value01 scaled by 0.35, so a full bar gives userVolume 0.35. In
            // presentation mode music is forced to 0, and Update returns early there, so the menu
            // cannot change it.
            if (!Game.Get().isPresentation)
                MusicManager.Get().userVolume = musicVolume.progressionSquares.value01 * 0.35f;
            else
                MusicManager.Get().userVolume = 0;

                // Effects volume uses value01 unscaled, unlike music.
                int sfxVolumeState = SaveGameManager.Get().GetOptionState(Options.SfxVolume, 2);
            OptionProgressive sfxVolume =  new OptionProgressive(SetupTextMesh(prefab, LocalizationManager.FlatHeroesText.SfxVolume, 2, true), sfxVolumeState);
            m_options[(int)Options.SfxVolume] = sfxVolume;
            SoundEffectPlayer.mainVolume = sfxVolume.progressionSquares.value01;

            bool vibrationState = (SaveGameManager.Get().GetOptionState(Options.Vibration, 1) == 1);
            m_options[(int)Options.Vibration] = new OptionToggle(SetupTextMesh(prefab, LocalizationManager.FlatHeroesText.Vibration, 3, true), vibrationState);
            // Vibration permission is applied globally at load, before the menu is ever opened.
            lemon.GamePad.AllowVibrate(vibrationState);

            bool screenShake = (SaveGameManager.Get().GetOptionState(Options.ScreenShake, 1) == 1);
            m_options[(int)Options.ScreenShake] = new OptionToggle(SetupTextMesh(prefab, LocalizationManager.FlatHeroesText.Screenshake, 4, true), screenShake);
            lemon.CameraManager.Get().shakeEnabled = screenShake;

            // This is the saved enum value, not a list position; LeaderboardIdOption resolves it
            // against the available list on the first open.
            int currentIdIndex = SaveGameManager.Get().GetOptionState(Options.LeaderboardId, 0);
            // Self-list rows display the selected entry instead of their label, so their text
            // meshes are not registered for retranslation.
            m_options[(int)Options.LeaderboardId] = new LeaderboardIdOption(SetupTextMesh(prefab, LocalizationManager.FlatHeroesText.LeaderboardId, 5, false), currentIdIndex);

            // The channel is kept in PlayerPrefs under the enum name rather than in the save data;
            // PlayerPrefs.GetString yields an empty string when unset, which makes the field show
            // its placeholder.
            string defaultTwitchChannel = PlayerPrefs.GetString(LocalizationManager.FlatHeroesText.TwitchChannel.ToString());
            // The channel name is capped at 25 characters, and the placeholder shows whenever the
            // stored value is empty.
            m_options[(int)Options.TwitchChannel] = new OptionTextField(SetupTextMesh(prefab, LocalizationManager.FlatHeroesText.TwitchChannel, 6, true), defaultTwitchChannel, 25, "[channel name]");

            // Fills 27 entries by casting each index to Language and asking for that language's
            // own name. LanguageOption later casts its index straight back to Language, so
            // position i must stay equal to enum value i.
            string[] languages = new string[27];

            for (int i =0; i < languages.Length; i++)
            {
                languages[i] = LocalizationManager.Get().GetTranslatedText(LocalizationManager.FlatHeroesText.LanguageItself, (LocalizationManager.Language)i).stringText;
            }

            int languageIndex = SaveGameManager.Get().GetOptionState(Options.Language, 0);
            m_options[(int)Options.Language] = new LanguageOption(SetupTextMesh(prefab, LocalizationManager.FlatHeroesText.LanguageItself, 7, false), languages, languageIndex);

            // GetComponentsInChildren includes the background's own renderer, so it also gets 2
            // here; the next assignment after the loop drops it back to 1 so the rows draw above
            // it.
            foreach (Renderer r in m_menuBackground.GetComponentsInChildren<Renderer>())
            {
                r.sortingOrder = 2;
            }

            renderer.sortingOrder = 1;

            m_showAndHideOptionsButton = new lemon.ActionParallelList();
            m_showAndHideOptionsButton.Add(new lemon.ActivateAndShowAction(m_buttonIcon));
            // The delayed slide means the button appears, stays for 5 seconds, then drops 0.2
            // units out of the way.
            m_showAndHideOptionsButton.AddWithDelay(new lemon.PositionInterpolationRelative(m_buttonIcon.transform, Vector3.down * 0.2f, 0.5f, lemon.Ease.InBackSuperLight), 5f);

            m_bringUpOptionsButton = new lemon.PositionInterpolation(m_buttonIcon.transform, Vector3.zero, 0.2f, lemon.Ease.InOutSin);
            // Both button tweens start from wherever the button currently is, so they can
            // interrupt the delayed slide cleanly.
            m_bringUpOptionsButton.useCurrentValueAsStart = true;

            m_putDownOptionsButton = new lemon.PositionInterpolation(m_buttonIcon.transform, Vector3.zero, 0.2f, lemon.Ease.InOutSin);
            m_putDownOptionsButton.useCurrentValueAsStart = true;

            // Show and hide run in real time because opening the panel multiplies game time by 0.
            SetShowTimeMode(lemon.TimeMode.Real);

            // m_show and m_hide are inherited lists; they are cleared and rebuilt with this
            // panel's tweens.
            m_show.Clear();
            lemon.PositionInterpolation positionInterpolationShow = new lemon.PositionInterpolation(m_menuBackground.transform, initialMenuPosition, 0.2f, lemon.Ease.OutSin);
            positionInterpolationShow.useCurrentValueAsStart = true;
            positionInterpolationShow.useLocalValues = true;
            // The background is activated before its slide so the movement is visible from the
            // first frame.
            m_show.Add(new lemon.ActivateGameObject(m_menuBackground.gameObject, true));
            m_show.Add(positionInterpolationShow);
            m_show.Add(m_bringUpOptionsButton);

            // Fades the overlay up to alpha 0.5 over 0.2 seconds.
            lemon.ColorAlphaMaterialInterpolation colorAlphaDimBackground = new lemon.ColorAlphaMaterialInterpolation(m_dimBackground.GetComponent<Renderer>().material, backgroundColor.a, 0.2f, lemon.Ease.InQuad);
            m_show.Add(new lemon.ActivateGameObject(m_dimBackground.gameObject, true));
            m_show.Add(colorAlphaDimBackground);

            m_hide.Clear();

            lemon.PositionInterpolation positionInterpolationHide = new lemon.PositionInterpolation(m_menuBackground.transform, finalMenuPosition, 0.15f, lemon.Ease.InBackLight);
            positionInterpolationHide.useCurrentValueAsStart = true;
            positionInterpolationHide.useLocalValues = true;
            // Sequence: slide the panel back off-screen in 0.15 seconds, then deactivate the
            // overlay.
            lemon.ActionList positionAndDeavtivate = new lemon.ActionList();
            positionAndDeavtivate.Add(positionInterpolationHide);
            positionAndDeavtivate.Add(new lemon.ActivateGameObject(m_dimBackground.gameObject, false));
            m_hide.Add(positionAndDeavtivate);

            m_hide.Add(m_putDownOptionsButton);

            // Runs in parallel with the slide: the overlay fades to alpha 0 over the same 0.15
            // seconds and is then deactivated.
            lemon.ActionList colorAndDeavtivate = new lemon.ActionList();
            colorAndDeavtivate.Add(new lemon.ColorAlphaMaterialInterpolation(m_dimBackground.GetComponent<Renderer>().material, 0, 0.15f, lemon.Ease.InQuad));
            colorAndDeavtivate.Add(new lemon.ActivateGameObject(m_dimBackground.gameObject, false));
            m_hide.Add(colorAndDeavtivate);

            // Selection animations also run in real time so they play while the game is frozen.
            m_optionsChangeAction = new lemon.ActionParallelList();
            m_optionsChangeAction.name = "options animate change";
            m_optionsChangeAction.timeMode = lemon.TimeMode.Real;

            m_screenShakeActiveFeedback = new lemon.ActionParallelList();
            m_screenShakeActiveFeedback.timeMode = lemon.TimeMode.Real;
            // Short sideways buzz of the screen-shake label, played as feedback when shake is
            // switched on.
            m_screenShakeActiveFeedback.Add(new lemon.BuzzAction(m_options[(int)Options.ScreenShake].optionTextMesh.transform, 0.2f, 2, Vector3.right, 0.005f, lemon.Ease.OutQuintic));

            m_vibrationActiveFeedback = new lemon.ActionParallelList();
            m_vibrationActiveFeedback.timeMode = lemon.TimeMode.Real;
            // Both rotors are driven together as feedback when vibration is switched on.
            m_vibrationActiveFeedback.Add(new lemon.VibrateAllGamePads(lemon.VibrateRotor.Weak, 0.5f, 1f, 0.2f, lemon.Ease.Linear));
            m_vibrationActiveFeedback.Add(new lemon.VibrateAllGamePads(lemon.VibrateRotor.Strong, 0.5f, 1f, 0.2f, lemon.Ease.Linear));
        }

        /// <summary>
        /// Idempotent. Each enable re-arms the release check, places the button, sets both button
        /// tween targets from that spot, and replays the appear-then-slide-down sequence.
        /// </summary>
        public void EnableOptionsMenu()
        {
            if (m_isEnabled)
                return;

            m_isEnabled = true;
            m_haveButtonsBeenUp = false;
            m_timeEnabled = Time.realtimeSinceStartup;

            Camera camera = Camera.main;

            float pixelWidth = camera.pixelWidth;
            float pixelHeight = camera.pixelHeight;

            // The margin scales with width: at 1920 pixels it is 67.2 pixels, used for both screen
            // coordinates.
            float topMargin = pixelWidth * 0.035f;
            m_buttonIcon.SetPosition3D(lemon.CameraManager.Get().ScreenToWorldPoint(new Vector3(topMargin, topMargin, 1.2f)));

            m_bringUpOptionsButton.Set(m_buttonIcon.transform.position);
            // 0.2 below matches the distance of the delayed slide in m_showAndHideOptionsButton.
            m_putDownOptionsButton.Set(m_buttonIcon.transform.position + Vector3.down * 0.2f);

            m_showAndHideOptionsButton.Execute();
        }

        /// <summary>
        /// Idempotent. It stops the pending slide, hides the button, and if the panel is open
        /// closes it, which also releases the time multiplier and saves all settings.
        /// </summary>
        public void DisableOptionsMenu()
        {
            if (!m_isEnabled)
                return;

            m_isEnabled = false;

            m_showAndHideOptionsButton.Stop();

            lemon.HideAndDeactivateAction hideAndDeactivate = new lemon.HideAndDeactivateAction(m_buttonIcon);
            hideAndDeactivate.Execute();

            if (lemonActive)
                CloseOptionsMenu();
        }

        public bool GetLockPaletteEnabled()
        {
            // Each getter casts a fixed slot to its expected subclass and reads the widget's live
            // state.
            OptionToggle option = m_options[(int)Options.LockPalette] as OptionToggle;
            return option.toggle.status == lemon.flat.ui.Toggle.Status.On;
        }

        public int GetMusicVolume()
        {
            OptionProgressive option = m_options[(int)Options.MusicVolume] as OptionProgressive;
            // Returns the widget's integer step, which is also what gets saved.
            return option.progressionSquares.value;
        }

        public int GetSfxVolume()
        {
            OptionProgressive option = m_options[(int)Options.SfxVolume] as OptionProgressive;
            return option.progressionSquares.value;
        }

        public bool GetVibrationEnabled()
        {
            OptionToggle option = m_options[(int)Options.Vibration] as OptionToggle;
            return option.toggle.status == lemon.flat.ui.Toggle.Status.On;
        }

        public bool GetScreenShakeEnabled()
        {
            OptionToggle option = m_options[(int)Options.ScreenShake] as OptionToggle;
            return option.toggle.status == lemon.flat.ui.Toggle.Status.On;
        }

        public LeaderboardId GetLeaderboardId()
        {
            LeaderboardIdOption option = m_options[(int)Options.LeaderboardId] as LeaderboardIdOption;
            // Before the first open this returns the saved value; see LeaderboardIdOption.
            return option.GetCurrentLeaderboardId();
        }

        public string GetTwitchChannel()
        {
            OptionTextField option = m_options[(int)Options.TwitchChannel] as OptionTextField;
            // Returns an empty string while the placeholder is showing.
            return option.GetText();
        }

        public LocalizationManager.Language GetLanguageOption()
        {
            LanguageOption option = m_options[(int)Options.Language] as LanguageOption;
            // The list index is cast directly to Language, which relies on the names array being
            // built in enum order.
            return (LocalizationManager.Language)option.GetCurrentOption();
        }

        /// <summary>
        /// Runs every frame but does nothing until enabled, and nothing in presentation mode.
        /// </summary>
        private void Update()
        {
            if (!m_isEnabled || Game.Get().isPresentation)
                return;

            //this needs to be done since sometimes you enter the settings menu prematurely due to OptionsButton
            // still being pressed when entering the gameplay mode and after a while the button
            // stops being pressed but the setting menu was discarded as it could be executed not very fequently
            // and the menu was frozen while the user having to kill the game to be able to access it.

            if(!m_haveButtonsBeenUp)
            {
                // Input is accepted only after 0.5 real seconds have passed and the options button
                // reads -1, which the code treats as not held.
                if(Time.realtimeSinceStartup - m_timeEnabled > 0.5f)
                {
                    if(lemon.MenuInput.GetButton("OptionsMenu")== -1)
                        m_haveButtonsBeenUp = true;
                }
                // Returns in every frame of the waiting period, including the frame that sets the
                // flag, so input starts on the next frame.
                return;
            }

            bool textIsEditing = false;

            // Only the highlighted option gets a per-frame update, and only the text field returns
            // true, while it is editing.
            if (lemonActive)
                textIsEditing = m_options[m_currentOption].UpdateIfActive();

            if (textIsEditing)
            {
                // While text is being edited, only "Previous" is read, so typed characters do not
                // move the selection; results 0 to 3 run the option's button action, which for the
                // text field toggles editing off.
                int resultState = lemon.MenuInput.GetButtonDown("Previous", rewiredPlayer);

                if (resultState >= 0 && resultState < 4)
                {
                    lemon.ActionParallelList changeAction = new lemon.ActionParallelList();
                    changeAction.timeMode = lemon.TimeMode.Real;

                    changeAction.Add(m_options[m_currentOption].GetChangeOnButtonAction());

                    changeAction.Execute();
                }
            }

            if (!textIsEditing)
            {
                // Any result other than -1 counts as a press; the options button toggles the panel
                // open or closed.
                int resultState = lemon.MenuInput.GetButtonDown("OptionsMenu", rewiredPlayer);
            
                if (resultState != -1)
                {
                    if (lemonActive)
                        CloseOptionsMenu();
                    else
                        OpenOptionsMenu();
                }
                else
                {
                    // "Previous" only closes an open panel; when the panel is closed it does
                    // nothing.
                    resultState = lemon.MenuInput.GetButtonDown("Previous", rewiredPlayer);

                    if (resultState != -1 && lemonActive)
                    {
                        CloseOptionsMenu();
                    }

                    if (lemonActive)
                    {
                        // Up or down on either stick moves the selection by one row; the else
                        // means at most one move per frame.
                        if (lemon.MenuInput.Get().GetJoystickDirection(lemon.MenuInput.Joystick.Left, lemon.MenuInput.JoystickDirection.Up)
                            || lemon.MenuInput.Get().GetJoystickDirection(lemon.MenuInput.Joystick.Right, lemon.MenuInput.JoystickDirection.Up))
                        {
                            PreviousOption();
                        }
                        else if (lemon.MenuInput.Get().GetJoystickDirection(lemon.MenuInput.Joystick.Left, lemon.MenuInput.JoystickDirection.Down)
                            || lemon.MenuInput.Get().GetJoystickDirection(lemon.MenuInput.Joystick.Right, lemon.MenuInput.JoystickDirection.Down))
                        {
                            NextOption();
                        }

                        // Set whenever Select or a horizontal direction ran the option's action,
                        // even if that action was the dummy, so the side effects below re-read the
                        // widget state.
                        bool changeOn = false;
                        resultState = lemon.MenuInput.GetButtonDown("Select", rewiredPlayer);

                        if (resultState != -1)
                        {
                            lemon.ActionParallelList changeAction = new lemon.ActionParallelList();
                            changeAction.timeMode = lemon.TimeMode.Real;
                            
                            changeAction.Add(m_options[m_currentOption].GetChangeOnButtonAction());

                            changeAction.Execute();
                            changeOn = true;
                        }

                        if(lemon.MenuInput.Get().GetJoystickDirection(lemon.MenuInput.Joystick.Left, lemon.MenuInput.JoystickDirection.Right)
                            || lemon.MenuInput.Get().GetJoystickDirection(lemon.MenuInput.Joystick.Right, lemon.MenuInput.JoystickDirection.Right))
                        {
                            // Right is checked before left, so only one direction is applied per
                            // frame.
                            lemon.ActionParallelList changeAction = new lemon.ActionParallelList();
                            changeAction.timeMode = lemon.TimeMode.Real;

                            changeAction.Add(m_options[m_currentOption].GetChangeOnDirectionAction(lemon.Horizontal.Right));

                            changeAction.Execute();
                            changeOn = true;
                        }
                        else if (lemon.MenuInput.Get().GetJoystickDirection(lemon.MenuInput.Joystick.Left, lemon.MenuInput.JoystickDirection.Left)
                            || lemon.MenuInput.Get().GetJoystickDirection(lemon.MenuInput.Joystick.Right, lemon.MenuInput.JoystickDirection.Left))
                        {
                            lemon.ActionParallelList changeAction = new lemon.ActionParallelList();
                            changeAction.timeMode = lemon.TimeMode.Real;

                            changeAction.Add(m_options[m_currentOption].GetChangeOnDirectionAction(lemon.Horizontal.Left));

                            changeAction.Execute();
                            changeOn = true;

                        }

                        if(changeOn)
                        {
                            // LeaderboardId, TwitchChannel and Language have no case here: the
                            // first two are read only when the panel closes, and the language
                            // option applies its own change through localization.
                            switch ((Options)m_currentOption)
                            {
                                case Options.SfxVolume:
                                    {
                                        OptionProgressive currentOption = m_options[m_currentOption] as OptionProgressive;
                                        SoundEffectPlayer.mainVolume = currentOption.progressionSquares.value01;
                                    }
                                    break;
                                case Options.MusicVolume:
                                    {
                                        OptionProgressive currentOption = m_options[m_currentOption] as OptionProgressive;
                                        // Uses the same 0.35 scaling as Init so live changes match
                                        // loaded values.
                                        MusicManager.Get().userVolume = currentOption.progressionSquares.value01 * 0.35f;
                                    }
                                    break;
                                case Options.Vibration:
                                    {
                                        OptionToggle currentOption = m_options[m_currentOption] as OptionToggle;
                                        lemon.GamePad.AllowVibrate(currentOption.toggle.status == lemon.flat.ui.Toggle.Status.On);
                                        // Feedback plays only when the toggle ends up on, never
                                        // when it is switched off.
                                        if (currentOption.toggle.status == lemon.flat.ui.Toggle.Status.On)
                                            m_vibrationActiveFeedback.Execute();
                                    }
                                    break;
                                case Options.ScreenShake:
                                    {
                                        OptionToggle currentOption = m_options[m_currentOption] as OptionToggle;
                                        lemon.CameraManager.Get().shakeEnabled = currentOption.toggle.status == lemon.flat.ui.Toggle.Status.On;
                                        // The buzz feedback runs only after shake is enabled, so
                                        // the player sees the setting take effect.
                                        if (currentOption.toggle.status == lemon.flat.ui.Toggle.Status.On)
                                            m_screenShakeActiveFeedback.Execute();
                                    }
                                    break;
                                case Options.LockPalette:
                                    {
                                        OptionToggle currentOption = m_options[m_currentOption] as OptionToggle;
                                        StyleManager.Get().lockPalette = currentOption.toggle.status == lemon.flat.ui.Toggle.Status.On;
                                    }
                                    break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Every open starts on the first row and refreshes colours from the current style. It
        /// freezes game time under this object's multiplier and keeps music playing at normal
        /// speed. It then calls OnMenuOpen on each option, so the leaderboard list is rebuilt
        /// before use.
        /// </summary>
        void OpenOptionsMenu()
        {
            m_currentOption = 0;

            UpdateColors();
            AnimateOptionChange().Execute();

            // Multiplier 0 stops gameplay; CloseOptionsMenu releases the same multiplier by
            // passing this as the key.
            lemon.TimeManager.Get().MultiplyTime(this, 0f);
            Show().Execute();

            MusicManager.Get().followTimeScale = false;

            // Runs after UpdateColors, so when LeaderboardIdOption calls SetOptions it re-applies
            // a colour that is already current.
            for (int o = 0; o < (int)Options.Count; o++)
                m_options[o].OnMenuOpen();
        }

        /// <summary>
        /// Releases the time freeze and hides the panel, then stores every setting; SaveData is
        /// called once, after all values are set.
        /// </summary>
        void CloseOptionsMenu()
        {
            lemon.TimeManager.Get().FinishMultiplier(this);
            Hide().Execute();

            SaveGameManager.Get().SetOptionState(Options.LockPalette, GetLockPaletteEnabled() ? 1 : 0);
            SaveGameManager.Get().SetOptionState(Options.MusicVolume, GetMusicVolume());
            SaveGameManager.Get().SetOptionState(Options.SfxVolume, GetSfxVolume());
            SaveGameManager.Get().SetOptionState(Options.Vibration, GetVibrationEnabled() ? 1 : 0);
            SaveGameManager.Get().SetOptionState(Options.ScreenShake, GetScreenShakeEnabled() ? 1 : 0);
            // Leaderboard and language are saved as enum ints, matching how Init reads them back.
            SaveGameManager.Get().SetOptionState(Options.LeaderboardId, (int)GetLeaderboardId());
            SaveGameManager.Get().SetOptionState(Options.Language, (int)GetLanguageOption());
            SaveGameManager.Get().SaveData();

            // An empty channel (placeholder showing) is written as an empty string, which Init
            // reads back as unset.
            PlayerPrefs.SetString(LocalizationManager.FlatHeroesText.TwitchChannel.ToString(), GetTwitchChannel());

            // Restores music following the game time scale, undoing the change made on open.
            MusicManager.Get().followTimeScale = true;
        }

        void NextOption()
        {
            // Wraps forward: with eight options, index 7 becomes 0.
            m_currentOption = (m_currentOption + 1) % (int)Options.Count;

            AnimateOptionChange().Execute();
        }

        void PreviousOption()
        {
            // Wraps backward: index 0 becomes -1, which is then replaced by Count - 1, that is 7.
            --m_currentOption;

            if (m_currentOption == -1)
                m_currentOption = (int)Options.Count - 1;

            AnimateOptionChange().Execute();
        }

        /// <summary>
        /// Stops the running list before clearing it so half-finished tweens do not keep running.
        /// It then gives the highlighted row its select action and every other row its deselect
        /// action, and returns the list for the caller to execute.
        /// </summary>
        lemon.Action AnimateOptionChange()
        {
            m_optionsChangeAction.Stop();
            m_optionsChangeAction.Clear();

            for (int o = 0; o < m_options.Length; o++)
            {
                if (o == m_currentOption)
                    m_optionsChangeAction.Add(m_options[o].GetSelectAction());
                else
                    m_optionsChangeAction.Add(m_options[o].GetDeselectAction());
            }

            return m_optionsChangeAction;
        }

        void UpdateColors()
        {
            // The panel is tinted 15% toward white from the style background; a black background
            // (0,0,0) gives (0.15,0.15,0.15).
            m_menuBackground.GetComponent<Renderer>().material.color = Color.Lerp(StyleManager.Get().GetBackgroundColour(), Color.white, 0.15f);

            Color specialColor = StyleManager.Get().GetSpecialColor();
            m_optionsTitleTextMesh.color = specialColor;

            // Each option passes the colour on to its own widget as well.
            for (int o = 0; o < m_options.Length; o++)
            {
                m_options[o].SetColor(specialColor);
            }
        }

        /// <summary>
        /// Creates a row label parented to the panel and positioned by its row number; it is
        /// optionally registered for retranslation.
        /// </summary>
        TextMesh SetupTextMesh(TextMesh textMeshPrefab, LocalizationManager.FlatHeroesText textId, int optionNum, bool addToTranslatedTextList)
        {
            string text = LocalizationManager.Get().GetTranslatedText(textId).stringText;

            TextMesh textMesh = Object.Instantiate(textMeshPrefab, Vector3.right * 1000, Quaternion.identity);
            textMesh.fontSize = 40;
            textMesh.anchor = TextAnchor.MiddleLeft;
            textMesh.text = text;
            textMesh.transform.localScale = Vector3.one * OptionBase.optionsTextMeshScale;
            textMesh.transform.parent = m_menuBackground.transform;

            float verticalSpacing = 0.15f;
            // Rows step down evenly from y 0.15 below the title at 0.2. With Count 8, row 4 gives
            // 4/8 = 0.5 and y = 0.15 - 0.075 = 0.075, and row 7 gives y = 0.01875, so each row is
            // 0.01875 apart.
            float normalizedIndex = optionNum / (float)Options.Count;
            textMesh.transform.localPosition = new Vector3(0.01f, 0.15f - normalizedIndex * verticalSpacing, -0.1f);

            if (addToTranslatedTextList)
                LocalizationManager.Get().AddTranslatedTextMesh(textMesh, textId);

            return textMesh;
        }

        #region class OptionBase

        /// <summary>
        /// Base for every row. Selection scales the label to 1.13 times its size at full alpha, and
        /// deselection returns it to base scale at alpha 0.6. Subclasses append their widget's
        /// tweens to the same two lists so one execute animates label and widget together. By
        /// default there is no per-frame update and both change actions are the dummy action.
        /// </summary>
        class OptionBase
        {
            /// <summary>
            /// Base scale of every row label, shared by SetupTextMesh and the select and deselect
            /// tweens.
            /// </summary>
            public static float optionsTextMeshScale = 0.0035f;

            public TextMesh optionTextMesh;

            protected lemon.ActionParallelList m_selectedAction;
            protected lemon.ActionParallelList m_deselectedAction;

            /// <summary>
            /// Horizontal gap, in panel-local units, between a label and its widget.
            /// </summary>
            protected float optionsRightOffset = 0.21f;
            protected float textMeshScaleOnSelcted = 1.13f;

            protected OptionBase(TextMesh textMesh)
            {
                optionTextMesh = textMesh;

                m_selectedAction = new lemon.ActionParallelList();
                m_selectedAction.Add(new lemon.ScaleInterpolation(optionTextMesh.transform, Vector3.one * optionsTextMeshScale * textMeshScaleOnSelcted, 0.2f, lemon.Ease.OutBack));
                m_selectedAction.Add(new lemon.TextMeshColorAlphaInterpolation(optionTextMesh, 1, 0.2f, lemon.Ease.OutBack));

                m_deselectedAction = new lemon.ActionParallelList();
                m_deselectedAction.Add(new lemon.ScaleInterpolation(optionTextMesh.transform, Vector3.one * optionsTextMeshScale, 0.2f, lemon.Ease.OutSin));
                m_deselectedAction.Add(new lemon.TextMeshColorAlphaInterpolation(optionTextMesh, 0.6f, 0.2f, lemon.Ease.OutSin));
            }

            public Transform transform
            {
                get
                {
                    return optionTextMesh.transform;
                }
            }

            /// <summary>
            /// Called on every panel open; only LeaderboardIdOption overrides it.
            /// </summary>
            public virtual void OnMenuOpen()
            {
            }

            /// <summary>
            /// Returns true only while an option is capturing text input, which makes Update skip
            /// normal navigation.
            /// </summary>
            public virtual bool UpdateIfActive()
            {
                return false;
            }

            public virtual void SetColor(Color color)
            {
                optionTextMesh.color = color;
            }

            public virtual lemon.Action GetSelectAction()
            {
                return m_selectedAction;
            }

            public virtual lemon.Action GetDeselectAction()
            {
                return m_deselectedAction;
            }

            /// <summary>
            /// The dummy action is returned where an option has nothing to do for that input.
            /// </summary>
            public virtual lemon.Action GetChangeOnButtonAction()
            {
                return lemon.Action.dummy;
            }

            public virtual lemon.Action GetChangeOnDirectionAction(lemon.Horizontal direction)
            {
                return lemon.Action.dummy;
            }
        }

        #endregion

        #region class OptionToggle

        /// <summary>
        /// Toggle widget placed to the right of the label at 2.5 times the label's scale, which
        /// gives 0.00875 here, growing 1.4 times to 0.01225 when selected; a saved true value turns
        /// it on during construction.
        /// </summary>
        class OptionToggle : OptionBase
        {
            public lemon.flat.ui.Toggle toggle;

            public OptionToggle(TextMesh textMesh, bool defaultValue) : base(textMesh)
            {
                toggle = lemon.flat.ui.Toggle.GenerateGameObject();
                toggle.transform.parent = optionTextMesh.transform.parent;
                toggle.transform.localScale = optionTextMesh.transform.localScale * 2.5f;
                toggle.transform.localPosition = optionTextMesh.transform.localPosition + Vector3.right * optionsRightOffset;

                toggle.Show().Execute();

                if (defaultValue)
                    toggle.GetTurnOnAction().Execute();

                // The deselect target below reuses the unscaled local scale captured here, so the
                // widget always returns to its base size.
                m_selectedAction.Add(new lemon.ScaleInterpolation(toggle.transform, toggle.transform.localScale * 1.4f, 0.2f, lemon.Ease.OutBack));
                m_selectedAction.Add(new lemon.LemonObject.ColorAlphaObjectInterpolation(toggle, 1, 0.2f, lemon.Ease.OutBack));

                m_deselectedAction.Add(new lemon.ScaleInterpolation(toggle.transform, toggle.transform.localScale, 0.2f, lemon.Ease.OutSin));
                m_deselectedAction.Add(new lemon.LemonObject.ColorAlphaObjectInterpolation(toggle, 0.6f, 0.2f, lemon.Ease.OutSin));
            }

            public override void SetColor(Color color)
            {
                base.SetColor(color);

                toggle.color = color;
            }

            /// <summary>
            /// Select flips the toggle; any status other than Off or On returns the base dummy
            /// action.
            /// </summary>
            public override lemon.Action GetChangeOnButtonAction()
            {
                switch (toggle.status)
                {
                    case lemon.flat.ui.Toggle.Status.Off:
                        return toggle.GetTurnOnAction();
                    case lemon.flat.ui.Toggle.Status.On:
                        return toggle.GetTurnOffAction();
                    default:
                        return base.GetChangeOnButtonAction();
                }
            }
        }
        #endregion

        #region OptionProgressive

        /// <summary>
        /// Stepped volume bar built as ProgressionSquares with the arguments 1, 3 and the saved
        /// value, placed and scaled like the toggle.
        /// </summary>
        class OptionProgressive : OptionBase
        {
            public lemon.flat.ui.ProgressionSquares progressionSquares;

            /// <summary>
            /// Last change action returned; while it is still active, further direction input is
            /// ignored so steps do not overlap.
            /// </summary>
            lemon.Action m_currentAction = lemon.Action.dummy;

            public OptionProgressive(TextMesh textMesh, int defaultValue) : base(textMesh)
            {
                progressionSquares = lemon.flat.ui.ProgressionSquares.GenerateGameObject(1, 3, defaultValue);
                progressionSquares.transform.parent = optionTextMesh.transform.parent;
                progressionSquares.transform.localScale = optionTextMesh.transform.localScale * 2.5f;
                progressionSquares.transform.localPosition = optionTextMesh.transform.localPosition + Vector3.right * optionsRightOffset;

                progressionSquares.Show().Execute();

                m_selectedAction.Add(new lemon.ScaleInterpolation(progressionSquares.transform, progressionSquares.transform.localScale * 1.4f, 0.2f, lemon.Ease.OutBack));
                m_selectedAction.Add(new lemon.LemonObject.ColorAlphaObjectInterpolation(progressionSquares, 1, 0.2f, lemon.Ease.OutBack));

                m_deselectedAction.Add(new lemon.ScaleInterpolation(progressionSquares.transform, progressionSquares.transform.localScale, 0.2f, lemon.Ease.OutSin));
                m_deselectedAction.Add(new lemon.LemonObject.ColorAlphaObjectInterpolation(progressionSquares, 0.6f, 0.2f, lemon.Ease.OutSin));
            }

            /// <summary>
            /// Left decreases the bar; any other direction increases it.
            /// </summary>
            public override lemon.Action GetChangeOnDirectionAction(lemon.Horizontal direction)
            {
                if (m_currentAction.isActive)
                    return lemon.Action.dummy;

                if (direction == lemon.Horizontal.Left)
                    m_currentAction = progressionSquares.GetDecreaseAction();
                else
                    m_currentAction = progressionSquares.GetIncreaseAction();

                return m_currentAction;
            }

            public override void SetColor(Color color)
            {
                base.SetColor(color);

                progressionSquares.color = color;
            }
        }

        #endregion

        #region class OptionTextField

        /// <summary>
        /// Free-text row. m_rawText holds the buffer while editing, textObject shows either the
        /// committed text or the placeholder, and usingEmptyString marks the placeholder so GetText
        /// returns an empty string.
        /// </summary>
        class OptionTextField : OptionBase
        {
            string m_rawText;

            protected TextObject textObject;
            int m_charLimit = 0;

            bool m_editing = false;

            string m_emptyStringValue;
            bool usingEmptyString = false;

            public OptionTextField(TextMesh textMesh, string defaultValue, int maxCharacters, string emptyStringValue) : base(textMesh)
            {
                textObject = TextObject.GenerateObject(FontType.OpenSansRegular);
                textObject.textMesh.anchor = TextAnchor.MiddleRight;
                textObject.transform.parent = optionTextMesh.transform.parent;
                // Fixed scale for the field's text object, independent of the row label scale.
                textObject.transform.localScale = Vector3.one * 0.00127f;
                textObject.transform.localPosition = optionTextMesh.transform.localPosition + Vector3.right * optionsRightOffset;

                m_charLimit = maxCharacters;
                m_emptyStringValue = emptyStringValue;

                // An empty default shows the placeholder and sets the placeholder flag.
                if (defaultValue.Length > 0)
                {
                    textObject.text = defaultValue;
                }
                else
                {
                    textObject.text = m_emptyStringValue;
                    usingEmptyString = true;
                }

                m_selectedAction.Add(new lemon.ScaleInterpolation(textObject.transform, textObject.transform.localScale * 1.15f, 0.2f, lemon.Ease.OutBack));
                m_selectedAction.Add(new lemon.LemonObject.ColorAlphaObjectInterpolation(textObject, 1, 0.2f, lemon.Ease.OutBack));

                m_deselectedAction.Add(new lemon.ScaleInterpolation(textObject.transform, textObject.transform.localScale, 0.2f, lemon.Ease.OutSin));
                m_deselectedAction.Add(new lemon.LemonObject.ColorAlphaObjectInterpolation(textObject, 0.6f, 0.2f, lemon.Ease.OutSin));
            }

            public override void SetColor(Color color)
            {
                base.SetColor(color);

                textObject.color = color;
            }

            /// <summary>
            /// While editing, consumes this frame's typed characters from Input.inputString and
            /// redraws the field; it returns true so Update suppresses navigation.
            /// </summary>
            public override bool UpdateIfActive()
            {
                bool textIsEditing = base.UpdateIfActive();

                if (m_editing)
                {
                    textIsEditing = true;

                    string input = Input.inputString;

                    for (int i = 0; i < input.Length; i++)
                    {
                        char c = input[i];

                        // Backspace on an empty buffer is ignored.
                        if (c == '\b') // backspace
                        {
                            if (m_rawText.Length > 0)
                            {
                                m_rawText = m_rawText.Remove(m_rawText.Length - 1);
                            }
                        }
                        else if (c == '\n' || c == '\r') // return
                        {
                            // Return ends editing and exits at once, so any characters after it in
                            // this frame are dropped, and this frame reports not editing.
                            SetEditing(false);
                            return false;
                        }
                        else
                        {
                            // Characters beyond the limit are discarded; with a limit of 25 the
                            // 26th character is ignored.
                            if (m_rawText.Length < m_charLimit)
                            m_rawText += c;
                        }
                    }

                    textObject.text = m_rawText;

                    if (m_rawText.Length < m_charLimit)
                    {
                        // Mathf.Repeat keeps the fractional second, so the caret shows for the
                        // first 0.6 of each second: at 12.3 it is visible, at 12.8 it is drawn
                        // fully transparent, which keeps the text width steady. No caret is drawn
                        // once the limit is reached.
                        if (Mathf.Repeat(Time.realtimeSinceStartup, 1) < 0.6f)
                            textObject.text += "|";
                        else
                            textObject.text += "<color=#00000000>|</color>";
                    }

                    // Bold italic rich text marks the field as being edited.
                    textObject.text = "<b><i>" + textObject.text + "</i></b>";
                }

                return textIsEditing;
            }

            public override lemon.Action GetChangeOnButtonAction()
            {
                // A new delegate action is built on each press; running it starts or ends editing.
                return new lemon.DelegateAction(ToggleEditing);
            }

            public string GetText()
            {
                if (usingEmptyString)
                    return string.Empty;

                return textObject.text;
            }

            void ToggleEditing()
            {
                SetEditing(!m_editing);
            }

            /// <summary>
            /// Starting an edit loads the buffer from the shown text, or an empty buffer if the
            /// placeholder was showing. Ending an edit removes all spaces ("my channel" becomes
            /// "mychannel") and commits the result, falling back to the placeholder when nothing is
            /// left.
            /// </summary>
            void SetEditing(bool newValue)
            {
                m_editing = newValue;

                if (m_editing)
                {
                    if(usingEmptyString)
                        m_rawText = string.Empty;
                    else
                        m_rawText = textObject.text;
                }
                else
                {
                    m_rawText = m_rawText.Replace(" ", string.Empty);

                    if (m_rawText.Length > 0)
                    {
                        textObject.text = m_rawText;
                        usingEmptyString = false;
                    }
                    else
                    {
                        textObject.text = m_emptyStringValue;
                        usingEmptyString = true;
                    }
                }
            }
        }
        #endregion

        #region class OptionSelfList

        /// <summary>
        /// Row whose label is replaced by the selected list entry, shown between two arrows. On
        /// select the text slides to the centre while the arrows fade in and spread out from it.
        /// Left and right change the index with wraparound, pulse the arrow on that side, and slide
        /// the old text out one side and the new text in from the other.
        /// </summary>
        class OptionSelfList : OptionBase
        {
            protected string[] m_optionsList;

            protected int m_currentIndex;

            /// <summary>
            /// The left arrow sits at the label's position and the right arrow sits
            /// optionsRightOffset to its right, so the centre lies 0.105 right of the label.
            /// </summary>
            protected Vector3 m_leftArrowPosition, m_rightArrowPosition, m_centerPosition;
            lemon.ActionParallelList m_changeTextAction;

            lemon.PositionInterpolation m_moveToSide, m_moveToCenter;

            lemon.Arrow m_leftArrow, m_rightArrow;

            float m_arrowsScale = 0.015f;

            public OptionSelfList(TextMesh textMesh, string[] optionsList, int defaultIndex) : base(textMesh)
            {
                // A null list is allowed; LeaderboardIdOption passes null and supplies entries
                // later through SetOptions. When a list is given, defaultIndex must be a valid
                // index into it.
                if (optionsList != null)
                {
                    m_optionsList = optionsList;
                    m_currentIndex = defaultIndex;
                    textMesh.text = optionsList[defaultIndex];
                }

                m_leftArrowPosition = optionTextMesh.transform.localPosition;
                m_rightArrowPosition = optionTextMesh.transform.localPosition + Vector3.right * optionsRightOffset;
                m_centerPosition = (m_leftArrowPosition + m_rightArrowPosition) * 0.5f;

                m_leftArrow = GenerateArrow();
                m_leftArrow.transform.localPosition = m_leftArrowPosition;
                // The two arrows are rotated 90 degrees in opposite directions so each points away
                // from the text.
                m_leftArrow.transform.Rotate(0f, 0f, 90f);

                m_rightArrow = GenerateArrow();
                m_rightArrow.transform.localPosition = m_rightArrowPosition;
                m_rightArrow.transform.Rotate(0f, 0f, -90f);

                // Shifts the text right by half its rendered width before switching to centre
                // anchoring, so it stays where the left-anchored text was.
                optionTextMesh.transform.position += Vector3.right * optionTextMesh.GetComponent<Renderer>().bounds.extents.x;
                optionTextMesh.anchor = TextAnchor.MiddleCenter;

                m_moveToCenter = new lemon.PositionInterpolation(optionTextMesh.transform, m_centerPosition, 0.2f, lemon.Ease.OutBackSuperLight);
                m_moveToCenter.useCurrentValueAsStart = true;
                m_moveToCenter.useLocalValues = true;

                m_selectedAction.Add(m_moveToCenter);
                m_selectedAction.Add(new lemon.ColorAlphaMaterialInterpolation(m_leftArrow.GetComponent<Renderer>().material, 1, 0.2f, lemon.Ease.InSin));
                m_selectedAction.Add(new lemon.ColorAlphaMaterialInterpolation(m_rightArrow.GetComponent<Renderer>().material, 1, 0.2f, lemon.Ease.InSin));
                m_selectedAction.Add(new lemon.PositionInterpolation(m_leftArrow.transform, m_centerPosition, m_leftArrowPosition, 0.2f, lemon.Ease.OutSin));
                m_selectedAction.Add(new lemon.PositionInterpolation(m_rightArrow.transform, m_centerPosition, m_rightArrowPosition, 0.2f, lemon.Ease.OutSin));

                // The deselect target is this shifted resting position; SetOptions and
                // OnOptionChange update it whenever the text width changes.
                m_moveToSide = new lemon.PositionInterpolation(optionTextMesh.transform, optionTextMesh.transform.localPosition, 0.2f, lemon.Ease.OutSin);
                m_moveToSide.useCurrentValueAsStart = true;
                m_moveToSide.useLocalValues = true;

                m_deselectedAction.Add(m_moveToSide);
                m_deselectedAction.Add(new lemon.ColorAlphaMaterialInterpolation(m_leftArrow.GetComponent<Renderer>().material, 0, 0.2f, lemon.Ease.OutSin));
                m_deselectedAction.Add(new lemon.ColorAlphaMaterialInterpolation(m_rightArrow.GetComponent<Renderer>().material, 0, 0.2f, lemon.Ease.OutSin));

                m_changeTextAction = new lemon.ActionParallelList();
            }

            public int GetCurrentOption()
            {
                return m_currentIndex;
            }

            lemon.Arrow GenerateArrow()
            {
                lemon.Arrow arrow = lemon.Arrow.GenerateObject();
                arrow.height = 0.26f;
                arrow.transform.parent = optionTextMesh.transform.parent;
                arrow.transform.localScale = Vector3.one * m_arrowsScale;
                arrow.topPos = 0;
                arrow.downPos = -0.1f;
                arrow.GetComponent<Renderer>().material.shader = lemon.ShaderUtils.transparentDiffuse;

                return arrow;
            }

            public override void SetColor(Color color)
            {
                base.SetColor(color);

                // Arrows are drawn only when the list holds at least two entries, so a single or
                // missing list shows no arrows; SetOptions calls this again for that reason.
                if (m_optionsList != null && m_optionsList.Length > 1)
                {
                    m_leftArrow.GetComponent<Renderer>().enabled = true;
                    m_rightArrow.GetComponent<Renderer>().enabled = true;

                    m_leftArrow.GetComponent<Renderer>().material.color = color;
                    m_rightArrow.GetComponent<Renderer>().material.color = color;
                }
                else
                {
                    m_leftArrow.GetComponent<Renderer>().enabled = false;
                    m_rightArrow.GetComponent<Renderer>().enabled = false;
                }
            }

            public override lemon.Action GetChangeOnDirectionAction(lemon.Horizontal direction)
            {
                // Input is ignored while the previous change is still animating, and a
                // single-entry list never changes.
                if (m_changeTextAction.isActive)
                    return lemon.Action.dummy;

                if (m_optionsList.Length == 1)
                    return lemon.Action.dummy;

                // Wraparound: with two entries, right from index 1 gives 2, which resets to 0;
                // left from 0 gives -1, which becomes 1.
                if (direction == lemon.Horizontal.Right)
                {
                    ++m_currentIndex;
                    if (m_currentIndex >= m_optionsList.Length)
                        m_currentIndex = 0;
                }
                else if (direction == lemon.Horizontal.Left)
                {
                    --m_currentIndex;
                    if (m_currentIndex <= -1)
                        m_currentIndex = m_optionsList.Length - 1;
                }

                // The arrow on the pressed side grows to 1.3 times its scale in 0.1 seconds and
                // shrinks back in the next 0.1, in sequence.
                lemon.ActionList arrowAction = new lemon.ActionList();

                lemon.ActionParallelList firstParallel = new lemon.ActionParallelList();
                if (direction == lemon.Horizontal.Right)
                    firstParallel.Add(new lemon.ScaleInterpolation(m_rightArrow.transform, m_arrowsScale, m_arrowsScale * 1.3f, 0.1f, lemon.Ease.InQuad));
                else
                    firstParallel.Add(new lemon.ScaleInterpolation(m_leftArrow.transform, m_arrowsScale, m_arrowsScale * 1.3f, 0.1f, lemon.Ease.InQuad));
                
                lemon.ActionParallelList secondParallel = new lemon.ActionParallelList();
                if (direction == lemon.Horizontal.Right)
                    secondParallel.Add(new lemon.ScaleInterpolation(m_rightArrow.transform, m_arrowsScale * 1.3f, m_arrowsScale, 0.1f, lemon.Ease.OutSin));
                else
                    secondParallel.Add(new lemon.ScaleInterpolation(m_leftArrow.transform, m_arrowsScale * 1.3f, m_arrowsScale, 0.1f, lemon.Ease.OutSin));

                arrowAction.Add(firstParallel);
                arrowAction.Add(secondParallel);

                // The shared list is cleared only after the isActive check, so an animation that
                // is still running is never cleared.
                m_changeTextAction.Clear();
                m_changeTextAction.Add(arrowAction);
                m_changeTextAction.Add(GenerateChangeTextAction(direction));

                return m_changeTextAction;
            }

            /// <summary>
            /// Pressing right makes the old text exit toward the right arrow and the new text enter
            /// from the left; pressing left swaps the two ends.
            /// </summary>
            protected virtual lemon.Action GenerateChangeTextAction(lemon.Horizontal direction) 
            {
                Vector3 rightPosition = m_rightArrowPosition, leftPosition = m_leftArrowPosition;
                if (direction == lemon.Horizontal.Left)
                {
                    rightPosition = m_leftArrowPosition;
                    leftPosition = m_rightArrowPosition;
                }

                return GenerateMoveOutAndInActions(optionTextMesh, m_centerPosition, leftPosition, rightPosition, m_optionsList[m_currentIndex]);
            }

            /// <summary>
            /// Sequence: slide out from the centre while fading to alpha 0 in 0.1 seconds, swap the
            /// text, slide in to the centre while fading back to 1 in 0.1 seconds, then refresh the
            /// deselect target, for 0.2 seconds in total.
            /// </summary>
            protected lemon.Action GenerateMoveOutAndInActions(TextMesh textMesh, Vector3 center, Vector3 inPosition, Vector3 outPosition, string newText)
            {
                lemon.ActionParallelList outParallel = new lemon.ActionParallelList();
                lemon.PositionInterpolation outPositionInterpolation = new lemon.PositionInterpolation(textMesh.transform, m_centerPosition, outPosition, 0.1f, lemon.Ease.InSin);
                outPositionInterpolation.useLocalValues = true;
                outParallel.Add(outPositionInterpolation);
                outParallel.Add(new lemon.TextMeshColorAlphaInterpolation(textMesh, 0, 0.1f, lemon.Ease.InSin));

                lemon.ActionParallelList inParallel = new lemon.ActionParallelList();
                lemon.PositionInterpolation inPositionInterpolation = new lemon.PositionInterpolation(textMesh.transform, inPosition, m_centerPosition, 0.1f, lemon.Ease.OutSin);
                inPositionInterpolation.useLocalValues = true;
                inParallel.Add(inPositionInterpolation);
                inParallel.Add(new lemon.TextMeshColorAlphaInterpolation(textMesh, 1, 0.1f, lemon.Ease.OutSin));

                lemon.ActionList actions = new lemon.ActionList();
                actions.Add(outParallel);
                actions.Add(new lemon.TextMeshSetText(textMesh, newText));
                actions.Add(inParallel);

                actions.Add(new lemon.DelegateAction(OnOptionChange));

                return actions;
            }

            /// <summary>
            /// Replaces the list and keeps the index in range with a modulo: index 1 with a new
            /// one-entry list becomes 0. It then places the text at its left-side resting spot for
            /// the new width and re-evaluates arrow visibility through SetColor.
            /// </summary>
            protected void SetOptions(string[] newOptions)
            {
                m_optionsList = newOptions;
                m_currentIndex = m_currentIndex % m_optionsList.Length;

                optionTextMesh.text = m_optionsList[m_currentIndex];
                Vector3 posA = m_leftArrowPosition + Vector3.right * optionTextMesh.GetComponent<Renderer>().bounds.extents.x;
                optionTextMesh.transform.position = posA;
                m_moveToSide.Set(posA);

                SetColor(optionTextMesh.color);
            }

            /// <summary>
            /// Runs after a change while the row is selected and scaled by 1.13, so the measured
            /// half-width is divided by 1.13 to get the unselected width; extents of 0.113 give 0.1
            /// past the left arrow.
            /// </summary>
            private void OnOptionChange()
            {
                Vector3 posB = m_leftArrowPosition + Vector3.right * optionTextMesh.GetComponent<Renderer>().bounds.extents.x / textMeshScaleOnSelcted;
                m_moveToSide.Set(posB);
            }
        }


        /// <summary>
        /// Besides the slide, switches every registered text mesh to the chosen language; the index
        /// is cast directly to Language.
        /// </summary>
        class LanguageOption : OptionSelfList
        {
            public LanguageOption(TextMesh textMesh, string[] optionsList, int defaultIndex) : base(textMesh, optionsList, defaultIndex)
            {
            }

            protected override lemon.Action GenerateChangeTextAction(lemon.Horizontal direction)
            {
                Vector3 rightPosition = m_rightArrowPosition, leftPosition = m_leftArrowPosition;
                if (direction == lemon.Horizontal.Left)
                {
                    rightPosition = m_leftArrowPosition;
                    leftPosition = m_rightArrowPosition;
                }

                lemon.ActionParallelList parallels = new lemon.ActionParallelList();
                parallels.Add(GenerateMoveOutAndInActions(optionTextMesh, m_centerPosition, leftPosition, rightPosition, m_optionsList[m_currentIndex]));

                // The 0.1 second delay matches the slide-out, so the language switch starts just
                // as the new name appears.
                parallels.AddWithDelay(LocalizationManager.Get().GenerateChangeAllTextMeshesLanguage((LocalizationManager.Language)m_currentIndex), 0.1f);
                
                return parallels;
            }
        }

        /// <summary>
        /// Its list is rebuilt on each open: Steam always, Twitter only when a Twitter id exists.
        /// m_defaultOptionIndex holds the saved enum value until the first open and is -1
        /// afterwards.
        /// </summary>
        class LeaderboardIdOption : OptionSelfList
        {
            List<LeaderboardId> m_leaderboardNames;

            int m_defaultOptionIndex;

            public LeaderboardIdOption(TextMesh textMesh, int defaultIndex) : base(textMesh, null, defaultIndex)
            {
                m_defaultOptionIndex = defaultIndex;
            }

            public override void OnMenuOpen()
            {
                m_leaderboardNames = new List<LeaderboardId>();
                List<string> leaderboardIds = new List<string>();

                AddLeaderboardOption(leaderboardIds, "Steam", LeaderboardId.Steam);

                if (FHPlayerID.general.twitterID != null)
                {
                    AddLeaderboardOption(leaderboardIds, "Twitter", LeaderboardId.Twitter);
                }

                // The saved enum value is turned into a list position once. If it is not in the
                // list, for example a saved Twitter choice with no Twitter id, the index stays at
                // 0 and Steam is selected.
                if (m_defaultOptionIndex != -1)
                {
                    LeaderboardId defaultLeaderboardId = (LeaderboardId)m_defaultOptionIndex;

                    for (int i = 0; i < m_leaderboardNames.Count; i++)
                    {
                        if (m_leaderboardNames[i] == defaultLeaderboardId)
                        {
                            m_currentIndex = i;
                            break;
                        }
                    }

                    m_defaultOptionIndex = -1;
                }

                // On later opens the kept index is wrapped by SetOptions if the list shrank, so a
                // Twitter selection falls back to Steam when Twitter disappears.
                SetOptions(leaderboardIds.ToArray());
                base.OnMenuOpen();
            }

            public LeaderboardId GetCurrentLeaderboardId()
            {
                // Before the first open there is no list yet, so the saved value is returned
                // unchanged.
                if (m_defaultOptionIndex != -1)
                {
                    LeaderboardId leaderboardId = (LeaderboardId)m_defaultOptionIndex;
                    return leaderboardId;
                }

                int currentOption = GetCurrentOption();

                return m_leaderboardNames[currentOption];
            }

            void AddLeaderboardOption(List<string> leaderboardIds, string optionText, LeaderboardId leaderboardIdEnum)
            {
                // Each entry is the localized leaderboard text with the platform name filled in;
                // the enum is stored alongside so list positions map back to ids.
                string finalText = LocalizationManager.Get().GetTranslatedTextWithParameter(LocalizationManager.FlatHeroesText.LeaderboardId, optionText).stringText;
                leaderboardIds.Add(finalText);
                m_leaderboardNames.Add(leaderboardIdEnum);
            }
        }

        #endregion
    }
}
