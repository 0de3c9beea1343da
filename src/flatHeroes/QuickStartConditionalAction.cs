/*
 * ConditionalAction checking Game's quickStart flag on each call; it keeps the base
 * GenerateInverse.
 */
using UnityEngine;
using lemon;

namespace flatHeroes{
public class QuickStartConditionalAction : ConditionalAction {

	public QuickStartConditionalAction(Action actionA, Action actionB) : base(actionA,actionB) {
		
	}	
	
	protected override bool ConditionCheck() {			
		return Game.Get().quickStart;
	}
	
}
}
