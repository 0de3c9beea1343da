/*
 * Records and replays a trail boss: its rigidbody velocities every update, plus each weak-point
 * spawn as a one-shot event. On replay, due spawns are reissued, velocities are blended, and the
 * tail trail is stopped while replay time stands still. The trail is restarted when time moves
 * again, but only if it had been emitting when it stopped.
 */
using UnityEngine;

namespace flatHeroes
{
	public class ReplayableFollowerTrailBoss : ReplayableEnemy
	{
		private ReplayableFollowerTrailBossData	m_castedData;
		private FollowerTrailBoss 				m_castedOwner;

		private Rigidbody						m_rigidbody;

		/// <summary>
		/// Starts at 0, so a first replay update at time 0 already counts as stopped.
		/// </summary>
		private float							m_lastReplayTime;
		private bool							m_stoppedTrail;
		/// <summary>
		/// Starts true so a resume restarts the trail unless a stop saw it off.
		/// </summary>
		private bool							m_wasEmittingBeforeStop = true;

		public ReplayableFollowerTrailBoss(Enemy owner, ReplayableEnemyManager replayableEnemyManager)
			: base(owner, replayableEnemyManager)
		{
			m_castedData = new ReplayableFollowerTrailBossData();
			m_currentReplayData = m_castedData;
			m_castedOwner = owner as FollowerTrailBoss;

			m_rigidbody = m_owner.GetComponent<Rigidbody>();
		}

		public override void DoUpdateRecording()
		{
			base.DoUpdateRecording();

			m_castedData.m_rigidbodyFrames.AddProgressFrame(
				RigidbodyKeyFrame.GenerateKeyFrameFor(m_currentReplayManager.currentTime, m_rigidbody),
				0.05f);
		}

		public override void DoUpdateReplaying()
		{
			base.DoUpdateReplaying();

			// Spawns are applied before velocities; both read the same currentTime.
			ReplayableFollowerTrailBossData.SpawnWeakPointKeyFrame.Apply(m_castedOwner, m_castedData.m_spawnWeakPointFrames.GetNextFrameOneShot(m_currentReplayManager.currentTime));
			RigidbodyKeyFrame.Apply(m_rigidbody, m_castedData.m_rigidbodyFrames.GetNextFrameProgress(m_currentReplayManager.currentTime));

			{
				float newReplayTime = m_currentReplayManager.currentTime;
				// Two updates with nearly equal replay time are treated as a pause. The flag makes
				// the stop and the restart each happen once per transition.
				if (Mathf.Approximately(m_lastReplayTime, newReplayTime))
				{
					if (!m_stoppedTrail)
					{
						m_stoppedTrail = true;

						// Remembers the trail state so that a trail that was already off is not
						// switched on when time resumes.
						m_wasEmittingBeforeStop = m_castedOwner.c_trailTail.IsOn();
						if (m_castedOwner.c_trailTail.IsOn())
						{
							m_castedOwner.c_trailTail.StopEmitting();
						}
					}
				}
				else
				{
					if (m_stoppedTrail)
					{
						m_stoppedTrail = false;

						if (m_wasEmittingBeforeStop && !m_castedOwner.c_trailTail.IsOn())
						{
							m_castedOwner.c_trailTail.StartEmitting();
						}
					}
				}

				m_lastReplayTime = newReplayTime;
			}
		}

		protected override void SetReplayData(ReplayableEnemyData replayData)
		{
			base.SetReplayData(replayData);

			m_castedData = replayData as ReplayableFollowerTrailBossData;
		}

		/// <summary>
		/// Stores the spawn only while recording, so calls during replay do not duplicate events.
		/// </summary>
		public void RegisterSpawnWeakPoint(	Vector3 position, float delay)
		{
			if (IsRecording())
			{
				m_castedData.m_spawnWeakPointFrames.AddFrame(
					ReplayableFollowerTrailBossData.SpawnWeakPointKeyFrame.Generate(m_currentReplayManager.currentTime, position, delay)	);
			}
		}
	}
}
