/*
 * On each start, rebuilds its parallel list with one Hide action per currently active player's
 * score text, then starts them together.
 */
using System.Collections.Generic;

namespace flatHeroes
{
	public class HideScoresActivePlayers : lemon.ActionParallelList
	{
		public HideScoresActivePlayers()
		{
		}
		
		protected override void OnStart()
		{
			Clear();
			
			List<PlayerStats> activePlayers = PlayerManager.main.activePlayers;
            for (int i = 0; i < activePlayers.Count; i++)
            {
                Add(activePlayers[i].c_playerScoreText.Hide());
			}
			
			base.OnStart();
		}
	}
}
