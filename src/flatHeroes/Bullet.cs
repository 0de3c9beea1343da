/*
 * Drives a pooled projectile through three states. Init resets and launches it. Each physics step
 * while Travelling, it raycasts along its path from the last position, first against deflectors
 * and then against collidable layers. ProcessCollision dispatches on the tag of what it hit:
 * another player causes a shield hit, a deflection or an Injection; enemies die; scenery sprays
 * particles. Injection fixes the bullet to a player for a short window before a kill is evaluated,
 * and the player can still deflect it by attacking. TriggerExplosion starts the expanding circle,
 * whose collider kills players in OnTriggerStay during the damage window. After that the bullet
 * returns to the pool.
 */
using lemon;
using UnityEngine;
using lemon.flat;
using flatHeroes;

namespace flatHeroes
{
public class Bullet : LemonObject
{
	/// <summary>
	/// Travelling: moving and raycasting. Injection: attached to a hit player and counting down.
	/// Exploding: blast animation with a growing trigger.
	/// </summary>
	enum State
	{
		Travelling,
		Injection,
		Exploding
	};

	/// <summary>
	/// Drawn disc. During the explosion its radius also sizes the trigger collider.
	/// </summary>
	public Circle c_circle;
	private PlayerStats m_owner;
	private float speed = 20f;

	private int m_bulletCollisionableLayer;
	private int m_bulletDeflectorLayer;
	/// <summary>
	/// Position at the previous physics step, used as the origin of the path rays.
	/// </summary>
	private Vector3 m_lastPos;

	private int m_layerBullets;
	private int m_layerIgnoreBullets;
	private int m_layerDeflectBullets;

	private ShapeFade m_fade;
	private Rigidbody m_rigidBody;
	private State m_currentState;

	private ActionParallelList m_explosionAnim;
	private float m_explosionSize = 1.5f;
	private WaitAction m_damageWindow;
	private float m_damageTime = 0.15f;
	private float m_explosionTime = 0.26f;
	private float m_injectionWindow = 0.1f;
	/// <summary>
	/// Set to -1 by Init while no injection is pending.
	/// </summary>
	private float m_injectionTimer;
	private PlayerStats m_injectionTarget;
	/// <summary>
	/// Saved so that a deflection during Injection can reverse the original flight velocity.
	/// </summary>
	private Vector3 m_velocityBeforeInjection;


	private SphereCollider m_myCollider;

	protected override void Awake()
	{
		base.Awake();
		// A filled disc of radius 0.5 built from 20 segments.
		c_circle.numSegments = 20;
		c_circle.outRadius = 0.5f;
		c_circle.inRadius = 0f;
		c_circle.Init();
	}

	void Start()
	{
		m_layerIgnoreBullets = LayerMask.NameToLayer("BulletIgnoreCollision");
		m_layerBullets = LayerMask.NameToLayer("Bullet");
		m_layerDeflectBullets = LayerMask.NameToLayer("DeflectBullets");
		m_bulletDeflectorLayer = 1 << m_layerDeflectBullets;
		// Collides with every layer except the ignore, deflector and bullet layers. Deflectors get
		// their own ray in CastRays.
		m_bulletCollisionableLayer = ~(1 << m_layerIgnoreBullets) & ~m_bulletDeflectorLayer & ~(1 << m_layerBullets);
		GetComponent<Renderer>().material.color = StyleManager.Get().GetSpecialColor();
		CircleContour circleOut = new CircleContour();
		CircleContour circleIn = new CircleContour();
		circleIn.color = StyleManager.currentPalette.enemy;
		// Trail object that follows the bullet elastically. Reset after moving it so it does not
		// pull from a stale position.
		m_fade = ShapeFade.GenerateGameObject();
		m_fade.name = "fade";
		m_fade.SetOutContour(circleOut);
		m_fade.SetInContour(circleIn);
		m_fade.SetFadeColor();
		m_fade.transform.localScale = transform.localScale;
		m_fade.elasticConstraint.followFactor = 8f;
		m_fade.elasticConstraint.mode = ElasticContraint.Mode.LerpIncercia;
		m_fade.elasticConstraint.Reset();
		m_fade.color = GetComponent<Renderer>().material.color;
		m_fade.transform.position = transform.position;
		m_fade.elasticConstraint.Reset();
		m_fade.GetComponent<Renderer>().enabled = true;
		// Runs in parallel with the expansion, so blast kills occur only in the first 0.15 s of
		// the 0.26 s explosion.
		m_damageWindow = new WaitAction(m_damageTime);

		m_explosionAnim = new ActionParallelList();
		m_explosionAnim.Add(new Circle.ExpandCircleAction(c_circle, 0f, 0.3f, m_explosionSize, m_explosionSize, m_explosionTime, 1.5f, 0.15f, Ease.Explosion));
		m_explosionAnim.Add(m_damageWindow);
	}

	public void Init(PlayerStats owner, Vector3 direction)
	{
		// The first FixedUpdate ray then spans from the owner to the bullet. ProcessCollision
		// ignores hits on the owner.
		Init(owner, direction, owner.transform.position); //posição inicial fora do player para nao querer ver colisão na hora do tiro
	}

	public void Init(PlayerStats owner, Vector3 direction, Vector3 lastPos)
	{
		m_owner = owner;
		transform.rotation = Quaternion.identity;
		// Undoes any parenting left over from an Injection on a pooled instance.
		transform.parent = null;
		m_rigidBody = GetComponent<Rigidbody>();
		m_rigidBody.isKinematic = false;
		m_rigidBody.velocity = direction * speed;
		m_lastPos = lastPos;
		m_currentState = State.Travelling;
		m_injectionTimer = -1f;

		c_circle.outRadius = 0.5f;
		c_circle.inRadius = 0f;

		m_myCollider = GetComponent<SphereCollider>();
		// Zero radius while in flight. Hits in flight are found by raycasts, and the trigger grows
		// only in the Exploding state.
		m_myCollider.radius = 0;

		// The trail is created in Start, so it can be null on an Init that comes first. Start then
		// applies the same setup itself.
		if (m_fade != null)
		{
			m_fade.elasticConstraint.Reset();
			m_fade.color = GetComponent<Renderer>().material.color;
			m_fade.transform.position = transform.position;
			m_fade.elasticConstraint.Reset();
			m_fade.GetComponent<Renderer>().enabled = true;
		}
	}

	void Update()
	{
		m_fade.transform.position = transform.position;
		switch (m_currentState)
		{
			case State.Travelling:
				break;

			case State.Injection:
				// If the target dies during the window, the bullet explodes without scoring a
				// kill.
				if (!m_injectionTarget.IsAlive())
				{
					TriggerExplosion(m_injectionTarget.transform.position);
				}
				else
				{
					// Restores the saved velocity so that Deflect sends the bullet back the way it
					// came. If Deflect refuses, the countdown continues.
					if (m_injectionTarget.c_attackCircle.IsAttacking())
					{
						m_rigidBody.velocity = m_velocityBeforeInjection;
						if (Deflect(m_injectionTarget.transform.position, m_injectionTarget))
						{
							break;
						}
					}

					// With the 0.1 s window, a 60 fps game evaluates the kill after about six
					// frames.
					m_injectionTimer -= Time.deltaTime;
					if (m_injectionTimer <= 0f)
					{
						// GameMode decides whether the kill counts. The explosion and sound happen
						// either way.
						if (GameMode.current.EvaluateKill(m_owner.gameObject, m_injectionTarget.gameObject, PlayerStats.KillCause.Bullet))
						{
							m_injectionTarget.c_dieAndRespawn.Die (m_owner, PlayerStats.KillCause.Bullet);
						}					
						TriggerExplosion(m_injectionTarget.transform.position);
						SoundLibrary.Get().PlaySound(SoundLibrary.EffectList.BulletHitPlayer, m_injectionTarget.gameObject);
					}
				}
				break;

			case State.Exploding:
				if (m_explosionAnim.isActive)
				{
					// Keeps the trigger at 95% of the drawn radius so OnTriggerStay reaches what
					// the blast visibly covers.
					m_myCollider.radius = c_circle.outRadius * 0.95f;
				}
				else
				{
					m_fade.elasticConstraint.Reset();
					// Back in the pool, the bullet is parked at (1000,1000).
					InstancePoolManager<Bullet>.Get().AddInstanceToPool(this);
					transform.position = new Vector3(1000f, 1000f, 0f);
				}
				break;
		}

	}

	void FixedUpdate()
	{
		// m_lastPos is updated in every state, so rays after a deflection start from the current
		// position.
		if (m_currentState == State.Travelling)
		{
			Vector3 dir = transform.position - m_lastPos;
			float distance = dir.magnitude;
			CastRays(dir, distance);
		}
		m_lastPos = transform.position;
	}

	void CastRays(Vector3 rayDir, float distance)
	{
		RaycastHit hit;
		// The ray covers twice the last step. At 20 units/s with a 0.02 s step that is 0.8 units,
		// which catches objects reached before the next step.
		if (Physics.Raycast(m_lastPos, rayDir, out hit, distance * 2, m_bulletDeflectorLayer))
		{
			// A deflector collider's parent carries the PlayerStats of the player who becomes the
			// new owner.
			var otherPlayer = hit.collider.transform.parent.gameObject.GetComponent(typeof(PlayerStats)) as PlayerStats;
			if (otherPlayer != null && Deflect(hit.collider.transform.position, otherPlayer))
			{
				return;
			}
		}

		// This ray is reached when there was no deflector hit, or when the deflector belongs to
		// the current owner.
		if (Physics.Raycast(m_lastPos, rayDir, out hit, distance * 2, m_bulletCollisionableLayer))
		{
			ProcessCollision(hit.collider, hit.point);
		}
	}

	bool ProcessCollision(Collider col, Vector3 colPos)
	{
		// Once the state has changed, later hits in the same or following steps are ignored.
		if (m_currentState != State.Travelling)
			return false;

		// When players cannot kill players, a player hit falls through to the final branch and is
		// treated like scenery.
		if (GameMode.current.playersKillPlayers && col.CompareTag(PlayerStats.playerTag))
		{
			var player = col.gameObject.GetComponent<PlayerStats>();
			var cause = PlayerStats.KillCause.Bullet;
			// A hit on the owner returns true without changing state, so the bullet keeps flying.
			if (player != m_owner)
			{
				// Team -1 means no team. Teammates are passed through and the bullet stays in
				// Travelling.
				if (m_owner.GetTeam() != -1 && player.GetTeam() == m_owner.GetTeam())
				{
					return false;
				}

				var shield = col.GetComponent(typeof(Shield)) as Shield;
				if (shield.IsActive())
				{
					SoundLibrary.Get().PlaySound(SoundLibrary.EffectList.ShieldAbsorbAttack, player.gameObject);
					shield.TakeDamage(this);
				}
				else
				{
					if (player.c_attackCircle.IsAttacking())
					{
						// A player who is attacking bounces the bullet at once instead of being
						// injected.
						Deflect(col.transform.position, player);
						return true;
					}
					else
					{
						TriggerInjection(player, colPos);
					}					
				}
			}
		}
		else if (col.CompareTag("Enemy"))
		{
			TriggerExplosion(colPos);
			SoundLibrary.Get().PlaySound(SoundLibrary.EffectList.BulletHitEnemy, m_owner.gameObject);
			Enemy enemy = col.GetComponent(typeof(Enemy)) as Enemy;
			if (enemy != null)
			{
				enemy.Die(m_owner, -1, Enemy.DieCause.PlayerBullet);
			}
		}
		else if (col.CompareTag("SubEnemy"))
		{
			TriggerExplosion(colPos);
			SoundLibrary.Get().PlaySound(SoundLibrary.EffectList.BulletHitEnemy, m_owner.gameObject);
			SubEnemy subEnemy = col.GetComponent(typeof(SubEnemy)) as SubEnemy;
			if (subEnemy != null)
			{
				subEnemy.Die(m_owner, Enemy.DieCause.PlayerBullet);
			}
		}
		else
		{
			SoundLibrary.Get().PlaySound(SoundLibrary.EffectList.BulletHitScenario, transform.position);
			// Hides the trail on a scenery hit.
			m_fade.GetComponent<Renderer>().enabled = false;

			Color colHitColor = Color.white;
			// Particle color comes from TwoSidedMeshControl's front color, or else the first child
			// Renderer's material color, or else white.
			TwoSidedMeshControl tmc = col.GetComponentInChildren(typeof(TwoSidedMeshControl)) as TwoSidedMeshControl;
			if (tmc)
			{
				colHitColor = tmc.GetFrontColor();
			}
			else
			{
				Renderer renderer = col.GetComponentInChildren(typeof(Renderer)) as Renderer;
				if (renderer)
				{
					colHitColor = renderer.material.color;
				}
			}

			CollisionParticles parts = InstancePoolManager<CollisionParticles>.Get().GetInstance();
			// Particles spray back along the incoming direction.
			parts.Setup(colPos, -m_rigidBody.velocity.normalized, colHitColor);
			TriggerExplosion(colPos);
		}
		return true;
	}

	private void OnTriggerStay(Collider col)
	{
		// Blast damage applies only while Exploding and inside the damage window.
		if (m_currentState != State.Exploding || !m_damageWindow.isActive)
			return;
		
		if (GameMode.current.playersKillPlayers && col.CompareTag(PlayerStats.playerTag))
		{
			var player = col.gameObject.GetComponent<PlayerStats>();
			var cause = PlayerStats.KillCause.Bullet;
			// Players who are attacking are immune to the blast.
			if (player.c_attackCircle.IsAttacking())
			{
				return;
			}

			if (player.IsAlive() && player != m_owner)
			{
				if (m_owner.GetTeam() != -1 && player.GetTeam() == m_owner.GetTeam())
				{
					return;
				}

				var shield = col.GetComponent(typeof(Shield)) as Shield;
				if (shield.IsActive())
				{
					shield.TakeDamage(this);
				}
				else
				{
					if (GameMode.current.EvaluateKill(m_owner.gameObject, player.gameObject, cause))
					{
						player.c_dieAndRespawn.Die(m_owner, cause);
					}					
				}
			}
		}
	}

	void TriggerInjection(PlayerStats target, Vector3 colPos)
	{
		m_currentState = State.Injection;
		m_injectionTimer = m_injectionWindow;
		m_injectionTarget = target;
		// Parenting plus a kinematic body lets the stopped bullet ride along with the target.
		transform.parent = m_injectionTarget.transform;
		transform.position = colPos;
		m_velocityBeforeInjection = m_rigidBody.velocity;
		m_rigidBody.velocity = Vector3.zero;
		m_rigidBody.isKinematic = true;
	}

	void TriggerExplosion(Vector3 colPos)
	{
		// Detaches from any injection target and stops the bullet at the point of impact.
		transform.parent = null;
		m_rigidBody.isKinematic = false;
		m_currentState = State.Exploding;
		transform.position = colPos;
		m_rigidBody.velocity = Vector3.zero;
		m_explosionAnim.Execute();
		ShakeCameraAction shakeAction = new ShakeCameraAction(0.05f, 5.0f, 0.02f);
		shakeAction.Execute();
	}

	public bool Deflect(Vector3 deflectingFrom, PlayerStats newOwner)
	{
		// Returns false when the deflecting player already owns the bullet, so callers carry on
		// with normal handling.
		if (m_owner == newOwner)
			return false;
		
		SoundLibrary.Get().PlaySound(SoundLibrary.EffectList.RepelBullet, transform.position);
		float paddleRepelForce = 0.15f;
		var ownerRigidbody = m_owner.GetComponent<Rigidbody>();
		// Pushes the deflecting player by 15% of the bullet's velocity as an instant change. A
		// bullet moving at 20 units/s gives a 3 units/s push.
		newOwner.GetComponent<Rigidbody>().AddForce(m_rigidBody.velocity * paddleRepelForce, ForceMode.VelocityChange);
		WaveExpansionEffect expansionEffect = InstancePoolManager<WaveExpansionEffect>.Get().GetInstance();
		expansionEffect.expandSize = 1f;
		expansionEffect.expandTime = 0.2f;
		expansionEffect.Expand(transform.position).Execute();


		transform.parent = null;
		m_rigidBody.isKinematic = false;
		m_owner = newOwner;
		// Ownership passes to the deflector and the velocity reverses, so the bullet can now hit
		// its previous owner.
		m_rigidBody.velocity = -m_rigidBody.velocity;

        if (newOwner.c_attackCircle.cameraManager != null)
            newOwner.c_attackCircle.cameraManager.ShakeCamDir(0.05f, 1f, 0.2f, m_rigidBody.velocity);

        GamePadVibrateAction gamePadVibrateAction = new GamePadVibrateAction(m_owner.GetControllerIndex() - 1, VibrateRotor.Weak, 1f, 0.6f, 0.1f, lemon.Ease.Linear);
		gamePadVibrateAction.Execute();


		// Returns to Travelling from either flight or Injection, so raycasting resumes.
		m_currentState = State.Travelling;
		return true;
	}

	/// <summary>
	/// Keeps the bullet material and the trail the same color.
	/// </summary>
	public override void SetColor(Color color)
	{
		base.SetColor(color);
		GetComponent<Renderer>().material.color = color;
		if (m_fade != null)
		{
			m_fade.color = color;
		}
	}

}
}
