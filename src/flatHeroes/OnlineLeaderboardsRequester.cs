/*
 * Talks to the leaderboard server through HTTP POST forms, running one Unity coroutine per
 * request. Each public method starts a routine and returns the PetitionChecker it was given, or a
 * new one. The routine moves that checker to Processing and then to Succeeded or Failed when the
 * WWW request ends. Every request carries an MD5 hash of its fields plus a shared key, and score
 * posts also hash in a date string that only a successful player-score query stores, so
 * PostScoreRoutine runs that query first when the date is missing or over twelve hours old. List
 * responses are pipe-separated rows of comma-separated fields, which are unescaped before use.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Globalization;
using UnityEngine;
using lemon;
using flatHeroes;

namespace flatHeroes
{
public class OnlineLeaderboardsRequester : MonoBehaviour
{
	//ADD YOUR CORRESPONDING URLs HERE
	private static string ms_serverUrl { get { return Environment.GetEnvironmentVariable("LEADERBOARDS_URL") ?? "http://127.0.0.1:8086"; } }
	/// <summary>
	/// Date string returned by the last successful player-score query; it is mixed into the post
	/// hash and is null until such a query succeeds.
	/// </summary>
	private string m_latestRequestedDate = null;
	/// <summary>
	/// These URLs are built once when the component is created, so a later change to
	/// LEADERBOARDS_URL does not affect them.
	/// </summary>
	private string m_addScoreUrl = ms_serverUrl + "/FHleaderboards/addScore.php";
	private string m_getPlayerScoreUrl = ms_serverUrl + "/FHleaderboards/getPlayerScore.php";
	private string m_highscoresUrl = ms_serverUrl + "/FHleaderboards/getTopScores.php";
	private string m_localScoresUrl = ms_serverUrl + "/FHleaderboards/getScoresAround.php";
	private string m_secretKey = "YOUR_SECRET_KEY"; // Edit this key and make sure it's the same as on your server
	private string m_demoUrl = ms_serverUrl + "/FHleaderboards/getDemoURL.php";
	private string m_secretKeyDemo = "YOUR_DEMO_SECRET_KEY"; // Edit this key and make sure it's the same as on your server
	/// <summary>
	/// Time.realtimeSinceStartup when m_latestRequestedDate was last stored; -1 before that.
	/// </summary>
	private float m_latestRequestedDateTime = -1;

	public void Init()
	{
	}

	public PetitionChecker<bool> PostScore(PetitionChecker<bool> petitionChecker, FHPlayerID playerID, string leaderboardName, float score, int numPlayers)
	{
		StartCoroutine(PostScoreRoutine(petitionChecker, playerID, leaderboardName, score, numPlayers));
		return petitionChecker;
	}

	/// <summary>
	/// The new checker starts with result false and keeps it unless the post succeeds.
	/// </summary>
	public PetitionChecker<bool> PostScore(FHPlayerID playerID, string leaderboardName, float score, int numPlayers)
	{
		return PostScore(new PetitionChecker<bool>(false), playerID, leaderboardName, score, numPlayers);
	}


	private IEnumerator PostScoreRoutine(PetitionChecker<bool> petitionChecker, FHPlayerID playerID, string leaderboardName, float score, int numPlayers)
	{
		// The refresh runs inline through yield return, so the post waits for it; its result goes
		// to a throwaway checker and only the stored date matters. Example: a date stored at 1000
		// s is reused until realtimeSinceStartup passes 44200 s.
		if (m_latestRequestedDate == null || Time.realtimeSinceStartup - m_latestRequestedDateTime > 43200) //12h * 3600s
		{
			PetitionChecker<float> dummyPetitionChecker = new PetitionChecker<float>(0);
			yield return QueryPlayerScoreRoutine(dummyPetitionChecker, playerID, leaderboardName);
		}
		
		// Without a stored date the hash input is incomplete, so the routine stops before sending
		// anything.
		if (m_latestRequestedDate == null)
		{
			Debug.Log("Couldn't QueryPlayerScore! Cannot post a new score!");
			yield break;
		}        
		
		petitionChecker.state = PetitionChecker<bool>.State.Processing;
		// A null ID means no logged-in user, and the checker fails without a request being made.
		string pcId = playerID.GetIDToUse();
		if (pcId == null)
		{
			Debug.Log("Can't post score: user not logged in");
			petitionChecker.state = PetitionChecker<bool>.State.Failed;
			yield break;
		}
		
		string escapedName = playerID.GetNameToUse();
		string tableName = leaderboardName;
		// Two decimals in the invariant culture, so 83.5 is sent as "83.50", and that same string
		// is both hashed and posted.
		string scoreString = score.ToString("F2", CultureInfo.InvariantCulture);
		// The concatenation order is ID, name, score, player count, table, key, then date; any
		// change to this order or to the string forms changes the hash. numPlayers is appended in
		// its default int form.
		string hash = Utils.Md5Sum(pcId + escapedName + scoreString + numPlayers + tableName + m_secretKey + m_latestRequestedDate);
		

		//submission type simplification
		string submissionType = "-";
		// A Steam ID takes priority over the demo checks; the build's publishing mode is only
		// consulted when no Steam ID exists.
		if (FHPlayerID.general.steamID != null)
		{
			if (OnlineLeaderboards.Get().testLeaderboardVerified)
				submissionType = "Steam";
			else
				submissionType = "Steam?";
		}
		else if (Publishing.Get().content == Publishing.Content.Demo || Publishing.Get().distribution == Publishing.Distribution.SurvivalDemo) 
			submissionType = "Demo"; 
		else
			submissionType = "Other";

		
		WWWForm form = new WWWForm();
		form.AddField("PCid", pcId);
		form.AddField("name", escapedName);
		form.AddField("score", scoreString);
		form.AddField("numPlayers", numPlayers.ToString());
		form.AddField("submissionType", submissionType);
		form.AddField("table", tableName);
		form.AddField("hash", hash);
		WWW postResult = new WWW(m_addScoreUrl, form);
		// Suspends until the request finishes; a non-null error marks failure, and any other
		// response counts as success whatever its body says.
		yield return postResult;
		if (postResult.error != null)
		{
			Debug.Log("There was an error posting the high score: " + postResult.error);
			petitionChecker.state = PetitionChecker<bool>.State.Failed;
		}
		else
		{
			Debug.Log("Successfully posted score (" + escapedName + ", " + score + ") ");
			
			petitionChecker.state = PetitionChecker<bool>.State.Succeeded;
			petitionChecker.result = true;
		}
	}

	public PetitionChecker<List<OnlineLeaderboards.LeaderboardEntry>> QueryTopScores(PetitionChecker<List<OnlineLeaderboards.LeaderboardEntry>> petitionChecker, int numScores, string leaderboardName)
	{
		StartCoroutine(QueryTopScoresRoutine(petitionChecker, numScores, leaderboardName));
		return petitionChecker;
	}

	public PetitionChecker<List<OnlineLeaderboards.LeaderboardEntry>> QueryTopScores(int numScores, string leaderboardName)
	{
		// Convenience overload with a fresh empty list, so results never mix with an earlier
		// query.
		return QueryTopScores(new PetitionChecker<List<OnlineLeaderboards.LeaderboardEntry>>(new List<OnlineLeaderboards.LeaderboardEntry>()), numScores, leaderboardName);
	}

	
	private IEnumerator QueryTopScoresRoutine(PetitionChecker<List<OnlineLeaderboards.LeaderboardEntry>> petitionChecker, int numScores, string leaderboardName)
	{
		petitionChecker.state = PetitionChecker<List<OnlineLeaderboards.LeaderboardEntry>>.State.Processing;

		string tableName = leaderboardName;
		// numScores is formatted by string concatenation in the current culture, then the table
		// and key are appended.
		string hash = Utils.Md5Sum(numScores + tableName + m_secretKey);
		
		WWWForm form = new WWWForm();
		form.AddField ("numberResults", numScores);
		form.AddField ("table", tableName);
		form.AddField ("hash", hash);
		
		WWW wwwGet = new WWW(m_highscoresUrl, form);
		yield return wwwGet;
		
		if (wwwGet.error != null)
		{
			Debug.Log("There was an error getting the high scores: " + wwwGet.error);
			petitionChecker.state = PetitionChecker<List<OnlineLeaderboards.LeaderboardEntry>>.State.Failed;
		}
		else
		{
			// HTML entities are undone on the whole body before splitting, while separator escapes
			// are undone per field after splitting, so an escaped '|' or ',' inside a name cannot
			// break a row apart.
			string serverResponse = UndoHtmlSpecialChars(wwwGet.text);
			string[] entries = serverResponse.Split('|');
			
			for (int i = 0; i < entries.Length; ++i)
			{
				string[] field = entries[i].Split(',');
				
				// Rows without exactly four fields (id, name, score, player count) are skipped,
				// including the empty piece left by a trailing '|'. The rank is i + 1, the row's
				// position among all pieces, so "a,Ann,20,1|b,Bob,18,2" gives ranks 1 and 2.
				if (field.Length == 4)
				{
					petitionChecker.result.Add(new OnlineLeaderboards.LeaderboardEntry(i + 1,
					                                                                   UndoEscapeSeparators(field[0]),
					                                                                   UndoEscapeSeparators(field[1]),
					                                                                   UndoEscapeSeparators(field[2]),
					                                                                   UndoEscapeSeparators(field[3])));
				}
			}

			// A body with no valid rows still ends as Succeeded with an empty list.
			petitionChecker.state = PetitionChecker<List<OnlineLeaderboards.LeaderboardEntry>>.State.Succeeded;
		}
		
	}

	public PetitionChecker<List<OnlineLeaderboards.LeaderboardEntry>> QueryLocalScores(PetitionChecker<List<OnlineLeaderboards.LeaderboardEntry>> petitionChecker, string leaderboardName, float centralScore)
	{
		StartCoroutine(QueryLocalScoresRoutine(petitionChecker, centralScore, leaderboardName));
		return petitionChecker;
	}
	
	public PetitionChecker<List<OnlineLeaderboards.LeaderboardEntry>> QueryLocalScores(string leaderboardName, float centralScore)
	{
		return QueryLocalScores(new PetitionChecker<List<OnlineLeaderboards.LeaderboardEntry>>(new List<OnlineLeaderboards.LeaderboardEntry>()), leaderboardName, centralScore);
	}
	
	
	private IEnumerator QueryLocalScoresRoutine(PetitionChecker<List<OnlineLeaderboards.LeaderboardEntry>> petitionChecker, float centralScore, string leaderboardName)
	{
		petitionChecker.state = PetitionChecker<List<OnlineLeaderboards.LeaderboardEntry>>.State.Processing;
		
		string tableName = leaderboardName;
		// The central score is written in the invariant culture for both the hash and the form
		// field, so 12.5 appears as "12.5" in each.
		string hash = Utils.Md5Sum(centralScore.ToString(CultureInfo.InvariantCulture) + tableName + m_secretKey);
		
		WWWForm form = new WWWForm();
		form.AddField ("centralScore", centralScore.ToString(CultureInfo.InvariantCulture));
		form.AddField ("table", tableName);
		form.AddField ("hash", hash);
		
		WWW wwwGet = new WWW(m_localScoresUrl, form);
		yield return wwwGet;
		
		if (wwwGet.error != null)
		{
			Debug.Log("There was an error getting the high scores: " + wwwGet.error);
			petitionChecker.state = PetitionChecker<List<OnlineLeaderboards.LeaderboardEntry>>.State.Failed;
		}
		else
		{
			string serverResponse = UndoHtmlSpecialChars(wwwGet.text);
			string[] entries = serverResponse.Split('|');
			
			for (int i = 0; i < entries.Length; ++i)
			{
				string[] field = entries[i].Split(',');
				
				// Five fields here: the server's global rank first, then id, name, score and
				// player count; a rank that fails to parse becomes 0.
				if (field.Length == 5)
				{
					int globalRank;
					int.TryParse(field[0], out globalRank);

					petitionChecker.result.Add(new OnlineLeaderboards.LeaderboardEntry(globalRank,
					                                                                   UndoEscapeSeparators(field[1]),
					                                                                   UndoEscapeSeparators(field[2]),
					                                                                   UndoEscapeSeparators(field[3]),
					                                                                   UndoEscapeSeparators(field[4])));
				}
			}
			
			petitionChecker.state = PetitionChecker<List<OnlineLeaderboards.LeaderboardEntry>>.State.Succeeded;
		}
		
	}


	public PetitionChecker<float> QueryPlayerScore(PetitionChecker<float> petitionChecker, FHPlayerID playerID, string leaderboardName)
	{
		StartCoroutine(QueryPlayerScoreRoutine(petitionChecker, playerID, leaderboardName));
		return petitionChecker;
	}
	
	public PetitionChecker<float> QueryPlayerScore(FHPlayerID playerID, string leaderboardName)
	{
		// Starts with result -1, so a caller whose request fails still sees -1.
		return QueryPlayerScore(new PetitionChecker<float>(-1), playerID, leaderboardName);
	}
	
	
	private IEnumerator QueryPlayerScoreRoutine(PetitionChecker<float> petitionChecker, FHPlayerID playerID, string leaderboardName)
	{
		// Checked before Processing is set, so a null player fails straight from the checker's
		// initial state.
		if (playerID == null)
		{
			Debug.Log("Can't query player score: no user");
			petitionChecker.state = PetitionChecker<float>.State.Failed;
			yield break;
		}
		
		petitionChecker.state = PetitionChecker<float>.State.Processing;
		
		string pcId = playerID.GetIDToUse();
		if (pcId == null)
		{
			Debug.Log("Can't query player score: user not logged in");
			petitionChecker.state = PetitionChecker<float>.State.Failed;
			yield break;
		}
		string tableName = leaderboardName;
		string hash = Utils.Md5Sum(pcId + tableName + m_secretKey);
		
		WWWForm form = new WWWForm();
		form.AddField("PCid", pcId);
		form.AddField ("table", tableName);
		form.AddField ("hash", hash);
		
		WWW wwwGet = new WWW(m_getPlayerScoreUrl, form);
		yield return wwwGet;
		
		if (wwwGet.error != null)
		{
			Debug.Log("There was an error getting the player score: " + wwwGet.error);
			petitionChecker.state = PetitionChecker<float>.State.Failed;
		}
		else
		{
			string serverResponse = wwwGet.text;
			// Expects exactly "score/date"; any other number of '/' pieces fails the query and
			// leaves the stored date untouched.
			string[] response = serverResponse.Split('/');

			if (response.Length == 2)
			{
				// An unparsable score gives 0, while the query still succeeds and the date is
				// still stored.
				float.TryParse(UndoHtmlSpecialChars(response[0]), NumberStyles.Float, CultureInfo.InvariantCulture, out petitionChecker.result);
				// The only place the date and its timestamp are set, which PostScoreRoutine
				// depends on.
				m_latestRequestedDate = response[1];
				m_latestRequestedDateTime = Time.realtimeSinceStartup;
				petitionChecker.state = PetitionChecker<float>.State.Succeeded;
			}
			else
			{
				Debug.Log("Can't query player score: server doing weird stuff");
				petitionChecker.state = PetitionChecker<float>.State.Failed;
			}

		}
		
	}

	public PetitionChecker<string> QueryDemoURL(PetitionChecker<string> petitionChecker)
	{
		StartCoroutine(QueryDemoURLRoutine(petitionChecker));
		return petitionChecker;
	}
	
	private IEnumerator QueryDemoURLRoutine(PetitionChecker<string> petitionChecker)
	{
		petitionChecker.state = PetitionChecker<string>.State.Processing;
		
		// The hash covers only the demo key, so every demo request sends the same value.
		string hash = Utils.Md5Sum(m_secretKeyDemo);
		WWWForm form = new WWWForm();
		form.AddField ("hash", hash);
		
		WWW wwwGet = new WWW(m_demoUrl, form);
		yield return wwwGet;
		
		if (wwwGet.error != null)
		{
			petitionChecker.state = PetitionChecker<string>.State.Failed;
		}
		else
		{
			string serverResponse = wwwGet.text;
			
			petitionChecker.state = PetitionChecker<string>.State.Succeeded;
			// Raw body text, with no entity or separator unescaping.
			petitionChecker.result = serverResponse;
		}
	}

	private string UndoHtmlSpecialChars(string source)
	{
		// &amp; is replaced last, so "&amp;lt;" becomes "&lt;" rather than "<".
		return source.Replace("&lt;", "<").Replace("&gt;", ">").Replace("&quot;", "\"").Replace("&amp;", "&");
	}

	private string UndoEscapeSeparators(string source)
	{
		// ^s; is replaced last, so "^s;r;" becomes "^r;" rather than '|'.
		return source.Replace("^r;", "|").Replace("^f;", ",").Replace("^s;", "^");
	}
}
}
