/*
 * Two pool managers, one for Attractor objects and one for BarsBossBar objects. Each frame, Update
 * first calls RemoveInstancesToRemove and then calls DoUpdate on every active instance in list
 * order. Activating an instance resets it. Deactivating one moves it to (1000,1000,0); the
 * attractor pool also reparents it under the manager.
 */
using UnityEngine;
using lemon;
using lemon.GameState;
using flatHeroes;

namespace flatHeroes{
	public class AttractorPoolManager : InstancePoolManager<Attractor>{
		protected override void BeforeDeactivate(Attractor obj){
			base.BeforeDeactivate(obj);
			obj.transform.position = new Vector3(1000,1000,0);
			// Unlike the bar pool, a returned attractor is reparented under this manager's
			// transform.
			obj.transform.parent = transform;
		}
		
		public void Update(){
			RemoveInstancesToRemove();
			
			for(int i = 0;i < m_instancesActive.Count;++i){
				m_instancesActive[i].DoUpdate ();
			}
		}
		
		protected override void BeforeActivate(Attractor obj){
			obj.Reset();
		}
	}
}

namespace flatHeroes{
	public class BarsBossBarPoolManager : InstancePoolManager<BarsBossBar>{
		protected override void BeforeDeactivate(BarsBossBar obj){
			base.BeforeDeactivate(obj);
			obj.transform.position = new Vector3(1000,1000,0);
		}
		
		public void Update(){
			RemoveInstancesToRemove();
			
			for(int i = 0;i < m_instancesActive.Count;++i){
				m_instancesActive[i].DoUpdate ();
			}
		}
		
		protected override void BeforeActivate(BarsBossBar obj){
			obj.Reset();
		}
	}
}
