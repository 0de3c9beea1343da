/*
 * Records and replays a ninja's movement decisions. Each path it chooses is stored as a one-shot
 * event while recording, and no per-update sampling is added. On replay, each path is handed back
 * to the ninja when its time comes. The ninja is paused while replay time stands still and resumed
 * when it moves.
 */
using UnityEngine;
using System.Collections.Generic;

namespace flatHeroes
{
	public class ReplayableNinja : ReplayableEnemy
	{
		private ReplayableNinjaData	m_castedData;
		private Ninja 				m_castedOwner;

		private float				m_lastReplayTime;
		/// <summary>
		/// Makes Pause and Resume fire once per transition, not on every update.
		/// </summary>
		private bool				m_hasPaused;

		public ReplayableNinja(Enemy owner, ReplayableEnemyManager replayableEnemyManager)
			: base(owner, replayableEnemyManager)
		{
			m_castedData = new ReplayableNinjaData();
			m_currentReplayData = m_castedData;
			m_castedOwner = owner as Ninja;
		}

		public override void DoUpdateRecording()
		{
			base.DoUpdateRecording();
		}

		public override void DoUpdateReplaying()
		{
			base.DoUpdateReplaying();
			// Paths are fed before the pause check, so a path due this update is set even when
			// time has stopped.
			ReplayableNinjaData.DecidedPathKeyFrame.Apply(m_castedOwner, m_castedData.m_decidedPathFrames.GetNextFrameOneShot(m_currentReplayManager.currentTime));
		
			{
				float newReplayTime = m_currentReplayManager.currentTime;
				// Replay time starts at 0, so a first update at time 0 already pauses the ninja.
				if (Mathf.Approximately(m_lastReplayTime, newReplayTime))
				{
					if (!m_hasPaused)
					{
						m_hasPaused = true;
						m_castedOwner.Pause();
					}
				}
				else
				{
					if (m_hasPaused)
					{
						m_hasPaused = false;
						m_castedOwner.Resume();
					}
				}

				m_lastReplayTime = newReplayTime;
			}
		}
		protected override void SetReplayData(ReplayableEnemyData replayData)
		{
			base.SetReplayData(replayData);

			m_castedData = replayData as ReplayableNinjaData;
		}

		/// <summary>
		/// Records only while recording, so paths chosen during replay are not stored again.
		/// </summary>
		public void RegisterDecidedPath(List<Vector3> path)
		{
			if (IsRecording())
			{
				m_castedData.m_decidedPathFrames.AddFrame(
					ReplayableNinjaData.DecidedPathKeyFrame.Generate(m_currentReplayManager.currentTime, path)	);
			}
		}
	}
}
