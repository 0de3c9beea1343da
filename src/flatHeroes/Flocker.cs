/*
 * Drives a physics-steered enemy that plays an appear animation, then homes on the nearest living
 * player while steering away from walls and platforms, and groups with other instances into
 * leader/follower packs. DoUpdate advances a state machine each frame: Anticipation builds and
 * starts the appear action, Appearing waits for it, and Seeking either seeks the target directly
 * (no lead) or follows its lead. Pack links are shared across instances: a follower holds
 * m_myLead, a lead keeps its followers in m_myPack, and SetNewLead, SearchForLeader and
 * JoinOtherLeads rewire both sides. Touching a non-enemy collider while seeking kills it, and
 * touching a player starts an injection whose end also kills it. Remove returns it to the pool,
 * and Reset prepares it for reuse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using lemon;
using Random=UnityEngine.Random;
using Action=lemon.Action;

namespace flatHeroes
{
	public class Flocker : Enemy
	{

		/// <summary>
		/// Lifecycle in order. Injection does nothing in DoUpdate and waits for OnInjectionEnd. Off
		/// is set by Remove and blocks a second Die or Remove.
		/// </summary>
		private enum State
		{
			Anticipation,
			Appearing,
			Seeking,
			Injection,
			Dying,
			Off
		}


		PlayerStats m_currentTarget;

		/// <summary>
		/// Angular values act only around the z axis, so steering is planar.
		/// </summary>
		float acceleration = 60,maxSpeed = 4.3f,angularAcceleration = 400,angularAccelerationAvoidance = 600,
		angularMaxSpeed = 25,
		friction = 3.5f,	
		repellingForce = 50;
		/// <summary>
		/// GetScared divides m_scaryFactor by the squared distance, and m_scaryTime is how long
		/// steering stays paused afterwards.
		/// </summary>
		float m_scaryFactor = 3,m_scaryTime = 0.15f;

		float injectionTime = 0.05f;

		/// <summary>
		/// Counts up while seeking; past 0.5 s the closest player is picked again.
		/// </summary>
		float m_dynamicTargettingTimer = 0;
		/// <summary>
		/// Bit masks built from layer indices, not the indices themselves.
		/// </summary>
		int m_wallLayer,m_platformLayer,m_enemyLayer;

		/// <summary>
		/// Before m_lifeTime reaches this, player line-of-sight checks and trigger injection are
		/// skipped, and avoidance turning is squared.
		/// </summary>
		float m_prepareTime = 0.2f;
		float m_lifeTime;
		float m_scaredTimer = 0;

		
		State m_state;

		public TrailTail m_trailTail;
		public Quadrilateral c_quad;

		ActionParallelList m_dyingAction = new ActionParallelList();
		ActionParallelList m_appearAction = new ActionParallelList();

		Vector3 dyingOrigin;

		/// <summary>
		/// Followers when this instance is a lead; a follower is expected to keep this list empty,
		/// and the pack methods log when it is not.
		/// </summary>
		List<Flocker> m_myPack = new List<Flocker>();

		Flocker m_myLead;

		public override void Init()
		{
			float w = 0.07f;
			c_quad.vertices = new Vector3[]{
				new Vector3(-w,0,0), 
				new Vector3(0,-w,0), 
				new Vector3(0,w,0),
				new Vector3(w,0,0)};

			m_wallLayer = 1 << LayerMask.NameToLayer("WallLayer");
			m_platformLayer = 1 << LayerMask.NameToLayer("PlatformLayer");
			// Both enemy layers are combined so the line-of-sight cast in ProcessSeeking can
			// exclude other enemies with ~m_enemyLayer.
			m_enemyLayer = 1 << LayerMask.NameToLayer("Enemy") | 1 << LayerMask.NameToLayer("EnemyCollidesWithEnemies");

			InitEnemyExplosion(0);	

			base.Init();
		}

		public override void Reset()
		{
			base.Reset();

			GetComponent<Rigidbody>().velocity = Vector3.zero;
			GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
			GetComponent<Collider>().enabled = true;
			m_state = State.Anticipation;
			// Small random start; OnSpawn overwrites it.
			m_lifeTime = Random.Range(0,0.05f);
			m_dynamicTargettingTimer = 0;
			m_scaredTimer = 0;

			m_trailTail.ClearTrail();
			m_trailTail.StopEmitting();

			m_trailTail.trailAnchorParent = transform.parent;

			// Nearly invisible until the appear action scales it up to one.
			c_quad.transform.localScale = Vector3.one*0.001f;

			GetComponent<Renderer>().enabled = true;

			m_dyingAction.Stop ();
			m_appearAction.Stop();

			// A reused instance starts as a lead with no followers.
			m_myPack.Clear();
			m_myLead = null;
		}

		public override bool OnSpawn(float spawnedWithDelay)
		{
			// Adds up to one second of random age. Age raises the speed cap and makes this
			// instance a preferred lead in SearchForLeader.
			m_lifeTime = spawnedWithDelay + Random.value;
			m_trailTail.StopEmitting();
			return base.OnSpawn(spawnedWithDelay);
		}

		protected override Action GetAppearSoundAction()
		{
			return new SoundLibrary.PlaySoundAction (SoundLibrary.EffectList.MissileAppear, gameObject);
		}

		public void DoUpdate()
		{
			if (!initialized)
				return;

			BasicUpdate ();

			// While hiding or frozen, age and state do not advance.
			if (m_hideAction.IsActive() || m_fronzen) {
				return;
			}

			m_lifeTime += Time.deltaTime;

			switch(m_state)
			{
			// Runs for one frame only: it stops the body, rebuilds the appear action so the
			// scale-up starts after m_anticipationDuration, and moves on to Appearing.
			case State.Anticipation:

				GetComponent<Rigidbody>().velocity = Vector3.zero;
				GetComponent<Rigidbody>().angularVelocity = Vector3.zero;

				m_appearAction.Stop();
				m_appearAction.Clear();
				
				m_appearAction.Add(GetAnticipationAction());
				m_appearAction.AddWithDelay(new ScaleInterpolation(c_quad.transform,Vector3.one*0.001f,Vector3.one,0.15f,Ease.OutBack),m_anticipationDuration);
				
				m_appearAction.Execute ();

				m_state = State.Appearing;
				break;

			case State.Appearing:
				if(!m_appearAction.isActive)
				{
					m_state = State.Seeking;
					
					// The trail is shown once, on the frame the appear action ends.
					m_trailTail.ShowTrailTail().Execute();
				}
				break;			

			case State.Seeking:

				// While scared, steering is skipped so the velocity set by GetScared carries the
				// body away.
				if(m_scaredTimer > 0)
				{
					m_scaredTimer -= Time.deltaTime;
				}
				else
				{
					// A lead or a loner steers itself; a follower tracks its lead.
					if(m_myLead == null)
					{
						ProcessSeeking();
					}
					else
					{
						ProcessFlocking();
					}
				}

				

				break;

			case State.Injection:
				break;

			case State.Dying:
				
				// Once the trail hide and explosion finish, the crash sound plays and the instance
				// goes back to the pool.
				if(!m_dyingAction.IsActive())
				{
					m_gameManagersSet.soundEffectPlayer.PlaySound(SoundLibrary.EffectList.MissileCrash,gameObject);
					Remove();
				}
				
				break;
			}
		}

		void ProcessSeeking()
		{
			// Picks a new target when the current one is gone, dead, or older than 0.5 s.
			if(m_currentTarget == null || !m_currentTarget.IsAlive() || m_dynamicTargettingTimer > 0.5f)
			{
				m_dynamicTargettingTimer = 0;
				m_currentTarget = FindClosestPlayer();
			}

			m_dynamicTargettingTimer += Time.deltaTime;
			
			// Damps spin each frame by friction*dt; at 60 fps that is about 3.5*0.0167 ≈ 6%.
			GetComponent<Rigidbody>().angularVelocity -= GetComponent<Rigidbody>().angularVelocity*friction*Time.deltaTime;
				
			// Set only when the player lies within about 60° ahead (dot > 0.5) and is the first
			// non-enemy thing the cast hits; avoidance is then skipped and the target pull runs at
			// full strength.
			bool nothingAhead = false;
			if(m_lifeTime > m_prepareTime && m_currentTarget != null)
			{
				RaycastHit hit;
				Vector3 targetDir = (m_currentTarget.transform.position - transform.position);
				targetDir.Normalize();

				float d = Vector3.Dot(transform.up,targetDir);

				if(d > 0.5f && Physics.SphereCast(transform.position + targetDir*0.1f,0.1f,targetDir,out hit,Mathf.Infinity,~m_enemyLayer))
				{
					nothingAhead |= hit.collider.CompareTag(PlayerStats.playerTag);

				}
			}

			if(!nothingAhead)
			{
				RaycastHit hit;
				// Forward cast of radius 0.3 against walls and platforms. Strength is the inverse
				// squared distance, floored at 0.001: a hit 0.5 units away gives dist 0.25 and
				// strength 4.
				if(Physics.SphereCast(transform.position,0.3f,transform.up,out hit,Mathf.Infinity,m_wallLayer | m_platformLayer))
				{
					float dist = (hit.point - transform.position).sqrMagnitude;
					float strength = 1.0f/Mathf.Max(0.001f,dist);
					
					// Stays 1 when the hit is a wall at squared distance 1 or more.
					float rotDir = 1;
					
					if(hit.collider.CompareTag("Platform"))
					{
						Vector3 n = hit.point - hit.collider.transform.position;
						
						Transform pT = hit.collider.transform;

						// If one end of the platform is within 0.2 of the arena half-width on x or
						// y, the body steers toward the other end rather than the platform centre.
						// The turn is scaled by the distance and heading, clamped to 0.1–10.
						float worldHalfSize = Game.Get().GetScenarioArea().GetWidth()*0.5f;

						Vector3 testVec_1 = pT.position + pT.right*pT.localScale.x*0.5f;
						Vector3 testVec_2 = pT.position - pT.right*pT.localScale.x*0.5f;

						if(testVec_1.x+0.2f > worldHalfSize || testVec_1.y+0.2f > worldHalfSize || 
							testVec_1.x-0.2f < -worldHalfSize || testVec_1.y-0.2f < -worldHalfSize)
						{
							n = testVec_2 - hit.collider.transform.position;

							Vector3 nN = n.normalized;
							rotDir = GetRotDir(transform.up,nN)*Mathf.Clamp(dist + Vector3.Dot(transform.up,nN),0.1f,10);
						}
						else if(testVec_2.x+0.2f > worldHalfSize || testVec_2.y+0.2f > worldHalfSize || 
					            testVec_2.x-0.2f < -worldHalfSize || testVec_2.y-0.2f < -worldHalfSize)
						{
							n = testVec_1 - hit.collider.transform.position;

							Vector3 nN = n.normalized;
							rotDir = GetRotDir(transform.up,nN)*Mathf.Clamp(dist + Vector3.Dot(transform.up,nN),0.1f,10);
						}
						else
						{
							// With both ends clear of the edge, it turns toward the direction from
							// the platform centre to the hit point.
							rotDir = GetRotDir(transform.up,n.normalized);
						}
					}
					else if(hit.collider.CompareTag("Wall") && dist < 1)
					{
						// Close to a wall, it casts left and right and turns toward the farther
						// wall. A positive z spin turns up toward -right, so rotDir 10 turns left
						// when the left wall is farther away.
						Vector3 posX = transform.right;
						Vector3 negX = -transform.right;
						
						float dX_pos = float.PositiveInfinity;
						float dX_neg = float.PositiveInfinity;
						
						RaycastHit hit2;
						
						if (Physics.Raycast (transform.position, negX, out hit2, Mathf.Infinity, m_wallLayer)) {
							dX_neg = (transform.position - hit2.point).sqrMagnitude;
						}
						
						if (Physics.Raycast (transform.position, posX, out hit2, Mathf.Infinity, m_wallLayer)) {
							dX_pos = (transform.position - hit2.point).sqrMagnitude;
						}
						
						if(dX_neg > dX_pos)
						{
							rotDir = 10;
						}
						else
						{
							rotDir = -10;
						}
					}
					
					// Squaring drops the sign, so early on the turn is always positive: -10
					// becomes 100.
					if(m_lifeTime < m_prepareTime)
					{
						rotDir *= rotDir;
					}

					GetComponent<Rigidbody>().angularVelocity += Vector3.forward*Time.deltaTime*strength*angularAccelerationAvoidance*rotDir;
				}
			}
			
			if(m_currentTarget != null)
			{
				Vector3 targetDir = (m_currentTarget.transform.position - transform.position);
				
				// targetDir is not normalized, so the pull grows with distance; a target behind
				// the body gives 0.
				float dotAngle = Mathf.Max(0,Vector3.Dot(transform.up,targetDir));
				
				if(!nothingAhead)
				{
					// The pull drops to 40% when the path to the player is not confirmed clear.
					dotAngle *= 0.4f;
				}
				
				GetComponent<Rigidbody>().angularVelocity += Vector3.forward*GetRotDir(transform.up,targetDir.normalized)*Time.deltaTime*angularAcceleration*dotAngle;
			}

			
			GetComponent<Rigidbody>().velocity += transform.up*Time.deltaTime*acceleration;

			
			GetComponent<Rigidbody>().angularVelocity = Vector3.ClampMagnitude(GetComponent<Rigidbody>().angularVelocity,angularMaxSpeed);
			// The speed cap ramps up over the first 0.5 s of age: at 0.25 s it is 4.3*0.5 = 2.15.
			GetComponent<Rigidbody>().velocity = Vector3.ClampMagnitude(GetComponent<Rigidbody>().velocity,maxSpeed*Mathf.Min(m_lifeTime/0.5f,1));

			// A loner looks for a lead with an 80% chance per frame. A pack of one to three
			// disbands with a 30% chance, and its followers become loners.
			if(m_myPack.Count == 0)
			{
				if(Random.value < 0.8f)
				{
					SearchForLeader(m_currentTarget);
				}
			}
			else if(m_myPack.Count <= 3)
			{
				if(Random.value < 0.3f)
				{
					for(int i = 0;i < m_myPack.Count;i++)
					{
						m_myPack[i].SetNewLead(null);
					}
					
					m_myPack.Clear();
				}
			}

			// With a 50% chance per frame, it tries to merge into a larger nearby pack.
			if(Random.value < 0.5f)
			{
				JoinOtherLeads();
			}
		}

		void ProcessFlocking()
		{
			// A follower of a living lead should have no pack; this logs the case and pauses the
			// editor.
			if(m_myPack.Count > 0 && m_myLead.AreYouAlive())
			{
				Debug.LogError ("m_myPack.Count > 0");
				Debug.Break ();
			}

			Rigidbody rb = GetComponent<Rigidbody>();

			// When the lead has stopped seeking, it looks for another lead toward the nearest
			// player this frame and steers again from the next frame.
			if(!m_myLead.AreYouAlive())
			{
				SearchForLeader(FindClosestPlayer());
				return;
			}

			float slower = 1;

			// Aims 0.2 s ahead of the lead, with the heading blended 20% toward the lead's own
			// heading.
			Vector3 desiredPos = m_myLead.transform.position + m_myLead.GetComponent<Rigidbody>().velocity*0.2f;

			Vector3 desiredDir = desiredPos - transform.position;
			Vector3 desired_newUP = Vector3.Slerp(desiredDir.normalized,m_myLead.transform.up,0.2f);

			rb.angularVelocity += Vector3.forward*GetRotDir(transform.up,desired_newUP.normalized)*Time.deltaTime*angularAcceleration*slower;
			rb.velocity += transform.up*Time.deltaTime*acceleration*slower;

			rb.angularVelocity = Vector3.ClampMagnitude(GetComponent<Rigidbody>().angularVelocity,angularMaxSpeed*slower);
			rb.velocity = Vector3.ClampMagnitude(GetComponent<Rigidbody>().velocity,maxSpeed*Mathf.Min(m_lifeTime/0.5f,1)*slower);
		}

		void JoinOtherLeads()
		{
			// Looks for a lead within squared distance 3.5 (about 1.87 units) whose pack is
			// strictly larger than its own. If it finds one, it hands its own followers to that
			// lead and then follows it. A loner with no pack joins any nearby lead that has at
			// least one follower, and equal packs never merge.
			List<Flocker> myFlock = ((FlockerPoolManager)InstancePoolManager<Flocker>.Get()).GetActiveInstances();
			
			int numPack = m_myPack.Count;
			
			for(int i = 0;i < myFlock.Count;i++)
			{
				Flocker f = myFlock[i];
				
				if(f.m_myLead == null && f != this && f.AreYouAlive())
				{
					Vector3 diff = (f.transform.position - transform.position);
					float dist = diff.sqrMagnitude;
					
					if(dist < 3.5f)
					{
						int numPackInterest = f.m_myPack.Count;
						
						if(numPackInterest > numPack)
						{
							for(int j = 0;j < numPack;j++)
							{
								m_myPack[j].SetNewLead(f);
							}
							
							m_myPack.Clear();
							
							SetNewLead(f);
							return;
						}
					}
				}
			}
		}

		/// <summary>
		/// Null detaches this instance. Self or one of its own followers is rejected with a log.
		/// Otherwise the lead is resolved to the root of its chain, the current followers are
		/// re-pointed to that root, and this instance registers itself there.
		/// </summary>
		void SetNewLead(Flocker newLead)
		{
			if(newLead == null)
			{
				m_myLead = null;
			}
			else
			{
				if(newLead == this)
				{
					Debug.LogError("newLead == this");
					newLead = null;
					return;
				}

				if(m_myPack.Contains(newLead))
				{
					Debug.LogError("m_myPack.Contains(newLead)");
					newLead = null;
					return;
				}

				newLead = newLead.GetRecursiveLead();
			}

			for(int i = 0;i < m_myPack.Count;i++)
			{
				m_myPack[i].SetNewLead(newLead);
			}
			
			m_myPack.Clear();

			m_myLead = newLead;

			if(m_myLead != null)
			{
				m_myLead.ImInYourPackNow(this);
			}
		}

		/// <summary>
		/// Only seeking instances react. Within squared distance 5, the velocity is replaced by a
		/// push away from origin: at squared distance 2, str is 3/2 = 1.5 and the speed falls
		/// between 0.45 and 1.5.
		/// </summary>
		void GetScared(Vector3 origin)
		{
			if (!AreYouAlive()) {
				return;
			}

			Vector3 diff = transform.position - origin;
			
			float dist = diff.sqrMagnitude;
			
			if(dist < 5)
			{
				float str = m_scaryFactor/Mathf.Max(dist,1);
				
				GetComponent<Rigidbody>().velocity = diff.normalized*UnityEngine.Random.Range(0.3f,1.0f)*str;

				m_scaredTimer = m_scaryTime;
			}
		}

		/// <summary>
		/// Follows the chain through living leads; when the lead is missing or dead, this instance
		/// is the root.
		/// </summary>
		Flocker GetRecursiveLead()
		{
			if(m_myLead != null && m_myLead.AreYouAlive())
			{
				if(m_myPack.Count > 0)
				{
					Debug.LogError ("m_myPack.Count > 0");
				}

				return m_myLead.GetRecursiveLead();
			}
			else
			{
				return this;
			}
		}

		/// <summary>
		/// Adds the follower without checking for duplicates, after logging any broken pack rule.
		/// </summary>
		void ImInYourPackNow(Flocker newFlocker)
		{
			if(newFlocker.m_myPack.Count > 0)
			{
				Debug.LogError("newFlocker.m_myPack.Count > 0");
				Debug.Break();
			}

			if(m_myLead != null && m_myLead.AreYouAlive())
			{
				Debug.LogError("m_myLead != null");
				Debug.Break();
			}

			m_myPack.Add(newFlocker);
		}


		/// <summary>
		/// Enemies only push followers apart, using fixedDeltaTime because this runs in the physics
		/// step. Any other collider kills the instance; walls and platforms first emit particles
		/// tinted with the surface's front colour or material colour.
		/// </summary>
		void OnTriggerStay(Collider other)
		{
			if(m_hideAction.isActive)
				return;

			if(m_state == State.Seeking)
			{
				if(other.CompareTag("Enemy"))
				{
					if(m_myLead != null)
					{
						Vector3 diff = transform.position - other.transform.position;

						GetComponent<Rigidbody>().velocity += diff.normalized*Time.fixedDeltaTime*repellingForce;
					}
				}
				else
				{
					// Set before Die so that a death with no player centres the explosion just
					// ahead of the nose.
					dyingOrigin = transform.position + transform.up*0.2f;

					if(other.CompareTag("Wall") || other.CompareTag("Platform"))
					{
						Color color = Color.white;
						
						TwoSidedMeshControl tMC = other.gameObject.GetComponentInChildren(typeof(TwoSidedMeshControl)) as TwoSidedMeshControl;
						
						if(tMC)
						{
							color = tMC.GetFrontColor();
						}
						else
						{
							Renderer r = other.gameObject.GetComponentInChildren(typeof(Renderer)) as Renderer;
							
							if(r)
							{
								color = r.material.color;
							}
						}
						
						CollisionParticles p = InstancePoolManager<CollisionParticles>.Get().GetInstance();
						p.Setup(dyingOrigin,-transform.up,color);
					}

					Die (null,-1,Enemy.DieCause.Unknown);
				}
			}

		}

		/// <summary>
		/// Touching a player after the prepare time switches to Injection. AreYouAlive then returns
		/// false, so followers drop this instance as their lead.
		/// </summary>
		void OnTriggerEnter(Collider other)
		{
			if(m_state != State.Seeking)
				return;

			if(m_lifeTime < m_prepareTime)
				return;

			if(other.CompareTag(PlayerStats.playerTag))
			{
				m_currentTarget = other.GetComponent(typeof(PlayerStats)) as PlayerStats;

				m_state = State.Injection;

				StartInjection(m_currentTarget,injectionTime);
			}
		}

		/// <summary>
		/// Follows the first living instance within squared distance 6 that scores lower on squared
		/// distance to the target minus age. For example, an own score of 9-1 = 8 against another's
		/// 10-3 = 7 makes it follow the other. If no instance qualifies or the target is null, it
		/// detaches.
		/// </summary>
		void SearchForLeader(PlayerStats target)
		{
			m_currentTarget = target;

			if(m_currentTarget != null)
			{
				
				List<Flocker> myFlock = ((FlockerPoolManager)InstancePoolManager<Flocker>.Get()).GetActiveInstances();
				
				Vector3 target_pos = m_currentTarget.transform.position;
				Vector3 diff = target_pos - transform.position;
				float dist = diff.sqrMagnitude;
				
				for(int i = 0;i < myFlock.Count;i++)
				{
					Flocker f = myFlock[i];
					
					if(f != this && f.AreYouAlive())
					{
						Vector3 diff_2 = (f.transform.position - transform.position);
						float dist_2 = diff_2.sqrMagnitude;
						
						if(dist_2 < 6)
						{
							Vector3 diff_target = target_pos - f.transform.position;
							float dist_target = diff_target.sqrMagnitude;
							
							if(dist_target - f.m_lifeTime < dist - m_lifeTime)
							{
								SetNewLead(f);
								return;
							}
						}
					}
				}
			}

			SetNewLead(null);
		}

		/// <summary>
		/// Only Seeking counts, so appearing, injecting and dying instances are never leads or
		/// flock members.
		/// </summary>
		bool AreYouAlive()
		{
			return m_state == State.Seeking;
		}

		protected override void OnInjectionEnd(PlayerStats playerKilled)
		{
			// Pushes each chunk of the killed player outward at speed 5, plus 5 along this
			// instance's heading.
			GameObject[] v = playerKilled.c_dieAndRespawn.chunks;

			Vector3 add = transform.up*5;
			
			for(int i = 0;i < v.Length;i++)
			{
				Rigidbody rb = v[i].GetComponent<Rigidbody>();
				Vector3 d = rb.transform.position - transform.position;

				rb.velocity += d.normalized*5+add;
			}

			Die (playerKilled,-1,Enemy.DieCause.Unknown);
		}

		protected override Action SetupHideAction()
		{
			ActionParallelList pAl = new ActionParallelList();

			pAl.Add(base.SetupHideAction());
			pAl.Add(m_trailTail.GenerateHideTrailTail(0.3f));

			ActionList main = new ActionList();

			// Stops any running death action first, then hides the base visuals and the trail in
			// parallel.
			main.Add(new StopAction(m_dyingAction));
			main.Add(pAl);

			return main;
		}

		/// <summary>
		/// The z component of the cross product is a signed turn, positive meaning
		/// counterclockwise: up (0,1,0) toward (1,0,0) gives -1, a clockwise turn. When the two
		/// directions are nearly parallel (|z| ≤ 0.1), it returns 1 if they point opposite ways and
		/// 0 if they are aligned.
		/// </summary>
		float GetRotDir(Vector3 currentDir,Vector3 targetDir)
		{
			Vector3 c = Vector3.Cross(currentDir,targetDir);
			
			float yc = Vector3.Dot(c,Vector3.forward);
			
			if(Mathf.Abs(yc) > 0.1f)
			{
				return yc;
			}
			else
			{
				if(Vector3.Dot(currentDir,targetDir) < 0)
				{
					return 1;
				}
				else
				{
					return 0;
				}
			}
		}

		public override void Die(PlayerStats player,int attackID,Enemy.DieCause dieCause)
		{
			// Ignored while hiding or once dying or off. Any cause is passed to the base class as
			// Unknown.
			if(m_hideAction.IsActive())
				return;

			if(m_state == State.Dying || m_state == State.Off)
				return;

			base.Die (player,attackID,Enemy.DieCause.Unknown);

			// Velocity is zeroed only on non-kinematic bodies.
			if(!GetComponent<Rigidbody>().isKinematic)
			{
				GetComponent<Rigidbody>().velocity = Vector3.zero;
				GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
			}

			Vector3 centerPos = dyingOrigin;
			Vector3 vel = Vector3.zero;
			float explosionStr = 2;

			// A kill by a player centres a stronger explosion (8 instead of 2) on the player and
			// carries the player's velocity.
			if(player != null)
			{
				vel = player.GetComponent<Rigidbody>().velocity;
				centerPos = player.transform.position;
				explosionStr = 8;
			}

			new ShakeCameraAction(0.05f,5,0.05f).Execute();

			m_dyingAction.Stop();
			m_dyingAction.Clear();
			
			m_dyingAction.Add(m_trailTail.GenerateHideTrailTail(0.3f));

			m_dyingAction.Add(EnemyExplosionAction(centerPos,explosionStr,vel));

			m_dyingAction.Execute();

			m_state = State.Dying;

			// Hidden and non-colliding at once; DoUpdate removes it when the death action ends.
			GetComponent<Renderer>().enabled = false;
			GetComponent<Collider>().enabled = false;

			// Followers are not told directly; they find their lead gone through AreYouAlive.
			m_myPack.Clear();

			// Only player kills scare the other active instances around the explosion centre.
			if(player != null)
			{
				List<Flocker> myFlock = ((FlockerPoolManager)InstancePoolManager<Flocker>.Get()).GetActiveInstances();
				
				for(int i = 0;i < myFlock.Count;i++)
				{
					myFlock[i].GetScared(centerPos);
				}
			}
		}

		public override void SetColor(Color color)
		{
			base.SetColor(color);

			c_quad.color = color;
			m_trailTail.SetMaterialColor(color);
		}

		public override void Remove()
		{
			// The Off check keeps the instance from being pooled twice; pooling is skipped under
			// the TrailerBigger test setting.
			if(m_state != State.Off)
			{
				base.Remove ();

				if(TestSettings.Get().initialState != TestSettings.InitialState.TrailerBigger)
				{
					InstancePoolManager<Flocker>.Get().AddInstanceToPool(this);
				}
				
				m_state = State.Off;
			}
		}

		void OnDrawGizmos()
		{
			// Draws a blue line from each follower to its lead and a green sphere on each lead or
			// loner.
			if(AreYouAlive())
			{
				if(m_myLead != null)
				{
					Gizmos.color = Color.blue;
					Gizmos.DrawLine(transform.position,m_myLead.transform.position);
				}
				else
				{
					Gizmos.color = Color.green;
					Gizmos.DrawWireSphere(transform.position,0.2f);
				}
			}
		}
	}
}
