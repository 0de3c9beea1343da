/*
 * Summoning component that PlayerStats calls through these lifecycle and palette hooks; none of
 * the methods shown has a body.
 */
using lemon;
using UnityEngine;

namespace flatHeroes {
   public class PlayerSummoning : MonoBehaviour {

      private PlayerStats m_owner;
      private EnemyManager m_enemyManager;

      public PlayerSummoning() {}

      public void Init(PlayerStats player) {}

      public void Restart() {}

      public void OnPaletteChange() {}

      public void Freeze() {}

      public void UnFreeze() {}

      public void SpawnEnemy() {}
   }
}
