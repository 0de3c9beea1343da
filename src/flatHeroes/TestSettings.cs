/*
 * Holds inspector switches for test and promotional builds, exposed through the static Get. Start
 * applies them: it can place a title logo for the logo stages, sizes the next scenario and
 * overlays screen text in development builds, wires a LogoEffect to one game event chosen by
 * logoMode, and pushes the vibration and replay flags. Update keeps gamepad vibration in step with
 * its flag and, when automatic palette change is on, starts a new palette swap with a rotated
 * direction each time the previous one ends. LateUpdate damps every player except the first on the
 * smash logo stage, and Reset loads a fixed set of values.
 */
using UnityEngine;
using System.Collections.Generic;
using lemon.graphic;
using lemon;

namespace flatHeroes
{
	public class TestSettings : MonoBehaviour 
	{
		/// <summary>
		/// Selects what the scene starts as; the trailer and logo properties below test this value.
		/// </summary>
		public enum InitialState
		{
			Intro,
			Menu,
			GameBattle,
			GameCatch,
			GameRunner,
			GameZones,
			GameWaves,
			GameTrials,
			PartyScreen,
			Trailer,
			TrailerVersus,
			TrailerMinimal,
			NeatTrailer,
			TrailerBetterWithFriends,
			TrailerMinimalVersus,
			TrailerFeelLikeThis,
			TrailerImpossibleIsNothing,
			TrailerBigger,
			LogoStageSmash,
			LogoStageFriends,
			None,
		}

		/// <summary>
		/// Chooses how swapDirection advances between automatic palette swaps; Same falls to the
		/// default in GetNextDirectionVector and keeps the current direction, just as Off does.
		/// </summary>
		public enum AutoChangePaletteMode
		{
			Custom,
			Same,
			Clockwise,
			AntiClockwise,
			Off,
		}

		/// <summary>
		/// Selects which game event shows the logo effect; None wires nothing.
		/// </summary>
		public enum LogoMode
		{
			None,
			OnPlayerAttack,
			OnKillPlayer,
			OnDoubleKill,
			OnTripleKill,
			OnKillEnemy,
			OnSuperBombExplodes,
		}

		[Header("General")]
		public InitialState initialState = InitialState.Menu;
		public bool vibrationEnabled = true;

		[Header("Controller")]
		public bool controlAllPlayersWithGamePad1 = false;
		public bool controlPlayer1WithAllGamepads = false;
		public bool keyboardControlP1 = false;

		[Header("Players")]
		public int defaultNumberOfPlayers = 2;
		public int startsAIControllers = 4;

		public bool godMode = false;

		[Header("Scenario setings")]
		public int levelIndex = -1;
		public int worldIndex = 0;
		public ScenarioArea.ScenarioSize defaultScenarioSize = ScenarioArea.ScenarioSize.Big;
		/// <summary>
		/// Values of 0 or less count as unset; for LogoStageFriends, Start overwrites it with 2.
		/// </summary>
		public float forceScenarioSize = -1f;
		[Range(0,3)]
		public int colorOffset = -1;

		[Header("Game mode")]
		public int killGoal = 4;

		[Header("Settings")]
		public bool autoPause = false;
		public bool recordReplay = false;
		public bool forcePlayerGhosts = false;
		public bool avoidParallelLoad = false;

		public float[] playerSpawnDelays;

		[Header("Style")]
		public bool allowChangePaletteOnGame = false;
		public AutoChangePaletteMode autoChangePaletteMode;

		public bool finishWaveWithLogo = false;
		public bool finishCatchWithLogo = false;
		public LogoMode logoMode = LogoMode.None;
		/// <summary>
		/// Passed to each event trigger as its number of executions.
		/// </summary>
		public int numEventTimesToShowLogo = 0;
		[Range(0,3)]
		public int logoTargetPlayer = 0;

		[Header("Promotion")]
		public string screenText = System.String.Empty;
		public string logoSlogan = System.String.Empty;

		/// <summary>
		/// True for the nine trailer states; the logo, party, game, intro and None states are
		/// excluded.
		/// </summary>
		public bool trailerStage
		{
			get{return initialState == InitialState.Trailer || initialState == InitialState.TrailerVersus || initialState == InitialState.TrailerMinimal|| initialState == InitialState.TrailerMinimalVersus || initialState == InitialState.NeatTrailer || initialState == InitialState.TrailerBetterWithFriends || initialState == InitialState.TrailerFeelLikeThis || initialState == InitialState.TrailerImpossibleIsNothing || initialState == InitialState.TrailerBigger;}
		}

		public bool trailerStageHowTo
		{
			get{return initialState == InitialState.TrailerBetterWithFriends || initialState == InitialState.TrailerImpossibleIsNothing;}
		}

		public bool logoStageSmash
		{
			get{return initialState == InitialState.LogoStageSmash;}
		}

		public bool logoStageFriends
		{
			get{return initialState == InitialState.LogoStageFriends;}
		}

		public bool logoStage
		{
			get{return initialState == InitialState.LogoStageSmash || initialState == InitialState.LogoStageFriends;}
		}

		/// <summary>
		/// True for any mode other than None, not only the kill modes.
		/// </summary>
		public bool logoOnKill
		{
			get{return logoMode != LogoMode.None;}
		}

		/// <summary>
		/// Set in Awake, so other objects can use Get from their own Start; if there are several
		/// instances, the last one to wake is kept.
		/// </summary>
		static TestSettings ms_instance;
		
		public static TestSettings Get()
		{
			return ms_instance;
		}

		void Awake()
		{
			ms_instance = this;
		}
		
		// Use this for initialization
		void Start () 
		{
			// The friends logo stage forces size 2 and scales the title by 1.8 (2 × 0.9); unlike
			// the smash stage, it does not call Show here, and it subscribes OnGameLoaded to hide
			// the pick-up.
			if( initialState == InitialState.LogoStageFriends)
			{
				forceScenarioSize = 2f;
				Game.onGameStarted.Subscribe(OnGameLoaded);

				FlatHeroesTitle logoTile = FlatHeroesTitle.GenerateGameObject();
				logoTile.name = "logo level title";
				logoTile.transform.localScale = Vector3.one*(forceScenarioSize*0.9f);
				logoTile.transform.localPosition = Vector3.up*0.36f;
			}
			else if( initialState == InitialState.LogoStageSmash )
			{
				FlatHeroesTitle logoTile = FlatHeroesTitle.GenerateGameObject();
				logoTile.name = "logo level title";
				// LogoStageSmash keeps the inspector value; unused (0 or less), the logo keeps its
				// own scale.
				if(forceScenarioSize > 0)
				{
					logoTile.transform.localScale = Vector3.one*(forceScenarioSize*0.9f);
				}
				logoTile.transform.localPosition = Vector3.up*0.36f;
				logoTile.Show().Execute();
			}

			// Scenario sizing and screen text apply only in development builds.
			if( Publishing.Get().build == Publishing.Build.Development)
			{
				// -1 means no fixed level; forceScenarioSize takes priority over
				// defaultScenarioSize, and trailer stages without a forced size leave the next
				// size as it is.
				if( levelIndex == -1)
				{
					if(forceScenarioSize > 0)
					{
						Game.Get().GetScenarioArea().DetermineNextSize(forceScenarioSize);
					}
					else if(!trailerStage)
					{
						Game.Get().GetScenarioArea().DetermineNextSize(defaultScenarioSize);
					}
				}

				if(screenText != System.String.Empty)
				{
					TextObject cameraText = TextObject.GenerateObject(FontType.CorbertMedium);
					cameraText.name = "Camera Text";
					cameraText.text = screenText;
					cameraText.ShowInmediate().Execute();
					cameraText.transform.SetParentAndReset(Camera.main.transform);
					cameraText.transform.localPosition = new Vector3(-19.01f,-8.7f,45.7f);
					cameraText.transform.localScale = new Vector3(0.3f,0.3f,0.3f);
					cameraText.color = StyleManager.currentPalette.special;
					ChangeColorPaletteAction.Get().AddText(cameraText.textMesh);
				}
				


			}

			CheckLogoMode();

			GamePad.vibrationEnabled = vibrationEnabled;

			GameMode.recordReplays = recordReplay;
		}

		/// <summary>
		/// Each triggering mode creates one LogoEffect and an ActionEventTrigger on its event,
		/// limited to numEventTimesToShowLogo runs; the attack and super bomb modes wrap the effect
		/// in a 0.025 s DelayedAction. Each call builds new triggers.
		/// </summary>
		public void CheckLogoMode()
		{
			LogoEffect logo = null;

			switch (logoMode)
			{
				case LogoMode.OnPlayerAttack:
					logo = new LogoEffect();
					Action logoAction = new DelayedAction(logo, 0.025f);
					ActionEventTrigger attackTrigger = new ActionEventTrigger(AttackCircle.onTrigger, logoAction);
					attackTrigger.numTimesToExecute = numEventTimesToShowLogo;
					break;

				case LogoMode.OnKillEnemy:
					logo = new LogoEffect();
					ActionEventTrigger enemyKilledTrigger = new ActionEventTrigger(Enemy.onEnemyKilled, logo);
					enemyKilledTrigger.numTimesToExecute = numEventTimesToShowLogo;
					break;

				case LogoMode.OnKillPlayer:
					logo = new LogoEffect();
					ActionEventTrigger playerDiesTrigger = new ActionEventTrigger(DieAndRespawn.onSomePlayerDie, logo);
					playerDiesTrigger.numTimesToExecute = numEventTimesToShowLogo;
					break;

				case LogoMode.OnDoubleKill:
					logo = new LogoEffect();
					ActionEventTrigger doublekillTrigger = new ActionEventTrigger(MultikillListener.onDoubleKill, logo);
					doublekillTrigger.numTimesToExecute = numEventTimesToShowLogo;
					break;

				case LogoMode.OnTripleKill:
					logo = new LogoEffect();
					ActionEventTrigger tripleKillTrigger = new ActionEventTrigger(MultikillListener.onTripleKill, logo);
					tripleKillTrigger.numTimesToExecute = numEventTimesToShowLogo;
					break;

				case LogoMode.OnSuperBombExplodes:
					logo = new LogoEffect();
					Action logoSuperbomb = new DelayedAction(logo, 0.025f);
					ActionEventTrigger superbombTrigger = new ActionEventTrigger(SuperBomb.onSuperBombExplode, logoSuperbomb);
					superbombTrigger.numTimesToExecute = numEventTimesToShowLogo;

					break;
			}

			// None leaves logo null, so the slogan is set only when a trigger was built.
			if(logo != null)
			{
				logo.slogan = logoSlogan;
			}
		}

		/// <summary>
		/// Loads fixed values; palette changes are allowed only for the SurvivalDemo distribution
		/// or when initialState read through Get is TrailerBigger. startsAIControllers ends at 512
		/// because the later assignment replaces 16.
		/// </summary>
		public void Reset()
		{
			initialState = InitialState.Intro;

			controlAllPlayersWithGamePad1 = false;
			controlPlayer1WithAllGamepads = false;
			keyboardControlP1 = false;

			vibrationEnabled = true;

			defaultNumberOfPlayers = 4;
			startsAIControllers = 16;

			godMode = false;

			levelIndex = -1;
			worldIndex = 0;

			colorOffset = -1;

			autoPause = true;

			recordReplay = false;

			avoidParallelLoad = true;

			if(Publishing.Get().distribution == Publishing.Distribution.SurvivalDemo)
			{
				allowChangePaletteOnGame = true;
			}
			else 
			{
				allowChangePaletteOnGame = false;
			}

			autoChangePaletteMode = AutoChangePaletteMode.Off;

			startsAIControllers = 512;

			finishCatchWithLogo = false;
			finishWaveWithLogo = false;

			logoMode = LogoMode.None;

			if(Get().initialState == InitialState.TrailerBigger)
			{
				controlPlayer1WithAllGamepads = true;
				allowChangePaletteOnGame = true;
			}
				

		}

		/// <summary>
		/// Subscribed in Start only for LogoStageFriends; it hides the pick-up once the game
		/// starts.
		/// </summary>
		void OnGameLoaded(lemon.Event caller)
		{
			if( initialState == InitialState.LogoStageFriends )
			{
				Game.Get().GetPickUp().gameObject.SetActive(false);

			}
		}

		// Update is called once per frame
		void Update () 
		{
			// Syncs only when the value changes, and stops any running vibration when vibration is
			// turned off.
			if(vibrationEnabled != GamePad.vibrationEnabled)
			{

				if(!vibrationEnabled)
				{
					GamePad.StopVibrate();
				}

				GamePad.vibrationEnabled = vibrationEnabled;

			}

			// A new swap starts only after the previous one finishes, so swaps run back to back.
			if(allowChangePaletteOnGame && autoChangePaletteMode != AutoChangePaletteMode.Off && !ChangeColorPaletteAction.Get().isActive)
			{


				// Cycles through palette indices 0 to 3; after index 3 it wraps to 0.
				ChangeColorPaletteAction.Get().specificPalette = (StyleManager.currentPaletteIndex+1)%4;


				Vector3 oldDirection = ChangeColorPaletteAction.Get().swapDirection;

				Vector3 newDir = GetNextDirectionVector(oldDirection);

				ChangeColorPaletteAction.Get().swapDirection = newDir;


				ChangeColorPaletteAction.Get().changeMode = ChangeColorPaletteAction.ChangeMode.SpecificPalette;

				ChangeColorPaletteAction.Get().Execute();
			}

		}

		public void LateUpdate()
		{
			if( logoStageSmash )
			{
				List<PlayerStats> activePlayers = PlayerManager.main.activePlayers;

				// With Lerp at a damping of 35, t is about 0.58 at 60 fps, so each velocity keeps
				// roughly 42% per frame; at frame times above 1/35 s, t clamps to 1 and motion
				// stops at once.
				float damping = 35;
				// Starts at index 1, so the first player is never damped.
				for (int p = 1; p < activePlayers.Count; p++) 
				{
					if(activePlayers[p].GetComponent<Rigidbody>().isKinematic == false)
					{
						activePlayers[p].GetComponent<Rigidbody>().velocity = Vector3.Lerp(activePlayers[p].GetComponent<Rigidbody>().velocity, Vector3.zero, Time.deltaTime*damping);
						activePlayers[p].GetComponent<Rigidbody>().angularVelocity = Vector3.Lerp(activePlayers[p].GetComponent<Rigidbody>().angularVelocity, Vector3.zero, Time.deltaTime*damping);
					}
				}


				// Left Control moves player index 1 to a random x between 0 and 2 and y between -1
				// and 1, keeping z; this needs at least two active players.
				if(Input.GetKeyDown(KeyCode.LeftControl))
				{
					float maxX = 2;
					float x = Random.Range(0, maxX);
					float y = Random.Range(-1, 1f);
					float z = PlayerManager.main.activePlayers[1].transform.position.z;
					PlayerManager.main.activePlayers[1].transform.position = new Vector3(x, y, z);
				}


			}
		}

		Vector3 GetNextDirectionVector(Vector3 currentVector)
		{
			// Same and any other unlisted mode reach the default and keep the current vector.
			switch(autoChangePaletteMode)
			{
				case AutoChangePaletteMode.Custom:
					return GetNextDirectionCustom(currentVector);

				case AutoChangePaletteMode.Clockwise:
					return GetNextDirectionClockwise(currentVector);

				case AutoChangePaletteMode.AntiClockwise:
					return GetNextDirectionAntiClockwise(currentVector);

				default:
				case AutoChangePaletteMode.Off:
					return currentVector;

			}
		
		}

		/// <summary>
		/// Cycles up, down, left, right; right and any other vector fall through to the final
		/// return of up.
		/// </summary>
		private Vector3 GetNextDirectionCustom(Vector3 currentVector)
		{
			if(currentVector == Vector3.up)
			{
				return Vector3.down;
			}
			else if(currentVector == Vector3.down)
			{
				return Vector3.left;
			}
			else if(currentVector == Vector3.left)
			{
				return Vector3.right;
			}
			else if(currentVector == Vector3.left)
			{
				return Vector3.up;
			}

			return Vector3.up;
		}

		/// <summary>
		/// Cycles up, right, down, left and back to up; a vector that matches none of these, such
		/// as forward, restarts at up.
		/// </summary>
		private Vector3 GetNextDirectionClockwise(Vector3 currentVector)
		{
			if(currentVector == Vector3.up)
			{
				return Vector3.right;
			}
			else if(currentVector == Vector3.right)
			{
				return Vector3.down;
			}
			else if(currentVector == Vector3.down)
			{
				return Vector3.left;
			}
			else if(currentVector == Vector3.left)
			{
				return Vector3.up;
			}
			
			return Vector3.up;
		}

		/// <summary>
		/// Cycles up, left, down, right and back to up, the reverse of the clockwise order.
		/// </summary>
		private Vector3 GetNextDirectionAntiClockwise(Vector3 currentVector)
		{
			if(currentVector == Vector3.up)
			{
				return Vector3.left;
			}
			if(currentVector == Vector3.left)
			{
				return Vector3.down;
			}
			else if(currentVector == Vector3.down)
			{
				return Vector3.right;
			}
			else if(currentVector == Vector3.right)
			{
				return Vector3.up;
			}
			
			return Vector3.up;
		}
	}

}
