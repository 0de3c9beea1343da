/*
 * Parallel action that clears its children each time it starts and refills them with the
 * BlockAttacks action of each player active at that moment.
 */
using UnityEngine;
using lemon;
using System.Collections.Generic;

namespace flatHeroes{
	internal class BlockActivePlayersAtackAction : ActionParallelList {

		public BlockActivePlayersAtackAction() : base(){

		}

		protected override void OnStart(){
			Clear();
			PlayerManager manager = PlayerManager.main;
			List<PlayerStats> activePlayers = manager.activePlayers;
			for(int i = 0 ; i < activePlayers.Count ; ++i) {
				Add(activePlayers[i].BlockAttacks());
			}
			
			base.OnStart ();
		}
	}
}
