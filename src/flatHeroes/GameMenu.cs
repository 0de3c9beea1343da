/*
 * Holds the menu flow as static state. Init builds, once, an action list named "gameMenu" that
 * runs the menu action, then the menu-to-players transition, then the player selection action. The
 * other methods reach the single menu action that Init created. The setters skip calls made before
 * Init, while ResetValues and GetMenuIconNode need Init to have run first.
 */
using UnityEngine;
using System.Collections.Generic;
using lemon;

namespace flatHeroes
{
	public class GameMenu
	{
		private static lemon.ActionList m_actionList = null;
		public static MenuToPlayersTransitionAction menuToPlayersTransition;
		private static GameMenuAction m_gameMenuAction;

		public static void Init(FlatHeroesTitle titleLogo, PlayerStats[] playerSquares)
		{
			// A second Init call keeps the first list, title and squares and ignores its
			// arguments.
			if (m_actionList != null)
			{
				return;
			}

			menuToPlayersTransition = new MenuToPlayersTransitionAction(titleLogo, playerSquares);
			m_actionList = new lemon.ActionList();
			m_actionList.name = "gameMenu";

			m_gameMenuAction = new GameMenuAction(titleLogo, playerSquares);
			
			m_actionList.Add(m_gameMenuAction);
			m_actionList.Add(menuToPlayersTransition);
			m_actionList.Add(PlayerSelectionAction.Get());
		}

		public static ActionList GetAction()
		{
			return m_actionList;
		}

		public static GameMenuAction GetMenuAction()
		{
			return m_gameMenuAction;
		}

		public static List<string> GetSelectedMenuOptions()
		{
			// In the survival demo build the options are a fixed two-entry list, and the menu
			// action is not asked.
			if (Publishing.Get().distribution == Publishing.Distribution.SurvivalDemo)
			{
				List<string> l = new List<string>();
				l.Add("Flat Heroes");
				l.Add("survival demo");
				return l;
			}
			
			return m_gameMenuAction.GetSelectedMenuOptions();
		}

		public static void ResetValues()
		{
			m_gameMenuAction.ResetValues();
		}

		public static void OpenMenuFromDefaultNextTime()
		{
			if (m_gameMenuAction != null)
			{ 
				m_gameMenuAction.OpenMenuFromDefaultNextTime();
			}
		}

		public static void SetLastPlayedWavesLevel(int worldIndex, int lastPlayedLevel)
		{
			if (m_gameMenuAction != null)
			{
				m_gameMenuAction.SetLastPlayedWavesLevel(worldIndex, lastPlayedLevel);
			}
		}

		public static void SetComingFrom(GoMenuTransitionAction.ComeFrom comeFrom)
		{
			if (m_gameMenuAction != null)
			{
				m_gameMenuAction.SetComingFrom(comeFrom);
			}
		}

		public static Transform GetMenuIconNode()
		{
			return m_gameMenuAction.GetMenuIconNode();
		}
	}
}
