/*
 * A bubble enemy that appears, waits, then dashes at the nearest player until it reaches a wall or
 * platform, where it bursts into two smaller copies of itself up to a generation limit. DoUpdate
 * runs a state machine (Appearing, Recovering, Attacking, Exploding, Off), and each transition
 * waits for m_actionAnimation, the one action list every state rebuilds. TriggerExplosion is the
 * shared burst path for wall impact, bubble-on-bubble collision and Die. It spawns pooled children
 * that point back to this cell as parent. A root cell dies and is removed only after both children
 * reach Off, and Remove and hide pass down the child links.
 */
using lemon;
using UnityEngine;

namespace flatHeroes {
  public class BubbleCell : Enemy {

    /// <summary>
    /// Layer fields hold bit masks (1 &lt;&lt; layer index), so they can be OR'd together as the
    /// layer mask of the SphereCast.
    /// </summary>
    private int m_wallLayer;
    private int m_platformLayer;
    private int m_playerLayer;
    private Circle m_circle;
    /// <summary>
    /// Filled by the SphereCast in GenerateTravelAction. When the dash ends, its normal aims the
    /// burst, and its collider and point drive the platform push and impact particles.
    /// </summary>
    private RaycastHit m_lastRaycastHit;
    /// <summary>
    /// Unit direction of the last dash. It is reflected off the hit surface to aim the children,
    /// and it is passed as the impact direction to enemies this cell kills.
    /// </summary>
    private Vector3 m_lastAttackDirection;
    private BubbleCell m_parent;
    /// <summary>
    /// Two slots filled by TriggerExplosion. The root waits on both before it dies.
    /// </summary>
    private BubbleCell[] m_children;
    private float m_travelSpeed = 7;
    private float m_defaultRadius = 0.3f;
    /// <summary>
    /// Radius shrinks by generation: generation 1 is 0.3 - 0.07 = 0.23, and generation 2 is 0.16.
    /// </summary>
    private float m_generationRadiusLoss = 0.07f;
    private float m_spawnForce = 4.6f;
    private float m_recoverTime = 0.8f;
    private float m_seekTime = 0.2f;
    private float m_paletteInterpolationTime = 0.4f;
    private ActionList m_actionAnimation = new ActionList();
    /// <summary>
    /// Generations 0 and 1 split into two children, and generation 2 only expands and vanishes, so
    /// one root yields at most 1 + 2 + 4 = 7 cells.
    /// </summary>
    private int m_maxGenerations = 2;
    private int m_generation;
    private PlayerStats m_currentTarget;
    private Rigidbody m_myRigidbody;
    private SphereCollider m_myCollider;
    public ParticleSystem m_myParticleSystem;
    private enum State {
      Appearing,
      Recovering,
      Attacking,
      Exploding,
      Off
    }
    private Vector3 m_lastPosition;
    private float m_lastVelocity;
    /// <summary>
    /// Twenty per second means at least 0.05 s between trail bubbles.
    /// </summary>
    private float emitRate = 20f;
    /// <summary>
    /// Twelve trail circles per cell, reused round-robin by GetCircle.
    /// </summary>
    private Transform[] m_speedCircles;
    private int m_currentCircle;
    private float m_nextEmitTime;
    private State m_currentState;
    private SoundLibrary.CallPlaySoundAction m_pangerAttackSoundAction;
    #region Init

    /// <summary>
    /// Builds the layer masks, the body circle, the hidden trail circles and the reusable explosion
    /// sound before handing off to base.Init.
    /// </summary>
    public override void Init() {
      m_playerLayer = 1 << LayerMask.NameToLayer("Player");
      m_wallLayer = 1 << LayerMask.NameToLayer("WallLayer");
      m_platformLayer = 1 << LayerMask.NameToLayer("PlatformLayer");
      m_children = new BubbleCell[2];
      m_children[0] = null;
      m_children[1] = null;
      m_circle = Circle.GenerateGameObject();
      m_circle.name = "bubbleCell";
      m_circle.transform.parent = transform;
      m_circle.transform.localPosition = Vector3.zero;
      m_circle.transform.localRotation = Quaternion.identity;
      int numCircles = 12;
      m_speedCircles = new Transform[numCircles];
      Circle circlePrefab = GamePrefabs.Get().circlePrefab;
      for (int i = 0; i < numCircles; i++) {
        Circle circleInstance = Instantiate<Circle>(circlePrefab);
        circleInstance.numSegments = 16;
        // Unit radius, so the trail bubble's visible size is set entirely by its scale.
        circleInstance.outRadius = 1f;
        circleInstance.inRadius = 0f;
        circleInstance.Init();
        circleInstance.gameObject.SetActive(false);
        m_speedCircles[i] = circleInstance.transform;
      }

      m_pangerAttackSoundAction = new SoundLibrary.CallPlaySoundAction(
        m_gameManagersSet.soundEffectPlayer,
        SoundLibrary.EffectList.DasherDash, gameObject);
      base.Init();
    }

    /// <summary>
    /// Restores the default radius, because children shrink m_circle.outRadius in Appearing. It
    /// also starts at scale 0.01 so the appear animation can grow the circle to full size.
    /// </summary>
    void InitCircle() {
      m_circle.numSegments = 32;
      m_circle.outRadius = m_defaultRadius;
      m_circle.inRadius = 0f;
      m_circle.space = 0f;
      m_circle.Init();
      m_circle.transform.localScale = Vector3.one * 0.01f;
    }
	#endregion

	#region Activation
	protected override Action GetAppearSoundAction() {
      return new SoundLibrary.PlaySoundAction(SoundLibrary.EffectList.GhostExplode, gameObject);
    }

    /// <summary>
    /// Prepares a pooled or fresh cell for reuse. It clears the child links, zeroes motion and
    /// returns to Appearing. Parts that need m_circle are skipped if Init has not created it yet.
    /// </summary>
    public override void Reset() {
      base.Reset();
      m_myRigidbody = GetComponent<Rigidbody>();
      m_myCollider = GetComponent<SphereCollider>();
      m_myParticleSystem.Stop();
      m_lastVelocity = 0f;
      if (m_circle != null) {
        m_children[0] = null;
        m_children[1] = null;
        InitCircle();
        SetColor(m_enemyManager.palette.enemy);
        // The collider sits slightly inside the drawn circle.
        GetComponent<SphereCollider>().radius = m_circle.outRadius * 0.95f;
      }
      m_myRigidbody.useGravity = false;
      m_myRigidbody.velocity = Vector3.zero;
      m_myRigidbody.angularVelocity = Vector3.zero;
      m_myCollider.enabled = true;
      m_currentState = State.Appearing;
      m_actionAnimation.Stop();
    }

    public override void Freeze() {
      m_actionAnimation.Stop();
      base.Freeze();
    }

    /// <summary>
    /// A cell spawned this way is a root, so any parent and generation left from earlier pooled use
    /// as a child are cleared.
    /// </summary>
    public override bool OnSpawn(float spawnedWithDelay) {
      m_parent = null;
      m_generation = 0;
      return base.OnSpawn(spawnedWithDelay);
    }

    private void SpawnedAsSubEnemy(BubbleCell parent) {
      m_parent = parent;
      m_generation = m_parent.m_generation + 1;
    }
	#endregion

	#region Update
	/// <summary>
	/// While the cell is hidden or frozen, the state does not advance.
	/// </summary>
	public void DoUpdate() {
      BasicUpdate();
      if (m_hideAction.IsActive() || m_fronzen) { return; }
      switch (m_currentState) {
          case State.Appearing:
            if (m_circle != null) {
              m_actionAnimation.Stop();
              m_actionAnimation.Clear();
              // Particle size follows the generations left: generation 0 gives (2 - 0 + 1) * 0.1 =
              // 0.3, and generation 2 gives 0.1.
              m_myParticleSystem.startSize = (m_maxGenerations - m_generation + 1) * 0.1f;
              // A child shrinks, falls under reduced gravity (see FixedUpdate), pops to full scale
              // and fades to the special colour. A root starts in the special colour and plays its
              // anticipation first.
              if (m_parent != null) {
                SetColor(m_enemyManager.palette.enemy);
                m_circle.outRadius = m_defaultRadius - m_generation * m_generationRadiusLoss;
                m_circle.UpdateVertices();
                m_myRigidbody.useGravity = true;
                m_actionAnimation.Add(new ScaleInterpolation(m_circle.transform, Vector3.one, 0.1f, Ease.OutBack));
                m_actionAnimation.Add(new LemonObject.ColorObjectInterpolation(this, m_enemyManager.palette.special, m_paletteInterpolationTime, Ease.OutSin));
              } else {
                SetColor(m_enemyManager.palette.special);
                m_actionAnimation.Add(GetAnticipationAction());
                m_actionAnimation.Add(new ScaleInterpolation(m_circle.transform, Vector3.one, 0.15f, Ease.OutBack));
              }
              // Both branches end with the recover wait, and Recovering waits for the whole list
              // to finish.
              m_actionAnimation.Add(new WaitAction(m_recoverTime));
              m_actionAnimation.Execute();
              // The collider starts tiny and solid. Recovering then grows it toward the circle
              // radius.
              m_myCollider.radius = 0.05f;
              m_myCollider.isTrigger = false;
              m_currentState = State.Recovering;
            }
            break;
          case State.Recovering:
            // With a mass of 1, the impulse cancels the current velocity and leaves a recoil of
            // 3.5 units/s away from the target before the dash.
            if (!m_actionAnimation.isActive) {
              m_myRigidbody.useGravity = false;
              m_currentTarget = FindClosestPlayer();
              if (m_currentTarget != null) {
                Vector3 diff = m_currentTarget.transform.position - transform.position;
                m_myRigidbody.AddForce(-m_myRigidbody.velocity - (diff.normalized * 3.5f), ForceMode.Impulse);
                m_myRigidbody.angularVelocity = Vector3.zero;

              } else {
                m_myRigidbody.velocity = Vector3.zero;
                m_myRigidbody.angularVelocity = Vector3.zero;
              }
              m_actionAnimation.Stop();
              m_actionAnimation.Clear();
              m_actionAnimation.Add(new LemonObject.ColorObjectInterpolation(this, m_enemyManager.palette.enemy, m_seekTime, Ease.OutSin));
              // The list runs the colour fade and then the dash. The dash path and target surface
              // are fixed now, from the current position.
              Action travelAction = GenerateTravelAction();
              m_actionAnimation.Add(travelAction);
              m_actionAnimation.Execute();
              m_currentState = State.Attacking;
              m_myCollider.radius = m_circle.outRadius;
              m_myRigidbody.useGravity = false;
              m_lastPosition = transform.position;
            } else {
              // Each frame closes 10 * deltaTime of the gap to the circle radius, never dropping
              // below 0.05.
              m_myCollider.radius = Mathf.Max(Mathf.Lerp(m_myCollider.radius, m_circle.outRadius, Time.deltaTime * 10), 0.05f);
            }
            break;
          case State.Attacking:
            {
              if (m_actionAnimation.isActive) {
                // Displacement over one frame. Dividing it by deltaTime gives speed in units/s,
                // and the division is skipped for a near-zero frame time.
                Vector3 velocity = transform.position - m_lastPosition;
                if (Time.deltaTime > 1e-5f) {
                  m_lastVelocity = velocity.magnitude / Time.deltaTime;
                }
                // Turns the circle so its local up points along the motion, and the stretch below
                // runs along that axis.
                m_circle.transform.rotation = Quaternion.LookRotation(Vector3.forward, velocity.normalized);
                float sin = m_lastVelocity * 0.01f;
                // Squash grows with speed. At 50 units/s, sin is 0.5, which gives x = 0.6 and y =
                // 1.5. At 100 units/s and above, x stays at its 0.2 floor.
                m_circle.transform.localScale = new Vector3(Mathf.Max(1f - sin * 0.8f, 0.2f), 1f + sin, 1f);
                BubbleEffects(velocity, m_lastVelocity);
                m_lastPosition = transform.position;
              } else {
                m_circle.transform.localScale = Vector3.one;
                m_myCollider.radius = m_circle.outRadius;
                TriggerExplosion(m_lastRaycastHit.normal, m_spawnForce);
                if (m_lastRaycastHit.collider != null) {
                  GameObject hitObject = m_lastRaycastHit.collider.gameObject;
                  // Platforms that are hit get a push of 3 units/s away from the cell.
                  if (hitObject.CompareTag("Platform")) {
                    Vector3 explosionForceDir = hitObject.transform.position - transform.position;
                    hitObject.GetComponent<Rigidbody>().velocity += explosionForceDir.normalized * 3;
                  }
                  // Particle colour comes from the TwoSidedMeshControl front colour, then from any
                  // child renderer's material, and otherwise stays white.
                  Color prefabColor = Color.white;
                  TwoSidedMeshControl meshControl = hitObject.GetComponentInChildren<TwoSidedMeshControl>();
                  if (meshControl) {
                    prefabColor = meshControl.GetFrontColor();
                  } else {
                    Renderer meshColor = hitObject.GetComponentInChildren<Renderer>();
                    if (meshColor) {
                      prefabColor = meshColor.material.color;
                    }
                  }
                  CollisionParticles particles = InstancePoolManager<CollisionParticles>.Get().GetInstance();
                  // The third argument drops by generation: 9, 7, then 5.
                  particles.Setup(m_lastRaycastHit.point, m_lastRaycastHit.normal, 9f - m_generation * 2, prefabColor);
                }
              }
            }
            break;
          case State.Exploding:
            // Waits for the burst animation and then for both children to be absent or Off. Only
            // the root calls base.Die and Remove. Children just go Off and are removed through the
            // root's Remove.
            if (!m_actionAnimation.isActive) {
              m_myParticleSystem.Stop();
              if (m_children[0] == null || (m_children[0].m_currentState == State.Off)) {
                if (m_children[1] == null || (m_children[1].m_currentState == State.Off)) {
                  if (m_parent == null) {
                    base.Die(null, -1, Enemy.DieCause.Unknown);
                    Remove();
                  }
                  m_currentState = State.Off;
                }
              }
            }
            break;
        }
    }
    #endregion

    #region Logic
    /// <summary>
    /// Emits at most one trail bubble per 1/emitRate seconds while the speed is above 2.5. The
    /// bubble spawns inside a square of side 0.36 around the cell. It grows to a random scale over
    /// 0.2 s, shrinks over 0.3 s and deactivates, all while drifting by five frames' worth of
    /// displacement.
    /// </summary>
    private void BubbleEffects(Vector3 velocity, float speed) {
      if (speed < 0.001f) {
        return;
      }
      if (speed > 2.5f && Time.time > m_nextEmitTime) {
        Transform circle = GetCircle();
        circle.GetComponent<Renderer>().material.color = StyleManager.currentPalette.enemy;
        circle.gameObject.SetActive(true);
        circle.localScale = Vector3.zero;
        float area = m_defaultRadius * 1.2f;
        circle.transform.position = transform.position + new Vector3(
          Random.Range(0f, area) - area * 0.5f,
          Random.Range(0f, area) - area * 0.5f, 0f);
        const float bubbleTime = 0.5f;
        ActionList emitAction = new ActionList();
        Vector3 destScale = Vector3.one * UnityEngine.Random.Range(0.08f, 0.13f);
        emitAction.Add(new ScaleInterpolation(circle, Vector3.zero, destScale,
          bubbleTime * 0.4f, Ease.OutQuad));
        emitAction.Add(new ScaleInterpolation(circle, destScale, Vector3.zero,
          bubbleTime * 0.6f, Ease.OutQuad));
        emitAction.Add(new ActivateGameObject(circle.gameObject, false));
        ActionParallelList emitBubbles = new ActionParallelList();
        emitBubbles.Add(new PositionInterpolationRelative(circle, velocity * 5f, bubbleTime, Ease.Explosion));
        emitBubbles.Add(emitAction);
        // At least 0.05 s between emissions times 12 circles means a circle is reused no sooner
        // than 0.6 s later, after its 0.5 s animation has finished.
        m_nextEmitTime = Time.time + 1f / emitRate;
        emitBubbles.Execute();
      }
    }

    /// <summary>
    /// Contacts count only while Attacking and moving faster than 6 units/s. An attacking player
    /// kills the cell, and otherwise the player is hit. Any enemy touched is killed, and touching
    /// another BubbleCell also bursts this one.
    /// </summary>
    private void OnCollisionEnter(Collision collision) {
      if (m_hideAction.IsActive()) { return; }
      if (m_lastVelocity < 6f) { return; }
      if (m_currentState == State.Attacking) {
        if (collision.collider.CompareTag(PlayerStats.playerTag)) {
          PlayerStats player = collision.collider.GetComponent(typeof(PlayerStats)) as PlayerStats;
          if (player.c_attackCircle.IsAttacking()) {
            Die(player, -1, Enemy.DieCause.PlayerAttack);
          } else if (player.IsAlive()) {
            player.Hit(PlayerStats.KillCause.Enemy);
            new PlayerChunkExplosionReaction(player, transform.position, 10f, m_defaultRadius).Execute();
          }
        } else if (collision.collider.CompareTag("Enemy")) {
          Enemy enemy = collision.collider.GetComponent<Enemy>();
          if (enemy != null) {
            BubbleCell bubbleEnemy = enemy.GetComponent<BubbleCell>();
            if (bubbleEnemy != null) {
              new ShakeCameraAction(0.3f, 1f, 0.2f).Execute();
              Vector3 diff = transform.position - bubbleEnemy.transform.position;
              // The burst normal points toward the other bubble, with double the spawn force, 9.2.
              TriggerExplosion(-(diff.normalized), m_spawnForce * 2f);
            } else {
              new ShakeCameraAction(0.15f, 1f, 0.05f).Execute();
            }
            // These impact fields are read by the victim's Die. A BubbleCell victim uses them as
            // its burst direction and force when no player is given.
            enemy.dieImpactPower = m_spawnForce * 2f;
            enemy.dieImpact = m_lastAttackDirection * 2f;
            enemy.Die(null, -1, Enemy.DieCause.Unknown);
          }
        }
      }
    }

    private Transform GetCircle() {
      // Wraps before indexing so the post-increment never reads out of range.
      m_currentCircle %= m_speedCircles.Length;
      return m_speedCircles[m_currentCircle++];
    }

    /// <summary>
    /// Inside FixedUpdate, deltaTime is the fixed step. Removing 0.8 of gravity each step leaves a
    /// net 0.2 g fall while gravity is on.
    /// </summary>
    void FixedUpdate() {
      if (m_myRigidbody.useGravity) {
        m_myRigidbody.velocity -= Physics.gravity * 0.8f * Time.deltaTime;
      }
    }

    /// <summary>
    /// During replay the dash returns a dummy action. Otherwise a sphere of half the radius is cast
    /// toward the target against walls and platforms. If there is no target or no hit, the list is
    /// empty and the dash ends at once.
    /// </summary>
    private Action GenerateTravelAction() {
      if (replayableEnemy != null && replayableEnemy.IsReplaying()) {
        return Action.dummy;
      }
      ActionParallelList moveAction = new ActionParallelList();
      if (m_currentTarget != null) {
        Vector3 diff = m_currentTarget.transform.position - transform.position;
        m_lastAttackDirection = diff.normalized;
        if (Physics.SphereCast(transform.position, m_circle.outRadius * 0.5f, m_lastAttackDirection,
            out m_lastRaycastHit, 100000f, m_wallLayer | m_platformLayer)) {
          // Stops one radius off the surface along its normal, so the circle ends up touching it
          // rather than sunk into it.
          Vector3 destination = m_lastRaycastHit.point + m_lastRaycastHit.normal * (m_circle.outRadius);
          // At 7 units/s, a hit 14 units away takes 2 s.
          float travelTime = m_lastRaycastHit.distance / m_travelSpeed;
          PositionInterpolation travelAction = new PositionInterpolation(transform, destination, travelTime,
            Ease.InCirc);
          travelAction.useCurrentValueAsStart = true;
          moveAction.Add(travelAction);
          moveAction.AddWithDelay(new ShakeCameraAction(0.3f, 1f,
            (m_maxGenerations - m_generation + 1) * 0.05f), travelTime - 0.01f);
          // The wait keeps the parallel list active 0.05 s past arrival, so Attacking detects the
          // end only after the move completes.
          moveAction.Add(new WaitAction(travelTime + 0.05f));
        }
      }
      return moveAction;
    }

    /// <summary>
    /// A bursting cell scores 7 and a dashing one scores 3.
    /// </summary>
    public override float GetAwesomeScore() {
      switch (m_currentState) {
        case State.Exploding:
          return 7;
        case State.Attacking:
          return 3;
        default:
          return base.GetAwesomeScore();
      }
    }

    protected override Action SetupHideAction() {
      ActionParallelList hideAction = new ActionParallelList();
      hideAction.Add(new HideChildren(this));
      hideAction.Add(base.SetupHideAction());
      return hideAction;
    }

    /// <summary>
    /// The child set changes between uses, so OnStart rebuilds the list from the current children
    /// each time the hide starts.
    /// </summary>
    class HideChildren : ActionParallelList {
      private BubbleCell m_owner;

      public HideChildren(BubbleCell owner) {
        m_owner = owner;
      }

      protected override void OnStart() {
        Clear();
        if (m_owner.m_children[0] != null) {
          Add(m_owner.m_children[0].Hide());
        }
        if (m_owner.m_children[1] != null) {
          Add(m_owner.m_children[1].Hide());
        }
        base.OnStart();
      }
    }

    /// <summary>
    /// Disables the collider and replaces the current animation with the sound plus either a split
    /// or a final expansion, then enters Exploding.
    /// </summary>
    private void TriggerExplosion(Vector3 normal, float spawnForce) {
      m_myCollider.isTrigger = true;
      m_myCollider.enabled = false;
      m_actionAnimation.Stop();
      m_actionAnimation.Clear();
      m_actionAnimation.Add(m_pangerAttackSoundAction);
      if (m_generation < m_maxGenerations) {
        // Example: dashing down (0,-1,0) onto a floor with normal (0,1,0) gives a reflected
        // direction of (0,1,0). The tangent is (1,0,0) and middle is (0.5,0.5,0). Reflecting
        // -middle across the reflected direction gives (-0.5,0.5,0), so the children leave at 45
        // degrees up-right and up-left.
        Vector3 reflected = Vector3.Reflect(m_lastAttackDirection, normal);
        Vector3 middle = Vector3.Lerp(reflected, Vector3.Cross(normal, Vector3.forward), 0.5f);
        Vector3 mirroredVector = Vector3.Reflect(-middle, reflected);
        m_children[0] = SpawnChild(middle.normalized, spawnForce);
        m_children[1] = SpawnChild(mirroredVector.normalized, spawnForce);
        m_actionAnimation.Add(new ScaleInterpolation(m_circle.transform,
          Vector3.zero, 0.05f, Ease.Explosion));
      } else {
        // The last generation does not split, and its circle expands to twice its radius instead.
        float endRadius = m_circle.outRadius * 2f;
        m_actionAnimation.Add(new Circle.ExpandCircleAction(m_circle,
          0f, m_circle.outRadius, endRadius, endRadius,
          0.2f, 1f, 0.05f, Ease.Explosion));
      }
      Rigidbody myRigidbody = GetComponent<Rigidbody>();
      myRigidbody.velocity = Vector3.zero;
      myRigidbody.angularVelocity = Vector3.zero;
      m_actionAnimation.ExecuteNow();
      m_currentState = State.Exploding;

    }

    /// <summary>
    /// Takes a pooled cell, links it to this parent, and shares the manager references. Only the x
    /// and y of the force become its velocity, applied after a 0.02 s delay.
    /// </summary>
    private BubbleCell SpawnChild(Vector3 direction, float spawnForce) {
      BubbleCell child = InstancePoolManager<BubbleCell>.Get().GetInstance();

      child.transform.position = transform.position;
      child.transform.rotation = Quaternion.LookRotation(Vector3.forward, transform.up);
      child.SpawnedAsSubEnemy(this);
      child.m_gameManagersSet = m_gameManagersSet;
      child.m_enemyManager = m_enemyManager;
      Vector3 force = direction * (spawnForce);
      DelayedAction setSpeed = new DelayedAction(
        new SetVelocityAction(child.GetComponent<Rigidbody>(), new Vector3(force.x, force.y)),
        0.02f);
      setSpeed.Execute();
      return child;
    }

    /// <summary>
    /// Reacts only while Recovering or Attacking. A player kill bursts away from the player at 1.5
    /// times force (6.9). Otherwise a non-zero impact direction and power are used, and otherwise
    /// the burst goes upward at 4.6. base.Die waits until the root's children are done.
    /// </summary>
    public override void Die(PlayerStats player, int attackID, Enemy.DieCause dieCause) {
      if (m_currentState == State.Attacking || m_currentState == State.Recovering) {
        Vector3 currentPlayerDirection = Vector3.up;
        float currentForce = m_spawnForce;
        if (player != null) {

          currentPlayerDirection = (transform.position - player.transform.position).normalized;
          currentForce = m_spawnForce * 1.5f;
        } else if (dieImpact.sqrMagnitude > 0.000001f || dieImpactOrigin.sqrMagnitude > 0.000001f) {
          currentPlayerDirection = dieImpact;
          currentForce = dieImpactPower;
        }
        TriggerExplosion(currentPlayerDirection, currentForce);
        if (player != null && dieCause == Enemy.DieCause.PlayerAttack) {
          player.c_attackCircle.Repel(transform.position);

        }
      }
    }

    public void Pause() {
      m_actionAnimation.Pause();
    }

    public void Resume() {
      m_actionAnimation.Resume();
    }

    /// <summary>
    /// Does nothing before Init has made the circle. Particles use the colour blended 20% toward
    /// the background.
    /// </summary>
    public override void SetColor(Color color) {
      if (m_circle == null) { return; }
      base.SetColor(color);
      m_circle.color = color;
      Color particleColor = Color.Lerp(color, StyleManager.Get().GetBackgroundColour(), 0.2f);
      m_myParticleSystem.GetComponent<Renderer>().material.color = particleColor;
    }

    public override void Remove() {
      base.Remove();
      m_myParticleSystem.Stop();
      // Children are removed here only when no hide action is running. In both cases this cell
      // returns to the pool.
      if (!m_hideAction.isActive) {
        if (m_children[0] != null) {
          m_children[0].Remove();
        }
        if (m_children[1] != null) {
          m_children[1].Remove();
        }
      }
      InstancePoolManager<BubbleCell>.Get().AddInstanceToPool(this);
    }
	#endregion

  }

}
