/*
 * Runs a square target that a live player must stay inside for half a second of accumulated time
 * before it blows up. Init builds a translucent centre square plus a dashed border made of small
 * quads, and DoUpdate moves through Init, Idle and Exploding states. The trigger callbacks record
 * which player is inside, and Idle adds frame time only while that player is set and alive. As
 * time builds up, the centre square shrinks from its left edge like a progress bar. Reset returns
 * everything to the Init state so the instance can be reused from the pool.
 */
using System.Collections.Generic;
using UnityEngine;
using lemon;

namespace flatHeroes
{
    public class StandStillTarget : Enemy
    {
        private Quadrilateral m_quad = null;
        /// <summary>
        /// Border dashes, in the order they are built: top side going right, right side going down,
        /// bottom side going left, then left side going up.
        /// </summary>
        private List<Quadrilateral> m_quadSides = null;
        /// <summary>
        /// Full-size scale of each dash, at the same index as m_quadSides. Reset zeroes the live
        /// scales, so the appear animation reads its target scales from here.
        /// </summary>
        private List<Vector3> m_quadScales = null;

        /// <summary>
        /// Total seconds a player has spent inside. Leaving the trigger does not clear it; only
        /// Reset does, so progress is kept between visits.
        /// </summary>
        private float m_timeInside = 0;

        private PlayerStats m_playerTriggerer = null;

        private eState m_state = eState.Init;

        private float m_quadHalfSize = 0.25f;
        private float m_sidesSubLength = 0.1f;
        private float m_sidesSpacing = 0.08f;
        private float m_sidesWidth = 0.01f;

        private float m_timeInsideNeeded = 0.5f;

        /// <summary>
        /// m_dyingAnimation is cleared and executed without ever having actions added, so the
        /// Exploding state only waits on an empty list.
        /// </summary>
        private ActionParallelList m_appearAnimation = new ActionParallelList();
        private ActionParallelList m_dyingAnimation = new ActionParallelList();

        public override void Init()
        {
            m_quad = Quadrilateral.GenerateGameObject();
            m_quad.transform.position = transform.position;
            m_quad.vertices = new Vector3[] {
            new Vector3(-m_quadHalfSize, m_quadHalfSize, 0),
            new Vector3(-m_quadHalfSize, -m_quadHalfSize, 0),
            new Vector3(m_quadHalfSize, m_quadHalfSize, 0),
            new Vector3(m_quadHalfSize, -m_quadHalfSize, 0) };
            m_quad.transform.parent = transform;
            m_quad.GetComponent<Renderer>().material = material;

            float initOffset = 0;

            m_quadSides = new List<Quadrilateral>();
            m_quadScales = new List<Vector3>();

            // Each call returns the part of a dash (positive) or of a gap (negative) that did not
            // fit on its side. That value is passed to the next side so the dash pattern continues
            // around the corners.
            initOffset = InitSideQuads(new Vector3(-m_quadHalfSize, m_quadHalfSize-m_sidesWidth, 0),
                Vector3.right, initOffset);
            initOffset = InitSideQuads(new Vector3(m_quadHalfSize-m_sidesWidth, m_quadHalfSize, 0),
                Vector3.down, initOffset);
            initOffset = InitSideQuads(new Vector3(m_quadHalfSize, -m_quadHalfSize+m_sidesWidth, 0),
                Vector3.left, initOffset);
            initOffset = InitSideQuads(new Vector3(-m_quadHalfSize+m_sidesWidth, -m_quadHalfSize, 0),
                Vector3.up, initOffset);

            base.Init();
        }

        /// <summary>
        /// Places dashes along one side, starting at initPos and moving in direction. Dashes are
        /// m_sidesSubLength long with m_sidesSpacing gaps, running from distance 2*width to
        /// maxDistance. The return value carries any cut-off dash or gap on to the next side.
        /// </summary>
        private float InitSideQuads(Vector3 initPos, Vector3 direction, float initOffset)
        {
            // A negative incoming offset is a leftover gap, so the first dash starts that much
            // further along. A positive offset shortens the first dash instead, as seen at
            // subLength below.
            float distance = (m_sidesWidth * 2) + Mathf.Max(-initOffset, 0);
            float maxDistance = (m_quadHalfSize * 2) - m_sidesWidth;
            float tmpInitDistance = 0;

            initOffset = Mathf.Max(0, initOffset);

            while (distance + Mathf.Abs(tmpInitDistance) < maxDistance)
            {
                Quadrilateral quad = Quadrilateral.GenerateGameObject();
                quad.transform.position = transform.position;
                quad.vertices = new Vector3[] {
                new Vector3(-1, 1, 0),
                new Vector3(-1, -1, 0),
                new Vector3(1, 1, 0),
                new Vector3(1, -1, 0) };
                quad.transform.parent = transform;
                quad.GetComponent<Renderer>().material = material;

                float subLength = m_sidesSubLength - initOffset;
                initOffset = 0;

                // A dash that would run past the end is shortened to stop one width past
                // maxDistance, and the cut-off length is kept in tmpInitDistance for the next
                // side.
                if (distance + subLength > maxDistance)
                {
                    subLength = (maxDistance - distance) + m_sidesWidth;
                    tmpInitDistance = m_sidesSubLength - subLength;
                }

                Vector3 dimentionFilter = new Vector3(Mathf.Abs(direction.x), Mathf.Abs(direction.y), Mathf.Abs(direction.z));

                // The quad's vertices span -1..1, so a scale s covers 2s units. Across the side
                // this gives 2*width of thickness, and along the direction it gives width +
                // (subLength/2 - width) = subLength/2, so the full length is subLength.
                quad.transform.localScale = Vector3.one * m_sidesWidth + dimentionFilter * (subLength * .5f - m_sidesWidth);
                quad.transform.localPosition = initPos + direction * (distance + subLength * .5f);

                m_quadSides.Add(quad);
                m_quadScales.Add(quad.transform.localScale);

                distance += subLength;

                // Gaps are added only when the dash fitted. With the default sizes on the top
                // side, dashes end at 0.12, 0.30 and 0.48, and the last gap only fits 0.01 of its
                // 0.08. That returns about -0.07, so the right side's first dash starts at 0.09
                // instead of 0.02.
                if (tmpInitDistance < 0.001f)
                {
                    float spacing = m_sidesSpacing;

                    if (distance + spacing > maxDistance)
                    {
                        spacing = maxDistance - distance;
                        tmpInitDistance = -(m_sidesSpacing - spacing);
                    }

                    distance += spacing;
                }
            }

            return tmpInitDistance;
        }

        public override void Reset()
        {
            m_state = eState.Init;

            if (m_quad != null)
            {
                // Scale (0,0,1) hides the square until the Init state grows it back to
                // Vector3.one.
                m_quad.transform.localScale = new Vector3(0, 0, 1);
                m_quad.GetComponent<Renderer>().enabled = true;
            }

            if (m_quadSides != null)
            {
                for (int i = 0; i < m_quadSides.Count; i++)
                {
                    m_quadSides[i].transform.localScale = new Vector3(0, 0, 1);
                }
            }

            m_playerTriggerer = null;
            m_timeInside = 0;

            color = StyleManager.currentPalette.enemy;
        }

        protected override Action GetAppearSoundAction()
        {
            return Action.dummy;
        }

        private enum eState
        {
            Init,
            Idle,
            Exploding
        }

        public void DoUpdate()
        {
            BasicUpdate();

            if (m_hideAction.IsActive())
            {
                return;
            }

            switch (m_state)
            {
                case eState.Init:
                    m_appearAnimation.Clear();
                    m_appearAnimation.Add(new ScaleInterpolation(
                        m_quad.transform, Vector3.one, 0.2f, Ease.OutBack));

                    for (int i = 0; i < m_quadSides.Count; i++)
                    {
                        // Each dash starts after the centre's 0.2 s grow, 0.05 s later than the
                        // previous dash, so the border fills in clockwise.
                        m_appearAnimation.Add(new DelayedAction(new ScaleInterpolation(
                            m_quadSides[i].transform, Vector3.zero, m_quadScales[i], 0.3f, Ease.OutBackLight),
                            0.2f + 0.05f * i));
                    }

                    m_appearAnimation.Execute();

                    m_state = eState.Idle;
                    break;

                case eState.Idle:
                    // Moves the left edge: at 0 s size is 0.25 (full square), at 0.25 s it is 0
                    // (half width), and at 0.5 s it is -0.25, where both left vertices meet the
                    // right edge.
                    float size = (0.5f - m_timeInside / m_timeInsideNeeded) * m_quadHalfSize * 2.0f;

                    m_quad.SetVertex(Horizontal.Left, Vertical.Top, new Vector3(-size, m_quadHalfSize, 0));
                    m_quad.SetVertex(Horizontal.Left, Vertical.Down, new Vector3(-size, -m_quadHalfSize, 0));

                    if (m_playerTriggerer != null)
                    {
                        if (!m_playerTriggerer.IsAlive())
                        {
                            // A dead player stops the timer but the time gathered so far is kept,
                            // so another player continues from the same progress.
                            m_playerTriggerer = null;
                            return;
                        }

                        m_timeInside += Time.deltaTime;

                        if (m_timeInside >= m_timeInsideNeeded)
                        {
                            m_state = eState.Exploding;

                            m_dyingAnimation.Clear();

                            m_dyingAnimation.Execute();
                        }
                    }
                    break;

                case eState.Exploding:
                    if (!m_dyingAnimation.IsActive())
                    {
                        // Credits the kill to the player that completed the timer.
                        base.Die(m_playerTriggerer, -1, DieCause.Unknown);

                        Remove();
                    }
                    break;
            }
        }

        void OnTriggerEnter(Collider other)
        {
            if (m_hideAction.IsActive())
            {
                return;
            }

            if (m_state == eState.Exploding)
            {
                return;
            }

            if (other.CompareTag(PlayerStats.playerTag))
            {
                PlayerStats player = other.GetComponent<PlayerStats>();
                if (player.IsAlive())
                {
                    // The latest live player to enter replaces any earlier one.
                    m_playerTriggerer = player;
                }
            }
        }

        void OnTriggerExit(Collider other)
        {
            if (m_hideAction.IsActive())
            {
                return;
            }

            if (m_state == eState.Exploding)
            {
                return;
            }

            if (other.CompareTag(PlayerStats.playerTag))
            {
                PlayerStats player = other.GetComponent<PlayerStats>();
                // Only the recorded player leaving clears it; other players leaving have no
                // effect.
                if (m_playerTriggerer == player)
                {
                    m_playerTriggerer = null;
                }
            }
        }

        public override void Die(PlayerStats player, int attackID, DieCause dieCause)
        {
            if (m_hideAction.IsActive())
            {
                return;
            }

            if (m_state == eState.Exploding)
            {
                return;
            }

            // Kills credited to a player are ignored; only player-less kills pass, so attacks
            // cannot destroy this target.
            if (player != null)
            {
                return;
            }

            m_playerTriggerer = null;

            m_state = eState.Exploding;

            m_dyingAnimation.Clear();

            m_dyingAnimation.Execute();

            base.Die(player, attackID, DieCause.Unknown);
        }

        public override void SetColor(Color color)
        {
            base.SetColor(color);

            if (m_quad != null)
            {
                // The centre square is drawn at 0.3 alpha while the border dashes keep the full
                // colour.
                m_quad.color = new Color(color.r, color.g, color.b, .3f);
            }
            if (m_quadSides != null)
            {
                for (int i = 0; i < m_quadSides.Count; i++)
                {
                    m_quadSides[i].color = color;
                }
            }
        }

        public override void Remove()
        {
            base.Remove();

            // After base removal the instance is returned to its pool so it can be spawned again
            // after Reset.
            InstancePoolManager<StandStillTarget>.Get().AddInstanceToPool(this);
        }
    }
}
