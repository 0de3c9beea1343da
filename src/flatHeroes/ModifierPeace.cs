/*
 * A modifier that needs at least two players and blocks both attack inputs for every active player
 * while it runs. A peace icon is shown while it lasts. Trigger locks the inputs and shows the
 * icon. Unless pinned, it also schedules the icon's hide. UnTrigger unlocks the same two inputs.
 */
using UnityEngine;
using System.Collections.Generic;
using lemon;
using lemon.flat;

namespace flatHeroes{ 
	public class ModifierPeace: Modifier
	{
		MovementSinAction m_sinMovement;
		PeaceIcon m_peaceIcon;

		public ModifierPeace() {
		}

		public override void Init () {
			base.Init ();
			this.probability = AppearProbability.Normal;

			m_minNumPlayers = 2;
			totalTime = 8.0f;
			m_sinMovement = null;

			Color color = StyleManager.Get ().GetSpecialColor ();
			color = new Color (color.r, color.g, color.b, StyleManager.Get ().GetBackgroundInfoAlpha ());

			m_peaceIcon = PeaceIcon.GenerateGameObject ();
			m_peaceIcon.transform.parent = m_iconNode.transform;
			// Sits 0.2 in front of the icon node.
			m_peaceIcon.transform.localPosition = Vector3.forward * 0.2f;
			m_peaceIcon.transform.localScale = Vector3.one * 4.46f;
			m_peaceIcon.color = color;
			m_finishActions = m_peaceIcon.Hide();

			modesAllowed [(int)GameplayMode.EveryManForHimself] = true;
			modesAllowed [(int)GameplayMode.Coop] = true;
		}

		public override void Trigger(PlayerStats player, bool pin) {
			base.Trigger (player, pin);
			List<PlayerStats> activePlayers = PlayerManager.main.activePlayers;
			for (int i = 0; i < activePlayers.Count; ++i) {
				// Locks and unlocks are paired per component, so UnTrigger must release exactly
				// these two.
				activePlayers [i].c_playerInput.LockInput (activePlayers [i].c_attackCircle);
				activePlayers [i].c_playerInput.LockInput (activePlayers [i].c_rangeAttack);
			}

			m_peaceIcon.Show ().Execute ();
			if (!pin) {
				// Starts the hide 1 s before the end, at 7 s with the 8 s duration.
				m_finishActions.SetDelay (totalTime - 1.0f);
				m_finishActions.Execute (); 
			}
		}

		public override void UnTrigger() {
			base.UnTrigger ();
			List<PlayerStats> activePlayers = PlayerManager.main.activePlayers;
			for (int i = 0; i < activePlayers.Count; ++i) {
				activePlayers [i].c_playerInput.UnlockInput (activePlayers [i].c_attackCircle);
				activePlayers [i].c_playerInput.UnlockInput (activePlayers [i].c_rangeAttack);
			}
		}

		public override Action PickUpAction(PickUp pickup) {
			// Created once and bound to the first pickup's transform.
			if (m_sinMovement == null) { 
				m_sinMovement = new MovementSinAction (pickup.transform, Axis.Y, 1.6f, 15.0f, 0.05f);
			}
			return m_sinMovement; 
		}

		public override void SetColor(Color color) {
			m_peaceIcon.color = color;
		}
	}
}
