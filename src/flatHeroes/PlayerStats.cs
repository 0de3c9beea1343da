/*
 * Per-player hub that holds a player's stats, color, controller slot and mode, and forwards
 * lifecycle calls to its sibling components. Init must run first: it builds the mesh and its rear
 * color-change overlay, assigns the controller and pause button, calls each component's Init with
 * this object, builds the attack lock lists and prebuilds the color-change and show animations
 * that PointToColor and Show reuse. LateInit then initialises the pulse effects. Freeze, UnFreeze
 * and Restart fan out to the components, Hit sends damage to the shield or to dying, and SetMode
 * moves the player between Player and the Icon, Sticky and Off states.
 */
using UnityEngine;
using lemon;

namespace flatHeroes {
	public class PlayerStats : MonoBehaviour {

		public enum KillCause {
			/// <summary>
			/// Count is not a cause: it is the number of real causes and sizes m_kills, so any new
			/// cause must go before it.
			/// </summary>
			Attack,Bullet,DangerPlatform,Enemy,Replay,Count
		};

		/// <summary>
		/// SetMode treats Player as the playable state and Icon, Sticky and Off as non-playable;
		/// IsModeHud counts only Icon and Sticky.
		/// </summary>
		public enum Mode {
			Player,
			Sticky,
			Icon,
			Off
		}


		//
		//
		// EVENT DATA

		public class PlayerData : lemon.EventData {
			public PlayerStats player;
		}


		//
		//
		// PROPERTIES
		
		public static float defaultScale = 0.3f;
		public static string playerTag = "Player";
		
		public FHPlayerID playerID {get; private set;}

		public PlayerManager playerManager {get; private set;}
		
		/// <summary>
		/// Built once in Init. BlockAttacks and UnBlockAttacks return these same instances rather
		/// than fresh ones.
		/// </summary>
		public lemon.ActionList m_blockAttacks;
		public lemon.ActionList m_allowAttacks;
		
		/// <summary>
		/// Written by SetDiePosition and read by SetOnDiePositionAction to put the player back
		/// where it was.
		/// </summary>
		public Vector3 lastDiePosition {
			get {return m_lastDiePosition;}
		}


		//
		//
		// PUBLIC - MEMBERS

		public PlayerData playerEventData;
		
		public RangeAttack rangeAttack;
		
		/// <summary>
		/// Set true by Restart; Hit does nothing but warn while this is false.
		/// </summary>
		public bool alive;
		/// <summary>
		/// Target color. It is set at once by the color methods, while the mesh front color may
		/// change later during the animation.
		/// </summary>
		public Color m_color;
		
		public PlayerMovement c_playerMovement;
		public Charge c_charge;
		public RangeAttack c_rangeAttack;
		public Shield c_shield;
		public SpeedLines c_speedLines;
		public DieAndRespawn c_dieAndRespawn;
		public lemon.flat.TwoSidedRoundedQuadrillateral c_twoSidedMeshControl;
		public AttackCircle c_attackCircle;
		public MultikillListener c_multikillListener;
		public PlayerController c_playerController;
		public lemon.PlayerInput c_playerInput;
		public PlayerExperience c_playerExperience;
		public PlayerSymbolsManager c_playerSymbolsManager;
		public ReplayablePlayer c_replayablePlayer;
		public SpawnPreview c_spawnPreview;
		public PlayerPulseEffects c_playerPulseEffects;
		public PlayerRocket c_playerRocket;

		public Rigidbody c_rigidBody;
		public ParticleSystem c_dashParticles;

		public PlayerSummoning c_playerSummoning;
		public PlayerTaunt c_playerTaunt;

		public PlayerGhost c_playerGhost;
		
		public PlayerScoreText c_playerScoreText;




		//
		//
		// PRIVATE

		private PlayerStats.Mode m_previous;
		/// <summary>
		/// Defaults to Player, the enum's first value, so SetMode(Player) on a fresh object returns
		/// early.
		/// </summary>
		private Mode m_mode;

		private int m_playerIndex;

		private Vector3 m_lastDiePosition;

		// Stats
		private int[] m_kills;
		private int m_deaths;
		private bool m_amIAwesome;

		// Params
		private bool m_fronzen;
		
		/// <summary>
		/// Pause button created in Init; SetControllerIndex adds it to and removes it from the
		/// PauseManager.
		/// </summary>
		private PauseManager.PauseButton m_pause;
		public bool m_hackGodMode;
		
		private lemon.flat.Shape m_colorChangeShape;
		public bool allowPaletteRotate;
		
		/// <summary>
		/// At or below -2 means AI, 0 means no controller, and 1 up to MenuInput.maxNumControllers
		/// is a controller slot. Freeze addresses gamepad slot minus one.
		/// </summary>
		private int m_controllerIndex;
		
		/// <summary>
		/// -1 means no team; GetTeam then falls back to the player index.
		/// </summary>
		private int m_team;
		
		private lemon.Action m_show;
		private lemon.ActionList m_changeColorPoint;
		private lemon.LemonObject.SetColorObjectAction m_setColorAction;
		/// <summary>
		/// Its end color is overwritten before each run of m_changeColorPoint.
		/// </summary>
		private lemon.LemonObject.ColorObjectInterpolation m_speedLinesColorTransition;		//used for the on click change color effect

		/// <summary>
		/// Sets up the player for the given slot index. Everything below CreateAnimations depends
		/// on the mesh and components being ready, so the order of steps matters.
		/// </summary>
		public void Init(int index, PlayerManager playerManager) {
			playerID = new FHPlayerID(this);
			playerEventData = new PlayerData();
			playerEventData.player = this;
			transform.localScale = Vector3.one * defaultScale;
			this.playerManager = playerManager;
			Reparent();
			m_fronzen = false;
			allowPaletteRotate = true;
			
			// Mesh
			c_twoSidedMeshControl = lemon.flat.TwoSidedRoundedQuadrillateral.GenerateGameObject(StyleManager.Get().playerRoundness, 4, false);
			c_twoSidedMeshControl.transform.parent = transform;
			lemon.TransformExtensionMethods.ResetLocal(c_twoSidedMeshControl.transform);
			c_twoSidedMeshControl.SetFrontColor(StyleManager.Get().GetPlayerColour(index));
			// The rear shape becomes the overlay that grows over the player during a color change.
			// It sits just behind the front at z -0.0001 and stays hidden until the animation
			// activates it.
			m_colorChangeShape = c_twoSidedMeshControl.GetRearShape();
			m_colorChangeShape.transform.rotation = Quaternion.identity;
			m_colorChangeShape.transform.localPosition = new Vector3(0f, 0f, -0.0001f);
			m_colorChangeShape.gameObject.SetActive(false);
			
			m_team = -1;

			// Components.
			// This reference must be set before the others Init functions.
			m_previous = PlayerStats.Mode.Player;
			m_playerIndex = index;
			// Player 0 maps to controller 1, player 1 to controller 2, and so on.
			m_controllerIndex = index + 1;
			m_pause = PauseManager.Get().AddPauseButton(this, GetColor());
			// m_controllerIndex already holds this value, so the call only has an effect when the
			// clamp inside moves it, for example when index + 1 is above
			// MenuInput.maxNumControllers.
			SetControllerIndex(m_controllerIndex);
			
			c_playerController.Init(this);
			c_playerMovement.Init(this);
			c_attackCircle.Init(this);
			c_multikillListener.Init(this);
			c_charge.Init(this);
			c_rangeAttack.Init(this);
			c_shield.Init(this);
			c_speedLines.Init (this, 3);
			c_dieAndRespawn.Init(this, playerManager);
			c_playerExperience.Init(this);
			c_playerSymbolsManager.Init(this);
			c_spawnPreview.Init(this);
			c_playerRocket.Init(this);
			c_playerSummoning.Init(this);
			c_playerTaunt.Init(this);
			c_playerGhost.Init(this);
			c_playerScoreText.Init(this);

			c_rigidBody = GetComponent<Rigidbody>();
			// Parks the player at (-1000, -1000, -1000) until it is positioned and shown.
			transform.position = Vector3.one*-1000f;
			
			// Both lists touch the same three scripts, range attack, attack circle and charge, one
			// locking them and one unlocking them.
			m_blockAttacks = new lemon.ActionList();
			m_blockAttacks.Add(new lemon.LockInputAction(c_playerInput, c_rangeAttack, lemon.LockMode.LockScript));
			m_blockAttacks.Add(new lemon.LockInputAction(c_playerInput, c_attackCircle, lemon.LockMode.LockScript));
			m_blockAttacks.Add(new lemon.LockInputAction(c_playerInput, c_charge, lemon.LockMode.LockScript));
			m_allowAttacks = new lemon.ActionList();
			m_allowAttacks.Add(new lemon.LockInputAction(c_playerInput, c_rangeAttack, lemon.LockMode.UnlockScript));
			m_allowAttacks.Add(new lemon.LockInputAction(c_playerInput, c_attackCircle, lemon.LockMode.UnlockScript));
			m_allowAttacks.Add(new lemon.LockInputAction(c_playerInput, c_charge, lemon.LockMode.UnlockScript));

			// Stats
			m_kills = new int[(int)KillCause.Count];
			m_color = StyleManager.Get().GetPlayerColour(m_playerIndex);

			if (TestSettings.Get().allowChangePaletteOnGame) {
				// Subscribes only when the test setting is on; OnStartPalleteChange checks the
				// setting again.
				ChangeColorPaletteAction.onPaletteChangeStart.Subscribe(OnStartPalleteChange);
			}
			
			// Keyboard mode: player 0 asks for slot 5 (clamped by SetControllerIndex) and the
			// others shift down one. For example, player 1 goes from slot 2 to slot 1.
			if(TestSettings.Get().keyboardControlP1) {
				if(index==0) {
					SetControllerIndex(5);	
				} else {
					SetControllerIndex(m_controllerIndex - 1);
				}
			}
			
			// Runs last because the animations capture the mesh, its contours, the overlay shape
			// and the speed lines created above.
			CreateAnimations();
		}

		/// <summary>
		/// Must be called after Init, since the pulse effects receive the fully set-up player.
		/// </summary>
		public void LateInit() {
			c_playerPulseEffects.Init(this);
		}
		
		/// <summary>
		/// Timings trace to timeRotateColor 0.24, timeShowSpeedLines 0.048 and timeOuColorChange
		/// 0.512 seconds, for 0.8 in total.
		/// </summary>
		private void CreateAnimations() {
			//create the animations to appear or change color. this is done like this to do only once and dont create garbage
			
			float timeOut = 0.8f;
			float timeRotateColor = timeOut*0.3f;
			float timeShowSpeedLines = timeRotateColor*0.2f;
			float timeOuColorChange = timeOut - timeRotateColor - timeShowSpeedLines;
			
			m_changeColorPoint = new lemon.ActionList();
			
			var roundedCornerContour = c_twoSidedMeshControl.GetRearContour();
			
			//first, big circle with new color rotating around
			var rotatingCircle = new lemon.ScaleInterpolation(this.m_colorChangeShape.transform, 1f, timeOuColorChange, lemon.Ease.OutCubic);
			// Grows the overlay from whatever scale it has when the step starts, up to 1.
			rotatingCircle.useCurrentValueAsStart = true;
			
			//change speed lines color
			m_speedLinesColorTransition = new lemon.LemonObject.ColorObjectInterpolation(c_speedLines, Color.black, timeOuColorChange, lemon.Ease.OutQuad);
			
			//get the color change action to change the color later 
			m_setColorAction = new lemon.LemonObject.SetColorObjectAction( c_twoSidedMeshControl.GetFrontShape(), Color.black);
			
			//some things parallel
			var rotatingCircleParallel = new lemon.ActionParallelList();
			rotatingCircleParallel.Add(rotatingCircle);
			rotatingCircleParallel.Add(new lemon.RotationInterpolation(this.m_colorChangeShape.transform, Vector3.forward * 20f, Vector3.forward * 90f, timeOuColorChange * 0.8f, lemon.Ease.OutQuad));
			rotatingCircleParallel.Add(new lemon.flat.QuadRoundedCornersContour.CornerRadiusInterpolation(roundedCornerContour, StyleManager.Get().playerRoundness,timeOuColorChange, lemon.Ease.OutQuadCubic));
			rotatingCircleParallel.Add(m_speedLinesColorTransition);
			
			// First the overlay is shown with a corner radius of 0.5 and pops from scale 0 to 0.35
			// in 0.24 s. The rotating, growing part starts after 0.288 s.
			var stepColorChangeRotation = new lemon.ActionParallelList();
			stepColorChangeRotation.Add(new lemon.ActivateGameObject(m_colorChangeShape.gameObject, true));
			stepColorChangeRotation.Add(new lemon.flat.QuadRoundedCornersContour.SetCornerRadiusAction(roundedCornerContour, 0.5f));
			stepColorChangeRotation.Add(new lemon.ScaleInterpolation(m_colorChangeShape.transform, 0f, 0.35f, timeRotateColor, lemon.Ease.OutBackStrong));
			stepColorChangeRotation.AddWithDelay(rotatingCircleParallel, timeRotateColor + timeShowSpeedLines);
			
			// Sequence: the overlay covers the player, then the front takes the new color, its
			// renderer is enabled, its corner radius is restored and the overlay is hidden again.
			m_changeColorPoint.Add(stepColorChangeRotation);
			m_changeColorPoint.Add(m_setColorAction);
			m_changeColorPoint.Add(new lemon.ActivateRenderer(c_twoSidedMeshControl.GetFrontRenderer().gameObject, true, false));
			m_changeColorPoint.Add(new lemon.flat.QuadRoundedCornersContour.SetCornerRadiusAction(c_twoSidedMeshControl.GetFrontContour(), StyleManager.Get().playerRoundness));
			m_changeColorPoint.Add(new lemon.ActivateGameObject(m_colorChangeShape.gameObject, false));
			
			//now, show appearing effect
			m_show = new ShowAction(this);
		}
		
		/// <summary>
		/// Returns the same ShowAction each time, so its state is shared across callers.
		/// </summary>
		public lemon.Action Show() {
			return m_show;
		}
		
		public void SetModeCircle() {
			c_playerMovement.SetModeCircle();
			// A radius of 0.6 on both contours gives the round look; SetModeSquare restores the
			// style roundness.
			c_twoSidedMeshControl.roundedQuadrilateralContourA.cornerRadius = 0.6f;
			c_twoSidedMeshControl.roundedQuadrilateralContourB.cornerRadius = 0.6f;

		}

		public void SetModeSquare() {
			c_playerMovement.SetModeSquare();
			c_twoSidedMeshControl.roundedQuadrilateralContourA.cornerRadius = StyleManager.Get().playerRoundness;
			c_twoSidedMeshControl.roundedQuadrilateralContourB.cornerRadius = StyleManager.Get().playerRoundness;

		}

		public int GetPlayerIndex() {
			return m_playerIndex;
		}


		public void Freeze() {
			// Only a positive index is a gamepad. Intensity 0 stops both rotors on pad index minus
			// one; AI and no-controller players skip this.
			if (GetControllerIndex() > 0) {
				lemon.GamePad.Vibrate(GetControllerIndex() - 1, lemon.VibrateRotor.Strong, 0f);
				lemon.GamePad.Vibrate(GetControllerIndex() - 1, lemon.VibrateRotor.Weak, 0f);
			}
			m_fronzen = true;
			c_playerMovement.Freeze();
			c_attackCircle.Freeze();
			c_charge.Freeze();
			c_rangeAttack.Freeze();
			c_shield.Freeze();
			c_dieAndRespawn.Freeze();
			c_multikillListener.Freeze();
			c_playerRocket.Freeze();
			c_playerSummoning.Freeze();
		}

		/// <summary>
		/// Undoes Freeze on the same nine components.
		/// </summary>
		public void UnFreeze() {
			m_fronzen = false;
			c_playerMovement.UnFreeze();
			c_attackCircle.UnFreeze();
			c_charge.UnFreeze();
			c_rangeAttack.UnFreeze();
			c_shield.UnFreeze();
			c_dieAndRespawn.UnFreeze();
			c_multikillListener.UnFreeze();
			c_playerRocket.UnFreeze();
			c_playerSummoning.UnFreeze();
		}


		public bool IsFrozen() {
			return m_fronzen;
		}

		/// <summary>
		/// Does not clear the frozen flag or the stats; it resets the components and marks the
		/// player alive.
		/// </summary>
		public void Restart() {
			c_playerMovement.Restart();
			c_attackCircle.Restart();
			c_charge.Restart();
			c_shield.Restart();
			c_rangeAttack.Restart();
			c_multikillListener.Restart();
			c_playerRocket.Restart();
			c_playerSummoning.Restart();
			alive = true;
		}

		/// <summary>
		/// Clears deaths, every kill counter, the dash and the awesome flag. m_kills must exist, so
		/// this call needs Init first.
		/// </summary>
		public void ResetStats() {
			m_deaths = 0;
			for(int i=0;i<(int)PlayerStats.KillCause.Count;i++) {
				m_kills[i] = 0;
			}
			ResetDash();
			m_amIAwesome = false;
		}
		
		public void SetAI() {
			SetControllerIndex(-2);
		}

		public void SetControllerIndex(int index) {
			// AI indices are stored unclamped. The pause button is removed and listeners are
			// notified.
			if(index <= -2) {
				m_controllerIndex = index;
				PlayerManager.onPlayersControllersChanged.Dispatch();
				PauseManager.Get().RemovePauseButton(m_pause);
				c_playerController.SetControllerIndex(index);
				return;
			}
			// Clamps to the range 0 to maxNumControllers. For example, -1 becomes 0, which is
			// treated as no controller.
			index = Mathf.Max(0, index);
			index = Mathf.Min(index, lemon.MenuInput.maxNumControllers);
			if(index != m_controllerIndex) {
				// The pause button comes back when leaving "no controller", or when leaving AI for
				// a real slot. Going from AI to 0 takes the removal branch instead.
				if(m_controllerIndex==0 || (m_controllerIndex<=-2 && index!=0)) {
					PauseManager.Get().AddPauseButton(m_pause);
				} else if(index==0) {
					PauseManager.Get().RemovePauseButton(m_pause);
					c_playerController.SetControllerNone();
				}
				if(index!=0) {
					m_controllerIndex = index;
					c_playerController.SetControllerIndex(m_controllerIndex);
					m_pause.button = "Pause";
				}
				m_controllerIndex = index;
				PlayerManager.onPlayersControllersChanged.Dispatch();
			}
		}

		public int GetControllerIndex() {
			return m_controllerIndex;
		}

		/// <summary>
		/// Clears the awesome flag and ends the range attack; YouAreAwesomeNow does the reverse.
		/// </summary>
		public void YouSucker() {
			m_amIAwesome = false;
			c_rangeAttack.Finish();
		}

		public void YouAreAwesomeNow() {
			m_amIAwesome = true;
			c_rangeAttack.Use();
		}

		public bool AreYouAwesome() {
			return m_amIAwesome;
		}

		/// <summary>
		/// True if any winning square targets this transform. The loop checks every square, and an
		/// empty array gives false.
		/// </summary>
		public bool DoesItHavePow() {
			WinerSquare[] ws = Game.Get().GetWinningSquares();
			bool withPow = false;
			Transform t = this.transform;
			for (int i = 0; i < ws.Length; i++) {
				withPow |= ws[i].m_target == t;
			}
			return withPow;
		}

		/// <summary>
		/// cause must be a real cause; Count is one past the last slot of m_kills.
		/// </summary>
		public int GetKills(KillCause cause) {
			return m_kills[(int)cause];
		}

		public int GetTotalKills() {
			int kills = 0;
			for (int i = 0; i < (int)KillCause.Count; i++) {
				kills += m_kills[i];
			}
			return kills;
		}

		public int GetDeaths() {
			return m_deaths;
		}
		
		/// <summary>
		/// Kills of players also feed the multikill listener; the pickup overload below only
		/// counts.
		/// </summary>
		public void AddKill(PlayerStats victim, KillCause cause) {
			m_kills[(int)cause] ++;
			c_multikillListener.NotifyKill(victim);
		}
		
		public void AddKill(PickUp victim, KillCause cause) {
			m_kills[(int)cause] ++;
		}

		public void SetDiePosition() {
			m_lastDiePosition = transform.position;
		}

		public Renderer GetRenderer() {
			return c_twoSidedMeshControl.GetFrontRenderer();
		}

		/// <summary>
		/// Writes the color into the prebuilt actions before running them, so the front only takes
		/// the new color once the overlay has grown over it.
		/// </summary>
		public void PointToColor(Color color) {
			m_color = color;
			m_setColorAction.color = color;
			m_speedLinesColorTransition.end = color;
			m_pause.color = color;
			m_colorChangeShape.color = color;
			m_changeColorPoint.Execute();
		}
		
		public lemon.Action ConvertToCircle(float time, Color color) {
			lemon.LemonObject.ColorObjectInterpolation colorAction;
			return ConvertToCircle(time, color, out colorAction);
		}

		/// <summary>
		/// The corner radius goes to 0.5 over a fixed 0.2 s regardless of time. Scale goes to 0.1
		/// and rotation to 90 degrees about z, both from the current values. colorAction is handed
		/// out so callers can adjust the color tween.
		/// </summary>
		public lemon.Action ConvertToCircle(float time, Color color, out lemon.LemonObject.ColorObjectInterpolation colorAction) {
			var scale = new lemon.ScaleInterpolation(transform, 0.1f, time, lemon.Ease.OutBackLight); scale.useCurrentValueAsStart = true;
			var rotate = new lemon.RotationInterpolation(transform, Vector3.forward * 90f, time, lemon.Ease.Linear); rotate.useCurrentValueAsStart = true;
			colorAction = new lemon.LemonObject.ColorObjectInterpolation(c_twoSidedMeshControl.roundedQuadrilateralContourA.GetShape(), color, time, lemon.Ease.InQuad);
			var result = new lemon.ActionParallelList();
			result.Add(new lemon.flat.QuadRoundedCornersContour.SetNumSegmentsPerCornerAction(c_twoSidedMeshControl.roundedQuadrilateralContourA, 16));
			result.Add(new lemon.flat.QuadRoundedCornersContour.CornerRadiusInterpolation(c_twoSidedMeshControl.roundedQuadrilateralContourA, 0.5f, 0.2f, lemon.Ease.InQuad));
			result.Add(colorAction);
			result.Add(scale);
			result.Add(rotate);
			return result;
		}

		public lemon.Action ConvertToSquaredShape(float time) {
			lemon.LemonObject.ColorObjectInterpolation colorAction;
			// Defaults to scale 0.20, the same as the other overloads.
			return ConvertToSquaredShape(time, 0.20f, false, out colorAction);
		}

		public lemon.Action ConvertToSquaredShapeJump(float time) {
			lemon.LemonObject.ColorObjectInterpolation colorAction;
			return ConvertToSquaredShape(time, 0.20f, true, out colorAction);
		}

		public lemon.Action ConvertToSquaredShape(float time, out lemon.LemonObject.ColorObjectInterpolation colorAction) {
			return ConvertToSquaredShape(time, 0.20f, false, out colorAction);
		}

		/// <summary>
		/// Returns to the current palette color for this index and the style roundness, the radius
		/// over a fixed 0.4 s. A jump rises 0.06 over 70% of time and drops back over 30%, for
		/// example 0.7 s and 0.3 s when time is 1, for no net movement.
		/// </summary>
		public lemon.Action ConvertToSquaredShape(float time, float scale, bool jump, out lemon.LemonObject.ColorObjectInterpolation colorAction) {
			var scaleAction = new lemon.ScaleInterpolation(transform, scale, time, lemon.Ease.OutBackLight); scaleAction.useCurrentValueAsStart = true;
			var rotate = new lemon.RotationInterpolation(transform, Quaternion.identity, time, lemon.Ease.OutQuadCubic); rotate.useCurrentValueAsStart = true;
			colorAction = new lemon.LemonObject.ColorObjectInterpolation(c_twoSidedMeshControl.roundedQuadrilateralContourA.GetShape(), StyleManager.currentPalette.players[GetPlayerIndex()], time, lemon.Ease.InQuad);
			var result = new lemon.ActionParallelList();
			result.Add(new lemon.flat.QuadRoundedCornersContour.CornerRadiusInterpolation(c_twoSidedMeshControl.roundedQuadrilateralContourA, StyleManager.Get().playerRoundness, 0.4f, lemon.Ease.InQuad));
			result.Add(colorAction);
			result.Add(scaleAction);
			result.Add(rotate);
			if (jump) {
				Vector3 maxSize = Vector3.up * 0.06f;
				lemon.ActionList jumpSequence = new lemon.ActionList();
				jumpSequence.Add(new lemon.PositionInterpolationRelative(transform, maxSize, time * 0.7f, lemon.Ease.OutQuad));
				jumpSequence.Add(new lemon.PositionInterpolationRelative(transform, -maxSize,time * 0.3f, lemon.Ease.OutQuad));
				result.Add(jumpSequence);
			}
			return result;
		}

		/// <summary>
		/// Reads the mesh front color, which can lag behind m_color while a color animation runs.
		/// </summary>
		public Color GetColor() {
			return c_twoSidedMeshControl.GetFrontColor();
		}

		public Color GetOriginalColor() {
			return StyleManager.Get().GetPlayerColour(m_playerIndex);
		}

		public void SetColor(Color color, bool animation) {
			m_color = color;
			// With animation, PointToColor does the change through the overlay; without it, the
			// front shape is recolored at once.
			if (animation) PointToColor(m_color); else c_twoSidedMeshControl.GetFrontShape().color = color;
			m_pause.color = m_color;
			c_speedLines.SetColor(m_color);
		}

		public void SetColorNow(Color color) {
			m_color = color;
			c_twoSidedMeshControl.SetFrontColor(color);
			m_pause.color = color;
			c_speedLines.SetColor(color);
		}
		
		
		//dirty way to change colors when the effect comes in
		public void OnStartPalleteChange(lemon.Event caller) {
			// Acts only in game, with the palette test setting on and a player index other than
			// -1.
			if (TestSettings.Get().allowChangePaletteOnGame && Game.Get().GetState() == Game.State.InGame && GetPlayerIndex() != -1) {
				c_speedLines.OnStartPalleteChange();
			}
		}

		
		/// <summary>
		/// Takes its colors from the current StyleManager palette; the non-animated SetColor means
		/// no overlay effect.
		/// </summary>
		public void OnPaletteChange() {
			Color special = StyleManager.Get().GetSpecialColor();
			SetColor(StyleManager.Get().GetPlayerColour(m_playerIndex), false);
			c_shield.SetColor(special);
			c_rangeAttack.SetColor(special);
			c_attackCircle.OnPaletteChange();
			c_charge.OnPaletteChange();
			c_playerRocket.OnPaletteChange();
			c_playerSummoning.OnPaletteChange();
		}
		
		
		public void ApplyPalette(Palette palette) {
			ApplyPalette(palette, 0);
		}
		
		//set a color palette to this character but with an offset in its colour index
		public void ApplyPalette(Palette palette, int colorIndexOffset) {
			// For example, with 4 players, index 3 and offset 2 give (3 + 2) % 4 = 1. The sum must
			// not be negative, since C# % keeps the sign.
			int playerIndex = (m_playerIndex + colorIndexOffset) % PlayerManager.numPlayers;
			Color special = palette.special;
			SetColor(palette.players[playerIndex], false);
			c_shield.SetColor(special);
			c_rangeAttack.SetColor(special);
			c_attackCircle.ApplyPalette(palette);
			c_charge.ApplyPalette(palette);
			c_playerRocket.ApplyPalette(palette);
			c_speedLines.color = palette.players[playerIndex];
		}

		public void Implode() {
			c_dieAndRespawn.Implode();
		}

		public void StopDie() {
			c_dieAndRespawn.Stop();
		}
		
		public void SetChunksPositionAndStop(Vector3 pos) {
			c_dieAndRespawn.SetChunksPositionAndStop(pos);
		}

		/// <summary>
		/// Returns the range attack's disappear action for the caller to run.
		/// </summary>
		public lemon.Action Deactivate() {
			return c_rangeAttack.Disappear();
		}

		public TwoSidedMeshControl GetTwoSidedMesh() {
			return c_twoSidedMeshControl;
		}

		public bool IsAlive() {
			return alive;
		}

		public void AllowVerticalControl(bool verticalControl) {
			c_playerMovement.allowVerticalControl = verticalControl;
		}

		public void AddDeath(PlayerStats killer) {
			m_deaths++;
		}

		/// <summary>
		/// Returns the shared list built in Init; the caller must execute it.
		/// </summary>
		public lemon.Action BlockAttacks() {
			return m_blockAttacks;
		}
		
		public lemon.Action UnBlockAttacks() {
			return m_allowAttacks;
		}
		
		/// <summary>
		/// One-shot action: it calls PointToColor on its first step and reports Stopped straight
		/// away.
		/// </summary>
		public class SetColorAction : lemon.Action {
			public Color color;
			private PlayerStats m_playerStats;
			public SetColorAction(PlayerStats playerStats, Color color) {
				m_playerStats = playerStats;
				this.color = color;
			}
			protected override lemon.ActionStatus Step() {
				m_playerStats.PointToColor(color);
				return lemon.ActionStatus.Stopped;
			}
		}
		
		/// <summary>
		/// One-shot action that moves the player back to its recorded die position.
		/// </summary>
		public class SetOnDiePositionAction : lemon.Action {
			private PlayerStats m_playerStats;
			public SetOnDiePositionAction(PlayerStats playerStats) {
				m_playerStats = playerStats;
			}
			protected override lemon.ActionStatus Step() {
				m_playerStats.transform.position = m_playerStats.lastDiePosition;
				return lemon.ActionStatus.Stopped;
			}
		}

		/// <summary>
		/// Damage is ignored when the player is dead, with a warning, or frozen. Otherwise an
		/// active shield takes it, and only an unshielded player dies.
		/// </summary>
		public void Hit(KillCause cause) {
			if (!IsAlive()) {
				Debug.LogWarning("Player.Hit when player was already dead!");
				return;
			}
			if (IsFrozen()) {
				return;
			}
			if (!c_shield.IsActive()) {
				c_dieAndRespawn.Die(this, cause);
			} else {
				c_shield.TakeDamage(this);
			}
		}
		
		public void ResetDash() {
			c_playerMovement.ResetDash();
		}

		public Mode GetMode() {
			return m_mode;
		}

		public bool IsModeHud() {
			return (m_mode == Mode.Icon || m_mode == Mode.Sticky);
		}

		public int GetTeam() {
			//if there are no teams return the player index since technically each player is a team
			if (m_team == -1) return GetPlayerIndex(); else return m_team;
		}

		/// <summary>
		/// Unlike GetTeam, this returns -1 when there are no teams.
		/// </summary>
		public int GetTeamIfThereAreTeams() {
			return m_team;
		}

		public void SetNoTeam() {
			m_team = -1;
			// Team -1 with black tells the symbol that there is no team.
			c_playerSymbolsManager.SetTeamSymbol(-1, Color.black);
		}
		
		public void SetTeam(int team, Color teamColor) {
			m_team = team;
			c_playerSymbolsManager.SetTeamSymbol(m_team, teamColor);
		}
		
		
		/// <summary>
		/// Setting the current mode again does nothing. Any non-playable target runs the first
		/// branch, even from another non-playable mode; going back to Player runs the second branch
		/// only when the current mode is non-playable.
		/// </summary>
		public void SetMode (Mode playerMode) {
			if (m_mode == playerMode) {
				return;
			}

			if (playerMode == Mode.Icon || playerMode == Mode.Off || playerMode == Mode.Sticky) {
				Reparent();
				c_dieAndRespawn.SetChunksParent(transform); //chunks are destroyed with the logic enemies

				if (playerMode == Mode.Icon || playerMode == Mode.Sticky) {
					// Recorded so that SetOnDiePositionAction can put the player back here.
					SetDiePosition();

					//restore shield to what it was previously showing
					//if show is still on, stop it,
					if (c_shield.Show().isActive && !c_shield.UnShow().IsActive()) {
						var unShowShield = c_shield.UnShow();
						unShowShield.timeMode = lemon.TimeMode.Real;
						unShowShield.Execute();	//this will finish instead of "unshow"
						c_shield.Show().Stop();
						
					//if show is off (ie, it was fully on), only hide the shield if in mantain mode and not hidding
					} else if (c_shield.IsActive() && c_shield.mode == Shield.Mode.Mantain && !c_shield.hidding) {
						c_shield.Hide();
					}

					//restore rotation
					if (m_team == -1) {
						RotateToClosestSide().Execute();
					} else {
						//restore back to 0 rotation
						new lemon.RotationInterpolation(transform, Quaternion.identity, 0.3f, lemon.Ease.InOutSin).Execute();
					}
					
					//restore color if got changed
					Color originalColor = StyleManager.Get().GetPlayerColour(GetPlayerIndex());
					// Recolors without animation, and only when the color differs from the
					// original player color.
					if (!GetColor().ItsSameOpaque(originalColor)) {
						SetColor(originalColor, false);	
					}
					
					//restore body to what it was previously showing
					if (c_dieAndRespawn.reconstructing && !c_dieAndRespawn.QuickRecover().IsActive()) {
						StopDie();
						c_dieAndRespawn.QuickRecover().Execute();
					} else {		//if fully hidden
						c_dieAndRespawn.Hide();
					}
				}
				c_attackCircle.Restart();
				c_playerMovement.StopDashing();

				// Only the Player movement mode is switched off; any other movement mode is left
				// as it is.
				if (c_playerMovement.mode == PlayerMovement.Mode.Player) {	
					c_playerMovement.mode = PlayerMovement.Mode.Off;
				}
				c_rangeAttack.Deactivate();
				c_attackCircle.enabled = false;
				c_attackCircle.GetComponent<Renderer>().enabled = false;
				// In these modes physics no longer moves the body.
				GetComponent<Rigidbody>().isKinematic = true;
				if (c_speedLines != null) {
					c_speedLines.TurnOff().ExecuteMolon();
				}

				if (playerMode == Mode.Off) {
					// Off disables both the collider and this component.
					GetComponent<Collider>().enabled = false;
					enabled = false;
					GetComponent<Collider>().isTrigger = false;
				}
				else if (playerMode == Mode.Icon){
					// Icon keeps the collider off and records Icon for RestoreMode.
					GetComponent<Collider>().enabled = false;
					//save previous just in case
					m_previous = Mode.Icon;
					GetComponent<Collider>().isTrigger = false;
				}
				else if (playerMode == Mode.Sticky){
					// Sticky keeps a trigger collider and lets movement run in its Sticky mode.
					GetComponent<Collider>().enabled = true;
					GetComponent<Collider>().isTrigger = true;
					c_playerMovement.enabled = true;
					c_playerMovement.mode = PlayerMovement.Mode.Sticky;
				}
			}
			//if this is something different
			else if  (m_mode == Mode.Icon || m_mode == Mode.Off || m_mode == Mode.Sticky) {
				ScenarioArea area = null;
				// Uses the game's scenario area when the manager chain has one, else
				// ScenarioArea.main.
				if (playerManager != null && playerManager.gameManagersSet != null && playerManager.gameManagersSet.scenarioArea != null) {
					area = playerManager.gameManagersSet.scenarioArea;
				} else {
					area = ScenarioArea.main;
				}

				//set the player die so that it gets organized under the correct area
				c_dieAndRespawn.SetChunksParent(area.transform);

				enabled = true;
				c_playerMovement.mode = PlayerMovement.Mode.Player;
				c_playerMovement.enabled = true;
				c_attackCircle.enabled = true;
				// The attack circle script is on again, but its renderer stays hidden.
				c_attackCircle.GetComponent<Renderer>().enabled = false;
				c_charge.enabled = true;
				c_rangeAttack.enabled = true;

				c_dieAndRespawn.reconstructing = false;
				GetComponent<Collider>().enabled = true;
				GetComponent<Collider>().isTrigger = false;
				// A frozen player stays kinematic.
				if (!IsFrozen()) {
					GetComponent<Rigidbody>().isKinematic = false;
				}

				//save previous just in case
				m_previous = Mode.Icon;
			}
			// Stored last so that both branches above compare against the old mode.
			m_mode = playerMode;
		}

		/// <summary>
		/// m_previous starts as Player and becomes Icon on entering Icon or on returning to Player.
		/// </summary>
		public void RestoreMode() {
			SetMode(m_previous);
		}

		public void Reparent() {
			if (playerManager != null) {
				// Without a manager the player becomes a root object.
				this.transform.parent = playerManager.transform;
			} else {
				this.transform.parent = null;
			}
		}
		
		/// <summary>
		/// Unlike Show, this builds a new action on each call.
		/// </summary>
		public lemon.Action GetSetColorAction(Color color) {
			return new SetColorAction(this, color);
		}

		private lemon.Action RotateToClosestSide() {
			Vector3 euler = this.transform.rotation.eulerAngles;
			float angle = euler.z;
			while (angle < 0) angle += 360;
			while (angle > 360) angle -= 360;
			// Rounds to the nearest multiple of 90. For example, 130 gives 1.44, then 1, then 90,
			// and 330 gives 3.67, then 4, then 360.
			float targetangle = Mathf.Round(angle / 90) * 90;
			// Tweens from the current Euler angles to (0, 0, target) in 0.3 s, so the x and y
			// rotation is cleared as well.
			return new lemon.RotationInterpolation(transform, euler, Vector3.forward * targetangle, 0.3f, lemon.Ease.InOutSin);
		}
		
		
		
		/// <summary>
		/// Entrance effect that reuses the color-change sequence. At the moment it starts it loads
		/// the current palette color for this player.
		/// </summary>
		public class ShowAction : lemon.ActionParallelList {
			
			private PlayerStats target;
			
			public ShowAction(PlayerStats target) {
				this.target = target;
				Add(target.m_changeColorPoint);
			}
			
			protected override void OnStart() {
				Color newColor = StyleManager.currentPalette.players[target.GetPlayerIndex()];
				target.m_color = newColor;
				target.m_setColorAction.color = newColor;
				target.m_speedLinesColorTransition.end = newColor;
				target.m_pause.color = newColor;
				target.m_colorChangeShape.color =newColor;
				// The front starts transparent; the sequence later enables its renderer with the
				// new color.
				target.c_twoSidedMeshControl.SetFrontTransparent();
				base.OnStart();
			}
			

		}


	}
}
