/*
 * Plays the levels named in one folder's levelList in order, wrapping back to the first after the
 * last. GetLevelName writes m_levelIndex as a side effect, so the order of calls in LoadLevel
 * decides which index is kept.
 */
using UnityEngine;

namespace flatHeroes
{
	public class LevelSchedulerList: LevelScheduler
	{
		
		private LevelListSave m_levelList;
		string m_folder;
		public LevelSchedulerList(GameMode gameMode, string folder):base(gameMode)
		{
			m_folder=folder;
			m_levelList=SaveLoadLevelList.LoadLevelList(m_folder+"/levelList");
			m_numLevels=m_levelList.Count;
		}
		
		public override void LoadNextLevel(GameManagersSet gameManagersSet)
		{
			m_levelIndex++;
			LoadLevel(m_levelIndex, gameManagersSet);
		}
		
		public override void LoadExpectedLevel(GameManagersSet gameManagersSet)
		{
			LoadExpectedLevel(m_folder+"/"+GetLevelName(m_levelIndex+1), gameManagersSet);
		}
		
		public override void LoadLevel(int index, GameManagersSet gameManagerSet)
		{
			base.LoadLevel(index, gameManagerSet);
			// The base call has already loaded index+1 as expected and left m_levelIndex there;
			// this call sets it back. With 5 levels and index 4: the expected name is entry 0, the
			// current is entry 4, and m_levelIndex ends at 4.
			LoadLevel(m_folder+"/"+GetLevelName(index), gameManagerSet);
		}
		
		public override void LoadExpectedLevel(int index, GameManagersSet gameManagerSet)
		{
			LoadExpectedLevel(m_folder+"/"+GetLevelName(index), gameManagerSet);
		}
		
		public string GetLevelName(int index)
		{
			// Clamp then modulo: with 5 levels, index 5 becomes 0 and index -1 becomes 0. The list
			// must not be empty, or the modulo throws DivideByZeroException.
			index=Mathf.Clamp(index, 0, m_levelList.Count);
			m_levelIndex=index;
			m_levelIndex%=m_levelList.Count;
			return m_levelList[m_levelIndex];
		}
	}
}
