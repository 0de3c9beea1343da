/*
 * Base for helpers bound to one GameMode, holding that parent reference, which is set at
 * construction.
 */
using UnityEngine;

namespace flatHeroes
{
	public abstract class GameModeComponent
	{
		private GameMode m_parent;

		public GameMode parent
		{
			get { return m_parent; }
		}

		protected GameModeComponent(GameMode parent)
		{
			m_parent = parent;
		}
	}
}
