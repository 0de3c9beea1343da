/*
 * Wraps Steam leaderboard lookup, score upload and entry download for one leaderboard at a time.
 * Each public call starts an asynchronous Steamworks call, binds it to a CallResult, marks its
 * petition Processing and returns that same petition object. The matching handler later sets that
 * petition to Succeeded or Failed. A find must succeed first: it stores the leaderboard handle and
 * sets m_isLeaderboardValid, and without it upload and download fail at once. Callers poll the
 * returned petition's state.
 */
using System.Collections.Generic;
using lemon;
using Steamworks;
using UnityEngine;


public class SteamLeaderboardsHelper
{
	public string leaderboardName { get { return m_leaderboardName; } }

	private SteamLeaderboard_t m_leaderboard;
	/// <summary>
	/// Set only by a successful find callback and cleared whenever a different name is looked up;
	/// it gates UploadScore and DownloadScores.
	/// </summary>
	private bool m_isLeaderboardValid;
	private string m_leaderboardName;

	/// <summary>
	/// Holds downloaded entries. It is cleared on a new lookup and before each download, then
	/// filled in OnDownloadScore. It is the list passed to the download petition's constructor.
	/// </summary>
	private List<LeaderboardEntry_t> leaderboardEntries;

	private CallResult<LeaderboardFindResult_t> m_leaderboardFoundCallback;
	private CallResult<LeaderboardScoreUploaded_t> m_uploadScoreCallback;
	private CallResult<LeaderboardScoresDownloaded_t> m_downloadScoreCallback;

	/// <summary>
	/// One petition per operation is created once and reused, so every call of the same kind
	/// returns the same object and a new call overwrites the previous state.
	/// </summary>
	private PetitionChecker<bool> m_findLeaderboardPetition;
	private PetitionChecker<List<LeaderboardEntry_t>> m_downloadScoresPetition;
	private PetitionChecker<bool> m_uploadScorePetition;

	public SteamLeaderboardsHelper()
	{
        //初始化回调函数
		leaderboardEntries = new List<LeaderboardEntry_t>(10);
		m_leaderboardFoundCallback = CallResult<LeaderboardFindResult_t>.Create(OnFindLeaderboard);
		m_uploadScoreCallback = CallResult<LeaderboardScoreUploaded_t>.Create(OnUploadScore);
		m_downloadScoreCallback = CallResult<LeaderboardScoresDownloaded_t>.Create(OnDownloadScore);

        m_findLeaderboardPetition = new PetitionChecker<bool>(false);
        m_downloadScoresPetition = new PetitionChecker<List<LeaderboardEntry_t>>(leaderboardEntries);
		m_uploadScorePetition = new PetitionChecker<bool>(false);
	}

	//1.查找排行榜
    public PetitionChecker<bool> FindLeaderboardIfNeeded(string leaderboardName)
	{
		return FindLeaderboardIfNeeded(leaderboardName, false, ELeaderboardSortMethod.k_ELeaderboardSortMethodNone, ELeaderboardDisplayType.k_ELeaderboardDisplayTypeNone);
	}

    public PetitionChecker<bool> FindOrCreateLeaderboardIfNeeded(string leaderboardName,
											ELeaderboardSortMethod sortMethod,
											ELeaderboardDisplayType displayType)
	{
		return FindLeaderboardIfNeeded(leaderboardName, true, sortMethod, displayType);
	}

	private PetitionChecker<bool> FindLeaderboardIfNeeded(string leaderboardName,
                                        bool createIfNotFound,
										ELeaderboardSortMethod sortMethod,
										ELeaderboardDisplayType displayType)
	{
		// Repeat lookups of the name already found skip Steam and report Succeeded at once.
		if (m_isLeaderboardValid && m_leaderboardName == leaderboardName)
		{
			m_findLeaderboardPetition.state = PetitionChecker<bool>.State.Succeeded;
			return m_findLeaderboardPetition;
		}

		// Invalidating before the request means uploads and downloads fail until the new lookup's
		// callback succeeds.
		m_isLeaderboardValid = false;
		leaderboardEntries.Clear();
		m_leaderboardName = leaderboardName;

		SteamAPICall_t api;
		//两种查找方式 查找已有的排行榜或者创建一行排行榜
		if (createIfNotFound)
		{
			api = SteamUserStats.FindOrCreateLeaderboard(m_leaderboardName, sortMethod, displayType);
		}
		else
		{
			api = SteamUserStats.FindLeaderboard(m_leaderboardName);
		}
		// 在回调函数中添加逻辑
		m_leaderboardFoundCallback.Set(api);
		m_findLeaderboardPetition.state = PetitionChecker<bool>.State.Processing;
		return m_findLeaderboardPetition;
	}

	// 提交数据给排行榜 使用ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodKeepBest
	public PetitionChecker<bool> UploadScore(int score)
	{
		if (!m_isLeaderboardValid)
		{
			m_uploadScorePetition.state = PetitionChecker<bool>.State.Failed;
			return m_uploadScorePetition;
		}

		// Uses the keep-best method, so Steam keeps the better of the stored and new score; null
		// and 0 send no detail values.
		SteamAPICall_t api = SteamUserStats.UploadLeaderboardScore(m_leaderboard, ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodKeepBest, score, null, 0);
		m_uploadScoreCallback.Set(api);
		m_uploadScorePetition.state = PetitionChecker<bool>.State.Processing;
		return m_uploadScorePetition;
	}

	// 下载排行榜数据dataRequest是请求类型代码见范围起始与末尾
	public PetitionChecker<List<LeaderboardEntry_t>> DownloadScores(ELeaderboardDataRequest dataRequest, int rangeStart, int rangeEnd)
	{
		if (!m_isLeaderboardValid)
		{
			m_downloadScoresPetition.state = PetitionChecker<List<LeaderboardEntry_t>>.State.Failed;
			return m_downloadScoresPetition;
		}

		// Clearing here means the list only holds this download's rows, and a failed download
		// leaves it empty.
		leaderboardEntries.Clear();
		SteamAPICall_t api = SteamUserStats.DownloadLeaderboardEntries(m_leaderboard, dataRequest, rangeStart, rangeEnd);
		m_downloadScoreCallback.Set(api);
		m_downloadScoresPetition.state = PetitionChecker<List<LeaderboardEntry_t>>.State.Processing;
		return m_downloadScoresPetition;
	}

 	// 当查找结果被返回时被调用去获取相应的leaderboard handle
	private void OnFindLeaderboard(LeaderboardFindResult_t pCallback, bool IOfailure)
	{
		// m_bLeaderboardFound is a byte flag, so any nonzero value counts as found, but only when
		// there was no IO failure.
		if (pCallback.m_bLeaderboardFound != 0 && !IOfailure)
		{
			// 成功的话，更改Petition状态
			m_findLeaderboardPetition.state = PetitionChecker<bool>.State.Succeeded;
			m_leaderboard = pCallback.m_hSteamLeaderboard;
			m_isLeaderboardValid = true;
		}
		else
		{
			// 失败的话，更改Petition状态
			m_findLeaderboardPetition.state = PetitionChecker<bool>.State.Failed;
		}
	}

	// 当提交数据完成后把结果返回会被调用
	private void OnUploadScore(LeaderboardScoreUploaded_t pCallback, bool IOfailure)
	{
		if (!IOfailure && pCallback.m_bSuccess == 1)
		{
			// 成功的话，更改Petition状态
			m_uploadScorePetition.state = PetitionChecker<bool>.State.Succeeded;
			Debug.Log("Successfully uploaded score on Steam");
		}
		else
		{
			// 失败的话，更改Petition状态
			m_uploadScorePetition.state = PetitionChecker<bool>.State.Failed;
			Debug.Log("Upload score on Steam Failed");
		}
	}

	// 当下载数据返回结果被调用
	private void OnDownloadScore(LeaderboardScoresDownloaded_t pCallback, bool IOfailure)
	{
		if (!IOfailure)
		{
			// 把数据添加到Petition中
			for (int i = 0, len = pCallback.m_cEntryCount; i < len; ++i)
			{
				LeaderboardEntry_t entry;
				SteamUserStats.GetDownloadedLeaderboardEntry(pCallback.m_hSteamLeaderboardEntries, i, out entry, null, 0);
				leaderboardEntries.Add(entry);
			}

			m_downloadScoresPetition.state = PetitionChecker<List<LeaderboardEntry_t>>.State.Succeeded;
		} 
		else
		{
			m_downloadScoresPetition.state = PetitionChecker<List<LeaderboardEntry_t>>.State.Failed;
		}
	}
}
