/*
 * Marks a player position in the editor: the object goes on the EditorItem layer and shows a white
 * cube, outlined yellow when selected.
 */
using UnityEngine;
using flatHeroes;

[ExecuteInEditMode]
public class DrawablePlayerPosition : MonoBehaviour
{

	void Awake()
	{
		gameObject.layer = LayerMask.NameToLayer("EditorItem");
	}

	void OnDrawGizmos()
	{
		Gizmos.color = Color.white;
		Gizmos.DrawCube(transform.position,Vector3.one*0.29f);
	}

	void OnDrawGizmosSelected()
	{
		Gizmos.color = Color.yellow;
		Gizmos.DrawWireCube(transform.position,Vector3.one*0.3f);
	}
}
