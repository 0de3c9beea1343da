/*
 * Picks arenas per scenario size in stages, mixing hand-made levels from size subfolders with
 * procedurally generated arenas. Each size keeps its own level list, stage number, shuffled play
 * order and position in that order; stage and position persist in PlayerPrefs under keys made from
 * the folder name, the size name and "Stage" or "LastIndex". LoadNextLevel walks the order, builds
 * the next stage's order when one ends, and sends negative entries to SetupProcedurallArena and
 * the rest to LoadLevel.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

namespace flatHeroes
{
	public class LevelSchedulerProgessiveArenas:LevelScheduler
	{
		enum ArenaMode
		{
			Level,
			SimetryX,
			SimetryY,
			SimetryXY,
			Free,
			Count,
		}
		
		LevelListSave[]  	m_levelLists;
		int[]				m_lastIndex;
		List<int>[]			m_indexArray;
		int[]				m_currentStage;
		
		public float		minPlatfomDensitity=0.6f;
		public float		maxPlatfomDensitity=0.8f;
		
		int					m_stageSplit=4;
		string				m_folderName;
		
		public LevelSchedulerProgessiveArenas(GameMode gameMode, string folderName):base(gameMode)
		{
			m_folderName=folderName;
			
			string[] scenarioSizeNames=Enum.GetNames(typeof(ScenarioArea.ScenarioSize));
			// Only the first four ScenarioSize names get folders; the trailer stage adds a fifth
			// slot for its own list.
			int numSizes=4;
			if(TestSettings.Get().trailerStage)
				numSizes++;
			
			m_levelLists = new LevelListSave[numSizes];
			m_lastIndex = new int[numSizes];
			m_currentStage=new int[numSizes];
			m_indexArray = new List<int>[numSizes];
			
			for(int sizeIter=0;sizeIter<4;sizeIter++)
			{
				m_levelLists[sizeIter]=SaveLoadLevelList.LoadLevelList(m_folderName+"/"+scenarioSizeNames[sizeIter]+"/levelList");
				// GetInt returns 0 for a missing key, so with no saved progress a size starts at
				// stage 0, position 0.
				m_currentStage[sizeIter]=PlayerPrefs.GetInt(folderName+(ScenarioArea.ScenarioSize)sizeIter+"Stage");
				m_indexArray[sizeIter]=GenerateStageArray(m_currentStage[sizeIter], (ScenarioArea.ScenarioSize)sizeIter);
				m_lastIndex[sizeIter]=PlayerPrefs.GetInt(folderName+(ScenarioArea.ScenarioSize)sizeIter+"LastIndex");
			}
			if(TestSettings.Get().trailerStage)
			{
				m_levelLists[numSizes-1]=SaveLoadLevelList.LoadLevelList(m_folderName+"/trailer/levelList");
				m_currentStage[numSizes-1]=0;
				m_indexArray[numSizes-1]=new List<int>();
				m_lastIndex[numSizes-1]=0;
				
			}
			else if(TestSettings.Get().initialState== TestSettings.InitialState.LogoStageFriends)
			{
				// Without the trailer stage there is no extra slot, so the logo list replaces the
				// fourth size's list.
				m_levelLists[numSizes-1]=SaveLoadLevelList.LoadLevelList(m_folderName+"/logo/levelList");
				m_currentStage[numSizes-1]=0;
				m_indexArray[numSizes-1]=new List<int>();
				m_lastIndex[numSizes-1]=0;
				
			}
		}
		
		public override void LoadLevel(int index, GameManagersSet gameManagerSet)
		{	
			ScenarioArea scenarioArea=Game.Get().GetScenarioArea();
			ScenarioArea.ScenarioSize scenarioSize=scenarioArea.scenarioSize;
			int sizeIndex=(int)scenarioSize;
			// Test stages always read the last slot of the list array.
			if(TestSettings.Get().trailerStage||TestSettings.Get().logoStageSmash||TestSettings.Get().logoStageFriends)
			{
				sizeIndex=m_levelLists.Length-1;
			}
			
			if(m_levelLists[sizeIndex]==null)
				return;
			
			
			// Clamped to the last valid entry, so stage-order values, which start at 1, cannot run
			// past the list.
			index=Mathf.Clamp(index, 0, m_levelLists[sizeIndex].Count-1);
			m_levelIndex=index;
			string levelName=m_levelLists[sizeIndex][m_levelIndex];
			m_levelIndex%=m_levelLists[sizeIndex].Count;
			// The size enum's name is the subfolder, e.g. folder/Medium/levelName.
			string completeName=m_folderName+"/"+(ScenarioArea.ScenarioSize)sizeIndex+"/"+levelName;
			if(TestSettings.Get().trailerStage)
			{
				completeName=m_folderName+"/trailer/"+levelName;
			}
			if(TestSettings.Get().logoStage)
			{
				completeName=m_folderName+"/logo/"+levelName;
			}
			
			LoadLevel(completeName, gameManagerSet);
		}
		
		public override void LoadNextLevel(GameManagersSet gameManagersSet)
		{
			ScenarioArea scenarioArea=Game.Get().GetScenarioArea();
			ScenarioArea.ScenarioSize scenarioSize=scenarioArea.scenarioSize;
			int sizeIndex=(int)scenarioSize;
			
			// Cleared on every call; only SetupProcedurallArena sets them again.
			scenarioArea.c_scenarioPlatforms.symmetricalOnX=false;
			scenarioArea.c_scenarioPlatforms.symmetricalOnY=false;

			int levelIndex;
			// A null order means the size had no level list; then only procedural arenas are
			// produced.
			if(m_indexArray[sizeIndex]!=null)
			{
				
				// When the order is used up the stage advances, is saved, and a new order is built
				// and read from position 0.
				if(m_lastIndex[sizeIndex]==m_indexArray[sizeIndex].Count)
				{
					Debug.Log(m_folderName+" "+scenarioSize+" stage "+m_currentStage[sizeIndex]+ " finished");
					m_currentStage[sizeIndex]++;
					PlayerPrefs.SetInt(m_folderName+scenarioSize+"Stage",m_currentStage[sizeIndex]);
					m_lastIndex[sizeIndex]=0;
					m_indexArray[sizeIndex]=GenerateStageArray(m_currentStage[sizeIndex], scenarioSize);
				}
				levelIndex=m_indexArray[sizeIndex][m_lastIndex[sizeIndex]++];
				// Saved after every pick so a restart resumes at the same position.
				PlayerPrefs.SetInt(m_folderName+(ScenarioArea.ScenarioSize)sizeIndex+"LastIndex",m_lastIndex[sizeIndex]);
			}
			else
			{
				levelIndex=UnityEngine.Random.Range(-1,-4);//Create a randomness x or/and y symmetry
			}

			// Negative entries encode symmetry: -1 X only, -2 Y only, -3 both, -4 none.
			switch(levelIndex)
			{
			case -1:SetupProcedurallArena(true,false);break;
			case -2:SetupProcedurallArena(false,true);break;
			case -3:SetupProcedurallArena(true,true);break;
			case -4:SetupProcedurallArena(false,false);break;
			default:LoadLevel(levelIndex, gameManagersSet);break;
			}
		}
		
		
		/// <summary>
		/// Builds one stage's play order. With 40 levels and m_stageSplit 4 (perStage 10): stage 0
		/// gives 1..10 in order; stage 1 starts with 11..20, then inserts the 10 values from
		/// OrderedIndexArray(10,1,11) at random positions and three -3 entries, since min is
		/// (int)(20*0.1)+1 = 3.
		/// </summary>
		List<int> GenerateStageArray(int stage, ScenarioArea.ScenarioSize size)
		{			
			int sizeIndex=(int)size;
			if(m_levelLists[sizeIndex]==null)
				return null;
			int maxPerStage=m_levelLists[sizeIndex].Count;
			int perStage=maxPerStage/m_stageSplit;
			
			int start=stage*perStage;
			int min=0;
			if(stage>=1)
			{
				min=(int)((start+perStage)*0.1f)+1;
			}
			int bonus=0;
			
			// bonus adds random symmetric arenas from stage 2 and bonus2 adds -4 arenas from stage
			// 3; each count is a tenth of start+perStage plus one.
			if(stage>=2)
			{
				bonus=(int)((start+perStage)*0.1f)+1;
			}
			int bonus2=0;
			if(stage>=3)
			{
				bonus2=(int)((start+perStage)*0.1f)+1;
			}
			
			// From stage m_stageSplit on no new levels are added: start becomes the full list
			// size, while min and the bonus counts were already computed from the earlier start
			// and perStage.
			if(stage>=m_stageSplit)
			{
				perStage=0;
				start=m_levelLists[sizeIndex].Count;
			}
			int totalAmmount=perStage+start+bonus+min+bonus2;
			
			List<int> ret=new List<int>(totalAmmount);
			
			//Start ammount that will be in position when randomizing
			for(int i=0;i<perStage;i++)
			{
				ret.Add(stage*perStage+i+1);
			}
			
			OrderedIndexArray iter=new OrderedIndexArray(start, 1, start+1);
			//All levels of the previous stages will be ordered and intertwined in the middle
			for(int i=0;i<start;i++)
			{
				// Integer Random.Range excludes its maximum, so while the list is non-empty an
				// insert never lands after its last element.
				int random=UnityEngine.Random.Range(0, ret.Count);
				ret.Insert(random, iter.GetNext());
			}
			
			for(int i=0;i<bonus;i++)
			{
				int random=UnityEngine.Random.Range(0, ret.Count);
				ret.Insert(random, UnityEngine.Random.Range(-1,-3));
			}
			
			for(int i=0;i<min;i++)
			{
				int random=UnityEngine.Random.Range(0, ret.Count);
				ret.Insert(random, -3);
			}
			for(int i=0;i<bonus2;i++)
			{
				int random=UnityEngine.Random.Range(0, ret.Count);
				ret.Insert(random, -4);
			}
			
			return ret;
		}
		
		public void SetupProcedurallArena(bool simetryX,bool simetryY)
		{
			ScenarioArea scenarioArea=Game.Get().GetScenarioArea();
			ScenarioArea.ScenarioSize scenarioSize=scenarioArea.scenarioSize;
			
			// UnloadLevel applies the default save's size, so the size read beforehand is applied
			// again below.
			LevelManager.Get().UnloadLevel(GameManagersSet.main);
			
			
			scenarioArea.DetermineNextSize(scenarioSize);
			
			// Density is drawn from the public min and max fields.
			scenarioArea.c_scenarioPlatforms.density=UnityEngine.Random.Range(minPlatfomDensitity,maxPlatfomDensitity);
			scenarioArea.c_scenarioPlatforms.symmetricalOnX=simetryX;
			scenarioArea.c_scenarioPlatforms.symmetricalOnY=simetryY;
			
		}
	}
}
