/*
 * Pools Unity components cloned from m_prefab so they are reused rather than instantiated again.
 * Inactive objects sit on a stack. GetInstance pops one, cloning allocationSteps more when the
 * stack is empty, records it as active, runs BeforeActivate and enables it. AddInstanceToPool
 * disables an object at once but moves it back to the stack only in LateUpdate, while
 * AddInstanceToPoolNow does both immediately. On Start, a pool with a preload priority registers
 * with PoolPreloadManager, which calls CreateNewInstancesPreload in small batches until
 * optimalNumber clones exist.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using lemon;

public class InstancePoolManager<T> : InstancePoolManagerBase where T : Component {
	
	protected Stack<T> m_instancesInactive;
	protected List<T> m_instancesActive;
	protected List<T> m_instancesToRemove;

	public T m_prefab;

	//Precalent la quantitat objectes per evitar picos en els calls a new i intanciate
	public int allocationSteps = 8;
	public int preloadStepNumber = 4;

	public int optimalNumber = 128;

	int m_numInstancesGenerated = 0;

	protected InstancePoolManager(){
		// Field initializers run before this body, so these capacities come from optimalNumber's
		// initializer and not from any later assignment.
		m_instancesInactive = new Stack<T>(optimalNumber);
		m_instancesActive	= new List<T>(optimalNumber);
		m_instancesToRemove= new List<T>(optimalNumber);
		// Static fields are separate for each closed generic type, so Get on
		// InstancePoolManager<Platform> returns the last constructed pool of that type.
		ms_instance = this;
	}

	void Start() {
		Init ();
	}

	static InstancePoolManager<T> ms_instance;
	public static InstancePoolManager<T> Get(){
		return ms_instance;
	}

	protected virtual void Init(){
		if(preloadPriority != PoolPreloadManager.PreloadPriority.NoPreload)
			PoolPreloadManager.Get().RegisterPool(this);
	}
	protected virtual void InitObject(T newObject){
	}
	protected virtual void BeforeDeactivate(T obj){
	}
	protected virtual void BeforeActivate(T obj){
	}
	void CreateNewInstances(){
		CreateNewInstances(allocationSteps);
	}
	public override int CreateNewInstancesPreload(){
		// Example: with a target of 128, 126 generated and a step of 4, this gives 2. If runtime
		// allocations pushed the count past 128, the result is negative and is clamped to 0, which
		// tells the preload manager this pool is done.
		int toCreate = Mathf.Min(preloadStepNumber,optimalNumber-m_numInstancesGenerated);
		toCreate = Mathf.Max(toCreate,0);

		CreateNewInstances(toCreate);

		return toCreate;
		
	}
	void CreateNewInstances(int numInstances){
		
		for(int i=0; i<numInstances; i++){
			T newObject = Instantiate(m_prefab);
			newObject.transform.parent= transform;
			InitObject(newObject);
			AddInstanceToPoolNow(newObject);
			m_numInstancesGenerated++;
		}
	}
	
	public T GetInstance(){
		// Stack.Pop throws on an empty stack, so this relies on allocationSteps being positive.
		if(m_instancesInactive.Count==0)
            CreateNewInstances();
            
		
		T obj = m_instancesInactive.Pop();
		m_instancesActive.Add(obj);
		BeforeActivate(obj);
        obj.gameObject.SetActive (true);
        return obj;
	}
    public override GameObject GetInstanceObject()
    {
        return GetInstance().gameObject;
    }
    public override void AddInstanceObjectToPool(GameObject gameObject)
    {
        AddInstanceToPool(gameObject.GetComponent<T>());
    }
    public override void AddInstanceObjectToPoolNow(GameObject gameObject)
    {
        AddInstanceToPoolNow(gameObject.GetComponent<T>());
    }

	public void AddInstanceToPool(T obj){
        BeforeDeactivate(obj);
		obj.gameObject.SetActive (false);
		// The object stays in the active list and off the stack until LateUpdate, so it cannot be
		// handed out again during the same frame.
		m_instancesToRemove.Add(obj);
	}

	void AddInstanceToPoolNow(T obj){
        BeforeDeactivate(obj );
		obj.gameObject.SetActive (false);
		m_instancesInactive.Push(obj);
		m_instancesActive.Remove(obj);
	}

	public void LateUpdate(){
		RemoveInstancesToRemove();
	}

	protected void RemoveInstancesToRemove(){
		if(m_instancesToRemove.Count>0){
			for(int i=0; i<m_instancesToRemove.Count;i++){
				T obj = m_instancesToRemove[i];
				m_instancesActive.Remove(obj);
				m_instancesInactive.Push(obj);
			}
			m_instancesToRemove.Clear();
		}
	}

	public Action GenerateAddInstanceToPoolAction(T objectToAdd){
		return new AddInstanceToPoolAction<T>(this,objectToAdd);
	}

	public List<T> GetActiveInstances(){
		// Returns the live list itself, so callers see the pool's bookkeeping and can alter it.
		return m_instancesActive;
	}

}

public class AddInstanceToPoolAction<T>: Action where T:Component{
    InstancePoolManager<T> m_pool;
    T m_objectToAdd;

	public AddInstanceToPoolAction(InstancePoolManager<T> pool, T objectToAdd){
        m_pool = pool;
        m_objectToAdd = objectToAdd;
	}

	protected override ActionStatus Step (){
        m_pool.AddInstanceToPool(m_objectToAdd);
        return ActionStatus.Stopped;
    }
}

public abstract class InstancePoolManagerBase : MonoBehaviour
{
    public PoolPreloadManager.PreloadPriority preloadPriority;

    public abstract GameObject GetInstanceObject();
    public abstract void AddInstanceObjectToPool(GameObject gameObject);
    public abstract void AddInstanceObjectToPoolNow(GameObject gameObject);
    public abstract int CreateNewInstancesPreload();
}
