/*
 * Pools Targeter instances. Each Update removes queued instances and updates the active ones. A
 * deactivated Targeter is parked at (1000, 1000, 0) under this pool, and an activated one is
 * reset.
 */
using UnityEngine;

namespace flatHeroes
{
	public class TargeterPoolManager : InstancePoolManager<Targeter>
	{

		override protected void BeforeDeactivate(Targeter obj)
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

		protected override void BeforeActivate(Targeter obj)
		{
			obj.Reset();
		}
	}
}
