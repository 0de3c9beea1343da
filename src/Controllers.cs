/*
 * Keeps the most recently awakened Controllers component in a static field, exposed only through
 * the private Get.
 */
using UnityEngine;



public class Controllers : MonoBehaviour
{
	public const int maxNum = 5;

	//--------------------------------
	//-- Singleton
	void Awake()
	{
		ms_instance = this;
	}
	
	//--------------------------------
	private static Controllers ms_instance = null;
	private static Controllers Get()
	{
		return ms_instance;
	}
}
