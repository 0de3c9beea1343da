/*
 * Builds two timed steps of a trailer sequence as action trees. The survive step shows a two-part
 * caption, starts the game, plays a preloaded replay, pops in a triangle, reveals a replay
 * carousel, slides the play area off screen and later adds and removes a footnote. The pause step
 * hides that caption, shows "Pause the game" in the same spot, pauses the carousel and slides two
 * bars together. GenerateSurviveAction assigns hideSurviveAsManyLevels, m_replaysCarrousel,
 * m_pauseEffect and m_unpauseEffect, which GeneratePauseTheGameAction then reads or extends, so
 * the survive step must be built first. Objects are created when a method is called; the returned
 * tree only controls timing.
 */
using UnityEngine;
using UnityEngine.UI;
using lemon.flat;
using System;

using ArabicSupport;
using UnityEngine.SceneManagement;
using lemon;
using Rewired;

namespace flatHeroes
{
public partial class Trailer : ActionList
{

    partial class BetterWithFriendsTrailer : ActionParallelList
    {
        lemon.Action GenerateSurviveAction() {
            // Shared fade settings: every caption word slides in from 0.6 units left and 0.6 units
            // down over 0.4 seconds.
            Vector3 distance_to_fade = Vector3.left * 0.6f;
            float fadeIn_time = 0.4f;
            Vector3 translationDistance = Vector3.down * 0.6f;

            // This local shadows the field of the same name, so the field is reached through
            // this.textParent to parent the new group under it.
            Transform textParent = new GameObject("Survive as many levels as you can").transform;
            textParent.parent = this.textParent;
            // Resetting first means the localPosition below is the group's only offset from its
            // parent.
            textParent.ResetLocal();
            textParent.transform.localPosition = new Vector3(-2.900f, -5.84f, 4.68f);

            TextObject text0 = CreateText("Survive as many levels", FontType.CorbertRegular);
            text0.transform.parent = textParent;
            text0.transform.localPosition = new Vector3(0, 0, 0);
            text0.textMesh.anchor = TextAnchor.MiddleLeft;
            text0.textMesh.fontSize = 100;
            // 0.25 * 0.3 gives a uniform scale of 0.075.
            text0.transform.localScale = Vector3.one * 0.25f * 0.3f;
            text0.GenerateFadeMovementShow3(fadeIn_time, 0.4f, Ease.OutCubic, Ease.OutCubic, distance_to_fade, translationDistance);


            TextObject text1 = CreateText("as you can", FontType.CorbertRegular);
            // Later words set only localPosition after CopyTextProperties, so whatever else they
            // share with text0 comes through that call.
            CopyTextProperties(text0, text1);
            text1.transform.localPosition = new Vector3(8.55f, 0, 0);
            text1.GenerateFadeMovementShow3(fadeIn_time, 0.4f, Ease.OutCubic, Ease.OutCubic, distance_to_fade, translationDistance);


            TextObject text2_0 = CreateText("as", FontType.CorbertRegular);
            CopyTextProperties(text0, text2_0);
            text2_0.transform.localPosition = new Vector3(2.866f, 0, 0);
            text2_0.GenerateFadeMovementShow3(fadeIn_time, 0.4f, Ease.OutCubic, Ease.OutCubic, distance_to_fade, translationDistance);


            TextObject text2_1 = CreateText("far", FontType.CorbertRegular);
            CopyTextProperties(text0, text2_1);
            text2_1.transform.localPosition = new Vector3(3.898f, 0, 0);
            text2_1.GenerateFadeMovementShow3(fadeIn_time, 0.4f, Ease.OutCubic, Ease.OutCubic, distance_to_fade, translationDistance);


            TextObject text3_0 = CreateText("as", "as2", FontType.CorbertRegular);
            CopyTextProperties(text0, text3_0);
            text3_0.transform.localPosition = new Vector3(8.652f, 0, 0);
            text3_0.GenerateFadeMovementShow3(fadeIn_time, 0.4f, Ease.OutCubic, Ease.OutCubic, distance_to_fade, translationDistance);


            TextObject text3_1 = CreateText("you", FontType.CorbertRegular);
            CopyTextProperties(text0, text3_1);
            text3_1.transform.localPosition = new Vector3(9.684f, 0, 0);
            text3_1.GenerateFadeMovementShow3(fadeIn_time, 0.4f, Ease.OutCubic, Ease.OutCubic, distance_to_fade, translationDistance);


            TextObject text3_2 = CreateText("can", FontType.CorbertRegular);
            CopyTextProperties(text0, text3_2);
            text3_2.transform.localPosition = new Vector3(11.268f, 0, 0);
            text3_2.GenerateFadeMovementShow3(fadeIn_time, 0.4f, Ease.OutCubic, Ease.OutCubic, distance_to_fade, translationDistance);

            // Footnote line, drawn at 0.032 scale, below the caption and offset right by 0.58.
            TextObject textB = CreateText("*Over 100 beautifully challenging handcrafted levels + epic bosses", FontType.CorbertRegular);
            textB.transform.parent = textParent;
            textB.transform.localPosition = new Vector3(0.580f, -0.880f, 0);
            textB.textMesh.anchor = TextAnchor.MiddleLeft;
            textB.textMesh.fontSize = 100;
            textB.transform.localScale = Vector3.one * 0.032f;
            // Unlike the caption words, the footnote fades in with only a 0.1 upward offset.
            textB.GenerateFadeMovementShow3(fadeIn_time, 0.4f, Ease.OutCubic, Ease.OutCubic, Vector3.up * 0.1f);



            // Nudges "as you can" from x 8.55 to 8.8 to make room for the asterisk added to text0;
            // with useCurrentValueAsStart it starts from wherever text1 is when it runs, not where
            // it was at build time.
            PositionInterpolation r_6_0 = new PositionInterpolation(text1.transform, new Vector3(8.8f, 0, 0), 0.2f, Ease.OutQuad);
            r_6_0.useCurrentValueAsStart = true;
            ActionParallelList al3 = new ActionParallelList();
            al3.Add(r_6_0);
            // The asterisk appears 0.15 seconds into the 0.2 second slide.
            al3.AddWithDelay(new TextMeshSetText(text0.textMesh, "Survive as many levels*"), 0.150f);

            // Sequence: slide and asterisk together, a 0.1 second pause, then the footnote is
            // shown.
            ActionList a_6_0 = new ActionList();
            a_6_0.Add(al3);
            a_6_0.Add(new WaitAction(0.1f));
            a_6_0.Add(textB.Show());


            // Undoes a_6_0: text1 returns to 8.55, the asterisk is removed, then the footnote
            // hides.
            PositionInterpolation r_6_2 = new PositionInterpolation(text1.transform, new Vector3(8.55f, 0, 0), 0.2f, Ease.OutQuad);
            r_6_2.useCurrentValueAsStart = true;

            ActionParallelList al2 = new ActionParallelList();
            al2.Add(new TextMeshSetText(text0.textMesh, "Survive as many levels"));
            al2.Add(r_6_2);

            ActionList a_6_2 = new ActionList();
            a_6_2.Add(al2);
            a_6_2.Add(textB.Hide());


            float time = 0f;
            ActionParallelList showAction = new ActionParallelList();
            showAction.Add(text0.Show());
            showAction.Add(text1.Show());
            // a_6_0 runs 8.2 seconds after the caption starts showing.
            showAction.AddWithDelay(a_6_0, 8.200f);

            // Stored in a field so the pause step can fade this caption out.
            hideSurviveAsManyLevels = new ActionParallelList();
            hideSurviveAsManyLevels.Add(text0.Hide());
            hideSurviveAsManyLevels.Add(text1.Hide());

            UnityEngine.Vector3 moveOut = UnityEngine.Vector3.left * 12;

            ActionParallelList moveAction = new ActionParallelList();
            moveAction.name = "moveOutScenario";
            // Scenario, players and enemies slide 12 units left together over 0.8 seconds, so they
            // stay aligned.
            moveAction.Add(new lemon.PositionInterpolationRelative(Game.Get().GetScenarioArea().transform, moveOut, 0.8f, Ease.OutQuad));
            moveAction.Add(new lemon.PositionInterpolationRelative(PlayerManager.main.transform, moveOut, 0.8f, Ease.OutQuad));
            moveAction.Add(new lemon.PositionInterpolationRelative(EnemyManager.main.transform, moveOut, 0.8f, Ease.OutQuad));
            // Once the 0.8 second slide ends, the scenario area is moved to 200 units left.
            moveAction.AddWithDelay(new lemon.SetPositionAction(Game.Get().GetScenarioArea().transform, Vector3.left * 200, false), 0.8f);


            // Preloading happens when this method is called; the returned code is what playPreLoad
            // uses later.
            int replay0Code = ReplayManager.main.PreloadData("/Trailer/TrailerBWFSwappersS4");
            ActionList playPreLoad = new ActionList();
            playPreLoad.Add(ReplayManager.main.GenerateUsePreloadDataAction(replay0Code));

            playPreLoad.Add(ReplayManager.main.GenerateReplayFromSaveAction(0f));

            ScenarioArea scenarioArea = Game.Get().GetScenarioArea();
            // Set when the action is built, not when the step runs.
            EnemyManager.main.block = true;

            string baseLevelPath = "waves/trailer/TrailerBWFSwappersS";
            {
                // The loaded save is used only for its squareSize, which sizes the scenario area
                // for the next level.
                LevelSave save = SaveLoadLevel.LoadLevel(baseLevelPath);

                // Loads from the last world, since the index is the world count minus one.
                Game.coopWaves.levelSchedulerListWorlds.LoadWorldLevel(Game.coopWaves.levelSchedulerListWorlds.GetNumWorlds()-1,10, GameManagersSet.main);

                scenarioArea.DetermineNextSize(save.squareSize);
            }

            // Five replays for the carousel; each pairs a level with its recorded replay and a
            // start time within it.
            ReplayScenario.ReplayInfo[] infos = new ReplayScenario.ReplayInfo[5];
            infos[0] = new ReplayScenario.ReplayInfo();
            infos[0].levelPath = "waves/trailer/TrailerBWFTracers";
            infos[0].replayPath = "/Trailer/TrailerBWFTracers";
            infos[0].startTime = 4.5f;

            infos[1] = new ReplayScenario.ReplayInfo();
            infos[1].levelPath = "waves/trailer/TrailerBWFMissile";
            infos[1].replayPath = "/Trailer/TrailerBWFMissiles";
            infos[1].startTime = 5.7f;


            infos[2] = new ReplayScenario.ReplayInfo();
            infos[2].levelPath = "waves/trailer/FollowerTrailBoss";
            infos[2].replayPath = "/Trailer/TrailerBWFShadowSnake";
            infos[2].startTime = 6.7f;

            infos[3] = new ReplayScenario.ReplayInfo();
            infos[3].levelPath = "waves/trailer/ghostInvasion";
            infos[3].replayPath = "/Trailer/TrailerBWFGhost4pPlan";
            infos[3].startTime = 2.7f;

            infos[4] = new ReplayScenario.ReplayInfo();
            infos[4].levelPath = "waves/trailer/SuddenBombBoss";
            infos[4].replayPath = "/Trailer/TrailerBWFSuddenBomb4p7";
            infos[4].startTime = 1.2f;

            // The carousel target scale is 7 when suddenGif is set, otherwise 6.
            float scaleTarget = suddenGif? 7f : 6f; 
            m_replaysCarrousel = ReplaysCarrousel.GenerateObject();
            m_replaysCarrousel.showMode = ReplaysCarrousel.ShowMode.Expose;
            m_replaysCarrousel.showTime = 3.2f;
            m_replaysCarrousel.timeBetweenReplaysFactor = 0.8f;
            m_replaysCarrousel.scaleTarget = scaleTarget;
            m_replaysCarrousel.mandangaLoca = true;
            m_replaysCarrousel.Init(infos);
            m_replaysCarrousel.transform.localScale = Vector3.one * 0.672f;
            m_replaysCarrousel.transform.localPosition = Vector3.up * 0.2469f;

            // When suddenGif is set, this overrides the 0.2469 vertical offset set just above.
            if (suddenGif)
                m_replaysCarrousel.transform.localPosition = Vector3.zero;

            // Prewarm is executed immediately rather than scheduled, so its work happens while the
            // step is being built.
            m_replaysCarrousel.Prewarm().Execute();


            Color targetColor = StyleManager.currentPalette.special;
            // Keeps the palette's special RGB but takes its alpha from the style manager's
            // background info alpha.
            targetColor = new Color(targetColor.r, targetColor.g, targetColor.b, StyleManager.Get().GetBackgroundInfoAlpha());

            // The "triangle" resource must exist and carry a Triangle component, or the cast gives
            // null and there is nothing to instantiate.
            Triangle prefabTriangle = Resources.Load("triangle", typeof(Triangle)) as Triangle;
            Triangle triangle = UnityEngine.Object.Instantiate(prefabTriangle);
            triangle.Init();
            triangle.transform.position = new Vector3(-0.5f, 0, 0.2f) + Vector3.up;
            triangle.transform.Rotate(Vector3.forward  *270f);
            triangle.GetComponent<Renderer>().material.color = targetColor;
            triangle.topPos = 0;
            triangle.downPos = 0;
            triangle.overture = 0.9424779f;

            ActionParallelList thoseTriangles = new ActionParallelList();
            // Both edges are set to 0 first, so each appearance starts collapsed even though
            // topPos and downPos are already 0.
            thoseTriangles.Add((new Triangle.SetEdgeAction(triangle, Vertical.Top, 0f)));
            thoseTriangles.Add((new Triangle.SetEdgeAction(triangle, Vertical.Down, 0f)));

            ActionParallelList bumpAppearTriangle = new ActionParallelList();
            bumpAppearTriangle.Add(thoseTriangles);
            float overture2 = 1.2f;
            // The top edge opens to 1.2 over 0.3 seconds with overshoot; the bottom edge follows
            // 0.4 seconds later over 0.2 seconds.
            bumpAppearTriangle.Add(triangle.MoveTop(overture2, 0.3f, Ease.OutBack));
            bumpAppearTriangle.Add(new DelayedAction(triangle.MoveDown(overture2, 0.2f, Ease.InCirc), 0.4f));


            // On pause the carousel moves 1.58 along z and on unpause moves back by the same
            // amount; both moves are relative, so it only returns to its start if both run fully.
            Vector3 posBefore_0 = Vector3.forward * 1.58f;

            // This list is built here and GeneratePauseTheGameAction appends the pause-bar moves
            // to it, so bars and carousel run together.
            m_pauseEffect = new ActionParallelList();
            m_pauseEffect.Add(m_replaysCarrousel.GeneratePauseAction());
            m_pauseEffect.Add(new lemon.PositionInterpolationRelative(m_replaysCarrousel.transform, posBefore_0, 0.4f, Ease.OutCubic));

            m_unpauseEffect = new ActionParallelList();
            m_unpauseEffect.Add(m_replaysCarrousel.GenerateResumeAction());
            m_unpauseEffect.Add(new lemon.PositionInterpolationRelative(m_replaysCarrousel.transform, -posBefore_0, 0.2f, Ease.OutCubic));

            time = 0f;

            ActionList stepStart = new ActionList();
            stepStart.Add(new DelegateAction(OnNextStep));
            stepStart.Add(updateCountDownAction);
            // Scales time to 0.2 for 0.04 seconds on a fresh GameObject, then ends the multiplier,
            // giving a brief slowdown.
            GameObject multTarget = new GameObject();
            ActionList simulateTwirlyTwirlyAction = new ActionList();
            simulateTwirlyTwirlyAction.Add(new MultiplyTimeAction(multTarget, 0.2f));
            simulateTwirlyTwirlyAction.Add(new WaitAction(0.04f));
            simulateTwirlyTwirlyAction.Add(new FinishTimeMultiplierAction(multTarget));

            // Timeline from step start: 0.14 caption, InGame state and StartGame; 0.24 HackStuff2;
            // 1.04 replay; 1.54 triangle; 5.34 carousel; 5.74 scenario slide-out; 10.64 slowdown;
            // 13.44 footnote removal. The caption's own footnote reveal lands at 0.14 + 8.2 =
            // 8.34.
            ActionParallelList surviveStep = new ActionParallelList();
            surviveStep.Add(stepStart);
            time += 0.14f;
            surviveStep.AddWithDelay(showAction, time);
            surviveStep.AddWithDelay(new Game.SetStateAction(Game.State.InGame), time);
            surviveStep.AddWithDelay(Game.Get().StartGame(), time);
            time += 0.1f;
            surviveStep.AddWithDelay(new DelegateAction(HackStuff2), time);
            time += 0.8f;
            surviveStep.AddWithDelay(playPreLoad, time);
            time += 0.5f;
            surviveStep.AddWithDelay(bumpAppearTriangle, time);
            time += 3.8f;
            surviveStep.AddWithDelay(new lemon.ExecuteAction(m_replaysCarrousel.Show()), time);
            time += 0.4f;
            surviveStep.AddWithDelay(moveAction, time);
            // This wait keeps the step running at least until 5.74 + 4.9 = 10.64 even if the moves
            // finish sooner.
            surviveStep.AddWithDelay(new WaitAction(4.9f), time);
            time += 4.9f;
            surviveStep.AddWithDelay(simulateTwirlyTwirlyAction, time);
            time += 2.8f;
            surviveStep.AddWithDelay(a_6_2, time);
            // The final wait makes the whole step last at least 13.44 + 8.4 = 21.84 seconds.
            surviveStep.AddWithDelay(new WaitAction(8.4f), time);
            return surviveStep;
        }

        void HackStuffFinal() {
            // Mutes sound effects by setting the player's volume to 0.
            SoundEffectPlayer.main.volume = 0; 
        }

        /// <summary>
        /// Builds the pause step; it depends on fields that GenerateSurviveAction fills, so it must
        /// be called after it.
        /// </summary>
        lemon.Action GeneratePauseTheGameAction()
        {
            Vector3 distance_to_fade = Vector3.left * 0.6f;
            float fadeIn_time = 0.4f;
            Vector3 translationDistance = Vector3.down * 0.6f;

            Transform textParent = new GameObject("Pause the game").transform;
            textParent.parent = this.textParent;
            textParent.ResetLocal();
            // Same local position as the survive caption, so "Pause the game" appears where that
            // caption was.
            textParent.transform.localPosition = new Vector3(-2.900f, -5.84f, 4.68f);

            TextObject textThe = CreateText("Pause the game", FontType.CorbertRegular);
            textThe.transform.parent = textParent;
            textThe.transform.localPosition = new Vector3(0, 0, 0);
            textThe.textMesh.anchor = TextAnchor.MiddleLeft;
            textThe.textMesh.fontSize = 100;
            textThe.transform.localScale = Vector3.one * 0.25f * 0.3f;
            textThe.GenerateFadeMovementShow3(fadeIn_time, 0.4f, Ease.OutCubic, Ease.OutCubic, distance_to_fade, translationDistance);


            float time = 0f;
            ActionParallelList appearPauseText = new ActionParallelList();
            appearPauseText.Add(textThe.Show());

            // y is the distance between the bar centres once closed.
            float y = 0.5f;

            //turn into pause bars
            float z = -1.2f;
            float barWidth = 0.3f;

            // Each bar starts 4.8 units off centre, one on each side.
            float fPauseOffset = 4.8f;

            // Parent for both bars so m_moveOutPauseBar and m_moveInPauseBar can move them as one.
            GameObject pauseBarStuffParent = new GameObject();

            QuadRoundedCornersContour quadContour1 = new QuadRoundedCornersContour();
            quadContour1.height = 1.0f;
            quadContour1.width = barWidth;
            quadContour1.cornerRadius = 0.032f;

            Shape pauseBarL = Shape.GenerateGameObject();
            pauseBarL.name = "pauseBarLeft";
            pauseBarL.SetOutContour(quadContour1);
            pauseBarL.color = StyleManager.currentPalette.special;

            pauseBarL.transform.SetParentAndReset(pauseBarStuffParent.transform);
            pauseBarL.transform.localPosition = new Vector3(-fPauseOffset, 0, z);


            //turn into pause bars
            QuadRoundedCornersContour quadContour2 = new QuadRoundedCornersContour();
            quadContour2.height = 1.0f;
            quadContour2.width = barWidth;
            quadContour2.cornerRadius = 0.032f;

            Shape pauseBarR = Shape.GenerateGameObject();
            pauseBarR.name = "pauseBarRight";
            pauseBarR.SetOutContour(quadContour2);
            pauseBarR.color = StyleManager.currentPalette.special;

            pauseBarR.transform.SetParentAndReset(pauseBarStuffParent.transform);
            pauseBarR.transform.localPosition = new Vector3(fPauseOffset, 0, z);

            // The left bar ends at x = -0.25 and the right at +0.25; with 0.3 wide bars that
            // leaves a 0.2 gap between their inner edges.
            Vector3 pauseTargetRight = new Vector3(-y * 0.5f, 0, z);
            Vector3 pauseTargetLeft = new Vector3(y * 0.5f, 0, z);
            var prBarL = new PositionInterpolation(pauseBarL.transform, pauseTargetRight, 0.4f, Ease.InQuad);
            var prBarR = new PositionInterpolation(pauseBarR.transform, pauseTargetLeft, 0.4f, Ease.InQuad);

            // Appended to the carousel pause list from the survive step, so the bars close as the
            // carousel pauses.
            m_pauseEffect.Add(prBarL);
            m_pauseEffect.Add(prBarR);

            //to unpause
            PositionInterpolation returnTo0L = new PositionInterpolation(pauseBarL.transform, pauseBarL.transform.localPosition, 0.2f, Ease.InQuad);
            PositionInterpolation returnTo0R = new PositionInterpolation(pauseBarR.transform, pauseBarR.transform.localPosition, 0.2f, Ease.InQuad);

            returnTo0L.useCurrentValueAsStart = true;
            returnTo0R.useCurrentValueAsStart = true;

            m_unpauseEffect.Add(returnTo0L);
            m_unpauseEffect.Add(returnTo0R);


            float ffitterTime = 0.4f;
            Vector3 vMove = Vector3.up * 3f;
            // Raises the bar group 3 units over 0.4 seconds; the move-in lowers it by the same
            // amount over 0.8 seconds. Both are only stored in fields here.
            m_moveOutPauseBar = new PositionInterpolationRelative(pauseBarStuffParent.transform, vMove, ffitterTime, Ease.OutQuad);
            m_moveInPauseBar = new PositionInterpolationRelative(pauseBarStuffParent.transform, -vMove, 0.8f, Ease.OutQuad);

            hidePauseGameText = new ActionParallelList();
            hidePauseGameText.Add(textThe.Hide());

            time = 0;
            ActionList stepStart = new ActionList();
            stepStart.Add(new DelegateAction(OnNextStep));
            stepStart.Add(updateCountDownAction);
            ActionParallelList pauseTheGameStep = new ActionParallelList();
            // The survive caption starts fading at the very start of this step.
            pauseTheGameStep.AddWithDelay(hideSurviveAsManyLevels, time);
            pauseTheGameStep.Add(stepStart);


            // Timeline: pause text at 0.3, pause effect at 0.32, and a 1 second wait from 0.32
            // keeps the step running at least 1.32 seconds.
            time += 0.3f;
            pauseTheGameStep.AddWithDelay(appearPauseText, time);
            time += 0.02f;

            pauseTheGameStep.AddWithDelay(m_pauseEffect, time);

            pauseTheGameStep.AddWithDelay(new lemon.WaitAction(1f), time);
            return pauseTheGameStep;
        }
    }
}
}
