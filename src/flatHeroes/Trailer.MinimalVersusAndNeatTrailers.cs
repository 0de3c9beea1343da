/*
 * Builds two scripted trailer sequences, each a timed parallel list of actions run over the live
 * game. Each constructor loads a level and prepares players, captions and props up front. It then
 * schedules actions with AddWithDelay against a running cDelay total, so each entry's start time
 * is the sum of the increments before it. OnStart writes game settings and only then calls
 * base.OnStart. HackStuff runs mid-timeline through a DelegateAction to turn off camera management
 * and freeze the players, and NeatTrailer also steps through its word items with a sequential
 * ActionList that swaps which object is active.
 */
using System.Collections.Generic;
using UnityEngine;
using lemon;
using lemon.graphic;

namespace flatHeroes {
	public partial class Trailer : lemon.ActionList {
		partial class MinimalVersusTrailer : lemon.ActionParallelList {
			public MinimalVersusTrailer() {
				// Loads arena 0 at construction so the scenario's platforms exist to be looked up
				// and captured by the actions below; OnStart loads the same level again before the
				// base start.
				Game.versusBattles.levelSchedulerProgessiveArenas.LoadLevel( 0, GameManagersSet.main );
				ScenarioArea area = GameObject.FindObjectOfType <ScenarioArea>();
				// Platforms are pre-created here so GetPlatforms returns them now; the flips below
				// index platforms 0 to 5, so the list needs at least six entries.
				area.c_scenarioPlatforms.PreCreatePlatforms ( true );
				List <Platform> platforms = area.c_scenarioPlatforms.GetPlatforms ();

				// Six parallel flips, each turning a platform's two-sided mesh 180 degrees about x
				// over 0.2 seconds; the group starts at 9.8 seconds together with ShowZone.
				float gt0s = 0.2f;
				Ease snt0e = Ease.OutSin;
				lemon.ActionParallelList snt0a = new lemon.ActionParallelList();
				snt0a.Add( new lemon.RotationInterpolation ( platforms[0].twoSidedMesh.transform, Vector3.right * 180f, gt0s, snt0e ) );
				snt0a.Add( new lemon.RotationInterpolation ( platforms[1].twoSidedMesh.transform, Vector3.right * 180f, gt0s, snt0e ) );
				snt0a.Add( new lemon.RotationInterpolation ( platforms[2].twoSidedMesh.transform, Vector3.right * 180f, gt0s, snt0e ) );
				snt0a.Add( new lemon.RotationInterpolation ( platforms[3].twoSidedMesh.transform, Vector3.right * 180f, gt0s, snt0e ) );
				snt0a.Add( new lemon.RotationInterpolation ( platforms[4].twoSidedMesh.transform, Vector3.right * 180f, gt0s, snt0e ) );
				snt0a.Add( new lemon.RotationInterpolation ( platforms[5].twoSidedMesh.transform, Vector3.right * 180f, gt0s, snt0e ) );

				// Root for every caption, scaled to 0.55; each group parent below sits under it,
				// so moving or scaling this transform moves all captions together.
				Transform textParent = new GameObject ( "text parent" ).transform;
				textParent.position = new Vector3( 0f, 0.30999997f, 1.12f );
				textParent.localScale = Vector3.one * 0.55f;
				// Shared offset passed to most GenerateFadeMovementShow calls; dominate and
				// outsmart pass a larger 0.4 downward offset instead.
				Vector3 offset =Vector3.down * 0.3f;

				// Group parent for play with, smash and your friends; play with and smash share
				// the same local position, and the timeline hides play with at the moment smash
				// shows, at 7.9 seconds.
				Transform playParent = new GameObject ( "PlayParent" ).transform;
				playParent.parent = textParent;
				playParent.ResetLocal ();
				playParent.localPosition = new Vector3 ( -3.3f, -10.6f );

				TextObject playWith = CreateText ( "play with", FontType.CorbertMedium );
				playWith.transform.parent = playParent;
				playWith.transform.localPosition = new Vector3 ( 0f, 0.644f, 0f );
				playWith.textMesh.fontSize = 240;
				playWith.transform.localScale = Vector3.one * 0.25f * 0.3f;

				playWith.GenerateFadeMovementShow ( 0.6f, 0.2f, Ease.OutCubic, Ease.OutQuintic, offset, Vector3.down );

				TextObject smash = CreateText ( "smash", FontType.CorbertMedium );
				smash.transform.parent = playParent;
				smash.transform.localPosition = new Vector3 ( 0f, 0.644f, 0f );
				smash.textMesh.fontSize = 240;
				smash.transform.localScale = Vector3.one * 0.25f * 0.3f;

				smash.GenerateFadeMovementShow ( 0.3f, 0.2f, Ease.Explosion, Ease.OutCubic, offset, Vector3.up );

				TextObject yourFriends = CreateText ( "your friends", FontType.CorbertRegular );
				yourFriends.transform.parent = playParent;
				yourFriends.transform.localPosition = new Vector3 ( 2.53f, -0.6f, 0f );
				yourFriends.transform.localScale = Vector3.one * 0.1f;
				yourFriends.textMesh.fontSize = 86;

				yourFriends.GenerateFadeMovementShow ( 0.6f, 0.4f, Ease.OutCubic, Ease.OutCubic, offset, Vector3.up );
		


				// Group parent for dominate and mechanics; in this timeline these two words and
				// the outsmart pair are only hidden, at 16.9 seconds.
				Transform dominateParent = new GameObject ( "dominateParent" ).transform;
				dominateParent.parent = textParent;
				dominateParent.ResetLocal ();
				dominateParent.localPosition = new Vector3 ( 8.9f, -3.32f );

				TextObject dominate = CreateText ( "dominate", FontType.CorbertMedium );
				dominate.transform.parent = dominateParent;
				dominate.transform.localPosition = new Vector3 ( 0f, 0.844f, 0f );
				dominate.transform.localScale = Vector3.one * 0.25f * 0.3f;
				dominate.textMesh.fontSize = 240;

				dominate.GenerateFadeMovementShow ( 0.6f, 0.6f, Ease.Explosion, Ease.Explosion, Vector3.down * 0.4f, Vector3.up );

				TextObject mechanics = CreateText ( "mechanics", FontType.CorbertRegular );
				mechanics.transform.parent = dominateParent;
				mechanics.transform.localPosition = new Vector3 ( 0.657f, -0.6f, 0f );
				mechanics.transform.localScale = Vector3.one * 0.1f;
				mechanics.textMesh.fontSize = 86;

				mechanics.GenerateFadeMovementShow ( 0.6f, 0.4f, Ease.OutCubic, Ease.OutCubic, offset, Vector3.up );



				Transform outSmartParent = new GameObject ( "outsmartParent" ).transform;
				outSmartParent.parent = textParent;
				outSmartParent.ResetLocal ();
				outSmartParent.localPosition = new Vector3 ( -10.07f, 0f );

				TextObject outSmart = CreateText ( "outsmart", FontType.CorbertMedium );
				outSmart.transform.parent = outSmartParent;
				outSmart.transform.localPosition = new Vector3 ( 0f, 0.844f, 0f );
				outSmart.transform.localScale = Vector3.one * 0.25f * 0.3f;
				outSmart.textMesh.fontSize = 240;

				outSmart.GenerateFadeMovementShow ( 0.6f, 0.6f, Ease.Explosion, Ease.Explosion, Vector3.down * 0.4f, Vector3.up );

				TextObject game = CreateText ( "game", FontType.CorbertRegular );
				game.transform.parent = outSmartParent;
				game.transform.localPosition = new Vector3 ( 2.284f, -0.226f, 0f );
				game.transform.localScale = Vector3.one * 0.1f;
				game.textMesh.fontSize = 86;

				game.GenerateFadeMovementShow ( 0.6f, 0.4f, Ease.OutCubic, Ease.OutCubic, offset, Vector3.up );


				// The camera is placed at (-0.69, -5.9, -8) at 2 seconds, and the four relative
				// moves below shift it from there: +4.82 x at 8.6 s, +3.5 y at 10.8 s, -8 x and +2
				// y over 2.5 s at 13.9 s, and +2 y at 16.9 s, ending near (-3.87, 1.6, -8).
				SetPositionAction cameraPosition = new SetPositionAction ( Camera.main.transform, 
					new Vector3 ( -0.69f, -5.9f, 0f ) - Vector3.forward * 8f, false );

				PositionInterpolationRelative playerLeft = new PositionInterpolationRelative ( Camera.main.transform, Vector3.right * 4.82f, 0.8f, Ease.InOutQuad );
				PositionInterpolationRelative playerUp = new PositionInterpolationRelative ( Camera.main.transform, Vector3.up * 3.5f, 0.8f, Ease.InOutQuad );
				PositionInterpolationRelative playerJumpUp = new PositionInterpolationRelative ( Camera.main.transform, Vector3.left * 8f + Vector3.up * 2f,2.5f, Ease.InOutQuad );
				PositionInterpolationRelative playerDownDown = new PositionInterpolationRelative ( Camera.main.transform, Vector3.up * 2f,1f, Ease.InOutQuad );

				// The zone starts deactivated with its GameObject inactive; ShowZone switches it
				// on at 9.8 seconds, and OnStart sets its radius, timing and position first.
				m_zone = Zone.GenerateGameObject ();
				m_zone.SetState ( Zone.State.Deactive );
				m_zone.transform.localPosition = Vector3.forward * 0.01f;
				m_zone.gameObject.SetActive ( false );

				// The pickup stays inactive until OnStart configures it and takes its appear time
				// from pickupAppear, which this constructor computes further down.
				pickUp = PickUp.GenerateObject ();
				pickUp.gameObject.name = "pickup trailer";
				pickUp.gameObject.SetActive ( false );

				m_powHandler = new GameObject ( "pow handler" ).transform;
				m_powHandler.localPosition = new Vector3 ( -17, 25.41f, -128f );

				// Added with no delay, alongside StartGame, with players 1.65 apart and a 0.2
				// second move.
				PlacePlayersOnCenter playersOnCenterAction = new PlacePlayersOnCenter ();
				playersOnCenterAction.overrideSpaceBetweenPlayers = 1.65f;
				playersOnCenterAction.moveTime = 0.2f;
				float delay = 0f;
				float eachDelay = 0.08f;
				float minAppearTime = 0.2f;
				float maxAppearTime = 0.5f;
				// resetSpeedLines gathers a speed-line TurnOff for every player and runs at 2
				// seconds. firstBounce scales player 0 back up from the zero scale HackStuff sets,
				// starting from its current scale, then turns its speed lines on and unfreezes it
				// 0.2 seconds in.
				lemon.ActionParallelList resetSpeedLines = new lemon.ActionParallelList ();
				lemon.ActionParallelList firstBounce = new lemon.ActionParallelList ();
				resetSpeedLines.Add ( PlayerManager.main.allPlayers[0].c_speedLines.TurnOff () );
				firstBounce.AddWithDelay ( new lemon.ScaleInterpolation ( PlayerManager.main.allPlayers[0].transform, PlayerStats.defaultScale, minAppearTime, Ease.OutQuad ) { useCurrentValueAsStart = true }, delay );
				firstBounce.AddWithDelay ( new lemon.PositionInterpolationRelative ( PlayerManager.main.allPlayers[0].transform, Vector3.up * 0.2f, minAppearTime, Ease.InOutBackLight ), delay );
				firstBounce.AddWithDelay ( PlayerManager.main.allPlayers[0].c_speedLines.TurnOn (), minAppearTime );
				firstBounce.AddWithDelay ( new UnFreezePlayerAction ( PlayerManager.main.allPlayers[0] ), minAppearTime );

				lemon.ActionParallelList showPlayers = new lemon.ActionParallelList ();

				// Players 1 and up appear 0.08 seconds apart, with a duration lerped from 0.2 to
				// 0.5. With four players, i = 1, 2, 3 give t = 1/3, 2/3, 1 and u = 0.3, 0.4, 0.5
				// at delays 0, 0.08 and 0.16. With a single player the loop body never runs, so
				// the division by zero is never reached.
				for ( int i = 1; i < PlayerManager.numPlayers; i++ ) {
					resetSpeedLines.Add ( PlayerManager.main.allPlayers[i].c_speedLines.TurnOff () );
					float t = (float)i / ( PlayerManager.numPlayers - 1 );
					float u = Mathf.Lerp ( minAppearTime, maxAppearTime, t );

					showPlayers.AddWithDelay ( new lemon.ScaleInterpolation ( PlayerManager.main.allPlayers[i].transform, PlayerStats.defaultScale, u, Ease.OutQuad ) { useCurrentValueAsStart = true }, delay );
					showPlayers.AddWithDelay ( new lemon.PositionInterpolationRelative ( PlayerManager.main.allPlayers[i].transform, Vector3.up * 0.2f, u, Ease.InOutBackLight ), delay );
					// Speed lines and unfreeze take u alone as their delay, not delay plus u, so
					// for player 3 they fire at 0.5 seconds while its scale runs from 0.16 to
					// 0.66.
					showPlayers.AddWithDelay ( PlayerManager.main.allPlayers[i].c_speedLines.TurnOn (), u );
					showPlayers.AddWithDelay ( new UnFreezePlayerAction ( PlayerManager.main.allPlayers[i] ), u );
					delay += eachDelay;
				}

				// Players 1 and 3 become scripted: each gets controller index -3, loses its
				// PlayerAIBrain, and hands its PlayerAIInterface to the jump or shoot action.
				// Unity's Destroy removes the component at the end of the frame. This block needs
				// at least four players.
				PlayerManager.main.allPlayers[1].SetControllerIndex ( -3 );
				GameObject.Destroy ( PlayerManager.main.allPlayers[1].gameObject.GetComponent <PlayerAIBrain>() );
				PlayerAIInterface aiJumper = PlayerManager.main.allPlayers[1].gameObject.GetComponent <PlayerAIInterface> ();
				lemon.Action jumper = new AIJumpAction(aiJumper, -6.5f, true );

				PlayerManager.main.allPlayers[3].SetControllerIndex ( -3 );
				GameObject.Destroy ( PlayerManager.main.allPlayers[3].gameObject.GetComponent <PlayerAIBrain>() );
				PlayerAIInterface aiShooter = PlayerManager.main.allPlayers[3].gameObject.GetComponent <PlayerAIInterface> ();
				lemon.Action shooter = new AIShootAction(aiShooter, new Vector3 ( -2.53f, -1.24f ) );


				// Each AddWithDelay below uses this running total as an absolute start time within
				// the parallel list, so adding an increment shifts every later step.
				float cDelay = 0f;

				Add ( playersOnCenterAction );
				AddWithDelay ( Game.Get().StartGame (), cDelay );

				cDelay += 2f;

				AddWithDelay ( resetSpeedLines, cDelay );
				AddWithDelay ( new lemon.DelegateAction ( HackStuff ), cDelay );
				AddWithDelay ( cameraPosition, cDelay );

				// The two increments put player 0's bounce at 3.2 seconds, 1.2 seconds after
				// HackStuff has hidden and frozen the players.
				cDelay += 1.0f;
				cDelay += 0.2f;

				AddWithDelay ( firstBounce, cDelay );
				cDelay += 1.0f;
				AddWithDelay ( playWith.Show (), cDelay );
				AddWithDelay ( showPlayers, cDelay );
				cDelay += 1.0f;
				AddWithDelay ( yourFriends.Show (), cDelay );

				cDelay += 1.0f;
				AddWithDelay ( jumper, cDelay );

				cDelay += 1.7f;

				AddWithDelay ( playWith.Hide (), cDelay );
				AddWithDelay ( smash.Show (), cDelay );

				cDelay += 0.7f;
				AddWithDelay ( playerLeft, cDelay );

				cDelay += 1.2f;

				AddWithDelay ( smash.Hide (), cDelay );
				AddWithDelay ( yourFriends.Hide (), cDelay );
				AddWithDelay ( new lemon.DelegateAction ( ShowZone ), cDelay );
				AddWithDelay ( snt0a, cDelay );

				cDelay += 1.0f;
				AddWithDelay ( playerUp, cDelay );

				// These increments schedule nothing; together with the next one they move the jump
				// from 10.8 to 13.9 seconds.
				cDelay += 0.8f;

				cDelay += 0.8f;
				cDelay += 0.5f;

				cDelay += 1.0f;
				AddWithDelay ( playerJumpUp, cDelay );

				cDelay += 1.5f;

				AddWithDelay ( shooter, cDelay );

				cDelay += 0.2f;

				// Player 0 runs at a 0.3 time multiplier from 15.6 to 15.9 seconds, just after the
				// shoot action starts at 15.4.
				AddWithDelay ( new lemon.MultiplyTimeAction ( PlayerManager.main.allPlayers[0], 0.3f ), cDelay );
				cDelay += 0.3f;

				AddWithDelay ( new lemon.FinishTimeMultiplierAction ( PlayerManager.main.allPlayers[0] ), cDelay );

				cDelay += 1.0f;

				// pickupAppear records this start time, about 16.9 seconds, and OnStart copies it
				// into both pickup appear bounds.
				pickupAppear = cDelay;
				AddWithDelay ( playerDownDown, cDelay );
		
				AddWithDelay ( new SetLogoMode ( TestSettings.LogoMode.OnPlayerAttack ), cDelay );
				AddWithDelay ( game.Hide (), cDelay );
				AddWithDelay ( outSmart.Hide (), cDelay );
				AddWithDelay ( dominate.Hide (), cDelay );
				AddWithDelay ( mechanics.Hide (), cDelay );
			}

			/// <summary>
			/// Runs at 2 seconds through a DelegateAction, at the same moment the camera position
			/// is set. It turns off the CameraManager through its enabled flag. Each player is
			/// placed at a fixed spot, unrotated, scaled to zero and frozen, ready for the bounce
			/// and show actions. end has four entries, so more than four players would index past
			/// it.
			/// </summary>
			void HackStuff() {
				CameraManager.Get ().enabled = false;
				Vector3[] end = new Vector3 []
				{
					new Vector3 ( -1.55f, -7.1f ),
					new Vector3 ( 1.36f, -7.1f ),
					new Vector3 ( 1.29f, -3.12f ),
					new Vector3 ( -4.82f, -1.08f )
				};
				for ( int i = 0; i < PlayerManager.numPlayers; i++ ) {
					PlayerManager.main.allPlayers[i].transform.position = end[i];
					PlayerManager.main.allPlayers[i].transform.rotation = Quaternion.identity;
					PlayerManager.main.allPlayers[i].transform.localScale = Vector3.zero;
					PlayerManager.main.allPlayers[i].Freeze ();
				}
				PlayerManager.main.allPlayers[3].YouAreAwesomeNow ();
			}

			/// <summary>
			/// Called at 9.8 seconds; SetState runs while the GameObject is still inactive, and
			/// only then is it activated.
			/// </summary>
			void ShowZone() {
				m_zone.SetState ( Zone.State.Showing );
				m_zone.gameObject.SetActive ( true );
			}

			/// <summary>
			/// All settings are written before base.OnStart is called. The pickup appears once at a
			/// fixed spot, and its min and max appear times both equal pickupAppear, so its appear
			/// time has no spread. The zone's radius range likewise collapses to 1.2.
			/// </summary>
			protected override void OnStart() {
				GameMode.current.randomScenario = false;
				Game.Get ().showAddOnIcons = false;
				Game.Get ().quickStart = true;
				Game.Get ().showHud = false;
				Game.Get ().startMode = Game.StartMode.Restart;
				Game.Get ().SetMode ( Game.Mode.DeathMatch );
				Game.versusBattles.shieldMode = Shield.Mode.NoShield;
				Game.versusBattles.levelSchedulerProgessiveArenas.LoadLevel ( 0, GameManagersSet.main );

				pickUp.SetColor ( StyleManager.currentPalette.special );
				pickUp.gameObject.SetActive ( true );
				pickUp.mode = PickUp.Mode.JustOnce;
				pickUp.nextPosition = new Vector3 ( -5.42f, 2.87f, 0f );
				pickUp.appearTimeMin = pickupAppear;
				pickUp.appearTimeMax = pickupAppear;
				pickUp.SetStatus ( PickUp.Status.Sleep );

				m_zone.minRadius = 1.2f;
				m_zone.maxRadius = 1.2f;
				m_zone.thickness = 0.07f;
				m_zone.activeTime = 4.0f;
				m_zone.sleepTime = 12.345f;
				m_zone.nextPosition = new Vector3 ( 1.92f, -3.11f );
				m_zone.transform.position = m_zone.nextPosition;
				m_zone.mode = Zone.Mode.Icon;

				BackgroundFill.Get ().gameObject.SetActive ( false );
				GameMode.current.automaticRespawn = false;
				base.OnStart();
			}

			/// <summary>
			/// Sets the coop shield mode to AutoHide when the trailer ends.
			/// </summary>
			protected override void OnFinish() {
				Game.coopWaves.shieldMode = Shield.Mode.AutoHide;
				base.OnStop();
			}
		}
		partial class NeatTrailer : lemon.ActionParallelList {
			PickUp pickUp;
			float pickupAppear = 0f;
			int m_preloadedDataIndex;
			Transform m_powHandler;
			/// <summary>
			/// Items shown one after another in list order; each item's time is how long the
			/// sequence waits after activating it before swapping to the next.
			/// </summary>
			List <NeatItem> m_words;
			public NeatTrailer() {
				m_words = new List <NeatItem>();
				m_words.Add ( new WordItem ( string.Empty, 0.1f, StyleManager.currentPalette.special ) );
				m_words.Add ( new WordItem ( "is", 0.35f, StyleManager.currentPalette.special ) );
				m_words.Add ( new WordItem ( "out", 0.35f, StyleManager.currentPalette.special ) );
				m_words.Add ( new WordItem ( "now", 0.45f, StyleManager.currentPalette.attack ) );
				m_words.Add ( new WordItem ( "on", 0.35f, StyleManager.currentPalette.special ) );
				// TextureItem takes path, scale and then time, so this item is drawn at 0.5 scale
				// and held for 0.8 seconds.
				m_words.Add ( new TextureItem (  "notGameStuff/Textures/humbleStore", 0.5f, 0.8f ) );
				m_words.Add ( new WordItem ( "with", 0.3f, StyleManager.currentPalette.special ) );
				m_words.Add ( new WordItem ( "a", 0.32f, StyleManager.currentPalette.special ) );
				m_words.Add ( new BreakableTextureItem ( "notGameStuff/Textures/15off", 300, 2, 1f, 2f ) );
				m_words.Add ( new WordItem ( "featuring:", 0.5f, StyleManager.currentPalette.special ) );
				m_words.Add ( new WordItem ( "run", 0.2f, StyleManager.currentPalette.special ) );
				m_words.Add ( new WordItem ( "jump", 0.2f, StyleManager.currentPalette.special ) );
				m_words.Add ( new WordItem ( "dash", 0.2f, StyleManager.currentPalette.special ) );
				m_words.Add ( new WordItem ( "smash", 0.3f, StyleManager.currentPalette.attack ) );
				m_words.Add ( new WordItem ( "90+ levels", 0.3f, StyleManager.currentPalette.special ) );
				m_words.Add ( new WordItem ( "single mode", 0.5f,StyleManager.currentPalette.player1 ) );
				m_words.Add ( new WordItem ( "coop mode", 0.5f,StyleManager.currentPalette.player2 ) );
				m_words.Add ( new WordItem ( "versus modes", 0.5f,StyleManager.currentPalette.player3 ) );
				m_words.Add ( new WordItem ( "enemies", 0.15f, StyleManager.currentPalette.special ) );
				m_words.Add ( new WordItem ( "tight controls", 0.15f, StyleManager.currentPalette.special ) );
				m_words.Add ( new WordItem ( "challenges", 0.15f, StyleManager.currentPalette.special ) );
				m_words.Add ( new WordItem ( "minimalism", 0.15f, StyleManager.currentPalette.special ) );
				m_words.Add ( new WordItem ( "slow mo", 0.15f, StyleManager.currentPalette.special ) );
				m_words.Add ( new WordItem ( "code driven animations", 0.15f, StyleManager.currentPalette.special ) );
				m_words.Add ( new WordItem ( "physically based movement*", 0.15f, StyleManager.currentPalette.special ) );
				m_words.Add ( new WordItem ( "ninja feeling*", 0.15f, StyleManager.currentPalette.special ) );
				m_words.Add ( new WordItem ( "intense action", 0.7f, StyleManager.currentPalette.special ) );
				m_words.Add ( new WordItem ( "epic bosses", 0.7f, StyleManager.currentPalette.attack ) );
				m_words.Add ( new WordItem ( "...", 1f, StyleManager.currentPalette.special ) );
				m_words.Add ( new WordItem ( "Get it now!", 1f, StyleManager.currentPalette.special ) );


				// GetNumWorlds() - 1 selects the last world, loaded at level 0; platforms are then
				// pre-created so platform 0 can be fetched right away.
				Game.coopWaves.levelSchedulerListWorlds.LoadWorldLevel ( Game.coopWaves.levelSchedulerListWorlds.GetNumWorlds () - 1, 0, GameManagersSet.main );
				ScenarioArea area = GameObject.FindObjectOfType <ScenarioArea>();
				area.c_scenarioPlatforms.PreCreatePlatforms ( true );
				List <Platform> platforms = area.c_scenarioPlatforms.GetPlatforms ();

				// Platform 0 is unpinned, moved to (-5, -3, 0) and pinned again there; its mesh is
				// then dropped 5 units below it in local space.
				platforms[0].UnPin ();
				platforms[0].transform.position = new Vector3 ( -5f, -3, 0 );
				platforms[0].Pin ();
				platforms[0].twoSidedMesh.transform.localPosition = new Vector3 ( 0f, -5f, 0 );

				SetPositionAction cameraPosition = new SetPositionAction ( Camera.main.transform, 
					-Vector3.forward * 7.5f, false );

				lemon.ActionParallelList playersOut = new lemon.ActionParallelList();

				// gcd grows by 0.06 per player. Min and max appear times are both 0.3, so every
				// player rises over 0.3 seconds.
				float gcd = 0f;
				float eachDelay = 0.06f;
				float minAppearTime = 0.3f;
				float maxAppearTime = 0.3f;

				// Players are spaced 0.87 apart, starting 1.5 spacings left of zero, so four
				// players land at x = -1.305, -0.435, 0.435 and 1.305, centred on zero. Each
				// starts 1.5 units below its spot.
				float p10s = 0.87f;
				float posx = p10s * -1.5f;
				float posy = -0.18f;
				float posz = 2.43f;

				for ( int i = 0; i < PlayerManager.numPlayers; i++ ) {

					Vector3 position = new Vector3 ( posx, posy, posz );
					Vector3 start = position + Vector3.down * 1.5f;
					posx += p10s;


					float t = (float)i / ( PlayerManager.numPlayers - 1 );
					float u = Mathf.Lerp ( minAppearTime, maxAppearTime, t );

					playersOut.AddWithDelay ( new lemon.PositionInterpolation ( PlayerManager.main.allPlayers[i].transform, start, position, u, Ease.OutBackSuperSuperLight ), gcd );
					// Each player shrinks to zero over 0.12 seconds, starting 0.4 seconds after it
					// begins to rise; with four players the last one is gone at 0.18 + 0.4 + 0.12
					// = 0.7 seconds into playersOut.
					playersOut.AddWithDelay ( new lemon.ScaleInterpolation ( PlayerManager.main.allPlayers[i].transform, 0f, 0.12f, Ease.OutQuad ), gcd + 0.4f );
					gcd += eachDelay;
				}

				// The title's winner square is shown at construction, while the title itself waits
				// 5 units below until showTitle moves it.
				FlatHeroesTitle title = FlatHeroesTitle.GenerateGameObject();
				title.transform.localScale = Vector3.one * 2.2f;
				title.winnerSquare.SetScale( 1f );
				title.winnerSquare.Show ().Execute ();
				title.transform.position = Vector3.down * 5f;


				lemon.ActionParallelList showTitle = new lemon.ActionParallelList();

				// showTitle moves the title from 2.5 below to 0.26 above over 0.3 seconds while
				// its Show runs, and starts playersOut 0.2 seconds in.
				showTitle.Add ( new lemon.PositionInterpolation ( title.transform, Vector3.down * 2.5f, Vector3.up * 0.26f, 0.3f, Ease.OutQuad ) );
				showTitle.Add ( title.Show () );
				showTitle.AddWithDelay ( playersOut, 0.2f );


				// A sequential list. Each step activates the next item, deactivates the previous
				// one (the title comes first), then waits that item's time. Only one item is
				// active at a time, and the title disappears when the first item appears.
				lemon.ActionList actions= new lemon.ActionList ();

				GameObject previousGameObject = title.gameObject;
				for ( int i = 0; i < m_words.Count; i++ ) {
					lemon.ActionParallelList pair = new lemon.ActionParallelList ();
					if ( previousGameObject != null ) {
						pair.Add ( new lemon.ActivateGameObject ( previousGameObject, false ) );
					}
					pair.Add ( new lemon.ActivateGameObject ( m_words[i].gameObject, true ) );
					actions.Add ( pair );
					actions.Add ( new lemon.WaitAction ( m_words[i].time ) );
					previousGameObject = m_words[i].gameObject;
				}

				// Timeline: StartGame at 0, HackStuff at 2, camera at 2.8, title at 3.6 and the
				// word sequence at 4.6 seconds.
				float cDelay = 0f;

				AddWithDelay ( Game.Get().StartGame (), cDelay );

				cDelay += 1f;
				cDelay += 1f;

				AddWithDelay ( new lemon.DelegateAction ( HackStuff ), cDelay );

				cDelay += 0.8f;

				AddWithDelay ( cameraPosition, cDelay );

				cDelay += 0.8f;
				AddWithDelay ( showTitle, cDelay );

				cDelay += 1f;

				AddWithDelay ( actions, cDelay );

				// playerUncenter is a fixed 7 seconds, not taken from cDelay, so these player 0
				// steps start 2.4 seconds after the word sequence begins, however long that
				// sequence is. At that point player 0 is unfrozen, moved to (-6, 0, 0.1), scaled
				// back to default over 0.1 seconds and set to Player mode.
				float playerUncenter = 7f;

				UnFreezePlayerAction unfreeze = new UnFreezePlayerAction ( PlayerManager.main.allPlayers[0] );

				AddWithDelay ( unfreeze, playerUncenter );

				AddWithDelay ( new lemon.SetPositionAction ( PlayerManager.main.allPlayers[0].transform, new Vector3 ( -6f, 0, 0.1f ) ), playerUncenter );
				AddWithDelay ( new lemon.ScaleInterpolation ( PlayerManager.main.allPlayers[0].transform, PlayerStats.defaultScale, 0.1f, Ease.OutQuad ), playerUncenter );
				AddWithDelay ( new SetPlayerModeAction ( PlayerManager.main.allPlayers[0], PlayerStats.Mode.Player ), playerUncenter );
				AddWithDelay ( new lemon.ActivateComponents ( PlayerManager.main.allPlayers[0].gameObject, true, 1, true ), playerUncenter );
			}

			/// <summary>
			/// Runs at 2 seconds. It switches the scenario area to generate mode and sets the game
			/// mode to Coop, replacing the DeathMatch set in OnStart. It then freezes every player,
			/// clears its rotation and puts it in Icon mode. forcedOrder maps each index to itself
			/// and has four entries, so more than four players would index past it.
			/// </summary>
			void HackStuff() {
				CameraManager.Get ().enabled = false;
				Game.Get ().GetScenarioArea ().SetGenerateModeGenerate ();
				Game.Get ().SetMode ( Game.Mode.Coop );
				float space = 0.6f;
				float startx = -0.922f;
				int[] forcedOrder = new int []{ 0, 1, 2, 3 };
				for ( int i = 0; i < PlayerManager.numPlayers; i++ ) {
					int myOrder = forcedOrder[i];
					PlayerManager.main.allPlayers[myOrder].transform.rotation = Quaternion.identity;
					PlayerManager.main.allPlayers[myOrder].Freeze ();
					PlayerManager.main.allPlayers[i].SetMode ( PlayerStats.Mode.Icon );
					startx += space;
				}
			}

			/// <summary>
			/// Same setup as the versus trailer, written before base.OnStart, plus
			/// needsEnemyManager set to true.
			/// </summary>
			protected override void OnStart() {
				GameMode.current.randomScenario = false;
				Game.Get ().showAddOnIcons = false;
				Game.Get ().quickStart = true;
				Game.Get ().showHud = false;
				Game.Get ().startMode = Game.StartMode.Restart;
				Game.Get ().SetMode ( Game.Mode.DeathMatch );
				Game.versusBattles.shieldMode = Shield.Mode.NoShield;
				Game.versusBattles.levelSchedulerProgessiveArenas.LoadLevel ( 0, GameManagersSet.main );
				GameMode.current.needsEnemyManager = true;
				base.OnStart();
			}

			protected override void OnFinish() {
				Game.coopWaves.shieldMode = Shield.Mode.AutoHide;
				base.OnStop();
			}

			/// <summary>
			/// Base for the entries in m_words: time is the wait after the item is activated, and
			/// gameObject is what the sequence activates and deactivates.
			/// </summary>
			private abstract class NeatItem {
				public float time;
				public GameObject gameObject;
				protected NeatItem ( float time ) {
					this.time = time;
				}
			}

			private class WordItem : NeatItem {
				TextObject wordText;
				/// <summary>
				/// Runs the text's show action once at construction, then deactivates the object,
				/// so the word stays hidden until the sequence activates it.
				/// </summary>
				public WordItem ( string word, float time, Color color ) : base ( time ) {
					TextObject kitten = CreateText ( word, FontType.CorbertRegular );
					kitten.SetOpaqueColor ( color );
					kitten.transform.localPosition = new Vector3 ( 0, 0.15f, 6.5f );
					kitten.transform.localScale = Vector3.one * 0.1f;
					kitten.textMesh.fontSize = 76;

					kitten.GenerateFadeMovementShow ( 0.6f, 0.4f, Ease.OutCubic, Ease.OutCubic, Vector3.down, Vector3.up );

					kitten.Show().Execute();
					kitten.gameObject.SetActive ( false );

					gameObject = kitten.gameObject;
				}
			}


			private class TextureItem : NeatItem {
				protected TextureFrame textureFrame;
				/// <summary>
				/// The frame is parented to the main camera and reset, so it sits 6.5 units in
				/// front of the camera wherever the camera moves. Its colour alpha is set to zero
				/// after it has been shown and deactivated.
				/// </summary>
				public TextureItem ( string texturePath, float scale, float time ) : base ( time ) {
					textureFrame = TextureFrame.GenerateGameObject ( texturePath );
			
					textureFrame.transform.SetParentAndReset ( Camera.main.transform );
					textureFrame.transform.localPosition = new Vector3 ( 0, 0.15f, 6.5f );
					textureFrame.transform.localScale = Vector3.one * scale;
				
					textureFrame.GenerateFadeMovementShow3 ( 0.6f, 0.4f, Ease.OutCubic, Ease.OutCubic, Vector3.down, Vector3.up );

					textureFrame.Show().Execute();
					textureFrame.gameObject.SetActive ( false );
					textureFrame.color = new Color ( 1,1,1,0 );
					gameObject = textureFrame.gameObject;
				}
			}


			private partial class BreakableTextureItem : TextureItem {
				/// <summary>
				/// TextureItem declares a single constructor, so any constructor here must chain to
				/// it, and each instance starts with that camera-parented, inactive frame.
				/// </summary>
				VoronoiSplitter m_splitter;
				lemon.ActionParallelList m_explosion;
				ChunksExplodeOriginAction m_explodeOriginAction;
			}
		}
	}
}
