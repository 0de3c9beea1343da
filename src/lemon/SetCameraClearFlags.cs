/*
 * Sets a camera's clear flags in a single step, using public fields that can be changed before it
 * runs.
 */
using UnityEngine;
using System;

namespace lemon
{
	public class SetCameraClearFlags: Action
	{
		public Camera target;
		public CameraClearFlags clearFlag;

		public SetCameraClearFlags(Camera target, CameraClearFlags clearFlag)
		{
			this.target = target;
			this.clearFlag = clearFlag;
		}

		protected override ActionStatus Step()
		{
			target.clearFlags = clearFlag;
			return ActionStatus.Stopped;
		}
	}

}
