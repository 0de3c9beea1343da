/*
 * Pauses the Unity editor whenever a dash, attack trigger, enemy death or player death event
 * fires, each gated by its own public flag; Start hooks all four handlers onto those events.
 */
using UnityEngine;

namespace flatHeroes
{
	public class ScreenshotUtils : ScreenShotTaker
	{
		public bool breakOnDash;
		public bool breakOnAttack;
		public bool breakOnEnemyDie;
		public bool breakOnPlayerDie;

		/// <summary>
		/// The flags are read inside the handlers, so toggling them in the Inspector during play
		/// takes effect on the next event.
		/// </summary>
		private void Start()
		{
			PlayerMovement.onDash.Subscribe(OnDash);
			AttackCircle.onTrigger.Subscribe(OnTriggerAttack);
			Enemy.onEnemyDie.Subscribe(OnEnemyDie);
			DieAndRespawn.onSomePlayerDie.Subscribe(OnPlayerDie);
		}

		protected void OnDash(lemon.Event gameEvent)
		{
			if (breakOnDash)
			{
				// Debug.Break pauses the editor after the current frame finishes.
				Debug.Break();
			}
		}

		protected void OnTriggerAttack(lemon.Event gameEvent)
		{
			if (breakOnAttack)
			{
				Debug.Break();
			}
		}

		protected void OnEnemyDie(lemon.Event gameEvent)
		{
			if (breakOnEnemyDie)
			{
				Debug.Break();
			}
		}

		protected void OnPlayerDie(lemon.Event gameEvent)
		{
			if (breakOnPlayerDie)
			{
				Debug.Break();
			}
		}
	}
}
