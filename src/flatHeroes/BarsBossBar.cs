/*
 * Draws a single bar attack for the bars boss as two child quads: a thin preview that sweeps
 * across first, then the real bar half a second later. Init builds one parallel action that runs
 * both sweeps and a colour fade. DoUpdate starts that action on the first update after Reset and
 * removes the bar when it finishes. Collisions hurt a player only while the colour fade is active.
 * On removal the bar tells its owner to free its grid slot and then returns to the BarsBossBar
 * pool.
 */
using UnityEngine;
using lemon;

namespace flatHeroes
{
    public class BarsBossBar : Enemy
    {
        private enum State
        {
            Deployed,
            Off
        }

        /// <summary>
        /// Built once in Init and reused on every deployment. Reset stops it and restores the
        /// quads.
        /// </summary>
        private ActionParallelList m_actionAnimation;
        private LemonObject.ColorObjectInterpolation m_colorInterpolation;

        private BarsBoss m_owner;

        private Quadrilateral m_barQuad;
        private Quadrilateral m_previewQuad;
        private BoxCollider m_myCollider;
        private Renderer m_myRenderer;

        private State m_currentState;

        private ActionParallelList m_hideEverything;

        private float m_width = 0.15f;
        private float m_previewWidth = 0.05f;

        private float m_previewTime = 0.5f;
        private float m_moveInTime = 0.4f;
        /// <summary>
        /// One sweep lasts 0.4 s in, 0.8 s hold and 0.5 s out, 1.7 s in total. The real bar starts
        /// 0.5 s later, so a deployment lasts about 2.2 s.
        /// </summary>
        private float m_waitTime = 0.8f;
        private float m_moveOutTime = 0.5f;

        public override void Init()
        {
            m_barQuad = Quadrilateral.GenerateGameObject();
            m_barQuad.name = "bar quad";
            m_barQuad.SetShapeSquare( 0.5f );
            m_barQuad.transform.SetParentAndReset( transform );

            // The collider sits on the bar quad, so it stretches with that quad's animated scale.
            // It shares this object's layer so it collides like the parent enemy.
            m_myCollider = m_barQuad.gameObject.AddComponent<BoxCollider>();
            m_barQuad.gameObject.layer = this.gameObject.layer;
            m_myRenderer = m_barQuad.GetComponent<Renderer>();

            m_previewQuad = Quadrilateral.GenerateGameObject();
            m_previewQuad.name = "preview bar quad";
            m_previewQuad.SetShapeSquare( 0.5f );
            m_previewQuad.transform.SetParentAndReset( transform );

            m_defaultColor = DefaultColor.Special;

            m_colorInterpolation = new LemonObject.ColorObjectInterpolation( m_barQuad, Color.red, 0.8f, Ease.OutSin );
            // The fade starts from the colours set in DoUpdate rather than from whatever colour
            // the quad currently has.
            m_colorInterpolation.useCurrentValueAsStart = false;

            m_actionAnimation = new ActionParallelList();
            m_actionAnimation.Add( GenerateBarMove( m_previewQuad.transform, m_previewWidth ) );
            // The fade and the real bar are both delayed by the preview time, so they begin
            // together once the preview has led the way.
            m_actionAnimation.AddWithDelay( m_colorInterpolation, m_previewTime );
            m_actionAnimation.AddWithDelay( GenerateBarMove( m_barQuad.transform, m_width ), m_previewTime );

            m_hideEverything = new ActionParallelList();
            // Hiding collapses both quads' length to zero over 0.3 s from their current scale,
            // whichever phase they are in.
            ScaleInterpolation i1 = new ScaleInterpolation( m_barQuad.transform, new Vector3( m_width, 0f ), 0.3f, Ease.Explosion );
            i1.useCurrentValueAsStart = true;
            m_hideEverything.Add( i1 );

            ScaleInterpolation i2 = new ScaleInterpolation( m_previewQuad.transform, new Vector3( m_previewWidth, 0f ), 0.3f, Ease.Explosion );
            i2.useCurrentValueAsStart = true;
            m_hideEverything.Add( i2 );

            base.Init();
        }

        private Action GenerateBarMove( Transform targetTransform, float width )
        {
            // The length comes from the arena width, so the quad spans the arena whichever way it
            // points.
            float height = ScenarioArea.main.GetWidth();

            ActionParallelList parallelList1 = new ActionParallelList();
            // The quad grows along its local y from 0 to the full length while the relative move
            // shifts it by half that length. Together they make the bar extend from its spawn edge
            // across the arena.
            parallelList1.Add( new ScaleInterpolation( targetTransform, new Vector3( width, 0f, 1f ), new Vector3( width, height, 1f ), m_moveInTime, Ease.Explosion ) );
            PositionInterpolationRelative p1 = new PositionInterpolationRelative( targetTransform, new Vector3( 0f, -height * 0.5f, 0f ), m_moveInTime, Ease.Explosion );
            parallelList1.Add( p1 );

            ActionParallelList parallelList2 = new ActionParallelList();
            // Moving out repeats the same half-length shift while the quad shrinks back to zero
            // length.
            parallelList2.Add( new ScaleInterpolation( targetTransform, new Vector3( width, height, 1f ), new Vector3( width, 0f, 1f ), m_moveOutTime, Ease.InSin ) );
            PositionInterpolationRelative p2 = new PositionInterpolationRelative( targetTransform, new Vector3( 0f, -height * 0.5f, 0f ), m_moveOutTime, Ease.InSin );
            parallelList2.Add( p2 );

            ActionList actionList = new ActionList();
            actionList.Add( parallelList1 );
            actionList.Add( new WaitAction( m_waitTime ) );
            actionList.Add( parallelList2 );

            return actionList;
        }

        public override void Reset()
        {
            base.Reset();

            m_currentState = State.Off;

            // The quads are null until Init has created them.
            if ( m_previewQuad != null )
            {
                m_actionAnimation.Stop();
                m_barQuad.transform.ResetLocal();
                // Different z offsets put the preview quad further along z than the bar quad, so
                // the two don't sit in the same plane.
                m_barQuad.transform.localPosition += Vector3.forward * 0.01f;
                // A near-zero scale hides both quads until the sweep animation scales them up.
                m_barQuad.transform.localScale = Vector3.one * 0.001f;
                m_previewQuad.transform.ResetLocal();
                m_previewQuad.transform.localPosition += Vector3.forward * 0.03f;
                m_previewQuad.transform.localScale = Vector3.one * 0.001f;
                m_myCollider.size = Vector3.one;
            }

            color = StyleManager.currentPalette.special;
        }
        protected override Action GetAppearSoundAction()
        {
            return Action.dummy;
        }
        public void SetOwner( BarsBoss owner )
        {
            m_owner = owner;
        }

        public void DoUpdate()
        {
            BasicUpdate();

            if ( m_hideAction.IsActive() )
                return;

            switch ( m_currentState )
            {
                case State.Off:
                    if ( m_actionAnimation != null )
                    {
                        // The fade goes from the attack colour to the special colour and is set
                        // again on every deployment before the action restarts.
                        m_colorInterpolation.Set( StyleManager.currentPalette.attack, StyleManager.currentPalette.special );
                        m_actionAnimation.Execute();
                        m_currentState = State.Deployed;
                    }
                    break;

                case State.Deployed:
                    if ( !m_actionAnimation.isActive )
                    {
                        // The bar removes itself once every part of the parallel animation has
                        // finished.
                        Remove();
                    }
                    break;
            }
        }

        #region physics

        void OnCollisionEnter( Collision collision )
        {
            ProcessCollision( collision );
        }

        void OnCollisionStay( Collision collision )
        {
            ProcessCollision( collision );
        }

        private void ProcessCollision( Collision collision )
        {
            // The damage window is the colour fade: it starts 0.5 s after deployment and lasts 0.8
            // s.
            if ( m_colorInterpolation.isActive && collision.collider.CompareTag( PlayerStats.playerTag ) )
            {
                PlayerStats player = collision.collider.GetComponent<PlayerStats>();

                if ( !player.IsAlive() )
                    return;

                Bounds bounds = m_myRenderer.bounds;
                Vector3 toPlayer = player.transform.position - m_barQuad.transform.position;

                // The player offset is split along the bar's cross axis (x) and its length axis
                // (y). The quad is a reset child, so the parent's axes match it.
                float distanceX = Vector3.Dot( toPlayer, this.transform.right );
                float distanceY = Vector3.Dot( toPlayer, this.transform.up );

                // A player is hit when they are beyond 90% of the bar's current half-length along
                // it. They are also hit when they are closer across it than half of (bar width +
                // 0.7 × player scale): with width 0.15, that is 0.075 + 0.35 × the player's
                // default scale.
                if ( Mathf.Abs( distanceY ) > m_barQuad.transform.localScale.y * 0.5f * 0.9f || Mathf.Abs( distanceX ) < ( m_width + PlayerStats.defaultScale * 0.7f ) * 0.5f )
                {
                    player.Hit( PlayerStats.KillCause.Enemy );
                }
            }
        }

        #endregion

        public override void Die( PlayerStats player, int attackID, DieCause dieCause )
        {
        }

        protected override Action SetupHideAction()
        {
            // The base hide logic runs this prebuilt list, which collapses both quads.
            return m_hideEverything;
        }

        public override void SetColor( Color color )
        {
            base.SetColor( color );

            if ( m_barQuad != null )
            {
                // The argument is ignored for the quads. The bar takes the palette's attack
                // colour, and the preview is blended 80% of the way toward the background so it
                // reads faintly.
                m_barQuad.material.color = StyleManager.currentPalette.attack;
                m_previewQuad.material.color = Color.Lerp( StyleManager.currentPalette.attack, StyleManager.currentPalette.background, 0.8f );
            }
        }

        public override void Remove()
        {
            if ( m_owner != null )
            {
                // The owner finds the slot from this bar's transform, so it is notified before
                // base.Remove and before the bar re-enters the pool.
                m_owner.BarFinished( this );
            }

            base.Remove();

            InstancePoolManager<BarsBossBar>.Get().AddInstanceToPool( this );
        }
    }
}
