/*
 * Holds one loaded level's gameplay settings, copied from a LevelSave when it is built, plus its
 * score records and rank thresholds. The constructor also pushes the enemy stage and the next
 * arena size into the shared managers, so creating a Level changes the running game. Records are
 * read from and written to an XML file named after index, which must be set before LoadRecords or
 * SaveRecords runs.
 */
using UnityEngine;
using System;
using System.IO;
using System.Xml.Serialization;


namespace flatHeroes 
{
	public class Level 
	{
		static string levelsExtension=".records";
		
		
		private ScoreRecords    m_records; 
		private bool[]			m_activeAddOns;
		private bool[]			m_dangerWalls;
		private bool			m_isBoss=false; 
		public  bool            m_hasDefaultSong=false; 
		private string          m_songDefault=""; 
		private bool            m_forceSong=false;
		/// <summary>
		/// Count is used as the number of ranks (four); the other members are positions in
		/// rankScores.
		/// </summary>
		public enum RankScores
		{
			Bronze,
			Silver,
			Gold,
			Platinum,
			Count,
		} 
		public int index;
		public int[]            rankScores;
		
		public Level(LevelSave levelSave, GameManagersSet gameManagersSet ) 
		{
			gameManagersSet.enemyManager. enemyStage=levelSave.enemyStage;
			
			m_isBoss=levelSave.isBoss;
			
			Game.Get().GetScenarioArea().DetermineNextSize(levelSave.squareSize);
			
			m_activeAddOns=levelSave.activeAddOns;
			m_dangerWalls=levelSave.dangerWalls;
			
			int rankLevels=GameMode.current.numRankLevels;
			rankScores=new int[rankLevels];
			// rankScores is sized by the current game mode, and thresholds are only copied when
			// that size is exactly four; otherwise every entry stays zero.
			if(rankLevels==(int)RankScores.Count)
			{
				rankScores[(int)RankScores.Bronze  ]=levelSave.scoreGoalBronze  ;
				rankScores[(int)RankScores.Silver  ]=levelSave.scoreGoalSilver  ;
				rankScores[(int)RankScores.Gold    ]=levelSave.scoreGoalGold    ;
				rankScores[(int)RankScores.Platinum]=levelSave.scoreGoalPlatinum;
			}
			m_hasDefaultSong = levelSave.hasDefaultSong;
			m_songDefault=levelSave.songDefault;
			m_forceSong=levelSave.forceSong;
			
			// Starts with empty records; LoadRecords replaces them.
			m_records=new ScoreRecords();
		}
		public ScoreRecords records
		{
			get
			{
				return m_records;
			}
		}
		
		public bool[] dangerWalls
		{
			get{return m_dangerWalls;}
		}
		public bool isBoss
		{
			get{return m_isBoss;}
		}
		public bool hasDefaultSong
		{
			get{return m_hasDefaultSong;}
		}
		public string songDefault
		{
			get{return m_songDefault;}
		}
		public bool forceSong
		{
			get{return m_forceSong;}
		}
		
		public class IsBossBattleConditionalAction : lemon.ConditionalAction
		{
			public IsBossBattleConditionalAction(lemon.Action actionA, lemon.Action actionB)
				:base(actionA, actionB)
			{
			}
			
			/// <summary>
			/// True only when a level is loaded, that level is a boss level, and the active mode is
			/// the coop waves mode.
			/// </summary>
			protected override bool ConditionCheck()
			{
				return LevelManager.current != null && LevelManager.current.isBoss && GameMode.current == Game.coopWaves;
			}
		}
		
		public float percentageComplete
		{
			get{return GetPercentageCompleted();}
		}
		
		public void ApplyAddons()
		{
			// Position i in the saved flag array is read as ModifierType value i, so the array
			// order must follow the enum order.
			for(int i=0;i<m_activeAddOns.Length;i++)
			{
				ModifierType type=(ModifierType) i;
				if(m_activeAddOns[i])
				{
					AddOnManager.Get().Active(type);
				}
			}
		}
		
		public float GetPercentageCompleted()
		{
			float ret=0;
			// Yields 0 for any level that is not the one LevelManager holds as current, and during
			// the trailer how-to stage.
			if(LevelManager.current==this && !TestSettings.Get().trailerStageHowTo)
			{
				ret=EnemyManager.numKilledEnemies/EnemyManager.main.GetNumEnemies();
			}
			return ret;
		}
		
		public void LoadRecords(string fileName)
		{
			XmlSerializer serializer = new XmlSerializer(typeof(ScoreRecords));
			// FileMode.Open throws if the records file does not exist yet.
			FileStream stream = File.Open(GetRecordsFileName(), FileMode.Open);
			m_records = serializer.Deserialize(stream) as ScoreRecords;
			stream.Close();
		}
		
		public void SaveRecords()
		{
			if(records==null)
			{
				return; 
			}
			XmlSerializer serializer = new XmlSerializer(typeof(ScoreRecords));
			// FileMode.Create creates the file or truncates an existing one.
			FileStream stream = File.Open(GetRecordsFileName(), FileMode.Create);
			serializer.Serialize(stream,m_records);
			stream.Close();
		}
		/// <summary>
		/// Returns the first position whose threshold is strictly below score, or the rank count if
		/// none is. Example with thresholds {400,300,200,100} and score 250: 400 and 300 are not
		/// below 250, 200 is, so the result is 2.
		/// </summary>
		public uint DetermineRank(int score)
		{
			int numRankScores=GameMode.current.numRankLevels;
			uint i;
			for(i=0;i<numRankScores;i++)
			{
				if(rankScores[i]<score)
				{
					break;
				}
			}
			return i;
		}
		
		private string GetRecordsFileName()
		{
			// Index 3 appends "3.records" to the level path.
			return SaveLoadLevel.GetLevelPath()+index+levelsExtension;
		}
		
		protected virtual void SetUp()
		{
		}
	}
}
