/*
 * Animates only the Y of a PlayerMovement's stickyOffset with the base float interpolation,
 * keeping X and Z. Each step writes the current value and the finish writes the exact end value.
 * The constructor without a start reads the current Y when the action starts, not when it is
 * built.
 */
using System;
using UnityEngine;

namespace flatHeroes
{
	public class PlayerStickyOffsetYInterpolation : lemon.FloatInterpolation
	{
		public PlayerMovement target;
		public bool useCurrentValueAsStart;

		public PlayerStickyOffsetYInterpolation(PlayerMovement target, float start, float end, float time, lemon.Ease style) : base(start, end, time, style)
		{
			useCurrentValueAsStart = false;
			this.target = target;
		}

		public PlayerStickyOffsetYInterpolation(PlayerMovement target, float end, float time, lemon.Ease style) : base(0.0f, end, time, style)
		{
			useCurrentValueAsStart = true;
			this.target = target;
		}


		protected override void OnStart()
		{
			if (useCurrentValueAsStart)
			{
				m_start = target.stickyOffset.y;
			}
		}

		protected override void OnFinish()
		{
			base.OnFinish();
			// This guarantees the final Y equals end even when the last step's value fell short of
			// it.
			target.stickyOffset = new Vector3(target.stickyOffset.x, end, target.stickyOffset.z);
		}

		protected override lemon.ActionStatus Step()
		{
			lemon.ActionStatus status = base.Step();
			target.stickyOffset = new Vector3(target.stickyOffset.x, val, target.stickyOffset.z);

			return status;
		}

		public override lemon.Action GenerateInverse()
		{
			lemon.Ease ease = lemon.Easings.GetOpposite(m_ease);
			// The inverse swaps start and end and uses the opposite ease. It always uses the
			// explicit-start constructor, so it replays from this action's end rather than
			// re-reading the current offset.
			PlayerStickyOffsetYInterpolation inverseAction = new PlayerStickyOffsetYInterpolation(target, m_end, m_start, GetTime(), ease);
			inverseAction.CopyAttributes(this);
			return inverseAction;
		}

    }
}
