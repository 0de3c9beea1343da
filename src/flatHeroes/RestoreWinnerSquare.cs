/*
 * Shows again each hidden winner square whose target is this player's transform, running each Show
 * action at once instead of queuing it. Squares without a target, or already visible, are left
 * alone.
 */
using System;
using UnityEngine;
using lemon;

namespace flatHeroes 
{
	class RestoreWinnerSquare : lemon.Action
	{
		PlayerStats m_player;

		public RestoreWinnerSquare (PlayerStats player)
		{
			m_player = player;
		}

		protected override ActionStatus Step ()
		{
			Game game = Game.Get ();
			foreach (WinerSquare winnerSquare in game.GetWinningSquares())
			{
				if (winnerSquare.m_target != null)
				{
					bool isPlayerTr = winnerSquare.m_target.transform == m_player.transform;
					if (isPlayerTr && winnerSquare.IsHidden())
					{
						winnerSquare.Show().Execute();
					}
				}
			}

			return ActionStatus.Stopped;
		}
	}
}
