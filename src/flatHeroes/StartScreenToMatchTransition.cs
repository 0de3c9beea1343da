/*
 * Transition from the start screen into a one-player coop match at world 0, level 0. The steps are
 * rebuilt in OnStart after Clear, so running the transition again does not stack old steps. The
 * match is configured at once. Then the title is shown and slid up while the other player squares
 * move away one after another, and finally the logo is hidden and every player except the first is
 * deactivated.
 */
using UnityEngine;
using lemon;

namespace flatHeroes
{
	public class StartScreenToMatchTransition : ActionList
	{
		/// <summary>
		/// Durations and delays in seconds; set them before the action starts, since OnStart reads
		/// them.
		/// </summary>
		public float titleAppearDelay = 0f;
		public float titleTransitionTime = 0.4f;
		public float delayBetweenPlayerBring = 0.05f;
		public float moveSquaresTime = 0.4f;

		private FlatHeroesTitle m_titleLogo;
		private PlayerStats[] m_playerSquares;

		public StartScreenToMatchTransition (FlatHeroesTitle titleLogo, PlayerStats[] playerSquares)
		{
			m_titleLogo = titleLogo;
			m_playerSquares = playerSquares;
			name = "go menu transition";
		}

		protected override void OnStart ()
		{
			Clear ();
			
			// Setup game
			Game.matchSetup.mode = Game.Mode.Coop;
			int world = 0;
			int level = 0;
			// Encodes world and level as world * 100 + level, so world 0, level 0 is index 0.
			Game.matchSetup.levelIndex = world * 100 + level;
			Game.coopWaves.levelScheduler.LoadExpectedLevel (Game.matchSetup.levelIndex,GameManagersSet.main);
			Game.matchSetup.numPlayers = 1;
			Game.matchSetup.Apply ();
			// Player 0 gets controller index 1 and is notified that its controller was assigned.
			PlayerManager.main.allPlayers [0].SetControllerIndex (1);
			PlayerManager.main.allPlayers [0].c_playerController.OnControllerAssigned ();
			MusicManager.gamePlayExperience = 0f;
			GameMenu.ResetValues();

			// Show logo and slide the title
			ActionParallelList fadeTitleIn = new ActionParallelList ();
			fadeTitleIn.Add (new ActivateGameObject (m_titleLogo.gameObject, true));
			fadeTitleIn.Add (new ActivateGameObject (m_titleLogo.winnerSquare.gameObject, true));
			fadeTitleIn.Add (new PositionInterpolationRelative (m_titleLogo.transform, Vector3.up*1, titleTransitionTime, Ease.InOutSin));
			// In the SurvivalDemo distribution the title's text label follows the same slide 0.1 s
			// later and is hidden with the logo at the end.
			if (Publishing.Get ().distribution == Publishing.Distribution.SurvivalDemo) {
				fadeTitleIn.AddWithDelay (new PositionInterpolationRelative (m_titleLogo.textLabel.transform, Vector3.up*1, titleTransitionTime, Ease.InOutSin),0.1f);
			}

			// Move player squares
			ActionParallelList bringDownPlayerSquares = new ActionParallelList ();
			float delay = 0f;
			float delayDiff = delayBetweenPlayerBring;
			// Walks squares from the last down to index 1, moving each 2 units up with a growing
			// delay: with four players, squares 3, 2 and 1 start at 0, 0.05 and 0.10 s. Movement
			// is switched off at once, not when each move starts.
			for (int p=0;p<PlayerManager.numPlayers-1;p++) {
				PositionInterpolationRelative squareInterpolation = new PositionInterpolationRelative (m_playerSquares [PlayerManager.numPlayers-p-1].transform, Vector3.up*2, moveSquaresTime, Ease.InSin);
				bringDownPlayerSquares.Add (new DelayedAction (squareInterpolation,delay));
				// Movement is turned off for the same square that is moved, so squares
				// numPlayers-1..1 are switched off and square 0 keeps movement.
				m_playerSquares [PlayerManager.numPlayers-p-1].c_playerMovement.mode = PlayerMovement.Mode.Off;
				delay += delayDiff;
			}

			ActionParallelList parallelActions = new ActionParallelList ();
			// The title fade is wrapped in a DelayedAction only when the delay is positive.
			if (titleAppearDelay > 0f) {
				parallelActions.Add (new DelayedAction (fadeTitleIn, titleAppearDelay));
			} else {
				parallelActions.Add (fadeTitleIn);
			}
			parallelActions.Add (bringDownPlayerSquares);
			parallelActions.Add (new WaitAction (0.05f));

			Add (parallelActions);

			// Hide logo and player squares
			ActionParallelList actions = new ActionParallelList ();
			actions.Add (new ActivateGameObject (m_titleLogo.gameObject, false));
			actions.Add (new ActivateGameObject (m_titleLogo.winnerSquare.gameObject, false));
			if (Publishing.Get().distribution == Publishing.Distribution.SurvivalDemo) {
				actions.Add (new ActivateGameObject (m_titleLogo.textLabel.gameObject, false));
			}
			// Player 0 is left active; it is the only player in the match set up above.
			for (int p=1;p<PlayerManager.numPlayers;p++)
			{
				actions.Add (new DactivatePlayerAction(p));
			}
			Add (actions);

			base.OnStart ();
		}
	}
}
