/*
 * Records and replays one enemy. ReplayableEnemyData keeps a progress list of transform keyframes
 * and a one-shot list of death keyframes. The ReplayableEnemy wrapper for one Enemy adds a
 * transform frame on each recording update and a death frame from RegisterDie; on playback it
 * applies the frames due at the current replay time. Whether it is recording or replaying is read
 * from the owning ReplayableEnemyManager, not stored per enemy. The keyframe lists are not
 * serialized directly; BeforeSerializeIn copies them into arrays in a serializable mirror, and
 * AfterSerializeOut copies them back.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;

namespace flatHeroes
{
	/// <summary>
	/// XmlSerializer can only write or read a derived data type held in a base-typed field if that
	/// type is listed here.
	/// </summary>
	[XmlInclude(typeof(ReplayableEnemyWithRigidbodyData))]
	[XmlInclude(typeof(ReplayableNinjaData))]
	[XmlInclude(typeof(ReplayableTargeterData))]
	[XmlInclude(typeof(ReplayableSeekingMineData))]
	[XmlInclude(typeof(ReplayableSuperBombData))]
	[XmlInclude(typeof(ReplayableMinigunData))]
	[XmlInclude(typeof(ReplayableFollowerTrailBossData))]
	[XmlInclude(typeof(ReplayableSuddenBombBossData))]
	public class ReplayableEnemyData : ReplayData
	{
		/// <summary>
		/// Written to XML only through serializableData.
		/// </summary>
		[XmlIgnore]
		public ReplayKeyFrameListProgress<TransformKeyFrame> m_transformFrames;
		
		[Serializable]
		[XmlType("EnemyDieKeyFrame")]
		public class DieKeyFrame : ReplayKeyFrame
		{
			/// <summary>
			/// Being private, this is not written by XmlSerializer, so a loaded frame carries no
			/// killer.
			/// </summary>
			private PlayerStats m_killer;

			/// <summary>
			/// XmlSerializer needs a public parameterless constructor to create frames while
			/// reading.
			/// </summary>
			public DieKeyFrame() { }

			protected DieKeyFrame(float time, PlayerStats killer)
				:base(time)
			{
				m_killer = killer;
			}

			public static DieKeyFrame Generate(float time, PlayerStats killer)
			{
				return new DieKeyFrame(time, killer);
			}

            /// <summary>
            /// The recorded killer is not used. The enemy is credited to its nearest player only if
            /// that player is attacking and within 0.65 units, otherwise to nobody. Example: an
            /// attacking player 0.5 away is credited; one 0.8 away is not.
            /// </summary>
            public static void Apply(Enemy target, DieKeyFrame keyFrame)
            {
                if (keyFrame != null)
                {
                    PlayerStats closest = target.FindClosestPlayer();
                    if (closest != null)
                    {
                        if (!closest.c_attackCircle.IsAttacking() || Vector3.Distance(closest.transform.position, target.transform.position) > 0.65f)
                            closest = null;
                    }

                    target.Die(closest, -1, Enemy.DieCause.Unknown);
                }
            }
        }
		
		[XmlIgnore]
		public ReplayKeyFrameListOneShot<DieKeyFrame> m_dieFrames;
		
		/// <summary>
		/// Both lists exist from construction, so recording and FillInfo never meet null lists.
		/// </summary>
		public ReplayableEnemyData()
 		{
			m_transformFrames = new ReplayKeyFrameListProgress<TransformKeyFrame>();
			m_dieFrames = new ReplayKeyFrameListOneShot<DieKeyFrame>();
		}

		public virtual void Clear()
		{
			m_transformFrames.Clear();
			m_dieFrames.Clear();
		}
		
		public virtual void StartFromBeginning()
		{
			m_transformFrames.StartFromBeginning();
			m_dieFrames.StartFromBeginning();
		}
		
		/// <summary>
		/// The derived mirror types are listed so the right mirror type is written and read back
		/// for each enemy type.
		/// </summary>
		[Serializable]
		[XmlInclude(typeof(ReplayableEnemyWithRigidbodyData.SerializableReplayableEnemyWithRigidbodyData))]
		[XmlInclude(typeof(ReplayableNinjaData.SerializableReplayableNinjaData))]
		[XmlInclude(typeof(ReplayableTargeterData.SerializableReplayableTargeterData))]
		[XmlInclude(typeof(ReplayableSeekingMineData.SerializableReplayableSeekingMineData))]
		[XmlInclude(typeof(ReplayableSuperBombData.SerializableReplayableSuperBombData))]
		[XmlInclude(typeof(ReplayableMinigunData.SerializableReplayableMinigunData))]
		[XmlInclude(typeof(ReplayableFollowerTrailBossData.SerializableReplayableFollowerTrailBossData))]
		[XmlInclude(typeof(ReplayableSuddenBombBossData.SerializableReplayableSuddenBombBossData))]
		public class SerializableReplayableEnemyData
		{
			public TransformKeyFrame[] transformFrames;
			public DieKeyFrame[] dieFrames;

			public SerializableReplayableEnemyData() { }
			public SerializableReplayableEnemyData(ReplayableEnemyData replayData)
			{
				transformFrames = replayData.m_transformFrames.ToArray();
				dieFrames = replayData.m_dieFrames.ToArray();
			}
			
			/// <summary>
			/// Virtual so a derived mirror can restore its own extra lists after these two.
			/// </summary>
			public virtual void FillInfo(ReplayableEnemyData replayData)
			{
				replayData.m_transformFrames.FromArray(transformFrames);
				replayData.m_dieFrames.FromArray(dieFrames);
			}
		}
		
		public SerializableReplayableEnemyData serializableData;

		public override void BeforeSerializeIn()
		{
			// The snapshot must be rebuilt before each write, or the XML holds stale or missing
			// frames.
			serializableData = new SerializableReplayableEnemyData(this);
		}
		
		public override void AfterSerializeOut()
		{
			// The mirror's runtime type, as read from XML, picks which FillInfo runs.
			serializableData.FillInfo(this);
		}
	}

	public class ReplayableEnemy : ReplayableObject<ReplayableEnemyData>
	{
		protected ReplayManager m_currentReplayManager;
		protected ReplayableEnemyManager m_replayableEnemyManager;
		
		protected ReplayableEnemyData m_currentReplayData;
		
		protected Enemy m_owner;
		protected Transform m_transform;
		
		public ReplayableEnemy(Enemy owner, ReplayableEnemyManager replayableEnemyManager)
		{
			m_replayableEnemyManager = replayableEnemyManager;
			m_owner = owner;
			m_transform = m_owner.transform;
			// The owner keeps a back-reference to this wrapper.
			m_owner.replayableEnemy = this;

			// A recording gets its own data object. The spawn keyframe holds it by reference, so
			// frames added after the spawn still end up in the saved recording.
			m_currentReplayData = new ReplayableEnemyData();
		}

        public virtual void DoUpdateRecording()
        {
            m_currentReplayData.m_transformFrames.AddProgressFrame(TransformKeyFrame.GenerateKeyFrameFor(m_currentReplayManager.currentTime, m_transform), 0f);
        }

        public virtual void DoUpdateReplaying()
        {
            // Transform frames and then the death frame due at the current replay time are
            // applied.
            TransformKeyFrame.Apply(m_transform, m_currentReplayData.m_transformFrames.GetNextFrameProgress(m_currentReplayManager.currentTime));
            ReplayableEnemyData.DieKeyFrame.Apply(m_owner, m_currentReplayData.m_dieFrames.GetNextFrameOneShot(m_currentReplayManager.currentTime));
        }

		public void RegisterDie(PlayerStats killer)
		{
			// A death frame is only added while recording.
			if (IsRecording())
			{
				m_currentReplayData.m_dieFrames.AddFrame(ReplayableEnemyData.DieKeyFrame.Generate(m_currentReplayManager.currentTime, killer));
			}

			if (IsRecording() || IsReplaying())
			{
				// In either mode the dead enemy leaves the manager's update list, so it gets no
				// further frames.
				m_replayableEnemyManager.RemoveReplayableEnemy(this);
			}
        }
		
		public bool IsRecording()
		{
			return m_replayableEnemyManager.IsRecording();
		}
		
		public bool IsReplaying()
		{
            bool returnValue = m_replayableEnemyManager.IsReplaying();

            // In this trailer setting an enemy also counts as replaying once the manager's replay
            // clock passed 0.1 seconds, even when the manager's replay flag is off.
            if (TestSettings.Get().initialState == TestSettings.InitialState.TrailerImpossibleIsNothing) {
                returnValue |= m_replayableEnemyManager.HasBeenUsedToReplay();
            }

            return returnValue;
        }

		public void StartRecording(ReplayManager replayManager)
		{
			StopReplaying();
			// A manager must be set before DoUpdateRecording runs, since the frame times come from
			// its clock.
			m_currentReplayManager = replayManager;
			m_currentReplayData.Clear();
		}
		
		public ReplayableEnemyData GetRecordedData()
		{
			return m_currentReplayData;
		}
		
		public void StartReplaying(ReplayManager replayManager, ReplayableEnemyData replayData)
		{
			StopRecording();
			
			// The given recording replaces this wrapper's data by reference, so playback runs on
			// the loaded frames themselves.
			SetReplayData(replayData);
			m_currentReplayManager = replayManager;
			m_currentReplayData.StartFromBeginning();
		}

		/// <summary>
		/// Virtual so a derived wrapper can also keep a typed reference to its own data class.
		/// </summary>
		protected virtual void SetReplayData(ReplayableEnemyData replayData)
		{
			m_currentReplayData = replayData;
		}
		
		public void StopRecording()
		{
		}

		public void StopReplaying()
		{
		}
	}
}
