/*
 * Two impulse actions on players. MakePlayersBounce, on start, gives each living player that is
 * colliding an upward kick against gravity, weaker the farther the player is from a point.
 * PushAwayPlayers pushes active players within a range away from one origin player, skipping that
 * player's teammates.
 */
using System.Collections.Generic;
using UnityEngine;
using lemon;

namespace flatHeroes
{
	public class MakePlayersBounce : Action
	{
		Vector3 m_origin;
		Transform m_originTransform;
		float m_strength;

		public MakePlayersBounce(Vector3 origin, float strength)
		{
			m_originTransform = null;
			m_origin = origin;
			m_strength = strength;
		}

		/// <summary>
		/// The origin is read from this transform when the action starts, not at construction.
		/// </summary>
		public MakePlayersBounce(Transform originTransform, float strength)
		{
			m_originTransform = originTransform;
			m_strength = strength;
		}

		protected override void OnStart()
		{
			PlayerStats[] allPlayers = PlayerManager.main.allPlayers;
			Vector3 gravityUp = -Physics.gravity.normalized;

			Vector3 origin = m_origin;
			if (m_originTransform != null)
				origin = m_originTransform.position;

			for (int i = 0, len = allPlayers.Length; i < len; ++i)
			{
				PlayerStats ps = allPlayers[i];
				if (ps.IsAlive() && ps.c_playerMovement.IsColliding())
				{
					// The 0.01 keeps the divisor above zero. For example, strength 10 at distance
					// 2 adds about 4.98 to the velocity along gravityUp.
					float forceDivAmount = (origin - ps.transform.position).magnitude + 0.01f;
					ps.GetComponent<Rigidbody>().velocity += gravityUp * m_strength / forceDivAmount;
				}
			}

			base.OnStart();
		}
	}

	public class PushAwayPlayers : Action
	{
		PlayerManager m_playerManager;
		PlayerStats m_playerOrigin;
		float m_force;
		float m_range;

		public PushAwayPlayers(PlayerManager playerManager, PlayerStats playerOrigin, float force, float range)
		{
			m_playerManager = playerManager;
			m_playerOrigin = playerOrigin;
			m_force = force;
			m_range = range;
		}

		/// <summary>
		/// Changes the origin player for the next run.
		/// </summary>
		public void Set(PlayerStats playerOrigin)
		{
			m_playerOrigin = playerOrigin;
		}

		/// <summary>
		/// The push is applied in Step rather than OnStart, so every call of Step pushes again.
		/// </summary>
		protected override ActionStatus Step()
		{
			List<PlayerStats> activePlayers = m_playerManager.activePlayers;
			float rangeSquared = m_range * m_range;

			// -1 means there are no teams, so only the origin player itself is skipped.
			int team = m_playerOrigin.GetTeamIfThereAreTeams();

			for (int i = 0, len = activePlayers.Count; i < len; ++i)
			{
				PlayerStats player = activePlayers[i];
				if (player == m_playerOrigin || (team != -1 && player.GetTeam() == team))
					continue;

				Vector3 diff = player.transform.position - m_playerOrigin.transform.position;
				if (diff.sqrMagnitude < rangeSquared)
				{
					player.c_playerMovement.StopDashing();
					Rigidbody body = player.GetComponent<Rigidbody>();
					// Strength is force * (0.7 + 0.3 / distance): the full force at distance 1,
					// and 0.8 of the force at distance 3.
					Vector3 forceVec = diff.normalized * (0.7f + 0.3f * (1 / diff.magnitude)) * m_force;
					body.AddForce(forceVec, ForceMode.VelocityChange);
				}
			}

		    return base.Step();
		}
	}
}
