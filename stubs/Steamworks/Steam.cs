// Stand-in for Steamworks.NET's SteamUser, SteamFriends and SteamApps (namespace Steamworks):
// one local user, named by the environment variable STEAM_PERSONA_NAME (default "Player"),
// playing in English.
using System;

namespace Steamworks
{
	public static class SteamUser
	{
		internal static readonly CSteamID localUser = new CSteamID(76561197960265729UL);

		public static CSteamID GetSteamID()
		{
			return localUser;
		}
	}

	public static class SteamFriends
	{
		public static string GetPersonaName()
		{
			string name = Environment.GetEnvironmentVariable("STEAM_PERSONA_NAME");
			return string.IsNullOrEmpty(name) ? "Player" : name;
		}
	}

	public static class SteamApps
	{
		public static string GetCurrentGameLanguage()
		{
			return "english";
		}
	}
}
