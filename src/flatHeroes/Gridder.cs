/*
 * A grid-bound enemy that jumps in axis-aligned steps toward the closest player, snapping every
 * landing to a grid of 0.15-unit cells. Each jump is queued in m_actionAnimation as a wait, a
 * turn, and a parallel stretch-and-move. DoUpdate's state machine advances whenever that list
 * stops being active. Speed and turn wait ramp over the first 12 seconds of level time. After that
 * the gridder rests for a second and dies. Touching a player kills the gridder if the player is
 * attacking and hits the player otherwise. Remove returns it to its pool.
 */
using System.Collections.Generic;
using UnityEngine;
using lemon;

namespace flatHeroes
{
    public class Gridder : Enemy
    {
        enum State
        {
            Appearing,
            Chasing,
            Firing,
            Resting,
            Dying,
            Off
        }

        Quadrilateral m_quad;
        float m_defaultLength = 0.45f;
        float m_defaultWidth = 0.06f;

        PlayerStats m_currentTarget;
        State m_state;

        ActionList m_actionAnimation = new ActionList();

        /// <summary>
        /// Layer bitmasks, combined with | for the wall sphere cast.
        /// </summary>
        int m_wallLayer;
        int m_platformLayer;
        int m_playerLayer;

        /// <summary>
        /// Level seconds after which the speed ramp is complete and chasing stops. It is shared by
        /// all gridders.
        /// </summary>
        static float lifeTime = 12f;

        float m_raycastDistance = 0.15f;

        /// <summary>
        /// Moves per second: a move takes 1 / speed seconds, so 0.5 s at speed 2 and about 0.17 s
        /// at speed 6.
        /// </summary>
        float m_speedInit = 2;
        float m_speedEnd = 6;

        float m_scaleUpTime = 0.5f;
        float m_scaleDownTime = 0.3f;

        /// <summary>
        /// The pause before each move falls from 1.2 s to 0.1 s as the level progresses.
        /// </summary>
        float m_waitTimeBetweenTurnsInit = 1.2f;
        float m_waitTimeBetweenTurnsEnd = 0.1f;

        float m_gridSize = 0.15f;

        /// <summary>
        /// The quad is stretched to full length only while InitEnemyExplosion runs, then shrunk to
        /// a square of side m_defaultWidth for idling.
        /// </summary>
        public override void Init()
        {
            m_playerLayer = 1 << LayerMask.NameToLayer("Player");
            m_wallLayer = 1 << LayerMask.NameToLayer("WallLayer");
            m_platformLayer = 1 << LayerMask.NameToLayer("PlatformLayer");

            transform.localScale = Vector3.one;

            m_quad = gameObject.AddComponent<Quadrilateral>();
            m_quad.Init();
            m_quad.SetShapeSquare();

            m_quad.transform.localScale = new Vector3(m_defaultWidth, m_defaultLength, 1);

            InitEnemyExplosion(0);

            m_quad.transform.localScale = new Vector3(m_defaultWidth, m_defaultWidth, 1);

            base.Init();
        }

        public override bool OnSpawn(float spawnedWithDelay)
        {
            // A random offset of up to 3 cells (±0.45) on each axis, then snapped to the grid.
            transform.position = GenerateGridPosition(transform.position + new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f), 0) * m_gridSize*3);

            return base.OnSpawn(spawnedWithDelay);
        }

        /// <summary>
        /// base.Reset runs first. Stopping the animation and re-enabling the renderer and collider
        /// (turned off by Die) restores a usable gridder. The Off state makes the next DoUpdate
        /// start the appearance.
        /// </summary>
        public override void Reset()
        {
            base.Reset();

            m_actionAnimation.Stop();

            if (m_quad != null)
                m_quad.transform.localScale = new Vector3(m_defaultWidth, m_defaultWidth, 1);

            GetComponent<Renderer>().enabled = true;
            GetComponent<Collider>().enabled = true;

            m_state = State.Off;
        }

        protected override lemon.Action GetAppearSoundAction()
        {
            return lemon.Action.dummy;
        }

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
                // Off starts the appearance: anticipation animation plus the appear sound, then
                // the state becomes Appearing.
                case State.Off:
                    {
                        m_actionAnimation.Stop();
                        m_actionAnimation.Clear();

                        ActionParallelList anticipationAction = new ActionParallelList();
                        anticipationAction.Add(GetAnticipationAction());
                        m_actionAnimation.Add(anticipationAction);

                        ActionParallelList idle = new ActionParallelList();
                        m_actionAnimation.Add(idle);

                        m_actionAnimation.Execute();

                        m_state = State.Appearing;

                        m_gameManagersSet.soundEffectPlayer.PlaySound(SoundLibrary.EffectList.MinigunAppear, gameObject);
                    }
                    break;
                case State.Appearing:
                    {
                        if (m_actionAnimation.isActive == false)
                        {
                            StartChasing();
                        }
                    }
                    break;
                case State.Chasing:
                    {
                        // Checked only when no move is in progress, so a jump always finishes
                        // before resting begins.
                        if (m_actionAnimation.isActive == false && Game.coopWaves.currentLevelTime > lifeTime)
                        {
                            //when the timer is up, it will get a bit lost and start resting
                            m_state = State.Resting;
                            m_actionAnimation.Clear();
                            m_actionAnimation.Add(new WaitAction(1));
                            m_actionAnimation.Execute();
                        }
                        else
                        {
                            ProcessChasing();
                        }
                    }
                    break;
                case State.Firing:
                    {
                        if (m_actionAnimation.isActive == false)
                        {
                            Die(null, -1, Enemy.DieCause.Unknown);
                        }
                    }
                    break;
                case State.Resting:
                    {
                        // A rest is a 1 s wait followed by death.
                        if (m_actionAnimation.isActive == false)
                        {
                            Die(null, -1, Enemy.DieCause.Unknown);
                        }
                    }
                    break;
                case State.Dying:
                    {
                        // Removal waits for the explosion animation queued by Die to end.
                        if (m_actionAnimation.IsActive() == false)
                        {
                            Remove();
                        }
                    }
                    break;
            }
        }

        private void StartChasing()
        {
            m_state = State.Chasing;
        }

        /// <summary>
        /// An action that finishes at the next 0.5 s boundary of Time.time, detected when the
        /// wrapped remainder drops. For example, started at 3.3 s (remainder 0.3), it stops once
        /// time passes 3.5 s.
        /// </summary>
        class WaitUntilSync : lemon.Action
        {
            float m_syncStep = 0.5f;
            float m_previousTimeLeftForTurn;

            public WaitUntilSync()
            {
            }

            protected override void OnStart()
            {
                m_previousTimeLeftForTurn = Mathf.Repeat(Time.time, CurrentSyncStep());
                base.OnStart();
            }

            protected override ActionStatus Step()
            {
                float timeleftForTurn = Mathf.Repeat(Time.time, CurrentSyncStep());
                if (timeleftForTurn < m_previousTimeLeftForTurn)
                {
                    return ActionStatus.Stopped;
                }
                m_previousTimeLeftForTurn = timeleftForTurn;

                return ActionStatus.Started;
            }

            private float CurrentSyncStep()
            {
                return (m_syncStep);
            }
        }

        /// <summary>
        /// A new move is planned only after the previous wait, turn and move sequence has finished.
        /// </summary>
        private void ProcessChasing()
        {
            if (replayableEnemy != null && replayableEnemy.IsReplaying())
            {
                return;
            }

            if (m_actionAnimation.isActive)
            {
                return;
            }

            m_currentTarget = FindClosestPlayer();

            if (m_currentTarget == null) {
                return;
            }

            Vector3 playerVector = m_currentTarget.transform.position - transform.position;

            // Adding 0.3 with the component's own sign keeps small offsets from producing a zero
            // axis; Unity's Mathf.Sign returns 1 for 0.
            Vector3 vectorX = Vector3.right * (playerVector.x + Mathf.Sign(playerVector.x) * 0.3f);
            Vector3 vectorY = Vector3.up * (playerVector.y + Mathf.Sign(playerVector.y) * 0.3f);

            // Each candidate step is 10 cells (about 1.5 units), scaled by a random 0.9–1.1.
            vectorX = vectorX.normalized * m_gridSize * Random.Range(0.9f, 1.1f) * 10;
            vectorY = vectorY.normalized * m_gridSize * Random.Range(0.9f, 1.1f) * 10;

            Vector3 nextPosition = transform.position;

            // The axis with the larger gap to the player is tried first. If that move is shorter
            // than about 0.71 units (squared 0.5), the other axis is tried.
            if (Mathf.Abs(playerVector.x) > Mathf.Abs(playerVector.y))
            {
                nextPosition = FindNextPositionOnAxis(vectorX, vectorY, false);
                if ((transform.position - nextPosition).sqrMagnitude < 0.5f)
                {
                    nextPosition = FindNextPositionOnAxis(vectorY, vectorX, false);
                }
            }
            else
            {
                nextPosition = FindNextPositionOnAxis(vectorY, vectorX, false);
                if ((transform.position - nextPosition).sqrMagnitude < 0.5f)
                {
                    nextPosition = FindNextPositionOnAxis(vectorX, vectorY, false);
                }
            }

            // If both axes are blocked, the gridder backs away from the player along a randomly
            // chosen axis.
            if ((transform.position - nextPosition).sqrMagnitude < 0.5f)
            {
                if (Random.value > 0.5f)
                {
                    nextPosition = FindNextPositionOnAxis(-vectorY, vectorX, true);
                }
                else
                {
                    nextPosition = FindNextPositionOnAxis(-vectorX, vectorY, true);
                }
            }

            Vector3 directionVector = (nextPosition - transform.position);

            m_actionAnimation.Clear();

            m_actionAnimation.Add(new WaitAction(WaitTimeBetweenTurns()));

            m_actionAnimation.Add(new SetRotationAction(transform, Quaternion.LookRotation(Vector3.forward, directionVector.normalized), true));

            ActionParallelList moveAction = new ActionParallelList();

            float velocity = CurrentSpeed();

            // For example, at speed 2 the move lasts 0.5 s and the stretch 0.25 s.
            float timeForMove = 1/velocity;

            ScaleInterpolation scaleUpAction = new ScaleInterpolation(m_quad.transform, new Vector3(m_defaultWidth, m_defaultLength, 1), m_scaleUpTime / velocity, Ease.InOutSin);
            scaleUpAction.useCurrentValueAsStart = true;
            moveAction.Add(scaleUpAction);

            // The landing spot is snapped to the grid.
            moveAction.Add(new PositionInterpolation(transform, GenerateGridPosition(transform.position + directionVector), timeForMove, Ease.InSin));

            ScaleInterpolation scaleDownAction = new ScaleInterpolation(m_quad.transform, new Vector3(m_defaultWidth, m_defaultWidth, 1), m_scaleDownTime / velocity, Ease.InOutSin);
            scaleDownAction.useCurrentValueAsStart = true;
            // The delay makes the shrink finish exactly as the move ends; at speed 2 it is 0.5 -
            // 0.15 = 0.35 s.
            moveAction.AddWithDelay(scaleDownAction, timeForMove - m_scaleDownTime / velocity);

            moveAction.AddWithDelay(new ShakeCameraAction(0.05f, 5f, 0.04f), timeForMove);

            m_actionAnimation.Add(moveAction);
            m_actionAnimation.Execute();
        }

        /// <summary>
        /// Snaps down on x and y to a multiple of 0.15, because Repeat is never negative. For
        /// example, 0.4 becomes 0.3 and -0.1 becomes -0.15. z becomes 0.
        /// </summary>
        Vector3 GenerateGridPosition(Vector3 position)
        {
            float xDif = Mathf.Repeat(position.x, m_gridSize);
            float yDif = Mathf.Repeat(position.y, m_gridSize);

            return position - new Vector3(xDif, yDif);
        }

        /// <summary>
        /// Returns the current position when the step is shorter than about 0.45 units. Otherwise a
        /// 0.1-radius sphere is cast from just behind the gridder along the step, up to 1.2 times
        /// its length, against walls and platforms.
        /// </summary>
        Vector3 FindNextPositionOnAxis(Vector3 axisVector, Vector3 secondAxis, bool findFirstEntry)
        {
            if (axisVector.sqrMagnitude < 0.2f)
            {
                return transform.position;
            }

            float magnitude = axisVector.magnitude;
            float secondAxisMagnitude = secondAxis.magnitude;

            Vector3 axisVectorDir = axisVector / magnitude;

            RaycastHit hitInfo;
            if (Physics.SphereCast(transform.position - axisVectorDir * 0.1f, 0.1f, axisVectorDir, out hitInfo, magnitude * 1.2f, m_wallLayer | m_platformLayer))
            {
                // On a hit the gridder stops 1.5 cells (0.225) short of the wall but never beyond
                // the full step. A wall closer than 0.225 gives a negative distance, which moves
                // it backward.
                float hitDistance = hitInfo.distance - m_gridSize*1.5f;
                return transform.position + axisVectorDir * Mathf.Min(hitDistance, magnitude);
            }

            return transform.position + axisVector;
        }

        /// <summary>
        /// Ignored while hidden, and outside Chasing, Firing and Resting, so an appearing or
        /// already dying gridder cannot die again.
        /// </summary>
        public override void Die(PlayerStats player, int attackID, Enemy.DieCause dieCause)
        {
            if (m_hideAction.IsActive())
                return;

            if (m_state != State.Chasing && m_state != State.Firing && m_state != State.Resting)
            {
                return;
            }

            // Without a player, the explosion starts above the gridder with power 2. With a
            // player, it starts at the player's position, with the player's velocity and power 10.
            Vector3 pos = transform.position + transform.up * 0.2f;
            Vector3 velocity = Vector3.zero;

            float power = 2;
            if (player != null)
            {
                velocity = player.GetComponent<Rigidbody>().velocity;
                pos = player.transform.position;
                power = 10;
            }

            m_actionAnimation.Clear();
            m_actionAnimation.Add(EnemyExplosionAction(pos, power, velocity));
            m_actionAnimation.Execute();
            // The gridder itself is hidden and made intangible at once, while the explosion action
            // plays. Dying then waits for that action before Remove.
            GetComponent<Renderer>().enabled = false;
            GetComponent<Collider>().enabled = false;
            base.Die(player, -1, Enemy.DieCause.Unknown);

            m_state = State.Dying;
        }

        /// <summary>
        /// Level time over 12 s, eased, drives the speed. Mathf.Lerp clamps its parameter, so the
        /// speed stays between 2 and 6.
        /// </summary>
        float CurrentSpeed()
        {
            return Mathf.Lerp(m_speedInit, m_speedEnd, Easings.OutSin(Game.coopWaves.currentLevelTime / lifeTime));
        }

        float WaitTimeBetweenTurns()
        {
            // Same easing as CurrentSpeed, so the wait stays between 1.2 s and 0.1 s.
            return Mathf.Lerp(m_waitTimeBetweenTurnsInit, m_waitTimeBetweenTurnsEnd, Easings.OutSin(Game.coopWaves.currentLevelTime / lifeTime));
        }

        /// <summary>
        /// Runs every physics step while overlapping. Only Chasing, Firing and Resting gridders
        /// interact, so an appearing gridder is harmless.
        /// </summary>
        private void OnTriggerStay(Collider other)
        {
            if (replayableEnemy != null && replayableEnemy.IsReplaying())
            {
                return;
            }

            if (m_state != State.Chasing && m_state != State.Firing && m_state != State.Resting)
            {
                return;
            }

            if (other.CompareTag(PlayerStats.playerTag))
            {
                PlayerStats player = other.GetComponent(typeof(PlayerStats)) as PlayerStats;

                if (player.IsAlive())
                {
                    if (player.c_attackCircle.IsAttacking()){
                        Die(player, -1, Enemy.DieCause.PlayerAttack);
                    }else{
                        player.Hit(PlayerStats.KillCause.Enemy);
                    }
                }
            }
        }

        /// <summary>
        /// Only the quad is coloured; calls made before Init creates it are ignored.
        /// </summary>
        public override void SetColor(Color color)
        {
            if (m_quad != null)
            {
                m_quad.color = color;
            }
        }

        /// <summary>
        /// The base removal runs first, then the gridder is put back into the gridder pool.
        /// </summary>
        public override void Remove()
        {
            base.Remove();
            InstancePoolManager<Gridder>.Get().AddInstanceToPool(this);
        }
    }
}
