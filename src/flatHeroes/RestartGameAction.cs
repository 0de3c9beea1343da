/*
 * One-shot action that calls Game.RestartGame in one Step and stops.
 */
using UnityEngine;
using lemon;

namespace flatHeroes{
	internal class RestartGameAction : Action {

		public RestartGameAction() : base(){
		}	
		
		protected override ActionStatus Step(){	

			Game.Get().RestartGame();

			return ActionStatus.Stopped;
		}
		
	}
}
