/*
 * Spawns copies of prefab at random points inside spawnArea at unitsPerSecond, each with a random
 * uniform scale between minScale and maxScale.
 */
using UnityEngine;

public class TestSpawner : MonoBehaviour 
{
	public GameObject prefab;
	public BoxCollider spawnArea;
	public float unitsPerSecond = 1;

	public float minScale = 1;
	public float maxScale = 1;

	private float m_lastSpawnTime = -1;

	/// <summary>
	/// -1 means no limit; otherwise spawning stops once m_counter reaches this value.
	/// </summary>
	public int stopAfter = -1;
	private int m_counter;

	// Use this for initialization
	void Start () 
	{

	}

	void Update () 
	{
		if(stopAfter == -1 || m_counter < stopAfter)
		{
			float dt = Time.time - m_lastSpawnTime;

			// At most one spawn happens per frame, so rates above the frame rate are capped at the
			// frame rate.
			if(dt > 1f/unitsPerSecond)
			{
				Vector3 halfSize = spawnArea.bounds.extents;

				Vector3 center = transform.TransformPoint(spawnArea.center + new Vector3(Random.Range(-1f,1f)*halfSize.x, Random.Range(-1f,1f)*halfSize.y, Random.Range(-1f,1f)*halfSize.z) );

				GameObject go = Instantiate(prefab, center, transform.rotation);
				go.transform.localScale = Vector3.one * Random.Range(minScale, maxScale);

				m_lastSpawnTime = Time.time;

				m_counter++;
			}

		}
	}
}
