/*
 * A pickup that switches gravity off for a while and lets players steer vertically. It shows four
 * arrows around the icon while it runs. Init builds the arrows and a parallel exit animation.
 * Trigger saves the current gravity, sets it to zero, grows the arrows and, unless pinned,
 * schedules the exit. UnTrigger and Stop both put back the saved gravity and remove vertical
 * control from every active player.
 */
using UnityEngine;
using System.Collections.Generic;
using lemon;

namespace flatHeroes{ 
	public class ModifierNoGravity: Modifier
	{
		Vector3 m_previousGravity;
		MovementSinAction m_sinMovement;

		Arrow[] m_dirArrows;
		public float animationStartTime = 0.3f;
		public float exitAnimationTime = 0.4f;
		Action[] m_exitActions;

		public ModifierNoGravity() {
		}

		public override void Init () {
			base.Init ();
			this.probability = AppearProbability.Normal;

			m_minNumPlayers = 1;
			// Also saved here, so Stop before any Trigger restores the gravity that held at Init.
			m_previousGravity = Physics.gravity;
			totalTime = 20.0f;
			m_sinMovement = null;

			Color color = StyleManager.Get ().GetSpecialColor ();
			// Keeps the style's special hue but uses the background info alpha.
			color = new Color (color.r, color.g, color.b, StyleManager.Get ().GetBackgroundInfoAlpha ());

			m_dirArrows = new Arrow[4];
			m_exitActions = new Action[4];
			float rotAngle = 0.0f;
			ActionParallelList actions = new ActionParallelList();
			m_finishActions = actions;
			for (int i = 0; i < 4; ++i) {
				m_dirArrows [i] = Arrow.GenerateObject ();
				m_dirArrows [i].height = 0.3f;
				m_dirArrows[i].topPos = 0.0f;
				m_dirArrows[i].downPos = 0.0f;
				m_dirArrows [i].GetComponent<Renderer> ().material.shader = ShaderUtils.diffuse;
				m_dirArrows [i].GetComponent<Renderer> ().material.color = color;
				m_dirArrows[i].GetComponent<Renderer>().enabled = false;
				// The angle steps by 90 each pass, giving 0, 90, 180 and 270 degrees, matching the
				// up, left, down and right positions set below.
				m_dirArrows [i].transform.Rotate (Vector3.forward * rotAngle);
				m_dirArrows [i].transform.parent = m_iconNode.transform;
				rotAngle += 90.0f;

				// Each arrow gets an edge animation plus a renderer switch-off 0.1 s after it
				// ends, all running in parallel.
				actions.Add (m_exitActions[i] = new InterpolateArrowEdgeAction (m_dirArrows[i], Vertical.Down, -0.05f, 0.08f, exitAnimationTime, Ease.OutCirc));
				actions.Add (new DelayedAction (new ActivateRenderer (m_dirArrows [i].gameObject, false, false), exitAnimationTime + 0.1f));
			}

			float outerCircle = 1.3f;
			m_dirArrows [0].transform.position = new Vector3 (0.0f, outerCircle, 0.2f);
			m_dirArrows [1].transform.position = new Vector3 (-outerCircle, 0.0f, 0.2f);
			m_dirArrows [2].transform.position = new Vector3 (0.0f, -outerCircle, 0.2f);
			m_dirArrows [3].transform.position = new Vector3 (outerCircle, 0.0f, 0.2f);
			modesAllowed [(int)GameplayMode.EveryManForHimself] = true;
			modesAllowed [(int)GameplayMode.Coop] = true;
		}

		public override void Trigger(PlayerStats player, bool pin) {
			base.Trigger (player, pin);
			m_previousGravity = Physics.gravity;
			Physics.gravity = new Vector3 (0.0f, 0.0f, 0.0f);

			List<PlayerStats> activePlayers = PlayerManager.main.activePlayers;
			for (int i = 0; i < activePlayers.Count; ++i) {
				activePlayers [i].AllowVerticalControl (true);
			}

			for (int i = 0; i < 4; ++i) {
				m_dirArrows [i].GetComponent<Renderer> ().enabled = true;
				m_dirArrows [i].MoveTop (0.08f, animationStartTime, Ease.Linear).Execute ();
				m_dirArrows [i].MoveDown (-0.05f, animationStartTime, Ease.Linear).Execute ();
			}
			if (!pin) {
				// Starts the exit so it finishes when the effect ends: with the defaults, 20 - 0.4
				// = 19.6 s.
				m_finishActions.SetDelay (totalTime - this.exitAnimationTime);
				m_finishActions.Execute (); 
			}

		}

		public override void UnTrigger() {
			base.UnTrigger ();
			Physics.gravity = m_previousGravity;
			List<PlayerStats> activePlayers = PlayerManager.main.activePlayers;
			for (int i = 0; i < activePlayers.Count; ++i) {
				activePlayers [i].AllowVerticalControl (false);
			}

		}

		public override void Stop() {
			base.Stop ();
			Physics.gravity = m_previousGravity;
			List<PlayerStats> activePlayers = PlayerManager.main.activePlayers;
			for (int i = 0; i < activePlayers.Count; ++i) {
				activePlayers [i].AllowVerticalControl (false);
			}

		}

		public override Action PickUpAction(PickUp pickup) {
			// Built once, on the first pickup's transform, and reused on later calls.
			if (m_sinMovement == null) { 
				m_sinMovement = new MovementSinAction (pickup.transform, Axis.Y, 1.6f, 15.0f, 0.05f);
			}
			return m_sinMovement; 
		}

		public override void SetColor(Color color) {
			for (int i = 0; i < 4; ++i) {
				m_dirArrows[i].GetComponent<Renderer>().material.color = color; 
			}
		}
	}
}
