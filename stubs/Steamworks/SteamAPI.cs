// Stand-in for Steamworks.NET's SteamAPI, CallResult<T> and handle types (namespace Steamworks).
// Steam is a store and sign-in service and is not rebuilt: there is no client and no network.
// An asynchronous call's result is made at once and handed to the CallResult that was Set with
// its handle on the next SteamAPI.RunCallbacks() (SteamManager.Update runs it every frame).
using System;
using System.Collections.Generic;

namespace Steamworks
{
	public struct SteamAPICall_t
	{
		public static readonly SteamAPICall_t Invalid = new SteamAPICall_t(0);
		public ulong m_SteamAPICall;
		public SteamAPICall_t(ulong value) { m_SteamAPICall = value; }
		public override string ToString() { return m_SteamAPICall.ToString(); }
	}

	public struct CSteamID
	{
		public ulong m_SteamID;
		public CSteamID(ulong id) { m_SteamID = id; }
		public override string ToString() { return m_SteamID.ToString(); }
	}

	public struct AppId_t
	{
		public uint m_AppId;
		public AppId_t(uint value) { m_AppId = value; }
		public override string ToString() { return m_AppId.ToString(); }
	}

	public static class SteamAPI
	{
		private static ulong ms_lastCall;
		private static readonly Dictionary<ulong, object> ms_results = new Dictionary<ulong, object>();
		private static readonly List<KeyValuePair<ulong, Action<object>>> ms_waiting = new List<KeyValuePair<ulong, Action<object>>>();

		public static bool isRunning { get; private set; }

		public static bool Init()
		{
			isRunning = true;
			return true;
		}

		public static void Shutdown()
		{
			isRunning = false;
			ms_results.Clear();
			ms_waiting.Clear();
		}

		public static void RunCallbacks()
		{
			List<KeyValuePair<ulong, Action<object>>> due = ms_waiting.FindAll(w => ms_results.ContainsKey(w.Key));
			foreach (KeyValuePair<ulong, Action<object>> w in due)
			{
				ms_waiting.Remove(w);
				object result = ms_results[w.Key];
				ms_results.Remove(w.Key);
				w.Value(result);
			}
		}

		/// Tests: forget every pending result and every leaderboard.
		public static void Reset()
		{
			Shutdown();
			SteamUserStats.Clear();
		}

		internal static SteamAPICall_t Post(object result)
		{
			ms_results[++ms_lastCall] = result;
			return new SteamAPICall_t(ms_lastCall);
		}

		internal static void Wait(SteamAPICall_t call, Action<object> answer)
		{
			ms_waiting.Add(new KeyValuePair<ulong, Action<object>>(call.m_SteamAPICall, answer));
		}
	}

	public sealed class CallResult<T> where T : struct
	{
		public delegate void APIDispatchDelegate(T param, bool bIOFailure);

		private APIDispatchDelegate m_Func;
		private SteamAPICall_t m_handle;

		public CallResult(APIDispatchDelegate func = null)
		{
			m_Func = func;
		}

		public static CallResult<T> Create(APIDispatchDelegate func = null)
		{
			return new CallResult<T>(func);
		}

		/// Waits for the result of hAPICall; a later Set replaces the earlier one, whose result is dropped.
		public void Set(SteamAPICall_t hAPICall, APIDispatchDelegate func = null)
		{
			if (func != null) m_Func = func;
			m_handle = hAPICall;
			if (hAPICall.m_SteamAPICall == 0) return;
			SteamAPI.Wait(hAPICall, result =>
			{
				if (m_handle.m_SteamAPICall != hAPICall.m_SteamAPICall) return;
				m_handle = SteamAPICall_t.Invalid;
				if (m_Func != null) m_Func((T)result, false);
			});
		}
	}
}
