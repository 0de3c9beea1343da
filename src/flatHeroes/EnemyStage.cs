/*
 * One stage of timed enemy waves, each an EnemySpawner with a start time. Start restarts the
 * spawners and begins the waves due at time zero. Update advances the stage timer, starts waves
 * whose time has come and updates every spawner. GetNumEnemies counts units still to spawn and
 * also triggers a one-time detonation when only auto-exploding enemies remain.
 */
using UnityEngine;
using lemon;

namespace flatHeroes
{
	[System.Serializable]
	public class EnemyStage {
		[System.Serializable]
		public class EnemyWave {
			public EnemySpawner enemySpawner;
			public float startTime;
		}

		public EnemyWave[] waves;
		int m_wavesStarted;
		float m_timer;
		bool m_waitingForEnemiesToExplode;
		private EnemyManager m_enemyManager;
		private bool m_hasToPrespawn = true;

		public float spawnTimer { get { return m_timer; } }

		public EnemyStage() {
		}
	
		public void Start(EnemyManager enemyManager) {
			m_wavesStarted = 0;
			m_timer = 0;
			m_waitingForEnemiesToExplode = false;
			m_enemyManager = enemyManager;

			// Prespawning happens once per Start; Update sets the flag again, so the next Start
			// prespawns anew.
			if( m_hasToPrespawn && waves != null ) {
				for( int i=0; i<waves.Length; i++ ) {
					waves[i].enemySpawner.Restart();
				}
				for( int i=0; i<waves.Length; i++ ) {
					// It prevents errors when replaying and the enemies instances have been destroyed
					if( waves[i].startTime < 0.01f && waves[i].enemySpawner.PreSpawn() ) {
						if(waves[i].enemySpawner.IsReadyToSpawn()){
							waves[i].enemySpawner.StartSpawning();
							waves[i].enemySpawner.Update(false);
							m_wavesStarted++;	
						}
					}
				}
				
				m_hasToPrespawn = false;
			}
		}

		public void Update(bool blockedSpawners) {
			m_hasToPrespawn = true; // reset prespawn for next loop
			// Update expects waves to be set, unlike Start, which checks for null.
			if( m_wavesStarted < waves.Length ) {
				m_timer += Time.deltaTime;
				for( int i=0; i<waves.Length; i++ ) {
					if( m_timer >= waves[i].startTime && waves[i].enemySpawner.IsReadyToSpawn() ) {
						waves[i].enemySpawner.StartSpawning();
						m_wavesStarted++;
					}
				}
			}
			for( int i=0; i<waves.Length; i++ ) {
				waves[i].enemySpawner.Update(blockedSpawners);
			}
		}

		/// <summary>
		/// Detonation needs every spawner to be finished or set to auto-explode, and every active
		/// enemy to have shouldAutoExplodeIfAlone. The flag is cleared only by Start.
		/// </summary>
		public int GetNumEnemies() {
			if( !m_waitingForEnemiesToExplode ) {
				bool detonateRemaining = true;
				for( int i=0; i<waves.Length; i++ ) {
					EnemySpawner spawner = waves[i].enemySpawner;
					if( !spawner.HasFinishedSpawning() && !spawner.AutoExplodeWhenAlone() ) {
						detonateRemaining = false;
						break;
					}
				}

				var activeEnemies = m_enemyManager.GetActiveEnemies();
				for(int i=0; i< activeEnemies.Count; i++)
				{
					if (!activeEnemies[i].shouldAutoExplodeIfAlone)
					{
						detonateRemaining = false;
						break;
					}
				}

				if( detonateRemaining ) {
					for( int i=0; i<waves.Length; i++ ) {
						EnemySpawner spawner = waves[i].enemySpawner;
						if( !spawner.HasFinishedSpawning() ) {
							// Unspawned units are skipped and counted as killed.
							int numRemainingOnSpawner = spawner.SkipRemainingEnemies();
							m_enemyManager.AddKilledEnemies(numRemainingOnSpawner);
						}
					}
					for( int i=0; i<activeEnemies.Count; i++ ) {
						// Staggers kills 0.1 s apart: three enemies die at 0, 0.1 and 0.2 s.
						new DelayedAction(new KillEnemy(activeEnemies[i]), i*0.1f).Execute();
					}
					m_waitingForEnemiesToExplode = true;
				}
			}


			int enemies = 0;
			for( int i=0; i<waves.Length; i++ ) {
				enemies += waves[i].enemySpawner.GetEnemyUnitsToSpawn();
			}

			return enemies;
		}
	}
}
