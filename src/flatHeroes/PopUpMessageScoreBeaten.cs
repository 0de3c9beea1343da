/*
 * Builds and runs the pop-up shown when a new best time is set, which can turn that time into a
 * tweet. Init creates the extra texts, the screenshot and the show and hide sequences.
 * SetHighScore must then be called with the time: it sets the texts and the score code, and it
 * decides through m_canTweet whether the tweet path is offered. While the pop-up waits,
 * WaitAnswerAndTweet steps each frame through the PostOnTwitter states: it requests access, reads
 * a seven-digit PIN from the clipboard or the keyboard, and then plays a success sequence. The
 * deny button closes the pop-up, and holding the third button zooms the screenshot.
 */
using UnityEngine;

using lemon;
using flat = lemon.flat;

namespace flatHeroes
{
	/// <summary>
	/// Pop up message score beaten.
	/// </summary>
	public class PopUpMessageScoreBeaten : PopUpMessageText
	{
		/// <summary>
		/// The positions and sizes below are local offsets from the pop-up's transform; a negative
		/// z draws an element in front of the panel.
		/// </summary>
		private Vector3 m_PINPos = new Vector3 (-0.05f, -0.1f, -0.01f);
		private Vector3 m_scoreCodePos = new Vector3 (-0.6f, -0.32f, -0.01f);
		private Vector3 m_finalImagePos = new Vector3 (0.28f, 0.06f, 0.0f);
		private float m_finalImageSize = 0.25f;

		private Vector3 m_titlePosToTweet = new Vector3 (-0.55f, 0.0825f, -0.01f);
		private Vector3 m_textPosToTweet = new Vector3 (-0.18f, -0.0055f, -0.01f);

		/// <summary>
		/// Tweeting is offered only for times strictly above this value, so a time of exactly 25
		/// seconds gets the plain message.
		/// </summary>
		private float m_minScoreToTweet = 25.0f;
		/// <summary>
		/// Holds the digits typed so far; it is shared with WaitAnswerAndTweet through GetTypedPIN
		/// and SetTypedPIN, and SetHighScore clears it.
		/// </summary>
		private string m_typedPIN = string.Empty;

		/// <summary>
		/// These capture the layout from base Init so that SetHighScore can restore the text
		/// position when tweeting is not offered.
		/// </summary>
		private Vector3 m_defaultTitlePos;
		private Vector3 m_defaultTextPos;
		private float m_imageAlpha;
		private ImageObjectGUI m_screenshot;
		/// <summary>
		/// Set by SetHighScore and read both by CanTweetConditionalAction and each frame by
		/// WaitAnswerAndTweet.Step.
		/// </summary>
		private bool m_canTweet;

		private TextObject m_pinText;
		private TextObject m_scoreCode;

		public flat.ButtonIcon seeScreenShotButton { get; protected set; }

		public static PopUpMessageScoreBeaten GenerateGameObject()
		{
			GameObject newGO = new GameObject ();
			PopUpMessageScoreBeaten newComponent = newGO.AddComponent<PopUpMessageScoreBeaten> ();
			newComponent.Init ();
			return newComponent;
		}

		protected override void InitButtons ()
		{
			// Buttons are placed relative to screen width; at a 16:9 aspect, w is about 0.539,
			// which puts deny at x≈0.539 and accept 0.22 to its left at x≈0.319.
			float w = Camera.main.aspect / 3.3f;

			acceptButton = flat.ButtonIcon.Get (GamePad.XboxButton.A, "__", "Select");
			acceptButton.SetSideText ("tweet!", Horizontal.Left);
			acceptButton.SetColor (StyleManager.Get ().GetSpecialColor ());
			acceptButton.transform.parent = transform;
			acceptButton.transform.localScale = Vector3.one * 0.025f;
			acceptButton.transform.localPosition = new Vector3 (w - 0.22f, -0.11f, -0.01f);
			// In Hold mode the button counts as pressed only once heldPercentage reaches 1, which
			// here takes 0.6 seconds; Step polls that value instead of waiting for a click.
			acceptButton.mode = flat.ButtonIcon.Mode.Hold;
			acceptButton.holdTime = 0.6f;
			acceptButton.SetColor (StyleManager.Get ().GetSpecialColor ());
			acceptButton.SetTimeMode (TimeMode.Real);
			acceptButton.gameObject.SetActive (false);
			InterfaceManager.Get ().RegisterButton (acceptButton);
			ChangeColorPaletteAction.Get ().AddButton (acceptButton);

			Renderer[] renderers = acceptButton.GetComponentsInChildren<Renderer> ();
			for (int i = 0; i < renderers.Length; ++i) 
			{
				// Sorting order 4 draws every renderer of the button above the pop-up's other
				// sprites.
				renderers[i].sortingOrder = 4;
			}

			denyButton = flat.ButtonIcon.Get (GamePad.XboxButton.X, "R", "Retry");
			denyButton.SetSideText ("again!", Horizontal.Left);
			denyButton.SetColor (StyleManager.Get ().GetSpecialColor ());
			denyButton.transform.parent = transform;
			denyButton.transform.localScale = Vector3.one * 0.025f;
			denyButton.transform.localPosition = new Vector3 (w, -0.11f, -0.01f);
			denyButton.mode = flat.ButtonIcon.Mode.Hold;
			denyButton.SetTimeMode (TimeMode.Real);
			denyButton.holdTime = 0.6f;
			denyButton.SetColor (StyleManager.Get ().GetSpecialColor ());
			denyButton.gameObject.SetActive (false);
			InterfaceManager.Get ().RegisterButton (denyButton);
			ChangeColorPaletteAction.Get ().AddButton (denyButton);

			renderers = denyButton.GetComponentsInChildren<Renderer>();
			for (int i = 0; i < renderers.Length; ++i) 
			{
				renderers [i].sortingOrder = 4;
			}

			seeScreenShotButton = flat.ButtonIcon.Get (GamePad.XboxButton.Y, "Esc", "Menu");
			seeScreenShotButton.SetColor (StyleManager.Get ().GetSpecialColor ());
			seeScreenShotButton.transform.parent = transform;
			seeScreenShotButton.transform.localScale = Vector3.one * 0.025f;
			seeScreenShotButton.transform.localPosition = new Vector3 (w, 0.02f, -0.01f);
			seeScreenShotButton.mode = flat.ButtonIcon.Mode.Hold;
			seeScreenShotButton.SetTimeMode (TimeMode.Real);
			seeScreenShotButton.holdTime = 0.6f;
			seeScreenShotButton.SetColor (StyleManager.Get ().GetSpecialColor ());
			seeScreenShotButton.gameObject.SetActive (false);
			ChangeColorPaletteAction.Get ().AddButton (seeScreenShotButton);

			renderers = seeScreenShotButton.GetComponentsInChildren<Renderer>();
			for (int i = 0; i < renderers.Length; ++i) 
			{
				renderers [i].sortingOrder = 4;
			}
		}

		public override void Init()
		{
			// The base setup must run first, because the title, textBody, messageIn and messageOut
			// it creates are used below.
			base.Init (PopUpMessageText.Mode.TwoOptions);

			name = "ScoreBeaten message";

			title.textMesh.anchor = TextAnchor.MiddleLeft;
			m_defaultTitlePos = title.transform.localPosition;
			m_defaultTextPos = textBody.transform.localPosition;

			// The PIN text is not in messageIn; only WaitForPIN and the success sequence show it,
			// and messageOut hides it.
			m_pinText = TextObject.GenerateObject (FontType.CorbertRegular);
			m_pinText.name = "text PIN";
			m_pinText.SetOpaqueColor (StyleManager.currentPalette.special);
			m_pinText.textMesh.text = "PIN: ";
			m_pinText.textMesh.anchor = TextAnchor.MiddleLeft;
			m_pinText.transform.localScale = Vector3.one * 0.004f;
			m_pinText.transform.parent = transform;
			m_pinText.transform.localPosition = m_PINPos;
			m_pinText.GenerateFadeMovementShow (
				0.3f, 
				0.3f, 
				Ease.OutSin, 
				Ease.OutSin,
				Vector3.down * 0.015f);
			m_pinText.gameObject.SetActive (false);
			messageOut.AddWithDelay (new HideAndDeactivateAction (m_pinText), 0.2f);

			m_scoreCode = TextObject.GenerateObject (FontType.CorbertRegular);
			m_scoreCode.name = "score code";
			m_scoreCode.SetOpaqueColor (StyleManager.currentPalette.special);
			// The initial text is computed for a score of 10; SetHighScore replaces it with the
			// real code.
			m_scoreCode.textMesh.text = GetScoreCode (10f);
			m_scoreCode.textMesh.anchor = TextAnchor.MiddleLeft;
			m_scoreCode.transform.localScale = Vector3.one * 0.0025f;
			m_scoreCode.transform.parent = transform;
			m_scoreCode.transform.localPosition = m_scoreCodePos;
			m_scoreCode.GenerateFadeMovementShow (
				0.3f, 
				0.3f, 
				Ease.OutSin, 
				Ease.OutSin,
				Vector3.down * 0.015f);
			m_scoreCode.gameObject.SetActive (false);
			messageIn.AddWithDelay (new ActivateAndShowAction (m_scoreCode), 0.2f);
			messageOut.AddWithDelay (new HideAndDeactivateAction (m_scoreCode), 0.2f);

			m_screenshot = ImageObjectGUI.GenerateObject ();
			m_screenshot.alpha = 0.0f;
			m_screenshot.transform.localPosition = m_finalImagePos;
			m_screenshot.GenerateFadeMovementShow (
				0.2f, 
				0.2f, 
				Ease.InQuad, 
				Ease.InQuad, 
				Vector3.zero);

			SetScaleAction setImageSize = new SetScaleAction (
				                              m_screenshot.transform, 
				                              m_finalImageSize);

			SetPositionAction positionImage = new SetPositionAction (
				                                  m_screenshot.transform, 
				                                  m_finalImagePos,
				                                  true);

			ActionParallelList imageParallelList = new ActionParallelList ();
			imageParallelList.Add (setImageSize);
			imageParallelList.Add (positionImage);
			imageParallelList.Add (new ActivateAndShowAction (m_screenshot));
			imageParallelList.AddWithDelay (new ActivateAndShowAction (seeScreenShotButton), 0.3f);

			// The condition is checked when messageIn reaches this step, so m_canTweet must
			// already be set by SetHighScore; if it is false, the dummy action runs and the
			// screenshot and its button stay hidden.
			messageIn.Add (
				new CanTweetConditionalAction (
					this, 
					new DelayedAction (imageParallelList, 0.8f), 
					Action.dummy));

			messageOut.AddWithDelay (new HideAndDeactivateAction (m_screenshot), 0.2f);
			messageOut.AddWithDelay (new HideAndDeactivateAction (seeScreenShotButton), 0.2f);

			// Replaces the base wait behaviour, so answers are handled by the nested class below.
			m_waitAnswer = new WaitAnswerAndTweet (this);

			SetMode (Mode.TwoOptions);
		}
			
		/// <summary>
		/// The waiting action run while the pop-up is open; it keeps running until deny is held or
		/// the success sequence ends.
		/// </summary>
		private class WaitAnswerAndTweet : PopUpMessageText.WaitAnswer
		{
			PopUpMessageScoreBeaten m_message;

			private TextEditor m_textEditor;
			private string m_lastPINTried;
			private bool m_triedToEnterPIN;
			private bool m_wantsToTweet;

			private bool m_tweetSucessful;
			private ActionList m_tweetSucessfulAction;
			private float m_timeAccessRequested;

			public WaitAnswerAndTweet(PopUpMessageScoreBeaten message) 
				: base(message)
			{
				m_message = message;

				m_textEditor = new TextEditor ();

				// The success sequence is built once and replayed: it hides the PIN text, centres
				// it, shows "Tweet posted!" for 1.5 seconds, then hides it again, all in real
				// time.
				m_tweetSucessfulAction = new ActionList ();
				m_tweetSucessfulAction.timeMode = TimeMode.Real;
				m_tweetSucessfulAction.Add (m_message.m_pinText.Hide ());
				m_tweetSucessfulAction.Add (new TextMeshSetAnchor (
					m_message.m_pinText.textMesh, 
					TextAnchor.MiddleCenter));
				m_tweetSucessfulAction.Add (new TextMeshSetText (
					m_message.m_pinText.textMesh, 
					"Tweet posted!"));
				m_tweetSucessfulAction.Add (new ActivateAndShowAction (
					m_message.m_pinText));
				m_tweetSucessfulAction.Add (new WaitAction (1.5f));
				m_tweetSucessfulAction.Add (new HideAndDeactivateAction (
					m_message.m_pinText));
			}

			protected override void OnStart ()
			{
				// Pasting into an empty TextEditor reads the system clipboard. Whatever is there
				// on opening is recorded as already tried, so an old number is not submitted as a
				// PIN.
				m_textEditor.text = string.Empty;
				m_textEditor.Paste ();

				string currentClipboard = m_textEditor.text;
				m_lastPINTried = currentClipboard;
				m_triedToEnterPIN = false;
				m_wantsToTweet = false;

				m_tweetSucessful = false;
				m_timeAccessRequested = 0.0f;

				base.OnStart ();
			}

			protected override ActionStatus Step ()
			{
				// After success, Step only waits for the success sequence, returning Started while
				// it plays and Stopped once it ends.
				if (m_tweetSucessful) 
				{
					bool active = m_tweetSucessfulAction.isActive;
					return active ? ActionStatus.Started : ActionStatus.Stopped;
				}

				PostOnTwitter poster = PostOnTwitter.Get ();

				if (m_message.m_canTweet) 
				{
					switch (poster.currentState) 
					{
					case PostOnTwitter.State.NeedsAccess:
						{
							// Access is requested only after the player asked to tweet or after a
							// PIN attempt. If the poster is back in NeedsAccess after a PIN was
							// entered, this requests access again and clears the attempt flag.
							if (m_wantsToTweet || m_triedToEnterPIN) 
							{
								m_message.WaitForPIN ();
								PostOnTwitter.Get ().RequestAccess ();
								m_triedToEnterPIN = false;
								// Marks the request time so the clipboard check ignores the
								// clipboard for the first second.
								m_timeAccessRequested = Time.realtimeSinceStartup;
							}
						}
						break;
					case PostOnTwitter.State.NeedsPIN:
						{
							if (m_wantsToTweet) 
							{
								TryToGetPINFromClipboard ();
								ReadPINFromKeyboard ();
							}
						}
						break;
					case PostOnTwitter.State.CanTweet:
						{
							if (m_wantsToTweet) 
							{
								Debug.Log ("Tweeting: " + m_message.GetMessageToTweet ());

								// OnAccept hides all three buttons before the success sequence is
								// played.
								m_message.OnAccept ();

								m_tweetSucessfulAction.Execute ();

								m_tweetSucessful = true;
								return ActionStatus.Started;
							}
						}
						break;
					}
				}

				// The flag latches: once the accept button is fully held, or a PIN has been tried,
				// it stays true until the next OnStart. Because the state switch above runs first,
				// a completed hold takes effect on the following frame.
				if (m_message.acceptButton.heldPercentage >= 1.0f || m_triedToEnterPIN) 
				{
					m_wantsToTweet = true;
				}

				if (m_message.denyButton.heldPercentage >= 1.0f) 
				{
					// Leaving before authorisation finishes resets the poster, so a half-finished
					// access request does not carry over into the next pop-up.
					if (poster.currentState != PostOnTwitter.State.CanTweet) 
					{
						poster.ResetState ();
					}

					m_message.OnDeny ();

					return ActionStatus.Stopped;
				}

				// Zooming is skipped while the show or hide sequences run, so it does not fight
				// their scale and position changes.
				if (!m_message.messageIn.isActive && !m_message.messageOut.isActive)
				{
					float heldPercentage = m_message.seeScreenShotButton.heldPercentage;

					if (heldPercentage > 0.0f) 
					{
						Transform trans = m_message.m_screenshot.transform;

						// Each frame moves a fraction of the remaining way toward full size at the
						// centre. At 60 fps the factor is about 0.17, and Lerp clamps it to 1 for
						// very long frames.
						trans.localScale = Vector3.one * Mathf.Lerp 
							(trans.localScale.x, 
								1.0f,
								m_deltaTime * 10.0f);
						
						trans.localPosition = Vector3.Lerp 
							(trans.localPosition, 
								Vector3.zero,
								m_deltaTime * 10.0f);
					}
					else 
					{
						Transform trans = m_message.m_screenshot.transform;

						// On release the image returns to its thumbnail size and position at twice
						// the zoom-in rate.
						trans.localScale = Vector3.one * Mathf.Lerp 
							(trans.localScale.x, 
								m_message.m_finalImageSize,
								m_deltaTime * 20.0f);
						
						trans.localPosition = Vector3.Lerp 
							(trans.localPosition, 
								m_message.m_finalImagePos,
								m_deltaTime * 20.0f);
					}
				}

				return ActionStatus.Started;
			}

			/// <summary>
			/// A clipboard value is submitted only if it differs from the last attempt, at least
			/// one second has passed since access was requested, it is exactly seven digits, and
			/// the game window has focus.
			/// </summary>
			private void TryToGetPINFromClipboard ()
			{
				m_textEditor.text = string.Empty;
				m_textEditor.Paste ();

				string currentClipboard = m_textEditor.text;
				float timeSinceAccessRequested = Time.realtimeSinceStartup - m_timeAccessRequested;
				if (m_lastPINTried != currentClipboard 
					&& timeSinceAccessRequested > 1.0f
					&& HasPINFormat (currentClipboard)
					&& Game.applicationFocus)
				{
					PostOnTwitter.Get ().EnterPIN (currentClipboard);
					Debug.Log ("PIN entered from clipboard");

					m_lastPINTried = currentClipboard;
					m_triedToEnterPIN = true;
				}
			}

			/// <summary>
			/// Accepts exactly seven ASCII digits, so "1234567" passes while "123456" and "12a4567"
			/// fail.
			/// </summary>
			private bool HasPINFormat (string pin)
			{
				if (pin.Length != 7)
					return false;

				for (int i = 0; i < pin.Length; ++i) 
				{
					if (pin [i] > '9' || pin [i] < '0')
						return false;
				}

				return true;
			}

			/// <summary>
			/// Builds on the stored digits using this frame's typed characters. Backspace removes
			/// the last digit and does nothing on an empty PIN, digits are appended up to seven,
			/// and any other character is ignored. For example, "12" followed by the input "3\b4"
			/// gives "124".
			/// </summary>
			private void ReadPINFromKeyboard ()
			{
				string typedPIN = m_message.GetTypedPIN ();

				string keyboardInput = UnityEngine.Input.inputString;

				foreach (char character in keyboardInput)
				{
					if (character == "\b" [0])
					{
						int length = typedPIN.Length;
						if (length > 0)
						{
							typedPIN = typedPIN.Substring (0, length - 1);
						}
					}
					else if (character >= '0' && character <= '9' && typedPIN.Length < 7) 
					{
						typedPIN += character;
					}
				}

				// Reaching seven digits submits the PIN at once and clears the typed text for any
				// retry.
				if (HasPINFormat (typedPIN))
				{
					PostOnTwitter.Get ().EnterPIN (typedPIN);
					Debug.Log ("PIN entered from keyboard");

					m_lastPINTried = typedPIN;
					m_triedToEnterPIN = true;
					typedPIN = string.Empty;
				}

				m_message.SetTypedPIN (typedPIN);
			}
		}
			
		/// <summary>
		/// Shows the PIN prompt and hides the accept button while authorisation is pending.
		/// </summary>
		private void WaitForPIN ()
		{
			(new ActivateAndShowAction (m_pinText)).Execute ();
			acceptButton.Hide ().Execute ();
		}

		private string GetTypedPIN ()
		{
			return m_typedPIN;
		}

		private void SetTypedPIN (string newPIN)
		{
			m_typedPIN = newPIN;
			m_pinText.textMesh.text = "PIN: " + m_typedPIN;
			// The anchor is reset here because the success sequence changes it to centred.
			m_pinText.textMesh.anchor = TextAnchor.MiddleLeft;

			// While the PIN is incomplete, a cursor is appended on even whole seconds of real
			// time, so it blinks once per second as this runs every frame.
			if (m_typedPIN.Length < 7)
			{
				if (Mathf.FloorToInt (Time.realtimeSinceStartup) % 2 == 0)
				{
					m_pinText.textMesh.text += "|";
				}
			}
		}

		/// <summary>
		/// Picks between its two actions using the pop-up's m_canTweet at the moment the condition
		/// is checked.
		/// </summary>
		private class CanTweetConditionalAction : ConditionalAction
		{
			public PopUpMessageScoreBeaten popUpMessage;

			public CanTweetConditionalAction(
				PopUpMessageScoreBeaten wavesMode,
				Action actionA, Action actionB) 
				: base(actionA, actionB)
			{
				popUpMessage = wavesMode;
			}

			protected override bool ConditionCheck()
			{
				return popUpMessage.m_canTweet;
			}
		}

		/// <summary>
		/// Requires Init to have run. Besides the texts, it rebuilds the button show list: accept,
		/// then deny 0.1 seconds later when tweeting is offered, otherwise deny alone.
		/// </summary>
		public void SetHighScore(float newHighScore)
		{
			m_scoreCode.textMesh.text = GetScoreCode (newHighScore);

			string time;
			// Formats the time in seconds as a stopwatch string for the messages below.
			StringUtils.SecondsToStopwatchResult (newHighScore, out time);

			m_screenshot.image = AwesomenessTracker.Get ().GetLastAwesomeScreenshot ();

			m_typedPIN = string.Empty;

			m_canTweet = newHighScore > m_minScoreToTweet;

			if (m_canTweet) 
			{
				m_showButtons.Clear ();
				m_showButtons.Add (new ActivateAndShowAction (acceptButton));
				m_showButtons.Add (new DelayedAction (new ActivateAndShowAction (denyButton),
					0.1f));
				textBody.transform.localPosition = m_textPosToTweet;
			}
			else 
			{
				m_showButtons.Clear ();
				m_showButtons.Add (new DelayedAction (new ActivateAndShowAction (denyButton), 
					0.1f));
				textBody.transform.localPosition = m_defaultTextPos;
			}

			title.transform.localPosition = m_titlePosToTweet;
			title.GenerateFadeMovementShow (
				0.2f, 
				0.2f, 
				Ease.InQuad, 
				Ease.InQuad, 
				Vector3.down * 0.02f,
				Vector3.down * 0.02f);
			textBody.GenerateFadeMovementShow (
				0.3f, 
				0.3f, 
				Ease.OutSin, 
				Ease.OutSin,
				Vector3.down * 0.015f);
			title.text = "New High Score!";

			// Branches are tested from the highest threshold down, so a time of 100 seconds takes
			// the 90 branch. Times of 25 seconds or less get the non-tweet message.
			if (newHighScore > 420.0f) 
			{
				textBody.text = "\"Notice me senpai! :3\n" +
					"@GameDevOne @StudioAccount\"";
			} 
			else if (newHighScore > 300.0f) 
			{
				textBody.text = "\"I've got " + time + ", on the #FlatHeroes teaser!!!!\n" +
					" I'm offically a #FlatHero now!!!\"";
			} 
			else if (newHighScore > 120.0f) 
			{
				textBody.text = "\"Wooooow! I got a Flatastic " + time + "\n" +
					"on the #FlatHeroes teaser!!!!! #SoFlatastic\"";
			} 
			else if (newHighScore > 90.0f) 
			{
				textBody.text = "\"BOOM! I got an INCREDIBLY AWESOME\n" +
					time + " on the #FlatHeroes teaser :D\"";
			} 
			else if (newHighScore > 60.0f) 
			{
				textBody.text = "\"I've got an AWESOME " + time + "\n" +
					"on the #FlatHeroes gameplay teaser!!!\"";
			} 
			else if (newHighScore > 45.0f) 
			{
				textBody.text = "\"I've got an impressive " + time + "\n" +
					"on the #FlatHeroes gameplay teaser!\"";
			} 
			else if (m_canTweet) 
			{
				textBody.text = "\"I've got a highscore of " + time + "\n" +
					"on the #FlatHeroes gameplay teaser!\"";
			} 
			else 
			{
				textBody.text = "You've got " + time + ""
					+ "! Keep trying to improve your score!";
			}
		}

		/// <summary>
		/// Flattens the displayed body into one line by turning line breaks into spaces and
		/// removing the quotes, then appends a link.
		/// </summary>
		private string GetMessageToTweet ()
		{
			string messageToTweet = textBody.text;
			messageToTweet = messageToTweet.Replace ("\n", " ");
			messageToTweet = messageToTweet.Replace ("\"", string.Empty);
			messageToTweet += " http://URL";

			return messageToTweet;
		}

		/// <summary>
		/// The time is turned into centiseconds and several pieces are derived from it. For 12.34
		/// seconds and 6 active enemies: 1234 gives the letter 'O' (75 plus 4), then 1234 % 62 =
		/// 56, then 6 / 2 % 5 = 3, then "-", 123 % 20 = 3, and 246 % 15 = 6. The result is
		/// "O563-36".
		/// </summary>
		private string GetScoreCode(float newHighScore)
		{
			string code = string.Empty;

			int pseudoStringForMax = Mathf.FloorToInt (newHighScore * 100.0f);

			// A remainder of 0 to 9 added to 75 gives a letter from 'K' to 'T'.
			char letter = (char)(75 + pseudoStringForMax % 10);
			code += letter;

			code += pseudoStringForMax % 62;

			// Reads the enemy count when the method is called, so the same time can produce
			// different codes.
			int enemiesInLevel = EnemyManager.main.GetActiveEnemies ().Count;
			code += (enemiesInLevel / 2) % 5;

			code += "-" + (pseudoStringForMax / 10) % 20;

			code += (pseudoStringForMax / 5) % 15;

			return code;
		}

		/// <summary>
		/// Relabels deny as "ok" while the pop-up is shown from the pause menu and restores
		/// "again!" when Show finishes. The list runs in real time.
		/// </summary>
		public Action ShowFromPause()
		{
			ActionList openAndCloseAction = new ActionList ();
			openAndCloseAction.Add (new flat.ButtonIcon.SetIconSideTextAction (denyButton, "ok", Horizontal.Left));
			openAndCloseAction.Add (Show ());
			openAndCloseAction.Add (new flat.ButtonIcon.SetIconSideTextAction (denyButton, "again!", Horizontal.Left));
			openAndCloseAction.timeMode = TimeMode.Real;
			return openAndCloseAction;
		}

		/// <summary>
		/// Hiding the buttons here stops further holds from being read while the success sequence
		/// plays.
		/// </summary>
		protected override void OnAccept ()
		{
			acceptButton.Hide ().Execute ();
			denyButton.Hide ().Execute ();
			seeScreenShotButton.Hide ().Execute ();
		}

		protected override void OnDeny ()
		{
		}

		/// <summary>
		/// Reapplies the current palette's special colour on each activation, so elements built in
		/// Init match the palette in use when shown.
		/// </summary>
		public override void OnActive ()
		{
			base.OnActive ();

			m_pinText.color = StyleManager.currentPalette.special;
			m_scoreCode.color = StyleManager.currentPalette.special;
			seeScreenShotButton.color = StyleManager.currentPalette.special;
		}
	}
}
