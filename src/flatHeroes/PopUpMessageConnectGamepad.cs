/*
 * Popup that asks for a gamepad, with two modes that swap the content played at the end of
 * messageIn. Custom mode passes GamePad.IsAnyGamePadConnected to the base and shows a pulsing
 * "connect a gamepad" prompt. Timer mode sets a wait time of 4 and uses a bar animation instead.
 * Init extends the base entry and exit lists with the icon, the prompt and a WrapAction slot. The
 * two Set methods change only that slot's action and the base mode.
 */
using UnityEngine;
using lemon;

namespace flatHeroes
{
	public class PopUpMessageConnectGamepad : PopUpMessageText {


		public PopUpMessageConnectGamepad ():base() {}
			
		public static PopUpMessageConnectGamepad GenerateGameObject () {
			GameObject target = new GameObject ();
            PopUpMessageConnectGamepad message = target.AddComponent<PopUpMessageConnectGamepad> ();
			message.Init ();
			return message;
		}



		private GameObject m_gamepadIcon;

		private TextObject m_connectGamepad;

		private BoolDelegate m_connected;

		private WrapAction m_modeActions;
		private ActionParallelList m_showConnectMessage;
		private ActionParallelList m_showTimerBar;
		private GameObject m_bar;

		public override void Init () {
			// Custom mode receives GamePad.IsAnyGamePadConnected as its BoolDelegate;
			// SetWaitForControllerMode returns to this mode.
			base.Init (PopUpMessageText.Mode.Custom, new BoolDelegate (GamePad.IsAnyGamePadConnected));


			this.name = "ConnectGamepad message";
			title.textMesh.anchor = TextAnchor.MiddleLeft;
			this.title.text = "Gamepad is your friend!";
			this.title.transform.localPosition = new Vector3 (-0.373F, 0.1F, -0.01F);
       		this.title.GenerateFadeMovementShow (0.2F, 0.2F, Ease.InQuad, Ease.InQuad,Vector3.down * 0.02F, Vector3.down * 0.02F);

			this.textBody.text = "In order to offer the best experience possible\nthis game can only be played with a gamepad\nas it was designed";
        	this.textBody.transform.localPosition = new Vector3 (0.1173F,0.0015F -0.003F,-0.01F);
        	this.textBody.transform.localScale = Vector3.one * 0.0032F;

			this.textBody.GenerateFadeMovementShow (0.3F,0.3F, Ease.OutSin,Ease.OutSin, Vector3.down * 0.015F);

			// The icon starts 0.01 below its resting point. The entry lifts it while fading to
			// alpha 1 over 0.6, starting 0.91 (1.3 × 0.7) into messageIn. The exit lowers it and
			// fades it out over 0.2.
			Vector3 posOffset = Vector3.down * 0.01F;

			GameObject gamepadPrefab = Resources.Load ("gamepadIcon", typeof(GameObject))as GameObject;
			m_gamepadIcon = GameObject.Instantiate (gamepadPrefab);
			m_gamepadIcon.transform.parent = this.transform;
			m_gamepadIcon.transform.localPosition = new Vector3 (-0.299F, -0.01F, -0.001F) + posOffset;
			m_gamepadIcon.transform.localScale = new Vector3 (0.17F, 0.17F, 1);
			Material iconMat = m_gamepadIcon.GetComponent<Renderer> ().material;


			ActionParallelList moveGamepadIconIn = new ActionParallelList ();
			moveGamepadIconIn.Add (new PositionInterpolationRelative (m_gamepadIcon.transform, -posOffset, 0.6F, Ease.OutQuad));
			moveGamepadIconIn.Add (new ColorAlphaMaterialInterpolation (iconMat, 1F, 0.6F, Ease.OutQuad));

			messageIn.AddWithDelay (moveGamepadIconIn, messageInTime * 1.3F);


			ActionParallelList moveGamepadIconOut = new ActionParallelList ();
			moveGamepadIconOut.Add (new PositionInterpolationRelative (m_gamepadIcon.transform, posOffset, 0.2F, Ease.OutQuad));
			moveGamepadIconOut.Add (new ColorAlphaMaterialInterpolation (iconMat, 0, 0.2F, Ease.OutQuad));

			messageOut.Add (moveGamepadIconOut);

			m_showConnectMessage = new ActionParallelList ();

			m_connectGamepad = TextObject.GenerateObject (FontType.CorbertRegular);
			m_connectGamepad.name = "Connect Gamepad";
			m_connectGamepad.SetOpaqueColor (StyleManager.currentPalette.special);
			m_connectGamepad.textMesh.text = "- connect a gamepad -";
			m_connectGamepad.textMesh.anchor = TextAnchor.MiddleCenter;
			m_connectGamepad.transform.localScale = Vector3.one * 0.002F;
			m_connectGamepad.transform.parent = this.transform;
			m_connectGamepad.transform.localPosition = new Vector3 (0,-0.102F,-0.01F);
			m_connectGamepad.GenerateFadeShow (0.2F, 0.2F, Ease.OutQuad, Ease.OutQuad);
			// The prompt fades in 1.26 (1.8 × 0.7) after messageIn begins, later than the icon
			// entry at 0.91.
			m_showConnectMessage.AddWithDelay(m_connectGamepad.Show (), messageInTime * 1.8F);

			// A looped alpha pulse toward 0.4 and back to 1, started through ExecuteAction after
			// 1.47 (2.1 × 0.7). Because it is set to loop, messageOut stops it explicitly before
			// hiding the prompt.
			ActionList connectGamepadAnimation = new ActionList ();
			connectGamepadAnimation.name = "connectGamepadAnimation";
			connectGamepadAnimation.SetLooped (true);
			connectGamepadAnimation.Add ( new ColorAlphaObjectInterpolation (m_connectGamepad, 0.4F, 1.6F, Ease.OutQuad));
			connectGamepadAnimation.Add ( new ColorAlphaObjectInterpolation (m_connectGamepad, 1F, 1, Ease.Explosion));
			m_showConnectMessage.AddWithDelay (new ExecuteAction (connectGamepadAnimation), messageInTime * 2.1F);

			messageOut.Add (new StopAction (connectGamepadAnimation));
			messageOut.Add (m_connectGamepad.Hide ());



			m_bar = GameObject.CreatePrimitive (PrimitiveType.Quad);
			m_bar.transform.parent = this.transform;
			// The bar starts at zero scale. The timer-mode list scales its Y after 1.26 and starts
			// an X scale after 1.47.
			m_bar.transform.localScale = new Vector3 (0, 0, 1);
			m_bar.transform.localPosition = new Vector3 (0, -0.13F, -0.01F);
			m_bar.GetComponent<Renderer> ().material.shader = ShaderUtils.diffuse;


			m_showTimerBar = new ActionParallelList ();
			m_showTimerBar.AddWithDelay (new ScaleYInterpolation(m_bar.transform, 0.002F, 0.002F, Ease.OutQuad), messageInTime * 1.8F);
			m_showTimerBar.AddWithDelay (new ExecuteAction (new ScaleXInterpolation (m_bar.transform, 0F, 4F, Ease.Linear)), messageInTime * 2.1F);




			// The slot starts on the connect prompt, matching the Custom mode chosen above.
			m_modeActions = new WrapAction ();
			m_modeActions.action = m_showConnectMessage;

			messageIn.Add (m_modeActions);
		}

		/// <summary>
		/// Both mode setters swap the action inside m_modeActions, which messageIn already holds.
		/// The change applies the next time messageIn runs, without rebuilding any list.
		/// </summary>
		public void SetWaitForControllerMode() {
			m_modeActions.action = m_showConnectMessage;
			this.SetMode (PopUpMessageText.Mode.Custom);
		}

		/// <summary>
		/// Timer mode uses a waitTime of 4 and plays the bar animation in place of the connect
		/// prompt.
		/// </summary>
		public void SetTimerMode() {
			this.waitTime = 4;
			m_modeActions.action = m_showTimerBar;
			this.SetMode (PopUpMessageText.Mode.WaitTime);
		}

		/// <summary>
		/// Each activation resets the icon to the special colour at alpha 0 so it fades in from
		/// transparent, and gives the bar zero height before the base recolouring.
		/// </summary>
		public override void OnActive () {
			Color sp = StyleManager.currentPalette.special;
			sp = new Color (sp.r,sp.g,sp.b, 0F);
			m_bar.GetComponent<Renderer> ().material.color = StyleManager.currentPalette.special;
			m_bar.transform.localScale = new Vector3 (0.2F, 0, 1);
			m_gamepadIcon.GetComponent<Renderer> ().material.color = sp;
			base.OnActive ();
		}

	}
}
