/*
 * Defines a modifier that, on trigger, only gathers the players other than the triggering one into
 * a reused list. It sets a three-player minimum and a 9-second duration, and it changes no colours
 * or physics itself.
 */
using UnityEngine;
using System.Collections.Generic;
using lemon;

namespace flatHeroes
{
	public class ModifierChangeOthersToTranparent: Modifier
	{
		Game m_game;
		List<PlayerStats> m_otherPlayers;

		public ModifierChangeOthersToTranparent() {}

        public override void Init() {
            base.Init();

            m_otherPlayers = new List<PlayerStats>();
			m_minNumPlayers = 3;
			m_game = GameObject.FindObjectOfType( typeof( Game ) ) as Game;
			totalTime = 9f;
        }

        public override void Trigger( PlayerStats player, bool pin ) {
            base.Trigger( player, pin );

			// The list is refilled on every trigger through the ref argument.
			Game.playerManager.GetOtherPlayers( ref m_otherPlayers, player );
        }

        public override void UnTrigger() {
            base.UnTrigger();
        }

        public override void SetColor( Color color ) {
        }
	}
}
