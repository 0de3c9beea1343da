/*
 * Runs a pooled boss that targets the nearest player. While the state is SpawningMiniBombs,
 * DoUpdate drops pooled SuddenBomb instances at the target on a timer, then TriggerExplosion plays
 * a warning ring fill and a timed blast whose sphere trigger hits players while it grows. Die only
 * counts while the boss is Exploding and its attack window is open, or while a replay runs. Each
 * counted hit removes a hint point, shatters the pieced circle and reassembles the boss elsewhere;
 * the last one plays the final split and returns the boss to the pool. ParallelLoad builds the
 * circles and hit action lists over several frames, DoUpdate must be driven from outside, and
 * Reset and GetReadyForNextHitPoint restore what a blast or hit changes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using lemon;


namespace flatHeroes
{
	public class SuddenBombBoss : EnemyBoss
	{
		/// <summary>
		/// Static, so it is shared by every instance; Die dispatches it once the final hint point
		/// is taken.
		/// </summary>
		public static lemon.Event onBeaten = new lemon.Event();

		/// <summary>
		/// Flow is Init to SpawningMiniBombs, then Exploding, which returns to SpawningMiniBombs
		/// after each hit or missed blast, or ends in Dying on the last hit.
		/// </summary>
		private enum eState
		{
			Init = 0,
			SpawningMiniBombs,
			Exploding,
			Dying,
		}

		/// <summary>
		/// Length of the warning ring fill that plays before the blast starts.
		/// </summary>
		protected 	float m_reactionTime = 0.45f;    
		protected	float m_explosionTime = 0.1f;    
		/// <summary>
		/// The attack window lasts this plus m_shrinkDownTime, starting m_explosionTime into the
		/// blast: 0.1 to 0.57 seconds with these values.
		/// </summary>
		protected	float m_attackWindowTime = 0.22f;
		protected float m_shrinkDownTime = 0.25f;
		
		protected  float m_changeColourTime = 0.25f;
		
		protected PlayerStats m_currentTarget;


		/// <summary>
		/// Number of hits the boss takes; Die deals 1/m_maxHintPoints of base damage per non-final
		/// hit.
		/// </summary>
		protected int m_maxHintPoints = 3;
		protected int m_miniBombsFlatAmount = 3;
		/// <summary>
		/// With the defaults the bomb count before a blast is 3, then 5 after one lost point, then
		/// 7 after two.
		/// </summary>
		protected int m_extraMiniBombsPerLevel = 2;
		
		protected float m_timeBetweenMiniBombsFlatAmount = 0.8f;
		/// <summary>
		/// Negative, so each lost point shortens the spawn interval: 0.8, then 0.6, then 0.4
		/// seconds.
		/// </summary>
		protected float m_timeBetweenMiniBombsMultiplier = -0.2f;

		/// <summary>
		/// Counts down from m_maxHintPoints; a counted hit at 1 or less kills the boss.
		/// </summary>
		protected int m_currentHintPoints;

		public lemon.Circle c_circle;
		protected lemon.Circle m_explosionCircle;
        public CirclePieced m_circlePieced;
		int m_numPiecedRings 	= 8;

		
		protected float m_explosionSize 			= 7.0f;
		protected float m_circleThickness 			= 0.1f;

		
		protected lemon.FloatInterpolation m_explosionScaleInterpolation = new lemon.FloatInterpolation(0, 0, 0, Ease.Linear);
		protected lemon.FloatInterpolation m_shrinkScaleInterpolation = new lemon.FloatInterpolation(0, 0, 0, Ease.Linear);
		/// <summary>
		/// Die is only accepted while this wait is active, or during a replay.
		/// </summary>
		protected lemon.WaitAction m_attackableWindow = new lemon.WaitAction(0);
		
		/// <summary>
		/// Set at the start of ParallelLoad, so a second Init while the coroutine runs does not
		/// start another load.
		/// </summary>
		protected bool m_loadComplete;
		UnityEngine.SphereCollider c_sphereCollider;

		/// <summary>
		/// Where the boss reappears after a non-final hit, computed in TriggerLoseHitPoint.
		/// </summary>
		Vector3 m_restructPosition;
		/// <summary>
		/// Bombs dropped since the last blast; compared against the level-scaled total in
		/// ProcessSpawningMiniBombs.
		/// </summary>
		int m_currentSpawnedMiniBombs;

		float m_currentMiniBombTimer;


		


		lemon.ActionList m_normalHitSlowMo;
		lemon.ActionList m_finalHitSlowMo;

		lemon.ReconstructByAttraction m_reconstructInterpolation;
		/// <summary>
		/// Created with a zero position; TriggerLoseHitPoint and Kill write the real target before
		/// the hit action runs.
		/// </summary>
		lemon.SetPositionAction m_setRestructPosition;

		protected lemon.ActionList m_actionAnimation = new lemon.ActionList();
		protected lemon.ActionParallelList m_explosionAnimation = new lemon.ActionParallelList();

		lemon.ActionList m_takeHitAction;
		lemon.ActionList m_takeFinalHitAction;

		private eState m_state = eState.Init;

		// Explosion Params
		public float hitPlayerexplosionRadius = 5.0f;
		public float hitPlayerexplosionForce = 25f;
		
		public SuddenBombBoss ()
		{

		}

		public override void Init()
		{
			// Init shows the warning ring collapsed, with zero gap and zero inner radius, and at
			// the full blast size plus thickness.
			c_circle.numSegments = 128;

			c_circle.transform.Rotate(Vector3.forward*30);
			c_circle.inRadius = 0;
			c_circle.outRadius = m_explosionSize + m_circleThickness;
			
			c_circle.space = 0;
			c_circle.Init();
	
			if (!m_loadComplete)
			{
				// The coroutine needs the boss's own renderer material and color, so it runs after
				// the fields above are ready.
				StartCoroutine("ParallelLoad");
			}

			base.Init();
		}
		

		/// <summary>
		/// Spreads the setup across frames with yield return null, so the explosion circle, the
		/// pieced circle, its colliders and the hit action lists appear gradually rather than in
		/// one frame.
		/// </summary>
		IEnumerator ParallelLoad()
		{			
			m_loadComplete = true;
			c_sphereCollider = GetComponent(typeof(UnityEngine.SphereCollider)) as UnityEngine.SphereCollider;
				
			m_explosionCircle = (Instantiate(Resources.Load("circle", typeof(Circle)), transform.position, Quaternion.identity) as Circle);
			m_explosionCircle.transform.position = transform.position;
			m_explosionCircle.transform.parent = transform;
			m_explosionCircle.GetComponent<Renderer>().material = GetComponent<Renderer>().material;
			m_explosionCircle.space = 0;
			m_explosionCircle.numSegments = 128;
			m_explosionCircle.Init();
			
			
			yield return null;
			
			// Generation runs only when no pieced circle was assigned beforehand.
			if (m_circlePieced == null)
			{
				m_circlePieced = CirclePieced.GenerateGameObject(m_numPiecedRings);
				m_circlePieced.name = "pieced";
				m_circlePieced.transform.parent = transform;
				m_circlePieced.transform.Rotate(Vector3.forward*30);
				m_circlePieced.inRadius = 0;
                m_circlePieced.outRadius = 1;
                m_circlePieced.numSegments = 42;
				
				m_circlePieced.color = color;
				
				// The pieces stay hidden and without collision until a hit shows them.
				m_circlePieced.activateRenderers = false;
				m_circlePieced.ActivateColliders(false);				
				
				
				yield return null;
				
				
				// Ring 0 stays whole. Integer division gives the cut count per ring: i=1 and i=2
				// get 3 cuts, i=3 and i=4 get 4, i=5 and i=6 get 5, and i=7 gets 6.
				for (int i = 1; i < m_numPiecedRings; ++i)
				{
					int numCuts = (i+1)/2 + 2;
					float segmentSize = Mathf.PI*2.0f/((float)numCuts);
					for (int rCut = 0; rCut < numCuts; ++rCut)
					{	   					
						// Each cut sits at an even fraction of the ring plus random jitter of up
						// to 20 percent of one segment; for 4 cuts the segment is PI/2, so the
						// jitter reaches about 0.31 radians.
						m_circlePieced.AddCut(i, rCut*segmentSize + UnityEngine.Random.Range(0, segmentSize*0.2f));
						yield return null;
					}
					m_circlePieced.UpdateCircles(i);
					yield return null;
				}
				
				lemon.Action genearateColliders = m_circlePieced.CreateCollidersParallel();
				genearateColliders.Execute();
				
				// Collider creation runs as an action; the rigid bodies are added only after it
				// finishes.
				while (genearateColliders.isActive)
				{
					yield return null;
				}
				
				m_circlePieced.AddRigidBodies();				
				
				yield return null;
				
				m_circlePieced.SetLayerName("BulletIgnoreCollisionNoPlatforms");
				
				
				yield return null;
				
                m_circlePieced.GeneratePiecesTriangleSpliters(0, 0.3f, 0.2f, new ShakeCameraAction(0.2f, 10.0f, 0.05f));

                yield return null;
			}

			// Built once per instance; pooled reuse keeps the lists, and only the restruct
			// position inside them changes per hit.
			if (m_takeHitAction == null)
			{
				m_normalHitSlowMo = new lemon.ActionList();
				// Short time multiplier followed by its finish action, then a wait before the
				// reconstruction continues.
				m_normalHitSlowMo.Add(new lemon.MultiplyTimeAction(this, 0.015f));
				m_normalHitSlowMo.Add(new lemon.WaitAction(0.06f));
				m_normalHitSlowMo.Add(new lemon.FinishTimeMultiplierAction(this));
				m_normalHitSlowMo.Add(new lemon.WaitAction(0.15f));

				m_finalHitSlowMo = new lemon.ActionList();
				m_finalHitSlowMo.Add(new lemon.MultiplyTimeAction(this, 0.13f));
				m_finalHitSlowMo.Add(new lemon.WaitAction(0.5f));
				m_finalHitSlowMo.Add(new lemon.FinishTimeMultiplierAction(this));
				m_finalHitSlowMo.Add(new lemon.ShakeCameraAction(0.2f, 10.0f, 0.5f));

				
				// The attraction offset is set per hit in TriggerLoseHitPoint to the reappear
				// position.
				m_reconstructInterpolation = m_circlePieced.GenerateReconstructByAttraction(128);

				ActionParallelList reconstruct = new lemon.ActionParallelList();
				reconstruct.Add(new lemon.DelegateActionBool(m_circlePieced.ActivateColliders, false));
				reconstruct.Add(m_reconstructInterpolation);
				

				SetRandomZRotationAction randomRotation = new lemon.SetRandomZRotationAction(transform);
				SetRandomZRotationAction randomRotationExplosion = new lemon.SetRandomZRotationAction(m_explosionCircle.transform);
				
				m_setRestructPosition = new SetPositionAction(transform, Vector3.zero);
				
				// Runs after the reconstruction: hides the pieces, moves the boss to the restruct
				// position, reactivates its components and gives both circles a fresh random Z
				// rotation.
				ActionParallelList hideAction = new lemon.ActionParallelList();
				hideAction.Add(new lemon.DelegateActionBool(m_circlePieced.ActivateRenderer, false));
				hideAction.Add(m_setRestructPosition);
				hideAction.Add(new lemon.ActivateComponents(gameObject, true));
				hideAction.Add(new lemon.ActivateComponents(m_explosionCircle.gameObject, true));
				hideAction.Add(randomRotation);
				hideAction.Add(randomRotationExplosion);
			
				hideAction.Add(new lemon.Circle.CutInterpolarion(c_circle, -1, 0.2f, Ease.InQuad));
				hideAction.Add(new lemon.Circle.CutInterpolarion(m_explosionCircle, -1, 0.2f, Ease.InQuad));

				yield return null;


				m_takeHitAction = new lemon.ActionList();
	
				// Outside a replay the normal slow motion plays; during a TrailerBigger replay it
				// slows a trailer dummy; any other replay gets no slow motion.
				if (replayableEnemy == null || !replayableEnemy.IsReplaying())
				{
					m_takeHitAction.Add(m_normalHitSlowMo);
				}
				else if(TestSettings.Get().initialState == TestSettings.InitialState.TrailerBigger)
				{
					ActionList slowMo = new lemon.ActionList();
					slowMo.Add(new lemon.MultiplyTimeAction(Trailer.slowMoDummy, 0.012f));
					slowMo.Add(new lemon.WaitAction(0.06f));
					slowMo.Add(new lemon.WaitAction(0.15f));

					m_takeHitAction.Add(slowMo);
				}

				m_takeHitAction.Add(reconstruct);				
				m_takeHitAction.Add(hideAction);
				
				yield return null;
				
				// The final hit runs the slow motion and triangle split together, adds a camera
				// shake after 1.2 seconds, then returns this boss to the pool.
				ActionParallelList replaceForSplitedTriangesAndSlowMo = new lemon.ActionParallelList();
				replaceForSplitedTriangesAndSlowMo.Add(m_finalHitSlowMo);
				replaceForSplitedTriangesAndSlowMo.Add(m_circlePieced.splitTriangles);

				replaceForSplitedTriangesAndSlowMo.Add(new lemon.DelayedAction(new lemon.ShakeCameraAction(0.2f, 10.0f, 0.05f), 1.2f));

				m_takeFinalHitAction = new lemon.ActionList();				
				m_takeFinalHitAction.Add(replaceForSplitedTriangesAndSlowMo);
				m_takeFinalHitAction.Add(InstancePoolManager<SuddenBombBoss>.Get().GenerateAddInstanceToPoolAction(this));
			}
		


			
		}
		
		/// <summary>
		/// Prepares a pooled instance for reuse: it stops the blast timers, rebuilds and hides the
		/// pieces, shrinks the explosion circle and restores full hint points.
		/// </summary>
		public override void Reset()
		{
			base.Reset();
			m_state = eState.Init;
			
			if (c_sphereCollider != null)
			{
				// A zero radius keeps the trigger from hitting players until the next blast grows
				// it.
				c_sphereCollider.radius = 0;
			}
			
			
			if (m_explosionScaleInterpolation != null)
			{
				m_explosionScaleInterpolation.Stop();
			}
			
			if (m_attackableWindow != null)
			{
				m_attackableWindow.Stop();
			}
			
			
			if (m_shrinkScaleInterpolation != null)
			{
				m_shrinkScaleInterpolation.Stop();
			}

		
			if (m_circlePieced != null)
			{
				m_circlePieced.Reconstruct();	
				m_circlePieced.gameObject.SetActive(true);
				m_circlePieced.ActivateColliders(false);
				m_circlePieced.activateRenderers = false;
				
			}
			
			if (m_explosionCircle != null)
			{
				m_explosionCircle.Expand().Stop();
				m_explosionCircle.inRadius = 0;
				m_explosionCircle.outRadius = 1;
				m_explosionCircle.cutAlpha = 1;

				// Scaled almost to zero, not disabled, so the blast can scale it up from there.
				m_explosionCircle.transform.localScale = Vector3.one*0.001f;

				m_explosionCircle.GetComponent<Renderer>().enabled = true;
			}
			
			
			c_circle.inRadius = m_explosionSize;
			c_circle.outRadius = m_explosionSize + m_circleThickness;
			// A full 2*PI gap turns the ring into its empty starting state, which AutoFill fills
			// during the warning.
			c_circle.space = 2*Mathf.PI;
			c_circle.cutAlpha = 1;
			
			c_circle.Init();
			
			
			
			GetComponent<Renderer>().enabled = true;
			GetComponent<Collider>().enabled = true;
			
			
			m_currentHintPoints = m_maxHintPoints;
			if (TestSettings.Get().trailerStageHowTo)
			{
				// The trailerStageHowTo setting gives a single point, so the first counted hit
				// kills the boss.
				m_currentHintPoints = 1;
			}
			
			m_currentSpawnedMiniBombs = 0;
			m_currentMiniBombTimer = 0;
						
		}

		/// <summary>
		/// Returns lemon.Action.dummy where other enemies return a sound action.
		/// </summary>
		protected override lemon.Action GetAppearSoundAction()
        {
			return lemon.Action.dummy;
        }

		/// <summary>
		/// Same reset as Reset for the blast parts, but it keeps the hint points and pieced circle
		/// layout and reapplies the palette enemy color after the blast tint.
		/// </summary>
		void GetReadyForNextHitPoint()
		{
			m_state = eState.Init;
			
			if (c_sphereCollider != null)
			{
				c_sphereCollider.radius = 0;
			}
			
			
			if (m_explosionScaleInterpolation != null)
			{
				m_explosionScaleInterpolation.Stop();
			}
			
			if (m_attackableWindow != null)
			{
				m_attackableWindow.Stop();
			}
			
			
			if (m_shrinkScaleInterpolation != null)
			{
				m_shrinkScaleInterpolation.Stop();
			}


			
			if (m_explosionCircle != null)
			{
				m_explosionCircle.Expand().Stop();
				m_explosionCircle.inRadius = 0;
				m_explosionCircle.outRadius = 1;
				m_explosionCircle.cutAlpha = 1;
				
				m_explosionCircle.transform.localScale = Vector3.one*0.001f;

				m_explosionCircle.GetComponent<Renderer>().enabled = true;
			}

			if (m_circlePieced != null)
			{
				m_circlePieced.activateRenderers = false;
			}
			
			c_circle.inRadius = m_explosionSize;
			c_circle.outRadius = m_explosionSize + m_circleThickness;
			c_circle.cutAlpha = 1;
			c_circle.space = 2*Mathf.PI;
			
			c_circle.Init();
			
			
			
			GetComponent<Renderer>().enabled = true;
			GetComponent<Collider>().enabled = true;
			
			
			
			
			m_currentSpawnedMiniBombs = 0;
			m_currentMiniBombTimer = 0;
			
			color = m_enemyManager.palette.enemy;
		}
			
		/// <summary>
		/// Must be called each frame from outside, since it is not Unity's Update; BasicUpdate
		/// still runs while enemies hide, but the state machine pauses.
		/// </summary>
		public void DoUpdate()
		{
			if (!initialized)
			{
				return;
			}

			BasicUpdate();
			
			if (EnemyManager.HideAllAction.s_areEnemiesHiding)
			{
				return;
			}

			switch (m_state)
			{
				case eState.Init:
				// The Init branch only runs at the start; returns from Exploding set the state
				// straight to SpawningMiniBombs.
				new MusicManager.ResumeMusicAction().Execute();
					m_state = eState.SpawningMiniBombs;
					break;
				
				case eState.SpawningMiniBombs:
					ProcessSpawningMiniBombs();
				break;
				
				case eState.Exploding:
						// The trigger radius follows the growth, then the shrink; between them it
						// keeps the last value it was given.
						if (m_explosionScaleInterpolation.IsActive())
						{
							c_sphereCollider.radius = m_explosionScaleInterpolation.val;
						}
						else if (m_shrinkScaleInterpolation.IsActive())
						{
							c_sphereCollider.radius = m_shrinkScaleInterpolation.val;
						}
						else if(!m_actionAnimation.IsActive() && !m_takeHitAction.IsActive())
						{
							m_currentTarget = null;
							GetReadyForNextHitPoint();
							m_state = eState.SpawningMiniBombs;
						}

						break;

				
				case eState.Dying:
					break;
			}
		}

		
		/// <summary>
		/// Players are hit only during the short growth phase, not while the blast holds or
		/// shrinks.
		/// </summary>
		void OnTriggerStay(Collider collider)
		{
			if (m_explosionScaleInterpolation.isActive)
			{
				if(collider.CompareTag(PlayerStats.playerTag))
				{
					PlayerStats player = collider.GetComponent(typeof(PlayerStats)) as PlayerStats;
					
					if (player.IsAlive())
					{
						player.Hit(PlayerStats.KillCause.Attack);
						new PlayerChunkExplosionReaction(player, this.transform.position, 10.0f, m_explosionSize).Execute();
					}
				}
			}
		}
		
		void ProcessSpawningMiniBombs()
		{
            // During a replay, spawns and blasts come from the public positioned overloads, not
            // from this timer.
            if (replayableEnemy != null && replayableEnemy.IsReplaying())
            {
                return;
            }


            m_currentMiniBombTimer += Time.deltaTime;
			
			// Example: with one point lost, 0.8 + (-0.2)*1 gives a 0.6 second interval.
			float timeBetweenMiniBombs = m_timeBetweenMiniBombsFlatAmount + m_timeBetweenMiniBombsMultiplier*(m_maxHintPoints - m_currentHintPoints);

			if (m_currentMiniBombTimer >= timeBetweenMiniBombs)
			{	
				m_currentMiniBombTimer = 0;
				
				int numMiniBombs = m_miniBombsFlatAmount + m_extraMiniBombsPerLevel*(m_maxHintPoints - m_currentHintPoints);
				
				// With 3 bombs and 0.8 seconds, bombs drop at 0.8, 1.6 and 2.4 seconds and the
				// blast is tried at 3.2; with no live target the timer restarts and the blast is
				// tried again next interval.
				if (m_currentSpawnedMiniBombs >= numMiniBombs)
				{
					TriggerExplosion();
				}
				else
				{
					SpawnMiniBomb();
					m_currentSpawnedMiniBombs++;
				}
			}
		}

		/// <summary>
		/// Public so replays can place bombs at recorded positions; outside playback it also
		/// records each spawn.
		/// </summary>
		public void SpawnMiniBomb(Vector3 position)
		{
			SuddenBomb sb = InstancePoolManager<SuddenBomb>.Get().GetInstance();

			sb.HasSpawnedForEnemyManager(m_gameManagersSet);
			sb.transform.parent = this.transform.parent;
			// Bombs share the boss's parent and take the given position as a local position at a
			// fifth of unit scale.
			sb.transform.localScale = Vector3.one*0.2f;
			sb.transform.localPosition = position;
			sb.transform.rotation = Quaternion.identity;

			if (replayableEnemy != null)
			{
				ReplayableSuddenBombBoss replayableSuddenBomb = replayableEnemy as ReplayableSuddenBombBoss;
				replayableSuddenBomb.RegisterSpawnBomb(position);
			}
		}

		/// <summary>
		/// Sets Exploding first, so Die accepts hits as soon as the window opens. The sequence is
		/// the ring fill, then the parallel blast, then the color fade back.
		/// </summary>
		public void TriggerExplosion(Vector3 position)
		{
			m_state = eState.Exploding;
			transform.localPosition = position;
            color = color;


			if (replayableEnemy != null)
			{
				ReplayableSuddenBombBoss replayableSuddenBomb = replayableEnemy as ReplayableSuddenBombBoss;
				replayableSuddenBomb.RegisterBigExplosion(position);
			}

			
			m_gameManagersSet.soundEffectPlayer.PlaySound(SoundLibrary.EffectList.SuddenBombExplode, gameObject);
			Color colorA = m_enemyManager.palette.enemy;
			
			Color colorB = m_enemyManager.palette.special;
			// TrailerBigger keeps both colors the same, so the tint step shows no change.
			if (TestSettings.Get().initialState == TestSettings.InitialState.TrailerBigger)
			{
				colorB = m_enemyManager.palette.enemy;
			}
			LemonObject.ColorObjectInterpolation colorupColorAnimation = new LemonObject.ColorObjectInterpolation(this, colorA, colorB, m_changeColourTime, Ease.OutSin);
			LemonObject.ColorObjectInterpolation colorDownColorAnimation = new LemonObject.ColorObjectInterpolation(this, colorB, colorA, m_changeColourTime, Ease.OutSin);
			
			
			m_explosionScaleInterpolation.Set(0, m_explosionSize, m_explosionTime, Ease.Explosion);
			
			
			// Set here but started by a delayed action at m_explosionTime + m_attackWindowTime,
			// after the blast holds.
			m_shrinkScaleInterpolation.Set(m_explosionSize, 0, m_shrinkDownTime, Ease.InQuad);
			
			
			m_attackableWindow.Set(m_attackWindowTime + m_shrinkDownTime);
			
			
			// Run after the growth phase, it turns the boss's collider off and back on.
			ActionList visibilityAction = new ActionList();
			visibilityAction.Add(new ActivateCollider(gameObject, false));
			visibilityAction.Add(new ActivateCollider(gameObject, true));
			
			m_explosionAnimation.Clear();
			// The boss's own renderer goes off at twice the growth time, 0.2 seconds in.
			m_explosionAnimation.Add(new DelayedAction(new ActivateRenderer(GetComponent<Renderer>(), false), m_explosionTime*2));
			
			
			m_explosionAnimation.Add(new ScaleInterpolation(m_explosionCircle.transform, 0, m_explosionSize, m_explosionTime, Ease.Explosion));
			
			
			m_explosionAnimation.Add(m_explosionScaleInterpolation);
			
			m_explosionAnimation.Add(new DelayedAction(new ScaleInterpolation(m_explosionCircle.transform, m_explosionSize, 0, m_shrinkDownTime, Ease.InQuad), m_explosionTime + m_attackWindowTime));
			m_explosionAnimation.Add(new DelayedAction(m_shrinkScaleInterpolation, m_explosionTime + m_attackWindowTime));
			
			
			m_explosionAnimation.Add(new DelayedAction(m_attackableWindow, m_explosionTime));
			
			m_explosionAnimation.Add(new DelayedAction(visibilityAction, m_explosionTime));
			
			m_explosionAnimation.Add(new PlayerChunkExplosionReaction(transform.position, 10.0f, 1.5f));

			if (replayableEnemy != null && replayableEnemy.IsReplaying())
			{
				// During replay the shake only plays for blasts within a squared distance of 5,
				// about 2.24 units, of the origin.
				if(transform.position.sqrMagnitude < 5)
				{
					m_explosionAnimation.Add(new ShakeCameraAction(0.2f, 10.0f, 0.05f));
				}
			}
			else
			{
				m_explosionAnimation.Add(new ShakeCameraAction(0.2f, 10.0f, 0.05f));
			}
			
			
			// Tints toward colorB shortly after the growth ends, at 0.12 seconds;
			// colorDownColorAnimation fades back after the whole blast finishes.
			m_explosionAnimation.Add(new DelayedAction(colorupColorAnimation, m_explosionTime*1.2f));
			

			m_actionAnimation.Clear();
			
			m_actionAnimation.Add(c_circle.AutoFill(m_reactionTime));
			m_actionAnimation.Add(m_explosionAnimation);
			
			m_actionAnimation.Add(colorDownColorAnimation);
			
			
			m_actionAnimation.Execute();

		}
			
		/// <summary>
		/// Keeps the current target while it is alive, otherwise takes the closest player; with
		/// none, no bomb spawns.
		/// </summary>
		void SpawnMiniBomb()
		{
			if (m_currentTarget == null || !m_currentTarget.IsAlive())
			{
				m_currentTarget = FindClosestPlayer();
			}
			
			if (m_currentTarget != null)
			{
				SpawnMiniBomb(m_currentTarget.transform.position);
			}


			
		}
		
		void TriggerExplosion()
		{
			if (m_currentTarget == null || !m_currentTarget.IsAlive())
			{
				m_currentTarget = FindClosestPlayer();
			}

			if (m_currentTarget != null)
			{
				TriggerExplosion(m_currentTarget.transform.position);
			}
			

			
		}
		
		
		/// <summary>
		/// Non-final hit: removes a point, turns the boss toward the player, swaps the circle for
		/// the pieced copy at the same scale and position, pushes the pieces and starts the
		/// reassembly at a new spot.
		/// </summary>
		void TriggerLoseHitPoint(PlayerStats playerKiller)
		{
			if (playerKiller == null)
            {
                playerKiller = FindClosestPlayer();
            } 

            m_currentHintPoints--;
			
			
			Vector3 playerDirection = playerKiller.transform.position - this.transform.position;
			// LookRotation with forward as the view axis turns the local up axis toward the player
			// in the XY plane.
			this.transform.rotation = Quaternion.LookRotation(Vector3.forward, playerDirection.normalized);
			
			
			m_explosionCircle.GetComponent<Renderer>().enabled = false;
			this.GetComponent<Renderer>().enabled = false;
			this.GetComponent<Collider>().enabled = false;
			
			
			m_circlePieced.transform.localScale = m_explosionCircle.transform.localScale;
			m_circlePieced.transform.position = m_explosionCircle.transform.position;
			
			
			m_circlePieced.ActivateColliders(true);
			m_circlePieced.activateRenderers = true;
			m_circlePieced.Reconstruct();
			
			
			// The force center sits beyond the player on the line from the boss, m_explosionSize +
			// hitPlayerexplosionRadius/2 = 9.5 units past them.
			Vector3 m_explosionCenter = playerKiller.transform.position + (playerKiller.transform.position - this.transform.position).normalized*(m_explosionSize + hitPlayerexplosionRadius*0.5f);
			m_circlePieced.AddExplosionForce(m_explosionCenter, hitPlayerexplosionRadius, hitPlayerexplosionForce);
				
			if (replayableEnemy != null && replayableEnemy.IsReplaying())
			{
				if(transform.position.sqrMagnitude < 5)
				{
					new ShakeCameraAction(0.2f, 20.0f, 0.1f).Execute();
				}
			}
			else
			{
				new ShakeCameraAction(0.2f, 20.0f, 0.1f).Execute();
			}

			

			ScenarioArea scenarioArea = Game.Get().GetScenarioArea();
			
			Vector3 diff = this.transform.position - scenarioArea.transform.position;
			
			// Moves a quarter of (distance from center + area size) toward the other side.
			// Example: dx = 4 and width 20 give 0.25*24*-1 = -6, so the boss moves from 4 right of
			// the center to 2 left of it; Unity's Mathf.Sign(0) is 1, so a centred boss moves
			// left.
			float offsetX = 0.5f*0.5f*(Mathf.Abs(diff.x) + scenarioArea.GetWidth())*(-Mathf.Sign(diff.x));
			float offsetY = 0.5f*0.5f*(Mathf.Abs(diff.y) + scenarioArea.GetHeight())*(-Mathf.Sign(diff.y));
			
			m_restructPosition = this.transform.position + new Vector3(offsetX,  offsetY, 0);
			
			m_setRestructPosition.position = m_restructPosition;
			m_reconstructInterpolation.offset = m_restructPosition;

			m_gameManagersSet.soundEffectPlayer.PlaySound(SoundLibrary.EffectList.SuddenBombHit, gameObject);
			// Stops the running blast sequence, so the Exploding branch waits only on
			// m_takeHitAction before spawning again.
			m_actionAnimation.Stop();
			m_takeHitAction.Execute();
			
			
			
		}
		
		/// <summary>
		/// Same shatter setup as TriggerLoseHitPoint, but it keeps the hint points, always shakes
		/// the camera and runs the final hit action, which ends by returning the boss to the pool.
		/// </summary>
		void Kill(PlayerStats playerKiller)
		{
			if (playerKiller == null)
			{
				playerKiller = FindClosestPlayer();
			}

			Vector3 playerDirection = playerKiller.transform.position - this.transform.position;
			this.transform.rotation = Quaternion.LookRotation(Vector3.forward, playerDirection.normalized);
			
			
			m_explosionCircle.GetComponent<Renderer>().enabled = false;
			this.GetComponent<Renderer>().enabled = false;
			this.GetComponent<Collider>().enabled = false;
			
			
			m_circlePieced.transform.localScale = m_explosionCircle.transform.localScale;
			m_circlePieced.transform.position = m_explosionCircle.transform.position;
			
			
			m_circlePieced.ActivateColliders(true);
			m_circlePieced.activateRenderers = true;
			m_circlePieced.Reconstruct();

			Vector3 m_explosionCenter = playerKiller.transform.position + (playerKiller.transform.position - this.transform.position).normalized*(m_explosionSize + hitPlayerexplosionRadius*0.5f);
			m_circlePieced.AddExplosionForce(m_explosionCenter, hitPlayerexplosionRadius, hitPlayerexplosionForce);


			new ShakeCameraAction(0.2f, 20.0f, 0.1f).Execute();
			
			ScenarioArea scenarioArea = Game.Get().GetScenarioArea();
			
			Vector3 diff = this.transform.position - scenarioArea.transform.position;
			
			float offsetX = 0.5f*0.5f*(Mathf.Abs(diff.x) + scenarioArea.GetWidth())*(-Mathf.Sign(diff.x));
			float offsetY = 0.5f*0.5f*(Mathf.Abs(diff.y) + scenarioArea.GetHeight())*(-Mathf.Sign(diff.y));
			
			m_restructPosition = this.transform.position + new Vector3(offsetX,  offsetY, 0);
			
			m_setRestructPosition.position = m_restructPosition;
			m_reconstructInterpolation.offset = m_restructPosition;

			m_gameManagersSet.soundEffectPlayer.PlaySound(SoundLibrary.EffectList.SuddenBombDie, gameObject);

			m_actionAnimation.Stop();
			m_takeFinalHitAction.Execute();

			
			
		}
		
		/// <summary>
		/// Ignored while enemies hide, or outside the Exploding state. A hit at 1 or fewer points
		/// kills the boss; otherwise it loses a point and takes a third of base damage with the
		/// default three points.
		/// </summary>
		public override void Die ( PlayerStats player , int attackID , Enemy.DieCause dieCause  )
		{
            if (EnemyManager.HideAllAction.s_areEnemiesHiding)
            {
                return;
            }

            // During a replay every hit in the Exploding state counts, even with the window
            // closed.
            bool isVictory = (replayableEnemy != null && replayableEnemy.IsReplaying());

            if (m_state != eState.Exploding)
            {
                return;
            }

            if (m_attackableWindow.isActive || isVictory)
            {
                if (m_currentHintPoints <= 1)
                {
                    m_actionAnimation.Stop();
                    Kill(player);
                
                    base.Die( player, -1 , Enemy.DieCause.Unknown );
                
                    // Dying makes DoUpdate do nothing, so the final hit action finishes
                    // undisturbed.
                    m_state = eState.Dying;
				
                    onBeaten.Dispatch();
                }
                else
                {

					TriggerLoseHitPoint(player);
					base.Hit( 1.0f/(float)m_maxHintPoints , player , Enemy.DieCause.Unknown );
                }
            }
		}

		/// <summary>
		/// Pushes the color to every circle; the explosion and pieced circles are null-checked
		/// because ParallelLoad creates them later.
		/// </summary>
		public override void SetColor(Color color)
		{
			base.SetColor(color);
			c_circle.color = color;
			if (m_explosionCircle != null)
			{
				m_explosionCircle.color = color;
			}
			
			if (m_circlePieced != null)
			{
				m_circlePieced.color = color;
			}
		}




		/// <summary>
		/// Unlike the final hit action, this hands the instance back to the pool right after
		/// base.Remove.
		/// </summary>
		public override void Remove()
		{
			base.Remove();
			InstancePoolManager<SuddenBombBoss>.Get().AddInstanceToPool(this);
		}
	}
}
