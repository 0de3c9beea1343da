/*
 * Places a hazard on one side of its platform, kills any player who stays inside its trigger, and
 * moves it to the other side whenever AttackCircle.onTrigger fires. OnSpawn picks the starting
 * side and sets m_isSpawned, which gates SwapSide. Die and Remove clear that flag and return the
 * trap to its pool.
 */
using UnityEngine;
using lemon.utils;
using lemon;

namespace flatHeroes
{
    public class PlatformTrap : EnemyOnPlatform
    {
        PositionInterpolation m_swapSideAction;
        public float distanceFromPlatform = 0.5f;
        int m_currentSide = 1;
        bool m_isSpawned = false;

        public override void Init()
        {
            base.Init();
            // This subscription is made in Init and never removed. Every pooled trap stays
            // subscribed, even while not spawned.
            AttackCircle.onTrigger.Subscribe(SwapSide);
            m_swapSideAction = new PositionInterpolation(transform, Vector3.zero, 0, Ease.Linear);
        }

        public override void Reset()
        {
            
        }

        public override bool OnSpawn(float spawnedWithDelay)
        {
            if (base.OnSpawn(spawnedWithDelay))
            {
                // The side is ±1 and carries over from the previous spawn, so this flips it half
                // the time. The trap sits distanceFromPlatform along the platform's up axis times
                // that sign, matching the platform's rotation and scale.
                if (UnityEngine.Random.value > 0.5f) m_currentSide = -m_currentSide;
                transform.position = m_myPlatform.transform.position + m_myPlatform.transform.up * distanceFromPlatform * m_currentSide;
                transform.rotation = m_myPlatform.transform.rotation;
                transform.localScale = m_myPlatform.transform.localScale;
                m_isSpawned = true;
                return true;
            }
            return false;
        }

        protected override Action GetAppearSoundAction()
        {
            return Action.dummy;
        }

        void OnTriggerStay(Collider collider)
        {
            // Any player overlapping the trigger is killed outright, with no injection delay.
            if (collider.CompareTag(PlayerStats.playerTag))
            {
                PlayerStats p = collider.GetComponent(typeof(PlayerStats)) as PlayerStats;
                p.c_dieAndRespawn.Die(p, PlayerStats.KillCause.Attack);
            }
        }

        private void SwapSide(lemon.Event caller)
        {
            if (!m_isSpawned) return;
            // Stopping first lets a new swap restart from the current position even mid-move. The
            // flipped side is then tweened to over 0.1 s in world space, with both ends shifted
            // 0.01 along z.
            m_swapSideAction.Stop();
            m_currentSide = -m_currentSide;
            Vector3 target = m_myPlatform.transform.position + m_myPlatform.transform.up * distanceFromPlatform * m_currentSide;
            m_swapSideAction.Set(transform.position + Vector3.forward * 0.01f, target + Vector3.forward * 0.01f, 0.1f, Ease.Linear);
            m_swapSideAction.SetLocal(false);
            m_swapSideAction.Execute();
        }

        public override void Die(PlayerStats player, int attackID, DieCause dieCause)
        {
            if (m_hideAction.IsActive()) return;
            base.Die(player, -1, DieCause.Unknown);
            Remove();
        }
        public override void Remove()
        {
            // Clearing m_isSpawned stops later onTrigger events from moving the pooled trap.
            m_isSpawned = false;
            if(m_swapSideAction != null) m_swapSideAction.Stop();
            InstancePoolManager<PlatformTrap>.Get().AddInstanceToPool(this);
        }
    }
}
