/*
 * One-step action that calls Remove on an active enemy, skipped when a set enemyID no longer
 * matches.
 */
using UnityEngine;
using lemon;

namespace flatHeroes
{
	public class RemoveEnemy : Action
	{
		Enemy m_enemy;
		public int enemyID = -1;

		public RemoveEnemy (Enemy enemy)
		{
			m_enemy = enemy;
		}

		protected override ActionStatus Step ()
		{
			if( enemyID == -1 || m_enemy.uniqueID == enemyID ) {
				if( m_enemy.gameObject.activeInHierarchy ) {
					m_enemy.Remove();
				}
			}
			return ActionStatus.Stopped;
		}
	}
}
