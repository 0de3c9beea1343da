/*
 * Composite actions that freeze and unfreeze players through per-player FreezePlayerAction and
 * UnFreezePlayerAction children. The timed variants run freeze, wait and unfreeze in sequence. The
 * except-one variants build a child for every player once. On each start they add only the
 * children whose target is an active player other than playerToAvoid, so the set follows the
 * active list at that moment.
 */
using System.Collections.Generic;
using UnityEngine;
using lemon;

namespace flatHeroes
{
	/// <summary>
	/// Children cover all players, active or not, and are fixed at construction.
	/// </summary>
	public class FreezePlayersAction : ActionParallelList
	{
		public FreezePlayersAction()
		{
			PlayerStats[] allPlayers = PlayerManager.main.allPlayers;
			for (int i = 0, len = allPlayers.Length; i < len; ++i)
				Add(new FreezePlayerAction(allPlayers[i]));
		}
	}

	public class UnFreezePlayersAction : ActionParallelList
	{
		public UnFreezePlayersAction()
		{
			PlayerStats[] allPlayers = PlayerManager.main.allPlayers;
			for (int i = 0, len = allPlayers.Length; i < len; ++i)
				Add(new UnFreezePlayerAction(allPlayers[i]));
		}
	}

	public class FreezePlayersByTime : ActionList
	{
		FreezePlayersAction m_freezePlayers;
		UnFreezePlayersAction m_unfreezePlayers;
		WaitAction m_wait;

		public FreezePlayersByTime(float time)
		{
			m_freezePlayers = new FreezePlayersAction();
			m_unfreezePlayers = new UnFreezePlayersAction();
			m_wait = new WaitAction(time);

			Add(m_freezePlayers);
			Add(m_wait);
			Add(m_unfreezePlayers);
		}

		/// <summary>
		/// Reads and writes the wait's duration, which is the gap between freezing and unfreezing.
		/// </summary>
		public float time
		{
			set { m_wait.waitTime = value; }
			get { return m_wait.waitTime; }
		}
	}

	public class FreezePlayersExceptOneAction : ActionParallelList
	{
		/// <summary>
		/// One child per player, reused on every run.
		/// </summary>
		FreezePlayerAction[] m_freezePlayers;
		public PlayerStats playerToAvoid;

		public FreezePlayersExceptOneAction(PlayerStats playerToAvoid)
		{
			this.playerToAvoid = playerToAvoid;

			PlayerStats[] allPlayers = PlayerManager.main.allPlayers;
			m_freezePlayers = new FreezePlayerAction[allPlayers.Length];
			for (int i = 0, len = allPlayers.Length; i < len; ++i)
				m_freezePlayers[i] = new FreezePlayerAction(allPlayers[i]);
		}

		protected override void OnStart()
		{
			// Cleared so each run rebuilds its child list from the current active players.
			Clear();

			List<PlayerStats> activePlayers = PlayerManager.main.activePlayers;
			// Matches each active player to its prebuilt action by target. With playerToAvoid
			// null, every active player is frozen.
			for (int i = 0; i < activePlayers.Count; ++i)
				if (activePlayers[i] != playerToAvoid)
					for (int j = 0; j < m_freezePlayers.Length; ++j)
						if (m_freezePlayers[j].target == activePlayers[i])
							Add(m_freezePlayers[j]);

			base.OnStart();
		}
	}

	public class UnFreezePlayersExceptOneAction : ActionParallelList
	{
		UnFreezePlayerAction[] m_unfreezePlayers;
		public PlayerStats playerToAvoid;

		public UnFreezePlayersExceptOneAction(PlayerStats playerToAvoid)
		{
			this.playerToAvoid = playerToAvoid;

			PlayerStats[] allPlayers = PlayerManager.main.allPlayers;
			m_unfreezePlayers = new UnFreezePlayerAction[allPlayers.Length];
			for (int i = 0, len = allPlayers.Length; i < len; ++i)
				m_unfreezePlayers[i] = new UnFreezePlayerAction(allPlayers[i]);
		}

		protected override void OnStart()
		{
			// Uses the same selection as the freeze side, so both halves act on the same players
			// if the active list does not change in between.
			Clear();

			List<PlayerStats> activePlayers = PlayerManager.main.activePlayers;
			for (int i = 0; i < activePlayers.Count; ++i)
				if (activePlayers[i] != playerToAvoid)
					for (int j = 0; j < m_unfreezePlayers.Length; ++j)
						if (m_unfreezePlayers[j].target == activePlayers[i])
							Add(m_unfreezePlayers[j]);

			base.OnStart();
		}
	}

	public class FreezePlayersByTimeExceptOne : ActionList
	{
		FreezePlayersExceptOneAction m_freezePlayers;
		UnFreezePlayersExceptOneAction m_unfreezePlayers;
		WaitAction m_wait;

		public FreezePlayersByTimeExceptOne(PlayerStats playerToAvoid, float time)
		{
			m_freezePlayers = new FreezePlayersExceptOneAction(playerToAvoid);
			m_unfreezePlayers = new UnFreezePlayersExceptOneAction(playerToAvoid);
			m_wait = new WaitAction(time);

			Add(m_freezePlayers);
			Add(m_wait);
			Add(m_unfreezePlayers);
		}

		public float time
		{
			set { m_wait.waitTime = value; }
			get { return m_wait.waitTime; }
		}

		/// <summary>
		/// The setter keeps both halves on the same excluded player; the getter reads it from the
		/// unfreeze side.
		/// </summary>
		public PlayerStats playerToAvoid
		{
			set
			{
				m_freezePlayers.playerToAvoid = value;
				m_unfreezePlayers.playerToAvoid = value;
			}
			get
			{
				return m_unfreezePlayers.playerToAvoid;
			}
		}
	}

}
