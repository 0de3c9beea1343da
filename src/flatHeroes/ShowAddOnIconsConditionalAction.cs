/*
 * ConditionalAction checking Game's showAddOnIcons flag on each call; the one-argument constructor
 * passes dummy as the second action.
 */
using UnityEngine;
using lemon;

namespace flatHeroes{
public class ShowAddOnIconsConditionalAction : ConditionalAction {

	public ShowAddOnIconsConditionalAction(Action actionA) : base(actionA,dummy) {
		
	}	
	
	public ShowAddOnIconsConditionalAction(Action actionA, Action actionB) : base(actionA,actionB) {
		
	}	
	
	protected override bool ConditionCheck() {			
		return Game.Get().showAddOnIcons;
	}
	
}
}
