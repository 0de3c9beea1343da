/*
 * Sets a Collider's isTrigger flag to the stored value in one Step and returns Stopped.
 */
using UnityEngine;

namespace lemon
{
		public class SetTriggerAction : Action {
			public Collider target;
			public bool trigger; 

			public SetTriggerAction(Collider target, bool trigger)
			{
				this.target = target;
				this.trigger = trigger;
			}			
			
			protected override ActionStatus Step() 
			{
				target.isTrigger = trigger;
				return ActionStatus.Stopped;
			}
		}
}
