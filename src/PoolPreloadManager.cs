/*
 * Spreads pool preloading over frames. Pools register under a priority. While generateEnabled is
 * set, each Update first serves the pools added through AddPriorityPool and then scans the list
 * for the current stage, so at most one pool creates a batch per frame. A stage ends when none of
 * its pools creates anything. Stages run High, then Medium, then Low, after which generation stops
 * for good.
 */
using System.Collections.Generic;
using UnityEngine;

using lemon;

public class PoolPreloadManager : MonoBehaviour {
	
	static PoolPreloadManager ms_instance;

	List<InstancePoolManagerBase>[] m_poolLists;
    List<InstancePoolManagerBase> m_priorityPools = new List<InstancePoolManagerBase>();

	int generateInstancesEveryXFrames = 1;

	public bool showPreloadErrors = true;

	public enum PreloadPriority
	{
		NoPreload,
		Low,
		Medium,
        High,
		Count
	}

	PreloadPriority m_preloadStage = PreloadPriority.High;

	bool m_generateEnabled = false;
	bool m_finishedGenerating = false;

	int m_generatePoolIndex=0;
    int m_generatePriorityPoolIndex = 0;

	public bool generateEnabled {
		get { return m_generateEnabled;}
		set { m_generateEnabled = value;}
	}

	public static PoolPreloadManager Get()
	{
		return ms_instance;
	}
		
	void Awake(){
		ms_instance = this;
		Init ();
	}

	void Init(){

		int numPriorityStages = (int)PreloadPriority.Count;
		m_poolLists = new List<InstancePoolManagerBase>[numPriorityStages];
		for(int i=0; i<numPriorityStages; i++){
			m_poolLists[i] = new List<InstancePoolManagerBase>(8);
		}
	}

	/// <summary>
	/// Lists are indexed by the priority value. The NoPreload list is never scanned, because stages
	/// only visit High, Medium and Low.
	/// </summary>
	public void RegisterPool(InstancePoolManagerBase pool){
		int index = (int)pool.preloadPriority;
		m_poolLists[index].Add(pool);
	}

    public void AddPriorityPool(InstancePoolManagerBase pool)
    {
        m_priorityPools.Add(pool);
    }

	void Update () {
		if( m_generateEnabled && !m_finishedGenerating && Time.frameCount % generateInstancesEveryXFrames == 0){

            int count = m_priorityPools.Count;
            int initialI = m_generatePriorityPoolIndex;

            // The update clause leaves i at 0 and lowers count by one, which keeps count equal to
            // the list size after each RemoveAt. The index is then initialI % count: with 3 pools
            // and initialI 5, it visits index 2, then 1, then 0, dropping each pool that reports
            // no work.
            for (int i = 0; i < count; i--, count--, i++)
            {
                int index = (initialI + i) % count;
                m_generatePriorityPoolIndex++;

                InstancePoolManagerBase pool = m_priorityPools[index];
                int numInstances = pool.CreateNewInstancesPreload();

                if (numInstances > 0)
                {
                    //we've use our step, return
                    return;
                }

                m_priorityPools.RemoveAt(index);
            }

            bool needsGenerateInstances = false;
			List<InstancePoolManagerBase> list = m_poolLists[(int)m_preloadStage];

			int numPools = list.Count;
			int initialIndex = m_generatePoolIndex;

			for(int i=0; i<numPools; i++){
				// Round robin: with 3 pools and m_generatePoolIndex at 4, the scan starts at index
				// 1.
				int index = (initialIndex + i)%numPools;
				m_generatePoolIndex++;

				InstancePoolManagerBase pool = list[index];
				int numInstances = pool.CreateNewInstancesPreload();
				if(numInstances>0){
					needsGenerateInstances = true;
					break;
				}
			}

			if(!needsGenerateInstances){
				Debug.Log("Finished generating instances ("+m_preloadStage+"): "+ Time.realtimeSinceStartup);
                switch(m_preloadStage)
                {
                    case PreloadPriority.High: m_preloadStage = PreloadPriority.Medium; break;
                    case PreloadPriority.Medium: m_preloadStage = PreloadPriority.Low; break;
                    case PreloadPriority.Low: 
                        m_preloadStage = PreloadPriority.Count;
                        m_finishedGenerating = true; break;
                }
				m_generatePoolIndex = 0;
			}
		}
	}
}
