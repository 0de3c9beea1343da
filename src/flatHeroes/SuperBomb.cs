/*
 * Runs a pooled special enemy that idles with a pulsing hexagon and, when killed by a player,
 * blows out a growing ring that kills the enemies and sub-enemies its trigger sphere reaches. Init
 * builds every animation once as reusable lemon action lists. DoUpdate drives a three-state
 * machine each frame, and TriggerExplosion or Die switch it to Exploding. While exploding, the
 * sphere collider radius follows an interpolation and OnTriggerEnter does the killing. When both
 * the explosion timeline and the dying animation have ended, the bomb dies as a normal enemy if
 * flagged, then puts itself back in the pool.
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
	/// <summary>
	/// Explodes and kills enemies when it is triggered
	/// </summary>

	public class SuperBomb : Enemy
	{
		/// <summary>
		/// Hexagon body; the appear and pulse animations work on its transform scale, which rests
		/// at m_circleScale.
		/// </summary>
		public Circle c_circle 							= null;

		/// <summary>
		/// Shared by all bombs and dispatched by TriggerExplosion only, so the silent death in Die
		/// fires nothing.
		/// </summary>
		public static lemon.Event onSuperBombExplode = new lemon.Event();

		/// <summary>
		/// Incremented per kill in OnTriggerEnter, read by GetAwesomeScore and zeroed in Reset.
		/// </summary>
		private int m_numEnemiesKilled					= 0;
		
		
		/// <summary>
		/// Player credited with the kills; OnTriggerEnter kills nothing while this is null.
		/// </summary>
		private PlayerStats m_playerTriggerer 			= null;
		private SphereCollider c_sphereCollider 		= null;

		/// <summary>
		/// Drives the collider radius from m_defaultScale (1) to explosionSize (80) in
		/// explosionTime*0.5, i.e. 1 second.
		/// </summary>
		private FloatInterpolation m_explosionScaleInterpolation 	= null;
		
		private ActionList m_explodeAction              = null;
		
		/// <summary>
		/// Inner radius of the explosion ring as last copied after a physics step; OnTriggerEnter
		/// skips targets lying more than 5 units inside it.
		/// </summary>
		private float m_inRadiusLastFrame               = 0.0f;
		/// <summary>
		/// Set by FixedUpdate and cleared by DoUpdate once it copies the radius, so the copy
		/// happens at most once per physics step.
		/// </summary>
		private bool m_lastInRadiusUsed                 = false;

		/// <summary>
		/// Parented to the bomb's parent rather than the bomb, so the bomb's own scale and hide
		/// sequence do not act on it as a child.
		/// </summary>
		private Circle m_explosionCircle                = null;
		private Circle m_pulseCircle                    = null;

		private ActionParallelList m_pulseAction        = null;
		private WaitAction m_waitPulseAction            = null;
		private ActionList m_explosionAction            = null;
        private ActionList m_dyingAnimation             = null;

		/// <summary>
		/// Ring radius at bomb scale 1; TriggerExplosion multiplies it by localScale.x, but the
		/// collider interpolation does not.
		/// </summary>
		private float explosionSize                 	= 80.0f;
		private float explosionTime                		= 2.0f;

		private float scaleDownOnExplode				= 0.6f;
		
		public float m_circleScale						= 0.2f;

		private float m_defaultScale					= 1.0f;
		
		private ActionParallelList m_appearAnimation = new ActionParallelList();


		/// <summary>
		/// When false, an ended explosion only removes the bomb and skips base.Die; OnSpawn sets it
		/// back to true on every spawn.
		/// </summary>
		public bool countAsANormalEnemy                 = true;
		
		/// <summary>
		/// Init plays the appear animation once, Idle loops the pulse, Exploding waits for the
		/// animations and then removes the bomb.
		/// </summary>
		private enum eState {Init, Idle, Exploding}

		private eState m_state = eState.Init;

		public int numEnemiesKilled
		{
			get{ return m_numEnemiesKilled; }
		}

		public override void Init()
		{
			m_defaultColor = DefaultColor.Special;

			// Six segments turned by 30 degrees draw the body as a hexagon.
			c_circle.numSegments = 6;
			c_circle.transform.Rotate(Vector3.forward*30.0f);
			c_circle.inRadius = 0.0f;
			c_circle.outRadius = m_defaultScale;
			c_circle.space = 0.0f;
			c_circle.Init();

			c_sphereCollider = GetComponent(typeof(SphereCollider)) as SphereCollider;
            
			m_explosionCircle = Instantiate(Resources.Load("circle",typeof(Circle)),transform.position,Quaternion.identity) as Circle;
			m_explosionCircle.transform.position = transform.position;
			m_explosionCircle.transform.parent = transform.parent;
			m_explosionCircle.GetComponent<Renderer>().material = GetComponent<Renderer>().material;
			m_explosionCircle.space = 0.0f;
			m_explosionCircle.numSegments = 128;
			if(TestSettings.Get().logoMode == TestSettings.LogoMode.OnSuperBombExplodes)
			{
				m_explosionCircle.numSegments = 512;
			}
			m_explosionCircle.Init();

			m_pulseCircle = Instantiate(Resources.Load("circle",typeof(Circle)),transform.position,Quaternion.identity) as Circle;
			m_pulseCircle.transform.position = transform.position;
			m_pulseCircle.transform.rotation = transform.rotation;
			m_pulseCircle.transform.parent = transform;
			m_pulseCircle.GetComponent<Renderer>().material.shader = ShaderUtils.transparentDiffuse;
			m_pulseCircle.space = 0.0f;
			m_pulseCircle.numSegments = c_circle.numSegments;
			m_pulseCircle.Init();

			// The collider reaches full size in 1 second, while the visible ring in
			// TriggerExplosion takes the full 2 seconds.
			m_explosionScaleInterpolation = new FloatInterpolation(m_defaultScale, explosionSize, explosionTime*0.5f, Ease.Explosion);

			float fadeOutTime = 0.3f;
			// Splits the 0.3 s fade: the pulse circle scales for the whole 0.3 s, and the hexagon
			// collapses only in the last 0.3*0.032 = 0.0096 s, starting after 0.2904 s.
			float fadeOutPart = 0.032f;
			ScaleInterpolation fadeScaleAction = new ScaleInterpolation(m_pulseCircle.transform, scaleDownOnExplode*2, fadeOutTime, Ease.InBack);
			fadeScaleAction.useCurrentValueAsStart = true;
			Circle.ExpandCircleAction fadeCircleAction = new Circle.ExpandCircleAction(c_circle, 0.0f, 0.0f, 0.0f, scaleDownOnExplode, fadeOutTime*fadeOutPart, 0.0f, 0.0f, Ease.InQuad);
			fadeCircleAction.useCurrentValueAsStart = true;
			ActionParallelList fadeAwayAction = new ActionParallelList();
			fadeAwayAction.Add(fadeScaleAction);
			fadeAwayAction.AddWithDelay(fadeCircleAction, fadeOutTime*(1.0f - fadeOutPart));

			ActionParallelList disableComponentsAction = new ActionParallelList();
			disableComponentsAction.Add(new ActivateComponents(m_pulseCircle.gameObject,false));
			disableComponentsAction.Add(new ActivateComponents(gameObject,false));

			// Real time with overrides disabled, so the hide sequence keeps wall-clock pace
			// whatever time settings other actions apply.
			ActionList hideCanvasAction = new ActionList();
			hideCanvasAction.timeMode = TimeMode.Real;
			hideCanvasAction.timeOptionsCanBeOverriden = false;
			hideCanvasAction.Add(fadeAwayAction);
			hideCanvasAction.Add(disableComponentsAction);

			WaitAction fadeOutWaitAction = new WaitAction(fadeOutTime);
			fadeOutWaitAction.timeMode = TimeMode.Real;
			fadeOutWaitAction.timeOptionsCanBeOverriden = false;

			// Timeline checked by DoUpdate and FixedUpdate: a 0.3 s real-time wait matching the
			// fade, then the collider radius interpolation.
			m_explodeAction = new ActionList();
			m_explodeAction.Add(fadeOutWaitAction);
			m_explodeAction.Add(m_explosionScaleInterpolation);

			ActionList expandOutCircleAction = new ActionList();
			expandOutCircleAction.Add(hideCanvasAction);
			expandOutCircleAction.Add(m_explosionCircle.Expand(0.0f,0.0f,1.0f,0.003f,Ease.Linear));

			m_dyingAnimation = new ActionList();

			// Visual sequence run through m_dyingAnimation: set a 0.05 min time for this bomb, run
			// expandOutCircleAction, wait briefly, then call the matching finish step.
			m_explosionAction = new ActionList();
			
			m_explosionAction.Add(new SetMinTimeAction(this, 0.05f));
			m_explosionAction.Add(new ExecuteAction(expandOutCircleAction));
			if(TestSettings.Get().logoMode == TestSettings.LogoMode.OnSuperBombExplodes)
			{
				m_explosionAction.Add(new WaitAction(0.03f));
			}
			else
			{
				m_explosionAction.Add(new WaitAction(0.2f));
			}
			m_explosionAction.Add(new FinishMinTimeAction(this));
			
			float normalExpandTime 	= 0.4f;
			float normalShrinkTime 	= 1.5f;

			// The pulse list stays active until this wait ends, so its duration sets the minimum
			// gap between pulses; DoUpdate resets it before each pulse.
			m_waitPulseAction = new WaitAction(2.0f);

			ActionList singlePulseCircleAction = new ActionList();
			singlePulseCircleAction.Add(new ScaleInterpolation(c_circle.transform, Vector3.one*m_circleScale, Vector3.one*m_circleScale*1.2f, 0.1f, Ease.OutQuad));
			singlePulseCircleAction.Add(new ScaleInterpolation(c_circle.transform, Vector3.one*m_circleScale*1.2f, Vector3.one*m_circleScale, 0.2f, Ease.InSin));

			ActionList singlePulseSphereAction = new ActionList();
			singlePulseSphereAction.Add(new ScaleInterpolation(c_circle.transform, Vector3.one*m_circleScale, Vector3.one*m_circleScale*0.9f, 0.08f, Ease.OutQuad));
			singlePulseSphereAction.Add(new ScaleInterpolation(c_circle.transform, Vector3.one*m_circleScale*0.9f, Vector3.one*m_circleScale, 0.06f, Ease.InSin));
			

			// Children run in parallel: the ring is set to scale 1/0.2 = 5 and expands, shrinks to
			// near zero from 0.9 s, the hexagon swells to 1.2x at 0.2 s and dips to 0.9x at about
			// 1.0 s.
			m_pulseAction = new ActionParallelList();
			m_pulseAction.Add(new SetScaleAction(m_pulseCircle.transform, Vector3.one*(1.0f/m_circleScale)));
			m_pulseAction.Add(m_pulseCircle.Expand(0.0f,0.0f,normalExpandTime, normalExpandTime*1.1f, normalShrinkTime, 1.3f, 0.3f, Ease.OutSin, Ease.OutQuartic));
			m_pulseAction.AddWithDelay(new ScaleInterpolation(m_pulseCircle.transform, Vector3.one*(1.0f/m_circleScale), Vector3.one*0.001f, 0.2f, Ease.InQuad), normalShrinkTime*0.6f);
			m_pulseAction.AddWithDelay(singlePulseCircleAction, 0.2f);
			m_pulseAction.AddWithDelay(singlePulseSphereAction, normalShrinkTime*0.67f);
			m_pulseAction.Add(m_waitPulseAction);


			base.Init();
		}
		public override void Reset()
		{
			m_numEnemiesKilled = 0;
			c_circle.inRadius = 0.0f;
			c_circle.outRadius = m_defaultScale;
			c_circle.space = 0.0f;
			c_circle.Init();

			// 0.01 is the start value of the appear animation played in the Init state.
			c_circle.transform.localScale = Vector3.one*0.01f;

			m_state = eState.Init;

			// These guards skip objects that Init has not created yet.
			if(c_sphereCollider != null)
				c_sphereCollider.radius = m_defaultScale;
			if(m_explosionScaleInterpolation != null)
				m_explosionScaleInterpolation.Stop();
            if (m_explosionCircle != null)
            {
                m_explosionCircle.Expand().Stop();
                m_explosionCircle.inRadius = 0.0f;
                m_explosionCircle.outRadius = 0.0f;
            }
            if (m_pulseCircle != null)
            {
                m_pulseAction.Stop();
                m_pulseCircle.GetComponent<Renderer>().enabled = true;
                m_pulseCircle.inRadius = 0.0f;
                m_pulseCircle.outRadius = 0.0f;

            }
            // Stopping the dying list mid-way skips its FinishMinTimeAction step, so the
            // multiplier registered for this bomb is finished here instead.
            if (m_dyingAnimation != null && m_dyingAnimation.IsActive())
            {
                m_dyingAnimation.Stop();
                TimeManager.Get().FinishMultiplier(this);
            }

			GetComponent<Renderer>().enabled = true;

			m_inRadiusLastFrame = 0.0f;
			m_lastInRadiusUsed = false;

			color = StyleManager.currentPalette.special;
            
		}

		protected override Action GetAppearSoundAction()
		{
			return Action.dummy;
		}

		public override bool OnSpawn(float spawnedWithDelay)
		{
			countAsANormalEnemy = true;
			
			return base.OnSpawn(spawnedWithDelay);
		}

		public void DoUpdate()
		{
			BasicUpdate();

			// Nothing advances while the hide action is running.
			if(m_hideAction.IsActive())
				return;
            
			switch(m_state)
			{
			case eState.Init:
				// Rebuilt on each pass through Init, which Reset restores, so every spawn plays a
				// fresh 0.01 to 0.2 scale-up.
				m_appearAnimation.Clear();
				m_appearAnimation.Add(new ScaleInterpolation(c_circle.transform, Vector3.one* 0.01f, Vector3.one* m_circleScale, 0.3f, Ease.OutBack));
				m_appearAnimation.Execute();
                m_gameManagersSet.soundEffectPlayer.PlaySound(SoundLibrary.EffectList.SuperBombAppear, gameObject);
                m_state = eState.Idle;
				break;

			case eState.Idle:
				// A new pulse starts as soon as the previous one ends.
				if(!m_pulseAction.isActive)
				{
					PlayerStats player = FindClosestPlayer();
					if(player != null)
					{
						// A quarter of the distance to the closest player; for example, a player
						// 20 units away gives a 5 s wait. The wait keeps its last value when no
						// player is found.
						m_waitPulseAction.Set(Vector3.Distance(transform.position,player.transform.position)*0.25f);
					}
					m_pulseAction.Execute();
				}
				break;

			case eState.Exploding:
				if(m_explodeAction.IsActive())
				{
					if(m_explosionScaleInterpolation.isActive)
					{
						// The collider follows the interpolation only while it runs; during the
						// 0.3 s wait it keeps the 0 set by TriggerExplosion.
						c_sphereCollider.radius = m_explosionScaleInterpolation.val;
					}
					if(m_lastInRadiusUsed)
					{
						m_inRadiusLastFrame = m_explosionCircle.inRadius;
						m_lastInRadiusUsed = false;
					}
                }
                else if (!m_dyingAnimation.IsActive())
                {
                    // Reached once m_explodeAction has ended (at once on a silent death, where it
                    // never started) and the dying animation has finished. base.Die is called
                    // directly, which bypasses the override that ignores calls while Exploding.
                    if (countAsANormalEnemy)
                    {
                        base.Die(null, -1, DieCause.Unknown);
                    }

                    Remove();
                }
				break;
			}
		}

		void FixedUpdate()
		{
			// Each physics step of the explosion nudges the bomb 0.001 along z and allows DoUpdate
			// to refresh m_inRadiusLastFrame.
			if(m_state == eState.Exploding && m_explodeAction.IsActive())
			{
				transform.position += Vector3.forward*0.001f;

				m_lastInRadiusUsed = true;
			}
		}

		void OnTriggerEnter(Collider collider)
		{
			if(m_state == eState.Exploding && m_playerTriggerer != null)
			{
				if(collider.CompareTag("Enemy"))
				{
					Vector3 enemyPosition = collider.transform.position;
					// Kills unless the target is deep inside the hollow ring: with an inner radius
					// of 30, a target at 26 passes (31 > 30) but one at 20 does not (25 > 30
					// fails).
					if(Vector3.Distance(enemyPosition, transform.position) + 5.0f > m_inRadiusLastFrame)
					{
						Enemy enemy = collider.GetComponent<Enemy>();
						if(enemy != null)
						{
							enemy.Die(m_playerTriggerer,-1, Enemy.DieCause.SuperBomb);

							// Knock-back points from the bomb centre towards the enemy, with
							// length 1.05.
							enemy.dieImpact = (enemyPosition - transform.position).normalized*1.05f;
							enemy.dieImpactOrigin = transform.position;

							m_numEnemiesKilled++;
						}
					}
				}
				else if(collider.CompareTag("SubEnemy"))
				{
					// Same ring test for sub-enemies, but without knock-back data.
					if(Vector3.Distance(collider.transform.position, transform.position) + 5.0f > m_inRadiusLastFrame)
					{
						SubEnemy enemy = collider.GetComponent<SubEnemy>();
						if(enemy != null)
						{
							enemy.Die(m_playerTriggerer,Enemy.DieCause.SuperBomb);
							m_numEnemiesKilled++;
						}
					}
				}                
			}
		}

		public void TriggerExplosion(PlayerStats player)
		{
			// Records the explosion for replay.
			if(replayableEnemy != null)
			{
				ReplayableSuperBomb replayableSuperBomb = replayableEnemy as ReplayableSuperBomb;
				replayableSuperBomb.RegisterExplosion();
			}

			m_state = eState.Exploding;
			
			m_playerTriggerer = player;

			// The collider stays at 0 until the interpolation starts after the 0.3 s wait.
			c_sphereCollider.radius = 0;

			m_inRadiusLastFrame = 0.0f;
			m_lastInRadiusUsed = false;

			if(player != null)
			{
				Vector3 repulsion = transform.position - player.transform.position;
				// Adds 1 unit/s directly away from the bomb plus 2 units/s against gravity to the
				// triggering player.
				player.GetComponent<Rigidbody>().velocity += (-repulsion.normalized*1.0f)-(Physics.gravity.normalized*2.0f);
			}

			m_explosionCircle.transform.position = transform.position + Vector3.forward*0.04f;
			m_explosionCircle.outRadius = 0.12f;
			// The ring grows from 0.12 to explosionSize times the x scale over 2 s; for example,
			// scale 1 gives 80.
			m_explosionCircle.Expand(0.0f, 0.12f, explosionSize*this.transform.localScale.x, explosionSize*this.transform.localScale.x, explosionTime, 1.0f, 0.003f, Ease.Explosion, Ease.Explosion);

			m_explodeAction.Execute();
			
			m_dyingAnimation.Clear();
			m_dyingAnimation.Add(m_explosionAction);
			m_dyingAnimation.Execute();

			EnemyManager.BlockSpawnersAction blockSpawnersAction = new EnemyManager.BlockSpawnersAction(m_enemyManager, 1.0f);
			blockSpawnersAction.Execute();
						
			m_gameManagersSet.soundEffectPlayer.PlaySound(SoundLibrary.EffectList.SuperBombExplode, gameObject);

			onSuperBombExplode.Dispatch();
		}

		private float GetCurrentExplosionRadius()
		{
			if(m_state != eState.Exploding)
				return -1.0f;

			return m_explosionScaleInterpolation.val;
		}

		public override float GetAwesomeScore()
		{		
			// Reads -1 when not exploding, which always yields the score of 1.
			float explosionRadius = GetCurrentExplosionRadius();
			
			// Only the open range 25 to 35 pays extra; for example, 3 kills give 10 + 150 = 160.
			if(explosionRadius > 25.0f && explosionRadius < 35.0f)
			{
				return 10.0f + 50.0f * numEnemiesKilled;
			}
			else
			{
				return 1.0f;
			}
		}

		public override void Die(PlayerStats player, int attackID, DieCause dieCause)
		{
			if(m_hideAction.IsActive())
				return;

			// Already exploding or collapsing: further hits are ignored.
			if(m_state == eState.Exploding)
				return;

			m_pulseAction.Stop();

			if(player != null)
			{
				TriggerExplosion(player);
			}
			else
			{
				// Without a player, the triggerer is cleared so nothing is killed, and a collapse
				// plays instead of the blast. m_explodeAction is not started, so DoUpdate removes
				// the bomb as soon as this animation ends.
				m_playerTriggerer = null;

				m_state = eState.Exploding;

				m_dyingAnimation.Clear();
				m_dyingAnimation.Add(new Circle.ExpandCircleAction(c_circle,0.0f,0.5f,2.5f,2.5f,0.7f,0.5f,0.2f,Ease.InSin));
				m_dyingAnimation.Add(new ScaleInterpolation(m_pulseCircle.transform, Vector3.one*0.001f, 0.2f, Ease.InOutSin));

				m_dyingAnimation.Execute();
			}
		}

		public override void SetColor(Color color)
		{
			base.SetColor(color);

			c_circle.color = color;
			if(m_explosionCircle != null)
				m_explosionCircle.color = color;
			if(m_pulseCircle != null)
				m_pulseCircle.color = new Color(color.r,color.g,color.b,0.2f);
		}

		public override void Remove()
		{
            base.Remove();
			// Returns this instance to the SuperBomb pool after base removal.
			InstancePoolManager<SuperBomb>.Get().AddInstanceToPool(this);
		}

        
	}
}
