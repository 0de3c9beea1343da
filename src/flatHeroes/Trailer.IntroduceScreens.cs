/*
 * Builds scripted trailer screens as parallel action lists whose timelines are fixed in the
 * constructors: each constructor creates caption text objects and schedules them, together with
 * replay, rotation and movement actions, as DelayedActions at offsets summed in a local
 * currentTime. OnStart then sets game flags, player state and the pickup before base.OnStart
 * starts the list, and OnFinish restores the shield mode. The heroes screen loads the last world's
 * level, reveals captions while four platform meshes flip and a preloaded replay plays. It then
 * carries captions, players and platforms away on the area replica while a second replica slides
 * in. PresentPlayersAction raises the players into a row one after another, and the enemies screen
 * reveals a two-row caption before starting another preloaded replay.
 */
using System.Collections.Generic;
using UnityEngine;
using lemon.geometry;
using lemon;
using Rewired;

namespace flatHeroes
{
	public partial class Trailer : ActionList
	{
		private partial class IntroduceHerosScreen : ActionParallelList
		{
			private enum Mode
			{
				ThatRunJumpAndSmash,
				WhoAreFastFluidAndPowefull
			}
			
			/// <summary>
			/// Every switch in the constructor branches on this value, so changing the initializer
			/// swaps the caption words, their positions and their reveal times together; field
			/// initializers run before the constructor body, so the value is already set there.
			/// </summary>
			private Mode mode = Mode.WhoAreFastFluidAndPowefull;
			
			public IntroduceHerosScreen ()
			{
				// The returned index is kept and later passed to GenerateUsePreloadDataAction, so
				// the preload is requested at construction while its use is scheduled for when the
				// replay starts.
				m_preloadedDataIndex = ReplayManager.main.PreloadData (1);
				
				// Loads level 1 of the last world (GetNumWorlds() - 1, so world index 4 when there
				// are 5 worlds); the scenario area must exist before FindObjectOfType on the next
				// line.
				Game.coopWaves.levelSchedulerListWorlds.LoadWorldLevel (Game.coopWaves.levelSchedulerListWorlds.GetNumWorlds () - 1, 1, GameManagersSet.main);
				ScenarioArea area = GameObject.FindObjectOfType<ScenarioArea> ();
				// Platforms are pre-created so GetPlatforms returns them now; the code below
				// indexes platforms 0 to 3, so fewer than four platforms would make those indexers
				// throw.
				area.c_scenarioPlatforms.PreCreatePlatforms(true);
				List<Platform> allPlatforms = area.c_scenarioPlatforms.GetPlatforms();

				float duration = 0.2f;
				Ease ease = Ease.OutSin;
				// Each of the four rotations turns one platform's two-sided mesh 180 degrees
				// around the x axis over 0.2 s with OutSin easing; they are only built here and
				// are scheduled later at staggered times.
				RotationInterpolation actionRotationFlatControler = new RotationInterpolation (allPlatforms [0].twoSidedMesh.transform, Vector3.right * 180f,
				                                                                               duration, ease);
				RotationInterpolation actionRotationFluidControler = new RotationInterpolation (allPlatforms [1].twoSidedMesh.transform, Vector3.right * 180f,
				                                                                                duration, ease);
				RotationInterpolation actionRotationSquareControler = new RotationInterpolation (allPlatforms [2].twoSidedMesh.transform, Vector3.right * 180f,
				                                                                                 duration, ease);
				RotationInterpolation actionRotationPowefullControler = new RotationInterpolation (allPlatforms [3].twoSidedMesh.transform, Vector3.right * 180f,
				                                                                                   duration, ease);
				
				
				// flatcubes is an existing caption fetched by key rather than created; below it is
				// moved beside the first caption row and reparented onto the replica.
				TextObject flatcubes = Trailer.GetText ("Flat-Cubes");
				
				switch (mode) {
				case Mode.ThatRunJumpAndSmash:
					// Each word is created at a fixed position, scaled to 0.08 and given its
					// fade-and-move show animation; Show() later returns the action that plays it.
					// Rows sit at y -3.2, -0.44 and 2.92, and the last word uses Explosion easing
					// with a wider left offset.
					TextObject that = Trailer.CreateText ("that", FontType.CorbertRegular);
					that.transform.position = new Vector3 (0.78f, -3.2f, 0);
					that.transform.localScale = Vector3.one * 0.08f;
					that.GenerateFadeMovementShow (0.6f, 0.4f, Ease.InCubic, Ease.InCubic, Vector3.down * 0.2f, Vector3.right);
					TextObject run = Trailer.CreateText ("run", FontType.CorbertRegular);
					run.transform.position = new Vector3 (2.28f, -3.2f, 0);
					run.transform.localScale = Vector3.one * 0.08f;
					run.GenerateFadeMovementShow (0.6f, 0.4f, Ease.InCubic, Ease.InCubic, Vector3.down * 0.2f, Vector3.right);
					TextObject jump = Trailer.CreateText ("jump", FontType.CorbertRegular);
					jump.transform.position = new Vector3 (0f, -0.44f, 0);
					jump.transform.localScale = Vector3.one * 0.08f;
					jump.GenerateFadeMovementShow (0.4f, 0.4f, Ease.InCubic, Ease.InCubic, Vector3.down * 0.2f, Vector3.right);
					TextObject and = Trailer.CreateText ("and", FontType.CorbertRegular);
					and.transform.position = new Vector3 (-2.88f, 2.92f, 0);
					and.transform.localScale = Vector3.one * 0.08f;
					and.GenerateFadeMovementShow (0.4f, 0.4f, Ease.InCubic, Ease.InCubic, Vector3.down * 0.2f, Vector3.right);
					TextObject smash = Trailer.CreateText ("smash!", FontType.CorbertRegular);
					smash.transform.position = new Vector3 (-0.4f, 2.92f, 0);
					smash.transform.localScale = Vector3.one * 0.08f;
					smash.GenerateFadeMovementShow (0.17f, 0.4f, Ease.InQuartic, Ease.Explosion, Vector3.left * 0.6f, Vector3.right);
					
					break;
				case Mode.WhoAreFastFluidAndPowefull:
					// Same layout as the other mode: "who are fast" share the bottom row at y
					// -3.2, "fluid" is alone at y -0.44, and "and powerful!" share the top row at
					// y 2.92.
					TextObject who = Trailer.CreateText ("who", FontType.CorbertRegular);
					who.transform.position = new Vector3 (0.441f, -3.2f, 0);
					who.transform.localScale = Vector3.one * 0.08f;
					who.GenerateFadeMovementShow (0.6f, 0.4f, Ease.InCubic, Ease.InCubic, Vector3.down * 0.2f, Vector3.right);
					TextObject are = Trailer.CreateText ("are", FontType.CorbertRegular);
					are.transform.position = new Vector3 (1.793f, -3.2f, 0);
					are.transform.localScale = Vector3.one * 0.08f;
					are.GenerateFadeMovementShow (0.6f, 0.4f, Ease.InCubic, Ease.InCubic, Vector3.down * 0.2f, Vector3.right);
					TextObject fast = Trailer.CreateText ("fast", FontType.CorbertRegular);
					fast.transform.position = new Vector3 (3.063f, -3.2f, 0);
					fast.transform.localScale = Vector3.one * 0.08f;
					fast.GenerateFadeMovementShow (0.6f, 0.4f, Ease.InCubic, Ease.InCubic, Vector3.down * 0.2f, Vector3.right);
					TextObject fluid = Trailer.CreateText ("fluid", FontType.CorbertRegular);
					fluid.transform.position = new Vector3 (0f, -0.44f, 0);
					fluid.transform.localScale = Vector3.one * 0.08f;
					fluid.GenerateFadeMovementShow (0.4f, 0.4f, Ease.InCubic, Ease.InCubic, Vector3.down * 0.2f, Vector3.right);
					TextObject and2 = Trailer.CreateText ("and", FontType.CorbertRegular);
					and2.transform.position = new Vector3 (-2.88f, 2.92f, 0);
					and2.transform.localScale = Vector3.one * 0.08f;
					and2.GenerateFadeMovementShow (0.4f, 0.4f, Ease.InCubic, Ease.InCubic, Vector3.down * 0.2f, Vector3.right);
					TextObject powerful = Trailer.CreateText ("powerful!", FontType.CorbertRegular);
					powerful.transform.position = new Vector3 (-0.15f, 2.92f, 0);
					powerful.transform.localScale = Vector3.one * 0.08f;
					powerful.GenerateFadeMovementShow (0.17f, 0.4f, Ease.InQuartic, Ease.Explosion, Vector3.left * 0.6f, Vector3.right);
					break;
				}
				
				// All five words are hidden almost at once ("with" 0.1 s later), and the alpha
				// interpolation on the gamepad icon's material is started 0.2 s into this list.
				ActionParallelList actionWords = new ActionParallelList ();
				actionWords.Add (new DelayedAction (Trailer.GetText ("have").Hide (), 0));
				actionWords.Add (new DelayedAction (Trailer.GetText ("created").Hide (), 0));
				actionWords.Add (new DelayedAction (Trailer.GetText ("a").Hide (), 0));
				actionWords.Add (new DelayedAction (Trailer.GetText ("Game").Hide (), 0));
				actionWords.Add (new DelayedAction (Trailer.GetText ("with").Hide (), 0.1f));
				actionWords.AddWithDelay (new ColorAlphaMaterialInterpolation (gamePadIcon.GetComponent<Renderer> ().material, 0f, 0.4f, Ease.OutQuad), 0.2f);
				
				// The pickup is created inactive here so the time-multiplier actions can hold a
				// reference to it; OnStart configures and activates it.
				pickUp = PickUp.GenerateObject ();
				pickUp.gameObject.name = "pickup trailer";
				pickUp.gameObject.SetActive(false);
				
				// currentTime is the start offset for each scheduled action: game start and word
				// hiding at 0.6 s, then a 1.8 s gap so the flatcubes move starts at 2.4 s.
				float currentTime = 0;
				currentTime += 0.6f;
				Add (new DelayedAction (Game.Get ().StartGame (), currentTime));
				Add (new DelayedAction (actionWords, currentTime));
				currentTime += 1.8f;
				
				// to is (-15, 0, 0): the replica slides 15 units left over 0.8 s while preview2
				// slides from (15, 0, 0) to the origin with the same duration and easing, so the
				// two move in step.
				float initialScale = 15f;
				Vector3 to = Vector3.left * initialScale;
				float dur = 0.8f;
				ActionParallelList p1 = new ActionParallelList ();
				// p1 is set to TimeMode.Real; it starts while the multiplier applied to the pickup
				// is still in effect, and FinishTimeMultiplierAction ends that multiplier 0.2 s
				// later.
				p1.timeMode = TimeMode.Real;
				PositionInterpolation p2 = new PositionInterpolation (area.replica.transform, to, dur, Ease.InOutCubic);
				// Starting from the current value makes the slide begin wherever the replica is
				// when p1 runs, not at a position captured at construction.
				p2.useCurrentValueAsStart = true;
				
				
				// Parenting the captions, players and platform meshes to the replica makes them
				// travel with it during p2, which is in the same parallel list.
				p1.Add (new SetParentAction (flatcubes.transform, area.replica.transform));
				
				
				switch (mode) {
				case Mode.ThatRunJumpAndSmash:
					p1.Add (new SetParentAction (Trailer.GetText ("that").transform, area.replica.transform));
					p1.Add (new SetParentAction (Trailer.GetText ("run").transform, area.replica.transform));
					p1.Add (new SetParentAction (Trailer.GetText ("jump").transform, area.replica.transform));
					p1.Add (new SetParentAction (Trailer.GetText ("and").transform, area.replica.transform));
					p1.Add (new SetParentAction (Trailer.GetText ("smash!").transform, area.replica.transform));
					break;
				case Mode.WhoAreFastFluidAndPowefull:
					p1.Add (new SetParentAction (Trailer.GetText ("who").transform, area.replica.transform));
					p1.Add (new SetParentAction (Trailer.GetText ("are").transform, area.replica.transform));
					p1.Add (new SetParentAction (Trailer.GetText ("fast").transform, area.replica.transform));
					p1.Add (new SetParentAction (Trailer.GetText ("fluid").transform, area.replica.transform));
					p1.Add (new SetParentAction (Trailer.GetText ("and").transform, area.replica.transform));
					p1.Add (new SetParentAction (Trailer.GetText ("powerful!").transform, area.replica.transform));
					break;
				}
				
				// Only the first three players are switched to icon mode and reparented; OnFinish
				// clears the parent of the same three.
				for(int i = 0; i < 3; i++)
				{
					p1.Add (new SetPlayerModeAction(PlayerManager.main.allPlayers[i], PlayerStats.Mode.Icon));
					p1.Add (new SetParentAction(PlayerManager.main.allPlayers[i].transform, area.replica.transform));
				}
				
				for(int i = 0; i < 4; i++)
				{
					p1.Add (new SetParentAction(allPlatforms[i].twoSidedMesh.transform, area.replica.transform));
				}
				
				p1.Add (p2);
				
				ScenarioReplica preview2 = ScenarioReplica.GenerateObject (5f, (Game.Get ().GetScenarioArea ()));
				preview2.gameObject.SetActive (false);
				
				
				// p12 activates the inactive preview2, adds its snapshot action and slides it into
				// place, all starting together when scheduled.
				ActionParallelList p12 = new ActionParallelList ();
				p12.Add (new ActivateGameObject (preview2.gameObject, true));
				p12.Add (preview2.GenerateSnapshotAction ());
				p12.Add (new PositionInterpolation (preview2.transform, Vector3.right * initialScale, Vector3.zero, dur, Ease.InOutCubic));
				
				bool skipIntro = false;
				
				float animationDur = 0.3f;
				
				// flatcubes slides over 0.3 s to sit left of the bottom row: to (-2.122, -3.2, 0)
				// in this mode, or to the position of "that" minus 2.67 on x in the other.
				switch (mode) {
				case Mode.ThatRunJumpAndSmash:
					PositionInterpolation thatMove = new PositionInterpolation (flatcubes.transform, Trailer.GetText ("that").transform.position + Vector3.left * 2.67f, animationDur, Ease.OutSin);
					thatMove.useCurrentValueAsStart = true;
					Add (new DelayedAction (thatMove, currentTime));
					break;
				case Mode.WhoAreFastFluidAndPowefull:
					PositionInterpolation whoMove = new PositionInterpolation (flatcubes.transform, new Vector3(-2.122f, -3.2f, 0), animationDur, Ease.OutSin);
					whoMove.useCurrentValueAsStart = true;
					Add (new DelayedAction (whoMove, currentTime));
					break;
				}
				// The replay actions start at 2.6 s; both share that start time and are added in
				// this order, use-preload first.
				currentTime += 0.2f;
				
				if(!skipIntro)
				{
					Add (new DelayedAction (ReplayManager.main.GenerateUsePreloadDataAction (m_preloadedDataIndex), currentTime));
					Add (new DelayedAction (ReplayManager.main.GenerateReplayFromSaveAction (), currentTime));
				}
				
				
				// Traced for the Who mode from 2.6 s: who 3.2, are 3.4, fast 3.6, platform flips
				// at 4.5, 4.9, 6.1 and 6.7, fluid 5.5, pickupAppear 6.9, and 7.3, powerful! 7.5,
				// time multiplier and replica swap 7.6, ending at 7.7.
				switch (mode) {
				case Mode.ThatRunJumpAndSmash:
					currentTime += 0.8f;
					Add (new DelayedAction (Trailer.GetText ("that").Show(), currentTime));
					currentTime += 0.5f;
					Add (new DelayedAction (Trailer.GetText ("run").Show(), currentTime));
					currentTime += 0.8f;
					Add (new DelayedAction (actionRotationFlatControler, currentTime));
					currentTime += 0.4f;
					Add (new DelayedAction (actionRotationFluidControler, currentTime));
					currentTime += 0.6f;
					Add (new DelayedAction (Trailer.GetText ("jump").Show(), currentTime));
					currentTime += 0.4f;
					Add (new DelayedAction (actionRotationSquareControler, currentTime));
					currentTime += 0.6f;
					Add (new DelayedAction (actionRotationPowefullControler, currentTime));
					currentTime += 0.2f;
					pickupAppear = currentTime;
					currentTime += 0.4f;
					Add (new DelayedAction (Trailer.GetText ("and").Show(), currentTime));
					currentTime += 0.2f;
					Add (new DelayedAction (Trailer.GetText ("smash!").Show(), currentTime));
					currentTime += 0.1f;
					
					Add (new DelayedAction (new MultiplyTimeAction (pickUp, 0.18f), currentTime));
					Add (new DelayedAction (area.GetReplaceByReplicaAction (), currentTime));
					currentTime += 0.1f;
					break;
				case Mode.WhoAreFastFluidAndPowefull:
					currentTime += 0.6f;
					Add (new DelayedAction (Trailer.GetText ("who").Show(), currentTime));
					currentTime += 0.2f;
					Add (new DelayedAction (Trailer.GetText ("are").Show(), currentTime));
					currentTime += 0.2f;
					Add (new DelayedAction (Trailer.GetText ("fast").Show(), currentTime));
					currentTime += 0.9f;
					Add (new DelayedAction (actionRotationFlatControler, currentTime));
					currentTime += 0.4f;
					Add (new DelayedAction (actionRotationFluidControler, currentTime));
					currentTime += 0.6f;
					Add (new DelayedAction (Trailer.GetText ("fluid").Show(), currentTime));
					currentTime += 0.6f;
					Add (new DelayedAction (actionRotationSquareControler, currentTime));
					currentTime += 0.6f;
					Add (new DelayedAction (actionRotationPowefullControler, currentTime));
					currentTime += 0.2f;
					// pickupAppear (6.9 s in this mode) is stored for OnStart, which uses it as
					// both the pickup's minimum and maximum appear time.
					pickupAppear = currentTime;
					currentTime += 0.4f;
					Add (new DelayedAction (Trailer.GetText ("and").Show(), currentTime));
					currentTime += 0.2f;
					Add (new DelayedAction (Trailer.GetText ("powerful!").Show(), currentTime));
					currentTime += 0.1f;
					
					// The multiplier on the pickup and the swap of the area for its replica start
					// together, 0.1 s after the last word.
					Add (new DelayedAction (new MultiplyTimeAction (pickUp, 0.18f), currentTime));
					Add (new DelayedAction (area.GetReplaceByReplicaAction (), currentTime));
					currentTime += 0.1f;
					break;
				}
				
				if(!skipIntro)
				{
					// Stopping the replay comes 0.1 s before p1 and p12 start the slide; with the
					// Who timing: stop 7.7 s, slide 7.8 s, multiplier end and platform 1
					// deactivation 8.0 s.
					Add (new DelayedAction (ReplayManager.main.GenerateStopReplayAction (), currentTime));
					currentTime += 0.1f;

					Add (new DelayedAction (p1, currentTime));
					Add (new DelayedAction (p12, currentTime));
					currentTime += 0.2f;
					
					Add (new DelayedAction (new FinishTimeMultiplierAction (pickUp), currentTime));
					Add (new DelayedAction (new ActivateGameObject(allPlatforms[1].gameObject, false), currentTime));
				}
				
			}
			
			protected override void OnStart ()
			{
				// This reloads the trailer world's level 1 at start time, apart from the level loaded in the
				// constructor.
				Game.coopWaves.levelSchedulerListWorlds.LoadWorldLevel (Game.coopWaves.levelSchedulerListWorlds.GetNumWorlds () - 1, 1, GameManagersSet.main);
				
				// These flags are set before base.OnStart begins the scheduled actions.
				Game.Get ().showAddOnIcons = false;
				Game.Get ().quickStart = true;
				Game.Get ().showHud = false;
				
				// Shields are off for the whole screen; OnFinish puts them back to AutoHide.
				Game.coopWaves.shieldMode = Shield.Mode.NoShield;
				
				// The pickup takes the palette's special color, appears just once at (-1.83, 3,
				// 0), has equal min and max appear times so its appearance lands at pickupAppear,
				// and starts in Sleep status.
				pickUp.SetColor (StyleManager.currentPalette.special);
				pickUp.gameObject.SetActive (true);
				pickUp.mode = PickUp.Mode.JustOnce;
				pickUp.nextPosition = new Vector3 (-1.83f, 3f, 0);
				pickUp.appearTimeMin = pickupAppear;
				pickUp.appearTimeMax = pickupAppear;
				pickUp.SetStatus (PickUp.Status.Sleep);
				
				base.OnStart ();
			}
			
			protected override void OnFinish ()
			{
				// Restores the shield mode set in OnStart, then detaches the three players that p1
				// parented to the replica.
				Game.coopWaves.shieldMode = Shield.Mode.AutoHide;
				
				for(int i = 0; i < 3; i++)
				{
					PlayerManager.main.allPlayers[i].transform.parent = null;
				}
				base.OnStop ();
			}
		}
		
		private class PresentPlayersAction :  ActionParallelList
		{
			/// <summary>
			/// Defaults: z -11, 0.12 s between players, spacing of 1.2 player scales.
			/// </summary>
			public PresentPlayersAction() : this(-11, 0.12f, 1.2f) {	
				
			}
			
			/// <summary>
			/// firstPos starts 1.5 spacings left of x = 0, so with four players the slots are at
			/// -1.5, -0.5, 0.5 and 1.5 spacings. Each player rises 5 units from below into its slot
			/// over 0.7 s, in local coordinates, with start times 0, 0.12, 0.24, 0.36 at the
			/// default step.
			/// </summary>
			public PresentPlayersAction(float zPos, float delayStep, float spaceFactor) : base()
			{
				float currentTime = 0;
				Vector3 space = Vector3.right * PlayerStats.defaultScale * spaceFactor;
				Vector3 firstPos = new Vector3 (-space.x * 1.5f, -0.7f, zPos);
				Vector3 move = Vector3.down * 5f;
				for(int i = 0; i < PlayerManager.numPlayers; i++)
				{
					
					PositionInterpolation p1 = new PositionInterpolation(PlayerManager.main.allPlayers[i].transform, firstPos + move, firstPos, 0.7f, Ease.OutBackSuperSuperLight);
					p1.useLocalValues = true;
					Add (new DelayedAction (p1, currentTime));
					currentTime += delayStep;
					firstPos += space;
				}
			}
			
			protected override void OnStart ()
			{
				// Every player is activated, set to icon mode, restarted and colored from the
				// palette before base.OnStart, so all are ready when the first rise begins;
				// palette.players is indexed up to numPlayers - 1.
				for(int i = 0; i < PlayerManager.numPlayers; i++)
				{
					PlayerStats p = PlayerManager.main.allPlayers[i];
					p.gameObject.SetActive (true);
					p.SetMode (PlayerStats.Mode.Icon);
					p.Restart ();
					p.SetColor (StyleManager.currentPalette.players[i], false);
				}
				base.OnStart ();
			}
			
		}
		
		private class IntroduceEnemiesScreen : ActionParallelList
		{
			private int m_preloadedDataIndex;
			private float pickupAppear;
			
			public IntroduceEnemiesScreen()
			{
				// Uses preload slot 5; the index is consumed by the replay action scheduled at
				// 1.29 s.
				m_preloadedDataIndex = ReplayManager.main.PreloadData (5);
				float currentTime = 0;
				bool skipIntro = false;
				
				// The caption has two rows: "to fight waves of" at y 2.443 and "shape-minded
				// enemies" at y 0.762, all scaled to 0.08; down is the shared 0.2 downward offset
				// for the show animations.
				Vector3 down = Vector3.down * 0.2f;
				TextObject you = Trailer.CreateText ("to", FontType.CorbertRegular);
				you.transform.position = new Vector3 (-3.32f, 2.443f, 0);
				you.transform.localScale = Vector3.one * 0.08f;
				you.GenerateFadeMovementShow (0.4f, 0.2f, Ease.InCubic, Ease.InCubic, down, Vector3.right);
				TextObject are = Trailer.CreateText ("fight", FontType.CorbertRegular);
				are.transform.position = new Vector3 (-2.04f, 2.443f, 0);
				are.transform.localScale = Vector3.one * 0.08f;
				are.GenerateFadeMovementShow (0.6f, 0.4f, Ease.InCubic, Ease.InCubic, down, Vector3.right);
				TextObject a = Trailer.CreateText ("waves", FontType.CorbertRegular);
				a.transform.position = new Vector3 (-0.03f, 2.443f, 0);
				a.transform.localScale = Vector3.one * 0.08f;
				a.GenerateFadeMovementShow (0.6f, 0.4f, Ease.InCubic, Ease.InCubic, down, Vector3.right);
				TextObject gameFromThe = Trailer.CreateText ("of", FontType.CorbertRegular);
				gameFromThe.transform.position = new Vector3 (1.56f, 2.443f, 0);
				gameFromThe.transform.localScale = Vector3.one * 0.08f;
				gameFromThe.GenerateFadeMovementShow (0.6f, 0.4f, Ease.InCubic, Ease.InCubic, down, Vector3.right);
				TextObject wars = Trailer.CreateText ("shape-minded", FontType.CorbertRegular);
				wars.transform.position = new Vector3 (-1.44f, 0.762f, 0);
				wars.transform.localScale = Vector3.one * 0.08f;
				
				
				// "shape-minded" differs from the other words: Explosion easing on its first curve
				// and an offset 0.3 to the right instead of down.
				wars.GenerateFadeMovementShow (0.6f, 0.4f,Ease.Explosion, Ease.InCubic, 
				                               Vector3.right * 0.3f, Vector3.right);
				TextObject players = Trailer.CreateText ("enemies", FontType.CorbertRegular);
				players.transform.position = new Vector3 (2.4f, 0.762f, 0);
				players.transform.localScale = Vector3.one * 0.08f;
				players.GenerateFadeMovementShow (0.4f, 0.4f, Ease.InCubic, Ease.InCubic, down, Vector3.right);
				
				// Game start and the first word run at 0 s; each later word follows 0.2 s apart,
				// so "enemies" appears at 1.0 s.
				Add (new DelayedAction (Game.Get ().StartGame (), currentTime));
				Add (new DelayedAction (you.Show (), currentTime));
				
				currentTime += 0.2f;
				Add (new DelayedAction (are.Show (), currentTime));
				
				currentTime += 0.2f;
				Add (new DelayedAction (a.Show (), currentTime));
				
				currentTime += 0.2f;
				Add (new DelayedAction (gameFromThe.Show (), currentTime));
				
				currentTime += 0.2f;
				Add (new DelayedAction (wars.Show (), currentTime));
				
				currentTime += 0.2f;
				Add (new DelayedAction (players.Show (), currentTime));
				
				if(!skipIntro)
				{
					// The replay start is a fixed 1.29 s rather than currentTime, so changing the
					// word steps does not move it.
					float loadTime = 1.29f;
					Add (new DelayedAction (ReplayManager.main.GenerateUsePreloadDataAction (m_preloadedDataIndex), loadTime));
					Add (new DelayedAction (ReplayManager.main.GenerateReplayFromSaveAction (), loadTime));
				}
			}
			
			protected override void OnStart ()
			{
				Game.Get ().showAddOnIcons = false;
				
				Game.Get ().quickStart = true;
				Game.Get ().showHud = false;
				// Unlike the heroes screen, this one restarts the game, deactivates players 0 to 2
				// and loads level 2 of the last world only here at start time, before base.OnStart
				// runs the scheduled actions.
				Game.Get ().startMode = Game.StartMode.Restart;
				
				for(int i = 0; i < 3; i++)
				{
					Game.playerManager.DeactivatePlayer (i);
				}
				Game.coopWaves.shieldMode = Shield.Mode.NoShield;
				Game.coopWaves.levelSchedulerListWorlds.LoadWorldLevel (Game.coopWaves.levelSchedulerListWorlds.GetNumWorlds () - 1, 2, GameManagersSet.main);
				
				
				
				base.OnStart ();
			}
			
			protected override void OnFinish ()
			{
				// Restores the shield mode that OnStart set to NoShield.
				Game.coopWaves.shieldMode = Shield.Mode.AutoHide;
				base.OnStop ();
			}
			
		}
		
		private partial class VersusModesIntro : ActionParallelList
		{
			/// <summary>
			/// Same pair of fields as IntroduceEnemiesScreen: a preload index and a pickup appear
			/// time, plus a transform reference held by this screen.
			/// </summary>
			private int m_preloadedDataIndex;
			private float pickupAppear;
			
			private Transform m_powHandler;
		}
	}
}
