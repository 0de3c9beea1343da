/*
 * Runs a pooled enemy drawn as a thin rounded bar. After an optional anticipation, it sphere-casts
 * along its up axis to a wall or platform, grows to full height over the charge time, then slides
 * towards that hit point. While swapping, it hurts any living player it touches. DoUpdate steps
 * through the Anticipation, Charging, Swapping and Dying states. The timing those steps share is
 * kept in m_timeToStartJumping and m_timer, set in turn by OnSpawn, the anticipation and the
 * Charging state. On arrival the bar dies by itself and returns to the pool.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using lemon;
using lemon.flat;
using UnityEngine.Rendering;
using Action = lemon.Action;

namespace flatHeroes
{
	public class Swapper : Enemy
	{
		/// <summary>
		/// Slide speed in units per second; the slide lasts distance/swapSpeed.
		/// </summary>
		private float swapSpeed 			        = 5.0f;
		
		/// <summary>
		/// Duration of the height growth in Jump, also subtracted when m_timer is started.
		/// </summary>
		private float m_chargeTime 		        = 0.5f;
		/// <summary>
		/// m_timer value at which the slide starts moving.
		/// </summary>
		private float m_chargeWaitTime 	        = 0.2f;

		private ActionParallelList m_appearAction = new ActionParallelList();
		
		private ActionList m_chargeAction		= new ActionList();
		private ActionParallelList m_dyingAction= new ActionParallelList(4);

		/// <summary>
		/// Full bar size (0.08 wide, 0.3 high), used for the contour, collider, sphere-cast radius,
		/// jump end offset and explosion origin.
		/// </summary>
		private Vector3 m_defaultScale			= new Vector3(0.08f, 0.3f, 1.0f);

		public float scaleFactor				= 1.0f;

		private enum eSwapperState          	{Anticipation, 
													Charging, 
													Swapping, 
													Dying, Off }

		private int m_wallLayer                 = 0;
		private int m_platformLayer             = 0;
		
		private bool m_hasJumped                = false;
		
		private eSwapperState m_currentState    = eSwapperState.Anticipation;
		private float m_currentSpawnDelay       = 0.0f;
		/// <summary>
		/// Reference time for the jump: spawn time minus spawn delay, pushed later by the
		/// anticipation duration when it plays.
		/// </summary>
		private float m_timeToStartJumping      = 0.0f;
		/// <summary>
		/// Slide clock: negative while the charge is still due, then advanced by deltaTime in
		/// Swapping.
		/// </summary>
		private float m_timer                   = 0;

		private Vector3 m_jumpStartPosition     = Vector3.zero;
		private Vector3 m_jumpEndPosition       = Vector3.zero;

		private QuadRoundedCornersContour c_roundedQuadrilateralContour = null;


		private Action m_deactivateRenderer		= null;

		public AnimationCurve m_expandCurve		= null;

		private bool m_skipAnticipation			= false;

		public override void Init()
		{
			// Bit masks (1 << layer), so the two can be ORed into one sphere-cast mask.
			m_wallLayer = 1 << LayerMask.NameToLayer("WallLayer");
			m_platformLayer = 1 << LayerMask.NameToLayer("PlatformLayer");


			m_chargeAction.Clear();
			
			m_deactivateRenderer = new ActivateRenderer(GetComponent<Renderer>(), false);

			transform.localScale = m_defaultScale;
			
			transform.localScale = Vector3.one;

			c_roundedQuadrilateralContour = new QuadRoundedCornersContour();
			c_roundedQuadrilateralContour.cornerRadius = StyleManager.Get().swapperRoundness;
			c_roundedQuadrilateralContour.numSegmentsPerCorner = 2;
			c_roundedQuadrilateralContour.width = m_defaultScale.x;
			c_roundedQuadrilateralContour.height = m_defaultScale.y;
			
			Shape shape = gameObject.AddComponent<Shape>();
			shape.SetOutContour(c_roundedQuadrilateralContour);

			shape.UpdateVertices();

			bool isTrailerStage = TestSettings.Get().trailerStage;
			InitEnemyExplosionVoronoi(10, 4, new VoronoiSplitter.PointsComposition(Vector2.up, Ease.OutCirc), isTrailerStage);

			BoxCollider collider = GetComponent<BoxCollider>();
			collider.size = m_defaultScale;
			
			// The height is zeroed only after the vertices, explosion pieces and collider were set
			// up at full size. The bar therefore starts flat, and Jump grows it back to
			// m_defaultScale.y.
			c_roundedQuadrilateralContour.height = 0.0f;
						
			base.Init();
		}

		public override void Reset()
		{
			base.Reset();

			GetComponent<Renderer>().enabled = true;

			m_hasJumped = false;
			m_chargeAction.Stop();
			m_dyingAction.Stop();
			m_appearAction.Stop();
			m_currentState = eSwapperState.Anticipation;
			transform.localScale = Vector3.one;

			if(c_roundedQuadrilateralContour != null)
				c_roundedQuadrilateralContour.height = 0.0f;
		}

		/// <summary>
		/// Stops the height growth; DoUpdate then does nothing while the Swapper is frozen.
		/// </summary>
		public override void Freeze()
		{
			m_chargeAction.Stop();
			
			base.Freeze();
		}

		public override bool OnSpawn(float spawnedWithDelay)
		{
			m_currentSpawnDelay = spawnedWithDelay;

			m_timeToStartJumping = Time.time - m_currentSpawnDelay;
			
			return base.OnSpawn(spawnedWithDelay);
		}

		protected override Action GetAppearSoundAction()
		{
			return new SoundLibrary.PlaySoundAction(SoundLibrary.EffectList.SwapperAppear, gameObject);
		}

		/// <summary>
		/// Single use: the next Anticipation pass skips the animation and its time, then clears the
		/// flag.
		/// </summary>
		public void SkipAnticipation()
		{
			m_skipAnticipation = true;
		}

		public void DoUpdate()
		{
			if(!initialized)
				return;

			BasicUpdate();

			if(m_hideAction.IsActive() || m_fronzen)
				return;

			switch(m_currentState)
			{
			case eSwapperState.Anticipation:
				if(!m_skipAnticipation)
				{
					m_appearAction.Stop();
					m_appearAction.Clear();
					m_appearAction.Add(GetAnticipationAction());
					m_appearAction.Execute();
					// Moves the jump schedule later by the anticipation, so m_timer keeps counting
					// from the end of the charge.
					m_timeToStartJumping += m_anticipationDuration;
				}

				m_skipAnticipation = false;
				
				m_currentState = eSwapperState.Charging;
				
				break;

			case eSwapperState.Charging:
				RaycastHit hit;
				
				// Casts once, after the anticipation ends, with a sphere half the bar's width and
				// unlimited range. If nothing is hit, the Swapper stays in Charging and tries
				// again next frame.
				if(!m_appearAction.isActive && !m_hasJumped && Physics.SphereCast(transform.position, m_defaultScale.x*0.5f, transform.up, out hit, Mathf.Infinity, m_wallLayer|m_platformLayer))
					{
						// Example: spawn at 10 with delay 0.3 and anticipation 0.5 gives a
						// reference of 10.2; casting at 10.25 starts the timer at 10.25 - 10.2 -
						// 0.5 = -0.45.
						m_timer = Time.time - m_timeToStartJumping - m_chargeTime;
						
						Jump(hit.point);
						
						m_hasJumped = true;
					}
				break;

			case eSwapperState.Swapping:
				m_timer += Time.deltaTime;
				
				// Movement waits for the 0.5 s height growth to finish, while the timer keeps
				// advancing.
				if(!m_chargeAction.IsActive())
				{
					ProcessSwapping();
				}
				break;

			case eSwapperState.Dying:
				if(!m_dyingAction.IsActive())
				{
					Remove();
				}
				break;
			}
		}
		
		private void Jump(Vector3 jumpTargetPosition)
		{
			m_jumpStartPosition = transform.position;
			
			// The end point stops half the full height short of the hit point along transform.up.
			m_jumpEndPosition = jumpTargetPosition - transform.up*m_defaultScale.y*0.5f;

			lemon.flat.QuadRoundedCornersContour.HeightInterpolation heightInterpolation = new lemon.flat.QuadRoundedCornersContour.HeightInterpolation(c_roundedQuadrilateralContour, m_defaultScale.y, m_chargeTime, Ease.OutBack);
			
			m_chargeAction.Stop();
			m_chargeAction.Clear();
			m_chargeAction.Add(heightInterpolation);

			m_chargeAction.Execute();
			m_currentState = eSwapperState.Swapping;
		}
		
		private void ProcessSwapping()
		{
			if(replayableEnemy != null)
			{
				if(replayableEnemy.IsReplaying())
					return;
			}

			Vector3 repulsion = m_jumpEndPosition-m_jumpStartPosition;

			float distance = repulsion.magnitude;
							
			float swapTime = distance/swapSpeed;

			float movementStartTime = m_chargeWaitTime;
			
			// Example: a distance of 4 gives a swapTime of 0.8, so the bar lerps while the timer
			// is between 0.2 and 1.0, then snaps to the end and dies.
			if(m_timer < swapTime + movementStartTime)
			{
				if(m_timer > movementStartTime)
				{
					float t = (m_timer-movementStartTime)/swapTime;
					
					transform.localPosition = Vector3.Lerp(m_jumpStartPosition,m_jumpEndPosition,t);
				}
			}
			else
			{
				transform.localPosition = m_jumpEndPosition;
				
				Die(null, -1, DieCause.Unknown);
			}
		}
		
		void OnTriggerStay(Collider other)
		{
			if(replayableEnemy != null)
			{
				if(replayableEnemy.IsReplaying())
					return;
			}
			
			if(m_currentState == eSwapperState.Swapping && other.CompareTag(PlayerStats.playerTag))
			{
				// Hits are allowed once the timer passes -0.1, which can be during the last part
				// of the charge.
				if(m_timer > -0.1f)
				{
					PlayerStats playerStats = other.GetComponent(typeof(PlayerStats)) as PlayerStats;

					if(playerStats.IsAlive())
					{
						playerStats.Hit(PlayerStats.KillCause.Enemy);

						// Each chunk of the hit player is pushed 2 units/s away from the bar plus
						// 0.5 along the bar's up axis.
						GameObject[] pieces = playerStats.c_dieAndRespawn.chunks;

						Vector3 up = transform.up*0.5f;
						for(int i = 0; i < pieces.Length; i++)
						{
							Rigidbody p = pieces[i].GetComponent<Rigidbody>();
							
							Vector3 repulsion = p.transform.position-transform.position;
							
							p.velocity += repulsion.normalized*2.0f + up;
						}
					}
				}
			}
		}

		public override void Die(PlayerStats player, int attackID, DieCause dieCause)
		{
			if(m_hideAction.IsActive())
				return;
			
			// These conditions leave only Swapping with the charge finished, so the Swapper cannot
			// be killed before it moves, and it cannot die twice.
			if(m_currentState != eSwapperState.Dying && m_currentState != eSwapperState.Off && m_currentState != eSwapperState.Anticipation && m_currentState != eSwapperState.Charging && !m_chargeAction.IsActive())
			{
				m_gameManagersSet.soundEffectPlayer.PlaySound(SoundLibrary.EffectList.SwapperDie, gameObject);


				m_currentState = eSwapperState.Dying;
				
				m_chargeAction.Stop();
				
				Vector3 explosionPosition = transform.position + transform.up*m_defaultScale.y*0.5f;
				float explosionSpeed = 1.5f;
				Vector3 dieVelocity = Vector3.zero;
				
				if(player != null)
				{
					// A player kill centres the burst on the player, with the player's velocity
					// and a faster spread; otherwise it bursts from the bar's midpoint at speed
					// 1.5.
					dieVelocity = player.GetComponent<Rigidbody>().velocity;
					explosionPosition = player.transform.position;
					explosionSpeed = 4.0f;
				}

				m_dyingAction.Stop();
				m_dyingAction.Clear();
				m_dyingAction.Add(EnemyExplosionAction(explosionPosition, explosionSpeed, dieVelocity));
				m_dyingAction.Add(m_deactivateRenderer);
				m_dyingAction.Execute();

				base.Die(player, -1, DieCause.Unknown);
			}
		}

		public override void SetColor(Color color)
		{
			base.SetColor(color);
			
			GetComponent<Renderer>().material.color = color;
		}
		
		public override void Remove()
		{
			// The Off state guards against a second pool insertion when Remove is called again.
			if(m_currentState != eSwapperState.Off)
			{
				base.Remove();
	
				InstancePoolManager<Swapper>.Get().AddInstanceToPool(this);
				
				m_currentState = eSwapperState.Off;
			}
		}

		public override void RegisterToPalleteChange()
		{
			// Adds this renderer to the shared collection of Swapper renderers in EnemyManager.
			EnemyManager.enemiesSwapperBunch.Add(GetComponent<Renderer>());
		}

	}
}
