/*
 * Shows and edits one enemy wave in the scene view. It draws the wave's spawn path or marker in a
 * colour picked per enemy type, and it keeps an ordered list of handle components whose positions
 * become the wave's spline. ReadPositions makes handles from an existing spline, and AddPoint
 * appends a handle as a child object. Refresh builds a new BezierSpline from the handle positions
 * and puts it on the spawner in place of the old one. Refresh runs whenever this object or one of
 * its handles is selected, so dragging handles changes the stored wave.
 */
using UnityEngine;
using flatHeroes;
using System.Collections.Generic;
using lemon;

[ExecuteInEditMode]
public class DrawableEnemyWave : MonoBehaviour
{
	/// <summary>
	/// Until this is assigned, drawing and Refresh skip all wave work; only the centre sphere is
	/// still drawn.
	/// </summary>
	public EnemyStage.EnemyWave wave;
	/// <summary>
	/// Handles in path order. The first handle may sit on this object itself, and the rest are
	/// children made by AddPoint.
	/// </summary>
	public List<DrawableEnemyWaveSplinePoint> splinePoints = new List<DrawableEnemyWaveSplinePoint>();

	void Awake()
	{
		gameObject.layer = LayerMask.NameToLayer("EditorItem");
	}


	void OnDrawGizmos()
	{
		// draw the line of the spline

		if(wave != null)
		{
		
			Gizmos.color = GetEnemyColor(wave.enemySpawner.enemyType);
			switch(wave.enemySpawner.spawnerType)
			{
			case EnemySpawner.eSpawnerType.SplineSpawner:
				// The path is sampled at t = i/100, so the last sample is t = 0.99. The first
				// segment starts at this object's position rather than at t = 0.
				int numPoints = 100;
				Vector3 prevPos = gameObject.transform.position;
				for(int i=0; i<numPoints; ++i)
				{
					Vector3 nextPos = wave.enemySpawner.spawnSpline.GetPositionAt(((float)i/numPoints));
					Gizmos.DrawLine(prevPos,nextPos);
					prevPos = nextPos;
				}

				// draw the points part
				int numControlPoints = wave.enemySpawner.pointsAlongSpline;
				for(int i=0; i<numControlPoints;++i)
				{
					// Markers run from t = 0 to t = 1 inclusive; for example, 5 points give t = 0,
					// 0.25, 0.5, 0.75 and 1.
					Vector3 pos = wave.enemySpawner.spawnSpline.GetPositionAt(((float)i/(numControlPoints-1)));
					Gizmos.DrawWireSphere(pos,0.06f);
				}
				break;
			case EnemySpawner.eSpawnerType.MultiplePoints:
				List< BezierSpline.BezierPoint> points = wave.enemySpawner.spawnSpline.GetBezierPoints();
				int pointCount = points.Count;

				Vector3 prevPointPos = gameObject.transform.position;
				for(int i=0;  i<pointCount; ++i)
				{
					Vector3 newPos = points[i].position;
					Gizmos.DrawLine(prevPointPos,newPos);
					prevPointPos = newPos;
				}
				break;
			case EnemySpawner.eSpawnerType.OneForEachPlayer:
				Gizmos.DrawWireCube(gameObject.transform.position,Vector3.one*0.4f);
				Gizmos.DrawWireCube(gameObject.transform.position,Vector3.one*0.5f);
				Gizmos.DrawWireCube(gameObject.transform.position,Vector3.one*0.6f);
				Gizmos.DrawWireCube(gameObject.transform.position,Vector3.one*0.7f);
				break;
			}
			// Unit-length line along the spawn up direction, drawn for every spawner type.
			Gizmos.DrawLine(transform.position,transform.position+ wave.enemySpawner.spawnUp.normalized);
		}
		Gizmos.DrawSphere(transform.position,0.2f);
	}

	void OnDrawGizmosSelected()
	{
		Gizmos.color = Color.yellow;
		Gizmos.DrawWireCube(transform.position,Vector3.one*0.5f);
		
		// Rebuilding on each selected gizmo pass keeps the spline in step with handles moved in
		// the editor.
		Refresh();
			
	}

	public void ReadPositions()
	{
		if(wave != null)
		{
			List<BezierSpline.BezierPoint> points = wave.enemySpawner.spawnSpline.GetBezierPoints();
			for(int i=0; i<points.Count; ++i)
			{
				// The first stored point is attached to this object and moves it there, so the
				// wave's own position starts the path. Later points get child handles, and each
				// one's default position is then overwritten with the stored position.
				if(i == 0)
				{
					DrawableEnemyWaveSplinePoint dp = gameObject.GetComponent(typeof(DrawableEnemyWaveSplinePoint)) as DrawableEnemyWaveSplinePoint;
					if(dp == null)
						dp = gameObject.AddComponent(typeof(DrawableEnemyWaveSplinePoint)) as DrawableEnemyWaveSplinePoint;

					dp.point = points[i];
					dp.waveOwner = this;
					splinePoints.Add(dp);
					transform.position = dp.point.position;
				}
				else
				{
					DrawableEnemyWaveSplinePoint dp = AddPoint();
					dp.point = points[i];
					dp.transform.position = dp.point.position;
				}
			}
		}
		Refresh();
	}

	public DrawableEnemyWaveSplinePoint AddPoint()
	{
		// A new handle goes 0.5 units toward negative x from the last handle's stored position, or
		// from this object when the list is empty.
		Vector3 leftPos = transform.position - Vector3.right*0.5f;
		if(splinePoints.Count > 0)
		{
			leftPos = splinePoints[splinePoints.Count-1].point.position - Vector3.right*0.5f;
		}
		GameObject go = new GameObject("splinePoint");
		DrawableEnemyWaveSplinePoint point = go.AddComponent(typeof(DrawableEnemyWaveSplinePoint)) as DrawableEnemyWaveSplinePoint;
		point.point = new BezierSpline.BezierPoint(leftPos);
		point.waveOwner = this;
		
		go.transform.parent = transform;
		go.transform.position = point.point.position;
		
		splinePoints.Add(point);
		return point;
	}

	public void Refresh()
	{
		if(wave != null)
		{
			switch(wave.enemySpawner.spawnerType)
			{
			case EnemySpawner.eSpawnerType.SplineSpawner:
				// Only these two spawner types rename the object; other types keep their current
				// name.
				name = "Wave(" + wave.enemySpawner.enemyType.ToString() + ")";
				break;
			case EnemySpawner.eSpawnerType.OneForEachPlayer:
				name = "OneEach(" + wave.enemySpawner.enemyType.ToString() + ")";
				break;
			}

			// if no spline points exist, create one
			if(splinePoints.Count == 0)
			{
				// The fallback handle goes on this object itself, at its current position.
				DrawableEnemyWaveSplinePoint dp = gameObject.AddComponent(typeof(DrawableEnemyWaveSplinePoint)) as DrawableEnemyWaveSplinePoint;
				dp.point = new BezierSpline.BezierPoint(gameObject.transform.position);
				dp.waveOwner = this;
				splinePoints.Add(dp);
			}
			// refresh all
			if(splinePoints.Count == 2)
			{
				splinePoints[0].point.noTangent = true;
				splinePoints[1].point.noTangent = true;
			}

			BezierSpline bezier = new BezierSpline();
			for(int i=0; i<splinePoints.Count; ++i)
			{
				// Handles whose objects were deleted compare equal to null; i-- stops the next
				// entry from being skipped after RemoveAt.
				if(splinePoints[i] == null)
				{
					splinePoints.RemoveAt(i--);
					continue;
				}
				splinePoints[i].Refresh();
				// Each handle first copies its transform into its point, then the fresh spline
				// gets that position and tangent flag.
				BezierSpline.BezierPoint pt = bezier.AddPoint(splinePoints[i].point.position);
				pt.noTangent = splinePoints[i].point.noTangent;
			}
			wave.enemySpawner.spawnSpline = bezier;
		}

	}

	public Color GetColor()
	{
		if(wave != null)
			return GetEnemyColor(wave.enemySpawner.enemyType);
		return Color.white;
	}

	/// <summary>
	/// Color times float scales alpha too, so Ninja's white*0.6 gives (0.6, 0.6, 0.6, 0.6) and
	/// draws translucent. Types not listed get grey, and all bosses share half-strength magenta.
	/// </summary>
	public static Color GetEnemyColor(Enemy.Type enemyType)
	{
		// unique color per enemy
		switch(enemyType)
		{
		case Enemy.Type.Missle:
			return Color.red;
		case Enemy.Type.Ghost:
			return Color.blue + Color.white*0.5f;
		case Enemy.Type.Swapper:
			return Color.yellow + Color.black*0.5f;
		case Enemy.Type.Rotor:
			return Color.cyan + Color.black*0.5f;
		case Enemy.Type.BounceJumper:
			return Color.red + Color.black*0.1f;
		case Enemy.Type.PlatformTrap:
			return Color.yellow + Color.red;
		case Enemy.Type.Stomper:
			return Color.magenta + Color.black*0.5f;
		case Enemy.Type.ShotgunMine:
			return Color.red + Color.white*0.8f;
		case Enemy.Type.Ninja:
			return Color.white*0.6f;
		case Enemy.Type.SuperBomb:
			return Color.black;
		case Enemy.Type.Javelin:
			return Color.yellow + Color.red*0.8f;
		case Enemy.Type.Shooter:
			return Color.blue + Color.red*0.8f;
		case Enemy.Type.TargetSurround:
			return Color.red + Color.blue*0.6f + Color.green*0.5f;
		case Enemy.Type.SegmentMine:
			return Color.red + Color.white*0.3f;
		case Enemy.Type.MinigunSquared:
			return Color.yellow + Color.white*0.5f;
		case Enemy.Type.Stretcher:
			return Color.yellow + Color.cyan*0.5f;
		case Enemy.Type.Beamer:
			return Color.magenta + Color.cyan*0.5f;
		case Enemy.Type.Jail:
			return Color.magenta + Color.green*0.5f;
		case Enemy.Type.Targeter:
			return Color.red + Color.yellow*0.5f;
		case Enemy.Type.SeekingMine:
			return Color.cyan + Color.yellow*0.5f;
		case Enemy.Type.Flocker:
			return Color.green + Color.red*0.8f;
		case Enemy.Type.PiercingArrows:
			return Color.green - Color.yellow*0.8f + Color.cyan*0.5f;
		case Enemy.Type.Gridder:
			return Color.red*0.8f + Color.cyan*0.2f + Color.gray*0.5f;
		case Enemy.Type.BubbleCell:
			return Color.green + Color.red*0.8f - Color.cyan*0.5f;
		case Enemy.Type.MiniArrow:
			return Color.red + Color.yellow*0.8f + Color.cyan*0.5f;	
		case Enemy.Type.CeilingBall:
			return Color.white + Color.blue*0.5f;	
		case Enemy.Type.HookingClaw:
			return Color.red +Color.cyan*0.5f;	
		case Enemy.Type.TrialTarget:
			return Color.white*0.8f;
		case Enemy.Type.StandStillTarget:
			return Color.green*0.8f;

		case Enemy.Type.SwapperBoss:
		case Enemy.Type.SuddenBombBoss:
		case Enemy.Type.FollowerTrailBoss:
		case Enemy.Type.BomberBoss:
		case Enemy.Type.HangingBoss:
		case Enemy.Type.DasherBoss:
		case Enemy.Type.TierBoss:
		case Enemy.Type.DashKnotBoss:
		case Enemy.Type.BombermanBoss:
		case Enemy.Type.BarsBoss:
			return Color.magenta*0.5f;
		}
		return Color.grey;
	}

	void OnDestroy()
	{

		// With the reference cleared, the null checks above treat the wave as absent.
		wave = null;
	}
}
