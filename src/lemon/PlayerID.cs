/*
 * Identity record for a player with optional platform accounts, each pairing an id with a display
 * name.
 */
using UnityEngine;

namespace lemon	{
	public class PlayerID
    {
		public class PlatformId
		{
			public string id;
			public string screenName;

			public PlatformId(string id, string screenName)
			{
				this.id = id;
				this.screenName = screenName;
			}
		}

		public int lemonIdentifier
		{
			get;
			private set;
		}

		public string name
		{
			get;
			protected set;
		}

		public PlatformId steamID
		{
			get;
			protected set;
		}

		public PlatformId twitterID
		{
			get;
			protected set;
		}

		public PlatformId twitchID
        {
			get;
			protected set;
		}

		bool IsActive()
        {
			return false;
		}

		static int ms_identifiersCount = 0;
		public PlayerID()
        {
			// Identifiers come from a static counter shared by all instances, giving 0, 1, 2 in
			// creation order.
			lemonIdentifier = ms_identifiersCount++;
		}
	}
}
