/*
 * Records a level session and plays it back, as a per-frame state machine on a MonoBehaviour. Each
 * Update advances a timer and, unless the state is Off, calls DoUpdate on the enemy-manager
 * recorder and on each player recorder. It then acts on the one-frame startRecording and
 * stopRecording requests. A finished recording gathers each recorder's data into replayDataSet and
 * writes it to a timestamped XML file. Playback starts from whatever replayDataSet holds, whether
 * from LoadData, UsePreloadData or the last recording, and ends once the timer passes the recorded
 * duration. FindReplayableObjects must run first so that the recorder list and the enemy recorder
 * exist.
 */
using UnityEngine;
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.IO;

namespace flatHeroes
{
	public class ReplayManager : MonoBehaviour
	{
		/// <summary>
		/// Only the first instance to wake is kept here; later instances do not replace it.
		/// </summary>
		[System.NonSerialized]
		public static ReplayManager main = null;

		public GameManagersSet gameManagersSet;
		
		public ReplayDataSet replayDataSet = new ReplayDataSet();

		/// <summary>
		/// Slots of preloaded recordings; a null entry is a free slot that PreloadData fills before
		/// it appends.
		/// </summary>
		public List<ReplayDataSet> preloadsReplaysDataSets = new List<ReplayDataSet>();
		
		private List<ReplayablePlayer> replayablePlayers = new List<ReplayablePlayer>();
		private ReplayableEnemyManager replayableEnemyManager;
		
		public enum State { Off, Recording, Replaying, ReplayPaused, ReplayStoppedAfterPauseTime };
		
		private float m_startTime = 0;
		
		/// <summary>
		/// When above 0.1, the timer runs only up to this value and then holds; ResumeFromPauseTime
		/// sets it to 0 to drop the limit.
		/// </summary>
		private float m_pauseTime = 0;
		
		private State m_state = State.Off;
		public State state { get { return m_state; } }
		
		/// <summary>
		/// Seconds since recording or playback began; recorders read it as currentTime to stamp
		/// keyframes and to look them up.
		/// </summary>
		private float m_timer = 0;
		public float currentTime { get { return m_timer; } }
		
		/// <summary>
		/// One-frame requests: Update clears both at its end whether or not it acted, so a request
		/// made in the wrong state is dropped.
		/// </summary>
		public bool startRecording = false;
		public bool stopRecording = false;
		
		private void Awake()
		{
			if(main == null)
				main = this;
		}
		
		public static ReplayManager GenerateGameObject()
		{
			GameObject newGO = new GameObject();
			// AddComponent runs Awake right away, so the new object becomes main when no other
			// manager has claimed it.
			ReplayManager component = newGO.AddComponent<ReplayManager>();;
			return component;
		}
		
		private void Update()
		{
            // Example: with m_pauseTime 5 the timer climbs by deltaTime each frame until it
            // reaches at least 5, possibly overshooting by one frame, then stays there;
            // PauseReplay has no effect while a limit is set.
            if (m_pauseTime > 0.1f)
            {
                if (m_timer < m_pauseTime)
                {
                    m_timer += Time.deltaTime;
                }
                else
                {
                    // Recorders keep receiving DoUpdate with an unchanged time, so playback holds
                    // on that moment.
                    m_state = State.ReplayStoppedAfterPauseTime;
                }
            }
            else if (m_state != State.ReplayPaused)
            {
                m_timer += Time.deltaTime;

                // After ResumeFromPauseTime clears the limit, the next frame takes this branch and
                // returns to normal playback.
                if (m_state == State.ReplayStoppedAfterPauseTime)
                    m_state = State.Replaying;
            }

            // Recorders update before the switch below: no frame is recorded on the start frame,
            // but the stop frame is still recorded.
            if (m_state != State.Off)
            {
                replayableEnemyManager.DoUpdate();
                for (int i = 0; i < replayablePlayers.Count; ++i)
                {
                    replayablePlayers[i].DoUpdate();
                }
            }

            switch (m_state)
            {
                case State.Off:
                    if (startRecording)
                    {
                        // This also appends one empty slot per player to replayDataSet, which
                        // SetPlayerData fills when recording stops.
                        FindReplayableObjects();
                        for (int i = 0; i < replayablePlayers.Count; ++i)
                        {
                            replayablePlayers[i].StartRecording(this);
                        }
                        replayableEnemyManager.StartRecording(this);
                        // Resetting here makes the first keyframe times start near 0.
                        m_timer = 0;
                        m_state = State.Recording;
                    }
                    break;
                case State.Recording:
                    if (stopRecording)
                    {
                        for (int i = 0; i < replayablePlayers.Count; ++i)
                        {
                            replayablePlayers[i].StopRecording();
                            // Index i matches the player order taken from playerManager.allPlayers
                            // in FindReplayableObjects.
                            replayDataSet.SetPlayerData(i, replayablePlayers[i].GetRecordedData());
                        }
                        replayableEnemyManager.StopRecording();
                        replayDataSet.SetEnemyManagerData(replayableEnemyManager.GetRecordedData());
                        // The timer at stop becomes the length that the Replaying case compares
                        // against.
                        replayDataSet.replayDuration = m_timer;
                        m_state = State.Off;
                        SaveLastData();
                    }
                    break;
                case State.Replaying:

                    // Example: with a duration of 12.3, playback ends on the first frame whose
                    // timer exceeds 12.3, and the timer goes back to 0.
                    if (m_timer > replayDataSet.replayDuration)
                    {
                        for (int i = 0; i < replayablePlayers.Count; ++i)
                        {
                            replayablePlayers[i].StopReplaying();
                        }
                        replayableEnemyManager.StopReplaying();
                        m_timer = 0;
                        m_state = State.Off;
                        Debug.Log("ReplayManager: finished replaying");
                    }
                    break;
            }

            startRecording = false;
            stopRecording = false;
        }

        /// <summary>
        /// Works on the recorders found by the last FindReplayableObjects and hands recorder i the
        /// recording in slot i. A missing slot gives null, and the enemy recorder does not enter
        /// replay mode when its data is null.
        /// </summary>
        public void ReplayFromSave()
        {
            for (int i = 0; i < replayablePlayers.Count; ++i)
            {
                replayablePlayers[i].StopRecording();
                replayablePlayers[i].StartReplaying(this, replayDataSet.GetPlayerData(i));
            }
            replayableEnemyManager.StopRecording();
            replayableEnemyManager.StartReplaying(this, replayDataSet.GetEnemyManagerData());

            m_timer = 0;
            m_state = State.Replaying;
        }

        public void ReplayFromSave(float startTime)
        {
            ReplayFromSave();
            m_startTime = startTime;
        }

        /// <summary>
        /// The timer freezes only while no ReplayToTime limit is set, because Update checks
        /// m_pauseTime first.
        /// </summary>
        public void PauseReplay()
        {
            if (m_state == State.Replaying)
            {
                m_state = State.ReplayPaused;
            }
        }

        public void ResumeReplay()
        {
            if (m_state == State.ReplayPaused)
            {
                m_state = State.Replaying;
            }
        }

        public void ReplayToTime(float stopTime)
        {
            // Example: ReplayToTime(8) restarts playback at 0, and Update then runs it until the
            // timer reaches 8 and holds it there.
            ReplayFromSave();
            m_pauseTime = stopTime;
        }

        public void ResumeFromPauseTime()
        {
            m_pauseTime = 0;
        }

        public void StopReplay()
        {
            // Only the recorders are told to stop; m_state and m_timer keep their values.
            for (int i = 0; i < replayablePlayers.Count; ++i)
            {
                replayablePlayers[i].StopReplaying();
            }
            replayableEnemyManager.StopReplaying();
        }
				
        public void SaveData(int replayId)
        {
            // Only the last '/'-separated part of the level name is used, so a level named
            // "World1/Level3" with id 2 is written to the Replays folder as "Level32.txt".
            string currentLevel = GameMode.current.levelScheduler.currentlevelName;
            string[] names = currentLevel.Split('/');
            string levelName = "Assets/Resources/NotGameStuff/Replays/";
            string fullPath = levelName + names[names.Length - 1] + replayId + ".txt";
            SaveData(fullPath);
        }

        public void SaveLastData()
        {
            string currentLevel = GameMode.current.levelScheduler.currentlevelName;
            string[] names = currentLevel.Split('/');
            string levelName = "Assets/Resources/NotGameStuff/Replays/";
            // The timestamp is precise to the second and has no colons, so it is valid in a file
            // name; a second save within the same second replaces the first, because
            // File.CreateText overwrites.
            String path = levelName + names[names.Length - 1] + " - " + System.DateTime.Now.ToString("yyyy-MM-dd HHmmss") + ".txt";
            SaveData(path);
        }



        public void SaveData(string filePath)
        {
            
            // This must run first: the private player list and the enemy keyframe lists are only
            // written through the snapshots it builds.
            replayDataSet.BeforeSerializeIn();

            // File.CreateText creates or overwrites the file and throws if the Replays folder does
            // not exist.
            StreamWriter writer = File.CreateText(filePath);

            var serializer = new XmlSerializer(typeof(ReplayDataSet));
			serializer.Serialize(writer, replayDataSet);
			writer.Close();

            Debug.Log("ReplayManager: saved replay (" + filePath + ")");
        }


        public void UsePreloadData(int slotIndex)
        {
            FindReplayableObjects();

            // The stored object itself becomes the current set, so playback runs on the same
            // instance that stays in the slot.
            replayDataSet = preloadsReplaysDataSets[slotIndex];

            
        }

        public void LoadData(int replayId)
        {
            FindReplayableObjects();
            replayDataSet = SerializeOutData(replayId);
        }

        /// <summary>
        /// Returns the slot that now holds the recording. Example: with slots [A, null, B] it is
        /// stored at 1 and 1 is returned; with [A, B] it is appended and 2 is returned. A read that
        /// fails throws before any slot changes.
        /// </summary>
        public int PreloadData(int replayId)
        {
            FindReplayableObjects();

            int removedSlotIndex = -1;

            // check if there's space left in the dataSets collection and save the empty slot index if it has
            for (int i = 0; i < preloadsReplaysDataSets.Count; ++i)
            {
                if (preloadsReplaysDataSets[i] == null)
                {
                    removedSlotIndex = i;
                    break;
                }
            }

            // copy the playback from the .xml file
            ReplayDataSet preloadedDataContainer = SerializeOutData(replayId);

            // if there's space left, add the playback to it, else add the playback to a new slot
            if (removedSlotIndex != -1)
            {
                preloadsReplaysDataSets[removedSlotIndex] = preloadedDataContainer;
                return removedSlotIndex;
            }
            else
            {
                preloadsReplaysDataSets.Add(preloadedDataContainer);
                return preloadsReplaysDataSets.Count - 1;
            }
        }

        public int PreloadData(string replayPath)
        {
            // Same slot rule as the id-based overload; only the way the file is found differs.
            FindReplayableObjects();

            int removedSlotIndex = -1;

            // check if there's space left in the dataSets collection and save the empty slot index if it has
            for (int i = 0; i < preloadsReplaysDataSets.Count; ++i)
            {
                if (preloadsReplaysDataSets[i] == null)
                {
                    removedSlotIndex = i;
                    break;
                }
            }

            // copy the playback from the .xml file
            ReplayDataSet preloadedDataContainer = SerializeOutData(replayPath);

            // if there's space left, add the playback to it, else add the playback to a new slot
            if (removedSlotIndex != -1)
            {
                preloadsReplaysDataSets[removedSlotIndex] = preloadedDataContainer;
                return removedSlotIndex;
          
            }
            else
            {
                preloadsReplaysDataSets.Add(preloadedDataContainer);
                return preloadsReplaysDataSets.Count - 1;
            }
        }

        public ReplayDataSet SerializeOutData(int replayId)
        {
            // An id of 4 reads "replay4.txt" from the Replays folder.
            return SerializeOutData("replay" + replayId + ".txt");
        }


        public ReplayDataSet SerializeOutData(string replayPath)
        {
            FindReplayableObjects();

            // The extension is added only when it is missing, so "run1" and "run1.txt" both open
            // "run1.txt".
            if (!replayPath.EndsWith(".txt"))
            {
                replayPath += ".txt";
            }

            string levelPath = "Assets/Resources/NotGameStuff/Replays/";

            string fullPath = levelPath + replayPath;

            StreamReader reader = File.OpenText(fullPath);
            XmlReaderSettings settings = new XmlReaderSettings();
            // Document type definitions are rejected and no external resources are resolved while
            // the file is read.
            settings.DtdProcessing = DtdProcessing.Prohibit;
            settings.XmlResolver = null;
            XmlReader xmlReader = XmlReader.Create(reader, settings);
            XmlSerializer serializer = new XmlSerializer(typeof(ReplayDataSet));
            ReplayDataSet replayDataSetObject = serializer.Deserialize(xmlReader) as ReplayDataSet;
            xmlReader.Close();
            reader.Close();

            // This rebuilds the private player list and the enemy keyframe lists, which the XML
            // holds only in their serializable forms.
            replayDataSetObject.AfterSerializeOut();

            return replayDataSetObject;
        }

        private void FindReplayableObjects()
        {
            // The recorder list is rebuilt on every call, but the slots added below pile up in the
            // current replayDataSet. Example: with two players, two calls leave four slots, and a
            // recording still fills only slots 0 and 1.
            replayablePlayers.Clear();

            if (gameManagersSet == null)
            {
                // Falls back to the global set when none was assigned.
                gameManagersSet = GameManagersSet.main;
            }
            for (int i = 0; i < gameManagersSet.playerManager.numPlayers2; ++i)
            {
                // Only the first numPlayers2 entries of allPlayers are taken; each is expected to
                // carry a ReplayablePlayer component.
                ReplayablePlayer replayablePlayer = gameManagersSet.playerManager.allPlayers[i].GetComponent<ReplayablePlayer>();
                replayablePlayers.Add(replayablePlayer);

                // reserve a space for the user's replayData in the dataset
                replayDataSet.AddPlayerData(new ReplayablePlayerData());
            }

            replayableEnemyManager = gameManagersSet.enemyManager.GetComponent<ReplayableEnemyManager>();



        }
		
		// Replay actions
		
        public lemon.Action GenerateReplayToTime(float stopTime)
        {
            // The returned action calls ReplayToTime when stepped, so the replay restarts at that
            // point in the sequence and not when the action is built.
            return new ReplayToTimeAction(this, stopTime);
        }

        public class ReplayToTimeAction : lemon.Action
        {
            float m_timeToStop;
            ReplayManager m_replayManager;

            public ReplayToTimeAction(ReplayManager replayManager, float timeToStop)
            {
                m_timeToStop = timeToStop;
                m_replayManager = replayManager;
            }

            /// <summary>
            /// Each Step restarts playback towards the target before deferring to the base Step for
            /// the returned status.
            /// </summary>
            protected override lemon.ActionStatus Step()
            {
                m_replayManager.ReplayToTime(m_timeToStop);
                return base.Step();
            }
        }

        public lemon.Action GenerateResumeFromPauseTime()
        {
            return new lemon.DelegateAction(ResumeFromPauseTime);
        }

        public lemon.Action GenerateReplayFromSaveAction()
        {
            return new ReplayFromSaveAction(this, 0);
        }

        public lemon.Action GenerateReplayFromSaveAction(float startTime)
        {
            return new ReplayFromSaveAction(this, startTime);
        }

        public lemon.Action GenerateStopReplayAction()
        {
            return new lemon.DelegateAction(StopReplay);
        }

        public lemon.Action GenerateLoadAction(int replayId)
        {
            return new lemon.DelegateActionInt(LoadData, replayId);
        }

        public lemon.Action GenerateUsePreloadDataAction(int replayId){
            // The value is passed on as a preload slot index, the one PreloadData returned.
            return new lemon.DelegateActionInt(UsePreloadData, replayId);
        }

        public class ReplayFromSaveAction : lemon.Action
        {
            float m_startTime;
            ReplayManager m_replayManager;

            public ReplayFromSaveAction(ReplayManager replayManager, float startTime)
            {
                m_startTime = startTime;
                m_replayManager = replayManager;
            }

            /// <summary>
            /// The stored start time is forwarded to ReplayFromSave(float) each time Step runs.
            /// </summary>
            protected override lemon.ActionStatus Step()
            {
                m_replayManager.ReplayFromSave(m_startTime);
                return base.Step();
            }
        }
	}
}
