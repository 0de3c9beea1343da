// Stand-in for the game's online leaderboards server (the PHP pages addScore, getPlayerScore,
// getTopScores, getScoresAround and getDemoURL that flatHeroes.OnlineLeaderboardsRequester posts
// to): a plain local HTTP server on 127.0.0.1 that keeps the scores it receives in memory (the best,
// highest, score of each player per table) and answers in the format the requester parses.
// Start sets the environment variable LEADERBOARDS_URL to its base URL, which the requester reads.
// It also answers the Steam store's appdetails query (RequestSteamGameStats) with a plain price
// overview for the asked app id, at the base URL that Start puts in STEAM_STORE_URL.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

public static class LeaderboardsServer
{
	public class Entry
	{
		public string id;
		public string name;
		public float score;
		public int numPlayers;
		public string submissionType;
	}

	public const string UrlVariable = "LEADERBOARDS_URL";
	public static string demoUrl = "http://127.0.0.1/demo";
	public static string url { get; private set; }
	public static int requestCount { get; private set; }

	static HttpListener ms_listener;
	static readonly Dictionary<string, List<Entry>> ms_tables = new Dictionary<string, List<Entry>>();
	static readonly string ms_date = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);

	/// <summary>Starts listening on 127.0.0.1 (port 0: a free port) and returns the base URL.</summary>
	public static string Start(int port = 0)
	{
		Stop();
		if (port == 0)
		{
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
		}
		url = "http://127.0.0.1:" + port;
		ms_listener = new HttpListener();
		ms_listener.Prefixes.Add(url + "/");
		ms_listener.Start();
		HttpListener listener = ms_listener;
		Task.Run(() => Serve(listener));
		Environment.SetEnvironmentVariable(UrlVariable, url);
		Environment.SetEnvironmentVariable("STEAM_STORE_URL", url);
		return url;
	}

	public static void Stop()
	{
		if (ms_listener == null)
			return;
		ms_listener.Close();
		ms_listener = null;
	}

	public static void Clear()
	{
		lock (ms_tables)
			ms_tables.Clear();
	}

	/// <summary>The table's entries, best first (a copy).</summary>
	public static List<Entry> Scores(string table)
	{
		lock (ms_tables)
			return Sorted(table).ToList();
	}

	static async Task Serve(HttpListener listener)
	{
		while (listener.IsListening)
		{
			HttpListenerContext context;
			try { context = await listener.GetContextAsync(); }
			catch (Exception) { return; }
			try
			{
				string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
				NameValueCollection form = System.Web.HttpUtility.ParseQueryString(body);
				form.Add(System.Web.HttpUtility.ParseQueryString(context.Request.Url.Query));
				string page = Path.GetFileNameWithoutExtension(context.Request.Url.AbsolutePath);
				string answer;
				int status = 200;
				lock (ms_tables)
				{
					requestCount++;
					answer = Answer(page, form);
				}
				if (answer == null)
				{
					status = 404;
					answer = "Not found";
				}
				byte[] bytes = Encoding.UTF8.GetBytes(answer);
				context.Response.StatusCode = status;
				context.Response.ContentType = "text/plain; charset=utf-8";
				context.Response.ContentLength64 = bytes.Length;
				context.Response.OutputStream.Write(bytes, 0, bytes.Length);
				context.Response.Close();
			}
			catch (Exception) { }
		}
	}

	static string Answer(string page, NameValueCollection form)
	{
		string table = form["table"] ?? "";
		switch (page)
		{
			case "addScore":
				float score;
				int numPlayers;
				if (form["PCid"] == null || !float.TryParse(form["score"], NumberStyles.Float, CultureInfo.InvariantCulture, out score))
					return "";
				int.TryParse(form["numPlayers"], out numPlayers);
				List<Entry> list;
				if (!ms_tables.TryGetValue(table, out list))
					ms_tables[table] = list = new List<Entry>();
				Entry entry = list.Find(e => e.id == form["PCid"]);
				if (entry == null)
					list.Add(entry = new Entry { id = form["PCid"], score = float.NegativeInfinity });
				entry.name = form["name"];
				if (score > entry.score)
				{
					entry.score = score;
					entry.numPlayers = numPlayers;
					entry.submissionType = form["submissionType"];
				}
				return "";
			case "getPlayerScore":
				Entry own = Sorted(table).FirstOrDefault(e => e.id == form["PCid"]);
				return Html(Number(own == null ? 0 : own.score)) + "/" + ms_date;
			case "getTopScores":
				int count;
				int.TryParse(form["numberResults"], out count);
				return Join(Sorted(table).Take(Math.Max(count, 0)).Select(e => Fields(e)));
			case "getScoresAround":
				float central;
				float.TryParse(form["centralScore"], NumberStyles.Float, CultureInfo.InvariantCulture, out central);
				List<Entry> sorted = Sorted(table).ToList();
				int at = sorted.Count(e => e.score > central);
				int first = Math.Max(0, at - 5);
				return Join(sorted.Skip(first).Take(10).Select((e, i) => (first + i + 1) + "," + Fields(e)));
			case "getDemoURL":
				return demoUrl;
			// Every app id gets the same fixed answer here, a success with an initial and final
			// price of 1499 in EUR and no discount. The Steam store instead answers with the app's
			// own price, in the currency of the requested region, and gives success false for an
			// unknown app.
			case "appdetails":
				return "{\"" + form["appids"] + "\":{\"success\":true,\"data\":{\"price_overview\":{\"currency\":\"EUR\",\"initial\":1499,\"final\":1499,\"discount_percent\":0}}}}";
		}
		return null;
	}

	static IEnumerable<Entry> Sorted(string table)
	{
		List<Entry> list;
		if (!ms_tables.TryGetValue(table, out list))
			return Enumerable.Empty<Entry>();
		return list.OrderByDescending(e => e.score);
	}

	static string Fields(Entry e)
	{
		return Escape(e.id) + "," + Escape(e.name) + "," + Number(e.score) + "," + e.numPlayers;
	}

	static string Number(float value)
	{
		return value.ToString("0.00", CultureInfo.InvariantCulture);
	}

	static string Join(IEnumerable<string> entries)
	{
		return Html(string.Join("|", entries));
	}

	static string Escape(string s)
	{
		return (s ?? "").Replace("^", "^s;").Replace("|", "^r;").Replace(",", "^f;");
	}

	static string Html(string s)
	{
		return s.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;");
	}
}
