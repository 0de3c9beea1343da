/*
 * Drives a pooled boss enemy with three hit points that dashes between walls and platforms toward
 * its target player. Init builds every visual once: body, death pieces, two shield rings,
 * explosion shapes and trail circles. Reset restores health, colliders and rings for reuse. Each
 * DoUpdate call runs a state machine: an appear animation, then ProcessSeeking plans one dash at a
 * time as a queued sequence in m_attackAction, while UpdateShields animates rings and trail. A
 * strong dash that reaches the player ends with TriggerLoseHitPointAction, which strips a ring or,
 * on the last point, plays the death animation before Remove returns the boss to the pool.
 */
using System.Collections.Generic;
using lemon;
using lemon.flat;
using UnityEngine;
using Random = UnityEngine.Random;

namespace flatHeroes
{
    /// <summary>
    /// Each strong dash that reaches the player costs one hit point. There is one shield ring fewer
    /// than the maximum hit points, so each ring still shown marks a point above the last.
    /// </summary>
    public class DasherBoss : EnemyBoss
    {
        /// <summary>
        /// DoUpdate handles every one of these states except Weak.
        /// </summary>
        private enum State
        {
            Init,
            Appearing,
            Seeking,
            PreparingAttack,
            Attacking,
            Weak,
            Dying,
        }

        /// <summary>
        /// Static, so every listener hears any instance's death; it is dispatched in
        /// TriggerLoseHitPoint when the last hit point goes.
        /// </summary>
        public static lemon.Event onBeaten = new lemon.Event();
        /// <summary>
        /// Also sizes the shield arrays to m_maxHitPoints - 1 in Init. The ring index math in
        /// UpdateShields and TriggerLoseHitPoint depends on that relation.
        /// </summary>
        private int m_maxHitPoints = 3;
        private int m_currentHitPoints;
        /// <summary>
        /// Body radius. The sphere colliders return to it in Reset and after each hit, while a
        /// strong dash widens the collider to 1.5 times, 0.375.
        /// </summary>
        private float m_defaultRadius = 0.25f;
        private State m_state;
        public float acceleration = 35.0f;
        public float angularAcceleration = 200.0f;
        public float angularAccelerationAvoidance = 500.0f;
        public float repellingForce = 50.0f;
        public float targetRadiousSqrt = 0.5f;
        public float targetTime = 0.3f;
        /// <summary>
        /// Duration of the dash toward the player in PrepareAttack. Dashes planned by
        /// ProcessSeeking take their time from distance instead.
        /// </summary>
        public float dashTime = 0.32f;
        /// <summary>
        /// Multiplies m_attackAction's delay each time PrepareAttack fires, so the delay shrinks
        /// geometrically, e.g. 1.0, 0.9, 0.81.
        /// </summary>
        private float attackWaitTimeFactor = 0.9f;
        private PlayerStats m_currentTarget;
        private int numExplosionContours = 3;
        /// <summary>
        /// Ring width and the gap range. Gaps shrink from the max toward the min as speed rises,
        /// see UpdateShields.
        /// </summary>
        private float m_outterShieldsThickness = 0.02f;
        private float m_minOutterShieldsSpacing = 0.008f;
        private float m_maxOutterShieldsSpacing = 0.03f;

        // Variables.
        private float m_dynamicTargettingTimer;

        public float targetRadiousTimer;
        private ActionList m_actionAnimation = new ActionList();
        /// <summary>
        /// Position at the previous UpdateShields call. Its difference to the current position
        /// gives the frame's speed and heading.
        /// </summary>
        private Vector3 m_lastPosition;
        private Vector3[] m_intertiaDirection;
        /// <summary>
        /// Counts PrepareAttack dashes since entering Seeking. The fourth one, at value 3, also
        /// scales the transform.
        /// </summary>
        private int dashCombo;
        private float m_stateAccumTime;
        /// <summary>
        /// Holds the currently queued dash sequence. ProcessSeeking plans nothing new while it is
        /// active, and the Attacking state waits for it to end.
        /// </summary>
        private DelayedAction m_attackAction;
        //flat stuff

        private CircleContour[] m_circleContourIn;
        private CircleContour[] m_circleContourOut;
        private QuadrilateralContour[] m_squareContourIn;
        private QuadrilateralContour[] m_squareContourOut;
        /// <summary>
        /// Three explosion shapes. Each blends from its first contour pair to a second pair of
        /// radius 1.2, and m_explosionEffect plays all of them together.
        /// </summary>
        private Shape[] m_circleToSquare;
        private ActionParallelList m_explosionEffect;
        private int m_wallLayer;
        private int m_platformLayer;
        private int m_enemyLayer;
        private int m_playerLayer;
        /// <summary>
        /// Dashes planned since the last strong dash or since entering Seeking. It must exceed 7
        /// before a dash that finds the player becomes strong.
        /// </summary>
        private int m_attackCounter;
        /// <summary>
        /// The start, direction and hit surface normal of the last dash into a wall or platform.
        /// ProcessSeeking uses them to steer away from repeating that jump.
        /// </summary>
        private Vector3 m_lastJumpDirection;
        private Vector3 m_lastJumpOrigin;
        private Vector3 m_lastJumpNormal;

        public CircleElastic m_circle;
        public Circle m_circleDie;
        private TriangleSplitter m_circleDieSplitter;
        private Circle[] m_outterShields;
        private TriangleSplitter[] m_outterShieldSplitters;

        /// <summary>
        /// Trail circle pool with a round-robin index, and the earliest time the next circle may be
        /// emitted at emitRate per second.
        /// </summary>
        private Transform[] m_speedCircles;
        private int m_currentCircle;
        private float m_nextEmitTime;
        private float emitRate = 20.0f;

        /// <summary>
        /// Builds every visual piece once and ends with base.Init. Reset later restores these
        /// pieces without rebuilding them.
        /// </summary>
        public override void Init()
        {
            m_circle = CircleElastic.GenerateGameObject();
            m_circle.numSegments = 128;
            m_circle.headRadiousOut = m_defaultRadius;
            m_circle.headRadiousIn = 0.1f;
            m_circle.tailRadiousOut = 0.1f;
            m_circle.tailRadiousIn = 0.08f;
            m_circle.Init();

            // The tail follows the head by lerping at factor 12 with no inertia, so it trails
            // behind while the body moves.
            m_circle.tailRefenrece.mode = ElasticContraint.Mode.Lerp;
            m_circle.tailRefenrece.followFactor = 12.0f;
            m_circle.tailRefenrece.intertiaFactor = 0.0f;

            m_circle.transform.parent = transform;
            m_circle.transform.ResetLocal();

            m_circleDie = Circle.GenerateGameObject();
            m_circleDie.numSegments = 24;
            m_circleDie.outRadius = m_defaultRadius;
            m_circleDie.inRadius = 0.1f;
            m_circleDie.Init();

            m_circleDie.transform.parent = transform;
            m_circleDie.transform.ResetLocal();

            // The splitter's parent object holds the pieces the death animation scatters. It stays
            // hidden until then, and so does the death circle itself.
            m_circleDieSplitter = m_circleDie.gameObject.AddComponent<TriangleSplitter>();
            m_circleDieSplitter.Init(m_circleDie.gameObject, 0, 2);
            m_circleDieSplitter.parent.transform.parent = transform;
            m_circleDieSplitter.parent.SetActive(false);

            m_circleDie.gameObject.SetActive(false);

            // Get layers.
            m_wallLayer = 1 << LayerMask.NameToLayer("WallLayer");
            m_platformLayer = 1 << LayerMask.NameToLayer("PlatformLayer");
            m_enemyLayer = 1 << LayerMask.NameToLayer("Enemy") | 1 << LayerMask.NameToLayer("EnemyCollidesWithEnemies");
            m_playerLayer = 1 << LayerMask.NameToLayer("Player");

            // Create stuff.
            m_attackAction = new DelayedAction(Action.dummy, 0.0f);

            m_circleContourIn = new CircleContour[numExplosionContours];
            m_circleContourOut = new CircleContour[numExplosionContours];

            m_squareContourIn = new QuadrilateralContour[numExplosionContours];
            m_squareContourOut = new QuadrilateralContour[numExplosionContours];

            m_circleToSquare = new Shape[numExplosionContours];
            m_explosionEffect = new ActionParallelList();

            m_explosionEffect.name = "Dasher Boss Explosion Effect";
            float time = 0.2f;
            float delayPerShape = 0.015f;
            Shader explosionShader = ShaderUtils.transparentDiffuse;

            // Scale of each shape's inner and outer ring: shape 0 is the widest and shape 2 the
            // smallest.
            float[] targetInScale = {2.3f, 1.1f, 0.5f};
            float[] targetOutScale = {2.4f, 1.2f, 0.6f};
            for (int i = 0; i < numExplosionContours; i++)
            {
                // Circles.
                m_circleContourIn[i] = new CircleContour();
                m_circleContourIn[i].Init();
                m_circleContourIn[i].numSegments = 32;
                m_circleContourIn[i].radious = 0.4f;
                m_circleContourIn[i].transform.Rotate(Vector3.forward * 45.0f);
                m_circleContourIn[i].transform.localScale = Vector3.one * targetInScale[i];

                m_circleContourOut[i] = new CircleContour();
                m_circleContourOut[i].Init();
                m_circleContourOut[i].numSegments = 32;
                m_circleContourOut[i].radious = 0.8f;
                m_circleContourOut[i].transform.Rotate(Vector3.forward * 45.0f);
                m_circleContourOut[i].transform.localScale = Vector3.one * targetOutScale[i];

                // The second contour pair that the shape blends toward. Both contours use radius
                // 1.2 and the same inner scale, so in and out match at the blend's end.
                CircleContour i0 = new CircleContour();
                i0.Init();
                i0.numSegments = 32;
                i0.radious = 1.2f;
                i0.transform.Rotate(Vector3.forward * 45.0f);
                i0.transform.localScale = Vector3.one * targetInScale[i];

                CircleContour o0 = new CircleContour();
                o0.Init();
                o0.numSegments = 32;
                o0.radious = 1.2f;
                o0.transform.Rotate(Vector3.forward * 45.0f);
                o0.transform.localScale = Vector3.one * targetInScale[i];

                m_circleToSquare[i] = Shape.GenerateGameObject();
                m_circleToSquare[i].name = "explosion shape";
                m_circleToSquare[i].SetOutContours(m_circleContourOut[i], o0);
                m_circleToSquare[i].SetInContours(m_circleContourIn[i], i0);

                m_circleToSquare[i].gameObject.SetActive(false);
                m_circleToSquare[i].SetColor(StyleManager.currentPalette.enemy);
                // Each shape is turned a further 45 degrees: 0, 45 and 90.
                m_circleToSquare[i].transform.Rotate(Vector3.forward * 45.0f * i);
                m_circleToSquare[i].GetComponent<Renderer>().material.shader = explosionShader;

                ActionParallelList explosionAction = new ActionParallelList();
                explosionAction.Add(m_circleToSquare[i].GenerateBlendInterpolation(1.0f, time, Ease.Explosion));
                explosionAction.Add(new ColorAlphaMaterialInterpolation(m_circleToSquare[i].GetComponent<Renderer>().material, 0.0f, time, Ease.Explosion));

                // Start delays are drawn once here, from 0 up to 0.015 times the index. Shape 0
                // starts at once and shape 2 within 0.03 s, and every replay reuses these delays.
                m_explosionEffect.AddWithDelay(explosionAction, Random.Range(0.0f, delayPerShape * i));
            }

            // Two rings for three hit points.
            m_outterShields = new Circle[m_maxHitPoints - 1];
            m_outterShieldSplitters = new TriangleSplitter[m_maxHitPoints - 1];
            for (int i = 0; i < m_outterShields.Length; i++)
            {
                m_outterShields[i] = Instantiate(Resources.Load("circle", typeof(Circle)), transform.position, Quaternion.identity) as Circle;
                m_outterShields[i].name = "BomberBossCircleOutterShield";
                m_outterShields[i].transform.position = transform.position;
                m_outterShields[i].transform.parent = transform;
                // Same result as GetShieldInRadius with the widest gap. With a head radius of
                // 0.25, ring 0 spans 0.28 to 0.30 and ring 1 spans 0.33 to 0.35.
                m_outterShields[i].inRadius = m_circle.headRadiousOut + (m_outterShieldsThickness + m_maxOutterShieldsSpacing) * i + m_maxOutterShieldsSpacing;
                m_outterShields[i].outRadius = m_outterShields[i].inRadius + m_outterShieldsThickness;
                // Ring 0 gets PI and ring 1 gets 0.9 PI, interpolated by index over the ring
                // count.
                m_outterShields[i].space = Mathf.Lerp(Mathf.PI, Mathf.PI * 0.8f, (float) i/m_outterShields.Length);
                m_outterShields[i].angleOffset = i * 0.2f;
                m_outterShields[i].numSegments = 16;
                m_outterShields[i].THISISFUCKINGJOSE2 = true;
                m_outterShields[i].Init();

                m_outterShieldSplitters[i] = m_outterShields[i].gameObject.AddComponent<TriangleSplitter>();
                m_outterShieldSplitters[i].Init(m_outterShields[i].gameObject, 0, 2);
                // The pieces hang under their ring so they follow it, hidden until that ring is
                // destroyed.
                m_outterShieldSplitters[i].parent.transform.parent = m_outterShields[i].transform;
                m_outterShieldSplitters[i].parent.SetActive(false);
            }

            m_intertiaDirection = new Vector3[m_outterShields.Length];
            for (int i = 0; i < m_intertiaDirection.Length; i++)
            {
                m_intertiaDirection[i] = Vector3.up;
            }

            // Twelve trail circles reused round-robin. At most 20 emits per second means any one
            // circle comes back after at least 0.6 s, longer than its 0.5 s animation.
            int numCircles = 12;
            m_speedCircles = new Transform[numCircles];
            Circle circlePrefab = GamePrefabs.Get().circlePrefab;
            for (int i = 0; i < numCircles; i++)
            {
                Circle circle = Instantiate(circlePrefab);
                circle.numSegments = 16;
                circle.outRadius = 1.0f;
                // A zero inner radius makes a filled disc, which the trail later scales to between
                // 0.07 and 0.11.
                circle.inRadius = 0.0f;
                circle.Init();
                circle.gameObject.SetActive(false);

                m_speedCircles[i] = circle.transform;
            }

            m_circle.tailRefenrece.Reset();
            // Starts as if the boss had just dashed down onto a floor with an upward normal. The
            // first seek within 1 unit of here therefore uses the sideways rule: tangent (-1,0)
            // plus half of (0,1) gives (-0.89,0.45), up and to the left.
            m_lastJumpOrigin = transform.position;
            m_lastJumpDirection = -transform.up;
            m_lastJumpNormal = transform.up;
            base.Init();
        }

        /// <summary>
        /// Restores a pooled boss to full health and the Init state. The null checks let it run
        /// before Init has built the visuals.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            m_state = State.Init;
            GetComponent<Collider>().enabled = true;
            // Stays kinematic until DoUpdate's Init state hands the body to physics.
            GetComponent<Rigidbody>().isKinematic = true;
            m_currentTarget = null;
            targetRadiousTimer = 0.0f;
            m_stateAccumTime = 0.0f;

            // Undoes the 1.5x widening that a pending strong dash may have left.
            var spheres = GetComponents<SphereCollider>();
            for (int i = 0; i < spheres.Length; i++)
            {
                spheres[i].radius = m_defaultRadius;
            }

            m_currentHitPoints = m_maxHitPoints;

            color = StyleManager.currentPalette.enemy;

            m_lastJumpOrigin = transform.position;
            m_lastJumpDirection = -transform.up;
            m_lastJumpNormal = transform.up;

            if (m_circle != null)
            {
                m_circle.gameObject.SetActive(true);
                m_circle.color = StyleManager.currentPalette.enemy;
            }

            if (m_circleDie != null)
            {
                m_circleDie.gameObject.SetActive(false);
                m_circleDie.color = StyleManager.currentPalette.enemy;
                m_circleDie.outRadius = m_defaultRadius;
                m_circleDie.inRadius = 0.1f;
                m_circleDieSplitter.Reconstruct();
                m_circleDieSplitter.parent.SetActive(false);
            }

            if (m_outterShields != null)
            {
                // The two shield rings. A ring detached by TriggerLoseHitPoint is reparented and
                // re-centred here, and its renderer and pieces are restored.
                for (int i = 0; i < 2; i++)
                {
                    Vector3 direction = Vector3.Lerp(m_lastJumpDirection, Vector3.Cross(m_lastJumpDirection, Vector3.forward), (2.0f * Mathf.PI - m_outterShields[i].space) / Mathf.PI);
                    Quaternion targetRot = Quaternion.LookRotation(Vector3.forward, direction.normalized);
                    m_outterShields[i].transform.rotation = targetRot;
                    m_outterShields[i].inRadius = m_circle.headRadiousOut + (m_outterShieldsThickness + m_maxOutterShieldsSpacing) * i + m_maxOutterShieldsSpacing;
                    m_outterShields[i].outRadius = m_outterShields[i].inRadius + m_outterShieldsThickness;
                    m_outterShields[i].color = StyleManager.currentPalette.enemy;
                    m_outterShields[i].GetComponent<Renderer>().enabled = true;
                    m_outterShields[i].transform.parent = transform;
                    m_outterShields[i].transform.localPosition = Vector3.zero;
                    m_outterShields[i].transform.localRotation = Quaternion.identity;
                    m_outterShieldSplitters[i].Reconstruct();
                    m_outterShieldSplitters[i].parent.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Readies all three explosion shapes for a replay: visible, blend 0, enemy color and
        /// centred on the boss. The first contour pair shrinks to scale 0.25, so the blend grows
        /// outward toward the 1.2 pair.
        /// </summary>
        private void ShuffleExplosionAction()
        {
            for (int i = 0; i < numExplosionContours; i++)
            {
                m_circleToSquare[i].gameObject.SetActive(true);
                m_circleToSquare[i].blend = 0.0f;

                m_circleToSquare[i].color = StyleManager.currentPalette.enemy;
                m_circleToSquare[i].transform.position = transform.position;
                m_circleContourIn[i].transform.localScale = Vector3.one * 0.25f;
                m_circleContourOut[i].transform.localScale = Vector3.one * 0.25f;
            }
        }

        /// <summary>
        /// Motion effects, run in the Seeking, PreparingAttack and Attacking states. It emits trail
        /// circles at high speed and turns the remaining shield rings toward the heading while
        /// narrowing their gaps.
        /// </summary>
        private void UpdateShields()
        {
            Vector3 posDelta = transform.position - m_lastPosition;
            // Stored before the early return, so the next frame measures from here even while the
            // boss is still.
            m_lastPosition = transform.position;

            float speed = posDelta.magnitude/Time.deltaTime;
            // Below 0.001 the boss counts as still. This also keeps the zero delta from being
            // normalized below.
            if (speed < 0.001f)
            {
                return;
            }

            // The trail appears only above 2.4 units per second, and at most once every 1/emitRate
            // = 0.05 s.
            if (speed > 2.4f && Time.time > this.m_nextEmitTime)
            {
                Transform currentCircle = GetCircle();
                currentCircle.GetComponent<Renderer>().material.color = StyleManager.currentPalette.enemy;
                currentCircle.gameObject.SetActive(true);
                currentCircle.localScale = Vector3.zero;
                float radiousOffset = m_defaultRadius * 1.2f;
                // Random offset of up to ±0.15 on each axis around the centre.
                currentCircle.transform.position = transform.position + new Vector3(Random.Range(0.0f, radiousOffset) - radiousOffset * 0.5f, Random.Range(0.0f, radiousOffset) - radiousOffset * 0.5f, 0.0f);

                float duration = 0.5f;
                ActionList scaleCircleAction = new ActionList();
                Vector3 targetScale = Vector3.one * Random.Range(0.07f, 0.11f);
                // Grows for 0.2 s, shrinks for 0.3 s, then hides, matching the 0.5 s drift.
                scaleCircleAction.Add(new ScaleInterpolation(currentCircle, Vector3.zero, targetScale, duration * 0.4f, Ease.OutQuad));
                scaleCircleAction.Add(new ScaleInterpolation(currentCircle, targetScale, Vector3.zero, duration * 0.6f, Ease.OutQuad));
                scaleCircleAction.Add(new ActivateGameObject(currentCircle.gameObject, false));

                ActionParallelList params0 = new ActionParallelList();
                // Drifts by five times this frame's movement over 0.5 s, so faster motion throws
                // the circle further.
                params0.Add(new PositionInterpolationRelative(currentCircle, posDelta*5.0f, duration, Ease.Explosion));
                params0.Add(scaleCircleAction);

                m_nextEmitTime = Time.time + 1.0f / emitRate;
                params0.Execute();
            }

            Vector3 direction = posDelta.normalized;
            // The gap shrinks with speed: speed 0 gives 0.03, speed 5 gives 0.019, and 10 or more
            // gives 0.008.
            float spacing = Mathf.Lerp(m_maxOutterShieldsSpacing, m_minOutterShieldsSpacing, Mathf.Clamp01(speed * 0.1f));
            // Count of rings still present. At 3 hit points it is 2 (indices 0 and 1), at 2 only
            // ring 0, at 1 none. This matches TriggerLoseHitPoint, which removes index hp - 2.
            int maxIndex = (m_currentHitPoints - (m_maxHitPoints - 1)) + 1;
            for (int i = 0; i < maxIndex; i++)
            {
                // The quarter turns before and after make the slerp steer the ring's axis that
                // lies a quarter turn from its up vector, keeping that offset to the heading.
                m_outterShields[i].transform.Rotate(Vector3.forward * 90);
                // The slerp rate falls with index, 10 for ring 0 and 7 for ring 1, so the outer
                // ring lags behind.
                Vector3 newIntertiaDir = Vector3.Slerp(m_outterShields[i].transform.up, direction, Time.deltaTime * (10.0f - i * 3.0f));
                Quaternion newRot = Quaternion.LookRotation(Vector3.forward, newIntertiaDir.normalized);
                m_outterShields[i].transform.rotation = newRot;
                m_outterShields[i].transform.Rotate(Vector3.back * 90);

                m_outterShields[i].inRadius = GetShieldInRadius(i, spacing);
                m_outterShields[i].outRadius = m_outterShields[i].inRadius + m_outterShieldsThickness;
            }
        }

        /// <summary>
        /// Inner radius of a ring: head radius plus one gap, plus one ring width and one gap for
        /// each ring inside it.
        /// </summary>
        private float GetShieldInRadius(int shieldIndex, float shieldSpacing)
        {
            return m_circle.headRadiousOut + (m_outterShieldsThickness + shieldSpacing) * shieldIndex + shieldSpacing;
        }

        /// <summary>
        /// Wraps the index before use and then advances it, so successive calls cycle through 0 to
        /// 11.
        /// </summary>
        private Transform GetCircle()
        {
            m_currentCircle = m_currentCircle % m_speedCircles.Length;
            return m_speedCircles[m_currentCircle++];
        }

        /// <summary>
        /// Returns the no-op action where a sound action would go.
        /// </summary>
        protected override Action GetAppearSoundAction()
        {
            return Action.dummy;
        }

        public override bool OnSpawn(float spawnedWithDelay)
        {
            return base.OnSpawn(spawnedWithDelay);
        }

        /// <summary>
        /// One tick of the boss. BasicUpdate always runs, but the state machine pauses while
        /// enemies hide. Appearing and Dying wait for m_actionAnimation to finish, and Attacking
        /// returns to PreparingAttack once m_attackAction ends.
        /// </summary>
        public void DoUpdate()
        {
            if (!initialized)
            {
                return;
            }

            BasicUpdate();

            if (EnemyManager.HideAllAction.s_areEnemiesHiding)
            {
                return;
            }

            switch (m_state)
            {
                case State.Init:
                    // Hands the body to physics and starts tail and speed tracking from the
                    // current position, so the first UpdateShields sees no jump.
                    GetComponent<Rigidbody>().isKinematic = false;
                    m_circle.tailRefenrece.Reset();
                    m_lastPosition = transform.position;
                    // The longer intro, with its music resume, plays only the first time this
                    // stage is played.
                    if (m_enemyManager.IsFirstTimeWePlayThisStage())
                    {
                        DoIntroductionAnimation();
                    }
                    else
                    {
                        DoAppearAnimation();
                    }
                    m_state = State.Appearing;
                    break;

                case State.Appearing:
                    if (!m_actionAnimation.isActive)
                    {
                        SetState(State.Seeking);
                    }
                    break;

                case State.Seeking:
                    UpdateShields();
                    ProcessSeeking();
                    break;

                case State.PreparingAttack:
                    UpdateShields();
                    PrepareAttack();
                    break;

                case State.Attacking:
                    UpdateShields();
                    if (!m_attackAction.isActive)
                    {
                        SetState(State.PreparingAttack);
                    }
                    break;

                case State.Dying:
                    if (!m_actionAnimation.isActive)
                    {
                        // The death animation is done, so the boss goes back to the pool.
                        Remove();
                    }
                    break;
            }
            m_stateAccumTime += Time.deltaTime;
        }

        /// <summary>
        /// Replaces whatever m_actionAnimation held. The body scales up over 0.5 s. Then each ring
        /// opens from a full 2 PI space to its target and turns from facing down to facing left
        /// over 0.2 s, with ring i starting 0.2·i s later, about 0.9 s in all.
        /// </summary>
        private void DoAppearAnimation()
        {
            m_actionAnimation.Stop();
            m_actionAnimation.Clear();

            m_actionAnimation.Add(new ScaleInterpolation(m_circle.transform, Vector3.zero, Vector3.one, 0.5f, Ease.OutBack));
            ActionParallelList spaceParallelAction = new ActionParallelList();
            for (int i = 0; i < m_outterShields.Length; i++)
            {
                m_outterShields[i].space = 2.0f * Mathf.PI;
                m_outterShields[i].inRadius = GetShieldInRadius(i, m_maxOutterShieldsSpacing);
                m_outterShields[i].outRadius = m_outterShields[i].inRadius + m_outterShieldsThickness;
                Circle newCircle = m_outterShields[i];
                var targetSpace = Mathf.Lerp(Mathf.PI, Mathf.PI * 0.8f, (float) i/m_outterShields.Length);
                spaceParallelAction.AddWithDelay(new Circle.SpaceInterpolation(newCircle, 2.0f * Mathf.PI, targetSpace, 0.2f, Ease.OutSin), i * 0.2f);

                Quaternion initialRotation = Quaternion.LookRotation(Vector3.forward, -Vector3.up);
                Quaternion targetRotation = Quaternion.LookRotation(Vector3.forward, -Vector3.right);
                spaceParallelAction.AddWithDelay(new RotationInterpolation(newCircle.transform, initialRotation, targetRotation, 0.2f, Ease.OutSin), i * 0.2f);
            }
            m_actionAnimation.Add(spaceParallelAction);
            m_actionAnimation.Execute();
        }

        /// <summary>
        /// Slower variant for the first play: hidden body, 1 s wait, 1 s scale-up, rings over 0.6 s
        /// with the same 0.2 s stagger, a music resume, then a 0.7 s hold. That is about 3.5 s
        /// before Seeking.
        /// </summary>
        private void DoIntroductionAnimation()
        {
            m_actionAnimation.Stop();
            m_actionAnimation.Clear();

            m_circle.transform.localScale = Vector3.zero;
            m_actionAnimation.Add(new WaitAction(1.0f));
            m_actionAnimation.Add(new ScaleInterpolation(m_circle.transform, Vector3.zero, Vector3.one, 1.0f, Ease.OutBack));
            ActionParallelList spaceParallelAction = new ActionParallelList();
            for (int i = 0; i < m_outterShields.Length; i++)
            {
                m_outterShields[i].space = 2.0f * Mathf.PI;
                m_outterShields[i].inRadius = GetShieldInRadius(i, m_maxOutterShieldsSpacing);
                m_outterShields[i].outRadius = m_outterShields[i].inRadius + m_outterShieldsThickness;
                Circle newCircle = m_outterShields[i];
                var targetSpace = Mathf.Lerp(Mathf.PI, Mathf.PI * 0.8f, (float) i/m_outterShields.Length);
                spaceParallelAction.AddWithDelay(new Circle.SpaceInterpolation(newCircle, 2.0f * Mathf.PI, targetSpace, 0.6f, Ease.OutSin), i * 0.2f);

                Quaternion initialRotation = Quaternion.LookRotation(Vector3.forward, -Vector3.up);
                Quaternion targetRotation = Quaternion.LookRotation(Vector3.forward, -Vector3.right);
                spaceParallelAction.AddWithDelay(new RotationInterpolation(newCircle.transform, initialRotation, targetRotation, 0.6f, Ease.OutSin), i * 0.2f);
            }
            m_actionAnimation.Add(spaceParallelAction);
            m_actionAnimation.Add(new MusicManager.ResumeMusicAction());
            m_actionAnimation.Add(new WaitAction(0.7f));
            m_actionAnimation.Execute();
        }

        /// <summary>
        /// Every state change resets m_stateAccumTime. Entering Seeking also clears
        /// targetRadiousTimer, the dash combo and the strong-dash counter.
        /// </summary>
        private void SetState(State state)
        {
            m_state = state;
            switch (m_state)
            {
                case State.Init:
                    break;
                case State.Appearing:
                    break;
                case State.Seeking:
                    targetRadiousTimer = 0.0f;
                    dashCombo = 0;
                    m_attackCounter = 0;
                    break;
                case State.PreparingAttack:
                    break;
                case State.Attacking:
                    break;
                case State.Dying:
                    break;
            }
            m_stateAccumTime = 0.0f;
        }

        /// <summary>
        /// Stops the body first. If the target is in sight, it dashes in 0.32 s to the first
        /// surface past the player along the line of sight, because the cast ignores players and
        /// enemies. Otherwise it falls back to Seeking.
        /// </summary>
        private void PrepareAttack()
        {
            GetComponent<Rigidbody>().velocity = Vector3.zero;
            if (CanISeePlayer())
            {
                RaycastHit rh;
                Vector3 direction = m_currentTarget.transform.position - transform.position;
                direction.Normalize();
                Physics.SphereCast(transform.position, 0.1f, direction, out rh, Mathf.Infinity, ~(m_playerLayer | m_enemyLayer));

                PositionInterpolation attackBezierAction = new PositionInterpolation(transform, rh.point, dashTime, Ease.Explosion);
                attackBezierAction.useCurrentValueAsStart = true;
                attackBezierAction.SetLocal(false);
                // The fourth dash of a combo, at dashCombo 3, also scales the transform over 0.2
                // s.
                if (dashCombo == 3)
                {
                    ActionList parallelList = new ActionList();
                    parallelList.Add(attackBezierAction);
                    parallelList.Add(new ScaleInterpolation(transform, 2.0f, 0.2f, Ease.Explosion));
                    m_attackAction.SetAction(parallelList);
                }
                else
                {
                    m_attackAction.SetAction(attackBezierAction);
                }
                // Cuts the delay by 10% on each dash.
                m_attackAction.delayTime *= attackWaitTimeFactor;
                m_attackAction.Execute();
                dashCombo++;
                SetState(State.Attacking);
            }
            else
            {
                SetState(State.Seeking);
            }
        }

        /// <summary>
        /// Plans one dash when neither an animation nor a dash is running. It chooses a direction,
        /// may widen the collider for a strong dash, and queues a wait, the dash, an optional
        /// hit-point loss and a short wait in m_attackAction.
        /// </summary>
        private void ProcessSeeking()
        {
            // Keeps the same target until it is gone or dead.
            if (m_currentTarget == null || !m_currentTarget.IsAlive())
            {
                m_currentTarget = FindClosestPlayer();
            }

            if (!m_actionAnimation.isActive)
            {
                if (!m_attackAction.isActive)
                {
                    if (m_currentTarget != null)
                    {
                        bool isStrongDirection = false;
                        Vector3 targetDir = m_currentTarget.transform.position - transform.position;
                        targetDir.Normalize();

                        // Sideways rule: applies when the player lies within 60 degrees of the
                        // last jump direction (dot above 0.5), or when the boss is still within 1
                        // unit of its last jump origin.
                        if (Vector3.Dot(targetDir, m_lastJumpDirection) > 0.5f || (transform.position - m_lastJumpOrigin).sqrMagnitude < 1.0f)
                        {
                            // recently we jumped!
                            // make sure that we jump in the other direction
                            targetDir = Vector3.Cross(Vector3.forward, m_lastJumpNormal);

                            // Takes the tangent of the last surface, flipped to keep the last
                            // jump's sense. Example: floor normal (0,1) and last jump (0.6,-0.8).
                            // The cross gives (-1,0), whose dot is -0.6, so it flips to (1,0);
                            // adding half the normal gives (1,0.5), normalized (0.89,0.45).
                            if (Vector3.Dot(targetDir, m_lastJumpDirection) < 0.0f)
                            {
                                targetDir = -targetDir;
                            }

                            targetDir = targetDir + m_lastJumpNormal * 0.5f;
                            targetDir.Normalize();
                        }
                        else
                        {
                            // check if we are not going to end up in the 
                            // target platform

                            RaycastHit rh;
                            // Casts the body's width toward the player, ignoring enemies, to see
                            // what the dash would hit first.
                            if (Physics.SphereCast(transform.position, m_defaultRadius, targetDir, out rh, Mathf.Infinity, ~m_enemyLayer))
                            {
                                // A platform is in the way, so the boss aims just past whichever
                                // end is nearer the hit. Example: platform centred at (0,0), x
                                // scale 4, right (1,0), ends (2,0) and (-2,0). A hit at (1.5,0)
                                // picks (2,0), and a collider radius of 0.25 gives (2.5,0). The
                                // direction stays unnormalized until DashToDirection.
                                if (rh.collider.CompareTag("Platform"))
                                {
                                    Platform platform = rh.collider.gameObject.GetComponent<Platform>();
                                    Transform platformTransform = platform.transform;

                                    float platformHalfWidth = platformTransform.localScale.x*0.5f;
                                    Vector3 left = platformTransform.position + platformTransform.right*platformHalfWidth;
                                    Vector3 right = platformTransform.position - platformTransform.right*platformHalfWidth;
                                    float offsetByRadious = GetComponent<SphereCollider>().radius;

                                    if ((rh.point - left).sqrMagnitude < (rh.point - right).sqrMagnitude)
                                    {
                                        Vector3 newPos = left + platformTransform.right*offsetByRadious*2.0f;
                                        targetDir = newPos - transform.position;
                                    }
                                    else
                                    {
                                        Vector3 newPos = right - platformTransform.right*offsetByRadious*2.0f;
                                        targetDir = newPos - transform.position;
                                    }
                                }
                                else if (rh.collider.CompareTag(PlayerStats.playerTag) && m_attackCounter > 7)
                                {
                                    // A clear line to the player after more than 7 planned dashes,
                                    // so the 9th at the earliest, makes this a strong dash.
                                    isStrongDirection = true;
                                }
                            }
                        }

                        // Empties the sequence before refilling it.
                        m_attackAction.Clear();

                        if (isStrongDirection)
                        {
                            // A strong dash widens the collider to 0.375 and restarts the counter.
                            float radiusMultiplier = 1.5f;
                            float scaledRadious = m_defaultRadius * radiusMultiplier;
                            GetComponent<SphereCollider>().radius = scaledRadious;
                            m_attackCounter = 0;
                        }
                        else
                        {
                            GetComponent<SphereCollider>().radius = m_defaultRadius;
                        }

                        // The wait shrinks with hit points. At 3 it is 0.55 (0.44 s before the
                        // dash, 0.11 s after); at 1 it is 0.35 (0.28 s and 0.07 s).
                        float timeToWaitFactor = 0.25f + 0.1f * m_currentHitPoints;

                        m_attackAction.Add(new WaitAction(timeToWaitFactor * 0.8f));
                        m_attackAction.Add(DashToDirection(targetDir, isStrongDirection));
                        if (isStrongDirection)
                        {
                            // The strong dash costs the boss a hit point once it completes,
                            // crediting the target chosen now.
                            m_attackAction.Add(new TriggerLoseHitPointAction(this, m_currentTarget, targetDir));
                        }
                        m_attackAction.Add(new WaitAction(timeToWaitFactor * 0.2f));
                        m_attackAction.Execute();
                        m_attackCounter++;
                    }
                }
            }
        }

        /// <summary>
        /// Builds the dash along the flattened direction to the first wall or platform. When the
        /// cast hits nothing, it returns an empty parallel list and leaves the jump record
        /// unchanged.
        /// </summary>
        private Action DashToDirection(Vector3 direction, bool isStrong)
        {
            direction = new Vector3(direction.x, direction.y, 0.0f);
            direction.Normalize();
            ActionParallelList dashAction = new ActionParallelList();

            float offsetByRadious = GetComponent<SphereCollider>().radius;
            RaycastHit rh;
            // Starts half a radius behind the body, uses 1.1 times its radius, and checks wall and
            // platform layers only.
            if (Physics.SphereCast(transform.position - direction * offsetByRadious * 0.5f, offsetByRadious * 1.1f, direction, out rh, Mathf.Infinity, m_wallLayer | m_platformLayer))
            {
                // Time per unit of distance falls with hit points: 0.06 at 3 and 0.04 at 1, so a
                // 5-unit dash takes 0.3 s or 0.2 s.
                float time = (0.03f + 0.01f * m_currentHitPoints) * rh.distance;

                m_lastJumpDirection = direction;
                m_lastJumpOrigin = transform.position;
                m_lastJumpNormal = rh.normal;

                // bounce
                Vector3 target = rh.point + Vector3.Lerp(-direction, rh.normal, 0.5f)*offsetByRadious;
                Vector3 finalDirection = (target - transform.position).normalized;
                // The target backs off from the contact by the collider radius, along a
                // half-and-half mix of reverse travel and the normal. Moving (0.6,-0.8) onto a
                // floor with normal (0,1) gives an offset of (-0.3,0.9) times 0.25.
                PositionInterpolation attackBezierAction = new PositionInterpolation(transform, target, time, Ease.InSin);
                attackBezierAction.useCurrentValueAsStart = true;
                dashAction.Add(attackBezierAction);
                dashAction.Add(new SoundLibrary.CallPlaySoundAction(SoundLibrary.EffectList.DasherDash, gameObject));
                // The camera shake fires at 95% of the dash time.
                dashAction.AddWithDelay(new ExecuteAction(new ShakeCameraAction(0.2f, 8.0f, 0.08f)), time*0.95f);

                // The only dash without a bounce is a strong dash on the last hit point, where the
                // death animation follows.
                if (!isStrong || m_currentHitPoints > 1)
                {
                    float bounceStrength = 5.0f;
                    Vector3 bounceDirection = Vector3.Reflect(direction, rh.normal).normalized;
                    // Two pushes of 5 along the reflected direction, both at arrival. The wall
                    // sound plays a little earlier, at 90%.
                    dashAction.AddWithDelay(new AddVelocityAction(GetComponent<Rigidbody>(), bounceDirection*bounceStrength), time);
                    dashAction.AddWithDelay(new AddVelocityAction(GetComponent<Rigidbody>(), bounceDirection*bounceStrength), time);
                    dashAction.AddWithDelay(new SoundLibrary.CallPlaySoundAction(SoundLibrary.EffectList.DasherHitWall, gameObject), time*0.9f);
                }
                
                if (isStrong)
                {
                    // Around the impact, SetMinTimeAction starts 0.05 s before arrival.
                    // FinishMinTimeAction follows 0.2 s after that start on the final hit point,
                    // 0.1 s otherwise.
                    ActionParallelList minTimeAction = new ActionParallelList();
                    minTimeAction.Add(new SetMinTimeAction(this, 0.05f));
                    if (m_currentHitPoints == 1)
                    {
                        minTimeAction.AddWithDelay(new FinishMinTimeAction(this), 0.2f);
                    }
                    else
                    {
                        minTimeAction.AddWithDelay(new FinishMinTimeAction(this), 0.1f);
                    }
                    dashAction.AddWithDelay(new ExecuteAction(minTimeAction), time - 0.05f);
                }
            }
            return dashAction;
        }

        /// <summary>
        /// Gives the direction of the turn from currentDir to targetDir about z. It returns the
        /// cross product's z when its size exceeds 0.1 (about 5.7 degrees for unit vectors).
        /// Otherwise it returns 1 when the two point apart and 0 when they nearly agree.
        /// </summary>
        private float GetRotDir(Vector3 currentDir, Vector3 targetDir)
        {
            Vector3 cross = Vector3.Cross(currentDir, targetDir);
            var dot = Vector3.Dot(cross, Vector3.forward);
            if (Mathf.Abs(dot) > 0.1f)
            {
                return dot;
            }

            if (Vector3.Dot(currentDir, targetDir) < 0.0f)
            {
                return 1.0f;
            }

            return 0.0f;
        }

        /// <summary>
        /// Requires m_currentTarget to be set. Casts a 0.1 sphere from 0.1 ahead of the centre,
        /// ignoring enemies, and is true only when the first thing hit has the player tag.
        /// </summary>
        private bool CanISeePlayer()
        {
            RaycastHit rh;
            Vector3 direction = m_currentTarget.transform.position - transform.position;
            direction.Normalize();
            if (Physics.SphereCast(transform.position + direction * 0.1f, 0.1f, direction, out rh, Mathf.Infinity, ~m_enemyLayer))
            {
                return rh.collider.CompareTag(PlayerStats.playerTag);
            }
            return false;
        }

        /// <summary>
        /// Run by TriggerLoseHitPointAction after a strong dash, interrupting m_actionAnimation. At
        /// 1 hit point or below it plays the death; otherwise it removes the outermost remaining
        /// ring and plays the explosion.
        /// </summary>
        private void TriggerLoseHitPoint(PlayerStats playerKiller, Vector3 dashDirection)
        {
            ActionParallelList hitAction = new ActionParallelList();
            m_actionAnimation.Stop();
            m_actionAnimation.Clear();

            if (m_currentHitPoints <= 1)
            {
                // The pieces fly out from a point one unit back along the dash's reflection off
                // the last surface.
                Vector3 direction = Vector3.Reflect(dashDirection, m_lastJumpNormal).normalized;
                ChunksExplodeOriginAction explodeAction = new ChunksExplodeOriginAction(m_circleDieSplitter, transform.position - direction, 8.0f);
                ActionParallelList die = new ActionParallelList();
                die.Add(m_circleDieSplitter.GenerateScaleInterpolation(new Vector3(0.1f, 0.1f, 1.0f), 0.5f, 0.7f, 1.0f, 1.5f, Ease.InCubic));
                die.Add(explodeAction);

                ActionList complexFinalAction = new ActionList();
                complexFinalAction.Add(new ActivateGameObject(m_circleDieSplitter.parent, true));
                complexFinalAction.Add(die);
                complexFinalAction.Add(new ActivateGameObject(m_circleDieSplitter.parent, false));

                // Hides the body, then shows, scales and scatters the death pieces, then hides
                // them. Dying waits for all of this before Remove.
                m_actionAnimation.Add(new ActivateGameObject(m_circle.gameObject, false));
                m_actionAnimation.Add(complexFinalAction);

                m_actionAnimation.Execute();
                m_gameManagersSet.soundEffectPlayer.PlaySound(SoundLibrary.EffectList.DasherDie, gameObject);
                // Calls the base death directly, because this class's Die override only repels the
                // player.
                base.Die(playerKiller, -1, DieCause.Unknown);
                onBeaten.Dispatch();
                // Set directly rather than through SetState, so m_stateAccumTime keeps counting.
                m_state = State.Dying;
                return;
            }

            // Ring index is hp - 2: ring 1 at 3 hit points, ring 0 at 2. The ring is detached so
            // it stays in place while the boss moves, until Reset reparents it.
            var outterShieldToRemove = m_outterShields[m_currentHitPoints - (m_maxHitPoints - 1)];
            outterShieldToRemove.transform.parent = null;
            var splitter = m_outterShieldSplitters[m_currentHitPoints - (m_maxHitPoints - 1)];
            // The pieces implode toward a point one unit ahead along the dash.
            ChunksImplodeAction implodeAction = new ChunksImplodeAction(splitter, transform.position + dashDirection, 20.0f, 30.0f);
            ActionParallelList implodeDieAction = new ActionParallelList();
            implodeDieAction.Add(implodeAction);
            implodeDieAction.Add(splitter.GenerateScaleInterpolation(new Vector3(0.1f, 0.1f, 1.0f), 0.1f, 0.2f, 0.4f, 0.6f, Ease.InCubic));

            ActionList implodeAndDie = new ActionList();
            implodeAndDie.Add(new ActivateGameObject(splitter.parent, true));
            implodeAndDie.Add(new ActivateRenderer(outterShieldToRemove.GetComponent<Renderer>(), false));
            implodeAndDie.Add(implodeDieAction);
            implodeAndDie.Add(new ActivateGameObject(splitter.parent, false));

            m_actionAnimation.Add(implodeAndDie);
            m_gameManagersSet.soundEffectPlayer.PlaySound(SoundLibrary.EffectList.DasherDamage, gameObject);
            Hit(0.32f, playerKiller, DieCause.Unknown);
            // Decremented only after the ring was chosen, since the index depends on the value
            // before the hit.
            m_currentHitPoints--;
            // Undoes the strong dash's 1.5x collider.
            GetComponent<SphereCollider>().radius = m_defaultRadius;
            ShuffleExplosionAction();
            hitAction.Add(m_explosionEffect);
            hitAction.Execute();
            m_actionAnimation.Execute();
        }

        /// <summary>
        /// Wraps the base hide action alone in a parallel list.
        /// </summary>
        protected override Action SetupHideAction()
        {
            ActionParallelList hideParallelList = new ActionParallelList();
            hideParallelList.Add(base.SetupHideAction());
            return hideParallelList;
        }

        /// <summary>
        /// A player's hit does not kill the boss. If that player is attacking, its attack circle is
        /// repelled from the boss centre. Within this class, hit points fall only in
        /// TriggerLoseHitPoint.
        /// </summary>
        public override void Die(PlayerStats player, int attackID, DieCause dieCause)
        {
            if (player.c_attackCircle.IsAttacking())
            {
                player.c_attackCircle.Repel(transform.position);
            }
        }

        /// <summary>
        /// Ignored while spawning. Touching a player who is not attacking hurts that player.
        /// Hitting a wall or platform spawns particles tinted by the surface, and platforms are
        /// also pushed away.
        /// </summary>
        void OnCollisionEnter(Collision collision)
        {
            if (m_state == State.Init || m_state == State.Appearing)
            {
                return;
            }

            if (collision.collider.CompareTag(PlayerStats.playerTag))
            {
                PlayerStats player = collision.collider.GetComponent(typeof(PlayerStats)) as PlayerStats;

                if (!player.c_attackCircle.IsAttacking())
                {
                    player.Hit(PlayerStats.KillCause.Enemy);
                }
            }

            bool isWall = collision.collider.CompareTag("Wall");
            bool isPlatform = collision.collider.CompareTag("Platform");

            if (isWall || isPlatform)
            {
                if (collision.contacts.Length > 0)
                {
                    // Color source, in order: the two-sided mesh's front color, else the first
                    // child renderer's material color, else white.
                    Color collisionColor = Color.white;
                    TwoSidedMeshControl collitionParentColor = collision.gameObject.GetComponentInChildren(typeof(TwoSidedMeshControl)) as TwoSidedMeshControl;
                    if (collitionParentColor)
                    {
                        collisionColor = collitionParentColor.GetFrontColor();
                    }
                    else
                    {
                        Renderer renderer = collision.gameObject.GetComponentInChildren(typeof(Renderer)) as Renderer;
                        if (renderer)
                        {
                            collisionColor = renderer.material.color;
                        }
                    }
                    CollisionParticles collisionParticles = InstancePoolManager<CollisionParticles>.Get().GetInstance();
                    // Placed 0.05 off the first contact point, along its normal.
                    collisionParticles.Setup(collision.contacts[0].point + collision.contacts[0].normal * 0.05f, collision.contacts[0].normal, collisionColor);
                }

                if (isPlatform)
                {
                    // The platform gains 3 units per second of velocity, directed away from the
                    // boss centre.
                    Vector3 dir = collision.collider.transform.position - transform.position;
                    collision.collider.GetComponent<Rigidbody>().velocity += dir.normalized * 3.0f;
                }
            }
        }

        /// <summary>
        /// Keeps the body circle's color in step with the base color.
        /// </summary>
        public override void SetColor(Color color)
        {
            base.SetColor(color);
            if (m_circle != null)
            {
                m_circle.color = color;
            }
        }

        /// <summary>
        /// Stops any running animation before the instance returns to the pool.
        /// </summary>
        public override void Remove()
        {
            base.Remove();
            m_actionAnimation.Stop();
            InstancePoolManager<DasherBoss>.Get().AddInstanceToPool(this);
        }

        /// <summary>
        /// Action wrapper, so a hit-point loss can sit at the end of the dash sequence in
        /// m_attackAction.
        /// </summary>
        private class TriggerLoseHitPointAction : Action
        {
            private DasherBoss m_dasherBoss;
            private PlayerStats m_playerKiller;
            private Vector3 m_dashDirection;

            public TriggerLoseHitPointAction(DasherBoss dasherBoss, PlayerStats playerKiller, Vector3 dashDirection)
            {
                m_dasherBoss = dasherBoss;
                m_playerKiller = playerKiller;
                m_dashDirection = dashDirection;
            }

            /// <summary>
            /// Fires once and reports Stopped, so the sequence moves on after a single step.
            /// </summary>
            protected override ActionStatus Step()
            {
                m_dasherBoss.TriggerLoseHitPoint(m_playerKiller, m_dashDirection);
                return ActionStatus.Stopped;
            }
        }
    }
}
