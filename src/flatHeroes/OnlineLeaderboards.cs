/*
 * Wraps a server leaderboard behind a scene singleton. Awake registers the instance, Init adds an
 * OnlineLeaderboardsRequester to the same GameObject, and each nested Action subclass starts one
 * requester call in OnStart. Step then keeps returning Started while that call's PetitionChecker
 * reports Processing. Callers read results from the checker they pass in, except
 * RequestPlayerScore, which copies a successful result into latestQueriedPlayerScore. Leaderboards
 * are addressed by LeaderboardId and turned into server table names by GetLeaderboardName, and
 * LeaderboardEntry holds one parsed row whose score can be formatted as a stopwatch time or as
 * whole points.
 */
using System.Collections.Generic;
using System.Globalization;
using lemon;
using flatHeroes;

namespace flatHeroes
{
	public class OnlineLeaderboards : UnityEngine.MonoBehaviour
	{
		/// <summary>
		/// Each value except Count indexes m_leaderboardNames, so the order here must match that
		/// array; Count itself has no name.
		/// </summary>
		public enum LeaderboardId
		{
			Easy = 0,
			Vertical,
			MiniVertical,
			Arrows,
			Multiplayer,
			SlowMoJam,
			Twitch,
			Count
		}

		/// <summary>
		/// Read by the requester when posting: with a Steam ID present, true tags the submission as
		/// "Steam" and false as "Steam?".
		/// </summary>
		public bool testLeaderboardVerified = false;

		/// <summary>
		/// One row of a leaderboard response; globalRank is supplied by the caller, not derived
		/// from the score.
		/// </summary>
		public class LeaderboardEntry
		{
			public int globalRank;
			public string id;
			public string name;
			public float scoreFloat;
			public int numPlayers;

			/// <summary>
			/// Builds an entry from raw response text; a numPlayers or score that fails to parse
			/// stays 0. Scores are read in the invariant culture and may hold thousands separators,
			/// so "1,234.5" becomes 1234.5.
			/// </summary>
			public LeaderboardEntry(int globalRank, string id, string name, string score, string numPlayers)
			{
				this.globalRank = globalRank;
				this.name = name;
				this.id = id;
				int.TryParse(numPlayers, out this.numPlayers);
				float.TryParse(score, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out this.scoreFloat);
			}

			public LeaderboardEntry(int globalRank, string id, string name, float score, int numPlayers)
			{
				this.globalRank = globalRank;
				this.name = name;
				this.id = id;
				this.numPlayers = numPlayers;
				this.scoreFloat = score;
			}
			
			public string GetFormattedScore(ScoreFormat scoreFormat)
			{
				return GetFormattedScore(scoreFloat, scoreFormat);
			}

			/// <summary>
			/// Time is filled in by StringUtils.SecondsToStopwatchResult. Points rounds to a whole
			/// number with group separators in the current culture, so 1234.6 gives "1,235" in an
			/// English culture. Any other format, including Count, returns an empty string.
			/// </summary>
			public static string GetFormattedScore(float score, ScoreFormat scoreFormat)
			{
				string formattedScore = string.Empty;

				switch (scoreFormat)
				{
				case ScoreFormat.Time:
					StringUtils.SecondsToStopwatchResult(score, out formattedScore);
					break;
				case ScoreFormat.Points:
					formattedScore = score.ToString("N0");
					break;
				}

				return formattedScore;
			}
		}

		public enum ScoreFormat
		{
			Time = 0,
			Points,
			Count
		}

		public List<LeaderboardEntry> entries
		{
			get
			{
				return m_entries;
			}
		}

		/// <summary>
		/// Stays -1 until a RequestPlayerScore action sees its query succeed, then holds that
		/// score.
		/// </summary>
		public float latestQueriedPlayerScore
		{
			get
			{
				return m_latestQueriedPlayerScore;
			}
		}

		/// <summary>
		/// Returns the instance set by the most recent Awake, or null before any has run.
		/// </summary>
		public static OnlineLeaderboards Get()
		{
			return ms_instance;
		}

		void Awake()
		{
			ms_instance = this;
		}

		/// <summary>
		/// Must run before any nested action starts, since every OnStart goes through m_requester.
		/// </summary>
		public void Init()
		{
			m_requester = gameObject.AddComponent<OnlineLeaderboardsRequester>() as OnlineLeaderboardsRequester;
			m_requester.Init();
		}

		/// <summary>
		/// Fetches the best numScores rows of one board into the given checker's list; rows are
		/// appended, so a reused checker keeps earlier rows.
		/// </summary>
		public class RequestTopScores : Action
		{
			private OnlineLeaderboards m_target;
			private int m_numScores;
			private LeaderboardId m_leaderboardId;
			private PetitionChecker<List<LeaderboardEntry>> m_petitionChecker;
			
			public RequestTopScores(PetitionChecker<List<LeaderboardEntry>> petitionChecker, OnlineLeaderboards target, int numScores, LeaderboardId leaderboardId)
			{
				m_target = target;
				m_numScores = numScores;
				m_leaderboardId = leaderboardId;
				m_petitionChecker = petitionChecker;
				timeMode = TimeMode.Real;
			}
			
			protected override void OnStart()
			{
				base.OnStart();
				m_target.m_requester.QueryTopScores(m_petitionChecker, m_numScores, m_target.GetLeaderboardName(m_leaderboardId));
			}

			/// <summary>
			/// Holds the action open while the request is in flight; once the checker leaves
			/// Processing, whether it succeeded or failed, control passes to the base Step.
			/// </summary>
			protected override ActionStatus Step()
			{
				if (m_petitionChecker.state == PetitionChecker<List<LeaderboardEntry>>.State.Processing)
				{
					return ActionStatus.Started;
				}

				return base.Step();
			}
		}

		/// <summary>
		/// Fetches the rows around centralScore, each carrying the global rank the server sends
		/// rather than its position in the list.
		/// </summary>
		public class RequestTopScoresLocal : Action
		{
			private OnlineLeaderboards m_target;
			private float m_centralScore;
			private LeaderboardId m_leaderboardId;
			private PetitionChecker<List<LeaderboardEntry>> m_petitionChecker;
			
			public RequestTopScoresLocal(PetitionChecker<List<LeaderboardEntry>> petitionChecker, OnlineLeaderboards target, float centralScore, LeaderboardId leaderboardId)
			{
				m_target = target;
				m_leaderboardId = leaderboardId;
				m_centralScore = centralScore;
				m_petitionChecker = petitionChecker;
				timeMode = TimeMode.Real;
			}
			
			protected override void OnStart()
			{
				base.OnStart();
				m_target.m_requester.QueryLocalScores(m_petitionChecker, m_target.GetLeaderboardName(m_leaderboardId), m_centralScore);
			}
			
			/// <summary>
			/// Only affects requests started after this call, because OnStart reads m_centralScore
			/// when the query is issued.
			/// </summary>
			public void Set(float centralScore)
			{
				m_centralScore = centralScore;
			}
			
			protected override ActionStatus Step()
			{
				if (m_petitionChecker.state == PetitionChecker<List<LeaderboardEntry>>.State.Processing)
				{
					return ActionStatus.Started;
				}
				
				return base.Step();
			}
		}


		/// <summary>
		/// Queries one player's stored score; the checker is created by the requester in OnStart,
		/// so Step must not run before OnStart.
		/// </summary>
		public class RequestPlayerScore : Action
		{
			private OnlineLeaderboards m_target;
			private LeaderboardId m_leaderboardId;
			private FHPlayerID m_playerId;
			private PetitionChecker<float> m_petitionChecker;
			
			public RequestPlayerScore(OnlineLeaderboards target, FHPlayerID playerId, LeaderboardId leaderboardId)
			{
				m_playerId = playerId;
				m_leaderboardId = leaderboardId;
				m_target = target;
				timeMode = TimeMode.Real;
			}
			
			protected override void OnStart()
			{
				base.OnStart();
				m_petitionChecker = m_target.m_requester.QueryPlayerScore(m_playerId, m_target.GetLeaderboardName(m_leaderboardId));
			}
			
			/// <summary>
			/// Copies the score into the owning component only on success; a failure leaves
			/// latestQueriedPlayerScore unchanged.
			/// </summary>
			protected override ActionStatus Step()
			{
				if (m_petitionChecker.state == PetitionChecker<float>.State.Processing)
				{
					return ActionStatus.Started;
				}
				else if (m_petitionChecker.state == PetitionChecker<float>.State.Succeeded)
				{
					m_target.m_latestQueriedPlayerScore = m_petitionChecker.result;
				}
				
				return base.Step();
			}
		}

		/// <summary>
		/// Posts newScore for the player; the requester may first run a player-score query to
		/// refresh the date that goes into the request hash.
		/// </summary>
		public class SetPlayerScore : Action
		{
			private OnlineLeaderboards m_target;
			private LeaderboardId m_leaderboardId;
			private FHPlayerID m_playerId;
			private float m_newScore;
			private int m_numPlayers;
			private PetitionChecker<bool> m_petitionChecker;
			
			
			public SetPlayerScore(OnlineLeaderboards target, FHPlayerID playerId, float newScore, int numPlayers, LeaderboardId leaderboardId)
			{
				m_target = target;
				m_playerId = playerId;
				m_leaderboardId = leaderboardId;
				m_newScore = newScore;
				m_numPlayers = numPlayers;
				timeMode = TimeMode.Real;
			}
			
			protected override void OnStart()
			{
				base.OnStart();
				m_petitionChecker = m_target.m_requester.PostScore(m_playerId, m_target.GetLeaderboardName(m_leaderboardId), m_newScore, m_numPlayers);
			}
			
			protected override ActionStatus Step()
			{
				if (m_petitionChecker.state == PetitionChecker<bool>.State.Processing)
				{
					return ActionStatus.Started;
				}
				
				return base.Step();
			}
		}

		/// <summary>
		/// Asks the server for a URL, which is left in the caller's checker as the raw response
		/// text.
		/// </summary>
		public class RequestDemoUrl : Action
		{
			private OnlineLeaderboards m_target;
			private PetitionChecker<string> m_petitionChecker;
			
			public RequestDemoUrl(OnlineLeaderboards target, PetitionChecker<string> petitionChecker)
			{
				m_target = target;
				timeMode = TimeMode.Real;
				m_petitionChecker = petitionChecker;
			}
			
			protected override void OnStart()
			{
				base.OnStart();
				m_target.m_requester.QueryDemoURL(m_petitionChecker);
			}
			
			protected override ActionStatus Step()
			{
				if (m_petitionChecker.state == PetitionChecker<string>.State.Processing)
				{
					return ActionStatus.Started;
				}
				return base.Step();
			}
		}

		public class RequestTopScoresSteam : Action
		{
		}

		public class RequestFriendsScoresSteam : Action
		{
		}

		public class RequestPlayerScoreSteam : Action
		{
		}

		public class SetPlayerScoreSteam : Action
		{
		}

		public class CheckTestLeaderboardSteam : Action
		{
		}





		/// <summary>
		/// Assigned in Awake and returned by Get.
		/// </summary>
		private static OnlineLeaderboards ms_instance;
		private OnlineLeaderboardsRequester m_requester;
		private List<LeaderboardEntry> m_entries;
		
		private int m_numEntries = 10;
		private float m_latestQueriedPlayerScore = -1;
		
		/// <summary>
		/// Server table names in LeaderboardId order: Easy maps to "easyScores" and Twitch to
		/// "twitchScores".
		/// </summary>
		private string[] m_leaderboardNames = {"easyScores", "verticalScores", "miniVerticalScores", "arrowsScores", "multiplayerScores", "slowMoJamScores", "twitchScores"};
		
		/// <summary>
		/// Plain array lookup, so LeaderboardId.Count or any cast value outside 0 to 6 throws
		/// IndexOutOfRangeException.
		/// </summary>
		private string GetLeaderboardName(LeaderboardId leaderboardId)
		{
			return m_leaderboardNames[(int)leaderboardId];
		}
		
		
	}
}
