/*
 * Pools for repel particles and bullets; before deactivating an instance, after the base step,
 * each moves it far off to (1000, 1000, 0).
 */
using UnityEngine;

using lemon;

namespace flatHeroes
{
	public class AttackRepelParticlesPoolManager : InstancePoolManager<AttackRepelParticles>
	{
		protected override void BeforeDeactivate(AttackRepelParticles obj)
		{
			base.BeforeDeactivate(obj);
			obj.transform.position = new Vector3(1000, 1000, 0);
		}
	}
	
	public class BulletPoolManager : InstancePoolManager<Bullet>
	{
		protected override void BeforeDeactivate(Bullet obj)
		{
			base.BeforeDeactivate(obj);
			obj.transform.position = new Vector3(1000, 1000, 0);
		}
	}
}
