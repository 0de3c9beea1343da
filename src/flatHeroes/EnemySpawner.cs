/*
 * Holds one wave's spawn settings and runs a Ready, Spawning, Finished state machine.
 * StartSpawning arms it, and Update adds frame time and spawns on the interval until the target
 * count is reached. Positions come from an even spread of points on a spline, from cycling the
 * spline's control points, or from each living player. Every spawn goes through TryToSpawnEnemy,
 * which takes an enemy from the pool and lets it accept or refuse. Refused spawns count as skipped
 * and lower the target. Restart returns to Ready.
 */
using UnityEngine;
using lemon.unity;
using System.Collections.Generic;
using System;
using lemon;

namespace flatHeroes
{
    [Serializable]
    public class EnemySpawner
    {
        public BezierSpline spawnSpline = new BezierSpline();

        public Enemy.Type enemyType;
        /// <summary>
        /// For OneForEachPlayer this is multiplied by the active player count.
        /// </summary>
        public int enemiesToSpawn = 5;

        public enum eSpawnerType
        {
            SplineSpawner,
            MultiplePoints,
            OneForEachPlayer,
        }
        public eSpawnerType spawnerType;

        /// <summary>
        /// Values below 0.001 make Update spawn everything in one frame.
        /// </summary>
        public float interval = 2;
        /// <summary>
        /// Spawns per cycle. After that many, the timer is set to minus delayAfterSplineCompleted.
        /// </summary>
        public int pointsAlongSpline = 1;

        public float delayAfterSplineCompleted;

        /// <summary>
        /// Normalized in StartSpawning and used as the up direction of each spawned enemy.
        /// </summary>
        public Vector3 spawnUp = Vector3.up;

        private enum eSpawnerState
        {
            Ready,
            Spawning,
            Finished
        }
        eSpawnerState m_currentState;

        float m_timer;

        int m_currentPointAlongSpline;
        int m_enemiesSpawned;

        /// <summary>
        /// Subtracted from the target in GetEnemyUnitsToSpawn.
        /// </summary>
        int m_enemiesSkipped;

        public static lemon.Event s_spawnEnemy = new lemon.Event();

        public void StartSpawning()
        {
            m_enemiesSkipped = 0;
            m_enemiesSpawned = 0;

            m_currentState = eSpawnerState.Spawning;
            // Starting at interval makes the first spawn happen on the first Update, since the
            // first threshold is also interval.
            m_timer = interval;
            m_currentPointAlongSpline = 0;
            spawnUp.Normalize();
        }

        public void Restart()
        {
            m_enemiesSkipped = 0;
            m_enemiesSpawned = 0;

            m_currentState = eSpawnerState.Ready;
        }

        public void Update(bool blocked)
        {
            if (m_currentState == eSpawnerState.Spawning)
            {                
                m_timer += Time.deltaTime;
                if (interval < 0.001f)
                {
                    // The loop ends because every call either spawns or adds to the skip count,
                    // and both move toward the target.
                    while (m_timer + Time.deltaTime > interval && m_enemiesSpawned < GetEnemyUnitsToSpawn())
                    {
                        SpawnEnemy(0.0f);
                    }
                }
                else
                {
                    // The timer is not reset per spawn, so the k-th spawn of a cycle waits until
                    // interval × (k+1). With interval 2, 3 points and a delay of 1, spawns come at
                    // 2, 4 and 6, then the timer drops to -1 and the next spawn comes 3 seconds
                    // later. The overshoot is passed on as the spawn delay.
                    float nextSpawnTime = interval * (m_enemiesSpawned % pointsAlongSpline + 1);
                    while(m_timer > nextSpawnTime && m_enemiesSpawned < GetEnemyUnitsToSpawn())
                    {
                        SpawnEnemy(m_timer - nextSpawnTime);
                        nextSpawnTime = interval * (m_enemiesSpawned % pointsAlongSpline + 1);
                    }
                }
                // Also reached on the next Update after SkipRemainingEnemies.
                if (m_enemiesSpawned >= GetEnemyUnitsToSpawn() )
                {
                    m_currentState = eSpawnerState.Finished;
                }
            }
        }

        public bool HasFinishedSpawning()
        {
            return m_currentState == eSpawnerState.Finished;
        }

        public bool IsReadyToSpawn()
        {
            return m_currentState == eSpawnerState.Ready;
        }

        public bool IsSpawning()
        {
            return m_currentState == eSpawnerState.Spawning;
        }

        public int SkipRemainingEnemies()
        {
            // For example, with a target of 5 and 2 spawned it returns 3.
            int remainingToSpawn = GetEnemyUnitsToSpawn() - m_enemiesSpawned;
            m_enemiesSpawned = GetEnemyUnitsToSpawn();
            return remainingToSpawn;
        }

        void SpawnEnemy(float spawnedWithDelay)
        {
            switch (spawnerType)
            {
                case eSpawnerType.SplineSpawner:
                    SpawnEnemyOnSpline(spawnedWithDelay);
                    break;
                case eSpawnerType.MultiplePoints:
                    SpawnEnemyAtNextPoint(spawnedWithDelay);
                    break;
                case eSpawnerType.OneForEachPlayer:
                    SpawnEnemyForEachPlayer(spawnedWithDelay);
                    break;
            }
        }

        void SpawnEnemyOnSpline(float spawnedWithDelay)
        {
            // With pointsAlongSpline of 1 the enemy spawns at the start of the spline. Two or more
            // points spread t evenly from 0 to 1.
            float tValue = pointsAlongSpline > 1 ? 1.0f * m_currentPointAlongSpline / (pointsAlongSpline - 1) : 0.0f;
            // With 3 points, t runs 0, 0.5, 1.
            Vector3 spawnPosition = spawnSpline.GetPositionAt(tValue);
            TryToSpawnEnemy(spawnPosition, spawnedWithDelay);
        }

        void SpawnEnemyAtNextPoint(float spawnedWithDelay)
        {
            List<BezierSpline.BezierPoint> controlPoints = spawnSpline.GetBezierPoints();
            int pointsOnSpline = controlPoints.Count;
            // Wraps over the control points. With 5 spawns per cycle and 3 control points the
            // indices are 0, 1, 2, 0, 1.
            int controlPointIndex = m_currentPointAlongSpline % pointsOnSpline;
            Vector3 spawnPosition = controlPoints[controlPointIndex].position;
            TryToSpawnEnemy(spawnPosition, spawnedWithDelay);
        }

        void SpawnEnemyForEachPlayer(float spawnedWithDelay)
        {
            List<PlayerStats> players = Game.playerManager.activePlayers;
            
            for(int i = 0; i < players.Count; i++)
            {
                if ( ! players[i].IsAlive() )
                {
                    // Dead players count as skipped, which lowers the target.
                    m_enemiesSkipped++;
                    continue;
                }

                Vector3 spawnPosition = players[i].transform.position;

                TryToSpawnEnemy(spawnPosition, spawnedWithDelay);
                
            }
        }

        void TryToSpawnEnemy(Vector3 spawnPosition, float spawnedWithDelay)
        {
            EnemyManager enemyManager = EnemyManager.main;

            Enemy newEnemy = Enemy.GetInstanceFromPool(enemyType).GetComponent<Enemy>();

            // Offsets the enemy 0.05 along the z axis.
            newEnemy.transform.position = spawnPosition + Vector3.forward * 0.05f;
        
            newEnemy.transform.rotation = Quaternion.LookRotation(Vector3.forward, spawnUp);

            newEnemy.HasSpawnedForEnemyManager(GameManagersSet.main);

            // Only accepted spawns advance the counters, raise s_spawnEnemy and get registered for
            // replay. A refused enemy is removed and counted as skipped.
            if (newEnemy.OnSpawn(spawnedWithDelay))
            {
                EnemySpawner.s_spawnEnemy.Dispatch();

                m_enemiesSpawned++;
                m_currentPointAlongSpline++;
                // At the end of a cycle, the negative timer adds delayAfterSplineCompleted before
                // the next cycle.
                if (m_currentPointAlongSpline >= pointsAlongSpline)
                {
                    m_currentPointAlongSpline = 0;
                    m_timer = -delayAfterSplineCompleted;
                }
                newEnemy.shouldAutoExplodeIfAlone = AutoExplodeWhenAlone();
                ReplayableEnemyManager replayEnemyManager = enemyManager.gameObject.GetComponent<ReplayableEnemyManager>();
                replayEnemyManager.RegisterEnemySpawned(newEnemy, enemyType, spawnPosition, spawnUp);
            }
            else
            {
                m_enemiesSkipped++;
                newEnemy.Remove();
            }
        }

        public int GetEnemyUnitsToSpawn()
        {
            switch (spawnerType)
            {
                case eSpawnerType.SplineSpawner:
                    return enemiesToSpawn - m_enemiesSkipped;
                case eSpawnerType.OneForEachPlayer:
                    List<PlayerStats> players = Game.playerManager.activePlayers;
                    // Reads the current player count on each call, so the target changes if
                    // players join or leave.
                    return enemiesToSpawn * players.Count - m_enemiesSkipped;
                default:
                    return enemiesToSpawn - m_enemiesSkipped;
            }
        }

        public bool AutoExplodeWhenAlone()
        {
            // These types are flagged to auto-explode when left alone.
            switch(enemyType)
            {
                case Enemy.Type.PlatformTrap:
                case Enemy.Type.ShotgunMine:
                case Enemy.Type.SuperBomb:
                    return true;
                default:
                    return false;
            }
        }

        public bool PreSpawn()
        {
            switch(enemyType)
            {
                case Enemy.Type.ShotgunMine:
                case Enemy.Type.SuperBomb:
                case Enemy.Type.TrialTarget:
                case Enemy.Type.StandStillTarget:
                    return true;
                default:
                    return false;
            }
        }
    }
 }
