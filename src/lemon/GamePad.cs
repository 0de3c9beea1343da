using System;
using UnityEngine;
using Rewired;
using Rewired.ControllerExtensions;

namespace lemon 
{
  public class GamePad 
  {
    public enum Model
    {
      Xbox360Wireless,
      Xbox360Wired,
      DualShock4,
      DualShock3,
      Generic,
      None
    }

    public enum XboxButton
    {
      A,
      B,
      X,
      Y,
      LB,
      RB,
      LS,
      RS,
      Start,
      Back
    }

    public enum PS4Button
    {
      X,
      Circle,
      Square,
      Triangle,
      L1,
      R1,
      LS,
      RS,
      Options,
      Share
    }

    public enum PS3Button
    {
      X,
      Circle,
      Square,
      Triangle,
      L1,
      R1,
      LS,
      RS,
      Start,
      Select
    }

    public static int numGamepadsConnected { get; private set; }

    //-- This is to differencia vibrations: We havent found a way to know if a xbox controller is wired or wireless.
    // Actually this is the only vibrate difference between these two
    public static int numPlaystationGamepads { get; private set; }
    public static int numXboxGamepads { get; private set; }
    public const int Count = 4;

    public static Event onControllerConected = new Event();
    public static Event onControllerDisconected = new Event();

    private static bool m_initialized = false;
    private static int m_maxNumGamepads = 4;

    private static GamePad.Model[] m_controllerModel;

    // To allow the user change the intensity of the vibration and the color
    private static float[] m_vibrateIntensitiesValue;
    private static float[] m_vibrateValuesStrong;
    private static float[] m_vibrateValuesWeak;
    private static float[] m_lightIntensitiesValue;
    private static Color[] m_lightColors;
    private static bool[]  m_updateLights;
    private static bool m_allowVibrate = true;
    public static bool vibrationEnabled = true;

    // Constructor
    public static void Init()
    {
      if( !m_initialized )
      {
        Rewired.ReInput.ControllerConnectedEvent += OnControllerConnected;
        Rewired.ReInput.ControllerDisconnectedEvent += OnControllerDisconnected;

        // Arrays hold at least four slots; the loops below run only over existing players.
        int numPlayers = Rewired.ReInput.players.playerCount;
        int arraySize = Math.Max(numPlayers, GamePad.Count);
        m_maxNumGamepads = Math.Min(numPlayers, m_maxNumGamepads);

        // Create the arrays
        m_controllerModel = new GamePad.Model[arraySize];
        m_vibrateIntensitiesValue = new float[arraySize];
        m_vibrateValuesStrong = new float[arraySize];
        m_vibrateValuesWeak = new float[arraySize];
        m_lightIntensitiesValue = new float[arraySize];
        m_lightColors = new Color[arraySize];
        m_updateLights = new bool[arraySize];

        // Init the arrays with default values
        for (int i = 0; i < m_maxNumGamepads; ++i)
        {
          m_vibrateIntensitiesValue[i] = 1.0f;
          m_lightIntensitiesValue[i] = 1.0f;
          m_lightColors[i] = Color.black;
          m_updateLights[i] = true;
        }

        // Detect the connected controllers
        numGamepadsConnected = 0;
        string[] gamepadNames = Rewired.ReInput.controllers.GetControllerNames(Rewired.ControllerType.Joystick);
        if( gamepadNames != null ) 
        {
          for (int i = 0; i < gamepadNames.Length; ++i) 
          {
            // The position in the name list is used as the player slot, matching the slot used by
            // OnControllerConnected.
            AddGamePad(gamepadNames[i], i);
          }
        }

        // Clears any vibration left over on the pads at start-up.
        StopVibrate();
      }
      // Set even when already initialized, so later calls never subscribe the events a second
      // time.
      m_initialized = true;
    }


    public static void Vibrate(int index, VibrateRotor rotor, float strenght)
    {
      // Zero strength bypasses the enabled check only in the sense that StopVibrate calls here
      // too; with vibration disabled the motors are not written to at all.
      if (index < 0 || index >= GamePad.Count || !vibrationEnabled)
        return;

      // Apply the predefined intensity factor
      strenght *= m_vibrateIntensitiesValue[index];

      // Set the value
      if( rotor == VibrateRotor.Strong)
        m_vibrateValuesStrong[index] = strenght;
      else if( rotor == VibrateRotor.Weak )
        m_vibrateValuesWeak[index] = strenght;

      // Apply it to the actual gamepad
      if ( m_allowVibrate && Rewired.ReInput.players.Players[index].controllers.joystickCount > 0 )
      {
        Joystick currentJoystick = Rewired.ReInput.players.Players[index].controllers.Joysticks[0];
        if( currentJoystick != null )
        {
          currentJoystick.vibrationLeftMotor = m_vibrateValuesStrong[index];
          currentJoystick.vibrationRightMotor = m_vibrateValuesWeak[index];
        }
      }
    }

    /// <summary>
    /// Turning off zeros the stored values and the motors before vibration is disabled.
    /// </summary>
    public static void AllowVibrate(bool allow)
    {
      if (!allow)
        StopVibrate();

      m_allowVibrate = allow;
      vibrationEnabled = allow;
    }

    public static void StopVibrate()
    {
      for (int i = 0; i < m_maxNumGamepads; i++)
      {
        m_vibrateValuesStrong[i] = 0;
        m_vibrateValuesWeak[i] = 0;
        Vibrate(i, VibrateRotor.Strong, m_vibrateValuesStrong[i]);
        Vibrate(i, VibrateRotor.Weak, m_vibrateValuesWeak[i]);
      }
    }

    public static void SetLightColor(int index, Color color)
    {
      if (index < 0 || index >= GamePad.Count)
        return;

      m_lightColors[index] = color;
      m_updateLights[index] = true;
    }

    public static void SetLightIntensity(int index, float intensity)
    {
      if (index < 0 || index >= GamePad.Count)
        return;

      m_lightIntensitiesValue[index] = intensity;
      m_updateLights[index] = true;
    }

    public static Color GetLightColor(int index)
    {
      if (index < 0 || index >= GamePad.Count)
        return Color.black;

      return m_lightColors[index];
    }

    public static float GetLightIntensity(int index)
    {
      if (index < 0 || index >= GamePad.Count)
        return 0;

      return m_lightIntensitiesValue[index];
    }

    public static void TurnOffAllLights()
    {
      for (int i = 0; i < m_maxNumGamepads; i++)
      {
        SetLightColor(i, Color.black);
      }

      // Update the color in the GamePad (if the method Update hasn't been called yet, the light won't be updated)
      LateUpdate();

    }

    public static bool IsAnyGamePadConnected()
    {
      return (numGamepadsConnected > 0) ? true : false;
    }

    //-- Translate the Xbox button names to the PS4 button names.
    //-- This is used because the names are the same, but their position is not!.
    //-- For instance in Xbox the "A" is the bottom button (as in the PS4 cross button), while in the PS3 the "B" is the bottom.
    //-- So in terms of position, the value of the button in reality will be the same for a certain physical button.
    public static PS4Button GetPS4Button(XboxButton button)
    {
      // Relies on both enums listing buttons in the same physical order; reordering either one
      // breaks this mapping.
      return (PS4Button)(button);
    }

    public static bool IsPlayStationController(Controller controller)
    {
      if( controller == null ) return false;

      return IsPlayStationController( controller.name );
    }

    /// <summary>
    /// Case-insensitive substring match; a null name throws.
    /// </summary>
    public static bool IsPlayStationController(string controllerName)
    {
      string lower = controllerName.ToLower();
      return lower.Contains("sony") || lower.Contains("dualshock");
    }

    public static bool IsDualShock4Controller(string controllerName)
    {
      string lower = controllerName.ToLower();
      return lower.Contains("dualshock 4");
    }

    public static bool IsDualShock3Controller(string controllerName)
    {
      string lower = controllerName.ToLower();
      return lower.Contains("playstation(r)3");
    }

    public static bool IsXboxWiredController(string controllerName)
    {
      string lower = controllerName.ToLower();
      return lower.Contains("xbox 360");
    }

    public static bool IsXboxWirelessController(string controllerName)
    {
      string lower = controllerName.ToLower();
      return lower.Contains("xinput");
    }

    public static GamePad.Model DetermineGamePadModel(string controllerName)
    {
      // Order matters: DualShock checks run first, so a name containing both a Sony and an Xbox
      // marker is treated as PlayStation.
      if( GamePad.IsDualShock4Controller(controllerName) )
        return GamePad.Model.DualShock4;

      if( GamePad.IsDualShock3Controller(controllerName) )
        return GamePad.Model.DualShock3;

      if (GamePad.IsXboxWiredController(controllerName))
        return GamePad.Model.Xbox360Wired;

      if (GamePad.IsXboxWirelessController(controllerName))
        return GamePad.Model.Xbox360Wireless;

      return GamePad.Model.Generic;
    }

    protected static void OnControllerConnected(ControllerStatusChangedEventArgs args)
    {
      Debug.Log("On Controller Connected");
      if( args.controllerType == ControllerType.Joystick )
      {
        AddGamePad(args.name, args.controllerId);
        onControllerConected.Dispatch();
      }
    }

    protected static void OnControllerDisconnected(ControllerStatusChangedEventArgs args)
    {
      Debug.Log("On Controller Disconnected");
      if( args.controllerType == ControllerType.Joystick )
      {
        RemoveGamePad(args.controllerId);
        onControllerDisconected.Dispatch();
      }
    }

    // Our own implementation of the AddGamePad
    private static void AddGamePad(string name, int index)
    {
      // Generic pads keep whatever vibration scale was there before, 1.0 at start-up, and are
      // counted only in the total.
      m_controllerModel[index] = DetermineGamePadModel(name);

      switch( m_controllerModel[index] )
      {
        case GamePad.Model.DualShock4:
        case GamePad.Model.DualShock3:
          // Since the PS3 and PS4 vibration motors are completely diferent, we use two parameters to fix that
          // In the Dualshock we usually use the weak motor since the strong one is too strong.
          m_vibrateIntensitiesValue[index] = 1.0f;
          numPlaystationGamepads++;
          break;

        case GamePad.Model.Xbox360Wired:
          m_vibrateIntensitiesValue[index] = 0.5f;
          numXboxGamepads++;
          break;

        case GamePad.Model.Xbox360Wireless:
          m_vibrateIntensitiesValue[index] = 1.0f;
          numXboxGamepads++;
          break;

      }
      numGamepadsConnected++;
    }

    // Our own implementation of the RemoveGamePad
    private static void RemoveGamePad(int index)
    {
      // Disconnects reduce the family counts only for models that were counted when added; the
      // slot then becomes None.
      switch( m_controllerModel[index] )
      {
        case GamePad.Model.DualShock4:
        case GamePad.Model.DualShock3:
          numPlaystationGamepads--;
          break;

        case GamePad.Model.Xbox360Wireless:
        case GamePad.Model.Xbox360Wired:
          numXboxGamepads--;
          break;
        default:
          break;
      }
      m_controllerModel[index] = GamePad.Model.None;
      numGamepadsConnected--;
    }

    public static GamePad.Model GetModel(int index)
    {
      return m_controllerModel[index];
    }


    public static void LateUpdate()
    {
      for (int i = 0; i < m_maxNumGamepads; i++)
      {
        if( m_updateLights[i] )
        {
          // The update flag stays set until a joystick is present, so a colour set before the pad
          // connects is applied once it appears.
          if( Rewired.ReInput.players.Players[i].controllers.joystickCount > 0)
          {
            Joystick currentJoystick = Rewired.ReInput.players.Players[i].controllers.Joysticks[0];
            DualShock4Extension ds4 = currentJoystick.GetExtension<DualShock4Extension>();

            if( ds4 != null ) 
            {
              // Intensity is sent as the alpha channel of the light colour; only DualShock 4 pads
              // receive it.
              Color color = new Color( m_lightColors[i].r, m_lightColors[i].g, m_lightColors[i].b, m_lightIntensitiesValue[i] );
              ds4.SetLightColor( color );
            }
            m_updateLights[i] = false;
          }
        }
      }
    }

  }
}
