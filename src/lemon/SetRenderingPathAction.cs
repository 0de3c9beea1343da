/*
 * Sets a camera's rendering path in a single step, using public fields that can be changed before
 * it runs.
 */
using UnityEngine;
using System;

namespace lemon
{
	public class SetRenderingPathAction : Action
	{
		public Camera target;
		public RenderingPath renderingPath;

		public SetRenderingPathAction( Camera target, RenderingPath renderingPath )
		{
			this.target = target;
			this.renderingPath = renderingPath;
		}

		protected override ActionStatus Step()
		{
			target.renderingPath = this.renderingPath;
			return ActionStatus.Stopped;
		}
	}
}
