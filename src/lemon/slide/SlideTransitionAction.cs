/*
 * Serves as the base for slide transitions. The leave list starts immediately, while the bring
 * list starts after bringDelay, both inside one parallel list. Subclasses fill the two lists.
 * SetSlides must be called before Execute. OnStart activates slide B and starts A's hide and B's
 * show.
 */
using UnityEngine;
using lemon;

namespace lemon.slide
{
	public abstract class SlideTransitionAction : ActionParallelList
	{
		public Slide slideA, slideB;
		protected ActionParallelList m_leaveSlideA;
		protected ActionParallelList m_bringSlideB;
		private DelayedAction m_bringDelay;

		public SlideTransitionAction()
		{
			m_leaveSlideA = new ActionParallelList();
			m_bringSlideB = new ActionParallelList();
			// The delay wraps the bring list so bringDelay can be changed after construction.
			m_bringDelay = new DelayedAction(m_bringSlideB, 0.0f);
			Add(m_leaveSlideA);
			Add(m_bringDelay);
		}

		public float bringDelay
		{
			get
			{ 
				return m_bringDelay.delayTime;
			}
			set
			{
				m_bringDelay.delayTime = value;
			}
		}

		public virtual void SetSlides(Slide slideA, Slide slideB)
		{
			this.slideA = slideA;
			this.slideB = slideB;
		}

		protected override void OnStart()
		{
			DebugTools.Assert(slideA != null && slideB != null, "SetSlides need to be called beforie use the action");
			slideB.gameObject.SetActive(true);
			slideA.Hide().Execute();
			slideB.Show().Execute();
			base.OnStart();
		}

		protected override void OnFinish()
		{
			// Slide A is deactivated only once every child action has finished.
			slideA.gameObject.SetActive(false);
			base.OnFinish();
		}
	}
}
