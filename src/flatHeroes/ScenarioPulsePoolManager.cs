/*
 * Pools ScenarioPulse objects: each new one is initialised once, a released one is parked off to
 * the side under the manager, and a reused one is reset.
 */
using UnityEngine;

namespace flatHeroes
{
	public class ScenarioPulsePoolManager : InstancePoolManager<ScenarioPulse>
	{
		protected override void InitObject (ScenarioPulse newObject)
		{
			base.InitObject (newObject);
			newObject.Init ();
		}

		protected override void BeforeDeactivate(ScenarioPulse obj)
		{
			base.BeforeDeactivate(obj);
			// Parked pulses sit far outside the play area until reused.
			obj.transform.position = new Vector3 (1000f, 1000f, 0f);
			obj.transform.parent = this.transform;
		}

		protected override void BeforeActivate (ScenarioPulse obj)
		{
			obj.Reset ();
		}
	}
}
