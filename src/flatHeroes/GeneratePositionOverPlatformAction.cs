/*
 * Picks one spawn position for the current game mode and writes it into every SetPositionAction
 * added to this action, so a group of position actions shares one result computed in a single
 * step. Platform positions come from the scene's ScenarioPlatforms, found once at construction.
 * After SetInputToListen, a player's stick input can bias those positions. A test setting can
 * replace the mode's result with a fixed lineup on the platform.
 */
using UnityEngine;
using System.Collections.Generic;
using lemon;

namespace flatHeroes
{
	// This action generate a position over platforms for input actions
	class GeneratePositionOverPlatformAction : lemon.Action
	{
		List<lemon.SetPositionAction> m_actions;
		ScenarioPlatforms m_scenarioPlatforms;
		/// <summary>
		/// Set only by SetInputToListen; while false, the input direction stays zero.
		/// </summary>
		bool m_listeningToInput;
		PlayerController m_playerController;
		/// <summary>
		/// Shared by all instances; -1 means the platform height has not been measured yet.
		/// </summary>
		static float ms_platformHeight = -1;

		public GeneratePositionOverPlatformAction()
		{
			m_scenarioPlatforms = Object.FindObjectOfType(typeof(ScenarioPlatforms)) as ScenarioPlatforms;
			m_actions = new List<SetPositionAction>();
		}

		public void SetInputToListen(PlayerController playerController)
		{
			m_listeningToInput = true;
			m_playerController = playerController;
		}

		public void Add(SetPositionAction action)
		{
			m_actions.Add(action);
		}

		protected override ActionStatus Step()
		{
			// Height above the platform passed to ScenarioPlatforms; the default case logs an
			// error and leaves the position at zero.
			float height = 0.4f;
			Vector3 position = Vector3.zero;

			switch (Game.Get().GetMode ()) {
			default:
				Debug.LogError("Undefined Game Mode");
				break;
			case Game.Mode.DeathMatch:
			case Game.Mode.FlatBall: 
			case Game.Mode.Challenges:
			case Game.Mode.TrialsSingle:
			case Game.Mode.Coop:
			{
				Vector3 inputDirection = Vector3.zero;
				if (m_listeningToInput) 
				{ 
					// AI-brain controllers contribute no stick input, even while listening.
					if (m_playerController.type != MenuInput.ControllerType.AIBrain)
					{
						inputDirection = new Vector3 (m_playerController.GetHorizontalInput (), m_playerController.GetVerticalInput ());
					}
				}

				// If spawn is preview, we want to force to appear there
				if (!float.IsNaN( m_playerController.m_owner.c_spawnPreview.spawnPosition.x))
				{
					// A non-NaN x counts as a set preview, so NaN marks that there is none.
					position = m_playerController.m_owner.c_spawnPreview.spawnPosition;
				}
				else
				{
					// else, just get position over platform
					position = m_scenarioPlatforms.GetPositionInLevel (height, inputDirection);
				}
				break;
			}
			case Game.Mode.Zones:
			{ 
				Vector3 inputDirection = Vector3.zero;
				if (m_listeningToInput)
				{
					inputDirection = new Vector3 (m_playerController.GetHorizontalInput (), m_playerController.GetVerticalInput ());
				}

				ZonesVersus mode = Game.zonesVersusMode;
				Zone zone = mode.zone;
				if (zone != null) 
				{
					// The zone's centre and radius are passed so the position stays out of that
					// circle.
					position = m_scenarioPlatforms.GetPositionInLevelAvoidingZone(height, inputDirection, zone.transform.position, zone.radius);
				} 
				else
				{
					position = m_scenarioPlatforms.GetPositionInLevel (height, inputDirection);
				}
				break;
			}
			case Game.Mode.Runner:
			{
				Vector3 inputDirection = Vector3.zero;
				if (m_listeningToInput)
				{
					inputDirection = new Vector3 (m_playerController.GetHorizontalInput (), m_playerController.GetVerticalInput ());
				}
				
				position = m_scenarioPlatforms.GetPositionInLevel(height, inputDirection);

				// Each square with a target recomputes the position away from it, within half the
				// scenario width; when there are several, the last one decides.
				foreach (WinerSquare winnerSquare in Game.Get().GetWinningSquares())
				{
					if (winnerSquare.m_target != null)
					{
						float width = Game.Get().GetScenarioArea().GetWidth();
						position = m_scenarioPlatforms.GetPositionInLevelAvoidingZone(height, inputDirection, winnerSquare.m_target.position, width * 0.5f);
					}	
				}
				break;
			}
			case Game.Mode.Catch:
				float padding = 0.5f;

				ScenarioArea scenario = Game.Get().GetScenarioArea();
				// Generates a random position along x
				float initialPositionX = Random.Range(-scenario.GetWidth() * 0.5f + padding, scenario.GetWidth() * 0.5f - padding);
				float initialPositionY = -scenario.GetHeight() * 0.5f + 0.4f;

				PlayerStats player = m_playerController.m_owner;
				float gap = 0.2f;
				float playerCount = PlayerManager.main.activePlayers.Count;
				// Lines players up centred on x = 0: with defaultScale 1, gap 0.2 and 3 players,
				// the row is 3.4 wide and starts at -1.7, so indexes 0, 1 and 2 land at -1.2, 0
				// and 1.2.
				initialPositionX = (PlayerStats.defaultScale * playerCount + gap * (playerCount - 1f)) * -0.5f + player.GetPlayerIndex() * (PlayerStats.defaultScale + gap) + 0.5f * PlayerStats.defaultScale;
				// Places the player 0.3 above the bottom edge of the scenario area.
				initialPositionY = -scenario.GetHeight() * 0.5f + 0.3f;

				position = new Vector3(initialPositionX, initialPositionY, 0);
				break;
			}


			// This test state replaces whatever the mode chose with a four-slot row, regardless of
			// how many players are active.
			if (TestSettings.Get().initialState == TestSettings.InitialState.LogoStageFriends)
			{
				if (ms_platformHeight == -1)
				{
					// Measured once with height 0 and no input, then reused by later steps and
					// instances.
					ms_platformHeight = m_scenarioPlatforms.GetPositionInLevel (0, Vector3.zero).y;
				}

				PlayerStats player = m_playerController.m_owner;
				float gap = 0.09f;
				int numPlayers = 4;

				ScenarioArea scenario = Game.Get().GetScenarioArea();
				float initialPositionX = (PlayerStats.defaultScale * numPlayers + gap * (numPlayers - 1)) * -0.5f + player.GetPlayerIndex() * (PlayerStats.defaultScale + gap) + 0.5f * PlayerStats.defaultScale;
				float initialPositionY = -scenario.GetHeight() * 0.5f + 0.3f;

				initialPositionY = ms_platformHeight;

				position = new Vector3(initialPositionX, initialPositionY, 0);
			}

			// Execute all the actions with the same configuration
			foreach (SetPositionAction setPosAction in m_actions) 
			{
				setPosAction.Set(position, false);
			}

			// Stopped ends the action after this single step.
			return ActionStatus.Stopped;
		}
	}
}
