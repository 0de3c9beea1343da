/*
 * ConditionalAction checking GameMode.current.lateMoveInPlayers on each call; GenerateInverse
 * returns the shared Action.dummy, whatever the two actions are.
 */
using UnityEngine;
using lemon;

namespace flatHeroes{
public class IsLatePlatyersSpawnModeConditinalAction : ConditionalAction {
	
	public IsLatePlatyersSpawnModeConditinalAction(Action actionA, Action actionB) : base(actionA,actionB) {
		
	}	
	
	protected override bool ConditionCheck() {			
		return GameMode.current.lateMoveInPlayers;
	}

	public override Action GenerateInverse(){
		return Action.dummy;
	}
}
}
