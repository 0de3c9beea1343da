/*
 * Builds, each time it starts, the animation that returns the game to the menu. It resets the menu
 * through GameMenu, then moves the title to the top of the screen and the player squares into a
 * two-by-two arrangement below it. Squares of active players move and shrink there with a
 * staggered delay. Slots without an active player are activated and snapped into place, taking
 * their team colour once the move time has passed. The title, square moves, square scales and a
 * short wait run in parallel as the single child of this list.
 */
using UnityEngine;
using lemon;

namespace flatHeroes
{
	public class GoMenuTransitionAction : ActionList
	{
		public enum ComeFrom
		{
			Intro,
			Game
		}
		
		public float titleTransitionTime = 0.4f;
		public float delayBetweenPlayerBring = 0.1f;
		public float moveSquaresTime = 0.4f;
		public float titleAppearDelay;
		
		private FlatHeroesTitle m_titleLogo;
		private PlayerStats[] m_playerSquares;

		/// <summary>
		/// Set at construction; it decides how the title enters and is handed on to the menu
		/// action.
		/// </summary>
		private ComeFrom m_comeFrom;
		
		public GoMenuTransitionAction(FlatHeroesTitle titleLogo, PlayerStats[] playerSquares, ComeFrom comeFrom)
		{
			m_titleLogo = titleLogo;
			m_playerSquares = playerSquares;
			m_comeFrom = comeFrom;

			name = "go menu transition";
		}
		
		override protected void OnStart()
		{
			// Children are rebuilt on every start, so the previous run's animations are dropped
			// first.
			Clear();

			GameMenu.SetComingFrom(m_comeFrom);
			
			MusicManager.gamePlayExperience = 0.0f;
			GameMenu.ResetValues();
			
			int numActivePlayers = PlayerManager.numPlayers;
			
			Camera cam = Camera.main;
			float w = cam.pixelWidth;
			float h = cam.pixelHeight;
			float xOffset = 0.08f;
			float yOffset = 0.05f;
			
			// World point at depth 2 in front of the camera, centred horizontally and at 55% of
			// screen height; the squares are placed around it.
			Vector3 playerTargetCentral = cam.ScreenToWorldPoint(new Vector3(0.5f * w, (0.5f + yOffset) * h, 2.0f));
			Vector3[] playerTargets = new Vector3[4];
			
			// Per-slot signs give the corners in the title node's frame: slot 0 (-1,-1), 1 (-1,1),
			// 2 (1,1), 3 (1,-1). Both axes use the 0.08 xOffset distance, and the four-entry
			// arrays need numPlayers to be at most four.
			float[] xOffsets = new float[4] { -1, -1, 1, 1 };
			float[] yOffsets = new float[4] { -1, 1, 1, -1 };
			
			Transform titleNode = GameMenu.GetMenuIconNode();
			
			for (int i = 0; i < numActivePlayers; i++)
			{
				playerTargets[i] = playerTargetCentral + titleNode.TransformDirection(new Vector3(xOffsets[i] * xOffset, yOffsets[i] * xOffset));
			}
			
			Vector3 titlePlanterPos = Camera.main.ScreenToWorldPoint(new Vector3(0.5f * w, 0.82f * h, 2.0f));
			float titleTargetScale = 0.7f;
			
			ActionParallelList titleAction = new ActionParallelList();

			titleAction.Add(new ActivateGameObject(m_titleLogo.gameObject, true));

			Action moveTitleAction;
			
			// Coming from a game, the title is snapped to its final scale and slides down from 0.5
			// units above its spot, with the winner square set above it in the special palette
			// colour.
			if (m_comeFrom == ComeFrom.Game)
			{
				moveTitleAction = new PositionInterpolation(m_titleLogo.transform, titlePlanterPos + Vector3.up * 0.5f,
				                                            titlePlanterPos, titleTransitionTime, Ease.InOutSin);
				
				m_titleLogo.transform.localScale = Vector3.one * titleTargetScale;

				m_titleLogo.winnerSquare.transform.position = titlePlanterPos + Vector3.up * 0.8f;
				m_titleLogo.winnerSquare.SetColor(StyleManager.currentPalette.special);
			}
			else
			{
				// Coming from the intro, the title is scaled up to 0.7 while it moves, instead of
				// being set at once.
				moveTitleAction = new PositionInterpolation(m_titleLogo.transform, titlePlanterPos,
				                                            titleTransitionTime, Ease.InOutSin);
				
				ScaleInterpolation titleScaleAction = new ScaleInterpolation(m_titleLogo.transform, 0.01f, titleTargetScale,
				                                                             titleTransitionTime, Ease.InCirc);
				titleScaleAction.useCurrentValueAsStart = true;
				titleAction.Add(titleScaleAction);
			}
			
			titleAction.Add(moveTitleAction);
			
			ActionParallelList playerSquaresMoveAction = new ActionParallelList();
			ActionParallelList playerSquaresScaleAction = new ActionParallelList();
			float playerSquareFinalScale = 0.2f;
			float playerSquareIconScale = 0.11f;
			// Each slot starts one delayBetweenPlayerBring after the previous one: with the
			// defaults, slot 3 starts at 0.3 s and its move ends at 0.7 s.
			float playerSquareDelay = 0;
			float delay = delayBetweenPlayerBring;
			
			for (int i = 0; i < numActivePlayers; i++)
			{
				if (Game.playerManager.IsPlayerActive(i))
				{
					Action playerSquareMove = new PositionInterpolation(m_playerSquares[i].transform, playerTargets[i],
					                                                    moveSquaresTime, Ease.InSin);
					((PositionInterpolation)playerSquareMove).useLocalValues = false;
					
					Action playerSquareScale = new ScaleInterpolation(m_playerSquares[i].transform, Vector3.one * playerSquareIconScale,
					                                                  playerSquareFinalScale, Ease.InSin);
					
					playerSquaresMoveAction.Add(new DelayedAction(playerSquareMove, playerSquareDelay));
					playerSquaresScaleAction.Add(new DelayedAction(playerSquareScale, playerSquareDelay));
					
					// Team -1 with black, plus hidden symbols, remove the square's team styling
					// before the menu.
					m_playerSquares[i].SetTeam(-1, Color.black);
					m_playerSquares[i].c_playerSymbolsManager.Hide();

				} 
				else 
				{
					// A slot without an active player is made active here and placed straight at
					// its target at icon scale, with no move animation.
					Game.playerManager.AddActivePlayer();
					
					m_playerSquares[i].Reparent();
					m_playerSquares[i].transform.rotation = Quaternion.identity;
					
					Color color = StyleManager.Get().GetPlayerColour(m_playerSquares[i].GetPlayerIndex());
					
					m_playerSquares[i].allowPaletteRotate = true;
					m_playerSquares[i].SetColor(color, false);
					m_playerSquares[i].SetMode(PlayerStats.Mode.Icon);
					
					m_playerSquares[i].transform.position = playerTargets[i];
					m_playerSquares[i].transform.localScale = Vector3.one * playerSquareIconScale;

					// Colour for slot i, applied by an action timed for when this slot's move
					// would have ended.
					Color teamColor = StyleManager.Get().GetPlayerColour(i);
					
					m_playerSquares[i].c_twoSidedMeshControl.SetFrontTransparent();

					//transition the colour from joystick colour to team colour
					playerSquaresMoveAction.AddWithDelay(new PlayerStats.SetColorAction(m_playerSquares[i], teamColor), playerSquareDelay + moveSquaresTime);
				}
				
				// Squares cannot be steered while the transition runs.
				m_playerSquares[i].c_playerMovement.mode = PlayerMovement.Mode.Off;
				
				playerSquareDelay += delay;
			}

			ActionParallelList parallelList = new ActionParallelList();

			if (titleAppearDelay > 0.0f)
			{
				parallelList.Add(new DelayedAction(titleAction, titleAppearDelay));
			}
			else
			{
				parallelList.Add(titleAction);
			}
			parallelList.Add(playerSquaresScaleAction);
			parallelList.Add(playerSquaresMoveAction);
			// The wait keeps the parallel list running for at least 0.05 s.
			parallelList.Add(new WaitAction(0.05f));
			
			Add(parallelList);
			
			// Called after the child is added, so the list starts with the freshly built
			// animation.
			base.OnStart();
		}
	}
}
