// Stand-in for Rewired's ReInput, its player and controller helpers and its connection events
// (Rewired input library, namespace Rewired). No device is read: input comes from ReInput.Simulate
// (the start's typed commands or a test's own calls). Five players (ids 0..4: 0..3 for gamepads,
// 4 for keyboard and mouse, as the game's controller indices 1..5 map to them) plus the system player.
using System;
using System.Collections.Generic;

namespace Rewired
{
	public enum ControllerType { Keyboard, Mouse, Joystick }

	public class ControllerStatusChangedEventArgs : EventArgs
	{
		public string name { get; }
		public int controllerId { get; }
		public ControllerType controllerType { get; }
	}

	public static partial class ReInput
	{
		public const int PlayerCount = 5;
		public const int SystemPlayerId = 9999999;

		public static PlayerHelper players { get; } = new PlayerHelper();
		public static ControllerHelper controllers { get; } = new ControllerHelper();

		public static event Action<ControllerStatusChangedEventArgs> ControllerConnectedEvent;
		public static event Action<ControllerStatusChangedEventArgs> ControllerDisconnectedEvent;

		public sealed class PlayerHelper
		{
			private List<Player> m_players;
			private List<Player> m_all;

			internal PlayerHelper() { Reset(); }

			internal void Reset()
			{
				m_players = new List<Player>();
				for (int i = 0; i < PlayerCount; i++)
					m_players.Add(new Player(i, "Player" + i));
				m_players[PlayerCount - 1].controllers.AddKeyboardAndMouse();
				m_all = new List<Player>(m_players);
				m_all.Add(new Player(SystemPlayerId, "SystemPlayer"));
			}

			public IList<Player> Players { get { return m_players.AsReadOnly(); } }
			public IList<Player> AllPlayers { get { return m_all.AsReadOnly(); } }
			public int playerCount { get { return m_players.Count; } }
			public int allPlayerCount { get { return m_all.Count; } }

			public Player GetPlayer(int playerId)
			{
				foreach (Player p in m_all)
					if (p.id == playerId) return p;
				return null;
			}

			public IList<Player> GetPlayers(bool includeSystemPlayer)
			{
				return includeSystemPlayer ? AllPlayers : Players;
			}
		}

		public sealed class ControllerHelper
		{
			internal readonly List<Joystick> joysticks = new List<Joystick>();

			public int GetControllerCount(ControllerType controllerType)
			{
				switch (controllerType)
				{
					case ControllerType.Joystick: return joysticks.Count;
					case ControllerType.Keyboard:
					case ControllerType.Mouse: return 1;
					default: return 0;
				}
			}

			public string[] GetControllerNames(ControllerType controllerType)
			{
				switch (controllerType)
				{
					case ControllerType.Joystick:
						List<Joystick> byId = new List<Joystick>(joysticks);
						byId.Sort((a, b) => a.id.CompareTo(b.id));
						return byId.ConvertAll(j => j.name).ToArray();
					case ControllerType.Keyboard: return new[] { "Keyboard" };
					case ControllerType.Mouse: return new[] { "Mouse" };
					default: return new string[0];
				}
			}
		}
	}
}
