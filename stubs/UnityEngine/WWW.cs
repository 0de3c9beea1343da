// Stand-in for the Unity engine's WWW and WWWForm (UnityEngine): real HTTP through System.Net.Http. GET without
// data, POST with a form or bytes. A coroutine that yields a WWW goes on once the answer is in (the loop waits
// up to 10 s for it at the first check, so runs against a local server repeat frame for frame).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : CustomYieldInstruction, IDisposable
	{
		static readonly HttpClient ms_client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
		readonly Task m_task;
		byte[] m_bytes = new byte[0];
		string m_error;
		bool m_waited;
		Dictionary<string, string> m_headers = new Dictionary<string, string>();

		public WWW(string url) : this(url, (byte[])null, null) { }
		public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }
		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			this.url = url;
			HttpRequestMessage req = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
			if (postData != null)
			{
				req.Content = new ByteArrayContent(postData);
				string type = headers != null && headers.TryGetValue("Content-Type", out string t) ? t : "application/x-www-form-urlencoded";
				req.Content.Headers.TryAddWithoutValidation("Content-Type", type);
			}
			if (headers != null)
				foreach (KeyValuePair<string, string> h in headers)
					if (h.Key != "Content-Type") req.Headers.TryAddWithoutValidation(h.Key, h.Value);
			m_task = Send(req);
		}

		async Task Send(HttpRequestMessage req)
		{
			try
			{
				using (HttpResponseMessage r = await ms_client.SendAsync(req).ConfigureAwait(false))
				{
					m_bytes = await r.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
					Dictionary<string, string> h = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
					foreach (var p in r.Headers.Concat(r.Content.Headers)) h[p.Key.ToUpperInvariant()] = string.Join(", ", p.Value);
					h["STATUS"] = "HTTP/1.1 " + (int)r.StatusCode + " " + r.ReasonPhrase;
					m_headers = h;
					if (!r.IsSuccessStatusCode) m_error = (int)r.StatusCode + " " + r.ReasonPhrase;
				}
			}
			catch (Exception e) { m_error = e is TaskCanceledException ? "Request timeout" : (e.InnerException ?? e).Message; }
		}

		public string url { get; private set; }
		public bool isDone { get { return m_task.IsCompleted; } }
		public string error { get { return isDone ? m_error : null; } }
		public string text { get { Wait(); return Encoding.UTF8.GetString(m_bytes); } }
		public override bool keepWaiting { get { if (!m_waited) { m_waited = true; Wait(); } return !isDone; } }
		void Wait() { try { m_task.Wait(TimeSpan.FromSeconds(10)); } catch (AggregateException) { } }
		/// <summary>
		/// Does nothing in this stub. Unity's Dispose aborts and frees the request, whereas here
		/// the request runs on until its answer arrives or the 10 s timeout ends it.
		/// </summary>
		public void Dispose() { }
	}

	public sealed class WWWForm
	{
		readonly List<(string name, byte[] data, string file, string mime)> m_fields = new List<(string, byte[], string, string)>();
		/// <summary>
		/// The boundary is fixed in this stub, while Unity's WWWForm makes a random boundary for
		/// each form.
		/// </summary>
		readonly string m_boundary = "----StandInBoundary7d9a3f";
		bool Multipart { get { return m_fields.Any(f => f.file != null); } }

		public void AddField(string fieldName, string value) { AddField(fieldName, value, Encoding.UTF8); }
		public void AddField(string fieldName, string value, Encoding e) { m_fields.Add((fieldName, e.GetBytes(value ?? ""), null, null)); }
		public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }

		public Dictionary<string, string> headers
		{
			get { return new Dictionary<string, string> { { "Content-Type", Multipart ? "multipart/form-data; boundary=\"" + m_boundary + "\"" : "application/x-www-form-urlencoded" } }; }
		}

		public byte[] data
		{
			get
			{
				if (!Multipart)
					return Encoding.ASCII.GetBytes(string.Join("&", m_fields.Select(f => Uri.EscapeDataString(f.name) + "=" + Uri.EscapeDataString(Encoding.UTF8.GetString(f.data)))));
				MemoryStream ms = new MemoryStream();
				void W(string s) { byte[] b = Encoding.UTF8.GetBytes(s); ms.Write(b, 0, b.Length); }
				foreach (var f in m_fields)
				{
					W("--" + m_boundary + "\r\nContent-Disposition: form-data; name=\"" + f.name + "\"");
					if (f.file != null) W("; filename=\"" + f.file + "\"\r\nContent-Type: " + f.mime);
					W("\r\n\r\n");
					ms.Write(f.data, 0, f.data.Length);
					W("\r\n");
				}
				W("--" + m_boundary + "--\r\n");
				return ms.ToArray();
			}
		}
	}
}
