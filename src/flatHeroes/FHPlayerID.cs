/*
 * Holds a player's name and up to three platform identities: Steam, Twitter and Twitch. GetIDToUse
 * and GetNameToUse both go through one priority choice. In challenge mode on a streamer level
 * Twitch wins. Otherwise the leaderboard option chooses between Steam and Twitter, with Steam and
 * then Twitter as fallbacks, and null when none is set.
 */
using UnityEngine;
using lemon;

namespace flatHeroes
{
    public class FHPlayerID : PlayerID
    {
        /// <summary>
        /// Shared instance, null until assigned elsewhere.
        /// </summary>
        public static FHPlayerID general = null;

        public FHPlayerID(PlayerStats player)
        {
            this.player = player;
            // Default name until SetName replaces it.
            name = "anonymous";
        }
        public PlayerStats player { get; private set; }
        public void SetName(string newName)
        {
            name = newName;
        }
        
        public void SetSteamID(string steamID, string steamName)
        {
            this.steamID = new PlayerID.PlatformId(steamID, steamName);
        }

        public void SetTwitterHandle(string twitterID, string twitterHandle)
        {
            this.twitterID = new PlayerID.PlatformId(twitterID, twitterHandle);
        }

        public void SetTwitchHandle (string twitchID, string twitchHandle)
        {
            this.twitchID = new PlayerID.PlatformId(twitchID, twitchHandle);
        }

        public string GetIDToUse()
        {
            PlatformId id = GetPlatformIdToUse();
            // Null when no platform identity is set.
            if(id == null) return null;
            else return id.id;
        }

        public string GetNameToUse()
        {
            PlatformId id = GetPlatformIdToUse();
            if(id == null) return null;
            else return id.screenName;
        }

        /// <summary>
        /// Twitch is only chosen here; with no Twitch id on a streamer level, selection falls
        /// through to the leaderboard choice.
        /// </summary>
        PlatformId GetPlatformIdToUse()
        {
            // Streamer Mode and Challenges
            if(GameMode.current == Game.challengeMode && twitchID != null && Game.challengeMode.IsStreamerLevel())
                return twitchID;

            // Player Choice for Actual Games
            switch (OptionsMenu.Get().GetLeaderboardId())
            {
                case OptionsMenu.LeaderboardId.Steam:
                    if(steamID != null)
                        return steamID;
                    // When the chosen platform has no id, the break leads to the general
                    // fallbacks, so a Twitter choice without a Twitter id still returns the Steam
                    // id if one exists.
                    break;

                case OptionsMenu.LeaderboardId.Twitter:
                    if(twitterID != null)
                        return twitterID;
                    break;
            }

            // Fallback to official Steam Release (Demo doesn't need to fallback)
            if(steamID != null)
                return steamID;

            // In the end, give twitter ID if available.
            if(twitterID != null)
                return twitterID;

            // There's just no ID available
            return null;
        }
    }
}
