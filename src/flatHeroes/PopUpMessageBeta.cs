/*
 * Two-option popup whose accept and deny handlers set GameStats.sendStats to true or false. Init
 * fills in the title and body, and InitButtons places hold-to-confirm buttons relative to the
 * camera aspect.
 */
using UnityEngine;
using lemon;
using lemon.flat;

namespace flatHeroes {
	public class PopUpMessageBeta : PopUpMessageText {

		public PopUpMessageBeta ():base() {}

		public static PopUpMessageBeta GenerateGameObject () {
			GameObject target = new GameObject ();
			PopUpMessageBeta message = target.AddComponent<PopUpMessageBeta> ();
			message.Init ();
			return message;
		}


		protected override void InitButtons() {

			// The buttons are offset by the aspect ratio. At 16:9 (1.778) xOffset is about 0.539,
			// and the deny button sits 0.22 to its left at about 0.319.
			float xOffset = Camera.main.aspect/3.3F;

			acceptButton = ButtonIcon.Get(GamePad.XboxButton.A, "__", "Select");
			acceptButton.SetSideText("ok!", Horizontal.Left);
			acceptButton.SetColor(StyleManager.Get().GetSpecialColor());
			acceptButton.transform.parent = this.transform;
			acceptButton.transform.localScale = Vector3.one * 0.025F;
			acceptButton.transform.localPosition = new Vector3(xOffset,-0.11F,-0.01F);
			acceptButton.mode = ButtonIcon.Mode.Hold;
			acceptButton.holdTime = 0.6F;
			acceptButton.SetColor(StyleManager.Get().GetSpecialColor());
			acceptButton.SetTimeMode (TimeMode.Real);
			// Registered with InterfaceManager and added to ChangeColorPaletteAction, as the deny
			// button is below.
			InterfaceManager.Get().RegisterButton(acceptButton);
			ChangeColorPaletteAction.Get().AddButton (acceptButton);



			denyButton = ButtonIcon.Get(GamePad.XboxButton.X, "Esc", "Cancel");
			denyButton.SetSideText ("again!", Horizontal.Left);
			denyButton.SetColor(StyleManager.Get().GetSpecialColor());
			denyButton.transform.parent = this.transform;
			denyButton.transform.localScale = Vector3.one * 0.025F;
			denyButton.transform.localPosition = new Vector3(xOffset - 0.22F ,-0.11F,-0.01F); 
			denyButton.mode = ButtonIcon.Mode.Hold;
			denyButton.SetTimeMode (TimeMode.Real);
			denyButton.holdTime = 0.6F;
			denyButton.SetColor(StyleManager.Get().GetSpecialColor());
			InterfaceManager.Get().RegisterButton(denyButton);
			ChangeColorPaletteAction.Get().AddButton (denyButton);
		}

		public override void Init () {
			base.Init (Mode.TwoOptions);
			this.name = "Beta message";
			// The title is moved left and left-anchored, and its fade-move show is regenerated
			// after the new position is set.
			this.title.transform.localPosition = new Vector3 (-0.57F, 0.0825F, -0.01F);
			this.title.GenerateFadeMovementShow (0.2F, 0.2F, Ease.InQuad, Ease.InQuad,Vector3.down * 0.02F, Vector3.down * 0.02F);
			this.title.text = "We are working on this!";
			title.textMesh.anchor = TextAnchor.MiddleLeft;
			this.textBody.text = "This build is an alpha version of Flat Heroes for MWU 2016,\nplease do not distribute it. This is a work in progress and\ndoes not represent the final product, expect bugs!";
			acceptButton.SetSideText ("ok", Horizontal.Left);
			// The show list is rebuilt with only the accept button's show action, so the deny
			// button created in InitButtons is not part of this show sequence.
			m_showButtons.Clear ();
			m_showButtons.Add (acceptButton.Show ());
		}


		protected override void OnAccept() {
            GameStats.sendStats = true;
        }

		protected override void OnDeny() {
            GameStats.sendStats = false;
		}
	}
}
