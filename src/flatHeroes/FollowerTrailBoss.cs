/*
 * Chases a target player by recording the player's positions and rotations and replaying them a
 * short delay later, while a trail tail behind it carries capsule triggers that kill players.
 * Every few seconds of chasing it drops a weak point at its own position; when a player destroys
 * one, the boss loses a hit point, hides and reappears on a target, and grows harder: the follow
 * delay shrinks and the tail lasts longer. DoUpdate runs a state machine, and most state changes
 * wait for m_actionAnimation to finish. ReadPlayerPath fills m_targetPath, UpdateChasing consumes
 * it, and UpdateColliders lays capsules along the ground the head has covered. After the last hit
 * point the dying animation plays, base.Die runs, onBeaten is dispatched and the boss returns to
 * its pool.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using lemon;
using Action = lemon.Action;

namespace flatHeroes
{
    public class FollowerTrailBoss : EnemyBoss, KillPlayerCapsuleInterface
    {
        /// <summary>
        /// Dispatched once per defeat, from the Dying state, after the short wait that ends the
        /// death sequence.
        /// </summary>
        public static lemon.Event onBeaten = new lemon.Event();

        /// <summary>
        /// Index into PlayerManager.main.allPlayers; any value other than -1 makes that player the
        /// target while it is alive, instead of the closest player.
        /// </summary>
        private int forcePlayerToFollow = -1;

        private int m_maxHintPoints = 3;
        /// <summary>
        /// Hit points left, starting at m_maxHintPoints; the difficulty level used for the delay
        /// and tail length is m_maxHintPoints minus this value.
        /// </summary>
        private int m_currentHintPoints;

        private float m_recoverTime = 1.0f;
        private float m_timeToSpawnWeakPoint;

        private float m_tailLengthFlat = 0.8f;
        /// <summary>
        /// Tail lifetime after a hit is 0.8 + level * 1.8, so 2.6 s after one hit and 4.4 s after
        /// two.
        /// </summary>
        private float m_tailLengthExtraPerLevel = 1.8f;

        private float m_delayBetweenWeakPoints = 2.5f;

        /// <summary>
        /// A new path point is recorded only when the newest one is more than this many seconds
        /// older than a fresh one would be, so roughly one sample every 0.02 s.
        /// </summary>
        private float m_delayReadPosition = 0.02f;

        /// <summary>
        /// Follow delay is 0.9 * 0.68^level: 0.9 s at full health, about 0.61 s after one hit and
        /// about 0.42 s after two.
        /// </summary>
        private float m_delayFromPlayerFlat = 0.9f;
        private float m_delayFromPlayerMultiplier = 0.68f;

        /// <summary>
        /// Running sum of twice the triangle areas swept since the newest tail capsule was started;
        /// when it passes m_minimumAccumArea, a new capsule begins.
        /// </summary>
        private float m_acumulatedTriganleAreas;
        private float m_timeUntilWeakPoint;

        private float m_seekRotationSpeed = 10.0f;
        private Quaternion m_targetRotation;

        public Quadrilateral c_quadrilateral;

        public TrailTail c_trailTail;
        public Triangle c_tailTriangle;
        private TriangleSplitter m_trailTriangleSplitter;

        private TriangleSplitter m_headSplitter;
        private PlayerStats m_currentTarget;
        private WaitAction m_waitBeforeTick;

        private float m_minimumAccumArea = 0.01f;
        private List<KillPlayerCapsuleTrigger> m_tailColliders = new List<KillPlayerCapsuleTrigger>();

        private List<FollowerTrailWeakPoint> m_spawnedWeakPoints = new List<FollowerTrailWeakPoint>();

        /// <summary>
        /// One recorded sample of the target: where and how it was facing, and the Time.time at
        /// which the boss should reach that pose.
        /// </summary>
        class TargetPoint
        {
            public Vector3 m_position;
            public Quaternion m_rotation;
            public float m_time;

            public TargetPoint(Vector3 position, Quaternion rotation, float time)
            {
                m_position = position;
                m_rotation = rotation;
                m_time = time;
            }
        }

        /// <summary>
        /// Usual cycle: Init, Appearing, Chasing; a hit leads through Recovering back to Init, a
        /// lost target through ChangingTarget back to Init, and the last hit through Dying and
        /// DyingAndTick to removal.
        /// </summary>
        private enum eState
        {
            Init,
            Appearing,
            Chasing,
            Recovering,
            ChangingTarget,
            Dying,
            DyingAndTick
        }

        private List<TargetPoint> m_targetPath;
        private eState m_state = eState.Init;

        private ActionList m_actionAnimation = new ActionList();

        public override void Init()
        {
            m_targetPath = new List<TargetPoint>();
            // The head splitter is built while the head is a 0.15 square, the size Reset gives it,
            // so its shatter pieces match the visible head.
            c_quadrilateral.SetShapeSquare(0.15f);
            c_quadrilateral.Init();
            m_headSplitter = c_quadrilateral.gameObject.AddComponent<TriangleSplitter>();
            m_headSplitter.Init(c_quadrilateral.gameObject, 2, 6);
            m_headSplitter.parent.transform.parent = c_quadrilateral.transform;
            m_headSplitter.parent.SetActive(false);
            
            // With a 0 size the head shows nothing until Reset restores the square.
            c_quadrilateral.SetShapeSquare(0.0f);
            c_quadrilateral.Init();

            c_tailTriangle.topPos = 0.1f;
            c_tailTriangle.downPos = 0.0f;
            c_tailTriangle.overture = (float)(Math.PI * 0.5);
            c_tailTriangle.Init();

            // A single instance is kept so the Dying state can poll this exact action, which
            // DoDieAnimation adds to the death sequence.
            m_waitBeforeTick = new WaitAction(0.5f);

            base.Init();
        }

        /// <summary>
        /// Places the boss on its target before the base spawn logic runs, so the first recorded
        /// path point is where the boss already stands.
        /// </summary>
        public override bool OnSpawn(float spawnedWithDelay)
        {
            m_currentTarget = FindClosestPlayer();
            if (forcePlayerToFollow != -1)
            {
                if (PlayerManager.main.allPlayers[forcePlayerToFollow].IsAlive())
                {
                    m_currentTarget = PlayerManager.main.allPlayers[forcePlayerToFollow];
                }
            }
            
            // With no living player the boss keeps its current transform.
            if (m_currentTarget != null)
            {
                this.transform.position = m_currentTarget.transform.position;
                this.transform.rotation = m_currentTarget.transform.rotation;
                c_tailTriangle.transform.position = this.transform.position;
            }
            

            return base.OnSpawn(spawnedWithDelay);
        }

        protected override Action GetAppearSoundAction()
        {
            return Action.dummy;
        }

        /// <summary>
        /// Restores a pooled boss to its starting state: full hit points, a shrunken head, a closed
        /// tail triangle, an empty trail, and no colliders, weak points or path.
        /// </summary>
        public override void Reset()
        {
            base.Reset();

            m_state = eState.Init;
            m_timeUntilWeakPoint = m_delayBetweenWeakPoints;
            this.GetComponent<Collider>().enabled = true;

            c_quadrilateral.SetShapeSquare(0.15f);
            c_quadrilateral.Init();
            // The head starts at 1% scale; the appear animation grows it to full size.
            c_quadrilateral.transform.localScale = Vector3.one * 0.01f;
            c_quadrilateral.GetComponent<Renderer>().enabled = true;

            if (m_headSplitter != null)
            {
                m_headSplitter.Reconstruct();
                m_headSplitter.parent.SetActive(false);
            }

            if (m_trailTriangleSplitter != null)
            {
                m_trailTriangleSplitter.Reconstruct();
                m_trailTriangleSplitter.parent.SetActive(false);
            }


            // topPos 0 closes the tail triangle; the appear animations open it to 0.075.
            c_tailTriangle.topPos = 0.0f;
            c_tailTriangle.downPos = 0.0f;
            c_tailTriangle.overture = (float)(Math.PI * 0.4);
            c_tailTriangle.UpdateVertices();

            c_trailTail.ClearTrail();
            c_trailTail.StopEmitting();
            // New trail segments are anchored under the boss's parent, the same parent the
            // colliders and weak points use.
            c_trailTail.trailAnchorParent = this.transform.parent;
            c_trailTail.trailObj.GetComponent<Renderer>().enabled = true;

            DestroyAllColliders();
            DestroyAllWeakPoints();

            if (m_targetPath != null)
            {
                m_targetPath.Clear();
            }
            m_targetRotation = Quaternion.identity;
            m_currentHintPoints = m_maxHintPoints;
            
            // In the how-to trailer mode the boss starts with one hit point, which is difficulty
            // level 2, the shortest delay.
            if (TestSettings.Get().trailerStageHowTo)
            {
                m_currentHintPoints = m_maxHintPoints - 2;
            }
            this.color = StyleManager.currentPalette.enemy;
        }

        /// <summary>
        /// Runs after a non-final hit: it hides the head and splits the trail at the destroyed weak
        /// point, then raises difficulty. Recovering lasts until the animation ends; DoUpdate then
        /// retargets and restarts the appear cycle.
        /// </summary>
        private void GetReadyForNextHitPoint(Vector3 splitPoint)
        {
            m_state = eState.Recovering;
            m_actionAnimation.Clear();

            // The split point takes the boss's z so the trail is split on the plane where it lies,
            // not at the weak point's offset depth.
            splitPoint = new Vector3 (splitPoint.x, splitPoint.y, this.transform.position.z);

            ActionParallelList parallelAct = new ActionParallelList();
            // The SetMinTimeAction and FinishMinTimeAction pair brackets this effect: the first
            // starts at once and the second runs 0.1 s later.
            parallelAct.Add(new SetMinTimeAction(this, 0.05f));
            parallelAct.Add(new SplitAndHideTailAction(c_trailTail, splitPoint, 0.7f));
            parallelAct.Add(new DelayedAction(c_tailTriangle.MoveTop(0.0f, 0.1f, Ease.InOutSin), 0.4f));
            parallelAct.Add(new DelayedAction(new FinishMinTimeAction(this), 0.1f));
            parallelAct.Add(new ShakeCameraAction(0.2f, 20.0f, 0.1f));

            parallelAct.Add(new DelayedAction(new ScaleInterpolation(c_quadrilateral.transform, Vector3.one * 0.01f, 0.2f, Ease.InBack), 0.6f));

            // Keeps the parallel list, and so the Recovering state, active for at least
            // m_recoverTime.
            parallelAct.Add(new WaitAction(m_recoverTime));
            parallelAct.Add(new SoundLibrary.CallPlaySoundAction(SoundLibrary.EffectList.SnakeHide));

            m_actionAnimation.Add(parallelAct);

            m_actionAnimation.Execute();

            m_timeUntilWeakPoint = m_delayBetweenWeakPoints;

            // Difficulty uses the already decremented hit point count, so the longer tail applies
            // from the next chase on.
            int difficultyLevel = (m_maxHintPoints - m_currentHintPoints);
            c_trailTail.lifeTime = m_tailLengthFlat + (difficultyLevel * m_tailLengthExtraPerLevel);
            m_targetPath.Clear();
        }

        /// <summary>
        /// Runs when the last hit point is lost. A fresh trail splitter breaks the current trail
        /// into pieces from the split point, and the head shatters and explodes 1.4 s in.
        /// m_waitBeforeTick ends the Dying state, and the full action list ends DyingAndTick.
        /// </summary>
        private void DoDieAnimation(Vector3 splitPoint)
        {
            m_state = eState.Dying;
            m_actionAnimation.Clear();

            c_trailTail.StopEmitting();

            if (m_trailTriangleSplitter != null)
            {
                Destroy(m_trailTriangleSplitter.parent);
                Destroy(m_trailTriangleSplitter);
            }
            // Each death gets a new splitter, built from the trail object as it is now; any
            // previous one is destroyed with its fragment parent first.
            m_trailTriangleSplitter = c_trailTail.gameObject.AddComponent<TriangleSplitter>();
            m_trailTriangleSplitter.Init(c_trailTail.trailObj, 0, 2);
            m_trailTriangleSplitter.parent.transform.parent = c_trailTail.transform;
            m_trailTriangleSplitter.parent.SetActive(false);

            m_gameManagersSet.soundEffectPlayer.PlaySound(SoundLibrary.EffectList.SnakeDie, this.c_quadrilateral.gameObject);

            ActionParallelList parallelAct = new ActionParallelList();
            parallelAct.Add(new SetMinTimeAction(this, 0.1f));
            parallelAct.Add(new DestroyTrailInPieces(m_trailTriangleSplitter, c_trailTail, splitPoint, 3.0f, 1.0f));
            parallelAct.Add(new ShakeCameraAction(0.15f, 20.0f, 0.1f));

            parallelAct.Add(new WaitAction(m_recoverTime));
            
            parallelAct.AddWithDelay(c_tailTriangle.MoveTop(0.0f, 0.2f, Ease.InOutSin), 0.4f);
            parallelAct.AddWithDelay(new FinishMinTimeAction(this), 0.2f);
            parallelAct.AddWithDelay(new ShakeCameraAction(0.9f, 80.0f, 0.05f), 0.15f);

            ChunksExplodeOriginAction startChunkExplode = new ChunksExplodeOriginAction(m_headSplitter, c_quadrilateral.transform.position, 8.0f);
            ActionParallelList delayedChunkOpenAct = new ActionParallelList();
            
            delayedChunkOpenAct.Add(m_headSplitter.GenerateScaleInterpolation(new Vector3(0.1f, 0.1f, 1.0f), 0.5f, 0.7f, 1f, 1.5f, Ease.InCubic));
            delayedChunkOpenAct.Add(startChunkExplode);
            delayedChunkOpenAct.Add(new SoundLibrary.CallPlaySoundAction(SoundLibrary.EffectList.SnakeExplodeHead, this.gameObject));

            // The shattered pieces are swapped in for the head renderer, exploded outward from the
            // head's position, and then hidden again.
            ActionList showShattered = new ActionList();
            showShattered.Add(new ActivateGameObject(m_headSplitter.parent, true));
            showShattered.Add(new ActivateRenderer(c_quadrilateral.GetComponent<Renderer>(), false));
            showShattered.Add(delayedChunkOpenAct);
            showShattered.Add(new ActivateGameObject(m_headSplitter.parent, false));


            parallelAct.AddWithDelay(showShattered, 1.4f);
            parallelAct.AddWithDelay(new ShakeCameraAction(0.2f, 20.0f, 0.25f), 1.4f);

            // A 0.5 s wait that DoUpdate's Dying state polls; base.Die and onBeaten follow once it
            // ends, while the rest of the animation keeps playing.
            parallelAct.Add(m_waitBeforeTick);
            
            m_actionAnimation.Add(parallelAct);

            m_actionAnimation.Execute();

            m_targetPath.Clear();
        }

        /// <summary>
        /// Per-frame driver for the boss; every state after Init waits for an animation or a timer
        /// before moving on.
        /// </summary>
        public void DoUpdate()
        {
            this.BasicUpdate();

            // While the global hide action runs, the state machine is frozen; BasicUpdate above
            // still runs.
            if (EnemyManager.HideAllAction.s_areEnemiesHiding)
            {
                return;
            }

            switch(m_state)
            {
                // The first visit to a stage resumes the music as part of the appear animation;
                // either animation lasts the current follow delay.
                case eState.Init:
                {
                    if(m_enemyManager.IsFirstTimeWePlayThisStage())
                    {
                        DoIntroductionAnimation();
                    }
                    else
                    {
                        DoAppearAnimation();
                    }

                    m_state = eState.Appearing;
                    break;
                }

                // The path is recorded during the appear animation too. By the time chasing
                // starts, the points due first are already queued, and the boss trails the player
                // by the delay.
                case eState.Appearing:
                    if(!m_actionAnimation.isActive)
                    {
                        c_trailTail.ShowTrailTail().Execute();
                        m_state = eState.Chasing;
                    }
                    ReadPlayerPath();
                    break;

                // After a hit, the boss reappears on the chosen target and the trail starts
                // emitting again before the Init cycle repeats.
                case eState.Recovering:
                    if(!m_actionAnimation.isActive)
                    {
                        m_state = eState.Init;

                        m_currentTarget = FindClosestPlayer();
                        if (forcePlayerToFollow != -1)
                        {
                            if (PlayerManager.main.allPlayers[forcePlayerToFollow].IsAlive())
                            {
                                m_currentTarget = PlayerManager.main.allPlayers[forcePlayerToFollow];
                            }
                        }
                        
                        if (m_currentTarget != null)
                        {
                            this.transform.position = m_currentTarget.transform.position;
                            this.transform.rotation = m_currentTarget.transform.rotation;
                            c_tailTriangle.transform.position = this.transform.position;
                        }
                        
                        c_trailTail.StartEmitting();
                    }
                    break;

                // If no player is alive yet, the boss stays in this state and tries again every
                // frame.
                case eState.ChangingTarget:
                    if(!m_actionAnimation.isActive)
                    {
                        m_currentTarget = FindClosestPlayer();
                        if (m_currentTarget != null)
                        {
                            m_state = eState.Init;
                            this.transform.position = m_currentTarget.transform.position;
                            this.transform.rotation = m_currentTarget.transform.rotation;
                            c_tailTriangle.transform.position = this.transform.position;
                            c_trailTail.StartEmitting();
                        }
                    }
                    break;

                case eState.Chasing:
                    UpdateChasing();
                    ReadPlayerPath();
                    break;

                // Calls base.Die directly, because this class's own Die override does nothing.
                case eState.Dying:
                {
                    if(!m_waitBeforeTick.isActive)
                    {
                        base.Die(null, -1, DieCause.Unknown);
                        m_state = eState.DyingAndTick;
                        onBeaten.Dispatch();
                    }
                    break;
                }

                // Waits for the whole death animation, not just the 0.5 s tick, before returning
                // the boss to the pool.
                case eState.DyingAndTick:
                {
                    if(!m_actionAnimation.isActive)
                    {
                        Remove();
                    }
                    break;
                }
            }
        }

        private void DoIntroductionAnimation()
        {
            m_actionAnimation.Clear();

            ActionParallelList parallelAct = new ActionParallelList();
            // The head grows for exactly the follow delay, so it reaches full size as the first
            // recorded points become due.
            parallelAct.Add(new ScaleInterpolation(c_quadrilateral.transform, Vector3.one, GetCurrentDelayFromPlayer(), Ease.OutQuad));
            parallelAct.Add(c_tailTriangle.MoveTop(0.075f, 0.3f, Ease.OutBack));
            parallelAct.Add(new MusicManager.ResumeMusicAction());
            
            m_actionAnimation.Add(parallelAct);

            m_actionAnimation.Execute();
        }

        private void DoAppearAnimation()
        {
            m_actionAnimation.Clear();

            ActionParallelList parallelAct = new ActionParallelList();
            parallelAct.Add(new ScaleInterpolation(c_quadrilateral.transform, Vector3.one, GetCurrentDelayFromPlayer(), Ease.OutQuad));
            parallelAct.Add(c_tailTriangle.MoveTop(0.075f, 0.3f, Ease.InOutSin));
            
            m_actionAnimation.Add(parallelAct);

            m_actionAnimation.Execute();
        }

        /// <summary>
        /// Appends a target sample stamped Time.time plus the follow delay. When the target is gone
        /// or dead, it instead hides the tail and head, clears the path, colliders and weak points,
        /// and switches to ChangingTarget.
        /// </summary>
        private void ReadPlayerPath()
        {
            // Stop comes before Clear so any running appear or recover animation does not keep
            // playing under the hide animation.
            if(m_currentTarget == null || !m_currentTarget.IsAlive())
            {
                m_actionAnimation.Stop();
                m_actionAnimation.Clear();
                m_actionAnimation.Add(c_trailTail.GenerateHideTrailTail(0.5f));

                ActionParallelList parallelAct = new ActionParallelList();
                parallelAct.Add(c_tailTriangle.MoveTop(0.0f, 0.1f, Ease.InOutSin));
                parallelAct.Add(new ScaleInterpolation(c_quadrilateral.transform, Vector3.one * 0.01f, 0.3f, Ease.OutQuad));
                m_actionAnimation.Add(parallelAct);

                m_actionAnimation.Execute();

                m_state = eState.ChangingTarget;
                m_targetPath.Clear();
                DestroyAllColliders();
                DestroyAllWeakPoints();
                return;
            }

            // While a replay is playing, positions come from the replay, so nothing is recorded.
            if (replayableEnemy != null && replayableEnemy.IsReplaying())
            {
                return;
            }

            // Example with a 0.9 s delay: a point sampled at t = 10 has time 10.9, and the next
            // sample is taken once 10.9 < t + 0.88, at about t = 10.02.
            if(m_targetPath.Count == 0
                || m_targetPath[m_targetPath.Count - 1].m_time < Time.time + GetCurrentDelayFromPlayer() - m_delayReadPosition)
            {
                Vector3 targetPosition = m_currentTarget.transform.position;
                m_targetPath.Add(new TargetPoint(targetPosition, m_currentTarget.transform.rotation, Time.time + GetCurrentDelayFromPlayer()));
            }
        }

        /// <summary>
        /// Moves the head toward the earliest path point that is not yet due, then spawns weak
        /// points on a timer, stretches the tail colliders and eases the rotation.
        /// </summary>
        private void UpdateChasing()
        {
            if (replayableEnemy != null && replayableEnemy.IsReplaying())
            {
                return;
            }

            if(m_targetPath.Count > 0)
            {
                TargetPoint nextTarget = m_targetPath[0];
                // Drops points that are due within this frame, but always keeps the last one so
                // the boss has somewhere to head.
                while (nextTarget.m_time - Time.deltaTime <= Time.time && m_targetPath.Count > 1)
                {
                    m_targetPath.RemoveAt(0);
                    nextTarget = m_targetPath[0];
                }
            
                // No movement happens once the point is due within one frame; dividing by a
                // near-zero time left would give a huge speed.
                float timeLeft = nextTarget.m_time - Time.time;
                if(timeLeft > Time.deltaTime)
                {
                    Vector3 toTarget = nextTarget.m_position - this.transform.position;
                    float distanceToTarget = toTarget.magnitude;
                    if(distanceToTarget > 0.01f)
                    {
                        // Speed is distance divided by time left, so the head arrives when the
                        // point is due. For example, 0.3 units with 0.15 s left moves at 2 units
                        // per second.
                        this.transform.position += toTarget.normalized * (distanceToTarget / timeLeft) * Time.deltaTime;
                        m_targetRotation = nextTarget.m_rotation;
                    }
                }
            }

            // A weak point spawns at the head each time this countdown runs out, about every 2.5 s
            // of chasing; Reset and each hit restart it.
            if(m_timeUntilWeakPoint > 0)
            {
                m_timeUntilWeakPoint -= Time.deltaTime;
            }
            else
            {
                m_timeUntilWeakPoint = m_delayBetweenWeakPoints;
                SpawnWeakPoint(this.transform.position, m_timeToSpawnWeakPoint);
            }
          
            UpdateColliders();

            // Lerp by deltaTime * 10 eases the head toward the last target rotation instead of
            // snapping to it.
            this.transform.rotation = Quaternion.Lerp(this.transform.rotation, m_targetRotation, Time.deltaTime * m_seekRotationSpeed);
        }

        /// <summary>
        /// Runs after the frame's updates, so the trail's end follows the tail triangle wherever
        /// the head moved.
        /// </summary>
        void LateUpdate()
        {
            switch (m_state)
            {
                case eState.Chasing:
                case eState.ChangingTarget:
                    c_trailTail.SetAtEndOfTRail(c_tailTriangle.transform);
                    break;
            }
        }

        /// <summary>
        /// When a replay object exists, each spawn is also registered with it. The pooled weak
        /// point sits at the head's spot with the head's rotation, is tracked for forgiving and
        /// cleanup, and waits the given delay before appearing.
        /// </summary>
        public void SpawnWeakPoint(Vector3 position, float delay)
        {
            if (replayableEnemy != null)
            {
                ReplayableFollowerTrailBoss replayableFollow = replayableEnemy as ReplayableFollowerTrailBoss;
                replayableFollow.RegisterSpawnWeakPoint(position, delay);
            }

            FollowerTrailWeakPoint weakPoint = InstancePoolManager<FollowerTrailWeakPoint>.Get().GetInstance();
            weakPoint.HasSpawnedForEnemyManager(m_gameManagersSet);
            weakPoint.transform.parent = this.transform.parent;
            // Nudged 0.01 along negative z, so it sits off the boss's depth plane.
            weakPoint.transform.localPosition = position - Vector3.forward * 0.01f;
            weakPoint.transform.localScale = Vector3.one;
            weakPoint.transform.rotation = this.c_quadrilateral.transform.rotation;
            weakPoint.SetDelay(delay);
            weakPoint.SetOwner(this);

            m_spawnedWeakPoints.Add(weakPoint);
        }

        /// <summary>
        /// Called with a capsule that is being removed; only the first matching entry is dropped.
        /// </summary>
        public void ColliderHasBeenRemoved(KillPlayerCapsuleTrigger removedCollider)
        {
            for(int i = 0; i < m_tailColliders.Count; i++)
            {
                if(m_tailColliders[i] == removedCollider)
                {
                    m_tailColliders.RemoveAt(i);
                    break;
                }
            }
        }

        public void WeakPointHasBeenRemoved(FollowerTrailWeakPoint removedWeakPoint)
        {
            for(int i = 0; i < m_spawnedWeakPoints.Count; i++)
            {
                if(m_spawnedWeakPoints[i] == removedWeakPoint)
                {
                    m_spawnedWeakPoints.RemoveAt(i);
                    break;
                }
            }
        }

        /// <summary>
        /// Covers the head's path with a chain of capsules. The newest one stretches from its start
        /// point to the head while the path stays nearly straight. Once the path bends enough, a
        /// new capsule starts at the end of the previous one.
        /// </summary>
        private void UpdateColliders()
        {
            if(m_tailColliders.Count == 0)
            {
                KillPlayerCapsuleTrigger newCollider = CreateNewCollider();
                m_tailColliders.Add(newCollider);
                UpdateCollider(newCollider, this.transform.position, this.transform.position);
                m_acumulatedTriganleAreas = 0.0f;
            }
            else
            {
                KillPlayerCapsuleTrigger lastCollider = m_tailColliders[m_tailColliders.Count - 1];
                
                // Because UpdateCollider sets height = length + 2 * radius and points up toward
                // fromPoint, these two points are exactly the from and to ends it was last given;
                // toPoint is the head position from the previous update.
                Vector3 fromPoint = lastCollider.transform.position 
                                    + lastCollider.transform.up * (lastCollider.c_capsuleCollider.height * 0.5f - lastCollider.c_capsuleCollider.radius);

                Vector3 toPoint = lastCollider.transform.position 
                                    - lastCollider.transform.up * (lastCollider.c_capsuleCollider.height * 0.5f - lastCollider.c_capsuleCollider.radius);

                Vector3 currentPoint = this.transform.position;
                // A shoelace sum giving twice the signed area of the triangle (fromPoint, toPoint,
                // head). It is zero while the head keeps moving along the capsule's line, so
                // straight runs keep extending one capsule.
                float triangleArea = fromPoint.x * toPoint.y
                                    + toPoint.x * currentPoint.y
                                    + currentPoint.x * fromPoint.y
                                    - currentPoint.x * toPoint.y
                                    - toPoint.x * fromPoint.y
                                    - fromPoint.x * currentPoint.y;

                m_acumulatedTriganleAreas += Mathf.Abs(triangleArea);

                // Example: sums of 0.004 and then 0.007 add to 0.011 > 0.01, which starts a new
                // capsule from the previous head position to the current one.
                if(m_acumulatedTriganleAreas > m_minimumAccumArea)
                {
                    lastCollider = CreateNewCollider();
                    m_tailColliders.Add(lastCollider);
                    UpdateCollider(lastCollider, toPoint, currentPoint);
                    m_acumulatedTriganleAreas = 0.0f;
                }
                else
                {
                    UpdateCollider(lastCollider, fromPoint, currentPoint);
                }
            }
        }

        /// <summary>
        /// Delay between the player being somewhere and the boss reaching that spot; it shrinks
        /// geometrically as hit points are lost.
        /// </summary>
        private float GetCurrentDelayFromPlayer()
        {
            int difficultyLevel = (m_maxHintPoints - m_currentHintPoints);
            return m_delayFromPlayerFlat * Mathf.Pow(m_delayFromPlayerMultiplier, difficultyLevel);
        }

        public float GetTrailLifeTime()
        {
            return c_trailTail.lifeTime;
        }

        /// <summary>
        /// Pooled kill trigger under the boss's parent, 0.035 in radius, handed an action from
        /// RemoveDelayedAction with the current trail lifetime, which is started here.
        /// </summary>
        private KillPlayerCapsuleTrigger CreateNewCollider()
        {
            KillPlayerCapsuleTrigger newCollider = InstancePoolManager<KillPlayerCapsuleTrigger>.Get().GetInstance();
            newCollider.shouldKill = true;
            newCollider.HasSpawnedForEnemyManager(m_gameManagersSet);
            newCollider.SetOwner(this);
            newCollider.transform.parent = this.transform.parent;

            CapsuleCollider capsuleCollider = newCollider.c_capsuleCollider;
            capsuleCollider.radius = 0.035f;
            capsuleCollider.isTrigger = true;
            
            newCollider.RemoveDelayedAction(c_trailTail.lifeTime).Execute();
            return newCollider;
        }

        /// <summary>
        /// Centres the capsule between the two points, points its up axis from toPoint to
        /// fromPoint, and adds a radius at each end so the rounded caps end exactly on the points.
        /// </summary>
        private void UpdateCollider(KillPlayerCapsuleTrigger capsuleCollider, Vector3 fromPoint, Vector3 toPoint)
        {
            Vector3 position = (fromPoint + toPoint) * 0.5f;
            capsuleCollider.transform.position = position;

            Vector3 direction = (fromPoint - toPoint).normalized;
            capsuleCollider.transform.rotation = Quaternion.LookRotation(Vector3.forward, direction);

            capsuleCollider.c_capsuleCollider.height = (fromPoint - toPoint).magnitude + (capsuleCollider.c_capsuleCollider.radius * 2.0f);
        }

        /// <summary>
        /// The loop ends only if each Remove leads to ColliderHasBeenRemoved taking that capsule
        /// out of m_tailColliders.
        /// </summary>
        private void DestroyAllColliders()
        {
            while(m_tailColliders.Count > 0)
            {
                m_tailColliders[0].Remove();
            }
        }

        /// <summary>
        /// Only asks each weak point to shrink away. The entries stay in the list until each weak
        /// point's Remove calls WeakPointHasBeenRemoved.
        /// </summary>
        private void DestroyAllWeakPoints()
        {
            for(int i = 0; i < m_spawnedWeakPoints.Count; i++)
            {
                m_spawnedWeakPoints[i].Disappear();
            }
        }

        /// <summary>
        /// Called by a weak point when a player destroys it. The loss first clears all hazards,
        /// then either starts the death at the weak point or starts recovery with a 1 /
        /// m_maxHintPoints health hit.
        /// </summary>
        public void TriggerLoseHitPoint(PlayerStats playerKiller, FollowerTrailWeakPoint weakPoint)
        {
            m_currentHintPoints--;
            DestroyAllColliders();
            DestroyAllWeakPoints();

            if(m_currentHintPoints <= 0)
            {
                DoDieAnimation(weakPoint.transform.position);
            }
            else
            {
                m_gameManagersSet.soundEffectPlayer.PlaySound(SoundLibrary.EffectList.SnakeDestroyHitPoint, this.gameObject);
                this.Hit(1.0f / m_maxHintPoints, playerKiller, DieCause.Unknown);
                GetReadyForNextHitPoint(weakPoint.transform.position);
            }
        }

        /// <summary>
        /// Intentionally empty, so only the Dying state, through base.Die, ends the boss.
        /// </summary>
        public override void Die(PlayerStats player, int attackID, DieCause dieCause)
        {
        }

        public override void SetColor(Color color)
        {
            base.SetColor(color);
            c_quadrilateral.color = color;
            c_trailTail.SetMaterialColor(color);
            c_tailTriangle.GetComponent<Renderer>().material.color = color;
        }

        public override void Remove()
        {
            base.Remove();
            DestroyAllWeakPoints();
            InstancePoolManager<FollowerTrailBoss>.Get().AddInstanceToPool(this);
        }

        /// <summary>
        /// Editor gizmo showing the queued path as spheres joined by lines, starting from the head.
        /// </summary>
        void OnDrawGizmos()
        {
            Gizmos.color = Color.green;
            Vector3 auxPos = this.transform.position;
            for(int i = 0; i < m_targetPath.Count; i++)
            {
                Gizmos.DrawWireSphere(m_targetPath[i].m_position, 0.1f);
                Gizmos.DrawLine(auxPos, m_targetPath[i].m_position);
                auxPos = m_targetPath[i].m_position;
            }
        }

        /// <summary>
        /// A player touching the tail is spared if it is attacking and a tracked weak point lies
        /// inside half its attack circle's grow limit, scaled by its x scale. That weak point is
        /// killed for it.
        /// </summary>
        public bool ShouldForgivePlayer(PlayerStats noobPlayer)
        {
            if(!noobPlayer.c_attackCircle.IsAttacking())
            {
                return false;
            }

            Vector3 playerPosition = noobPlayer.transform.position;
            // Squared so distances compare without a square root; for example, a grow limit of 1
            // at scale 0.3 gives radius 0.15 and compares against 0.0225.
            float percentageToSquared = Mathf.Pow(noobPlayer.c_attackCircle.growLimit * 0.5f * noobPlayer.transform.localScale.x, 2);
            for(int i = 0; i < m_spawnedWeakPoints.Count; i++)
            {
                Vector3 weakPointPosition = m_spawnedWeakPoints[i].transform.position;

                // The first weak point in range gets Die and true is returned, whatever state that
                // weak point is in.
                if((weakPointPosition - playerPosition).sqrMagnitude < percentageToSquared)
                {
                    m_spawnedWeakPoints[i].Die(noobPlayer, -1, DieCause.Unknown);
                    return true;
                }
            }

            return false;
        }
 
    }
}
