/*
 * Picks which button-glyph set (Xbox, PlayStation, keyboard and mouse) the UI shows and keeps
 * every registered ButtonIcon in step with it. Init sets the platform default and fallback sets
 * and subscribes to controller connect and disconnect events. Sets are addressed by their position
 * in m_iconSets, so AddIconSet calls fix the indices that ButtonIcon.SetSymbol receives. On
 * desktop, a controller change picks a set again and either animates active buttons to it or
 * switches the others to it at once.
 */
using UnityEngine;
using System.Collections.Generic;
using lemon;
using lemon.flat;
	
namespace flatHeroes {
	// Use this struture to handle bottone symbols	
	public class InterfaceManager {
		public enum IconSet {
			XboxController				= 0,
			PlayStationController		= 1,
			KeyboardAndMouse			= 2,
			None						= 3
		};

		List<IconSet> m_iconSets;
		List<ButtonIcon> m_iconList;

		static InterfaceManager ms_instance;

		// Properties
		public int symbolSetIndex {
			// Holds the index of the chosen set in m_iconSets, which is -1 when that set was never
			// added. It stays 0 until SetIconSet runs.
			get;
			private set;
		}

		public IconSet iconSet {
			get;
			private set;
		}

		public int iconSetIndex {
			get {
				return GetIconSetIndex(iconSet);
			}
		}

		public IconSet defaultIconSet {
			get;
			private set;
		}

		public IconSet fallBackIconSet {
			get;
			private set;
		}

		// Static methods
		public static InterfaceManager Get() {
			return ms_instance;
		}

		// Public methods
		public void Init() {
			// The instance is published only here, so Get returns null until Init has run.
			ms_instance = this;

			m_iconSets = new List<IconSet>(4);
			m_iconList = new List<ButtonIcon>(64);

			// Read controllers
			GamePad.onControllerConected.Subscribe(OnControllerChanged);
			GamePad.onControllerDisconected.Subscribe(OnControllerChanged);
			switch (Application.platform) { 
			case RuntimePlatform.PS3:
			case RuntimePlatform.PS4:
			case RuntimePlatform.PSP2:
				defaultIconSet = IconSet.PlayStationController;
				fallBackIconSet = IconSet.PlayStationController;
				break;
			case RuntimePlatform.Android:
				defaultIconSet = IconSet.XboxController;
				fallBackIconSet = IconSet.XboxController;
				break;
			case RuntimePlatform.XboxOne:
				defaultIconSet = IconSet.XboxController;
				fallBackIconSet = IconSet.XboxController;
				break;
			case RuntimePlatform.WindowsEditor:
			case RuntimePlatform.WindowsPlayer:
			case RuntimePlatform.OSXEditor:
			case RuntimePlatform.OSXPlayer:
			case RuntimePlatform.LinuxPlayer:		
				defaultIconSet = IconSet.KeyboardAndMouse;
				// Desktop platforms show keyboard and mouse with no pad connected, and Xbox glyphs
				// when pads are present but PlayStation pads are not the majority.
				fallBackIconSet = IconSet.XboxController;
				break;
			default:
				defaultIconSet = IconSet.XboxController;
				fallBackIconSet = IconSet.XboxController;
				break;
			}
		}

		public void RegisterButton(ButtonIcon buttonIcon) {
			// A newly registered button gets the current set at once instead of waiting for the
			// next change.
			buttonIcon.SetSymbol(symbolSetIndex, true);
			m_iconList.Add(buttonIcon);
		}

		public void UnRegisterButton(ButtonIcon buttonIcon) {
			m_iconList.Remove(buttonIcon);
		}

		public void AddIconSet(IconSet iconSet) {
			m_iconSets.Add(iconSet);
		}

		public int GetIconSetIndex(IconSet iconSet) {
			return m_iconSets.IndexOf(iconSet);
		}

		public void SetIconSet(IconSet iconSet) {
			// An unregistered set yields -1 and makes iconSet None.
			symbolSetIndex = GetIconSetIndex(iconSet);
			if (symbolSetIndex != -1) {
				this.iconSet = iconSet;
			} else {
				this.iconSet = IconSet.None;
			}
		}

		public void SetIconSetDetermined() {
			SetIconSet(DetermineIconSet());
		}

		public bool IsGamePadIconSet() {
			// Reads the list at the current index, so this relies on SetIconSet having found a
			// registered set.
			return m_iconSets[symbolSetIndex] == IconSet.XboxController ||
				m_iconSets[symbolSetIndex] == IconSet.PlayStationController;
		}

		// Transformisation from one set to another
		public void TransformToSet(IconSet iconSet) {
			if (this.iconSet == iconSet) {
				return;
			}
			SetIconSet(iconSet);
			// When the set is not registered, the buttons are left as they are.
			if (this.iconSet == IconSet.None) {
				return;
			}
			for (int i = 0; i < m_iconList.Count; ++i) {
				// Active buttons play a swap action, while inactive ones have their symbol set
				// directly.
				if (m_iconList[i].lemonActive) {
					m_iconList[i].GenerateSwapIconAction(symbolSetIndex).Execute();
				} else {
					m_iconList[i].SetSymbol(symbolSetIndex, true);
				}
			}
		}

		// Private functions
		void OnControllerChanged(lemon.Event data) {
			if (PlatformUtils.IsDesktopPlatform()) {
				TransformToSet(DetermineIconSet());
			}
		}

		public static IconSet GetIconSet(GamePad.Model model) {
			switch (model) {
			case GamePad.Model.DualShock4:
			case GamePad.Model.DualShock3:
				return IconSet.PlayStationController;
			case GamePad.Model.Xbox360Wired:
			case GamePad.Model.Xbox360Wireless:
				return IconSet.XboxController;
			default:
				Debug.LogError("Unrecogniced gamepad model " + model);
				// An unknown model is logged and then treated as Xbox.
				return IconSet.XboxController;
			}
		}

		IconSet DetermineIconSet() {
			if (GamePad.numGamepadsConnected < 1) {
				return defaultIconSet;
			}

			// PlayStation needs a strict majority: 2 of 3 pads gives 4 > 3, but 1 of 2 gives 2 >
			// 2, which is false and returns the fallback set.
			if (GamePad.numPlaystationGamepads * 2 > GamePad.numGamepadsConnected) {
				return IconSet.PlayStationController;
			} 
			return fallBackIconSet;
		}
	}
}
