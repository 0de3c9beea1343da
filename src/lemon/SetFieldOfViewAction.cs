/*
 * Sets a camera's field of view in a single step, using public fields that can be changed before
 * it runs.
 */
using UnityEngine;
using System;

namespace lemon
{
	public class SetFieldOfViewAction : Action
	{
		public Camera target;
		public float fieldOfView;

		public SetFieldOfViewAction( Camera target, float fieldOfView )
		{
			this.target = target;
			this.fieldOfView = fieldOfView;
		}

		protected override ActionStatus Step()
		{
			target.fieldOfView = this.fieldOfView;

			return ActionStatus.Stopped;
		}
	}
}
