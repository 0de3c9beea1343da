/*
 * Lines up the chosen players in a row of slots in front of the camera. Each player is shrunk to
 * icon size and parented to the camera, then one optional follow-up animation plays. OnStart
 * rebuilds the parallel child actions on every run and records in m_playerPositionIndices which
 * slot each player took. UpdatePlayers and ShowPartyScores read those slots to build
 * m_postAnimationAction, which Step executes once the children stop. A follow-up chosen through
 * PushUpdate or postAnimation lasts for one run only, because OnStart resets postAnimation to
 * None. OnFinish leaves the listed players sticky to the camera.
 */
using System.Collections.Generic;
using UnityEngine;
using lemon;

namespace flatHeroes
{
	public partial class PlacePlayersOnCenter : ActionParallelList
	{
		public enum Mode
		{
			JustActive,
			All
		}

		public enum PostAnimation
		{
			None,
			RearrangePlayers,
			UpdateScores
		}

		public Mode mode = Mode.JustActive;
		public PostAnimation postAnimation = PostAnimation.None;
		public float moveTime = 0.5f;
		/// <summary>
		/// A value of -1 here or in overrideFarFromCamera means no override; any other value is
		/// used as is.
		/// </summary>
		public float overrideSpaceBetweenPlayers = -1;
		public float overrideFarFromCamera = -1;
		public float downOffset = 0;
		public PlayerManager playerManager;

		/// <summary>
		/// Explicit player list; when null, GetPlayerList falls back to the manager's active
		/// players, read at call time.
		/// </summary>
		List<PlayerStats> m_activePlayers;
		/// <summary>
		/// Handed over by PushUpdate, then consumed and cleared by the next OnStart.
		/// </summary>
		List<PlayerStats> m_activePlayersUpdate;

		/// <summary>
		/// For each player index, the slot that player took in the last OnStart, or -1 if it was
		/// not placed.
		/// </summary>
		int[] m_playerPositionIndices;
		/// <summary>
		/// Run by Step after the children stop; each OnStart resets it to dummy, so a run without a
		/// follow-up simply ends.
		/// </summary>
		Action m_postAnimationAction;
		/// <summary>
		/// Keeps the follow-up to a single Execute per run.
		/// </summary>
		bool m_rearrangeExecuted;

		public PlacePlayersOnCenter(List<PlayerStats> activePlayers)
		{
			name = "place players on center";
			m_activePlayers = activePlayers;
			playerManager = PlayerManager.main;
			// Sized by numPlayers2 because it is indexed by GetPlayerIndex.
			m_playerPositionIndices = new int[playerManager.numPlayers2];
		}

		public PlacePlayersOnCenter(PlayerManager playerManager)
		{
			name = "place players on center";
			this.playerManager = playerManager;
			m_playerPositionIndices = new int[playerManager.numPlayers2];
		}

		public PlacePlayersOnCenter()
		{
			name = "place players on center";
			playerManager = PlayerManager.main;
			m_playerPositionIndices = new int[playerManager.numPlayers2];
		}

		public void OverrideActivePlayers(List<PlayerStats> activePlayers)
		{
			m_activePlayers = activePlayers;
		}

		protected override void OnStart()
		{
			// Children are rebuilt from scratch on every start, so the same action can run again
			// with a different player set.
			Clear();

			m_rearrangeExecuted = false;
			m_postAnimationAction = dummy;

			///////////////////
			// Establish position
			///////////////////
			List<PlayerStats> activePlayers = GetPlayerList();
			int num = activePlayers.Count;

			///////////////////
			// If none player, do not move
			///////////////////
			if (num <= 0 && mode == Mode.JustActive)
			{
				base.OnStart();
				return;
			}

			///////////////////
			// Initialize indices
			///////////////////
			for (int i = 0; i < m_playerPositionIndices.Length; ++i)
				 m_playerPositionIndices[i] = -1;

			///////////////////
			// Calculcate movement
			///////////////////
			Vector3 initialPosition;
			Vector3 deltaPosition;
			// In All mode the row has a slot for every player index, so the layout does not depend
			// on who is active; otherwise it has exactly num slots.
			CalculcateInitialAndEndPlayerPosition(mode == Mode.All ? PlayerManager.main.numPlayers2 : num, out initialPosition, out deltaPosition);

			///////////////////
			// Scale down and move
			///////////////////
			for (int i = 0; i < num; ++i)
			{
				PlayerStats stats = activePlayers[i];
				m_playerPositionIndices[stats.GetPlayerIndex()] = i;

				// Icon mode, camera parenting, shrinking and moving are all added to this parallel
				// list, so they run together.
				Add(new SetPlayerModeAction(stats, PlayerStats.Mode.Icon));
				Add(new SetParentAction(stats.transform, Camera.main.transform));
				ScaleInterpolation interp2 = new ScaleInterpolation(stats.transform, PlayerStats.defaultScale, moveTime, Ease.InQuad);
				Add(interp2);
				bool local = false;

				var startPosition = initialPosition + i * deltaPosition;
				// In All mode the slot is the player's own index: player 2 goes to initialPosition
				// + 2 * deltaPosition even if it is first in the list.
				if (mode == Mode.All)
				{
					startPosition = initialPosition + stats.GetPlayerIndex() * deltaPosition;
				}

				if (local) startPosition -= Camera.main.transform.position;

				// The slot is also stored as the player's sticky offset, measured from the camera
				// position.
				stats.c_playerMovement.stickyOffset = (startPosition - Camera.main.transform.position);

				var interp3 = new PositionInterpolation(stats.transform, startPosition, moveTime, Ease.OutBackLight);
				interp3.useLocalValues = local;
				// The move starts from wherever the player is when the interpolation begins.
				interp3.useCurrentValueAsStart = true;

				if (local) Add(new DelayedFrameAction(interp3));
				else Add(interp3);
			}

			// Players missing from the list are activated at once and rise from 5 units below
			// their fixed slot into it.
			if (mode == Mode.All)
			{
				for (int i = 0; i < PlayerManager.numPlayers; ++i)
				{
					// Already placed by the loop above.
					if (m_playerPositionIndices[i] != -1) continue;

					PlayerStats stats = playerManager.allPlayers[i];

					Add(new SetPlayerModeAction(stats, PlayerStats.Mode.Icon));
					Add(new SetParentAction(stats.transform, Camera.main.transform));
					ScaleInterpolation interp2 = new ScaleInterpolation(stats.transform, PlayerStats.defaultScale, moveTime, Ease.InQuad);
					Add(interp2);
					bool local = false;

					var startPosition = initialPosition + stats.GetPlayerIndex() * deltaPosition;

					if (local) startPosition -= Camera.main.transform.position;

					stats.c_playerMovement.stickyOffset = (startPosition - Camera.main.transform.position);

					Vector3 targetPosition = startPosition;
					Vector3 startPosition2 = targetPosition + Vector3.down * 5;
					stats.transform.position = startPosition2;

					playerManager.ActivatePlayer(stats.GetPlayerIndex());

					var interp3 = new PositionInterpolation(stats.transform, startPosition2, startPosition, moveTime, Ease.OutBackLight);
					interp3.useLocalValues = local;

					if (local) Add(new DelayedFrameAction(interp3));
					else Add(interp3);
				}
			}

			// Follow-ups are built only here, after m_playerPositionIndices is filled, because
			// both compare against those slots.
			switch (postAnimation)
			{
				case PostAnimation.RearrangePlayers:
				UpdatePlayers(m_activePlayersUpdate);
				// Cleared so a later run without PushUpdate does not reuse it.
				m_activePlayersUpdate = null;
				break;
				case PostAnimation.UpdateScores:
				ShowPartyScores ();
				break;
			}

			// The next run needs PushUpdate or postAnimation set again to get a follow-up.
			postAnimation = PostAnimation.None;

			base.OnStart();
		}

		/// <summary>
		/// Slots sit one player width plus the spacing apart, centred on the camera, downOffset below
		/// it and CalculateFarFromCamera in front of it.
		/// </summary>
		void CalculcateInitialAndEndPlayerPosition(int numPlayers, out Vector3 initialPosition, out Vector3 deltaPosition)
		{
			float space = PlayerStats.defaultScale + CalculateSpaceBetweenPlayers();
			deltaPosition = Vector3.right * space;
			// Offsets are in world axes from the camera position. With spacing s and 4 players, x
			// starts at -1.5 s, so the slots fall at -1.5 s, -0.5 s, 0.5 s and 1.5 s, centred on
			// the camera.
			initialPosition = Camera.main.transform.position + new Vector3(-space * (numPlayers - 1) * 0.5f, downOffset, CalculateFarFromCamera());
		}

		float CalculateFarFromCamera()
		{
			// Without an override and with nextScenarioSize 5, the distance is min(8, 7) = 7; a
			// size of 10 gives 14, which is capped at 8.
			if (overrideFarFromCamera != -1) return overrideFarFromCamera;
			var dist1 = 8;
			var dist2 = Game.Get().GetScenarioArea().nextScenarioSize * 1.4f;
			return Mathf.Min(dist1, dist2);
		}

		float CalculateSpaceBetweenPlayers()
		{
			if (overrideSpaceBetweenPlayers != -1) return overrideSpaceBetweenPlayers;
			// Competitive modes leave twice the gap.
			return GameMode.current.isCompetitive ? 0.18f : 0.09f;
		}

		List<PlayerStats> GetPlayerList()
		{
			List<PlayerStats> activePlayers = m_activePlayers ?? playerManager.activePlayers;
			return activePlayers;
		}

		/// <summary>
		/// Queues a rearrangement to the new list; it is built at the next OnStart and played after
		/// the slide-in.
		/// </summary>
		public void PushUpdate(List<PlayerStats> newActivePlayers)
		{
			m_activePlayersUpdate = newActivePlayers;
			postAnimation = PostAnimation.RearrangePlayers;
		}

		/// <summary>
		/// Compares the new list with the placed one and builds a follow-up with three parts:
		/// removing players no longer listed, sliding kept players to new slots, and bringing in
		/// new ones.
		/// </summary>
		public void UpdatePlayers(List<PlayerStats> newActivePlayers)
		{
			List<PlayerStats> activePlayers = GetPlayerList();

			bool sameSize = newActivePlayers.Count == activePlayers.Count;

			bool sameOrder = false;
			if (sameSize)
			{
				sameOrder = true;
				for (int i = 0; i < newActivePlayers.Count; ++i)
					sameOrder &= newActivePlayers[i] == activePlayers[i];
			}

			// An unchanged list needs no follow-up, and neither does All mode, where slots are
			// fixed by index.
			if (sameOrder || mode == Mode.All)
			{
				m_postAnimationAction = dummy;
				return;
			}

			bool[] playerWasActive = new bool[playerManager.numPlayers2];
			bool[] playerIsActive = new bool[playerManager.numPlayers2];

			for (int i = 0; i < playerManager.numPlayers2; ++i)
			{
				playerWasActive[i] = false;
				playerIsActive[i] = false;
			}

			// Every player in the new list is marked here.
			for (int i = 0; i < newActivePlayers.Count; ++i)
				playerWasActive[newActivePlayers[i].GetPlayerIndex()] = true;

			ActionParallelList deselectPlayers = new ActionParallelList();
			ActionParallelList rearrangeActivePlayers = new ActionParallelList();
			ActionParallelList selectPlayers = new ActionParallelList();

			float delayRearrangeActivePlayers = 0;
			float intervalRearrangeActivePlayers = 0.08f;

			float delaySelectPlayer = 0;
			float intervalSelectPlayer = 0.08f;

			Vector3 initPos;
			Vector3 delta;
			CalculcateInitialAndEndPlayerPosition(newActivePlayers.Count, out initPos, out delta);

			// index is the next slot in the new layout; kept and new players each take one, in
			// list order.
			int index = 0;
			int numPlayersToSelect = 0;

			for (int i = 0; i < newActivePlayers.Count; ++i)
			{
				var stats = newActivePlayers[i];
				var idx = stats.GetPlayerIndex();

				playerIsActive[idx] = true;

				bool used = m_playerPositionIndices[idx] != -1;
				// A listed player that got no slot in OnStart is new. It is activated, drops from
				// 0.2 units above its slot and scales up from zero, and each new player starts
				// 0.08 s after the previous one.
				if (used != playerWasActive[idx])
				{
					if (used)
					{
						deselectPlayers.Add(stats.ConvertToCircle(0.200f, stats.m_color));
					}
					else
					{
						var startPosition = initPos + index * delta;

						stats.c_playerMovement.stickyOffset = (startPosition - Camera.main.transform.position);

						var interp1 = new PositionInterpolation(stats.transform, startPosition - Vector3.down * 0.200f, startPosition, 0.200f, Ease.OutBack);
						interp1.useLocalValues = false;
						var interp2 = new ScaleInterpolation(stats.transform, 0, PlayerStats.defaultScale, 0.200f, Ease.OutBackLight);

						ActionParallelList selectPlayer = new ActionParallelList();
						selectPlayer.Add(new ActivatePlayerAction(idx));
						selectPlayer.Add(interp1);
						selectPlayer.Add(interp2);
						selectPlayer.Add(stats.Show());
						selectPlayers.AddWithDelay(selectPlayer, delaySelectPlayer);
						delaySelectPlayer += intervalSelectPlayer;
						index++;
					}
				}
				else
				{
					if (used) // was and is
					{
						// A kept player moves only if its slot changed or the row length changed,
						// because a different count recentres every slot.
						if (i != index || !sameSize)
						{
							var startPosition = initPos + index * delta;

							stats.c_playerMovement.stickyOffset = (startPosition - Camera.main.transform.position);

							var interp1 = new PositionInterpolation(stats.transform, startPosition, 0.400f, Ease.OutQuad);
							interp1.useCurrentValueAsStart = true;
							interp1.useLocalValues = false;

							rearrangeActivePlayers.AddWithDelay(interp1, delayRearrangeActivePlayers);
							delayRearrangeActivePlayers += intervalRearrangeActivePlayers;
						}

						index++;
					}
				}
			}

			// Players placed in OnStart but absent from the new list turn into circles and are
			// then deactivated.
			for (int i = 0; i < playerManager.allPlayers.Length; ++i)
			{
				var stats = playerManager.allPlayers[i];
				var stidx = stats.GetPlayerIndex();
				bool used = m_playerPositionIndices[stidx] != -1;

				if (used && !playerIsActive[stidx])
				{
					ActionList action = new ActionList();
					action.Add(stats.ConvertToCircle(0.200f, stats.m_color));
					action.Add(new DeactivatePlayerAction(stidx));
					deselectPlayers.Add(action);

					numPlayersToSelect++;
				}
			}

			ActionParallelList step3 = new ActionParallelList();
			step3.Add(deselectPlayers);

			// numPlayersToSelect counts those removed players; when there are any, rearranging
			// waits 0.16 s.
			float moveAnimationStart = numPlayersToSelect > 0 ? 0.20f * 0.8f : 0;
			step3.AddWithDelay(rearrangeActivePlayers, moveAnimationStart);
			// Selection starts 80% of the way through the rearrange stagger. For example, three
			// moved players leave a delay of 0.24, so selection begins (0.24 - 0.08) * 0.8 = 0.128
			// s after rearranging starts.
			moveAnimationStart += (delayRearrangeActivePlayers - intervalRearrangeActivePlayers) * 0.8f;
			step3.AddWithDelay(selectPlayers, moveAnimationStart);

			m_postAnimationAction.name = "rearange players";
			m_postAnimationAction = step3;
		}

		/// <summary>
		/// When the children report Stopped, the follow-up is started once and its status is
		/// returned instead. The action therefore keeps running until the follow-up finishes.
		/// </summary>
		protected override ActionStatus Step()
		{
			ActionStatus status = base.Step();

			if (status == ActionStatus.Stopped)
			{
				if (!m_rearrangeExecuted)
				{
					m_postAnimationAction.Execute();
					m_rearrangeExecuted = true;
				}

				return m_postAnimationAction.status;
			}

			return status;
		}

		/// <summary>
		/// Builds the UpdateScores follow-up: it shows the scores, flies the winning squares to
		/// their players, gives the match winner a point and reorders the row by party score.
		/// </summary>
		public void ShowPartyScores()
		{
			List<PlayerStats> activePlayers = GetPlayerList();

			for (int i = 0; i < activePlayers.Count; ++i)
			{
				// Each player's current party score is shown before the winner's point is added.
				string score = Game.partyMetaMode.GetPlayerScore(activePlayers[i].GetPlayerIndex()).ToString();
				activePlayers[i].c_playerScoreText.UpdateScore(score);
			}

			var matchWinner = GetMatchWinner();
			var matchWinnerIdx = matchWinner.GetPlayerIndex();

			// The text is taken before the point is added, so the transition goes from the old
			// value to the new one.
			string nextScore = (Game.partyMetaMode.GetPlayerScore(matchWinnerIdx) + 1).ToString();
			Game.partyMetaMode.AddPointToPlayerScore(matchWinnerIdx);

			var newActivePlayers = PlayerManager.main.GenerateActivePlayersList();
			// Sorted highest party score first; this order becomes the new row.
			newActivePlayers.Sort(ComparePartyScores);

			bool sameSize = activePlayers.Count == activePlayers.Count;

			bool sameOrder = false;
			if (sameSize)
			{
				sameOrder = true;
				for (int i = 0; i < activePlayers.Count; ++i)
					sameOrder &= activePlayers[i] == activePlayers[i];
			}

			ActionParallelList applatSquaresToPlayers = new ActionParallelList();

			Vector3 initial = Vector3.zero;
			Vector3 delta = Vector3.forward * 0.15f;

			float delay = 0;
			float delayInterval = 0.1f;
			var winningSquares = Game.Get().GetWinningSquares();
			for (int i = 0; i < winningSquares.Length; ++i)
			{
				var winnerSquare = winningSquares[i];
				// OnFinish clears this flag. Squares without a target are skipped below but keep
				// the flag.
				winningSquares[i].positionToRightSide = true;

				var player = winnerSquare.m_target;
				if (player == null) continue;

				PlayerStats playerTarget = player.GetComponent<PlayerStats>();

				var interp1 = new PositionInterpolation(winnerSquare.transform, delta, 0.5f, Ease.InBackLight);
				interp1.useCurrentValueAsStart = true;
				interp1.useLocalValues = false;

				// Runs alongside interp1 and sets its end to the player's position plus the 0.15
				// forward offset.
				var endPosSetX = new SetEndPositionFromTransform(interp1, player.transform);
				endPosSetX.useLocal = false;
				endPosSetX.offset = delta;

				ActionParallelList winnerSquareMovement = new ActionParallelList();
				winnerSquareMovement.Add(endPosSetX);
				winnerSquareMovement.Add(interp1);
				winnerSquareMovement.Add(new RotationInterpolationEuler(winnerSquare.transform, new Vector3(0, 0, -180), 1, Ease.OutCirc));

				var vibration = new ActionParallelList();
				vibration.timeMode = TimeMode.Real;
				vibration.Add(new GamePadVibrateAction(0, VibrateRotor.Strong, 1f, 0.6f, 0.2f, Ease.OutCirc));
				vibration.AddWithDelay(new GamePadVibrateAction(0, VibrateRotor.Weak, 1f, 0.6f, 0.13f, Ease.OutCirc), 0.07f);
				// The vibration starts 0.9 s in and runs in real time: a strong pulse, then a weak
				// one 0.07 s later.
				winnerSquareMovement.AddWithDelay(new ExecuteAction(vibration), 0.9f);

				WinnerSquareSetFollowPlayerAction setFollowTarget = new WinnerSquareSetFollowPlayerAction(winnerSquare, false);
				WinnerSquareSetTargetAction resetTarget = new WinnerSquareSetTargetAction(winnerSquare, null);

				// Each square stops following, flies and spins, has its target cleared, is hidden
				// and plays a sound; squares start 0.1 s apart.
				ActionList winnerSquareAction = new ActionList();
				winnerSquareAction.Add(setFollowTarget);
				winnerSquareAction.Add(winnerSquareMovement);
				winnerSquareAction.Add(resetTarget);
				winnerSquareAction.Add(new ActivateGameObject(winnerSquare.gameObject, false));
				winnerSquareAction.Add(new SoundLibrary.CallPlaySoundAction(SoundLibrary.EffectList.GainWinnerSquare));

				applatSquaresToPlayers.AddWithDelay(winnerSquareAction, delay);
				delay += delayInterval;
			}

			// Overall order: show scores, wait 0.4 s, fly the squares in, animate the winner's
			// score, wait 1.2 s, then rearrange.
			ActionList allAnimation = new ActionList();
			allAnimation.Add(new ShowScoresActivePlayers());
			allAnimation.Add(new WaitAction(0.4f));
			allAnimation.Add(applatSquaresToPlayers);
			allAnimation.Add(matchWinner.c_playerScoreText.TransitionToScore(nextScore));
			allAnimation.Add(new WaitAction(1.2f));

			if (sameOrder || mode == Mode.All)
			{
				ActionParallelList rearrangeActivePlayers = new ActionParallelList();

				float delayRearrangeActivePlayers = 0;
				float intervalRearrangeActivePlayers = 0.08f;

				Vector3 initialPosition;
				Vector3 deltaPosition;
				CalculcateInitialAndEndPlayerPosition(newActivePlayers.Count, out initialPosition, out deltaPosition);

				for (int i = 0; i < newActivePlayers.Count; ++i)
				{
					var stats = newActivePlayers[i];
					var idx = stats.GetPlayerIndex();

					// Only players whose sorted position differs from their slot from OnStart
					// move, each 0.08 s after the previous one.
					if (i != m_playerPositionIndices[idx])
					{
						var startPosition = initialPosition + i * deltaPosition;

						stats.c_playerMovement.stickyOffset = (startPosition - Camera.main.transform.position);

						var interp = new PositionInterpolation(stats.transform, startPosition, 0.400f, Ease.OutQuad);
						interp.useCurrentValueAsStart = true;
						interp.useLocalValues = false;

						rearrangeActivePlayers.AddWithDelay(interp, delayRearrangeActivePlayers);
						delayRearrangeActivePlayers += intervalRearrangeActivePlayers;
					}
				}

				allAnimation.Add(rearrangeActivePlayers);
			}

			m_postAnimationAction.name = "rearange players";
			m_postAnimationAction = allAnimation;
		}

		/// <summary>
		/// Picks the active player with the largest initial score minus team score, and a tie keeps
		/// the earlier player. With an initial score of 10 and scores 3 and 7, the differences are
		/// 7 and 3, so the first player wins. activePlayers must not be empty.
		/// </summary>
		PlayerStats GetMatchWinner()
		{
			var activePlayers = PlayerManager.main.activePlayers;

			PlayerStats mayor = activePlayers[0];
			float mayorDiffScore = GameMode.current.GetInitialScore(mayor) - GameMode.current.GetTeamOfPlayerScore(mayor);

			for (int i = 1; i < PlayerManager.main.numActivePlayers; ++i)
			{
				var diffScore = GameMode.current.GetInitialScore(activePlayers[i]) - GameMode.current.GetTeamOfPlayerScore(activePlayers[i]);
				
				if (diffScore > mayorDiffScore)
				{
					mayor = activePlayers[i];
					mayorDiffScore = diffScore;
				}
			}

			return mayor;
		}

		/// <summary>
		/// Descending comparer for List.Sort: with a = 3 and b = 5 it returns 1, so b sorts before
		/// a. Equal scores return 0, and List.Sort may then order those players either way.
		/// </summary>
		int ComparePartyScores(PlayerStats a, PlayerStats b)
		{
			float aScore = Game.partyMetaMode.GetPlayerScore(a.GetPlayerIndex());
			float bScore = Game.partyMetaMode.GetPlayerScore(b.GetPlayerIndex());

			if (aScore < bScore) return 1;
			if (aScore > bScore) return -1;

			return 0;
		}

		/// <summary>
		/// Snaps each listed player to its die position, switches it to Sticky and keeps it a child
		/// of the camera.
		/// </summary>
		protected override void OnFinish()
		{
			base.OnFinish();

			/////////////
			// Force to die position
			/////////////
			List<PlayerStats> activePlayers = GetPlayerList();
			for (int i = 0, len = activePlayers.Count; i < len; ++i)
			{
				activePlayers[i].SetDiePosition();
				activePlayers[i].SetMode(PlayerStats.Mode.Sticky);
				activePlayers[i].transform.parent = Camera.main.transform;
			}

			var winnerSquares = Game.Get().GetWinningSquares();
			for (int i = 0; i < winnerSquares.Length; ++i)
				winnerSquares[i].positionToRightSide = false;
		}
	}
}
