/*
 * Accept-only popup that recommends a gamepad, drawn with a gamepad icon and an empty timer bar.
 * Init extends the base messageIn and messageOut lists: the icon fades and rises in after the
 * background, and drops and fades out with the title. A WrapAction holding an empty parallel list
 * is appended to messageIn as a slot for mode-specific content. OnAccept counts acceptances in the
 * save data before the base handling.
 */
using UnityEngine;
using lemon;
using lemon.flat;

namespace flatHeroes
{
	public class PopUpMessageBetterWithGamepad : PopUpMessageText {


		public PopUpMessageBetterWithGamepad ():base() {}

		public static PopUpMessageBetterWithGamepad GenerateGameObject () {
			GameObject target = new GameObject ();
			PopUpMessageBetterWithGamepad message = target.AddComponent<PopUpMessageBetterWithGamepad> ();
			message.Init ();
			return message;
		}



		private GameObject m_gamepadIcon;
		private WrapAction m_modeActions;
		private ActionParallelList m_showConnectMessage;
		private ActionParallelList m_showTimerBar;
		private GameObject m_bar;

		public override void Init () {
			base.Init (PopUpMessageText.Mode.Accept, null);


			this.name = "ConnectGamepad message";
			title.textMesh.anchor = TextAnchor.MiddleLeft;
			this.title.text = "Gamepad is your friend!";
			this.title.transform.localPosition = new Vector3 (-0.373F, 0.1F, -0.01F);
       		this.title.GenerateFadeMovementShow (0.2F, 0.2F, Ease.InQuad, Ease.InQuad,Vector3.down * 0.02F, Vector3.down * 0.02F);

			this.textBody.text = "In order to offer the best experience possible\nit's recomended to use a gamepad";
        	// The body sits at y = 0.0015 - 0.003 = -0.0015, to the right of the icon.
        	this.textBody.transform.localPosition = new Vector3 (0.1173F,0.0015F -0.003F,-0.01F);
        	this.textBody.transform.localScale = Vector3.one * 0.0032F;

			this.textBody.GenerateFadeMovementShow (0.3F,0.3F, Ease.OutSin,Ease.OutSin, Vector3.down * 0.015F);

			// The icon starts 0.01 below its resting point. The entry lifts it by -posOffset while
			// fading to alpha 1 over 0.6, starting 0.91 (1.3 × 0.7) into messageIn. The exit
			// lowers it back and fades it to 0 over 0.2.
			Vector3 posOffset = Vector3.down * 0.01F;

			GameObject gamepadPrefab = Resources.Load ("gamepadIcon", typeof(GameObject))as GameObject;
			m_gamepadIcon = GameObject.Instantiate (gamepadPrefab);
			m_gamepadIcon.transform.parent = this.transform;
			m_gamepadIcon.transform.localPosition = new Vector3 (-0.299F, -0.01F, -0.001F) + posOffset;
			m_gamepadIcon.transform.localScale = new Vector3 (0.17F, 0.17F, 1);
			Material iconMat = m_gamepadIcon.GetComponent<Renderer> ().material;
			m_gamepadIcon.GetComponent<Renderer>().sortingOrder = 4;


			ActionParallelList moveGamepadIconIn = new ActionParallelList ();
			moveGamepadIconIn.Add (new PositionInterpolationRelative (m_gamepadIcon.transform, -posOffset, 0.6F, Ease.OutQuad));
			moveGamepadIconIn.Add (new ColorAlphaMaterialInterpolation (iconMat, 1F, 0.6F, Ease.OutQuad));

			messageIn.AddWithDelay (moveGamepadIconIn, messageInTime * 1.3F);


			ActionParallelList moveGamepadIconOut = new ActionParallelList ();
			moveGamepadIconOut.Add (new PositionInterpolationRelative (m_gamepadIcon.transform, posOffset, 0.2F, Ease.OutQuad));
			moveGamepadIconOut.Add (new ColorAlphaMaterialInterpolation (iconMat, 0, 0.2F, Ease.OutQuad));

			messageOut.Add (moveGamepadIconOut);

			// m_showConnectMessage stays empty here. m_modeActions wraps it and is appended to
			// messageIn.
			m_showConnectMessage = new ActionParallelList ();

			m_bar = GameObject.CreatePrimitive (PrimitiveType.Quad);
			m_bar.transform.parent = this.transform;
			// The bar starts at zero scale. m_showTimerBar scales its Y after 1.26 (1.8 × 0.7) and
			// starts an X scale through ExecuteAction after 1.47 (2.1 × 0.7).
			m_bar.transform.localScale = new Vector3 (0, 0, 1);
			m_bar.transform.localPosition = new Vector3 (0, -0.13F, -0.01F);
			m_bar.GetComponent<Renderer> ().material.shader = ShaderUtils.diffuse;


			m_showTimerBar = new ActionParallelList ();
			m_showTimerBar.AddWithDelay (new ScaleYInterpolation(m_bar.transform, 0.002F, 0.002F, Ease.OutQuad), messageInTime * 1.8F);
			m_showTimerBar.AddWithDelay (new ExecuteAction (new ScaleXInterpolation (m_bar.transform, 0F, 4F, Ease.Linear)), messageInTime * 2.1F);




			m_modeActions = new WrapAction ();
			m_modeActions.action = m_showConnectMessage;

			messageIn.Add (m_modeActions);
		}


		protected override void OnAccept() {
            // Reads the count with a default of 0 and stores it plus one (for example, 2 becomes
            // 3) before the base accept handling.
            int acceptedMessages = SaveGameManager.Get().GetGeneralStat(SaveGameManager.StatsGame.NumTimesAcceptedKeyboardMessage, 0);
            SaveGameManager.Get().SetGeneralStat(SaveGameManager.StatsGame.NumTimesAcceptedKeyboardMessage, ++acceptedMessages);
            base.OnAccept();
        }



		/// <summary>
		/// Each activation resets the icon to the special colour at alpha 0, so the fade-in starts
		/// from transparent, and gives the bar zero height. Base OnActive runs last and recolours
		/// the title and background.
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
