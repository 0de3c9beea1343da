/*
 * Switches every player to circle or square mode. TransformPlayersToCircle alternates the two ten
 * times with shrinking waits and ends on circle.
 */
using UnityEngine;
using lemon;

namespace flatHeroes
{
	public class ConvertPlayersToCircleAction : ActionParallelList
	{
		public ConvertPlayersToCircleAction() {
			PlayerStats[] allPlayers = PlayerManager.main.allPlayers;
			for (int i = 0, len = allPlayers.Length; i < len; ++i) {
				Add(new DelegateAction(allPlayers[i].SetModeCircle));
			}
		}
	}

	public class ConvertPlayersToSquareAction : ActionParallelList
	{
		public ConvertPlayersToSquareAction() {
			PlayerStats[] allPlayers = PlayerManager.main.allPlayers;
			for (int i = 0, len = allPlayers.Length; i < len; ++i) {
				Add(new DelegateAction(allPlayers[i].SetModeSquare));
			}
		}
	}

	public class TransformPlayersToCircle : ActionList
	{
		public TransformPlayersToCircle() {
			float time = .6f;
			float lapse = .8f;

			// Each wait shrinks by lapse, which itself shrinks by 0.8 each cycle: 0.6, 0.48, about
			// 0.31, about 0.16 s, so the flicker speeds up.
			for (int i = 0; i < 10; ++i) {
				Add(new ConvertPlayersToCircleAction());
				Add(new WaitAction(time));
				Add(new ConvertPlayersToSquareAction());
				Add(new WaitAction(time));
				time *= lapse;
				lapse *= .8f;
			}

			Add(new ConvertPlayersToCircleAction());
		}

		protected override void OnStart()
		{
			// Roundness style updating is switched off before the flicker starts.
			StyleManager.Get().updateRoundnessStyle = false;
			base.OnStart();
		}
	}
}
