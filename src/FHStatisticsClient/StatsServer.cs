/*
 * Receives stats sessions over TCP and keeps them. OnEnable starts a loopback listener and a
 * background thread that reads each connection to its end and queues the bytes under a lock.
 * Update drains the queue on the main thread, parses each payload as XML into a StatsData, writes
 * it to the stats folder and passes it to a StatsTest if one is in the scene. OnDisable stops the
 * listener, which ends the thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using flatHeroes;

namespace FHStatisticsClient
{
	/// <summary>
	/// Listens on this machine for the sessions that GameStats.SendTCP sends. Each connection's
	/// bytes are read on a background thread; in Update, a payload that reads as a StatsData is
	/// kept as a file in the stats folder and handed to the StatsTest screen.
	/// </summary>
	public class StatsServer : MonoBehaviour
	{
		public int port = 29550;

		public int numConnections { get; private set; }
		public int numSessionsKept { get; private set; }
		public string lastMessage = "-";
		public bool isListening { get { return m_listener != null; } }

		private TcpListener m_listener;
		private Queue<byte[]> m_received = new Queue<byte[]>();

		void OnEnable()
		{
			try
			{
				// A port that is already taken lands in the catch and leaves isListening false.
				m_listener = new TcpListener(IPAddress.Loopback, port);
				m_listener.Start();
				Thread thread = new Thread(Listen);
				thread.IsBackground = true;
				thread.Start(m_listener);
			}
			catch (SocketException e)
			{
				m_listener = null;
				lastMessage = "Couldn't listen on port " + port + ": " + e.Message;
				Debug.Log(lastMessage);
			}
		}

		void OnDisable()
		{
			if (m_listener != null)
			{
				m_listener.Stop();
				m_listener = null;
			}
		}

		private void Listen(object listenerObject)
		{
			TcpListener listener = (TcpListener)listenerObject;
			while (true)
			{
				TcpClient client;
				// This throws once OnDisable stops the listener, which ends this thread.
				try { client = listener.AcceptTcpClient(); }
				catch (Exception) { return; }

				MemoryStream data = new MemoryStream();
				try
				{
					NetworkStream stream = client.GetStream();
					// A pause longer than the one-second timeout throws, and the bytes read so far
					// are still queued.
					stream.ReadTimeout = 1000;
					stream.CopyTo(data);
				}
				catch (IOException) { }
				finally { client.Close(); }

				lock (m_received) m_received.Enqueue(data.ToArray());
			}
		}

		void Update()
		{
			while (true)
			{
				byte[] data;
				lock (m_received)
				{
					// Parsing and file writes run outside the lock, so they do not hold up the
					// listener thread.
					if (m_received.Count == 0) return;
					data = m_received.Dequeue();
				}
				OnReceived(data);
			}
		}

		private void OnReceived(byte[] data)
		{
			// Counts every payload, parsed or not; the count also goes into the file name, which
			// keeps apart sessions received in the same second of one run.
			++numConnections;
			StatsData stats = null;
			try
			{
				System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(StatsData));
				stats = serializer.Deserialize(new MemoryStream(data)) as StatsData;
			}
			catch (InvalidOperationException) { }

			if (stats == null)
			{
				lastMessage = "Received " + data.Length + " bytes that are no stats session";
				return;
			}

			Directory.CreateDirectory(ProcessDataManager.statsFolder);
			string fileName = ProcessDataManager.statsFolder + "statistics " + DateTime.Now.ToString("dd-MM-yyyy HHmmss") + " received " + numConnections + ".xml";
			File.WriteAllBytes(fileName, data);
			++numSessionsKept;
			lastMessage = "Kept " + fileName;

			StatsTest statsTest = FindObjectOfType<StatsTest>();
			if (statsTest != null)
				statsTest.AddStatsSession(stats);
		}
	}
}
