/*
 * Shows a pop-up with a text body and up to two hold-to-confirm buttons, and chooses how it waits
 * before closing. Init builds the text and buttons and hooks their show and hide into the base
 * messageIn and messageOut lists through two wrapper actions. SetMode then fills those wrappers
 * and gives the base one waiting action: a timer, the button poller WaitAnswer, or a caller
 * condition. WaitAnswer calls the OnAccept or OnDeny hooks that subclasses override, and OnDestroy
 * undoes the button registrations made in InitButtons.
 */
using UnityEngine;
using lemon.flat;
using lemon;

namespace flatHeroes {
	public class PopUpMessageText : PopUpMessage {

		public TextObject textBody { get; protected set; }
		public ButtonIcon acceptButton  { get; protected set; }
		public ButtonIcon denyButton  { get; protected set; }

		/// <summary>
		/// Length of the WaitTime mode's wait; usable only after Init has created the timer.
		/// </summary>
		public float waitTime { get { return m_waitTime.waitTime; } set { m_waitTime.waitTime = value; } }

		public enum Mode {
			WaitTime,
			Accept,
			TwoOptions,
			Custom
		}

		protected WaitAnswer m_waitAnswer;
		protected WaitAction m_waitTime;
		protected WaitUntilSatisfyConditionAction m_waitCustomCondition;
		
		public Mode mode {get { return m_mode; } set { SetMode(value); } }
		private Mode m_mode;

		private WrapAction		m_showAction;
		private WrapAction		m_hideAction;

		protected ActionParallelList 	m_showButtons;
		protected ActionParallelList 	m_hideButtons;

		private BoolDelegate continueDelegate;

		public PopUpMessageText()
		{

		}

		public static PopUpMessageText GenerateGameObject(Mode mode)
		{
			GameObject g = new GameObject();
			
			PopUpMessageText p = g.AddComponent<PopUpMessageText>();
			p.Init(mode);
			
			return p;
		}

	
		protected virtual void InitButtons()
		{
			// Buttons sit right of centre by a share of the aspect: at 16:9 (about 1.78) deny is
			// at x 0.54 and accept at 0.36.
			float halfScreenWidth = Camera.main.aspect / 3.3f;

			acceptButton = ButtonIcon.Get(GamePad.XboxButton.A, "__", "Select");
			acceptButton.SetSideText("yes", Horizontal.Left);
			acceptButton.SetColor(StyleManager.Get().GetSpecialColor());
			acceptButton.transform.parent = transform;
			acceptButton.transform.localScale = Vector3.one * 0.025f;
			acceptButton.transform.localPosition = new Vector3(halfScreenWidth - 0.18f, - 0.11f, - 0.01f);
			// Both buttons need a 0.6 s hold, count in real time and start inactive until a show
			// action activates them.
			acceptButton.mode = ButtonIcon.Mode.Hold;
			acceptButton.holdTime = 0.6f;
			acceptButton.SetColor(StyleManager.Get().GetSpecialColor());
			acceptButton.SetTimeMode(TimeMode.Real);
			acceptButton.gameObject.SetActive(false);
			InterfaceManager.Get().RegisterButton(acceptButton);

			ChangeColorPaletteAction.Get().AddButton(acceptButton);

			Renderer[] rs = acceptButton.GetComponentsInChildren<Renderer>();
			for (int i=0; i<rs.Length; ++i) {
				// Sorting order 4 matches the text body so button parts draw above lower-ordered
				// renderers.
				rs[i].sortingOrder = 4;
			}

			denyButton = ButtonIcon.Get(GamePad.XboxButton.B, "Esc", "Cancel");
			denyButton.SetSideText("no", Horizontal.Left);
			denyButton.SetColor(StyleManager.Get().GetSpecialColor());
			denyButton.transform.parent = transform;
			denyButton.transform.localScale = Vector3.one * 0.025f;
			denyButton.transform.localPosition = new Vector3(halfScreenWidth, - 0.11f, - 0.01f);
			denyButton.mode = ButtonIcon.Mode.Hold;
			denyButton.SetTimeMode(TimeMode.Real);
			denyButton.holdTime = 0.6f;
			denyButton.SetColor(StyleManager.Get().GetSpecialColor());
			denyButton.gameObject.SetActive(false);
			InterfaceManager.Get().RegisterButton(denyButton);

			ChangeColorPaletteAction.Get().AddButton(denyButton);

			rs = denyButton.GetComponentsInChildren<Renderer>();
			for (int i=0; i<rs.Length; ++i) {
				rs[i].sortingOrder = 4;
			}
		}

		public virtual void Init(Mode mode)
		{
			// Custom mode needs a condition delegate, which this overload cannot pass.
			DebugTools.Assert(mode != Mode.Custom, "you must use Init(Mode, BoolDelegate) for Custom mode");

			Init(mode, null);
		}

		public virtual void Init(Mode mode, BoolDelegate continueDelegate)
		{
			base.Init();

			textBody = TextObject.GenerateObject(FontType.CorbertRegular);
			textBody.name = "text body";
			textBody.SetOpaqueColor(StyleManager.currentPalette.special);
			textBody.textMesh.text = string.Empty;
			textBody.textMesh.anchor = TextAnchor.MiddleCenter;
			textBody.transform.localScale = Vector3.one * 0.004f;
			textBody.transform.parent = transform;
			textBody.transform.localPosition =  new Vector3(0, - 0.0055f, - 0.01f);
			textBody.GenerateFadeMovementShow(0.3f,0.3f, Ease.OutSin, Ease.OutSin, Vector3.down * 0.015f);
			textBody.gameObject.SetActive(false);
			
			textBody.GetComponent<Renderer>().sortingOrder = 4;

			InitButtons();



			m_showButtons = new ActionParallelList();
			m_showButtons.Add(new ActivateAndShowAction(acceptButton));
			m_showButtons.Add(new DelayedAction(new ActivateAndShowAction(denyButton), 0.1f));

			m_hideButtons = new ActionParallelList();
			m_hideButtons.Add(new HideAndDeactivateAction(acceptButton));
			m_hideButtons.Add(new HideAndDeactivateAction(denyButton));
			
			// Placeholders exist before the mode is set so messageIn and messageOut can hold them;
			// SetMode later swaps what they run.
			m_showAction = new WrapAction();
			m_hideAction = new WrapAction();

			// Text and buttons appear after 1.3 times the base entry time.
			messageIn.AddWithDelay(new ActivateAndShowAction(textBody), messageInTime * 1.3f);
			messageIn.AddWithDelay(m_showAction, messageInTime * 1.3f);
			messageOut.Add(new HideAndDeactivateAction(textBody));
			messageOut.Add(m_hideAction);

			m_waitTime = new WaitAction(3.0f);
			m_waitAnswer = new WaitAnswer(this);
			m_waitCustomCondition = new WaitUntilSatisfyConditionAction(continueDelegate);

			SetCustomCondition(continueDelegate);

			// SetMode runs last because it uses the buttons and wrappers created above.
			SetMode(mode);
		}

		public void SetCustomCondition(BoolDelegate continueDelegate)
		{
			m_waitCustomCondition.conditionDelegate = continueDelegate;
		}

		protected void SetMode(Mode mode)
		{
			// Be carefull, by the time SetMode is called the awake has not been called so grahics components are not accessible
			m_mode = mode;

			// WaitTime and Custom show no buttons, Accept shows only the accept button labelled
			// Ok, and TwoOptions shows both. WaitTime restores the yes label in case Accept mode
			// changed it earlier.
			switch (mode) {
			case Mode.WaitTime:
				SetActionMessage(m_waitTime);

				m_showAction.action = Action.dummy;
				m_hideAction.action = Action.dummy;

				acceptButton.SetSideText("yes", Horizontal.Left);
				break;
			case Mode.Accept:
				SetActionMessage(m_waitAnswer);

				acceptButton.SetSideText("Ok", Horizontal.Left);

				m_showAction.action = new ActivateAndShowAction(acceptButton);
				m_hideAction.action = new HideAndDeactivateAction(acceptButton);
				break;
			case Mode.TwoOptions:
				SetActionMessage(m_waitAnswer);

				m_showAction.action = m_showButtons;
				m_hideAction.action = m_hideButtons;
				break;
			case Mode.Custom:
				SetActionMessage(m_waitCustomCondition);
				
				m_showAction.action = Action.dummy;
				m_hideAction.action = Action.dummy;
				break;
			}
		}

		public override void OnActive ()
		{
			base.OnActive ();
			// Recoloured on each activation so the pop-up follows the palette current at that
			// time.
			textBody.color = StyleManager.currentPalette.special;
			acceptButton.color = StyleManager.currentPalette.special;
			denyButton.color = StyleManager.currentPalette.special;
		}

		protected virtual void OnAccept()
		{

		}

		protected virtual void OnDeny()
		{

		}

		void OnDestroy()
		{
			InterfaceManager.Get().UnRegisterButton(acceptButton);
			ChangeColorPaletteAction.Get().RemoveButton(acceptButton);

			InterfaceManager.Get().UnRegisterButton(denyButton);
			ChangeColorPaletteAction.Get().RemoveButton(denyButton);
		}

		protected class WaitAnswer : Action {
			PopUpMessageText m_message;

			public WaitAnswer(PopUpMessageText message)
			{
				m_message = message;
			}

			/// <summary>
			/// Polled every step; accept is checked first, so if both holds are complete at once
			/// only OnAccept runs. Stopped ends the wait and Started keeps it going.
			/// </summary>
			protected override ActionStatus Step()
			{
				if (m_message.acceptButton.heldPercentage >= 1.0f) {
					m_message.OnAccept();
					return ActionStatus.Stopped;
				} else if (m_message.denyButton.heldPercentage >= 1.0f) {
					m_message.OnDeny();
					return ActionStatus.Stopped;
				}
				return ActionStatus.Started;
			}

		}

	}
}
