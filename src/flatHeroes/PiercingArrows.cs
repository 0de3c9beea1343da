/*
 * Runs a homing arrow enemy as a state machine that DoUpdate advances: a spawn anticipation, a
 * timed appearance, a physics-driven chase of the nearest player, then an injection into a player,
 * a bounce off or a stick into a wall or platform, and a dying animation before it goes back to
 * its pool. The Rigidbody does the motion. ProcessSeeking adds turn and thrust each update, and
 * OnCollisionEnter with Pierce decides what a hit does. GetProgress, driven by lifetime, ramps the
 * flight limits and also decides whether a wall hit bounces or sticks. Reset must run before
 * reuse, since it restores state, scale and collider mode and stops all three action lists.
 */
using lemon;
using lemon.utils;
using System.Collections.Generic;
using UnityEngine;

namespace flatHeroes
{
    public class PiercingArrows : Enemy
    {
        #region inspector public variables
        public TrailTail m_trailTail;
        /// <summary>
        /// Seconds of lifetime over which GetProgress climbs from 0 to 1. The acceleration, speed
        /// and turn limits are blended between their start and final values by that progress.
        /// </summary>
        private float m_timeToMaxSpeed = 4f;
        private float acceleration = 40;
        /// <summary>
        /// The final turn values are given no value in this class, so they keep the default of
        /// zero. As progress nears 1, the turn gain and the angular speed cap in ProcessSeeking
        /// fall toward zero, so a late arrow flies nearly straight.
        /// </summary>
        private float finalAngularAcceleration;
        private float angularAccelerationAvoidance;
        private float finalAngularAccelerationAvoidance;
        private float finalAcceleration = 20;
        private float maxSpeed = 3.5f;
        private float finalMaxSpeed = 6.5f;
        private float angularAcceleration = 30;
        private float finalAngularMaxSpeed;
        private float angularMaxSpeed = 15;
        private float friction;
        /// <summary>
        /// Distance moved along the arrow's up axis while it sinks into a surface. It is negative,
        /// so the move runs against up.
        /// </summary>
        private float m_pierceDepth = -0.25f;
        private float m_pierceLength = 0.5f;
        private float m_pierceWaitTime = 0.5f;
        /// <summary>
        /// Scales the push away from whatever the arrow touches during its first m_prepareTime *
        /// 1.5 seconds of life.
        /// </summary>
        private float repellingForce = 50f;
        private float m_defaultSize = 0.15f;
        private float m_defaultLength = 0.01f;
        /// <summary>
        /// GetProgress threshold. Below it a wall or platform hit bounces, and at or above it the
        /// arrow sticks. Crossing it while seeking switches the arrow to the attack colour.
        /// </summary>
        private float m_bounceAtProgress = 0.7f;
        private float injectionTime = 0.05f;
        private float m_prepareTime = 0.2f;
        public Quadrilateral c_quad;
        #endregion
        #region private fields
        PlayerStats m_currentTarget;
        float m_dynamicTargettingTimer;
        int m_wallLayer;
        int m_platformLayer;
        int m_playerLayer;
        int m_enemyLayer;
        AudioSource m_chaseLoopSource;
        float m_lifeTime;
        Rigidbody m_myRigidbody;
        Collider m_myCollider;
        Vector3 dyingOrigin;
        /// <summary>
        /// The three action lists are kept for the object's whole life and reused across spawns, so
        /// each is stopped or cleared before it is refilled.
        /// </summary>
        ActionParallelList m_dyingAction = new ActionParallelList();
        ActionParallelList m_appearAction = new ActionParallelList();
        ActionParallelList m_pierceAction = new ActionParallelList();
        private State m_state;
        private enum State
        {
            Anticipation, Appearing, Seeking, Injection, Pierced, Dying, Off
        }

        #endregion

        public override void Init()
        {
            c_quad.SetShapeRhomboid(1f, 0.2f, 0f);
            c_quad.AddOffset(new Vector3(0, 0.5f, 0));
            c_quad.Init();

            // Each mask is a single bit made from the layer index. The enemy mask combines two
            // layers.
            m_wallLayer = 1 << LayerMask.NameToLayer("WallLayer");
            m_platformLayer = 1 << LayerMask.NameToLayer("PlatformLayer");
            m_playerLayer = 1 << LayerMask.NameToLayer("Player");
            m_enemyLayer = (1 << LayerMask.NameToLayer("Enemy")) | (1 << LayerMask.NameToLayer("EnemyCollidesWithEnemies"));

            // Starts at the stretched pierce length. Reset later shrinks the length to
            // m_defaultLength for each spawn.
            transform.localScale = new Vector3(m_defaultSize, m_pierceLength, m_defaultSize);
            InitEnemyExplosion(1);
            base.Init();
        }

        public override void Reset()
        {
            base.Reset();
            m_myRigidbody = GetComponent<Rigidbody>();
            m_myCollider = GetComponent<Collider>();
            GetComponent<Renderer>().enabled = true;
            // Anticipation makes the next DoUpdate start the appear animation.
            m_state = State.Anticipation;
            m_lifeTime = 0;
            m_myRigidbody.velocity = Vector3.zero;
            m_myRigidbody.angularVelocity = Vector3.zero;
            m_dynamicTargettingTimer = 0;
            m_trailTail.ClearTrail();
            m_trailTail.StopEmitting();
            m_trailTail.trailAnchorParent = transform.parent;
            // Stopping all three lists keeps a pooled arrow from carrying an animation over from
            // its previous life.
            m_dyingAction.Stop();
            m_appearAction.Stop();
            m_pierceAction.Stop();
            StopChaseSoundLoop();
            transform.localScale = new Vector3(m_defaultSize, m_defaultLength, m_defaultSize);
            m_myCollider.enabled = true;
            // The arrow is a trigger while appearing, so it passes through things. It becomes
            // solid only when it enters Seeking.
            m_myCollider.isTrigger = true;
            m_myRigidbody.isKinematic = false;

            m_defaultColor = DefaultColor.Enemy;
        }

        public override bool OnSpawn(float spawnedWithDelay)
        {
            m_trailTail.ClearTrail();
            m_trailTail.StopEmitting();
            return base.OnSpawn(spawnedWithDelay);
        }

        protected override Action GetAppearSoundAction()
        {
            return new SoundLibrary.PlaySoundAction(SoundLibrary.EffectList.MissileAppear, gameObject);
        }

        public void DoUpdate(float myDeltaTime)
        {
            if (!initialized) return;

            BasicUpdate(myDeltaTime);
            if (m_hideAction.IsActive() || m_fronzen) return;
            // Read before lifetime advances, so the Seeking case can find the one update on which
            // progress crosses m_bounceAtProgress.
            float originProgress = GetProgress();
            m_lifeTime += myDeltaTime;
            switch (m_state)
            {
                case State.Anticipation:
                    if (m_enemyManager.areSpawnersBlocked)
                    {
                        // Calls base.Die directly, which skips this class's crash animation, and
                        // Remove then pools the arrow at once.
                        base.Die(null, -1, DieCause.Unknown);
                        Remove();
                    }
                    else
                    {
                        // Stop and Clear come first so the reused list holds only this spawn's
                        // anticipation.
                        m_appearAction.Stop();
                        m_appearAction.Clear();
                        m_appearAction.Add(GetAnticipationAction());
                        m_appearAction.Execute();
                        m_state = State.Appearing;
                    }
                    break;
                case State.Appearing:
                    if (m_appearAction.isActive == false)
                    {
                        // The chase loop plays until StopChaseSoundLoop, which is called on
                        // injection, death, removal and reset.
                        m_chaseLoopSource = m_gameManagersSet.soundEffectPlayer.PlaySound(SoundLibrary.EffectList.MissileChase, gameObject, true);
                        m_chaseLoopSource.loop = true;
                        // From here on collisions are physical, so OnCollisionEnter starts to
                        // fire.
                        m_myCollider.isTrigger = false;
                        m_state = State.Seeking;
                        m_trailTail.ShowTrailTail().Execute();
                    }
                    break;
                case State.Seeking:
                    ProcessSeeking(myDeltaTime);
                    if (GetProgress() >= m_bounceAtProgress && originProgress < m_bounceAtProgress)
                    {
                        color = StyleManager.currentPalette.attack;
                    }
                    break;
                // Nothing happens here; the injection finishes in OnInjectionEnd, which calls Die.
                case State.Injection:
                    break;
                case State.Pierced:
                    // Waits for the stretch-and-sink animation started by Pierce, then dies.
                    if (m_pierceAction.isActive == false)
                    {
                        Die(null, -1, DieCause.Unknown);
                    }
                    break;
                case State.Dying:
                    // Die set this state. Removal waits until the crash sound, trail hide and
                    // explosion list is no longer active.
                    if (m_dyingAction.IsActive() == false)
                    {
                        Remove();
                    }
                    break;
            }
        }

        /// <summary>
        /// Lifetime over m_timeToMaxSpeed, clamped to 0..1 and then eased. With the default 4 s, 2
        /// s of life gives 0.5 before easing, and 4 s or more gives 1.
        /// </summary>
        private float GetProgress()
        {
            float f = Mathf.Clamp01(m_lifeTime / m_timeToMaxSpeed);
            return Easings.InQuad(f);
        }

        private void ProcessSeeking(float myDeltaTime)
        {
            // Steering is skipped while a replay is running.
            if (replayableEnemy != null && replayableEnemy.IsReplaying()) return;
            // Picks a new target when there is none, when it has died, or every 0.5 s, so the
            // arrow can switch to whichever player is now closest.
            if (m_currentTarget == null || !m_currentTarget.IsAlive() || m_dynamicTargettingTimer > 0.5f)
            {
                m_dynamicTargettingTimer = 0;
                m_currentTarget = FindClosestPlayer();
            }

            m_dynamicTargettingTimer += myDeltaTime;
            m_myRigidbody.angularVelocity -= m_myRigidbody.angularVelocity * friction * myDeltaTime; // Some friction
            if (m_currentTarget != null)
            {
                Vector3 diff = (m_currentTarget.transform.position - transform.position);
                float coef = 1;
                float directionAngular = GetRotDir(transform.up, diff.normalized);
                // Adds a spin around z toward the target. Subtracting 0.2 of the current z spin
                // damps overshoot. The gain blends from angularAcceleration toward
                // finalAngularAcceleration by progress.
                m_myRigidbody.angularVelocity += Vector3.forward * (directionAngular - m_myRigidbody.angularVelocity.z * 0.2f) * myDeltaTime * Mathf.Lerp(angularAcceleration, finalAngularAcceleration, GetProgress()) * coef;
            }

            // Thrust always follows the nose, so turning the body is what steers the velocity.
            m_myRigidbody.velocity += transform.up * myDeltaTime * Mathf.Lerp(acceleration, finalAcceleration, GetProgress());
            m_myRigidbody.angularVelocity = Vector3.ClampMagnitude(m_myRigidbody.angularVelocity, Mathf.Lerp(angularMaxSpeed, finalAngularMaxSpeed, GetProgress()));
            // The speed cap blends from 3.5 to 6.5 with progress and is scaled by lifetime / 0.5
            // during the first half second. At 0.25 s, with progress still near 0, the cap is
            // about 3.5 × 0.5 = 1.75.
            m_myRigidbody.velocity = Vector3.ClampMagnitude(m_myRigidbody.velocity, Mathf.Lerp(maxSpeed, finalMaxSpeed, GetProgress()) * Mathf.Min(m_lifeTime / 0.5f, 1));
        }

        private void OnCollisionEnter(Collision collision)
        {
            if (replayableEnemy != null && replayableEnemy.IsReplaying()) return;
            if (m_hideAction.isActive) return;

            if((m_state == State.Seeking))
            {
                // For the first m_prepareTime * 1.5 = 0.3 s, any contact only pushes the arrow
                // away from the other collider's centre. With a fixed step of 0.02 s, each call
                // adds 50 × 0.02 = 1 unit/s.
                if(m_lifeTime < m_prepareTime * 1.5f)
                {
                    Vector3 dir = transform.position - collision.collider.transform.position;
                    m_myRigidbody.velocity += dir.normalized * Time.fixedDeltaTime * repellingForce;
                }
                else if (collision.collider.CompareTag(PlayerStats.playerTag))
                {
                    m_currentTarget = collision.collider.GetComponent<PlayerStats>();
                    // Entering Injection makes DoUpdate idle until OnInjectionEnd.
                    m_state = State.Injection;
                    StopChaseSoundLoop();
                    StartInjection(m_currentTarget, injectionTime);
                }
                else
                {
                    bool hitWall = collision.collider.CompareTag("Wall");
                    bool hitPlatform = collision.collider.CompareTag("Platform");

                    if(hitWall || hitPlatform)
                    {
                        // Point just ahead of the arrow's centre. Die uses it as the explosion
                        // origin when it has no player and no recorded impact.
                        dyingOrigin = transform.position + transform.up * .2f;
                        Vector3 normal = collision.relativeVelocity;
                        // Uses the first contact's normal when there is one; otherwise it falls
                        // back to the relative velocity.
                        if(collision.contacts.Length > 0) normal = collision.contacts[0].normal;
                        Color hitColor = Color.white;
                        // Dust takes the front colour of a two-sided mesh, else the first
                        // renderer's material colour, else white.
                        TwoSidedMeshControl mesh = collision.collider.gameObject.GetComponentInChildren(typeof(TwoSidedMeshControl)) as TwoSidedMeshControl;
                        if(mesh)
                        {
                            hitColor = mesh.GetFrontColor();
                        }
                        else
                        {
                            Renderer renderer = collision.collider.gameObject.GetComponentInChildren(typeof(Renderer)) as Renderer;
                            if(renderer)
                            {
                                hitColor = renderer.material.color;
                            }
                        }
                        CollisionParticles dust = InstancePoolManager<CollisionParticles>.Get().GetInstance();
                        dust.Setup(transform.position, normal, hitColor);
                        // A hit platform's Rigidbody gets a nudge of 0.5 along the arrow's
                        // heading.
                        if (hitPlatform) collision.collider.GetComponent<Rigidbody>().velocity += transform.up * 0.5f;

                        Pierce(-collision.relativeVelocity, normal, collision.collider);
                    }
                    else
                    {
                        // Any other non-player collider destroys the arrow outright.
                        Die(null, -1, DieCause.Unknown);
                    }
                }
            }
        }

        private void Pierce(Vector3 inVelocity, Vector3 normal, Collider other)
        {
            // A wall hit bounces or sticks depending on how far progress has gone.
            if (GetProgress() < m_bounceAtProgress)
            {
                // The reflected velocity is blended 40% toward the unit normal. A straight hit on
                // a floor at (0,-5,0) with normal (0,1,0) reflects to (0,5,0) and blends to (0,
                // 5×0.6 + 1×0.4, 0) = (0,3.4,0), so the bounce leaves at 3.4.
                Vector3 newDirection = Vector3.Lerp(Vector3.Reflect(inVelocity, normal), normal, 0.4f);
                transform.position += newDirection.normalized * 0.1f; // Offset just for safety in the integration
                m_myRigidbody.velocity = newDirection;
                m_myRigidbody.angularVelocity = Vector3.zero;
                // Turns up onto the new heading, since ProcessSeeking thrusts along transform.up.
                transform.rotation = Quaternion.LookRotation(Vector3.forward, newDirection.normalized);
            }
            else
            {
                // Points along the incoming velocity, then freezes physics and makes the collider
                // a trigger so the stuck arrow stops colliding.
                transform.rotation = Quaternion.LookRotation(Vector3.forward, inVelocity);
                m_state = State.Pierced;
                m_myRigidbody.isKinematic = true;
                m_myCollider.isTrigger = true;
                m_pierceAction.Clear();
                // Stretches to m_pierceLength and sinks by m_pierceDepth, each over 0.3 s, with a
                // wait of m_pierceWaitTime. DoUpdate's Pierced case calls Die once the list is no
                // longer active.
                m_pierceAction.Add(new ScaleInterpolation(transform, new Vector3(m_defaultSize, m_pierceLength, m_defaultSize), 0.3f, Ease.OutSin));
                m_pierceAction.Add(new PositionInterpolation(transform, transform.position, transform.position + transform.up * m_pierceDepth, 0.3f, Ease.OutSin));
                m_pierceAction.Add(new WaitAction(m_pierceWaitTime));
                m_pierceAction.Execute();
            }
        }

        protected override void OnInjectionEnd(PlayerStats playerKilled)
        {
            // Scatters the killed player's chunk bodies. Each gets 3 units/s away from the arrow
            // plus 5 along the arrow's heading. The arrow then dies with that player as the impact
            // source.
            GameObject[] chunkObj = playerKilled.c_dieAndRespawn.chunks;
            Vector3 sideImpulse = transform.up * 5;
            for(int i = 0; i < chunkObj.Length; i++)
            {
                Rigidbody myRig = chunkObj[i].GetComponent<Rigidbody>();
                Vector3 diff = myRig.transform.position - transform.position;
                myRig.velocity += diff.normalized * 3 + sideImpulse;
            }

            Die(playerKilled, -1, DieCause.Unknown);
        }

        protected override Action SetupHideAction()
        {
            ActionParallelList parallelList = new ActionParallelList();
            parallelList.Add(base.SetupHideAction());
            parallelList.Add(m_trailTail.GenerateHideTrailTail(0.3f));

            // The hide is wrapped in a conditional keyed on m_dyingAction, with Action.dummy as
            // the other branch and the base hide plus the trail hide as the combined one.
            IsActionActiveConditional conditional = new IsActionActiveConditional(m_dyingAction, Action.dummy, parallelList);
            return conditional;
        }

        private float GetRotDir(Vector3 currentDir, Vector3 targetDir)
        {
            // For unit vectors, the z of the cross product is the sine of the signed angle between
            // them. Its sign gives the turn direction, and its size shrinks near alignment, for
            // example ±1 at 90°.
            Vector3 diff = Vector3.Cross(currentDir, targetDir);
            float force = Vector3.Dot(diff, Vector3.forward);
            if (Mathf.Abs(force) > 0.1f)
            {
                return force;
            }
            // Inside the ±0.1 dead zone, a target straight behind (dot −1, cross 0) still returns
            // 1 so a turn starts, while an aligned target returns 0.
            if (Vector3.Dot(currentDir, targetDir) < 0)
                {
                return 1;
            }
            return 0;
        }
        public static PlayerStats trailerBWFPlayer = null;
        public override void Die(PlayerStats player, int attackID, DieCause dieCause)
        {
            if (m_hideAction.IsActive()) return;
            if (m_state == State.Dying || m_state == State.Off) return;
            if (replayableEnemy == null || !replayableEnemy.IsReplaying())
            {
                // Outside replays, death is refused before Seeking unless spawners are blocked, so
                // an arrow that is still appearing cannot be killed.
                if (m_state == State.Appearing || m_state == State.Anticipation)
                {
                    if (!m_enemyManager.areSpawnersBlocked) return;
                }
            }
            base.Die(player, attackID, DieCause.Unknown /*to prevent it from using player as die reference*/);
            m_myRigidbody.velocity = Vector3.zero;
            m_myRigidbody.angularVelocity = Vector3.zero;
            Vector3 origin = dyingOrigin;
            // Explosion inputs in priority order. A killer player gives its velocity, its position
            // and force 15. Otherwise a recorded dieImpact or origin above 1e-6 squared gives
            // those values and dieImpactPower. Otherwise dyingOrigin is used with zero impact and
            // force 2.
            Vector3 impact = Vector3.zero;
            float impactForce = 2f;
            if(player != null)
            {
                impact = player.GetComponent<Rigidbody>().velocity;
                origin = player.transform.position;
                impactForce = 15f;
            }
            else if(dieImpact.sqrMagnitude > 0.000001f || dieImpactOrigin.sqrMagnitude > 0.000001f)
            {
                impact = dieImpact;
                origin = dieImpactOrigin;
                impactForce = dieImpactPower;
            }
            ActionList actionList = new ActionList();
            // This dieCause is the caller's value, not the Unknown passed to base, so only a
            // player attack adds the instant stretch before the explosion.
            if(dieCause == DieCause.PlayerAttack)
            {
                ActionParallelList stretchListAction = new ActionParallelList();
                stretchListAction.Add(new SetScaleAction(transform, new Vector3(m_defaultSize, m_pierceLength, m_defaultSize)));

                actionList.Add(stretchListAction);
            }
            actionList.Add(EnemyExplosionAction(origin, impactForce, impact));
            m_dyingAction.Stop();
            m_dyingAction.Clear();
            m_dyingAction.Add(new SoundEffectPlayer.PlaySoundAction(m_gameManagersSet.soundEffectPlayer, SoundLibrary.EffectList.MissileCrash, gameObject));
            m_dyingAction.Add(m_trailTail.GenerateHideTrailTail(0.5f));
            m_dyingAction.Add(actionList);
            m_dyingAction.Execute();
            // Dying makes the guard above ignore repeat calls, and DoUpdate removes the arrow when
            // m_dyingAction ends.
            m_state = State.Dying;

            // The body is hidden and stops colliding at once, while the explosion and trail hide
            // play.
            GetComponent<Renderer>().enabled = false;
            m_myCollider.enabled = false;

            StopChaseSoundLoop();
        }
        private void StopChaseSoundLoop()
        {
            // Repeated calls do nothing, because the reference is cleared after the first stop.
            if (m_chaseLoopSource != null)
            {
                m_chaseLoopSource.Stop();
                m_chaseLoopSource.loop = false;
            }
            m_chaseLoopSource = null;
        }

        public override void SetColor(Color color)
        {
            base.SetColor(color);
            GetComponent<Renderer>().material.color = color;
            m_trailTail.SetMaterialColor(color);
        }

        public override void Remove()
        {
            // Off marks the arrow as already pooled. Remove is reached from several paths
            // (Anticipation, Dying, outside callers), and the guard keeps it from being added to
            // the pool twice.
            if (m_state != State.Off)
            {
                base.Remove();
                InstancePoolManager<PiercingArrows>.Get().AddInstanceToPool(this);
                m_state = State.Off;
                StopChaseSoundLoop();
            }
        }

        public override void RegisterToPalleteChange()
        {
            // Both the body and trail renderers join the shared palette-swap list before the base
            // registration.
            EnemyManager.enemiesSwapperBunch.Add(GetComponent<Renderer>());
            EnemyManager.enemiesSwapperBunch.Add(m_trailTail.trailObj.GetComponent<Renderer>());
            base.RegisterToPalleteChange();
        }
    }
}
