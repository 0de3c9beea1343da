/*
 * ConditionalAction whose check always returns false, whatever the game state is.
 */
using UnityEngine;
using lemon;

namespace flatHeroes{
public class IsPartyModeConditinalAction : ConditionalAction {

	public IsPartyModeConditinalAction(Action actionA, Action actionB) : base(actionA,actionB) {
		
	}	
	
	protected override bool ConditionCheck() {			
		return false;
	}
}
}
