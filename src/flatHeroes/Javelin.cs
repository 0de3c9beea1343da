/*
 * Runs a wall-to-wall dashing enemy that is driven by calls to DoUpdate each frame. On spawn,
 * ComputeDashPoint snaps the javelin back to the surface behind it and stores the surface ahead as
 * the dash end. DoUpdate then steps a state machine: it plays a path-preview trail, waits until a
 * forward ray sees a player, dashes to the end point, and explodes and returns itself to the pool.
 * The preview trail lives on a separate GameObject that is created in Init and kept in step with
 * the javelin by OnEnable, OnDisable, SetupHideAction and Reset. While the javelin is not dying,
 * rays swept between the last and current positions kill any player crossed.
 */
using lemon;
using System.Collections.Generic;
using UnityEngine;

namespace flatHeroes
{
    public class Javelin : Enemy
    {
        /// <summary>
        /// Bit masks (1 &lt;&lt; layer index) for raycasts, combined with | when several layers
        /// count.
        /// </summary>
        int m_playerLayer;
        int m_wallLayer;
        int m_platformLayer;

        /// <summary>
        /// The usual order is ShowingPath, then Waiting, then Dashing, then Dying; Reset returns
        /// the machine to ShowingPath.
        /// </summary>
        enum State
        {
            ShowingPath,
            Waiting,
            Dashing,
            Dying
        }
        State m_state;

        /// <summary>
        /// Seconds waited after spotting a player before the dash movement starts.
        /// </summary>
        float m_reactionTime = 0.1f;
        /// <summary>
        /// The dash lasts distance / m_speed; 8 units gives 0.16 after the reaction wait.
        /// </summary>
        float m_speed = 50;

        ActionList m_dashingAction = new ActionList();
        ActionParallelList m_dyingAction;

        public Material pathPreviewMaterial;
        public Material pathPreviewMaterialActive;
        float pathPreviewWidth = 0.03f;
        /// <summary>
        /// The preview runs over the same path in distance / pathPreviewSpeed; 8 units gives 0.1.
        /// </summary>
        float pathPreviewSpeed = 80;
        ActionList m_pathPreviewAction = new ActionList();

        GameObject m_pathPreviewer;
        TrailTail m_pathPreviewerTrail;

        PlayerStats m_currentTarget;
        /// <summary>
        /// Previous frame's position, the start of each swept hit ray.
        /// </summary>
        Vector3 m_lastPos;
        Vector3 m_endDashPoint;

        public override void Init()
        {
            m_playerLayer = 1 << LayerMask.NameToLayer("Player");
            m_wallLayer = 1 << LayerMask.NameToLayer("WallLayer");
            m_platformLayer = 1 << LayerMask.NameToLayer("PlatformLayer");

            m_dyingAction = new ActionParallelList();
            m_dyingAction.name = "javelin die action";

            // The previewer is a standalone object, so its active state is mirrored by hand in
            // OnEnable and OnDisable.
            m_pathPreviewer = new GameObject("PathPreviewer (Javelin)");
            m_pathPreviewerTrail = m_pathPreviewer.AddComponent(typeof(TrailTail)) as TrailTail;
            m_pathPreviewerTrail.SetMaterial(pathPreviewMaterial);
            m_pathPreviewerTrail.lifeTime = 60;
            m_pathPreviewerTrail.startOn = false;
            m_pathPreviewerTrail.trailDirection = Vector3.up;
            // One width entry gives the preview trail a single constant width.
            m_pathPreviewerTrail.trailWidths = new float[1];
            m_pathPreviewerTrail.trailWidths[0] = pathPreviewWidth;
            m_pathPreviewerTrail.ClearTrail();
            m_pathPreviewerTrail.StopEmitting();

            InitEnemyExplosion(1);

            base.Init();
        }

        public override void Reset()
        {
            // Restores a pooled instance for reuse. Dying disabled the renderer and dashing
            // switched the trail to the active material, so both are set back here.
            base.Reset();

            m_state = State.ShowingPath;

            GetComponent<Renderer>().enabled = true;

            m_dashingAction.Stop();
            m_pathPreviewAction.Stop();

            m_currentTarget = null;

            // The trail exists only once Init has created it.
            if (m_pathPreviewerTrail != null)
            {
                m_pathPreviewerTrail.SetMaterial(pathPreviewMaterial);
                m_pathPreviewerTrail.ClearTrail();
                m_pathPreviewerTrail.StopEmitting();
            }
        }

        override public bool OnSpawn(float spawnedWithDelay)
        {
            // This moves the transform to the back surface, so m_lastPos is taken after it and the
            // first sweep does not span the jump.
            ComputeDashPoint();
            m_lastPos = transform.position;

            return base.OnSpawn(spawnedWithDelay);
        }

        public void DoUpdate()
        {
            // While the hide action runs, no state logic or hit sweep happens.
            BasicUpdate();

            if (m_hideAction.IsActive())
            {
                return;
            }

            switch(m_state)
            {
                // The preview is started only once; Waiting then holds until the preview action
                // ends.
                case State.ShowingPath:
                {
                    ShowPathPreview();
                    m_state = State.Waiting;
                }
                break;

                case State.Waiting:
                {
                    ProcessWaiting();
                }
                break;

                case State.Dashing:
                {
                    ProcessDashing();
                }
                break;

                case State.Dying:
                {
                    if(!m_dyingAction.IsActive())
                    {
                        Remove();
                    }
                }
                break;
            }

            if (m_state != State.Dying)
            {
                // Sweeping from the last position to the current one catches players passed
                // between frames at dash speed; a ray with zero length hits nothing.
                Vector3 rayDir = transform.position-m_lastPos;
                float distance = rayDir.magnitude;
                CastRays(rayDir, distance);

                m_lastPos = transform.position;
            }
        }

        protected override Action GetAppearSoundAction()
        {
            return Action.dummy;
        }

        void ProcessWaiting()
        {
            RaycastHit hit;
            // Waiting needs no target yet and a finished preview. Walls and platforms are in the
            // mask, so a surface in front of the player blocks the sight line: only a first hit
            // that is tagged as a player starts the dash.
            if (m_currentTarget == null && !m_pathPreviewAction.IsActive() && Physics.Raycast(transform.position, transform.up, out hit, Mathf.Infinity, m_playerLayer | m_wallLayer | m_platformLayer))
            {
                if(hit.collider.CompareTag(PlayerStats.playerTag))
                {
                    m_currentTarget = hit.collider.GetComponent<PlayerStats>();
                    StartDashing();
                }
            }
        }

        void OnDisable()
        {
            if(m_pathPreviewer != null)
            {
                m_pathPreviewer.SetActive(false);
            }
        }

        void OnEnable()
        {
            if (m_pathPreviewer != null)
            {
                m_pathPreviewer.SetActive(true);
            }
        }

        /// <summary>
        /// Stops the dash, dying and preview sequences before running the base hide and a 0.1 trail
        /// fade together, so no earlier sequence keeps moving objects during the hide.
        /// </summary>
        protected override Action SetupHideAction()
        {
            ActionParallelList parallel = new ActionParallelList();
            parallel.Add(base.SetupHideAction());
            parallel.Add(m_pathPreviewerTrail.GenerateHideTrailTail(0.1f));

            ActionList actionList = new ActionList();
            actionList.Add(new StopAction(m_dashingAction));
            actionList.Add(new StopAction(m_dyingAction));
            actionList.Add(new StopAction(m_pathPreviewAction));
            actionList.Add(parallel);

            return actionList;
        }

        /// <summary>
        /// Returns false and logs an error unless surfaces are found both behind and ahead along
        /// transform.up. Example: at (0,0) with up (0,1) and walls at y=-3 and y=5, the javelin
        /// moves to (0,-3) and the end point is (0,5). The forward ray starts from the original
        /// position, before the move.
        /// </summary>
        bool ComputeDashPoint()
        {
            // The masks are set here as well as in Init, so this method does not depend on Init
            // having run first.
            m_playerLayer = 1 << LayerMask.NameToLayer("Player");
            m_wallLayer = 1 << LayerMask.NameToLayer("WallLayer");
            m_platformLayer = 1 << LayerMask.NameToLayer("PlatformLayer");

            RaycastHit hit;

            Vector3 backPoint = transform.position;

            if (Physics.Raycast(transform.position, -transform.up, out hit, Mathf.Infinity, m_wallLayer | m_platformLayer))
            {
                backPoint = hit.point;

                if (Physics.Raycast(transform.position, transform.up, out hit, Mathf.Infinity, m_wallLayer | m_platformLayer))
                {
                    m_endDashPoint = hit.point;
                    transform.position = backPoint;
                    return true;
                }
            }

            Debug.LogError("Javelins are meant to be inside the scenario!");
            return false;
        }

        /// <summary>
        /// Builds and starts a sequence. It places the previewer at the javelin, turns it toward
        /// transform.up over 0.03, starts the trail, moves it to the end point and stops emitting,
        /// which leaves a line that marks the path.
        /// </summary>
        void ShowPathPreview()
        {
            Quaternion lookAt = Quaternion.LookRotation(Vector3.forward, transform.up);

            m_pathPreviewAction.Clear();

            m_pathPreviewAction.Add(new SetPositionAction(m_pathPreviewer.transform, transform.position, false));

            m_pathPreviewAction.Add(new RotationInterpolation(m_pathPreviewer.transform, transform.rotation, lookAt, 0.03f, Ease.InOutSin));

            m_pathPreviewAction.Add(m_pathPreviewerTrail.ShowTrailTail());

            float distance = Vector3.Distance(transform.position, m_endDashPoint);
            PositionInterpolation positionInterpolation = new PositionInterpolation(m_pathPreviewer.transform, transform.position, m_endDashPoint, distance/pathPreviewSpeed, Ease.InOutSin);
            positionInterpolation.SetLocal(false);

            m_pathPreviewAction.Add(positionInterpolation);
            m_pathPreviewAction.Add(new StopTrailTail(m_pathPreviewerTrail, false));

            m_pathPreviewAction.Execute();
        }

        /// <summary>
        /// Queues the reaction wait, the move to the end point and a trail fade, then starts them.
        /// ProcessDashing calls Die once this sequence is no longer active.
        /// </summary>
        void StartDashing()
        {
            m_state = State.Dashing;

            m_dashingAction.Clear();

            m_dashingAction.Add(new WaitAction(m_reactionTime));

            float distance = Vector3.Distance(transform.position, m_endDashPoint);
            float duration = distance/m_speed;
            PositionInterpolation positionInterpolation = new PositionInterpolation(transform, transform.position, m_endDashPoint, duration, Ease.InOutSin);
            positionInterpolation.SetLocal(false);

            m_dashingAction.Add(positionInterpolation);

            m_dashingAction.Add(m_pathPreviewerTrail.GenerateHideTrailTail(0.1f));

            m_dashingAction.Execute();

            // Resets the sweep start so the next CastRays covers only the dash movement.
            m_lastPos = transform.position;

            m_pathPreviewerTrail.SetMaterial(pathPreviewMaterialActive);
        }

        void ProcessDashing()
        {
            if(!m_dashingAction.IsActive())
            {
                Die(null, -1, DieCause.Unknown);
            }
        }

        /// <summary>
        /// RaycastAll has no layer mask here; ProcessCollision keeps only hits that are tagged as a
        /// player.
        /// </summary>
        void CastRays(Vector3 rayDir, float distance)
        {
            RaycastHit[] hitList = Physics.RaycastAll(m_lastPos, rayDir, distance);

            for(int i = 0; i < hitList.Length; i++)
            {
                ProcessCollision(hitList[i].collider, hitList[i].point);
            }
        }

        void ProcessCollision(Collider collider, Vector3 collisionPoint)
        {
            if (collider.CompareTag(PlayerStats.playerTag))
            {
                m_currentTarget = collider.GetComponent(typeof(PlayerStats)) as PlayerStats;

                // Assumes every player-tagged collider also has PlayerStats and DieAndRespawn.
                DieAndRespawn dieAndRespawn = m_currentTarget.GetComponent(typeof(DieAndRespawn)) as DieAndRespawn;
                dieAndRespawn.Die(m_currentTarget, PlayerStats.KillCause.Attack);
            }
        }

        /// <summary>
        /// Ignored while hiding or already dying. The incoming cause is replaced with Unknown.
        /// </summary>
        public override void Die(PlayerStats player, int attackID, DieCause dieCause)
        {
            if(m_hideAction.IsActive())
            {
                return;
            }

            if(m_state == State.Dying)
            {
                return;
            }

            base.Die(player, attackID, DieCause.Unknown);

            m_state = State.Dying;

            m_dashingAction.Stop();
            m_pathPreviewAction.Stop();

            // A finished dash passes a null player, so the explosion centres on the javelin with
            // force 0; a killing player supplies their position and force 5.
            Vector3 playerPos = transform.position;
            float playerForce = 0;
            if (player != null)
            {
                playerPos = player.transform.position;
                playerForce = 5;
            }

            m_dyingAction.Clear();
            m_dyingAction.Add(m_pathPreviewerTrail.GenerateHideTrailTail(0.1f));
            m_dyingAction.Add(EnemyExplosionAction(playerPos, playerForce));
            m_dyingAction.Add(new ActivateRenderer(GetComponent<Renderer>(), false));
            m_dyingAction.Execute();
        }

        public override void SetColor(Color color)
        {
            base.SetColor(color);

            GetComponent<Renderer>().material.color = color;

            // The idle preview uses the enemy colour at alpha 0.2, and the active dash trail uses
            // it fully opaque.
            pathPreviewMaterial.color = new Color(color.r, color.g, color.b, 0.2f);
            pathPreviewMaterialActive.color = color;

            m_pathPreviewerTrail.SetMaterialColor(pathPreviewMaterial.color);
        }

        override public void Remove()
        {
            base.Remove();
            // Returns this instance to the Javelin pool, where Reset prepares it for reuse.
            InstancePoolManager<Javelin>.Get().AddInstanceToPool(this);
        }
    }
}
