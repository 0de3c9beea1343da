/*
 * Pools TierBoss instances. Each Update removes queued instances and updates the active ones. A
 * deactivated boss is parked at (1000, 1000, 0) without reparenting, and an activated one is
 * reset.
 */
using UnityEngine;

namespace flatHeroes
{
	public class TierBossPoolManager : InstancePoolManager<TierBoss>
	{
		override protected void BeforeDeactivate(TierBoss obj)
		{
			base.BeforeDeactivate (obj);
			
			obj.transform.position = new Vector3(1000, 1000, 0);
		}

		public void Update()
		{
			RemoveInstancesToRemove();
			for(int i = 0; i < m_instancesActive.Count; i++)
			{
				m_instancesActive[i].DoUpdate();
			}
		}

		protected override void BeforeActivate (TierBoss obj)
		{
			obj.Reset ();
		}
	}
}
