/*
 * A boss enemy that dashes from wall to wall and platform to platform toward the nearest living
 * player and hurts players it touches. Something outside this class must call DoUpdate each frame.
 * DoUpdate drives a state machine: Init starts a one-second wait, Appearing switches to Seeking
 * when the wait ends, and Dying returns the boss to its TierBoss pool once the death animation
 * finishes. In Seeking, ProcessSeeking queues wait, dash and wait steps in m_attackAction, and
 * DashToDirection builds each dash. A strong dash also queues TriggerLoseHitPointAction, which
 * calls TriggerLoseHitPoint. That method either plays the hit explosion and costs one of three hit
 * points, or kills the boss.
 */
using UnityEngine;
using System.Collections.Generic;
using lemon;
using lemon.flat;
using lemon.GameState;
using flatHeroes;

namespace flatHeroes
{
	public class TierBoss : EnemyBoss {
		
		private enum State{
			Init,
			Appearing,
			Seeking,
			PreparingAttack,
			Attacking,
			Weak,
			Dying,
		}
		
		public float acceleration = 35f;
		
		/// <summary>
		/// Reset restores this starting value into m_currentHitPoints. The current value also
		/// scales the wait times in ProcessSeeking and the dash speed in DashToDirection, so the
		/// boss gets faster as it loses hit points.
		/// </summary>
		private int m_maxHitPoints = 3;
		private int m_currentHitPoints;
		private float m_defaultRadius = 0.25f;
		private float m_radiusMultiplier = 0.25f;
		private float m_speedOnHit = 10f;
		private float m_ballForce = 4f;
		
		private float m_weakTime = 15;
		private float m_weakTimeMultiplier = 3.5f;
		
		private float m_attackingTime = 5;
		private float m_attackingTimeMultiplier = 1.6f;
		
		private float m_bombTime = 1.8f;
		private float m_bombTimeMultiplier = 0.3f;
		
		private float maxSpeed = 2;
		public float angularAcceleration = 200; 
		public float angularAccelerationAvoidance = 500; 
		private float angularMaxSpeed = 30;
		private float friction = 2.5f;
		public float repellingForce = 50;
		
		private float minimumSeekTime = 0.5f;
		
		/// <summary>
		/// The player the boss aims at. ProcessSeeking replaces it when it is null or dead, and
		/// Reset clears it.
		/// </summary>
		private PlayerStats m_currentTarget;
		private float m_dynamicTargettingTimer;
		private float m_stateAccumTime;
		public float targetRadiousSqrt = 0.5f;
		public float targetTime = 0.3f;
		public float targetRadiousTimer;
		public float dashTime = 0.32f;
		
		/// <summary>
		/// Queue of wait, dash and wait steps built by ProcessSeeking. A new dash is planned only
		/// when this queue is no longer active.
		/// </summary>
		private DelayedAction m_attackAction;
		private float attackWaitTime = 0.8f;
		private float attackWaitTimeFactor = 0.9f;
		
				
		private CircleContour[] m_circleContourIn;
		private CircleContour[] m_circleContourOut;
		
		private QuadrilateralContour[] m_squareContourIn;
		private QuadrilateralContour[] m_squareContourOut;
		
		private Shape[] m_circleToSquare;
		
		private ActionParallelList m_explosionEffect;
		private int numExplosionContours = 3;
		
		private ActionList m_actionAnimation = new ActionList();
		
		/// <summary>
		/// Bitmasks built in Init for Physics casts. m_enemyLayer combines two layers, so casts
		/// masked with ~m_enemyLayer pass through both kinds of enemy.
		/// </summary>
		private int m_wallLayer;
		private int m_platformLayer;
		private int m_enemyLayer;
		private int m_playerLayer;
		
		private State m_state;
		
		/// <summary>
		/// Counts dashes planned since entering Seeking or since the last strong dash. The strong
		/// test needs it above 5, so the seventh planned dash is the earliest that can be strong.
		/// </summary>
		private int m_attackCounter;
		
		/// <summary>
		/// These three are written by DashToDirection when its cast hits a surface. ProcessSeeking
		/// reads them so it does not dash straight back along the same line.
		/// </summary>
		private Vector3 m_lastJumpDirection;
		private Vector3 m_lastJumpOrigin;
		private Vector3 m_lastJumpNormal;
		private float m_timer;
		
		public TrailTail c_trailTail;
		public CircleElastic m_circle;
		public Circle m_circleDie;
		
		/// <summary>
		/// Round-robin index into m_hitEffects: with 3 effects it goes 0, 1, 2, 0, so up to three
		/// impact effects can play at once.
		/// </summary>
		private int m_currentHitEffect;
		private int m_numHitEffects = 3;
		private CirclePieceToCirclePieces[] m_hitEffects;
		
		/// <summary>
		/// SetState sets this to 0 on entering Seeking, and PrepareAttack adds 1 to it. When it
		/// equals 3, that dash also scales the boss to 2.
		/// </summary>
		private int dashCombo;
		
		/// <summary>
		/// Builds the visual objects once: the elastic body circle, a hidden death circle, the
		/// layer masks, three pooled hit effects and three explosion shapes. base.Init runs only
		/// after all of these exist.
		/// </summary>
		public override void Init(){
			m_circle = CircleElastic.GenerateGameObject();
			m_circle.numSegments = 128;
			m_circle.headRadiousOut = m_defaultRadius;
			m_circle.headRadiousIn = 0.1f;
			m_circle.tailRadiousOut = 0.1f;
			m_circle.tailRadiousIn = 0.08f;
			m_circle.Init();
			m_circle.tailRefenrece.mode = ElasticContraint.Mode.DirectionIncercia
				;
			m_circle.tailRefenrece.followFactor = 12;
			m_circle.tailRefenrece.intertiaFactor = 0;
			
			m_circle.transform.parent = transform;
			m_circle.transform.ResetLocal();
			
			m_circleDie = Circle.GenerateGameObject();
			m_circleDie.numSegments = 128;
			m_circleDie.outRadius = m_defaultRadius;
			m_circleDie.inRadius = 0.1f;
			m_circleDie.Init();
			m_circleDie.transform.parent = transform;
			m_circleDie.transform.ResetLocal();
			m_circleDie.gameObject.SetActive(false);
			
			m_wallLayer = 1 << LayerMask.NameToLayer("WallLayer");
			m_platformLayer = 1 << LayerMask.NameToLayer("PlatformLayer");
			m_enemyLayer = (1 << LayerMask.NameToLayer("Enemy")) |
				(1 << LayerMask.NameToLayer("EnemyCollidesWithEnemies"));
			m_playerLayer = 1 << LayerMask.NameToLayer("Player");
			
			// Starts as a dummy action with zero delay, so m_attackAction is never null when
			// DoUpdate and ProcessSeeking check isActive.
			m_attackAction = new DelayedAction(Action.dummy, 0);
			
			m_hitEffects = new CirclePieceToCirclePieces[m_numHitEffects];
			for(int i = 0;i < m_numHitEffects; ++i){
				CirclePieceToCirclePieces hitEffect =
					CirclePieceToCirclePieces.GenerateGameObject();
				hitEffect.outRadius = m_circle.headRadiousOut;
				hitEffect.inRadius = m_circle.headRadiousIn;
				hitEffect.space = 4.3982296f;
				hitEffect.numPieces = 10;
				hitEffect.minCircleSizeFactor = 0.8f;
				hitEffect.maxCircleSizeFactor = 2.5f;
				hitEffect.minVeloctyImpulse = 1.5f;
				hitEffect.maxVeloctyImpulse = 2.5f;
				hitEffect.massFactor = 0.1f;
				hitEffect.Init();
				hitEffect.color = StyleManager.currentPalette.attack;
				hitEffect.gameObject.SetActive(false);
				
				m_hitEffects[i] = hitEffect;
				m_hitEffects[i].name = "dasher hit effect " + i;
			}
			
			
			
			//  Explosion effect
			m_circleContourIn = new CircleContour[numExplosionContours];
			m_circleContourOut = new CircleContour[numExplosionContours];
			
			m_squareContourIn = new QuadrilateralContour[numExplosionContours];
			m_squareContourOut = new QuadrilateralContour[numExplosionContours];
			
			m_circleToSquare = new Shape[numExplosionContours];
			
			m_explosionEffect = new ActionParallelList();
			m_explosionEffect.name = "Dasher Boss Explosion Effect";
			
			float time = 0.2f;
			float explosionDelay = 0.015f;
			
			Shader shader = Shader.Find("Transparent/Diffuse");
			
			// Per-ring scales: ring i uses m_inRadius[i] and m_outRadius[i], so ring 0 is scaled
			// 2.3 and 2.4.
			float[] m_inRadius = new float[]{ 2.3f, 1.1f, 0.5f };
			float[] m_outRadius = new float[]{ 2.4f, 1.2f, 0.6f };
			
			for(int i = 0;i < numExplosionContours;++i){   
				m_circleContourIn[i] = new CircleContour();
				m_circleContourIn[i].Init();
				m_circleContourIn[i].numSegments = 32;
				m_circleContourIn[i].radious = 0.4f;
				m_circleContourIn[i].transform.Rotate(Vector3.forward * 45.0f);
				m_circleContourIn[i].transform.localScale = Vector3.one * m_inRadius[i];
				
				m_circleContourOut[i] = new CircleContour();
				m_circleContourOut[i].Init();
				m_circleContourOut[i].numSegments = 32;
				m_circleContourOut[i].radious = 0.8f;
				m_circleContourOut[i].transform.Rotate(Vector3.forward * 45.0f);
				m_circleContourOut[i].transform.localScale = Vector3.one * m_outRadius[i];
				
				CircleContour squareIn = new CircleContour();
				squareIn.Init();
				squareIn.numSegments = 32;
				squareIn.radious = 1.2f;
				squareIn.transform.Rotate(Vector3.forward * 45.0f);
				squareIn.transform.localScale = Vector3.one * m_inRadius[i];
				
				CircleContour squareOut = new CircleContour();
				squareOut.Init();
				squareOut.numSegments = 32;
				squareOut.radious = 1.2f;
				squareOut.transform.Rotate(Vector3.forward * 45.0f);
				squareOut.transform.localScale = Vector3.one * m_inRadius[i];
				
				m_circleToSquare[i] = Shape.GenerateGameObject();
				m_circleToSquare[i].name = "explosion shape";
				m_circleToSquare[i].SetOutContours(m_circleContourOut[i], squareOut);
				m_circleToSquare[i].SetInContours(m_circleContourIn[i], squareIn);
				m_circleToSquare[i].gameObject.SetActive(false);
				m_circleToSquare[i].SetColor(StyleManager.currentPalette.attack);
				
				// Each shape is rotated 45·i degrees, giving 0, 45 and 90 degrees, so the three
				// squares do not line up.
				m_circleToSquare[i].transform.Rotate(Vector3.forward * 45.0f * i);
				m_circleToSquare[i].GetComponent<Renderer>().material.shader = shader;
				
				ActionParallelList action = new ActionParallelList();
				// Each ring blends from its circle contours to its square contours and fades its
				// material alpha to 0 over 0.2 s.
				action.Add(m_circleToSquare[i].GenerateBlendInterpolation(1, time, Ease.Explosion));
				action.Add(new ColorAlphaMaterialInterpolation(m_circleToSquare[i].GetComponent<Renderer>().material, 0, time, Ease.Explosion));
				
				// Start delays are random between 0 and 0.015·i seconds. Ring 0 always starts at
				// once; ring 2 waits up to 0.03 s.
				m_explosionEffect.AddWithDelay(action, UnityEngine.Random.Range(0, explosionDelay * i));
			}
			
			base.Init();
		}
		
		/// <summary>
		/// Prepares a pooled boss for reuse. The null guards on the visuals let it run whether or
		/// not Init has created them yet.
		/// </summary>
		public override void Reset(){
			base.Reset();
			
			m_state = State.Init;
			
			GetComponent<Collider>().enabled = true;
			
			// The body stays kinematic until the Init case in DoUpdate turns physics on.
			GetComponent<Rigidbody>().isKinematic = true;
			
			m_timer = 0;
			m_currentTarget = null;
			targetRadiousTimer = 0;
			
			m_stateAccumTime = 0;
			
			// Every sphere collider goes back to the default radius, because a strong dash
			// enlarges it to 1.5 times.
			SphereCollider[] cols = GetComponents<SphereCollider>();
			foreach(SphereCollider c in cols){
				c.radius = m_defaultRadius;
			}
			
			m_currentHitPoints = m_maxHitPoints;
			
			color = StyleManager.currentPalette.attack;
			
			
			
			// Seeding the last jump with the current position means the first dash takes the
			// sideways branch in ProcessSeeking, unless the boss has moved at least one unit since
			// Reset.
			m_lastJumpOrigin = transform.position;
			m_lastJumpDirection = transform.up;
			m_lastJumpNormal = transform.up;
			
			if(m_circle != null){
				m_circle.gameObject.SetActive(true);
				m_circle.color = StyleManager.currentPalette.attack;
			}
			if(m_circleDie != null){
				m_circleDie.gameObject.SetActive(false);
				m_circleDie.color = StyleManager.currentPalette.attack;
				m_circleDie.outRadius = m_defaultRadius;
				m_circleDie.inRadius = 0.1f;
			}
			if(m_hitEffects != null){
				for(int i = 0;i < m_numHitEffects; ++i){
					m_hitEffects[i].color = StyleManager.currentPalette.enemy;
				}
			}
		}
		
		/// <summary>
		/// Puts the explosion shapes back at their start before m_explosionEffect replays: active,
		/// at the boss position, blend 0, and inner and outer contours scaled to 0.25.
		/// </summary>
		private void ShuffleExplosionAction(){
			for(int i = 0;i < numExplosionContours;++i){
				m_circleToSquare[i].gameObject.SetActive(true);
				m_circleToSquare[i].blend = 0;
				m_circleToSquare[i].color = StyleManager.currentPalette.attack;
				
				m_circleToSquare[i].transform.position = transform.position;
				m_circleContourIn[i].transform.localScale = Vector3.one * 0.25f;
				m_circleContourOut[i].transform.localScale = Vector3.one * 0.25f;
			}
		}
		
		protected override Action GetAppearSoundAction(){
			return Action.dummy;
		}
		
		public override bool OnSpawn(float spawnedWithDelay){
			return base.OnSpawn(spawnedWithDelay);
		} 
		
		/// <summary>
		/// BasicUpdate runs even while enemies are hiding. The state machine and m_stateAccumTime
		/// are frozen during hiding because of the early return.
		/// </summary>
		public void DoUpdate(){
			if (!initialized)
				return;
			
			BasicUpdate();
			
			if(EnemyManager.HideAllAction.s_areEnemiesHiding){
				return;
			}
			
			
			switch (m_state) {
				case State.Init:
				// Turns physics on and starts a one-second wait in m_actionAnimation that serves
				// as the appear delay. The state is set directly, not through SetState, so
				// m_stateAccumTime is not reset here.
				GetComponent<Rigidbody>().isKinematic = false;
				m_actionAnimation.Stop();
				m_actionAnimation.Clear();
				m_actionAnimation.Add(new WaitAction(1));

				m_actionAnimation.Execute();
				
				m_circle.tailRefenrece.Reset();

				m_state = State.Appearing;
				break;
				case State.Appearing:
				if(!m_actionAnimation.isActive){
					SetState(State.Seeking);
				}
				break;
				case State.Seeking:
				ProcessSeeking();
				break;
				case State.PreparingAttack:
				PrepareAttack();
				break;
				case State.Attacking:
				if(!m_attackAction.isActive){
					SetState(State.PreparingAttack);
				}
				break;
				
				// Waits for the death animation started by TriggerLoseHitPoint, then Remove sends
				// the boss back to its pool.
				case State.Dying:
				if(!m_actionAnimation.isActive){
					Remove();
				}
				break;
			}
			
			m_stateAccumTime += Time.deltaTime;
		}
		
		/// <summary>
		/// Only Seeking has entry work: it clears the targeting timer, dashCombo and
		/// m_attackCounter. Every transition zeroes m_stateAccumTime.
		/// </summary>
		private void SetState(State state){
			m_state = state;
			
			switch(m_state){
				case State.Init:
				break;
				case State.Appearing:
				break;
				case State.Seeking:
				targetRadiousTimer = 0;
				dashCombo = 0;
				m_attackCounter = 0;
				break;
				case State.PreparingAttack:
				break;
				case State.Attacking:
				break;
				case State.Dying:
				break;
			}
			
			m_stateAccumTime = 0;
		}
		
		/// <summary>
		/// With line of sight, casts toward the target while ignoring players and enemies, then
		/// moves to the hit point over dashTime. Each call multiplies the queue's delay by 0.9, so
		/// the factor compounds from dash to dash. Without line of sight the boss goes back to
		/// Seeking.
		/// </summary>
		private void PrepareAttack(){
			
			if(CanISeePlayer()){
				RaycastHit rayHit;
				Vector3 posRay = m_currentTarget.transform.position - transform.position;
				posRay.Normalize();
				
				Physics.SphereCast(transform.position, 0.1f, posRay, out rayHit, float.PositiveInfinity, ~(m_playerLayer | m_enemyLayer));
				PositionInterpolation action = new PositionInterpolation(transform, rayHit.point, dashTime, Ease.Explosion);
				action.useCurrentValueAsStart = true;
				action.SetLocal(false);
				
				
				if(dashCombo == 3){
					ActionList actionList = new ActionList();
					actionList.Add(action);
					actionList.Add(new ScaleInterpolation(transform, 2, 0.2f, Ease.Explosion));
					
					m_attackAction.SetAction(actionList);
				}else{
					m_attackAction.SetAction(action);
				}
				m_attackAction.delayTime *= attackWaitTimeFactor;
				m_attackAction.Execute();
				
				++dashCombo;
				SetState(State.Attacking);
			}else{
				SetState(State.Seeking);
			}
		}
		
		private void ProcessSeeking(){
			// Retargets only when there is no target or it has died, so the boss keeps chasing one
			// player while that player lives.
			if(m_currentTarget == null || !m_currentTarget.IsAlive()){
				m_currentTarget = FindClosestPlayer();
			}
			
			// Plans a dash only when no animation and no queued dash is running, and a target
			// exists. For example, the 1.5 s wait after taking a hit blocks new dashes.
			if( !m_actionAnimation.isActive && !m_attackAction.isActive && m_currentTarget != null){
				bool isStrong = false;

				Vector3 posRay = m_currentTarget.transform.position - transform.position;
				posRay.Normalize();
				// If the player lies within 60° of the last jump direction (dot > 0.5), or the
				// boss is less than one unit from where it last jumped, the boss slides along the
				// surface it hit instead. Example with last normal (0,1,0) and last direction
				// (0,1,0): Cross(forward, normal) = (-1,0,0), whose dot with the direction is 0,
				// so it is kept. Adding half the normal gives (-1,0.5,0), normalized.
				if(Vector3.Dot(posRay, m_lastJumpDirection) > 0.5f ||
					(transform.position - m_lastJumpOrigin).sqrMagnitude < 1){
					posRay = Vector3.Cross(Vector3.forward, m_lastJumpNormal);
					// Flips the tangent so it points the same way as the last jump, which
					// continues the motion instead of reversing it.
					if(Vector3.Dot(posRay, m_lastJumpDirection) < 0){
						posRay = -posRay;
					}
					posRay += m_lastJumpNormal * 0.5f;
					posRay.Normalize();
				}else{
					RaycastHit rayHit;
					if(Physics.SphereCast(transform.position, 0.1f, posRay, out rayHit, float.PositiveInfinity, ~m_enemyLayer)){
						if(rayHit.collider.CompareTag("Platform")){
							Platform platform = rayHit.collider.gameObject.GetComponent("Platform") as Platform;
							Transform platformTransform = platform.transform;
							// The platform ends are computed from localScale.x. The boss aims two
							// collider radii past whichever end is nearer the hit point. Example:
							// a platform at the origin with right = (1,0,0), localScale.x = 4 and
							// radius 0.25 has ends at x = 2 and x = -2, so the aim point is x =
							// 2.5 or x = -2.5.
							Vector3 leftPivot = platformTransform.position + platformTransform.right *
								platformTransform.localScale.x * 0.5f;
							Vector3 rightPivot = platformTransform.position - platformTransform.right *
								platformTransform.localScale.x * 0.5f;
							
							float radious = GetComponent<SphereCollider>().radius;
							
							if((rayHit.point - leftPivot).sqrMagnitude < (rayHit.point - rightPivot).sqrMagnitude){
								Vector3 pivot = leftPivot + platformTransform.right * radious * 2;
								posRay = pivot - transform.position;
							}else{
								Vector3 pivot = rightPivot - platformTransform.right * radious * 2;
								posRay = pivot - transform.position;
							}
						}else if(rayHit.collider.CompareTag(PlayerStats.playerTag) && m_attackCounter > 5){
							isStrong = true;
						}
					}
				}
				
				m_attackAction.Clear();
				if(isStrong){
					// A strong dash enlarges the collider to 0.375 and restarts the counter; any
					// other dash restores 0.25.
					float radious = m_defaultRadius * 1.5f;
					GetComponent<SphereCollider>().radius = radious;
					m_attackCounter = 0;
				}else{
					GetComponent<SphereCollider>().radius = m_defaultRadius;
				}
				// Waits shrink as hit points drop: at 3 hit points, 0.36 s before and 0.32 s after
				// the dash; at 1 hit point, 0.22 s both times.
				m_attackAction.Add(new WaitAction(0.15f + 0.07f * m_currentHitPoints));
				m_attackAction.Add(DashToDirection(posRay, isStrong));
				if(isStrong){
					// After a strong dash the boss itself loses a hit point through
					// TriggerLoseHitPoint.
					m_attackAction.Add(new TriggerLoseHitPointAction(this, m_currentTarget));
				}
				m_attackAction.Add(new WaitAction(0.17f + 0.05f * m_currentHitPoints));
				m_attackAction.Execute();
				
				++m_attackCounter;
			}
		}
		
		/// <summary>
		/// The direction is flattened to the XY plane. The cast checks only walls and platforms,
		/// with 0.3 of the collider radius. If nothing is hit, the returned list is empty and the
		/// boss does not move.
		/// </summary>
		private Action DashToDirection(Vector3 direction, bool isStrong){
			direction = new Vector3(direction.x, direction.y, 0);
			direction.Normalize();

			ActionParallelList parallelList = new ActionParallelList();
			
			float radious = GetComponent<SphereCollider>().radius;
			RaycastHit rayHit;
			if( Physics.SphereCast(transform.position, radious * 0.3f, direction, out rayHit, float.PositiveInfinity, m_wallLayer | m_platformLayer) ){
				// Duration grows with distance and with hit points. At 3 hit points and a 4-unit
				// cast distance: (0.05 + 0.045) × 4 = 0.38 s.
				float dashTime = (0.05f + 0.015f * m_currentHitPoints) * rayHit.distance;

				m_lastJumpDirection = direction;
				m_lastJumpOrigin = transform.position;
				m_lastJumpNormal = rayHit.normal;
				
				// The stop point is offset one radius along the surface normal, so the boss ends
				// resting against the surface.
				Vector3 pos = rayHit.point + rayHit.normal * radious;
				
				Vector3 dir = (pos - transform.position).normalized;
				
				PositionInterpolation dashAction = new PositionInterpolation(transform, pos, dashTime, Ease.InSin);
				dashAction.useCurrentValueAsStart = true;
				parallelList.Add(dashAction);
				parallelList.Add(new SoundLibrary.CallPlaySoundAction(SoundLibrary.EffectList.DasherDash, gameObject));
				// The shake starts at 90% of the dash so it lands with the impact.
				parallelList.AddWithDelay(new ShakeCameraAction(0.2f, 8, 0.08f), dashTime * 0.9f);
				
				// A normal dash ends with a bounce along the reflected direction times 5, plus an
				// impact burst at the boss position. A strong dash ends flush with no bounce.
				if(!isStrong){
					float additionalForceFactor = 5;
					Vector3 dirImpulse = Vector3.Reflect(direction, rayHit.normal).normalized;
					
					parallelList.AddWithDelay(new AddVelocityAction(GetComponent<Rigidbody>(), dirImpulse * additionalForceFactor), dashTime);
					
					CirclePieceToCirclePieces explosion = m_hitEffects[m_currentHitEffect];
					++m_currentHitEffect;
					// The modulo wraps the index back to 0 after the last effect.
					m_currentHitEffect %= m_numHitEffects;
					explosion.Reset();
					explosion.transform.rotation = Quaternion.LookRotation(Vector3.forward, dir);
					
					parallelList.AddWithDelay(new AddVelocityAction(GetComponent<Rigidbody>(), dirImpulse * additionalForceFactor), dashTime);
					parallelList.AddWithDelay(new SoundLibrary.CallPlaySoundAction(SoundLibrary.EffectList.DasherHitWall, gameObject), dashTime * 0.9f);
					
					
					parallelList.AddWithDelay(new CopyPositionAction(explosion.transform, transform, false), dashTime);
					parallelList.AddWithDelay(new ActivateGameObject(explosion.gameObject, true), dashTime);
					parallelList.AddWithDelay(new ExecuteAction(explosion.explode), dashTime);
					// The deactivation is wrapped in its own DelayedAction and started through
					// ExecuteAction, so it hides the effect 1.2 s after the dash ends.
					parallelList.Add(new ExecuteAction(new DelayedAction(new ActivateGameObject(explosion.gameObject, false), dashTime + 1.2f)));
				}
			}
			
			return parallelList;
		}
	
		/// <summary>
		/// Returns the signed z of the cross product when its size is above 0.1. For directions
		/// that are almost opposite it returns 1, which forces a turn; for directions that are
		/// almost the same it returns 0. Example: (1,0,0) to (0,1,0) gives 1, and (1,0,0) to
		/// (-1,0,0) also gives 1.
		/// </summary>
		private float GetRotDir(Vector3 currentDir, Vector3 targetDir){
			
			Vector3 _cross = Vector3.Cross(currentDir, targetDir);
			
			float rotDirsqr = Vector3.Dot(_cross, Vector3.forward);
			if(Mathf.Abs(rotDirsqr) > 0.1f){
				return rotDirsqr;
			}else if(Vector3.Dot(currentDir, targetDir) < 0){
				
				return 1;
			}
			
			return 0;
		}
		
		/// <summary>
		/// Needs m_currentTarget to be set. The cast starts 0.1 units toward the target and ignores
		/// enemies, so the result is true only when the first thing it hits is tagged as a player.
		/// </summary>
		private bool CanISeePlayer(){
			RaycastHit rayHit;
			Vector3 posRay = m_currentTarget.transform.position - transform.position;
			posRay.Normalize();
			
			if(Physics.SphereCast(transform.position + posRay * 0.1f, 0.1f, posRay, out rayHit, float.PositiveInfinity, ~m_enemyLayer)){
				return rayHit.collider.CompareTag(PlayerStats.playerTag);
			}
			
			return false;
		}
		
		
		/// <summary>
		/// With 3 hit points, the first two calls cost one point each and the third call, at 1 hit
		/// point, kills the boss.
		/// </summary>
		private void TriggerLoseHitPoint(PlayerStats playerKiller){			
			ActionParallelList explosionAction = new ActionParallelList();
			if(m_currentHitPoints <= 1){
				// Time slows to 0.05 for 0.2 s. The elastic circle is swapped for the death
				// circle, which expands to six times its radius, and after base.Die the state
				// becomes Dying.
				explosionAction.Add(new MultiplyTimeAction(this, 0.05f));
				explosionAction.AddWithDelay(new FinishTimeMultiplierAction(this), 0.2f);
				explosionAction.Execute();
				
				m_actionAnimation.Stop();
				m_actionAnimation.Clear();
				m_actionAnimation.Add(new ActivateGameObject(m_circle.gameObject, false));
				m_actionAnimation.Add(new ActivateGameObject(m_circleDie.gameObject, true));
				m_actionAnimation.Add(
					new Circle.ExpandCircleAction(m_circleDie, 0.1f,
						m_circleDie.outRadius, m_circleDie.outRadius * 6, m_circleDie.outRadius * 6,
						0.4f, 1.2f, 0.1f, Ease.Explosion)
				);
				m_actionAnimation.Execute();
				
				m_gameManagersSet.soundEffectPlayer.PlaySound(SoundLibrary.EffectList.DasherDie, gameObject);
				base.Die(playerKiller, -1, Enemy.DieCause.Unknown);
				m_state = State.Dying;
			}else{				
				m_gameManagersSet.soundEffectPlayer.PlaySound(SoundLibrary.EffectList.DasherDamage, gameObject);
				// On a non-lethal hit the collider shrinks back to the default radius, the
				// explosion replays with a 0.1 s slow-down, and the body flashes the enemy color
				// and then back to the attack color. The final 1.5 s wait keeps m_actionAnimation
				// active, which stops ProcessSeeking from planning a dash.
				base.Hit(0.32f, playerKiller, Enemy.DieCause.Unknown);
				
				m_currentHitPoints -= 1;
				GetComponent<SphereCollider>().radius = m_defaultRadius;
				
				ShuffleExplosionAction();
				explosionAction.Add(m_explosionEffect);
				explosionAction.Add(new MultiplyTimeAction(this, 0.05f));
				explosionAction.AddWithDelay(new FinishTimeMultiplierAction(this), 0.1f);
				explosionAction.Execute();
				
				ActionParallelList animationAction = new ActionParallelList();
				animationAction.Add(new LemonObject.ColorObjectInterpolation(m_circle,
					StyleManager.currentPalette.enemy, 0.3f, Ease.Explosion));
				
				m_actionAnimation.Stop();
				m_actionAnimation.Clear();
				m_actionAnimation.Add(animationAction);
				m_actionAnimation.Add(new WaitAction(0.2f));
				m_actionAnimation.Add(new LemonObject.ColorObjectInterpolation(m_circle,
					StyleManager.currentPalette.attack, 0.4f, Ease.OutCirc));
				m_actionAnimation.Add(new WaitAction(1.5f));
				m_actionAnimation.Execute();
			}
		}
		
		protected override Action SetupHideAction(){
			ActionParallelList parallelList = new ActionParallelList();
			parallelList.Add(base.SetupHideAction());
			
			return parallelList;
		}
		
		/// <summary>
		/// Contacts during Init and Appearing are ignored. After that, any living player the boss
		/// touches is hit.
		/// </summary>
		private void OnTriggerEnter(Collider other){
			if(m_state == State.Init || m_state == State.Appearing){
				return;
			}
			
			if(other.GetComponent<Collider>().CompareTag(PlayerStats.playerTag)){
				PlayerStats playerStats = other.GetComponent<Collider>().GetComponent(typeof(PlayerStats)) as PlayerStats;
				
				if(playerStats.IsAlive()){
					playerStats.Hit(PlayerStats.KillCause.Enemy);
				}
			}
		}
		
		public override void SetColor(Color color){
			base.SetColor(color);
			if(m_circle != null){
				m_circle.color = color;
			}
		}
		
		/// <summary>
		/// Stops any running animation before the boss goes back into the TierBoss pool.
		/// </summary>
		public override void Remove(){
			base.Remove();
			m_actionAnimation.Stop();
			
			InstancePoolManager<TierBoss>.Get().AddInstanceToPool(this);
			
		}
		
		private class TriggerLoseHitPointAction : Action{
			private TierBoss m_tierBoss;
			private PlayerStats m_playerKiller;
			
			public TriggerLoseHitPointAction(TierBoss tierBoss, PlayerStats playerKiller) {
				m_tierBoss = tierBoss;
				m_playerKiller = playerKiller;
			}
			
			/// <summary>
			/// Applies the hit point loss once and returns Stopped, so the action lasts one step.
			/// </summary>
			protected override ActionStatus Step () {
				m_tierBoss.TriggerLoseHitPoint(m_playerKiller);
				return ActionStatus.Stopped;
			}
		}
	}
}
