/*
 * Three achievement kinds driven by a lemon.Event. The first unlocks on the first firing. The
 * second counts events down from a set number and unlocks when the count reaches zero. The third
 * keeps a separate countdown for each human player and ignores AI players, so one player must
 * reach the number alone.
 */
using System;
using System.Collections.Generic;
using lemon;

namespace flatHeroes
{
	public class AchievementOnEvent : Achievement 
	{
		public AchievementOnEvent(AchievementManager manager, lemon.Event trigger, lemon.Achievement.Value value, string name, string details) : 
			base(manager, lemon.Achievement.Value.Small, name, details)
		{
			trigger.Subscribe(Unlock);
		}
	}

	public class AchievementOnEventCounter : Achievement
	{
		/// <summary>
		/// Events still needed; with numTimes 3, the third event takes it from 1 to 0 and unlocks.
		/// </summary>
		int counter;

		public AchievementOnEventCounter(AchievementManager manager, lemon.Event trigger, int numTimes, lemon.Achievement.Value value, string name, string details) : 
		base(manager, lemon.Achievement.Value.Small, name, details)
		{
			this.counter = numTimes;
			trigger.Subscribe(OnEvent);
		}

		private void OnEvent(lemon.Event lemonEvent)
		{
			counter--;
			if (counter == 0)
				Unlock ();
		}
	}

	public class AchievementOnPlayerEventCounter : Achievement
	{
		Dictionary<PlayerID, int> m_counters;
		int m_initialValue;

		public AchievementOnPlayerEventCounter(AchievementManager manager, lemon.Event trigger, int numTimes, 
			lemon.Achievement.Value value, string name, string details) : 
			base(manager, lemon.Achievement.Value.Small, name, details)
		{
			m_counters = new Dictionary<PlayerID, int>();
			m_initialValue = numTimes;
			trigger.Subscribe(OnEvent);
		}

		void OnEvent(lemon.Event lemonEvent)
		{
			PlayerStats player = (lemonEvent.data as PlayerStats.PlayerData).player;
			if (player.c_playerController.IsAI())
				return;

			PlayerID playerID = player.playerID;
			// A player's first event adds their entry at the start value before the decrement
			// below.
			if (!m_counters.ContainsKey(playerID))
				m_counters.Add(playerID, m_initialValue);

			if (--m_counters[playerID] == 0) 
			{
				Unlock();
			}
		}
	}
}
