/*
 * Pool managers for particles, elastic circles and bullets. Each moves an instance to a fixed
 * distant point in BeforeDeactivate, after the base step. The points differ: (1000, -2000) for
 * circles, (1000, 1500) for awesome particles, and (1000, 1000) for the rest. Two pools also set
 * up instances in InitObject.
 */
using UnityEngine;
using lemon.flat;

namespace flatHeroes
{
	public class CollisionParticlesPoolManager : InstancePoolManager<CollisionParticles>
	{
		protected override void BeforeDeactivate(CollisionParticles obj)
		{
			base.BeforeDeactivate(obj);
			obj.transform.position = new Vector3(1000, 1000, 0);
		}
	}
	
	public class ExplosionParticlesPoolManager : InstancePoolManager<ExplosionParticles>
	{
		protected override void BeforeDeactivate(ExplosionParticles obj)
		{
			base.BeforeDeactivate(obj);
			obj.transform.position = new Vector3(1000, 1000, 0);
		}
	}
}

namespace lemon.flat
{
	public class ElasticCirclePoolManager : InstancePoolManager<CircleElastic>
	{
		protected override void BeforeDeactivate(CircleElastic obj)
	    {
	        base.BeforeDeactivate(obj);
	        obj.transform.position = new Vector3(1000, -2000, 0);
	    }
	    
	    /// <summary>
	    /// Gives a filled 32-segment circle with head radius 1 and tail radius 1.3. The tail
	    /// follows by Lerp with factor 14, set on the reference that is read after Init.
	    /// </summary>
	    protected override void InitObject(CircleElastic newObject)
	    {
	        newObject.numSegments = 32;
	        newObject.headRadiousOut = 1f;
	        newObject.headRadiousIn = 0f;
	        newObject.tailRadiousOut = 1.3f;
	        newObject.tailRadiousIn = 0f;
	        newObject.Init();
			newObject.tailRefenrece.mode = ElasticContraint.Mode.Lerp;
			newObject.tailRefenrece.followFactor = 14;
	    }
	}

	public class GettingAwesomeParticlePoolManager : InstancePoolManager<GettingAwesomeParticle>
	{
		protected override void BeforeDeactivate(GettingAwesomeParticle obj)
		{
			base.BeforeDeactivate(obj);
			obj.transform.position = new Vector3(1000, 1500, 0);
		}

		protected override void InitObject(GettingAwesomeParticle particle)
		{
			particle.Init();
		}
	}
}

namespace flatHeroes
{
	public class HarmlessBulletPoolManager : InstancePoolManager<HarmlessBullet>
	{
		protected override void BeforeDeactivate(HarmlessBullet obj)
		{
			base.BeforeDeactivate(obj);
			obj.transform.position = new Vector3(1000, 1000, 0);
		}
	}
}
