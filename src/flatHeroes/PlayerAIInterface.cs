/*
 * Turns per-frame action requests from AI code into virtual button states, refusing requests that
 * would repeat a press or clash with the player's contact state. RestoreValues moves this frame's
 * jump and attack into previous-frame flags and clears every output. The request methods' edge
 * checks therefore compare against what was set before the last RestoreValues call.
 */
using UnityEngine;

namespace flatHeroes
{
	public class PlayerAIInterface : MonoBehaviour
	{
		public enum Priority
		{
			Low,
			Normal,
			High
		}

		bool m_jumpButton, m_attackButton, m_chargeButton;
		Vector2 m_movement;
		Priority m_movementPriority;
		Vector2 m_aiming;
		bool m_jumpButtonPreviousFrame, m_attackButtonPreviousFrame;
		PlayerStats m_player;

		public bool jumpButton { get { return m_jumpButton; } }
		public bool attackButton { get { return m_attackButton; } }
		public bool chargeButton { get { return m_chargeButton; } }
		public Vector2 movement { get { return m_movement; } }
		public Vector2 aiming { get { return m_aiming; } }
		public PlayerStats player { get { return m_player; } }

		void Start()
		{
			m_player = gameObject.GetComponent<PlayerStats>();
		}

		void Update () {
		
		}

		public void RestoreValues()
		{
			m_jumpButtonPreviousFrame = m_jumpButton;
			m_attackButtonPreviousFrame = m_attackButton;
			m_chargeButton = false;
			m_aiming = Vector2.zero;
			m_jumpButton = false;
			m_movement = Vector2.zero;
			m_movementPriority = Priority.Low;
			m_attackButton = false;
		}

		public bool MoveThisFrame(Vector2 direction)
		{
			return MoveThisFrame(direction, Priority.Normal);
		}

		public bool MoveThisFrame(Vector2 direction, Priority priority)
		{
			// A fresh mid-air jump press, as DashThisFrame makes, locks movement so the dash
			// direction is kept.
			if (m_jumpButton && !m_player.c_playerMovement.IsColliding() && !m_jumpButtonPreviousFrame)
				return false;

			// Equal priority overwrites: after RestoreValues the priority is Low, so a Normal
			// request wins, a later Low one is refused and a later High one replaces it.
			if (priority >= m_movementPriority)
			{
				m_movement = direction;
				m_movementPriority = priority;
				return true;
			}

			return false;
		}

		public bool JumpThisFrame()
		{
			Vector3 gravityDir = Physics.gravity.normalized;

			if (!m_jumpButtonPreviousFrame && m_player.c_playerMovement.IsColliding()
				&& Vector3.Dot(m_player.c_playerMovement.collidingNormal, gravityDir) < 0.5f)
			{
				m_jumpButton = true;
				return true;
			}

			return false;
		}

		public bool HoldJumpThisFrame()
		{
			if (m_jumpButtonPreviousFrame && !m_player.c_playerMovement.IsColliding())
			{
				m_jumpButton = true;
				return true;
			}

			return false;
		}

		public bool DashThisFrame(Vector2 direction)
		{
			// On a fresh press this returns true even on the ground, where it sets nothing; a jump
			// held from the last frame is released instead.
			if (!m_jumpButtonPreviousFrame)
			{
				if (!m_player.c_playerMovement.IsColliding())
				{
					m_jumpButton = true;
					m_movement = direction;
				}

				return true;
			}
			else
			{
				m_jumpButton = false;
				return false;
			}
		}

		public bool AttackThisFrame()
		{
			if (!m_attackButtonPreviousFrame)
			{
				m_attackButton = true;
				return true;
			}

			return false;
		}

		public bool ChargeThisFrame()
		{
			m_chargeButton = true;
			return true;
		}

		public bool ShootThisFrame(Vector2 direction)
		{
			if (!m_player.c_rangeAttack.isActive || !m_player.c_rangeAttack.canShootNow)
				return false;

			m_aiming = direction;

			return true;
		}
	}
}
