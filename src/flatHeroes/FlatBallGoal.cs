/*
 * Goal trigger that counts volleyball hits. Each ball entering adds a point, flashes the goal's
 * material and makes the ball explode and reset. Start builds the flash sequence; Restart clears
 * the count and restores the special color.
 */
using UnityEngine;
using lemon;

namespace flatHeroes
{
	public class FlatBallGoal : LemonObject
	{
		private int m_pointScored;
		private ActionList m_slowMoAction;
		private ActionList m_goalFeedback;

		private ColorMaterialInterpolation m_blendToRed;
		private ColorMaterialInterpolation m_blendToWhite;

		public int pointsScored { get { return m_pointScored; } }

		void Start ()
		{
			m_slowMoAction = new ActionList();
			m_slowMoAction.Add(new MultiplyTimeAction(this, 0.1f));
			m_slowMoAction.Add(new WaitAction(0.1f));
			m_slowMoAction.Add(new FinishTimeMultiplierAction(this));

			// The target color and zero duration set here are replaced by Set in GoalFeedback
			// before each run, and the start value is read from the material's current color.
			m_blendToRed = new ColorMaterialInterpolation(GetComponent<Renderer>().material, Color.red, 0.0f, Ease.Linear);
			m_blendToRed.useCurrentValueAsStart = true;

			m_blendToWhite = new ColorMaterialInterpolation(GetComponent<Renderer>().material, Color.white, 0.0f, Ease.Linear);
			m_blendToWhite.useCurrentValueAsStart = true;

			m_goalFeedback = new ActionList();
			m_goalFeedback.Add(m_blendToRed);
			m_goalFeedback.Add(m_blendToWhite);
		}

		public void Restart ()
		{
			m_pointScored = 0;
			GetComponent<Renderer>().material.color = StyleManager.Get().GetSpecialColor();
		}

		private void OnTriggerEnter(Collider other)
		{
			if (other.CompareTag("VolleyBall"))
			{
				GoalFeedback();
				m_pointScored++;

				VolleyBall volleyBall = other.GetComponent<VolleyBall>();
				// This vector points from the ball toward the goal's center, and the ball gets it
				// normalized as its explosion direction.
				Vector3 normal = transform.position - other.transform.position;
				volleyBall.ExplodeAndReset(normal.normalized);
			}
		}


		private void GoalFeedback()
		{
			// The flash blends to the attack color in 0.1 s, then back to the special color in
			// another 0.1 s, for 0.2 s in all.
			m_blendToRed.Set(StyleManager.Get().GetAttackColor(-1), 0.1f, Ease.Explosion);
			m_blendToWhite.Set(StyleManager.Get().GetSpecialColor(), 0.1f, Ease.InSin);
			m_goalFeedback.Execute();
		}
	}
}
