/*
 * Spins the object around its local z axis at speed degrees per second.
 */
using UnityEngine;

public class Rotate : MonoBehaviour {
	public float speed = 100f;

	void Start () {		
	}
	
	void Update () {
		this.transform.Rotate(0f, 0f, speed*Time.deltaTime);
	}
}
