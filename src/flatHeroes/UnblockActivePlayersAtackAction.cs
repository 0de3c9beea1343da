/*
 * Parallel action that is rebuilt on each start from the UnBlockAttacks action of every player
 * active at that moment.
 */
using UnityEngine;
using lemon;
using System.Collections.Generic;

namespace flatHeroes{
	internal class UnblockActivePlayersAtackAction : ActionParallelList {

		public UnblockActivePlayersAtackAction() : base(){

		}

		protected override void OnStart(){
			Clear();
			
			List<PlayerStats> activePlayers = PlayerManager.main.activePlayers;
			for(int i = 0 ; i < activePlayers.Count ; ++i) {
				Add(activePlayers[i].UnBlockAttacks());
			}

			base.OnStart ();
		}
	}
}
