/*
 * ConditionalAction checking Game's quickStart flag on each call; GenerateInverse returns the
 * shared Action.dummy.
 */
using UnityEngine;
using lemon;

namespace flatHeroes{
public class IsQuickGameStartConditinalAction : ConditionalAction {
		
		public IsQuickGameStartConditinalAction(Action actionA, Action actionB) : base(actionA,actionB) {
			
		}	
		
		protected override bool ConditionCheck() {			
			return Game.Get().quickStart;
		}

		public override Action GenerateInverse(){
			return Action.dummy;
		}
}
}
