/*
 * Base for modes that run a series of matches. Subclasses answer abstract queries about scores,
 * AI, teams and whether more matches remain, and the base exposes these as read-only properties. A
 * single reusable action calls SetupMatch. The active players come either from PlayerManager or
 * from a static override list. OverrideActivePlayers fills that list and turns the override on,
 * and the next SetupMatch turns it off. startMode, current and the override list are static, so
 * every instance shares them.
 */
using UnityEngine;
using System.Collections.Generic;
using lemon;

namespace flatHeroes
{
	public abstract class GameMetaMode
	{
        public enum Startmode
        {
            StartSession,
            RestartFromPause,
            RestartFromScoreScreen,
            ContinueFromMatchToMatchScore,
        }

        protected class MatchInfo
        {
            public Game.Mode mode;
            /// <summary>
            /// Fields start at -1, null or the Count member. Those values lie outside each field's
            /// normal range.
            /// </summary>
            public int levelIndex = -1;
            public string levelName = null;
            public ScenarioArea.ScenarioSize arenaSize = ScenarioArea.ScenarioSize.Count;
            public int numPlayers = -1;
            public bool hasAI = false;
            public ModifierType modifier = ModifierType.Count;
            public bool teams = false;
            public float overrideGoalScore = -1.0f;
        }

        public static Startmode startMode = GameMetaMode.Startmode.StartSession;

		public static GameMetaMode current = null;
		
		public static PlacePlayersOnCenter centerAction = null;
		/// <summary>
		/// Created once in the constructor, so GetSetupMatchAction returns the same action object
		/// on every call.
		/// </summary>
		private lemon.Action m_setupMatchAction = null;
		
		protected int m_numTimesPlayed = 0;
		
        protected static List<PlayerStats> m_overrideActivePlayers = null;
        protected static bool useOverridedPlayers = false;

		public abstract float GetMaxScore();
		public abstract string GetRestartText();
		public abstract bool AllowsAI();
		public abstract bool AllowsTeams();
       
		public abstract bool IsThereMoreMatches();
		public abstract float GetInitialScore(PlayerStats playerStats);
		public abstract float GetTeamOfPlayerScore(PlayerStats playerStats);
		public abstract float GetPlayerIndividualScore(PlayerStats playerStats);
		public abstract int GetMinNumberOfPlayers();

		public abstract bool IsCompetitive();

        public GameMetaMode()
        {
            // The list is static, so it is created once and shared by every meta mode, keeping
            // any earlier override.
            m_setupMatchAction = new DelegateAction(SetupMatch);
            if (m_overrideActivePlayers == null)
            {
                m_overrideActivePlayers = new List<PlayerStats>(PlayerManager.main.numPlayers2);
            }
        }
    
		public bool allowsAI
		{
			get{ return AllowsAI();}
		}
		
		public bool allowsTeams
		{
			get{ return AllowsTeams();}
		}

		public bool isThereMoreMatches
		{
			get{ return IsThereMoreMatches();}
		}

        public bool quickTransitionBetweenMatches
        {
            get { return QuickTransitionBetweenMatches(); }
        }

		public int minNumPlayers
		{
			get{ return GetMinNumberOfPlayers();}
		}
		
		public bool isCompetitive
		{
			get{ return IsCompetitive();}
		}
		
	    public virtual void SetupMatch()
        {
			// Counts matches played and drops any player override, so an override lasts only until
			// the next match setup. Subclass overrides need to call base to keep this.
			m_numTimesPlayed++;
            useOverridedPlayers = false;
		}

        public virtual bool QuickTransitionBetweenMatches()
        {
            return false;
        }
		
		public lemon.Action GetSetupMatchAction()
        {
			return m_setupMatchAction;
		}
		
		protected List<Game.Mode> GetCompetitiveUnlockedModes()
        {
			List<Game.Mode> unlockedModes = new List<Game.Mode>(8);
			// Assumes Game.modes[i] describes the enum value i for the first 8 modes. Only modes
			// that are both competitive and unlocked are added.
			for(int i= 0; i < 8; ++i)
            {
                Game.Mode mode = (Game.Mode)i;
                if (Game.modes[i].isCompetitive && UnlockableManager.Get().IsModeUnlocked(mode))
                {
                    unlockedModes.Add(mode);
				}
			}
			
			return unlockedModes;
		}

        public static void OverrideActivePlayers(List<PlayerStats> activePlayers)
        {
            useOverridedPlayers = true;
            // The caller's players are copied into the shared list rather than keeping the
            // caller's list, so later edits to the argument have no effect.
            m_overrideActivePlayers.Clear();
            for (int i = 0; i < activePlayers.Count; ++i)
            {
                m_overrideActivePlayers.Add(activePlayers[i]);
            }
        }

        protected bool ChoseOption(float probability)
        {
            // Random.value lies between 0 and 1, so 0.25 passes about a quarter of the time and 0
            // or less never passes.
            return
                Random.value < probability;
        }

        protected List<PlayerStats> GetActivePlayers()
        {
            // While the override is on, this returns the shared static list itself, so a caller
            // that modifies it changes the override too.
            return useOverridedPlayers ? m_overrideActivePlayers : PlayerManager.main.GenerateActivePlayersList();
        }
	}
}
