/*
 * Base for enemies that must sit on a Platform. On spawn each one claims the nearest platform that
 * no other such enemy has claimed and moves onto it. The spawn is refused when no free platform
 * remains.
 */
using UnityEngine;
using lemon.unity;

namespace flatHeroes{
    public abstract class EnemyOnPlatform : Enemy {
        /// <summary>
        /// Other instances read this in FindPlatformToLive to treat the platform as taken.
        /// </summary>
        protected Platform m_myPlatform;

        public override void Reset()
        {
            base.Reset();
        }

        public override bool OnSpawn(float spawnedWithDelay)
        {
            // Returning false makes EnemySpawner count the enemy as skipped and remove it.
            m_myPlatform = FindPlatformToLive(transform.position);

            if(m_myPlatform != null)
            {
                transform.position = m_myPlatform.transform.position;
            }
            else
                return false;

            return true;
        }

        /// <summary>
        /// Scans every Platform and every EnemyOnPlatform in the scene. It keeps the closest
        /// platform not referenced by any of them; on equal distance the first one found wins.
        /// </summary>
        Platform FindPlatformToLive(Vector3 myPosition)
        {
            var allPlatforms = FindObjectsOfType(typeof(Platform)) as Platform[];
            var trapOnPlatform = FindObjectsOfType(typeof(EnemyOnPlatform)) as EnemyOnPlatform[];
            Platform closestPlatformWithoutTrap = null;
            float sqrDistanceToClosest = float.PositiveInfinity;
            for (int i = 0; i < allPlatforms.Length; i++)
            {
                var platform = allPlatforms[i];
                bool noTrapsOnPlatform = true;

                for (int j = 0; j < trapOnPlatform.Length; j++)
                {
                    if (trapOnPlatform[j].m_myPlatform == platform)
                    {
                        noTrapsOnPlatform = false;
                        break;
                    }
                }

                if (noTrapsOnPlatform)
                {
                    float sqrDistance = (platform.transform.position - myPosition).sqrMagnitude;
                    if (sqrDistance < sqrDistanceToClosest)
                    {
                        sqrDistanceToClosest = sqrDistance;
                        closestPlatformWithoutTrap = platform;
                    }
                }
            }

            return closestPlatformWithoutTrap;
        }

    }
}
