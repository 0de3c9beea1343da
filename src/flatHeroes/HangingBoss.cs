/*
 * Runs a boss made of concentric rings hanging on a chain of spring joints, driven by a per-frame
 * state machine in DoUpdate that goes from Init to Appearing, then alternates between Weak and
 * Attacking until it reaches Dying. Init must run first: it builds one ring and one joint per hit
 * point, plus a prebuilt explosion over a cluster of small circles that Die plays on the final
 * hit. Each hit taken while Weak removes one hit point, shrinks the collider and sends the boss
 * back to Attacking, where the bomb count grows and the pause between throws shrinks. While
 * enemies are hiding, both the state machine and damage are paused.
 */
using UnityEngine;
using lemon;
using lemon.flat;
using System.Collections.Generic;

namespace flatHeroes
{
	public class HangingBoss : EnemyBoss
	{
		/// <summary>
		/// Dispatched from Die when the final hit lands, just before the boss enters Dying.
		/// </summary>
		public static Event onBeaten = new Event();

		private enum State {Init,Appearing,Attacking,Weak,Dying};

		[SerializeField] private int m_maxHitPoints = 4;
		[SerializeField] private float m_defaultRadius = 2;
		/// <summary>
		/// Each multiplier field scales its base value once per hit point already lost: here by
		/// shrinking the ring radii, and below by shortening the Weak time, adding throws and
		/// shortening the pause between throws.
		/// </summary>
		[SerializeField] private float m_radiusMultiplier = 0.25f;
		[SerializeField] private float m_speedOnHit = 10;
		[SerializeField] private float m_weakTime = 20;
		[SerializeField] private float m_weakTimeMultiplier = 1.5f;
		[SerializeField] private float m_numBombs = 3;
		[SerializeField] private float m_numBombsMultiplier = 2.5f;
		[SerializeField] private float m_bombTime = 1.8f;
		[SerializeField] private float m_bombTimeMultiplier = 0.3f;
		[SerializeField] private float m_circleSpacing = 0.1f;

		[SerializeField] private float m_bombForceX = 5;
		[SerializeField] private float m_bombForceY = 5;

		private int m_currentHitPoints;
		private State m_state;
		private float m_timer;
		private int m_numBombsSpawned;
		/// <summary>
		/// Built by GetReadyToAttack and sized to the current bomb count; SpawnBall reads its next
		/// value to choose each ball's spin direction.
		/// </summary>
		private RandomIndexArray m_bombDirections;

		/// <summary>
		/// One ring per hit point; index 0 is the smallest, a full disk, and the last is the
		/// outermost ring, which is parented to the boss itself.
		/// </summary>
		private Circle[] c_circle;
		private ConcentricCircles m_circlesToDeintegrate;
		private SpringJoint[] c_springJoints;
		/// <summary>
		/// Built once in Init and replayed by Die; it hides the boss and bursts
		/// m_circlesToDeintegrate outward.
		/// </summary>
		private ActionParallelList m_explodeAction;
		private ConcentricCircles.AddExplosionAction m_explosionInCircles;

		/// <summary>
		/// Single animation sequence shared by every state; each state change stops and clears it
		/// before queueing new steps, and DoUpdate polls isActive to know when the current
		/// animation has ended.
		/// </summary>
		private ActionList m_actionAnimation = new ActionList();

		public HangingBoss() : base(){}

	    public override void Init()
		{
			c_springJoints = new SpringJoint[m_maxHitPoints];
			c_circle = new Circle[m_maxHitPoints];
			for(int i=0;i<c_circle.Length;i++)
			{
				// Every ring starts at the boss position; Reset later zeroes the radii, and the
				// Init state of DoUpdate expands them again.
				Circle circle = Circle.GenerateGameObject();
				circle.name = "HangingBoss circle "+i;

				circle.transform.position = transform.position;
				circle.numSegments = 128;

				circle.inRadius = 0;
				circle.outRadius = m_defaultRadius;
				circle.space = 0;

				circle.Init();
				this.c_circle[i] = circle;
			}

			for(int i=0; i<c_circle.Length; i++)
			{
				// The last ring's joint sits on the boss's own body, so the boss hangs from an
				// anchor set in DoUpdate. Every other ring gets its own Rigidbody and joint, which
				// DoUpdate links to the body of the next index (the boss's body for the
				// second-to-last ring), so the rings trail the boss as a chain.
				if(i == c_circle.Length-1)
				{
					SpringJoint springJoint = gameObject.AddComponent<SpringJoint>();
					// A stiff spring with zero minimum and maximum distance keeps each link pulled
					// onto its connected point.
					springJoint.spring = 6000;
					springJoint.damper = 200;
					springJoint.maxDistance = 0;
					springJoint.minDistance = 0;
					c_springJoints[i] = springJoint;

					this.c_circle[i].transform.parent = transform;
				}
				else
				{
					this.c_circle[i].gameObject.AddComponent<Rigidbody>();

					SpringJoint springJoint = this.c_circle[i].gameObject.AddComponent<SpringJoint>();
					springJoint.spring = 6000;
					springJoint.damper = 200;
					springJoint.maxDistance = 0;
					springJoint.minDistance = 0;
					c_springJoints[i] = springJoint;
				}
			}

			m_circlesToDeintegrate = ConcentricCircles.GenerateGameObject();
			m_circlesToDeintegrate.numRows = 4;
			m_circlesToDeintegrate.minCircleRadius = 0.12f;
			m_circlesToDeintegrate.maxCircleRadius = 0.22f;
			m_circlesToDeintegrate.distancePerCircle = 0.2f;

			m_circlesToDeintegrate.Init();
			m_circlesToDeintegrate.transform.SetParentAndReset(transform);
			m_circlesToDeintegrate.transform.localScale = Vector3.one * 1.36f;

			m_circlesToDeintegrate.AddColiders();
			m_circlesToDeintegrate.AddRigidBodies();
			// Hidden until the final hit. The explosion action is generated here at the cluster's
			// center, and Die moves its origin onto the killing player.
			m_circlesToDeintegrate.gameObject.SetActive(false);
			m_explosionInCircles = m_circlesToDeintegrate.GenerateAddExposionAction(Vector3.zero,5);

			m_explodeAction = new lemon.ActionParallelList();
			
			Circle ownCircle = c_circle[0];

			// These steps run in parallel: the boss's collider and its smallest ring disappear
			// while the cluster appears at once and is pushed by the explosion.
			m_explodeAction.Add(new ActivateCollider(gameObject,false));
			m_explodeAction.Add(new ActivateRenderer(ownCircle.GetComponent<Renderer>(),false));
			m_explodeAction.Add(new ActivateGameObject(m_circlesToDeintegrate.gameObject,true));
			m_explodeAction.Add(m_circlesToDeintegrate.ShowInmediate());
			m_explodeAction.Add(m_explosionInCircles);
			

			// With radii 0.12 and 0.22 this is 1/0.1 = 10, so factor below maps each small
			// circle's radius onto 0..1.
			float invMaxMinRadius = 1/(m_circlesToDeintegrate.maxCircleRadius - m_circlesToDeintegrate.minCircleRadius);
			for(int i=0; i<m_circlesToDeintegrate.circles.Count; i++ )
			{
				Circle circle = m_circlesToDeintegrate.circles[i];
				Rigidbody rb = circle.GetComponent<Rigidbody>();
				rb.mass = 0.0001f;
				rb.drag = 3;
				rb.angularDrag = 0.5f;

				SphereCollider col = circle.GetComponent<SphereCollider>();
				float initRadius = col.radius;
				// Each collider starts tiny and grows back to its original radius over 0.1 s.
				col.radius = 0.01f;
				m_explodeAction.Add(new SphereColliderRadiusInterpolation(col,0.01f,initRadius, 0.1f, Ease.OutQuad));
				

				// Larger circles burst later and shake harder; e.g. outRadius 0.17 gives factor
				// 0.5, strength 12 and a delay of 0.25 s plus up to 0.02 s of random jitter.
				float factor = (circle.outRadius - m_circlesToDeintegrate.minCircleRadius)*invMaxMinRadius;
				float farFactorStrength = Mathf.Lerp(10,14,factor);
				float shakeIntensity = Mathf.Lerp(0.04f, 0.05f, Easings.InCubic(factor));
				float shakeDuration = Mathf.Lerp(0.08f, 0.2f, Easings.InCubic(factor));
				float delay = Mathf.Lerp(0.1f,0.4f,factor) + Random.Range(0.0f, 0.02f);
				bool nearExplosion = false;

				// The largest circles (factor above 0.86) all go off close to 0.4 s, with a
				// stronger and longer shake.
				if(factor > 0.86f)
				{
					delay = Random.Range(0.394f,0.4f);
					farFactorStrength+=2;
					shakeDuration += 0.15f;
				}

				float scaleIntialProportion = 1f;

				float outSpaceMultiplier = circle.outRadius*1.4f;
				m_explodeAction.AddWithDelay(new Circle.ExpandCircleAction(circle,circle.inRadius,circle.outRadius,outSpaceMultiplier,outSpaceMultiplier, 0.04f,scaleIntialProportion ,0.02f,Ease.InBackLight),delay);
				
				// The shake, a local explosion force centered on this circle and the vibration all
				// start just after the circle's own expansion begins.
				float shakeDelay = delay+0.001f;
				m_explodeAction.AddWithDelay(new ShakeCameraAction(shakeIntensity,farFactorStrength,shakeDuration),shakeDelay);
				m_explodeAction.AddWithDelay(m_circlesToDeintegrate.GenerateAddExposionAction(circle.transform,1.2f),shakeDelay);
				
				Action vibrateAction = null;
				if(nearExplosion)
				{
					vibrateAction = new VibrateAllActivePlayersController(VibrateRotor.Weak,0,0.4f,0.008f,Ease.Linear);
				}
				else
				{
					vibrateAction = new VibrateAllActivePlayersController(VibrateRotor.Strong,0.8f,1f,0.4f,Ease.Linear);
				}

				// The vibration runs on real time and can't be overridden, so the slow motion set
				// in Die does not stretch it.
				vibrateAction.timeMode = TimeMode.Real;
				vibrateAction.timeOptionsCanBeOverriden = false;
				m_explodeAction.AddWithDelay( vibrateAction ,shakeDelay);
			}

			
			base.Init();
		}
		
		/// <summary>
		/// Returns the boss to its state before appearing: rings at zero radius, joint bodies and
		/// the boss kinematic so the chain holds still, cluster hidden, full hit points, enemy
		/// color, and State.Init so DoUpdate rebuilds the chain. The null checks let this run
		/// before Init has built the parts.
		/// </summary>
		public override void Reset()
		{
 			base.Reset();
			m_state = State.Init;
			if(c_circle!=null)
			{
				for(int i=0;i<c_circle.Length;i++)
				{
					c_circle[i].inRadius = 0;
					c_circle[i].outRadius = 0;
					c_circle[i].space = 0;
					c_circle[i].Init();
					c_circle[i].GetComponent<Renderer>().enabled = true;
				}

				for(int i=0;i<c_springJoints.Length;i++)
				{
					c_springJoints[i].GetComponent<Rigidbody>().isKinematic = true;
				}
			}

			if(m_explosionInCircles!=null)
			{
				m_circlesToDeintegrate.gameObject.SetActive(false);
				m_circlesToDeintegrate.Reset();
			}
			
			GetComponent<Collider>().enabled = true;
			GetComponent<Rigidbody>().isKinematic = true;
			// start timer
			m_timer = 0;

			// reset tons of things
			m_numBombsSpawned = 0;
			// The collider starts at the full radius and shrinks with each hit (see
			// TriggerLoseHitPoint).
			GetComponent<SphereCollider>().radius = m_defaultRadius;
			m_currentHitPoints = m_maxHitPoints;

			color = StyleManager.currentPalette.enemy;
		}

		/// <summary>
		/// Does nothing until initialized, and after BasicUpdate skips the state machine while
		/// enemies are hiding.
		/// </summary>
		public void DoUpdate()
		{
			if(!initialized)
			{
				return;
			}
			BasicUpdate();

			if(EnemyManager.HideAllAction.s_areEnemiesHiding)
			{
				return;
			}

			switch (m_state)
			{
				case State.Init:

					// The boss's own joint is anchored straight up by half the scenario width
					// minus the boss height, with no connected body. Each other ring is moved onto
					// the boss, linked to the body of the next index and made non-kinematic.
					for(int i=this.c_springJoints.Length-1;i>=0;i--)
					{
						if(i == c_springJoints.Length-1)
						{
							this.c_springJoints[i].anchor = Vector3.up*(Game.Get().GetScenarioArea().GetWidth()*0.5f - transform.position.y);
							this.c_springJoints[i].axis = Vector3.forward;
						}
						else
						{
							this.c_springJoints[i].transform.position = transform.position;
							this.c_springJoints[i].connectedBody = this.c_springJoints[i+1].GetComponent<Rigidbody>();
							this.c_springJoints[i].anchor = Vector3.zero;
							this.c_springJoints[i].connectedAnchor = Vector3.zero;
							this.c_springJoints[i].axis = Vector3.forward;
							this.c_springJoints[i].GetComponent<Rigidbody>().isKinematic = false;
						}
					}

					GetComponent<Rigidbody>().isKinematic = false;

					m_actionAnimation.Stop();
					m_actionAnimation.Clear();
					// After a 1 s wait the rings expand from zero to their resting radii, 0.1 s
					// apart, innermost first; with defaults ring 0 becomes a disk of radius 1.25
					// and ring 3 a band from 1.85 to 2.
					m_actionAnimation.Add(new WaitAction(1));
					ActionParallelList expandCircles = new ActionParallelList();
					for(int i = 0;i<c_circle.Length; i++)
					{
						expandCircles.AddWithDelay(new Circle.ExpandCircleAction(c_circle[i], 0,0,GetInRadius(i+1),GetOutRadius(i+1),1,1,0.1f,Ease.OutBack),i*0.1f);
					}

					m_actionAnimation.Add(expandCircles);

					m_actionAnimation.Execute();

					m_state = State.Appearing;
					break;
				case State.Appearing:

					if(!m_actionAnimation.isActive)
					{
						m_state = State.Attacking;
					}

					break;
				case State.Attacking:
					{
						// if it hasn't been hit yet
						if(m_currentHitPoints == m_maxHitPoints)
						{
							// reset vars for weak state
							m_timer = 0;
							// A boss that has not been hit throws nothing: it goes straight to
							// Weak and turns the special color, then waits for the first hit.
							m_state = State.Weak;
							
							m_actionAnimation.Stop();
							m_actionAnimation.Clear();
							m_actionAnimation.Add(new WaitAction(1));
							ActionParallelList circlesColor = new ActionParallelList();
							for(int i = 0;i<c_circle.Length; i++)
							{
								circlesColor.AddWithDelay(new LemonObject.ColorObjectInterpolation(c_circle[i], StyleManager.currentPalette.special ,0.5f,Ease.InOutSin),i*0.1f);
							}

							m_actionAnimation.Add(circlesColor);
							m_actionAnimation.Execute();

						}
						// otherwise
						else
						{
							m_timer += Time.deltaTime;
							
							// Once the previous pause ends, the boss either goes Weak after a full
							// volley or throws the next projectile.
							if(!m_actionAnimation.isActive)
							{
								// if we are done spawning, trigger state change to weak
								if(m_numBombsSpawned >= GetNumBombsToThrow())
								{
									m_timer = 0;
									m_state = State.Weak;
									
									m_actionAnimation.Stop();
									m_actionAnimation.Clear();
									m_actionAnimation.Add(new WaitAction(0.5f));

									ActionParallelList circlesColor = new ActionParallelList();
									for(int i = 0;i<c_circle.Length; i++)
									{
										circlesColor.AddWithDelay(new LemonObject.ColorObjectInterpolation(c_circle[i], StyleManager.currentPalette.special ,0.5f,Ease.InOutSin),i*0.1f);
									}

									m_actionAnimation.Add(circlesColor);
								
									m_actionAnimation.Execute();
								}
								// otherwise, trigger a spawnOfBomb
								else
								{
									m_actionAnimation.Clear();
									// Every fourth throw (counts 3, 7, ...) is a big bomb and adds
									// one second to the pause, which shrinks per lost hit point,
									// e.g. 1.8 - 0.3*2 = 1.2 s after two hits. The counter is
									// raised here for bombs and inside SpawnBall for balls, so
									// both paths raise it once, even when SpawnBigBomb returns
									// early.
									if(m_numBombsSpawned%4 == 3)
									{
										m_numBombsSpawned++;
										SpawnBigBomb();
										m_actionAnimation.Add(new WaitAction(m_bombTime - m_bombTimeMultiplier*(m_maxHitPoints - m_currentHitPoints) + 1));
										
									}
									else
									{
										SpawnBall();
										m_actionAnimation.Add(new WaitAction(m_bombTime - m_bombTimeMultiplier*(m_maxHitPoints - m_currentHitPoints)));
									}
									m_actionAnimation.Execute();
								}
							}
						}
						break;
					}
				case State.Weak:
					{
						// Before the first hit, Weak never ends. After it, Weak lasts m_weakTime
						// minus m_weakTimeMultiplier per lost hit point, e.g. 20 - 1.5*2 = 17 s
						// after two hits, then the volley is refilled and the boss returns to
						// Attacking in the enemy color.
						m_timer += Time.deltaTime;

						// if it hasn't taken damage yet, it stays weak
						if(m_currentHitPoints == m_maxHitPoints)
						{

						}
						// if it took damage
						else
						{
							// if it hasn't been beaten and the weak state should finish
							if(m_timer > m_weakTime - m_weakTimeMultiplier*(m_maxHitPoints - m_currentHitPoints))
							{
								// reset vars for attack state
								GetReadyToAttack();
								m_state = State.Attacking;
								
								m_actionAnimation.Stop();
								m_actionAnimation.Clear();

								ActionParallelList circlesColor = new ActionParallelList();
								for(int i = 0;i<c_circle.Length; i++)
								{
									circlesColor.AddWithDelay(new LemonObject.ColorObjectInterpolation(c_circle[i], StyleManager.currentPalette.enemy ,0.5f,Ease.InOutSin),i*0.1f);
								}

								m_actionAnimation.Add(circlesColor);
								
								m_actionAnimation.Execute();
							}
						}
						break;
					}
				case State.Dying:
					// The death animation started in Die has to finish before the boss is removed
					// and pooled.
					if(!m_actionAnimation.isActive)
					{
						Remove();
					}
					break;
				default:
					break;
			}

		}

	    protected override Action GetAppearSoundAction()
	    {
	       return Action.dummy;
	    }

		// get number of bombs to throw depending on the current hp of the boss
		private int GetNumBombsToThrow()
		{
			// Rounded down; with defaults, one lost hit point gives floor(3 + 2.5) = 5 throws, two
			// give 8 and three give 10.
			return Mathf.FloorToInt(m_numBombs+m_numBombsMultiplier*(m_maxHitPoints - m_currentHitPoints));
		}

		// spawns a bomb and throws it randomly
		private void SpawnBall()
		{
			// For a non-negative integer, its parity becomes -0.5 or 0.5, and SetOwner keeps only
			// the sign as the ball's spin direction.
			float dir = m_bombDirections.GetNext()%2-0.5f;
			m_numBombsSpawned++;
			HangingBossBall hangingBossBall = InstancePoolManager<HangingBossBall>.Get().GetInstance();
			hangingBossBall.HasSpawnedForEnemyManager(m_gameManagersSet);

			hangingBossBall.transform.position = transform.position;
			hangingBossBall.transform.rotation = Quaternion.identity;
			hangingBossBall.GetComponent<Rigidbody>().velocity = Vector3.zero;
			hangingBossBall.SetOwner(this,dir);

		}


		/// <summary>
		/// Throws the bomb toward the side with more players. Each living player counts -1 left of
		/// x = 0 and +1 otherwise, frozen players count only while replaying, and a tie is broken
		/// at random; e.g. two players on the left and one on the right give -1, so the velocity is
		/// (-m_bombForceX, m_bombForceY).
		/// </summary>
		private void SpawnBigBomb()
		{

			if(EnemyManager.HideAllAction.s_areEnemiesHiding)
			{
				return;
			}
			float direction = 0;

			List<PlayerStats> activePlayerStats = m_gameManagersSet.playerManager.activePlayers;
			int numActivePlayerStats = activePlayerStats.Count;
			for(int i=0;i<numActivePlayerStats; i++)
			{
				PlayerStats playerStats = activePlayerStats[i];
				if(!playerStats.IsAlive() || playerStats.IsFrozen()&&(playerStats.c_replayablePlayer==null || !playerStats.c_replayablePlayer.IsReplaying()))
				continue;

				if(playerStats.transform.position.x < 0)
				{
					direction--;
				}
				else
				{
					direction++;
				}
			}
			if(direction == 0)
			{
				direction = direction+Random.Range(-1f,1f);
			}

			float directionSign = Mathf.Sign(direction);
			HangingBossBomb hangingBossBomb = InstancePoolManager<HangingBossBomb>.Get().GetInstance();
			hangingBossBomb.HasSpawnedForEnemyManager(m_gameManagersSet);

			hangingBossBomb.transform.position = transform.position + Vector3.forward*0.01f;
			hangingBossBomb.transform.rotation = Quaternion.identity;
			hangingBossBomb.GetComponent<Rigidbody>().velocity = new Vector3(directionSign*m_bombForceX,m_bombForceY);
		}

		// called either to initialize it or when the boss is hit
		private void GetReadyToAttack()
		{
			// restart timer and ball spawn counter
			m_timer = 0;
			// The bomb count depends on m_currentHitPoints, so this has to run after a hit point
			// is lost, as it does in TriggerLoseHitPoint.
			m_numBombsSpawned = 0;

			// generate the sequence for next throws
			int numBombsToThrow = GetNumBombsToThrow();
			m_bombDirections = new RandomIndexArray(numBombsToThrow);
		}

		// lose a hp and trigger the hit animation
		private void TriggerLoseHitPoint(PlayerStats playerKiller)
		{	
			// Only the first hit resumes the music.
			if(m_currentHitPoints == m_maxHitPoints)
			{
				new MusicManager.ResumeMusicAction().Execute();
			}
			// lose a hp
			m_currentHitPoints--;
			// dispatch some force on the boss
			Vector3 force = transform.position - playerKiller.transform.position;
			// Knockback points straight away from the attacking player, at m_speedOnHit.
			GetComponent<Rigidbody>().velocity = force.normalized * m_speedOnHit;

			// get radius to use on animation depending on number of hp left
			float outRadius = GetOutRadius( m_currentHitPoints );

			// get smallest circle so we can turn it into a weakpoint
			Circle wellCircle = c_circle[m_currentHitPoints];

			// equalize the space of the smallest circle
			wellCircle.transform.rotation = Quaternion.LookRotation( Vector3.forward, (playerKiller.transform.position - transform.position).normalized);
			// Because the hit point is already taken off, the index is the outermost ring not yet
			// used: with 4 hit points the first hit picks ring 3, and each later hit picks the
			// next ring inward.
			new Circle.SpaceInterpolation(wellCircle, 0 ,Mathf.PI*2, 0.4f, Ease.OutQuintic).Execute();

			// make an inverse rotation interpolation so it doesn't change orientation
			new RotationInterpolationEuler(wellCircle.transform, wellCircle.transform.rotation.eulerAngles + Vector3.forward*180, 0.4f, Ease.OutQuintic).Execute();

			// The collider shrinks to the outer edge of the next ring in; e.g. 3 hit points left
			// gives 2 - 0.25 = 1.75.
			GetComponent<SphereCollider>().radius = outRadius;

			GetReadyToAttack();
			m_state = State.Attacking;

			// triggers gamepad vibration and slow-down on time
			GamePadVibrateAction gamePadVibrateAction = new GamePadVibrateAction(playerKiller.GetControllerIndex()-1,VibrateRotor.Strong, 0.6f, 0.1f, 1.3f, Ease.Linear);
			gamePadVibrateAction.timeMode = TimeMode.Real;
			gamePadVibrateAction.timeOptionsCanBeOverriden = false;
			ActionParallelList actionHit = new ActionParallelList();
			// Time slows to 5% and is restored after 0.1 s, alongside a shake and gamepad
			// vibration. Then the rings flash back to the enemy color, and the 1.5 s wait delays
			// the first throw, because Attacking waits for m_actionAnimation to finish.
			actionHit.Add(new MultiplyTimeAction(this, 0.05f));
			actionHit.AddWithDelay(new FinishTimeMultiplierAction(this), 0.1f);
			actionHit.Add(new ShakeCameraAction(0.2f, 20, 0.1f));
			actionHit.Add(gamePadVibrateAction);
			m_actionAnimation.Stop();
			m_actionAnimation.Clear();
			m_actionAnimation.Add(actionHit);
			ActionParallelList circlesColor = new ActionParallelList();
			for(int i = 0;i<c_circle.Length; i++)
			{
				circlesColor.Add(new LemonObject.ColorObjectInterpolation(c_circle[i], StyleManager.currentPalette.enemy ,0.3f,Ease.Explosion));
			}

			m_actionAnimation.Add(circlesColor);
			m_actionAnimation.Add(new WaitAction(1.5f));

			// triggers the animation
			m_actionAnimation.Execute();
		}

		// get radius depending on the number of active spirals
		private float GetOutRadius(int hitPoints)
		{
			// Each lost hit point takes off m_radiusMultiplier; with defaults, 4 hit points give 2
			// and 1 gives 1.25.
			return m_defaultRadius - (m_maxHitPoints - hitPoints)*m_radiusMultiplier;
		}

		private float GetInRadius(int hitPoints)
		{
			// The ring for one hit point is a full disk; each larger ring starts m_circleSpacing
			// outside the next smaller one, e.g. GetInRadius(2) = 1.25 + 0.1 = 1.35.
			if(hitPoints <= 1)
				return 0;

			return Mathf.Max(0,GetOutRadius(hitPoints-1) + m_circleSpacing);
		}

		public override void Die(PlayerStats player,int attackID,DieCause dieCause)
		{
			// Handled as a hit: it is ignored while enemies are hiding or outside the Weak state.
			if(EnemyManager.HideAllAction.s_areEnemiesHiding)
			{
				return;
			}
			// only takes damage while in the weak state
			if(m_state==State.Weak)
			{
				// if it's the last hp, trigger the death animation
				if(m_currentHitPoints <= 1)
				{

					// On the final hit it plays vibration, slows time to 8% for 0.46 s and shakes
					// the camera, then 0.02 s later runs the prebuilt explosion centered on the
					// killing player.
					GamePadVibrateAction gamePadVibrateAction = new GamePadVibrateAction(player.GetControllerIndex()-1,VibrateRotor.Strong, 0.8f, 0.1f, 0.6f, Ease.Linear);
					gamePadVibrateAction.timeMode = TimeMode.Real;
					gamePadVibrateAction.timeOptionsCanBeOverriden = false;
					ActionParallelList actionDie = new ActionParallelList();
					actionDie.Add(gamePadVibrateAction);
					actionDie.Add(new MultiplyTimeAction(this, 0.08f));
					actionDie.AddWithDelay(new FinishTimeMultiplierAction(this), 0.46f);
					actionDie.Add(new ShakeCameraAction(0.3f, 20, 0.1f));
					m_explosionInCircles.origin = player.transform.position;

					actionDie.AddWithDelay(m_explodeAction, 0.02f);
					

					m_actionAnimation.Stop();
					m_actionAnimation.Clear();
					m_actionAnimation.Add(actionDie);
					m_actionAnimation.Execute();

					base.Die(player,-1,DieCause.Unknown);
					
					onBeaten.Dispatch();

					// In Dying, DoUpdate removes the boss once this animation ends, and IsDead
					// reports the death to the balls.
					m_state = State.Dying;
				}
				// otherwise, trigger a hp loss
				else
				{
					TriggerLoseHitPoint(player);
					// The base receives one share of the total per hit, e.g. 0.25 with 4 hit
					// points.
					base.Hit(1.0f/m_maxHitPoints, player, dieCause);
				}
			}
		}

		/// <summary>
		/// HangingBossBall polls this to end early.
		/// </summary>
		public bool IsDead()
		{
			return m_state == State.Dying;
		}

		/// <summary>
		/// The rings take the given color, but the explosion cluster always uses the palette's
		/// special color.
		/// </summary>
		public override void SetColor(Color color)
		{
			
			base.SetColor(color);
			if(c_circle!=null)
			{
				for(int i=0;i<c_circle.Length; i++)
				{
					c_circle[i].color = color;
				}
			}

			if(m_circlesToDeintegrate!=null)
			{
				m_circlesToDeintegrate.color = StyleManager.currentPalette.special;
			}
		}

		// called when the player's dies or victory 
		protected override Action SetupHideAction()
		{
			// Each ring shrinks from its resting radii to zero over 0.4 s, in parallel with the
			// base hide.
			ActionParallelList actionParallelList = new ActionParallelList();
			actionParallelList.Add(base.SetupHideAction());

			for(int i = 0; i<c_circle.Length; i++)
			{
				actionParallelList.Add(new Circle.ExpandCircleAction(c_circle[i],GetInRadius(i+1), GetOutRadius(i+1), 0,0,0.4f,0.4f,0.1f,Ease.InOutSin));
			}

			return actionParallelList;
		}

		/// <summary>
		/// The joints are unlinked before the boss goes back to the pool; the Init state links them
		/// again on reuse.
		/// </summary>
		public override void Remove()
		{
			base.Remove();

			for(int i = 0;i < c_circle.Length; i++)
			{
				c_springJoints[i].connectedBody = null;
			}
			InstancePoolManager<HangingBoss>.Get().AddInstanceToPool(this);
		}

	}

}
