/*
 * ConditionalAction whose check compares Game's current mode, read on each call, with the mode
 * stored at construction.
 */
using UnityEngine;
using lemon;

namespace flatHeroes{
public class IsGameModeConditinalAction : ConditionalAction {

	private Game.Mode gameMode;

	public IsGameModeConditinalAction(Game.Mode gameMode, Action actionA, Action actionB) : base(actionA,actionB) {
		this.gameMode = gameMode;
	}	
	
	protected override bool ConditionCheck() {			
		return Game.Get().GetMode() == gameMode;
	}

}
}
