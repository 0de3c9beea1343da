/*
 * Sets a camera's depth in a single step; cameras with a higher depth draw later.
 */
using UnityEngine;
using System;

namespace lemon
{
	public class SetCameraDephtOrder: Action
	{
		public Camera target;
		public int depth;

		public SetCameraDephtOrder(Camera target, int depth)
		{
			this.target = target;
			this.depth = depth;
		}

		protected override ActionStatus Step()
		{
			target.depth = depth;
			return ActionStatus.Stopped;
		}
	}

}
