/*
 * A chasing ghost enemy that grows into view, steers its rigidbody toward the closest player, and
 * on touching that player starts an injection that ends in its own death. On death it explodes and
 * chain-kills nearby enemies. When far from its player it flocks toward another ghost that lies
 * closer to the player and ahead of it. State changes go through SetState, which runs OnStateLeft
 * for the old state and then OnStateBegins for the new one. DoUpdate advances Appearing and Dying
 * once their animation ends. Remove returns the ghost to its pool, so Reset must rebuild every
 * per-life value.
 */
using System.Collections.Generic;
using UnityEngine;
using lemon;

namespace flatHeroes
{
    public class Ghost : Enemy
    {
        /// <summary>
        /// Injection has no case in DoUpdate, so the ghost stays in it until OnInjectionEnd calls
        /// Die.
        /// </summary>
        enum State
        {
            Appearing,
            Following,
            Injection,
            Dying,
            Off,
            Count,
        }

        public Circle c_circle;
        public Triangle c_tail;

        /// <summary>
        /// Upper limit for m_currentFollowFactor, which is the target speed while following the
        /// player directly.
        /// </summary>
        float followFactor = 1.9f;
        float injectionTime = 0.07f;
        float explosionTime = 0.4f;
        public float radius = 0.2f;
        public float expandRadius = 0.32f;

        //Controlling combos
        float m_comboDieDelay = 0.07f;

        //Flocking
        float m_minDistanceToGoToGhost = 2f;
        float m_speedMultiplierWhenFlocking = 1.5f;
        /// <summary>
        /// Squared before use in GetClosestInterestingGhost, giving 4.
        /// </summary>
        float m_visionRange = 2f;

        State m_state = State.Off;

        /// <summary>
        /// Squared before it is passed to the enemy manager, giving 0.36 (a radius of 0.6).
        /// </summary>
        float m_maxKillDistance = 0.6f;
        float m_currentFollowFactor;
        lemon.Action m_currentAnimation;
        PlayerStats m_target;
        /// <summary>
        /// The cached flocking target and the uniqueID it had when chosen. A different ID later
        /// means the pooled ghost was reused for a new enemy.
        /// </summary>
        Ghost m_closestInterestingGhost;
        int m_closestInterestingGhostID;
        /// <summary>
        /// The attack id that killed this ghost. It is reused for the kills it causes, so combos
        /// keep the same id.
        /// </summary>
        int m_killedByAttackId = -1;
        SphereCollider m_myCollider;
        Rigidbody myRigidbody;
        public int m_dieAttackId;

        /// <summary>
        /// Puts a pooled ghost back to a fresh start: zero-size circle, tiny collider, no motion,
        /// flat tail, then the Appearing state. base.Reset runs last.
        /// </summary>
        public override void Reset()
        {
            c_circle.numSegments = 32;
            c_circle.outRadius = 0;
            c_circle.inRadius = 0;
            c_circle.Init();

            m_myCollider = GetComponent<SphereCollider>();
            m_myCollider.radius = 0.05f;

            myRigidbody = GetComponent<Rigidbody>();
            myRigidbody.velocity = Vector3.zero;
            myRigidbody.angularVelocity = Vector3.zero;

            c_tail.transform.localScale = new Vector3(1, 0, 1);

            // Forcing Off first makes the SetState(Appearing) below run its enter logic even if
            // the previous life ended in Appearing. OnStateLeft has no case for Off.
            m_state = State.Off;

            // Stops whatever animation the previous life left running, so it cannot keep driving
            // the circle.
            if (m_currentAnimation != null)
            {
                m_currentAnimation.Stop();
            }

            SetState(State.Appearing);

            color = StyleManager.currentPalette.enemy;
            m_dieAttackId = -1;

            base.Reset();
        }

        protected override lemon.Action GetAppearSoundAction()
        {
            return new SoundLibrary.PlaySoundAction(SoundLibrary.EffectList.GhostAppear, this.gameObject);
        }

        /// <summary>
        /// Per-frame update driven from outside. BasicUpdate still runs while hidden or frozen, but
        /// state logic is suspended.
        /// </summary>
        public void DoUpdate()
        {
            if (!initialized)
            {
                return;
            }

            BasicUpdate();

            //Update state
            if (m_hideAction.IsActive() || m_fronzen)
            {
                return;
            }

            switch (m_state)
            {
                case State.Following:
                    {
                        ProcessFollowing();
                    }
                    break;
                case State.Appearing:
                    {
                        // The collider follows the growing circle, with a floor of 0.05 so it
                        // never vanishes.
                        m_myCollider.radius = Mathf.Max(c_circle.outRadius, 0.05f);
                        if (m_currentAnimation.IsActive() == false)
                        {
                            SetState(State.Following);
                        }
                    }
                    break;
                case State.Dying:
                    {
                        // Following the growing explosion circle lets the blast touch other
                        // ghosts, which OnCollisionEnter then kills.
                        m_myCollider.radius = Mathf.Max(c_circle.outRadius, 0.05f);
                        if (m_currentAnimation.IsActive() == false)
                        {
                            SetState(State.Off);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Does nothing while replaying, so recorded motion is not overridden.
        /// </summary>
        void ProcessFollowing()
        {
            if (replayableEnemy != null && replayableEnemy.IsReplaying())
            {
                return;
            }

            //if our previous target isn't alive anymore, we will look for another player to follow
            if (m_target == null || m_target.IsAlive() == false || Random.value < 0.3f)
            {
                m_target = FindClosestPlayer();
            }

            //if we found one, we will follow him
            if (m_target != null)
            {
                float speedMultiplier = 1;

                Vector3 direction;
                Vector3 playerPosition = m_target.transform.position;
                direction = (playerPosition - transform.position);

                float distanceSqrOfGhostEntity = -1;
                // Flocking is considered only while the player is far away; near the player the
                // ghost heads straight for it.
                if (direction.sqrMagnitude > m_minDistanceToGoToGhost)
                {
                    // Rescans are staggered by the cached ghost's ID: for example, ID 45 forces a
                    // rescan on frames where frameCount % 20 is 5.
                    bool forceRecheckOfNearbyGhosts = Time.frameCount % 20 == (m_closestInterestingGhostID % 20);

                    // A rescan also happens when the cached ghost is missing, inactive, or has
                    // been reused under another ID.
                    if (forceRecheckOfNearbyGhosts || (m_closestInterestingGhost == null || m_closestInterestingGhost.gameObject.activeInHierarchy == false || m_closestInterestingGhost.uniqueID != m_closestInterestingGhostID))
                    {
                        m_closestInterestingGhost = GetClosestInterestingGhost();
                        if (m_closestInterestingGhost != null)
                        {
                            m_closestInterestingGhostID = m_closestInterestingGhost.uniqueID;
                        }
                    }

                    // 0.04 * 4 = 0.16 squared, so the ghost steers to that ghost only when it is
                    // more than 0.4 units away; otherwise it keeps heading for the player, at
                    // flocking speed 1.5x.
                    if (m_closestInterestingGhost != null && Vector3.SqrMagnitude(m_closestInterestingGhost.transform.position - transform.position) > 0.04f * 4f)
                    {
                        direction = m_closestInterestingGhost.transform.position - transform.position;
                        distanceSqrOfGhostEntity = direction.sqrMagnitude;
                        speedMultiplier = m_speedMultiplierWhenFlocking;
                    }
                }

                direction.Normalize();

                // The follow factor grows in proportion to itself, by six times its value per
                // second, from 0.1 up to 1.9. At 60 fps each frame multiplies it by 1.1, so it
                // reaches the cap after about 31 frames.
                m_currentFollowFactor += Time.deltaTime * 6 * m_currentFollowFactor;
                m_currentFollowFactor = Mathf.Min(m_currentFollowFactor, followFactor);

                // Tail length combines speed and heading. Speed relative to followFactor is scaled
                // by 1.05, squared and clamped; for example a speed of 0.95 gives 0.525 squared,
                // about 0.28. The tail's y scale averages this with how well the velocity aligns
                // with the desired direction.
                float desiredSpeed = myRigidbody.velocity.magnitude / followFactor * 1.05f;
                desiredSpeed *= desiredSpeed;
                desiredSpeed = Mathf.Clamp01(desiredSpeed);

                float directionFactor = Vector3.Dot(myRigidbody.velocity.normalized, direction);
                directionFactor = Mathf.Clamp01(directionFactor);

                c_tail.transform.localScale = new Vector3(1, (desiredSpeed + directionFactor) * 0.5f, 1);

                // Applying the difference as a VelocityChange moves the velocity 3 * deltaTime of
                // the way toward the desired velocity each frame.
                myRigidbody.AddForce(Vector3.Lerp(myRigidbody.velocity, direction * m_currentFollowFactor * speedMultiplier, Time.deltaTime * 3) - myRigidbody.velocity, ForceMode.VelocityChange);
                // The ghost's local up axis is turned to point against its motion.
                transform.rotation = Quaternion.LookRotation(Vector3.forward, -myRigidbody.velocity.normalized);
            }
        }


        #region STATE

        /// <summary>
        /// Repeating the current state does nothing. Leave and enter callbacks run before m_state
        /// is updated, so they still see the old state.
        /// </summary>
        void SetState(State state)
        {
            if (m_state == state)
            {
                return;
            }

            OnStateLeft(m_state);
            OnStateBegins(state);

            m_state = state;
        }

        void OnStateBegins(State state)
        {
            switch (state)
            {
                case State.Appearing:
                    {
                        // High drag keeps the ghost nearly still while it appears; OnStateLeft
                        // sets drag back to 0.
                        myRigidbody.drag = 20;

                        c_circle.GetComponent<Renderer>().enabled = true;

                        // The follow factor must start above zero, because ProcessFollowing grows
                        // it in proportion to its own value.
                        m_currentFollowFactor = 0.1f;

                        m_myCollider.radius = radius;

                        // Anticipation plays first, then the circle grows from 0 to radius over
                        // 0.5 s. DoUpdate switches to Following once this list is no longer
                        // active.
                        ActionList anticipationAction = new ActionList();
                        anticipationAction.Add(GetAnticipationAction());
                        anticipationAction.Add(c_circle.Expand(0, radius, 0.5f, 0, 0, Ease.OutBackLight));

                        m_currentAnimation = anticipationAction;
                        m_currentAnimation.Execute();
                    }
                    break;
                case State.Following:
                    break;
                case State.Dying:
                    {
                        c_tail.transform.localScale = new Vector3(1, 0, 1);

                        // Explosion animation. DoUpdate moves to Off when it ends, which first
                        // triggers OnStateLeft(Dying).
                        m_currentAnimation = c_circle.Expand(0, radius, expandRadius, expandRadius, explosionTime, 1.1f, 0.2f, Ease.Explosion);
                        m_currentAnimation.Execute();

                        m_gameManagersSet.soundEffectPlayer.PlaySound(SoundLibrary.EffectList.GhostExplode, gameObject);

                        new ShakeCameraAction(0.05f, 5, 0.1f).Execute();
                    }
                    break;
                case State.Off:
                    {
                        // Remove sends the ghost back to its pool.
                        Remove();
                    }
                    break;
            }
        }

        void OnStateLeft(State state)
        {
            switch (state)
            {
                case State.Appearing:
                    {
                        myRigidbody.drag = 0;
                        m_currentAnimation = null;
                    }
                    break;
                case State.Following:
                    break;
                case State.Dying:
                    {
                        // When the explosion finishes, a second, undelayed round of kills happens
                        // at the ghost's final position.
                        KillNearbyEnemies(m_killedByAttackId, 0);

                        m_currentAnimation = null;
                    }
                    break;
            }
        }
        #endregion

        /// <summary>
        /// While Following, touching a player starts the injection. While Dying, touching another
        /// ghost kills it with this ghost's attack id.
        /// </summary>
        void OnCollisionEnter(Collision collision)
        {
            if (replayableEnemy != null && replayableEnemy.IsReplaying())
            {
                return;
            }

            if (m_hideAction.IsActive())
                return;

            if (m_state == State.Following)
            {
                if (collision.collider.CompareTag(PlayerStats.playerTag))
                {
                    m_target = collision.collider.GetComponent(typeof(PlayerStats)) as PlayerStats;
                    StartInjection(m_target, injectionTime);
                    SetState(State.Injection);
                }
            }
            else if (m_state == State.Dying)
            {
                Ghost enemy = collision.collider.GetComponent<Ghost>();
                if (enemy != null)
                {
                    //we will kill the enemy, as if we was killed by him
                    enemy.Die(null, m_killedByAttackId, Enemy.DieCause.Unknown);
                }
            }
        }

        /// <summary>
        /// Among active pooled ghosts within 2 units, picks the nearest one that is closer to the
        /// target than this ghost and lies ahead (positive dot with the vector to the player). This
        /// ghost excludes itself because its own distance to the player is not strictly smaller.
        /// m_target must be non-null.
        /// </summary>
        Ghost GetClosestInterestingGhost()
        {
            Ghost interestingCloserGhost = null;

            float closerDistance = float.PositiveInfinity;

            Vector3 playerVector = m_target.transform.position - transform.position;
            float distanceToPlayer = (playerVector.sqrMagnitude);

            List<Ghost> ghosts = InstancePoolManager<Ghost>.Get().GetActiveInstances();
            float visionRangeSqr = m_visionRange * m_visionRange;
            for (int i = 0; i < ghosts.Count; i++)
            {
                Ghost ghostChecked = ghosts[i];
                Vector3 vectorToGhost = transform.position - ghostChecked.transform.position;
                if (vectorToGhost.sqrMagnitude > visionRangeSqr)
                {
                    continue;
                }

                Vector3 ghostPos = (ghostChecked.transform.position - m_target.transform.position);

                if (distanceToPlayer > ghostPos.sqrMagnitude)
                {
                    Vector3 vectorToGhostEntity = (ghostChecked.transform.position - transform.position);
                    float dotProduct = Vector3.Dot(vectorToGhostEntity, playerVector);
                    if (dotProduct > 0)
                    {
                        float dis = (vectorToGhostEntity.sqrMagnitude);
                        if (interestingCloserGhost == null || dis < closerDistance)
                        {
                            interestingCloserGhost = ghostChecked;
                            closerDistance = dis;
                        }
                    }
                }
            }


            return interestingCloserGhost;
        }
        /// <summary>
        /// Each chunk of the killed player's body is pushed away from the ghost at 6 units per
        /// second, plus half of the ghost's up vector. The ghost then dies, crediting the player.
        /// </summary>
        protected override void OnInjectionEnd(PlayerStats playerKilled)
        {
            GameObject[] chunks = playerKilled.c_dieAndRespawn.chunks;
            Vector3 up = transform.up * 0.5f;

            for (int i = 0; i < chunks.Length; i++)
            {
                Rigidbody chunkRigidbody = chunks[i].GetComponent<Rigidbody>();
                Vector3 dir = chunkRigidbody.transform.position - transform.position;

                chunkRigidbody.velocity += (dir.normalized * 6 + up);
            }

            Die(playerKilled, -1, Enemy.DieCause.Unknown);
        }

        /// <summary>
        /// The current animation is stopped before the base hide action runs.
        /// </summary>
        protected override lemon.Action SetupHideAction()
        {
            ActionList actionList = new ActionList();
            actionList.Add(new StopAction(m_currentAnimation));
            actionList.Add(base.SetupHideAction());
            return actionList;
        }

        /// <summary>
        /// Returning while Dying keeps chain kills from restarting the explosion. The cause is
        /// always reported to the base as Unknown.
        /// </summary>
        public override void Die(PlayerStats player, int attackID, Enemy.DieCause dieCause)
        {
            if (m_state == State.Dying)
                return;

            base.Die(player, attackID, Enemy.DieCause.Unknown);
            m_killedByAttackId = attackID;
            SetState(State.Dying);
            m_target = player;

            // The delay is 0.4 * 0.05 + 0.07 = 0.09 s, which KillNearbyEnemies scales randomly to
            // 0.045–0.09 s.
            KillNearbyEnemies(attackID, explosionTime * 0.05f + m_comboDieDelay);

            //Push physics
            if (player != null)
            {
                Vector3 playerVelocity = Vector3.zero;

                if (player.c_playerMovement.GetDashProgress() > 0)
                {
                    playerVelocity = player.c_playerMovement.GetDashDirection() * 5;
                }

                Vector3 direction = transform.position - player.transform.position;
                myRigidbody.AddForce(direction.normalized * 5 + playerVelocity, ForceMode.VelocityChange);
            }
        }

        private void KillNearbyEnemies(int attackID, float delay)
        {
            // The radius goes to the enemy manager squared, together with a random 50–100% share
            // of the requested delay.
            float timeOffset = delay * Random.Range(0.5f, 1f);
            m_enemyManager.KillEnemiesNearby(transform.position, attackID, m_maxKillDistance * m_maxKillDistance, timeOffset);
        }

        /// <summary>
        /// Scores 0 during the first 2 seconds alive, 2 while dying after that, and 0.3 otherwise.
        /// </summary>
        public override float GetAwesomeScore()
        {
            if (timeAlive > 2)
            {
                if (m_state == State.Dying)
                {
                    return 2;
                }
                return 0.3f;
            }
            return 0;
        }

        public override void SetColor(Color color)
        {
            base.SetColor(color);

            c_circle.color = color;
            c_tail.GetComponent<Renderer>().material.color = color;
        }

        /// <summary>
        /// The base removal runs first, then the ghost is put back into the ghost pool for reuse.
        /// </summary>
        public override void Remove()
        {
            base.Remove();

            InstancePoolManager<Ghost>.Get().AddInstanceToPool(this);
        }

        /// <summary>
        /// Registers the circle and tail renderers so palette swaps recolour them.
        /// </summary>
        public override void RegisterToPalleteChange()
        {
            EnemyManager.enemiesSwapperBunch.Add(c_circle.GetComponent<Renderer>());
            EnemyManager.enemiesSwapperBunch.Add(c_tail.GetComponent<Renderer>());
        }
    }
}
