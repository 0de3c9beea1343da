/*
 * Runs an enemy that locks onto a player and slams two bars together across that player's path,
 * then shatters into chunks. OnSpawn picks a target and places and rotates the object on it, and
 * DoUpdate then moves from Off to Stomping to Exploding. During Stomping the object briefly
 * follows the target, then holds still while the bars charge outward and stomp inward. Only during
 * the final stomp do the kill triggers become active. The stomp and explosion action sequences are
 * built once in Init and replayed after each Reset. Remove returns the instance to its pool.
 */
using System.Collections.Generic;
using UnityEngine;
using lemon;


namespace flatHeroes
{
    public class Stomper : Enemy
    {
        private float m_followTimer = 0;

        public Quadrilateral quadrilateralA;
        public Quadrilateral quadrilateralB;

        /// <summary>
        /// Local distances along the object's up axis. Bar A uses the positive values and bar B the
        /// negative ones, so a negative finalSpacing makes the bars pass 0.2 beyond the centre into
        /// each other.
        /// </summary>
        private float initSpacing = 3;
        private float chargeSpacing = 5;
        private float finalSpacing = -0.2f;

        private float chargeTime = 1;
        private float scaleTime = 0.6f;
        private float stompTime = 0.15f;

        private float stomperSize = 0.7f;

        /// <summary>
        /// Sequence of the parallel charge (outward move plus width grow) followed by the parallel
        /// stomp inward.
        /// </summary>
        private ActionList m_stompAction = new ActionList();

        private ActionParallelList m_dyingAction = new ActionParallelList();

        private PlayerStats m_currentTarget = null;

        private Vector3 m_appearPosition;
        /// <summary>
        /// Offset from the target applied while following. It is the opposite of how far the target
        /// moved during the first 0.1 s, so the stomper trails behind a moving player.
        /// </summary>
        private Vector3 m_positionOffset;

        private eStomperState m_state = eStomperState.Off;

        private TriangleSplitter m_explosionTrianglesA;
        private TriangleSplitter m_explosionTrianglesB;
        /// <summary>
        /// Shows the chunk roots, then scales and scatters the chunks, then hides the roots; built
        /// once in InitExplosion.
        /// </summary>
        private ActionList m_stomperExplosionAction;

        private ChunksExplodeOriginAction m_chunksExplodeActionA;
        private ChunksExplodeOriginAction m_chunksExplodeActionB;

        public KillPlayerOnTrigger killPlayerOnTriggerA;
        public KillPlayerOnTrigger killPlayerOnTriggerB;

        private enum eStomperState
        {
            Stomping,
            Exploding,
            Off
        }

        public override void Init()
        {
            quadrilateralA.Init();
            quadrilateralB.Init();

            // Only the x scale grows, from 0 to stomperSize, so the bars widen while keeping their
            // height.
            ScaleInterpolation scaleUpA = new ScaleInterpolation(quadrilateralA.transform,
                new Vector3(0, 1, 1), new Vector3(stomperSize, 1, 1), scaleTime, Ease.OutSin);

            ScaleInterpolation scaleUpB = new ScaleInterpolation(quadrilateralB.transform,
                new Vector3(0, 1, 1), new Vector3(stomperSize, 1, 1), scaleTime, Ease.OutSin);

            PositionInterpolation chargeA = new PositionInterpolation(quadrilateralA.transform,
                Vector3.up * initSpacing, Vector3.up * chargeSpacing, chargeTime, Ease.OutSin);
            chargeA.useLocalValues = true;

            PositionInterpolation chargeB = new PositionInterpolation(quadrilateralB.transform,
                -Vector3.up * initSpacing, -Vector3.up * chargeSpacing, chargeTime, Ease.OutSin);
            chargeB.useLocalValues = true;

            ActionParallelList chargeList = new ActionParallelList();
            chargeList.Add(chargeA);
            chargeList.Add(chargeB);
            chargeList.Add(scaleUpA);
            chargeList.Add(scaleUpB);

            // The stomp starts at the end of the charge positions and uses ease-in, so the bars
            // speed up as they close.
            PositionInterpolation stompA = new PositionInterpolation(quadrilateralA.transform,
                Vector3.up * chargeSpacing, Vector3.up * finalSpacing, stompTime, Ease.InSin);
            stompA.useLocalValues = true;

            PositionInterpolation stompB = new PositionInterpolation(quadrilateralB.transform,
                -Vector3.up * chargeSpacing, -Vector3.up * finalSpacing, stompTime, Ease.InSin);
            stompB.useLocalValues = true;

            ActionParallelList stompList = new ActionParallelList();
            stompList.Add(stompA);
            stompList.Add(stompB);

            m_stompAction.Add(chargeList);
            m_stompAction.Add(stompList);

            // The quads are at unit scale while the explosion chunks are built, then shrunk to
            // 0.01 so they are nearly invisible until the charge scale-up.
            quadrilateralA.transform.localScale = Vector3.one;
            quadrilateralB.transform.localScale = Vector3.one;

            InitExplosion(1);

            quadrilateralA.transform.localScale = Vector3.one * 0.01f;
            quadrilateralB.transform.localScale = Vector3.one * 0.01f;

            base.Init();
        }

        /// <summary>
        /// Puts the bars back at their starting spacing and tiny scale, rebuilds the shattered
        /// chunks and hides them, and turns the kill colliders back into solid non-trigger
        /// colliders.
        /// </summary>
        public override void Reset()
        {
            base.Reset();

            m_followTimer = 0;

            if (m_explosionTrianglesA != null)
            {
                m_explosionTrianglesA.Reconstruct();
            }
            if (m_explosionTrianglesB != null)
            {
                m_explosionTrianglesB.Reconstruct();
            }

            m_stompAction.Stop();
            m_state = eStomperState.Off;

            quadrilateralA.GetComponent<Renderer>().enabled = true;
            quadrilateralB.GetComponent<Renderer>().enabled = true;

            quadrilateralA.transform.localScale = Vector3.one * 0.01f;
            quadrilateralB.transform.localScale = Vector3.one * 0.01f;

            quadrilateralA.transform.localPosition = Vector3.up * initSpacing;
            quadrilateralB.transform.localPosition = -Vector3.up * initSpacing;

            if (m_chunksExplodeActionA != null)
            {
                m_chunksExplodeActionA.Stop();
            }
            if (m_chunksExplodeActionB != null)
            {
                m_chunksExplodeActionB.Stop();
            }

            if (m_explosionTrianglesA != null)
            {
                m_explosionTrianglesA.parent.SetActive(false);
            }
            if (m_explosionTrianglesB != null)
            {
                m_explosionTrianglesB.parent.SetActive(false);
            }

            killPlayerOnTriggerA.currentlyActive = false;
            killPlayerOnTriggerB.currentlyActive = false;

            killPlayerOnTriggerA.GetComponent<Collider>().isTrigger = false;
            killPlayerOnTriggerB.GetComponent<Collider>().isTrigger = false;
        }

        /// <summary>
        /// Returns false when the base spawn fails or no target is found. On success it places the
        /// object on the target and aims it from the target's velocity.
        /// </summary>
        public override bool OnSpawn(float spawnedWithDelay)
        {
            if (base.OnSpawn(spawnedWithDelay))
            {
                m_currentTarget = FindBestTarget();

                if (m_currentTarget != null)
                {
                    Vector3 forwardVector = m_currentTarget.GetComponent<Rigidbody>().velocity;
                    // Below a speed of about 0.32 (squared 0.1) the direction is treated as
                    // unknown and up is used instead.
                    if (forwardVector.sqrMagnitude < 0.1f)
                    {
                        forwardVector = Vector3.up;
                    }

                    transform.position = m_currentTarget.transform.position;
                    // Cross(forward, v) turns v by 90 degrees in the XY plane, so the bars close
                    // from either side of the target's direction of travel. For the up fallback
                    // this gives (-1,0,0), so the bars close horizontally.
                    transform.rotation = Quaternion.LookRotation(Vector3.forward, Vector3.Cross(Vector3.forward, forwardVector));

                    return true;
                }
            }

            return false;
        }

        protected override Action GetAppearSoundAction()
        {
            return Action.dummy;
        }

        public void DoUpdate()
        {
            if (!initialized)
            {
                return;
            }

            BasicUpdate();

            if (m_hideAction.IsActive())
            {
                return;
            }

            switch (m_state)
            {
                case eStomperState.Off:
                    // On the first Off frame the target position is recorded. 0.1 s later the
                    // difference gives the trailing offset: a target moving right at 5 units/s
                    // gives an offset of (-0.5,0,0).
                    if (m_followTimer < 0.00001f && m_currentTarget != null)
                        m_appearPosition = m_currentTarget.transform.position;

                    m_followTimer += Time.deltaTime;
                    if (m_followTimer > 0.1f)
                    {
                        if (m_currentTarget != null)
                            m_positionOffset = m_appearPosition - m_currentTarget.transform.position;

                        // Re-aims using the velocity at the moment the stomp starts.
                        Vector3 forwardVector = m_currentTarget.GetComponent<Rigidbody>().velocity;
                        if (forwardVector.sqrMagnitude < 0.1f)
                        {
                            forwardVector = Vector3.up;
                        }

                        transform.rotation = Quaternion.LookRotation(Vector3.forward, Vector3.Cross(Vector3.forward, forwardVector));

                        // Restarting the timer here lets Stomping measure time from the start of
                        // the charge.
                        m_followTimer = 0;
                        m_stompAction.Execute();

                        m_state = eStomperState.Stomping;
                    }
                    break;

                case eStomperState.Stomping:
                    if (!m_stompAction.IsActive())
                    {
                        // Once the stomp finishes, the kill triggers are switched off but the
                        // colliders are left as triggers, so they no longer block players while
                        // the chunks play.
                        killPlayerOnTriggerA.currentlyActive = false;
                        killPlayerOnTriggerB.currentlyActive = false;

                        killPlayerOnTriggerA.GetComponent<Collider>().isTrigger = true;
                        killPlayerOnTriggerB.GetComponent<Collider>().isTrigger = true;

                        Die(null, -1, DieCause.Unknown);
                    }
                    else
                    {
                        m_followTimer += Time.deltaTime;
                        // The stomper tracks the target only during the first 0.3 s. After that it
                        // holds its position so the player can dodge.
                        if (m_followTimer < 0.3f)
                        {
                            if (m_currentTarget != null)
                                transform.position = m_currentTarget.transform.position + m_positionOffset;
                        }
                        else if (m_followTimer > chargeTime)
                        {
                            // After chargeTime the charge has ended and the 0.15 s stomp is
                            // moving, so only this window kills.
                            killPlayerOnTriggerA.currentlyActive = true;
                            killPlayerOnTriggerB.currentlyActive = true;

                            killPlayerOnTriggerA.GetComponent<Collider>().isTrigger = true;
                            killPlayerOnTriggerB.GetComponent<Collider>().isTrigger = true;
                        }
                    }
                    break;

                case eStomperState.Exploding:
                    if (!m_dyingAction.IsActive())
                    {
                        Remove();
                    }
                    break;
            }
        }

        /// <summary>
        /// Any player-tagged collider that stays inside this object's trigger while Stomping is
        /// killed with the Attack cause.
        /// </summary>
        void OnTriggerStay(Collider collider)
        {
            if (m_state != eStomperState.Stomping)
            {
                return;
            }

            if (collider.CompareTag(PlayerStats.playerTag))
            {
                PlayerStats stats = collider.GetComponent(typeof(PlayerStats)) as PlayerStats;
                stats.c_dieAndRespawn.Die(stats, PlayerStats.KillCause.Attack);
            }
        }


        public override void Die(PlayerStats player, int attackID, DieCause dieCause)
        {
            if (m_hideAction.IsActive())
            {
                return;
            }

            if (m_state == eStomperState.Exploding)
            {
                return;
            }

            // Kill credit and cause are passed with DieCause.Unknown regardless of the cause
            // given.
            base.Die(player, attackID, DieCause.Unknown);

            // The multiplier of 1.0 puts each explosion origin at its bar's current world
            // position.
            m_chunksExplodeActionA.Set(transform.position + (quadrilateralA.transform.position - transform.position) * 1.0f, 2);
            m_chunksExplodeActionB.Set(transform.position + (quadrilateralB.transform.position - transform.position) * 1.0f, 2);

            m_dyingAction.Clear();
            m_dyingAction.Add(m_stomperExplosionAction);

            m_dyingAction.Execute();

            m_state = eStomperState.Exploding;

            // The solid bars are hidden so that only the chunks are seen during the explosion.
            quadrilateralA.GetComponent<Renderer>().enabled = false;
            quadrilateralB.GetComponent<Renderer>().enabled = false;
        }

        /// <summary>
        /// Chooses the slowest living player. If even that one is moving faster than 0.5, a random
        /// living player is chosen instead. Returns null outside InGame or when no player is alive,
        /// because the count stays 0.
        /// </summary>
        private PlayerStats FindBestTarget()
        {
            if (Game.Get().GetState() != Game.State.InGame)
            {
                return null;
            }

            int numberOfVolunteers = 0;
            float lowestVelocity = float.PositiveInfinity;
            PlayerStats closestPlayer = null;

            List<PlayerStats> players = PlayerManager.main.activePlayers;

            foreach (PlayerStats player in players)
            {
                if (!player.IsAlive())
                {
                    continue;
                }

                numberOfVolunteers++;

                float velocity = player.GetComponent<Rigidbody>().velocity.sqrMagnitude;

                if (velocity < lowestVelocity)
                {
                    closestPlayer = player;
                    lowestVelocity = velocity;
                }
            }

            // For example, speeds 0.3 and 2 give a lowest squared value of 0.09 ≤ 0.25, so the
            // slower player is kept. Speeds 1 and 2 give 1 > 0.25, so one of the two is picked at
            // random.
            if (lowestVelocity > Mathf.Pow(0.5f, 2f) && numberOfVolunteers > 0)
            {
                int randomTarget = UnityEngine.Random.Range(0, numberOfVolunteers);

                // Walks living players only, so randomTarget indexes the same set that
                // numberOfVolunteers counted.
                int i = 0;
                foreach (PlayerStats player in players)
                {
                    if (!player.IsAlive())
                    {
                        continue;
                    }

                    if (i == randomTarget)
                    {
                        closestPlayer = player;
                        break;
                    }
                    i++;
                }
            }

            return closestPlayer;
        }

        public override void SetColor(Color color)
        {
            base.SetColor(color);

            quadrilateralA.color = color;
            quadrilateralB.color = color;
        }

        /// <summary>
        /// Splits each bar into chunks with TriangleSplitter and assembles
        /// m_stomperExplosionAction. The chunks are parented under their bar so they move and
        /// rotate with it.
        /// </summary>
        private void InitExplosion(int tesselationLevel)
        {
            m_explosionTrianglesA = quadrilateralA.gameObject.AddComponent<TriangleSplitter>();
            m_explosionTrianglesA.Init(quadrilateralA.gameObject, tesselationLevel, 2);
            m_explosionTrianglesB = quadrilateralB.gameObject.AddComponent<TriangleSplitter>();
            m_explosionTrianglesB.Init(quadrilateralB.gameObject, tesselationLevel, 2);

            m_explosionTrianglesA.parent.transform.parent = quadrilateralA.transform;
            m_explosionTrianglesB.parent.transform.parent = quadrilateralB.transform;

            // The origins are zero here and are set to the bars' positions in Die just before the
            // explosion plays.
            m_chunksExplodeActionA = new ChunksExplodeOriginAction(m_explosionTrianglesA, Vector3.zero);
            m_chunksExplodeActionB = new ChunksExplodeOriginAction(m_explosionTrianglesB, Vector3.zero);

            ActionParallelList chunksExplodeAction = new ActionParallelList();
            chunksExplodeAction.Add(m_explosionTrianglesA.GenerateScaleInterpolation(new Vector3(0.1f, 0.1f, 1), 0, 0, 0.5f, 0.6f, Ease.InCubic));
            chunksExplodeAction.Add(m_explosionTrianglesB.GenerateScaleInterpolation(new Vector3(0.1f, 0.1f, 1), 0, 0, 0.5f, 0.6f, Ease.InCubic));
            chunksExplodeAction.Add(m_chunksExplodeActionA);
            chunksExplodeAction.Add(m_chunksExplodeActionB);

            ActionParallelList m_chunksInitAction = new ActionParallelList();
            m_chunksInitAction.Add(new ActivateGameObject(m_explosionTrianglesA.parent, true));
            m_chunksInitAction.Add(new ActivateGameObject(m_explosionTrianglesB.parent, true));

            ActionParallelList chunksDestroyAction = new ActionParallelList();
            chunksDestroyAction.Add(new ActivateGameObject(m_explosionTrianglesA.parent, false));
            chunksDestroyAction.Add(new ActivateGameObject(m_explosionTrianglesB.parent, false));

            m_stomperExplosionAction = new ActionList();
            m_stomperExplosionAction.Add(m_chunksInitAction);
            m_stomperExplosionAction.Add(chunksExplodeAction);
            m_stomperExplosionAction.Add(chunksDestroyAction);

            // The chunk roots start hidden; the first step of the explosion sequence shows them.
            m_explosionTrianglesA.parent.SetActive(false);
            m_explosionTrianglesB.parent.SetActive(false);
        }

        public override void Remove()
        {
            base.Remove();

            // After base removal the instance is returned to its pool for reuse after Reset.
            InstancePoolManager<Stomper>.Get().AddInstanceToPool(this);
        }
    }
}
