/*
 * Draws a single scene-wide aiming cursor for the mouse-and-keyboard player: a circle at the
 * mouse's world position, a bar beside it pointing at the player and a bar on the player pointing
 * at the mouse. PlayerController hands it to an owner through SetPlayer and takes it back through
 * Deactivate, which also disables the object so Update never runs without an owner. Each frame
 * Update positions the pieces and, only while no animation is running, starts a show or hide
 * animation when the owner's AreYouAwesome result or the in-game state no longer matches the
 * visibility flag. The static instance is set in Awake, so Get returns the most recently awoken
 * cursor.
 */
using UnityEngine;
using lemon;

namespace flatHeroes
{
    //----------------------------------------------------------------------------------
    public class PlayerCursor : MonoBehaviour
    {
        private PlayerStats m_owner = null;
        private PlayerController m_playerController = null;
        /// <summary>
        /// Sizes in world units; bar lengths are the y scales reached by the show animation.
        /// </summary>
        private float m_barWidth = 0.02f;
        private float m_barOnCursorLength = 0.02f;
        private float m_barOnPlayerLength = 0.1f;
        private float m_cursorInRadius = 0.02f;
        private float m_cursorOutRadius = 0.06f;

        /// <summary>
        /// Generated in Awake and shared by every owner; SetPlayer and Deactivate toggle them
        /// together.
        /// </summary>
        private Quadrilateral m_barOnCursor = null;
        private Quadrilateral m_barOnPlayer = null;
        private Circle m_circleCursor = null;

        private bool m_isVisible = false;
        private ActionParallelList m_currentAction;

        /// <summary>
        /// Set in Awake and returned by Get; PlayerController reaches the cursor only through it.
        /// </summary>
        private static PlayerCursor m_instance;

        //----------------------------------------------------------------------------------
        public static PlayerCursor Get()
        {
            return m_instance;
        }
        
        //----------------------------------------------------------------------------------
        private void Awake()
        {
            // Store the instance returned by Get().
            m_instance = this;
            
            m_isVisible = false;
            // The circle starts with zero radii, so it is invisible until ShowCursor expands it.
            m_circleCursor = Circle.GenerateGameObject();
            m_circleCursor.numSegments = 30;
            m_circleCursor.name = "playerCursor circle";
            m_circleCursor.space = 0.0f;
            m_circleCursor.outRadius = 0f;
            m_circleCursor.inRadius = 0f;
            m_circleCursor.Init();
            m_circleCursor.GetComponent<Renderer>().material.shader = ShaderUtils.transparentDiffuse;

            m_barOnCursor = Quadrilateral.GenerateGameObject();
            m_barOnCursor.name = "playerCursor quad1";
            // A y scale of zero collapses the bar; ShowCursor grows it to the configured length.
            m_barOnCursor.transform.localScale = new Vector3(m_barWidth, 0, m_barWidth);
            // The offset is in unscaled units, so dividing by the length makes it come out right
            // after scaling: 0.5 + 0.06 / 0.02 = 3.5, which is 0.07 once the y scale is 0.02.
            m_barOnCursor.AddOffset(Vector3.up * (0.5f + m_cursorOutRadius / m_barOnCursorLength));
            m_barOnCursor.GetComponent<Renderer>().material.shader = ShaderUtils.transparentDiffuse;

            m_barOnPlayer = Quadrilateral.GenerateGameObject();
            m_barOnPlayer.name = "playerCursor quad2";
            // With length 0.1 the offset is 0.5 + 0.35 / 0.1 = 4, which is 0.4 after the show
            // animation scales y to 0.1.
            m_barOnPlayer.AddOffset(Vector3.up * (0.5f + 0.35f / m_barOnPlayerLength));
            m_barOnPlayer.transform.localScale = new Vector3(m_barWidth, 0, m_barWidth);
            m_barOnPlayer.GetComponent<Renderer>().material.shader = ShaderUtils.transparentDiffuse;

            m_currentAction = new ActionParallelList();
            
            // Starts hidden and parented under PlayerManager.main until a controller claims it.
            Deactivate();
        }
        
        //----------------------------------------------------------------------------------
        public void SetPlayer(PlayerStats player)
        {
            m_owner = player;
            m_playerController = player.c_playerController;
            // Parenting to the player makes transform.position in Update the player's position.
            transform.SetParentAndReset(player.transform);
            gameObject.SetActive(true);
            m_circleCursor.gameObject.SetActive(true);
            m_barOnCursor.gameObject.SetActive(true);
            m_barOnPlayer.gameObject.SetActive(true);
        }
        
        //----------------------------------------------------------------------------------
        public void Deactivate()
        {
            // The owner is cleared and the object disabled together, so Update never reads a null
            // owner.
            m_owner = null;
            transform.SetParentAndReset(PlayerManager.main.transform);
            gameObject.SetActive(false);
            m_circleCursor.gameObject.SetActive(false);
            m_barOnCursor.gameObject.SetActive(false);
            m_barOnPlayer.gameObject.SetActive(false);
        }
        
        //----------------------------------------------------------------------------------
        private void Update()
        {
            // Actions ?
            if (m_owner.IsAlive())
            {
                // Visibility is only re-evaluated when no animation is running, so a show or hide
                // always plays to the end first.
                if (!m_currentAction.isActive)
                {
                    if (m_owner.AreYouAwesome() && !m_isVisible && Game.Get().GetState() == Game.State.InGame)
                    {
                        ShowCursor();
                    }
                    else if ((!m_owner.AreYouAwesome() || Game.Get().GetState() != Game.State.InGame) && m_isVisible)
                    {
                        HideCursor();
                    }
                }
                
                // Mouse Position
                Vector3 playerPosition = transform.position;
 
                // The depth passed is the camera-to-player distance along z, so the mouse point
                // lands on the player's plane.
                Vector3 mousePos = Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, playerPosition.z - Camera.main.transform.position.z));

                m_circleCursor.transform.position = mousePos;
                m_barOnCursor.transform.position = mousePos;
                // Each bar's up axis is turned toward the other end, so the cursor bar faces the
                // player and the player bar faces the mouse.
                m_barOnCursor.transform.rotation = Quaternion.LookRotation(Vector3.forward, (playerPosition - mousePos).normalized);
                m_barOnPlayer.transform.position = playerPosition;
                m_barOnPlayer.transform.rotation = Quaternion.LookRotation(Vector3.forward, (mousePos - playerPosition).normalized);
            }
            else
            {
                // When the owner dies, a visible cursor is hidden once, after any running
                // animation finishes.
                if (m_isVisible && !m_currentAction.isActive)
                {
                    HideCursor();
                }
            }
        }
        
        //----------------------------------------------------------------------------------
        // Show circle around mouse
        private void ShowCursor()
        {
            m_isVisible = true;

            Color playerColor = StyleManager.Get().GetPlayerColour(m_owner.GetPlayerIndex());
            Color specialColor = StyleManager.Get().GetSpecialColor();

            // Set end color
            m_circleCursor.color = Color.Lerp(playerColor, specialColor, 0.8f);
            m_circleCursor.color = new Color(m_circleCursor.color.r, m_circleCursor.color.g, m_circleCursor.color.b, 0.5f);
            m_barOnCursor.color = m_circleCursor.color;
            m_barOnPlayer.color = specialColor;
            m_circleCursor.space = 0;

            // prepare animation
            m_currentAction.Stop();
            m_currentAction.Clear();
            // The circle and the player bar start after 0.9 s and the cursor bar after 1.1 s; each
            // scale animation lasts 0.2 s.
            m_currentAction.AddWithDelay(m_circleCursor.Expand(0f, 0f, m_cursorInRadius, m_cursorOutRadius, 1f, 1.2f
                , 0.2f, Ease.OutSin, Ease.OutBack), 0.9f);
                
            m_currentAction.AddWithDelay(new ScaleInterpolation(m_barOnCursor.transform, new Vector3(m_barWidth, 0, m_barWidth),
                new Vector3(m_barWidth, m_barOnCursorLength, m_barWidth), 0.2f, Ease.OutBack), 1.1f);
            m_currentAction.AddWithDelay(new ScaleInterpolation(m_barOnPlayer.transform, new Vector3(m_barWidth, 0, m_barWidth),
                new Vector3(m_barWidth, m_barOnPlayerLength, m_barWidth), 0.2f, Ease.OutBack), 0.9f);

            m_currentAction.Execute();
        }
        
        //----------------------------------------------------------------------------------
        // Hide mouse circle
        private void HideCursor()
        {
            m_isVisible = false;

            m_currentAction.Stop();
            m_currentAction.Clear();
            
            // The circle's fill starts after 0.15 s while both bars collapse back to zero length
            // at once over 0.2 s.
            m_currentAction.AddWithDelay(m_circleCursor.AutoFill(0.3f, 2 * Mathf.PI), 0.15f);
            m_currentAction.Add(new ScaleInterpolation(m_barOnCursor.transform, new Vector3(m_barWidth, 0, m_barWidth),
                0.2f, Ease.OutBack));
            m_currentAction.Add(new ScaleInterpolation(m_barOnPlayer.transform, new Vector3(m_barWidth, 0, m_barWidth),
                0.2f, Ease.OutBack));
            m_currentAction.Execute();
        }
    }
}
