using UnityEngine;
using lemon.flat;

/// <summary>
/// Empty Shape subclass.
/// </summary>
public class circleLines : Shape 
{

	// Use this for initialization
	void Start () 
	{
	


	}
	
	// Update is called once per frame
	void Update () 
	{

	}
}
