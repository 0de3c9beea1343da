/*
 * Drag handle for one wave spline point: Refresh copies its transform into the point, and
 * selecting it makes the owning wave rebuild.
 */
using UnityEngine;
using lemon;

[ExecuteInEditMode]
public class DrawableEnemyWaveSplinePoint : MonoBehaviour
{
	public DrawableEnemyWave waveOwner;
	public BezierSpline.BezierPoint point = new BezierSpline.BezierPoint(Vector3.zero);
	
	void Awake()
	{
		gameObject.layer = LayerMask.NameToLayer("EditorItem");
	}
	
	public void Refresh()
	{
		point.position = transform.position;
	}
	
	void OnDrawGizmos()
	{
		if(waveOwner != null)
		{
			// With no owner, the previous gizmo colour is kept.
			Gizmos.color = waveOwner.GetColor();
		}
		Gizmos.DrawCube(transform.position,Vector3.one*0.2f);
	}

	void OnDrawGizmosSelected()
	{
		Gizmos.color = Color.yellow;
		Gizmos.DrawWireCube(transform.position,Vector3.one*0.3f);

		waveOwner.Refresh();

	}
}
