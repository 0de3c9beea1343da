/*
 * Collects the player's match choices and turns them into game state when Apply runs. Every setter
 * marks the setup modified, and Apply does nothing unless something changed since the last Apply.
 * Count values in the enums mean no choice was made.
 */
using System;
using lemon;
using UnityEngine;

namespace flatHeroes
{
	public class MatchSetup
	{
		
		Game.MetaMode 					m_metaMode=Game.MetaMode.Count; 
		Game.Mode 						m_mode=Game.Mode.Count;
		
		int       						m_numRounds;
		int 							m_levelIndex;
		
		int 							m_numPlayers;
		
		ArenaSize    					m_arenaSize=ArenaSize.Count;
		
		bool							m_modified;
		
		public Game.MetaMode metaMode
		{
			get{return m_metaMode;}
			set{m_metaMode=value;m_modified=true;}
		}
		public Game.Mode mode
		{
			get{return m_mode;}
			set{m_mode=value;m_modified=true;}
		}
		public int numRounds
		{
			get{return m_numRounds;}
			set{m_numRounds=value;m_modified=true;}
		}
		public int levelIndex
		{
			get{return m_levelIndex;}
			set{m_levelIndex=value;m_modified=true;}
		}
		public int numPlayers
		{
			get{return m_numPlayers;}
			set{m_numPlayers=value;m_modified=true;}
		}
		public ArenaSize arenaSize
		{
			get{return m_arenaSize;}
			set{m_arenaSize=value;m_modified=true;}
		}
		
		public void Reset()
		{
			// Goes through the setters, so Reset itself marks the setup modified; rounds and
			// player count are kept.
			mode=Game.Mode.Count;
			metaMode=Game.MetaMode.Count;
			levelIndex=0;
			arenaSize=ArenaSize.Count;
		}
		public void Apply()
		{
			if(!m_modified)
			{
				return;
			}
			// Only the game's meta mode is changed here; m_metaMode stays Count, so the switch
			// below matches no case and no level is loaded.
			if(metaMode==Game.MetaMode.Count)
			{
				// The meta mode falls back to Transparent when none was set.
				Game.Get().SetMetaMode(Game.MetaMode.Transparent);
			}
			if(mode==Game.Mode.Count&&metaMode==Game.MetaMode.Count)
			{
				Debug.LogError("Mode not set correctly before math start");
			}
						
			if(metaMode!=Game.MetaMode.Count)
			{
				Game.Get().SetMetaMode(metaMode);
			}
			// Each applied setup starts a new session through the current meta mode before any
			// level loads.
			GameMetaMode.startMode=GameMetaMode.Startmode.StartSession;
			GameMetaMode.current.SetupMatch();
			
			switch(m_metaMode)
			{
			case Game.MetaMode.Party:
			break;
			case Game.MetaMode.Transparent:
				Game.Get().SetMode(mode);
				if(mode==Game.Mode.Count)
				{
					Debug.LogError("Mode not set correctly before math start");
				}
				// Without an arena size the scenario keeps its previously chosen size.
				if(arenaSize!=ArenaSize.Count)
				{
					ScenarioArea.ScenarioSize scenarioSize=GetScenarioSize(arenaSize, mode);
					
					Game.Get().GetScenarioArea().DetermineNextSize(scenarioSize);
				}
		
				// A non-zero level index, or the survival demo distribution, loads that index;
				// otherwise the scheduler picks its next level.
				if(levelIndex!=0 || Publishing.Get().distribution==Publishing.Distribution.SurvivalDemo)
				{
					GameMode.current.levelScheduler.LoadLevel(levelIndex, GameManagersSet.main);	
				}
				else
				{
					GameMode.current.levelScheduler.LoadNextLevel(GameManagersSet.main);	
				}
				
			break;
			case Game.MetaMode.QuickMatch:
			break;		
			}
			// Cleared only after a full run, so a repeated Apply without changes is skipped.
			m_modified=false;
		}
		
		/// <summary>
		/// DeathMatch maps arena size one to one; Zones, Runner and Catch use one size larger (Big
		/// becomes Huge); Challenges and Coop always use Small. Any unmatched pair, such as
		/// ArenaSize.Count or an unlisted mode, falls through to Medium, and unlisted modes also
		/// log an error.
		/// </summary>
		public static ScenarioArea.ScenarioSize GetScenarioSize(ArenaSize arenaSize, Game.Mode mode)
		{
			switch(mode)
			{
			case Game.Mode.DeathMatch:
				switch(arenaSize)
				{
				case ArenaSize.Small:
					return  ScenarioArea.ScenarioSize.Small;
				
				case ArenaSize.Medium:
					return  ScenarioArea.ScenarioSize.Medium;
				
				case ArenaSize.Big:
					return  ScenarioArea.ScenarioSize.Big;

				}		
				break;
			case Game.Mode.Zones:
			case Game.Mode.Runner:
			case Game.Mode.Catch:
				switch(arenaSize)
				{
				case ArenaSize.Small:
					return  ScenarioArea.ScenarioSize.Medium;
				
				case ArenaSize.Medium:
					return  ScenarioArea.ScenarioSize.Big;
				
				case ArenaSize.Big:
					return  ScenarioArea.ScenarioSize.Huge;
				}		
				break;
			case Game.Mode.Challenges:
			case Game.Mode.Coop:
				return  ScenarioArea.ScenarioSize.Small;
			default:
				Debug.LogError("Not contempled mode: "+mode+" asking for scenario size ");
				break;
			}
			return  ScenarioArea.ScenarioSize.Medium;
		}
		
	}
}
