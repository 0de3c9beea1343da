/*
 * Defines a meta mode that adds no rules of its own. Each query is answered by the current
 * GameMode, another match is always reported as available, and SetupMatch does nothing.
 */
using System.Collections.Generic;
using UnityEngine;

namespace flatHeroes
{
    public class TransparentMetaMode : GameMetaMode
    {
        public TransparentMetaMode()
        {
        }

        public override void SetupMatch()
        {
        }

        public override string GetRestartText()
        {
            return GameMode.current.GetRestartText();
        }

        public override bool AllowsAI()
        {
            return GameMode.current.allowsAI;
        }

        public override bool AllowsTeams()
        {
            return GameMode.current.allowsTeams;
        }

        /// <summary>
        /// Always true, so this meta mode always reports another match as available.
        /// </summary>
        public override bool IsThereMoreMatches()
        {
            return true;
        }

        public override int GetMinNumberOfPlayers()
        {
            return GameMode.current.GetMinNumPlayers();
        }

        public override bool QuickTransitionBetweenMatches()
        {
            return false;
        }

        /// <summary>
        /// Finds the largest gap among active players between a player's initial score and their
        /// team's score, for example 10 and 4 giving 6. It starts from 0, so negative gaps count as
        /// 0. If no gap is positive, including when no players are active, it returns 1 instead of
        /// 0.
        /// </summary>
        public override float GetMaxScore()
        {
            List<PlayerStats> playerStatsList = PlayerManager.main.activePlayers;
            float maxScore = 0;
            for (int i = 0; i < playerStatsList.Count; ++i)
            {
                maxScore = Mathf.Max(GameMode.current.GetInitialScore(playerStatsList[i]) - GameMode.current.GetTeamOfPlayerScore(playerStatsList[i]), maxScore);
            }
            if (maxScore == 0)
            {
                maxScore = 1;
            }
            return maxScore;
        }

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
            return GameMode.current.isCompetitive;
        }
    }
}
