/*
 * Spawns a six-segment blade that grows out of its platform, moves above it, and then orbits the
 * platform centre, starting a short injection on the first player it touches while orbiting.
 * DoUpdate moves eRotorState from Init through Appearing to Rotating. The injection ends in
 * OnInjectionEnd, which calls Die, and the Dying state polls the death animation until Remove
 * returns the rotor to its pool. Reset shrinks the circle to zero radius, so it stays invisible
 * until the next appear animation grows it.
 */
using UnityEngine;
using System.Collections.Generic;
using lemon.utils;
using lemon;

namespace flatHeroes
{
    public class Rotor : EnemyOnPlatform
    {
        #region input
        public Circle c_circle;
        public float angularVelocity = 10;
        public float distanceToPlatform = .1f;
        public float rotorScale = .15f;
        public float injectionTime = 0.05f;
        #endregion
        #region private
        private enum eRotorState { Init, Appearing, Rotating, Injection, Dying};
        private eRotorState m_currentState;
        private ActionParallelList m_appearAnimation = new ActionParallelList();
        private ActionParallelList m_dyingAnimation = new ActionParallelList();
        #endregion
        #region methods
        public override void Init()
        {
            // Six segments from inner radius 0, with an outer radius of twice rotorScale, so 0.3
            // by default.
            c_circle.numSegments = 6;
            c_circle.inRadius = 0;
            c_circle.outRadius = rotorScale * 2;
            c_circle.Init();
            InitEnemyExplosion(0);
            base.Init();
        }

        public override void Reset()
        {
            c_circle.inRadius = 0;
            c_circle.outRadius = 0;
            c_circle.Init();
            m_currentState = eRotorState.Init;
            if (m_appearAnimation != null)
            {
                m_appearAnimation.Stop();
            }
            GetComponent<Renderer>().enabled = true;

            base.Reset();
        }

        protected override Action GetAppearSoundAction()
        {
            return Action.dummy;
        }

        public void DoUpdate()
        {
            BasicUpdate();
            if (m_hideAction.IsActive()) return;
            switch (m_currentState)
            {
                case eRotorState.Init:
                    // Half the larger of the platform's x and y scale, plus the gap. A platform
                    // scaled (2, 0.2) puts the rotor 1 + 0.1 = 1.1 above its centre along its up
                    // axis.
                    float platformScaleX = 0.5f * Mathf.Max(m_myPlatform.transform.localScale.x, m_myPlatform.transform.localScale.y);
                    Vector3 rotorTarget = m_myPlatform.transform.position + m_myPlatform.transform.up * (platformScaleX + distanceToPlatform);
                    m_appearAnimation.Clear();
                    m_appearAnimation.Add(c_circle.Expand(0, rotorScale * 2, 0.3f, 0, 0, Ease.Explosion));
                    // Moves in world space from the platform centre while the circle expands, both
                    // over 0.3 s.
                    PositionInterpolation positionInterpolation = new PositionInterpolation(transform, m_myPlatform.transform.position, rotorTarget, 0.3f, Ease.Explosion);
                    positionInterpolation.SetLocal(false);
                    m_appearAnimation.Add(positionInterpolation);
                    m_appearAnimation.Execute();
                    m_currentState = eRotorState.Appearing;
                    break;
                case eRotorState.Appearing:
                    if(!m_appearAnimation.IsActive()) m_currentState = eRotorState.Rotating;
                    break;
                case eRotorState.Rotating:
                    // RotateAround takes degrees, so the default 10 gives one orbit every 36 s.
                    // The rotor also turns to face along its orbit.
                    transform.RotateAround(m_myPlatform.transform.position, Vector3.forward, angularVelocity * Time.deltaTime);
                    break;
                case eRotorState.Dying:
                    if(!m_dyingAnimation.IsActive())
                    {
                        Remove();
                    }
                    break;
            }
        }

        void OnTriggerStay(Collider collider)
        {
            // Acts only while rotating. Switching to Injection makes the overlap start one
            // injection only.
            if (m_currentState == eRotorState.Rotating && collider.CompareTag(PlayerStats.playerTag))
            {
                PlayerStats p = collider.GetComponent(typeof(PlayerStats)) as PlayerStats;
                StartInjection(p, injectionTime);
                m_currentState = eRotorState.Injection;
            }
        }

        protected override void OnInjectionEnd(PlayerStats playerKilled)
        {
            Die(playerKilled, -1, DieCause.Unknown);
        }

        public override void Die(PlayerStats player, int attackID, DieCause dieCause)
        {
            if (m_hideAction.IsActive()) return;
            // base.Die runs on each call that passes the hide check, but the state check below
            // builds the death animation only once.
            base.Die(player, -1, DieCause.Unknown);
            if (m_currentState != eRotorState.Dying)
            {
                m_currentState = eRotorState.Dying;
                m_dyingAnimation.Clear();
                // Hides the renderer and plays an explosion at the current position. DoUpdate's
                // Dying case removes the rotor when both finish.
                m_dyingAnimation.Add(new ActivateRenderer(GetComponent<Renderer>(), false));
                m_dyingAnimation.Add(EnemyExplosionAction(transform.position, 3));
                m_dyingAnimation.Execute();
            }
        }
        public override void Remove()
        {
            base.Remove();
            InstancePoolManager<Rotor>.Get().AddInstanceToPool(this);
        }

        #endregion
    }


}
