/*
 * Turns each player's device or AI state into per-frame input values that gameplay scripts query,
 * and drives the controller light animations. Init must run first: it caches the owner's
 * components, picks the Rewired player or AI for the owner's controller index, builds the assign
 * and unassign light sequences and subscribes to pause events. Each Update copies the previous
 * button states and then resamples buttons and axes through UpdateControls, so the Down and Up
 * getters see the change between two frames. The Get* getters return zero or false while
 * PlayerInput has the asking script locked, whereas the *Input readers query Rewired directly.
 * SetMode and the pause handlers choose which Rewired maps are enabled for the current game state.
 */
using System;
using UnityEngine;
using lemon;
using Action = lemon.Action;
using Rewired;

namespace flatHeroes
{
    //---------------------------------------------------------------------------------------------
    public class PlayerController : MonoBehaviour
    {
        //-----------------------------------------------------------------------------------------
        // Class
        public class HasADS4GamePadConditionalAction : ConditionalAction
        {
            //---------------------------------------------------------------------------------------
            // Atributes
            public PlayerController playerController;

            //---------------------------------------------------------------------------------------
            // Methods
            public HasADS4GamePadConditionalAction(PlayerController playerController, Action actionA, Action actionB): base(actionA,actionB)
            {
                this.playerController = playerController;
            }

            /// <summary>
            /// Returns true only when GetDualShockExtension finds a DualShock 4 extension, meaning
            /// a Rewired player is set, it has at least one joystick, and the first joystick
            /// provides the extension; the ConditionalAction base holds the two actions passed to
            /// the constructor and uses this check to choose between them.
            /// </summary>
            protected override bool ConditionCheck()
            {
                return playerController.GetDualShockExtension() != null;
            }
        }
        
        //-----------------------------------------------------------------------------------------
        // Public attributes
        public float controllerAssignAnimationTime = 0.3f;
        /// <summary>
        /// Duration in seconds of both steps of the unassign light animation; the assign time above
        /// is instead split across the colour fade, the delay and the two intensity steps built in
        /// Init.
        /// </summary>
        public float controllerUnassignAnimationTime = 0.2f;

        /// <summary>
        /// Written by SetControllerIndex and SetControllerNone; it selects the branch
        /// UpdateControls samples from and whether SetMode and the pause handlers reset the
        /// joystick maps.
        /// </summary>
        public MenuInput.ControllerType type
        {
            get;
            private set;
        }

        /// <summary>
        /// Flipped only by OnControllerAssigned and OnControllerUnassigned, not by changing the
        /// controller index, so it tracks which light animation ran last.
        /// </summary>
        public bool isControllerAssigned
        {
            get;
            private set;
        }
        
        /// <summary>
        /// Created together with a PlayerAIBrain the first time the controller index becomes -2 or
        /// lower; UpdateControls reads its values every frame while the type is AIBrain.
        /// </summary>
        public PlayerAIInterface playerAIInterface;
        /// <summary>
        /// Recomputed at the end of every UpdateControls; true only for gamepad or
        /// mouse-and-keyboard players with a pressed button or an analog value above the threshold
        /// used there.
        /// </summary>
        public bool gotInputLastFrame = false;
        
        //-----------------------------------------------------------------------------------------
        // Private attributes
        private string m_inputHorizontal;
        /// <summary>
        /// These action names are null until Init assigns them; the axis readers and
        /// GetButtonStatus use these fields, while UpdateControls polls buttons by literal names.
        /// </summary>
        private string m_inputVertical;
        private string m_inputAimHorizontal;
        private string m_inputAimVertical;
        private string m_inputTauntVertical;
        private string m_inputTauntHorizontal;
        private string m_inputJump;
        private string m_inputCharge;
        private string m_inputAttack;

        /// <summary>
        /// Holds the lock state that every Get* getter checks against the asking script.
        /// </summary>
        protected PlayerInput           m_playerInput;

        /// <summary>
        /// Provides the controller index and player index that the light, icon and AI checks read
        /// on every call.
        /// </summary>
        public PlayerStats              m_owner;
        protected PlayerMovement        m_playerMovement;
        protected Charge                m_charge;
        protected AttackCircle          m_attackCircle;
        protected RangeAttack m_rangeAttack;

        /// <summary>
        /// Latest sampled values, overwritten by UpdateControls each frame and returned by the Get*
        /// getters.
        /// </summary>
        protected bool                  m_jumpButton;
        protected bool                  m_attackButton; 
        protected bool                  m_chargeButton; 
        protected Vector2               m_movement;
        protected Vector2               m_aiming;
        protected Vector2               m_taunt;

        /// <summary>
        /// Copies of the button values taken at the start of Update, before resampling, so the Down
        /// and Up getters can compare two consecutive frames.
        /// </summary>
        private bool                    m_jumpButtonPreviousFrame;
        private bool                    m_attackButtonPreviousFrame;
        private bool                    m_chargeButtonPreviousFrame;

        // Rewired attributes
        public Player rewiredPlayer;
        /// <summary>
        /// Filled only when the controlPlayer1WithAllGamepads test setting is on; when it is
        /// non-null every reader merges all four Rewired players and does not use rewiredPlayer.
        /// </summary>
        public Player[] rewiredPlayers;

        // Light stuff
        private ActionParallelList      m_onControllerAssigned;
        /// <summary>
        /// Members of the assign sequence; their controller index and target colour are filled in
        /// at each OnControllerAssigned call rather than at construction.
        /// </summary>
        private GamepadLightInterpolation       m_gamepadAssignedColorLight;
        private GamepadLightIntensityInterpolation m_gamepadAssignedIntensityLightIn;
        private GamepadLightIntensityInterpolation m_gamepadAssignedIntensityLightOut;
        private ActionParallelList      m_onControllerUnassigned;
        /// <summary>
        /// Members of the unassign sequence, retargeted at each OnControllerUnassigned call.
        /// </summary>
        private GamepadLightInterpolation       m_playerColorLightOut;
        private GamepadLightIntensityInterpolation m_playerIntensityLightOut;

        //---------------------------------------------------------------------------------------
        public void Init(PlayerStats owner)
        {
            // m_owner must be set first because SetControllerIndex, SetGamePadLight and
            // OnControllerUnassigned below all read its controller index.
            m_owner = owner;
            m_playerInput = m_owner.c_playerInput;
            m_playerMovement = m_owner.c_playerMovement;
            m_charge = m_owner.c_charge;
            m_attackCircle = m_owner.c_attackCircle;
            m_rangeAttack = m_owner.c_rangeAttack;

            // Chooses the Rewired player or AI brain for the owner's current index and may attach
            // or detach the shared PlayerCursor.
            SetControllerIndex(m_owner.GetControllerIndex());
            // The light index is the controller index minus one, so a player on controller 1 sets
            // light 0 to black at full intensity.
            SetGamePadLight(Color.black, 1.0f);


            // Until these names are set, the axis readers and GetButtonStatus have no action to
            // query.
            m_inputHorizontal   = "MoveHorizontal";
            m_inputVertical     = "MoveVertical";
            m_inputJump         = "Jump";
            m_inputAttack       = "Attack";
            m_inputCharge = "Charge";
            m_inputAimHorizontal = "AimHorizontal";
            m_inputAimVertical = "AimVertical";
            m_inputTauntHorizontal = "TauntHorizontal";
            m_inputTauntVertical = "TauntVertical";

            // Colour lerping
            m_gamepadAssignedColorLight = new GamepadLightInterpolation(0, Color.black, controllerAssignAnimationTime, Ease.OutQuad);
            // Both intensity steps get half of the assign time, 0.15 s with the default 0.3 s,
            // while the colour fade gets the whole 0.3 s; controller indices are placeholders that
            // OnControllerAssigned overwrites.
            m_gamepadAssignedIntensityLightIn = new GamepadLightIntensityInterpolation(0, 0.6f, controllerAssignAnimationTime * 0.5f, Ease.OutBack);
            m_gamepadAssignedIntensityLightOut = new GamepadLightIntensityInterpolation(0, 0.6f, 0.2f, controllerAssignAnimationTime * 0.5f, Ease.OutBack);

            // Join the smaller ones
            ActionList smallActions = new ActionList();
            // The two intensity steps are grouped into one ActionList so they can be added to the
            // parallel list as a single delayed entry.
            smallActions.Add(m_gamepadAssignedIntensityLightIn);
            smallActions.Add(m_gamepadAssignedIntensityLightOut);

            // And build the total list
            m_onControllerAssigned = new ActionParallelList();
            m_onControllerAssigned.Add(m_gamepadAssignedColorLight);
            // The grouped intensity steps start 30 % into the assign time, 0.09 s with the
            // default, while the colour fade started at zero keeps running alongside them.
            m_onControllerAssigned.AddWithDelay(smallActions, controllerAssignAnimationTime * 0.3f);

            // Lights off
            m_playerColorLightOut = new GamepadLightInterpolation(0, Color.black, controllerUnassignAnimationTime, Ease.OutQuad);
            // The unassign colour fade and intensity drop both last the full unassign time, 0.2 s
            // by default, and start together.
            m_playerIntensityLightOut = new GamepadLightIntensityInterpolation(0, 0.2f, controllerUnassignAnimationTime, Ease.OutBack);
            // And build the total list
            m_onControllerUnassigned = new ActionParallelList();
            m_onControllerUnassigned.Add(m_playerColorLightOut);
            m_onControllerUnassigned.Add(m_playerIntensityLightOut);

            // Runs only after both sequences exist, because it stops the assign list; it leaves
            // the player flagged as unassigned with the light fading to the background colour.
            OnControllerUnassigned();

            // Add pause function
            PauseManager.onPauseEnter.Subscribe(SetPauseControls);
            // From here on, pausing and resuming reconfigure this player's maps through the two
            // handlers below.
            PauseManager.onPauseExit.Subscribe(SetExitPauseControls);
        }

        //---------------------------------------------------------------------------------------
        private void Update()
        {
            // Snapshots are taken before UpdateControls resamples; if jump read false last frame
            // and true now, GetJumpDown returns true for exactly this frame.
            m_jumpButtonPreviousFrame = m_jumpButton;
            m_attackButtonPreviousFrame = m_attackButton;
            m_chargeButtonPreviousFrame = m_chargeButton;
            UpdateControls();
        }

        //---------------------------------------------------------------------------------------
        // Set the mode depending of the state of the game.
        // The mode choice which controls (maps) are enabled.
        public void SetMode(Game.State state)
        {
            // AI and unassigned players have no Rewired player, so they get no map changes at all.
            if (rewiredPlayer != null)
            {
                // Only gamepad players have all maps cleared and a state-specific set enabled;
                // other types keep their maps and only gain the Debug and SlidePresentation maps
                // below.
                if (type == MenuInput.ControllerType.GamePad)
                {
                    // Disable all outher maps.
                    rewiredPlayer.controllers.maps.SetAllMapsEnabled(false);
                    
                    // InGame enables only Game, Menu enables Game, Default, PlayerSelection and
                    // Menu, Results enables only Menu, and any other state leaves a gamepad with
                    // every map disabled except the extras below.
                    switch (state)
                    {
                        case Game.State.InGame:
                            rewiredPlayer.controllers.maps.SetMapsEnabled(true, ControllerType.Joystick, "Default", "Game");
                            break;
                        case Game.State.Menu:
                            rewiredPlayer.controllers.maps.SetMapsEnabled(true, ControllerType.Joystick, "Default", "Game");
                            rewiredPlayer.controllers.maps.SetMapsEnabled(true, ControllerType.Joystick, "Default", "Default");
                            rewiredPlayer.controllers.maps.SetMapsEnabled(true, ControllerType.Joystick, "Default", "PlayerSelection");
                            rewiredPlayer.controllers.maps.SetMapsEnabled(true, ControllerType.Joystick, "Default", "Menu");
                            break;
                        case Game.State.Results:
                            rewiredPlayer.controllers.maps.SetMapsEnabled(true, ControllerType.Joystick, "Default", "Menu");
                            break;
                    }
                }
                
                // If we are in debug mode, enable that.
                if (Publishing.Get().build == Publishing.Build.Development)
                {
                    // Added after the state-specific maps, so Development builds keep the Debug
                    // maps in every state.
                    rewiredPlayer.controllers.maps.SetMapsEnabled(true, ControllerType.Joystick, "Default", "Debug");
                }
                
                // if we are in a presentation, enable that map too.
                if (Game.Get().isPresentation)
                {
                    // Presentation mode adds the slide maps on top of whatever the state enabled.
                    rewiredPlayer.controllers.maps.SetMapsEnabled(true, ControllerType.Joystick, "Default", "SlidePresentation");
                }
            }
        }

        //---------------------------------------------------------------------------------------
        // Set the controls when in pause mode.
        private void SetPauseControls(lemon.Event caller)
        {
            // While paused, a gamepad gets Menu and Game maps; the Debug and SlidePresentation
            // extras follow the same rules as SetMode.
            if (rewiredPlayer != null)
            {
                // Disable all maps.
                if (type == MenuInput.ControllerType.GamePad)
                {
                    rewiredPlayer.controllers.maps.SetAllMapsEnabled(false);
                    rewiredPlayer.controllers.maps.SetMapsEnabled(true, ControllerType.Joystick, "Default", "Menu");

                    // Also the game, as we can exit the game in the pause menu.
                    rewiredPlayer.controllers.maps.SetMapsEnabled(true, ControllerType.Joystick, "Default", "Game");
                }
                
                // If we are in debug mode, enable that.
                if (Publishing.Get().build == Publishing.Build.Development)
                {
                    rewiredPlayer.controllers.maps.SetMapsEnabled(true, ControllerType.Joystick, "Default", "Debug");
                }
                
                // if we are in a presentation, enable that map too.
                if (Game.Get().isPresentation)
                {
                    rewiredPlayer.controllers.maps.SetMapsEnabled(true, ControllerType.Joystick, "Default", "SlidePresentation");
                }
            }
        }

        //---------------------------------------------------------------------------------------
        // Exit the pause
        private void SetExitPauseControls(lemon.Event caller)
        {
            // On resume a gamepad gets only the Game maps back, whatever set SetMode had enabled
            // before the pause.
            if (rewiredPlayer != null)
            {
                // Disable all maps.
                if (type == MenuInput.ControllerType.GamePad)
                {
                    rewiredPlayer.controllers.maps.SetAllMapsEnabled(false);
                    
                    // Also the game, as we can exit the game in the pause menu.
                    rewiredPlayer.controllers.maps.SetMapsEnabled(true, ControllerType.Joystick, "Default", "Game");
                }
                
                // If we are in debug mode, enable that.
                if (Publishing.Get().build == Publishing.Build.Development)
                {
                    rewiredPlayer.controllers.maps.SetMapsEnabled(true, ControllerType.Joystick, "Default", "Debug");
                }
                
                // if we are in a presentation, enable that map too.
                if (Game.Get().isPresentation)
                {
                    rewiredPlayer.controllers.maps.SetMapsEnabled(true, ControllerType.Joystick, "Default", "SlidePresentation");
                }
            }
        }

        //---------------------------------------------------------------------------------------
        // Lights
        public void OnControllerAssigned()
        {
            // Marks the player assigned and replays the assign light sequence, retargeted to this
            // owner's light and palette colour.
            isControllerAssigned = true;

            // Controller indices start at 1 while light indices start at 0, so controller 3 drives
            // light 2.
            int controllerIndex = m_owner.GetControllerIndex() - 1;

            // Stops an unassign fade that may still be running, so the two sequences don't write
            // to the same light at once.
            m_onControllerUnassigned.Stop();
            
            m_gamepadAssignedColorLight.controllerIndex = controllerIndex;
            // The fade ends on this player's palette colour, looked up by player index rather than
            // controller index.
            m_gamepadAssignedColorLight.end = StyleManager.currentPalette.players[m_owner.GetPlayerIndex()];
            m_gamepadAssignedIntensityLightIn.controllerIndex = controllerIndex;
            m_gamepadAssignedIntensityLightOut.controllerIndex = controllerIndex;

            m_onControllerAssigned.Execute();
        }
        
        /// <summary>
        /// Mirror of OnControllerAssigned: stops the assign sequence and fades the light to the
        /// palette background colour.
        /// </summary>
        public void OnControllerUnassigned()
        {
            isControllerAssigned = false;

            int controllerIndex = m_owner.GetControllerIndex() - 1;
        
            m_onControllerAssigned.Stop();
            
            m_playerColorLightOut.controllerIndex = controllerIndex;
            m_playerColorLightOut.end = StyleManager.currentPalette.background;
            m_playerIntensityLightOut.controllerIndex = controllerIndex;
            
            m_onControllerUnassigned.Execute();
        }
        #region DEVICES
        //---------------------------------------------------------------------------------------
        // Devices, Xinput devices
        public void SetIAController()
        {
            // -2 is in the range SetControllerIndex treats as AI (any index of -2 or lower).
            SetControllerIndex(-2);   
        }
        
        public void SetControllerGamepad(int controllerIndex)
        {
            // Gamepad indices go straight to SetControllerIndex, which maps index n to Rewired
            // player n - 1.
            SetControllerIndex(controllerIndex);
        }
        
        public void SetControllerMouseAndKeyboard()
        {
            SetControllerIndex(5);   
        }
        
        // Old devices
        public void SetControllerIndex(int controllerIndex)
        {
            // Hack to control all gamepads with one controller
            if (TestSettings.Get().controlAllPlayersWithGamePad1 == true)
                controllerIndex = 1;

            // The type is derived from the index before the AI override below, so an AI index
            // first goes through MenuInput.GetType like any other.
            MenuInput.ControllerType newType = MenuInput.GetType(controllerIndex);

            // Newly initialized mouse and keyboard.
            if (newType != type)
            {
                // The single shared PlayerCursor changes hands only when the type actually
                // changes: leaving mouse and keyboard hides it, entering it attaches the cursor to
                // this owner.
                if (type == MenuInput.ControllerType.MouseKeyboard)
                    PlayerCursor.Get().Deactivate();
                else if (newType == MenuInput.ControllerType.MouseKeyboard)
                    PlayerCursor.Get().SetPlayer(m_owner);
            }

            type = newType;

            // For -2 and lower the type is forced to AIBrain and the method returns before
            // touching rewiredPlayer, so a Rewired player set earlier stays assigned.
            if (controllerIndex <= -2)
            {
                type = MenuInput.ControllerType.AIBrain;
                // The AI components are added once; a later switch back to AI reuses the existing
                // interface.
                if (playerAIInterface == null)
                {
                    playerAIInterface = gameObject.AddComponent<PlayerAIInterface>();
                    gameObject.AddComponent<PlayerAIBrain>();
                }
                return;
            }
            
            // Converts the 1-based controller index to Rewired's 0-based player id, so controller
            // 1 reads Rewired player 0.
            rewiredPlayer = ReInput.players.GetPlayer(controllerIndex - 1);

            // Test mode collects Rewired players 0 to 3 so that every reader below merges input
            // from all four.
            if (TestSettings.Get().controlPlayer1WithAllGamepads)
            {
                rewiredPlayers = new Player[4];
                for (int i = 0; i < 4; i++)
                {
                    rewiredPlayers[i] = ReInput.players.GetPlayer(i);
                }
            }
        }
        
        public static bool IsKeyboardController(int controllerIndex)
        {
            // Only index 4 counts here.
            return controllerIndex == 4;
        }
        public void SetControllerNone()
        {
            // UpdateControls does nothing for None, so the cached button and axis values keep
            // whatever they last held, and gotInputLastFrame becomes false.
            type = MenuInput.ControllerType.None;
            rewiredPlayer = null;
        }
        
        public bool IsAI()
        {
            // Both checks must hold: the owner's index is in the AI range and no Rewired player is
            // assigned.
            return (m_owner.GetControllerIndex() <= -2) && (rewiredPlayer == null);
        }
        
        //---------------------------------------------------------------------------------------
        // Various
        public void RegisterInput(Behaviour script)
        {
            // Forwards to PlayerInput, which owns the lock state the Get* getters consult.
            m_playerInput.RegisterInput(script);
        }
        
        #endregion
        #region GAMEPAD TOUCH LIGHT
        public void SetGamePadLight(Color color, float intensity)
        {
            // Same 1-based to 0-based conversion used by the assign and unassign animations.
            int controllerIndex = m_owner.GetControllerIndex() - 1;
            GamePad.SetLightColor(controllerIndex, color);
            GamePad.SetLightIntensity(controllerIndex, intensity);
        }
        #endregion
        #region DUALSHOCK 4
        public Rewired.ControllerExtensions.DualShock4Extension GetDualShockExtension()
        {
            if (rewiredPlayer != null)
            {
                // Only the first joystick of the Rewired player is examined; without a player or
                // with no joysticks the result is null.
                if (rewiredPlayer.controllers.joystickCount > 0)
                    return rewiredPlayer.controllers.Joysticks[0].GetExtension<Rewired.ControllerExtensions.DualShock4Extension>();
            }
            
            return null;
        }
        #endregion
        #region INPUTS
        //---------------------------------------------------------------------------------------
        // Buttons
        public bool GetJump(Behaviour scriptAsking)
        {
            // Held state for this frame, cleared to false whenever PlayerInput has scriptAsking
            // locked.
            bool returnValue = m_jumpButton;
            returnValue     &= !m_playerInput.IsScriptLocked(scriptAsking);
            return returnValue;
        }
        
        public bool GetJumpDown(Behaviour scriptAsking)
        {
            // True only on the frame the cached button went from released to pressed, and only for
            // an unlocked script.
            bool returnValue = m_jumpButton && !m_jumpButtonPreviousFrame;
            returnValue     &= !m_playerInput.IsScriptLocked(scriptAsking);
            return returnValue;
        }
        
        public bool GetJumpUp(Behaviour scriptAsking)
        {
            // True only on the frame the cached button went from pressed to released.
            bool returnValue = !m_jumpButton && m_jumpButtonPreviousFrame;
            returnValue     &= !m_playerInput.IsScriptLocked(scriptAsking);
            return returnValue;
        }
        
        public bool GetAttack(Behaviour scriptAsking)
        {
            bool returnValue = m_attackButton;
            returnValue     &= !m_playerInput.IsScriptLocked(scriptAsking);
            return returnValue;
        }
        
        public bool GetAttackDown(Behaviour scriptAsking)
        {
            bool returnValue = m_attackButton && !m_attackButtonPreviousFrame;
            returnValue     &= !m_playerInput.IsScriptLocked(scriptAsking);
            return returnValue;
        }
        
        public bool GetAttackUp(Behaviour scriptAsking)
        {
            bool returnValue = !m_attackButton && m_attackButtonPreviousFrame;
            returnValue     &= !m_playerInput.IsScriptLocked(scriptAsking);
            return returnValue;
        }
        public bool GetCharge(Behaviour scriptAsking)
        {
            bool returnValue = m_chargeButton;
            returnValue &= !m_playerInput.IsScriptLocked(scriptAsking);
            return returnValue;
        }
        
        public bool GetChargeDown(Behaviour scriptAsking)
        {
            bool returnValue = m_chargeButton && !m_chargeButtonPreviousFrame;
            returnValue &= !m_playerInput.IsScriptLocked(scriptAsking);
            return returnValue;
        }
        
        public bool GetChargeUp(Behaviour scriptAsking)
        {
            bool returnValue = !m_chargeButton && m_chargeButtonPreviousFrame;
            returnValue &= !m_playerInput.IsScriptLocked(scriptAsking);
            return returnValue;
        }
        
        
        /// <summary>
        /// A locked script sees no movement at all rather than a reduced value.
        /// </summary>
        public Vector2 GetMovement(Behaviour scriptAsking)
        {
            if (m_playerInput.IsScriptLocked(scriptAsking))
                return Vector2.zero;
            return m_movement;
        }
        
        public Vector2 GetAiming(Behaviour scriptAsking)
        {
            if (m_playerInput.IsScriptLocked(scriptAsking))
                return Vector2.zero;
            
            return m_aiming;
        }
        public Vector2 GetTaunt(Behaviour scriptAsking)
        {
            if (m_playerInput.IsScriptLocked(scriptAsking))
                return Vector2.zero;

            return m_taunt;
        }
        
        //---------------------------------------------------------------------------------------
        // Input by direct access
        public float GetHorizontalInput()
        {
            // In merged mode the axis with the largest magnitude wins and keeps its sign: readings
            // -0.8 and 0.5 give -0.8; on equal magnitudes the earlier player stays because the
            // comparison is strict.
            if (rewiredPlayers != null)
            {
                float result = 0;
                for (int i = 0; i < 4; i++)
                {
                    float temp = rewiredPlayers[i].GetAxis(m_inputHorizontal);
                    if (Math.Abs(temp) > Math.Abs(result))
                        result = temp;
                }
                return result;
            }
            
            // Without a Rewired player, as for AI or None, horizontal movement reads as zero.
            if (rewiredPlayer == null)
                return 0;
            
            return rewiredPlayer.GetAxis(m_inputHorizontal);
        }
        
        public float GetVerticalInput()
        {
            if (rewiredPlayers != null)
            {
                float result = 0;
                for (int i = 0; i < 4; i++)
                {
                    float temp = rewiredPlayers[i].GetAxis(m_inputVertical);
                    if (Math.Abs(temp) > Math.Abs(result))
                        result = temp;
                }
                return result;
            }
            
            if (rewiredPlayer == null)
                return 0;
            
            return rewiredPlayer.GetAxis(m_inputVertical);
        }
        
        /// <summary>
        /// Uses the same largest-magnitude merge as GetHorizontalInput for the aim axis.
        /// </summary>
        public float GetAimHorizontalInput()
        {
            if (rewiredPlayers != null)
            {
                float result = 0;
                for (int i = 0; i < 4; i++)
                {
                    float temp = rewiredPlayers[i].GetAxis(m_inputAimHorizontal);
                    if (Math.Abs(temp) > Math.Abs(result))
                        result = temp;
                }
                return result;
            }
            return rewiredPlayer.GetAxis(m_inputAimHorizontal);
        }
        
        public float GetAimVerticalInput()
        {
            if (rewiredPlayers != null)
            {
                float result = 0;
                for (int i = 0; i < 4; i++)
                {
                    float temp = rewiredPlayers[i].GetAxis(m_inputAimVertical);
                    if (Math.Abs(temp) > Math.Abs(result))
                        result = temp;
                }
                return result;
            }
            return rewiredPlayer.GetAxis(m_inputAimVertical);
        }
        /// <summary>
        /// Uses the same largest-magnitude merge for the taunt axes.
        /// </summary>
        public float GetTauntHorizontalInput()
        {
            if (rewiredPlayers != null)
            {
                float result = 0;
                for (int i = 0; i < 4; i++)
                {
                    float temp = rewiredPlayers[i].GetAxis(m_inputTauntHorizontal);
                    if (Math.Abs(temp) > Math.Abs(result))
                        result = temp;
                }
                return result;
            }
            return rewiredPlayer.GetAxis(m_inputTauntHorizontal);
        }

        public float GetTauntVerticalInput()
        {
            if (rewiredPlayers != null)
            {
                float result = 0;
                for (int i = 0; i < 4; i++)
                {
                    float temp = rewiredPlayers[i].GetAxis(m_inputTauntVertical);
                    if (Math.Abs(temp) > Math.Abs(result))
                        result = temp;
                }
                return result;
            }
            return rewiredPlayer.GetAxis(m_inputTauntVertical);
        }
        #endregion
        #region INPUTS
        //---------------------------------------------------------------------------------------
       

        private bool GetButtonStatus(string name, ButtonStatus mode)
        {
            // These read Rewired directly rather than the cached frame values, so they ignore
            // script locks and the Update snapshots; in merged mode any one of the four players
            // makes the result true.
            switch (mode) {
                case ButtonStatus.Down:
                    if (rewiredPlayers != null)
                    {
                        bool result = false;
                        for (int i = 0; i < 4; i++)
                        {
                            result |= rewiredPlayers[i].GetButtonDown(name);
                        }
                        return result;
                    }

                    return rewiredPlayer.GetButtonDown(name);
                case ButtonStatus.Pressed:
                    if (rewiredPlayers != null)
                    {
                        bool result = false;
                        for (int i = 0; i < 4; i++)
                        {
                            result |= rewiredPlayers[i].GetButton(name);
                        }
                        return result;
                    }

                    return rewiredPlayer.GetButton(name);
                case ButtonStatus.Up:
                    if (rewiredPlayers != null)
                    {
                        bool result = false;
                        for (int i = 0; i < 4; i++)
                        {
                            result |= rewiredPlayers[i].GetButtonUp(name);
                        }
                        return result;
                    }

                    return rewiredPlayer.GetButtonUp(name);
            }

            // A mode outside Down, Pressed and Up returns false.
            return false;
        }
        
        /// <summary>
        /// Reads through the Jump action name set in Init.
        /// </summary>
        public bool GetJumpInput(ButtonStatus mode)
        {
            return GetButtonStatus(m_inputJump, mode);
        }
        
        public bool GetChargeInput(ButtonStatus mode)
        {
            return GetButtonStatus(m_inputCharge, mode);
        }

        public bool GetAttackInput(ButtonStatus mode)
        {
            return GetButtonStatus(m_inputAttack, mode);
        }
        #endregion

        //---------------------------------------------------------------------------------------
        protected virtual void UpdateControls()
        {
            // Each frame the cached values are refilled from the AI interface or from Rewired
            // depending on type; for None they are left untouched.
            switch (type)
            {
                case MenuInput.ControllerType.AIBrain:
                    // The AI branch copies buttons, movement and aiming but not the taunt, which
                    // keeps its previous value.
                    m_jumpButton          = playerAIInterface.jumpButton;
                    m_attackButton        = playerAIInterface.attackButton;
                    m_chargeButton        = playerAIInterface.chargeButton; 
                    m_movement            = playerAIInterface.movement;
                    m_aiming              = playerAIInterface.aiming; 
                    // Called only after all five values have been copied out of the interface.
                    playerAIInterface.RestoreValues();
                    break;
                case MenuInput.ControllerType.GamePad:
                case MenuInput.ControllerType.MouseKeyboard:

                    if (rewiredPlayers == null)
                    {
                        m_jumpButton = rewiredPlayer.GetButton("Jump");
                        m_attackButton = rewiredPlayer.GetButton("Attack");
                        m_chargeButton = rewiredPlayer.GetButton("Charge");
                    }
                    else
                    {
                        // The buttons are reset before the loop because |= only accumulates; any
                        // one of the four players holding a button sets it.
                        m_jumpButton = false;
                        m_attackButton = false;
                        m_chargeButton = false;
                        for (int i = 0; i < 4; i++)
                        {
                            m_jumpButton |= rewiredPlayers[i].GetButton("Jump");
                            m_attackButton |= rewiredPlayers[i].GetButton("Attack");
                            m_chargeButton |= rewiredPlayers[i].GetButton("Charge");
                        }
                    }

                    // Movement is taken raw first and replaced below in presentation mode.
                    m_movement = new Vector2(GetHorizontalInput(), GetVerticalInput());
                    if (Game.Get().isPresentation)
                    {
                        // In presentation mode each axis below 0.3 in magnitude becomes zero
                        // independently: (0.25, 0.5) becomes (0, 0.5).
                        float limit = 0.3f;
                        
                        float xInput = GetHorizontalInput();
                        float yInput = GetVerticalInput();
                        
                        if (Mathf.Abs(xInput) < limit)
                            xInput = 0;
                        if (Mathf.Abs(yInput) < limit)
                            yInput = 0;
                            
                        m_movement = new Vector2(xInput,yInput);
                    }
                    
                    // Aim and taunt come from the stick axes here; mouse and keyboard then
                    // overwrite them below.
                    m_aiming = new Vector2(GetAimHorizontalInput(), GetAimVerticalInput());
                    m_taunt = new Vector2(GetTauntHorizontalInput(), GetTauntVerticalInput());

                    // Special case for MouseKeyboard: no taunts.
                    if (type == MenuInput.ControllerType.MouseKeyboard)
                    {
                        // Mouse-and-keyboard players never taunt, whatever the taunt axes read.
                        m_taunt = Vector2.zero;

                        // No aiming on the frame the right mouse button is pressed, otherwise aim from the player towards the mouse.
                        if (Input.GetMouseButtonDown(1))
                        {
                            // On the frame the right mouse button goes down the aim is zero.
                            m_aiming = Vector2.zero;
                        }
                        else
                        {
                            // Aim is the screen-space direction from the player to the mouse:
                            // player at (400, 300) and mouse at (700, 700) give (300, 400),
                            // normalised to (0.6, 0.8); with the mouse exactly on the player
                            // Unity's Normalize yields zero.
                            Vector3 screenPos = Camera.main.WorldToScreenPoint(transform.position);
                            m_aiming = new Vector2(Input.mousePosition.x - screenPos.x, Input.mousePosition.y - screenPos.y);
                            m_aiming.Normalize();
                        }
                    }
                    break;
                case MenuInput.ControllerType.None:
                    break;
            }

            // A squared magnitude above 0.1 means a length above about 0.32, so a stick resting at
            // 0.3 does not count as input.
            gotInputLastFrame = ((type == MenuInput.ControllerType.GamePad) || (type == MenuInput.ControllerType.MouseKeyboard)) &&
                (m_jumpButton || m_attackButton || m_chargeButton || m_movement.sqrMagnitude > 0.1f || m_aiming.sqrMagnitude > 0.1f || m_taunt.sqrMagnitude > 0.1f);
        }
        
        //---------------------------------------------------------------------------------------
        public InterfaceManager.IconSet GetIconSet()
        {
            // Mouse and keyboard get their own icon set; every other type, AI included, takes it
            // from the gamepad model at light index controller minus one.
            if (type == MenuInput.ControllerType.MouseKeyboard)
                return InterfaceManager.IconSet.KeyboardAndMouse;
            return InterfaceManager.GetIconSet(GamePad.GetModel(m_owner.GetControllerIndex() - 1));
        }
    }
}
