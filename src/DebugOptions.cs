using UnityEngine;

/// <summary>
/// Empty placeholder component; Start does nothing, so adding it has no effect.
/// </summary>
public class DebugOptions : MonoBehaviour
{
	
	// Use this for initialization
	void Start ()
	{
	
	}
}
