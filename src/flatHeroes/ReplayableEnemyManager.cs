/*
 * Records and replays enemy spawns for one EnemyManager. While recording, each spawn reported
 * through RegisterEnemySpawned gets a wrapper matching its enemy type, plus a spawn keyframe
 * holding that wrapper's data object. Later transform and death frames of that enemy are therefore
 * nested inside its spawn frame. During playback, DoUpdate fires due spawn frames, which take an
 * enemy from the pool, wrap it and start it replaying the nested data, and then updates every live
 * wrapper. ReplayManager calls DoUpdate each frame and starts and stops both modes. The
 * serialization hooks pass down into every nested enemy recording.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;
using System.Collections.Generic;

namespace flatHeroes
{
	public class ReplayableEnemyManagerData : ReplayData
	{
		[XmlIgnore]
		public ReplayKeyFrameListOneShot<SpawnEnemyKeyFrame> m_spawnEnemyFrames;
		
		[Serializable]
		public class SpawnEnemyKeyFrame : ReplayKeyFrame
		{
			public Enemy.Type m_enemyType;
			public Vector2 m_position;
			public Vector2 m_spawnUp;
			
			public SpawnEnemyKeyFrame() { }

			protected SpawnEnemyKeyFrame(float time, Enemy.Type enemyType, Vector3 position, Vector3 spawnUp, ReplayableEnemyData enemyData)
				:base(time)
			{
				m_enemyType = enemyType;
				// The implicit Vector3-to-Vector2 conversion drops z; on playback SpawnReplayEnemy
				// adds a fixed 0.05 on z instead.
				m_position = position;
				m_spawnUp = spawnUp;
				m_enemyData = enemyData;
			}

			/// <summary>
			/// Public, so XmlSerializer writes the enemy's recording nested in this frame; its own
			/// frames are saved through its serializableData.
			/// </summary>
			public ReplayableEnemyData m_enemyData;

			public static SpawnEnemyKeyFrame Generate(float time, Enemy.Type enemyType, Vector3 position, Vector3 spawnUp, ReplayableEnemy spawnedReplayableEnemy)
			{
				return new SpawnEnemyKeyFrame(time, enemyType, position, spawnUp, spawnedReplayableEnemy.GetRecordedData());
			}

            public static void Apply(EnemyManager target, SpawnEnemyKeyFrame keyFrame)
            {
                if (keyFrame == null)
                    return;

                // The spawn is routed through the ReplayableEnemyManager on the same GameObject as
                // the target EnemyManager.
                ReplayableEnemyManager replayableEnemyManager = target.GetComponent<ReplayableEnemyManager>();
                replayableEnemyManager.SpawnReplayEnemy(keyFrame.m_enemyType, keyFrame.m_position, keyFrame.m_spawnUp, keyFrame.m_enemyData);
            }
        }
		
		public ReplayableEnemyManagerData() 
		{
			m_spawnEnemyFrames = new ReplayKeyFrameListOneShot<SpawnEnemyKeyFrame>();
        }

        public void Clear()
        {	
			m_spawnEnemyFrames.Clear();
        }
        
        public void StartFromBeginning()
        {
			m_spawnEnemyFrames.StartFromBeginning();	
        }	
		
		[Serializable]
		public class SerializableReplayableEnemyManagerData
		{
			public SpawnEnemyKeyFrame[] spawnEnemyFrames;

			public SerializableReplayableEnemyManagerData() { }
			public SerializableReplayableEnemyManagerData(ReplayableEnemyManagerData replayData)
			{
				spawnEnemyFrames = replayData.m_spawnEnemyFrames.ToArray();
			}
			
			public void FillInfo(ReplayableEnemyManagerData replayData)
			{
				replayData.m_spawnEnemyFrames.FromArray(spawnEnemyFrames);
			}
		}
		
		public SerializableReplayableEnemyManagerData serializableData;
		
		public override void BeforeSerializeIn()
		{
			List<SpawnEnemyKeyFrame> frames = m_spawnEnemyFrames.keyframes;
			for (int i = 0; i < frames.Count; ++i)
			{
				// Each nested enemy recording must build its snapshot before the spawn frames are
				// copied out, or its frames are not written; null frames are skipped.
				if(frames[i] != null)
					frames[i].m_enemyData.BeforeSerializeIn();
			}

			serializableData = new SerializableReplayableEnemyManagerData(this);
		}
		
		public override void AfterSerializeOut()
		{
			// The spawn list is restored first, so its frames exist before each nested enemy
			// recording restores its own lists.
			serializableData.FillInfo(this);
			
			List<SpawnEnemyKeyFrame> frames = m_spawnEnemyFrames.keyframes;
			for (int i = 0; i < frames.Count; ++i)
			{
				if(frames[i] != null)
					frames[i].m_enemyData.AfterSerializeOut();
			}
		}
	}

	public class ReplayableEnemyManager : MonoBehaviour, ReplayableObject<ReplayableEnemyManagerData>
	{
		private bool m_isRecording;
		private bool m_isReplaying;

		private ReplayManager m_currentReplayManager;
		
		private EnemyManager m_owner;
		
		private ReplayableEnemyManagerData m_currentReplayData = new ReplayableEnemyManagerData();
		/// <summary>
		/// Wrappers of enemies still alive. Entries leave when their enemy dies and the whole list
		/// is cleared when either mode stops; the enemies themselves stay in the scene.
		/// </summary>
		private List<ReplayableEnemy> m_replayableEnemies = new List<ReplayableEnemy>();

		private void Awake()
		{
			m_owner = GetComponent<EnemyManager>();
		}
		
		public void DoUpdate()
		{
			if (m_isRecording)
			{
				for (int i = 0; i < m_replayableEnemies.Count; ++i)
				{
					m_replayableEnemies[i].DoUpdateRecording();
				}
			}
			else if (m_isReplaying)
			{
				// The spawn frame due now, if any, is applied before the loop, so an enemy spawned
				// here gets its first replay update in the same call.
				ReplayableEnemyManagerData.SpawnEnemyKeyFrame.Apply(m_owner, m_currentReplayData.m_spawnEnemyFrames.GetNextFrameOneShot(m_currentReplayManager.currentTime));
				for (int i = 0; i < m_replayableEnemies.Count; ++i)
				{
					m_replayableEnemies[i].DoUpdateReplaying();
				}
			}
		}

        public void SpawnReplayEnemy(Enemy.Type enemyType, Vector3 position, Vector3 spawnUp, ReplayableEnemyData enemyData)
        {
            // The enemy is placed under the manager's transform at the recorded local position and
            // rotated so its up axis matches spawnUp.
            Enemy newEnemy = Enemy.GetInstanceFromPool(enemyType).GetComponent<Enemy>();

            newEnemy.transform.parent = m_owner.transform;
            newEnemy.transform.localPosition = position + Vector3.forward * 0.05f;
            newEnemy.transform.rotation = Quaternion.LookRotation(Vector3.forward, spawnUp);
            // Example: with a manager lossy x scale of 2, a pool instance at scale 1 becomes 2;
            // Ghost enemies are set back to scale 1.
            newEnemy.transform.localScale *= transform.lossyScale.x;
            if (enemyType == Enemy.Type.Ghost)
                newEnemy.transform.localScale = Vector3.one;

            newEnemy.HasSpawnedForEnemyManager(m_owner.gameManagersSet);
            // If the enemy refuses to spawn, it goes back out of play and its recorded frames are
            // never replayed.
            if (newEnemy.OnSpawn(0))
            {
                ReplayableEnemy replayableNewEnemy = GetReplayableEnemyByType(enemyType, newEnemy, this);

                replayableNewEnemy.StartReplaying(m_currentReplayManager, enemyData);
                m_replayableEnemies.Add(replayableNewEnemy);
            }
            else
            {
                Debug.Log("replayed enemy didn't want to spawn! T_T");
                newEnemy.Remove();
            }
        }
		
		public void RegisterEnemySpawned(Enemy enemy, Enemy.Type enemyType, Vector3 position, Vector3 spawnUp)
		{
			// Spawns reported while not recording are ignored.
			if (m_isRecording)
			{
				ReplayableEnemy replayableEnemy = GetReplayableEnemyByType(enemyType, enemy, this);
				replayableEnemy.StartRecording(m_currentReplayManager);
				m_replayableEnemies.Add(replayableEnemy);

				// The frame keeps the wrapper's data object by reference, so frames recorded later
				// still reach this spawn frame.
				m_currentReplayData.m_spawnEnemyFrames.AddFrame(ReplayableEnemyManagerData.SpawnEnemyKeyFrame.Generate(m_currentReplayManager.currentTime, enemyType, position, spawnUp, replayableEnemy));
			}
		}
		
		public void RemoveReplayableEnemy(ReplayableEnemy replayableEnemy)
		{
			m_replayableEnemies.Remove(replayableEnemy);
		}
		
		public bool IsRecording()
		{
			return m_isRecording;
		}
		
		public bool IsReplaying()
		{
			return m_isReplaying;
		}

        public bool HasBeenUsedToReplay() {
            // True once the replay clock passed 0.1 seconds, whatever the replay flag says.
            return m_currentReplayManager.currentTime > 0.1f;
        }

        public void StartRecording(ReplayManager replayManager)
		{
			StopReplaying();
			m_isRecording = true;
		
			m_currentReplayManager = replayManager;
			m_currentReplayData.Clear();
		}
		
		public ReplayableEnemyManagerData GetRecordedData()
		{
			return m_currentReplayData;
		}
		
		public void StartReplaying(ReplayManager replayManager, ReplayableEnemyManagerData replayData)
		{
			StopRecording();
			
			if (replayData == null)
			{
				// With no data only recording is stopped, and the replay flag stays false, so
				// DoUpdate replays nothing.
				return;
			}
			
			m_isReplaying = true;
			
			m_currentReplayData = replayData;
			m_currentReplayManager = replayManager;

			EnemyManager.RemoveAllAction removeAllAction = new EnemyManager.RemoveAllAction(m_owner);
			// Enemies already present are cleared before the rewind, so only the replayed spawns
			// appear.
			removeAllAction.Execute();
			
			m_currentReplayData.StartFromBeginning();

        }
		
		public void StopRecording()
		{
			m_replayableEnemies.Clear();
			m_isRecording = false;
		}
		
		public void StopReplaying()
		{
			m_replayableEnemies.Clear();
			m_isReplaying = false;
		}
		
		private ReplayableEnemy GetReplayableEnemyByType(Enemy.Type enemyType, Enemy enemy, ReplayableEnemyManager replayableEnemyManager)
		{
			// Flocker, Missle and Ghost share the rigidbody wrapper; any other type not listed
			// gets the base wrapper, which replays transforms and death only.
			switch (enemyType)
			{
			case Enemy.Type.Flocker:
			case Enemy.Type.Missle:
			case Enemy.Type.Ghost:
				return new ReplayableEnemyWithRigidbody(enemy, replayableEnemyManager);
			case Enemy.Type.Ninja:
				return new ReplayableNinja(enemy, replayableEnemyManager);
			case Enemy.Type.Targeter:
				return new ReplayableTargeter(enemy, replayableEnemyManager);
			case Enemy.Type.SeekingMine:
				return new ReplayableSeekingMine(enemy, replayableEnemyManager);
			case Enemy.Type.SuperBomb:
				return new ReplayableSuperBomb(enemy, replayableEnemyManager);
			case Enemy.Type.Beamer:
				return new ReplayableBeamer(enemy, replayableEnemyManager);
			case Enemy.Type.MinigunSquared:
				return new ReplayableMinigun(enemy, replayableEnemyManager);
			case Enemy.Type.SuddenBombBoss:
				return new ReplayableSuddenBombBoss(enemy, replayableEnemyManager);
			case Enemy.Type.BomberBoss:
				return new ReplayableBomberBoss(enemy, replayableEnemyManager);
			case Enemy.Type.FollowerTrailBoss:
				return new ReplayableFollowerTrailBoss(enemy, replayableEnemyManager);
			default:
				return new ReplayableEnemy(enemy, replayableEnemyManager);
			}
		}
	}
}
