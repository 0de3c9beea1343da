/*
 * Pools TrialTarget instances. Each Update removes queued instances and updates the active ones. A
 * deactivated target is parked at (1000, 1000, 0) under this pool, and an activated one is reset.
 */
using UnityEngine;

namespace flatHeroes
{
	public class TrialTargetPoolManager : InstancePoolManager<TrialTarget>
	{
		
		override protected void BeforeDeactivate(TrialTarget obj)
		{
			base.BeforeDeactivate (obj);
			
			obj.transform.position = new Vector3(1000, 1000, 0);
			obj.transform.parent = transform;
		}
		
		public void Update()
		{
			RemoveInstancesToRemove();
			for(int i = 0; i < m_instancesActive.Count; i++)
			{
				m_instancesActive[i].DoUpdate();
			}
		}
		
		protected override void BeforeActivate(TrialTarget obj)
		{
			obj.Reset();
		}
	}
}
