/*
 * Pools wave expansion effects, where InitObject makes each one grow from size zero to expandSize
 * over expandTime. It also appends a nested RecycleAction to the effect's expansion actions, with
 * a 2.0 second delay, so the effect is handed back to this same pool.
 */
using UnityEngine;

using lemon;

public class BulletRepelEffectPoolManager : InstancePoolManager<WaveExpansionEffect>
{
	public float expandSize = 0.6f;
	public float expandTime = 0.2f;

	private string m_prefabName = "circleExpansion";
	
	protected override void InitObject(WaveExpansionEffect newObject)
	{
		newObject.initialSize = 0f;
		newObject.expandSize	= expandSize;
		newObject.expandTime = expandTime;
		newObject.Init(m_prefabName);
		// The cast assumes Expand returns a parallel list; the recycle step is added to it, so it
		// runs alongside the expansion once its delay has passed.
		ActionParallelList effect = newObject.Expand(Vector3.zero) as ActionParallelList;
		RecycleAction recycleAction = new RecycleAction(newObject, this);
		recycleAction.SetDelay(2.0f);
		effect.Add(recycleAction);
	}

	public class RecycleAction : Action
	{
		private BulletRepelEffectPoolManager m_pool;
		private WaveExpansionEffect m_obj;

		public RecycleAction(WaveExpansionEffect obj, BulletRepelEffectPoolManager pool)
		{
			m_pool = pool;
			m_obj = obj;
		}

		/// <summary>
		/// Returning Stopped after the single call means the instance is added back to the pool
		/// once per run of the expansion.
		/// </summary>
		override protected ActionStatus Step()
		{
			m_pool.AddInstanceToPool(m_obj);
			return ActionStatus.Stopped;
		}
	}
}
