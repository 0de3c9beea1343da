/*
 * A common modifier that halves game time while it runs. It uses a next-frame style icon. Init
 * builds the icon and leaves it inactive. It also prepares a show sequence and a hide sequence.
 * Trigger registers the 0.5 multiplier keyed by the icon and runs the show. Unless pinned, it
 * delays the hide so it ends with the effect. UnTrigger and Stop end the multiplier under the same
 * key.
 */
using UnityEngine;
using lemon;
using lemon.flat;

namespace flatHeroes{ 
	public class ModifierSlowMo: Modifier
	{
		NextFrameIcon m_icon;
		Triangle m_triangle;
		Rectangle m_coreRectangle;

		ActionList m_show;

		RotationInterpolation m_pickupAction;

		public ModifierSlowMo() {
		}

		public override void Init () {
			base.Init ();
			m_minNumPlayers = 1;
			this.probability = AppearProbability.Common;
			modesAllowed [(int)GameplayMode.EveryManForHimself] = true;
			modesAllowed [(int)GameplayMode.Coop] = true;

			m_icon = NextFrameIcon.GenerateGameObject ();
			m_icon.circleOffset = new Vector3 (0.32f, 0.0f, 0.0f);
			m_icon.initiaCircleRadious = 0.06f;
			m_icon.cornerRadious = 0.02f;
			m_icon.startAnimationTime = 0.4f;
			m_icon.exitAnimationTime = 0.6f;
			m_icon.Init ();
			TransformExtensionMethods.SetParentAndReset (m_icon.transform, m_iconNode.transform);
			m_iconNode.transform.localScale = new Vector3 (1.5f, 1.5f, 1.5f);
			m_icon.transform.localPosition = new Vector3 (-0.32f, 0.0f, 0.0f);
			// Showing the icon and then deactivating it leaves it hidden until the show sequence
			// turns the object back on.
			m_icon.ShowInmediate ().Execute ();
			m_icon.gameObject.SetActive (false);

			m_show = new ActionList ();
			m_show.Add (new ActivateGameObject (m_icon.gameObject, true));
			m_show.Add (m_icon.Show ());
			m_show.Add (m_icon.ActivateSymbol ());

			ActionList hides = new ActionList ();
			hides.Add (m_icon.DeactivateSymbol ());
			hides.Add (m_icon.Hide ());
			hides.Add (new ActivateGameObject (m_icon.gameObject, false));
			m_finishActionsGood.SetAction (hides);
		}

		public override void Trigger(PlayerStats player, bool pin) {
			base.Trigger (player, pin);
			// The icon is the key, so FinishMultiplier must get the same object to remove this
			// multiplier.
			TimeManager.Get ().MultiplyTime (m_icon, 0.5f);
			m_show.Execute ();
			if (!pin) {
				// Subtracts both the exit animation and the hide time from the duration so the
				// hide finishes as the effect ends.
				m_finishActionsGood.delayTime = this.totalTime - m_icon.exitAnimationTime - m_icon.hideTime;
				m_finishActionsGood.Execute (); 
			}
		}

		public override void UnTrigger() {
			base.UnTrigger ();
			TimeManager.Get ().FinishMultiplier (m_icon);
		}

		public override void Stop() {
			base.Stop ();
			TimeManager.Get ().FinishMultiplier (m_icon );
		}
			
		public override Action PickUpAction(PickUp pickup) {
			if (m_pickupAction == null) { 
				m_pickupAction = new RotationInterpolation (pickup.transform, Vector3.forward * 90.0f, Vector3.forward * 270.0f, 0.6f, Ease.OutQuad);
			}
			return m_pickupAction; 
		}

		public override void SetColor(Color color) {
			m_icon.color = color; 
		}
	}
}
