/*
 * One-step action that kills an enemy with cause Unknown. It only acts if the enemy is still
 * active and, when enemyID is set, the uniqueID still matches.
 */
using UnityEngine;
using lemon;

namespace flatHeroes
{

	public class KillEnemy : Action
	{
		public Enemy enemy;
		public PlayerStats killer;
		public int enemyID = -1;
		public int attackID = -1;

		public KillEnemy (Enemy enemy)
		{
			this.enemy = enemy;
		}

		public KillEnemy (Enemy enemy, PlayerStats killer)
		{
			this.enemy = enemy;
			this.killer = killer;
		}

		protected override ActionStatus Step ()
		{
			if( enemyID == -1 || enemy.uniqueID == enemyID ) {
				if( enemy.gameObject.activeInHierarchy ) {
					enemy.Die(killer, attackID, Enemy.DieCause.Unknown);
				}
			}
			return ActionStatus.Stopped;
		}
	}

}
