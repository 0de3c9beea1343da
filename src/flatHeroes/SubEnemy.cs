/*
 * Base for LemonObjects that must implement Die with player and cause.
 */
using UnityEngine;
using lemon;

namespace flatHeroes
{
    public abstract class SubEnemy : LemonObject
    {
        public abstract void Die(PlayerStats player, Enemy.DieCause dieCause);
    }
}
