/*
 * Stores all saved progress as integers under prefixed keys. Unlocks, options, stats, palettes,
 * level states and scores each use their own SaveHelper prefix. Depending on the static save mode,
 * values go to PlayerPrefs or to a shared dictionary that is loaded from and written to a
 * key=value text file in the persistent data path. Init must run first: it sets the singleton,
 * creates the helpers and loads the file. Setters only change memory until SaveData runs. Float
 * scores and times are kept as thousandths.
 */
using System.Collections.Generic;
using UnityEngine;


namespace flatHeroes
{
	public class SaveGameManager
	{
		public enum WavesLevelsState : int
		{
			NotCompleted,
			CompletedSquare,
		}
		
		public enum StatsGame : int
		{
			Version,
			NumTimesAcceptedKeyboardMessage,
			AceptedNewVersionInfo,
		}

		private enum Versions
		{
			GameVersion,
			Count,
		}
		
		public enum ChallengeState
		{
			Locked,
			Unlocked,
			Count,
		}
		
		public enum PaletteState
		{
			Locked,
			Unlocked,
			Count,
		}

		public enum SpeedrunRank
		{
			None,
			Rank1,
			Rank2,
			Rank3,
			Rank4,
			Count,
		}
		
		static SaveGameManager ms_instance;
		/// <summary>
		/// Prefixes each key with m_uniqueId and routes reads and writes by m_saveMode, to
		/// PlayerPrefs or the shared dictionary.
		/// </summary>
		private class SaveHelper
		{
			
			string m_uniqueId;
			int m_defaultValue;
			
			public SaveHelper(string uniqueId, int defaultValue)
			{
				m_uniqueId = uniqueId;
				m_defaultValue = defaultValue;
			}
			
			public int GetValueFor(string key)
			{
				return GetValueFor(key, m_defaultValue);
			}
			
			/// <summary>
			/// A missing key returns overrideDefaultValue; e.g. prefix Palette_ with key X reads
			/// Palette_X.
			/// </summary>
			public int GetValueFor(string keyValue, int overrideDefaultValue)
			{
				string key = m_uniqueId + keyValue;
				switch (m_saveMode)
				{
					case SaveMode.PlayerPrefs:
						return PlayerPrefs.GetInt(key, overrideDefaultValue);
					case SaveMode.SteamCloud:
						if (m_savedDataDictionary.ContainsKey(key))
						{
							return m_savedDataDictionary[key];
						}
						return overrideDefaultValue;
				}
				 
				return overrideDefaultValue;
			}
			
			
			
			public void SetValue(string keyValue, int value)
			{
				string key = m_uniqueId + keyValue;
				switch (m_saveMode)
				{
					case SaveMode.PlayerPrefs:
						PlayerPrefs.SetInt(key, value);
						break;
					case SaveMode.SteamCloud:
						// Dictionary writes only change memory; SaveData must run for them to
						// reach disk.
						if (m_savedDataDictionary.ContainsKey(key))
						{
							m_savedDataDictionary[key] = value;
						}
						else
						{
							m_savedDataDictionary.Add(key, value);
						}
						break;
					default:
						break;
				}
			}
		}
		private enum SaveMode
		{
			PlayerPrefs, SteamCloud
		}

		/// <summary>
		/// Static and only read in this class, so every instance uses the dictionary and file path.
		/// </summary>
		static SaveMode m_saveMode = SaveMode.SteamCloud;
		
		string m_saveGamePath = "saveGame.dat";
		int m_saveVersion = 1; //increase it to update the version so if there is any missing information the data is reset so it can be loded again correctly
		SaveHelper m_versionState;
		SaveHelper m_unlocksStates;
		SaveHelper m_optionsState;
		SaveHelper m_playedModesState;
		SaveHelper m_gameGeneralStatsState;
		
		//to track the number of games, killed enemies, etc
		SaveHelper m_gameStats;
		SaveHelper m_paletteStates;
		SaveHelper m_wavesLevelsStates;
		SaveHelper m_speedrunRanks;
		SaveHelper m_trialsLevelsTimes;
		SaveHelper m_challengeState;
		SaveHelper m_challengesScores;
		
		/// <summary>
		/// Shared by every SaveHelper; Init creates it only in dictionary mode.
		/// </summary>
		static Dictionary<string, int> m_savedDataDictionary;
		
		/// <summary>
		/// Scores are kept as thousandths: 12.3456 becomes 12346 and reads back as 12.346.
		/// </summary>
		static float floatToIntMultiplier = 1000f;
		
		
		public static float IntScoreToFloat(int intScore)
		{
			return intScore / floatToIntMultiplier;
		}
		
		public static int FloatToIntScore(float score)
		{
			return Mathf.RoundToInt(score * floatToIntMultiplier); 
		}

		/// <summary>
		/// Null until Init has run on some instance.
		/// </summary>
		public static SaveGameManager Get()
		{
			return ms_instance;
		}
		
		/// <summary>
		/// Must run before any getter or setter.
		/// </summary>
		public void Init()
		{
			ms_instance = this;

			m_optionsState = new SaveHelper("Version_", -1 );

			m_unlocksStates = new SaveHelper("Unlocks_", 0);
			m_wavesLevelsStates = new SaveHelper("WavesLevel_", 0);
			m_trialsLevelsTimes = new SaveHelper("TrialsTime_", -1);
			m_challengesScores = new SaveHelper("ChallengesScore_", -1);
			m_challengeState = new SaveHelper("ChallengesState_", 0);
			//preferences
			m_paletteStates = new SaveHelper("Palette_", 0);
			// m_optionsState ends up as the Option_ helper, so the version, options and
			// played-mode counts all share the Option_ prefix, e.g. Option_GameVersion.
			m_optionsState = new SaveHelper("Option_", 0);

			//stats
			m_gameGeneralStatsState = new SaveHelper("GeneralStats_", 0);
			m_playedModesState = new SaveHelper("PlayedModes_", 0);
			m_gameStats = new SaveHelper("GameStats_", 0);
			m_speedrunRanks = new SaveHelper("Speedrun_", 0);

			switch (m_saveMode)
			{
				case SaveMode.SteamCloud:
					m_savedDataDictionary = new Dictionary<string, int>();
					LoadData();
					break;
			}
		}

		string GetSaveGamePath()
		{
			return System.IO.Path.Combine(Application.persistentDataPath, m_saveGamePath);
		}

		void LoadData()
		{
			// With no file the dictionary stays empty and every getter returns its default.
			if (!System.IO.File.Exists(GetSaveGamePath()))
				return;
			foreach (string line in System.IO.File.ReadAllLines(GetSaveGamePath()))
			{
				// Splits at the last '=', so a key may contain '=' but a value cannot; a line
				// without '=' or with a non-integer value throws.
				int split = line.LastIndexOf('=');
				m_savedDataDictionary[line.Substring(0, split)] = int.Parse(line.Substring(split + 1));
			}
			// A missing version reads as 0, so it and any version other than m_saveVersion discard
			// all loaded data; raising m_saveVersion resets saves.
			if (GetVersionState(Versions.GameVersion) != m_saveVersion)
				m_savedDataDictionary.Clear();
		}

		public void SaveData()
		{
			switch (m_saveMode)
			{
				case SaveMode.PlayerPrefs:
					PlayerPrefs.Save();
					break;
				case SaveMode.SteamCloud:
					// The version is written before serializing so the next LoadData accepts the
					// file.
					SetVersionState(Versions.GameVersion, m_saveVersion);
					List<string> lines = new List<string>();
					foreach (KeyValuePair<string, int> pair in m_savedDataDictionary)
						lines.Add(pair.Key + "=" + pair.Value);
					// Rewrites the whole file as key=value lines, in dictionary enumeration order.
					System.IO.File.WriteAllLines(GetSaveGamePath(), lines);
					break;
			}
		}
		
		public void Update()
		{

		}
		private int GetVersionState(Versions version)
		{
			return m_optionsState.GetValueFor(version.ToString());
		}
		
		private void SetVersionState(Versions version, int versionNumber)
		{
			m_optionsState.SetValue(version.ToString(), versionNumber);
		}
		
		public UnlockableManager.UnlockStatus GetUnlockState(UnlockableManager.UnlockItem unlockItem)
		{
			return (UnlockableManager.UnlockStatus) m_unlocksStates.GetValueFor(unlockItem.ToString());
		}

		public void SetUnlockState(UnlockableManager.UnlockItem unlockItem, UnlockableManager.UnlockStatus status)
		{
			m_unlocksStates.SetValue(unlockItem.ToString(), (int)status);
		}
		
		
		public float GetTimeInCompetitiveMode()
		{
			// Stored as whole milliseconds in the unlocks helper; e.g. 12.5 s saves 12500.
			float time = m_unlocksStates.GetValueFor("timeInCompetitiveModes");
			return time / 1000f;
		}
		
		public void SetTimeInCompetitiveMode(float time)
		{
			m_unlocksStates.SetValue("timeInCompetitiveModes", Mathf.RoundToInt (time*1000f));
		}
		

		
		public bool GetHaveLearnedToChangePalette()
		{
			return lemon.Utils.IntToBool(m_unlocksStates.GetValueFor("haveLearnedToChangePalette"));
		}
		
		public void SetHaveLearnedToChangePalette(bool newValue)
		{
			m_unlocksStates.SetValue("haveLearnedToChangePalette", lemon.Utils.BoolToInt(newValue));
		}
		
		
		public int GetOptionState(OptionsMenu.Options option, int defaultValue)
		{
			return m_optionsState.GetValueFor(option.ToString(), defaultValue);
		}

		public void SetOptionState(OptionsMenu.Options option, int state)
		{
			m_optionsState.SetValue(option.ToString(), state);
		}
		
		
		public int GetNumTimesPlayedMode(Game.Mode gameMode)
		{
			// Play counts read from the Option_ helper, defaulting to 0.
			return m_optionsState.GetValueFor(gameMode.ToString());
		}
		
		
		public int GetGeneralStat(StatsGame value, int defaultValue) 
		{
			return m_gameGeneralStatsState.GetValueFor(value.ToString(), defaultValue);
		}
		
		public void SetGeneralStat(StatsGame value, int state)
		{
			m_gameGeneralStatsState.SetValue(value.ToString(), state);
		}

		public void AddPlayedMode(Game.Mode gameMode)
		{
			// Read-modify-write of the count; nothing is persisted until SaveData.
			int current = GetNumTimesPlayedMode(gameMode);
			m_optionsState.SetValue(gameMode.ToString(), current+1);
		}
		
		public int GetGameStat(string statId)
		{
			return m_gameStats.GetValueFor(statId);
		}
		
		public void SetGameStat(string statId, int newValue)
		{
			m_gameStats.SetValue(statId, newValue);
		}
		
		
		public PaletteState GetPaletteState(PaletteName palette)
		{
			return (PaletteState)m_paletteStates.GetValueFor(palette.ToString());
		}
		
		public void SetPaletteState(PaletteName palette, PaletteState state)
		{
			m_paletteStates.SetValue(palette.ToString(), (int)state);
		} 
		


		
		//waves
		public WavesLevelsState GetWavesLevelState(string levelName)
		{
			return (WavesLevelsState) m_wavesLevelsStates.GetValueFor(levelName);
		}
		
		public void SetWavesLevelState(string levelName, WavesLevelsState state)
		{
			
			m_wavesLevelsStates.SetValue(levelName, (int)state);
		}
		
		//speedrun
		public SpeedrunRank GetSpeedrunRank(int worldIndex)
		{
			// Keys look like speedrun3, which the helper turns into Speedrun_speedrun3; unset
			// worlds read 0, None.
			return (SpeedrunRank)m_speedrunRanks.GetValueFor("speedrun" + worldIndex);
		}
		
		public void SetSpeedrunRank(int worldIndex , SpeedrunRank state)
		{
			m_speedrunRanks.SetValue("speedrun" + worldIndex, (int)state);
		}
		
		
		//trials
		public float GetTrialsScore(string levelName)
		{
			// Never-set levels read -1, which converts to -0.001.
			int score =  m_trialsLevelsTimes.GetValueFor(levelName);
			return IntScoreToFloat(score);
		}
		
		public void SetTrialsScore(string levelName, float score)
		{
			int intScore = FloatToIntScore(score);
			m_trialsLevelsTimes.SetValue(levelName, intScore);
		}
		
		//challenges
		public ChallengeState GetChallengeState(string levelName)
		{
			// Unset levels read 0, which casts to Locked.
			return (ChallengeState)m_challengeState.GetValueFor(levelName);
		}
		
		public void SetChallengeState(string levelName, ChallengeState newState)
		{
			m_challengeState.SetValue(levelName, (int)newState);
		}
		
		//challenges
		public float GetChallengeScore(string levelName)
		{
			int score =  m_challengesScores.GetValueFor(levelName);
			return IntScoreToFloat(score);
		}
		
		public void SetChallengeScore(string levelName, float score)
		{
			int intScore = FloatToIntScore(score);
			m_challengesScores.SetValue(levelName, intScore);
		}
		
	}
}
