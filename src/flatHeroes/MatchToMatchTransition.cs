/*
 * Runs the between-match transition as a parallel list of actions. One branch waits 5 seconds,
 * then deactivates the stay scenario, runs the party meta mode's match setup, slides the scenario
 * area left over 0.8 seconds and starts the game. The other branch runs a PlacePlayersOnCenter
 * action. A hide-scores action is scheduled 7 seconds in. Create builds the single instance once,
 * and Get returns it. OnStart ranks active players by party score, highest first, and hands that
 * order to the centering action before the base class starts the branches.
 */
using System;
using System.Collections.Generic;
using lemon;
using UnityEngine;
using rewired = Rewired;

namespace flatHeroes
{

    public class MatchToMatchTransition : ActionParallelList
    {    
        /// <summary>
        /// Shared instance; assigned only by Create, so Get returns null until Create has run.
        /// </summary>
        static MatchToMatchTransition ms_instance = null;

        ActionList m_actionList;
        int m_numActivePlayers;
        /// <summary>
        /// Kept as a field so OnStart can give the sorted players to the same action the
        /// constructor queued.
        /// </summary>
        PlacePlayersOnCenter m_centerPlayer; 
        
        public MatchToMatchTransition()
        {
            int numPlayers = PlayerManager.numPlayers;
            m_centerPlayer = new PlacePlayersOnCenter();

            //This moves animated scenario
            ScenarioArea scen = Game.Get().GetScenarioArea();

            ActionList movingScenario = new ActionList();
            movingScenario.Add(new WaitAction(5f));
            movingScenario.Add(Game.Get().DeactivateStayScenario());
            movingScenario.Add(Game.partyMetaMode.GetSetupMatchAction());            
            // The target is three scenario widths along Vector3.left; for example, a width of 20
            // gives (-60, 0, 0), reached in 0.8 s with OutQuad easing.
            movingScenario.Add(new PositionInterpolation(scen.transform, (Vector3.left *scen.m_width * 3f),0.8f,Ease.OutQuad));
            movingScenario.Add(Game.Get().StartGame());
            ActionList movingPlayers = new ActionList();
            movingPlayers.Add(m_centerPlayer);

            // Both lists are branches of this parallel list, so the scenario sequence and the
            // player centering run at the same time.
            Add(movingScenario);
            Add(movingPlayers);

            AddWithDelay(new ExecuteAction(new HideScoresActivePlayers()),7f);
        }

        public static void Create()
        {
            // Later calls keep the first instance, so the constructor's action chain is built only
            // once.
            if( ms_instance == null )
            {
                ms_instance = new MatchToMatchTransition();
            }
    
        }

        public static MatchToMatchTransition Get()
        {
            return ms_instance;
        }

        protected override void OnStart()
        {
            // These steps come before base.OnStart so the centering action already has its player
            // order and post-animation when its branch begins.
            Game.Get().SetState(Game.State.Results);
            Game.Get().DeactivateStayScenario();          
            List<PlayerStats> players = PlayerManager.main.GenerateActivePlayersList();

            // Sorts in place with ComparePartyScores, so the player with the highest party score
            // comes first.
            players.Sort(ComparePartyScores);

            m_centerPlayer.OverrideActivePlayers(players);
            m_centerPlayer.postAnimation = PlacePlayersOnCenter.PostAnimation.UpdateScores;

            GameMetaMode.startMode = GameMetaMode.Startmode.ContinueFromMatchToMatchScore;
            
            base.OnStart();
        }

        /// <summary>
        /// Returns 1 when a scores lower, which puts b first and gives a descending order. For
        /// example, scores 3 and 5 return 1. Ties return 0, and List.Sort is unstable, so tied
        /// players can end up in either order.
        /// </summary>
        int ComparePartyScores(PlayerStats a, PlayerStats b)
        {
            float scoreA = Game.partyMetaMode.GetPlayerScore(a.GetPlayerIndex());
            float scoreB = Game.partyMetaMode.GetPlayerScore(b.GetPlayerIndex());

            // Comparison is inversed for descending order
            if (scoreA < scoreB)
            {
                return 1;
            }
            else if (scoreA > scoreB)
            {
                return -1;
            }
            else
            {
                // If equal
                return 0;
            }
        }

        /// <summary>
        /// Same descending order as ComparePartyScores, but reads scores from the game's
        /// leaderboard instead of the party meta mode.
        /// </summary>
        int CompareScores(PlayerStats a, PlayerStats b)
        {
            float scoreA = Game.Get().GetLeaderboard().GetPlayerScore(a.GetPlayerIndex());
            float scoreB = Game.Get().GetLeaderboard().GetPlayerScore(b.GetPlayerIndex());

            // Comparison is inversed for descending order
            if (scoreA < scoreB)
            {
                return 1;
            }
            else if (scoreA > scoreB)
            {
                return -1;
            }
            else
            {
                // If equal
                return 0;
            }
        }

        /// <summary>
        /// Ranks teams by the first member's initial score minus the team score. For example, 10 −
        /// 4 = 6 ranks above 10 − 7 = 3. An empty team compares equal to any team.
        /// </summary>
        int CompareTeamScores(GameMode.Team a, GameMode.Team b)
        {
            if (a.Count == 0 || b.Count == 0)
            {
                // Safeguard
                return 0;
            }

            float scoreA = GameMode.current.GetInitialScore(a[0]) - GameMode.current.GetTeamOfPlayerScore(a[0]);
            float scoreB = GameMode.current.GetInitialScore(b[0]) - GameMode.current.GetTeamOfPlayerScore(b[0]);

            // Comparison is inversed for descending order
            if (scoreA < scoreB)
            {
                return 1;
            }
            else if (scoreA > scoreB)
            {
                return -1;
            }
            else
            {
                // If equal
                return 0;
            }
        }
    }
}
