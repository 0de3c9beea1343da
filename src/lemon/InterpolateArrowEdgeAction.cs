using UnityEngine;

namespace lemon
{
	/// <summary>
	/// Interpolate arrow edge action. This action is in charge of updating and keeping the state of the interpolation
	/// to move the arrow edges
	/// </summary>
	public class InterpolateArrowEdgeAction : FloatInterpolation {

		//Holds the arrow that will be affected by the interpolation
		private Arrow m_target;

		//Defines the arrow edge (TOP or DOWN) that target will be affected
		private Vertical m_vertical;

		//Construnctor
		public InterpolateArrowEdgeAction (
			Arrow target, 
			Vertical vertical, 
			float start, 
			float end, 
			float time, 
			Ease style
		) 
			: base (start, end, time, style) 
		{
			m_target = target;
			m_vertical = vertical;
		}

		/// <summary>
		/// The edge is written once more on finish, so it holds the interpolation's final val.
		/// </summary>
		protected override void OnFinish() {
			base.OnFinish ();
			if (m_vertical == Vertical.Down) {
				m_target.downPos = val;
			} else {
				m_target.topPos = val;
			}
		}

		//Update the target state
		protected override ActionStatus Step() 
		{
			// base.Step advances val first, so the edge gets this frame's value.
			ActionStatus status = base.Step ();

			if (m_vertical == Vertical.Down) {
				m_target.downPos = val;
			} else {
				m_target.topPos = val;
			}
			return status;
		}

	}
}
