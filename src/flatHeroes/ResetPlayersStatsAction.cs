/*
 * One-shot action that calls ResetStats on every active player within a single Step and then
 * stops.
 */
using UnityEngine;
using lemon;

using System.Collections.Generic;

namespace flatHeroes{
	internal class ResetPlayersStatsAction : Action {

		public ResetPlayersStatsAction() : base(){
		}	
		
		protected override ActionStatus Step(){	

			List<PlayerStats> activePlayers = PlayerManager.main.activePlayers;
			for(int i = 0 ; i < activePlayers.Count ; ++i) {
				activePlayers[i].ResetStats();
			}

			return ActionStatus.Stopped;
		}
		
	}
}
