/*
 * An enemy that spawns, rests while turning toward the closest player, and then dashes along a
 * path that bounces off walls and platforms. Before each dash, a separate preview trail traces
 * that path. DoUpdate drives a state machine. Off moves to Spawning, then to Resting, then to
 * Dashing, and each dash ends in either Resting again or Dying. StartDashing rebuilds
 * m_bouncingAction for every dash as one sequence: the preview runs first, then a wait, then the
 * real movement in parallel with the quad morph and the preview fade. While the ninja is resting
 * or dashing, a swept ray from the previous position catches players. During replay, the resting
 * timer, path computation and collisions are skipped, so a dash starts only through SetPath.
 */
using System.Collections.Generic;
using UnityEngine;
using lemon;

namespace flatHeroes
{
	public class Ninja : Enemy
	{
		/// <summary>
		/// Init copies this material for the preview trail rather than using it directly.
		/// </summary>
		public Material pathPreviewMaterial;
		/// <summary>
		/// Seconds spent resting between dashes. Reset starts the timer at half this value, so the
		/// first dash comes sooner.
		/// </summary>
		public float restingTime=.5f;
		
		public float injectionTime = 0.05f;
		public float timeBetweenBounces=0.1f;
		public float dashSpeed=1f;
		/// <summary>
		/// Number of sphere casts per path. A cast that hits nothing adds no point, so a path can
		/// hold fewer points than this.
		/// </summary>
		public int numBounces=5;
		/// <summary>
		/// Pause between the end of the preview and the start of the real dash.
		/// </summary>
		public float waitAfterPath = 0.5f;
		/// <summary>
		/// Once this many dashes have finished, ProcessDashing kills the ninja instead of resting
		/// again.
		/// </summary>
		public int numAttacks = 3;

		public float pathPreviewWidth=0.05f;

		/// <summary>
		/// Units per second for the preview marker. Each preview segment takes distance divided by
		/// this value.
		/// </summary>
		public float pathPreviewSpeed = 1;
		
		private PlayerStats m_currentTarget;

		/// <summary>
		/// Normal of the last surface hit in ComputePath. The final rotation of a dash points the
		/// ninja's up along it.
		/// </summary>
		private Vector3 m_lastSurfaceNormal;

		/// <summary>
		/// Holds bit masks built by shifting 1 by the layer index, not raw layer numbers.
		/// </summary>
		private int m_wallLayer;
		private int m_platformLayer;

		private float m_restingTimer;

		private int m_attacksPerformed;

		private ActionList m_bouncingAction = new ActionList();

		/// <summary>
		/// Local-space dash targets, visited in order. ComputePath fills this list, or SetPath
		/// replaces it.
		/// </summary>
		private List<Vector3> m_bouncingPoints;

		enum eNinjaState {
			Off,
			Spawning,
			Resting,
			Dashing,
			Dying
		};

		private eNinjaState m_state;
		
		//action for dying
		private ActionParallelList m_dyingAction;

		private ActionList m_spawnAction = new ActionList();

		/// <summary>
		/// Scale the spawn action grows to.
		/// </summary>
		private float m_defaultSize=0.15f;


		/// <summary>
		/// Lives beside the ninja under the same parent, not as its child, so it moves
		/// independently along the path.
		/// </summary>
		private GameObject m_pathPreviewer;
		private TrailTail m_pathPreviewerTrail;

		public Quadrilateral c_quad;

		/// <summary>
		/// Float interpolation that pushes its current value into UpdateQuadVertices on start, on
		/// every step and on finish, so the quad shape follows the value.
		/// </summary>
		private class UpdateQuadVerticesAction : FloatInterpolation
		{
			private Ninja m_ninja;

			public UpdateQuadVerticesAction(Ninja ninja, float start, float end, float time, Ease style) : base(start,end,time,style)
			{
				m_ninja=ninja;
			}

			protected override void OnStart ()
			{
				m_ninja.UpdateQuadVertices(val);
				base.OnStart ();
			}

			protected override ActionStatus Step ()
			{
				ActionStatus ret= base.Step ();
				m_ninja.UpdateQuadVertices(val);
				return ret;
			}

			protected override void OnFinish ()
			{
				m_ninja.UpdateQuadVertices(val);
				base.OnFinish();
			}
		}

		/// <summary>
		/// A single reused instance. Every use first stops it and calls Set before running it
		/// again.
		/// </summary>
		private UpdateQuadVerticesAction m_quadInterpolation;

		public TrailTail m_myTrail;

		/// <summary>
		/// Previous position, used as the origin of the swept collision ray.
		/// </summary>
		Vector3 m_lastPos;

		/// <summary>
		/// Emission states captured by Pause, so Resume restarts only the trails that were on.
		/// </summary>
		private bool m_wasMyTrailEmittingWhenStopped;
		private bool m_wasPathPreviewEmittingWhenStopped;

		public Ninja()
		{

		}

		override public void Init()
		{
				
			// NameToLayer gives a layer index. Shifting 1 by it gives the mask that SphereCast
			// expects.
			m_wallLayer = 1 << LayerMask.NameToLayer("WallLayer");
			m_platformLayer = 1 << LayerMask.NameToLayer("PlatformLayer");

			m_bouncingAction.name = "ninja bounce action";

			m_bouncingPoints = new List<Vector3>();

			m_dyingAction = new ActionParallelList();
			m_dyingAction.name = "ninja die action";

			m_pathPreviewer = new GameObject("PathPreviewer (Ninja)");

			m_pathPreviewerTrail = m_pathPreviewer.AddComponent(typeof(TrailTail)) as TrailTail;
			// Builds a new material from the assigned one, so this preview trail gets its own
			// instance.
			m_pathPreviewerTrail.SetMaterial(new Material(pathPreviewMaterial));
			m_pathPreviewerTrail.lifeTime = 60;
			m_pathPreviewerTrail.updateRate = TrailTailManager.UpdateRate.High;
			m_pathPreviewerTrail.startOn = false;

			m_pathPreviewerTrail.trailDirection = Vector3.up;

			m_pathPreviewerTrail.trailWidths = new float[1];
			m_pathPreviewerTrail.trailWidths[0] = pathPreviewWidth;
			m_pathPreviewerTrail.ClearTrail();
			m_pathPreviewerTrail.StopEmitting();

			// Sharing the ninja's parent makes the previewer's local coordinates match the
			// local-space bouncing points.
			m_pathPreviewerTrail.transform.parent = transform.parent;
			m_pathPreviewerTrail.trailAnchorParent = transform.parent;
			m_myTrail.trailAnchorParent = transform.parent;
		
			// Alpha 1 is the full quad shape. This needs c_quad to be assigned.
			UpdateQuadVertices(1);
		
			InitEnemyExplosion(1);
		
			// Created with a zero duration, because Set reconfigures it before every use.
			m_quadInterpolation = new UpdateQuadVerticesAction(this,0,0,0,Ease.Linear);
		
			// Spawn plays the anticipation first, then grows the scale from 0.01 to m_defaultSize
			// over 0.3 seconds.
			m_spawnAction.Add (GetAnticipationAction());
			m_spawnAction.Add (new ScaleInterpolation(transform,Vector3.one*.01f,Vector3.one * m_defaultSize,0.3f,Ease.InOutBackLight));
		
			base.Init();
			
		}

		override public void Reset()
		{
			base.Reset();
			
			m_state = eNinjaState.Off;
			
			// For example, with restingTime 0.5 the first dash starts after 0.25 seconds of
			// resting.
			m_restingTimer = restingTime * 0.5f;
			m_attacksPerformed=0;
			
			GetComponent<Renderer>().enabled=true;
			
			// A near-zero scale keeps the ninja invisible until the spawn action grows it.
			transform.localScale = Vector3.one*0.001f;
			m_bouncingAction.Stop();
			m_spawnAction.Stop();

			if(m_quadInterpolation!=null)
			{
				m_quadInterpolation.Stop();
			}
			
			if(c_quad)
			{
				// Alpha 0 collapses the quad to its resting shape.
				UpdateQuadVertices(0);
			}
			
			if(m_pathPreviewerTrail != null)
			{
				m_pathPreviewerTrail.ClearTrail();
				m_pathPreviewerTrail.StopEmitting();
			}

			m_myTrail.StopEmitting();

		}

		override public bool OnSpawn(float spawnedWithDelay)
		{
			// Seeds the ray origin so the first collision sweep does not start from a stale
			// position.
			m_lastPos = transform.localPosition;
		
			return base.OnSpawn(spawnedWithDelay);
		}
		
		protected override Action GetAppearSoundAction ()
		{
			return new SoundEffectPlayer.PlaySoundAction( m_gameManagersSet.soundEffectPlayer, SoundLibrary.EffectList.NinjaAppear, gameObject);
		}
		
		/// <summary>
		/// Per-frame driver. BasicUpdate always runs, but all state logic stops while hiding or
		/// frozen.
		/// </summary>
		public void DoUpdate()
		{
			BasicUpdate();
			
			if(m_hideAction.IsActive() || m_fronzen)
			{
				return; 
			}
			
			switch (m_state)
			{
			case eNinjaState.Off:
				// Spawning starts only once Init has created the quad action. The zero-duration
				// run snaps the quad to alpha 0.
				if(m_quadInterpolation!=null)
				{
					m_spawnAction.Execute();
					m_quadInterpolation.Set(0,0,0,Ease.Linear);
					m_quadInterpolation.ExecuteNow();
					m_state = eNinjaState.Spawning;
				}
			
				break;
				
			case eNinjaState.Spawning:
				if(m_spawnAction.isActive==false)
				{
					m_state = eNinjaState.Resting;
					m_myTrail.ShowTrailTail().Execute();
				}
			
				break;
				
			case eNinjaState.Resting:
				ProcessResting();
				break;
				
			case eNinjaState.Dashing:
				ProcessDashing();
				break;
				
			case eNinjaState.Dying:
				
				// Remove, which returns the ninja to the pool, waits until every death effect has
				// finished.
				if(m_dyingAction.IsActive() == false)
				{
					Remove();
				}
				break;
			}
			
			//check collisions here
			if(m_state!=eNinjaState.Dying && m_state!=eNinjaState.Off && m_state!=eNinjaState.Spawning)
			{	
				// Sweeps from the last position to the current one, so a fast dash cannot skip
				// over a player between frames. This runs only while resting or dashing.
				Vector3 rayDir = transform.position - m_lastPos;
				float distance = rayDir.magnitude;
		
				CastRays(rayDir,distance);

				m_lastPos = transform.position;
			}
			
		}

		/// <summary>
		/// Lerps each vertex between two shapes by alpha. At alpha 0, vertex 0 is (0.52, -0.1) and
		/// vertex 2 is (0, -0.02). At alpha 1, they become (0.4, -0.1) and (0, -0.58). Vertex 1
		/// stays at (0, 0.7) because both of its ends are equal.
		/// </summary>
		private void UpdateQuadVertices(float alpha)
		{
			float distInner=0.4f;
			float distOuter=0.8f;
			
			Vector3 offset = -Vector3.up*0.1f;

			Vector3[] newVerts = new Vector3[4];
			
			newVerts[0] = Vector3.Lerp(Vector3.right*distInner*1.3f,Vector3.right*distInner,alpha) + offset;
			newVerts[1] = Vector3.Lerp(Vector3.up*distOuter,Vector3.up*distOuter,alpha)+ offset;
			newVerts[2] = Vector3.Lerp(Vector3.up*distOuter*.1f,-Vector3.up*distOuter*.6f,alpha) + offset;
			newVerts[3] = Vector3.Lerp(-Vector3.right*distInner*1.3f,-Vector3.right*distInner,alpha) + offset;
		
			c_quad.vertices = newVerts;
		}

		private void SeekRotationToTarget()
		{
			m_currentTarget = FindClosestPlayer();
			
			if(m_currentTarget == null)
			{
				return;
			}
			
			Vector3 fwd = m_currentTarget.transform.position - transform.position;
			
			Quaternion dstRot = Quaternion.LookRotation(Vector3.forward,fwd.normalized);
			
			// With t = deltaTime*30, a 60 fps frame closes half the remaining angle.
			// Quaternion.Lerp clamps t at 1 on slow frames.
			transform.rotation =Quaternion.Lerp(transform.rotation,dstRot,Time.deltaTime*30);

		}

		
		private void ProcessResting ()
		{
			// While replaying, the timer does not advance, so no dash starts from here.
			if (replayableEnemy == null || !replayableEnemy.IsReplaying())
			{
				m_restingTimer+=Time.deltaTime;
	
				if(m_restingTimer >=restingTime)
				{
	
					m_restingTimer=0;
					m_attacksPerformed++;
					// The counter is incremented before the dash, so ProcessDashing compares it
					// against numAttacks once the dash ends.
					StartDashing();
				}
				else
				{
					SeekRotationToTarget();
				}
			}
		}
		
		void OnDisable()
		{
			// The previewer is not a child, so it has to be toggled by hand along with this
			// component.
			if (m_pathPreviewer != null)
			{
				m_pathPreviewer.SetActive (false);
			}
		}

		void OnEnable()
		{
			if (m_pathPreviewer != null)
			{
				m_pathPreviewer.SetActive (true);
			}
		}

		override protected Action SetupHideAction()
		{
			ActionParallelList paraList = new ActionParallelList ();

			paraList.Add (base.SetupHideAction());

			paraList.Add (m_myTrail.GenerateHideTrailTail(0.5f));

			paraList.Add (m_pathPreviewerTrail.GenerateHideTrailTail(0.5f));


			// Stops the bounce and death sequences first, then hides the body and both trails in
			// parallel.
			ActionList actionOrder = new ActionList ();
			actionOrder.Add (new StopAction(m_bouncingAction));
			actionOrder.Add (new StopAction(m_dyingAction));
			actionOrder.Add (paraList);

			return actionOrder;
		}
		
		public void SetPath(List<Vector3> path)
		{
			// The given list becomes the path by reference. Under replay, StartDashing skips
			// ComputePath and dashes along it unchanged.
			m_bouncingPoints=path;
			StartDashing ();
		}
		
		private void StartDashing()
		{

			m_state = eNinjaState.Dashing;
		
			
			if (replayableEnemy == null || !replayableEnemy.IsReplaying())
			{
				ComputePath ();
			}

			// Used when the path is empty: it faces the ninja toward the local origin.
			Vector3 nextTargetDir = -transform.localPosition;
			
			if(m_bouncingPoints.Count>0)
			{
				nextTargetDir= m_bouncingPoints[0] - transform.localPosition;
			}
			
			Vector3 startPos = transform.localPosition;
		
			Quaternion myRot = Quaternion.LookRotation(Vector3.forward,nextTargetDir);
	
			// The same ActionList is reused, so it is cleared before every rebuild.
			m_bouncingAction.Clear();
			m_bouncingAction.Add (new SetPositionAction(m_pathPreviewer.transform,startPos,true));

			m_bouncingAction.Add (new RotationInterpolation(m_pathPreviewer.transform,transform.rotation,myRot,0.03f,Ease.InOutSin));

			m_bouncingAction.Add (m_pathPreviewerTrail.ShowTrailTail());
		
			// The preview marker travels 0.01 along z from the dash points.
			float fwdOffset = 0.01f;
			Vector3 fwdOffsetVector = Vector3.forward * fwdOffset;
		
			for(int i=0;i<m_bouncingPoints.Count;i++)
			{
		
				float distance = Vector3.Distance(startPos,m_bouncingPoints[i]);

				// For example, a segment 2 units long at pathPreviewSpeed 1 takes 2 seconds.
				PositionInterpolation pathPreviewInterpolation = new PositionInterpolation(m_pathPreviewer.transform,startPos,m_bouncingPoints[i] + fwdOffsetVector,distance/pathPreviewSpeed,Ease.InOutSin);

				pathPreviewInterpolation.SetLocal(true);

				ActionParallelList parallelAction = new ActionParallelList();
					
				parallelAction.Add (pathPreviewInterpolation);

				parallelAction.Add (new ExecuteAction(new SoundEffectPlayer.PlaySoundAction( m_gameManagersSet.soundEffectPlayer, SoundLibrary.EffectList.NinjaPreview, gameObject)));
	
				m_bouncingAction.Add (parallelAction);
	
				if(i+1<m_bouncingPoints.Count)
				{
					Quaternion nextRot = Quaternion.LookRotation(Vector3.forward,m_bouncingPoints[i+1] - m_bouncingPoints[i]);
						
					m_bouncingAction.Add (new RotationInterpolation(m_pathPreviewer.transform,myRot,nextRot,0.03f,Ease.InOutSin));
						
					myRot=nextRot;
				}
	
				startPos = m_bouncingPoints[i] ;
			} 
	
			// Preview emission stops, then the ninja waits waitAfterPath seconds before moving.
			m_bouncingAction.Add (new StopTrailTail(m_pathPreviewerTrail,false));
			m_bouncingAction.Add (new WaitAction(waitAfterPath));
			
			float totalTimeToVelocityBounce = 0;

			// The second pass builds the real movement, again starting from the ninja's current
			// position.
			startPos = transform.localPosition;
			Quaternion currentRot = Quaternion.LookRotation(Vector3.forward,nextTargetDir);
			ActionList bounceOrder2 = new ActionList ();
			bounceOrder2.Add (new RotationInterpolation(transform,transform.rotation,currentRot,0.03f,Ease.InOutSin));
			

			for(int i=0;i<m_bouncingPoints.Count;i++)
			{
				float distance = Vector3.Distance(startPos,m_bouncingPoints[i]);
			
				// For example, 3 units at dashSpeed 1 takes 3 seconds.
				float totalTime = distance/dashSpeed;
			
				PositionInterpolation pos = new PositionInterpolation(transform,startPos,m_bouncingPoints[i],totalTime,Ease.InOutSin);
				pos.SetLocal(true);
			
				ActionParallelList parallelAction = new ActionParallelList();
				
				parallelAction.Add (pos);
				parallelAction.Add (new ExecuteAction(new SoundEffectPlayer.PlaySoundAction( m_gameManagersSet.soundEffectPlayer, SoundLibrary.EffectList.NinjaDash, gameObject)));

				bounceOrder2.Add (parallelAction);
			


				float rotationTime = 0.2f;
			
				if(i+1<m_bouncingPoints.Count)
				{
					Quaternion nextRot = Quaternion.LookRotation(Vector3.forward,m_bouncingPoints[i+1] - m_bouncingPoints[i]);
						
					bounceOrder2.Add (new RotationInterpolation(transform,currentRot,nextRot,rotationTime,Ease.InOutSin));
						
					currentRot=nextRot;
				}
				else
				{
					// The final turn points the ninja's up along the normal of the last surface it
					// hit.
					Quaternion lastRot = Quaternion.LookRotation(Vector3.forward,m_lastSurfaceNormal);
					
					bounceOrder2.Add (new  RotationInterpolation(transform,currentRot,lastRot,rotationTime,Ease.InOutSin));
				}

				bounceOrder2.Add(new WaitAction(timeBetweenBounces));
					
				startPos = m_bouncingPoints[i];
				
				// Sums the length of the whole dash so the preview fades out over it. For example,
				// two 1-second segments give 2 × (1 + 0.2 + 0.1) = 2.6 seconds.
				totalTimeToVelocityBounce += totalTime + rotationTime + timeBetweenBounces;
			}
		
			ActionParallelList addResumeActions = new ActionParallelList();
			
			// Stopped first because Resting may still be running this same instance in reverse.
			m_quadInterpolation.Stop();
			m_quadInterpolation.Set(0,1,0.2f,Ease.OutSin);
			addResumeActions.Add(m_quadInterpolation);
			
		
			addResumeActions.Add(bounceOrder2);

			addResumeActions.Add (m_pathPreviewerTrail.GenerateHideTrailTail(totalTimeToVelocityBounce));
			
			m_bouncingAction.Add (addResumeActions);
			
			m_bouncingAction.Execute();
			
			// Restarts the collision sweep from the dash start.
			m_lastPos=transform.localPosition;
		}
		
		private void ComputePath()
		{
			m_currentTarget = FindClosestPlayer();
			
			if(m_currentTarget == null)
			{
				return;
			}
			
			Vector3 startPoint = transform.localPosition;
			
			Vector3 bounceDir = -transform.localPosition;

			// The direction to the target is flattened to the XY plane before normalizing.
			bounceDir = m_currentTarget.transform.localPosition - transform.localPosition;
			bounceDir = new Vector3(bounceDir.x,bounceDir.y,0);
			bounceDir.Normalize();

			// Steps back half the ninja's scale. For example, a scale of 0.15 moves the start
			// 0.075 away from the target.
			startPoint -= bounceDir * transform.localScale.x*0.5f; // just in case, offset
			
			m_bouncingPoints.Clear();

			for(int i=0;i<numBounces;i++)
			{
				RaycastHit tempRayHit;
				
				// On a miss, neither startPoint nor bounceDir changes, so every remaining
				// iteration repeats the same cast and also misses.
				if(UnityEngine.Physics.SphereCast(startPoint,0.1f,bounceDir,out tempRayHit,Mathf.Infinity,m_wallLayer | m_platformLayer))
				{
					// The next cast starts 0.7 scale off the surface so it does not begin inside
					// the wall. The bounce point itself sits closer, at 0.2 scale.
					startPoint = tempRayHit.point + tempRayHit.normal*transform.localScale.x*0.7f;
				
					Vector3 bouncingPoint = tempRayHit.point + tempRayHit.normal*transform.localScale.x*0.2f;
					
					// The final point uses the farther offset, so the dash ends clear of the last
					// surface.
					if(i==numBounces-1)
					{
						
						bouncingPoint = startPoint;
					}
					
				
						m_bouncingPoints.Add(bouncingPoint);

					// Reflecting off the hit normal, then zeroing z, keeps every bounce in the XY
					// plane.
					bounceDir = Vector3.Reflect(bounceDir,tempRayHit.normal); 
				bounceDir =new Vector3(bounceDir.x,bounceDir.y,0);
				
					m_lastSurfaceNormal = tempRayHit.normal;
				}

			}
			
			if(replayableEnemy != null)
			{
				// Records the decided path so a replay can feed it back through SetPath.
				ReplayableNinja ninja = replayableEnemy as ReplayableNinja;
				ninja.RegisterDecidedPath(m_bouncingPoints);
			}
			
		}
		
		private void ProcessDashing()
		{

			// Acts only once the whole preview-and-dash sequence has finished.
			if(m_bouncingAction.IsActive()==false)
			{
				if(m_attacksPerformed>=numAttacks)
				{
					Die (null, -1, DieCause.Unknown);
				}
				else
				{
					
					m_state = eNinjaState.Resting;
					// Morphs the quad back from 1 to 0 over 40% of the rest time. For example, 0.2
					// seconds when restingTime is 0.5.
					m_quadInterpolation.Set (1,0,restingTime*0.4f,Ease.InOutSin);
					m_quadInterpolation.Execute();
				}


			}
			
		}

		void CastRays(Vector3 rayDir, float distance)
		{
			if (replayableEnemy != null && replayableEnemy.IsReplaying())
			{
				return;
			}
			
			RaycastHit[] hits;
			// RaycastAll returns every collider along the segment, with no order guaranteed, and
			// each one is processed.
			hits = UnityEngine.Physics.RaycastAll(m_lastPos, rayDir, distance);
			
			for (int i = 0; i < hits.Length; i++)
			{
				ProcessCollision(hits[i].collider, hits[i].point);
			}
		}
		
		//=====================================================================-
		// PROCESS ONE COLLISION AND ITS OWN RULES
		//=====================================================================-
		void ProcessCollision(Collider collider, Vector3 collisionPoint)
		{
			// If the player is attacking, the ninja dies. Otherwise, the player is hit and their
			// chunks are flung.
			if(collider.CompareTag(PlayerStats.playerTag))
			{
				m_currentTarget = collider.GetComponent<PlayerStats>();
				
				
				if(m_currentTarget.IsAlive())
				{
					if(m_currentTarget.c_attackCircle.IsAttacking())
					{
						Die (m_currentTarget, -1, DieCause.PlayerAttack);
					}
					else
					{
						m_currentTarget.Hit(PlayerStats.KillCause.Enemy);
						
						GameObject[] chunks = m_currentTarget.c_dieAndRespawn.chunks;	
						
						Vector3 jumpUpSpeed = transform.up*0.5f;
						
						for(int i=0;i<chunks.Length;i++)
						{
							Rigidbody chunkRigidbody = chunks[i].GetComponent<Rigidbody>();
							
							Vector3 chunkDir = (chunkRigidbody.transform.position - transform.position).normalized;
							
							// The sign of the dot product picks which side of the ninja each chunk
							// lies on. The chunk is pushed that way along the ninja's right at
							// speed 5, plus 0.5 along its up.
							chunkRigidbody.velocity = transform.right * Mathf.Sign(Vector3.Dot(chunkDir.normalized, transform.right)) * 5 + jumpUpSpeed;
							
						}
					}
				}
			}
		}
		
		public void Pause()
		{
			// Records trail state before stopping it, so Resume can restore it.
			m_wasMyTrailEmittingWhenStopped = m_myTrail.IsOn();
			
			if(m_myTrail.IsOn())
			{
				m_myTrail.StopEmitting();
			}



			m_wasPathPreviewEmittingWhenStopped=m_pathPreviewerTrail.IsOn();

			if(m_pathPreviewerTrail.IsOn())
			{
				m_pathPreviewerTrail.StopEmitting();
			}
			
			m_bouncingAction.Pause();
		}
		
		public void Resume()
		{
			if(m_wasMyTrailEmittingWhenStopped==true)
			{
				if(m_myTrail.IsOn() ==false)
				{
					m_myTrail.StartEmitting();
				}
			}

			if(m_wasPathPreviewEmittingWhenStopped==true)
			{
				if(m_pathPreviewerTrail.IsOn() ==false)
				{
					m_pathPreviewerTrail.StartEmitting();
				}
			}

			// Resume restarts a trail only if it was emitting at Pause and is not on now.
			m_bouncingAction.Resume();
		}
		
		public override void Die (PlayerStats player, int attackID, DieCause dieCause)
		{
			// Death is ignored while hiding or already dying, so the effects and sound play once.
			if(m_hideAction.IsActive())
			{
				return;
			}
			
			if(m_state==eNinjaState.Dying==true)
			{
				return;
			}
			
			base.Die(player,attackID, dieCause);
			
			m_state=eNinjaState.Dying;
			
			m_bouncingAction.Stop();
			
			Vector3 killPos=transform.position;
			float killForce=0;
			
			// With no killing player, the explosion centres on the ninja with zero force. A player
			// centres it on themselves with force 5.
			if(player != null)
			{
				killPos = player.transform.position;
				killForce=5;
			}
			
			m_dyingAction.Clear();
			
			m_dyingAction.Add (m_myTrail.GenerateHideTrailTail(0.1f));
			m_dyingAction.Add (m_pathPreviewerTrail.GenerateHideTrailTail(0.5f));

			m_dyingAction.Add (EnemyExplosionAction(killPos,killForce));
			// Hides the body. Reset turns the renderer back on for reuse.
			m_dyingAction.Add (new ActivateRenderer(GetComponent<Renderer>(),false));
		
			m_dyingAction.Execute();
		
		
			m_gameManagersSet.soundEffectPlayer.PlaySound( SoundLibrary.EffectList.NinjaDestroy, gameObject);
		}
		
		public override void SetColor(Color color)
		{
			base.SetColor(color);
			
			GetComponent<Renderer>().material.color = color;
		
			if (m_pathPreviewerTrail != null)
			{
				m_pathPreviewerTrail.SetMaterialColor(color);
			}
		
			m_myTrail.SetMaterialColor(color);
		}

		public override float GetAwesomeScore()
		{
			// Scores 2.5 while a dash sequence has been running for more than 1 accumTime unit.
			if(m_bouncingAction.isActive && m_bouncingAction.accumTime > 1) return 2.5f;
			else return base.GetAwesomeScore();
		}

		public override void Remove()
		{
			base.Remove();

			// Returns the instance to the Ninja pool after the base removal.
			InstancePoolManager<Ninja>.Get().AddInstanceToPool(this);
		}
		
	}
}
