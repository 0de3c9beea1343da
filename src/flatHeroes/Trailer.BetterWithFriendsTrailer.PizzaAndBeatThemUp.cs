/*
 * Builds two timed animation trees for a trailer sequence, plus helpers that change scene objects
 * directly; two of those helpers are wrapped in DelegateActions here. GeneratePizzaAction lays out
 * a word-by-word caption, a pizza icon with a cross, and three coloured figures whose players
 * rise, fly to fixed spots and hand over to replay players. It returns a parallel list keyed by
 * start delays and stores several sub-lists in fields. GenerateBeatThemUpAction reads those fields
 * (hideGetSomePizza, m_cleanUpPizzaStuff, m_pizzaAndFriendsParent, m_playersJoinIn), so it relies
 * on GeneratePizzaAction having run first. Its own timeline scrolls the scene back, plays a
 * replay, slows time briefly, shows a clear screen, fades sound, then adds a second caption,
 * player hops and four logos.
 */
namespace flatHeroes {
	using UnityEngine;

	using lemon;
	using lemon.flat;
	using lemon.graphic;
	using lemon.animation;

	public partial class Trailer : ActionList {

        private partial class BetterWithFriendsTrailer : ActionParallelList {

			/// <summary>
			/// Objects are created and placed as soon as this runs; only the returned action
			/// animates them. Timeline of the returned list, in seconds: scroll at 0, pause-game
			/// text hidden at 0.3, first caption word at 0.34, pizza icon at 0.54, slice at 1.44,
			/// "and" plus the pizza shift at 2.24, cross at 2.54, then "call", "your" and
			/// "friends!" at 2.94, 3.04 and 3.14. The figures and a 1.7 s wait also start at 3.14,
			/// so it lasts at least 4.84 s.
			/// </summary>
			Action GeneratePizzaAction() {

				// The first three words start from initScale with 0.4 as the second argument; the
				// last four start from finalScale2, which equals finalScale, with 0.2 instead.
				Vector3 initScale = Vector3.down * 0.6f;
				float t = 0.4f;
				Vector3 finalScale = Vector3.up * 0.3f;

				Vector3 finalScale2 = Vector3.up * 0.3f;

				// Parent for the caption words, placed at a fixed offset in textParent's local
				// space after its local transform is reset.
				Transform parent = new GameObject("Get some pizza and call friends!").transform;
				parent.parent = textParent;
				TransformExtensionMethods.ResetLocal(parent);
				Vector3 parentPosition = new Vector3(-2.9f, -5.84f, 4.68f);
				parent.transform.localPosition = parentPosition;

				//first row ------------------------------------
				TextObject textObject1 = CreateText("Get some pizza", FontType.CorbertRegular);
				// textObject1 is the template passed to CopyTextProperties for every later word;
				// each word then gets its own x offset along the caption line.
				textObject1.transform.parent = parent;
				textObject1.transform.localPosition = new Vector3(0f, 0f, 0f);
				textObject1.textMesh.anchor = TextAnchor.MiddleLeft;
				textObject1.textMesh.fontSize = 100;
				// 0.25 * 0.3 gives a uniform scale of 0.075.
				textObject1.transform.localScale = Vector3.one * 0.25f * 0.3f;
				textObject1.GenerateFadeMovementShow3(t, 0.4f, Ease.OutCubic, Ease.OutCubic, initScale, finalScale);

                TextObject textObject2 = CreateText("some", FontType.CorbertRegular);
				CopyTextProperties(textObject1, textObject2);
				textObject2.transform.localPosition = new Vector3((float)2.866, 0f, 0f);
				textObject2.GenerateFadeMovementShow3(t, 0.4f, Ease.OutCubic, Ease.OutCubic, initScale, finalScale);

				TextObject textObject3 = CreateText("pizza", FontType.CorbertRegular);
                CopyTextProperties(textObject1, textObject3);
				textObject3.transform.localPosition =new Vector3( (float) 3.898f, 0f, 0f);
				textObject3.GenerateFadeMovementShow3(t, 0.4f, Ease.OutCubic, Ease.OutCubic, initScale, finalScale);

				TextObject textObject4 = CreateText("and", FontType.CorbertRegular);
                CopyTextProperties(textObject1, textObject4);
				textObject4.transform.localPosition = new Vector3((float)5.819, 0f, 0f);
				textObject4.GenerateFadeMovementShow3(t, 0.2f, Ease.OutCubic, Ease.OutCubic, finalScale2, finalScale);

				TextObject textObject5 = CreateText("call", FontType.CorbertRegular);
                CopyTextProperties(textObject1, textObject5);
				textObject5.transform.localPosition = new Vector3((float)7.41f, 0f, 0f);
				textObject5.GenerateFadeMovementShow3(t, 0.2f, Ease.OutCubic, Ease.OutCubic, finalScale2, finalScale);

				TextObject textObject6 = CreateText("your", FontType.CorbertRegular);
                CopyTextProperties(textObject1, textObject6);
				textObject6.transform.localPosition = new Vector3((float)8.97f, 0f, 0f);
				textObject6.GenerateFadeMovementShow3(t, 0.2f, Ease.OutCubic, Ease.OutCubic, finalScale2, finalScale);

				TextObject textObject7 = CreateText("friends!", FontType.CorbertRegular);
                CopyTextProperties(textObject1, textObject7);
				textObject7.transform.localPosition = new Vector3((float)10.814, 0f, 0f);
				textObject7.GenerateFadeMovementShow3(t, 0.2f, Ease.OutCubic, Ease.OutCubic, finalScale2, finalScale);


				// Hides "Get some pizza", "and", "call", "your" and "friends!";
				// GenerateBeatThemUpAction starts this list at the start of its timeline.
				hideGetSomePizza = new ActionParallelList();
				hideGetSomePizza.Add(textObject1.Hide());
				hideGetSomePizza.Add(textObject4.Hide());
				hideGetSomePizza.Add(textObject5.Hide());
				hideGetSomePizza.Add(textObject6.Hide());
				hideGetSomePizza.Add(textObject7.Hide());

				// Collects deactivations for the pizza, the cross and each figure texture;
				// GenerateBeatThemUpAction runs it 1.3 s into its timeline.
				m_cleanUpPizzaStuff = new lemon.ActionParallelList();

				// Shared parent for the pizza, cross and figures; the beat-them-up scroll later
				// moves it to y -3.65.
				m_pizzaAndFriendsParent = new GameObject().transform;

				PizzaIcon pizzaIcon = PizzaIcon.GenerateGameObject();
                pizzaIcon.generateRandomPeporni = false;
                pizzaIcon.Init();
				pizzaIcon.color = StyleManager.currentPalette.special;
				pizzaIcon.transform.SetParentAndReset(m_pizzaAndFriendsParent);
				// The pizza icon's deactivation is queued in the cleanup list, not done now.
				m_cleanUpPizzaStuff.Add(new ActivateGameObject(pizzaIcon.gameObject, false));

                //Cross the pizza slapping a new texture

                CrossIcon crossIcon = CrossIcon.GenerateObject(1f, 0.2f, 45);
				crossIcon.transform.SetParentAndReset(m_pizzaAndFriendsParent);
				// Rotated 45 degrees about z, placed 0.22 below the pizza centre and scaled to
				// 0.35.
				crossIcon.transform.Rotate(Vector3.forward * 45f);
				crossIcon.transform.localPosition = new Vector3(0, -0.22f, 0);
				crossIcon.transform.localScale = Vector3.one * 0.35f;
				crossIcon.color = StyleManager.currentPalette.special;
                m_cleanUpPizzaStuff.Add(new ActivateGameObject(crossIcon.gameObject, false));

				// Shown at 2.54 s, 0.3 s after the pizza shifts.
				var showFinalCross = new ActionParallelList();
				showFinalCross.Add(crossIcon.ShowInmediate());
				// Scale is forced to zero so the grow starts from nothing. The target localScale
				// is read while building, after it was set to 0.35, and Vector3 is a struct, so
				// the 0.35 value is captured.
				showFinalCross.Add(new SetScaleAction(crossIcon.transform, 0));
				showFinalCross.Add(new ScaleInterpolation(crossIcon.transform, Vector3.zero, crossIcon.transform.localScale, 0.4f, Ease.OutCubic));


                //first of all move up the scenario, in the second part of the circle, etc

                ActionParallelList moveUpEverything = new ActionParallelList();


                // Scroll timing: the scenario area and replay carrousel move to y 5.1 at 0 s, and
                // the pause bar leaves at 0.1 s. The steps circle (2.71) and text parent (2.51 +
                // 3.42 = 5.93) follow at 0.18 s, and the pizza icon goes from -2.4 to -0.215 at
                // 0.21 s. Each move takes 0.8 s with OutQuad.
                float currentDelayMoveUpEverything = 0f;
                moveUpEverything.Add(new PositionYInterpolation( Game.Get().GetScenarioArea().transform, 5.1f, 0.8f, Ease.OutQuad));
                moveUpEverything.Add(new PositionYInterpolation(m_replaysCarrousel.transform, 5.1f, 0.8f, Ease.OutQuad));
                currentDelayMoveUpEverything += 0.1f;
				moveUpEverything.AddWithDelay(m_moveOutPauseBar, currentDelayMoveUpEverything);
                currentDelayMoveUpEverything += 0.08f;
                moveUpEverything.AddWithDelay(new PositionYInterpolation(stepsCircle.transform, 2.71f, 0.8f, Ease.OutQuad), currentDelayMoveUpEverything);
				moveUpEverything.AddWithDelay(new PositionYInterpolation(textParent.transform, 2.51f + 3.42f, 0.8f, Ease.OutQuad), currentDelayMoveUpEverything);
                currentDelayMoveUpEverything += 0.03f;
                moveUpEverything.AddWithDelay(new PositionYInterpolation(pizzaIcon.transform, -2.4f, -0.215f, 0.8f, Ease.OutQuad), currentDelayMoveUpEverything);


                // Relative move of -1.926 along x over 0.4 s, started 2.24 s into the timeline
                // together with "and".
                PositionInterpolationRelative movePizzaToTheRight = new PositionInterpolationRelative(pizzaIcon.transform, Vector3.left * 1.926f, 0.4f, Ease.OutCubic);

                // Container for the three figures at (2.42, -0.14, 0), scaled 0.8, inside the
                // pizza-and-friends parent.
                GameObject textsParent3 = new GameObject("different people");
                textsParent3.transform.SetParentAndReset(m_pizzaAndFriendsParent);
				textsParent3.transform.localPosition = new Vector3(2.42f, -0.14f, 0.0f);
                textsParent3.transform.localScale = Vector3.one * 0.8f;

                ActionParallelList appearHumanTextures = new ActionParallelList();

                Texture man = Resources.Load("NotGameStuff/Textures/man", typeof(Texture2D)) as Texture2D;
                float currentDelayPlayersUp = 0.0f;
                float delayBewteenPlayersUp = 0.15f;
                Vector3 offsetTexture = Vector3.left * 0.1f;
				Vector3 spaceBetween = new Vector3(0.4f, 0f, -0.001f);
				Vector3 firstPosition = -Vector3.right * 1.5f;
                // firstPosition = (-1.5,0,0) - (-0.1,0,0) = (-1.4,0,0). Adding spaceBetween each
                // pass gives figure x values -1.4, -1.0 and -0.6, each 0.001 further along -z.
                firstPosition -= offsetTexture;
                // playersOrder picks the palette colour, the main player and the replay player for
                // each figure (0, then 1, then 3). hackChunks and positions are indexed by the
                // loop step i instead.
                int[] playersOrder = new int[3] { 0, 1, 3 };
				float pjHeight = -1.62f;
                Vector3[] hackChunks = new Vector3[3] { new Vector3( 0.3f, pjHeight, 2.38f), new Vector3(0.4f, pjHeight, 2.38f), new Vector3(0.51f, pjHeight, 2.38f) };
                m_playersJoinIn = new ActionParallelList();
				float totalDelayOfIt = 0f;
				float delayBetweenThemAppear = 0.4f;

				// Flight destinations for the three players, in world space because the
				// interpolations below turn local values off.
				Vector3[] positions = new Vector3[3] { new Vector3(-1.22808f, -0.63f, 1.58f), new Vector3(1.19808f, -0.63f, 1.58f) , new Vector3(0f, -1.012f, 1.58f)};


				float scalePlayer = 0.1728f;

				PlayerStats[] replayPlayers = m_replaysCarrousel.killBossReplay.replayGameSet.playerManager.GetAllPlayers();

                // Each pass creates one figure and schedules its player. Textures show at 0, 0.15
                // and 0.30 s, and each player activates and rises 0.2 s after its texture. Their
                // flights in m_playersJoinIn start at 0, 0.4 and 0.8 s.
                for (int i = 0; i < 3; i++)
                {
					int index = playersOrder[i];
                    TextureFrame textureFrame = TextureFrame.GenerateGameObject(man);
					textureFrame.transform.SetParentAndReset(textsParent3.transform);
					textureFrame.transform.localPosition = firstPosition;
                    textureFrame.material.shader = ShaderUtils.transparentDiffuse;
                    textureFrame.color = StyleManager.currentPalette.players[index];
                    textureFrame.GenerateFadeMovementShow2(0.2f, 0.2f, Ease.OutQuad, Ease.OutQuad, offsetTexture);
                    // Alpha is zeroed after GenerateFadeMovementShow2, so the frame stays
                    // invisible until its Show action runs.
                    textureFrame.color = new Color(textureFrame.color.r, textureFrame.color.g, textureFrame.color.b, 0f);

                    appearHumanTextures.AddWithDelay(textureFrame.Show(), currentDelayPlayersUp);

                    //pj + hat up
                    Vector3 endPos = textureFrame.transform.position + offsetTexture + hackChunks[i];

                    // endPos is the frame's world position shifted by offsetTexture and this
                    // step's hackChunks entry. The player rises to it from 1.6 units below over
                    // 0.3 s.
                    Vector3 startUpHat = endPos + Vector3.down * 1.6f;
                    //move pj up + hat + pizza
                    float delayPjMovingUp = 0.2f;

                    appearHumanTextures.AddWithDelay(new ActivateGameObject(PlayerManager.main.allPlayers[index].gameObject, true), currentDelayPlayersUp + delayPjMovingUp);
                    var pjMovingUp = new PositionInterpolation(PlayerManager.main.allPlayers[index].transform, startUpHat, endPos, 0.3f, Ease.OutBackLight);
                    pjMovingUp.useLocalValues = false;
                    appearHumanTextures.AddWithDelay(pjMovingUp, currentDelayPlayersUp + delayPjMovingUp);


                    // With scaleTime 1.2 and startScaling 0.7, lerpBack takes 0.84 s and
                    // moveTowards plus scale take 0.36 s, so a2 reaches the swap at 1.2 s.
                    // HackChunksReact also fires at 1.2 s, and the camera shake starts at 1.2 *
                    // 0.96 = 1.152 s.
                    float scaleTime = 1.2f;
					float percentWhereStartScaling = 1f ;
                    float startScaling = 0.7f;
					float offsetStartScalingFromTheBeginning = 3f;

					Vector3 desiredEndPosition = positions[i];
					Vector3 totalWantedDistance = desiredEndPosition - endPos;
					// With percentWhereStartScaling at 1, posStartScale equals positions[i], and
					// move's offset is totalWantedDistance * 0 = zero. The final spot therefore
					// comes only from moveTowards. posPreStartScale lies 70% of the way there,
					// pulled 3 units along -z.
					Vector3 posStartScale = endPos + totalWantedDistance * percentWhereStartScaling;
					Vector3 posPreStartScale = endPos + totalWantedDistance * percentWhereStartScaling * startScaling + Vector3.back * offsetStartScalingFromTheBeginning;

					var lerpBack = new PositionInterpolation(PlayerManager.main.allPlayers[index].transform, endPos, posPreStartScale, scaleTime * startScaling, Ease.OutCubic);
					lerpBack.useLocalValues = false;
					var moveTowards = new PositionInterpolation(PlayerManager.main.allPlayers[index].transform, posPreStartScale, posStartScale, scaleTime * (1f - startScaling), Ease.OutCubic);
					moveTowards.useLocalValues = false;
					var move = new PositionInterpolationRelative(PlayerManager.main.allPlayers[index].transform, totalWantedDistance * (1f - percentWhereStartScaling), scaleTime, Ease.Linear);
					// Scales from whatever scale the player has when this starts, down to 0.1728,
					// over 0.36 s.
					var scale = new ScaleInterpolation(PlayerManager.main.allPlayers[index].transform, scalePlayer, scaleTime * (1f - startScaling), Ease.OutCubic);
                    scale.useCurrentValueAsStart = true;

					ActionParallelList moveAndScale = new ActionParallelList();
					moveAndScale.Add(moveTowards);
               		moveAndScale.Add(scale);


					ActionParallelList turnOffSpeedLine = new ActionParallelList();
                    PlayerStats replayPlayer = replayPlayers[index];

                    // When the flight ends, the replay player with the same index is activated
                    // along with its speed-line script. Its lines turn on 0.2 s later, and the
                    // main player is deactivated at the same moment.
                    ActionParallelList turnOn = new ActionParallelList();
					turnOn.Add(new ActivateScript(replayPlayer.c_speedLines, true));
					turnOn.Add(new ActivateGameObject(replayPlayer.gameObject, true));
					turnOn.AddWithDelay(replayPlayer.c_speedLines.TurnOn(), 0.2f);

					turnOffSpeedLine.Add(turnOn);
					var hide = new ActivateGameObject(PlayerManager.main.allPlayers[index].gameObject, false);
					turnOffSpeedLine.Add(hide);


					// Runs in order: pull back, then move and scale together, then the swap. The
					// relative move runs alongside in hardObjectsAppear.
					ActionList a2 = new ActionList();
					a2.Add(lerpBack);
					a2.Add(moveAndScale);
					a2.Add(turnOffSpeedLine);

					ActionParallelList hardObjectsAppear = new ActionParallelList();
					hardObjectsAppear.Add(a2);
					hardObjectsAppear.Add(move);
					hardObjectsAppear.AddWithDelay(new ShakeCameraAction(0.2f, 15f, 0.05f), scaleTime * 0.96f);
					hardObjectsAppear.AddWithDelay(new DelegateAction(HackChunksReact), scaleTime);
					m_playersJoinIn.AddWithDelay(hardObjectsAppear, totalDelayOfIt);

                    //hide texture

                    m_cleanUpPizzaStuff.Add(new ActivateGameObject(textureFrame.gameObject, false));

					// Staggers the next figure: 0.4 s later for the flight, 0.15 s later for the
					// texture, 0.4 further in x.
					totalDelayOfIt += delayBetweenThemAppear ;
                    currentDelayPlayersUp += delayBewteenPlayersUp;
					firstPosition += spaceBetween;
                }

				// Restarts the delay for a3; the steps below add up to 3.14 s.
				currentDelayMoveUpEverything = 0f;
				// OnNextStep runs, then updateCountDownAction, in order, starting at 0 alongside
				// the scroll.
				ActionList hackStuffList = new ActionList();
				hackStuffList.Add(new DelegateAction(OnNextStep));
				hackStuffList.Add(updateCountDownAction);

				ActionParallelList a3 = new ActionParallelList();

				a3.AddWithDelay(moveUpEverything, currentDelayMoveUpEverything);


				currentDelayMoveUpEverything += 0.3f;
                a3.AddWithDelay(hidePauseGameText, currentDelayMoveUpEverything);

                a3.Add(hackStuffList);



				currentDelayMoveUpEverything += 0.04f * 1f;
				a3.AddWithDelay(textObject1.Show(), currentDelayMoveUpEverything);

				currentDelayMoveUpEverything += 0.2f;
				a3.AddWithDelay(pizzaIcon.Show(), currentDelayMoveUpEverything);

				//Peporni oonverting to pizza
				currentDelayMoveUpEverything += 0.9f;

				// The slice starts 0.9 s after the pizza shows at 0.54 s, at 1.44 s.
				a3.AddWithDelay(pizzaIcon.GetSliceAction(), currentDelayMoveUpEverything);

				currentDelayMoveUpEverything += 0.8f;
				a3.AddWithDelay(textObject4.Show(), currentDelayMoveUpEverything);
				a3.AddWithDelay(movePizzaToTheRight, currentDelayMoveUpEverything);


				currentDelayMoveUpEverything += 0.3f;
				a3.AddWithDelay(showFinalCross, currentDelayMoveUpEverything);

                currentDelayMoveUpEverything += 0.4f;
                a3.AddWithDelay(textObject5.Show(), currentDelayMoveUpEverything);

				currentDelayMoveUpEverything += 0.1f;
				a3.AddWithDelay(textObject6.Show(), currentDelayMoveUpEverything);

				currentDelayMoveUpEverything += 0.1f;
                a3.AddWithDelay(textObject7.Show(), currentDelayMoveUpEverything);

				// The figures and the closing 1.7 s wait start with "friends!" at 3.14 s.
				a3.AddWithDelay(appearHumanTextures, currentDelayMoveUpEverything);
				a3.AddWithDelay(new WaitAction(1.7f), currentDelayMoveUpEverything);
				return a3;
			}

			/// <summary>
			/// Timeline, in seconds: at 0 the scroll back, the queued steps and the pizza caption
			/// hiding; 0.2 pause bar in; 1.3 pizza cleanup; 2.2 unpause; 2.4 replay plus caption
			/// words or HackGif; 11.4 time slowdown; 14.8 clear screen; 15.2 sound fades; 16.2
			/// caption hide and replay stop; 17.4 second caption; 19.2 hops; 20.2 to 20.8 logos.
			/// </summary>
			Action GenerateBeatThemUpAction() 
			{

				// These values are used by the template and the three single words; t of 0 is the
				// first argument to GenerateFadeMovementShow.
				Vector3 initScale = Vector3.zero;
				float t = 0.0f;
				Vector3 finalScale = Vector3.down * 0.4f;

				Transform parent = new GameObject("Beat them up!").transform;
				parent.parent = textParent;
				TransformExtensionMethods.ResetLocal(parent);
				Vector3 parentPosition = new Vector3(-2.9f, -5.84f, 4.68f);
				parent.transform.localPosition = parentPosition;

				TextObject textObject1 = CreateText("Beat them all!", FontType.CorbertRegular);
				textObject1.transform.parent = parent;
				textObject1.transform.localPosition = new Vector3(0f, 0f, 0f);
				textObject1.textMesh.anchor = TextAnchor.MiddleLeft;
				textObject1.textMesh.fontSize = 100;
				textObject1.transform.localScale = Vector3.one * 0.25f * 0.3f;
				textObject1.GenerateFadeMovementShow(t, 0.4f, Ease.OutCubic, Ease.OutCubic, initScale, finalScale);

				TextObject textObject2 = CreateText("Beat", FontType.CorbertRegular);
				CopyTextProperties(textObject1, textObject2);
				textObject2.transform.localPosition = new Vector3(0f, 0f, 0f);
				textObject2.GenerateFadeMovementShow(t, 0.4f, Ease.OutCubic, Ease.OutCubic, initScale, finalScale);

				TextObject textObject3 = CreateText("them", FontType.CorbertRegular);
                CopyTextProperties(textObject1, textObject3);
				textObject3.transform.localPosition = new Vector3(1.934f, 0f, 0f);
				textObject3.GenerateFadeMovementShow(t, 0.4f, Ease.OutCubic, Ease.OutCubic, initScale, finalScale);

				TextObject textObject4 = CreateText("all!", FontType.CorbertRegular);
                CopyTextProperties(textObject1, textObject4);
				textObject4.transform.localPosition = new Vector3(4.088f, 0f, 0f);
				textObject4.GenerateFadeMovementShow(t, 0.4f, Ease.OutCubic, Ease.OutCubic, initScale, finalScale);

				// Word delays inside bothTextAppearing are 5.16, then 5.16 + 3.76 = 8.92, then
				// 8.92 + 4 = 12.92 s. Started 2.4 s into the outer timeline, they land at 7.56,
				// 11.32 and 15.32 s.
				float currentDelayAppear = 0f;
				//1
                currentDelayAppear += 5.16f;
                ActionParallelList bothTextAppearing = new ActionParallelList();
				bothTextAppearing.AddWithDelay(textObject2.Show(), currentDelayAppear);

                //2
                currentDelayAppear += 3.76f;
				bothTextAppearing.AddWithDelay(textObject3.Show(), currentDelayAppear);
				//3
                currentDelayAppear += 4f;
				bothTextAppearing.AddWithDelay(textObject4.Show(), currentDelayAppear);

				ActionList hackStuffList = new ActionList();
				hackStuffList.Add(new DelegateAction(OnNextStep));
                hackStuffList.Add(updateCountDownAction);

                ActionParallelList scenarioHidingText = new ActionParallelList();
                scenarioHidingText.Add(textObject2.Hide());
                scenarioHidingText.Add(textObject3.Hide());
                scenarioHidingText.Add(textObject4.Hide());
                // While the three words hide at 16.2 s, the border ring's radii are expanded
                // toward 1.4 times outRadius with the Explosion ease. At the same time the steps
                // circle's alpha fades to 0 over 0.2 s.
                scenarioHidingText.Add(new Circle.ExpandCircleAction(stepsCircle.borderCircle, stepsCircle.borderCircle.inRadius, stepsCircle.borderCircle.outRadius, stepsCircle.borderCircle.outRadius * 1.4f, stepsCircle.borderCircle.outRadius * 1.4f, 0.2f, 1f, 0f, Ease.Explosion));
                scenarioHidingText.Add(new LemonObject.ColorAlphaObjectInterpolation(stepsCircle, 0f, 0.2f, Ease.OutQuad));


                ActionParallelList moveUpEverythingBeatThem = new ActionParallelList();
				float currentDelayMoveUpEverything = 0f;

				// Reverses the pizza scroll at 0 s: steps circle to -2.98, text parent to 0.222,
				// pizza parent to -3.65, and the queued player flights start. At 0.2 s the
				// scenario area and carrousel follow to 0.248, the same y that HackStuff2 assigns.
				moveUpEverythingBeatThem.Add(new PositionYInterpolation(stepsCircle.transform, -2.98f, 0.8f, Ease.OutQuad));

				moveUpEverythingBeatThem.Add(new PositionYInterpolation(textParent.transform, 0.222f, 0.8f, Ease.OutQuad));

				moveUpEverythingBeatThem.Add(new PositionYInterpolation(m_pizzaAndFriendsParent.transform, -3.65f, 0.8f, Ease.OutQuad));

				moveUpEverythingBeatThem.Add(m_playersJoinIn);
				currentDelayMoveUpEverything += 0.2f;
				moveUpEverythingBeatThem.AddWithDelay(new PositionYInterpolation(Game.Get().GetScenarioArea().transform, 0.248f, 0.8f, Ease.OutQuad), currentDelayMoveUpEverything);
				moveUpEverythingBeatThem.AddWithDelay(new PositionYInterpolation(m_replaysCarrousel.transform, 0.248f, 0.8f, Ease.OutQuad), currentDelayMoveUpEverything);

				// The multiply and finish actions both receive this same new GameObject, with 0.2
				// s of waiting at the 0.22 multiplier between them.
				GameObject hack = new GameObject();

				ActionList stopTime = new ActionList();
				stopTime.Add(new MultiplyTimeAction(hack, 0.22f));
				stopTime.Add(new WaitAction(0.2f));
				stopTime.Add(new FinishTimeMultiplierAction(hack));

				currentDelayMoveUpEverything = 0f;

				// Assigned while building, not when the action runs.
				TestSettings.Get().finishWaveWithLogo = true;

				// Built from replay scenario 4's game set; scheduled at 14.8 s.
				coopClearScreen = CoopClearScreen.Create(CoopClearScreen.Mode.ShowLogo, m_replaysCarrousel.GetReplayScenario(4).replayGameSet);
				coopClearScreen.logoScaleFactor = 0.9f;

				coopClearScreen.logoUpFactor = 0.51f;

				// After the 0.724 shift, the word x positions are -0.81, 0.165, 1.101 and 2.097,
				// all at y -0.69 and depth 5.91.
				float offsetLeftTextAlignement = 0.724f;
				float originalDistance = -0.69f;
				float textDepth = 5.91f;

				initScale = Vector3.down * 0.1f;
				t = 0.4f;
				finalScale = Vector3.up * 0.3f;

				TextObject betterWithFriendsText = CreateText("Even better with friends", FontType.CorbertRegular);
				betterWithFriendsText.transform.localPosition = new Vector3(0f, originalDistance, 0f);
				betterWithFriendsText.textMesh.anchor = TextAnchor.MiddleCenter;
				betterWithFriendsText.textMesh.fontSize = 100;
				betterWithFriendsText.transform.localScale = Vector3.one * 0.033f;
				betterWithFriendsText.GenerateFadeMovementShow(t, 0.4f, Ease.OutCubic, Ease.OutCubic, initScale, finalScale);

				TextObject evenText = CreateText("even", FontType.CorbertRegular);
				CopyTextProperties(betterWithFriendsText, evenText);
				evenText.transform.localPosition = new Vector3(-1.534f + offsetLeftTextAlignement, originalDistance, textDepth);
				evenText.GenerateFadeMovementShow(t, 0.4f, Ease.OutCubic, Ease.OutCubic, initScale, finalScale);

				TextObject betterText = CreateText("better", FontType.CorbertRegular);
				CopyTextProperties(betterWithFriendsText, betterText);
				betterText.transform.localPosition = new Vector3(-0.559f + offsetLeftTextAlignement, originalDistance, textDepth);
				betterText.GenerateFadeMovementShow(t, 0.4f, Ease.OutCubic, Ease.OutCubic, initScale, finalScale);

				TextObject withText = CreateText("with", FontType.CorbertRegular);
				CopyTextProperties(betterWithFriendsText, withText);
				withText.transform.localPosition = new Vector3(0.377f + offsetLeftTextAlignement, originalDistance, textDepth);
				withText.GenerateFadeMovementShow(t, 0.4f, Ease.OutCubic, Ease.OutCubic, initScale, finalScale);

				// Changing t here affects only friendsText, because each GenerateFadeMovementShow
				// call receives t's value at the moment it is called.
				t = 0.6f;
				TextObject friendsText = CreateText("friends", FontType.CorbertRegular);
				CopyTextProperties(betterWithFriendsText, friendsText);
				friendsText.transform.localPosition = new Vector3(1.373f + offsetLeftTextAlignement, originalDistance, textDepth);
				friendsText.GenerateFadeMovementShow(t, 0.4f, Ease.OutCubic, Ease.OutCubic, initScale, finalScale);

				currentDelayMoveUpEverything = 0f;
				// Word delays are 0, 0.12, 0.92 and 1.1 s.
				ActionParallelList showBetterWithFriends = new ActionParallelList();
				showBetterWithFriends.AddWithDelay(evenText.Show(), currentDelayMoveUpEverything);
				currentDelayMoveUpEverything += 0.12f;
				showBetterWithFriends.AddWithDelay(betterText.Show(), currentDelayMoveUpEverything);
				currentDelayMoveUpEverything += 0.8f;
				showBetterWithFriends.AddWithDelay(withText.Show(), currentDelayMoveUpEverything);
				currentDelayMoveUpEverything += 0.18f;
				showBetterWithFriends.AddWithDelay(friendsText.Show(), currentDelayMoveUpEverything);

				ActionParallelList playersJump = new ActionParallelList();
				Vector3 jumpOffset = Vector3.up * 0.085f;
				currentDelayMoveUpEverything = 0f;
				// The loop count comes from killBossReplay's numPlayers2, while the transforms
				// come from replay scenario 4. Each player hops 0.085 up over 0.18 s and back over
				// 0.18 s, starting 0.06 s after the previous one.
				for (int i = 0; i < m_replaysCarrousel.killBossReplay.playerManager.numPlayers2; i++)
				{
					Transform playerTransform = m_replaysCarrousel.GetReplayScenario(4).playerManager.allPlayers[i].transform;
					ActionList jump = new ActionList();
					jump.Add(new PositionInterpolationRelative(playerTransform, jumpOffset, 0.18f, Ease.OutCubic));
					jump.Add(new PositionInterpolationRelative(playerTransform, -jumpOffset, 0.18f, Ease.InQuad));
					playersJump.AddWithDelay(jump, currentDelayMoveUpEverything);
					currentDelayMoveUpEverything += 0.06f;
				}

				//call Steam, windows, mac, ubuntu
				TextureFrame addSteam = TextureFrame.GenerateGameObject("NotGameStuff/promotion/Trailer/steam_white");
				// Four logo frames sit in a row at x -0.6, -0.2, 0.21 and 0.62, with y -0.97 and z
				// -5. Each is tinted the special palette colour at zero alpha, so it stays hidden
				// until Show. They appear 0.2 s apart from 20.2 s.
				addSteam.transform.localPosition = new Vector3(-0.6f, -0.97f, -5f);
                addSteam.transform.localScale = Vector3.one * 0.2f;
                addSteam.GenerateFadeMovementShow3(0.4f,0.2f,Ease.OutQuad,Ease.Explosion,Vector3.up*0.06f);
                addSteam.color = new Color(StyleManager.currentPalette.special.r, StyleManager.currentPalette.special.g, StyleManager.currentPalette.special.b, 0);

                TextureFrame addWindows = TextureFrame.GenerateGameObject("NotGameStuff/promotion/Trailer/windowsLogo_white");
				addWindows.transform.localPosition = new Vector3(-0.2f, -0.97f, -5f);
                addWindows.transform.localScale = Vector3.one * 0.18f;
                addWindows.GenerateFadeMovementShow3(0.4f, 0.2f, Ease.OutQuad, Ease.OutQuad, Vector3.up * 0.06f);
                addWindows.color = new Color(StyleManager.currentPalette.special.r, StyleManager.currentPalette.special.g, StyleManager.currentPalette.special.b, 0);
                
				TextureFrame addMac = TextureFrame.GenerateGameObject("NotGameStuff/promotion/Trailer/OsxMavericksLogo_white2");
				addMac.transform.localPosition = new Vector3(0.21f, -0.97f, -5f);
                addMac.transform.localScale = Vector3.one * 0.2f;
                addMac.GenerateFadeMovementShow3(0.4f, 0.2f, Ease.OutQuad, Ease.OutQuad, Vector3.up * 0.06f);
                addMac.color = new Color(StyleManager.currentPalette.special.r, StyleManager.currentPalette.special.g, StyleManager.currentPalette.special.b, 0);
                
				TextureFrame addLinux = TextureFrame.GenerateGameObject("NotGameStuff/promotion/Trailer/ubuntuLogo_white");
				addLinux.transform.localPosition = new Vector3(0.62f, -0.97f, -5f);
                addLinux.GenerateFadeMovementShow3(0.5f, 0.2f, Ease.OutQuad, Ease.OutQuad, Vector3.up * 0.06f);
                addLinux.transform.localScale = Vector3.one * 0.2f;
                addLinux.color = new Color(StyleManager.currentPalette.special.r, StyleManager.currentPalette.special.g, StyleManager.currentPalette.special.b, 0);

                // Both volumes fall to 0 over 0.2 s at 15.2 s, 0.4 s after the clear screen.
                var fadeOutReplaySound = new SoundEffectPlayer.PlayerVolumeInterpolation(m_replaysCarrousel.GetReplayScenario(4).replayGameSet.soundEffectPlayer, 0.0f, 0.2f, Ease.OutQuad);
                var fadeOutMainSound = new SoundEffectPlayer.PlayerVolumeInterpolation(SoundEffectPlayer.main, 0.0f, 0.2f, Ease.OutQuad);

                currentDelayMoveUpEverything = 0f;
                ActionParallelList callBaseGame = new ActionParallelList();

                callBaseGame.Add(moveUpEverythingBeatThem);
                callBaseGame.Add(hackStuffList);
                callBaseGame.Add(hideGetSomePizza);

                currentDelayMoveUpEverything += 0.2f;

                callBaseGame.AddWithDelay(m_moveInPauseBar, currentDelayMoveUpEverything);

                currentDelayMoveUpEverything += 1.1f;

                callBaseGame.AddWithDelay(m_cleanUpPizzaStuff, currentDelayMoveUpEverything);

                currentDelayMoveUpEverything += 0.9f;
                callBaseGame.AddWithDelay(m_unpauseEffect, currentDelayMoveUpEverything);

                currentDelayMoveUpEverything += 0.2f;
                callBaseGame.AddWithDelay(m_replaysCarrousel.killBossReplay.PlayAction(), currentDelayMoveUpEverything);
                // When suddenGif is set, HackGif runs here instead of the three words, and again
                // at 11.4 s with the slowdown.
                if (!suddenGif)
                {
                    callBaseGame.AddWithDelay(bothTextAppearing, currentDelayMoveUpEverything);
                }
                else
                {
                    callBaseGame.AddWithDelay(new DelegateAction(HackGif), currentDelayMoveUpEverything);
                }
                // 2.4 + 9 = 11.4 s.
                currentDelayMoveUpEverything += 9f;
                callBaseGame.AddWithDelay(stopTime, currentDelayMoveUpEverything);
                if (suddenGif)
                {
                    callBaseGame.AddWithDelay(new DelegateAction(HackGif), currentDelayMoveUpEverything);
                }
                
                currentDelayMoveUpEverything += 3.4f;
                callBaseGame.AddWithDelay(coopClearScreen, currentDelayMoveUpEverything);

                currentDelayMoveUpEverything += 0.4f;
                callBaseGame.AddWithDelay(fadeOutReplaySound, currentDelayMoveUpEverything);
                callBaseGame.AddWithDelay(fadeOutMainSound, currentDelayMoveUpEverything);


                // The increment adds a full second: 15.2 + 1 = 16.2 s.
                currentDelayMoveUpEverything++;
                callBaseGame.AddWithDelay(scenarioHidingText, currentDelayMoveUpEverything);
                callBaseGame.AddWithDelay(m_replaysCarrousel.GetReplayScenario(4).StopAction(), currentDelayMoveUpEverything);

                currentDelayMoveUpEverything += 1.2f;
                callBaseGame.AddWithDelay(showBetterWithFriends, currentDelayMoveUpEverything);
                currentDelayMoveUpEverything += 1.8f;
                callBaseGame.AddWithDelay(playersJump, currentDelayMoveUpEverything);


                // 19.2 + 1 = 20.2 s for the first logo.
                currentDelayMoveUpEverything++;
                callBaseGame.AddWithDelay(addSteam.Show(), currentDelayMoveUpEverything);

				currentDelayMoveUpEverything += 0.2f;
				callBaseGame.AddWithDelay(addWindows.Show(), currentDelayMoveUpEverything);

				currentDelayMoveUpEverything += 0.2f;
				callBaseGame.AddWithDelay(addMac.Show(), currentDelayMoveUpEverything);

				currentDelayMoveUpEverything += 0.2f;
				callBaseGame.AddWithDelay(addLinux.Show(), currentDelayMoveUpEverything);

				return callBaseGame;
			}
			/// <summary>
			/// Sets the carrousel's local position to the origin, replacing whatever offset earlier
			/// position interpolations left on it.
			/// </summary>
			private void HackGif()
            {
                m_replaysCarrousel.transform.localPosition = Vector3.zero;
            }
            /// <summary>
            /// Switches the title to its text label, places that label at a fixed world point, and
            /// sets the music user volume to 0.
            /// </summary>
            private void HackStuffTitle()
            {
                title.SetMode(FlatHeroesTitle.Mode.TextLabel);
                title.textLabel.transform.position =  new Vector3(1.327003f, -2.71f, -0.1147036f);
				MusicManager.Get().userVolume = 0;
            }
			
            /// <summary>
            /// Moves the camera to z -9.55, both through CameraManager and directly on Camera.main,
            /// and turns off the renderers of walls 0 to 3. Players are lined up from x = 0.6 *
            /// -1.5 = -0.9 in steps of 0.6 (-0.9, -0.3, 0.3, 0.9 for four) at y -0.853 - 2 =
            /// -2.853, then frozen and set to icon mode.
            /// </summary>
            private void HackStuff()
            {
                coopClearScreen.farPlayersLogoFromCamera = 7f;
				CameraManager.Get().SetCameraPosition(Vector3.back * 9.55f);
                Camera.main.transform.position = new Vector3(Camera.main.transform.position.x, Camera.main.transform.position.y, -9.55f);
				MusicManager.Get().userVolume = 0;

				ScenarioArea scenarioArea = Game.Get().GetScenarioArea();
				scenarioArea.GetWall(0).ActivateRenderer(false);
				scenarioArea.GetWall(1).ActivateRenderer(false);
				scenarioArea.GetWall(2).ActivateRenderer(false);
				scenarioArea.GetWall(3).ActivateRenderer(false);

				float col = 0.6f;
                float width = col * -1.5f;
                float pjHeight = -0.853f;
				float depth = 0.0f;
                for(int i = 0; i < PlayerManager.numPlayers;++i)
                {
					PlayerManager.main.allPlayers[i].transform.position = new Vector3(width, pjHeight, depth) + Vector3.down * 2;
					PlayerManager.main.allPlayers[i].transform.rotation = Quaternion.identity;
					PlayerManager.main.allPlayers[i].Freeze();
					PlayerManager.main.allPlayers[i].SetMode(PlayerStats.Mode.Icon);

					width += col;
                }
            }
			/// <summary>
			/// Places the scenario area, player manager and enemy manager at world y 0.248, where
			/// the beat-them-up scroll ends. It also hides the steps circle when suddenGif is set.
			/// </summary>
			void HackStuff2()
			{
				Vector3 finalPos = Vector3.up * 0.248f;
				Game.Get().GetScenarioArea().transform.position = finalPos;
				PlayerManager.main.transform.position = finalPos;
				EnemyManager.main.transform.position = finalPos;
				if(suddenGif) 
				{
					stepsCircle.gameObject.SetActive(false);
				}

			}
			/// <summary>
			/// Each call reads playerIndex and then increments it, so successive calls map to main
			/// players 0, 1 and 3 in that order. Every chunk rigidbody from the second replay's
			/// player 2 gains 0.4 times its offset from that main player. For example, a chunk 2
			/// units to its right gains 0.8 on x.
			/// </summary>
			private void HackChunksReact()
            {

				int[] positions = new int[3] { 0, 1, 3 };
				int index = positions[playerIndex++];

				GameObject [] chunks = m_replaysCarrousel.secondReplay.playerManager.allPlayers[2].c_dieAndRespawn.chunks;
				Vector3 pos = PlayerManager.main.allPlayers[index].transform.position;

				for (int i = 0; i < chunks.Length; i++)
				{
					Rigidbody rb = chunks[i].GetComponent<Rigidbody>();

					Vector3 dir = rb.transform.position - pos ;
					rb.velocity = rb.velocity + dir * 0.4f;
				}
            }
			/// <summary>
			/// Executes the winner square's Hide action at once instead of scheduling it.
			/// </summary>
			private void HackStuff3()
			{
				title.winnerSquare.Hide().Execute();
			}
		}
	}
}
