/*
 * Plays levels grouped into worlds, each a subfolder with its own levelList and palette registered
 * through AddWorld. Positions are packed as world*100 + level, so 203 is world 2, level 3, and one
 * world can address at most 100 levels. LoadLevel keeps the world in m_worldIndex and only the
 * in-world position in m_levelIndex, while the expected level is computed from the packed index
 * before that split.
 */
using UnityEngine;
using lemon;
using System.Collections.Generic;

namespace flatHeroes
{
	public class LevelSchedulerListWorlds: LevelScheduler
	{
		
		List<LevelListSave>	m_levelLists;
		List<PaletteName>	m_palletesList;
		/// <summary>
		/// -1 until the first LoadLevel, so LoadNextLevel and LoadFirstLevelOfCurrentWorld need a
		/// level loaded first.
		/// </summary>
		int					m_worldIndex=-1;
		
		List<string>		m_subFolderNames;
		
		string				m_folder;
		
		public Action				m_loadFirstLevelOfTheWorld;
		
		public LevelSchedulerListWorlds(GameMode gameMode, string folder): base(gameMode)
		{
			// Only the initial list capacity; AddWorld can add more worlds.
			int maxWorlds=8;
			
			m_folder=folder;
			
			m_levelLists = new List<LevelListSave>(maxWorlds);
			m_palletesList = new List<PaletteName>(maxWorlds);
			m_subFolderNames = new List<string>(maxWorlds);
			m_numLevels=0;
			m_loadFirstLevelOfTheWorld=new LoadFirstLevelOfCurrentWorldAction(this, GameManagersSet.main);
		}
		
		public int worldIndex
		{
			get{return m_worldIndex;}
		}
		
		/// <summary>
		/// Appends to three parallel lists, so a world's index is its call order.
		/// </summary>
		public void AddWorld(string subFolderName, PaletteName defaultPalette)
		{
			LevelListSave levelList=SaveLoadLevelList.LoadLevelList(m_folder+"/"+subFolderName+"/levelList");
			
			m_levelLists.Add(levelList);
			m_palletesList.Add(defaultPalette);
			m_subFolderNames.Add(subFolderName);
			
			m_numLevels+=levelList.Count;
		}
		
		public int GetNumLevelsInWorld(int worldIndex)
		{
			return m_levelLists[worldIndex].Count;
		}
		
		public PaletteName GetWorldPalette(int worldIndex)
		{
			return m_palletesList[worldIndex];
		}
		
		public int GetNumWorlds()
		{
			return m_levelLists.Count;
		}
		
		public override void LoadNextLevel(GameManagersSet gameManagersSet)
		{
			int worldIndex=m_worldIndex;
			int levelIndex= m_levelIndex%100;
			
			levelIndex++;
			
			// Example: world 0 with 10 levels and m_levelIndex 9 gives 10, which moves to world 1
			// level 1, packed as 101; after the last world it wraps to world 0 level 1.
			if(levelIndex==GetNumLevelsInWorld(m_worldIndex))
			{
				//World completed!
				worldIndex=(worldIndex+1)%GetNumWorlds();
				levelIndex=1;
			}
			
			levelIndex=worldIndex*100+levelIndex;
			
			LoadLevel(levelIndex, gameManagersSet);
		}
		
		public void LoadFirstLevelOfCurrentWorld(GameManagersSet gameManagersSet)
		{
			LoadWorldLevel(m_worldIndex,1,gameManagersSet);
		}
		
		public void LoadWorldLevel(int worldIndex, int levelIndex, GameManagersSet gameManagersSet)
		{			
			LoadLevel(worldIndex*100+levelIndex,gameManagersSet);
		}
		
		public override void LoadExpectedLevel(int index, GameManagersSet gameManagerSet)
		{
			int worldIndex=index/100;
			LoadExpectedLevel(m_folder+"/"+m_subFolderNames[worldIndex]+"/"+GetLevelName(index), gameManagerSet);
		}
		
		public override void LoadLevel(int index, GameManagersSet gameManagerSet )
		{
			// The base stores the packed index and loads the expected level from it before the
			// split below.
			base.LoadLevel(index, gameManagerSet);
			m_worldIndex=index/100;
			
			// From here m_levelIndex holds only the in-world position, clamped to 0..Count.
			m_levelIndex=Mathf.Clamp(m_levelIndex%100, 0, m_levelLists[m_worldIndex].Count);

			LoadLevel(m_folder+"/"+m_subFolderNames[m_worldIndex]+"/"+GetLevelName(index), gameManagerSet);
		}
		
		public override void LoadExpectedLevel(GameManagersSet gameManagersSet)
		{
			int nextLevel=GetNextLevel();
			int  worldIndex=nextLevel/100;
			LoadExpectedLevel(m_folder+"/"+m_subFolderNames[worldIndex]+"/"+GetLevelName(nextLevel), gameManagersSet);
		}
		
		private int GetNextLevel()
		{
			int worldIndex=m_levelIndex/100;
			int levelIndex=m_levelIndex%100+1;
			
			// Example with 10 levels per world: 203 gives 204; 209 gives 310 when another world
			// follows, which GetLevelName wraps to that world's first entry, or stays 209 in the
			// last world.
			if(levelIndex>=m_levelLists[worldIndex].Count)
			{
				if(m_levelLists.Count-1>worldIndex)
				{
					worldIndex++;
				}
				else
				{
					levelIndex--;
				}
			}
			return worldIndex*100+levelIndex;
		}
		
		private string GetLevelName(int index)
		{	
			int worldIndex=index/100;
			int levelIndex=index%100;
			
			
			// An empty world yields "-" instead of reaching the modulo.
			if(m_levelLists[worldIndex].Count==0)
			{
				return "-";
			}
			
			// A position equal to Count wraps to the first level through the modulo.
			levelIndex=Mathf.Clamp(levelIndex, 0, m_levelLists[worldIndex].Count);
			int i=levelIndex;
			i%=m_levelLists[worldIndex].Count;
			return m_levelLists[worldIndex][i];
		}
		public string GetLevelName(int worldIndex, int index)
		{	
			// No clamping; an out-of-range world or level throws ArgumentOutOfRangeException.
			return m_levelLists[worldIndex][index];
		}
		
		public Action GetLoadFirstLevelOfCurrentWorldAction()
		{
			return m_loadFirstLevelOfTheWorld;
		}
		public class LoadFirstLevelOfCurrentWorldAction: Action
		{
			public LevelSchedulerListWorlds levelScheduler;
			public GameManagersSet gameManagersSet;
			
			public LoadFirstLevelOfCurrentWorldAction(LevelSchedulerListWorlds levelScheduler,  GameManagersSet gameManagersSet)
			{
				this.gameManagersSet=gameManagersSet;
				this.levelScheduler=levelScheduler;
			}
			protected override ActionStatus Step()
			{
				// The action is built in the constructor with GameManagersSet.main; if that was
				// null then, the main set is looked up again here.
				if(gameManagersSet==null)
				{
					gameManagersSet=GameManagersSet.main;
				}
				levelScheduler.LoadFirstLevelOfCurrentWorld(gameManagersSet);
				return ActionStatus.Stopped;
			}
			
		}
	}
}
