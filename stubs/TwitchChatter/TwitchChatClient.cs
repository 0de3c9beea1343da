// Stand-in for the TwitchChatter chat client (namespace TwitchChatter): no connection to Twitch.
// Chat lines come from Receive (the start's `chat NAME TEXT` command or a test's own call) and
// reach the chat listeners only for a channel that has been joined.
using System.Collections.Generic;

namespace TwitchChatter
{
	public class TwitchChatMessage
	{
		public string channelName;
		public string userName;
		public string chatMessagePlainText;
	}

	public delegate void ChatMessageNotificationDelegate(ref TwitchChatMessage msg);

	public class TwitchChatClient
	{
		public static TwitchChatClient singleton { get; private set; } = new TwitchChatClient();

		private readonly List<ChatMessageNotificationDelegate> m_listeners = new List<ChatMessageNotificationDelegate>();
		private readonly List<string> m_channels = new List<string>();
		public IList<string> joinedChannels { get { return m_channels.AsReadOnly(); } }

		public void AddChatListener(ChatMessageNotificationDelegate listener)
		{
			m_listeners.Add(listener);
		}

		public void RemoveChatListener(ChatMessageNotificationDelegate listener)
		{
			m_listeners.Remove(listener);
		}

		public void JoinChannel(string channelName)
		{
			string channel = channelName.ToLowerInvariant();
			if (!m_channels.Contains(channel)) m_channels.Add(channel);
		}

		public void LeaveChannel(string channelName)
		{
			m_channels.Remove(channelName.ToLowerInvariant());
		}

		/// Sends a chat line to the listeners, in channelName, or in every joined channel when it is
		/// null. Returns how many channels it reached (0 when none is joined).
		public int Receive(string userName, string text, string channelName = null)
		{
			List<string> channels = channelName == null ? new List<string>(m_channels) : new List<string>();
			if (channelName != null && m_channels.Contains(channelName.ToLowerInvariant()))
				channels.Add(channelName.ToLowerInvariant());
			foreach (string channel in channels)
			{
				foreach (ChatMessageNotificationDelegate listener in m_listeners.ToArray())
				{
					TwitchChatMessage msg = new TwitchChatMessage { channelName = channel, userName = userName, chatMessagePlainText = text };
					listener(ref msg);
				}
			}
			return channels.Count;
		}

		/// Tests: a fresh client with no listener and no channel.
		public static void Reset()
		{
			singleton = new TwitchChatClient();
		}
	}
}
