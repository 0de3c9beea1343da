/*
 * Runs a boss enemy that moves in axis-aligned dashes toward the closest player and leaves a trail
 * behind it. A chain of pooled capsule triggers follows the trail's path. DoUpdate drives a state
 * machine: Init leads to Appearing and then Chasing, with GettingDamage and Dying/DyingAndTick as
 * side branches. Most transitions wait for the one shared m_actionAnimation list to finish. While
 * chasing, the boss starts a new jump whenever no animation runs, grows or splits tail capsules,
 * and raycasts the path moved since m_lastPos to find hits. Touching its own older tail costs a
 * hit point; at zero it plays a trail and head explosion, calls base.Die, and returns itself to
 * the pool.
 */
using UnityEngine;
using System.Collections.Generic;
using lemon;
using lemon.flat;

namespace flatHeroes
{
    /// <summary>
    /// Responsible for updating the parent Enemy and self.
    /// 
    /// Warning: This updates the Transform and the Collider!
    /// </summary>
    public class DashKnotBoss : EnemyBoss, KillPlayerCapsuleInterface
    {
        //flat part
        int m_maxHintPoints = 3;
        /// <summary>
        /// Remaining hit points. Reset sets them to m_maxHintPoints (3) and each tail self-hit
        /// takes one away. Head radius, dash speed and trail lifetime are all derived from this
        /// value.
        /// </summary>
        int m_currentHintPoints;
        /// <summary>
        /// The three layer fields hold bitmasks (1 &lt;&lt; layer index) so they can be OR-ed
        /// together as SphereCast filters.
        /// </summary>
        int m_wallLayer;
        int m_platformLayer;
        int m_playerLayer;
        /// <summary>
        /// Head radius is 0.15 + hitPoints * 0.02, for example 0.21 at 3 hit points and 0.17 at 1.
        /// </summary>
        float m_radiusFlat = 0.15f;
        float m_radiusExtraPerLevel = 0.02f;
        /// <summary>
        /// Trail lifetime is 5.5 + lostHitPoints * -0.5, giving 5.5, 5.0 and 4.5 as hit points drop
        /// from 3 to 1.
        /// </summary>
        float m_tailLengthFlat = 5.5f;
        float m_tailLengthExtraPerLevel = -0.5f;
        /// <summary>
        /// Absolute triangle area the head has swept since the newest capsule was created.
        /// UpdateColliders compares it with m_minimumAccumArea to decide when to start a new
        /// segment.
        /// </summary>
        float m_acumulatedTriganleAreas;

        /// <summary>
        /// Spacing of the grid that every jump end position and knockback is snapped to.
        /// </summary>
        float m_gridSize = 0.3f;

        QuadCircledContour m_headCircledContour;
        Shape m_headObject;
        public TrailTail c_trailTail;
        SphereCollider m_myCollider;

        /// <summary>
        /// Speed is 4 + 1.5 * lostHitPoints, giving 4, 5.5 and 7.
        /// </summary>
        float m_speedFlat = 4;
        float m_speedMultiplier = 1.5f;
        float m_minimumAccumArea = 0.01f;
        /// <summary>
        /// Tail capsules ordered oldest first; the last entry is the segment still being stretched
        /// to the head.
        /// </summary>
        List<KillPlayerCapsuleTrigger> m_tailColliders = new List<KillPlayerCapsuleTrigger>();
        /// <summary>
        /// Side radius of the head contour at rest (1.5) and on the side facing the current dash
        /// (0.6).
        /// </summary>
        float m_defaultSideRadius = 1.5f;
        float m_activeSideRadius = 0.6f;
        TriangleSplitter m_trailTriangleSplitter;
        VoronoiSplitter m_headSplitter;

        enum eState
        {
            Init,
            Appearing,
            Chasing,
            GettingDamage,
            Dying,
            DyingAndTick
        }

        QuadCircledContour.Side m_lastQuadSide;
        /// <summary>
        /// Last dash direction, used to forbid reversing and to place the hit origin just ahead of
        /// the head.
        /// </summary>
        Vector3 m_lastDirection;
        /// <summary>
        /// Opposite of the last dash direction, used for the damage knockback and the particle
        /// directions.
        /// </summary>
        Vector3 m_lastNormal;
        /// <summary>
        /// The only animation list. Clearing it cancels whatever jump or effect was running, and
        /// its isActive flag gates both state changes and new jumps.
        /// </summary>
        ActionList m_actionAnimation = new ActionList();
        int m_numJumps = 0;
        eState m_state = eState.Init;
        /// <summary>
        /// This instance is also placed inside the death animation, so the Dying state can move on
        /// after 0.5 s while the rest of the explosion keeps running.
        /// </summary>
        WaitAction m_waitBeforeTick;
        /// <summary>
        /// Position at the previous chasing step; the ray from here to the current position covers
        /// the movement in between.
        /// </summary>
        Vector3 m_lastPos;

        public override void Init()
        {
            // NameToLayer returns a layer index, so it is shifted into a mask bit.
            m_wallLayer = 1 << LayerMask.NameToLayer("WallLayer");
            m_platformLayer = 1 << LayerMask.NameToLayer("PlatformLayer");
            m_playerLayer = 1 << LayerMask.NameToLayer("Player");

            // The head is a generated shape, parented to the boss and outlined by a quad contour
            // with 24 segments per side.
            m_headObject = Shape.GenerateGameObject();
            m_headCircledContour = new QuadCircledContour();
            m_headCircledContour.sideRadius = 0f;
            m_headCircledContour.rightSideRadius = -10f;
            m_headCircledContour.numSegmentsPerSide = 24;
            m_headObject.SetOutContour(m_headCircledContour);
            m_headObject.UpdateVertices();
            m_headObject.name = "DashKnotHead";
            m_headObject.transform.parent = transform;
            m_headObject.transform.ResetLocal();
            m_headObject.transform.localScale = Vector3.one * m_radiusFlat;
            // Offsets the head 0.05 along negative z relative to the boss.
            m_headObject.transform.localPosition -= Vector3.forward * 0.05f;

            m_myCollider = GetComponent<SphereCollider>();

            // The Voronoi splitter's chunks hang under the head and stay hidden until the death
            // explosion turns them on.
            m_headSplitter = m_headObject.gameObject.AddComponent<VoronoiSplitter>();
            m_headSplitter.Init(m_headObject.gameObject, 10, 1, VoronoiSplitter.PointsComposition.linear, 2);
            m_headSplitter.parent.transform.parent = m_headObject.transform;
            m_headSplitter.parent.SetActive(false);
            // Multiplying by zero gives a zero scale, so the head stays invisible until an appear
            // animation scales it up.
            m_headObject.transform.localScale = Vector3.zero * 0.001f;

            m_waitBeforeTick = new WaitAction(0.5f);

            base.Init();
        }

        public override bool OnSpawn(float spawnedWithDelay)
        {
            // Gives the first Chasing raycast a start point at the spawn position.
            m_lastPos = transform.localPosition;
            return base.OnSpawn(spawnedWithDelay);
        }

        /// <summary>
        /// No appear sound is played; an empty action is returned instead.
        /// </summary>
        protected override Action GetAppearSoundAction()
        {
            return Action.dummy;
        }

        /// <summary>
        /// Brings the boss back to its starting values. The null checks let it run when the head or
        /// splitters have not been created yet.
        /// </summary>
        public override void Reset()
        {
            base.Reset();

            m_state = eState.Init;
            m_currentHintPoints = m_maxHintPoints;
            // Starting with a downward last direction means the first jump cannot go straight up,
            // because the dot product would be -1.
            m_lastDirection = Vector3.down;
            m_lastNormal = -m_lastDirection;
            m_lastQuadSide = QuadCircledContour.Side.Top;
            m_numJumps = 0;

            if(m_headObject != null)
            {
                m_myCollider.enabled = true; 
                m_headObject.transform.localScale = Vector3.zero * 0.001f;
                m_headObject.GetComponent<Renderer>().enabled = true;
                m_headCircledContour.sideRadius = m_defaultSideRadius;
            }

            if(m_headSplitter != null)
            {
                // Splitters left over from a previous life are reconstructed and their chunk
                // parents hidden again.
                m_headSplitter.Reconstruct();
                m_headSplitter.parent.SetActive(false);
            }

            if (m_trailTriangleSplitter != null)
            {
                m_trailTriangleSplitter.Reconstruct();
                m_trailTriangleSplitter.parent.SetActive(false);
            }

            c_trailTail.ClearTrail();
            c_trailTail.StopEmitting();
            // The trail is anchored to the boss's parent, the same parent the tail capsules use.
            c_trailTail.trailAnchorParent = transform.parent;
            c_trailTail.trailObj.GetComponent<Renderer>().enabled = true;

            // update lifetime of the trail
            int hintPointsLeft = m_maxHintPoints - m_currentHintPoints;
            // At this point current equals max, so the lifetime is 5.5.
            c_trailTail.lifeTime = m_tailLengthFlat + hintPointsLeft * m_tailLengthExtraPerLevel;

            // Returns every tail capsule from the previous life.
            DestroyAllColliders();

            color = StyleManager.currentPalette.enemy;
        }

        /// <summary>
        /// Cancels the current jump and plays the damage reaction. The boss stays in GettingDamage
        /// until this animation ends.
        /// </summary>
        void GetReadyForNextHitPoint(Vector3 splitPoint)
        {
            m_state = eState.GettingDamage;
            m_numJumps = 0;

            m_actionAnimation.Stop();
            m_actionAnimation.Clear();

            // The split point is moved onto the boss's z plane.
            splitPoint = new Vector3(splitPoint.x, splitPoint.y, transform.position.z);

            var parallelList = new ActionParallelList();
            parallelList.Add(new SetMinTimeAction(this, 0.1f));
            parallelList.AddWithDelay(new SplitAndHideTailAction(c_trailTail, splitPoint, 0.1f, 0.7f), 0.05f);
            parallelList.Add(new QuadCircledContour.GeneralSideRadiusInterpolation(m_headCircledContour, m_defaultSideRadius, 0.05f, Ease.Explosion));
            // The head pops from 1.2 times the previous radius down to the new one. Going from 3
            // to 2 hit points, that is 0.252 shrinking to 0.19.
            parallelList.AddWithDelay(new ScaleInterpolation(m_headObject.transform, GetRadius(m_currentHintPoints + 1) * 1.2f, GetRadius(m_currentHintPoints), 0.3f, Ease.OutBackStrong), 0.02f);
            // Knocks the boss back one grid cell against its dash direction, snapped to the grid.
            parallelList.AddWithDelay(new PositionInterpolation(transform, GenerateGridPosition(transform.position + m_lastNormal * m_gridSize), 0.3f, Ease.OutBack), 0.02f);
            parallelList.AddWithDelay(new FinishMinTimeAction(this), 0.4f);
            parallelList.Add(new ShakeCameraAction(0.2f, 20f, 0.1f));
            // This 2 s wait keeps the parallel list active, which holds the GettingDamage state
            // for that long.
            parallelList.Add(new WaitAction(2f));
            m_actionAnimation.Add(parallelList);
            m_actionAnimation.Execute();

            // update lifetime of the trail
            int hintPointsLeft = m_maxHintPoints - m_currentHintPoints;
            // At 2 hit points left, the trail lifetime becomes 5.5 - 0.5 = 5.0.
            c_trailTail.lifeTime = m_tailLengthFlat + hintPointsLeft * m_tailLengthExtraPerLevel;
        }

        void DoDieAnimation(Vector3 splitPoint)
        {
            m_state = eState.Dying;

            m_actionAnimation.Clear();
            c_trailTail.StopEmitting();
            // Any earlier trail splitter is destroyed, and a new one is built from the current
            // trail mesh so the trail can break into pieces.
            if (m_trailTriangleSplitter != null)
            {
                Destroy(m_trailTriangleSplitter.parent);
                Destroy(m_trailTriangleSplitter);
            }
            m_trailTriangleSplitter = c_trailTail.gameObject.AddComponent<TriangleSplitter>();
            m_trailTriangleSplitter.Init(c_trailTail.trailObj, 0, 2);
            m_trailTriangleSplitter.parent.transform.parent = c_trailTail.trailObj.transform;
            m_trailTriangleSplitter.parent.SetActive(false);
            var actionDynamic = new ActionParallelList();
            actionDynamic.Add(new SetMinTimeAction(this, 0.05f));
            actionDynamic.Add(new DestroyTrailInPieces(m_trailTriangleSplitter, c_trailTail, splitPoint, 3f, 1f));
            actionDynamic.Add(new ShakeCameraAction(0.15f, 20f, 0.1f));
            // Moves one grid cell along the dash direction, the opposite of the damage knockback.
            actionDynamic.AddWithDelay(new PositionInterpolation(transform, GenerateGridPosition(transform.position - m_lastNormal * m_gridSize), 0.3f, Ease.OutBack), 0.02f);
            actionDynamic.AddWithDelay(new FinishMinTimeAction(this), 0.4f);
            actionDynamic.AddWithDelay(new ShakeCameraAction(0.9f, 80f, 0.05f), 0.15f);

            /////// Explode head
            var time = 0.5f;
            var explodeDirection = 8f;
            var chunkExplosionAction = new ChunksExplodeOriginAction(m_headSplitter, m_headObject.transform.position, explodeDirection);
            var parallelAction = new ActionParallelList();
            parallelAction.Add(m_headSplitter.GenerateScaleInterpolation(new Vector3(0.1f, 0.1f, 1f), time, 0.7f, 1f, 1.5f, Ease.InCubic));
            parallelAction.Add(chunkExplosionAction);
            parallelAction.Add(new SoundLibrary.CallPlaySoundAction(SoundLibrary.EffectList.SnakeExplodeHead, gameObject));
            var sequenceAction = new ActionList();
            sequenceAction.Add(new ActivateGameObject(m_headSplitter.parent, true));
            sequenceAction.Add(new ActivateRenderer(m_headObject.GetComponent<Renderer>(), false));
            sequenceAction.Add(parallelAction);
            sequenceAction.Add(new ActivateGameObject(m_headSplitter.parent, false));
            actionDynamic.AddWithDelay(sequenceAction, 1.4f);
            actionDynamic.AddWithDelay(new ShakeCameraAction(0.2f, 20f, 0.25f), 1.4f);

            // Adds the shared m_waitBeforeTick to the list, so its isActive flag ends 0.5 s after
            // the start while the longer effects keep going.
            actionDynamic.Add(m_waitBeforeTick);
            m_actionAnimation.Add(actionDynamic);
            m_actionAnimation.Execute();
        }


        /// <summary>
        /// Advances the state machine. BasicUpdate runs on every call, but nothing else happens
        /// while the global hide flag is set.
        /// </summary>
        public void DoUpdate()
        {
            BasicUpdate();

            if (EnemyManager.HideAllAction.s_areEnemiesHiding) return;

            switch (m_state)
            {
                case eState.Init:
                    // Init waits until the head exists. The first play of a stage gets the longer
                    // introduction.
                    if (m_headObject != null)
                    {
                        if (m_enemyManager.IsFirstTimeWePlayThisStage())
                            DoIntroductionAnimation();
                        else
                            DoAppearAnimation();

                        m_state = eState.Appearing;
                    }
                    break;

                case eState.Appearing:
                    // Once the appear animation ends, the trail is shown and chasing begins.
                    if (!m_actionAnimation.isActive)
                    {
                        c_trailTail.ShowTrailTail().Execute();
                        m_state = eState.Chasing;
                    }
                    break;

                case eState.GettingDamage:
                    if (!m_actionAnimation.isActive)
                    {
                        m_state = eState.Chasing;
                        c_trailTail.StartEmitting();
                        // Resetting m_lastPos here keeps the first ray from spanning the knockback
                        // move.
                        m_lastPos = transform.position;
                    }
                    break;

                case eState.Chasing:
                    // UpdateChasing may start a jump. The ray from m_lastPos to the current
                    // position then covers this step's movement, so thin capsules passed between
                    // steps are still detected.
                    UpdateChasing();

                    Vector3 rayDir = transform.position - m_lastPos;
                    float distance = rayDir.magnitude;
                    CastRays(rayDir, distance);
                    m_lastPos = transform.position;
                    break;

                case eState.Dying:
                    // wait a bit to hide the trail, this way the following rays wont update colliders any more
                    if (!m_waitBeforeTick.isActive)
                    {
                        // base.Die is called directly because this class's own Die override does
                        // nothing.
                        base.Die(null, -1, DieCause.Unknown);
                        m_state = eState.DyingAndTick;
                    }
                    break;

                case eState.DyingAndTick:
                    // Remove waits until the whole death animation, including the head explosion,
                    // has finished.
                    if (!m_actionAnimation.isActive)
                    {
                        Remove();
                    }
                    break;
            }
        }

        void DoAppearAnimation()
        {
            m_actionAnimation.Clear();
            // Scales the head from 0 to the full radius of 0.21 over 0.5 s.
            m_actionAnimation.Add(new ScaleInterpolation(m_headObject.transform, 0f, GetRadius(m_maxHintPoints), 0.5f, Ease.OutQuad));
            m_actionAnimation.Execute();
        }

        void DoIntroductionAnimation()
        {
            // The first play of a stage waits 0.5 s, grows the head with an overshoot over 1 s,
            // waits 0.4 s, and then resumes the music.
            m_actionAnimation.Clear();
            m_actionAnimation.Add(new WaitAction(0.5f));
            m_actionAnimation.Add(new ScaleInterpolation(m_headObject.transform, 0f, GetRadius(m_maxHintPoints), 1f, Ease.OutBack));
            m_actionAnimation.Add(new WaitAction(0.4f));
            m_actionAnimation.Add(new MusicManager.ResumeMusicAction());
            m_actionAnimation.Execute();
        }

        float GetRadius(int hitPoints)
        {
            return m_radiusFlat + hitPoints * m_radiusExtraPerLevel;
        }

        float GetSpeed(int hitPoints)
        {
            // The speed comes from m_currentHintPoints: 4 at full health, 5.5 after one hit and 7
            // after two.
            int hintPointsLeft = m_maxHintPoints - m_currentHintPoints;
            return m_speedFlat + m_speedMultiplier * hintPointsLeft;
        }

        void UpdateChasing()
        {
            // While replaying, neither jumps nor colliders are updated.
            if (replayableEnemy != null)
            {
                if (replayableEnemy.IsReplaying())
                    return;
            }

            // A new jump starts only after the previous animation is over. Colliders are still
            // updated every step during a jump.
            if (!m_actionAnimation.isActive)
            {
                var closestPlayer = FindClosestPlayer();

                // With no player, the method returns before UpdateColliders, so the tail is not
                // extended on that step.
                if (closestPlayer == null)
                {
                    return;
                }

                JumpToPosition(closestPlayer.transform.position);
            }

            UpdateColliders();
        }

        /// <summary>
        /// Picks an axis direction toward the target, works out how far to travel, and starts the
        /// move as a single parallel animation. Returning without an animation makes UpdateChasing
        /// try again on the next step.
        /// </summary>
        void JumpToPosition(Vector3 targetPosition)
        {
            var dif = targetPosition - transform.position;
            // The z component is removed so only the x/y offset matters.
            dif = MathUtils.RemoveAxisFromVector(dif, Vector3.forward);

            bool isValidDirection = false;
            Vector3 selectedDirection = dif;

            // isValidDirection is still false here, so the vertical candidate is always checked
            // first. The horizontal one is checked when vertical was rejected or x dominates, and
            // it replaces vertical when accepted. For dif (3,1), up is checked and then right is
            // chosen if allowed. Mathf.Sign(0) is 1, so a zero component picks the positive
            // direction.
            if (!isValidDirection || Mathf.Abs(dif.y) > Mathf.Abs(dif.x))
            {
                Vector3 tempDirection = new Vector3(0f, Mathf.Sign(dif.y));
                if (CanNextJumpBeOnDirection(tempDirection))
                {
                    selectedDirection = tempDirection;
                    isValidDirection = true;
                }
            }
            if(!isValidDirection || Mathf.Abs(dif.x) > Mathf.Abs(dif.y))
            {
                Vector3 tempDirection = new Vector3(Mathf.Sign(dif.x), 0f);
                if (CanNextJumpBeOnDirection(tempDirection))
                {
                    selectedDirection = tempDirection;
                    isValidDirection = true;
                }
            }

            // If both preferred directions are rejected, it tries the opposite vertical and then
            // the opposite horizontal.
            if (!isValidDirection)
            {
                selectedDirection = new Vector3(0f, -Mathf.Sign(dif.y));
                isValidDirection = CanNextJumpBeOnDirection(selectedDirection);

                if(!isValidDirection)
                {
                    selectedDirection = new Vector3(-Mathf.Sign(dif.x), 0f);
                    isValidDirection = CanNextJumpBeOnDirection(selectedDirection);
                }
            }

            if(!isValidDirection)
            {
                Debug.Log("DashKnotBoss NOOOOOOOOOOOOOOO!");
                // DANGER ZONE
                return;
            }

            float dist = GetRadius(m_currentHintPoints);

            float targetDistance = Mathf.Infinity;
            RaycastHit hit;
            // A dot below 0.9 means the target is not nearly along the axis, so the jump stops
            // level with it. For dif (2,2) going up, the dot is 0.707 and targetDistance is 2. For
            // dif (3,1) going right, the dot is 0.95 and the distance stays infinite, meaning the
            // boss dashes until it meets a wall.
            float dot = Vector3.Dot(dif.normalized, selectedDirection);
            if (dot < 0.9f)
            {
                targetDistance = Vector3.Dot(dif, selectedDirection);
                // A negative projection happens on a fallback direction that points away from the
                // target; it becomes a dash until a wall.
                if (targetDistance < 0f)
                    targetDistance = Mathf.Infinity;
                else
                {
                    Vector3 targetInDir = transform.position + selectedDirection * targetDistance;
                    // From the aligned point, the cast looks toward the target. If the first thing
                    // hit is a platform, the distance is extended past the platform's renderer
                    // bounds size plus one grid cell.
                    if (Physics.SphereCast(targetInDir, dist * 0.25f,
                                            targetPosition - targetInDir, out hit,
                                            Mathf.Infinity,
                                            m_wallLayer | m_platformLayer | m_playerLayer))
                    {
                        if (!hit.collider.CompareTag(PlayerStats.playerTag))
                        {
                            if(hit.collider.CompareTag("Platform"))
                            {
                                var platform = hit.collider.GetComponent<Platform>();
                                Renderer render = platform.twoSidedMesh.renderA;

                                Vector3 size = render.bounds.size;
                                Vector3 difP = hit.collider.transform.position + size - targetInDir;
                                if (Vector3.Dot(difP, selectedDirection) < 0f)
                                    difP = hit.collider.transform.position - size - targetInDir;
                                difP = selectedDirection * Vector3.Dot(difP, selectedDirection);
                                targetDistance = difP.magnitude + m_gridSize;
                            }
                        }
                    }
                }
                // Every aligned jump covers at least one grid cell.
                targetDistance = Mathf.Max(targetDistance, m_gridSize);
            }

            float distance = targetDistance;

            Vector3 normal = -selectedDirection;
            // By default the boss stops half a radius short of the target distance.
            Vector3 finalPosition = transform.position + selectedDirection * (targetDistance - dist * 0.5f);

            // WALL
            if (Physics.SphereCast(transform.position, dist * 0.25f, selectedDirection, out hit, targetDistance, m_wallLayer | m_platformLayer))
            {
                distance = hit.distance;
                normal = -selectedDirection;

                finalPosition = transform.position + selectedDirection * Vector3.Dot(selectedDirection, hit.point - transform.position) + normal * dist;
            }

            var parallelAction = new ActionParallelList();

            // rotate
            QuadCircledContour.Side newQuadSide = QuadCircledContour.Side.Down;
            // Chooses which contour side faces the dash; Down is the default when no other side
            // matches.
            if (selectedDirection.x > 0.5f)
                newQuadSide = QuadCircledContour.Side.Right;
            else if (selectedDirection.x < -0.5f) newQuadSide = QuadCircledContour.Side.Left;
            else if (selectedDirection.y > 0.5f) newQuadSide = QuadCircledContour.Side.Top;

            var speedMultiplier = 1f;
            var ease = Ease.Linear;
            // Only an infinite distance exceeds 1000. A dash until a wall therefore moves 1.3
            // times faster and uses its own easing.
            if (targetDistance > 1000f)
            {
                speedMultiplier = 1.3f;
                ease = Ease.InBackSuperSuperLight;
            }

            // The move lasts distance / (speed * multiplier) seconds, and the facing side squeezes
            // to 0.6 in half that time. For distance 2 at speed 4, that is a 0.5 s move and a 0.25
            // s squeeze.
            var jumpQuadRadiusInterpoaltion = new QuadCircledContour.SideRadiusInterpolation(m_headCircledContour, newQuadSide, m_activeSideRadius, distance / (GetSpeed(m_currentHintPoints) * speedMultiplier) * 0.5f, Ease.OutBackLight);
            jumpQuadRadiusInterpoaltion.useCurrentValueAsStart = true;
            parallelAction.Add(jumpQuadRadiusInterpoaltion);

            parallelAction.Add(new PositionInterpolation(transform,
                                                          GenerateGridPosition(finalPosition),
                                                          distance / (GetSpeed(m_currentHintPoints) * speedMultiplier), ease));
            // When the move ends, the facing side snaps back to 1.5 over 0.05 s.
            var vanishqQuadRadiusInterpoaltion = new QuadCircledContour.SideRadiusInterpolation(m_headCircledContour, newQuadSide, 1.5f, 0.05f, Ease.Explosion);
            vanishqQuadRadiusInterpoaltion.useCurrentValueAsStart = true;
            parallelAction.AddWithDelay(vanishqQuadRadiusInterpoaltion, distance / (GetSpeed(m_currentHintPoints) * speedMultiplier));


            m_lastQuadSide = newQuadSide;

            m_actionAnimation.Clear();
            m_actionAnimation.Add(parallelAction);

            m_actionAnimation.Execute();


            // Stored for the next jump's reversal check and for the damage knockback.
            m_lastDirection = selectedDirection;
            m_lastNormal = normal;
            m_numJumps++;
        }

        /// <summary>
        /// Rejects a direction that reverses the last dash (for axis directions, only the exact
        /// opposite). It also rejects one with a wall or platform within four radii; at radius 0.21
        /// that limit is 0.84. The cast starts 0.1 behind the boss.
        /// </summary>
        bool CanNextJumpBeOnDirection(Vector3 direction)
        {
            // cant do a 180 degrees turn
            if (Vector3.Dot(direction, m_lastDirection) < -0.5f)
                return false;

            RaycastHit hit;
            float dist = GetRadius(m_currentHintPoints);
            if (Physics.SphereCast(transform.position - direction * 0.1f, dist * 0.25f, direction, out hit, Mathf.Infinity, m_wallLayer | m_platformLayer))
            {
                if(hit.distance < dist * 4f)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Takes the given capsule out of the list. The loop in DestroyAllColliders only ends
        /// because each Remove leads back to this call.
        /// </summary>
        public void ColliderHasBeenRemoved(KillPlayerCapsuleTrigger removedCollider)
        {
            for (int i = 0; i < m_tailColliders.Count; i++)
            {
                if (m_tailColliders[i] == removedCollider)
                {
                    m_tailColliders.RemoveAt(i);
                    break;
                }
            }
        }

        void UpdateColliders()
        {
            if (m_tailColliders.Count == 0)
            {
                // The first capsule starts with zero length at the head.
                KillPlayerCapsuleTrigger newCollider = CreateNewCollider();
                m_tailColliders.Add(newCollider);
                UpdateCollider(newCollider, transform.position, transform.position);
                m_acumulatedTriganleAreas = 0f;
            }
            else
            {
                KillPlayerCapsuleTrigger lastCollider = m_tailColliders[m_tailColliders.Count - 1];
                // The endpoints are recovered from the transform. Since UpdateCollider points up
                // from toPoint to fromPoint and sets the height to length + 2r, offsetting by
                // height/2 - r gives fromPoint (First) and toPoint (Second).
                Vector3 lastFirstPoint = lastCollider.transform.position + lastCollider.transform.up * (lastCollider.c_capsuleCollider.height * 0.5f - lastCollider.c_capsuleCollider.radius);
                Vector3 lastSecondPoint = lastCollider.transform.position - lastCollider.transform.up * (lastCollider.c_capsuleCollider.height * 0.5f - lastCollider.c_capsuleCollider.radius);
                Vector3 currentPoint = transform.position;

                // This shoelace determinant is twice the signed area of the triangle formed by the
                // segment and the head. For (0,0), (1,0) and a head at (1,0.02) it gives 0.02.
                float triangleArea = lastFirstPoint.x * lastSecondPoint.y + lastSecondPoint.x * currentPoint.y + currentPoint.x * lastFirstPoint.y
                                     - currentPoint.x * lastSecondPoint.y - lastSecondPoint.x * lastFirstPoint.y - lastFirstPoint.x * currentPoint.y;
                m_acumulatedTriganleAreas += Mathf.Abs(triangleArea);

                // A new segment starts from the old end once the head has bent away by more than
                // 0.01 in accumulated area, or the segment's squared length exceeds 0.5 (about
                // 0.71). Otherwise the current capsule is stretched from its start to the head.
                if ((m_acumulatedTriganleAreas > m_minimumAccumArea) || (lastFirstPoint - currentPoint).sqrMagnitude > 0.5f)
                {
                    lastCollider = CreateNewCollider();
                    m_tailColliders.Add(lastCollider);
                    UpdateCollider(lastCollider, lastSecondPoint, currentPoint);
                    m_acumulatedTriganleAreas = 0f;
                }
                else
                {
                    UpdateCollider(lastCollider, lastFirstPoint, currentPoint);
                }
            }

        }

        public float GetTrailLifeTime()
        {
            return c_trailTail.lifeTime;
        }

        KillPlayerCapsuleTrigger CreateNewCollider()
        {
            // Pooled capsules are parented to the boss's parent so they stay in place while the
            // boss moves. shouldKill is set to false on each one.
            KillPlayerCapsuleTrigger capsuleTrigger = InstancePoolManager<KillPlayerCapsuleTrigger>.Get().GetInstance();
            capsuleTrigger.shouldKill = false;
            
            capsuleTrigger.HasSpawnedForEnemyManager(m_gameManagersSet);
            capsuleTrigger.SetOwner(this);

            capsuleTrigger.transform.parent = transform.parent;

            CapsuleCollider newCollider = capsuleTrigger.c_capsuleCollider;

            newCollider.radius = 0.035f;
            newCollider.isTrigger = false;

            // The delayed removal is given the trail lifetime and 0.5 / speed (0.125 at full hit
            // points), with the bottom as the scale pivot.
            capsuleTrigger.ScaleDownAndRemoveDelayedAction(c_trailTail.lifeTime, 0.5f / GetSpeed(m_currentHintPoints), CapsuleColliderHeightInterpolation.ScalePivot.Bot).Execute();

            return capsuleTrigger;
        }

        void UpdateCollider(KillPlayerCapsuleTrigger capsuleCollider, Vector3 fromPoint, Vector3 toPoint)
        {
            // Centers the capsule between the two points with local up toward fromPoint. Adding 2r
            // to the height lets the hemispheres reach both points; from (0,0) to (0,1) gives
            // center (0,0.5) and height 1.07.
            Vector3 center = (fromPoint + toPoint) * 0.5f;
            capsuleCollider.transform.position = center;

            Vector3 dif = (fromPoint - toPoint).normalized;
            capsuleCollider.transform.rotation = Quaternion.LookRotation(Vector3.forward, dif);

            capsuleCollider.c_capsuleCollider.height = (fromPoint - toPoint).magnitude + capsuleCollider.c_capsuleCollider.radius * 2f;
            capsuleCollider.c_capsuleCollider.center = Vector3.zero;
        }

        void DestroyAllColliders()
        {
            while (m_tailColliders.Count > 0)
            {
                // Always removes the head of the list; ColliderHasBeenRemoved shrinks the list
                // each time.
                m_tailColliders[0].Remove();
            }
        }

        void OnTriggerEnter(Collider other)
        {
            // Trigger contacts go through the same filter as the ray hits.
            ProcessCollision(other);
        }

        void CastRays(Vector3 rayDir, float distance)
        {
            if (replayableEnemy != null)
            {
                if (replayableEnemy.IsReplaying())
                    return;
            }
            // Every collider on this step's path is processed; the distance is 0 if the boss did
            // not move.
            RaycastHit[] hits = Physics.RaycastAll(m_lastPos, rayDir, distance);
            for (int i = 0; i < hits.Length; i++)
            {
                var hit = hits[i];
                Collider other = hit.collider;
                ProcessCollision(other);
            }
        }

        protected override Action SetupHideAction()
        {
            var parallel = new ActionParallelList();
            parallel.Add(base.SetupHideAction());
            // Hiding the boss also hides its trail over 0.15 s.
            parallel.Add(c_trailTail.GenerateHideTrailTail(0.15f));
            return parallel;
        }

        void ProcessCollision(Collider other)
        {
            // Hits count only while chasing, so contacts during damage, appearing or dying are
            // ignored.
            if (m_state != eState.Chasing) return;

            if (other.CompareTag("KillPlayerTrigger"))
            {
                // The newest three capsules are skipped because the head is always touching the
                // segment it just laid.
                if (!IsOneOfLatestColliders(other.gameObject, 3))
                {
                    TriggerLoseHitPoint(transform.position + m_lastDirection * 0.1f);
                }
            }
            else if (other.CompareTag(PlayerStats.playerTag))
            {
                // KILL PLAYER
                PlayerStats player = other.GetComponent<PlayerStats>();
                if (player.IsAlive())
                {
                    player.Hit(PlayerStats.KillCause.Enemy);

                    // megakill
                    GameObject[] chunks = player.c_dieAndRespawn.chunks;

                    // Each chunk of the dead player gets 3 units of speed away from the boss plus
                    // 5 along the boss's up.
                    var defaultForce = transform.up * 5f;
                    for (int i = 0; i < chunks.Length; i++)
                    {
                        var chunkRigidbody = chunks[i].GetComponent<Rigidbody>();
                        Vector3 dir = chunkRigidbody.transform.position - transform.position;
                        chunkRigidbody.velocity += dir.normalized * 3f + defaultForce;
                    }
                }
            }
        }

        bool IsOneOfLatestColliders(GameObject gameObject, int numCollidersToCheck)
        {
            // Checks indices from Count-1 down to Count-n and stops at 0. With 5 capsules and n =
            // 3, it checks indices 4, 3 and 2.
            for (int i = m_tailColliders.Count - 1; i > m_tailColliders.Count - 1 - numCollidersToCheck; i--)
            {
                if (i < 0) break;
                KillPlayerCapsuleTrigger collider = m_tailColliders[i];
                if (gameObject == collider.gameObject)
                {
                    return true;
                }
            }
            return false;
        }

        public void TriggerLoseHitPoint(Vector3 origin)
        {
            // Every capsule is cleared on each hit, so the tail is rebuilt from the head
            // afterward. Two particle bursts fire in opposite directions.
            m_currentHintPoints--;
            DestroyAllColliders();

            var collisParticles = InstancePoolManager<CollisionParticles>.Get().GetInstance();
            collisParticles.Setup(transform.position, m_lastNormal, 1f, color);

            var collisSpecialParticles = InstancePoolManager<CollisionParticles>.Get().GetInstance();
            collisSpecialParticles.Setup(transform.position, -m_lastNormal, 15f, StyleManager.currentPalette.special);

            // At zero or fewer hit points the death animation starts. Otherwise the base class
            // takes a hit of one third and the damage reaction plays.
            if (m_currentHintPoints <= 0)
            {
                // animate head here
                DoDieAnimation(origin);
            }
            else
            {
                m_gameManagersSet.soundEffectPlayer.PlaySound(SoundLibrary.EffectList.SnakeDestroyHitPoint, gameObject);
                base.Hit(1f / m_maxHintPoints, null, DieCause.Unknown);
                GetReadyForNextHitPoint(origin);
            }
        }

        Vector3 GenerateGridPosition(Vector3 position)
        {
            // Mathf.Repeat gives the offset in [0, grid). Offsets above half a cell are shifted
            // negative, which rounds to the nearest cell. With a 0.3 grid, x 0.7 becomes 0.6 and
            // 0.8 becomes 0.9; z is left unchanged.
            float x = Mathf.Repeat(position.x, m_gridSize), y = Mathf.Repeat(position.y, m_gridSize);

            if (x > m_gridSize * 0.5f)
                x -= m_gridSize;
            if (y > m_gridSize * 0.5f)
                y -= m_gridSize;

            return position - new Vector3(x, y);
        }

        /// <summary>
        /// Does nothing; the death path in this class calls base.Die directly from the Dying state.
        /// </summary>
        public override void Die(PlayerStats player, int attackID, DieCause dieCause)
        {

        }

        public override void SetColor(Color color)
        {
            base.SetColor(color);

            if (m_headObject != null)
            {
                m_headObject.color = color;
            }

            // The trail always takes the palette's special color, whatever color is passed in.
            c_trailTail.SetMaterialColor(StyleManager.currentPalette.special);
        }

        public override void Remove()
        {
            base.Remove();
            // After the base removal, the boss goes back into its pool for reuse.
            InstancePoolManager<DashKnotBoss>.Get().AddInstanceToPool(this);
        }

        public bool ShouldForgivePlayer (PlayerStats noobPlayer)
        {
            // Returns false for every player.
            return false;
        }
    }
}
