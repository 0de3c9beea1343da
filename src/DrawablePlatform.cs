/*
 * Edits one platform. LoadValues places the object from a PlatformSave, and each gizmo pass writes
 * the position, length and a snapped up direction back into that save before drawing a bar.
 */
using UnityEngine;
using flatHeroes;

[ExecuteInEditMode]
public class DrawablePlatform : MonoBehaviour
{
	public PlatformSave platformSave = new PlatformSave();

	void Awake()
	{
		gameObject.layer = LayerMask.NameToLayer("EditorItem");
	}

	public void LoadValues(PlatformSave newPlatformSave)
	{
		platformSave = newPlatformSave;

		// initialize transform basics
		transform.position = platformSave.position;
		Quaternion newRot = Quaternion.LookRotation(Vector3.forward,platformSave.upVector);
		transform.rotation = newRot;
		transform.localScale = Vector3.one*platformSave.length;
	}

	void OnDrawGizmos()
	{
		float x = transform.up.x; 
		float y = transform.up.y;

		// special case where vector's length is too small: reset it
		if(Mathf.Abs(x) < 0.001f && Mathf.Abs(y) < 0.001f)
			y = 1;
		else
		{
			// Snaps up to one of eight directions. Up (0.9, 0.3) has ratio 3 and becomes (1, 0);
			// up (0.6, 0.5) has ratio 1.2, becomes (0.6, 0.6) and is normalized to 45 degrees.
			float ratio = Mathf.Abs(x/y);
			if(ratio > 2)
			{
				y = 0;
			}
			else if(ratio < 0.5f)
			{
				x = 0;
			}
			else{
				y = Mathf.Sign(y)* Mathf.Abs(x);
			}
		}
	
		// Built from the previously stored up vector, before it is overwritten below.
		Quaternion newRot = Quaternion.LookRotation(Vector3.forward,platformSave.upVector);
		platformSave.position = transform.position;
		platformSave.upVector = new Vector3(x,y,0).normalized;
		platformSave.length = transform.localScale.x;

		Gizmos.matrix = Matrix4x4.TRS(transform.position,newRot,Vector3.one);

		Gizmos.color = Color.white;
		Gizmos.DrawCube(Vector3.zero,new Vector3(platformSave.length*0.5f,0.1f,1));

	}

	void OnDrawGizmosSelected()
	{
		Gizmos.color = Color.yellow;
		Gizmos.DrawWireCube(transform.position,Vector3.one*0.3f);
	}


}
