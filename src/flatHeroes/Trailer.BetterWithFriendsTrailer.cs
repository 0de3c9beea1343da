/*
 * Builds two trailer pieces out of chained actions. The first is a texture that breaks into
 * Voronoi chunks when an attack circle fires. The second is the "better with friends" sequence:
 * its constructor stages the scene, makes the intro words, a five-stage step counter, the title
 * and the player entrances, and schedules them on one parallel timeline by absolute delays. Step
 * generators such as GeneratePickAHeroAction return composite actions that go, in order, into one
 * list scheduled after the intro text is hidden. Shared fields (textParent, stepsCircle,
 * updateCountDownAction) are set by the constructor before it calls those generators, which read
 * them.
 */
using UnityEngine;

using lemon;
using lemon.flat;

namespace flatHeroes
{
	public partial class Trailer : ActionList
	{
		private partial class NeatTrailer : ActionParallelList
		{
			private partial class BreakableTextureItem : TextureItem
			{
				/// <summary>
				/// Splits the texture's quad into numPieces Voronoi chunks (relaxIterations is
				/// handed to the splitter) and prepares a one-shot explosion, then hides the intact
				/// quad so only the chunks remain visible. Break is subscribed to the static
				/// AttackCircle.onTrigger event, so every trigger of that event executes the
				/// explosion again.
				/// </summary>
				public BreakableTextureItem(string texturePath, int numPieces, int relaxIterations, float scale, float time) : base(texturePath, scale, time)
				{
					m_splitter = textureFrame.quadObject.AddComponent<VoronoiSplitter>();
					m_splitter.Init(textureFrame.quadObject, numPieces, relaxIterations, VoronoiSplitter.PointsComposition.linear, 2);
					// Putting the splitter's chunk root under this item's object makes the chunks
					// follow the item's transform and be destroyed along with it.
					m_splitter.parent.transform.parent = gameObject.transform;

					// Prepare explosion animation.
					m_explodeOriginAction = new ChunksExplodeOriginAction(m_splitter, Vector3.zero, 0);
					m_explodeOriginAction.randomSizes = true;
					m_explosion = new ActionParallelList();
					m_explosion.Add(m_explodeOriginAction);
					// Delays count from the start of the explosion: at 0.03 s a time multiplier of
					// 0.01 is applied to the item's object, and at 0.08 s that multiplier is
					// finished.
					m_explosion.AddWithDelay(new MultiplyTimeAction(gameObject, 0.01f), 0.03f);
					m_explosion.AddWithDelay(new FinishTimeMultiplierAction(gameObject), 0.08f);
					// From 0.01 s the chunks scale toward 0.1 x 0.1 with an InCubic ease.
					m_explosion.AddWithDelay(m_splitter.GenerateScaleInterpolation(new Vector3(0.1f, 0.1f, 1f), 0, 0, 0.5f, 0.6f, Ease.InCubic), 0.01f);

					textureFrame.quadObject.SetActive(false);

					AttackCircle.onTrigger.Subscribe(Break);
				}

				/// <summary>
				/// Takes entry 0 of the active-player list, so at least one player must be active
				/// whenever the attack circle fires. The caller argument is ignored.
				/// </summary>
				public void Break(lemon.Event caller)
				{
					PlayerStats player = Game.playerManager.GenerateActivePlayersList()[0];
					m_explodeOriginAction.Set(player.transform.position, 30);

					m_explosion.Execute();
				}
			}
		}

		private partial class BetterWithFriendsTrailer : ActionParallelList
		{
			private int currentStep = 1;
			float pickupAppear;

			/// <summary>
			/// Five-stage counter shown beside the "in 5 steps" words. It is created in the
			/// constructor and moved again by the pick-a-hero step.
			/// </summary>
			private CountDownCircle stepsCircle;
			/// <summary>
			/// Wraps stepsCircle.UpdateCountDown once. It is kept in a field so step generators can
			/// add it to their lists to advance the counter.
			/// </summary>
			WrapAction updateCountDownAction;

			int m_preloadedDataIndex;

			/// <summary>
			/// Set by GeneratePickAHeroAction: player 2 is the one the selection wave lands on.
			/// </summary>
			PlayerStats selectedPlayer;
			/// <summary>
			/// The arrow instance and the position it was placed at, both recorded when the
			/// pick-a-hero step is built.
			/// </summary>
			Triangle selectedArrow;
			Vector3 selectedArrowTargetPos;

			bool moveArrow = true;

			/// <summary>
			/// Root of every word group, scaled to 0.55. Moving it shifts all groups at once, which
			/// the pick-a-hero step does.
			/// </summary>
			Transform textParent;
			FlatHeroesTitle title;

			ReplaysCarrousel m_replaysCarrousel;

			Transform m_pizzaAndFriendsParent;

			Transform m_powHandler;

			ActionParallelList hideSurviveAsManyLevels;
			ActionParallelList hidePauseGameText;
			ActionParallelList hideGetSomePizza;

			ActionParallelList m_cleanUpPizzaStuff;

			ActionParallelList m_pauseEffect;
			ActionParallelList m_unpauseEffect;

			PositionInterpolationRelative m_moveOutPauseBar;
			PositionInterpolationRelative m_moveInPauseBar;

			ActionParallelList m_playersJoinIn;

			public bool suddenGif = true;

			CoopClearScreen coopClearScreen;

			int playerIndex;

			/// <summary>
			/// Builds the whole opening. Scene and game-mode changes happen immediately; everything
			/// visible is queued on this parallel list with delays measured from its start.
			/// </summary>
			public BetterWithFriendsTrailer()
			{
				GameObject go = new GameObject();
				AudioSource source = go.AddComponent<AudioSource>();
				// Resources.Load with "as AudioClip" gives null when no clip exists at that path
				// under a Resources folder, leaving the source silent.
				AudioClip clip = Resources.Load("NotGameStuff/promotion/trailer/FH_trailer_audio") as AudioClip;
				source.clip = clip;

				// FindObjectOfType returns null when the scene holds no ScenarioArea, and the next
				// lines would then throw. A ScenarioArea must exist before construction.
				ScenarioArea scenarioArea = UnityEngine.Object.FindObjectOfType<ScenarioArea>();
				BackgroundFill.Get().mode = BackgroundFill.Mode.Innactive;
				scenarioArea.fitCamera = false;
				scenarioArea.c_scenarioPlatforms.PreCreatePlatforms(true);
				Game.Get().SetMode(Game.Mode.Coop);

				EnemyManager.main.block = false;


				textParent = new GameObject("text parent").transform;
				textParent.position = new Vector3(0, 0.30999997f, 1.12f);
				textParent.localScale = Vector3.one * 0.55f;

				float time = 0;

				float textShowTime = 0.6f;
				// Each intro word rises from 0.3 below to 0.3 above its rest position while fading
				// in over 0.6 s.
				Vector3 initialTextPos = Vector3.down * 0.3f;
				Vector3 finalTextPos = Vector3.up * 0.3f;

				//how to play
				Transform howToPlayParent = new GameObject("howToPlayParent").transform;
				howToPlayParent.parent = textParent;
				howToPlayParent.ResetLocal();
				howToPlayParent.transform.localPosition = new Vector3(-4.29f, 1.54f, 5.64f);
				// The first word of a group sets parent, anchor, font size 100 and scale 0.075.
				// The words after it only get a local x offset once CopyTextProperties has run,
				// which spaces them along the line.
				TextObject how = CreateText("How", FontType.CorbertRegular);
				how.transform.parent = howToPlayParent;
				how.transform.localPosition = new Vector3(0f, 0.644f, 0f);
				how.textMesh.anchor = TextAnchor.MiddleLeft;
				how.textMesh.fontSize = 100;
				how.transform.localScale = Vector3.one * 0.25f * 0.3f;
				how.GenerateFadeMovementShow(textShowTime, 0.4f, Ease.OutCubic, Ease.OutCubic, initialTextPos, finalTextPos);

				TextObject to = CreateText("to", FontType.CorbertRegular);
				CopyTextProperties(how, to);
				to.transform.localPosition = new Vector3(1.887f, 0.644f, 0f);
				to.GenerateFadeMovementShow(textShowTime, 0.4f, Ease.OutCubic, Ease.OutCubic, initialTextPos, finalTextPos);
				TextObject play = CreateText("play", FontType.CorbertRegular);
				CopyTextProperties(how, play);
				play.transform.localPosition = new Vector3(2.894f, 0.644f, 0f);
				play.GenerateFadeMovementShow(textShowTime, 0.4f, Ease.OutCubic, Ease.OutCubic, initialTextPos, finalTextPos);

				//in 5 steps
				Transform in5StepsParent = new GameObject("in5StepsParent").transform;
				in5StepsParent.parent = textParent;
				in5StepsParent.ResetLocal();
				in5StepsParent.transform.localPosition = new Vector3(0.38f, -7.46f, -4.32f);
				TextObject s = CreateText("in", FontType.CorbertRegular);
				s.transform.parent = in5StepsParent;
				s.transform.localPosition = new Vector3(0f, 0.644f, 0f);
				s.textMesh.anchor = TextAnchor.MiddleLeft;
				s.textMesh.fontSize = 100;
				s.transform.localScale = Vector3.one * 0.25f * 0.3f;
				s.GenerateFadeMovementShow(textShowTime, 0.4f, Ease.OutCubic, Ease.OutCubic, initialTextPos, finalTextPos);

				TextObject five = CreateText("5", FontType.CorbertRegular);
				CopyTextProperties(s, five);
				five.transform.localPosition = new Vector3(1.078f, 0.644f, 0f);
				five.GenerateFadeMovementShow(textShowTime, 0.4f, Ease.OutCubic, Ease.OutCubic, initialTextPos, finalTextPos);

				TextObject t = CreateText("steps", FontType.CorbertRegular);
				CopyTextProperties(s, t);
				t.transform.localPosition = new Vector3(1.951f, 0.644f, 0f);
				t.GenerateFadeMovementShow(textShowTime, 0.4f, Ease.OutCubic, Ease.OutCubic, initialTextPos, finalTextPos);

				// Five stages, matching the five steps named in the text.
				stepsCircle = CountDownCircle.GenerateObject();
				stepsCircle.name = "Steps Circle";
				stepsCircle.borderMode = CountDownCircle.BorderMode.ToEmpty;
				stepsCircle.transform.position = new Vector3(0.9147f, -1.5129f, 3.694f);
				stepsCircle.transform.localScale = Vector3.one * 6f;
				stepsCircle.SetColor(StyleManager.Get().GetSpecialColor());
				stepsCircle.SetNumStages(5);
				stepsCircle.UpdateForegroundText();

				updateCountDownAction = new WrapAction(stepsCircle.UpdateCountDown());

				stepsCircle.borderCircle.gameObject.SetActive(true);
				ActionParallelList redSquareAction = new ActionParallelList();
				redSquareAction.Add(stepsCircle.Show());
				// Runs together with the circle's Show: its border fills to 0.31
				// counter-clockwise.
				redSquareAction.Add(new Circle.FillCircleAction(stepsCircle.borderCircle, 0.31f, RotationDirection.CounterClockWise));

				ActionParallelList hideHowToPlayText = new ActionParallelList();
				hideHowToPlayText.Add(how.Hide());
				hideHowToPlayText.Add(to.Hide());
				hideHowToPlayText.Add(play.Hide());

				ActionParallelList hideIn5StepsText = new ActionParallelList();
				hideIn5StepsText.Add(s.Hide());
				hideIn5StepsText.Add(t.Hide());

				m_powHandler = new GameObject("pow handler").transform;
				m_powHandler.localPosition = new Vector3(-17, 25.41f, -128f);

				PlacePlayersOnCenter placePlayers = new PlacePlayersOnCenter();
				placePlayers.overrideSpaceBetweenPlayers = 1.65f;
				placePlayers.moveTime = 0.2f;

				ActionParallelList moveCharactersIn = new ActionParallelList();
				time = 0;
				float timeMovingIn = 0.12f;
				float timeInitial = 0.6f;
				float timeFinal = 0.6f;
				float distBetweenChars = 0.87f;
				// Players start 1.5 spacings left of centre at y -0.32. With four players and 0.87
				// spacing, the final x values are -1.305, -0.435, 0.435 and 1.305. Each player
				// rises from 2 units below its slot.
				Vector3 initialPos = distBetweenChars * -1.5f * Vector3.right + Vector3.down * 0.32f + Vector3.back * 0f;
				for (int i = 0; i < PlayerManager.numPlayers; ++i)
				{
					Vector3 finalPos = initialPos;
					Vector3 initialPosT = finalPos + Vector3.down * 2f;
					initialPos += distBetweenChars * Vector3.right;

					// timeInitial and timeFinal are both 0.6, so the lerp gives 0.6 s for every
					// player. Starts are staggered by 0.12 s: 0, 0.12, 0.24, 0.36 for four
					// players.
					float auxInd = (float)i / (PlayerManager.numPlayers - 1);
					float intTime = Mathf.Lerp(timeInitial, timeFinal, auxInd);

					moveCharactersIn.AddWithDelay(new PositionInterpolation(PlayerManager.main.allPlayers[i].transform, initialPosT, finalPos, intTime, Ease.OutBackSuperSuperLight), time);
					time += timeMovingIn;
				}

				// The title is parked at y -5 with its winner square already shown. showTitle
				// later moves it from -2.5 to 0.26 over 0.6 s.
				title = FlatHeroesTitle.GenerateGameObject(StyleManager.titleStyle, false);
				title.transform.localScale = Vector3.one * 3f;
				title.winnerSquare.SetScale(1f);
				title.winnerSquare.Show().Execute();
				title.transform.position = Vector3.down * 5f;
				title.labelPositionOffset = new Vector3(0.56f, -0.31f, 0);
				title.textLabel.m_pointToBox.SetMaterial(new Material(ShaderUtils.transparentDiffuse));
				// Indexing allPlayers[3] requires at least four players.
				title.objectToDodge = PlayerManager.main.allPlayers[3].transform;
				title.dodgeRadius = 0.225f;
				title.labelFollowFactor = 16.4f;

				ActionParallelList showTitle = new ActionParallelList();
				showTitle.Add(new PositionInterpolation(title.transform, Vector3.down * 2.5f, Vector3.up * 0.26f, 0.6f, Ease.OutQuad));
				showTitle.Add(title.Show());
				// Player entrances begin 0.5 s after the title starts rising.
				showTitle.AddWithDelay(moveCharactersIn, 0.5f);

				ActionParallelList onTitleShowFinished = new ActionParallelList();
				onTitleShowFinished.Add(new DelegateAction(HackStuffTitle));
				onTitleShowFinished.AddWithDelay(title.textLabel.SetState(MenuLabel.State.Expanded), 0.2f);



				// Executed at construction time, not queued, so the game is already in the InGame
				// state before any scheduled action runs.
				new Game.SetStateAction(Game.State.InGame).Execute();

				time = 0;

				// time is a running cursor of absolute offsets. Traced: placePlayers and StartGame
				// at 0, HackStuff 2, sound 2.87, "How" 3.0, "to" 3.12, "play" 3.24, title 3.96,
				// label expand 4.46, "in" 5.36, circle 5.48, "steps" 5.62, intro hides at 6.42 and
				// 6.54, step list at 6.66.
				Add(placePlayers);

				AddWithDelay(Game.Get().StartGame(), time);
				time += 2;

				AddWithDelay(new DelegateAction(HackStuff), time);

				time += 0.9f;

				// Subtracting 0.03 from the 2.9 mark starts the audio at 2.87 s, 0.13 s before
				// "How" appears.
				AddWithDelay(new SoundPlayAction(source), time - 0.03f);
				time += 0.1f;


				AddWithDelay(how.Show(), time);
				time += 0.12f;
				AddWithDelay(to.Show(), time);
				time += 0.12f;
				AddWithDelay(play.Show(), time);
				time += 0.52f;
				time += 0.2f;
				AddWithDelay(showTitle, time);
				time += 0.5f;
				AddWithDelay(onTitleShowFinished, time);
				time += 0.9f;
				AddWithDelay(s.Show(), time);
				time += 0.12f;
				AddWithDelay(redSquareAction, time);
				time += 0.14f;
				AddWithDelay(t.Show(), time);
				time += 0.8f;
				AddWithDelay(hideHowToPlayText, time);
				time += 0.12f;
				AddWithDelay(hideIn5StepsText, time);
				time += 0.12f;

				// Steps are added in order: pick a hero, survive, a 0.08 s wait, pause, pizza,
				// beat them up.
				ActionList surviveAsManyLevelsAction = new ActionList();
				GeneratePickAHeroAction();
				surviveAsManyLevelsAction.Add(GeneratePickAHeroAction());
				surviveAsManyLevelsAction.Add(GenerateSurviveAction());
				surviveAsManyLevelsAction.Add(new WaitAction(0.08f));
				surviveAsManyLevelsAction.Add(GeneratePauseTheGameAction());
				surviveAsManyLevelsAction.Add(GeneratePizzaAction());
				surviveAsManyLevelsAction.Add(GenerateBeatThemUpAction());

				AddWithDelay(surviveAsManyLevelsAction, time);
			}

			/// <summary>
			/// Builds the first step and its objects at call time: "Pick a hero" words, the arrow
			/// and the selection wave. It also sets selectedPlayer, selectedArrow and
			/// selectedArrowTargetPos, and reads textParent, stepsCircle, updateCountDownAction and
			/// title. The constructor must therefore have created those first.
			/// </summary>
			private Action GeneratePickAHeroAction()
			{
				// These words slide in from 0.6 to the left and settle 0.3 below their rest
				// position, with a 0.4 s show and a 0.2 s hide.
				Vector3 initialTextPos = Vector3.left * 0.6f;
				Vector3 finalTextPos = Vector3.down * 0.3f;

				float timeShowIn = 0.4f;
				float timeShowOut = 0.2f;

				Transform pickUpAHeroTextParent = new GameObject("Pick a Hero").transform;
				pickUpAHeroTextParent.parent = textParent;
				pickUpAHeroTextParent.ResetLocal();
				pickUpAHeroTextParent.transform.localPosition = new Vector3(-2.77f, -3.27f, 4.68f);





				TextObject pick = CreateText("Pick", FontType.CorbertRegular);
				pick.transform.parent = pickUpAHeroTextParent;
				pick.transform.localPosition = new Vector3(0f, 0.0f, 0f);
				pick.textMesh.anchor = TextAnchor.MiddleLeft;
				pick.textMesh.fontSize = 100;
				pick.transform.localScale = Vector3.one * 0.25f * 0.3f;
				pick.GenerateFadeMovementShow(timeShowIn, timeShowOut, Ease.OutCubic, Ease.OutCubic, initialTextPos, finalTextPos);

				TextObject a = CreateText("a", FontType.CorbertRegular);
				CopyTextProperties(pick, a);
				a.transform.localPosition = new Vector3(1.721f, 0.0f, 0f);
				a.GenerateFadeMovementShow(timeShowIn, timeShowOut, Ease.OutCubic, Ease.OutCubic, initialTextPos, finalTextPos);
				TextObject hero = CreateText("hero", FontType.CorbertRegular);
				CopyTextProperties(pick, hero);
				hero.transform.localPosition = new Vector3(2.385f, 0f, 0f);
				hero.GenerateFadeMovementShow(timeShowIn, timeShowOut, Ease.OutCubic, Ease.OutCubic, initialTextPos, finalTextPos);

				float timeDelay = 0;
				ActionParallelList show = new ActionParallelList();
				show.Add(pick.Show());
				timeDelay = 0.1f;
				show.AddWithDelay(a.Show(), timeDelay);
				timeDelay = 0.12f;
				show.AddWithDelay(hero.Show(), timeDelay);

				ActionParallelList hidePickAHero = new ActionParallelList();
				hidePickAHero.Add(pick.Hide());
				hidePickAHero.Add(a.Hide());
				hidePickAHero.Add(hero.Hide());

				//Show biig arrow
				Triangle arrow = Resources.Load("triangle", typeof(Triangle)) as Triangle;
				Triangle arrowObject = UnityEngine.Object.Instantiate(arrow);
				arrowObject.Init();

				arrowObject.transform.position = new Vector3(-1.309f, -0.742f, 0f);
				// Starts at half of the 0.2 x 0.1 size that moveInArrow grows it to. The z scale
				// of 0 becomes 1 once that interpolation runs.
				arrowObject.transform.localScale = new Vector3(0.2f, 0.1f, 0f) * 0.5f;
				arrowObject.topPos = 0f;
				arrowObject.downPos = 0f;
				arrowObject.overture = Mathf.PI * 1f / 2f;
				selectedArrow = arrowObject;
				selectedArrowTargetPos = arrowObject.transform.position;

				arrowObject.GetComponent<Renderer>().material.color = StyleManager.currentPalette.special;

				ActionParallelList moveInArrow = new ActionParallelList();
				moveInArrow.Add(arrowObject.MoveTop(1, 0.2f, Ease.InCirc));
				moveInArrow.Add(new ScaleInterpolation(arrowObject.transform, new Vector3(0.2f, 0.1f, 1f) * 0.5f, new Vector3(0.2f, 0.1f, 1f), 0.2f, Ease.OutQuad));
				// Both endpoints are computed now from the arrow's current position, so it rises
				// from 0.6 below to its initial placement.
				moveInArrow.Add(new PositionInterpolation(arrowObject.transform, arrowObject.transform.position + Vector3.down * 0.6f, arrowObject.transform.position, 0.2f, Ease.OutBackSuperLight));


				// Each highlight step scales the player the arrow points at to 0.4 and scales the
				// previous one to default scale. It starts from whatever scale the player has when
				// the step runs (useCurrentValueAsStart). Player 0 gets this with the arrow's
				// entrance; players 1 and 2 follow, with the arrow retargeted by
				// SetArrowFollowTargetX.
				ScaleInterpolation unhighlightDefaultCharacter = new ScaleInterpolation(PlayerManager.main.allPlayers[0].transform, 0.4f, 0.3f, Ease.OutBack);
				unhighlightDefaultCharacter.useCurrentValueAsStart = true;
				ActionParallelList toGreenChar = new ActionParallelList();
				toGreenChar.Add(unhighlightDefaultCharacter);
				toGreenChar.Add(moveInArrow);

				unhighlightDefaultCharacter = new ScaleInterpolation(PlayerManager.main.allPlayers[1].transform, 0.4f, 0.3f, Ease.OutBack);
				unhighlightDefaultCharacter.useCurrentValueAsStart = true;
				ScaleInterpolation highlightChar = new ScaleInterpolation(PlayerManager.main.allPlayers[0].transform, PlayerStats.defaultScale, 0.15f, Ease.OutQuad);
				highlightChar.useCurrentValueAsStart = true;
				ActionParallelList toRedChar = new ActionParallelList();
				toRedChar.Add(unhighlightDefaultCharacter);
				toRedChar.Add(highlightChar);
				toRedChar.Add(new SetArrowFollowTargetX(this, PlayerManager.main.allPlayers[1].transform));

				// Player 2 ends the highlight walk and receives the selection wave.
				selectedPlayer = PlayerManager.main.allPlayers[2];
				unhighlightDefaultCharacter = new ScaleInterpolation(selectedPlayer.transform, 0.4f, 0.3f, Ease.OutBack);
				unhighlightDefaultCharacter.useCurrentValueAsStart = true;
				highlightChar = new ScaleInterpolation(PlayerManager.main.allPlayers[1].transform, PlayerStats.defaultScale, 0.15f, Ease.OutQuad);
				highlightChar.useCurrentValueAsStart = true;
				ActionParallelList toYellowChar = new ActionParallelList();
				toYellowChar.Add(unhighlightDefaultCharacter);
				toYellowChar.Add(highlightChar);
				toYellowChar.Add(new SetArrowFollowTargetX(this, selectedPlayer.transform));

				//Generate selection wave.
				QuadRoundedCornersContour outContour = new QuadRoundedCornersContour();
				outContour.width = 1;
				outContour.height = 1;
				outContour.cornerRadius = StyleManager.Get().playerRoundness;
				outContour.numSegmentsPerCorner = 8;
				float ratio = 0.85f;
				QuadRoundedCornersContour inContour = new QuadRoundedCornersContour();
				inContour.width = outContour.width * ratio;
				inContour.height = outContour.height * ratio;
				inContour.cornerRadius = StyleManager.Get().playerRoundness * ratio;
				inContour.numSegmentsPerCorner = 8;

				Shape selectionWave = Shape.GenerateGameObject();
				selectionWave.name = "select wave";
				selectionWave.SetOutContour(outContour);
				selectionWave.SetInContour(inContour);
				selectionWave.transform.ResetLocal();
				selectionWave.color = StyleManager.currentPalette.special;
				selectionWave.transform.localScale = Vector3.one * 0.42f;
				// Hidden until ActivateGameObject in selectionWaveParent turns it on.
				selectionWave.gameObject.SetActive(false);

				// Grows both contours to 11 per axis over 0.8 s, keeping the player corner radius,
				// with the Explosion ease.
				RoundedQuadrilateralExpand selectionWaveExpand = new RoundedQuadrilateralExpand(outContour, inContour, 11f * Vector2.one, 11f * Vector2.one, StyleManager.Get().playerRoundness, StyleManager.Get().playerRoundness, 0.8f, 0f, Ease.Explosion, Ease.Explosion);

				//Make everything else move/fade.
				ScaleInterpolation decreaseChar = new ScaleInterpolation(selectedPlayer.transform, PlayerStats.defaultScale, 0.3f, Ease.InBack);
				decreaseChar.useCurrentValueAsStart = true;

				Vector3 howTextOffset = new Vector3(-1.69f, -1.4f, 0);
				PositionInterpolationRelative moveHowToPlay = new PositionInterpolationRelative(pickUpAHeroTextParent.transform, howTextOffset, 0.2f, Ease.Explosion);
				PositionInterpolationRelative moveStepsCircle = new PositionInterpolationRelative(stepsCircle.transform, howTextOffset, 0.2f, Ease.Explosion);
				// textParent is an ancestor of the pick-a-hero group, so that group moves by both
				// offsets: x -1.69 - 1.69 = -3.38 and y -1.4. The intro groups move only 1.69
				// left.
				PositionInterpolationRelative moveIn5StepsText = new PositionInterpolationRelative(textParent.transform, Vector3.left * 1.69f, 0.2f, Ease.Explosion);
				float hideTextTime = 0.2f;
				ActionParallelList hideTitle = new ActionParallelList();
				hideTitle.Add(new PositionInterpolationRelative(title.transform, Vector3.up * 1.4f, hideTextTime, Ease.Explosion));
				hideTitle.Add(new LemonObject.ColorAlphaObjectInterpolation(title, 0f, hideTextTime, Ease.Linear));
				hideTitle.Add(new ColorAlphaMaterialInterpolation(title.m_player.GetFrontRenderer().material, 0f, hideTextTime, Ease.Linear));
				hideTitle.Add(new LemonObject.ColorAlphaObjectInterpolation(title, 0f, hideTextTime, Ease.Linear));
				hideTitle.Add(title.attackCircle.Expand(title.attackCircle.inRadius, title.attackCircle.outRadius, title.attackCircle.outRadius * 1.4f, title.attackCircle.outRadius * 1.2f, hideTextTime, 1f, 0, Ease.OutQuad));
				hideTitle.Add(new DelegateAction(HackStuff3));
				hideTitle.Add(title.textLabel.GenerateFadeOutAction(0.2f, Ease.Explosion));


				// Players 0 and 1 slide left by 4.3 and 5.3 (the second 0.04 s later), and player
				// 3 slides right by 4.3. Player 2, the selected one, stays.
				ActionParallelList incameStuffOut = new ActionParallelList();
				incameStuffOut.Add(new PositionInterpolationRelative(PlayerManager.main.allPlayers[0].transform, Vector3.left * 4.3f, hideTextTime, Ease.Explosion));
				incameStuffOut.AddWithDelay(new PositionInterpolationRelative(PlayerManager.main.allPlayers[1].transform, Vector3.left * 5.3f, hideTextTime, Ease.Explosion), 0.04f);
				incameStuffOut.Add(new PositionInterpolationRelative(PlayerManager.main.allPlayers[3].transform, Vector3.right * 4.3f, hideTextTime, Ease.Explosion));

				ActionParallelList hideArrow = new ActionParallelList();
				hideArrow.Add(new DelegateAction(StopMovingArrow));
				hideArrow.Add(new PositionInterpolationRelative(arrowObject.transform, Vector3.down * 1.3f, hideTextTime, Ease.Explosion));
				hideArrow.Add(arrowObject.MoveDown(1, hideTextTime, Ease.InCirc));

				ActionParallelList selectionWaveParent = new ActionParallelList();
				selectionWaveParent.Add(decreaseChar);
				selectionWaveParent.Add(new ActivateGameObject(selectionWave.gameObject, true));
				// Copies the selected player's position when this list starts, so the wave appears
				// where the player stands at that moment.
				selectionWaveParent.Add(new CopyPositionAction(selectionWave.transform, selectedPlayer.transform, false));
				selectionWaveParent.Add(selectionWaveExpand);
				selectionWaveParent.Add(hideTitle);
				selectionWaveParent.Add(incameStuffOut);
				selectionWaveParent.Add(hideArrow);
				selectionWaveParent.Add(moveHowToPlay);
				selectionWaveParent.Add(moveStepsCircle);
				selectionWaveParent.Add(moveIn5StepsText);
				selectionWaveParent.AddWithDelay(hidePickAHero, 0.1f);

				float time = 0;

				// Sends the circle to x -1.9147 at its intro y and z, 2.8294 left of where the
				// constructor placed it, starting from its current position.
				PositionInterpolation redSquareGoUp = new PositionInterpolation(stepsCircle.transform, new Vector3(-1.9147f, -1.5129f, 3.694f), 0.4f, Ease.OutCubic);
				redSquareGoUp.useCurrentValueAsStart = true;
				// Offsets from the start of this step: OnNextStep, circle move and counter update
				// at 0, words 0.3, arrow on player 0 at 0.9, player 1 at 1.5, player 2 at 1.9,
				// wave 2.3. The words are hidden 0.1 s after that, at 2.4.
				ActionParallelList onNextSelection = new ActionParallelList();
				onNextSelection.Add(new DelegateAction(OnNextStep));
				onNextSelection.Add(redSquareGoUp);
				onNextSelection.Add(updateCountDownAction);

				time += 0.3f;
				onNextSelection.AddWithDelay(show, time);

				time += 0.6f;

				onNextSelection.AddWithDelay(toGreenChar, time);

				time += 0.6f;

				onNextSelection.AddWithDelay(toRedChar, time);

				time += 0.4f;
				onNextSelection.AddWithDelay(toYellowChar, time);

				time += 0.4f;

				onNextSelection.AddWithDelay(selectionWaveParent, time);

				return onNextSelection;
			}
		}
	}
}
