/*
 * Vibrates the gamepad of every active player at once. The rotor, the start and end values, the
 * time and the easing are stored, and each start rebuilds the parallel list from the players
 * active at that moment.
 */
using System.Collections.Generic;
using lemon;

namespace flatHeroes
{
	public class VibrateAllActivePlayersController : ActionParallelList
	{
		private VibrateRotor m_rotor;
		private float m_start;
		private float m_end;
		private float m_time;
		private lemon.Ease m_style;

		public VibrateAllActivePlayersController(VibrateRotor rotor, float start, float end, float time, lemon.Ease style) 
		{
			m_rotor = rotor;
			m_start = start;
			m_end = end;
			m_time = time;
			m_style = style;
		}

		protected override void OnStart()
		{
			Clear();

			List<PlayerStats> activePlayers = PlayerManager.main.activePlayers;
            for (int i = 0; i < activePlayers.Count; i++)
            {
                // The controller index is shifted down by one, so index 1 becomes 0.
                Add(new GamePadVibrateAction(activePlayers[i].GetControllerIndex() - 1, m_rotor, m_start, m_end, m_time, m_style));
			}

			base.OnStart();
		}
	}
}
