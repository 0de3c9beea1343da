/*
 * Turns Rewired actions into menu-style input. Static queries read buttons and axes from all
 * players or only the first one, depending on the shared control mode. Each frame, the singleton's
 * Update polls seven buttons and two sticks. For each input it stores whether a navigation pulse
 * happened this frame and whether that pulse came from holding rather than a fresh press. The
 * instance getters only read those stored flags, so their results depend on Update having run.
 */
using UnityEngine;
using System.Collections.Generic;

namespace lemon
{
	public class MenuInput : MonoBehaviour
	{

		/// <summary>
		/// Hold state for one button action: seconds held, the hold time that triggers the next
		/// pulse, and this frame's pulse flags.
		/// </summary>
		class InputRegister
		{
			public string inputName;
			public float holdTime;
			public float nextGoal;
			public bool pressed;
			public bool repeated;
		}

		class JoystickInputRegister
		{
			public string inputNameHorizontal;
			public string inputNameVertical;
			public JoystickDirection direction;
			public float holdTime;
			public float nextGoal;
			public bool pressed;
			public bool repeated;
		}

		/// <summary>
		/// Seconds a stick must stay in one direction before its first repeat pulse; also the first
		/// goal for buttons until their first release.
		/// </summary>
		public float repeatTheresoldTime = 0.3f;
		/// <summary>
		/// Axis magnitude a stick must exceed to count as pointing anywhere; 0.85 needs an almost
		/// full push.
		/// </summary>
		public float deadZone = 0.85f;
		private float repeatTime = 0.2f;

		private static int m_maxNumControllers = 5;

		public enum RepeatMode
		{
			JustOne,
			Repeat
		}

		public enum Button
		{
			A,
			B,
			X,
			Y,
			LB,
				RB,
			Start,
			Count
		}

		public enum Joystick
		{
			Left,
			Right,
			Count
		}

		public enum JoystickDirection
		{
			Center,
			Up,
			Down,
			Left,
			Right
		}

		public enum ControlMode
		{
		    All,
		    FirtContrller
		}
		
		public enum ControllerType
		{
		    GamePad = 0,
		    MouseKeyboard,
		    AIBrain,
		    None
		};
		
		public enum Triggers
		{
			Right,
			Left
		}

		public static int maxNumControllers
		{
			get {
				return m_maxNumControllers;
			}
		}

		static ControlMode m_mode = ControlMode.All;
		static public int keyboardPlayer = 5;
		static int m_firstControllerIndex = 0;

		List<InputRegister> m_registerdButtonInputs;
		List<JoystickInputRegister> m_registerdJoystickInputs;

		void Awake()
		{	
			// Only the first instance to wake becomes the singleton and builds its registers.
			if (ms_instance == null)
			{
				ms_instance = this;
				Init();
			}
		}

		static MenuInput ms_instance = null;

		public static MenuInput Get() 
		{
			return ms_instance;
		}

		void Init()
		{
			m_registerdButtonInputs = new List<InputRegister>();
			m_registerdJoystickInputs = new List<JoystickInputRegister>();

			for (int i = 0; i < (int) Button.Count; ++i)
			{
				InputRegister inputReg = new InputRegister();
				inputReg.holdTime = 0.0f;
				inputReg.nextGoal = repeatTheresoldTime;
				inputReg.pressed = false;
				m_registerdButtonInputs.Add(inputReg);
			}
			m_registerdButtonInputs[(int)Button.A].inputName = "A";
			m_registerdButtonInputs[(int)Button.B].inputName = "B";
			m_registerdButtonInputs[(int)Button.X].inputName = "X";
			m_registerdButtonInputs[(int)Button.Y].inputName = "Y";
			m_registerdButtonInputs[(int)Button.LB].inputName = "LB";
			m_registerdButtonInputs[(int)Button.RB].inputName = "RB";
			m_registerdButtonInputs[(int)Button.Start].inputName = "Start";

			for (int i = 0; i < (int) Joystick.Count; ++i)
			{
				JoystickInputRegister inputReg = new JoystickInputRegister();
				inputReg.direction = JoystickDirection.Center;
				inputReg.holdTime = 0.0f;
				inputReg.nextGoal = repeatTheresoldTime;
				inputReg.pressed = false;
				inputReg.repeated = false;
				m_registerdJoystickInputs.Add(inputReg);
			}
			m_registerdJoystickInputs[(int)Joystick.Left].inputNameHorizontal = "MoveHorizontal";
			m_registerdJoystickInputs[(int)Joystick.Left].inputNameVertical = "MoveVertical";
			m_registerdJoystickInputs[(int)Joystick.Right].inputNameHorizontal = "MoveHorizontalRStick";
			m_registerdJoystickInputs[(int)Joystick.Right].inputNameVertical = "MoveVerticalRStick";
		}

		public static void SetMaxNumControllers(int numControllers)
		{
		    m_maxNumControllers = numControllers;
		}
		
		public static void SetControlMode(ControlMode mode)
		{
		    m_mode = mode;
		}
		
		public static int GetButtonUp(string actionName)
		{
			 if (m_mode == ControlMode.All)
		    {
				// Returns the id of the first player, in Players order, whose action was released
				// this frame, or -1 if none. In first-controller mode it returns the index rather
				// than the id.
				for(int i = 0; i < Rewired.ReInput.players.playerCount; ++i)
				{
					Rewired.Player player = Rewired.ReInput.players.Players[i];
					if(player.GetButtonUp(actionName))
					{
						return player.id;
					}
				}

				return -1;
		    }

			return Rewired.ReInput.players.Players[m_firstControllerIndex].GetButtonUp(actionName) ? m_firstControllerIndex : -1;
		}

		public static int GetButtonDown(string actionName, Rewired.Player rewiredPlayer)
		{
			if(rewiredPlayer == null)
				return GetButtonDown(actionName);
			return rewiredPlayer.GetButtonDown(actionName) ? rewiredPlayer.id : -1;
		}
		
		public static int GetButtonDown(string actionName)
		{
			if (m_mode == ControlMode.All)
			{
				for(int i = 0; i < Rewired.ReInput.players.playerCount; ++i)
				{
					Rewired.Player player = Rewired.ReInput.players.Players[i];
					if(player.GetButtonDown(actionName))
					{
						return player.id;
					}
				}

				return -1;
			}
			else 
			    return Rewired.ReInput.players.Players[m_firstControllerIndex].GetButtonDown(actionName) ? m_firstControllerIndex : -1;
		}
		
		public static int GetButton(string actionName)
		{
			if (m_mode == ControlMode.All)
			{
				for(int i = 0; i < Rewired.ReInput.players.playerCount; ++i)
				{
					Rewired.Player player = Rewired.ReInput.players.Players[i];
					if(player.GetButton(actionName))
					{
						return player.id;
					}
				}

                return -1;
			}
			else 
			    return Rewired.ReInput.players.Players[m_firstControllerIndex].GetButton(actionName) ? m_firstControllerIndex : -1;
		}
		
		public static float GetAxis(string actionName)
		{
			if (m_mode == ControlMode.All)
			{
				float value = 0.0f;
				for(int i = 0; i < Rewired.ReInput.players.playerCount; ++i)
				{
					Rewired.Player player = Rewired.ReInput.players.Players[i];
					float axisValue = player.GetAxis(actionName);
					// Keeps the signed value with the largest magnitude: a player at -0.9 beats
					// one at 0.5, giving -0.9. On equal magnitudes the earlier player wins.
					value = Mathf.Abs(axisValue) > Mathf.Abs(value) ?  axisValue : value;
				}

				return value;
			}
			else 
			    return Rewired.ReInput.players.Players[m_firstControllerIndex].GetAxis(actionName);
		}

		public bool GetJoystickDirection(Joystick joystick, JoystickDirection direction)
		{
			return m_registerdJoystickInputs[(int) joystick].direction == direction 
				&& m_registerdJoystickInputs[(int) joystick].pressed;
		}

		/// <summary>
		/// With repeatedAllowed false, only pulses from a fresh direction change are reported, not
		/// those produced by holding.
		/// </summary>
		public bool GetJoystickDirection(Joystick joystick, JoystickDirection direction, bool repeatedAllowed)
		{
			return m_registerdJoystickInputs[(int) joystick].direction == direction 
				&& m_registerdJoystickInputs[(int) joystick].pressed && (!m_registerdJoystickInputs[(int) joystick].repeated || repeatedAllowed);
		}

		/// <summary>
		/// True only on pulse frames, which include hold repeats, not on every frame the button is
		/// down.
		/// </summary>
		public bool GetJoystickButtonDown(Button button)
		{
			return m_registerdButtonInputs[(int) button].pressed;
		}

	    public static ControllerType GetType(int index)
	    {
	        // Negative indices also count as gamepads; index 5 matches keyboardPlayer.
	        if (index < 5)
	            return ControllerType.GamePad;
	        else if (index == 5)
	            return ControllerType.MouseKeyboard;
	        else return ControllerType.None;
	    }
        
		void Update () {

		    for (int i = 0, count = m_registerdButtonInputs.Count; i < count; ++i)
		    {
		        InputRegister reg = m_registerdButtonInputs[i];
				if (GetButton (reg.inputName) != -1) {
						
						// holdTime uses scaled deltaTime, so with Time.timeScale at 0 a button
						// held after a release pulses once and then never repeats.
						reg.holdTime += Time.deltaTime;
						reg.pressed = false;
						reg.repeated = false;
						// Trace from released (nextGoal 0) with repeatTime 0.2: the first held
						// frame pulses with repeated false. Further pulses, with repeated true,
						// come once holding reaches 0.2 and then 0.4 s.
						if (reg.holdTime >= reg.nextGoal) {
								reg.pressed = true;
								reg.repeated = (reg.nextGoal != 0);
								reg.nextGoal += repeatTime;
						}
				} else {
						reg.holdTime = 0.0f;
						reg.nextGoal = 0.0f;
						reg.pressed = false;
						reg.repeated = false;

				}
		    }

		    for (int i = 0, count = m_registerdJoystickInputs.Count; i < count; ++i)
		    {
				JoystickInputRegister reg = m_registerdJoystickInputs[i];
				JoystickDirection direction = JoystickDirection.Center;
				float horizontalValue = GetAxis (reg.inputNameHorizontal);
				float verticalValue = GetAxis(reg.inputNameVertical);
				
				// Horizontal is tested first, so a diagonal past the dead zone on both axes reads
				// as Left or Right.
				if (horizontalValue > deadZone) {
						direction = JoystickDirection.Right;
				} else if (horizontalValue < -deadZone) {
						direction = JoystickDirection.Left;
				} else if (verticalValue > deadZone) {
						direction = JoystickDirection.Up;
				} else if (verticalValue < -deadZone) {
						direction = JoystickDirection.Down;
				} 

				// While the direction holds, the first pulse comes repeatTheresoldTime after the
				// change and later ones about repeatTime after the previous pulse. These held
				// pulses always end with repeated set.
				if (direction == reg.direction) {
						reg.holdTime += Time.deltaTime;
						reg.pressed = false;
						reg.repeated = false;
						if (reg.holdTime >= reg.nextGoal) {
								reg.repeated = (reg.nextGoal != 0);
								reg.pressed = true;
								reg.repeated = true;
								reg.nextGoal = reg.holdTime + repeatTime;
						}
				} else {
						// Any change of direction, including a return to Center, pulses at once
						// with repeated false and restarts the hold timer.
						reg.holdTime = 0.0f;
						reg.nextGoal = repeatTheresoldTime;
						reg.pressed = true;
						reg.repeated = false;

				}
				reg.direction = direction;


		    }

		}
	}

};
