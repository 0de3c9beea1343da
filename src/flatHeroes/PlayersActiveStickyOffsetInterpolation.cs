/*
 * Interpolates players' stickyOffset over time. PlayersActiveStickyOffsetInterpolation builds one
 * PlayerStickyOffsetInterpolation per player slot at construction. On each start it adds only the
 * children of currently active players, looked up by player index. Each child writes the
 * interpolated value into its player's movement component on every step and writes the exact end
 * value on finish.
 */
using System.Collections.Generic;
using UnityEngine;
using lemon;

namespace flatHeroes
{
	public class PlayersActiveStickyOffsetInterpolation : ActionParallelList
	{
		/// <summary>
		/// Indexed by player index, not by list position.
		/// </summary>
		Action[] m_actions; // per player

		public PlayersActiveStickyOffsetInterpolation(Vector3 start, Vector3 end, float time, Ease style) : base(PlayerManager.main.numPlayers2)
		{
			int numPlayers = PlayerManager.main.numPlayers2;
			m_actions = new Action[numPlayers];
			for (int i = 0; i < numPlayers; ++i)
				m_actions[i] = new PlayerStickyOffsetInterpolation(PlayerManager.main.allPlayers[i].c_playerMovement, start, end, time, style);
		}

		public PlayersActiveStickyOffsetInterpolation(Vector3 end, float time, Ease style) : base(PlayerManager.main.numPlayers2)
		{
			int numPlayers = PlayerManager.main.numPlayers2;
			m_actions = new Action[numPlayers];
			for (int i = 0; i < numPlayers; ++i)
				m_actions[i] = new PlayerStickyOffsetInterpolation(PlayerManager.main.allPlayers[i].c_playerMovement, end, time, style);
		}

		protected override void OnStart()
		{
			Clear();

			int num = PlayerManager.main.numPlayers2;
			List<PlayerStats> allPlayers = PlayerManager.main.activePlayers;
			// The loop is capped at numPlayers2 entries, and each player index must be below
			// numPlayers2 to have an action.
			for (int i = 0; i < num && i < allPlayers.Count; ++i)
			{
				int idx = allPlayers[i].GetPlayerIndex();
				Add(m_actions[idx]);
			}

			base.OnStart();
		}
	}

	public class PlayerStickyOffsetInterpolation : Vector3Interpolation {
		public PlayerMovement target;
		/// <summary>
		/// When true, the start is taken from the target's offset at OnStart, so the zero start of
		/// the second constructor is replaced.
		/// </summary>
		public bool useCurrentValueAsStart;

		public PlayerStickyOffsetInterpolation(PlayerMovement target, Vector3 start, Vector3 end, float time, Ease style) : base(start, end, time, style) {
			useCurrentValueAsStart = false;
			this.target = target;
		}

		public PlayerStickyOffsetInterpolation(PlayerMovement target, Vector3 end, float time, Ease style) : base(Vector3.zero, end, time, style) {
			useCurrentValueAsStart = true;
			this.target = target;
		}

		protected override void OnStart() {
			if (useCurrentValueAsStart) {
				m_start = target.stickyOffset;
			}
		}

		protected override void OnFinish() {
			base.OnFinish();
			// Leaves the offset at exactly the end value.
			target.stickyOffset = end;
		}

		protected override ActionStatus Step() {
            ActionStatus status = base.Step();
			// Written on every step so the player follows the curve.
			target.stickyOffset = val;
			return status;
		}

        /// <summary>
        /// The inverse swaps start and end and uses the opposite easing with the same duration.
        /// </summary>
        public override Action GenerateInverse()
        {
            Ease inverseStyle = Easings.GetOpposite(m_ease);
            var inverse = new PlayerStickyOffsetInterpolation(target, m_end, m_start, GetTime(), inverseStyle);
            inverse.CopyAttributes(this);
            return inverse;
        }
	}
}
