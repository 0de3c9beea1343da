/*
 * Slides A out to the left and B in from the right over 0.4 s. The transforms and B's show action
 * are bound in SetSlides, because the interpolations are built with no target.
 */
using lemon;
using UnityEngine;

namespace lemon.slide
{
	public class SlideTransitionMoveAction : SlideTransitionAction
	{
		private PositionInterpolation m_moveOut, m_moveIn;
		private WrapAction m_showB;

		public SlideTransitionMoveAction()
		{
			float distance = 10.0f;
			m_moveOut = new PositionInterpolation(null, Vector3.zero, Vector3.left * distance, 0.4f, Ease.OutQuad);
			m_moveIn = new PositionInterpolation(null, Vector3.right * distance, Vector3.zero, 0.4f, Ease.OutQuad);

			// The wrapper lets the show action be replaced for each slide pair without rebuilding
			// the bring list.
			m_showB = new WrapAction();

			m_leaveSlideA.Add(m_moveOut);

			m_bringSlideB.Add(m_moveIn);
			m_bringSlideB.Add(m_showB);

			bringDelay = 0.0f;
		}

		public float time
		{
			get 
			{
				return m_moveIn.time;
			}

			set 
			{
				m_moveOut.time = value;
				m_moveIn.time = value;
			}
		}

		public Ease ease
		{
			get
			{
				return m_moveIn.ease;
			}

			set
			{
				m_moveOut.ease = value;
				m_moveIn.ease = value;
			}
		}

		public override void SetSlides(Slide slideA, Slide slideB)
		{
			base.SetSlides(slideA, slideB);
			m_moveOut.target = slideA.transform;
			m_moveIn.target = slideB.transform;
			m_showB.action = slideB.Show();
		}

		public void SetDistance(Vector3 distance)
		{
			// Both moves share one offset. For example, a distance of (0, 5, 0) moves A from the
			// origin to (0, 5, 0) while B enters from (0, -5, 0).
			m_moveOut.Set(Vector3.zero, distance);
			m_moveIn.Set(-distance, Vector3.zero);
		}
	}

}
