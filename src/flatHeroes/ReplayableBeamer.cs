/*
 * Plays back Beamer enemies like other enemies, and also pauses the Beamer while the replay clock
 * stands still and resumes it once the clock moves again.
 */
using System.Xml.Serialization;
using UnityEngine;

namespace flatHeroes
{
	public class ReplayableBeamer : ReplayableEnemy
	{
		Beamer m_castedOwner;
		float m_lastReplayTime;
		bool m_hasPaused;
		
		public ReplayableBeamer(Enemy owner, ReplayableEnemyManager replayableEnemyManager):base(owner, replayableEnemyManager)
		{
			m_castedOwner = owner as Beamer;
		}

		override public void DoUpdateReplaying()
		{
			base.DoUpdateReplaying();
			
			float currentTime = m_currentReplayManager.currentTime;
			// An unchanged time from one frame to the next means the clock is held, as during
			// PauseReplay or at a ReplayToTime limit.
			if (Mathf.Approximately(m_lastReplayTime, currentTime))
			{
				if (!m_hasPaused)
				{
					m_hasPaused = true;
					m_castedOwner.Pause();
				}
			}
			else if (m_hasPaused)
			{
				m_hasPaused = false;
				m_castedOwner.Resume();
			}
			m_lastReplayTime = currentTime;
		}
	}
}
