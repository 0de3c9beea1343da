/*
 * Runs a party as a sequence of rounds, each a game mode rather than a level file. GenerateList
 * must be called before LoadNextLevel; each later call picks the next mode, sets the arena size
 * for it and switches the game to it.
 */
using UnityEngine;
using lemon;
using System.Collections.Generic;

namespace flatHeroes
{
	public class LevelSchedulerParty: LevelScheduler
	{
		Game.Mode[]	m_gameList;
		string		m_oneLevelName;
				
		ArenaSize	m_arenaSize;
		
		public LevelSchedulerParty(GameMode gameMode):base(gameMode)
		{
			
			m_numLevels=1;
		}
	
	public void GenerateList(int numRounds, int numPlayers)
	{
			m_levelIndex=0;		
		m_numLevels=numRounds;
		List<Game.Mode> availableGames=new List<Game.Mode>();
		availableGames.Add(Game.Mode.DeathMatch);
		availableGames.Add(Game.Mode.Catch);
		availableGames.Add(Game.Mode.Zones);
		availableGames.Add(Game.Mode.Runner);        
		
		m_gameList=new Game.Mode[numRounds];
		for(int i=0;i<numRounds;i++)
		{
			// Modes repeat in a fixed cycle: 6 rounds give DeathMatch, Catch, Zones, Runner,
			// DeathMatch, Catch.
			m_gameList[i]=availableGames[i%availableGames.Count];
		}
		
		m_arenaSize=ArenaSize.Small;
		
	}
	
	public override void LoadNextLevel(GameManagersSet gameManagersSet)
	{
		// Reads the current round, then advances; a call beyond numRounds throws
		// IndexOutOfRangeException.
		Game.Mode nextMode=m_gameList[m_levelIndex++];
		ScenarioArea.ScenarioSize scenarioSize=MatchSetup.GetScenarioSize(m_arenaSize, nextMode);
		// The size is decided before SetMode switches the game to the new mode.
		Game.Get().GetScenarioArea().DetermineNextSize(scenarioSize);
		Game.Get().SetMode(nextMode);
	}


}

}
