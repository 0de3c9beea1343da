/*
 * Shows a StatsServer's state as 3D text. GenerateGameObject builds the object with its text child
 * and fills the text once, and each Update rebuilds it from the server's port, counts and last
 * message.
 */
using UnityEngine;
using flatHeroes;

namespace FHStatisticsClient
{
	/// <summary>
	/// The StatsTest page of the stats server: its port and what it has received, kept up to date.
	/// </summary>
	public class ServerCharts : lemon.LemonObject
	{
		private StatsServer m_server;
		private TextMesh m_text;

		public static ServerCharts GenerateGameObject(StatsServer server, Palette palette)
		{
			GameObject go = new GameObject("Server Charts");
			ServerCharts charts = go.AddComponent<ServerCharts>();
			charts.m_server = server;

			charts.m_text = Instantiate(Resources.Load("simple3DTextFancyFont", typeof(TextMesh))) as TextMesh;
			charts.m_text.name = "server info";
			charts.m_text.transform.parent = go.transform;
			charts.m_text.transform.localPosition = Vector3.zero;
			charts.m_text.transform.localScale = Vector3.one * 0.05f;
			charts.m_text.anchor = TextAnchor.UpperLeft;
			charts.m_text.fontSize = 40;
			charts.m_text.color = palette.special;
			// Filled here too, so the text is right before the first Update runs.
			charts.UpdateText();
			return charts;
		}

		void Update()
		{
			UpdateText();
		}

		private void UpdateText()
		{
			// Rebuilt every frame, so it follows the fields StatsServer changes in its own Update
			// without any notice.
			m_text.text = (m_server.isListening ? "Listening on port " : "Not listening on port ") + m_server.port
				+ "\nConnections: " + m_server.numConnections
				+ "\nSessions kept: " + m_server.numSessionsKept
				+ "\n" + m_server.lastMessage;
		}
	}
}
