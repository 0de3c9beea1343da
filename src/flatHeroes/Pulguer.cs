/*
 * Drives a small enemy that steers toward the closest player, latches onto the first player it
 * touches, and pulses ever faster until explodeTime, when it kills that player through
 * DieAndRespawn. If the host dies or starts attacking while it is attached, it detaches and flies
 * straight away from the player as a bullet. Its next hit on anything not tagged Player ends it
 * through base.Die and a return to the pool. DoUpdate and OnCollisionEnter advance m_currentState,
 * and Reset restores scale, physics and the Chasing state for reuse.
 */
using UnityEngine;
using lemon.utils;
using lemon;

namespace flatHeroes
{
    public class Pulguer : Enemy
    {
        #region variables
        public float jumpForce = 5;
        public float movementSpeed = 1;
        public float explodeTime = 2;
        public float speedAsBullet = 7;
        enum ePulguerState {Chasing, Attached, BulletForm, BulletAttached};
        ePulguerState m_currentState;
        PlayerStats m_currentTarget;
        float m_attachedTimer;
        /// <summary>
        /// −1 means not yet captured. The first Reset records the x scale and every later Reset
        /// restores it, undoing the pulse's scaling.
        /// </summary>
        private float m_defaultScale = -1;
        private ActionList m_pulseAction;
        #endregion

        #region basic_unity_functions
        public override void Init()
        {

        }

        public override void Reset()
        {
            if(m_defaultScale < 0)
            {
                m_defaultScale = transform.localScale.x;
            }
            // Stops a pulse loop left running from the previous life.
            if(m_pulseAction != null)
            {
                m_pulseAction.Stop();
            }
            GetComponent<Rigidbody>().isKinematic = false;
            GetComponent<Collider>().enabled = true;
            transform.localScale = Vector3.one * m_defaultScale;
            m_currentState = ePulguerState.Chasing;
            m_attachedTimer = 0;
        }

        void DoUpdate()
        {
            switch(m_currentState)
            {
                case ePulguerState.Chasing:
                    if (m_currentTarget == null || !m_currentTarget.IsAlive())
                    {
                        m_currentTarget = FindClosestPlayer();
                    }
                    if (m_currentTarget != null)
                    {
                        Vector3 diff = m_currentTarget.transform.position - transform.position;
                        // diff is not normalized, so the pull grows with distance, but speed is
                        // capped at movementSpeed. With movementSpeed 1, a target 3 units away
                        // adds 3 × dt each update until the cap.
                        GetComponent<Rigidbody>().velocity += diff * movementSpeed * Time.deltaTime;
                        GetComponent<Rigidbody>().velocity = Vector3.ClampMagnitude(GetComponent<Rigidbody>().velocity, movementSpeed);
                    }
                    break;
                case ePulguerState.Attached:
                    m_attachedTimer += Time.deltaTime;
                    // Once the timer reaches explodeTime, the attached target is killed through
                    // its DieAndRespawn.
                    if(m_attachedTimer >= explodeTime)
                    {
                        // Explode
                        if(m_currentTarget != null)
                        {
                            PlayerStats player = m_currentTarget.GetComponent(typeof(PlayerStats)) as PlayerStats;
                            if (player != null)
                            {
                                DieAndRespawn dr = m_currentTarget.GetComponent(typeof(DieAndRespawn)) as DieAndRespawn;
                                dr.Die(player, PlayerStats.KillCause.Attack);
                            }
                        }
                    }
                    // Pulse playback speeds up from 1× to 4× as the timer nears explodeTime, eased
                    // by InSin. Past explodeTime, the Lerp clamps at 4.
                    m_pulseAction.timeFactor = Mathf.Lerp(1, 4, Easings.InterpolateEase(Ease.InSin, m_attachedTimer / explodeTime));
                    // Releases when the host is dead or attacking. It unparents, turns physics
                    // back on and launches away from the player's centre at speedAsBullet.
                    if (!m_currentTarget.IsAlive() || m_currentTarget.c_attackCircle.IsAttacking() )
                    {
                        Vector3 bulletForm = transform.position - m_currentTarget.transform.position;
                        transform.parent = null;
                        m_currentState = ePulguerState.BulletForm;
                        GetComponent<Collider>().enabled = true;
                        GetComponent<Rigidbody>().isKinematic = false;
                        GetComponent<Rigidbody>().velocity = bulletForm.normalized * speedAsBullet;
                    }
                    break;
                case ePulguerState.BulletForm:
                    break;
            }
        }

        protected override Action GetAppearSoundAction()
        {
            return Action.dummy;
        }

        void FixedUpdate()
        {
        }

        void OnCollisionEnter(Collision collision)
        {
            if(collision.contacts.Length > 0)
            {
                switch(m_currentState)
                {
                    case ePulguerState.Chasing:
                        if (collision.collider.CompareTag(PlayerStats.playerTag))
                        {
                            m_currentTarget = collision.collider.GetComponent(typeof(PlayerStats)) as PlayerStats;
                            m_currentState = ePulguerState.Attached;
                            GetComponent<Rigidbody>().velocity = Vector3.zero;
                            // Snaps to the contact point and parents to the player so it rides
                            // along. Physics and collider are turned off while attached.
                            transform.position = collision.contacts[0].point;
                            transform.parent = m_currentTarget.transform;
                            GetComponent<Rigidbody>().isKinematic = true;
                            GetComponent<Collider>().enabled = false;
                            m_pulseAction = new ActionList();
                            // With a scale of 0.2, the loop grows to 0.3 in 0.2 s and shrinks back
                            // in 0.2 s, repeating until stopped.
                            float finalScale = transform.localScale.x;
                            float middleScale = 1.5f * finalScale;
                            m_pulseAction.Add(new ScaleInterpolation(transform, Vector3.one * finalScale, Vector3.one * middleScale, 0.2f, Ease.Explosion));
                            m_pulseAction.Add(new ScaleInterpolation(transform, Vector3.one * middleScale, Vector3.one * finalScale, 0.2f, Ease.InSin));
                            m_pulseAction.SetLooped(true);
                            m_pulseAction.Execute();
                        }
                        break;
                    case ePulguerState.BulletForm:
                        // In bullet form, the first hit on a collider not tagged Player ends it.
                        // Hits on players are ignored.
                        if (collision.collider.tag != "Player")
                        {
                            GetComponent<Rigidbody>().isKinematic = true;
                            GetComponent<Collider>().enabled = false;
                            m_currentState = ePulguerState.BulletAttached;
                            base.Die(m_currentTarget, -1, DieCause.Unknown);
                            Remove();
                        }
                            break;
                }
            }
        }

        public override void Die(PlayerStats player, int attackID, DieCause dieCause)
        {
        }

        public override void Remove()
        {
            InstancePoolManager<Pulguer>.Get().AddInstanceToPool(this);
        }

        void OnDestroy()
        {
            // Stops the looping pulse when the object is destroyed.
            if(m_pulseAction != null) m_pulseAction.Stop();
        }
        #endregion

    }

}
