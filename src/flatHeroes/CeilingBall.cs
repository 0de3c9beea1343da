/*
 * CeilingBall is a pooled enemy drawn as a six-segment Circle that grows in and then releases
 * waves of mini arrows laid out on a subdivided hexagon of triangles. DoUpdate drives a state
 * machine from Init to Idle to Dying, and each stage runs its timed work through the shared
 * m_actionAnimation list. Idle starts a new wave whenever that list finishes. Every spawned arrow
 * is recorded in m_spawnedMiniArrows so Die can destroy them all. Reset clears that list and
 * re-enables the renderer and collider for reuse after Remove pools the instance.
 */
using System.Collections.Generic;
using UnityEngine;

using lemon;

namespace flatHeroes
{
    public class CeilingBall : Enemy
    {
        private Circle c_circle;
        private SphereCollider m_myCollider;
        private int m_wallLayer;
        private int m_platformLayer;

        private enum eState
        {
            Init,
            Idle,
            Dying
        }
        private eState m_state;

        private float m_defaultScale = 0.3f;
        private ActionParallelList m_actionAnimation = new ActionParallelList();

        private List<MiniArrow> m_spawnedMiniArrows = new List<MiniArrow>();
        
        /// <summary>
        /// The recursion uses its own tesselation parameter, which SetupHiveSpawning sets, so this
        /// field does not control the layout.
        /// </summary>
        int tesselation = 1;  // 1, 2, 4
        float m_miniArrowsSpacing = 0.15f;

        // hidden variables
        float m_miniArrowsSpawnTotalDelay = 0.8f;
        float m_miniArrowsDelayBetweenWaves = 9f;
        
        public override void Init()
        {			
		    // Layers are stored as one-bit masks, the form physics queries take, not as raw layer
		    // indices.
		    m_wallLayer = 1 << LayerMask.NameToLayer("WallLayer");
		    m_platformLayer = 1 << LayerMask.NameToLayer("PlatformLayer");

            c_circle = gameObject.AddComponent<Circle>();
            // Six segments match the six sectors that SetupHiveSpawning fills with arrows.
            c_circle.numSegments = 6;
            c_circle.inRadius = 0;
            c_circle.outRadius = m_defaultScale;
            c_circle.space = 0;
            c_circle.Init();

            m_explosionScaleMinDelay = 0.4f;
            m_explosionScaleMaxDelay = 0.7f;
            m_explosionScaleMinTime = 0.8f;
            m_explosionScaleMinTime = 1.2f;

            InitEnemyExplosion(1);

            base.Init();
        }

        public override void Reset()
        {
            base.Reset();

            m_state = eState.Init;

            // An outRadius of 0 keeps the shape invisible until the Init-state ExpandCircleAction
            // grows it to m_defaultScale.
            if (c_circle != null)
            {
                c_circle.inRadius = 0;
                c_circle.outRadius = 0;
                c_circle.space = 0;
                c_circle.Init();
            }

            m_spawnedMiniArrows.Clear();

            // DoUpdate (Idle) and Reset both use this cached collider, so Reset must run before
            // the first DoUpdate.
            m_myCollider = GetComponent<SphereCollider>();
            GetComponent<Renderer>().enabled = true;
            m_myCollider.enabled = true;
        }

        public override bool OnSpawn(float spawnedWithDelay)
        {
            transform.rotation = Quaternion.identity;
            return base.OnSpawn(spawnedWithDelay);
        }

        protected override Action GetAppearSoundAction()
        {
            return Action.dummy;
        }

        public void DoUpdate()
        {
            BasicUpdate();

            // While the hide action runs, BasicUpdate still executes but the state machine is
            // frozen.
            if (m_hideAction.IsActive())
            {
                return;
            }

            switch (m_state)
            {
                case eState.Init:
                    if (c_circle != null)
                    {
                        color = StyleManager.currentPalette.special;

                        m_actionAnimation.Clear();
                        m_actionAnimation.Add(GetAnticipationAction());
                        // The list runs its children in parallel, so this expansion starts 0.55 s
                        // after the anticipation begins. The following WaitAction only sets a
                        // minimum length for the list.
                        m_actionAnimation.AddWithDelay(new Circle.ExpandCircleAction
                            (c_circle, 0, 0, 0, m_defaultScale, 0.7f, 1f, 0f, Ease.OutBack),
                            m_anticipationDuration + 0.55f);
                        m_actionAnimation.Add(new WaitAction(m_anticipationDuration + 0.5f));
                        m_actionAnimation.Execute();

                        // Idle is entered at once, and it only syncs the collider radius until
                        // this intro list finishes.
                        m_state = eState.Idle;

                        transform.rotation = Quaternion.identity;  // just in case
                    }
                    break;

                case eState.Idle:
                    // The parallel WaitAction of 9 + 0.8 = 9.8 s keeps the list active, so a new
                    // wave can start at most once every 9.8 s.
                    if (!m_actionAnimation.isActive)
                    {
                        m_actionAnimation.Clear();
                        m_actionAnimation.Add(SetupHiveSpawning());
                        m_actionAnimation.Add(new WaitAction(m_miniArrowsDelayBetweenWaves + m_miniArrowsSpawnTotalDelay));
                        m_actionAnimation.Execute();
                    }
                    else
                    {
                        // Since order of the managers in time matters (preexplosion, pickups and this)
                        // this should be at the end of the update cycle
                        m_myCollider.radius = c_circle.outRadius;
                    }
                    break;

                case eState.Dying:
                    // Remove runs only after the explosion queued in Die has finished playing.
                    if (! m_actionAnimation.IsActive())
                    {
                        Remove();
                    }
                    break;
            }
        }

        private Action SetupHiveSpawning()
        {
            ActionParallelList a = new ActionParallelList();

            float radius = c_circle.outRadius;
            // 0.577 is about 1/√3. For radius 0.3 the side is about 0.173, and each sector seed
            // sits 0.3 − 0.043 = 0.257 from the centre.
            float triangleSide = radius * 0.577f;

            for (int i = 0; i < 6; i ++)
            {
                // Half steps place seeds on the sector bisectors, for example i = 0 gives π/6.
                // Because Sin feeds x and Cos feeds y, angles run clockwise from +y.
                float angle = (i + 0.5f) / 6 * Mathf.PI * 2;
                Vector3 p = transform.position +
                    new Vector3(Mathf.Sin(angle), Mathf.Cos(angle)) * (radius - triangleSide * 0.25f);
                // Tesselation 1 splits each sector once into four level-0 triangles, so one wave
                // spawns 6 × 4 = 24 arrows. Each arrow is pointed back toward the centre.
                a.Add(SpawnHiveSubTriangle(p, transform.position - p, radius, 1f, 1));
            }

            return a;
        }

        private Action SpawnHiveSubTriangle(Vector3 position, Vector3 direction, float radius, float extraDelay, int tesselation)
        {
            float triangleSide = radius * 0.577f;

            // These are child offsets and facings in a local frame where +y is the parent
            // direction. Rot maps them into world space.
            Vector3[] dir = new Vector3[]
            {
                new Vector3(radius * 0.125f, triangleSide * 0.375f, 0),
                new Vector3(-radius * 0.125f, triangleSide * 0.375f, 0),
                new Vector3(0f, triangleSide * 0.75f, 0f),
                new Vector3(0f, triangleSide * 0.75f, 0f)
            };

            Vector3[] ndir = new Vector3[]
            {
                new Vector3(0.87f, -0.5f, 0),
                new Vector3(-0.87f, -0.5f, 0),
                new Vector3(0f, -1f, 0f),
                new Vector3(0f, 1f, 0f)
            };

            // The rotation is about z only, turning local up onto the given direction.
            Quaternion rot = Quaternion.LookRotation(Vector3.forward, direction);

            ActionParallelList triangle = new ActionParallelList();

            // This is the squared distance from the centre over the squared radius. Example: a
            // ratio of 0.25 with random 1 starts the spawn after 0.25 × 0.8 = 0.2 s, with
            // initDelay = extraDelay + 0.75 × 0.8 × 2 = extraDelay + 1.2.
            float distToCenterRatio = (this.transform.position - position).sqrMagnitude / (c_circle.outRadius * c_circle.outRadius);

            // hardcoded max miniArrowsSpawnTotalDelay and delayBetweenWaves should be match
            //  ( tesselation ^ 2 * miniArrowsSpawnTotalDelay * 2 < delayBetweenWaves )
            if (tesselation == 0)
            {
                float random = UnityEngine.Random.Range(0.5f, 1.5f);
                triangle.AddWithDelay(new SpawnMiniArrowAction(this, position, direction,
                    extraDelay + (1f - distToCenterRatio) * m_miniArrowsSpawnTotalDelay * 2 * random ),
                    distToCenterRatio * m_miniArrowsSpawnTotalDelay * random);
            }
            else
            {
                for (int i = 0; i < 4; i ++)
                {
                    // Each level halves the radius, adds 0.3 s of extraDelay per child index and
                    // lowers tesselation until 0 stops the recursion. From the top-level 1 s,
                    // child 2 gets 1.6 s.
                    triangle.Add(SpawnHiveSubTriangle(position + rot * dir[i], rot * ndir[i], radius * 0.5f, extraDelay + i * 0.30f, tesselation - 1));
                }
            }
            
            return triangle;
        }

        /// <summary>
        /// Spawns one arrow on start, then grows it and pushes it outward after a delay that scales
        /// with initDelay.
        /// </summary>
        protected class SpawnMiniArrowAction : ActionParallelList
        {
            CeilingBall m_owner;
            MiniArrow m_spawnedArrow;
            Vector3 m_position;
            Vector3 m_direction;
            float m_initDelay;
            bool m_ownerSet = false;

            public SpawnMiniArrowAction(CeilingBall owner, Vector3 position, Vector3 direction, float initDelay)
            {
                m_owner = owner;
                m_position = position;
                m_direction = direction;
                m_initDelay = initDelay;
            }

            protected override void OnStart()
            {
                // A null arrow, returned while enemies hide, leaves this list with no children.
                m_spawnedArrow = m_owner.SpawnMiniArrow(m_position, m_direction);

                if (m_spawnedArrow != null)
                {
                    m_spawnedArrow.transform.localScale = Vector3.one * (MiniArrow.defaultScale * 0.9f);
                    Vector3 speed = m_position - m_owner.transform.position;
                    // Both children fire after 0.7 × initDelay. The push speed is 1.5 / initDelay,
                    // so with initDelay 2.8 the arrow gets 0.54 along the outward line from the
                    // owner after 1.96 s.
                    AddWithDelay(new ScaleInterpolation(m_spawnedArrow.transform, MiniArrow.defaultScale, 0.1f,
                        Ease.OutBackStrong), m_initDelay * 0.7f);
                    AddWithDelay(new AddVelocityAction(m_spawnedArrow.GetComponent<Rigidbody>(),
                       speed.normalized * 1.5f / m_initDelay), m_initDelay * 0.7f);
                }

                // The children are added before base.OnStart, so they are already in the list when
                // it starts.
                base.OnStart();
            }

            protected override ActionStatus Step()
            {
                // SetOwner runs once, on the first Step that has an arrow, and m_ownerSet guards
                // against repeats. It passes 0.4 × initDelay.
                if (! m_ownerSet && m_spawnedArrow != null)
                {
                    m_spawnedArrow.SetOwner(m_owner, m_initDelay * 0.4f);
                    m_ownerSet = true;
                }

                return base.Step();
            }
        }

        MiniArrow SpawnMiniArrow(Vector3 position, Vector3 upVector)
        {
            // Returning null here is what makes SpawnMiniArrowAction skip its scaling and velocity
            // steps.
            if (EnemyManager.HideAllAction.s_areEnemiesHiding)
                return null;

            MiniArrow spawnedArrow = InstancePoolManager<MiniArrow>.Get().GetInstance();

            spawnedArrow.HasSpawnedForEnemyManager(m_gameManagersSet);

            // The arrow is placed 0.01 toward negative z from the spawn point and faces upVector.
            spawnedArrow.transform.position = position - Vector3.forward * 0.01f;
            spawnedArrow.transform.rotation = Quaternion.LookRotation(Vector3.forward, upVector);

            // Tracking the arrow lets Die remove it even though it came from a shared pool.
            m_spawnedMiniArrows.Add(spawnedArrow);
            return spawnedArrow;
        }

        public override void Die(PlayerStats player, int attackID, Enemy.DieCause dieCause)
        {
            if (m_hideAction.IsActive())
                return;

            // to avoid being destroyed by powerups, etc, when in spawning stage
            if (m_state != eState.Idle || timeAlive < 1f)
            {
                return;
            }

            // The cause is always reported as Unknown, whatever was passed in.
            base.Die(player, attackID, DieCause.Unknown);

            Vector3 mPos = transform.position;
            Vector3 pAddSpeed = Vector3.zero;
            float explosionSpeed = 2f;

            // A player kill moves the blast centre 10% of the way toward the player, raises its
            // speed from 2 to 7 and adds 30% of the player's velocity.
            if (player != null)
            {
                pAddSpeed = player.GetComponent<Rigidbody>().velocity * 0.3f;
                mPos = Vector3.Lerp(player.transform.position, transform.position, 0.9f);
                explosionSpeed = 7f;
            }

            for (int i = 0; i < m_spawnedMiniArrows.Count; i ++)
            {
                m_spawnedMiniArrows[i].DieOrRemove();
            }
            m_spawnedMiniArrows.Clear();

            new ShakeCameraAction(0.2f, 10f, 0.1f).Execute();

            // Stopping the list cancels any pending wave, so no arrows spawn after this point.
            m_actionAnimation.Stop();
            m_actionAnimation.Clear();
            m_actionAnimation.Add(EnemyExplosionAction(mPos, explosionSpeed, pAddSpeed));
            m_actionAnimation.Execute();
            
            m_state = eState.Dying;

            // The ball is hidden and no longer collides while the explosion plays, before Dying
            // calls Remove.
            GetComponent<Renderer>().enabled = false;
            GetComponent<Collider>().enabled = false;
        }

        public bool IsReplaying()
        {
            return replayableEnemy != null && replayableEnemy.IsReplaying();
        }

        public override void SetColor(Color color)
        {
            base.SetColor(color);

            if (c_circle != null)
            {
                // The circle always takes the palette's special colour, ignoring the colour passed
                // in.
                c_circle.color = StyleManager.currentPalette.special;
            }
        }

        public override float GetAwesomeScore()
        {
            // After 3 s alive, the score is a flat 3.
            if (timeAlive > 3f)
                return 3f;

            return base.GetAwesomeScore();
        }

        public override void Remove()
        {
            base.Remove();
            // The pooled instance is reused only after Reset restores its state.
            InstancePoolManager<CeilingBall>.Get().AddInstanceToPool(this);
        }        
    }
}
