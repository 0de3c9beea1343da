// Stand-in for Steamworks.NET's SteamUserStats leaderboards and their call result structs and
// enums (namespace Steamworks): leaderboards are kept in memory for the run, holding the local
// user's score; finding, uploading (KeepBest / ForceUpdate) and downloading (Global,
// GlobalAroundUser, Friends) answer through CallResult<T> on the next SteamAPI.RunCallbacks().
using System;
using System.Collections.Generic;

namespace Steamworks
{
	public enum ELeaderboardSortMethod
	{
		k_ELeaderboardSortMethodNone = 0,
		k_ELeaderboardSortMethodAscending = 1,
		k_ELeaderboardSortMethodDescending = 2,
	}

	/// <summary>
	/// Only None and Numeric are declared in this stub; Steamworks also defines TimeSeconds and
	/// TimeMilliSeconds display types.
	/// </summary>
	public enum ELeaderboardDisplayType
	{
		k_ELeaderboardDisplayTypeNone = 0,
		k_ELeaderboardDisplayTypeNumeric = 1,
	}

	public enum ELeaderboardUploadScoreMethod
	{
		k_ELeaderboardUploadScoreMethodKeepBest = 1,
		k_ELeaderboardUploadScoreMethodForceUpdate = 2,
	}

	public enum ELeaderboardDataRequest
	{
		k_ELeaderboardDataRequestGlobal = 0,
		k_ELeaderboardDataRequestGlobalAroundUser = 1,
		k_ELeaderboardDataRequestFriends = 2,
		k_ELeaderboardDataRequestUsers = 3,
	}

	public struct SteamLeaderboard_t
	{
		public ulong m_SteamLeaderboard;
		public SteamLeaderboard_t(ulong value) { m_SteamLeaderboard = value; }
	}

	public struct SteamLeaderboardEntries_t
	{
		public ulong m_SteamLeaderboardEntries;
		public SteamLeaderboardEntries_t(ulong value) { m_SteamLeaderboardEntries = value; }
	}

	public struct LeaderboardEntry_t
	{
		public CSteamID m_steamIDUser;
		public int m_nGlobalRank;
		public int m_nScore;
	}

	public struct LeaderboardFindResult_t
	{
		public SteamLeaderboard_t m_hSteamLeaderboard;
		public byte m_bLeaderboardFound;
	}

	public struct LeaderboardScoreUploaded_t
	{
		public byte m_bSuccess;
		public SteamLeaderboard_t m_hSteamLeaderboard;
		public int m_nScore;
		public byte m_bScoreChanged;
		public int m_nGlobalRankNew;
		public int m_nGlobalRankPrevious;
	}

	public struct LeaderboardScoresDownloaded_t
	{
		public SteamLeaderboard_t m_hSteamLeaderboard;
		public SteamLeaderboardEntries_t m_hSteamLeaderboardEntries;
		public int m_cEntryCount;
	}

	public static class SteamUserStats
	{
		private sealed class Board
		{
			public string name;
			public ELeaderboardSortMethod sort;
			public readonly Dictionary<ulong, int> scores = new Dictionary<ulong, int>();

			public bool Better(int a, int b)
			{
				return sort == ELeaderboardSortMethod.k_ELeaderboardSortMethodAscending ? a < b : a > b;
			}

			public List<LeaderboardEntry_t> Ranked()
			{
				List<KeyValuePair<ulong, int>> list = new List<KeyValuePair<ulong, int>>(scores);
				list.Sort((x, y) => x.Value == y.Value ? x.Key.CompareTo(y.Key) : (Better(x.Value, y.Value) ? -1 : 1));
				List<LeaderboardEntry_t> ranked = new List<LeaderboardEntry_t>();
				for (int i = 0; i < list.Count; i++)
					ranked.Add(new LeaderboardEntry_t { m_steamIDUser = new CSteamID(list[i].Key), m_nGlobalRank = i + 1, m_nScore = list[i].Value });
				return ranked;
			}

			public int RankOf(ulong user)
			{
				return Ranked().FindIndex(e => e.m_steamIDUser.m_SteamID == user) + 1;
			}
		}

		private static readonly List<Board> ms_boards = new List<Board>();
		private static readonly List<List<LeaderboardEntry_t>> ms_downloads = new List<List<LeaderboardEntry_t>>();

		internal static void Clear()
		{
			ms_boards.Clear();
			ms_downloads.Clear();
		}

		private static Board Get(SteamLeaderboard_t handle)
		{
			ulong i = handle.m_SteamLeaderboard;
			return i >= 1 && i <= (ulong)ms_boards.Count ? ms_boards[(int)i - 1] : null;
		}

		private static SteamAPICall_t Found(string name, bool create, ELeaderboardSortMethod sort)
		{
			int index = ms_boards.FindIndex(b => b.name == name);
			if (index < 0 && create)
			{
				ms_boards.Add(new Board { name = name, sort = sort });
				index = ms_boards.Count - 1;
			}
			return SteamAPI.Post(new LeaderboardFindResult_t
			{
				m_hSteamLeaderboard = new SteamLeaderboard_t(index < 0 ? 0UL : (ulong)index + 1),
				m_bLeaderboardFound = (byte)(index < 0 ? 0 : 1),
			});
		}

		public static SteamAPICall_t FindLeaderboard(string pchLeaderboardName)
		{
			return Found(pchLeaderboardName, false, ELeaderboardSortMethod.k_ELeaderboardSortMethodDescending);
		}

		/// <summary>
		/// This stub ignores the display type, while Steam stores it with a new leaderboard.
		/// Leaderboards live only in memory here, so FindLeaderboard finds only boards created this
		/// way during the run.
		/// </summary>
		public static SteamAPICall_t FindOrCreateLeaderboard(string pchLeaderboardName, ELeaderboardSortMethod eLeaderboardSortMethod, ELeaderboardDisplayType eLeaderboardDisplayType)
		{
			return Found(pchLeaderboardName, true, eLeaderboardSortMethod);
		}

		/// <summary>
		/// This stub ignores pScoreDetails and cScoreDetailsCount, unlike Steam, which stores the
		/// detail ints with the score.
		/// </summary>
		public static SteamAPICall_t UploadLeaderboardScore(SteamLeaderboard_t hSteamLeaderboard, ELeaderboardUploadScoreMethod eLeaderboardUploadScoreMethod, int nScore, int[] pScoreDetails, int cScoreDetailsCount)
		{
			Board board = Get(hSteamLeaderboard);
			LeaderboardScoreUploaded_t result = new LeaderboardScoreUploaded_t { m_hSteamLeaderboard = hSteamLeaderboard, m_nScore = nScore };
			if (board != null)
			{
				ulong user = SteamUser.localUser.m_SteamID;
				int old;
				bool had = board.scores.TryGetValue(user, out old);
				result.m_nGlobalRankPrevious = board.RankOf(user);
				bool change = !had || eLeaderboardUploadScoreMethod == ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodForceUpdate
					|| board.Better(nScore, old);
				if (change) board.scores[user] = nScore;
				result.m_bSuccess = 1;
				result.m_bScoreChanged = (byte)(change && (!had || old != nScore) ? 1 : 0);
				result.m_nGlobalRankNew = board.RankOf(user);
			}
			return SteamAPI.Post(result);
		}

		/// Global: ranks nRangeStart..nRangeEnd (from 1); GlobalAroundUser: ranks from the user's
		/// rank + nRangeStart to + nRangeEnd; Friends: the user's own entry (the user has no friends here).
		public static SteamAPICall_t DownloadLeaderboardEntries(SteamLeaderboard_t hSteamLeaderboard, ELeaderboardDataRequest eLeaderboardDataRequest, int nRangeStart, int nRangeEnd)
		{
			Board board = Get(hSteamLeaderboard);
			List<LeaderboardEntry_t> entries = new List<LeaderboardEntry_t>();
			if (board != null)
			{
				List<LeaderboardEntry_t> ranked = board.Ranked();
				int user = board.RankOf(SteamUser.localUser.m_SteamID);
				int from = nRangeStart, to = nRangeEnd;
				switch (eLeaderboardDataRequest)
				{
					case ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobalAroundUser:
						from = user == 0 ? 1 : user + nRangeStart;
						to = user == 0 ? 0 : user + nRangeEnd;
						break;
					case ELeaderboardDataRequest.k_ELeaderboardDataRequestFriends:
					case ELeaderboardDataRequest.k_ELeaderboardDataRequestUsers:
						from = to = user;
						break;
				}
				foreach (LeaderboardEntry_t e in ranked)
					if (e.m_nGlobalRank >= Math.Max(from, 1) && e.m_nGlobalRank <= to) entries.Add(e);
			}
			ms_downloads.Add(entries);
			return SteamAPI.Post(new LeaderboardScoresDownloaded_t
			{
				m_hSteamLeaderboard = hSteamLeaderboard,
				m_hSteamLeaderboardEntries = new SteamLeaderboardEntries_t((ulong)ms_downloads.Count),
				m_cEntryCount = entries.Count,
			});
		}

		/// <summary>
		/// This stub never fills pDetails, unlike Steam, which copies up to cDetailsMax stored
		/// details of the entry into it.
		/// </summary>
		public static bool GetDownloadedLeaderboardEntry(SteamLeaderboardEntries_t hSteamLeaderboardEntries, int index, out LeaderboardEntry_t pLeaderboardEntry, int[] pDetails, int cDetailsMax)
		{
			pLeaderboardEntry = default(LeaderboardEntry_t);
			ulong h = hSteamLeaderboardEntries.m_SteamLeaderboardEntries;
			if (h < 1 || h > (ulong)ms_downloads.Count) return false;
			List<LeaderboardEntry_t> entries = ms_downloads[(int)h - 1];
			if (index < 0 || index >= entries.Count) return false;
			pLeaderboardEntry = entries[index];
			return true;
		}
	}
}
