/*
 * Creates up to three buttons, Next, Retry and Menu, chosen by a bit mask, each with a translated
 * side label, and stacks the visible ones at the right edge. Show and Hide return prebuilt
 * parallel lists that start one button every 0.1 s. Each entry checks its button's m_show flag, so
 * SetShowButton can leave a button out after construction. Slots not in the mask stay null.
 */
using UnityEngine;
using lemon;
using lemon.flat;

namespace flatHeroes {
	public class StageButtons
	{
		[System.Flags]
		public enum Type {
			Next = 1,
			Retry = 2,
			Menu = 4,
			/// <summary>
			/// Count is not a flag: it is the slot count, used as array length and loop bound, with
			/// slot order Next, Retry, Menu.
			/// </summary>
			Count = 3
		}

		private ButtonIcon[] m_buttons;
		private bool[] m_show;

		private ActionParallelList m_showAction;
		private ActionParallelList m_hideAction;

		/// <summary>
		/// buttons is an OR of Type values; for example 5 builds Next and Menu with show delays 0
		/// and 0.1 s, since the delay grows only for built buttons.
		/// </summary>
		public StageButtons(int buttons)
		{
			m_buttons = new ButtonIcon[(int) Type.Count];
			m_show = new bool[(int)Type.Count];
			m_showAction = new ActionParallelList();
			m_hideAction = new ActionParallelList();

			Type[] enums = new Type[]{Type.Next, Type.Retry, Type.Menu};

			GamePad.XboxButton[] xboxButtons = new GamePad.XboxButton[]{GamePad.XboxButton.A, GamePad.XboxButton.X, GamePad.XboxButton.Y};
			string[] keys = new string[]{"__", "R", "Esc"};
			string[] texts = new string[]{"Next", "Retry", "Menu"};
			LocalizationManager.FlatHeroesText[] flatTexts = new LocalizationManager.FlatHeroesText[3]{
				LocalizationManager.FlatHeroesText.Next,
				LocalizationManager.FlatHeroesText.Retry,
				LocalizationManager.FlatHeroesText.Menu};

			float startTime = 0.0f;
			float timeStep = 0.1f;
			for (int i=0; i<(int)Type.Count; ++i) {
				m_buttons[i] = null;
				m_show[i] = false;
				if ((buttons & (int)enums[i]) == (int)enums[i]) {
					LocalizationManager.TranslatedText textTranslated = LocalizationManager.Get().GetTranslatedText(flatTexts[i]);

					ButtonIcon b = ButtonIcon.Get(xboxButtons[i], keys[i], texts[i]);
					b.SetSideText(textTranslated.stringText, Horizontal.Left);
					// The side text mesh is handed to the localization manager under the same text
					// id.
					LocalizationManager.Get().AddTranslatedTextMesh(b.GetSideText(), flatTexts[i]);

					b.SetTimeMode(TimeMode.Real);
					b.SetColor(StyleManager.Get().GetSpecialColor());
					b.transform.localScale = Vector3.one * 0.04f;
					b.mode = ButtonIcon.Mode.Icon;
					b.SetColor(StyleManager.Get().GetSpecialColor());
					b.holdTime = 0.4f;
					b.gameObject.SetActive(false);
					
					ChangeColorPaletteAction.Get().AddButton(b);

					m_showAction.AddWithDelay(new ShowButtonCondition(this, i, new ActivateAndShowAction(b)), startTime);
					m_hideAction.AddWithDelay(new ShowButtonCondition(this, i, new HideAndDeactivateAction(b)), startTime);
					
					
					m_buttons[i] = b;
					m_show[i] = true;
					
					startTime += timeStep;
				}
			}

			PlaceButtonsOnScreen();
		}

		/// <summary>
		/// Maps a single flag to its slot; combined or other values give -1.
		/// </summary>
		private int GetButtonIndex(Type buttonType)
		{
			switch (buttonType) {
			case Type.Next:
				return 0;
			case Type.Retry:
				return 1;
			case Type.Menu:
				return 2;
			}
			return -1;
		}

		public void PlaceButtonsOnScreen()
		{
			PlaceButtonsOnScreen(0.0f);
		}

		public void PlaceButtonsOnScreen(float offsetY)
		{
			Camera mainCamera = Camera.main;
			float w = mainCamera.pixelWidth;
			float h = mainCamera.pixelHeight;
			// Heights are fractions of screen height: the lowest visible button sits at 0.0995
			// plus offsetY and each further one 0.1055 higher.
			float bot = 0.3105f + offsetY; // magic number

			// update buttons' height
			bot -= 0.211f; //magic numbers repeated in retryMenu prefab
			
			// next
			for (int i=(int)Type.Count - 1; i>=0; --i) {
				// Walks from Menu down to Next, so Menu is lowest; with all three shown they sit
				// at 0.0995, 0.205 and 0.3105, at 95% of the camera's pixel width.
				if (m_buttons[i] != null && m_show[i]) {
					m_buttons[i].SetPosition2D(w * 0.95f, Screen.height * bot);
					bot += 0.1055f;
				}
			}
		}

		/// <summary>
		/// The flag is read by ShowButtonCondition and by PlaceButtonsOnScreen.
		/// </summary>
		public void SetShowButton(Type buttonType, bool show)
		{
			m_show[GetButtonIndex(buttonType)] = show;
		}

		public ButtonIcon GetButton(Type buttonType)
		{
			return m_buttons[GetButtonIndex(buttonType)];
		}


		public void SetMode(ButtonIcon.Mode mode)
		{
			for (int i=0; i<(int)Type.Count; ++i) {
				if (m_buttons[i] != null) {
					m_buttons[i].mode = mode;
				}
			}
		}

		public void SetTimeMode(lemon.TimeMode mode)
		{
			for (int i=0; i<(int)Type.Count; ++i) {
				if (m_buttons[i] != null) {
					m_buttons[i].SetTimeMode(mode);
				}
			}
		}

		public void SetUseColorReact(bool useColorReact)
		{
			for (int i=0; i<(int)Type.Count; ++i) {
				if (m_buttons[i] != null) {
					m_buttons[i].useReactColor = useColorReact;
				}
			}
		}

		public void RegisterButtons()
		{
			for (int i=0; i<(int)Type.Count; ++i) {
				InterfaceManager.Get().RegisterButton(m_buttons[i]);
			}
		}

		public void SetSymbolIndex(int index, bool applyBorderSettings)
		{
			for (int i=0; i<(int)Type.Count; ++i) {
				m_buttons[i].SetSymbol(index, applyBorderSettings);
			}
		}

		public Action Show()
		{
			return m_showAction;
		}

		public Action Hide()
		{
			return m_hideAction;
		}

		/// <summary>
		/// Runs the wrapped action when the slot's show flag is set, otherwise the dummy action.
		/// </summary>
		public class ShowButtonCondition : ConditionalAction {

			public StageButtons target;
			public int index;

			public ShowButtonCondition(StageButtons target, int index, Action showAction) : base(showAction, dummy)
			{
				this.target = target;
				this.index = index;
			}

			protected override bool ConditionCheck()
			{
				return target.m_show[index];
			}
		}

	}
}
