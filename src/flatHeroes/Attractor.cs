/*
 * Implements an enemy that pulls players toward its centre and kills them when they reach it. Init
 * builds a solid centre disc plus a set of concentric translucent rings, and Reset later sizes
 * those rings and matches the trigger sphere to the outermost one. While a player stays inside
 * that trigger, OnTriggerStay adds velocity toward the centre that grows as the distance shrinks.
 * When an instance is removed it returns to the Attractor pool and is reset for reuse.
 */
using UnityEngine;
using lemon;

namespace flatHeroes
{
    public class Attractor : Enemy
    {
        private enum State
        {
            Appearing,
            Attracting,
            Dying,
            Off
        }

        /// <summary>
        /// Tuning values: rings fill the gap between m_centerRadius and m_rangeRadius, and
        /// m_attractionForce is divided by distance in OnTriggerStay.
        /// </summary>
        private float m_appearTime = 0.8f;
        private float m_attractionForce = 15f;
        private float m_centerRadius = 0.2f;
        private float m_rangeRadius = 2f;
        private int m_numCircles = 4;

        private Circle m_centerCircle;
        private Circle[] m_rangeCircles;

        private State m_currentState;
        
        private ActionList m_actionAnimation = new ActionList();

        #region unity stuff

        public override void Init()
        {
            // The rings share this transparent shader so their alpha values from SetColor show
            // through.
            Shader transparentDiffuseShader = Shader.Find("Transparent/Diffuse");

            m_centerCircle = Circle.GenerateGameObject();
            m_centerCircle.name = "attractor centre";
            m_centerCircle.transform.parent = transform;
            m_centerCircle.transform.localPosition = Vector3.zero;
            m_centerCircle.transform.localRotation = Quaternion.identity;

            // The ring objects are only created here. Their radii and segment counts are set in
            // InitCircles on every Reset.
            m_rangeCircles = new Circle[m_numCircles];
            for ( int i = 0; i < m_numCircles; ++i )
            {
                Circle c = Circle.GenerateGameObject();
                c.name = "attractor range" + i;
                c.transform.parent = transform;
                c.transform.localPosition = Vector3.zero;
                c.transform.localRotation = Quaternion.identity;
                c.material.shader = transparentDiffuseShader;
                m_rangeCircles[i] = c;
            }

            // base.Init runs after the circles exist, so anything it calls can already see
            // m_centerCircle.
            base.Init();
        }

        private void InitCircles()
        {
            m_centerCircle.numSegments = 64;
            m_centerCircle.outRadius = m_centerRadius;
            m_centerCircle.inRadius = 0f;
            m_centerCircle.space = 0f;
            m_centerCircle.Init();

            // With the defaults, dif = (2 - 0.2) / 4 = 0.45.
            float dif = (m_rangeRadius - m_centerRadius) / m_numCircles;

            for ( int i = 0; i < m_numCircles; ++i )
            {
                // Ring i spans from 0.2 + 0.45i to 0.2 + 0.45(i+1), so ring 0 covers 0.2–0.65 and
                // ring 3 covers 1.55–2.0. Segment counts grow as 64, 96, 128, 160 to keep the
                // larger rings smooth.
                m_rangeCircles[i].numSegments = 64 + 32 * i;
                m_rangeCircles[i].outRadius = m_centerRadius + dif * ( i + 1 );
                m_rangeCircles[i].inRadius = m_centerRadius + dif * ( i );
                m_rangeCircles[i].space = 0f;
                m_rangeCircles[i].Init();
            }
        }

        public override void Reset()
        {
            base.Reset();

            // The circles are null until Init has created them, so sizing and colouring are
            // skipped before then.
            if ( m_centerCircle != null )
            {
                InitCircles();
                // The trigger radius equals the outer edge of the last ring (2.0 by default), so
                // the pull starts exactly at the visible range.
                GetComponent<SphereCollider>().radius = m_rangeCircles[m_numCircles - 1].outRadius;
            }

            m_currentState = State.Appearing;

            if ( m_centerCircle != null )
            {
                SetColor( StyleManager.Get().GetEnemyColour() );
            }

            m_actionAnimation.Stop();
        }

        public override void Freeze()
        {
            m_actionAnimation.Stop();
            base.Freeze();
        }
        protected override Action GetAppearSoundAction()
        {
            return Action.dummy;
        }
        public void DoUpdate()
        {
            if ( !initialized )
                return;

            BasicUpdate();

            if ( m_hideAction.IsActive() || m_fronzen )
                return;
        }

        private void DoDieAnimation()
        {
        }

        void OnTriggerStay( Collider other )
        {
            if ( other.CompareTag( PlayerStats.playerTag ) )
            {
                Vector3 vectorToCenter = transform.position - other.transform.position;
                float distanceToCenter = vectorToCenter.magnitude;

                if ( distanceToCenter > 0.01f )
                {
                    // The speed added per second is force / distance: 15 at distance 1, 30 at
                    // distance 0.5. It is scaled by deltaTime because this runs every physics step
                    // while the player overlaps.
                    other.GetComponent<Rigidbody>().velocity += vectorToCenter.normalized * m_attractionForce / distanceToCenter * Time.deltaTime;
                }
                else
                {
                    // Within 0.01 of the centre the player is stopped and hit once if still alive.
                    // The distance check also keeps the division above away from zero.
                    other.GetComponent<Rigidbody>().velocity = Vector3.zero;

                    PlayerStats player = other.GetComponent( typeof( PlayerStats ) ) as PlayerStats;
                    if ( player.IsAlive() )
                        player.Hit( PlayerStats.KillCause.Attack );
                }
            }
        }

        #endregion

        public override void Die( PlayerStats player, int attackId, DieCause dieCause )
        {
        }

        public override void SetColor( Color color )
        {
            base.SetColor( color );

            m_centerCircle.color = color;

            const float lowAlpha = 0.2f;
            const float highAlpha = 0.8f;
            float dif = highAlpha - lowAlpha;

            for ( int i = 0; i < m_numCircles; ++i )
            {
                // Alpha fades outward as 0.8 - 0.6 * i / 3, which gives 0.8, 0.6, 0.4 and 0.2 for
                // the four rings.
                m_rangeCircles[i].color = new Color( color.r, color.g, color.b, highAlpha - dif * ( i / (float)( m_numCircles - 1 ) ) );
            }
        }

        public override void Remove()
        {
            base.Remove();

            // The animation is stopped before the instance goes back to the pool, so nothing keeps
            // running on a pooled object.
            m_actionAnimation.Stop();

            InstancePoolManager<Attractor>.Get().AddInstanceToPool( this );
        }
    }
}
