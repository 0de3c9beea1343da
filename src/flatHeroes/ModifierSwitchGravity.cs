/*
 * A pickup that flips gravity while it runs, shown by two arrows. Init builds the arrows collapsed
 * and hidden, and a parallel hide that shrinks them and then turns their renderers off. Trigger
 * negates gravity and grows the arrows. Unless pinned, it also schedules the hide. Each of
 * UnTrigger and Stop negates gravity again. One of them should follow each Trigger to bring
 * gravity back to where it was.
 */
using UnityEngine;
using lemon;

namespace flatHeroes{ 
	public class ModifierSwitchGravity: Modifier
	{
		ActionList m_pickupAction;
		PositionInterpolation m_firstRotation;
		PositionInterpolation m_secondRotation;

		float exitAnimationTime = 0.6f;

		Arrow m_arrowA;
		Arrow m_arrowB;

		public ModifierSwitchGravity() {
		}

		public override void Init () {
			base.Init ();
			this.probability = AppearProbability.Normal;
			m_minNumPlayers = 1;
			totalTime = 20.0f;
			m_pickupAction = new ActionList();
			m_firstRotation = null;

			Color color = StyleManager.Get ().GetSpecialColor ();
			color = new Color (color.r, color.g, color.b, StyleManager.Get ().GetBackgroundInfoAlpha ());

			m_arrowA = Arrow.GenerateObject();
			m_arrowA.height = 0.26f;
			m_arrowA.transform.parent = m_iconNode.transform;
			m_arrowA.transform.localPosition = new Vector3 (0.0f, 0.24f, 0.0f);
			m_arrowA.transform.localScale = Vector3.one * 2.0f;
			m_arrowA.GetComponent<Renderer> ().material.shader = ShaderUtils.diffuse;
			m_arrowA.GetComponent<Renderer> ().material.color = color;
			// Setting top equal to down gives the arrow zero length until Trigger grows it.
			m_arrowA.topPos = m_arrowA.downPos;
			m_arrowA.GetComponent<Renderer>().enabled = false;

			m_arrowB = Arrow.GenerateObject();
			m_arrowB.Init();
			m_arrowB.transform.parent = m_iconNode.transform;
			m_arrowB.height = 0.26f;
			m_arrowB.transform.localPosition = new Vector3 (0.0f, -0.3f, 0.0f);
			m_arrowB.transform.localScale = Vector3.one * 2.0f;
			m_arrowB.GetComponent<Renderer> ().material.shader = ShaderUtils.diffuse;
			m_arrowB.GetComponent<Renderer> ().material.color = color;
			m_arrowB.topPos = m_arrowB.downPos;
			m_arrowB.GetComponent<Renderer>().enabled = false;

			ActionParallelList hides = new ActionParallelList ();
			hides.Add (m_arrowA.MoveDown(0.05f, 0.7f, Ease.InCirc));
			hides.Add (m_arrowB.MoveDown(0.05f, 0.7f, Ease.InCirc));
			// Renderers turn off at 0.8 s, just after the 0.7 s shrink.
			hides.Add (new DelayedAction (new ActivateRenderer (m_arrowA.gameObject, false, false), 0.8f));
			hides.Add (new DelayedAction (new ActivateRenderer (m_arrowB.gameObject, false, false), 0.8f));
			m_finishActions = hides;

			m_iconNode.transform.localScale = new Vector3 (1.6f, 1.6f, 1.0f);
			// Shifts the node down without changing its depth.
			m_iconNode.transform.localPosition = new Vector3 (0.0f, -0.17f, m_iconNode.transform.localPosition.z);

			modesAllowed [(int)GameplayMode.EveryManForHimself] = true;
			modesAllowed [(int)GameplayMode.Coop] = true;

		}

		public override void Trigger(PlayerStats player, bool pin) {
			base.Trigger (player, pin);
			// Negation flips the direction and keeps the strength; calling it twice restores the
			// original.
			Physics.gravity = -Physics.gravity;

			m_arrowA.GetComponent<Renderer> ().enabled = true;
			m_arrowB.GetComponent<Renderer> ().enabled = true;
			// Resets both edges to -0.05 on every trigger so that each grow starts from the same
			// collapsed state.
			m_arrowA.downPos = -0.05f;
			m_arrowB.downPos = -0.05f;
			m_arrowA.topPos = m_arrowA.downPos;
			m_arrowB.topPos = m_arrowB.downPos;
			m_arrowA.MoveTop (0.05f, 0.7f, Ease.InCirc).Execute ();
			m_arrowB.MoveTop (0.05f, 0.7f, Ease.InCirc).Execute ();

			// With the defaults, 20 - 0.6 = 19.4 s.
			float delay = totalTime - this.exitAnimationTime;
			if (!pin) {
				m_finishActions.SetDelay (delay);
				m_finishActions.Execute (); 
			}



		}

		public override void UnTrigger() {
			base.UnTrigger ();
			Physics.gravity = -Physics.gravity;
		}

		public override void Stop() {
			base.Stop ();
			Physics.gravity = -Physics.gravity;
		}

		public override Action PickUpAction(PickUp pickup) {
			// Makes a two-step bob: down 0.25 in world space, then back up, 0.37 s each.
			Vector3 offsetRotation = new Vector3 (0.0f, -0.25f, 0.0f);
			Vector3 currentPickupPosition = pickup.transform.position; 
			Vector3 pickupRotation = currentPickupPosition + offsetRotation;
			float pickupAnimationTime = 0.37f;
			if (m_firstRotation == null) { 
				// On the first call the two steps are built and added to the list once.
				m_firstRotation = new PositionInterpolation (pickup.transform, pickupRotation, pickupAnimationTime, Ease.InOutQuad); 
				m_secondRotation = new PositionInterpolation (pickup.transform, pickupRotation, currentPickupPosition, pickupAnimationTime, Ease.InOutQuad);
				m_firstRotation.SetLocal (false);
				m_secondRotation.SetLocal (false);
				m_pickupAction.Add (m_firstRotation);
				m_pickupAction.Add (m_secondRotation);
			} else {
				// Later calls re-anchor both steps to the pickup's current position, so each bob
				// starts and ends where the pickup is at call time.
				m_firstRotation.Set (pickup.transform.position, pickupRotation, pickupAnimationTime, Ease.InQuad); 
				m_secondRotation.Set (pickupRotation, currentPickupPosition, pickupAnimationTime, Ease.InQuad); 
			}
			return m_pickupAction; 
		}

		public override void SetColor(Color color) {
			this.m_arrowA.GetComponent<Renderer> ().material.color = color;
			this.m_arrowB.GetComponent<Renderer> ().material.color = color;
		}
	}
}
