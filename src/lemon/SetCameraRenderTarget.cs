/*
 * Sets a camera's render texture in a single step; a null texture sends output to the screen.
 */
using UnityEngine;
using System;

namespace lemon
{
	public class SetCameraRenderTarget: Action
	{
		public Camera target;
		public RenderTexture targetTexture;

		public SetCameraRenderTarget(Camera target, RenderTexture targetTexture)
		{
			this.target = target;
			this.targetTexture = targetTexture;
		}

		protected override ActionStatus Step()
		{
			target.targetTexture = targetTexture;
			return ActionStatus.Stopped;
		}
	}

}
