using UnityEngine;

public class EditorInfo : MonoBehaviour
{

	public static bool editorMode { get
		{ 
			#if UNITY_EDITOR
			return true;
			#else
			return false;
			#endif
		}
	}

	void Start ()
	{
		#if UNITY_EDITOR
		Destroy(this);
		#endif
	}
		
	void Update ()
	{		
		
	}
}
