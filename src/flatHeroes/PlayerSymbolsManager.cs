/*
 * Holds a player's team symbol, created hidden in Init, and forwards team changes and show or hide
 * requests to it.
 */
using UnityEngine;

namespace flatHeroes {
	public class PlayerSymbolsManager : MonoBehaviour {
		
		
		private PlayerTeamSymbol m_teamSymbol;

		protected PlayerStats m_owner;


		public PlayerSymbolsManager() {
			
		}

		public void Init(PlayerStats owner) {
			m_owner = owner;
			// Init must run before the other methods, since each of them uses m_teamSymbol.
			m_teamSymbol = PlayerTeamSymbol.GenerateGameObject(m_owner);
			m_teamSymbol.gameObject.SetActive(false);
		}

		
		//
		// TEAM SYMBOLS
		
		public void SetTeamSymbol(int team, Color teamColor) {
			m_teamSymbol.SetTeam(team, teamColor);
		}
		
		
		public void Hide() {
			m_teamSymbol.HideIcon();
		}
		
		public void Show() {
			m_teamSymbol.ShowIcon();
		}
		
		
		
		
		
	}
}
