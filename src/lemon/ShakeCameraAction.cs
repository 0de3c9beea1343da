/*
 * Starts a camera shake with the stored duration, speed and range on its step, then finishes
 * through the base Step, which returns Stopped.
 */
using lemon;
using flatHeroes;
using UnityEngine;

namespace lemon {
	class ShakeCameraAction : lemon.Action {
		/// <summary>
		/// Shared by every instance and never reset here. With trailerStageHowTo set, the first two
		/// steps across all instances skip the shake.
		/// </summary>
		static int numTimes = 0;

		float m_duration;
		float m_speed;
		float m_range;

		public ShakeCameraAction(float duration, float speed, float range) {
			m_duration = duration;
			m_speed = speed;
			m_range = range;
		}

		protected override lemon.ActionStatus Step()
		{

			if (!TestSettings.Get().trailerStageHowTo || numTimes > 1) {
				CameraManager.Get().ShakeCam (m_duration, m_speed, m_range);
			}

			numTimes++;
				
			return base.Step();
		}

		public override lemon.Action Clone()
		{
			return new ShakeCameraAction(m_duration, m_speed, m_range);
		}
	}
}
