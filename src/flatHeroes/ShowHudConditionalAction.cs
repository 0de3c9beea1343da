/*
 * ConditionalAction checking Game's showHud flag on each call; the one-argument constructor passes
 * dummy as the second action.
 */
using UnityEngine;
using lemon;

namespace flatHeroes{
public class ShowHudConditionalAction : ConditionalAction {

	public ShowHudConditionalAction(Action actionA) : base(actionA,dummy) {
		
	}
	
	public ShowHudConditionalAction(Action actionA, Action actionB) : base(actionA,actionB) {
		
	}		
	
	protected override bool ConditionCheck() {			
		return Game.Get().showHud;
	}
	
}
}
