/*
 * Sets one Behaviour's enabled flag in a single step.
 */
using UnityEngine;
using System;

namespace lemon
{
		public class ActivateScript : Action 
		{
			public Behaviour target;
			public bool active;


		public ActivateScript ( Behaviour target, bool active )
		{
			this.target = target;
			this.active = active;
		}


		protected override ActionStatus Step( )
		{
			target.enabled = active;
			return ActionStatus.Stopped;
		}

		}

}
