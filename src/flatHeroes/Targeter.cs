/*
 * Enemy that aims along its up axis, shows a preview line to the first wall or platform in that
 * direction, then shoots to that point and explodes. DoUpdate runs an Appearing, Seeking,
 * AboutToTravel, Travelling, Exploding, Off state machine. Each phase starts a new animation in
 * m_actionAnimation and advances when that animation finishes, or after m_seekTime in Seeking. The
 * raycast in GetNumPrevQuadsNeeded stores its hit in m_lastRaycastHit, which sizes the preview,
 * sets the travel target and duration, and orients the explosion. During a replay the state
 * machine never calls GetReadyToTravel or TriggerExplosion and the travel animation is empty, so
 * those steps come from outside; both methods report to the ReplayableTargeter whenever one is
 * attached.
 */
using UnityEngine;
using lemon;

namespace flatHeroes
{
	public class Targeter : Enemy
	{
		private int m_wallLayer;
		private int m_platformLayer;
		
		/// <summary>
		/// Starting disc radius; InitCircle also shrinks the circle to 1% scale so the Appearing
		/// animation can pop it to full size.
		/// </summary>
		private float m_defaultRadius = 0.1f;
		private float m_seekTime = 1f;
		private float m_seekFactor = 3f;
		/// <summary>
		/// Travel time is hit distance divided by this, so a wall 10 units away is reached in 0.25
		/// s.
		/// </summary>
		private float m_travelSpeed = 40f;
	
		private Circle m_circle;
		private ActionList m_actionAnimation = new ActionList();
		
		private RaycastHit m_lastRaycastHit;
		private Vector3 m_lastPosition;
	
		private Quadrilateral[] m_previewQuads;
		/// <summary>
		/// Number of preview quads currently laid out; it can exceed m_maxPrevQuads when the wall
		/// is far, so the loops also check the cap.
		/// </summary>
		private int m_usedPrevQuads;
		private float m_previewWidth = 0.012f;
		private float m_previewSubLength = 0.08f;
		private float m_previewSubSpacing = 0.05f;
	
		private PlayerStats m_currentTarget;
		private int m_maxPrevQuads = 128;
		private float m_timer;
	
		private VolumeInterpolation m_duckVolume;
		private float m_explosionRadius = 1f;
		private PlayerChunkExplosionReaction m_playerExplosionReaction;
		private PlayerChunkExplosionReaction m_diePlayersChunkExplosionReaction;
		/// <summary>
		/// Set to 75% of m_explosionTime on each explosion; players and enemies are hit only while
		/// it runs.
		/// </summary>
		private WaitAction m_damageWindow = new WaitAction(0);
		private float m_explosionTime = 0.3f;
	
		private State m_currentState;
		private new enum State
		{
			Appearing, Seeking, AboutToTravel, Travelling, Exploding, Off
		};
	
	
		public override void Init ()
		{
			// NameToLayer gives a layer index, and the shift turns it into the bit mask that the
			// raycast ORs together with the platform mask.
			m_wallLayer = 1 << LayerMask.NameToLayer("WallLayer");
			m_platformLayer = 1 << LayerMask.NameToLayer("PlatformLayer");
			
			Shader trailShader = Shader.Find("Transparent/Diffuse");
			
			m_circle = Circle.GenerateGameObject ();
			m_circle.name = "targeter centre";
			m_circle.transform.parent = transform;
			m_circle.transform.localPosition = Vector3.zero;
			m_circle.transform.localRotation = Quaternion.identity;
			
			m_previewQuads = new Quadrilateral[m_maxPrevQuads];
			
			for (int i = 0; i != m_maxPrevQuads; ++i)
			{
				Quadrilateral curQuad = Quadrilateral.GenerateGameObject ();
				curQuad.name = "targeter previewQuad";
				curQuad.transform.parent = transform;
				curQuad.transform.localPosition = Vector3.forward * 0.001f;
				curQuad.transform.localRotation = Quaternion.identity;
				curQuad.GetComponent<Renderer>().material.shader = trailShader;

				m_previewQuads[i] = curQuad;
			}
			
			m_usedPrevQuads = 0;
			
			// Its target stays null until Appearing stores the seek sound handle; SetupHideAction
			// adds it so hiding fades that sound to 0 over 0.12 s.
			m_duckVolume = new VolumeInterpolation(null, 0f, 0.12f, Ease.Linear);
			m_playerExplosionReaction = new PlayerChunkExplosionReaction(null, Vector3.zero, 10f, m_explosionRadius);
			// Executed once per explosion from its centre, reaching five times the explosion
			// radius with linear falloff; the other reaction handles only a player hit directly.
			m_diePlayersChunkExplosionReaction = new PlayerChunkExplosionReaction(Vector3.zero, 4f, m_explosionRadius*5);
			m_diePlayersChunkExplosionReaction.explosionFallOff = PlayerChunkExplosionReaction.ExplosionFallOff.Linear;
			
			base.Init ();
		}
		
		private void InitCircle()
		{
			m_circle.numSegments = 64;
			m_circle.outRadius = m_defaultRadius;
			m_circle.inRadius = 0f;
			m_circle.space = 0f;
			m_circle.Init ();
			
			m_circle.transform.localScale = (Vector3.one * 0.01f);
		}

		protected override Action GetAppearSoundAction()
		{
			return new SoundLibrary.PlaySoundAction(SoundLibrary.EffectList.TargeterAppear, gameObject);
		}

		public override void Reset ()
		{
			base.Reset ();
			// m_circle and m_previewQuads are null before Init, so these steps are skipped then.
			if (m_circle !=  null)
				InitCircle ();
			m_currentState = State.Appearing;
		
			if (m_previewQuads != null)
			{
				for (int i = 0; i != m_maxPrevQuads; ++i)
				{
					m_previewQuads[i].SetShapeSquare (1f);
					m_previewQuads[i].AddOffset (Vector3.up*1);
					m_previewQuads[i].	transform.localScale = new Vector3(m_previewWidth, 0.001f, 0.001f);
					m_previewQuads[i].gameObject.SetActive (false);
				}
				
				m_usedPrevQuads = 0;
			}
			
			// Zero radius keeps the trigger from touching anything until Exploding grows it.
			GetComponent<SphereCollider>().radius = 0f;
			if (m_circle != null)
				SetColor (m_enemyManager.palette.enemy);
			
			m_actionAnimation.Stop ();
		}
		
		public override void Freeze ()
		{
			m_actionAnimation.Stop ();
			base.Freeze ();
		}
	
		public void DoUpdate ()
		{
			BasicUpdate();
			
			// While hiding or frozen no state logic runs, so timers, seeking rotation and travel
			// squash all pause.
			if(m_hideAction.IsActive() || m_fronzen)
				return;
			
			switch (m_currentState)
			{
			case State.Appearing:
				m_currentTarget = FindClosestPlayer ();
			
				bool isReplaying = replayableEnemy != null && replayableEnemy.IsReplaying();
				// Waits in Appearing until a player is found or a replay drives it; without a
				// circle it never leaves Appearing.
				if (m_currentTarget != null ||isReplaying)
				{
					if (m_circle != null)
					{
					
						if (m_currentTarget != null)
						{
							// Faces the target at once; Seeking later turns only gradually.
							Quaternion targetRotation = Quaternion.LookRotation (Vector3.forward, (m_currentTarget.transform.position - transform.position).normalized);
							transform.rotation = targetRotation;
						}
					
					
						m_actionAnimation.Stop ();
						m_actionAnimation.Clear ();
						m_actionAnimation.Add (GetAnticipationAction());
					
						m_actionAnimation.Add (new ScaleInterpolation (m_circle.transform, Vector3.one, 0.15f, Ease.OutBack));
					
						m_actionAnimation.Add (GenerateShowPreview (true, 0.007f, 0.15f));
						m_actionAnimation.Execute ();
					
						m_currentState = State.Seeking;
						m_duckVolume.target = m_gameManagersSet.soundEffectPlayer.PlaySound(SoundLibrary.EffectList.TargeterSeek, this.gameObject);
						
						m_timer = 0f;
					}
				}
				break;
			case State.Seeking:
				if (!m_actionAnimation.isActive)
				{
					if (replayableEnemy != null && replayableEnemy.IsReplaying())
					{
						// In a replay only the preview follows the replayed rotation, and leaving
						// Seeking is driven from outside.
						UpdatePrevQuads (true);
					}
					else
					{
						SeekPlayer ();
						m_timer += Time.deltaTime;
						// After 1 s of aiming, the direction locks in.
						if (m_timer >= m_seekTime	)
						{
							GetReadyToTravel ();
						}
					}
				}
				break;
			case State.AboutToTravel	:
				if (!m_actionAnimation.isActive)
				{
					m_lastPosition = transform.position;
				
					m_actionAnimation.Stop ();
					m_actionAnimation.Clear ();
					m_actionAnimation.Add (GenerateTravelAction ());
					m_actionAnimation.Execute ();
				
					m_currentState = State.Travelling;
				
					m_gameManagersSet.soundEffectPlayer.PlaySound(SoundLibrary.EffectList.TargeterLaunch, this.gameObject);
				}
				break;
			case State.Travelling:
				// While replaying, the travel action is a dummy, so this branch keeps running and
				// the explosion is never triggered here.
				if (m_actionAnimation.isActive || (replayableEnemy != null && replayableEnemy.IsReplaying()) )
				{
					// Speed from this frame's movement squashes the circle along the travel axis.
					// At 40 units/s, x becomes 1 − 0.096 = 0.904 and y becomes 1 + 0.12 = 1.12.
					float speed = (transform.position - m_lastPosition).magnitude/Time.deltaTime;
					float speedND = speed*0.003f;
					 m_circle.transform.localScale = new Vector3(1-speedND*0.8f,1+speedND*1f,1f);
				
					m_lastPosition = transform.position;
				
					// The raycast starts from the moving position, so the solid preview shortens
					// as the targeter nears the wall.
					UpdatePrevQuads (false);
				}
				else
				{
					TriggerExplosion ();
				}
				break;
			case State.Exploding:
				// The trigger radius follows the expanding circle each frame, kept slightly
				// smaller than it.
				GetComponent<SphereCollider>().radius = m_circle.outRadius*.95f;
				if (!m_actionAnimation.isActive)
				{
					// Calls the base Die because this class's own Die override does nothing.
					base.Die (null, -1,DieCause.Unknown);
					Remove();
					m_currentState = State.Off;
				}
				break;
			}
			
			
		}
		
		void OnTriggerStay (Collider other)
		{
			if (m_hideAction.IsActive())
				return;
			
			bool isReplaying = replayableEnemy != null && replayableEnemy.IsReplaying();
			
			// Only the damage window of the explosion hurts anything; travel and the fade
			// afterwards do not.
			if (m_currentState == State.Exploding && m_damageWindow.isActive)
			{
				if (other.CompareTag (PlayerStats.playerTag))
				{
					if (!isReplaying)
					{
						PlayerStats playerStats = other.GetComponent (typeof (PlayerStats)) as PlayerStats;
				
						if (playerStats.IsAlive())
						{
							playerStats.Hit(PlayerStats.KillCause.Enemy);
							m_playerExplosionReaction.targetPlayer = playerStats;
							m_playerExplosionReaction.origin = transform.position;
							m_playerExplosionReaction.Execute ();
						}
					}
				}
				else if (other.CompareTag("Enemy"))
				{
					// Another Targeter hit here survives, since its Die override is empty.
					Enemy otherEnemy = other.GetComponent(typeof(Enemy)) as Enemy;
					if (otherEnemy != null)
					{
						otherEnemy.dieImpact = Vector3.zero;
						otherEnemy.dieImpactOrigin = transform.position;
						otherEnemy.dieImpactPower = 20f;
			
						otherEnemy.Die(null, -1,DieCause.Unknown);
					}
				}
			}
		}
		
		void SeekPlayer ()
		{
			if (replayableEnemy != null && replayableEnemy.IsReplaying())
						return;
			
			
			// Reacquires the closest player only when the current target is missing or dead.
			if (m_currentTarget == null || !	m_currentTarget.IsAlive())
				m_currentTarget = FindClosestPlayer ();
		
//			Calculate Rotation
			if (m_currentTarget != null)
			{
				Quaternion targetRotation = Quaternion.LookRotation (Vector3.forward, (m_currentTarget.transform.position - transform.position).normalized);
				// Lerping by deltaTime × 3 closes a share of the remaining angle each frame, about
				// 5% at 60 fps, so turning slows as it nears the target.
				transform.rotation = Quaternion.Lerp (transform.rotation, targetRotation, Time.deltaTime * m_seekFactor);
			}
			
			UpdatePrevQuads (true);
		}
	
		private Vector3 GetExplodeImpact (Vector3 point)
		{
			return (point - transform.position).normalized * 10f;
		}
	
		public void GetReadyToTravel ()
		{
			if (replayableEnemy != null)
			{
				ReplayableTargeter targeterReplayable = replayableEnemy as ReplayableTargeter;
				targeterReplayable.RegisterGetReadyToTravel();
			}
			
			m_actionAnimation.Stop ();
			m_actionAnimation.Clear ();
			// Swaps the dashed preview for the solid, 1.6× wider one over 0.1 s.
			m_actionAnimation.Add (GenerateShowPreview (false, 0.005f, 0.1f));
			m_actionAnimation.Execute ();

			m_currentState = State.AboutToTravel;
			
			m_gameManagersSet.soundEffectPlayer.PlaySound(SoundLibrary.EffectList.TargeterTargeted, this.gameObject);
		}
	
		public void TriggerExplosion ()
		{
			if (replayableEnemy != null)
			{
				ReplayableTargeter targeterReplayable = replayableEnemy as ReplayableTargeter;
				targeterReplayable.RegisterExplosion();
			}
			
				
			// Clears the squash applied during Travelling.
			m_circle.transform.localScale = Vector3.one;
			
			for (int i = 0; i != m_maxPrevQuads; ++i)
			{
				m_previewQuads[i].gameObject.SetActive (false);
			}
			
			m_usedPrevQuads = 0;
		
			m_currentState = State.Exploding;
			
			m_gameManagersSet.soundEffectPlayer.PlaySound(SoundLibrary.EffectList.TargeterExplode, this.gameObject);
			
			
			m_diePlayersChunkExplosionReaction.origin = transform.position;
			m_diePlayersChunkExplosionReaction.Execute();
			
			m_damageWindow.Stop();
			// 0.3 × 0.75 = 0.225 s during which OnTriggerStay applies damage.
			m_damageWindow.Set(m_explosionTime*0.75f);
			m_damageWindow.Execute();
			
			ActionParallelList explosionAction = new ActionParallelList();
			
			explosionAction.Add (m_circle.Expand (m_explosionRadius, m_explosionTime, 1.5f, 0.15f, Ease.Explosion));
			
			Color explosionColor = StyleManager.currentPalette.attack;
			Color normalColor = StyleManager.currentPalette.enemy;
			
			
			// Flashes to the attack colour over 0.03 s, then after 0.1 s fades back over 0.1 s.
			explosionAction.Add (new LemonObject.ColorObjectInterpolation (m_circle, normalColor, explosionColor, 0.03f, Ease.Explosion));
			explosionAction.AddWithDelay (new LemonObject.ColorObjectInterpolation (m_circle,explosionColor, normalColor, 0.1f, Ease.OutSin), 0.1f);
			
			
			m_actionAnimation.Stop ();
			m_actionAnimation.Clear ();
			m_actionAnimation.Add (explosionAction);
			m_actionAnimation.Execute ();
			
			
			ExplosionParticles explosionParticles = InstancePoolManager<ExplosionParticles>.Get ().GetInstance();
			explosionParticles.Setup(transform.position, 1, m_lastRaycastHit.normal, 20f, StyleManager.currentPalette.enemy);
			
			
		
			// The last raycast hit the surface the targeter arrived at; if that is a platform, its
			// rigidbody gains 1 unit/s along the travel direction.
			if (m_lastRaycastHit.collider != null && m_lastRaycastHit.collider.CompareTag ("Platform"))
			{
				Rigidbody platFormBody = m_lastRaycastHit.collider.GetComponent<Rigidbody>();
				
				platFormBody.velocity += transform.up*1f;
			}
			
			
			new ShakeCameraAction(0.2f,15f,0.1f).Execute();
		}
		
		private Action GenerateTravelAction ()
		{
			if (replayableEnemy != null && replayableEnemy.IsReplaying())
						return Action.dummy;
			
			ActionParallelList actionList = new ActionParallelList ();
		
			// Straight move to the hit point over distance / 40 seconds, with InSin easing so it
			// speeds up on the way.
			actionList.Add (new PositionInterpolation (transform, m_lastRaycastHit.point, m_lastRaycastHit.distance / m_travelSpeed, Ease.InSin));
		
			return actionList;
		}
		
		private Action GenerateShowPreview (bool withSapaces, float delayBetweenBars, float totalTime)
		{
			ActionParallelList actionList = new ActionParallelList ();
		
			float numPrevQuadNeed = GetNumPrevQuadsNeeded ();
			// Distance between consecutive preview quads: (0.05 + 0.08) × 2 = 0.26 units.
			float parStep = (m_previewSubSpacing + m_previewSubLength) * 2f;
		
			float subLenght = m_previewSubLength;
			float subWidth = m_previewWidth;
			// The solid variant lengthens each bar by the spacing and widens it 1.6×.
			if (!withSapaces)
			{
				subLenght = m_previewSubLength + m_previewSubSpacing;
				subWidth = m_previewWidth * 1.6f;
			}
		
			m_usedPrevQuads = Mathf.CeilToInt (numPrevQuadNeed);
			for (int i = 0; i < numPrevQuadNeed && i < m_maxPrevQuads; ++i)
			{
				m_previewQuads[i].gameObject.SetActive (true);
				m_previewQuads[i].transform.position = transform.position + transform.up * parStep * i;
			
				float relativeSize = 1;
				// Example: a wall 5.2 units away gives 5.2 / 0.26 + 0.05 = 20.05, so quads 0 to 20
				// are used, and quad 20 (Ceil(19.05)) gets relative length 0.05.
				if (i == Mathf.Ceil (numPrevQuadNeed - 1))
					relativeSize = (numPrevQuadNeed % 1);
			
				// The delay grows with the index, so bars appear in order outward from the
				// targeter, with the last starting near totalTime.
				float delay = (i / numPrevQuadNeed) * totalTime;
				actionList.AddWithDelay (new ScaleInterpolation (m_previewQuads [i].transform, new Vector3 (subWidth, subLenght * relativeSize, 0.01f), 0.2f, Ease.OutBack), delay);
			}
		
			return actionList;
		}
		
		private void UpdatePrevQuads (bool withSapaces)
		{
			// Same layout as GenerateShowPreview, but applied instantly every frame.
			float numPrevQuadNeed = GetNumPrevQuadsNeeded ();
			float parStep = (m_previewSubSpacing + m_previewSubLength) * 2f;
		
			if (m_usedPrevQuads > Mathf.CeilToInt (numPrevQuadNeed))
			{
				// Hides quads left over from a longer previous layout.
				for (int i = Mathf.CeilToInt (numPrevQuadNeed); i < m_usedPrevQuads && i < m_maxPrevQuads;++i)
				{
					m_previewQuads[i].gameObject.SetActive (false);
				}
			}
		
		
			m_usedPrevQuads = Mathf.CeilToInt (numPrevQuadNeed);
		
		
		
			float subLenght = m_previewSubLength;
			float subWidth = m_previewWidth;
			if (!withSapaces)
			{
				subLenght = m_previewSubLength + m_previewSubSpacing;
				subWidth = m_previewWidth * 1.6f;
			}
		
			for (int i = 0; i < numPrevQuadNeed && i < m_maxPrevQuads; ++i)
			{
				m_previewQuads[i].gameObject.SetActive (true);
				m_previewQuads[i].transform.position = transform.position + transform.up * parStep * i;
			
				float relativeSize = 1;
				if (i == Mathf.Ceil (numPrevQuadNeed - 1))
					relativeSize = (numPrevQuadNeed % 1);
			
			
				m_previewQuads[i].transform.localScale = new Vector3 (subWidth, subLenght * relativeSize, 0.01f);
			}
		}
	
		protected override Action SetupHideAction()
		{
			ActionParallelList action = new ActionParallelList();
			
			action.Add(base.SetupHideAction());
			action.Add(m_duckVolume);
			
			return action;
		}
		
		private float GetNumPrevQuadsNeeded ()
		{
			// Casts only against the wall and platform layers; the hit stays in m_lastRaycastHit
			// for travel and explosion.
			if (Physics.Raycast (transform.position, transform.up, out m_lastRaycastHit, 100000, m_wallLayer | m_platformLayer))
			{
				float parStep = (m_previewSubSpacing + m_previewSubLength) * 2f;
			
				float numPrevQuadNeed = (m_lastRaycastHit.distance / parStep);
			
				// Beyond 128 × 0.26 ≈ 33.3 units the preview is cut short and a warning is logged.
				if (m_maxPrevQuads < numPrevQuadNeed)
					Debug.LogWarning ("Targeter needs more subquads!" + m_maxPrevQuads + "<" + numPrevQuadNeed);
			
				return numPrevQuadNeed + m_previewSubSpacing;
			}
		
			return 0;
		}
	
		public override float GetAwesomeScore()
		{
			// Scores higher while its explosion can still hit.
			if (m_damageWindow.isActive)
				return 20f;
			
			return base.GetAwesomeScore();
		}
	
		/// <summary>
		/// Empty, so calls to Die from elsewhere cannot end a Targeter; only Exploding ends it
		/// through base.Die.
		/// </summary>
		public override void Die(PlayerStats player, int attackID, DieCause dieCause){}
	
	
		public void Pause()
		{
			m_actionAnimation.Pause();
		}
	
		public void Resume()
		{
			m_actionAnimation.Resume();
		}

		public override void SetColor (Color color)
		{
			// Skipped until Init has created the circle, matching the check in Reset.
			if (m_circle == null)
				return;
			
			base.SetColor (color);
			m_circle.color = color;
			
			// Preview bars use the same colour at 40% alpha.
			Color previewColor = new Color(color.r,color.g,color.b,0.4f);
			for (int i = 0; i < m_maxPrevQuads; i++)
			{
				m_previewQuads[i].color = previewColor;
			}
			
		}

		public override void Remove()
		{
			base.Remove();
			InstancePoolManager<Targeter>.Get().AddInstanceToPool(this);
		}
	}
}
