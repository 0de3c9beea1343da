/*
 * ConditionalAction checking GameMode.current.automaticRespawn each time the check is called.
 */
using UnityEngine;
using lemon;

namespace flatHeroes{
public class IsSpawnableModeConditinalAction : ConditionalAction {

	public IsSpawnableModeConditinalAction(Action actionA, Action actionB) : base(actionA,actionB) {
		
	}	
	
	protected override bool ConditionCheck() {			
		return GameMode.current.automaticRespawn;
	}
	
}
}
