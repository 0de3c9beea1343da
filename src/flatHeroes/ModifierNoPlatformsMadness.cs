/*
 * A modifier that needs one player and adds no behaviour of its own; triggering and untriggering
 * go to the Modifier base, and color changes are ignored.
 */
using UnityEngine;

namespace flatHeroes{ 
	public class ModifierNoPlatformsMadness: Modifier
	{
		public ModifierNoPlatformsMadness(){
		}

		public override void Init () {
			m_minNumPlayers = 1;
		}

		void Update () {
		}

		public override void Trigger(PlayerStats player, bool pin) {
			base.Trigger (player, pin);
		}

		public override void UnTrigger() {
			base.UnTrigger ();

		}
			
		public override void SetColor(Color color) {
			
		}
	}
}
