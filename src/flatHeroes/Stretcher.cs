/*
 * Runs a pooled enemy that grows in as a small square, then measures free space to walls and
 * platforms and lunges into it twice: first along its right axis, then along its up axis. Each
 * lunge shows a faint preview of the target rectangle before the solid quad stretches to fill it.
 * DoUpdate advances a state machine, queuing work into the shared m_actionAnimation and moving on
 * when it finishes. m_rectLimits carries measured extents into the animations, and the box
 * collider follows the quad so OnTriggerStay kills what it covers.
 */
using UnityEngine;
using lemon;

namespace flatHeroes
{
    public class Stretcher : Enemy
    {
        #region PUBLIC VARAIBLES
        #endregion

        #region PRIVATE VARIABLES
        //timing
        private float m_waitTimeBetweenStrecthes = 0.4f;
        /// <summary>
        /// Pause after each stretch before its lunge ends; it also counts towards the length of the
        /// attack window.
        /// </summary>
        private float m_waitTimeAfterStretching = 0.2f;
        /// <summary>
        /// How long the preview rectangle is held before the solid quad starts to stretch.
        /// </summary>
        private float m_previewWaitTime = 0.8f;
        /// <summary>
        /// Duration of every preview and stretch interpolation.
        /// </summary>
        private float m_stretchTime = 0.2f;

        //size
        private float m_initSize = 0.1f;
        /// <summary>
        /// Spacing between the parallel rays in FindClosestObstacleDistance; a side shorter than
        /// this gets no rays.
        /// </summary>
        private float m_raycastDistance = 0.05f;

        //Physics
        private int m_wallLayer;
        private int m_platformLayer;

        //quad references
        private BoxCollider c_boxCollider;
        private Quadrilateral c_quad;
        private Quadrilateral c_previewQuad;
        /// <summary>
        /// Target rectangle in local x/y around the object's position; starts as a 0.2 by 0.2
        /// square and widens as obstacle distances are written into its edges.
        /// </summary>
        private Rect m_rectLimits;
        private Action m_firstAttack;
        private Action m_finalAttack;
        private Action m_firstStretch;
        private Action m_finalStretch;

        private enum State
        {
            Appearing,
            ReadyToStretch,
            Stretching,
            Dying,
            Off
        }
        /// <summary>
        /// Advanced only by DoUpdate; Reset sends it back to Appearing.
        /// </summary>
        private State m_currentState = State.Appearing;

        private ActionList m_actionAnimation = new ActionList();
        /// <summary>
        /// Its duration is set before each attack; OnTriggerStay only hurts anything while this
        /// wait is running.
        /// </summary>
        private WaitAction m_attackWindow = new WaitAction(0);
        #endregion

        #region METHODS

        #region INIT
        /// <summary>
        /// Creates the two child quads sharing a transparent shader and the trigger collider; Reset
        /// and DoUpdate skip their quad work while c_quad is still null, so this must run first.
        /// </summary>
        public override void Init ()
        {
            // Shifting 1 by the layer index turns it into a mask.
            m_wallLayer = 1 << LayerMask.NameToLayer("WallLayer");
            m_platformLayer = 1 << LayerMask.NameToLayer("PlatformLayer");

            Shader shader = Shader.Find("Transparent/Diffuse");

            c_quad = Quadrilateral.GenerateGameObject();
            c_quad.name = "stretcher quad";
            c_quad.transform.parent = transform;
            c_quad.transform.localPosition = Vector3.zero;
            c_quad.transform.localRotation = Quaternion.identity;
            c_quad.GetComponent<Renderer>().material.shader = shader;
           

            c_previewQuad = Quadrilateral.GenerateGameObject();
            c_previewQuad.name = "stretcher preview quad";
            c_previewQuad.transform.parent = transform;
            c_previewQuad.transform.localPosition = Vector3.zero;
            c_previewQuad.transform.localRotation = Quaternion.identity;
            c_previewQuad.GetComponent<Renderer>().material.shader = shader;

            // A trigger reports overlaps to OnTriggerStay without pushing other bodies.
            c_boxCollider = gameObject.AddComponent<BoxCollider>();
            c_boxCollider.isTrigger = true;

            base.Init();
        }
        #endregion

        /// <summary>
        /// Puts a pooled instance back to its starting look: both quads as the small square at
        /// near-zero scale, collider shrunk to match, limits back to 0.2 by 0.2, and any running
        /// animation stopped.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            m_currentState = State.Appearing;

            //* SET SQUARE
            if (c_quad != null)
            {
                c_quad.SetShapeSquare(m_initSize);
                c_quad.transform.localPosition = Vector3.zero;
                // Near-zero scale is the start point of the scale-in queued by the Appearing
                // state.
                c_quad.transform.localScale = Vector3.one * 0.001f;
            }
            if (c_previewQuad != null)
            {
                c_previewQuad.SetShapeSquare(m_initSize);
                c_previewQuad.transform.localPosition = Vector3.zero;
                c_previewQuad.transform.localScale = Vector3.one * 0.001f;
            }
            if (c_boxCollider != null)
            {
                c_boxCollider.center = c_quad.transform.localPosition;
                // Scale times 0.2 gives the collider the quad's current extent.
                c_boxCollider.size = c_quad.transform.localScale * (m_initSize * 2);
            }


            //limits
            m_rectLimits.height = m_initSize * 2;
            m_rectLimits.width = m_initSize * 2;

            if (c_quad != null)
            {
                SetColor(StyleManager.Get().GetEnemyColour());
            }

            m_actionAnimation.Stop();
        }

        /// <summary>
        /// DoUpdate also returns early while frozen, so stopping the animation pauses the whole
        /// state machine.
        /// </summary>
        public override void Freeze()
        {
            m_actionAnimation.Stop();
            base.Freeze();
        }

        /// <summary>
        /// A reused instance may still hold the shifted centre of its last attack, so the rectangle
        /// is re-centred on the object before spawning.
        /// </summary>
        public override bool OnSpawn(float spawnedWithDelay)
        {
            m_rectLimits.center = Vector2.zero;
            m_rectLimits.height = m_initSize * 2;
            m_rectLimits.width = m_initSize * 2;

            return base.OnSpawn(spawnedWithDelay);
        }

        protected override Action GetAppearSoundAction()
        {
            return new SoundLibrary.PlaySoundAction(SoundLibrary.EffectList.StrecherAppear, gameObject);
        }

        /// <summary>
        /// Must be called every frame by the owner. Each state queues its animation once and then
        /// waits for m_actionAnimation to go inactive, so a state lasts as long as its animation.
        /// </summary>
        public void DoUpdate()
        {
            BasicUpdate();

            if (m_hideAction.IsActive() || m_fronzen)
            {
                return;
            }

            switch (m_currentState)
            {
                case State.Appearing:
                    {
                        // Init has not run yet, so there is nothing to animate.
                        if (c_quad == null)
                        {
                            return;
                        }

                        // Stop and Clear before Add so no steps from a previous life stay in the
                        // list.
                        m_actionAnimation.Stop();
                        m_actionAnimation.Clear();

                        m_actionAnimation.Add(GetAnticipationAction());
                        m_actionAnimation.Add(new ScaleInterpolation(c_quad.transform, Vector3.one, 0.8f, Ease.OutBack));

                        m_actionAnimation.Execute();

                        m_currentState = State.ReadyToStretch;
                    }
                    break;

                case State.ReadyToStretch:
                    // Measuring starts only once the scale-in has finished.
                    if (!m_actionAnimation.isActive)
                    {

                        // World position of the rectangle's centre; recomputed below because
                        // setting xMin and xMax moves the centre.
                        Vector3 c = transform.position + transform.right * m_rectLimits.center.x + transform.up * m_rectLimits.center.y;
                        // Rays fan across the rectangle's current height; xMin is negative as it
                        // lies left of the object, and setting it changes the width and centre
                        // that the animation reads.
                        m_rectLimits.xMin = -FindClosestObstacleDistance(c, -transform.right, m_rectLimits.height);
                        m_rectLimits.xMax = FindClosestObstacleDistance(c, transform.right, m_rectLimits.height);
                        // Built now, while m_rectLimits has only its horizontal extent, so the
                        // first lunge is a horizontal bar.
                        m_firstAttack = GeneratePreviewAndStretchAnim(0.8f, out m_firstStretch);

                        c = transform.position + transform.right * m_rectLimits.center.x + transform.up * m_rectLimits.center.y;
                        // Vertical rays fan across the new full width, so the second lunge grows
                        // the bar into the whole rectangle bounded by the nearest obstacles above
                        // and below.
                        m_rectLimits.yMin = -FindClosestObstacleDistance(c, -transform.up, m_rectLimits.width);
                        m_rectLimits.yMax = FindClosestObstacleDistance(c, transform.up, m_rectLimits.width);
                        m_finalAttack = GeneratePreviewAndStretchAnim(1.5f, out m_finalStretch);

                        // Timeline, with sound calls taken as instant: first lunge previews
                        // 0.0–0.2, holds to 1.0, stretches 1.0–1.2 and ends at 1.4; second starts
                        // at 0.4, stretches 1.4–1.6 and ends at 1.8. The window opens at 0.2 + 0.8
                        // = 1.0 and lasts 0.2 + 0.4 + 0.2 = 0.8, covering 1.0 to 1.8.
                        m_attackWindow.Set(m_stretchTime + m_waitTimeBetweenStrecthes + m_waitTimeAfterStretching);
                        ActionParallelList list = new ActionParallelList();
                        list.Add(m_firstAttack);
                        list.AddWithDelay(m_finalAttack, m_waitTimeBetweenStrecthes);
                        list.AddWithDelay(m_attackWindow, m_stretchTime + m_previewWaitTime);
                        m_actionAnimation.Stop();
                        m_actionAnimation.Clear();
                        m_actionAnimation.Add(list);
                        m_actionAnimation.Execute();

                        m_currentState = State.Stretching;
                    }
                    break;

                case State.Stretching:
                    if (!m_actionAnimation.isActive)
                    {
                        DoDieAnimation();
                        m_currentState = State.Dying;
                    }

                    // Outside the finished check, so every frame the trigger follows the quad's
                    // animated position and scale.
                    c_boxCollider.center = c_quad.transform.localPosition;
                    c_boxCollider.size = c_quad.transform.localScale * (m_initSize * 2);
                    break;

                case State.Dying:
                    if (!m_actionAnimation.isActive)
                    {
                        // Calls the base Die directly because this class's own Die override
                        // ignores calls; Remove then returns the instance to the pool.
                        base.Die(null, -1, DieCause.Unknown);
                        Remove();
                    }
                    break;
            }
        }

        /// <summary>
        /// Casts parallel rays along direction, spread evenly across length on the wall and
        /// platform layers, and returns the shortest hit distance. Each ray's reach is the closest
        /// hit so far, so later rays only find nearer obstacles. With no hit, or a length below
        /// m_raycastDistance so no rays are cast, the result stays positive infinity. Example:
        /// length 0.2 gives 4 rays 0.05 apart, the first offset 0.075 from the centre.
        /// </summary>
        float FindClosestObstacleDistance( Vector3 center, Vector3 direction, float length )
        {
            float closestDistance = float.PositiveInfinity;
            float raycastDistance = m_raycastDistance;

            int numRaycasts = Mathf.FloorToInt(length / raycastDistance);

            // Crossing with the view axis gives an in-plane vector at right angles to the ray; for
            // direction (1,0,0) it is (0,-1,0).
            Vector3 perpendicular = Vector3.Cross(direction, Vector3.forward);
            Vector3 _start = center - (perpendicular * raycastDistance) * ((numRaycasts - 1) * 0.5f);
            for (int i = 0; i < numRaycasts; ++i)
            {
                RaycastHit hit;
                if (Physics.Raycast(_start, direction, out hit, closestDistance, m_wallLayer | m_platformLayer))
                {
                    closestDistance = hit.distance;
                }
                _start += perpendicular * raycastDistance;
            }

            return closestDistance;
        }

        /// <summary>
        /// Knock-back for enemies killed by a stretch: the offset to the point, scaled by
        /// lossyScale, is cut down to its larger axis and given a random strength from 110 to 140.
        /// An offset of (2,-1) gives (power,0,0); ties go to the y axis.
        /// </summary>
        Vector3 GetExplodeImpact(Vector3 point)
        {
            Vector3 explodeOrigin = transform.position;
            Vector3 dir = (point - explodeOrigin);
            Vector3 scale = transform.lossyScale;

            dir = new Vector3(
                dir.x * scale.x,
                dir.y * scale.y,
                0);

            float power = Random.Range(110f, 140f);

            float x = Mathf.Sign(dir.x);
            float y = Mathf.Sign(dir.y);

            if (Mathf.Abs(dir.x) > Mathf.Abs(dir.y))
            {
                return new Vector3(x, 0, 0) * power;
            }
            else
            {
                return new Vector3(0, y, 0) * power;
            }
        }

        /// <summary>
        /// Builds one lunge from the current m_rectLimits: a sound, the preview quad moving and
        /// scaling to the rectangle, a hold, a second sound, the solid quad doing the same move
        /// with its own ease plus a camera shake, then a closing wait. Targets are passed as
        /// Vector3 values, so later changes to m_rectLimits do not alter a lunge already built.
        /// </summary>
        Action GeneratePreviewAndStretchAnim(float shakeStrength, out Action attackAction)
        {
            // Preview animation
            ActionList previewAnimation = new ActionList();

            const Ease animEase = Ease.Explosion;

            PositionInterpolation previewPosInterpolation = new PositionInterpolation(c_previewQuad.transform, 
                new Vector3(m_rectLimits.center.x, m_rectLimits.center.y), 
                m_stretchTime,
                animEase);
            previewPosInterpolation.useLocalValues = true;
            previewPosInterpolation.useCurrentValueAsStart = true;

            // Dividing by the 0.2 base size turns rectangle size into scale: a 3 by 0.2 rectangle
            // becomes scale (15, 1).
            ScaleInterpolation previewScaleInterpolation = new ScaleInterpolation(c_previewQuad.transform,
                new Vector3(m_rectLimits.width , m_rectLimits.height, 1) * (1/ (m_initSize * 2)),
                m_stretchTime, 
                animEase);
            previewScaleInterpolation.useCurrentValueAsStart = true;
            
            ActionParallelList previewScaleAndPos = new ActionParallelList();
            previewScaleAndPos.Add(previewScaleInterpolation);
            previewScaleAndPos.Add(previewPosInterpolation);

            // Stretch animation
            const Ease stretchEase = Ease.InBackSuperSuperLight;

            PositionInterpolation stretchPosInterpolation = new PositionInterpolation(c_quad.transform,
                new Vector3(m_rectLimits.center.x, m_rectLimits.center.y),
                m_stretchTime,
                stretchEase);
            stretchPosInterpolation.useLocalValues = true;
            stretchPosInterpolation.useCurrentValueAsStart = true;
            // Handed back through the out parameter, which the caller stores in m_firstStretch or
            // m_finalStretch.
            attackAction = stretchPosInterpolation;

            ScaleInterpolation stretchScaleInterpolation = new ScaleInterpolation(c_quad.transform,
                new Vector3(m_rectLimits.width, m_rectLimits.height, 1) * (1 / (m_initSize * 2)),
                m_stretchTime,
                stretchEase);
            // Starting from the current value lets the second lunge grow on from where the first
            // one left the quad.
            stretchScaleInterpolation.useCurrentValueAsStart = true;

            ActionParallelList stretchScaleAndPos = new ActionParallelList();
            stretchScaleAndPos.Add(stretchScaleInterpolation);
            stretchScaleAndPos.Add(stretchPosInterpolation);

            // Shake starts 0.05 s before the stretch ends, at strength 0.08 for the first lunge
            // and 0.15 for the second.
            stretchScaleAndPos.AddWithDelay(new ShakeCameraAction(0.1f * shakeStrength, 10, 0.02f), m_stretchTime - 0.05f);

            // Final animation
            ActionList stretchAnimation = previewAnimation;

            // previewAnimation is reused as the outer sequence, whose steps run one after another.
            stretchAnimation.Add(new SoundLibrary.CallPlaySoundAction(SoundLibrary.EffectList.StrecherRay, gameObject));
            stretchAnimation.Add(previewScaleAndPos);
            
            stretchAnimation.Add(new WaitAction(m_previewWaitTime));

            stretchAnimation.Add(new SoundLibrary.CallPlaySoundAction(SoundLibrary.EffectList.StrecherExpand, gameObject));
            stretchAnimation.Add(stretchScaleAndPos);

            stretchAnimation.Add(new WaitAction(m_waitTimeAfterStretching));

            return stretchAnimation;
        }

        /// <summary>
        /// Replaces anything queued with a parallel fade of both quads to alpha 0, the solid one
        /// over 0.55 s and the preview almost at once; the Dying state waits for it to finish.
        /// </summary>
        private void DoDieAnimation()
        {
            m_actionAnimation.Stop(); 
            m_actionAnimation.Clear();

            ActionParallelList list = new ActionParallelList();
            list.Add(new LemonObject.ColorAlphaObjectInterpolation(c_quad, 0, 0.55f, Ease.OutCubic));
            list.Add(new LemonObject.ColorAlphaObjectInterpolation(c_previewQuad, 0, 0.01f, Ease.OutCubic));
            m_actionAnimation.Add(list);
            m_actionAnimation.Execute();
        }

        /// <summary>
        /// Does harm only while Stretching and while m_attackWindow runs, so overlaps during a
        /// preview hold are harmless. Players are hit and their chunks pushed 5 units away from
        /// this object; other enemies except SuperBomb die with an axis-aligned impact from
        /// GetExplodeImpact.
        /// </summary>
        void OnTriggerStay(Collider other)
        {
            if (m_currentState == State.Stretching)
            {
                if (m_attackWindow.isActive)
                {
                    if (other.CompareTag(PlayerStats.playerTag))
                    {
                        PlayerStats player = (other.GetComponent(typeof(PlayerStats)) as PlayerStats);
                        // Trigger stay fires on every physics step of the overlap, so the hit is
                        // only applied to a living player.
                        if (player.IsAlive())
                        {

                            player.Hit(PlayerStats.KillCause.Enemy);

                            GameObject[] chunks = player.c_dieAndRespawn.chunks;

                            for (int i = 0; i < chunks.Length; i++ )
                            {
                                Rigidbody rigidbody = chunks[i].GetComponent<Rigidbody>();

                                Vector3 distance = rigidbody.transform.position - transform.position;
                                rigidbody.velocity += distance.normalized * 5;
                            }
                        }
                    }
                    else if (other.CompareTag("Enemy"))
                    {
                        Enemy enemyColl = (other.GetComponent(typeof(Enemy)) as Enemy);
                        if (enemyColl != null)
                        {

                            if (!(enemyColl is SuperBomb))
                            {
                                enemyColl.dieImpact = GetExplodeImpact(enemyColl.transform.position);
                                enemyColl.dieImpactOrigin = transform.position;

                                enemyColl.dieImpactPower = 0f;
                                enemyColl.Die(null, -1, DieCause.Unknown);
                            }
                        }
                    }
                }
            }
            
        }

        /// <summary>
        /// Left empty so outside kill requests do nothing; the stretcher ends only through its own
        /// Dying state.
        /// </summary>
        public override void Die(PlayerStats player, int attackID, DieCause dieCause)
        {
        }

        /// <summary>
        /// Before Init there are no quads to colour; the preview keeps the hue at alpha 0.15 so it
        /// stays faint.
        /// </summary>
        public override void SetColor(Color color)
        {
            if (c_quad == null)
            {
                return;
            }

            base.SetColor(color);
            c_quad.color = color;
            c_previewQuad.color = new Color(color.r, color.g, color.b, 0.15f);
        }

        public override void Remove()
        {
            m_actionAnimation.Stop();
            base.Remove();

            InstancePoolManager<Stretcher>.Get().AddInstanceToPool(this); 
        }

        /// <summary>
        /// Higher score while waiting to stretch (3) and while stretching (5); other states use the
        /// base score.
        /// </summary>
        public override float GetAwesomeScore ()
        {
            switch (m_currentState)
            {
                case State.ReadyToStretch:
                    return 3;
                case State.Stretching:
                    return 5;
                default:
                    break;
            }
            return base.GetAwesomeScore();
        }
        #endregion
    }
}
