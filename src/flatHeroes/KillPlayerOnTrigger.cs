/*
 * Works as a trigger volume that, while currentlyActive is set, hits any live player entering it.
 * When killEnemiesToo is set, it also kills colliders tagged Enemy or SubEnemy. The player tag is
 * checked first, so a player is never treated as an enemy.
 */
using lemon;
using UnityEngine;

namespace flatHeroes
{
    public class KillPlayerOnTrigger : MonoBehaviour
    {
        public bool killEnemiesToo;

        public bool currentlyActive = true;

        void OnTriggerEnter(Collider collider)
        {
            if (currentlyActive)
            {
                if (collider.CompareTag(PlayerStats.playerTag))
                {
                    PlayerStats playerStats = collider.GetComponent(typeof(PlayerStats)) as PlayerStats;

                    // Players that are already dead are skipped so they are not hit a second time.
                    if (playerStats.IsAlive())
                    {
                        playerStats.Hit(PlayerStats.KillCause.Attack);
                    }
                }
                else if (killEnemiesToo && collider.CompareTag("Enemy"))
                {
                    Enemy enemy = collider.GetComponent(typeof(Enemy)) as Enemy;
                    enemy.Die(null, -1, Enemy.DieCause.Unknown);
                }
                else if (killEnemiesToo && collider.CompareTag("SubEnemy"))
                {
                    SubEnemy subEnemy = collider.GetComponent(typeof(SubEnemy)) as SubEnemy;
                    subEnemy.Die(null, Enemy.DieCause.Unknown);
                }
            }
        }
    }
}
