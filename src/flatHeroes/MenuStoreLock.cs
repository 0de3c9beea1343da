/*
 * Draws a circular lock badge over a store item and turns a held buy button into a purchase. Start
 * builds a background disc, three labels, a frame ring and a filling ring, then wires up the show,
 * hide, text-refresh, unlock and shake action lists that the other methods only trigger.
 * UpdateLock is called with the selected item's data: a new id goes through ReSetup, holding the
 * button closes the filling ring, and releasing it once the ring is closed asks the challenge mode
 * to buy the level. A successful purchase plays the unlock animation and a refused one plays the
 * hide list. While the unlock animation runs, UpdateLock and HideLock do nothing.
 */
using UnityEngine;
using lemon;
using flatHeroes;

namespace flatHeroes
{
    public class MenuStoreLock : LemonObject
    {
        Circle m_background;
        TextObject m_lockedText;
        TextObject m_costText;
        TextObject m_numPlayersText;

        Circle m_circleFrame;
        /// <summary>
        /// Purchase progress is this ring's space value, in radians. It rests at 2π, falls while
        /// the button is held, and at 0.01 or less counts as a finished hold.
        /// </summary>
        Circle m_circleFilling;
        /// <summary>
        /// Splits the filling ring into chunks for the unlock explosion; kept hidden until then.
        /// </summary>
        TriangleSplitter m_fillingSplitter;

        /// <summary>
        /// With these defaults the frame spans radius 5 to 5.1 and the filling spans 5.1 to 5.3.
        /// </summary>
        float m_radius = 5;
        float m_frameThickness = 0.1f;
        float m_fillingThickness = 0.3f;

        float m_finalUnlockRadius = 50;
        float m_finalUnlockRadiusFrame = 60;

        /// <summary>
        /// Radians removed per second while held, so a full 2π (about 6.28) takes about 1.26
        /// seconds of holding.
        /// </summary>
        float m_fillingSpeed = 5;
        /// <summary>
        /// Used as a Lerp factor per second, so release eases the ring back toward 2π instead of
        /// moving it at a fixed rate.
        /// </summary>
        float m_unfillingSpeed = 10;
        /// <summary>
        /// Once the hold is complete, the filling's outer radius wobbles by sin(timer * 25) * 0.05,
        /// that is between 5.25 and 5.35.
        /// </summary>
        float m_boughtPowerTimer = 0;
        float m_boughtPowerSpeed = 25;
        float m_boughtPowerAmplitude = 0.05f;

		/// <summary>
		/// The same setter actions sit in both the show list and the refresh list, so ReSetup only
		/// has to set the text once.
		/// </summary>
		TextMeshSetText m_setCost; 
		TextMeshSetText m_setNumPlayers; 
        /// <summary>
        /// Hides the players and cost labels, then sets their new text and shows them again; used
        /// when the lock is already visible.
        /// </summary>
        ActionList m_updateInfo;

        ActionParallelList m_unlockAnimation;
        ActionParallelList m_shakeErrorAnimation;

        /// <summary>
        /// -1 means no item is shown; UpdateLock compares against it to detect a new selection.
        /// </summary>
        int m_id = -1;
        int m_cost;

		void Start()
		{
            ChangeColorPaletteAction.Get ().AddLemonObject (this, Palette.ColorType.Special);

			// The background starts inactive at scale zero; the show list activates it and scales
			// it to 1.
			m_background = Circle.GenerateGameObject ();
			m_background.numSegments = 64;
			m_background.name = "background";
			m_background.space = 0;
			m_background.inRadius = 0;
			m_background.outRadius = m_radius;
			m_background.Init();
			m_background.transform.SetParentAndReset (transform);
			m_background.transform.localScale = Vector3.zero;
			m_background.GetComponent<Renderer> ().material.shader = ShaderUtils.transparentDiffuse;
			m_background.gameObject.SetActive (false);

			m_lockedText = TextObject.GenerateObject (FontType.CorbertRegular);
			m_lockedText.name = "LOCKED";
			m_lockedText.SetOpaqueColor(StyleManager.currentPalette.special);
			m_lockedText.textMesh.text = LocalizationManager.Get ().GetTranslatedText (LocalizationManager.FlatHeroesText.Locked).stringText;
			// The label is given its current translation and is also registered with the
			// localization manager.
			LocalizationManager.Get ().AddTranslatedTextMesh (m_lockedText.textMesh, LocalizationManager.FlatHeroesText.Locked);
			m_lockedText.textMesh.anchor = TextAnchor.MiddleCenter;
			m_lockedText.transform.SetParentAndReset (transform);
			m_lockedText.transform.localScale = Vector3.one * 0.275f;
			m_lockedText.transform.localPosition = new Vector3 (0, 0.58f, -0.15f);
			m_lockedText.GenerateFadeMovementShow (0.3f, 0.1f, Ease.OutBack, Ease.InSin, Vector3.up * 0.5f);
			m_lockedText.gameObject.SetActive (false);

            m_costText = TextObject.GenerateObject(FontType.CorbertRegular);
            m_costText.name = "cost";
            m_costText.SetOpaqueColor(StyleManager.currentPalette.special);
            // Placeholder only; m_setCost replaces it before the label is shown.
            m_costText.textMesh.text = "0000sp";
			m_costText.textMesh.anchor = TextAnchor.MiddleCenter;
            m_costText.transform.SetParentAndReset(transform);
			m_costText.transform.localScale = Vector3.one * 0.2f;
			m_costText.transform.localPosition = new Vector3 (0, -1.22f, -0.15f);
            m_costText.gameObject.SetActive(false);
			m_costText.GenerateFadeMovementShow (0.3f, 0.1f, Ease.OutBack, Ease.InSin, Vector3.down * 0.5f);

			m_numPlayersText = TextObject.GenerateObject (FontType.CorbertRegular);
			m_numPlayersText.name = "numPlayers";
			m_numPlayersText.SetOpaqueColor(StyleManager.currentPalette.special);
			m_numPlayersText.textMesh.text = "x players";
			m_numPlayersText.textMesh.anchor = TextAnchor.MiddleCenter;
			m_numPlayersText.transform.SetParentAndReset (transform);
			m_numPlayersText.transform.localScale = Vector3.one * 0.117f;
			m_numPlayersText.transform.localPosition = new Vector3 (0, -3.68f, -0.15f);
			m_numPlayersText.gameObject.SetActive (false);
			m_numPlayersText.GenerateFadeMovementShow (0.3f, 0.1f, Ease.OutBack, Ease.InSin, Vector3.down * 0.5f);

            m_circleFrame = Circle.GenerateGameObject();
            m_circleFrame.numSegments = 64;
            m_circleFrame.name = "frame";
            // The frame starts with its space at 2π, and the show list's fillFrame drives it to 0.
            m_circleFrame.space = Mathf.PI * 2;
            m_circleFrame.inRadius = m_radius;
            m_circleFrame.outRadius = m_radius + m_frameThickness;
            m_circleFrame.Init();
            m_circleFrame.GetComponent<Renderer>().material.shader = ShaderUtils.transparentDiffuse;
            m_circleFrame.transform.SetParentAndReset(transform);
            m_circleFrame.gameObject.SetActive(false);

            m_circleFilling = Circle.GenerateGameObject();
            m_circleFilling.numSegments = 64;
            m_circleFilling.name = "filling";
            m_circleFilling.space = 0;
            m_circleFilling.inRadius = m_radius + m_frameThickness;
            m_circleFilling.outRadius = m_radius + m_fillingThickness;
            m_circleFilling.THISISFUCKINGJOSE2 = true;
            m_circleFilling.Init();
            m_circleFilling.GetComponent<Renderer>().material.shader = ShaderUtils.transparentDiffuse;
            m_circleFilling.transform.SetParentAndReset(transform);
            // Pushed 0.15 back on z, behind the frame and labels.
            m_circleFilling.transform.localPosition = new Vector3(0, 0, 0.15f);
            m_circleFilling.gameObject.SetActive(false);

            // The splitter's chunk parent hangs under the filling ring, moved 0.5 toward negative
            // z, and stays inactive until the unlock sequence.
            m_fillingSplitter = m_circleFilling.gameObject.AddComponent<TriangleSplitter>();
            m_fillingSplitter.Init(m_circleFilling.gameObject, 1, 2);
            m_fillingSplitter.parent.transform.parent = m_circleFilling.transform;
            m_fillingSplitter.transform.localPosition -= Vector3.forward * 0.5f;
            m_fillingSplitter.parent.SetActive(false);

            ScaleInterpolation scaleBackgroundAppear = new ScaleInterpolation(m_background.transform, 1, 0.4f, Ease.InOutBackLight);
            // Starting from the current scale lets a show that interrupts a hide continue from the
            // scale already reached.
            scaleBackgroundAppear.useCurrentValueAsStart = true;

            Circle.FillCircleAction fillFrame = new Circle.FillCircleAction(m_circleFrame, 0.3f, 0, 0);
            fillFrame.useCurrentValueAsStart = true;

            m_setCost = new TextMeshSetText(m_costText.textMesh, string.Empty);
            m_setNumPlayers = new TextMeshSetText(m_numPlayersText.textMesh, string.Empty);

            // SHOW ACTION
			float delay = 0;

            // Show timeline: at 0 the texts are set, the filling resets to 2π and the background
            // scales up over 0.4s. The LOCKED label follows at 0.2, the frame fills over 0.3s from
            // 0.5, the cost shows at 0.6 and the players label at 0.7.
            m_show.Clear();

            m_show.Add(m_setCost);
			m_show.Add (m_setNumPlayers);

			m_show.Add (new Circle.SetSpace(m_circleFilling, Mathf.Deg2Rad * 360));

            m_show.AddWithDelay(new ActivateGameObject(m_circleFilling.gameObject, true), delay);
            m_show.Add(new ActivateGameObject(m_background.gameObject, true));
            m_show.Add(scaleBackgroundAppear);

			delay += 0.2f;
			m_show.AddWithDelay (new ActivateAndShowAction (m_lockedText), delay);
			delay += 0.3f;

            m_show.AddWithDelay(new ActivateGameObject(m_circleFrame.gameObject, true), delay);
			m_show.AddWithDelay(fillFrame, delay);

            delay += 0.1f;

			m_show.AddWithDelay (new ActivateAndShowAction (m_costText), delay);

			delay += 0.1f;
			m_show.AddWithDelay (new ActivateAndShowAction (m_numPlayersText), delay);

            // HIDE ACTION
            ScaleInterpolation scaleBackgroundDissapear = new ScaleInterpolation(m_background.transform, 0f, 0.1f, Ease.InBackLight);
            scaleBackgroundDissapear.useCurrentValueAsStart = true;

            // Both rings open back to 2π over 0.15s, starting from wherever they are.
            Circle.FillCircleAction unFillFrame = new Circle.FillCircleAction(m_circleFrame, 0.15f, 0, Mathf.PI * 2);
            unFillFrame.useCurrentValueAsStart = true;

            Circle.FillCircleAction unFillCircle = new Circle.FillCircleAction(m_circleFilling, 0.15f, 0, Mathf.PI * 2);
            unFillCircle.useCurrentValueAsStart = true;

			// Labels go out first (players, then cost 0.05s later). Because the ActionList runs
			// its two steps in order, the new text is only set once they are hidden.
			ActionParallelList parallelSequence = new ActionParallelList ();
			parallelSequence.Add( new HideAndDeactivateAction(m_numPlayersText));
			parallelSequence.AddWithDelay(new HideAndDeactivateAction(m_costText), 0.05f);

			ActionParallelList parallelSequenceShow = new ActionParallelList ();
			parallelSequenceShow.Add (m_setCost);
			parallelSequenceShow.Add (m_setNumPlayers);
			parallelSequenceShow.Add (new ActivateAndShowAction(m_costText));
			parallelSequenceShow.AddWithDelay (new ActivateAndShowAction(m_numPlayersText), 0.1f);

			m_updateInfo = new ActionList ();
			m_updateInfo.Add (parallelSequence);
			m_updateInfo.Add (parallelSequenceShow);

            delay = 0;

            m_hide.Clear();
			// Stopping the refresh first keeps it from showing labels again during the hide.
			m_hide.Add(new StopAction(m_updateInfo));

            // Hide timeline: at 0 both rings open and all three labels hide. The background shrink
            // is added with no delay, so it starts at once, and at 0.2 the three circle objects
            // deactivate.
            m_hide.AddWithDelay(unFillCircle, delay);
            m_hide.AddWithDelay(unFillFrame, delay);

			m_hide.AddWithDelay (new HideAndDeactivateAction(m_numPlayersText), delay);
			m_hide.AddWithDelay(new HideAndDeactivateAction(m_costText), delay);
			m_hide.AddWithDelay (new HideAndDeactivateAction(m_lockedText), delay);


			delay += 0.1f;
            m_hide.Add(scaleBackgroundDissapear);

            delay += 0.1f;
            m_hide.AddWithDelay(new ActivateGameObject(m_circleFilling.gameObject, false), delay);
            m_hide.AddWithDelay(new ActivateGameObject(m_background.gameObject, false), delay);
            m_hide.AddWithDelay(new ActivateGameObject(m_circleFrame.gameObject, false), delay);

			// Chunks explode at once, pre-explode at 0.8, explode again at 1.0 and scale down from
			// 1.5.
			ChunksExplodeFromReferenceAction splitterExplode = new ChunksExplodeFromReferenceAction (m_fillingSplitter, m_circleFilling.transform, 1, 0.02f);
			ChunksPreExplodeFromReferenceAction splitterPreExplode = new ChunksPreExplodeFromReferenceAction (m_fillingSplitter, m_circleFilling.transform, 0.1f);
			ChunksExplodeFromReferenceAction splitterExplode2 = new ChunksExplodeFromReferenceAction (m_fillingSplitter, m_circleFilling.transform, 1, 4);

            ActionParallelList splitterAction = new ActionParallelList ();
            splitterAction.Add(splitterExplode);
            splitterAction.AddWithDelay(splitterPreExplode, 0.8f);
			splitterAction.AddWithDelay(splitterExplode2, 1f);
            splitterAction.AddWithDelay(m_fillingSplitter.GenerateScaleInterpolation(new Vector3(0.1f, 0.1f, 1), 0.1f, 0.15f, 0.2f, 0.3f, Ease.InCubic),1.5f);

            // Shows the chunks and hides the filling ring's renderer so only the chunks are seen;
            // ReSetup later turns the renderer back on and rebuilds the chunks.
            ActionList unlockSplitterAction = new ActionList();
            unlockSplitterAction.Add(new ActivateGameObject(m_fillingSplitter.parent, true));
            unlockSplitterAction.Add(new ActivateRenderer(m_circleFilling.GetComponent<Renderer>(), false));
            unlockSplitterAction.Add(splitterAction);
            unlockSplitterAction.Add(new ActivateGameObject(m_fillingSplitter.parent, false));

            Circle.ExpandCircleAction unlockFrameAnimation = new Circle.ExpandCircleAction(m_circleFrame, m_radius, m_radius + m_frameThickness, m_radius + m_frameThickness, m_radius + m_frameThickness, 1.1f, 0.95f, 0.01f, Ease.Explosion);

			// Unlock timeline: cost hides at 1.0, LOCKED at 1.1 and players at 1.2. The explosion
			// starts at 1.5, the background shrinks and the frame expands at 2.5, and at 3.5 the
			// filling resets to 2π and the circles deactivate.
			delay = 1;
            m_unlockAnimation = new ActionParallelList();
			m_unlockAnimation.AddWithDelay (new HideAndDeactivateAction(m_costText), delay);
            delay += 0.1f;
			m_unlockAnimation.AddWithDelay(new HideAndDeactivateAction(m_lockedText), delay);
			delay += 0.1f;
			m_unlockAnimation.AddWithDelay(new HideAndDeactivateAction(m_numPlayersText), delay);

			delay += 0.3f;
			m_unlockAnimation.AddWithDelay(unlockSplitterAction, delay);

            delay += 1;
			m_unlockAnimation.AddWithDelay(scaleBackgroundDissapear, delay);
			m_unlockAnimation.AddWithDelay(unlockFrameAnimation, delay);
          
            delay += 1;
            m_unlockAnimation.AddWithDelay(new Circle.SetSpace(m_circleFilling, Mathf.PI * 2), delay);
			m_unlockAnimation.AddWithDelay(new ActivateGameObject(m_circleFilling.gameObject, false), delay);
			m_unlockAnimation.AddWithDelay(new ActivateGameObject(m_background.gameObject, false), delay);
			m_unlockAnimation.AddWithDelay(new ActivateGameObject(m_circleFrame.gameObject, false), delay);

            m_shakeErrorAnimation = new ActionParallelList();
            // Shakes the whole lock along x when an action is refused.
            m_shakeErrorAnimation.Add(new BuzzAction(transform, 0.5f, 4, Vector3.right, 0.01f, Ease.InOutSin));
            // YES, THERE IS SOMETHING BUGGED IN THE CICLE SO WE HAVE TO RECALCULATE THIS SHIT
            m_circleFilling.space = Mathf.PI * 2;
            m_circleFilling.UpdateVertices();
		}

        /// <summary>
        /// Hides by passing id -1 to ReSetup; once m_id is -1, further calls do nothing.
        /// </summary>
        public void HideLock()
        {
            if (m_unlockAnimation.isActive)
                return;

            if (m_id != -1)
            {
                ReSetup(-1, 0, 0, 0, null);
            }
        }

        /// <summary>
        /// The first call with a new id only sets up and returns. Later calls with the same id fill
        /// the ring while holdingBuyButton is true and act on release.
        /// </summary>
        public void UpdateLock( int id, int cost, int minPlayers, int maxPlayers, bool holdingBuyButton, string customMessage)
        {
            if (m_unlockAnimation.isActive)
                return;
            
            // SETUP
            if (m_id != id)
            {
                ReSetup( id, cost, minPlayers, maxPlayers, customMessage );
                return;
            }

            if (holdingBuyButton)
            {
                // Clamped at 0 so continued holding cannot push the arc negative.
                m_circleFilling.space = Mathf.Max(0, m_circleFilling.space - m_fillingSpeed * Time.deltaTime);

                // BUY!!!!
                if (m_circleFilling.space <= 0.01f)
                {
                    // The ring pulses while the button is still held after completion.
                    m_circleFilling.outRadius = m_radius + m_fillingThickness + Mathf.Sin(m_boughtPowerTimer * m_boughtPowerSpeed) * m_boughtPowerAmplitude;
                    m_boughtPowerTimer += Time.deltaTime;
                }
            }
            else
            {
                if (m_circleFilling.space <= 0.01f)
                {
                    // Only a full ring on release reaches the purchase attempt.
                    if (Game.challengeMode.BuySurvivalLevel(id))
                    {
                        m_unlockAnimation.Execute();
                    }
                    else
                    {
						Hide().Execute();
                       
                    }
                }
                else
                {
                    // Example: space 3 at 60 fps gives factor 10/60 ≈ 0.167, so space moves to 3 +
                    // (6.283 - 3) * 0.167 ≈ 3.55.
                    m_circleFilling.space = Mathf.Lerp(m_circleFilling.space, Mathf.PI * 2, m_unfillingSpeed * Time.deltaTime);
                }
            }
        }

        /// <summary>
        /// Ignores calls while the shake is running, so repeated errors don't restart it.
        /// </summary>
        public void ShakeIt()
        {
            if (!m_shakeErrorAnimation.isActive)
                m_shakeErrorAnimation.Execute();
        }

        /// <summary>
        /// A negative id stops any show and plays the hide list. Otherwise the lock is loaded with
        /// the item's text and geometry.
        /// </summary>
        void ReSetup(int id, int cost, int minPlayers, int maxPlayers, string customMessage )
        {
			// HIDE
			if (id < 0)
            {
                m_id = id;

                if ( Show().isActive )
                    Show().Stop();

                if ( !Hide().isActive )
                    Hide().Execute();
                
                return;
            }

			// DO NO INTERRUPT ANIMATIONS
			if ( Show().isActive || Hide().isActive)
				return;            

            m_id = id;
            m_cost = cost;
            m_boughtPowerTimer = 0;

            // Reapplies the special palette colour to the lock.
            color = StyleManager.currentPalette.special;

            // A custom message replaces the points cost in the cost label.
            if (customMessage != null)
            {
                m_setCost.Set(customMessage);
            }
            else
            {
                m_setCost.Set(ChallengeMode.GetPointsString(m_cost));
            }

			// Examples: max 1 gives "1 player" whatever min is; 3 and 3 give "3 players"; 2 and 4
			// give "2-4 players".
			if ( maxPlayers == 1 )
			{
				m_setNumPlayers.Set ("1 player");
			} 
			else
			{
				if (minPlayers == maxPlayers)
					m_setNumPlayers.Set (minPlayers + " players");
				else
					m_setNumPlayers.Set (minPlayers + "-" + maxPlayers + " players");
			}
            
            // Restores the radii changed by the completed-hold wobble and by the unlock frame
            // expansion.
            m_circleFilling.inRadius = m_radius + m_frameThickness;
            m_circleFilling.outRadius = m_radius + m_fillingThickness;

            m_circleFrame.inRadius = m_radius;
            m_circleFrame.outRadius = m_radius + m_frameThickness;

            // Rebuilds the chunks after an earlier explosion, hides them and turns the filling
            // renderer back on.
            m_fillingSplitter.Reconstruct();
            m_fillingSplitter.parent.SetActive(false);
            m_circleFilling.GetComponent<Renderer>().enabled = true;

            // A visible lock only refreshes its labels, restarted from the beginning; a hidden one
            // plays the full show.
            if (m_background.gameObject.activeInHierarchy)
            {
                m_updateInfo.Stop();
                m_updateInfo.Execute();
            }
            else
            {
                Show().Execute();
            }
        }

		/// <summary>
		/// The background uses the palette background at alpha 0.93, the frame and cost use the
		/// attack colour, and the rest use the special colour.
		/// </summary>
		public override void SetColor (Color color)
		{
			base.SetColor (color);

			Color bgColor = StyleManager.currentPalette.background;
			Color specialColor = StyleManager.currentPalette.special;
			Color attackColor = StyleManager.currentPalette.attack;

			bgColor = new Color( bgColor.r, bgColor.g, bgColor.b, 0.93f );
			Color lockDarkOverlayColor = Color.Lerp( bgColor, specialColor, 0.65f );
			
			m_background.color = bgColor;
			m_circleFrame.color = attackColor;
			m_circleFilling.color = specialColor;
			
			m_lockedText.color = specialColor;
            m_costText.color = attackColor;
			m_numPlayersText.color = specialColor;
		}

		
    }
}
