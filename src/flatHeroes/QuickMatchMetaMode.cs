/*
 * Builds each quick match from a shuffled deck of match variants. Each unlocked competitive mode
 * appears four times: plain, with AI, with teams, and with AI plus teams. SetupMatch takes the
 * next variant and sets the mode. It then trims or adds AI players and splits players into colored
 * teams. Finally it rolls a scenario size, loads the next level and hands over to the base class.
 * When the deck runs out it is rebuilt and reshuffled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using lemon;
using UnityEngine;

namespace flatHeroes
{
	
	//Manages the game modes and operation modes between games
	public class QuickMatchMetaMode : GameMetaMode
	{
		//matches generated locally per session
		GameMetaMode.MatchInfo[] m_matchesArray;
		/// <summary>
		/// Size of the current deck; m_currentMatch is the next index to hand out, and the two
		/// being equal means the deck is used up.
		/// </summary>
		int m_numGeneratedMatches;
		int m_currentMatch;
		
		public GameMode selectedMode;
		public LevelSchedulerParty partyScheduler;
		

		public float probabilityOf3TeamsWhenThereAre4players = .5f;
		public float probabilityOfBigScenarioWhenThereAre2Players;
		public float probabilityOfSmallScenarioWhenThereAre4Players = 0.05f;
		public float probabilityOfSmallScenarioWhenThereAre3Players = 0.1f;
		public float probabilityOfSmallScenarioWhenThereAre2Players = 0.2f;
		public float probabilityOfBigScenarioWhenThereAre4Players = 0.3f;
		public float probabilityOfBigScenarioWhenThereAre3Players = 0.1f;
		
		/// <summary>
		/// Both counters start at zero and equal, so the first GetNextMatchInfo call builds a deck.
		/// </summary>
		public QuickMatchMetaMode ()
		{
			m_currentMatch = m_numGeneratedMatches;
		}

		void GenerateMatchInfo ()
		{
			//to force to have all the game modes
			List<Game.Mode> allModes = GetCompetitiveUnlockedModes ();
			// Four variants per unlocked mode, filled block by block below; e.g. 3 modes give 12
			// matches.
			m_numGeneratedMatches =  allModes.Count*4;

			int numModes = allModes.Count;
			m_matchesArray = new MatchInfo[m_numGeneratedMatches];
			m_currentMatch = 0;
			int arrayIndex = 0;

			for (int i = 0; i < numModes; i++)
			{
				MatchInfo mathInfo = new MatchInfo();
				mathInfo.mode = allModes[i];
				m_matchesArray[arrayIndex++] = mathInfo;
			}
			for (int i = 0; i < numModes; i++)
			{
				MatchInfo mathInfo = new MatchInfo();
				mathInfo.mode = allModes[i];
				mathInfo.hasAI = true;
				m_matchesArray[arrayIndex++] = mathInfo;
			}

			for (int i = 0; i < numModes; i++)
			{
				MatchInfo mathInfo = new MatchInfo();
				mathInfo.mode = allModes[i];
				mathInfo.teams = true;
				m_matchesArray[arrayIndex++] = mathInfo;
			}
			for (int i = 0; i < numModes; i++)
			{
				MatchInfo mathInfo = new MatchInfo();
				mathInfo.mode = allModes[i];
				mathInfo.hasAI = true;
				mathInfo.teams = true;
				m_matchesArray[arrayIndex++] = mathInfo;
			}
			//Shuffle
			for (int i = 0, numInfo = m_matchesArray.Length; i < numInfo; i++)
			{
				// Swaps with a random slot from i to the end (the int Range excludes its max), a
				// Fisher-Yates shuffle that keeps each variant exactly once in the deck.
				int shufflePos = UnityEngine.Random.Range(i, m_matchesArray.Length);
				MatchInfo temp = m_matchesArray[i];
				m_matchesArray[i] = m_matchesArray[shufflePos];
				m_matchesArray[shufflePos] = temp;
			}
		}

		GameMetaMode.MatchInfo GetNextMatchInfo()
		{
			// Rebuilds only when exhausted, so every variant in a deck is played before a new
			// shuffled deck begins.
			if (m_currentMatch == m_numGeneratedMatches)
			{
				GenerateMatchInfo();
			}
			
			MatchInfo selectedInfo = m_matchesArray[m_currentMatch++]; 

			return selectedInfo;
		}

		public override void SetupMatch()
		{
			MatchInfo matchInfo = GetNextMatchInfo();
			Game.Get().SetMode(matchInfo.mode);
			GameMode.current.ResetTeams();

			
			List<PlayerStats> allActivePlayers = GetActivePlayers();
			// Counts only human players; AI players already in the active list are handled after
			// the AI quota is set.
			int numActivePlayers = 0;
			//calculate the number of human players
			for (int i = 0; i < allActivePlayers.Count; i++)
			{
				if (!allActivePlayers[i].c_playerController.IsAI())
				{
					numActivePlayers++;
				}
			}
			//calculate the number of inactive players
			int numInactivePlayers = PlayerManager.main.numPlayers2 - numActivePlayers;
			// A lone human always gets one AI. If the match asks for AI, or nothing has been
			// played yet, extra AI is drawn from 1 up to numInactivePlayers - numAIPos. E.g. 1
			// human with numPlayers2 of 4 gives 3 inactive and a base of 1, and Range(1,3) adds 1
			// or 2, for 2 or 3 AI.
			int numAIPos = numActivePlayers == 1 ? 1 : 0;
			if ((matchInfo.hasAI  || m_numTimesPlayed == 0) && numInactivePlayers > 0)
			{
				//let free space always
				numAIPos = numAIPos + UnityEngine.Random.Range(1, numInactivePlayers + 1 - numAIPos);
			}
			// Kept for the log, because numAIPos is counted down below.
			int numAI = numAIPos;
			
			//add AI
			for (int i = 0; i < allActivePlayers.Count; i++)
			{
				// AI players already active fill the quota first, and surplus ones are dropped
				// from this match's list; i-- rechecks the element shifted into slot i. Whatever
				// is left in numAIPos is the number of new AI to bring in.
				if (allActivePlayers[i].c_playerController.IsAI())
				{
					if (numAIPos > 0)
					{
						numAIPos--;
					}
					else
					{
						allActivePlayers.RemoveAt(i--);
					}
				}
			}
			
			//Generate inactive players (if they are not already generated)
			List<PlayerStats> allInactivePlayers = GameMetaMode.useOverridedPlayers ? GenerateInactivePlayers(GameMetaMode.m_overrideActivePlayers, PlayerManager.main) : PlayerManager.main.inactivePlayers;
			//activate AI
			for (int i = 0; i < numAIPos; i++)
			{
				// The inactive list is the complement of the override list when overrides are on,
				// otherwise the player manager's list. Its first numAIPos entries become AI with
				// palette rotation and join the match.
				PlayerStats playerStats = allInactivePlayers[i];
				playerStats.SetAI();
				playerStats.allowPaletteRotate = true;
				allActivePlayers.Add(playerStats);
			}

			//Generate teams
			if (matchInfo.teams && allActivePlayers.Count > 2)
			{
				// Teams only apply with more than two players; four or more may get a third team
				// by chance.
				int numTeams = 2;
				//add third team in FFA
				if (allActivePlayers.Count > 3)
				{
					numTeams = ChoseOption(probabilityOf3TeamsWhenThereAre4players) ? 3 : 2;
				}
				// teamsIndices.array[i] is compared across players to group teammates for
				// coloring, while SetTeam later receives teamsIndices.GetNext().
				RandomIndexArray teamsIndices = new RandomIndexArray(allActivePlayers.Count, numTeams);
				
				Color[] teamsColors = new Color[allActivePlayers.Count];
				// The palette background marks a player whose team color is not chosen yet, so
				// players already colored as part of an earlier teammate's group are skipped.
				Color emptyColor = StyleManager.currentPalette.background;
				for (int i = 0, numColors = teamsColors.Length; i < numColors; i++)
				{
					teamsColors[i] = emptyColor;
				}
				for (int i = 0; i < allActivePlayers.Count; i++)
				{
					if (teamsColors[i] != emptyColor)
						continue;
					int thisColorIndex = teamsIndices.array[i];
					
					// Counts i plus every later player with the same index; sameColorIndex ends at
					// the last such player.
					int selfSameColorCount = 1;
					int sameColorIndex = -1;
					int firstColor = allActivePlayers[i].GetPlayerIndex();
					//paint the rest of the player the same color
					for (int j = i+1; j < allActivePlayers.Count; j++)
					{
						if (teamsIndices.array[j] == thisColorIndex)
						{
							sameColorIndex = j;
							selfSameColorCount++;
						}
					}
					
					// A solo team keeps its own player color.
					if (selfSameColorCount == 1 )
					{
						teamsColors[i] = StyleManager.currentPalette.players[firstColor];
						continue;
					}
					else if (selfSameColorCount == 2)
					{
						// A pair swaps colors: i takes its partner's player color and the partner
						// takes i's, e.g. players 0 and 2 show colors 2 and 0.
						int secondColor = allActivePlayers[sameColorIndex].GetPlayerIndex();
						teamsColors[i] = StyleManager.currentPalette.players[secondColor];
						teamsColors[sameColorIndex] =  StyleManager.currentPalette.players[firstColor];
						continue;
					}
					else
					{
						//check if is better to paint them in the main 'special' color 
						for (int j = i+1; j < allActivePlayers.Count; j++)
						{
							// Three or more teammates all get the palette's special color.
							if (teamsIndices.array[j] == thisColorIndex)
							{
								teamsColors[i] = StyleManager.currentPalette.special;
								teamsColors[j] = StyleManager.currentPalette.special;
								continue;
							}
						}
					}
				}
				
				for (int i = 0; i < allActivePlayers.Count; i++)
				{
					allActivePlayers[i].SetTeam(teamsIndices.GetNext(), teamsColors[i]);
				}
			}
			
			
			if (centerAction != null)
			{
				// The pending center action gets this match's player list once and is cleared, so
				// a later match does not push to it again.
				centerAction.PushUpdate(allActivePlayers);
			}
			centerAction = null;

			bool onlyOneModeInArray = matchInfo.mode == Game.Mode.DeathMatch;
			
			// Deathmatch sizes sit one step lower: default 1, big 2 and small 0, instead of 2, 3
			// and 1.
			ScenarioArea.ScenarioSize scenarioSize = (ScenarioArea.ScenarioSize) (onlyOneModeInArray ? 1 : 2);
			ScenarioArea.ScenarioSize bigAreaSize  = (ScenarioArea.ScenarioSize) (onlyOneModeInArray ? 2 : 3);
			ScenarioArea.ScenarioSize smallAreaSize = (ScenarioArea.ScenarioSize) (onlyOneModeInArray ? 0 : 1);
			
			switch (allActivePlayers.Count)
			{
				// With two players big is rolled first and small only if big fails; three and four
				// players roll small first. Any other count keeps the default size.
				case 2:
					if (ChoseOption(probabilityOfBigScenarioWhenThereAre2Players))
					{
						scenarioSize = bigAreaSize;
					}
					else if (ChoseOption(probabilityOfSmallScenarioWhenThereAre2Players))
					{
						scenarioSize = smallAreaSize;
					}
					break;
				case 3:
					if (ChoseOption(probabilityOfSmallScenarioWhenThereAre3Players))
					{
						scenarioSize = smallAreaSize;
					}
					else if (ChoseOption(probabilityOfBigScenarioWhenThereAre3Players))
					{
						scenarioSize = bigAreaSize;
					}
					break;	
				
				case 4:
					if (ChoseOption(probabilityOfSmallScenarioWhenThereAre4Players))
					{
						scenarioSize = smallAreaSize;
					}
					else if (ChoseOption(probabilityOfBigScenarioWhenThereAre4Players))
					{
						scenarioSize = bigAreaSize;
					}
					break;
			}
			
			// The size must be set before the level scheduler loads the next level.
			Game.Get().GetScenarioArea().DetermineNextSize(scenarioSize);
			
			GameMode.current.levelScheduler.LoadNextLevel(GameManagersSet.main);

			Debug.Log("Match Generated: mode: " +  matchInfo.mode + " scenario size: " + scenarioSize +" num AI:  " + numAI +" teams: " + matchInfo.teams );
			
			// Runs last, after mode, players, teams and level are prepared.
			base.SetupMatch();
		}
		
		public List<PlayerStats> GenerateInactivePlayers(List<PlayerStats> activePlayers, PlayerManager manager)
		{
			// Returns every player of manager.allPlayers that is not reference-equal to an entry
			// of activePlayers, in allPlayers order.
			List<PlayerStats> inactive = new List<PlayerStats>(manager.numPlayers2);
			PlayerStats[] allPlayers = manager.allPlayers;
			for (int i = 0; i < allPlayers.Length; i++)
			{
				bool isActive = false;
				for (int j = 0; j < activePlayers.Count; j++)
				{
					isActive |= allPlayers[i] == activePlayers[j];
				}
				if (!isActive)
				{
					inactive.Add(allPlayers[i]);
				}
			}
			return inactive;
		}
		
		public override float GetMaxScore()
		{
			List<PlayerStats> players = PlayerManager.main.activePlayers;
			float maxScore = 0f;
			for (int i = 0; i < players.Count; i++)
			{
				// Largest initial score minus team score among active players; e.g. initial 10 and
				// team score 3 give 7. Negative gaps never beat the starting 0.
				maxScore = Mathf.Max(GameMode.current.GetInitialScore(players[i]) - GameMode.current.GetTeamOfPlayerScore(players[i]), maxScore);
			}
			if (maxScore == 0f)
				maxScore = 1f;  //to avoid a potential 0 division
			return maxScore;
		}
	
		public override string GetRestartText()
		{
			return LocalizationManager.Get().GetTranslatedText(LocalizationManager.FlatHeroesText.Rematch).stringText;
		}
		
		/// <summary>
		/// SetupMatch decides AI and teams on its own per match, while these report false.
		/// </summary>
		public override bool AllowsAI()
		{
			return false;
		}
		
		public override bool AllowsTeams()
		{
			return false;
		}
		
		/// <summary>
		/// The deck regenerates endlessly, so another match is always available.
		/// </summary>
		public override bool IsThereMoreMatches()
		{
			return true;
		}
		
		public override int GetMinNumberOfPlayers()
		{
			return 1;
		}
	
		/// <summary>
		/// Score queries forward to the current game mode.
		/// </summary>
		public override float GetInitialScore(PlayerStats playerStats)
		{
			return GameMode.current.GetInitialScore(playerStats);
		}
		
		public override float GetTeamOfPlayerScore(PlayerStats playerStats)
		{
			return GameMode.current.GetTeamOfPlayerScore(playerStats);
		}
		
		public override float GetPlayerIndividualScore(PlayerStats playerStats)
		{
			return GameMode.current.GetPlayerIndividualScore(playerStats);
		}
		
		public override bool IsCompetitive()
		{
			return true;
		}
	}
}
