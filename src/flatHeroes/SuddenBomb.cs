/*
 * Runs a pooled bomb enemy that explodes as soon as it is first updated: its ring fills over
 * m_reactionTime, then a parallel explosion hides the body, expands a child explosion circle,
 * grows the sphere collider's radius from 0 to m_explosionSize and opens a damage window. DoUpdate
 * queues this through TriggerExplosion, copies the growing radius into the collider and calls
 * Remove once every animation has ended. OnTriggerStay hurts players only while m_damageWindow
 * runs.
 */
using UnityEngine;
using System.Collections.Generic;
using lemon;

namespace flatHeroes
{
    public class SuddenBomb : Enemy
    {
        #region STATIC VARIABLES
        public static Event onBeaten = new Event();
        #endregion

        #region PUBLIC VARAIBLES
        public Circle c_circle;
        #endregion

        #region PRIVATE VARIABLES
        //Animation Times
        private float explosionTime = 0.5f;
        private float damageTime = 0.25f;
        /// <summary>
        /// Time the ring takes to fill before the explosion starts.
        /// </summary>
        private float m_reactionTime = 0.3f;


        private SphereCollider c_sphereCollider;

        //Size
        private float m_explosionSize = 2.5f;
        private float m_circleThickness = 0.1f;


        /// <summary>
        /// Reused for each explosion; Set gives it new endpoints and its val drives the collider
        /// radius.
        /// </summary>
        private FloatInterpolation m_explosionScaleInterpolation = new FloatInterpolation(0, 0, 0, Ease.Linear);

        private ActionList m_actionAnimation = new ActionList();
        private ActionParallelList m_explosionAnimation = new ActionParallelList();


        private WaitAction m_damageWindow;
        private Circle m_explosionCircle;

        private enum eState
        {
            Init,
            Exploding,
        }
        private eState m_state = eState.Init;
        #endregion

        #region METHODS

        #region INIT
        /// <summary>
        /// Needs c_circle assigned and a SphereCollider on the object; builds the explosion circle
        /// from the "circle" resource as a child sharing this object's material.
        /// </summary>
        public override void Init()
        {
            c_circle.numSegments = 42;
            c_circle.transform.Rotate(Vector3.forward * 30);

            //size
            c_circle.inRadius = m_explosionSize;
            c_circle.outRadius = m_explosionSize + m_circleThickness;

            c_circle.space = Mathf.PI * 2;
            c_circle.color = color;
            c_circle.Init();

            c_sphereCollider = GetComponent(typeof(SphereCollider)) as SphereCollider;

            m_explosionCircle = Instantiate(Resources.Load("circle", typeof(Circle)), transform.position, Quaternion.identity) as Circle;
            m_explosionCircle.name = "SuddenBombExplosionCircle";
            m_explosionCircle.transform.position = transform.position;
            m_explosionCircle.transform.parent = transform;
            m_explosionCircle.GetComponent<Renderer>().material = GetComponent<Renderer>().material;
            m_explosionCircle.space = 0;
            m_explosionCircle.numSegments = 42;
            m_explosionCircle.Init();
            m_explosionCircle.color = color;
            m_damageWindow = new WaitAction(damageTime);

            base.Init();
        }
        #endregion

        /// <summary>
        /// Readies a pooled instance: the explosion circle back to scale 5 with zero radius, the
        /// ring at full size, and the body renderer, hidden by the last explosion, turned back on.
        /// </summary>
        public override void Reset()
        {
            m_state = eState.Init;

            if (c_sphereCollider != null)
            {
                c_sphereCollider.radius = m_explosionSize;
            }
            
            m_explosionScaleInterpolation.Stop();

            m_actionAnimation.Stop();

            if (m_explosionCircle != null)
            {
                // Because of scale 5, TriggerExplosion divides sizes by localScale.x: 2.5 / 5 =
                // 0.5 local units gives a 2.5 world radius.
                m_explosionCircle.transform.localScale = (Vector3.one * 5);
                m_explosionCircle.Expand().Stop();
                m_explosionCircle.inRadius = 0;
                m_explosionCircle.outRadius = 0;
            }

            c_circle.inRadius = m_explosionSize;
            c_circle.outRadius = m_explosionSize + m_circleThickness;
            c_circle.space = Mathf.PI * 2;

            c_circle.Init();
            GetComponent<Renderer>().enabled = true;
        }

        protected override Action GetAppearSoundAction()
        {
            return Action.dummy;
        }

        /// <summary>
        /// Must be called every frame; the Init state runs once and sets off the explosion at once.
        /// </summary>
        public void DoUpdate()
        {
            BasicUpdate();

            if (m_hideAction.IsActive() )
            {
                return;
            }

            switch (m_state)
            {
                case eState.Init:
                    TriggerExplosion();
                    m_state = eState.Exploding;
                    break;

                case eState.Exploding:
                    // While the interpolation runs the collider follows its value; after that the
                    // bomb waits for the rest of the animation and then removes itself.
                    if (m_explosionScaleInterpolation.IsActive())
                    {
                        c_sphereCollider.radius = m_explosionScaleInterpolation.val;
                    }
                    else
                    {
                        if (!m_actionAnimation.IsActive())
                        {
                            Remove();
                        }
                    }

                    break;
            }
        }

        /// <summary>
        /// Players inside are hit only while m_damageWindow runs, and a chunk reaction centred on
        /// the bomb then acts on them.
        /// </summary>
        void OnTriggerStay(Collider collider)
        {
            if (m_damageWindow.isActive)
            {
                if (collider.CompareTag(PlayerStats.playerTag))
                {
                    PlayerStats player = (collider.GetComponent(typeof(PlayerStats)) as PlayerStats);
                    if (player.IsAlive())
                    {
                        player.Hit(PlayerStats.KillCause.Attack);

                        new PlayerChunkExplosionReaction(player, transform.position, 6f, m_explosionSize).Execute();
                    }
                }
            }
        }

        /// <summary>
        /// m_actionAnimation runs the ring fill first, then the explosion list, whose parts start
        /// together: renderer off after 0.25 s, the circle expanding over 0.5 s, collider radius 0
        /// to 2.5 over 0.35 s, the 0.25 s damage window and a chunk reaction.
        /// </summary>
        void TriggerExplosion()
        {
            color = color;

            m_explosionScaleInterpolation.Set(0, m_explosionSize, explosionTime * 0.7f, Ease.Explosion);

            m_gameManagersSet.soundEffectPlayer.PlaySound(SoundLibrary.EffectList.SuddenBombMiniBombExploplode, gameObject);

            m_explosionAnimation.Clear();
            m_explosionAnimation.Add(new DelayedAction(new ActivateRenderer(GetComponent<Renderer>(), false), explosionTime * 0.5f));
            m_explosionAnimation.Add(m_explosionCircle.Expand(m_explosionSize / m_explosionCircle.transform.localScale.x, explosionTime, 1.5f, 0.15f, Ease.Explosion));
            m_explosionAnimation.Add(m_explosionScaleInterpolation);
            m_explosionAnimation.Add(m_damageWindow);
            m_explosionAnimation.Add(new PlayerChunkExplosionReaction(transform.position, 6f, m_explosionSize / m_explosionCircle.transform.localScale.x));

            m_actionAnimation.Clear();
            m_actionAnimation.Add(c_circle.AutoFill(m_reactionTime));
            m_actionAnimation.Add(m_explosionAnimation);
            m_actionAnimation.Execute();
        }

        /// <summary>
        /// Left empty so outside kill requests do nothing; the bomb ends only through Remove in
        /// DoUpdate.
        /// </summary>
        public override void Die(PlayerStats player, int attackID, DieCause dieCause)
        {
        }

        /// <summary>
        /// Colours the ring, the explosion circle once it exists, and the body material.
        /// </summary>
        public override void SetColor(Color color)
        {
            base.SetColor(color);
            c_circle.color = color;

            if (m_explosionCircle != null)
            {
                m_explosionCircle.color = color;
            }

            GetComponent<Renderer>().material.color = color;
        }

        /// <summary>
        /// After base cleanup the instance goes back into the SuddenBomb pool for reuse.
        /// </summary>
        public override void Remove()
        {
            base.Remove();

            InstancePoolManager<SuddenBomb>.Get().AddInstanceToPool(this); 
        }
        #endregion
    }
}
