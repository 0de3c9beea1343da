/*
 * Runs the popup shown after a new high score, where the player can tweet the score with an
 * animated screenshot, open a leaderboard or retry. GenerateGameObject builds the component, and
 * Init lays out the base popup. Init depends on InitButtons having already created the buttons and
 * the reusable animation lists. SetHighScore fills in the score, the tweet text and the screenshot
 * frames, and OnActive restores colours and picks a layout. The nested WaitAnswerAndTweet then
 * runs every frame to handle button holds, the Twitter PIN flow, rank preview rotation and the
 * screenshot zoom. UpdateScores fetches the online lists and passes them to SetLeaderboardFull,
 * SetLeaderboardTop3 and SetLeaderboardLocal, which fill the shared row arrays and the rank
 * preview strings.
 */
using UnityEngine;
using System.Collections.Generic;
using lemon;
using lemon.flat;

namespace flatHeroes
{
    /// <summary>
    /// Extends the two-option text popup with a fourth button, a second layout for the leaderboard
    /// and demo-only banners. Most visual objects are created inactive and are then driven by
    /// prebuilt action lists.
    /// </summary>
    public class PopUpMessageScoreBeatenWithLeaderboards : PopUpMessageText
    {
        /// <summary>
        /// Zoom button for the screenshot. When the game is the survival demo, fully holding it
        /// opens the store page instead (see Step).
        /// </summary>
        public ButtonIcon seeScreenShotButton { get; protected set; }
        /// <summary>
        /// Holding this button past 10% starts the score fetch once. A full hold switches the popup
        /// into the leaderboard layout.
        /// </summary>
        public ButtonIcon leaderboardButton { get; protected set; }
        /// <summary>
        /// Width limit passed to StringUtils.WordWrapTextMesh for the body text. The same limit is
        /// used for the normal tweet text and for the end-of-demo text.
        /// </summary>
        const float m_maxTextLegnthForBackground = 0.32f;

        // ===----------------------------------------------------===
        // Generation and initialization
        public static PopUpMessageScoreBeatenWithLeaderboards GenerateGameObject()
        {
            // Creates an empty GameObject and adds this component. Init runs before the object is
            // returned, so callers always receive a fully built popup.
            GameObject gameObj = new GameObject();
            var message = gameObj.AddComponent<PopUpMessageScoreBeatenWithLeaderboards>();
            message.Init();

            return message;
        }

        /// <summary>
        /// Builds the four buttons, the 12 leaderboard rows, the two separators and every reusable
        /// animation list. This includes the layout change to the leaderboard, the fade-out on
        /// accept or deny, the rank preview and the extra banners. The objects start inactive and
        /// are shown later by those actions.
        /// </summary>
        protected override void InitButtons()
        {
            // Horizontal button placement scales with screen aspect. On 16:9 (aspect ≈1.778)
            // marginOffset is about 0.539, which puts deny at x≈0.539, leaderboard at ≈0.259 and
            // accept (the tweet button) at ≈-0.141. OnActive repeats these same formulas to undo
            // the leaderboard layout.
            float marginOffset = Camera.main.aspect / 3.3f;

            // The accept button is the tweet action and needs a 0.6 s hold. It is moved and shrunk
            // later by m_transformHighScores, and Step reads its heldPercentage.
            acceptButton = ButtonIcon.Get(GamePad.XboxButton.A, "__", "Select");
            acceptButton.SetSideText(LocalizationManager.Get().GetTranslatedText(LocalizationManager.FlatHeroesText.Tweet).stringText, Horizontal.Left);
            acceptButton.transform.parent = transform;
            acceptButton.transform.localScale = Vector3.one * .025f;
            acceptButton.transform.localPosition = new Vector3(marginOffset - 0.68f, -.11f, -.01f);
            acceptButton.mode = ButtonIcon.Mode.Hold;
            acceptButton.holdTime = 0.6f;
            acceptButton.SetColor(StyleManager.Get().GetSpecialColor());
            acceptButton.SetTimeMode(TimeMode.Real);
            acceptButton.gameObject.SetActive(false);
            InterfaceManager.Get().RegisterButton(acceptButton);
            ChangeColorPaletteAction.Get().AddButton(acceptButton);
            
            // Every child renderer of each button is set to sorting order 4. This keeps buttons
            // drawn above the extra banner backgrounds, which use order 3.
            Renderer[] renders = acceptButton.GetComponentsInChildren<Renderer>();
            for (int i = 0; i < renders.Length; ++i)
            {
                renders[i].sortingOrder = 4;
            }

            // The deny button acts as retry. ShowFromPause temporarily changes its side text to OK
            // and then restores it after Show.
            denyButton = ButtonIcon.Get(GamePad.XboxButton.X, "R", "Retry");
            denyButton.SetSideText(LocalizationManager.Get().GetTranslatedText(LocalizationManager.FlatHeroesText.ChallengeAgain).stringText, Horizontal.Left);
            denyButton.transform.parent = transform;
            denyButton.transform.localScale = Vector3.one * .025f;
            denyButton.transform.localPosition = new Vector3(marginOffset, -.11f, -.01f);
            denyButton.mode = ButtonIcon.Mode.Hold;
            denyButton.holdTime = 0.6f;
            denyButton.SetColor(StyleManager.Get().GetSpecialColor());
            denyButton.SetTimeMode(TimeMode.Real);
            denyButton.gameObject.SetActive(false);
            InterfaceManager.Get().RegisterButton(denyButton);
            ChangeColorPaletteAction.Get().AddButton(denyButton);

            renders = denyButton.GetComponentsInChildren<Renderer>();
            for (int i = 0; i < renders.Length; ++i)
            {
                renders[i].sortingOrder = 4;
            }

            // The leaderboard button has a shorter 0.25 s hold than the other buttons. Its side
            // text object also becomes the parent of m_rankPreview further down.
            leaderboardButton = ButtonIcon.Get(GamePad.XboxButton.B, "B", "ShowLeaderboards");
            leaderboardButton.SetSideText(LocalizationManager.Get().GetTranslatedText(LocalizationManager.FlatHeroesText.Leaderboards).stringText, Horizontal.Left);
            leaderboardButton.transform.parent = transform;
            leaderboardButton.transform.localScale = Vector3.one * .025f;
            leaderboardButton.transform.localPosition = new Vector3(marginOffset - 0.28f, -.11f, -.01f);
            leaderboardButton.mode = ButtonIcon.Mode.Hold;
            leaderboardButton.SetTimeMode(TimeMode.Real);
            leaderboardButton.holdTime = 0.25f;
            leaderboardButton.SetColor(StyleManager.Get().GetSpecialColor());
            leaderboardButton.gameObject.SetActive(false);
            InterfaceManager.Get().RegisterButton(leaderboardButton);
            ChangeColorPaletteAction.Get().AddButton(leaderboardButton);

            renders = leaderboardButton.GetComponentsInChildren<Renderer>();
            for (int i = 0; i < renders.Length; ++i)
            {
                renders[i].sortingOrder = 4;
            }

            // The zoom button has no side text and uses a custom round key. Because outer corner
            // radius is half the width, the key is a circle: width 2.060702 gives an outer radius
            // ≈1.03 and an inner radius (2.060702-0.12)/2 ≈ 0.97.
            seeScreenShotButton = ButtonIcon.Get(GamePad.XboxButton.Y, "+", "ZoomImage");
            seeScreenShotButton.SetColor(StyleManager.Get().GetSpecialColor());
            seeScreenShotButton.transform.parent = transform;
            seeScreenShotButton.mode = ButtonIcon.Mode.Hold;
            seeScreenShotButton.SetTimeMode(TimeMode.Real);
            seeScreenShotButton.holdTime = 0.6f;
            seeScreenShotButton.SetColor(StyleManager.Get().GetSpecialColor());
            seeScreenShotButton.gameObject.SetActive(false);
            ButtonIcon.Symbol key = seeScreenShotButton.AddKeySymbol("+");
            key.width = 2.060702f;
            key.height = key.width;
            key.borderThickness = 0.11999929f;
            key.symbolScale = new Vector3(0.14f, 0.14f, 1f);
            key.symbolOffset = new Vector3(0f, 0.065f, 0f);
            key.outCornersRadius = key.width * 0.5f;
            key.inCornersRadius = (key.width - key.borderThickness) * 0.5f;
            InterfaceManager.Get().RegisterButton(seeScreenShotButton);
            ChangeColorPaletteAction.Get().AddButton(seeScreenShotButton);

            renders = seeScreenShotButton.GetComponentsInChildren<Renderer>();
            for (int i = 0; i < renders.Length; ++i)
            {
                renders[i].sortingOrder = 4;
            }
            
            // m_hideLeaderboard is created before the row loop because that loop and the title
            // setup append their hide actions to it.
            m_hideLeaderboard = new ActionParallelList();
            m_hideLeaderboard.timeMode = TimeMode.Real;

            m_leaderboardTittle = TextObject.GenerateObject(FontType.CorbertRegular);
            m_leaderboardTittle.name = "title";
            m_leaderboardTittle.textMesh.text = LocalizationManager.Get().GetTranslatedText(LocalizationManager.FlatHeroesText.WorldwideRank).stringText;
            m_leaderboardTittle.textMesh.anchor = TextAnchor.MiddleCenter;
            m_leaderboardTittle.transform.localScale = Vector3.one * 0.004f;
            m_leaderboardTittle.transform.parent = transform;
            m_leaderboardTittle.transform.localPosition = new Vector3(0, 0.299f, -.01f);
            m_leaderboardTittle.GenerateFadeMovementShow3(0.2f, 0.2f, Ease.InQuad, Ease.InQuad, Vector3.down * .02f, Vector3.down * .02f);
            m_leaderboardTittle.gameObject.SetActive(false);
            m_leaderboardTittle.GetComponent<Renderer>().sortingOrder = 4;


            // Two parallel arrays, each of m_numLeaderboardEntries rows. Names are left-anchored
            // and scores are right-anchored 0.4 to the right. The same row index is always used in
            // both arrays.
            m_leaderboardEntriesName = new TextObject[m_numLeaderboardEntries];
            m_leaderboardEntriesTime = new TextObject[m_numLeaderboardEntries];

            // Rows stack downward from y 0.257 in steps of 0.036. With 12 rows, the last row sits
            // at 0.257 - 11·0.036 = -0.139.
            Vector3 from = new Vector3(-0.2f, 0.257f, -.01f);
            Vector3 toOffset = new Vector3(0, -0.036f, 0);

            for (int i = 0; i < m_numLeaderboardEntries; ++i)
            {
                m_leaderboardEntriesName[i] = TextObject.GenerateObject(FontType.CorbertRegular);
                m_leaderboardEntriesName[i].textMesh.text = "-";
                m_leaderboardEntriesName[i].textMesh.anchor = TextAnchor.MiddleLeft;
                m_leaderboardEntriesName[i].transform.localScale = Vector3.one * 0.0025f;
                m_leaderboardEntriesName[i].transform.parent = transform;
                m_leaderboardEntriesName[i].transform.localPosition = from;
                m_leaderboardEntriesName[i].GenerateFadeMovementShow3(0.2f, 0.1f, lemon.Ease.InQuad, lemon.Ease.InQuad, Vector3.down * .02f, Vector3.down * .02f);
                m_leaderboardEntriesName[i].gameObject.SetActive(false);
                m_leaderboardEntriesName[i].GetComponent<Renderer>().sortingOrder = 4;

                m_leaderboardEntriesTime[i] = TextObject.GenerateObject(FontType.NunitoLight);
                m_leaderboardEntriesTime[i].textMesh.text = "--:--";
                m_leaderboardEntriesTime[i].textMesh.anchor = TextAnchor.MiddleRight;
                m_leaderboardEntriesTime[i].transform.localScale = Vector3.one * 0.0025f;
                m_leaderboardEntriesTime[i].transform.parent = transform;
                m_leaderboardEntriesTime[i].transform.localPosition = from + Vector3.right * 0.4f;
                m_leaderboardEntriesTime[i].GenerateFadeMovementShow3(0.2f, 0.1f, lemon.Ease.InQuad, lemon.Ease.InQuad, Vector3.down * .02f, Vector3.down * .02f);
                m_leaderboardEntriesTime[i].gameObject.SetActive(false);
                m_leaderboardEntriesTime[i].GetComponent<Renderer>().sortingOrder = 4;

                from += toOffset;
            }

            // Both separators start with x scale 0, so they are invisible until a
            // ScaleXInterpolation widens them to 0.1. m_hideLeaderboard later shrinks them back to
            // 0.
            m_top3SquareSeparator = GameObject.CreatePrimitive(PrimitiveType.Cube);
            m_top3SquareSeparator.name = "separator top3";
            m_top3SquareSeparator.transform.SetParent(transform, false);
            m_top3SquareSeparator.transform.localScale = new Vector3(0, 0.001f, 1);
            m_top3SquareSeparator.transform.localPosition = new Vector3(0, 0.165f, -0.028f);
            m_top3SquareSeparator.GetComponent<Renderer>().material.shader = ShaderUtils.diffuse;

            m_tweetSquareSeparator = GameObject.CreatePrimitive(PrimitiveType.Cube);
            m_tweetSquareSeparator.name = "separator tweet";
            m_tweetSquareSeparator.transform.SetParent(transform, false);
            m_tweetSquareSeparator.transform.localScale = new Vector3(0, 0.001f, 1);
            m_tweetSquareSeparator.transform.localPosition = new Vector3(0, -0.156f, -0.028f);
            m_tweetSquareSeparator.GetComponent<Renderer>().material.shader = ShaderUtils.diffuse;

            // Base duration for the switch to the leaderboard layout. Button, body and title moves
            // take 0.64 s (0.8·0.8), and the screenshot move and scale take 0.56 s.
            float moveTime = 0.8f;

            PositionInterpolation moveAcceptButton = new PositionInterpolation(acceptButton.transform, new Vector3(0.21f, -0.2552f, -0.01f), moveTime * 0.8f, lemon.Ease.OutQuad);
            moveAcceptButton.useCurrentValueAsStart = true;

            PositionInterpolation moveCancelButton = new PositionInterpolation(denyButton.transform, new Vector3(0.21f, -0.3002f, -0.01f), moveTime * 0.8f, lemon.Ease.OutQuad);
            moveCancelButton.useCurrentValueAsStart = true;

            PositionInterpolation moveScreenshotButton = new PositionInterpolation(seeScreenShotButton.transform, new Vector3(-0.168f, -0.278f, -0.01f), moveTime * 0.8f, lemon.Ease.OutQuad);
            moveScreenshotButton.useCurrentValueAsStart = true;

            // These two interpolations are built with a null target because the screenshot object
            // does not exist yet. Init assigns m_screenshot.transform to them once it has been
            // created.
            m_moveScreenshot = new PositionInterpolation(null, Vector3.zero, m_finalImagePosLeaderboard, moveTime * 0.7f, lemon.Ease.OutQuad);
            m_moveScreenshot.useCurrentValueAsStart = true;

            m_scaleScreenshot = new ScaleInterpolation(null, Vector3.zero, new Vector3(m_finalImageSizeLeaderboard, m_finalImageSizeLeaderboard, 1), moveTime * 0.7f, lemon.Ease.OutQuad);
            m_scaleScreenshot.useCurrentValueAsStart = true;

            PositionInterpolation bodyToLeaderboard = new PositionInterpolation(textBody.transform, new Vector3(-0.0102f, -0.1935f, -0.01f), moveTime * 0.8f, lemon.Ease.OutQuad);
            bodyToLeaderboard.useCurrentValueAsStart = true;

            ScaleInterpolation bodyTextScaleSmall = new ScaleInterpolation(textBody.transform, new Vector3(0.0023f, 0.0023f, 0.0023f), moveTime * 0.8f, lemon.Ease.OutQuad);
            bodyTextScaleSmall.useCurrentValueAsStart = true;

            PositionInterpolation titleToLeaderboards = new PositionInterpolation(title.transform, new Vector3(-0.368f, -0.14f, -0.01f), moveTime * 0.8f, lemon.Ease.OutQuad);
            titleToLeaderboards.useCurrentValueAsStart = true;

            // Timeline for the switch to the leaderboard layout. At 0 s the leaderboard button
            // hides, the background grows to m_boardSize and recentres on x=0. At 0.08 s the
            // buttons move and shrink, at 0.18 s the screenshot and body move, and at 0.28 s the
            // title moves away and hides. The leaderboard title shows at 0.38 s, and the rows
            // appear from 0.48 s, 0.06 s apart.
            m_transformHighScores = new ActionParallelList();
            m_transformHighScores.timeMode = TimeMode.Real;
            m_transformHighScores.Add(leaderboardButton.Hide());
            m_transformHighScores.Add(new ScaleInterpolation(m_backgroundPlane.transform, m_boardSize, moveTime, lemon.Ease.OutQuad));
            m_transformHighScores.Add(new PositionXInterpolation(m_backgroundPlane.transform, 0, moveTime * 0.5f, lemon.Ease.OutQuad));
            // The rank preview is a child of the leaderboard button's side text, so it follows
            // that text's position. Its local offset and scale are therefore in side-text units,
            // which is why the values -4.4 and 0.35 are large.
            m_rankPreview = TextObject.GenerateObject(FontType.CorbertRegular);
            m_rankPreview.textMesh.text = "-";
            m_rankPreview.textMesh.anchor = TextAnchor.MiddleRight;
            m_rankPreview.transform.parent = leaderboardButton.GetSideText().transform;
            m_rankPreview.transform.localPosition = new Vector3(0, -4.4f, 0);
            m_rankPreview.transform.localScale = Vector3.one * 0.35f;
            m_rankPreview.GenerateFadeMovementShow3(0.4f, 0.2f, lemon.Ease.InQuad, lemon.Ease.InQuad, Vector3.down * 2.0f, Vector3.up * 2.0f);
            m_rankPreview.gameObject.SetActive(false);
            m_rankPreview.GetComponent<Renderer>().sortingOrder = 4;

            // The show list activates the object before fading it in. The hide list fades out
            // before deactivating, because deactivating first would cut off the fade.
            m_showRankPreview = new ActionList();
            m_showRankPreview.timeMode = TimeMode.Real;
            m_showRankPreview.Add(new ActivateGameObject(m_rankPreview.gameObject, true));
            m_showRankPreview.Add(m_rankPreview.Show());

            m_hideRankPreview = new ActionList();
            m_hideRankPreview.timeMode = TimeMode.Real;
            m_hideRankPreview.Add(m_rankPreview.Hide());
            m_hideRankPreview.Add(new ActivateGameObject(m_rankPreview.gameObject, false));

            // Adding the rank preview hide to messageOut makes the preview leave together with the
            // popup.
            messageOut.Add(m_hideRankPreview);


            // hideAfter delays the leaderboard fade-out by 0.71 s after accept or deny, and each
            // row hides 0.06 s after the previous one. For 12 rows the last pair hides at 0.71 +
            // 11·0.06 = 1.37 s.
            float delay = 0.1f * moveTime;
            float hideAfter = 0.71f;

            m_transformHighScores.AddWithDelay(moveAcceptButton, delay);
            m_transformHighScores.AddWithDelay(new ScaleInterpolation(acceptButton.transform, Vector3.one * 0.018f, moveTime * 0.8f, lemon.Ease.OutQuad), delay);
            m_transformHighScores.AddWithDelay(moveCancelButton, delay);
            m_transformHighScores.AddWithDelay(new ScaleInterpolation(denyButton.transform, Vector3.one * 0.018f, moveTime * 0.8f, lemon.Ease.OutQuad), delay);
            m_transformHighScores.AddWithDelay(new ScaleInterpolation(seeScreenShotButton.transform, Vector3.one * 0.018f, moveTime * 0.8f, lemon.Ease.OutQuad), delay);

            delay += 0.1f;
            m_transformHighScores.AddWithDelay(m_moveScreenshot, delay);
            m_transformHighScores.AddWithDelay(m_scaleScreenshot, delay);
            m_transformHighScores.AddWithDelay(moveScreenshotButton, delay);

            m_transformHighScores.AddWithDelay(bodyToLeaderboard, delay);
            m_transformHighScores.AddWithDelay(bodyTextScaleSmall, delay);

            delay += 0.1f;
            m_transformHighScores.AddWithDelay(titleToLeaderboards, delay);
            m_transformHighScores.AddWithDelay(title.Hide(), delay);

            delay += 0.1f;

            // The leaderboard title is shown by the layout switch at 0.38 s and hidden by
            // m_hideLeaderboard. The two separators collapse at the same moment the title hides.
            m_transformHighScores.AddWithDelay(new ActivateAndShowAction(m_leaderboardTittle), delay);
            m_hideLeaderboard.AddWithDelay(new HideAndDeactivateAction(m_leaderboardTittle), hideAfter);
            m_hideLeaderboard.AddWithDelay(new ScaleXInterpolation(m_top3SquareSeparator.transform, 0, moveTime * 0.2f, lemon.Ease.OutQuad), hideAfter);
            m_hideLeaderboard.AddWithDelay(new ScaleXInterpolation(m_tweetSquareSeparator.transform, 0, moveTime * 0.2f, lemon.Ease.OutQuad), hideAfter);

            delay += 0.1f;
            // With 12 rows, the show delays run from 0.48 s to 1.14 s. After the loop the delay is
            // 1.20 s, which is when the tweet separator widens; the top-3 separator follows at
            // 1.30 s.
            for (int i = 0; i < m_numLeaderboardEntries; ++i)
            {
                m_transformHighScores.AddWithDelay(new ActivateAndShowAction(m_leaderboardEntriesName[i]), delay);
                m_transformHighScores.AddWithDelay(new ActivateAndShowAction(m_leaderboardEntriesTime[i]), delay);

                m_hideLeaderboard.AddWithDelay(new HideAndDeactivateAction(m_leaderboardEntriesName[i]), hideAfter);
                m_hideLeaderboard.AddWithDelay(new HideAndDeactivateAction(m_leaderboardEntriesTime[i]), hideAfter);

                delay += 0.06f;
                hideAfter += 0.06f;
            }
            m_transformHighScores.AddWithDelay(new ScaleXInterpolation(m_tweetSquareSeparator.transform, 0.1f, moveTime * 0.4f, lemon.Ease.OutCubic), delay);
            delay += 0.1f;

            // Runs the widening action when condition is true and the dummy action otherwise.
            // SetLeaderboardTop3 sets condition to true and SetLeaderboardFull sets it to false,
            // so the separator only appears when rows 0–2 and 3–11 come from different lists.
            m_showTop3Separator = new GenericConditinalAction(new ScaleXInterpolation(m_top3SquareSeparator.transform, 0.1f, moveTime * 0.4f, lemon.Ease.OutCubic), lemon.Action.dummy);
            m_transformHighScores.AddWithDelay(m_showTop3Separator, delay);


            // Sets up the bottom banner: a background cube parented to the popup background, drawn
            // at order 3 behind text at order 4. On show, its height grows from 0 to 0.291 while
            // it slides from y -0.54 to -0.69 over 0.5 s. Its text fades in after that 0.5 s.
            const float defaultExtraBackgroundHeight = 0.291f;
            const float defaultExtraTextHeightUp = -0.69f;
            Vector3 offset = new Vector3(0, -0.54f, 0);

            m_extraBackgroundBot = GameObject.CreatePrimitive(PrimitiveType.Cube);
            m_extraBackgroundBot.name = "unlock item message";
            m_extraBackgroundBot.GetComponent<Renderer>().material.shader = ShaderUtils.transparentDiffuse;
            m_extraBackgroundBot.transform.parent = m_backgroundPlane.transform;
            m_extraBackgroundBot.transform.localPosition = Vector3.zero;
            m_extraBackgroundBot.transform.localScale = new Vector3(messageWidth, defaultExtraBackgroundHeight, 1);
            m_extraBackgroundBot.SetActive(false);
            m_extraBackgroundBot.GetComponent<Renderer>().sortingOrder = 3;

            m_extraTextBot = TextObject.GenerateObject(FontType.CorbertRegular);
            m_extraTextBot.name = "extra text bot";
            m_extraTextBot.SetOpaqueColor(StyleManager.currentPalette.special);
            m_extraTextBot.textMesh.text = "";
            m_extraTextBot.textMesh.anchor = TextAnchor.MiddleCenter;
            m_extraTextBot.textMesh.alignment = TextAlignment.Center;
            m_extraTextBot.transform.localScale = Vector3.one * 0.004f;
            m_extraTextBot.transform.parent = m_backgroundPlane.transform;
            m_extraTextBot.transform.localPosition = new Vector3(0, defaultExtraTextHeightUp, -.01f);
            m_extraTextBot.GenerateFadeMovementShow(0.5f, 0.5f, Ease.OutSin, Ease.OutSin, Vector3.down * .015f);
            m_extraTextBot.GetComponent<Renderer>().sortingOrder = 4;
            m_extraTextBot.gameObject.SetActive(false);

            m_showExtraTextBot = new ActionParallelList();
            m_showExtraTextBot.timeMode = TimeMode.Real;
            PositionInterpolation extraBackgroundPosBot = new PositionInterpolation(m_extraBackgroundBot.transform, offset, new Vector3(0, defaultExtraTextHeightUp, 0), 0.5f, Ease.OutCubic);
            extraBackgroundPosBot.useLocalValues = true;
            ScaleInterpolation extraBackgroundScaleBot = new ScaleInterpolation(m_extraBackgroundBot.transform, new Vector3(messageWidth, 0, 1), new Vector3(messageWidth, defaultExtraBackgroundHeight, 1), 0.5f, Ease.OutQuad);
            m_showExtraTextBot.Add(new ActivateGameObject(m_extraBackgroundBot.gameObject, true));
            m_showExtraTextBot.Add(extraBackgroundPosBot);
            m_showExtraTextBot.Add(extraBackgroundScaleBot);
            m_showExtraTextBot.AddWithDelay(new ActivateAndShowAction(m_extraTextBot), 0.5f);

            // The banner text fades out at once. The background slides and shrinks back after 0.5
            // s and is deactivated at 1 s. Because this list is in messageOut, the banner leaves
            // with the popup.
            m_hideExtraTextBot = new ActionParallelList();
            m_hideExtraTextBot.timeMode = TimeMode.Real;
            PositionInterpolation extraBackgroundPosBotOut = new PositionInterpolation(m_extraBackgroundBot.transform, new Vector3(0, defaultExtraTextHeightUp, 0), offset, 0.3f, Ease.OutCubic);
            extraBackgroundPosBotOut.useLocalValues = true;
            extraBackgroundPosBotOut.useCurrentValueAsStart = true;
            ScaleInterpolation extraBackgroundScaleBotOut = new ScaleInterpolation(m_extraBackgroundBot.transform, new Vector3(messageWidth, defaultExtraBackgroundHeight, 1), new Vector3(messageWidth, 0, 1), 0.3f, Ease.OutQuad);
            extraBackgroundScaleBotOut.useCurrentValueAsStart = true;
            m_hideExtraTextBot.Add(new HideAndDeactivateAction(m_extraTextBot));
            m_hideExtraTextBot.AddWithDelay(extraBackgroundPosBotOut, 0.5f);
            m_hideExtraTextBot.AddWithDelay(extraBackgroundScaleBotOut, 0.5f);
            m_hideExtraTextBot.AddWithDelay(new ActivateGameObject(m_extraBackgroundBot.gameObject, false), 1f);
            messageOut.Add(m_hideExtraTextBot);

            // The top banner follows the same pattern at y +0.69. OnActive shows it only when the
            // demo time limit was reached, and Step hides it when switching to the leaderboard
            // layout.
            const float defaultExtraBackgroundHeight2 = 0.291f;
            const float defaultExtraTextHeightUp2 = 0.69f;

            Vector3 offset2 = new Vector3(0, -0.54f, 0);

            m_extraBackgroundTop = GameObject.CreatePrimitive(PrimitiveType.Cube);
            m_extraBackgroundTop.name = "unlock item message";
            m_extraBackgroundTop.GetComponent<Renderer>().material.shader = ShaderUtils.transparentDiffuse;
            m_extraBackgroundTop.transform.parent = m_backgroundPlane.transform;
            m_extraBackgroundTop.transform.localPosition = Vector3.zero;
            m_extraBackgroundTop.transform.localScale = new Vector3(messageWidth, defaultExtraBackgroundHeight2, 1);
            m_extraBackgroundTop.SetActive(false);
            m_extraBackgroundTop.GetComponent<Renderer>().sortingOrder = 3;

            m_extraTextTop = TextObject.GenerateObject(FontType.CorbertRegular);
            m_extraTextTop.name = "extra text top";
            m_extraTextTop.SetOpaqueColor(StyleManager.currentPalette.special);
            m_extraTextTop.textMesh.text = "";
            m_extraTextTop.textMesh.anchor = TextAnchor.MiddleCenter;
            m_extraTextTop.textMesh.alignment = TextAlignment.Center;
            m_extraTextTop.transform.localScale = Vector3.one * 0.004f;
            m_extraTextTop.transform.parent = m_backgroundPlane.transform;
            m_extraTextTop.transform.localPosition = new Vector3(0, defaultExtraTextHeightUp2, -.01f);
            m_extraTextTop.GenerateFadeMovementShow(0.5f, 0.5f, Ease.OutSin, Ease.OutSin, Vector3.down * .015f);
            m_extraTextTop.GetComponent<Renderer>().sortingOrder = 4;
            m_extraTextTop.gameObject.SetActive(false);

            m_showExtraTextTop = new ActionParallelList();
            m_showExtraTextTop.timeMode = TimeMode.Real;
            PositionInterpolation extraBackgroundPosTop = new PositionInterpolation(m_extraBackgroundTop.transform, offset2, new Vector3(0, defaultExtraTextHeightUp2, 0), 0.5f, Ease.OutCubic);
            extraBackgroundPosTop.useLocalValues = true;
            ScaleInterpolation extraBackgroundScaleTop = new ScaleInterpolation(m_extraBackgroundTop.transform, new Vector3(messageWidth, 0, 1), new Vector3(messageWidth, defaultExtraBackgroundHeight2, 1), 0.5f, Ease.OutQuad);
            m_showExtraTextTop.Add(new ActivateGameObject(m_extraBackgroundTop.gameObject, true));
            m_showExtraTextTop.Add(extraBackgroundPosTop);
            m_showExtraTextTop.Add(extraBackgroundScaleTop);
            m_showExtraTextTop.AddWithDelay(new ActivateAndShowAction(m_extraTextTop), 0.5f);

            m_hideExtraTextTop = new ActionParallelList();
            m_hideExtraTextTop.timeMode = TimeMode.Real;
            PositionInterpolation extraBackgroundPosTopOut = new PositionInterpolation(m_extraBackgroundTop.transform, offset2, new Vector3(0, defaultExtraTextHeightUp2, 0), 0.3f, Ease.OutCubic);
            extraBackgroundPosTopOut.useLocalValues = true;
            extraBackgroundPosTopOut.useCurrentValueAsStart = true;
            ScaleInterpolation extraBackgroundScaleTopOut = new ScaleInterpolation(m_extraBackgroundTop.transform, new Vector3(messageWidth, 0, 1), new Vector3(messageWidth, defaultExtraBackgroundHeight2, 1), 0.3f, Ease.OutQuad);
            extraBackgroundScaleTopOut.useCurrentValueAsStart = true;
            m_hideExtraTextTop.Add(extraBackgroundPosTopOut);
            m_hideExtraTextTop.Add(extraBackgroundScaleTopOut);
            m_hideExtraTextTop.Add(new HideAndDeactivateAction(m_extraTextTop));
            m_hideExtraTextTop.AddWithDelay(new ActivateGameObject(m_extraBackgroundTop.gameObject, false), 1f);

            // Only the survival demo distribution builds the rotating feature line under the
            // bottom banner text. In every other build m_demoFeaturesText stays null, and OnActive
            // and Step check for that before using it.
            if (Publishing.Get().distribution == Publishing.Distribution.SurvivalDemo)
            {
                m_demoFeaturesText = TextObject.GenerateObject(FontType.CorbertRegular);
                m_demoFeaturesText.textMesh.text = m_demoFeaturesStrings[0];
                m_demoFeaturesText.textMesh.anchor = TextAnchor.MiddleCenter;
                m_demoFeaturesText.transform.parent = m_extraTextBot.transform;
                m_demoFeaturesText.transform.localPosition = new Vector3(0, -6.4f, 0);
                m_demoFeaturesText.transform.localScale = Vector3.one * 0.58f;
                m_demoFeaturesText.GenerateFadeMovementShow3(0.4f, 0.2f, lemon.Ease.InQuad, lemon.Ease.InQuad, Vector3.down * 2.0f, Vector3.up * 2.0f);
                m_demoFeaturesText.gameObject.SetActive(false);
                m_demoFeaturesText.GetComponent<Renderer>().sortingOrder = 4;

                // The show list ends with a 2 s wait. This keeps it active so Step's rotation
                // check on m_showExtraTextBot does not swap the text immediately after it appears.
                m_showDemoFeatures = new ActionList();
                m_showDemoFeatures.timeMode = TimeMode.Real;
                m_showDemoFeatures.Add(new ActivateGameObject(m_demoFeaturesText.gameObject, true));
                m_showDemoFeatures.Add(m_demoFeaturesText.Show());
                m_showDemoFeatures.Add(new lemon.WaitAction(2f));

                m_hideDemoFeatures = new ActionList();
                m_hideDemoFeatures.timeMode = TimeMode.Real;
                m_hideDemoFeatures.Add(m_demoFeaturesText.Hide());
                m_hideDemoFeatures.Add(new ActivateGameObject(m_demoFeaturesText.gameObject, false));

                // The feature line appears 1 s after the bottom banner starts showing and is
                // hidden as part of the banner's hide list.
                m_showExtraTextBot.AddWithDelay(m_showDemoFeatures, 1.0f);
                m_hideExtraTextBot.Add(m_hideDemoFeatures);

                // Each swap slides the text 10 units right while it fades out from 0.5 s. The text
                // is replaced at 0.7 s, and it slides in from 10 units left while fading back in
                // from 0.8 s. The parallel 5 s wait makes one full cycle last 5 s.
                Vector3 swapOffset = new Vector3(10, 0, 0);

                Vector3 textPosition = m_demoFeaturesText.transform.localPosition;
                m_demoFeaturesMoveIn = new PositionInterpolation(m_demoFeaturesText.transform, textPosition, textPosition + swapOffset, 0.2f, Ease.OutSin);
                m_demoFeaturesMoveIn.useLocalValues = true;

                m_demoFeaturesMoveOut = new PositionInterpolation(m_demoFeaturesText.transform, textPosition - swapOffset, textPosition, 0.2f, Ease.InSin);
                m_demoFeaturesMoveOut.useLocalValues = true;

                // Step sets the next string on this reusable action before executing
                // m_swapDemoFeaturesText.
                m_demoFeaturesSetText = new TextMeshSetText(m_demoFeaturesText.textMesh, "");

                m_swapDemoFeaturesText = new ActionParallelList();
                m_swapDemoFeaturesText.timeMode = TimeMode.Real;
                m_swapDemoFeaturesText.AddWithDelay(new lemon.LemonObject.ColorAlphaObjectInterpolation(m_demoFeaturesText, 0.0f, 0.2f, Ease.OutSin), 0.5f);
                m_swapDemoFeaturesText.AddWithDelay(m_demoFeaturesMoveIn, 0.5f);
                m_swapDemoFeaturesText.AddWithDelay(m_demoFeaturesSetText, 0.7f);
                m_swapDemoFeaturesText.AddWithDelay(m_demoFeaturesMoveOut, 0.8f);
                m_swapDemoFeaturesText.AddWithDelay(new lemon.LemonObject.ColorAlphaObjectInterpolation(m_demoFeaturesText, 1.0f, 0.2f, Ease.InSin), 0.8f);
                m_swapDemoFeaturesText.Add(new lemon.WaitAction(5f));
            }
        }

        /// <summary>
        /// Fills all rows 0–11 from one list (the top scores) and turns off the top-3 separator.
        /// </summary>
        public void SetLeaderboardFull(List<OnlineLeaderboards.LeaderboardEntry> entries)
        {
            m_showTop3Separator.condition = false;
            SetLeaderboardValues(entries, 0, m_numLeaderboardEntries);
        }

        /// <summary>
        /// Fills only rows 0–2 from the top list and turns on the separator. UpdateScores calls
        /// SetLeaderboardLocal right after this, so rows 3–11 are filled in that order.
        /// </summary>
        public void SetLeaderboardTop3(List<OnlineLeaderboards.LeaderboardEntry> entries)
        {
            m_showTop3Separator.condition = true;
            SetLeaderboardValues(entries, 0, 3);
        }

        /// <summary>
        /// Fills rows 3–11 from the list around the player's score. It leaves
        /// m_lastQueriedNumber1Entry alone because startIndex is not 0.
        /// </summary>
        public void SetLeaderboardLocal(List<OnlineLeaderboards.LeaderboardEntry> entries)
        {
            SetLeaderboardValues(entries, 3, m_numLeaderboardEntries);
        }

        /// <summary>
        /// Writes entries into rows [startIndex, lastIndex). Two counters are kept: i walks the
        /// entries and index walks the rows, because a player who is not logged in gets an extra
        /// "YOU" row inserted at their score's position. Rows left over after the entries run out
        /// are reset to placeholders.
        /// </summary>
        private void SetLeaderboardValues(List<OnlineLeaderboards.LeaderboardEntry> entries, int startIndex, int lastIndex)
        {
            // Only a list that starts at row 0 is the top list, so its first entry is remembered
            // as number one. SetGlobalRank later uses it for the gap to #1.
            if (startIndex == 0 && entries != null && entries.Count > 0)
            {
                m_lastQueriedNumber1Entry = entries[0];
            }
            int index = startIndex;

            if (entries != null)
            {
                int i = 0;
                // prevValue starts at infinity so the first entry can take the insertion before
                // it. Example with top scores 50, 40, 30 and a high score of 45: at entry 40, 45 >
                // 40 and 45 < 50, so "YOU" goes in row 1 with entry 40's rank, and entry 40 moves
                // to row 2.
                float prevValue = Mathf.Infinity;
                string loggedInId = FHPlayerID.general.GetIDToUse();
                // A player counts as logged in when an ID is available, which includes IDs set
                // through Twitter login in OnTwitterLogin.
                bool loggedIn = loggedInId != null;

                Color myColor = StyleManager.currentPalette.attack;
                Color notMyColor = StyleManager.currentPalette.special;
                var scoreFormat = Game.challengeMode.GetCurrentScoreFormat();

                OnlineLeaderboards.LeaderboardEntry lastEntry = null;
                OnlineLeaderboards.LeaderboardEntry entryBeforeLocal = null;

                while (index < lastIndex && i < entries.Count)
                {
                    lastEntry = entries[i];
                    float leaderboardValue = lastEntry.scoreFloat;

                    Color color = notMyColor;

                    // A logged-in player's own row is found by ID match and coloured with the
                    // attack palette colour. entryBeforeLocal is the entry written just before it,
                    // which SetGlobalRank uses for the gap to the next rank.
                    if (loggedIn)
                    {
                        if (lastEntry.id == loggedInId)
                        {
                            color = myColor;
                            SetGlobalRank(lastEntry, entryBeforeLocal);
                        }
                    }
                    else
                    {
                        if (m_lastHighScore > leaderboardValue && m_lastHighScore < prevValue)
                        {
                            SetGlobalRankNotLogguedIn(lastEntry.globalRank);
                            m_leaderboardEntriesName[index].textMesh.text = "-. YOU (not logged in)";
                            m_leaderboardEntriesTime[index].textMesh.text = OnlineLeaderboards.LeaderboardEntry.GetFormattedScore(m_lastHighScore, scoreFormat);
                            m_leaderboardEntriesName[index].SetOpaqueColor(myColor);
                            m_leaderboardEntriesTime[index].SetOpaqueColor(myColor);
                            index++;
                            // If the inserted row filled the last slot, the loop stops without
                            // writing the current entry. i is not advanced, so that entry is
                            // simply dropped.
                            if (index >= lastIndex)
                            {
                                break;
                            }
                        }
                    }

                    // Each row shows "rank. name" with the score formatted for the current
                    // challenge mode. Rows that are not the player's own get the special palette
                    // colour.
                    m_leaderboardEntriesName[index].textMesh.text = lastEntry.globalRank + ". " + lastEntry.name;
                    m_leaderboardEntriesTime[index].textMesh.text = lastEntry.GetFormattedScore(scoreFormat);
                    m_leaderboardEntriesName[index].SetOpaqueColor(color);
                    m_leaderboardEntriesTime[index].SetOpaqueColor(color);
                    prevValue = leaderboardValue;
                    entryBeforeLocal = lastEntry;
                    index++;
                    i++;
                }

                // After the loop the player is appended as the last row if rows remain, all
                // entries were used and the score is below the last value written. An earlier
                // insertion cannot repeat here, because prevValue has since dropped below the high
                // score. An empty list leaves prevValue at infinity, which gives rank 1.
                if (m_lastHighScore < prevValue && i >= entries.Count && index < lastIndex)
                {
                    // We never assigned the NOT LOGGED in so is this case is in last query item.

                    if (!loggedIn)
                    {
                        // When entries exist, the appended player ranks one below the last entry
                        // shown, for example rank 8 after an entry ranked 7.
                        if (lastEntry != null)
                        {
                            SetGlobalRankNotLogguedIn(lastEntry.globalRank + 1);
                        }
                        else
                        {
                            SetGlobalRankNotLogguedIn(1);
                        }

                        m_leaderboardEntriesName[index].textMesh.text = "-. YOU (not logged in)";
                        m_leaderboardEntriesTime[index].textMesh.text = OnlineLeaderboards.LeaderboardEntry.GetFormattedScore(m_lastHighScore, scoreFormat);
                        m_leaderboardEntriesName[index].SetOpaqueColor(myColor);
                        m_leaderboardEntriesTime[index].SetOpaqueColor(myColor);
                        index++;
                    }
                }
            }

            // Rows not reached get placeholder text. Their colour is left as it was, and OnActive
            // recolours every row.
            for (; index < lastIndex; ++index)
            {
                m_leaderboardEntriesName[index].textMesh.text = "-";
                m_leaderboardEntriesTime[index].textMesh.text = "-.--";
            }
        }

        void SetGlobalRankNotLogguedIn(int rank)
        {
            SetGlobalRankInternal(rank);
            string name = "YOU (not logged in)";

            m_rankPreviewStrings.Clear();
            m_rankPreviewStrings.Add("#" + m_lastQueriedGlobalRank + ". " + name);
            m_rankPreview.text = m_rankPreviewStrings[0];
            m_rankPreviewStrings.Add("Tweet to appear on the leaderboards!");
        }

        /// <summary>
        /// Builds the rank preview lines for a logged-in player. The first is "#rank. name". Rank 1
        /// adds a congratulation; otherwise the gap to the entry just above is added, and for rank
        /// 3 or lower also the gap to the stored #1 entry.
        /// </summary>
        void SetGlobalRank(OnlineLeaderboards.LeaderboardEntry myEntry, OnlineLeaderboards.LeaderboardEntry previousEntry)
        {
            SetGlobalRankInternal(myEntry.globalRank);
            string name = FHPlayerID.general.GetNameToUse();

            if (name == null)
            {
                name = "YOU (not logged in)";
            }
            m_rankPreviewStrings.Clear();
            m_rankPreviewStrings.Add("#" + m_lastQueriedGlobalRank + ". " + name);

            if (m_lastQueriedGlobalRank == 1)
            {
                m_rankPreviewStrings.Add("Congrats! :D");
            }
            else
            {
                // The gap to the next rank is computed as previous score minus own score. For
                // example, rank 5 at 80 below rank 4 at 92 gives "Only 12 to #4!", using the
                // current score format.
                float scoreDifference = previousEntry.scoreFloat - myEntry.scoreFloat;
                string scoreToNext = OnlineLeaderboards.LeaderboardEntry.GetFormattedScore(scoreDifference, Game.challengeMode.GetCurrentScoreFormat());

                m_rankPreviewStrings.Add("Only " + scoreToNext + " to #" + previousEntry.globalRank + "!");

                // For ranks above 2, the gap to #1 is added as a third line. It depends on
                // m_lastQueriedNumber1Entry, which UpdateScores sets by filling the top list
                // before the local list.
                if (m_lastQueriedGlobalRank > 2)
                {
                    float scoreDifferenceNextLeader = m_lastQueriedNumber1Entry.scoreFloat - myEntry.scoreFloat;
                    scoreToNext = OnlineLeaderboards.LeaderboardEntry.GetFormattedScore(scoreDifferenceNextLeader, Game.challengeMode.GetCurrentScoreFormat());
                    m_rankPreviewStrings.Add("Just " + scoreToNext + " away from #1!");
                }

            }

            m_rankPreview.text = m_rankPreviewStrings[0];
        }

        /// <summary>
        /// Stores the rank together with the high score and real time at which it was found. Step
        /// compares these to refetch when no rank is stored, after 60 s, or when the score has
        /// risen by more than 30.
        /// </summary>
        void SetGlobalRankInternal(int rank)
        {
            m_lastQueriedGlobalRank = rank;
            m_lastQueriedGlobalRankScore = m_lastHighScore;
            m_lastQueriedGlobalRankTime = Time.realtimeSinceStartup;
        }

        /// <summary>
        /// Sets up the two-option base popup, then adds the PIN text, the score code, the
        /// screenshot and their entries in messageIn and messageOut. acceptButton, m_moveScreenshot
        /// and m_scaleScreenshot must already exist from InitButtons when this code runs.
        /// </summary>
        public override void Init()
        {
            base.Init(PopUpMessageText.Mode.TwoOptions);
            name = "ScoreBeaten message";
            title.textMesh.anchor = TextAnchor.MiddleLeft;
            // Records the body text's starting position, which SetHighScore restores when tweeting
            // is not allowed.
            m_defaultTitlePos = title.transform.localPosition;
            m_defaultTextPos = textBody.transform.localPosition;

            // The PIN text is a child of the accept button, so it appears where the tweet button
            // was once HideTweetButton hides that button.
            m_pinText = TextObject.GenerateObject(FontType.CorbertRegular);
            m_pinText.name = "text PIN";
            m_pinText.SetOpaqueColor(StyleManager.currentPalette.special);
            m_pinText.textMesh.text = "PIN: ";
            m_pinText.textMesh.anchor = TextAnchor.MiddleLeft;
            m_pinText.transform.localScale = Vector3.one * 0.004f;
            m_pinText.transform.parent = acceptButton.transform;
            m_pinText.transform.localPosition = m_PINPos;
            m_pinText.GenerateFadeMovementShow2(0.3f, 0.3f, lemon.Ease.OutSin, lemon.Ease.OutSin, Vector3.down * 0.015f);
            m_pinText.gameObject.SetActive(false);
            m_pinText.GetComponent<Renderer>().sortingOrder = 4;
            messageOut.AddWithDelay(new HideAndDeactivateAction(m_pinText), 0.2f);

            m_scoreCode = TextObject.GenerateObject(FontType.CorbertRegular);
            m_scoreCode.name = "score code";
            m_scoreCode.SetOpaqueColor(StyleManager.currentPalette.special);
            // Placeholder score code built from a score of 10. SetHighScore replaces it with the
            // real score.
            m_scoreCode.textMesh.text = GetScoreCode(10f);
            m_scoreCode.textMesh.anchor = TextAnchor.LowerCenter;
            m_scoreCode.transform.localScale = Vector3.one * 0.005f;
            m_scoreCode.GenerateFadeMovementShow2(0.3f, 0.3f, lemon.Ease.OutSin, lemon.Ease.OutSin, Vector3.down * 0.015f);
            m_scoreCode.gameObject.SetActive(false);
            messageIn.AddWithDelay(new ActivateAndShowAction(m_scoreCode), 0.2f);
            messageOut.AddWithDelay(new HideAndDeactivateAction(m_scoreCode), 0.2f);

            // The screenshot starts fully transparent. Its frames and fps are set in SetHighScore,
            // and its pose is driven each frame by Step.
            m_screenshot = ImageObjectGUI.GenerateObject();
            m_screenshot.name = "Screenshot";
            m_screenshot.alpha = 0.0f;
            m_screenshot.transform.localPosition = m_finalImagePos;
            m_screenshot.GenerateFadeMovementShow3(0.2f, 0.2f, lemon.Ease.InQuad, lemon.Ease.InQuad, Vector3.zero);

            m_moveScreenshot.target = m_screenshot.transform;
            m_scaleScreenshot.target = m_screenshot.transform;

            // sizeScreenshots snaps the screenshot to its normal size and position and then shows
            // it. Messages from a previous leaderboard session therefore do not keep the small
            // leaderboard pose.
            SetScaleAction resizeScreenshots = new SetScaleAction(m_screenshot.transform, m_finalImageSize);
            SetPositionAction movemoveScreenshot = new SetPositionAction(m_screenshot.transform, m_finalImagePos, true);
            ActionParallelList sizeScreenshots = new ActionParallelList();
            sizeScreenshots.Add(resizeScreenshots);
            sizeScreenshots.Add(movemoveScreenshot);
            sizeScreenshots.Add(new ActivateAndShowAction(m_screenshot));

            // Outside the demo, the zoom button appears 0.3 s into the screenshot reveal, which
            // only happens when tweeting is allowed. In the demo it always appears 1.7 s into
            // messageIn.
            if (Publishing.Get().distribution != Publishing.Distribution.SurvivalDemo)
            {
                sizeScreenshots.AddWithDelay(new ActivateAndShowAction(seeScreenShotButton), 0.3f);
            }
            else
            {
                messageIn.AddWithDelay(new ActivateAndShowAction(seeScreenShotButton), 1.7f);
            }

            // The condition is checked when messageIn reaches this action. When m_canTweet is true
            // the screenshot reveal starts 0.8 s later; otherwise nothing runs.
            messageIn.Add(new CanTweetConditionalAction(this, new DelayedAction(sizeScreenshots, 0.8f), lemon.Action.dummy));

            messageOut.AddWithDelay(new HideAndDeactivateAction(m_screenshot), 0.2f);
            messageOut.AddWithDelay(new HideAndDeactivateAction(seeScreenShotButton), 0.2f);

            // The demo requests its link once at init. GetDemoURL appends the link to a tweet only
            // after this request has succeeded with a non-empty result.
            if (Publishing.Get().distribution == Publishing.Distribution.SurvivalDemo)
            {
                var requestDemoUrl = new OnlineLeaderboards.RequestDemoUrl(OnlineLeaderboards.Get(), m_demoURLPetitionChecker);
                requestDemoUrl.Execute();

            }

            // The waiter that WaitAnswerAndTweet defines holds the per-frame input logic for this
            // popup.
            m_waitAnswer = new WaitAnswerAndTweet(this);
            SetMode(PopUpMessageText.Mode.TwoOptions);
        }

        /// <summary>
        /// Runs on each activation. It reapplies the current palette colours, places the score code
        /// and picks either the normal or the leaderboard layout. It also adopts an existing
        /// Twitter login and starts the demo banners.
        /// </summary>
        public override void OnActive()
        {
            base.OnActive();
            var specialColor = StyleManager.currentPalette.special;

            m_pinText.SetOpaqueColor(specialColor);
            m_scoreCode.color = specialColor;
            seeScreenShotButton.color = specialColor;
            seeScreenShotButton.SetSymbol(InterfaceManager.Get().iconSetIndex, true);
            m_rankPreview.SetOpaqueColor(specialColor);
            if (m_demoFeaturesText != null)
            {
                m_demoFeaturesText.SetOpaqueColor(specialColor);
            }

            Camera cam = Camera.main;
            // Screen point (10, 10) is 10 pixels from the bottom-left corner, and z 3 is the
            // distance from the camera. The score code therefore sits near that corner at depth 3.
            m_scoreCode.transform.position = cam.ScreenToWorldPoint(new Vector3(10, 10, 3));

            // startWithLeadeboard is a public flag read on each activation.
            if (startWithLeadeboard)
            {
                SetLeaderBoardsMode();
            }
            else
            {
                // The normal layout restores the button scales and positions that
                // m_transformHighScores may have changed in an earlier session. It uses the same
                // formulas as InitButtons, with the zoom button at y 0.02 (or -0.22 in the demo).
                SetNormalBoardsMode();
                float marginOffset = Camera.main.aspect / 3.3f;

                denyButton.transform.localScale = Vector3.one * .025f;
                denyButton.transform.localPosition = new Vector3(marginOffset, -.11f, -.01f);

                acceptButton.transform.localScale = Vector3.one * .025f;
                acceptButton.transform.localPosition = new Vector3(marginOffset - 0.68f, -.11f, -.01f);

                seeScreenShotButton.transform.localScale = Vector3.one * .025f;
                seeScreenShotButton.transform.localPosition = new Vector3(marginOffset, .02f, -.01f);

                textBody.transform.localScale = Vector3.one * 0.004f;
                textBody.transform.localPosition = m_textPosToTweet;

                if (Publishing.Get().distribution == Publishing.Distribution.SurvivalDemo)
                {
                    seeScreenShotButton.transform.localPosition = new Vector3(marginOffset, -.22f, -.01f);
                }
            }

            m_tweetSquareSeparator.GetComponent<Renderer>().material.color = specialColor;
            m_top3SquareSeparator.GetComponent<Renderer>().material.color = specialColor;
            m_leaderboardTittle.SetOpaqueColor(specialColor);
            for (int i = 0; i < m_numLeaderboardEntries; ++i)
            {
                m_leaderboardEntriesName[i].SetOpaqueColor(specialColor);
                m_leaderboardEntriesTime[i].SetOpaqueColor(specialColor);
            }

            // If Twitter is already authorised but the player ID has no Twitter ID yet, it is
            // adopted without a leaderboard refresh.
            PostOnTwitter twitterPost = PostOnTwitter.Get();
            if (FHPlayerID.general.twitterID == null && twitterPost.currentState == PostOnTwitter.State.CanTweet)
            {
                OnTwitterLogin(twitterPost.userID, "@" + twitterPost.userHandle, false);
            }

            // The banner backgrounds and texts copy the popup's current background and body
            // colours so they match any palette change.
            m_extraBackgroundBot.GetComponent<Renderer>().material.color = m_backgroundPlane.GetComponent<Renderer>().material.color;
            m_extraBackgroundTop.GetComponent<Renderer>().material.color = m_backgroundPlane.GetComponent<Renderer>().material.color;
            m_extraTextBot.color = textBody.color;
            m_extraTextTop.color = textBody.color;

            if (Publishing.Get().distribution == Publishing.Distribution.SurvivalDemo)
            {
                // The demo bottom banner starts 1.5 s after activation, timed in real time.
                lemon.DelayedAction showDemoBanner = new DelayedAction(m_showExtraTextBot, 1.5f);
                showDemoBanner.timeMode = TimeMode.Real;
                showDemoBanner.Execute();

                // Within 0.1 of the demo time limit counts as reaching the end of the demo. The
                // same test in SetHighScore replaces the title and the body text.
                if (Mathf.Abs(m_lastHighScore - Game.challengeMode.timeLimitDemo) < .1f)
                {
                    m_showExtraTextTop.Execute();
                }
            }
            // Scales the whole popup by screen aspect relative to 16:9. A 4:3 screen (1.333) gives
            // 0.75, and a 21:9 screen (≈2.333) gives about 1.31.
            float screenAspect = cam.aspect;
            float defaultAspect = 16f / 9f;
            transform.localScale = Vector3.one * (screenAspect / defaultAspect);
        }

        /// <summary>
        /// Call before the popup is shown. newHighScore drives the score submission, the score
        /// code, the rank logic and the tweet threshold; highScoreToTweet is only formatted into
        /// the body text.
        /// </summary>
        public void SetHighScore(float newHighScore, float highScoreToTweet)
        {
            m_lastHighScore = newHighScore;

            int numPlayers = PlayerManager.main.activePlayers.Count;

            var online = OnlineLeaderboards.Get();


            // The score is submitted only when it beats the player's latest queried online score,
            // so a lower local best does not overwrite a better online score.
            if (newHighScore > online.latestQueriedPlayerScore)
            {
                OnlineLeaderboards.LeaderboardId id = Game.challengeMode.GetCurrentLeaderboard();

                var setScore = new OnlineLeaderboards.SetPlayerScore(online, FHPlayerID.general, newHighScore, numPlayers, id);
                setScore.Execute();
            }

            m_scoreCode.textMesh.text = GetScoreCode(newHighScore);

            AwesomenessTracker awesomenessTracker = AwesomenessTracker.Get();
            if (awesomenessTracker != null)
            {
                // Copies the tracker's frame references into an array owned by this popup,
                // reallocating only when the frame count changes. Later changes to the tracker's
                // own array do not alter what is shown, but the textures themselves are shared.
                Texture2D[] lastAwesomeScreenshotCollection = awesomenessTracker.GetLastAwesomeScreenshotCollection(true);

                if (m_lastCopiedGif == null || m_lastCopiedGif.Length != lastAwesomeScreenshotCollection.Length)
                {
                    m_lastCopiedGif = new Texture2D[lastAwesomeScreenshotCollection.Length];
                }
                lastAwesomeScreenshotCollection.CopyTo(m_lastCopiedGif, 0);
                m_screenshot.imageCollection = m_lastCopiedGif;
                m_screenshot.fps = awesomenessTracker.GetFPS();
            }
            m_typedPIN = string.Empty;
            // Tweeting needs a score strictly above 25, or strictly above 3000 on streamer levels.
            // A score of exactly 25 therefore cannot be tweeted.
            m_canTweet = newHighScore > m_minScoreToTweet;

            if (Game.challengeMode.IsStreamerLevel())
            {
                m_canTweet = newHighScore > m_minScoreToTweetOnStreamer;
            }

            // With tweeting allowed, the button intro shows accept at 0 s, leaderboard at 0.1 s
            // and deny at 0.2 s, and the body moves to the tweet position. Without it, the accept
            // button is left out and the body stays in its default position.
            if (m_canTweet)
            {
                m_showButtons.Clear();
                m_showButtons.Add(new ActivateAndShowAction(acceptButton));
                m_showButtons.Add(new DelayedAction(new ActivateAndShowAction(leaderboardButton), 0.1f));
                m_showButtons.Add(new DelayedAction(new ActivateAndShowAction(denyButton), 0.2f));

                textBody.transform.localPosition = m_textPosToTweet;
            }
            else
            {
                m_showButtons.Clear();
                m_showButtons.Add(new DelayedAction(new ActivateAndShowAction(leaderboardButton), 0.1f));
                m_showButtons.Add(new DelayedAction(new ActivateAndShowAction(denyButton), 0.2f));

                textBody.transform.localPosition = m_defaultTextPos;
            }

            // The title is placed at the same position in both cases.
            title.transform.localPosition = m_titlePosToTweet; // We want this independent.

            title.GenerateFadeMovementShow(0.2f, 0.2f, lemon.Ease.InQuad, lemon.Ease.InQuad, Vector3.down * .02f, Vector3.down * .02f);
            textBody.GenerateFadeMovementShow3(0.3f, 0.3f, lemon.Ease.OutSin, lemon.Ease.OutSin, Vector3.down * .015f);

            title.text = LocalizationManager.Get().GetTranslatedText(LocalizationManager.FlatHeroesText.NewHighScore).stringText;
            string newText = ChooseTweet(highScoreToTweet);

            textBody.transform.localScale = Vector3.one * 0.004f;
            int charWritten;
            // The body text is wrapped before display. GetMessageToTweet later strips the inserted
            // line breaks again.
            StringUtils.WordWrapTextMesh(textBody.textMesh, newText, m_maxTextLegnthForBackground, false, out charWritten);

            if (Publishing.Get().distribution == Publishing.Distribution.SurvivalDemo)
            {
                Color c = StyleManager.currentPalette.special;
                string hex = ColorUtility.ToHtmlStringRGBA(c);

                m_extraTextBot.text = "Grab the full Flat Heroes experience on Steam!";

                // At the end of the demo, the title, the top banner text and the body are replaced
                // with fixed demo text.
                if (Mathf.Abs(m_lastHighScore - Game.challengeMode.timeLimitDemo) < .1f)
                {
                    m_extraTextTop.text = "Thanks for playing! :)";
                    title.text = "End of survival demo!";
                    string endDemoTweet = "\"I reached the end of the #FlatHeroes survival demo! And it's awesome!\"";
                    StringUtils.WordWrapTextMesh(textBody.textMesh, endDemoTweet, m_maxTextLegnthForBackground, false, out charWritten);

                }
            }
        }

        /// <summary>
        /// Picks a template and fills its placeholders. Below the tweet threshold it uses the
        /// localized low-score text; otherwise it uses the level's tweet for that score. Then
        /// [score], [level] and [twitch] are replaced, and [twitch] stays as it is when the mode
        /// has no crowd spawning.
        /// </summary>
        private string ChooseTweet(float newHighScore)
        {
            ChallengeMode challengeMode = Game.challengeMode;
            string highScore = OnlineLeaderboards.LeaderboardEntry.GetFormattedScore(newHighScore, challengeMode.GetCurrentScoreFormat());
            string newText = ":D";

            if (!m_canTweet)
            {
                newText = LocalizationManager.Get().GetTranslatedText(LocalizationManager.FlatHeroesText.LowScore).stringText;
            }
            else
            {
                newText = challengeMode.GetTweetForScoreOnCurrentLevel(newHighScore);
            }

            // [score] gets the score formatted for the current mode, and [level] gets the level's
            // menu name. In the demo build, [level] is always the fixed demo name.
            newText = newText.Replace("[score]", highScore);
            string levelName = challengeMode.GetMenuNameOnCurrentLevel();
            if (Publishing.Get().distribution == Publishing.Distribution.SurvivalDemo)
            {
                levelName = "survival demo";
            }
            
            
            newText = newText.Replace("[level]", levelName);

            CrowdSpawning cs = Game.challengeMode.GetCrowdSpawning();

            if (cs != null)
            {
                newText = newText.Replace("[twitch]", cs.channelName);
            }

            return newText;
        }

        /// <summary>
        /// Rebuilds the tweet from the displayed body. Newlines and double quotes are removed, and
        /// the demo link is appended when it is available.
        /// </summary>
        string GetMessageToTweet()
        {
            string message = textBody.text;
            message = message.Replace(System.Environment.NewLine, string.Empty);
            message = message.Replace("\"", string.Empty);
            if (Publishing.Get().distribution == Publishing.Distribution.SurvivalDemo)
            {
                message += GetDemoURL();
            }
            return message;
        }

        /// <summary>
        /// Returns a space followed by the link, or an empty string unless the request has
        /// succeeded with a non-empty result.
        /// </summary>
        string GetDemoURL()
        {
            if (m_demoURLPetitionChecker.state ==lemon.PetitionChecker<string>.State.Succeeded && m_demoURLPetitionChecker.result != null && m_demoURLPetitionChecker.result.Length > 0)
            {
                string result = string.Concat(" ", m_demoURLPetitionChecker.result);
                return result;
            }
            return string.Empty;
        }

        /// <summary>
        /// Forgets the cached rank. The next waiter run treats -1 as stale and fetches scores
        /// immediately.
        /// </summary>
        public void Reset()
        {
            m_lastQueriedGlobalRank = -1;
        }

        /// <summary>
        /// Runs in sequence: change the deny text to OK, show the popup, then restore the retry
        /// text. The restore only happens after Show has finished.
        /// </summary>
        public lemon.Action ShowFromPause()
        {
            lemon.ActionList q = new lemon.ActionList();
            q.Add(new ButtonIcon.SetIconSideTextAction(denyButton, LocalizationManager.Get().GetTranslatedText(LocalizationManager.FlatHeroesText.OK).stringText, Horizontal.Left));
            q.Add(Show());
            q.Add(new ButtonIcon.SetIconSideTextAction(denyButton, LocalizationManager.Get().GetTranslatedText(LocalizationManager.FlatHeroesText.ChallengeAgain).stringText, Horizontal.Left));
            q.timeMode = TimeMode.Real;
            return q;
        }

        /// <summary>
        /// Hides all four buttons and starts the staggered leaderboard fade-out. Leaderboard parts
        /// that were never shown are only hidden and deactivated.
        /// </summary>
        protected override void OnAccept()
        {
            acceptButton.Hide().Execute();
            denyButton.Hide().Execute();
            leaderboardButton.Hide().Execute();
            seeScreenShotButton.Hide().Execute();

            m_hideLeaderboard.Execute();
        }

        /// <summary>
        /// Called from Step when deny is fully held. The leaderboard fade-out runs only when the
        /// leaderboard layout is active.
        /// </summary>
        protected override void OnDeny()
        {
            leaderboardButton.Hide().Execute();
            if (m_inleaderboardMode)
            {
                m_hideLeaderboard.Execute();
            }
        }

        /// <summary>
        /// Shows the PIN text in place of the tweet button. SetTypedPIN and Step then write the
        /// PIN, the "working" progress and the status into it.
        /// </summary>
        void HideTweetButton()
        {
            new ActivateAndShowAction(m_pinText).Execute();
            acceptButton.Hide().Execute();
        }

        string GetTypedPIN()
        {
            return m_typedPIN;
        }

        /// <summary>
        /// Writes the PIN into the text and adds a blinking cursor while fewer than 7 digits are
        /// typed. The cursor shows on even whole seconds, so it is visible at 4.3 s and hidden at
        /// 5.3 s.
        /// </summary>
        void SetTypedPIN(string newPIN)
        {
            m_typedPIN = newPIN;
            m_pinText.textMesh.text = "PIN: " + m_typedPIN;
            m_pinText.textMesh.anchor = TextAnchor.MiddleLeft; // just to be sure.

            if (m_typedPIN.Length < 7 && Mathf.FloorToInt(Time.realtimeSinceStartup) % 2 == 0)
            {
                m_pinText.textMesh.text += "|";
            }
        }

        /// <summary>
        /// Acts only while the player ID has no Twitter ID. The first call stores the handle. If
        /// the player had no ID before, the current high score is submitted under the new identity;
        /// the player's score is queried first when none has been queried (value below 0).
        /// </summary>
        void OnTwitterLogin(string userId, string userHandler, bool reupdateLeaderboards)
        {
            if (FHPlayerID.general.twitterID == null)
            {
                bool hadDisplayName = FHPlayerID.general.GetIDToUse() != null;
                FHPlayerID.general.SetTwitterHandle(userId, userHandler);

                if (!hadDisplayName)
                {
                    ActionList actions = new ActionList();
                    if (OnlineLeaderboards.Get().latestQueriedPlayerScore < 0)
                    {
                        var requestPlayerScore = new OnlineLeaderboards.RequestPlayerScore(OnlineLeaderboards.Get(), FHPlayerID.general, Game.challengeMode.GetCurrentLeaderboard());
                        actions.Add(requestPlayerScore);
                    }
                    int numPlayers = PlayerManager.main.activePlayers.Count;
                    var setScore = new OnlineLeaderboards.SetPlayerScore(OnlineLeaderboards.Get(), FHPlayerID.general, m_lastHighScore, numPlayers, Game.challengeMode.GetCurrentLeaderboard());

                    actions.Add(setScore);

                    // The leaderboard is refreshed after submission only when requested. Step
                    // passes true once scores were already fetched, so the shown rows include the
                    // newly named entry.
                    if (reupdateLeaderboards)
                    {
                        actions.Add(new UpdateScores(this, Game.challengeMode.GetCurrentLeaderboard()));
                    }
                    actions.Execute();
                }
            }
        }

        /// <summary>
        /// Builds a short code from floor(score·100) and the active enemy count. For a score of
        /// 12.34 with 7 enemies, scoreInt is 1234, giving the character with code 75+4=79 followed
        /// by "563-36". That is 1234%62=56, (7/2)%5=3, "-", 123%20=3 and 246%15=6.
        /// </summary>
        string GetScoreCode(float newHighScore)
        {
            string scoreCode = string.Empty;

            int scoreInt = Mathf.FloorToInt(newHighScore * 100f);

            char c = (char)(75 + scoreInt % 10);
            scoreCode += c;
            scoreCode += (scoreInt % 62);

            int numEnemies = EnemyManager.main.GetActiveEnemies().Count;
            scoreCode += ((numEnemies / 2) % 5);

            scoreCode += ("-" + ((scoreInt / 10) % 20));
            scoreCode += ((scoreInt / 5) % 15);

            return scoreCode;
        }

        /// <summary>
        /// Sets the leaderboard flag and gives the background the board size. It also makes the
        /// popup move in and out from m_boardSize.y below its resting position.
        /// </summary>
        void SetLeaderBoardsMode()
        {
            m_inleaderboardMode = true;
            SetBackgroundSize(m_boardSize, m_boardSize);
            SetMoveInOutPositions(new Vector3(0, -m_boardSize.y, planeZpos), new Vector3(0, 0, planeZpos));
        }

        /// <summary>
        /// Clears the leaderboard flag and restores the base popup's default background size and
        /// movement.
        /// </summary>
        void SetNormalBoardsMode()
        {
            m_inleaderboardMode = false;
            SetDefaultBackgroundSize();
            SetDefaultMoveInOutPositions();
        }


        // ===----------------------------------------------------===
        // Members
        ImageObjectGUI m_screenshot;
        /// <summary>
        /// Animation that switches the popup to the leaderboard layout. While it is active, Step
        /// returns early and ignores all input.
        /// </summary>
        lemon.ActionParallelList m_transformHighScores;
        /// <summary>
        /// Set by SetHighScore, read by CanTweetConditionalAction when messageIn runs, and checked
        /// by Step before any Twitter handling.
        /// </summary>
        bool m_canTweet;
        TextObject m_pinText;
        GameObject m_tweetSquareSeparator;
        GameObject m_top3SquareSeparator;

        lemon.PositionInterpolation m_moveScreenshot;
        lemon.ScaleInterpolation m_scaleScreenshot;

        TextObject m_scoreCode;

        TextObject m_leaderboardTittle;
        TextObject[] m_leaderboardEntriesName;
        TextObject[] m_leaderboardEntriesTime;
        /// <summary>
        /// When true, OnActive opens the popup directly in the leaderboard layout instead of the
        /// tweet layout.
        /// </summary>
        public bool startWithLeadeboard;
        bool m_inleaderboardMode;

        Vector3 m_PINPos = new Vector3(-8, 0, 0);
        Vector3 m_defaultTitlePos;
        Vector3 m_defaultTextPos;
        Vector3 m_scoreCodePos = new Vector3(-0.6f, -0.32f, -0.01f);
        Vector3 m_finalImagePos = new Vector3(0.28f, 0.060f, 0);
        Vector3 m_finalImagePosLeaderboard = new Vector3(-0.115f, -0.40f, -.01f);
        float m_finalImageSize = 0.25f;
        float m_finalImageSizeLeaderboard = 0.12f;
        Vector3 m_titlePosToTweet = new Vector3(-0.55f, 0.0825f, -0.01f);
        Vector3 m_textPosToTweet = new Vector3(-0.18f, -0.0055f, -0.01f);
        /// <summary>
        /// Sizes the row arrays in InitButtons and sets the count requested by UpdateScores. It
        /// must not change after InitButtons, because every row loop indexes the arrays with it.
        /// </summary>
        int m_numLeaderboardEntries = 12;
        float m_minScoreToTweet = 25f;
        float m_minScoreToTweetOnStreamer = 3000;
        /// <summary>
        /// Background size in the leaderboard layout, used for both the scale animation and the
        /// move-in/move-out offset.
        /// </summary>
        Vector3 m_boardSize = new Vector3(0.50f, 0.7f, 1);
        string m_typedPIN = string.Empty;
        lemon.ActionParallelList m_hideLeaderboard;
        TextObject m_rankPreview;
        lemon.ActionList m_showRankPreview;
        lemon.ActionList m_hideRankPreview;
        List<string> m_rankPreviewStrings = new List<string>(4);
        float m_lastHighScore;
        GenericConditinalAction m_showTop3Separator;
        /// <summary>
        /// Receives the demo link requested in Init and is read when a demo tweet is built.
        /// </summary>
        lemon.PetitionChecker<string> m_demoURLPetitionChecker = new lemon.PetitionChecker<string>(string.Empty);
        OnlineLeaderboards.LeaderboardEntry m_lastQueriedNumber1Entry;

        /// <summary>
        /// -1 means no rank is known. This blocks the rank preview and forces an immediate score
        /// fetch in Step.
        /// </summary>
        int m_lastQueriedGlobalRank = -1;
        float m_lastQueriedGlobalRankScore = -1;
        float m_lastQueriedGlobalRankTime = -1;

        Texture2D[] m_lastCopiedGif;

        TextObject m_extraTextBot;
        GameObject m_extraBackgroundBot;
        ActionParallelList m_showExtraTextBot;
        ActionParallelList m_hideExtraTextBot;


        TextObject m_extraTextTop;
        GameObject m_extraBackgroundTop;
        ActionParallelList m_showExtraTextTop;
        ActionParallelList m_hideExtraTextTop;

        TextObject m_demoFeaturesText;
        /// <summary>
        /// Feature lines for the demo. Entry 0 is shown first, and Step advances before each swap,
        /// so the order is 1, 2, 3, 4, then back to 0.
        /// </summary>
        string[] m_demoFeaturesStrings = new string[] {"Minimalistic artstyle with focus on pure gameplay",
            "More and unlimited survival modes!",
            "Campaign mode with +100 levels and boss fights!",
            "Multiple versus modes for up to 4 players!",
            "\"There’s Super Meat Boy, there’s N++, and now there’s this.\" <i><size=60>Graham Smith, Rock Paper Shotgun</size></i>"};
        ActionList m_showDemoFeatures;
        ActionList m_hideDemoFeatures;
        ActionParallelList m_swapDemoFeaturesText;
        lemon.TextMeshSetText m_demoFeaturesSetText;
        int m_demoFeaturesTextCurrentIndex = 0;
        PositionInterpolation m_demoFeaturesMoveIn;
        PositionInterpolation m_demoFeaturesMoveOut;

        // ===----------------------------------------------------===
        // Wait answears logic

        private class WaitAnswerAndTweet : WaitAnswer
        {
            /// <summary>
            /// The tweet flow: Idle until the accept button is fully held or a PIN is entered, then
            /// WantsToTweet while authorisation runs. TweetRequested follows once the message is
            /// sent, and Done once the request is in progress. No state leads back, so each waiter
            /// run sends at most one tweet.
            /// </summary>
            enum State
            {
                Idle = 0,
                WantsToTweet = 1,
                TweetRequested = 2,
                Done = 3
            }

            PopUpMessageScoreBeatenWithLeaderboards m_message;
            TextEditor m_textEditor;
            /// <summary>
            /// The clipboard contents already tried as a PIN, so the same text is never submitted
            /// twice.
            /// </summary>
            string m_lastPINTried;
            /// <summary>
            /// Set when a PIN is submitted. It moves Idle to WantsToTweet and makes a NeedsAccess
            /// state request access again.
            /// </summary>
            bool m_triedToEnterPIN;
            State m_state;
            ActionList m_tweetSucessfulAction;
            /// <summary>
            /// Counts the zoom-button icon hint steps: 0 before the swap, 1 after the alternate
            /// icon is shown, 2 after it is restored.
            /// </summary>
            int m_zoomImageHintState;
            PetitionChecker<int> m_tweetPetitionChecker;
            float m_timeAccessRequested;
            /// <summary>
            /// Makes the score fetch happen at most once per waiter run. Its value is passed to
            /// OnTwitterLogin so a later login refreshes the shown leaderboard.
            /// </summary>
            bool m_alreadyAskedForLeaderboards;
            bool m_alreadyShownRankPreview;
            ParallelTweeting m_parallelTweeting;

            ActionParallelList m_swapRankText;
            lemon.TextMeshSetText m_rankPreviewSetText;
            int m_rankPreviewTextCurrentIndex;
            PositionInterpolation m_rankPreviewMoveIn;
            PositionInterpolation m_rankPreviewMoveOut;


            /// <summary>
            /// Builds the reusable actions once per popup. The successful-tweet sequence shows
            /// "Tweeting..." for 1.5 s in the PIN text and then hides it. The rank swap follows the
            /// demo feature swap but waits 3.5 s per cycle.
            /// </summary>
            public WaitAnswerAndTweet(PopUpMessageScoreBeatenWithLeaderboards message)
                : base(message)
            {
                m_message = message;
                m_textEditor = new TextEditor();
                m_tweetPetitionChecker = new PetitionChecker<int>(0);
                m_tweetSucessfulAction = new ActionList();
                m_tweetSucessfulAction.timeMode = TimeMode.Real;
                m_tweetSucessfulAction.Add(m_message.m_pinText.Hide());
                m_tweetSucessfulAction.Add(new TextMeshSetText(m_message.m_pinText.textMesh, "Tweeting..."));
                m_tweetSucessfulAction.Add(new ActivateAndShowAction(m_message.m_pinText));
                m_tweetSucessfulAction.Add(new lemon.WaitAction(1.5f));
                m_tweetSucessfulAction.Add(new HideAndDeactivateAction(m_message.m_pinText));

                // The tweet progress indicator starts with no checker. Step calls Set with the
                // real checker, position and colour before executing it.
                m_parallelTweeting = new ParallelTweeting(null, Vector3.zero, Color.white);

                m_rankPreviewMoveIn = new PositionInterpolation(m_message.m_rankPreview.transform, Vector3.zero, 0.2f, Ease.OutSin);
                m_rankPreviewMoveIn.useLocalValues = true;

                m_rankPreviewMoveOut = new PositionInterpolation(m_message.m_rankPreview.transform, Vector3.zero, 0.2f, Ease.InSin);
                m_rankPreviewMoveOut.useLocalValues = true;

                m_rankPreviewSetText = new TextMeshSetText(m_message.m_rankPreview.textMesh, string.Empty);

                m_swapRankText = new ActionParallelList();
                m_swapRankText.timeMode = TimeMode.Real;
                m_swapRankText.AddWithDelay(new lemon.LemonObject.ColorAlphaObjectInterpolation(m_message.m_rankPreview, 0.0f, 0.2f, Ease.OutSin), 0.5f);
                m_swapRankText.AddWithDelay(m_rankPreviewMoveIn, 0.5f);
                m_swapRankText.AddWithDelay(m_rankPreviewSetText, 0.7f);
                m_swapRankText.AddWithDelay(m_rankPreviewMoveOut, 0.8f);
                m_swapRankText.AddWithDelay(new lemon.LemonObject.ColorAlphaObjectInterpolation(m_message.m_rankPreview, 1.0f, 0.2f, Ease.InSin), 0.8f);
                m_swapRankText.Add(new lemon.WaitAction(3.5f));
            }

            /// <summary>
            /// Reads the clipboard at start and treats its contents as already tried. A PIN-like
            /// text that was on the clipboard before the popup opened is therefore never submitted.
            /// It also resets the tweet state, the leaderboard flags and the hint counter.
            /// </summary>
            protected override void OnStart()
            {
                m_textEditor.text = string.Empty;
                m_textEditor.Paste();
                string newClipboardText = m_textEditor.text;

                m_lastPINTried = newClipboardText;
                m_triedToEnterPIN = false;
                m_state = State.Idle;
                m_alreadyAskedForLeaderboards = false;
                m_alreadyShownRankPreview = false;
                m_timeAccessRequested = 0f;
                m_zoomImageHintState = 0;

                // Swap offsets are measured from the rank preview's current local position, 5
                // units to each side. Rotation starts at index 1 because index 0 is already
                // displayed.
                Vector3 swapOffset = new Vector3(5, 0, 0);

                Vector3 textPosition = m_message.m_rankPreview.transform.localPosition;
                m_rankPreviewMoveIn.Set(textPosition, textPosition + swapOffset);
                m_rankPreviewMoveOut.Set(textPosition - swapOffset, textPosition);
                m_rankPreviewTextCurrentIndex = 1;

                base.OnStart();
            }

            /// <summary>
            /// Per-frame driver for the popup, with steps in this order: the zoom hint, an early
            /// exit while the layout animates, the Twitter state machine, deny and retry, the
            /// leaderboard fetch and switch, the rank preview, the screenshot pose and the rotating
            /// texts. It returns Stopped only when deny is fully held.
            /// </summary>
            protected override ActionStatus Step()
            {

                // The icon hint runs only with gamepad icon sets outside the demo. At 0.6 s the
                // zoom button swaps to alternate icon 3, and at 1.6 s it swaps back to the current
                // icon set. The hint state makes each swap happen once.
                if (InterfaceManager.Get().iconSet != InterfaceManager.IconSet.KeyboardAndMouse && Publishing.Get().distribution != Publishing.Distribution.SurvivalDemo)
                {
                    if (accumTime > 0.6f && m_zoomImageHintState == 0)
                    {
                        int altIndex = 3;
                        Action swapTheKeyOut = m_message.seeScreenShotButton.GenerateSwapIconAction(altIndex);
                        swapTheKeyOut.timeFactor = 1.8f;
                        swapTheKeyOut.timeMode = TimeMode.Real;
                        swapTheKeyOut.Execute();
                        m_zoomImageHintState++;
                    }
                    else if (accumTime >= 1.6f && m_zoomImageHintState == 1)
                    {
                        Action swapTheKeyOut = m_message.seeScreenShotButton.GenerateSwapIconAction(InterfaceManager.Get().iconSetIndex);
                        swapTheKeyOut.timeFactor = 1.8f;

                        swapTheKeyOut.timeMode = TimeMode.Real;
                        swapTheKeyOut.Execute();
                        m_zoomImageHintState++;
                    }
                }

                if (m_message.m_transformHighScores.isActive)
                {
                    return ActionStatus.Started;
                }

                PostOnTwitter twitterPost = PostOnTwitter.Get();

                // After sending, the state waits until the success feedback has finished. It
                // becomes Done once the request reports Processing. In Done, no Twitter case acts
                // any more.
                if (m_state == State.TweetRequested)
                {
                    if (m_tweetSucessfulAction.isActive)
                    {
                        return ActionStatus.Started;
                    }
                    if (m_tweetPetitionChecker.state == PetitionChecker<int>.State.Processing)
                    {
                        m_state = State.Done;
                    }
                }
                else if (m_message.m_canTweet)
                {
                    switch (twitterPost.currentState)
                    {
                        // Access is requested when the player wants to tweet, or after a PIN
                        // attempt leaves Twitter in NeedsAccess. The time is recorded so the
                        // clipboard is ignored for the next second.
                        case PostOnTwitter.State.NeedsAccess:
                            {
                                if (m_state == State.WantsToTweet || m_triedToEnterPIN)
                                {
                                    PostOnTwitter.Get().RequestAccess();
                                    m_triedToEnterPIN = false;
                                    m_timeAccessRequested = Time.realtimeSinceStartup;
                                }
                                break;
                            }
                        // While waiting for a PIN, both the clipboard and the keyboard are checked
                        // every frame. A valid 7-digit PIN from either source is submitted.
                        case PostOnTwitter.State.NeedsPIN:
                            {
                                if (m_state == State.WantsToTweet)
                                {
                                    TryToGetPINFromClipboard();

                                    ReadPINFromKeyboard();
                                }
                                break;
                            }
                        // Once authorised, the PIN text shows "working" with dots on a 2 s cycle:
                        // one dot after 0.5 s, two after 1 s, three after 1.5 s. The tweet is sent
                        // only once the encoded GIF buffer exists, and it is sent exactly once
                        // because the state then moves on.
                        case PostOnTwitter.State.CanTweet:
                            {
                                if (m_state == State.WantsToTweet)
                                {
                                    // Called every frame while waiting for the GIF. OnTwitterLogin
                                    // only acts while no Twitter ID is stored, so it takes effect
                                    // once.
                                    m_message.OnTwitterLogin(twitterPost.userID, "@" + twitterPost.userHandle, m_alreadyAskedForLeaderboards);

                                    float period = 2f;
                                    float cycleTime = Mathf.Repeat(Time.realtimeSinceStartup, period);
                                    float cyclePercentage = cycleTime / period;

                                    string pinText = "working";
                                    if (cyclePercentage > 0.25f) pinText += ".";
                                    if (cyclePercentage > 0.5f) pinText += ".";
                                    if (cyclePercentage > 0.75f) pinText += ".";
                                    m_message.m_pinText.textMesh.text = pinText;

                                    string buffer = AwesomenessTracker.Get().lastEncodedGif;
                                    if (buffer != null)
                                    {
                                        twitterPost.TweetMessage(m_message.GetMessageToTweet(), buffer, m_tweetPetitionChecker);

                                        Vector3 screenPosition = m_message.acceptButton.transform.position;
                                        m_parallelTweeting.Set(m_tweetPetitionChecker, screenPosition, StyleManager.currentPalette.special);
                                        m_parallelTweeting.Execute();

                                        Debug.Log("Tweeting: " + m_message.GetMessageToTweet());

                                        m_tweetSucessfulAction.Execute();
                                        m_state = State.TweetRequested;
                                    }
                                }
                                break;
                            }
                    }
                }

                // A full accept hold or a submitted PIN moves the flow from Idle to WantsToTweet
                // and hides the tweet button. This only happens from Idle.
                if (m_message.acceptButton.heldPercentage >= 1.0f || m_triedToEnterPIN)
                {
                    if (m_state == State.Idle)
                    {
                        m_message.HideTweetButton();
                        m_state = State.WantsToTweet;
                    }
                }

                // Deny is disabled while authorisation is in progress. In every other state, a
                // full hold resets Twitter state unless it is already able to tweet, runs OnDeny
                // and ends the waiter.
                if (m_state == State.WantsToTweet)
                {
                    m_message.denyButton.lemonActive = false;
                }
                else
                {
                    m_message.denyButton.lemonActive = true;
                    if (m_message.denyButton.heldPercentage >= 1.0f)
                    {
                        if (twitterPost.currentState != PostOnTwitter.State.CanTweet)
                        {
                            twitterPost.ResetState();
                        }
                        m_message.OnDeny();
                        return ActionStatus.Stopped;
                    }
                }

                // Scores are fetched once per run: at once when no rank is stored, the stored rank
                // is older than 60 s, or the score has risen by more than 30 since. Otherwise the
                // fetch waits for a 10% hold on the leaderboard button. For example, with a rank
                // found at score 100 twenty seconds ago, 125 waits and 135 fetches.
                if (!m_alreadyAskedForLeaderboards)
                {
                    bool hadDelay = false;
                    if (m_message.m_lastQueriedGlobalRank == -1)
                    {
                        hadDelay = true;
                    }
                    else
                    {
                        if (Time.realtimeSinceStartup - m_message.m_lastQueriedGlobalRankTime > 60f)
                        {
                            hadDelay = true;
                        }
                        else if (m_message.m_lastHighScore - m_message.m_lastQueriedGlobalRankScore > 30f)
                        {
                            hadDelay = true;
                        }
                    }

                    if (m_message.leaderboardButton.heldPercentage > 0.1f || hadDelay)
                    {
                        m_alreadyAskedForLeaderboards = true;
                        new UpdateScores(m_message, Game.challengeMode.GetCurrentLeaderboard()).Execute();
                    }
                }

                // A full hold switches to the leaderboard layout and starts its animation. It also
                // hides the rank preview and both banners, which would otherwise overlap the rows.
                if (m_message.leaderboardButton.heldPercentage >= 1.0f)
                {
                    m_message.SetLeaderBoardsMode();
                    m_message.m_transformHighScores.Execute();
                    m_message.m_hideRankPreview.Execute();
                    m_message.m_hideExtraTextBot.Execute();
                    m_message.m_hideExtraTextTop.Execute();
                }

                // The rank preview appears once per run, as soon as any rank is known.
                if (!m_alreadyShownRankPreview && m_message.m_lastQueriedGlobalRank != -1)
                {
                    m_alreadyShownRankPreview = true;
                    m_message.m_showRankPreview.Execute();
                }

                // The screenshot pose is updated only when no in, out or layout animation is
                // running, so these per-frame lerps do not fight those interpolations.
                if (!m_message.messageIn.isActive &&
                    !m_message.messageOut.isActive &&
                    !m_message.m_transformHighScores.isActive)
                {
                    // The target pose depends on the layout: the small leaderboard pose or the
                    // normal one.
                    Vector3 finalPos = m_message.m_inleaderboardMode ? m_message.m_finalImagePosLeaderboard : m_message.m_finalImagePos;
                    float finalScale = m_message.m_inleaderboardMode ? m_message.m_finalImageSizeLeaderboard : m_message.m_finalImageSize;

                    float heldHint = m_message.seeScreenShotButton.heldPercentage;
                    Transform screenShotTransform = m_message.m_screenshot.transform;

                    if (Publishing.Get().distribution == Publishing.Distribution.SurvivalDemo)
                    {
                        // In the demo, a nearly full hold on the zoom button hides it and opens
                        // the store page in the browser.
                        if (heldHint >= 0.99f)
                        {
                            m_message.seeScreenShotButton.Hide().Execute();
                            Application.OpenURL("http://store.steampowered.com/app/508790/Flat_Heroes/");
                        }
                    }
                    else if (heldHint > 0f)
                    {
                        // Return animation
                        screenShotTransform.localScale = Vector3.one * Mathf.Lerp(screenShotTransform.localScale.x, 1f, m_deltaTime * 10f);
                        screenShotTransform.localPosition = Vector3.Lerp(screenShotTransform.localPosition, Vector3.zero, m_deltaTime * 10f);
                    }
                    else
                    {
                        // With the button released, the screenshot eases back to its target pose
                        // at rate 20·dt. At 60 fps (dt ≈ 0.0167) that closes about a third of the
                        // gap each frame. Holding uses rate 10·dt toward scale 1 at the origin.
                        screenShotTransform.localScale = Vector3.one * Mathf.Lerp(screenShotTransform.localScale.x, finalScale, m_deltaTime * 20f);
                        screenShotTransform.localPosition = Vector3.Lerp(screenShotTransform.localPosition, finalPos, m_deltaTime * 20f);
                    }
                }

                // When the preview is not showing, hiding or swapping, it rotates to the next
                // line. With two lines the order is 1, 0, 1… Taking the index modulo the count
                // keeps it valid after the list is rebuilt with fewer lines.
                if (!m_message.m_showRankPreview.isActive &&
                    !m_message.m_hideRankPreview.isActive &&
                    !m_swapRankText.isActive)
                {
                    if (m_message.m_rankPreviewStrings.Count > 0)
                    {
                        m_rankPreviewTextCurrentIndex = m_rankPreviewTextCurrentIndex % m_message.m_rankPreviewStrings.Count;
                        m_rankPreviewSetText.Set(m_message.m_rankPreviewStrings[m_rankPreviewTextCurrentIndex]);
                        m_swapRankText.Execute();
                        m_rankPreviewTextCurrentIndex = (m_rankPreviewTextCurrentIndex + 1) % m_message.m_rankPreviewStrings.Count;
                    }
                }


                // The demo features rotate only when the feature line exists, the banner show
                // sequence and its 2 s hold have finished, and no hide or swap is running.
                if (m_message.m_demoFeaturesText != null)
                {
                    if (!m_message.m_hideDemoFeatures.isActive &&
                        !m_message.m_showExtraTextBot.isActive &&
                        !m_message.m_swapDemoFeaturesText.isActive)
                    {
                        m_message.m_demoFeaturesTextCurrentIndex = (m_message.m_demoFeaturesTextCurrentIndex + 1) % m_message.m_demoFeaturesStrings.Length;
                        m_message.m_demoFeaturesSetText.Set(m_message.m_demoFeaturesStrings[m_message.m_demoFeaturesTextCurrentIndex]);
                        m_message.m_swapDemoFeaturesText.Execute();
                    }
                }

                return ActionStatus.Started;
            }

            /// <summary>
            /// Stops the rank swap when the waiter ends, so it does not keep running after the
            /// popup is dismissed.
            /// </summary>
            protected override void OnFinish()
            {
                m_swapRankText.Stop();
            }

            protected override void OnStop()
            {
                m_swapRankText.Stop();
            }

            /// <summary>
            /// A clipboard PIN is submitted only if it differs from the last one tried and more
            /// than 1 s has passed since access was requested. It must also be 7 digits, and the
            /// application must have focus.
            /// </summary>
            private void TryToGetPINFromClipboard()
            {
                m_textEditor.text = string.Empty;
                m_textEditor.Paste();
                string newClipboardText = m_textEditor.text;

                float timeSinceLastAccess = Time.realtimeSinceStartup - m_timeAccessRequested;

                if (m_lastPINTried != newClipboardText &&
                    timeSinceLastAccess > 1f &&
                    HasPINFormat(newClipboardText) &&
                    Game.applicationFocus)
                {
                    PostOnTwitter.Get().EnterPIN(newClipboardText);
                    Debug.Log("PIN entered from clipboard");
                    m_lastPINTried = newClipboardText;
                    m_triedToEnterPIN = true;
                }
            }

            /// <summary>
            /// Accepts exactly 7 ASCII digits. "1234567" passes, while "123456" and "12a4567" fail.
            /// </summary>
            bool HasPINFormat(string pin)
            {
                if (pin.Length != 7)
                {
                    return false;
                }

                for (int i = 0; i < pin.Length; i++)
                {
                    if (pin[i] < '0' || pin[i] > '9')
                    {
                        return false;
                    }
                }

                return true;
            }

            /// <summary>
            /// Applies this frame's typed characters to the stored PIN: backspace removes one
            /// digit, and digits are added up to 7. A complete PIN is submitted and the input
            /// cleared. The result is always written back through SetTypedPIN, which also redraws
            /// the cursor.
            /// </summary>
            void ReadPINFromKeyboard()
            {
                string typedPIN = m_message.GetTypedPIN();

                foreach (char c in Input.inputString)
                {
                    if (c == "\b"[0])
                    {
                        if (typedPIN.Length != 0)
                        {
                            typedPIN = typedPIN.Substring(0, typedPIN.Length - 1);
                        }
                    }
                    else if (c >= '0' && c <= '9' && typedPIN.Length < 7)
                    {
                        // Non-digit characters are ignored, and digits typed past the 7th are
                        // dropped.
                        typedPIN = typedPIN + c;

                    }
                }

                if (HasPINFormat(typedPIN))
                {
                    PostOnTwitter.Get().EnterPIN(typedPIN);
                    Debug.Log("PIN entered from keyboard");
                    m_lastPINTried = typedPIN;
                    m_triedToEnterPIN = true;
                    typedPIN = string.Empty;
                }

                m_message.SetTypedPIN(typedPIN);
            }
        }

        /// <summary>
        /// Chooses action A while the leaderboard layout is active and action B otherwise, checking
        /// the flag when the action runs.
        /// </summary>
        class IsInLeaderboardMode : ConditionalAction
        {
            PopUpMessageScoreBeatenWithLeaderboards target;
            public IsInLeaderboardMode(PopUpMessageScoreBeatenWithLeaderboards target, Action A, Action B)
                : base(A, B)
            {
                this.target = target;
            }

            protected override bool ConditionCheck()
            {
                return target.m_inleaderboardMode;
            }
        }

        /// <summary>
        /// Chooses action A when the popup allows tweeting, checked when the action runs rather
        /// than when it is built. Init depends on this because m_canTweet is only set later by
        /// SetHighScore.
        /// </summary>
        class CanTweetConditionalAction : ConditionalAction
        {
            public PopUpMessageScoreBeatenWithLeaderboards popUpMessage;

            public CanTweetConditionalAction(PopUpMessageScoreBeatenWithLeaderboards wavesMode, Action actionA, Action actionB)
                : base(actionA, actionB)
            {
                this.popUpMessage = wavesMode;
            }

            protected override bool ConditionCheck()
            {
                return popUpMessage.m_canTweet;  
            }
        }

        /// <summary>
        /// Requests the top scores and the scores around the player's value at the same time. When
        /// both finish, it picks how the rows are split between the two lists.
        /// </summary>
        class UpdateScores : lemon.Action
        {
            PopUpMessageScoreBeatenWithLeaderboards m_target;
            OnlineLeaderboards m_onlineLeaderboards;
            Action m_requestTopAction;
            OnlineLeaderboards.RequestTopScoresLocal m_requestLocalAction;


            PetitionChecker<List<OnlineLeaderboards.LeaderboardEntry>> m_topScoresPetition;
            PetitionChecker<List<OnlineLeaderboards.LeaderboardEntry>> m_LocalScoresPetition;

            public UpdateScores(PopUpMessageScoreBeatenWithLeaderboards target, OnlineLeaderboards.LeaderboardId leaderboardId)
            {
                m_topScoresPetition = new PetitionChecker<List<OnlineLeaderboards.LeaderboardEntry>>(new List<OnlineLeaderboards.LeaderboardEntry>());
                m_LocalScoresPetition = new PetitionChecker<List<OnlineLeaderboards.LeaderboardEntry>>(new List<OnlineLeaderboards.LeaderboardEntry>());

                m_target = target;
                m_onlineLeaderboards = OnlineLeaderboards.Get();
                // The top request asks for as many entries as there are rows.
                m_requestTopAction = new OnlineLeaderboards.RequestTopScores(m_topScoresPetition, m_onlineLeaderboards, target.m_numLeaderboardEntries, leaderboardId);
                float valueToUse = target.m_lastHighScore;
                m_requestLocalAction = new OnlineLeaderboards.RequestTopScoresLocal(m_LocalScoresPetition, m_onlineLeaderboards, valueToUse, leaderboardId);
                timeMode = TimeMode.Real;
            }

            protected override void OnStart()
            {
                base.OnStart();


                // The local query is centred on the higher of the current high score and the
                // player's latest queried online score, so the list centres on the player's best.
                float valueToUse = m_target.m_lastHighScore;
                if (m_onlineLeaderboards.latestQueriedPlayerScore > valueToUse)
                {
                    valueToUse = m_onlineLeaderboards.latestQueriedPlayerScore;
                }

                m_requestLocalAction.Set(valueToUse);
                m_requestTopAction.Execute();
                m_requestLocalAction.Execute();
            }

            /// <summary>
            /// Waits until both requests have finished. A local list whose first entry ranks 6 or
            /// better fits within the 12 top rows, so the full top list is shown. Otherwise the top
            /// 3 rows come first and rows 3–11 come from the local list. Ranks 4 and 40 show each
            /// case.
            /// </summary>
            protected override ActionStatus Step()
            {
                if (m_requestLocalAction.isActive || m_requestTopAction.isActive)
                {
                    return ActionStatus.Started;
                }

                if (m_LocalScoresPetition.result.Count > 0)
                {
                    if (m_LocalScoresPetition.result[0].globalRank <= 6)
                    {
                        m_target.SetLeaderboardFull(m_topScoresPetition.result);
                    }
                    else
                    {
                        m_target.SetLeaderboardTop3(m_topScoresPetition.result);
                        m_target.SetLeaderboardLocal(m_LocalScoresPetition.result);
                    }
                }
                else
                {
                    // An empty local result falls back to the full top list.
                    m_target.SetLeaderboardFull(m_topScoresPetition.result);
                }

                return ActionStatus.Stopped;
            }
        }
    }
}
