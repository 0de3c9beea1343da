/*
 * Uses the same per-player scheme as the vector sticky offset interpolation, but each child is a
 * PlayerStickyOffsetYInterpolation built from float start and end values. On each start, only the
 * actions of active players are added, looked up by player index.
 */
using System.Collections.Generic;
using UnityEngine;
using lemon;

namespace flatHeroes
{
	public class PlayersActiveStickyOffsetYInterpolation : ActionParallelList
	{
		/// <summary>
		/// One action per player index, built once and reused on every run.
		/// </summary>
		Action[] m_actions; // per player

		public PlayersActiveStickyOffsetYInterpolation(float start, float end, float time, Ease style) : base(PlayerManager.main.numPlayers2)
		{
			int numPlayers = PlayerManager.main.numPlayers2;
			m_actions = new Action[numPlayers];
			for (int i = 0; i < numPlayers; ++i)
				m_actions[i] = new PlayerStickyOffsetYInterpolation(PlayerManager.main.allPlayers[i].c_playerMovement, start, end, time, style);
		}

		public PlayersActiveStickyOffsetYInterpolation(float end, float time, Ease style) : base(PlayerManager.main.numPlayers2)
		{
			int numPlayers = PlayerManager.main.numPlayers2;
			m_actions = new Action[numPlayers];
			for (int i = 0; i < numPlayers; ++i)
				m_actions[i] = new PlayerStickyOffsetYInterpolation(PlayerManager.main.allPlayers[i].c_playerMovement, end, time, style);
		}

		protected override void OnStart()
		{
			Clear();

			List<PlayerStats> allPlayers = PlayerManager.main.activePlayers;

			// Every active player's index must be below numPlayers2, the length of m_actions.
			for (int i = 0; i < allPlayers.Count; ++i)
			{
				int idx = allPlayers[i].GetPlayerIndex();
				Add(m_actions[idx]);
			}

			base.OnStart();
		}
	}
}
