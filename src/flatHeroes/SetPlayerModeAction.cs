/*
 * One-shot action that calls SetMode on its target with a stored mode, then reports Stopped.
 */
using UnityEngine;

namespace flatHeroes {
	public class SetPlayerModeAction : lemon.Action {
		
		
		
		
		//
		//
		// PRIVATE PROPERTIES
		
		private PlayerStats m_target;
		private PlayerStats.Mode m_mode;
		
		
		
		
		//
		//
		// INITIALIZE
		
		public SetPlayerModeAction(PlayerStats target, PlayerStats.Mode mode) {
			m_target = target;
			m_mode = mode;
		}
		
		
		
		//
		//
		// UPDATE METHODS
		
		protected override lemon.ActionStatus Step() {
			// Runs on the first step and finishes at once.
			m_target.SetMode(m_mode);
			return lemon.ActionStatus.Stopped;
		}
		
	}
}
