/*
 * Builds the action sequences for a trailer made of recorded gameplay replays, plus the setup that
 * stages the title scene. GenerateFlashesAction lays out an opening scene and ten more. Each later
 * scene is built by GenerateTransition as a parallel list that fades the background from the
 * previous palette, stops and hides the previous replay, starts its own replay, pans its
 * camera-parented node and fades in captions, and the scenes then run one after another.
 * GenerateTransition reads and updates numeplays, previousPalette and previuosReplayObject, so
 * scenes must be generated in playback order. A slow-motion flag switched on between scenes lets
 * OnPlayerDie slow time on a scene's first death, and GenerateCreditsAction builds a closing logo
 * scene whose text and icons appear on a timed schedule.
 */
using lemon;
using UnityEngine;
using System;
using lemon.utils;
using lemon.graphic;
using lemon.input;

using lemon.runtime;


using lemon.console;
using lemon.action;
using lemon.wrapper;
using lemon.math;

using Random = UnityEngine.Random;
using Object = UnityEngine.Object;
using Action = lemon.Action;
using lemon.text;


namespace flatHeroes
{
	public partial class Trailer :  ActionList
	{
		private partial class BiggerTrailer : ActionParallelList
		{
			/// <summary>
			/// Builds the whole main sequence: the opening replay scene, then transitions 1 to 10
			/// built in order, all joined into one sequential ActionList that is returned without
			/// being started.
			/// </summary>
			private Action GenerateFlashesAction ()
			{

				 // Zero scale, position, delay and direction, so a scene given this TextInfo shows
				 // no visible caption; it stands in wherever a scene has no quote or attribution.
				 textInfoDummy = new TextInfo ();
				textInfoDummy.textPosition = Vector3.zero;
				textInfoDummy.textScale = Vector3.zero;
				textInfoDummy.showDelay = 0f;
				textInfoDummy.inDir = Vector3.zero;






				// Quote captions. The opening scene uses the entry at the current numeplays, and
				// entries 1 to 4 are passed to transitions 2, 5, 8 and 10.
				TextInfo []  bigTexts = new TextInfo [] {
					 new TextInfo {
						text = "\"Flat Heroes turns elegance into a deadly weapon\"",
						textPosition = new Vector3 (2.01f, -1.01f, -0.71f),
						textScale =  Vector3.one * 0.011f,
						inDir = new Vector3(0f, -0.01f, 0f),
						showDelay = 0.5f
					},
					 new TextInfo {
						text = "\"An essay on gamefeel\"",
						textPosition = new Vector3 (1.05f, 0.06f, -0.71f),
						textScale =  Vector3.one * 0.02f,
						inDir = new Vector3(0f, -0.01f, 0f),
						showDelay = 4.8f
					},
					 new TextInfo {
						text = "\"This is the best game.\"",
						textPosition = new Vector3 (-0.40f, -2.93f, -0.6f),
						textScale =  Vector3.one * 0.022f,
						inDir = new Vector3(0f, -0.01f, 0f),
						showDelay = 2.5f
					},
					 new TextInfo {
						text = "Will you help us to make it...",
						textPosition = new Vector3 (0f, -1.46f, -0.71f),
						textScale =  Vector3.one * 0.02f,
						inDir = new Vector3(0f, -0.01f, 0f),
						showDelay = 1.5f
					},
					 new TextInfo {
						text = "...even bigger?",
						textPosition = new Vector3 (-0.31f, -1.72f, -3.7f),
						textScale =  Vector3.one * 0.05f,
						inDir = new Vector3(0f, -0.01f, 0f),
						showDelay = 2.8f
					}
				};


				// Attribution lines matched to bigTexts by index; entries 1 and 2 go to
				// transitions 2 and 5 beside bigTexts[1] and bigTexts[2].
				TextInfo []  smallTexts = new TextInfo [] {
					 new TextInfo {
						text = "Kill Screen",
						textPosition = new Vector3 (4.02f, -1.24f, -0.71f),
						textScale =  Vector3.one * 0.008f,
						inDir = new Vector3(0f, -0.01f, 0f),
						showDelay = 2f
					},
					 new TextInfo {
						text = "AnaitGames",
						textPosition = new Vector3 (2.35f, -0.32f, -0.71f),
						textScale =  Vector3.one * 0.014545455f,
						inDir = new Vector3(0f, -0.01f, 0f),
						showDelay = 4.8f
					},
					 new TextInfo {
						text = "Rami Ismail",
						textPosition = new Vector3 (1.31f, -3.33f, -0.6f),
						textScale =  Vector3.one * 0.016f,
						inDir = new Vector3(0f, -0.01f, 0f),
						showDelay = 2.5f
					}
				};


				// Indexed by numeplays when each transition is built: numeplays is 1 for
				// transition1, so it gets colors[1] = Minimal, and transition10 gets colors[10],
				// which is Minimal again.
				PaletteName [] palettes = new PaletteName [] {PaletteName.Imperial, PaletteName.Minimal, PaletteName.Erwin3, PaletteName.Prototype5, PaletteName.The80s, PaletteName.NeonPunk, PaletteName.Tropical, PaletteName.Yumi, PaletteName.Steampunk, PaletteName.Neat, PaletteName.Minimal};
				PaletteName [] colors = palettes;


				// Starting point of the opening pan; firstStuffNode moves from here to x = -2.2, a
				// 5 unit slide to the left.
				var flashesCenter = new Vector3 (2.8f, 0, 6.4f);

				// The opening scene takes its colors from palette 11, not from the palettes array.
				var flashIcon = StyleManager.palettesList [11];

				var scale = Vector3.down;


				// numeplays must be a valid index into both caption arrays here (0 to 2 for
				// smallTexts), because it is only reset to 1 further down.
				var textObject = CreateText (bigTexts[numeplays].text, "word " + numeplays, FontType.CorbertMedium);
				textObject.transform.parent = firstStuffNode;
				textObject.transform.localPosition = bigTexts[numeplays].textPosition;
				textObject.textMesh.anchor = TextAnchor.MiddleCenter;
				textObject.textMesh.fontSize = 180;
				textObject.transform.localScale = bigTexts[numeplays].textScale;
				// Alpha 0 keeps the text invisible until its Show action fades it in.
				textObject.color = new Color(flashIcon.special.r, flashIcon.special.g, flashIcon.special.b, 0f);
				textObject.GenerateFadeMovementShow3(0.6f, 0f, Ease.OutQuad, Ease.OutCubic, bigTexts[numeplays].inDir);

				// Waits 0.5 s on the real clock before the caption fades in; real time and no
				// override keep this delay fixed while replays are slowed.
				var delayedAction = new DelayedAction (textObject.Show(), 0.5f);
				delayedAction.timeMode = TimeMode.Real;
				delayedAction.timeOptionsCanBeOverriden = false;


				var textObject2 = CreateText (smallTexts[numeplays].text, FontType.CorbertMedium);
				textObject2.transform.parent = firstStuffNode;
				textObject2.transform.localPosition = smallTexts[numeplays].textPosition;
				textObject2.textMesh.anchor = TextAnchor.MiddleCenter;
				textObject2.textMesh.fontSize = 180;
				textObject2.transform.localScale = smallTexts[numeplays].textScale;

				textObject2.color = new Color(flashIcon.special.r, flashIcon.special.g, flashIcon.special.b, 0f);
				textObject2.GenerateFadeMovementShow3(0.6f, 0f, Ease.OutQuad, Ease.OutCubic, smallTexts[numeplays].inDir);

				var delayedAction2 = new DelayedAction (textObject2.Show (), 0.5f);
				delayedAction2.timeMode = TimeMode.Real;
				delayedAction2.timeOptionsCanBeOverriden = false;


				// The opening replay starts 5.15 s into its recording and is parented to
				// firstStuffNode so it pans with the captions.
				ReplayScenario replayObject = ReplayScenario.GenerateGameObject (
					new ReplayScenario.ReplayInfo {	levelPath = "waves/trailer/TrailerBigSwappers", replayPath = "/Trailer/TrailerBigSwappers2", startTime = 5.15f	}
				);
				replayObject.name = "replayer";
				replayObject.transform.SetParentAndReset(firstStuffNode);
				// Replays are muted; only the trailer's own audio is heard.
				replayObject.replayGameSet.soundEffectPlayer.volume = 0f;
				replayObject.ApplyPalette (flashIcon);
				// Player 0 is recolored with the palette's player2 color rather than its default
				// color.
				replayObject.playerManager.allPlayers[0].SetColor (flashIcon.player2, false);

				// Moves the opening node over 3.5 s of real time, so the 0.2 time multiplier
				// applied to the replay does not stretch the pan.
				var positionAction = new PositionInterpolation (firstStuffNode, flashesCenter, new Vector3 (-2.2f, 0f, 6.4f), 3.5f, Ease.InOutQuad);
				positionAction.timeMode = TimeMode.Real;
				positionAction.timeOptionsCanBeOverriden = false;

				// Uses smallTexts[0].showDelay, so the attribution fades in 2 s after the opening
				// scene starts.
				var delayedActionCreditsTitle = new DelayedAction (textObject2.Show(), smallTexts[0].showDelay);
				delayedActionCreditsTitle.timeMode 					= TimeMode.Real;
				delayedActionCreditsTitle.timeOptionsCanBeOverriden	= false;



				// All parts of the opening scene start together; the scene lasts as long as its
				// longest part.
				ActionParallelList tutotialTransition = new ActionParallelList();
				tutotialTransition.Add(new ActivateGameObject(replayObject.gameObject, true));
				tutotialTransition.Add(replayObject.PlayAction());
				tutotialTransition.Add(positionAction);
				tutotialTransition.Add(delayedAction);
				tutotialTransition.Add(delayedAction);
				tutotialTransition.Add(delayedActionCreditsTitle);



				// Prewarm runs immediately while the sequence is built, not when the scene plays.
				replayObject.Prewarm ().Execute ();






				// Resets the shared state so transition1 is placed 30 units right of the camera,
				// fades from Imperial, and stops the opening replay through GenerateStopReplay.
				numeplays = 1;
				previousPalette = PaletteName.Imperial;
				previuosReplayObject = replayObject;

				var transition1 = GenerateTransition (
					new ReplayScenario.ReplayInfo {	levelPath = "waves/trailer/TrailerBigMissLas", replayPath = "/Trailer/TrailerBigMissLas2", startTime = 10.2f	},
					new Vector3(-1.63f, 0.28f, 7.5f),
					new Vector3(-0.17f, 0.28f, 7.5f),
					3f, Ease.InOutQuad,
					textInfoDummy, textInfoDummy,
					colors [numeplays],
					true
				);


				// colorPlayerIndex 3 and scenarioOffset 1 shift which palette colors the players
				// and the scenario area use in this scene.
				var transition2 = GenerateTransition (
					new ReplayScenario.ReplayInfo {	levelPath = "waves/trailer/TrailerBigGhostTrace", replayPath = "/Trailer/TrailerBigGhostsTracers2", startTime = 4.8f	},
					new Vector3(-1.05f, 2.22f, 7.4f),
					new Vector3(-1.05f, -1.68f, 9.24f),
					6.2f, Ease.InOutQuad,
					0, bigTexts[1], smallTexts[1],
					colors [numeplays],
					3, 1,
					false
				);


				var transition3 = GenerateTransition (
					new ReplayScenario.ReplayInfo {	levelPath = "waves/trailer/TrailerBigTracers", replayPath = "/Trailer/TrailerBigTracers2", startTime = 4.14f },
					new Vector3(-0.24f, -0.2f, 6.24f),
					new Vector3(-0.24f, -0.5f, 8.66f),
					3f, Ease.InOutQuad,
					0, textInfoDummy, textInfoDummy,
					colors [numeplays],
					0, 3,
					false
				);


				var transition4 = GenerateTransition (
					new ReplayScenario.ReplayInfo {	levelPath = "waves/trailer/TrailerBigFlockers2", replayPath = "/Trailer/TrailerBigFlockers22", startTime = 2.5f	},
					new Vector3(-0.92f, 0.25f, 13.63f),
					new Vector3(0.19f, 2.93f, 14.82f),
					3f, Ease.InOutQuad,
					textInfoDummy, textInfoDummy,
					colors [numeplays],
					true
				);
				// previuosReplayObject now refers to the replay transition4 just created, so this
				// hides that scene's scenario area before it ever plays.
				previuosReplayObject.scenarioArea.gameObject.SetActive(false);



				var transition5 = GenerateTransition (
					new ReplayScenario.ReplayInfo {	levelPath = "waves/trailer/TrailerBigSudden", replayPath = "/Trailer/TrailerBigSudden", startTime = 6.26f	},
					new Vector3(0.69f, 1.24f, 6.34f),
					new Vector3(0.69f, 1.68f, 9.03f),
					5.5f, Ease.InQuad,
					0, bigTexts[2], smallTexts[2],
					colors [numeplays],
					0, 1,
					true
				);
				// Likewise hides the four walls of transition5's replay, which
				// previuosReplayObject now points to.
				previuosReplayObject.scenarioArea.GetWall(0).gameObject.SetActive(false);
				previuosReplayObject.scenarioArea.GetWall(1).gameObject.SetActive(false);
				previuosReplayObject.scenarioArea.GetWall(2).gameObject.SetActive(false);
				previuosReplayObject.scenarioArea.GetWall(3).gameObject.SetActive(false);


				var transition6 = GenerateTransition (
					new ReplayScenario.ReplayInfo {	levelPath = "waves/trailer/TrailerBWFMissile", replayPath = "/Trailer/TrailerBWFMissile2", startTime = 8.33f	},
					new Vector3(-3.58f, -0.5f, 7.56f),
					new Vector3(-1.19f, -0.5f, 7.56f),
					3.2f, Ease.InOutQuad,
					0, textInfoDummy, textInfoDummy,
					colors [numeplays],
					1, 0,
					true
				);
				// Ends any slowdown that OnPlayerDie put on slowMoDummy during the previous scene
				// once this scene runs.
				transition6.Add(new FinishTimeMultiplierAction(slowMoDummy));


				var transition7 = GenerateTransition (
					new ReplayScenario.ReplayInfo {	levelPath = "waves/trailer/TrailerBigMiniMeteo", replayPath = "/Trailer/TrailerBigMiniMeteo2", startTime = 3.78f },
					new Vector3(-2.92f, 1.6f, 12.16f),
					new Vector3(0.18f, 1.6f, 12.16f),
					3f, Ease.InOutQuad,
					0, textInfoDummy, textInfoDummy,
					colors [numeplays],
					0, 1,
					false
				);
				transition7.Add(new FinishTimeMultiplierAction(slowMoDummy));




				var transition8 = GenerateTransition (
					new ReplayScenario.ReplayInfo {	levelPath = "waves/trailer/TrailerBigLaserDie2", replayPath = "/Trailer/TrailerBigLaserDie3", startTime = 12.87f },
					new Vector3(0.01f, -0.42f, 8.28f),
					new Vector3(0.01f, -1.30f, 12.93f),
					3.1f, Ease.InOutQuad,
					bigTexts[3], textInfoDummy,
					colors [numeplays],
					false
				);
				transition8.Add (new FinishTimeMultiplierAction(slowMoDummy));
				// Also ends the slowMoDummy2 multiplier when this scene starts.
				transition8.Add (new FinishTimeMultiplierAction(slowMoDummy2));


				var transition9 = GenerateTransition (
					new ReplayScenario.ReplayInfo {	levelPath = "waves/trailer/TrailerBigSBDie", replayPath = "/Trailer/TrailerBigSBDie", startTime = 24.48f	},
					new Vector3(0.77f, 2.04f, 5.9f),
					new Vector3(0.77f, 2.04f, 7.56f),
					1.15f, Ease.InOutQuad,
					textInfoDummy, textInfoDummy,
					colors [numeplays],
					false
				);
				transition9.Add(new FinishTimeMultiplierAction(slowMoDummy));



				var transition10 = GenerateTransition (
					new ReplayScenario.ReplayInfo {	levelPath = "waves/trailer/TrailerBigBomber", replayPath = "/Trailer/TrailerBigBomber", startTime = 8.14f	},
					new Vector3(4.20f, -3.1f, 9.43f),
					new Vector3(0f, 0f, 38.15f),
					8.2f, Ease.InOutQuad,
					bigTexts[4], textInfoDummy,
					colors [numeplays],
					true
				);
				transition10.Add(new FinishTimeMultiplierAction(slowMoDummy));



				ActionList credits = new ActionList();
				// Slows the opening replay to 0.2 speed before the opening scene begins.
				credits.Add(new MultiplyTimeAction(replayObject.gameObject, 0.2f));
				credits.Add(tutotialTransition);
				credits.Add(transition1);
				credits.Add(transition2);
				credits.Add(transition3);
				credits.Add(transition4);
				credits.Add(transition5);
				// Slow motion on the first death is enabled from transition6 through transition9
				// and switched off before transition10.
				credits.Add(new DelegateAction(StartSlowMoOnDies));
				credits.Add(transition6);
				credits.Add(transition7);
				credits.Add(transition8);
				credits.Add(transition9);
				credits.Add(new DelegateAction(FinishSlowMoOnDies));
				credits.Add(transition10);

				return credits;
			}

			/// <summary>
			/// Short overload: no delay, player color offset 0 and scenario color offset 1.
			/// </summary>
			private ActionParallelList GenerateTransition (ReplayScenario.ReplayInfo replayInfo, Vector3 startPosition, Vector3 endPosition, float time, Ease ease, TextInfo textInfo, TextInfo textSourceInfo, PaletteName paletteName, bool deactivate)
			{
				return GenerateTransition (replayInfo, startPosition, endPosition, time, ease, 0, textInfo, textSourceInfo, paletteName, 0, 1, deactivate);
			}

			/// <summary>
			/// Builds one scene and advances the shared scene state; the returned list is not
			/// started here, and a later call sees this scene as the previous one.
			/// </summary>
			private ActionParallelList GenerateTransition (ReplayScenario.ReplayInfo replayInfo, Vector3 startPosition, Vector3 endPosition, float time, Ease ease, float delay, TextInfo textInfo, TextInfo textSourceInfo,  PaletteName paletteName, int colorPlayerIndex, int scenarioOffset, bool deactivate)
			{

				// Each scene gets its own node under the main camera, holding its captions and
				// replay, so the pan moves them all together.
				GameObject transform = new GameObject ();
				transform.transform.SetParentAndReset (Camera.main.transform);
				// Scenes sit 30 units apart along x, for example 30 for transition1 and 60 for
				// transition2, so their replays do not overlap.
				transform.transform.localPosition = Vector3.right * (numeplays * 30f);

				// The PaletteName value is cast to an index into StyleManager.palettesList.
				var fadeColor = StyleManager.palettesList [(int)paletteName];

				var textObject = CreateText (textInfo.text, "text " + numeplays, FontType.CorbertMedium);
				textObject.transform.parent = transform.transform;
				textObject.transform.localPosition = textInfo.textPosition;
				textObject.textMesh.anchor = TextAnchor.MiddleCenter;
				textObject.textMesh.fontSize = 180;
				textObject.transform.localScale = textInfo.textScale;
				textObject.color = new Color(fadeColor.special.r, fadeColor.special.g, fadeColor.special.b, 0f);
				// Unlike the source text, the caption is also given a second direction,
				// Vector3.down, and a 0.4 value.
				textObject.GenerateFadeMovementShow3(0.6f, 0.4f, Ease.OutQuad, Ease.OutCubic, textInfo.inDir, Vector3.down);
				DelayedAction showAction = new DelayedAction (textObject.Show(), textInfo.showDelay);
				showAction.timeMode = TimeMode.Real;
				showAction.timeOptionsCanBeOverriden = false;


				var textObject2 = CreateText (textSourceInfo.text, "source " + numeplays, FontType.CorbertMedium);
				textObject2.transform.parent = transform.transform;
				textObject2.transform.localPosition = textSourceInfo.textPosition;
				textObject2.textMesh.anchor = TextAnchor.MiddleCenter;
				textObject2.textMesh.fontSize = 180;
				textObject2.transform.localScale = textSourceInfo.textScale;
				textObject2.color = new Color(fadeColor.special.r, fadeColor.special.g, fadeColor.special.b, 0f);
				textObject2.GenerateFadeMovementShow3(0.6f, 0f, Ease.OutQuad, Ease.OutCubic, textSourceInfo.inDir);
				DelayedAction showAction2 = new DelayedAction (textObject2.Show (), textSourceInfo.showDelay);
				showAction2.timeMode = TimeMode.Real;
				showAction2.timeOptionsCanBeOverriden = false;


				ReplayScenario replayObject = ReplayScenario.GenerateGameObject (
					replayInfo
				);
				// The numeplays suffix gives each scene's replay a distinct name.
				replayObject.name = "replayer " + numeplays;
				replayObject.transform.SetParentAndReset(transform.transform);
				replayObject.replayGameSet.soundEffectPlayer.volume = 0f;

				// colorPlayerIndex offsets which palette color the players take.
				replayObject.playerManager.colorPaletteIndexOffset = colorPlayerIndex;


				replayObject.scenarioArea.colorOffset = scenarioOffset;

				replayObject.ApplyPalette (fadeColor);


				// When deactivate is true, the node is queued for hiding when resetFlashes runs;
				// it stays active until then.
				if (deactivate) {
					resetFlashes.Add (new ActivateGameObject(transform.gameObject, false));
				}
				var positionAction = new PositionInterpolation (transform.transform, startPosition, endPosition, time, ease);

				positionAction.timeMode = TimeMode.Real;
				positionAction.timeOptionsCanBeOverriden = false;

				var changeColorPalette = ChangeColorPaletteAction.Get ();
				changeColorPalette.timeMode = TimeMode.Real;
				changeColorPalette.timeOptionsCanBeOverriden = false;
				// Fades the background from the previous scene's palette to this one;
				// previousPalette is read here before it is updated below.
				SwapBackgroundColor swapBackgroundColor = new SwapBackgroundColor ();
				swapBackgroundColor.timeOptionsCanBeOverriden	= false;
				swapBackgroundColor.timeMode					= TimeMode.Real;
				swapBackgroundColor.paletteA = StyleManager.palettesList [(int)previousPalette];
				swapBackgroundColor.paletteB = fadeColor;


				// Delays the pan by delay seconds of real time; with 0 the pan starts with the
				// scene.
				DelayedAction delayedAction = new DelayedAction (positionAction, delay);
				delayedAction.timeMode 						= TimeMode.Real;
				delayedAction.timeOptionsCanBeOverriden 	= false;


				// Everything in this list starts together when the scene begins, including
				// OnSceneStarts, which resets the per-scene death count.
				ActionParallelList tutotialTransition = new ActionParallelList();
				tutotialTransition.Add(new DelegateAction(OnSceneStarts));
				tutotialTransition.Add(new ReplayScenario.ApplyPaletteAction(replayObject, fadeColor));

				tutotialTransition.Add(swapBackgroundColor);
				// Called before previuosReplayObject is replaced below, so the actions it builds
				// target the previous scene's replay.
				tutotialTransition.Add(GenerateStopReplay());
				tutotialTransition.Add(new ActivateGameObject(transform, true));

				// With a delay, the node is snapped to the start position first so it does not sit
				// elsewhere while waiting for the pan.
				if (delay != 0)
				{
					tutotialTransition.Add(new SetPositionAction (transform.transform, startPosition));
				}

				tutotialTransition.Add(replayObject.PlayAction());
				tutotialTransition.Add(delayedAction);
				tutotialTransition.Add(showAction);
				tutotialTransition.Add(showAction2);



				// Updates the shared state last, so everything above still saw the previous
				// scene's values.
				numeplays++;
				previousPalette = paletteName;
				previuosReplayObject = replayObject;


				// Prewarm runs immediately at build time, like the opening replay's.
				replayObject.Prewarm().Execute();

				return tutotialTransition;
			}
			/// <summary>
			/// Builds a sequence that moves the previous scene's node far to the left, deactivates
			/// it and stops its replay. It reads numeplays and previuosReplayObject when built, not
			/// when run.
			/// </summary>
			private Action GenerateStopReplay ()
			{
				ActionList actionList = new ActionList();
				// For example, with numeplays at 2 the previous node moves to x = -40.
				actionList.Add(new SetPositionAction (previuosReplayObject.transform.parent, Vector3.left * 20.0f * numeplays));
				actionList.Add(new ActivateGameObject(previuosReplayObject.transform.parent.gameObject, false));
				actionList.Add(new ActivateGameObject(previuosReplayObject.transform.parent.gameObject, false));
				actionList.Add(previuosReplayObject.StopAction());
				return actionList;
			}


			/// <summary>
			/// Called through a DelegateAction placed between scenes so slow motion only applies to
			/// the scenes after it.
			/// </summary>
			private void StartSlowMoOnDies ()
			{
				slowMoOnDie = true;
			}
			private void FinishSlowMoOnDies ()
			{
				slowMoOnDie = false;
			}
			/// <summary>
			/// Death handler: counts deaths per scene and, while slowMoOnDie is set, slows time
			/// only on the scene's first death.
			/// </summary>
			private void OnPlayerDie (lemon.Event gameEvent)
			{
				if (slowMoOnDie)
				{
					// Scene 7 gets a mild slowdown to 0.78 speed; every other scene nearly freezes
					// at 0.02.
					float time = numScene == 7 ? 0.78f : 0.02f;
					if (numSceneDies == 0)
					{
						TimeManager.Get().MultiplyTime (slowMoDummy, time);
					}
				}
				// Counted whether or not slow motion is on; OnSceneStarts resets the count to 0.
				numSceneDies++;
			}



			/// <summary>
			/// Builds the closing scene: a replay that does not move, a logo effect on its player,
			/// and text and icons shown at increasing delays inside one parallel list.
			/// </summary>
			private Action GenerateCreditsAction ()
			{
				// Palette 27 colors the closing scene; targetColor is its special color at alpha 0
				// so items fade in from transparent.
				Palette fadeColor = StyleManager.palettesList [27];
				Color targetColor = new Color (fadeColor.special.r, fadeColor.special.g, fadeColor.special.b, 0f);
				SwapBackgroundColor dsp = new SwapBackgroundColor ();
				dsp.timeOptionsCanBeOverriden	= false;
				dsp.timeMode					= TimeMode.Real;
				dsp.paletteA 		= StyleManager.palettesList [(int)(previousPalette)];
				dsp.paletteB					= fadeColor;


				// Start and end positions are equal, so the camera holds still for the 8.1 s
				// scene.
				var transition6 = GenerateTransition (
					new ReplayScenario.ReplayInfo {	levelPath = "waves/trailer/Empty", replayPath = "/Trailer/EmptyLogo", startTime = 1.53f	},
					new Vector3(2.5f, -0.7f, 19.67f),
					new Vector3(2.5f, -0.7f, 19.67f),
					8.1f, Ease.InOutQuad,
					textInfoDummy, textInfoDummy,
					PaletteName.Black,
					true
				);
				transition6.Add(new FinishTimeMultiplierAction(slowMoDummy));

				// previuosReplayObject is now the replay this closing scene just created, so these
				// settings apply to its first player.
				previuosReplayObject.playerManager.allPlayers[0].c_playerMovement.spawnCircles = false;

				previuosReplayObject.playerManager.allPlayers[0].m_hackGodMode = true;

				// The anchor is parented to the replay, so the logo effect follows it at this
				// offset.
				GameObject anchor = new GameObject("logoAnchor");
				anchor.transform.parent = previuosReplayObject.transform;
				anchor.transform.localPosition = new Vector3(-0.28f, 1.505f, 0);
				// The logo uses the fixed targetColor instead of the current palette color.
				LogoEffect logo = new LogoEffect(previuosReplayObject.playerManager.allPlayers[0], false);
				logo.m_anchor = anchor.transform;
				logo.color = targetColor;
				logo.useCurrentPaletteColor = false;
				logo.timeFactor = 0.07f;


				// Vector3 is a struct, so later reassigning directionFirstText does not change the
				// directions already passed to the texts.
				Vector3 directionFirstText = Vector3.up * 0.1f;
				Vector3 directionSecondText = Vector3.up * 0.1f;
				float fadeTime = 1.2f;


				bool showWitdh = false;
				bool showWitdhUbuntu = true;

				TextObject text1 = CreateText ("Early Access", FontType.CorbertMedium);
				text1.transform.localPosition = new Vector3 (0, -0.41f, 0f);
				text1.textMesh.anchor = TextAnchor.MiddleCenter;
				text1.textMesh.fontSize = 100;
				text1.transform.localScale = Vector3.one * 0.04f;
				text1.color = targetColor;
				text1.GenerateFadeMovementShow3(fadeTime, 0.4f, Ease.OutQuad, Ease.OutQuad, directionFirstText, directionSecondText);


				TextObject text2 = CreateText ("September 8 - 2016", FontType.CorbertMedium);
				text2.transform.localPosition = new Vector3 (0, -1.32f, 0f);
				text2.textMesh.anchor = TextAnchor.MiddleCenter;
				text2.textMesh.fontSize = 100;
				text2.transform.localScale = Vector3.one * 0.034f;
				text2.color = new Color(fadeColor.attack.r, fadeColor.attack.g, fadeColor.attack.b, 0f);
				text2.GenerateFadeMovementShow3(fadeTime, 0.4f, Ease.OutQuad, Ease.OutQuad, directionFirstText, directionSecondText);


				if (showWitdh)
				{
					text1.transform.localPosition = new Vector3 (-1f, -0.78f, 0f);
					text1.textMesh.anchor = TextAnchor.LowerRight;

					text2.transform.localPosition = new Vector3 (1.41f, -0.78f, 0f);
					text2.textMesh.anchor = TextAnchor.LowerRight;
				}

				// With showWitdhUbuntu set to true, this replaces the centered positions and
				// anchors above with side-by-side positions anchored at lower right.
				if (showWitdhUbuntu)
				{
					text1.transform.localPosition = new Vector3 (-1.6f, -0.78f, 0f);
					text1.textMesh.anchor = TextAnchor.LowerRight;

					text2.transform.localPosition = new Vector3 (1.56f, -0.75f, 0f);
					text2.textMesh.anchor = TextAnchor.LowerRight;
				}


				// A smaller upward motion is used for the four icons created below.
				directionFirstText = Vector3.up * 0.06f;



				// The four icons sit at z = -5 in a row 0.4 to 0.41 units apart.
				var linuxLogo = TextureFrame.GenerateGameObject ("NotGameStuff/promotion/Trailer/steam_white");
				linuxLogo.transform.localPosition = new Vector3 (-0.6f, -0.54f, -5f);
				linuxLogo.transform.localScale = Vector3.one * 0.2f;
				linuxLogo.GenerateFadeMovementShow3 (0.4f, 0.2f, Ease.OutQuad, Ease.Explosion, directionFirstText);
				linuxLogo.color = targetColor;


				var widogsLogo = TextureFrame.GenerateGameObject ("NotGameStuff/promotion/Trailer/windowsLogo_white");
				widogsLogo.transform.localPosition = new Vector3 (-0.2f, -0.54f, -5f);
				widogsLogo.transform.localScale = Vector3.one * 0.18f;
				widogsLogo.GenerateFadeMovementShow3 (0.4f, 0.2f, Ease.OutQuad, Ease.OutQuad, directionFirstText);
				widogsLogo.color = targetColor;


				var osLogo = TextureFrame.GenerateGameObject ("NotGameStuff/promotion/Trailer/OsxMavericksLogo_black");
				osLogo.transform.localPosition = new Vector3 (0.21f, -0.54f, -5f);
				osLogo.transform.localScale = Vector3.one * 0.2f;
				osLogo.GenerateFadeMovementShow3 (0.4f, 0.2f, Ease.OutQuad, Ease.OutQuad, directionFirstText);
				// This icon uses white at alpha 0 rather than targetColor.
				osLogo.color = new UnityEngine.Color(1f, 1f, 1f, 0f);


				var ubuntuLogo = TextureFrame.GenerateGameObject ("NotGameStuff/promotion/Trailer/ubuntuLogo_white");
				ubuntuLogo.transform.localPosition = new Vector3 (0.62f, -0.54f, -5f);
				ubuntuLogo.GenerateFadeMovementShow3 (0.5f, 0.2f, Ease.OutQuad, Ease.OutQuad, directionFirstText);
				ubuntuLogo.transform.localScale = Vector3.one * 0.2f;
				ubuntuLogo.color = targetColor;


				// Delays add up: logo at 0.04 s, time multiplier at 0.42, first text at 1.72,
				// second at 2.42, icons at 3.42, 3.62, 3.82 and 4.02.
				float t = 0f;


				// Real time with no override keeps these offsets fixed when the 0.7 multiplier is
				// applied.
				ActionParallelList credits = new ActionParallelList ();
				credits.timeOptionsCanBeOverriden	= false;
				credits.timeMode					= TimeMode.Real;
				credits.AddWithDelay(transition6, t);

				t += 0.04f;
				credits.AddWithDelay(logo, t);



				t += 0.38f;
				// Multiplies time by 0.7 on a new empty GameObject.
				credits.AddWithDelay(new MultiplyTimeAction(new GameObject(), 0.7f), t);

				t += 1.3f;
				credits.AddWithDelay(text1.Show(), t);

				t += 0.7f;
				credits.AddWithDelay(text2.Show(), t);

				t += 1f;
				credits.AddWithDelay(linuxLogo.Show (), t);

				t += 0.2f;
				credits.AddWithDelay(widogsLogo.Show(), t);

				t += 0.2f;
				credits.AddWithDelay(osLogo.Show(), t);

				t += 0.2f;
				credits.AddWithDelay(ubuntuLogo.Show(), t);

				return credits;
			}

			/// <summary>
			/// Runs at the start of each transition, resetting the death count used by OnPlayerDie
			/// and advancing the scene number.
			/// </summary>
			private void OnSceneStarts ()
			{
				numSceneDies = 0;
				numScene++;
			}
			private void HackStuffTitle ()
			{

				// Switches the title to its text label mode and moves the label to a fixed world
				// position.
				title.SetMode (FlatHeroesTitle.Mode.TextLabel);

				title.textLabel.transform.position = new Vector3 (1.327003f, -2.71f, -0.1147036f);
			}

			private void HackStuff ()
			{

				// Sets the camera 9.55 units back both through CameraManager and directly on the
				// main camera's z.
				Vector3 camPos = Vector3.back * 9.55f;



				CameraManager.Get().SetCameraPosition (camPos);

				Camera.main.transform.position = new Vector3 (Camera.main.transform.position.x, Camera.main.transform.position.y, -9.55f);


				//Volume of music and effects and gravity
				MusicManager.Get ().userVolume = 0;
				// Mutes music and effects and turns gravity off.
				SoundEffectPlayer.main.volume = 0f;
				Physics.gravity = Vector3.zero;


				//Delay between players
				float playerSize = 0.6f;
				// Players are spaced 0.6 apart starting at -0.9: x = -0.9, -0.3, 0.3, 0.9 for four
				// players, all at y = 7.147.
				float delay = playerSize * -1.5f;

				float height = 9.147f;
				float offset = 0;

				ScenarioArea scenarioArea = Game.Get ().GetScenarioArea();

				// Hides the renderers of the four walls.
				scenarioArea.GetWall (0).ActivateRenderer(false);
				scenarioArea.GetWall (1).ActivateRenderer(false);
				scenarioArea.GetWall (2).ActivateRenderer(false);
				scenarioArea.GetWall (3).ActivateRenderer(false);


				// Each player is placed in the row, given no rotation, frozen and switched to icon
				// mode.
				for (int i = 0; i < PlayerManager.numPlayers; i++) {
					PlayerManager.main.allPlayers [i].transform.position = new Vector3 (delay, height, offset) + Vector3.down * 2;
					PlayerManager.main.allPlayers [i].transform.rotation = Quaternion.identity;
					PlayerManager.main.allPlayers [i].Freeze ();
					PlayerManager.main.allPlayers [i].SetMode (PlayerStats.Mode.Icon);
					delay += playerSize;
				}
			}

			private void HackStuff2 ()
			{
				Vector3 itemPosition = Vector3.up * 0.248f;
				// The scenario area, players and enemies move up by the same 0.248 so they stay
				// aligned with each other.
				Game.Get ().GetScenarioArea().transform.position = itemPosition;
				PlayerManager.main.transform.position = itemPosition;
				EnemyManager.main.transform.position = itemPosition;

			}




			private void PlayIntroClip()
			{
				// Plays the intro clip through introClipAudioSource.
				introClipAudioSource.Play();
			}



			private void HackStuff3 ()
			{
				
				// Hides the title's winnerSquare immediately.
				title.winnerSquare.Hide ().Execute ();

			}

			/// <summary>
			/// Sets up the game mode before base.OnStart, so these settings are already in place
			/// when the base start runs: fixed scenario, no add-on icons, quick restart, no HUD,
			/// co-op without shields.
			/// </summary>
			protected override void OnStart ()
			{
				GameMode.current.randomScenario = false;

				//Desactivate add-ons icons in the title menu
				Game.Get ().showAddOnIcons = false;

				Game.Get ().quickStart = true;

				Game.Get ().showHud = false;

				Game.Get ().startMode = Game.StartMode.Restart;

				Game.Get ().SetMode (Game.Mode.Coop);

				Game.coopWaves.shieldMode = Shield.Mode.NoShield;

				base.OnStart ();
			}
		}
	}
}
