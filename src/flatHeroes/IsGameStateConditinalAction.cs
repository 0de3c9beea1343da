/*
 * ConditionalAction whose check compares Game's current state with the stored state on each call;
 * actionB may be left out and defaults to null.
 */
using UnityEngine;
using lemon;

namespace flatHeroes{
public class IsGameStateConditinalAction : ConditionalAction {

	private Game.State gameState;

	public IsGameStateConditinalAction(Game.State gameState, Action actionA, Action actionB = null) : base(actionA,actionB) {
		this.gameState = gameState;
	}	
	
	protected override bool ConditionCheck() {			
		return Game.Get().GetState() == gameState;
	}
	
}
}
