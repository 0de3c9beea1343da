/*
 * Drives a ball whose state machine has three live states: Off, Normal and Exploding. In Normal it
 * tints itself by speed, steers its trail and resists gravity. Collisions and HitHard set its
 * velocity and briefly slow time. ExplodeAndReset configures the chunk explosion and then enters
 * Exploding. Update returns to Normal when that action ends, and Normal puts the ball back at the
 * origin at rest.
 */
using UnityEngine;
using lemon;

namespace flatHeroes
{
    public class VolleyBall : LemonObject 
    {
        /// <summary>
        /// Six-segment filled circle that gives the ball its shape.
        /// </summary>
        private Circle c_circle;
        private ActionList m_slowMoAction;
        private MultiplyTimeAction m_multiplyTimeAction;
        private TriangleSplitter m_explosionTriangles;
        private ActionList m_explosionAction;
        private ChunksExplodeOriginAction m_chunksExplodeAction;
        private int m_platformLayer;
        private int m_goalsLayer;

        public TrailTail c_trailTail;

        /// <summary>
        /// Three colors ordered slow, middle, fast; GetCurrentColor blends between neighbours by
        /// speed.
        /// </summary>
        private Color[] m_speedColors;
        private Action m_currentStatusAciton;
        private float m_defaultScale = 0.5f;
        private float m_minSpeedOnPlayerCollision = 4;
        private float m_minSpeedOnCollision = 3;
        private float m_playerStickMultiplier = 0.4f;
        private float m_speedForLastColor = 30;
        /// <summary>
        /// Starts at -1, so the first HitHard call is treated as a new attack.
        /// </summary>
        private int m_lastAttackId = -1;

        private State m_currentState = State.Normal;

        public enum State
        {
            Off,
            Normal,
            Exploding,
            Count
        }

        protected override void Awake()
        {
            base.Awake();

            transform.localScale = Vector3.one * m_defaultScale;
            c_circle = gameObject.AddComponent<Circle>();
            InitCircle();
            InitExplosionTris();

            // The 0.1 multiplier is overwritten by HitHard before each run. The list scales time,
            // waits 0.05, then ends the multiplier.
            m_multiplyTimeAction = new MultiplyTimeAction(this, 0.1f);
            m_slowMoAction = new ActionList();
            m_slowMoAction.Add(m_multiplyTimeAction);
            m_slowMoAction.Add(new WaitAction(0.05f));
            m_slowMoAction.Add(new FinishTimeMultiplierAction(this));

            // Converted to bitmasks so the two layers can be combined for the raycast in HitHard.
            m_platformLayer = 1 << LayerMask.NameToLayer("PlatformLayer");
            m_goalsLayer = 1 << LayerMask.NameToLayer("Goals");
        }

        void Start ()
        {
            c_trailTail.SetMaterial(GetComponent<Renderer>().material);

            m_speedColors = new Color[3];
            m_speedColors[0] = StyleManager.Get().GetSpecialColor(); // slow color
            m_speedColors[2] = StyleManager.Get().GetAttackColor(-1); // (Related to attack) fastest color
            // The middle color sits 20% of the way from the slow color to the fast color.
            m_speedColors[1] = Color.Lerp(m_speedColors[0], m_speedColors[2], 0.2f); // middle color
        }

        void InitExplosionTris()
        {
            m_explosionTriangles = gameObject.AddComponent<TriangleSplitter>();
            // Splits the ball into triangles kept under a separate parent, which stays inactive
            // until an explosion.
            m_explosionTriangles.Init(gameObject, 0, 2);
            m_explosionTriangles.parent.transform.parent = transform;

            m_chunksExplodeAction = new ChunksExplodeOriginAction(m_explosionTriangles, Vector3.zero, 0);

            var returnBallActions = new ActionParallelList();
            // The triangles shrink, fly apart and the trail fades in parallel. The list wraps this
            // between showing and hiding the triangle parent.
            returnBallActions.Add(m_explosionTriangles.GenerateScaleInterpolation(new Vector3(0.1f, 0.1f, 1f), 0, 0, 0.5f, 0.6f, Ease.InCubic));
            returnBallActions.Add(m_chunksExplodeAction);
            returnBallActions.Add(c_trailTail.GenerateHideTrailTail(0.3f));

            m_explosionAction = new ActionList();
            m_explosionAction.Add(new ActivateGameObject(m_explosionTriangles.parent, true));
            m_explosionAction.Add(returnBallActions);
            m_explosionAction.Add(new ActivateGameObject(m_explosionTriangles.parent, false));

            m_explosionTriangles.parent.SetActive(false);
        }

        void InitCircle()
        {
            c_circle.numSegments = 6;
            c_circle.outRadius = 0.5f;
            c_circle.inRadius = 0.0f;
            c_circle.Init();
        }

        void Update()
        {
            switch (m_currentState)
            {
                case State.Normal:
                    var vel = GetComponent<Rigidbody>().velocity;

                    // Below 0.1 speed the trail keeps its last direction, instead of following a
                    // near-zero velocity.
                    if (vel.magnitude > 0.1f)
                    {
                        c_trailTail.trailDirection = GetComponent<Rigidbody>().velocity.normalized;
                    }

                    GetComponent<Renderer>().material.color = GetCurrentColor();
                    break;
                case State.Exploding:
                    // Exploding lasts as long as the explosion action is active, then the ball
                    // resets.
                    if (!m_currentStatusAciton.isActive)
                    {
                        SetState(State.Normal);
                    }
                    break;
            }
        }

        public void SetState(State newState)
        {
            // Re-entering the current state does nothing, so the reset and explosion can't be
            // triggered twice by repeated calls.
            if (m_currentState == newState)
                return;

            m_currentState = newState;
            m_currentStatusAciton = null;

            switch (m_currentState)
            {
                case State.Off:
                    c_trailTail.GenerateHideTrailTail(0).Execute();
                    GetComponent<Rigidbody>().isKinematic = true;
                    GetComponent<Renderer>().enabled = false;
                    GetComponent<Collider>().enabled = false;
                    m_currentStatusAciton = Hide();
                    break;

                case State.Normal:
                    // Colors are read again on every reset so they follow the current style.
                    m_speedColors[0] = StyleManager.Get().GetSpecialColor(); // slow color
                    m_speedColors[2] = StyleManager.Get().GetAttackColor(-1); // (Related to attack) fastest color
                    m_speedColors[1] = Color.Lerp(m_speedColors[0], m_speedColors[2], 0.2f); // middle color

                    c_trailTail.ShowTrailTail().Execute();
                    GetComponent<Rigidbody>().isKinematic = false;
                    GetComponent<Renderer>().enabled = true;
                    GetComponent<Collider>().enabled = true;
                    // Rebuilds the triangles for the next explosion and places the ball at the
                    // origin with zero velocity.
                    m_explosionTriangles.Reconstruct();
                    m_explosionTriangles.parent.SetActive(false);
                    transform.position = Vector3.zero;
                    transform.rotation = Quaternion.identity;
                    GetComponent<Rigidbody>().velocity = Vector3.zero;
                    break;

                case State.Exploding:
                    GetComponent<Rigidbody>().isKinematic = true;
                    GetComponent<Renderer>().enabled = false;
                    GetComponent<Collider>().enabled = false;
                    // Assumes ExplodeAndReset has already aimed the chunk action, since it runs
                    // straight away below.
                    m_currentStatusAciton = m_explosionAction;
                    break;
            }

            if (m_currentStatusAciton != null)
                m_currentStatusAciton.Execute();
        }

        private Color GetCurrentColor()
        {
            // Speed is divided by 30 and scaled by 3 colors. At speed 5: scaled 0.5, index 0, so
            // colors 0 and 1 are blended at 0.5. At speed 12: scaled 1.2, so colors 1 and 2 are
            // blended at 0.2. From speed 20 up: index 2, so the last color alone.
            float t = GetComponent<Rigidbody>().velocity.magnitude / m_speedForLastColor;
            float scaledValue = t * m_speedColors.Length;
            int nextColorInd = Mathf.FloorToInt(scaledValue);
            float frac = scaledValue - nextColorInd;
            Color curColor = m_speedColors[0];

            if (nextColorInd >= m_speedColors.Length - 1)
            {
                curColor = m_speedColors[m_speedColors.Length - 1];
            }
            else
            {
                curColor = Color.Lerp(m_speedColors[nextColorInd], m_speedColors[nextColorInd + 1], frac);
            }

            return curColor;
        }

        void FixedUpdate()
        {
            if (m_currentState != State.Normal)
                return;

            // Opposite Gravity to slow down :)
            GetComponent<Rigidbody>().velocity -= Physics.gravity * 0.2f * Time.deltaTime;
        }

        // Shoot off a bit if hit a wall
        void OnCollisionEnter(Collision collision)
        {
            // Collisions are ignored unless the ball is in play.
            if (m_currentState != State.Normal)
                return;

            if (collision.collider.CompareTag(PlayerStats.playerTag))
            {
                // Direction away from the player, biased upward by subtracting gravity. Half the
                // impact speed is then added along it.
                Vector3 fromPlayer = (transform.position - collision.collider.transform.position).normalized - Physics.gravity;
                GetComponent<Rigidbody>().velocity += collision.relativeVelocity.magnitude * fromPlayer.normalized * 0.5f;

                // Comparing squared speeds avoids a square root. A zero velocity stays zero,
                // because normalizing a zero vector gives zero.
                if (GetComponent<Rigidbody>().velocity.sqrMagnitude < m_minSpeedOnPlayerCollision * m_minSpeedOnPlayerCollision)
                    GetComponent<Rigidbody>().velocity = GetComponent<Rigidbody>().velocity.normalized * m_minSpeedOnPlayerCollision;
            }
            else
            {
                // Other surfaces only enforce a floor speed of 3.
                if (GetComponent<Rigidbody>().velocity.sqrMagnitude < m_minSpeedOnCollision * m_minSpeedOnCollision)
                    GetComponent<Rigidbody>().velocity = GetComponent<Rigidbody>().velocity.normalized * m_minSpeedOnCollision;
            }
        }

        // Explode into tiny triangles
        public void ExplodeAndReset(Vector3 goalDir)
        {
            float camShakeDuration = 0.2f;
            // Shake strength grows with speed: at speed 10 it is 10*0.01+0.02 = 0.12.
            float camShakeRange = GetComponent<Rigidbody>().velocity.magnitude * 0.01f + 0.02f;
            CameraManager.Get().ShakeCam(camShakeDuration, 10f, camShakeRange);

            // The burst origin is shifted along x by goalDir.x, and its strength is the current
            // speed. It must be set before SetState runs the explosion.
            m_chunksExplodeAction.Set(transform.position + (Vector3.right * goalDir.x), GetComponent<Rigidbody>().velocity.magnitude);
            SetState(State.Exploding);
        }

        public void HitHard(PlayerStats player, int attackId, float hitForce)
        {
            var collider = player.c_playerMovement;

            // Player move + direction to ball
            Vector2 playerMove = collider.GetMovementDirection();
            Vector3 playerImpact = (transform.position - player.transform.position).normalized;
            // Movement input adds 0.4 of the player's direction. The sum is not renormalized, so
            // the final speed can exceed hitForce.
            playerImpact += new Vector3(playerMove.x, playerMove.y) * m_playerStickMultiplier;

            // Should not increase speed if stronger than hitForce if hitting the ball during the same attack (multiple hits)
            if (m_lastAttackId != attackId || 
                GetComponent<Rigidbody>().velocity.magnitude < hitForce)
            {
                GetComponent<Rigidbody>().velocity = playerImpact * hitForce;
            }
            
            // Harder hits get a stronger slowdown. hitForce 10 gives 0.5, and anything up to 5
            // gives 1, meaning no slowdown.
            float shotTime = Mathf.Min(1f, 5f / hitForce);

            // slow down if hit towards goal
            RaycastHit hit;

            // Casts along the new velocity against platforms and goals. If the first thing hit is
            // tagged Goal, the slowdown doubles.
            if (Physics.Raycast(transform.position, GetComponent<Rigidbody>().velocity, out hit, Mathf.Infinity, m_platformLayer | m_goalsLayer) && 
                hit.collider.gameObject.CompareTag("Goal"))
            {
                shotTime *= 0.5f;
            }

            m_multiplyTimeAction.multiplier = shotTime;

            // While a slowdown is already running, only the multiplier is updated and no new one
            // starts. A camera shake is added above hitForce 15.
            if (!m_slowMoAction.isActive)
            {
                if (hitForce > m_speedForLastColor * 0.5f)
                    CameraManager.Get().ShakeCam(0.1f, 10f, 0.1f);

                m_slowMoAction.Execute();
            }

            m_lastAttackId = attackId;
        }
    }
}
