/*
 * ConditionalAction whose check reads GameMode.current.isCompetitive each time it is called, not
 * once at construction.
 */
using UnityEngine;
using lemon;

namespace flatHeroes{
public class IsCompetitiveModeConditinalAction : ConditionalAction {

	public IsCompetitiveModeConditinalAction(Action actionA, Action actionB) : base(actionA,actionB) {
		
	}	
	
	protected override bool ConditionCheck() {			
		return GameMode.current.isCompetitive;
	}
}
}
