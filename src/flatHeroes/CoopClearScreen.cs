/*
 * Builds and runs the results screen shown when a co-op or trials level ends, and also a logo
 * screen. The screen is itself an action list. Its constructor starts ParallelLoad, which builds
 * the stamp icon, score rank, buttons and every animation over several frames. It then queues
 * three entries in order: the intro, which stamps and shows buttons; an UpdateAction that polls
 * the held buttons each frame; and a finish animation. When a button completes, UpdateAction fills
 * the shared m_caseFinishActions list with the steps for that choice: next level, retry or menu.
 * OnStart reconfigures buttons, ranks and pivots for each run and uses objects ParallelLoad
 * creates, so it must run only after the load has reported to ParallelLoadManager.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using lemon.flat;
using lemon.graphic;
using lemon;

namespace flatHeroes{
/// <summary>
/// Entries added to this list in ParallelLoad run one after another: m_intro, then one UpdateAction
/// that waits for a choice, then a parallel finish animation whose main part is the
/// m_caseFinishActions list that UpdateAction fills just before it stops.
/// </summary>
public class CoopClearScreen : lemon.ActionList {

	/// <summary>
	/// Chooses what gets stamped and how the level reacts. FinishLevel stamps a tick icon. ShowLogo
	/// stamps the title logo with optional promo extras. ClearLevel stamps nothing and only plays
	/// the reaction.
	/// </summary>
	public enum Mode{FinishLevel = 0, ClearLevel = 1, ShowLogo = 2}

	/// <summary>
	/// When true, OnStart fades the game experience to 0 over 0.8 s. When false, UpdateAction
	/// instead ties MusicManager.gamePlayExperience to how far the Menu button is held.
	/// </summary>
	public static bool duckVolumeOnFinishLevel = true;

	/// <summary>
	/// Retry in normal mode appends this event to the finish list after platform rigidbodies are
	/// restored and before StartGame runs, so listeners fire at that point of the restart.
	/// </summary>
	public static lemon.Event s_levelRetryEvent = new lemon.Event();

	Mode m_mode;

	GameManagersSet m_gameManagersSet;

	/// <summary>
	/// Read in ParallelLoad for ShowLogo mode and again in OnStart and UpdateAction. Those later
	/// reads use m_socialMediaInfo, which exists only if the flag was already true when
	/// ParallelLoad ran.
	/// </summary>
	public bool socialMediaIcons = false;

	/// <summary>
	/// A null or empty string means no promo image is created or shown. The two positions are local
	/// to the main camera's transform.
	/// </summary>
	public string promoImageResource = string.Empty;
	public Vector3 fromCameraImagePos = new Vector3(0.0f, -1.65f, 12.62f);
	public string promoText = string.Empty;
	public Vector3 fromCameraTextPos = new Vector3(0.0f, -3.77f, 19.65f);

	/// <summary>
	/// Holds the first screen ever created. Create keeps it on later calls, so Get keeps returning
	/// that first instance.
	/// </summary>
	static CoopClearScreen ms_instance = null;

		/// <summary>
		/// Forwards to m_placeOnCenter, which is assigned partway through ParallelLoad, so reading
		/// or writing before then hits a null reference.
		/// </summary>
		public float farPlayersLogoFromCamera{
			get{ return m_placeOnCenter.overrideFarFromCamera; }
			set{ m_placeOnCenter.overrideFarFromCamera = value; }
		}

	public static CoopClearScreen Get(){return ms_instance;}
	public static CoopClearScreen Create(Mode mode, GameManagersSet gameManagersSet){
		CoopClearScreen ccs = new CoopClearScreen(mode, gameManagersSet);
		if(ms_instance == null) ms_instance = ccs;
		return ccs;
	}

	// ---------------
	CoopClearScreen(Mode mode, GameManagersSet gameManagersSet){
		m_gameManagersSet = gameManagersSet;
		m_mode = mode;
		// Loading starts as soon as the object exists. The coroutine yields between groups of work
		// so the cost is spread over several frames.
		new CoroutineAction(ParallelLoad()).Execute();
	}

	public bool m_worldCleared;

	lemon.flat.TickIcon m_tickIcon;
	ScoreRank m_scoreRank;
	FlatHeroesTitle m_logo;
	lemon.flat.SocialMediaInfo m_socialMediaInfo;
	TextureFrame m_textureFrame;
	TextObject m_promoTextObject;
	StageButtons m_stageButtons;
	lemon.flat.ButtonIcon m_skullIcon;
	/// <summary>
	/// Both lists are created empty in ParallelLoad and refilled by GenerateScreenClean each time a
	/// retry or menu exit needs the scene spun away and the saved platform physics restored.
	/// </summary>
	ActionParallelList m_rotateAction;
	ActionParallelList m_restorePlatformsProperties;
	/// <summary>
	/// These nodes are rotation pivots. The stamp and rank nodes sit at the bottom edge of the
	/// scenario, so tilting them about x swings their child in and out like a stamp. The enemy and
	/// platform nodes are created by GenerateScreenClean.
	/// </summary>
	GameObject m_rotateNodeStamp;
	GameObject m_rotateNodeScoreRank;
	GameObject m_rotateNode1;
	GameObject m_rotateNode2;
	/// <summary>
	/// Starts empty on each run because OnStart clears it. UpdateAction appends the exit steps just
	/// before it stops, so the finish animation that holds this list has content when it starts.
	/// </summary>
	ActionList m_caseFinishActions;
	ScaleInterpolation m_sendAwayAddons;
	ActionParallelList m_moveAwayPlayform;
	/// <summary>
	/// Reused for every exit. UpdateAction sets new endpoints and a 0.3 s time before each use: the
	/// replica leaves toward -2 widths on x and the scenario enters from +2 widths.
	/// </summary>
	PositionInterpolation m_leaveOldLevel;
	PositionInterpolation m_bringNewLevel;
	RotationInterpolation m_stampRotationLeave;
	RotationInterpolation m_rankRotationLeave;
	/// <summary>
	/// The effect is reassigned in OnStart for co-op runs, so each level can get its own tick
	/// sound.
	/// </summary>
	SoundLibrary.PlaySoundAction m_tickSoundAction;

	PlacePlayersOnCenter m_placeOnCenter;

	ShowWorldClearedScreen m_showWorldClearedScreen;

	StampAnimation m_intro;

	/// <summary>
	/// All three are multipliers of the scenario width. For example, with width 10 the tick sits 10
	/// × 0.57 = 5.7 above its pivot and gets scale 10 × 0.12 = 1.2.
	/// </summary>
	public float logoScaleFactor = 1.0f;
	public float logoUpFactor = 0.57f;
	public float tickScale = 0.12f;

	/// <summary>
	/// autoContinueToNextLevel is reset in OnStart and then set from the co-op speedrun flag. When
	/// it is true and the world is not cleared, UpdateAction moves on without waiting for a button.
	/// </summary>
	public bool autoContinueAfterLogo = false;
	public bool autoContinueToNextLevel = false;

	/// <summary>
	/// One row per world index and three ascending time thresholds per row, read only by
	/// GetRankLevelForWorld. A world index outside rows 0 to 7 throws when indexed.
	/// </summary>
	float[,] scoreTimes = new float[,]{
		{210.0f, 270.0f, 400.0f},
		{240.0f, 310.0f, 450.0f},
		{200.0f, 280.0f, 400.0f},
		{220.0f, 300.0f, 450.0f},
		{230.0f, 320.0f, 470.0f},
		{240.0f, 330.0f, 480.0f},
		{260.0f, 350.0f, 490.0f},
		{260.0f, 350.0f, 490.0f}
	};

	/// <summary>
	/// Builds every object and action the screen needs, yielding null between groups so the work
	/// spans frames. It finishes by adding the intro, update and finish entries to this list and
	/// reporting CoopClearScreen as loaded.
	/// </summary>
	IEnumerator ParallelLoad(){
		// Stays null in ClearLevel, so nothing is parented to the stamp pivot in that mode.
		LemonObject icon = null;
		switch(m_mode){
		case Mode.FinishLevel:
			m_tickIcon = lemon.flat.TickIcon.GenerateObject();
			m_tickIcon.transform.position = new Vector3(0.0f, 0.0f, 0.0f);
			m_tickIcon.SetColor(StyleManager.Get().GetSpecialColor());
			// Renderers stay off while the tick is built and shown. They are only turned on by the
			// ActivateObjectRenderer step at the start of the stamp animation.
			m_tickIcon.activateRenderers = false;
			m_tickIcon.Show().Execute();

			List<Renderer> renderers = new List<Renderer>();
			renderers.Add(m_tickIcon.m_rectangleA.GetComponent<Renderer>());
			renderers.Add(m_tickIcon.m_rectangleB.GetComponent<Renderer>());
			// Registers both tick rectangles with the palette changer, so later palette swaps
			// recolour them with the Special colour.
			ChangeColorPaletteAction.Get().AddRenderersShader(renderers, Palette.ColorType.Special);
			icon = m_tickIcon;
			break;
		case Mode.ShowLogo:
			m_logo = FlatHeroesTitle.GenerateGameObject();
			m_logo.powScaleFactor = 0.3f;
			// The logo and its winner square stay inactive until OnStart places and enables them.
			m_logo.gameObject.SetActive(false);
			m_logo.winnerSquare.gameObject.SetActive(false);
			icon = m_logo;

			if(socialMediaIcons){
				m_socialMediaInfo = SocialMediaInfo.GenearateGameObject();
				m_socialMediaInfo.productName = "FlatHeroes";
				// Parenting to the main camera keeps these extras fixed on screen while the
				// scenario moves.
				m_socialMediaInfo.transform.SetParentAndReset(Camera.main.transform);
				m_socialMediaInfo.transform.localPosition = new Vector3(-4.16f, -3.94f, 18.0f);
				m_socialMediaInfo.transform.localScale = Vector3.one * 0.4f;
			}

			if(promoImageResource != null && promoImageResource != string.Empty){
				m_textureFrame = TextureFrame.GenerateGameObject(promoImageResource);
				m_textureFrame.transform.SetParentAndReset(Camera.main.transform);
				m_textureFrame.transform.localPosition = fromCameraImagePos;
				m_textureFrame.GenerateFadeMovementShow3(0.4f, 0.2f, Ease.OutQuad, Ease.Explosion,  Vector3.up * 0.2f);
				// Alpha starts at 0 so the frame is invisible until its Show action runs from the
				// stamp reaction.
				m_textureFrame.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
			}
			if(promoText != null && promoText != string.Empty){
				m_promoTextObject = TextObject.GenerateObject(FontType.CorbertRegular);
				m_promoTextObject.name = "promoText";
				m_promoTextObject.text = promoText;
				m_promoTextObject.textMesh.alignment = TextAlignment.Left;
				m_promoTextObject.textMesh.anchor = TextAnchor.MiddleCenter;
				m_promoTextObject.transform.SetParentAndReset(Camera.main.transform);
				m_promoTextObject.transform.localPosition = fromCameraTextPos;
				m_promoTextObject.transform.localScale = new Vector3(0.06f, 0.06f, 1.0f);
				m_promoTextObject.SetOpaqueColor(StyleManager.currentPalette.special);
				m_promoTextObject.GenerateFadeMovementShow3(0.2f, 0.2f, Ease.OutQuad, Ease.OutQuad, Vector3.up * 0.2f);
			}
			break;
		}
		yield return null;

		m_rotateNodeStamp = new GameObject("Rotate Stamp Node");
		// Puts the pivot half a scenario height below the origin, at the bottom edge. The tilt set
		// here is overwritten by OnStart, which resets the rotation and tilts by 120 degrees.
		m_rotateNodeStamp.transform.position = Vector3.down * m_gameManagersSet.scenarioArea.GetHeight() * 0.5f;
		if(icon != null) icon.transform.parent = m_rotateNodeStamp.transform;
		m_rotateNodeStamp.transform.Rotate(Vector3.right * 50);

		m_rotateNodeScoreRank = new GameObject("rotateNodeScoreRank");
		m_rotateNodeScoreRank.transform.position = Vector3.down * m_gameManagersSet.scenarioArea.GetHeight() * 0.5f;

		ActionParallelList stampAction = new ActionParallelList();
		stampAction.Add(new LemonObject.ActivateObjectRenderer(icon, true));
		// The stamp swings from 100 degrees about x down to flat over 0.6 s with a quartic
		// ease-in, so it speeds up into the hit. It uses real time like the other screen
		// animations.
		Action stampRotation = new RotationInterpolation(m_rotateNodeStamp.transform, Vector3.right * 100.0f, Vector3.zero, 0.6f, Ease.InQuartic);
		stampRotation.timeMode = TimeMode.Real;
		stampAction.Add(stampRotation);
		m_tickSoundAction = new SoundLibrary.PlaySoundAction(SoundLibrary.EffectList.TickStamp1);
		// The tick sound is delayed 0.3 s into the 0.6 s swing.
		stampAction.AddWithDelay(new ExecuteAction(m_tickSoundAction), 0.3f);

		yield return null;

		m_stageButtons = new StageButtons(7);
		m_stageButtons.SetTimeMode(TimeMode.Real);
		// Buttons fire only after being held, and each exposes heldPercentage, which UpdateAction
		// polls for 1.0.
		m_stageButtons.SetMode(lemon.flat.ButtonIcon.Mode.Hold);
		m_stageButtons.SetUseColorReact(true);

		yield return null;

		LemonObject bossObject = SkullIcon.GenerateGameObject();
		bossObject.transform.localScale = Vector3.one * 1.5f;
		// A separate hold button labelled with a skull symbol. OnStart shows it in place of Next
		// when the expected next level is a boss; otherwise it stays hidden.
		m_skullIcon = lemon.flat.ButtonIcon.GenerateGameObject("Next");
		m_skullIcon.name = "skull button icon";
		m_skullIcon.color = StyleManager.currentPalette.attack;
		m_skullIcon.SetTimeMode(TimeMode.Real);
		m_skullIcon.mode = lemon.flat.ButtonIcon.Mode.Hold;
		m_skullIcon.holdTime = 1.0f;
		ChangeColorPaletteAction.Get().AddLemonObject(m_skullIcon, Palette.ColorType.Attack);
		m_skullIcon.useReactColor = true;
		m_skullIcon.gameObject.SetActive(false);
		var bossSymbol = m_skullIcon.AddObjectSymbol(bossObject);
		bossSymbol.symbolOffset = Vector3.up * 0.1f;

		yield return null;

		// Loads the score rank prefab from Resources and instantiates it at the origin. It is then
		// parented under its own rotation pivot.
		ScoreRank scoreRank = Resources.Load("scoreRank", typeof(ScoreRank)) as ScoreRank;
		m_scoreRank = GameObject.Instantiate(scoreRank, Vector3.zero, Quaternion.identity);
		m_scoreRank.Init();
		m_scoreRank.SetColor(StyleManager.Get().GetSpecialColor());
		m_scoreRank.show.Execute();
		m_scoreRank.transform.parent = m_rotateNodeScoreRank.transform;

		yield return null;

		m_rotateAction = new ActionParallelList();
		m_restorePlatformsProperties = new ActionParallelList();

		m_intro = new StampAnimation();
		// The intro is the first entry of this list. It switches the game to Menu state and stops
		// gameplay before any stamping. ClearLevel and ShowLogo also hide the HUD here.
		Add(m_intro);
		m_intro.Add (new Game.SetStateAction(Game.State.Menu));
		m_intro.Add(Game.Get().GetStopGameAction());
		if(m_mode == Mode.ClearLevel || m_mode == Mode.ShowLogo){
			m_intro.Add(Game.gameHUD.DeactiveAction());
		}

		m_intro.Add (new WaitAction(0.2f));

		// Two ways of moving add-on icons away. m_sendAwayAddons alone scales them to 1.6 with an
		// overshoot ease. The parallel list also slides them 6 units right. FinishLevel uses only
		// the scale; ClearLevel and ShowLogo use both.
		ActionParallelList sendAwayAddons = new ActionParallelList();
		m_sendAwayAddons = new ScaleInterpolation(AddOnManager.Get().iconsParent.transform, Vector3.one * 1.6f, 0.5f, Ease.OutBack);
		m_sendAwayAddons.useCurrentValueAsStart = true;
		sendAwayAddons.Add(m_sendAwayAddons);
		sendAwayAddons.Add(new PositionInterpolationRelative(AddOnManager.Get().iconsParent.transform, Vector3.right * 6.0f, 0.5f, Ease.Explosion));

		// What happens when the stamp lands: platforms are thrown back and every active controller
		// rumbles on both motors for 0.15 s.
		ActionParallelList stampReaction = new ActionParallelList();
		stampReaction.Add(new ThrowAwayPlatformsAction(this));
		stampReaction.Add(new VibrateAllActivePlayersController(VibrateRotor.Strong, 1.0f, 1.0f, 0.15f, Ease.Linear));
		stampReaction.Add(new VibrateAllActivePlayersController(VibrateRotor.Weak, 1.0f, 1.0f, 0.15f, Ease.Linear));

		m_placeOnCenter = new PlacePlayersOnCenter(m_gameManagersSet.playerManager);
		switch(m_mode){
		case Mode.FinishLevel:
			stampReaction.Add(m_gameManagersSet.scenarioArea.GetImpactAction());
			stampReaction.Add(m_sendAwayAddons);
			m_placeOnCenter.moveTime = 0.2f;
			m_placeOnCenter.downOffset = -0.9f;
			break;
		case Mode.ClearLevel:
			stampReaction.Add(m_gameManagersSet.scenarioArea.GetImpactAction());
			stampReaction.Add(sendAwayAddons);
			m_placeOnCenter.moveTime = 0.2f;
			m_placeOnCenter.downOffset = -0.9f;
			break;
		case Mode.ShowLogo:
			// The clear action uses 0.8 instead of 0.6 when the trailer setting is on.
			float stampScaleFactor = 0.6f;
			if(TestSettings.Get().trailerStageHowTo) stampScaleFactor = 0.8f;
			stampReaction.Add(m_gameManagersSet.scenarioArea.GenerateClearAction(0.6f, stampScaleFactor, Ease.Explosion));
			stampReaction.Add(sendAwayAddons);

			stampReaction.Add(new MusicManager.MusicGamePitchFactorInterpolation(0.2f, 0.8f, Ease.InQuad));
			// With the trailer setting on, the promo image appears 2.8 + 0.8 = 3.6 s into the
			// reaction and the text at 3.45 s. Otherwise they appear at 0.8 s and 0.65 s. Social
			// media icons always appear at 0.4 s.
			float waitLogoAndImage = 0.0f;
			if(TestSettings.Get().trailerStageHowTo) waitLogoAndImage = 2.8f;
			if(socialMediaIcons) stampReaction.AddWithDelay(m_socialMediaInfo.Show(), 0.4f);
			if(promoImageResource != null && promoImageResource != string.Empty) stampReaction.AddWithDelay(m_textureFrame.Show(),  waitLogoAndImage + 0.8f);
			if(promoText != null && promoText != string.Empty) stampReaction.AddWithDelay(m_promoTextObject.Show(),  waitLogoAndImage + 0.65f);
			// ShowLogo gathers all players to the centre with no downward offset and a fixed 0.4
			// gap. The other modes use only the players the default mode selects, placed 0.9
			// lower.
			m_placeOnCenter.mode = PlacePlayersOnCenter.Mode.All;
			m_placeOnCenter.moveTime = 0.2f;
			m_placeOnCenter.downOffset = 0.0f;
			m_placeOnCenter.overrideSpaceBetweenPlayers = 0.4f;
			break;
		}
		// Player centring is part of every mode's reaction.
		stampReaction.Add(m_placeOnCenter);

		yield return null;

		// The replica stands in for the finished level while the real scenario is regenerated. The
		// leave action starts from wherever the replica currently is, and the bring action moves
		// the real scenario.
		GameObject scenarioReplica = m_gameManagersSet.scenarioArea.replica.gameObject;
		m_moveAwayPlayform = new ActionParallelList();
		m_moveAwayPlayform.Add(new PositionInterpolation(scenarioReplica.transform, Vector3.zero, 0.4f, Ease.InQuad));

		m_leaveOldLevel = new PositionInterpolation(scenarioReplica.transform, Vector3.zero, 0.3f, Ease.InQuad);
		m_leaveOldLevel.useCurrentValueAsStart = true;
		m_bringNewLevel = new PositionInterpolation(m_gameManagersSet.scenarioArea.transform, Vector3.zero, 0.3f, Ease.OutQuad);
		m_bringNewLevel.timeMode = TimeMode.Real;

		//score appear
		ActionParallelList scoreRankAppear = new ActionParallelList();
		// The rank node uses the same swing as the stamp, from 100 degrees down to flat. The node
		// is pre-tilted by 120 degrees so it starts out of view.
		Action appearRank = new RotationInterpolation(m_rotateNodeScoreRank.transform, Vector3.right * 100.0f, Vector3.zero, 0.6f, Ease.InQuartic);
		appearRank.timeMode = TimeMode.Real;
		scoreRankAppear.Add(appearRank);
		m_rotateNodeScoreRank.transform.Rotate(Vector3.right * 120.0f);

		//stamp and score animations leave
		m_stampRotationLeave = new RotationInterpolation(m_rotateNodeStamp.transform, Vector3.zero, Vector3.left * 100.0f, 0.6f, Ease.InQuartic);
		m_stampRotationLeave.timeMode = TimeMode.Real;
		m_rankRotationLeave = new RotationInterpolation(m_rotateNodeScoreRank.transform.transform, Vector3.zero, Vector3.left * 100.0f, 0.6f, Ease.InQuartic);
		m_rankRotationLeave.timeMode = TimeMode.Real;

		// In ClearLevel no stamp swing is queued, so only the reaction plays. ShowLogo also passes
		// the winner's pow to the logo between the swing and the reaction.
		ActionList stampAppear = new ActionList();
		switch(m_mode){
		case Mode.ShowLogo:
			stampAppear.Add(stampAction);
			stampAppear.Add(new PassPowToTitle(this));
			break;
		case Mode.FinishLevel:
			stampAppear.Add(stampAction);
			break;
		}
		stampAppear.Add(stampReaction);
		// StampAnimation watches this action to know when the stamp swing has started and ended.
		m_intro.actualAnimation = stampAction;
		// The rank path swings the rank in, plays the same reaction and then runs rank animation
		// 0. The shared reaction object is safe here because the condition runs exactly one of the
		// two lists.
		ActionList rankAppear = new ActionList();
		rankAppear.Add(scoreRankAppear);
		rankAppear.Add(stampReaction);
		rankAppear.Add(m_scoreRank.RankAnimation(0));
		StampOrRankConditionAction scoreAppearAction = new StampOrRankConditionAction(stampAppear, rankAppear);
		m_intro.Add(scoreAppearAction);

		// Unlock checks run after the stamp or rank is shown, whichever path was taken.
		m_intro.Add(UnlockableManager.checkUnlocksAndShowMessageAction);

		// FinishLevel branches on the level position. If the world is cleared outside speedrun, it
		// hides HUD and add-ons, shows the world-cleared screen, waits 0.5 s, then shows the
		// buttons. If the world is cleared in speedrun, or the level is an ordinary one, it shows
		// the skull (only when the next level is a boss) and then the buttons.
		if(m_mode == Mode.FinishLevel){
			ActionList actionsForWorldComplete = new ActionList();
			var specialActionsToExecuteForWorldComplete = new ActionParallelList();

			m_showWorldClearedScreen = new ShowWorldClearedScreen(m_tickIcon, this);
			specialActionsToExecuteForWorldComplete.Add(Game.gameHUD.DeactiveAction());
			specialActionsToExecuteForWorldComplete.Add(AddOnManager.Get().DissapearAction());
			specialActionsToExecuteForWorldComplete.AddWithDelay(m_showWorldClearedScreen, 0.1f);
			actionsForWorldComplete.Add(specialActionsToExecuteForWorldComplete);
			actionsForWorldComplete.Add(new WaitAction(0.5f));
			actionsForWorldComplete.Add(m_stageButtons.Show());

			ActionList actionsForSpeedRunAreaComplete = new ActionList();
			actionsForSpeedRunAreaComplete.Add(new IsNextLevelBossConditionAction(m_skullIcon.Show(), null));
			actionsForSpeedRunAreaComplete.Add(m_stageButtons.Show());

			Action goFinishActions = new SpeedrunModeConditionAction (actionsForSpeedRunAreaComplete, actionsForWorldComplete);
			m_intro.Add (new WorldClearedOrNotConditionAction(goFinishActions, actionsForSpeedRunAreaComplete));

			// The world-cleared test is repeated at the moment this entry starts, so the
			// UpdateAction gets the matching worldCleared flag.
			Add(new WorldClearedOrNotConditionAction(
				new UpdateAction(this, true), 
				new UpdateAction(this, false)));

		}else{
			// The other modes always wait with worldCleared false.
			Add(new UpdateAction(this, false));
		}

		//finish animation
		ActionParallelList finishAnimation = new ActionParallelList();
		// Runs after UpdateAction stops, in parallel with hiding the palette loaders that
		// UpdateAction's palette helper was driving.
		m_caseFinishActions = new ActionList();
		finishAnimation.Add(m_caseFinishActions);
		finishAnimation.Add(ChangePaletteHelper.Get().GetHideLoadersAction());
		Add(finishAnimation);

		// Sized for every player slot. OnStart fills it on each run.
		m_activePlayersBeforeFinish = new bool[PlayerManager.numPlayers];

		// Must stay last: once loaded is reported, callers may start the screen and OnStart will
		// use everything built above.
		ParallelLoadManager.Get().SetLoaded(ParallelLoadManager.ItemsToLoad.CoopClearScreen);
		yield return null;
	}

	/// <summary>
	/// Records which player slots were active when the screen started. On a next-level exit from
	/// ShowLogo, every slot not recorded here is switched Off.
	/// </summary>
	bool[] m_activePlayersBeforeFinish;

	/// <summary>
	/// Runs on every start of the screen. It sets music and game state, decides which buttons show
	/// from the level's place in its world, computes and saves ranks, places the stamp icon, and
	/// resets both pivots. It then starts the queued list.
	/// </summary>
	protected override void OnStart () {
		bool isBoss = false;
		// A boss as the expected next level fades game music to silence over 3.4 s and later puts
		// the skull button in place of Next.
		if(LevelManager.expected != null && LevelManager.expected.isBoss){
			MusicManager.Get().SetGameVolume(0.0f, 3.4f, Ease.InOutQuad);
			isBoss = true;
		}

		if(duckVolumeOnFinishLevel){
			MusicManager.Get().SetGameExperience(0.0f, 0.8f, Ease.OutQuad);
		}

		autoContinueToNextLevel = false;
		switch(Game.Get().GetMode()){
		case Game.Mode.Coop:
			// In co-op, speedrun mode means automatic continue. Outside the trailer setting, the
			// level is marked complete and the tick sound is picked from the level index. For
			// example, levelIndex 5 gives SpeedHatTicks + 4. Index 0 clamps to offset 0, and the
			// offset never exceeds 16. With the trailer setting the offset stays 12.
			autoContinueToNextLevel = Game.coopWaves.speedRunMode;
			int speedTickFXIndex = 12;
			if(!TestSettings.Get().trailerStageHowTo){
				var scheduler = (Game.coopWaves.levelScheduler as LevelSchedulerListWorlds);
				int worldIndex = scheduler.worldIndex;
				int levelIndex = scheduler.levelIndex;
				Game.coopWaves.SetLevelComplete(worldIndex, levelIndex);
				m_gameManagersSet.soundEffectPlayer.PlaySound(SoundLibrary.EffectList.LevelFinished);
				DebugTools.AssertWarning(levelIndex > 0 && levelIndex <= 16, "Level index has not a tick sound effect");
				speedTickFXIndex = Mathf.Clamp(levelIndex - 1, 0, 16);
			}
			m_tickSoundAction.effect = (SoundLibrary.EffectList)((int)SoundLibrary.EffectList.SpeedHatTicks + speedTickFXIndex );
			break;
		case Game.Mode.TrialsSingle:
			m_gameManagersSet.soundEffectPlayer.PlaySound(SoundLibrary.EffectList.PlayerLeft);
			break;
		}

		Game.Get().SetState(Game.State.Results);

		Game.Get().GetLeaderboard().Setup();

		// Removes exit steps left from the previous run, so only the choice made this time is
		// played.
		m_caseFinishActions.Clear();

		bool worldIsCompleted = false;
		bool allWorldsCompleted = false;
		// A world is complete when levelIndex equals its level count minus 1. For example, with 9
		// levels in the world, index 8 completes it. All worlds are complete when that also
		// happens in the last world. Both stay false outside co-op waves and with the trailer
		// setting.
		if((GameMode.current == Game.coopWaves) && !TestSettings.Get().trailerStageHowTo){
			LevelSchedulerListWorlds sch = Game.coopWaves.levelScheduler as LevelSchedulerListWorlds;
			worldIsCompleted = sch.levelIndex == sch.GetNumLevelsInWorld(sch.worldIndex) - 1;
			if(worldIsCompleted){
				allWorldsCompleted = sch.worldIndex == sch.GetNumWorlds() - 1;
			}
		}
		// Button glyphs follow the controller type most common among the active players.
		int symbolIndex = InterfaceManager.Get().GetIconSetIndex(m_gameManagersSet.playerManager.ActivePlayersMostCommonControllerType());
		m_stageButtons.SetSymbolIndex(symbolIndex, true);
		// The cases are checked in order. After the final world only Retry and Menu show. After
		// any other world, speedrun shows Retry and Menu, while normal play shows Next relabelled
		// Continue plus Menu. Automatic continue shows nothing. A boss next shows all three, then
		// the skull takes Next's place. Any other case shows all three with Next labelled Next.
		if(allWorldsCompleted){
			m_stageButtons.SetShowButton(StageButtons.Type.Next, false);
			m_stageButtons.SetShowButton(StageButtons.Type.Retry, true);
			m_stageButtons.SetShowButton(StageButtons.Type.Menu, true);
			m_skullIcon.gameObject.SetActive(false);
		}else if(worldIsCompleted){
			if(GameMode.current == Game.coopWaves && Game.coopWaves.speedRunMode){
				m_stageButtons.SetShowButton(StageButtons.Type.Next, false);
				m_stageButtons.SetShowButton(StageButtons.Type.Retry, true);
				m_stageButtons.SetShowButton(StageButtons.Type.Menu, true);
			}else{
				m_stageButtons.SetShowButton(StageButtons.Type.Next, true);
				m_stageButtons.SetShowButton(StageButtons.Type.Retry, false);
				m_stageButtons.SetShowButton(StageButtons.Type.Menu, true);
			}

			m_skullIcon.gameObject.SetActive(false);
			lemon.flat.ButtonIcon nextButton = m_stageButtons.GetButton(StageButtons.Type.Next);
			nextButton.SetSideText(LocalizationManager.Get().GetTranslatedText(LocalizationManager.FlatHeroesText.Continue).stringText, Horizontal.Left);
			LocalizationManager.Get().AddTranslatedTextMesh(nextButton.GetSideText(), LocalizationManager.FlatHeroesText.Continue);
			nextButton.color = StyleManager.currentPalette.special;
		}else if(autoContinueToNextLevel){ //autocontinue
			m_stageButtons.SetShowButton(StageButtons.Type.Next, false);
			m_stageButtons.SetShowButton(StageButtons.Type.Retry, false);
			m_stageButtons.SetShowButton(StageButtons.Type.Menu, false);
			m_skullIcon.gameObject.SetActive(false);
		}else if(isBoss){
			m_stageButtons.SetShowButton(StageButtons.Type.Next, true);
			m_stageButtons.SetShowButton(StageButtons.Type.Retry, true);
			m_stageButtons.SetShowButton(StageButtons.Type.Menu, true);
			bool p3active = m_gameManagersSet.playerManager.IsPlayerActive(3);
			if(p3active){
				m_stageButtons.PlaceButtonsOnScreen(0.1f);
			}else{
				m_stageButtons.PlaceButtonsOnScreen(-0.02f);
			}
			// The skull copies Next's position and scale after the buttons are placed, then Next
			// is hidden so only the skull occupies that slot.
			m_skullIcon.transform.position = m_stageButtons.GetButton(StageButtons.Type.Next).transform.position;
			m_skullIcon.transform.localScale = m_stageButtons.GetButton(StageButtons.Type.Next).transform.localScale;
			LocalizationManager.TranslatedText lTextBossFight = LocalizationManager.Get().GetTranslatedText(LocalizationManager.FlatHeroesText.BossFight);
			m_skullIcon.SetSideText(lTextBossFight.stringText, Horizontal.Left);
			LocalizationManager.Get().AddTranslatedTextMesh(m_skullIcon.GetSideText(), LocalizationManager.FlatHeroesText.BossFight);
			m_skullIcon.color = StyleManager.currentPalette.attack;
			m_skullIcon.gameObject.SetActive(true);
			m_stageButtons.SetShowButton(StageButtons.Type.Next, false);
		}else{
			m_stageButtons.SetShowButton(StageButtons.Type.Next, true);
			m_stageButtons.SetShowButton(StageButtons.Type.Retry, true);
			m_stageButtons.SetShowButton(StageButtons.Type.Menu, true);
			m_skullIcon.gameObject.SetActive(false);
			lemon.flat.ButtonIcon nextButton = m_stageButtons.GetButton(StageButtons.Type.Next);
			LocalizationManager.TranslatedText lTextNext = LocalizationManager.Get().GetTranslatedText(LocalizationManager.FlatHeroesText.Next);
			nextButton.SetSideText(lTextNext.stringText, Horizontal.Left);
			LocalizationManager.Get().AddTranslatedTextMesh(nextButton.GetSideText(), LocalizationManager.FlatHeroesText.Next);
			nextButton.color = StyleManager.currentPalette.special;
		}
		// Final placement for every case. A lifted layout (0.1) is used when player index 3 is
		// active and the world is not complete; otherwise -0.02.
		bool p3active2 = m_gameManagersSet.playerManager.IsPlayerActive(3);
		if(p3active2 && !worldIsCompleted) m_stageButtons.PlaceButtonsOnScreen(0.1f);
		else m_stageButtons.PlaceButtonsOnScreen(-0.02f);

		ScenarioArea scenarioArea = m_gameManagersSet.scenarioArea;
		// The rank sits half a height above its pivot and the pivot half a height below the
		// origin, so the rank is at the origin when flat. The tilt is reset to 120 degrees on
		// every run.
		m_scoreRank.transform.parent = m_rotateNodeScoreRank.transform;
		m_scoreRank.transform.localPosition = Vector3.up * scenarioArea.GetHeight() * 0.5f;
		m_rotateNodeScoreRank.transform.position = Vector3.down * scenarioArea.GetHeight() * 0.5f;
		m_rotateNodeScoreRank.transform.rotation = Quaternion.identity;
		m_rotateNodeScoreRank.transform.Rotate(Vector3.right * 120.0f);
		// Trials ranks the time score through the current level, defaulting to rank 1 when there
		// is none. The rank is scaled to 0.15 of the scenario width.
		if(GameMode.current == Game.trialsSingle){
			int timeScoreInt = Game.trialsSingle.GetTimeScoreInt();
			uint rankLevel = 1;
			if(LevelManager.current != null){
				rankLevel = LevelManager.current.DetermineRank(timeScoreInt);
			}
			m_scoreRank.Reset();
			m_scoreRank.RankAnimation(rankLevel);
			m_scoreRank.SetColor(StyleManager.Get().GetSpecialColor());
			m_scoreRank.transform.localScale = Vector3.one * scenarioArea.m_width * 0.15f;
		}else if(Game.coopWaves.speedRunMode && worldIsCompleted){
			LevelSchedulerListWorlds levelSch = Game.coopWaves.levelScheduler as LevelSchedulerListWorlds;
			
			uint rankLevel = GetRankLevelForWorld(levelSch.worldIndex, Game.coopWaves.GetTeamOfPlayerScore(null));
			m_scoreRank.Reset();
			m_scoreRank.RankAnimation(rankLevel);
			m_scoreRank.SetColor(StyleManager.Get().GetSpecialColor());
			m_scoreRank.transform.localScale = Vector3.one * scenarioArea.m_width * 0.15f;

			int speedrunRank = (int)SaveGameManager.Get().GetSpeedrunRank(levelSch.worldIndex);
			if(speedrunRank < rankLevel){
				SaveGameManager.Get().SetSpeedrunRank(levelSch.worldIndex, (SaveGameManager.SpeedrunRank)(int)rankLevel);
				SaveGameManager.Get().SaveData();
			}
		}
		
		// The tick goes onto the stamp pivot, logoUpFactor widths above it and tickScale widths in
		// size.
		if(m_mode == Mode.FinishLevel){
			m_tickIcon.gameObject.SetActive(true);
			m_tickIcon.transform.parent = m_rotateNodeStamp.transform;
			m_tickIcon.transform.localPosition = Vector3.up * scenarioArea.m_width * logoUpFactor;
			m_tickIcon.transform.localScale = Vector3.one * scenarioArea.m_width * tickScale;
			m_tickIcon.color = StyleManager.Get().GetSpecialColor();
		}else if(m_mode == Mode.ShowLogo){
			m_logo.gameObject.SetActive(true);
			m_logo.powScaleFactor = 0.029f;
			m_logo.transform.parent = m_rotateNodeStamp.transform;
			// The logo also grows with the scenario parent's x scale. For example, with width 10,
			// tickScale 0.12, parent scale 1 and logoScaleFactor 1, its scale is 10 × 0.12 × 5.1 =
			// 6.12, and it sits 10 × 0.57 × 1.12 = 6.384 up.
			float localScaleUpgradeFactor = 1.0f;
			if(scenarioArea.transform.parent != null) localScaleUpgradeFactor = scenarioArea.transform.parent.localScale.x;
			m_logo.transform.localPosition = Vector3.up * scenarioArea.m_width * logoUpFactor * 1.12f;
			m_logo.transform.localScale = Vector3.one * scenarioArea.m_width * tickScale * 5.1f * localScaleUpgradeFactor * logoScaleFactor;
			m_logo.winnerSquare.transform.position = new Vector3(m_logo.transform.localScale.x * 0.36f, -scenarioArea.m_width * 0.8f, 0.0f);
			m_logo.color = StyleManager.Get().GetSpecialColor();
			m_logo.winnerSquare.SetColor(StyleManager.Get().GetSpecialColor());
			if(socialMediaIcons){
				m_socialMediaInfo.SetColor(StyleManager.currentPalette.special);
			}
		}
		
		// The stamp pivot is reset the same way as the rank pivot, so every run's swing starts
		// from a 120 degree tilt.
		m_rotateNodeStamp.transform.position = Vector3.down * m_gameManagersSet.scenarioArea.GetHeight() * 0.5f;
		m_rotateNodeStamp.transform.rotation = Quaternion.identity;
		m_rotateNodeStamp.transform.Rotate(Vector3.right * 120);

		// Only in FinishLevel does the fast-forward icon target the intro.
		if(m_mode == Mode.FinishLevel){
			FastForwardIconManager.Get().SetTarget(m_intro);
		}

		int numPlayers = PlayerManager.numPlayers;
		// Clear all slots first, then mark each active player's index, so players from an earlier
		// run do not carry over.
		for(int i = 0; i < numPlayers; i++){
			m_activePlayersBeforeFinish[i] = false;
		}
		for(int i = 0; i < m_gameManagersSet.playerManager.numActivePlayers; i++){
			m_activePlayersBeforeFinish[m_gameManagersSet.playerManager.activePlayers[i].GetPlayerIndex()] = true;
		}
		// Called last so the list starts only after everything above is configured.
		base.OnStart();
	}

	/// <summary>
	/// Lower times give better ranks, from 4 down to 1. Using world 2's row (200, 280, 400): 199
	/// gives 4, 250 gives 3, 350 gives 2, and 400 gives 1, because each comparison is strict
	/// less-than.
	/// </summary>
	uint GetRankLevelForWorld(int worldIndex, float playerTime){
		if(playerTime < scoreTimes[worldIndex, 0]){
			return 4;
		}else if(playerTime < scoreTimes[worldIndex, 1]){
			return 3;
		}else if(playerTime < scoreTimes[worldIndex, 2]){
			return 2;
		}else{
			return 1;
		}
	}

	void SetWinnerSquarePos(){
	}

	/// <summary>
	/// Refills m_rotateAction and m_restorePlatformsProperties for a retry or menu exit. Enemies
	/// are moved under a fresh node at the origin that spins 180 degrees about y. Platforms are
	/// moved under a fresh node at the bottom edge and made kinematic. With preGeneratePlatforms,
	/// the next platforms are pre-created, flattened to their z rotation and kept kinematic. Each
	/// of them queues a rigidbody restore, and the node swings from 100 degrees x to flat.
	/// </summary>
	protected void GenerateScreenClean(bool rotateEnemies, bool rotatePlatforms, bool preGeneratePlatforms){
		float rotateTime = 0.4f;
		float rotateTimeIncrement = 0.05f;
		m_rotateAction.Clear();
		m_restorePlatformsProperties.Clear();
		if(rotateEnemies){
			// A repeat call destroys the node from the previous call before making a new one.
			if(m_rotateNode1 != null) GameObject.Destroy(m_rotateNode1.gameObject);
			m_rotateNode1 = new GameObject("clearScreenRotateNodeEnemies");
			m_rotateNode1.transform.position = Vector3.zero;
			m_rotateNode1.transform.rotation = Quaternion.identity;
			List<Enemy> enemies = m_gameManagersSet.enemyManager.GetActiveEnemies();
			for(int i = 0, num = enemies.Count; i < num; i++){
				enemies[i].transform.parent = m_rotateNode1.transform;
			}
			Action rotateEnemiesAction = new RotationInterpolation(m_rotateNode1.transform, Vector3.up * 180.0f, rotateTime, Ease.InSin);
			rotateEnemiesAction.SetDelay(0.0f);
			m_rotateAction.Add(rotateEnemiesAction);
			rotateTime += rotateTimeIncrement;
		}
		if(rotatePlatforms){
			if(m_rotateNode2 != null) GameObject.Destroy(m_rotateNode2.gameObject);
			m_rotateNode2 = new GameObject("clearScreenRotateNodePlatforms");
			m_rotateNode2.transform.position = Vector3.down * m_gameManagersSet.scenarioArea.GetHeight() * 0.5f;
			m_rotateNode2.transform.rotation = Quaternion.identity;
			ScenarioPlatforms scenarioPlatforms = m_gameManagersSet.scenarioArea.c_scenarioPlatforms;
			List<Platform> platforms = m_gameManagersSet.scenarioArea.c_scenarioPlatforms.GetPlatforms();
			int numPlatforms = platforms.Count;
			for(int i = 0; i < numPlatforms; i++){
				platforms[i].transform.parent = m_rotateNode2.transform;
				platforms[i].GetComponent<Rigidbody>().isKinematic = true;
			}
			// Without pre-generation, platforms are only reparented and frozen, and no platform
			// rotation is queued.
			if(preGeneratePlatforms){
				scenarioPlatforms.PreCreatePlatforms(false);
				scenarioPlatforms.platformsNode.transform.parent = m_rotateNode2.transform;
				platforms = scenarioPlatforms.GetPlatforms();
				numPlatforms = platforms.Count;
				for(int i = 0; i < numPlatforms; i++){
					Vector3 eulerAngles = platforms[i].transform.rotation.eulerAngles;
					platforms[i].transform.rotation = Quaternion.Euler(0.0f, 0.0f, eulerAngles.z);
					platforms[i].GetComponent<Rigidbody>().isKinematic = true;
					m_restorePlatformsProperties.Add(new ActivateRigidbody(platforms[i].gameObject, true, false));
				}
				Action rotatePlatformsAction = new RotationInterpolation(m_rotateNode2.transform, new Vector3(100.0f, 0.0f, 0.0f), Vector3.up * 0.0f, 0.6f, Ease.InSin);
				m_rotateAction.Add(rotatePlatformsAction);
				rotateTime += rotateTimeIncrement;
			}
		}
	}

	#region secretActions
	/// <summary>
	/// True whenever the current mode is not single-player trials.
	/// </summary>
	protected class ModeWavesOrTrialsConditionAction : ConditionalAction{
		public ModeWavesOrTrialsConditionAction(Action actionA, Action actionB) : base(actionA, actionB){}
		protected override bool ConditionCheck ()
		{
			return (GameMode.current != Game.trialsSingle);
		}
	}

	/// <summary>
	/// Chooses the stamp path (true) or the rank path (false). In world 0 it is always the stamp.
	/// In later worlds it is the stamp only in co-op waves, and not on the final level of a world
	/// in speedrun. So trials past world 0 get the rank.
	/// </summary>
	protected class StampOrRankConditionAction : ConditionalAction{
		public StampOrRankConditionAction(Action actionA, Action actionB) : base(actionA, actionB){}
		protected override bool ConditionCheck ()
		{
			LevelSchedulerListWorlds levelSch = Game.coopWaves.levelSchedulerListWorlds;
			int worldIndex = levelSch.worldIndex;
			if(worldIndex > 0){
				bool worldIsCompleted = levelSch.levelIndex == levelSch.GetNumLevelsInWorld(worldIndex) - 1;
				return GameMode.current == Game.coopWaves && !(Game.coopWaves.speedRunMode && worldIsCompleted);
			}
			return true;
		}
	}

	/// <summary>
	/// True only in co-op waves on the last level index of the current world. Every other mode
	/// counts as not cleared.
	/// </summary>
	protected class WorldClearedOrNotConditionAction : ConditionalAction{
		public WorldClearedOrNotConditionAction(Action actionA, Action actionB) : base(actionA, actionB){}
		protected override bool ConditionCheck ()
		{
			if(GameMode.current == Game.coopWaves){
				var levelSch = Game.coopWaves.levelSchedulerListWorlds;
				return levelSch.levelIndex == levelSch.GetNumLevelsInWorld(levelSch.worldIndex) - 1;
			}
			return false;
			
		}
	}

	/// <summary>
	/// True only in co-op waves with speedrun mode on.
	/// </summary>
	protected class SpeedrunModeConditionAction : ConditionalAction{
		public SpeedrunModeConditionAction(Action actionA, Action actionB) : base(actionA, actionB){}
		protected override bool ConditionCheck ()
		{
			return GameMode.current == Game.coopWaves && Game.coopWaves.speedRunMode;
		}
	}

	/// <summary>
	/// False when there is no expected level; otherwise it follows that level's boss flag.
	/// </summary>
	protected class IsNextLevelBossConditionAction : ConditionalAction{
		public IsNextLevelBossConditionAction(Action actionA, Action actionB) : base(actionA, actionB){}
		protected override bool ConditionCheck ()
		{
			if(LevelManager.expected != null){
				return LevelManager.expected.isBoss;
			}
			return false;
		}
	}
	#endregion secretActions

	/// <summary>
	/// The world-complete overlay. The constructor builds a title, an "almost complete" line and 20
	/// outline and fill dot pairs, all hidden. OnStart rebuilds the animation for the current world
	/// each time. A world with more than 21 levels would index past the 20 dots.
	/// </summary>
	class ShowWorldClearedScreen : ActionList{

		lemon.flat.TickIcon m_originalTickIcon;
		CoopClearScreen m_coopClearScreen;
		TextMesh m_titleText;
		TextMesh m_almostText;
		ActionParallelList m_hideAction;
		GameObject m_levelDotsParent;
		GameObject[] m_levelDots;
		GameObject[] m_levelDotsFilling;
		int m_numLevelDots = 20;

		public ShowWorldClearedScreen(lemon.flat.TickIcon tickIcon, CoopClearScreen coopClearScreen){
			m_coopClearScreen = coopClearScreen;
			m_originalTickIcon = tickIcon;
			m_hideAction = new ActionParallelList();
			// The text prefab follows the style manager's font choice.
			TextMesh pruebaTextMesh = StyleManager.useComicSansWithoutControl ? GamePrefabs.Get().textMeshComicSans : GamePrefabs.Get().textMeshCorbetRegular;

			m_titleText = GameObject.Instantiate(pruebaTextMesh);
			m_titleText.name = "worldCompleteText";
			// Both texts start fully transparent, and colour tweens bring them in.
			m_titleText.color = new Color(0.0f, 0.0f, 0.0f, 0.0f);

			// This text is replaced in OnStart with the version carrying the world number.
			LocalizationManager.TranslatedText lTextWorldXComplete = LocalizationManager.Get().GetTranslatedText(LocalizationManager.FlatHeroesText.WorldXComplete);
			m_titleText.text = lTextWorldXComplete.stringText;
			m_titleText.fontSize = 100;
			m_titleText.transform.localScale = Vector3.one * 0.01f;

			m_almostText = GameObject.Instantiate(pruebaTextMesh);
			m_almostText.name = "almostText";
			m_almostText.color = new Color(0.0f, 0.0f, 0.0f, 0.0f);
			LocalizationManager.TranslatedText lTextAlmostComplete = LocalizationManager.Get().GetTranslatedText(LocalizationManager.FlatHeroesText.AlmostComplete);
			m_almostText.text = lTextAlmostComplete.stringText;
			LocalizationManager.Get().AddTranslatedTextMesh(m_almostText, LocalizationManager.FlatHeroesText.AlmostComplete);
			m_almostText.fontSize = 60;
			m_almostText.transform.localScale = Vector3.one * 0.01f;

			m_levelDotsParent = new GameObject("levelDots");
			m_levelDots = new GameObject[m_numLevelDots];
			m_levelDotsFilling = new GameObject[m_numLevelDots];
			// The outline dot has a 0.2 outer contour with a 0.18 inner contour, while the filling
			// is a solid 0.2 square. Filling a completed level places the solid square inside the
			// outline.
			float dotSize = 0.2f;
			float dotWidth = 0.18f;
			float dotFillingSize = 0.2f;
			float dotRadius = 0.03f;
			for(int i = 0; i < m_numLevelDots; i++){
				QuadRoundedCornersContour grayCorner = new QuadRoundedCornersContour();
				grayCorner.cornerRadius = dotRadius;
				grayCorner.numSegmentsPerCorner = 3;
				grayCorner.width = dotWidth;
				grayCorner.height = dotWidth;

				QuadRoundedCornersContour dotOutContour = new QuadRoundedCornersContour();
				dotOutContour.cornerRadius = dotRadius;
				dotOutContour.numSegmentsPerCorner = 3;
				dotOutContour.width = dotSize;
				dotOutContour.height = dotSize;
				Shape dotShape = Shape.GenerateGameObject();
				dotShape.SetOutContour(dotOutContour);
				dotShape.SetInContour(grayCorner);
				m_levelDots[i] = dotShape.gameObject;
				// A transparent shader is needed because every dot appears and disappears by
				// tweening material alpha.
				m_levelDots[i].GetComponent<Renderer>().material.shader = ShaderUtils.transparentDiffuse;
				m_levelDots[i].name = "levelDot" + i;
				m_levelDots[i].transform.parent = m_levelDotsParent.transform;
				m_levelDots[i].SetActive(false);

				QuadRoundedCornersContour dotFillOutContour = new QuadRoundedCornersContour();
				dotFillOutContour.cornerRadius = dotRadius;
				dotFillOutContour.numSegmentsPerCorner = 3;
				dotFillOutContour.width = dotFillingSize;
				dotFillOutContour.height = dotFillingSize;
				Shape dotFillingShape = Shape.GenerateGameObject();
				dotFillingShape.SetOutContour(dotFillOutContour);
				m_levelDotsFilling[i] = dotFillingShape.gameObject;
				m_levelDotsFilling[i].GetComponent<Renderer>().material.shader = ShaderUtils.transparentDiffuse;
				m_levelDotsFilling[i].name = "levelDotFilling" + i;
				m_levelDotsFilling[i].transform.parent = m_levelDotsParent.transform;
				m_levelDotsFilling[i].SetActive(false);
			}

		}

		/// <summary>
		/// Shows world index + 1, so world index 2 reads as world 3.
		/// </summary>
		protected override void OnStart ()
		{
			LevelSchedulerListWorlds levelSch = Game.coopWaves.levelScheduler as LevelSchedulerListWorlds;
			int worldIndex = levelSch.worldIndex;
			LocalizationManager.TranslatedText lTextWorldXComplete = LocalizationManager.Get().GetTranslatedTextWithParameter(LocalizationManager.FlatHeroesText.WorldXComplete, (worldIndex + 1).ToString());
			m_titleText.text = lTextWorldXComplete.stringText;

			// Both lists are cleared so a repeat run does not stack animations from the previous
			// one.
			m_hideAction.Clear();
			Clear();
			// Gameplay is deactivated, the scenario hidden and the stamp swung away in parallel
			// before the tick icon is switched off.
			ActionParallelList parallelAction = new ActionParallelList();
			parallelAction.Add(Game.Get().Deactivate());
			parallelAction.Add(m_coopClearScreen.m_gameManagersSet.scenarioArea.Hide());
			parallelAction.Add(m_coopClearScreen.m_stampRotationLeave);
			Add(parallelAction);
			Add(new ActivateGameObject(m_originalTickIcon.gameObject, false));
			// whiteIn is the special colour at half alpha and whiteOut the same colour fully
			// transparent. Fades run between these and the opaque colour.
			Color pcColor = StyleManager.Get().GetSpecialColor();
			Color whiteIn = new Color(pcColor.r, pcColor.g, pcColor.b, 0.5f);
			Color whiteOut = new Color(pcColor.r, pcColor.g, pcColor.b, 0.0f);

			Camera cam = Camera.main;
			float screenWidth = cam.pixelWidth;
			float screenHeight = cam.pixelHeight;
			// The title is placed at the centre-top of the screen (50% across, 90% up), 2 units in
			// front of the camera.
			Vector3 titlePosition = cam.ScreenToWorldPoint(new Vector3(0.5f * screenWidth, 0.9f * screenHeight, 2.0f));
			m_titleText.transform.position = titlePosition;
			Add(new TextMeshColorInterpolation(m_titleText, whiteOut, pcColor, 0.2f, Ease.InCirc));

			List<PlayerStats> playingPlayers = m_coopClearScreen.m_gameManagersSet.playerManager.activePlayers;
			ActionParallelList selectPlayersAction = new ActionParallelList();
			// Each active player turns into an icon with movement off and rises 1 unit. Its sticky
			// offset is stored relative to the camera so Sticky mode keeps it at that screen spot
			// after the move.
			for(int i = 0; i < playingPlayers.Count; i++){
				PlayerStats p = playingPlayers[i];
			
				Vector3 playerOwnUIPosition = p.transform.position + Vector3.up * 1.0f;
				p.SetMode(PlayerStats.Mode.Icon);
				p.c_playerMovement.mode = PlayerMovement.Mode.Off;
				p.c_playerMovement.stickyOffset = playerOwnUIPosition - cam.transform.position;
			
				PositionInterpolation pi = new PositionInterpolation(p.transform, playerOwnUIPosition, 0.5f, Ease.InOutBackLight);
				pi.useLocalValues = false;
				pi.useCurrentValueAsStart = true;
				ActionList selectPlayerAction = new ActionList();
				selectPlayerAction.Add(pi);
				selectPlayerAction.Add(new SetPlayerModeAction(p, PlayerStats.Mode.Sticky));
				selectPlayersAction.Add(selectPlayerAction);
			}
			Add(selectPlayersAction);

			bool showOnlyWorldTextAndCompleteText = true;
			float distanceBetweenDots = 0.4f;
			Vector3 dotsCenteredPosition = cam.ScreenToWorldPoint(new Vector3(0.5f * screenWidth, 0.4f * screenHeight, 10.0f));
			m_levelDotsParent.transform.position = dotsCenteredPosition;
			ActionParallelList popAndFillAction = new ActionParallelList();
			ActionParallelList fillingAction = new ActionParallelList();
			ActionParallelList hideDotsAction = new ActionParallelList();
			int numLevelsInWorld = Game.coopWaves.GetNumLevelsInWorld(worldIndex);
			for(int i = 0; i < numLevelsInWorld - 1; i++){
				// Dot i stands for level i + 1, so numLevelsInWorld − 1 dots cover every level but
				// index 0. Any such level not completed switches to the "almost complete" ending.
				bool levelIsCompleted = Game.coopWaves.IsLevelCompleted(worldIndex, i+1);
				if(!levelIsCompleted){
					showOnlyWorldTextAndCompleteText = false;
				}
				GameObject dot = m_levelDots[i];
				dot.SetActive(true);
				// Dots are 0.4 apart and rise from 2 units below. For example, with 9 levels, dot
				// 0 lands at x = (0 − 4.5 + 0.5) × 0.4 = −1.6.
				Vector3 originalPosition = Vector3.zero - Vector3.up * 2.0f + Vector3.right * (i - numLevelsInWorld * 0.5f + 0.5f) * distanceBetweenDots;
				Vector3 finalPosition = Vector3.right * (i - numLevelsInWorld * 0.5f + 0.5f) * distanceBetweenDots;
				dot.transform.localScale = Vector3.one;
				dot.transform.localPosition = originalPosition;
				PositionInterpolation dotPosition = new PositionInterpolation(dot.transform, originalPosition, finalPosition, 0.5f, Ease.OutBackSuperSuperLight);
				dotPosition.useLocalValues = true;
			
				dot.GetComponent<Renderer>().material.color = whiteOut;
				ColorInterpolation dotAppear = new ColorMaterialInterpolation(dot.GetComponent<Renderer>().material, whiteOut, pcColor, 0.5f, Ease.OutBack);
				// Each dot fades and rises 0.05 s after the previous one.
				popAndFillAction.AddWithDelay(dotAppear, 0.05f * i);
				popAndFillAction.AddWithDelay(dotPosition, 0.05f * i);
				// Completed dots are filled one by one, 0.2 s apart. The fill grows from zero, and
				// the last dot grows to 1.3. The outline bursts to 3× while fading from half
				// alpha, with a sound whose effect index is offset by the dot index.
				if(levelIsCompleted){
					GameObject dotFilling = m_levelDotsFilling[i];
					dotFilling.SetActive(true);
					dotFilling.transform.localPosition = finalPosition;
					dotFilling.transform.localScale = Vector3.zero;
					dotFilling.GetComponent<Renderer>().material.color = pcColor;
					float dotFillingFinalSize = 1.0f;
					if(i == (numLevelsInWorld - 2)) dotFillingFinalSize = 1.3f;
					ScaleInterpolation dotFillingGrow = new ScaleInterpolation(dotFilling.transform, Vector3.zero, Vector3.one * dotFillingFinalSize, 0.2f, Ease.Explosion);
					fillingAction.AddWithDelay(dotFillingGrow, 0.2f * i);
					ScaleInterpolation dotHitScale = new ScaleInterpolation(dot.transform, Vector3.one, Vector3.one * 3.0f, 0.4f, Ease.OutCubic);
					ColorInterpolation dotHitColor = new ColorMaterialInterpolation(dot.GetComponent<Renderer>().material, whiteIn, whiteOut, 0.4f, Ease.OutCubic);
					fillingAction.AddWithDelay(dotHitScale, 0.2f * i + 0.05f);
					fillingAction.AddWithDelay(dotHitColor, 0.2f * i + 0.05f);
					SoundLibrary.EffectList effect = (SoundLibrary.EffectList)((int)SoundLibrary.EffectList.ProgressBar_Celebration_Touch + i);
					fillingAction.AddWithDelay(new SoundLibrary.CallPlaySoundAction(effect), 0.2f * i + 0.05f);

					// A celebratory hop of 0.2 units up and back, staggered 0.05 s per dot. It is
					// played only when every level is complete.
					Vector3 dotUpValue = finalPosition + Vector3.up * 0.2f;
					float popTimeForFilInEffect = 0.4f;
					float returnTimeForFilInEffect = 0.6f;
					float pitchTimeForFilInEffect = 0.05f;
					hideDotsAction.AddWithDelay(new PositionInterpolation(dotFilling.transform, finalPosition, dotUpValue, popTimeForFilInEffect, Ease.InOutBack), pitchTimeForFilInEffect * i);
					hideDotsAction.AddWithDelay(new PositionInterpolation(dotFilling.transform, dotUpValue, finalPosition, returnTimeForFilInEffect, Ease.OutBack), pitchTimeForFilInEffect * i + popTimeForFilInEffect);
				}
			}
			Add(popAndFillAction);
			Add(fillingAction);

			// All complete plays the hop. Otherwise the "almost complete" line fades in and slides
			// 0.03 down into place, just under the title.
			if(showOnlyWorldTextAndCompleteText){
				Add(hideDotsAction);
			}else{
				ActionParallelList getAlmostAway = new ActionParallelList();
				getAlmostAway.Add(new TextMeshColorInterpolation(m_almostText, whiteOut, pcColor, 0.2f, Ease.InCirc));
				Vector3 almostPosition = titlePosition - Vector3.up * 0.08f;
				getAlmostAway.Add(new PositionInterpolation(m_almostText.transform, almostPosition + Vector3.up * 0.03f, almostPosition, 0.2f, Ease.InCirc));
				Add(getAlmostAway);
			}

			// Builds the hide animation for this run: both texts and all used dots fade out, and
			// each dot is deactivated after its fade. UpdateAction runs it through Hide when the
			// player leaves.
			m_hideAction.Add(new TextMeshColorInterpolation(m_almostText, whiteOut, 0.2f, Ease.InCirc));
			m_hideAction.Add(new TextMeshColorInterpolation(m_titleText, whiteOut, 0.2f, Ease.InCirc));
			for(int i = 0; i < numLevelsInWorld - 1; i++){
				ActionList dotHideAction = new ActionList();
				dotHideAction.Add(new ColorMaterialInterpolation(m_levelDots[i].GetComponent<Renderer>().material, whiteOut, 0.4f, Ease.OutCubic));
				dotHideAction.Add(new ActivateGameObject(m_levelDots[i], false));
				ActionList dotFillHideAction = new ActionList();
				dotFillHideAction.Add(new ColorMaterialInterpolation(m_levelDotsFilling[i].GetComponent<Renderer>().material, whiteOut, 0.4f, Ease.OutCubic));
				dotFillHideAction.Add(new ActivateGameObject(m_levelDotsFilling[i], false));
				m_hideAction.Add(dotHideAction);
				m_hideAction.Add(dotFillHideAction);
			}
			// Starts the list after it has been filled above.
			base.OnStart();
		}

		public Action Hide(){return m_hideAction;}
	}

	/// <summary>
	/// Waits on the results screen. Each step it updates palette loaders, moves the replica with
	/// the Next hold, and checks for a completed choice. On a choice it queues the matching steps
	/// on m_caseFinishActions and returns Stopped; until then it returns Started.
	/// </summary>
	class UpdateAction : Action{
		public UpdateAction(CoopClearScreen coopFailScreen, bool worldCleared){
			m_coopClearScreen = coopFailScreen;
			m_worldCleared = worldCleared;
		}
		CoopClearScreen m_coopClearScreen;
		float m_previousNextPercentage;
		float m_lastSendAlpha;
		bool m_worldCleared;

		protected override void OnStart ()
		{
			// Background pool generation for the loaded level's enemies runs only while this
			// waits. OnFinish and OnStop turn it off again.
			PoolPreloadManager pm = PoolPreloadManager.Get();
			EnemyManager.main.AddPriorityPoolsForLoadedLevel(pm);
			pm.generateEnabled = true;
			ScenarioArea scenarioArea = m_coopClearScreen.m_gameManagersSet.scenarioArea;
			// Reset on each start so the Next-hold push-back starts from zero.
			m_previousNextPercentage = 0.0f;
			m_lastSendAlpha = 0.0f;

			ChangePaletteHelper.Get().mode = ChangePaletteHelper.Mode.Loader;
			ChangePaletteHelper.Get().Reset();

			// Without a cleared world, the real scenario is swapped for its replica right away,
			// and add-on icons follow the replica unless the logo setting is on. With a cleared
			// world that is fully completed, the last played level of that world is reset to 0.
			if(!m_worldCleared){
				scenarioArea.GetReplaceByReplicaAction().ExecuteNow();
				if(!TestSettings.Get().finishWaveWithLogo){
					AddOnManager.Get().iconsParent.transform.parent = scenarioArea.replica.transform;
				}
			}else{
				LevelSchedulerListWorlds levelSch = Game.coopWaves.levelSchedulerListWorlds;
				if(Game.coopWaves.GetWorldState(levelSch.worldIndex) == CoopWaves.WorldState.Completed){
					GameMenu.SetLastPlayedWavesLevel(levelSch.worldIndex, 0);
				}
			}


			if(Game.trialsSingle == GameMode.current){
				m_coopClearScreen.m_scoreRank.transform.parent = scenarioArea.replica.transform;
				m_coopClearScreen.m_scoreRank.transform.localPosition = Vector3.zero;
			}else if(Game.coopWaves == GameMode.current){
				// In co-op the replica is centred and the tick moves onto it. The tick's y offset
				// is width × logoUpFactor − width × 0.5; for example, width 10 gives 5.7 − 5 =
				// 0.7.
				scenarioArea.replica.transform.position = Vector3.zero;
				if(!TestSettings.Get().finishWaveWithLogo){
					AddOnManager.Get().iconsParent.transform.SetParent(scenarioArea.replica.transform, false);
					AddOnManager.Get().iconsParent.transform.localPosition = AddOnManager.GetScenarioLocalPos();
					m_coopClearScreen.m_tickIcon.transform.parent = scenarioArea.replica.transform;
					m_coopClearScreen.m_tickIcon.transform.localPosition = Vector3.up * (scenarioArea.m_width * m_coopClearScreen.logoUpFactor - scenarioArea.m_width * 0.5f);
				}
			}
		}

		protected override ActionStatus Step ()
		{
			ChangeColorPaletteAction pc = ChangeColorPaletteAction.Get();
			ChangePaletteHelper.Get().Update();
			lemon.flat.ButtonIcon nextActualButton = m_coopClearScreen.m_stageButtons.GetButton(StageButtons.Type.Next);
			ScenarioArea scenarioArea = m_coopClearScreen.m_gameManagersSet.scenarioArea;

			// While the Next hold keeps rising, the second half of the hold pushes the replica
			// along +z. For example, a 0.75 hold gives s = 0.5, InQuad 0.25, so z = 0.5; a full
			// hold gives z = 2. Once the hold stops rising, s decays by 12 × deltaTime per frame,
			// about 0.8 of itself per frame at 60 fps.
			float sendAwayAmount = -2.0f;
			if(m_previousNextPercentage < nextActualButton.heldPercentage){
				float s = Mathf.Clamp01((nextActualButton.heldPercentage - 0.5f) * 2.0f);
				scenarioArea.replica.transform.position = Vector3.back * sendAwayAmount * Easings.InQuad(s);
				m_lastSendAlpha = s;
			}else{
				float s = m_lastSendAlpha - m_lastSendAlpha * 12 * Time.deltaTime;
				scenarioArea.replica.transform.position = Vector3.back * sendAwayAmount * Easings.InQuad(s);
				m_lastSendAlpha = s;
			}
			m_previousNextPercentage = nextActualButton.heldPercentage;
			// The level index is read before the new-level event is dispatched.
			int lastLevel = GameMode.current.levelScheduler.levelIndex;
			// The next-level exit fires on a full Next hold, a full skull hold, automatic continue
			// outside a cleared world, or ShowLogo with automatic continue once accumTime passes 4
			// s. The first clause is the null check and hold together, since && binds tighter than
			// ||.
			if(nextActualButton != null && nextActualButton.heldPercentage == 1.0f
				|| m_coopClearScreen.m_skullIcon.heldPercentage == 1.0f
				|| (m_coopClearScreen.autoContinueToNextLevel && !m_worldCleared)
				|| ((m_coopClearScreen.m_mode == Mode.ShowLogo && (m_coopClearScreen.autoContinueAfterLogo && accumTime > 4.0f)))){
				Game.onNewLevelStarts.Dispatch();
				// Moves on only while the level index is below the scheduler's level count;
				// otherwise the retry and menu checks below still run.
				if(lastLevel < GameMode.current.levelScheduler.numLevels){
					// Leaving a cleared world slides in the next world's palette, unless the
					// palette is locked.
					if(m_worldCleared){
						int newIndex = Game.coopWaves.levelSchedulerListWorlds.worldIndex + 1;
						PaletteName paletteName = Game.coopWaves.levelSchedulerListWorlds.GetWorldPalette(newIndex);
						if(!StyleManager.Get().lockPalette){
							pc.AddChangeRequestSpecific(ChangeColorPaletteAction.ChangeStyle.Slide, Vector3.right, new Vector2(5.0f, 0.0f), 0.6f, paletteName);
						}
					}
					if(m_coopClearScreen.m_mode == Mode.ShowLogo){
						for(int i = 0; i < PlayerManager.numPlayers; i++){
							if(!m_coopClearScreen.m_activePlayersBeforeFinish[i]){
								m_coopClearScreen.m_gameManagersSet.playerManager.allPlayers[i].SetMode(PlayerStats.Mode.Off);
							}
						}
					}
					if(!MusicManager.Get().IsCurrentSongInAnyList()){
						MusicManager.Get().NextSmooth(0.4f);
					}
					// Automatic continue outside a cleared world loads the next level early with
					// snap generation and quick start, then slides it in. Every other next-level
					// exit loads in the third step with normal generation.
					bool restartLevel = m_coopClearScreen.autoContinueToNextLevel && !m_worldCleared;
				
					Game.Get().startMode = Game.StartMode.FromMenu;
					m_coopClearScreen.m_gameManagersSet.scenarioArea.SetGenerateModeGenerate();
					Game.Get().quickStart = false;
					if(restartLevel){
						Game.Get().quickStart = true;
						m_coopClearScreen.m_gameManagersSet.scenarioArea.SetGenerateModeSnap();
						m_coopClearScreen.m_bringNewLevel.Set(Vector3.right * scenarioArea.GetWidth() * 2.0f, Vector3.zero);
						m_coopClearScreen.m_bringNewLevel.time = 0.3f;
					}
					Game.Get().ResetObjects();

					List<PlayerStats> plys = m_coopClearScreen.m_gameManagersSet.playerManager.activePlayers;
					for(int i = 0, num = plys.Count; i < num; i++){
						plys[i].SetDiePosition();
					}

					// The old replica slides 2 widths left while the new scenario comes from 2
					// widths right. For example, width 16 gives −32 and +32 on x.
					m_coopClearScreen.m_leaveOldLevel.Set(Vector3.left * scenarioArea.GetWidth() * 2.0f);m_coopClearScreen.m_rotateAction.timeMode = TimeMode.Real;
					m_coopClearScreen.m_leaveOldLevel.time = 0.3f;

					Vector3 at = Vector3.right * scenarioArea.GetWidth() * 2.0f;
					m_coopClearScreen.m_bringNewLevel.Set(at, Vector3.zero);
					m_coopClearScreen.m_bringNewLevel.time = 0.3f;

					// The second step slides the old level out and hides the buttons. For
					// automatic continue it also loads the next level, snaps the scenario to the
					// right start point, and slides it in after 0.2 s.
					ActionParallelList secondStep = new ActionParallelList();
					secondStep.Add(m_coopClearScreen.m_leaveOldLevel);

					if(restartLevel){
						ActionList brinAction = new ActionList();
						brinAction.Add(GameMode.current.levelScheduler.LoadNextLevelAction());
						brinAction.Add(new SetPositionAction(m_coopClearScreen.m_gameManagersSet.scenarioArea.transform, at, true));
						brinAction.Add(m_coopClearScreen.m_bringNewLevel);
						secondStep.AddWithDelay(brinAction, 0.2f);
					}
					secondStep.Add(m_coopClearScreen.m_stageButtons.Hide());
					secondStep.Add(m_coopClearScreen.m_skullIcon.Hide());

					// The third step clears add-ons, loads the level if not already done, returns
					// the icon parent to normal scale under the real scenario, hides enemies,
					// starts the game and hides the replica.
					ActionParallelList thirdStep = new ActionParallelList();
					thirdStep.Add(AddOnManager.Get().DissapearAction());
					thirdStep.Add(AddOnManager.Get().ClearAction());
					if(!restartLevel){
						thirdStep.Add(GameMode.current.levelScheduler.LoadNextLevelAction());
					}

					thirdStep.Add(new SetScaleAction(AddOnManager.Get().iconsParent.transform, Vector3.one));
					thirdStep.Add(new SetParentAction(AddOnManager.Get().iconsParent.transform, scenarioArea.transform));
					thirdStep.Add(new EnemyManager.HideAllAction(m_coopClearScreen.m_gameManagersSet.enemyManager));

					thirdStep.Add(Game.Get().StartGame());
					thirdStep.Add(new FastForwardIconManager.SetTargetAction(Game.Get().StartGame()));
					thirdStep.Add(new ActivateGameObject(scenarioArea.replica.gameObject, false));

					// The finish animation runs these two steps in order after this action stops.
					// Anything added to thirdStep below still plays, because the list holds the
					// same object.
					m_coopClearScreen.m_caseFinishActions.Add(secondStep);
					m_coopClearScreen.m_caseFinishActions.Add(thirdStep);
					// ShowLogo hides its logo at once and restores music pitch. Players who were
					// not active when the screen started are switched off in the third step. The
					// other modes hide the world-cleared overlay at once.
					if(m_coopClearScreen.m_mode == Mode.ShowLogo){
						m_coopClearScreen.m_logo.gameObject.SetActive(false);
						m_coopClearScreen.m_logo.winnerSquare.gameObject.SetActive(false);
						MusicManager.Get().pitchFactor = 1.0f;
						for(int i = 0; i < PlayerManager.numPlayers; i++){
							if(!m_coopClearScreen.m_activePlayersBeforeFinish[i]){
								thirdStep.Add(new SetPlayerModeAction(PlayerManager.main.allPlayers[i], PlayerStats.Mode.Off));
							}
						}
						if(m_coopClearScreen.socialMediaIcons){
							thirdStep.Add(m_coopClearScreen.m_socialMediaInfo.Hide());
						}
					}else{
						m_coopClearScreen.m_showWorldClearedScreen.Hide().ExecuteNow();
					}
					GameStats.OnNextLevel(this);
					return ActionStatus.Stopped;
				}
			}
			// A full Retry hold restarts: in speedrun the whole current world, otherwise the same
			// level.
			if(m_coopClearScreen.m_stageButtons.GetButton(StageButtons.Type.Retry) != null
				&& m_coopClearScreen.m_stageButtons.GetButton(StageButtons.Type.Retry).heldPercentage == 1.0f){
				m_coopClearScreen.m_showWorldClearedScreen.Hide().ExecuteNow();
				// The speedrun retry reuses the next-level slide but loads the first level of the
				// current world. It swings the rank away, since speedrun runs showed the rank.
				if(GameMode.current==Game.coopWaves && Game.coopWaves.speedRunMode){
					if(!MusicManager.Get().IsCurrentSongInAnyList()){
						MusicManager.Get().NextSmooth(0.4f);
					}
					Game.Get().startMode = Game.StartMode.FromMenu;
					m_coopClearScreen.m_gameManagersSet.scenarioArea.SetGenerateModeGenerate();
					Game.Get().quickStart = false;
					Game.Get().ResetObjects();
					List<PlayerStats> plys = m_coopClearScreen.m_gameManagersSet.playerManager.activePlayers;
					for(int i = 0, num = plys.Count; i < num; i++){
						plys[i].SetDiePosition();
					}

					m_coopClearScreen.m_leaveOldLevel.Set(Vector3.left * scenarioArea.GetWidth() * 2.0f);m_coopClearScreen.m_rotateAction.timeMode = TimeMode.Real;
					m_coopClearScreen.m_leaveOldLevel.time = 0.3f;

					m_coopClearScreen.m_bringNewLevel.Set(Vector3.right * scenarioArea.GetWidth() * 2.0f, Vector3.zero);
					m_coopClearScreen.m_bringNewLevel.time = 0.3f;
					ActionParallelList secondStep = new ActionParallelList();
					secondStep.Add(m_coopClearScreen.m_leaveOldLevel);
					secondStep.Add(m_coopClearScreen.m_bringNewLevel);
					secondStep.Add(m_coopClearScreen.m_stageButtons.Hide());
					secondStep.Add(m_coopClearScreen.m_skullIcon.Hide());
					secondStep.Add(m_coopClearScreen.m_rankRotationLeave);
					ActionParallelList thirdStep = new ActionParallelList();
					thirdStep.Add(AddOnManager.Get().DissapearAction());
					thirdStep.Add(AddOnManager.Get().ClearAction());
					thirdStep.Add(Game.coopWaves.levelSchedulerListWorlds.GetLoadFirstLevelOfCurrentWorldAction());

					thirdStep.Add(new SetScaleAction(AddOnManager.Get().iconsParent.transform, Vector3.one));
					thirdStep.Add(new SetParentAction(AddOnManager.Get().iconsParent.transform, scenarioArea.transform));
					thirdStep.Add(new EnemyManager.HideAllAction(m_coopClearScreen.m_gameManagersSet.enemyManager));

					thirdStep.Add(Game.Get().StartGame());
					thirdStep.Add(new ActivateGameObject(scenarioArea.replica.gameObject, false));

					m_coopClearScreen.m_caseFinishActions.Add(secondStep);
					m_coopClearScreen.m_caseFinishActions.Add(thirdStep);
					GameStats.OnNextLevel(this);
				}else{
					// A normal retry restarts in place with snap generation. The icons, tick and
					// rank go back to their own parents, the real scenario is shown and the
					// replica hidden. The pre-generated platforms then swing up from 100 degrees
					// while the shown stamp or rank swings away. Rigidbodies are restored
					// afterwards, then the retry event fires and the game starts.
					Game.Get().startMode = Game.StartMode.Restart;
					m_coopClearScreen.m_gameManagersSet.scenarioArea.SetGenerateModeSnap();
					Game.Get().quickStart = true;
					Game.Get().ResetObjects();
					List<PlayerStats> plys = m_coopClearScreen.m_gameManagersSet.playerManager.activePlayers;
					for(int i = 0, num = plys.Count; i < num; i++){
						plys[i].SetDiePosition();
					}
					AddOnManager.Get().iconsParent.transform.parent = scenarioArea.transform;
					m_coopClearScreen.m_tickIcon.transform.parent = m_coopClearScreen.m_rotateNodeStamp.transform;
					m_coopClearScreen.m_scoreRank.transform.parent = m_coopClearScreen.m_rotateNodeScoreRank.transform;
					scenarioArea.ActivateRenderers().ExecuteNow();
					scenarioArea.replica.gameObject.SetActive(false);
					m_coopClearScreen.GenerateScreenClean(false, true, true);
					m_coopClearScreen.m_rotateAction.timeMode = TimeMode.Real;
					m_coopClearScreen.m_restorePlatformsProperties.timeMode = TimeMode.Real;
					ActionParallelList initialGenerationActions = new ActionParallelList();
					initialGenerationActions.Add(m_coopClearScreen.m_rotateAction);
					if(Game.coopWaves == GameMode.current){
						if(Game.coopWaves.speedRunMode){
							initialGenerationActions.Add(m_coopClearScreen.m_rankRotationLeave);
						}else{
							initialGenerationActions.Add(m_coopClearScreen.m_stampRotationLeave);
						}
					}else if(Game.trialsSingle == GameMode.current){
						initialGenerationActions.Add(m_coopClearScreen.m_rankRotationLeave);
					}
					initialGenerationActions.Add(m_coopClearScreen.m_stageButtons.Hide());
					if(m_coopClearScreen.m_skullIcon.gameObject.activeInHierarchy)
						initialGenerationActions.Add(m_coopClearScreen.m_skullIcon.Hide());
					initialGenerationActions.Add(new ScaleInterpolation(AddOnManager.Get().iconsParent.transform, Vector3.one, 0.5f, Ease.InOutQuad));
					initialGenerationActions.Add(new EnemyManager.HideAllAction(m_coopClearScreen.m_gameManagersSet.enemyManager));
					m_coopClearScreen.m_caseFinishActions.Add(initialGenerationActions);
					m_coopClearScreen.m_caseFinishActions.Add(m_coopClearScreen.m_restorePlatformsProperties);
					m_coopClearScreen.m_caseFinishActions.Add(s_levelRetryEvent);
					m_coopClearScreen.m_caseFinishActions.Add(Game.Get().StartGame());
					GameStats.OnMatchRestarted(false, this);
				}
				
				return ActionStatus.Stopped;
			}else{
				// Without ducking on finish, holding Menu fades the gameplay music experience. For
				// example, a 0.3 hold gives 0.7.
				lemon.flat.ButtonIcon menuButton = m_coopClearScreen.m_stageButtons.GetButton(StageButtons.Type.Menu);

				if(!CoopClearScreen.duckVolumeOnFinishLevel){
					MusicManager.gamePlayExperience = Mathf.Clamp01(1 - menuButton.heldPercentage);
				}
				// The menu exit fires on a full Menu hold, Escape in ShowLogo, or the test-event
				// content asking to return automatically.
				if((menuButton != null && menuButton.heldPercentage == 1.0f)
					|| ((m_coopClearScreen.m_mode == Mode.ShowLogo && Input.GetKeyDown(KeyCode.Escape))
						|| ((Publishing.Get().content == Publishing.Content.TestEvent && TestEventManager.Get().ShouldAutoGoToMenu())))
				){
					if(!MusicManager.Get().IsCurrentSongInAnyList()){
						MusicManager.Get().NextSmooth(1.2f);
					}
					if(m_coopClearScreen.socialMediaIcons && m_coopClearScreen.m_mode == Mode.ShowLogo){
						m_coopClearScreen.m_socialMediaInfo.Hide().Execute();
					}
					if(m_coopClearScreen.m_mode == Mode.ShowLogo){
						m_coopClearScreen.m_logo.gameObject.SetActive(false);
						m_coopClearScreen.m_logo.winnerSquare.gameObject.SetActive(false);
						MusicManager.Get().pitchFactor = 1.0f;
					}
					if(m_coopClearScreen.m_mode == Mode.FinishLevel){
						m_coopClearScreen.m_showWorldClearedScreen.Hide().ExecuteNow();
					}
				
					Game.Get().startMode = Game.StartMode.FromMenu;
					Game.Get().ResetObjects();
					AddOnManager.Get().iconsParent.transform.parent = scenarioArea.transform;
					if(m_coopClearScreen.m_mode == Mode.FinishLevel){
						m_coopClearScreen.m_tickIcon.transform.parent = m_coopClearScreen.m_rotateNodeStamp.transform;
					}
					m_coopClearScreen.m_scoreRank.transform.parent = m_coopClearScreen.m_rotateNodeScoreRank.transform;
					scenarioArea.ActivateRenderers().ExecuteNow();
		
					scenarioArea.replica.gameObject.SetActive(false);
					// The menu exit spins the enemies away instead of platforms. The menu
					// transition starts 0.1 s late, followed by the menu action, while the stamp
					// or rank swings away and gameplay is deactivated.
					m_coopClearScreen.GenerateScreenClean(true, false, false);

					ActionList getBackAction = new DelayedAction(new GoMenuTransitionAction(Intro.Get().titleLogo, Game.playerManager.allPlayers, GoMenuTransitionAction.ComeFrom.Game), 0.1f);
					getBackAction.Add(GameMenu.GetAction());

					ActionParallelList stepGetOut = new ActionParallelList();
					stepGetOut.Add(new ScaleInterpolation(AddOnManager.Get().iconsParent.transform, Vector3.one, 0.5f, Ease.InQuad));
					stepGetOut.Add(m_coopClearScreen.m_rotateAction);
				
					if(Game.coopWaves == GameMode.current){
						if(Game.coopWaves.speedRunMode){
							stepGetOut.Add(m_coopClearScreen.m_rankRotationLeave);
						}else{
							stepGetOut.Add(m_coopClearScreen.m_stampRotationLeave);
						}
					}else if(Game.trialsSingle == GameMode.current){
						stepGetOut.Add(m_coopClearScreen.m_rankRotationLeave);
					}

					stepGetOut.Add(m_coopClearScreen.m_stageButtons.Hide());
					if(m_coopClearScreen.m_skullIcon.gameObject.activeInHierarchy)
						stepGetOut.Add(m_coopClearScreen.m_skullIcon.Hide());
					stepGetOut.Add(new EnemyManager.HideAllAction(m_coopClearScreen.m_gameManagersSet.enemyManager));
					stepGetOut.Add(Game.Get().Deactivate());
					stepGetOut.Add(AddOnManager.Get().ClearAction());
					stepGetOut.Add(getBackAction);
					m_coopClearScreen.m_rotateAction.timeMode = TimeMode.Real;
					m_coopClearScreen.m_restorePlatformsProperties.timeMode = TimeMode.Real;
					m_coopClearScreen.m_caseFinishActions.Add(stepGetOut);
					m_coopClearScreen.m_caseFinishActions.Add(m_coopClearScreen.m_restorePlatformsProperties);
					GameStats.OnMatchAbort(false, this);
					return ActionStatus.Stopped;
				}
			}
			// No choice is complete yet, so polling continues next frame.
			return ActionStatus.Started;
		}
		protected override void OnFinish ()
		{
			PoolPreloadManager.Get().generateEnabled = false;
		}

		protected override void OnStop()
		{
			PoolPreloadManager.Get().generateEnabled = false;
		}

		/// <summary>
		/// Cancels the holds on every stage button except the given one. Cancelling Next also
		/// cancels the skull, since the skull stands in for Next.
		/// </summary>
		protected void AbortOtherButtonsPress(lemon.flat.ButtonIcon button){
			lemon.flat.ButtonIcon nextButton = m_coopClearScreen.m_stageButtons.GetButton(StageButtons.Type.Next);
			lemon.flat.ButtonIcon retryButton = m_coopClearScreen.m_stageButtons.GetButton(StageButtons.Type.Retry);
			lemon.flat.ButtonIcon menuButton = m_coopClearScreen.m_stageButtons.GetButton(StageButtons.Type.Menu);
			if(nextButton != null && nextButton != button){
				nextButton.AbortPress();
				m_coopClearScreen.m_skullIcon.AbortPress();
			}
			if(retryButton != null && retryButton != button){
				retryButton.AbortPress();
			}
			if(menuButton != null && menuButton != button){
				menuButton.AbortPress();
			}
		}
	}

	/// <summary>
	/// Rebuilt on each start. Each platform is unpinned, given a transparent rear and made dynamic,
	/// then pushed back along −z by a random 2 to 3 widths over 1 s. The distance is divided by the
	/// scenario scale, or by its parent's when there is one. For example, width 10 and scale 0.5
	/// give 40 to 60.
	/// </summary>
	public class ThrowAwayPlatformsAction : ActionParallelList{
		CoopClearScreen m_coopClearScreen;
		public ThrowAwayPlatformsAction(CoopClearScreen coopClearScreen){m_coopClearScreen = coopClearScreen;}
		protected override void OnStart ()
		{
			Clear();

			ScenarioArea scenarioArea = m_coopClearScreen.m_gameManagersSet.scenarioArea;
			List<Platform> platforms = scenarioArea.c_scenarioPlatforms.GetPlatforms();
			int num = platforms.Count;
			float width = scenarioArea.GetWidth();
			if(num > 0){
				for(int i = 0; i < num; i++){
					platforms[i].UnPin();
					platforms[i].twoSidedMesh.SetRearTransparent();
					platforms[i].GetComponent<Rigidbody>().isKinematic = false;
					float s = scenarioArea.transform.localScale.x;
					if(scenarioArea.transform.parent != null){
						s = scenarioArea.transform.parent.localScale.x;
					}
					float k = 1 / s;
					float minDistance = width * 2 * k;
					float maxDistance = width * 3 * k;
					Add(new PositionInterpolation(platforms[i].transform, platforms[i].transform.position - Vector3.forward * Random.Range(minDistance, maxDistance), 1.0f, Ease.Explosion));
				}
			}
			base.OnStart();
		}
	}

	/// <summary>
	/// Finishes in one step. In competitive modes it hands the first winning square to the logo;
	/// otherwise it does nothing.
	/// </summary>
	public class PassPowToTitle : Action{
		CoopClearScreen coopClearScreen;
		public PassPowToTitle(CoopClearScreen coopClearScreen){this.coopClearScreen = coopClearScreen;}
		protected override ActionStatus Step ()
		{
			if(GameMode.current.isCompetitive){
				WinerSquare winerSquare = Game.Get().GetWinningSquares()[0];
				coopClearScreen.m_logo.SetPow(winerSquare);
			}
			return ActionStatus.Stopped;
		}
	}

	/// <summary>
	/// Tells the game mode about each stamp step from the start of the list until the stamp swing
	/// has begun and ended. It skips this on the last level of a co-op world outside the trailer
	/// setting, then steps the list as usual.
	/// </summary>
	class StampAnimation : ActionList{
		public Action actualAnimation;
		bool actualAnimationStared = false;
		protected override void OnStart ()
		{
			actualAnimationStared = false;
			base.OnStart ();
		}
		protected override ActionStatus Step ()
		{
			bool levelForBoss = false;
			if((GameMode.current == Game.coopWaves) && !TestSettings.Get().trailerStageHowTo){
				var levelScheduler = Game.coopWaves.levelSchedulerListWorlds;
				levelForBoss = levelScheduler.levelIndex == levelScheduler.GetNumLevelsInWorld(levelScheduler.worldIndex) - 1;
			}
			if(!actualAnimationStared || actualAnimation.IsActive()){
				if (!levelForBoss) {
					GameMode.current.OnStampAnimationStep();
				}
		}
			// Latches once the stamp swing has been seen active, so the forwarding stops after the
			// swing ends.
			actualAnimationStared |= actualAnimation.IsActive();
			return base.Step();
		}
}
}
}
