/*
 * Sets a GameObject active or inactive in a single step. Its inverse applies the opposite state to
 * the same object.
 */
using UnityEngine;
using System;

namespace lemon
{
	public class ActivateGameObject : Action 
	{
		public bool active;
		public GameObject target;

		public ActivateGameObject ( GameObject target, bool active )
		{
			this.target = target;
			this.active = active;
		}

		protected override ActionStatus Step( )
		{
			target.SetActive (active);
			return ActionStatus.Stopped;
		}

		public override Action GenerateInverse()
		{
			var action = new ActivateGameObject( target, !active);
			action.CopyAttributes (this);
			return action;
		}

	}

}
