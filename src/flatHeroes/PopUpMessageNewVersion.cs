/*
 * Accept-only popup announcing an update, with a taller background, a tool icon and a long body
 * text. Init builds the body from a version string and a change list, or uses a fixed alternate
 * text when TimeManager.IsAprilsFoolDay() is true. It then hooks the icon and a WrapAction slot
 * into the base entry and exit lists. OnAccept stores the accepted version in the save data, but
 * only outside the alternate-text day. The nested ShowUpdateMessage decides once, when it is
 * constructed, whether it wraps this popup's show action or a dummy.
 */
using UnityEngine;
using lemon;

namespace flatHeroes
{
	public class PopUpMessageNewVersion : PopUpMessageText {


		public PopUpMessageNewVersion ():base() {}

		public static PopUpMessageNewVersion GenerateGameObject () {
			GameObject target = new GameObject ();
			PopUpMessageNewVersion message = target.AddComponent<PopUpMessageNewVersion> ();
			// sizeRatio must be set before Init, which derives the background height from it: 1.59
			// / 2.6949155 ≈ 0.59, almost twice the default 0.32, to fit the longer body.
			message.sizeRatio = 2.6949155F;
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


			this.name = "Update Version Message";
			title.textMesh.anchor = TextAnchor.MiddleLeft;
			this.title.text = "Flat Heroes has been updated!";
			this.title.transform.localPosition = new Vector3 (-0.373F,  0.243F, -0.01F);
       		this.title.GenerateFadeMovementShow (0.2F, 0.2F, Ease.InQuad, Ease.InQuad,Vector3.down * 0.02F, Vector3.down * 0.02F);

			// The alternate body is used when TimeManager.IsAprilsFoolDay() is true. Otherwise the
			// text is built with the version string inserted and the change list appended.
			if( TimeManager.IsAprilsFoolDay() ) {
				this.textBody.text = "Thanks for playing Flat Heroes!\nAs you may have noticed, we have now made a huge step \nforward on the game's style thanks to Comic Sans, \nwhich will be available from today April 1st!\nWe are confident 100% of players were internally begging\nfor this change and it's finally here for your enjoyment.\nJoin us on the Steam Discussions, Twitter \nor Facebook and let us know your thoughts and feedback!\n\nCurrent version is v2.0, and here's a summary of\nthe latest changes, based on the community's feedback:\n- COMIC SANS FTW";
			} else {
				string changes = "- New survival mode!\n- Twitch and Twitter integration\n- Bug fixes and optimizations";
				string version = "0.55";				
				this.textBody.text = "Thanks for playing Flat Heroes!\nThis game is in Early Access so please be aware \nthat things may change in the future, we're \ntrying to create the best possible experience \nand we would love your help!\n\nJoin us on the Steam Discussions, Twitter \nor Facebook and let us know your thoughts and feedback!\n\nCurrent version is " + version + ", and here's a summary of\nthe latest changes, based on the community's feedback:\n";
				this.textBody.text = this.textBody.text + changes;

			}
        	// x = 0.1213 - 0.0603 = 0.061.
        	this.textBody.transform.localPosition = new Vector3 (0.1213F -0.0603F, -0.024F,-0.01F);
        	this.textBody.transform.localScale = Vector3.one * 0.0032F;

			this.textBody.GenerateFadeMovementShow (0.3F,0.3F, Ease.OutSin,Ease.OutSin, Vector3.down * 0.015F);

			Vector3 posOffset = Vector3.down * 0.01F;

			// Here m_gamepadIcon holds an instance of the "toolIcon" prefab, and the negative X
			// scale mirrors it horizontally.
			GameObject gamepadPrefab = Resources.Load ("toolIcon", typeof(GameObject))as GameObject;
			m_gamepadIcon = GameObject.Instantiate (gamepadPrefab);
			m_gamepadIcon.transform.parent = this.transform;
			m_gamepadIcon.transform.localPosition = new Vector3 (-0.432F, -0.01F, -0.001F) + posOffset;
			m_gamepadIcon.transform.localScale = new Vector3 (-0.15F, 0.15F, 1);
			Material iconMat = m_gamepadIcon.GetComponent<Renderer> ().material;
			m_gamepadIcon.GetComponent<Renderer>().sortingOrder = 4;


			// The icon rises 0.01 and fades to alpha 1 over 0.6, starting 0.91 (1.3 × 0.7) into
			// messageIn. The exit reverses this over 0.2.
			ActionParallelList moveGamepadIconIn = new ActionParallelList ();
			moveGamepadIconIn.Add (new PositionInterpolationRelative (m_gamepadIcon.transform, -posOffset, 0.6F, Ease.OutQuad));
			moveGamepadIconIn.Add (new ColorAlphaMaterialInterpolation (iconMat, 1F, 0.6F, Ease.OutQuad));

			messageIn.AddWithDelay (moveGamepadIconIn, messageInTime * 1.3F);


			ActionParallelList moveGamepadIconOut = new ActionParallelList ();
			moveGamepadIconOut.Add (new PositionInterpolationRelative (m_gamepadIcon.transform, posOffset, 0.2F, Ease.OutQuad));
			moveGamepadIconOut.Add (new ColorAlphaMaterialInterpolation (iconMat, 0, 0.2F, Ease.OutQuad));

			messageOut.Add (moveGamepadIconOut);

			m_showConnectMessage = new ActionParallelList ();

			m_bar = GameObject.CreatePrimitive (PrimitiveType.Quad);
			m_bar.transform.parent = this.transform;
			m_bar.transform.localScale = new Vector3 (0, 0, 1);
			m_bar.transform.localPosition = new Vector3 (0, -0.13F, -0.01F);
			m_bar.GetComponent<Renderer> ().material.shader = ShaderUtils.diffuse;


			// The bar scales its Y after 1.26 (1.8 × 0.7) and starts an X scale after 1.47 (2.1 ×
			// 0.7). It starts at zero scale.
			m_showTimerBar = new ActionParallelList ();
			m_showTimerBar.AddWithDelay (new ScaleYInterpolation(m_bar.transform, 0.002F, 0.002F, Ease.OutQuad), messageInTime * 1.8F);
			m_showTimerBar.AddWithDelay (new ExecuteAction (new ScaleXInterpolation (m_bar.transform, 0F, 4F, Ease.Linear)), messageInTime * 2.1F);




			m_modeActions = new WrapAction ();
			m_modeActions.action = m_showConnectMessage;

			messageIn.Add (m_modeActions);
		}



		protected override void OnAccept() {
			// The accepted version is recorded only when the alternate-text check is false,
			// storing VersionLabel's versionInt under AceptedNewVersionInfo.
			if( !TimeManager.IsAprilsFoolDay() ) {
            SaveGameManager.Get().SetGeneralStat(SaveGameManager.StatsGame.AceptedNewVersionInfo, VersionLabel.Get().versionInt);
			}
            base.OnAccept();
        }

		/// <summary>
		/// With a background height of about 0.59, its lower edge sits about 0.295 below centre, so
		/// an accept button at y = -0.231 stays inside it.
		/// </summary>
		protected override void InitButtons() {
			base.InitButtons ();
			acceptButton.transform.localPosition = new Vector3 (0.359F,-0.231F,-0.01F);
		}

		/// <summary>
		/// Each activation resets the icon to transparent special colour and gives the bar zero
		/// height. Base OnActive runs last.
		/// </summary>
		public override void OnActive () {
			Color sp = StyleManager.currentPalette.special;
			sp = new Color (sp.r,sp.g,sp.b, 0F);
			m_bar.GetComponent<Renderer> ().material.color = StyleManager.currentPalette.special;
			m_bar.transform.localScale = new Vector3 (0.2F, 0, 1);
			m_gamepadIcon.GetComponent<Renderer> ().material.color = sp;
			base.OnActive ();
		}

		/// <summary>
		/// Chooses once, in its constructor, what it wraps: the new popup's Show() action or
		/// Action.dummy. canShow is combined with &amp;= against checks that the system language is
		/// not Russian or Arabic. The popup object is created only in the show branch.
		/// </summary>
		public class ShowUpdateMessage : WrapAction {


			public ShowUpdateMessage () : base() {

				bool canShow = false;
				SystemLanguage lang = Application.systemLanguage;
				canShow &= lang != SystemLanguage.Russian;
				canShow &= lang != SystemLanguage.Arabic;
				if( canShow ) {

					PopUpMessageNewVersion message = PopUpMessageNewVersion.GenerateGameObject ();
					SetAction (message.Show());
				} else {
					SetAction (Action.dummy);
				}
			}
		}
	}
}
