/*
 * Builds two scripted trailer sequences as parallel action lists. Each constructor loads arena
 * level 0, creates 3D text and tweens, and queues every action with a start delay taken from a
 * running `wait` counter, so the whole timeline is fixed at construction. OnStart sets up the game
 * as a HUD-less death match without shields and reloads the level, then base.OnStart runs the
 * queued actions. HackStuff, queued at 2s after StartGame, lines up and freezes the players, and
 * later actions release or animate them. VersusModesIntro also preloads replay data and schedules
 * a replay, while MinimalTrailer pans the camera down through stacked text groups and arms a
 * pickup in OnStart using a time the constructor recorded.
 */
using Rewired;
using System.Collections.Generic;
using UnityEngine;
using lemon;

namespace flatHeroes
{
    public partial class Trailer : lemon.ActionList
    {
        private partial class VersusModesIntro : lemon.ActionParallelList
        {
            /// <summary>
            /// Builds the whole timeline up front. Every action is added with an explicit start
            /// delay, so within this parallel list the timing comes only from the running wait
            /// value, not from the order of the Add calls.
            /// </summary>
            public VersusModesIntro()
            {
                // Requests preloaded replay data with argument 1 and keeps the returned index,
                // which the replay action queued at the end of this constructor uses.
                m_preloadedDataIndex = ReplayManager.main.PreloadData(1);

                // Level 0 is loaded before the lookup below so the ScenarioArea and its platforms
                // exist to be found; OnStart loads the same level again when the sequence begins.
                Game.versusBattles.levelSchedulerProgessiveArenas.LoadLevel(0, GameManagersSet.main);

                ScenarioArea scenarioArea = GameObject.FindObjectOfType<ScenarioArea>();

                // Platforms are pre-created here because platforms[0] must exist when the spin
                // action is built; an empty list would throw on that index.
                scenarioArea.c_scenarioPlatforms.PreCreatePlatforms(true);
                List<Platform> platforms = scenarioArea.c_scenarioPlatforms.GetPlatforms();


                // Shared duration (0.2s) and easing for the platform spin.
                var t = 0.2f;
                var ease = lemon.Ease.OutSin;



                // Flips the first platform's two-sided mesh 180 degrees about the x axis; it is
                // queued at 6.2s together with "compete".
                var introPlatformSpin = new lemon.RotationInterpolation(platforms[0].twoSidedMesh.transform, Vector3.right * 180f, t, ease);

                // Held at false, so the replay block at the end of the constructor is always
                // queued.
                bool loadReplay = false;

                #region enough no
                // Root for all three text groups. Each group gets its own child parent so it can
                // be moved as a unit, as the third group is through toParent.localPosition.
                Transform textParent = (new GameObject("text parent")).transform;

                Vector3 Enough_fromPos = Vector3.down * 0.4f;
                // Passed as the movement vector of the first two words instead of the downward
                // vector most other words use.
                Vector3 Enough_fromPos2 = Vector3.left * 0.4f;




                Transform parent = (new GameObject("enoughNoGoodParent")).transform;
                parent.parent = textParent;

                TextObject el = CreateText("enough?", FontType.CorbertRegular);
                el.transform.parent = parent;
                el.transform.position = new Vector3(-2.83f, 2.64f, 0f);
                el.transform.localScale = Vector3.one * 0.08f;
                // Configures the reveal for "enough?"; the Show action built from it is queued at
                // 3.0s.
                el.GenerateFadeMovementShow(0.4f, 0.2f, Ease.InCubic, Ease.InCubic, Enough_fromPos2, Vector3.right);

                TextObject n = CreateText("no?", FontType.CorbertRegular);
                n.transform.parent = parent;
                n.transform.position = new Vector3(-3.56f, 2.02f, 0f);
                n.transform.localScale = Vector3.one * 0.08f;
                n.textMesh.fontSize = 86;
                n.GenerateFadeMovementShow(0.6f, 0.4f, Ease.InCubic, Ease.InCubic, Enough_fromPos2, Vector3.right);

                TextObject g = CreateText("Good!", FontType.CorbertRegular);
                g.transform.parent = parent;
                g.transform.position = new Vector3(1.15f, 2.39f, 0f);
                g.transform.localScale = Vector3.one * 0.08f;
                g.textMesh.fontSize = 160;
                // "Good!" uses Explosion easing and an upward direction, unlike the two questions
                // before it; queued at 4.4s.
                g.GenerateFadeMovementShow(0.4f, 0.6f, Ease.Explosion, Ease.Explosion, Vector3.down * 0.4f, Vector3.up);
                #endregion

                #region Because these heroes will compete to find out who deserves the POW

                // The words in this group are queued between 4.6s and 6.2s.
                Transform tParent = (new GameObject("because these heroes")).transform;
                tParent.parent = textParent;

                TextObject b = CreateText("because", FontType.CorbertRegular);
                b.transform.parent = tParent;
                // A MiddleLeft anchor makes the given x the left edge of the word rather than its
                // center.
                b.textMesh.anchor = TextAnchor.MiddleLeft;
                b.transform.position = new Vector3(-3.63f, 0.482f, 0f);
                b.transform.localScale = Vector3.one * 0.08f;
                b.GenerateFadeMovementShow(0.6f, 0.4f, Ease.InCubic, Ease.InCubic, Vector3.down * 0.4f, Vector3.right);

                TextObject these = CreateText("these", FontType.CorbertRegular);
                these.transform.parent = tParent;
                these.transform.position = new Vector3(0.002f, 0.482f, 0f);
                these.transform.localScale = Vector3.one * 0.08f;
                these.GenerateFadeMovementShow(0.6f, 0.4f, Ease.InCubic, Ease.InCubic, Vector3.down * 0.4f, Vector3.right);

                TextObject h = CreateText("heroes", FontType.CorbertRegular);
                h.transform.parent = tParent;
                h.transform.position = new Vector3(-2.062f, -0.215f, 0f);
                h.transform.localScale = Vector3.one * 0.08f;
                h.textMesh.fontSize = 120;
                h.GenerateFadeMovementShow(0.4f, 0.6f, Ease.InCubic, Ease.Explosion, Vector3.down * 0.3f, Vector3.up);

                TextObject w = CreateText("will", FontType.CorbertRegular);
                w.textMesh.anchor = TextAnchor.MiddleLeft;
                w.transform.parent = tParent;
                w.transform.position = new Vector3(-0.266f, -0.321f, 0f);
                w.transform.localScale = Vector3.one * 0.08f;
                w.GenerateFadeMovementShow(0.4f, 0.4f, Ease.InCubic, Ease.InCubic, Vector3.down * 0.4f, Vector3.right);

                TextObject c = CreateText("compete", FontType.CorbertRegular);
                c.transform.parent = tParent;
                c.transform.position = new Vector3(2.409f, -0.321f, 0f);
                c.transform.localScale = Vector3.one * 0.08f;
                c.GenerateFadeMovementShow(0.3f, 0.4f, Ease.InCubic, Ease.InCubic, Vector3.left * 0.4f, Vector3.right);
                #endregion

                #region To find out who deserves the POW

                // The words in this group are queued between 7.4s and 9.6s, interleaved with the
                // steps that unfreeze the players.
                Transform toParent = (new GameObject("to find out who deserves the Pow")).transform;
                toParent.parent = textParent;

                TextObject dTo = CreateText("to", FontType.CorbertRegular);
                dTo.transform.parent = toParent;
                dTo.textMesh.anchor = TextAnchor.MiddleLeft;
                dTo.transform.position = new Vector3(-2.84f, -2.77f, 0f);
                dTo.transform.localScale = Vector3.one * 0.08f;
                dTo.GenerateFadeMovementShow(0.4f, 0.4f, Ease.InCubic, Ease.InCubic, Vector3.down * 0.4f, Vector3.right);

                TextObject f = CreateText("find out", FontType.CorbertRegular);
                f.transform.parent = toParent;
                f.transform.position = new Vector3(-0.772f, -2.77f, 0f);
                f.transform.localScale = Vector3.one * 0.08f;
                f.GenerateFadeMovementShow(0.4f, 0.4f, Ease.InCubic, Ease.InCubic, Vector3.down * 0.4f, Vector3.right);

                TextObject w2 = CreateText("who", FontType.CorbertRegular);
                w2.transform.parent = toParent;
                w2.transform.position = new Vector3(1.317f, -2.77f, 0f);
                w2.transform.localScale = Vector3.one * 0.08f;
                w2.GenerateFadeMovementShow(0.4f, 0.4f, Ease.InCubic, Ease.InCubic, Vector3.down * 0.4f, Vector3.right);

                TextObject deserve = CreateText("deserves", FontType.CorbertRegular);
                deserve.transform.parent = toParent;
                deserve.textMesh.anchor = TextAnchor.MiddleLeft;
                deserve.transform.position = new Vector3(-2.058f, -3.356f, 0f);
                deserve.transform.localScale = Vector3.one * 0.08f;
                deserve.GenerateFadeMovementShow(0.4f, 0.4f, Ease.InCubic, Ease.InCubic, Vector3.down * 0.4f, Vector3.right);

                TextObject th2 = CreateText("the", FontType.CorbertRegular);
                th2.transform.parent = toParent;
                th2.transform.position = new Vector3(1.395f, -3.356f, 0f);
                th2.transform.localScale = Vector3.one * 0.08f;
                th2.GenerateFadeMovementShow(0.4f, 0.4f, Ease.InCubic, Ease.InCubic, Vector3.down * 0.4f, Vector3.right);

                TextObject pow = CreateText("Pow", FontType.CorbertRegular);
                pow.transform.parent = toParent;
                pow.transform.position = new Vector3(3.425f, -3.112f, 0f);
                pow.transform.localScale = Vector3.one * 0.08f;
                pow.textMesh.fontSize = 160;
                pow.GenerateFadeMovementShow(0.4f, 0.4f, Ease.InCubic, Ease.InCubic, Vector3.down * 0.4f, Vector3.right);

                // Shifts the whole third group down 0.17 units relative to textParent after its
                // words are placed.
                toParent.localPosition = Vector3.down * 0.17f;

                // An empty transform parented to the "Pow" word at a fixed local offset, so it
                // follows that word; it is kept in m_powHandler.
                m_powHandler = (new GameObject("pow handler")).transform;
                m_powHandler.parent = pow.transform;
                m_powHandler.localPosition = new Vector3(-17f, 25.41f, -128f);
                #endregion

                #region Actions
                // Moves the players toward the center over 0.2s with a -0.9 downward offset, the
                // same y that HackStuff later sets.
                PlacePlayersOnCenter e = new PlacePlayersOnCenter();
                e.moveTime = 0.2f;
                e.downOffset = -0.9f;


                // Running start time in seconds. Each Add uses the current value, and the
                // increment after it spaces out the next item. Trace: StartGame at 0, HackStuff at
                // 2, text from 3.0.
                float wait = 0f;
                Add(e);
                // StartGame is queued at 0 so the match exists before HackStuff moves and freezes
                // the players at 2s.
                Add(new lemon.DelayedAction(Game.Get().StartGame(), wait));
                wait += 2f;

                {
                    // HackStuff runs at 2s and freezes all four players; the unfreeze actions at
                    // 7.6 to 8.2s depend on that having happened first.
                    AddWithDelay(new lemon.DelegateAction(HackStuff), wait);
                }
                wait += 1f;

                #region enough no
                {
                    // Trace: "enough?" at 3.0s, "no?" at 3.6s and "Good!" at 4.4s, leaving wait at
                    // 4.6.
                    Add(new lemon.DelayedAction(el.Show(), wait));
                    wait += 0.6f;
                    Add(new lemon.DelayedAction(n.Show(), wait));
                    wait += 0.8f;
                    Add(new lemon.DelayedAction(g.Show(), wait));
                    wait += 0.2f;
                }
                #endregion

                #region Because these heroes will compete to find out who deserves the POW
                {
                    // Trace: "because" at 4.6s, "these" at 5.0, "heroes" at 5.4, "will" at 6.0 and
                    // "compete" at 6.2.
                    Add(new lemon.DelayedAction(b.Show(), wait));
                    wait += 0.4f;
                    Add(new lemon.DelayedAction(these.Show(), wait));
                    wait += 0.4f;
                    Add(new lemon.DelayedAction(h.Show(), wait));
                    wait += 0.6f;
                    Add(new lemon.DelayedAction(w.Show(), wait));
                    wait += 0.2f;
                    Add(new lemon.DelayedAction(c.Show(), wait));

                    // The platform spin starts together with "compete" at 6.2s, followed by a 1.2s
                    // gap to 7.4.
                    AddWithDelay(introPlatformSpin, wait);

                    wait += 1.2f;
                }
                #endregion
                #region To find out who deserves the POW
                {
                    // "to" appears at 7.4s. From here the players are unfrozen in reverse index
                    // order 3, 2, 1, 0 at 7.6, 7.8, 8.0 and 8.2s, ending with "Pow" at 9.6s. Index
                    // 3 requires at least four entries in allPlayers.
                    Add(new lemon.DelayedAction(dTo.Show(), wait));
                    wait += 0.2f;
                    Add(new lemon.DelayedAction(f.Show(), wait));
                    AddWithDelay(new UnFreezePlayerAction(PlayerManager.main.allPlayers[3]), wait);
                    wait += 0.2f;
                    AddWithDelay(new UnFreezePlayerAction(PlayerManager.main.allPlayers[2]), wait);
                    wait += 0.2f;
                    Add(new lemon.DelayedAction(w2.Show(), wait));
                    AddWithDelay(new UnFreezePlayerAction(PlayerManager.main.allPlayers[1]), wait);
                    wait += 0.2f;
                    AddWithDelay(new UnFreezePlayerAction(PlayerManager.main.allPlayers[0]), wait);
                    wait += 0.2f;
                    Add(new lemon.DelayedAction(deserve.Show(), wait));
                    wait += 0.4f;
                    Add(new lemon.DelayedAction(th2.Show(), wait));
                    wait += 0.8f;
                    Add(new lemon.DelayedAction(pow.Show(), wait));
                }
                #endregion
                #endregion
                // Both replay actions use a fixed 1.29s delay that does not depend on wait, so
                // they start before HackStuff runs at 2s.
                if (loadReplay == false)
                {
                    float offset = 1.29f;
                    // Uses the index that PreloadData returned on the constructor's first line.
                    Add(new lemon.DelayedAction(ReplayManager.main.GenerateUsePreloadDataAction(m_preloadedDataIndex), offset));
                    Add(new lemon.DelayedAction(ReplayManager.main.GenerateReplayFromSaveAction(), offset));
                }
            }

            /// <summary>
            /// Queued at 2s. Hides all four walls and lines players 0 to 3 up at y -0.9, spaced
            /// 0.39 apart and centered on 0 (from -0.585 to 0.585). It then resets their rotation
            /// and freezes them so the later UnFreezePlayerAction steps can release them one at a
            /// time.
            /// </summary>
            private void HackStuff()
            {
                ScenarioArea scA = Game.Get().GetScenarioArea();
                scA.GetWall(0).ActivateRenderer(false);
                scA.GetWall(1).ActivateRenderer(false);
                scA.GetWall(2).ActivateRenderer(false);
                scA.GetWall(3).ActivateRenderer(false);

                float z = 0f;
                PlayerManager.main.allPlayers[0].transform.position = new Vector3(-0.585f, -0.9f, z);
                PlayerManager.main.allPlayers[1].transform.position = new Vector3(-0.195f, -0.9f, z);
                PlayerManager.main.allPlayers[2].transform.position = new Vector3(0.195f, -0.9f, z);
                PlayerManager.main.allPlayers[3].transform.position = new Vector3(0.585f, -0.9f, z);

                PlayerManager.main.allPlayers[0].transform.rotation = Quaternion.identity;
                PlayerManager.main.allPlayers[1].transform.rotation = Quaternion.identity;
                PlayerManager.main.allPlayers[2].transform.rotation = Quaternion.identity;
                PlayerManager.main.allPlayers[3].transform.rotation = Quaternion.identity;

                PlayerManager.main.allPlayers[0].Freeze();
                PlayerManager.main.allPlayers[1].Freeze();
                PlayerManager.main.allPlayers[2].Freeze();
                PlayerManager.main.allPlayers[3].Freeze();
            }


            /// <summary>
            /// Runs when the list starts, after the constructor has queued everything. It sets up a
            /// HUD-less, quick-restart death match without shields and reloads level 0. Only then
            /// does it call base.OnStart, so the queued actions run against that setup.
            /// </summary>
            protected override void OnStart()
            {
                GameMode.current.randomScenario = false;
                Game.Get().showAddOnIcons = false;
                Game.Get().quickStart = true;
                Game.Get().showHud = false;
                Game.Get().startMode = Game.StartMode.Restart;
                Game.Get().SetMode(Game.Mode.DeathMatch);
                Game.versusBattles.shieldMode = Shield.Mode.NoShield;
                Game.versusBattles.levelSchedulerProgessiveArenas.LoadLevel(0, GameManagersSet.main);

                base.OnStart();
            }
            /// <summary>
            /// Sets the coop waves shield mode to AutoHide before handing control to the base
            /// class.
            /// </summary>
            protected override void OnFinish()
            {
                Game.coopWaves.shieldMode = Shield.Mode.AutoHide;
                base.OnStop();
            }
        }

        /// <summary>
        /// Uses the same timeline pattern as VersusModesIntro. Text groups are stacked vertically
        /// and camera moves step down through them, with a scripted player pull-up and launch and a
        /// pickup that OnStart arms.
        /// </summary>
        private class MinimalTrailer : lemon.ActionParallelList
        {
            /// <summary>
            /// Created inactive in the constructor, then activated and configured in OnStart.
            /// </summary>
            PickUp pickUp;
            /// <summary>
            /// Timeline offset (6.2s) recorded by the constructor and used by OnStart as the
            /// pickup's appear time.
            /// </summary>
            float pickupAppear;

            int m_preloadedDataIndex;
            Transform m_powHandler;
            public MinimalTrailer()
            {
                // Vertical offsets of the second and third text groups below the first, in
                // textParent's local units. Because textParent is scaled by 0.55, they become 4.4
                // and 8.8 world units.
                float offset = 8f;
                float offset2 = 16f;

                // The level is loaded before the lookup so the ScenarioArea and at least three
                // platforms exist for the spin below.
                Game.versusBattles.levelSchedulerProgessiveArenas.LoadLevel(0, GameManagersSet.main);
                ScenarioArea scenarioArea = GameObject.FindObjectOfType<ScenarioArea>();

                scenarioArea.c_scenarioPlatforms.PreCreatePlatforms(true);
                List<Platform> platforms = scenarioArea.c_scenarioPlatforms.GetPlatforms();


                var t = 0.2f;
                var ease = lemon.Ease.OutSin;



                // Flips platforms 0, 1 and 2 by 180 degrees about x, each over 0.2s. The first
                // starts at once and the other two start together 0.2s later.
                var introPlatformSpin = new lemon.ActionParallelList();
                introPlatformSpin.Add(new lemon.RotationInterpolation(platforms[0].twoSidedMesh.transform, Vector3.right * 180f, t, ease));
                introPlatformSpin.AddWithDelay(new lemon.RotationInterpolation(platforms[1].twoSidedMesh.transform, Vector3.right * 180f, t, ease), 0.2f);
                introPlatformSpin.AddWithDelay(new lemon.RotationInterpolation(platforms[2].twoSidedMesh.transform, Vector3.right * 180f, t, ease), 0.2f);

                #region minimal
                Transform textParent = (new GameObject("text parent")).transform;
                // Group root; its 0.55 scale shrinks every child group and the offsets applied
                // below.
                textParent.position = new Vector3(0f, 0.30999997f, 1.12f);
                textParent.localScale = Vector3.one * 0.55f;

                Vector3 Enough_fromPos = Vector3.down * 0.3f;

                Transform minimalParent = (new GameObject("minimalParent")).transform;
                minimalParent.parent = textParent;
                minimalParent.ResetLocal();

                TextObject m = CreateText("minimal", FontType.CorbertMedium);
                m.transform.parent = minimalParent;
                m.transform.localPosition = new Vector3(0f, 0.644f, 0f);
                m.textMesh.fontSize = 240;
                // Scale 0.25 * 0.3 = 0.075.
                m.transform.localScale = Vector3.one * 0.25f * 0.3f;
                m.GenerateFadeMovementShow(0.6f, 0.2f, Ease.OutCubic, Ease.OutCubic, Enough_fromPos, Vector3.up);

                TextObject st = CreateText("style", FontType.CorbertRegular);
                st.transform.parent = minimalParent;
                st.transform.localPosition = new Vector3(2.53f, -0.6f, 0f);
                st.transform.localScale = Vector3.one * 0.1f;
                st.textMesh.fontSize = 9;
                st.GenerateFadeMovementShow(0.6f, 0.4f, Ease.OutCubic, Ease.OutCubic, Enough_fromPos, Vector3.up);
                #endregion

                #region Simple mechanics
                Transform simpleParent = (new GameObject("simpleParent")).transform;
                simpleParent.parent = textParent;
                simpleParent.ResetLocal();
                // simpleParent sits 8 local units down, about 4.4 world units below the first
                // group.
                simpleParent.localPosition = Vector3.down * offset;

                TextObject s = CreateText("simple", FontType.CorbertMedium);
                s.transform.parent = simpleParent;
                s.transform.localPosition = new Vector3(0f, 0.844f, 0f);
                s.transform.localScale = Vector3.one * 0.25f * 0.3f;
                s.textMesh.fontSize = 240;
                s.GenerateFadeMovementShow(0.6f, 0.6f, Ease.Explosion, Ease.Explosion, Vector3.down * 0.4f, Vector3.up);
                // "simple" is shown at once during construction rather than queued on the
                // timeline; only its Hide is queued, at 13.5s.
                s.Show().Execute();

                TextObject me = CreateText("mechanics", FontType.CorbertRegular);
                me.transform.parent = simpleParent;
                me.transform.localPosition = new Vector3(0.657f, -0.6f, 0f);
                me.transform.localScale = Vector3.one * 0.1f;
                me.textMesh.fontSize = 86;
                me.GenerateFadeMovementShow(0.6f, 0.4f, Ease.OutCubic, Ease.OutCubic, Enough_fromPos, Vector3.up);

                Transform massiveParent = (new GameObject("massiveParent")).transform;
                massiveParent.parent = textParent;
                massiveParent.ResetLocal();
                massiveParent.localPosition = Vector3.down * offset2;

                TextObject ma = CreateText("massive", FontType.CorbertMedium);
                ma.transform.parent = massiveParent;
                ma.transform.localPosition = new Vector3(0f, 0.844f, 0f);
                ma.transform.localScale = Vector3.one * 0.25f * 0.3f;
                ma.textMesh.fontSize = 240;
                ma.GenerateFadeMovementShow(0.6f, 0.6f, Ease.Explosion, Ease.Explosion, Vector3.down * 0.4f, Vector3.up);
                // Like "simple", "massive" is shown during construction, and only its Hide is
                // queued, at 13.5s.
                ma.Show().Execute();

                TextObject g = CreateText("game", FontType.CorbertRegular);
                g.transform.parent = massiveParent;
                g.transform.localPosition = new Vector3(2.284f, -0.226f, 0f);
                g.transform.localScale = Vector3.one * 0.1f;
                g.textMesh.fontSize = 86;
                g.GenerateFadeMovementShow(0.6f, 0.4f, Ease.OutCubic, Ease.OutCubic, Enough_fromPos, Vector3.up);

                #endregion


                // Sets the camera position to 8 units along -z at 2s, the same moment HackStuff
                // disables the camera manager.
                var camZoom = new lemon.SetPositionAction(Camera.main.transform, -Vector3.forward * 8f, false);

                // Moves the camera down 4.29 units over 0.8s and is queued at 4.6s. camLeft2
                // repeats the move at 8.2s, and camFinal moves the camera 6.95 units right at
                // 11.5s.
                var camLeft = new lemon.PositionInterpolationRelative(Camera.main.transform, Vector3.down * ((4.29f / 1)) * 1f, 0.8f, Ease.InOutQuad);
                var camLeft2 = new lemon.PositionInterpolationRelative(Camera.main.transform, Vector3.down * (4.29f / 1), 0.8f, Ease.InOutQuad);
                var camFinal = new lemon.PositionInterpolationRelative(Camera.main.transform, Vector3.right * 6.95f, 0.8f, Ease.InOutQuad);

                pickUp = PickUp.GenerateObject();
                pickUp.gameObject.name = "pickup trailer";
                pickUp.gameObject.SetActive(false);

                // Has no parent, so its local position equals its world position.
                m_powHandler = (new GameObject("pow handler")).transform;
                m_powHandler.localPosition = new Vector3(-17f, 25.41f, -128f);


                // Centers the players with a spacing of 1.65 over 0.2s.
                var pl = new PlacePlayersOnCenter();
                pl.overrideSpaceBetweenPlayers = 1.65f;
                pl.moveTime = 0.2f;



                var actionPullUpPlayers = new lemon.ActionParallelList();

                // sw is each player's start delay and grows by sd (0.08) per player; see and soa
                // are the shortest and longest durations.
                float sw = 0f;
                float sd = 0.08f;
                float see = 0.2f;
                float soa = 0.5f;


                var actiondg = new lemon.ActionParallelList();
                for (int i = 0; i < PlayerManager.numPlayers; i++)
                {
                    // actiondg turns off every player's speed lines at 2s; the pull-up group turns
                    // them back on.
                    actiondg.Add(PlayerManager.main.allPlayers[i].c_speedLines.TurnOff());
                    // pc runs from 0 to 1 across the players. With four players, spd is 0.2, 0.3,
                    // 0.4 and 0.5, and the start delays are 0, 0.08, 0.16 and 0.24s.
                    float pc = i / (float)(PlayerManager.numPlayers - 1);

                    float spd = Mathf.Lerp(see, soa, pc);

                    // useCurrentValueAsStart makes each player grow from the zero scale HackStuff
                    // assigned up to the default player scale.
                    var pscale = new lemon.ScaleInterpolation(PlayerManager.main.allPlayers[i].transform, PlayerStats.defaultScale, spd, Ease.OutQuad);
                    pscale.useCurrentValueAsStart = true;
                    
                    actionPullUpPlayers.AddWithDelay(pscale, sw);
                    // Lifts each player 0.2 units over the same duration as the scale.
                    actionPullUpPlayers.AddWithDelay(new lemon.PositionInterpolationRelative(PlayerManager.main.allPlayers[i].transform, Vector3.up * 0.2f, spd, Ease.InOutBackLight), sw);

                    // Speed lines come back on at spd after the group starts, with no sw offset
                    // added.
                    actionPullUpPlayers.AddWithDelay(PlayerManager.main.allPlayers[i].c_speedLines.TurnOn(), spd);
                    sw += sd;
                }


                // Released at 4.2s, at the same time player 1 is launched.
                var UnFPlayer2 = new UnFreezePlayerAction(PlayerManager.main.allPlayers[1]);


                // Trace: pl and StartGame at 0; speed lines off, HackStuff and camZoom at 2;
                // "minimal" at 3.0 and "style" at 3.2; pull-up at 3.4; player 1 launched at 4.2;
                // camLeft at 4.6; "mechanics" at 5.1; platform spin at 5.4; pickup time 6.2;
                // camLeft2 at 8.2; "game" at 9.0; camFinal at 11.5; everything hidden and the logo
                // mode set at 13.5.
                float wait = 0f;
                Add(pl);


                AddWithDelay(Game.Get().StartGame(), wait);
                wait += 2f;
                AddWithDelay(actiondg, wait);

                {

                    AddWithDelay(new lemon.DelegateAction(HackStuff), wait);
                }
                AddWithDelay(camZoom, wait);
                wait += 1f;

                AddWithDelay(m.Show(), wait);
                wait += 0.2f;
                AddWithDelay(st.Show(), wait);
                wait += 0.2f;

                AddWithDelay(actionPullUpPlayers, wait);
                wait += 0.8f;

                // All three steps share 4.2s. The Rigidbody is made non-kinematic because a
                // kinematic body ignores an assigned velocity, and the velocity (1.2, 2.4, 0) then
                // sends player 1 up and to the right.
                AddWithDelay(new lemon.SetKinematicAction(PlayerManager.main.allPlayers[1].GetComponent<Rigidbody>(), false), wait);
                AddWithDelay(new lemon.SetVelocityAction(PlayerManager.main.allPlayers[1].GetComponent<Rigidbody>(), new Vector3(1.2f,2.4f,0f)), wait);
                AddWithDelay(UnFPlayer2, wait);

                wait += 0.4f;

                AddWithDelay(camLeft, wait);
                wait += 0.5f;


                AddWithDelay(me.Show(), wait);

                wait += 0.3f;


                AddWithDelay(introPlatformSpin, wait);

                wait += 0.8f;

                // Records the current time (6.2s) instead of queuing an action; OnStart passes it
                // to the pickup.
                pickupAppear = wait;

                // 0.8s plus 1.2s, a 2.0s pause before camLeft2.
                wait += 0.8f;


                wait += 1.2f;
                AddWithDelay(camLeft2, wait);
                wait += 0.8f;

                AddWithDelay(g.Show(), wait);
                wait += 0.5f;


                wait += 2f;
                AddWithDelay(camFinal, wait);

                wait += 2f;



                // At 13.5s all six words are hidden together, including "simple" and "massive",
                // which were shown in the constructor.
                AddWithDelay(g.Hide(), wait);
                AddWithDelay(ma.Hide(), wait);
                AddWithDelay(m.Hide(), wait);
                AddWithDelay(st.Hide(), wait);


                AddWithDelay(s.Hide(), wait);
                AddWithDelay(me.Hide(), wait);

                // Switches the logo mode to OnPlayerAttack at the same 13.5s.
                AddWithDelay(new Trailer.SetLogoMode(TestSettings.LogoMode.OnPlayerAttack), wait);
            }

            /// <summary>
            /// Queued at 2s. Disables the CameraManager at the same moment camZoom sets the camera
            /// position, switches the scenario area to generate mode, and changes the game mode to
            /// Coop after OnStart's DeathMatch. It then lines the players up.
            /// </summary>
            private void HackStuff()
            {
                CameraManager cm = lemon.CameraManager.Get();
                cm.enabled = false;

                ScenarioArea scA = Game.Get().GetScenarioArea();



                scA.SetGenerateModeGenerate();

                Game.Get().SetMode(Game.Mode.Coop);

                float value = 0.6f;
                float x = value * -1.5f;
                float y = -0.853f;
                float z = 0f;
                // Slot i from left to right gets player order[i]. With value 0.6 and x starting at
                // -0.9, player 3 is at -0.9, player 2 at -0.3, player 0 at 0.3 and player 1 at
                // 0.9. Player 1, launched at 4.2s, is the rightmost. The array has four entries,
                // so numPlayers must not exceed four.
                int[] order = new int[] { 3, 2, 0, 1 };
                for (int i = 0; i < PlayerManager.numPlayers; i++)
                {
                    int n = order[i];
                    PlayerManager.main.allPlayers[n].transform.position = new Vector3(x, y, z);
                    PlayerManager.main.allPlayers[n].transform.rotation = Quaternion.identity;
                    // Zero scale keeps the players hidden until actionPullUpPlayers grows them
                    // from 3.4s.
                    PlayerManager.main.allPlayers[n].transform.localScale = Vector3.zero;
                    PlayerManager.main.allPlayers[n].Freeze();
                    x += value;
                }
            }


            /// <summary>
            /// Same game setup as VersusModesIntro.OnStart, plus arming the pickup.
            /// </summary>
            protected override void OnStart()
            {
                GameMode.current.randomScenario = false;
                Game.Get().showAddOnIcons = false;
                Game.Get().quickStart = true;
                Game.Get().showHud = false;
                Game.Get().startMode = Game.StartMode.Restart;
                Game.Get().SetMode(Game.Mode.DeathMatch);
                Game.versusBattles.shieldMode = Shield.Mode.NoShield;
                Game.versusBattles.levelSchedulerProgessiveArenas.LoadLevel(0, GameManagersSet.main);

                // The pickup gets the special palette color, single use, a fixed position and
                // Sleep status. Equal min and max appear times pin it to the single value
                // pickupAppear.
                pickUp.SetColor(StyleManager.currentPalette.special);
                pickUp.gameObject.SetActive(true);
                pickUp.mode = PickUp.Mode.JustOnce;
                pickUp.nextPosition = new Vector3(-2.74f, -3f, 0f);
                pickUp.appearTimeMin = pickupAppear;
                pickUp.appearTimeMax = pickupAppear;
                pickUp.SetStatus(PickUp.Status.Sleep);
                // Hides the background fill and sets needsEnemyManager before base.OnStart begins
                // the timeline.
                BackgroundFill.Get().gameObject.SetActive(false);

                GameMode.current.needsEnemyManager = true;

                base.OnStart();
            }
            protected override void OnFinish()
            {
                Game.coopWaves.shieldMode = Shield.Mode.AutoHide;
                base.OnStop();
            }
        }

        private partial class MinimalVersusTrailer : lemon.ActionParallelList
        {
            /// <summary>
            /// Same fields as MinimalTrailer, plus a Zone reference.
            /// </summary>
            PickUp pickUp;
            Zone m_zone;
            float pickupAppear;

            int m_preloadedDataIndex;
            Transform m_powHandler;
        }
    }
}
