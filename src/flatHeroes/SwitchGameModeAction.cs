/*
 * SwitchAction keyed on the integer value of Game's current mode, so the list's order must match
 * Game.Mode's numeric values.
 */
using UnityEngine;
using lemon;
using System.Collections.Generic;

namespace flatHeroes{
public class SwitchGameModeAction : SwitchAction {

	
	public SwitchGameModeAction(List<Action> actions) : base(actions){
	
	}
	
	
	protected override int SwitchCheck(){
		return (int)Game.Get().GetMode();
	}
	
	
}
}
