/*
 * Runs a party session as a fixed number of rounds with shuffled competitive modes, then may add
 * one sudden-death match. SetupMatch asks GetNextMatchInfo for the next round, and
 * GetNextMatchInfo rebuilds the round list and clears scores when a session starts or restarts.
 * Once every round has been handed out, SetupMatch loads a random preset sudden-death match if the
 * top two leaderboard scores are close. LoadMatch turns a MatchInfo into the game mode, modifier,
 * arena size, goal score and level. Per-player points in m_playerScores feed the score getters,
 * which count down from numRounds.
 */
using System.Collections.Generic;
using UnityEngine;

namespace flatHeroes
{
    public class PartyMetaMode : GameMetaMode
    {
        /// <summary>
        /// One entry per round, filled by GenerateMatchInfo and read in order through
        /// m_currentMatch.
        /// </summary>
        private MatchInfo[] m_matchesArray;
        private List<MatchInfo> m_suddenDeathMatches;
        /// <summary>
        /// Index of the last sudden-death match picked, or -1 before any pick, so a replay from
        /// pause can load it again.
        /// </summary>
        private int m_previousSuddenMatchIndex;
        public int numRounds = 5;
        public float probabilityOf3TeamsWhenThereAre4players = 0.5f;
        public GameMode selectedMode;
        public LevelSchedulerParty partyScheduler;
        public float probabilityOfSmallScenarioWhenThereAre4Players = 0.05f;
        public float probabilityOfSmallScenarioWhenThereAre3Players = 0.1f;
        public float probabilityOfSmallScenarioWhenThereAre2Players = 0.2f;
        public float probabilityOfBigScenarioWhenThereAre4Players = 0.3f;
        public float probabilityOfBigScenarioWhenThereAre3Players = 0.1f;
        /// <summary>
        /// Has no initializer, so it is 0 and the two-player big-arena branch in LoadMatch is not
        /// taken unless it is assigned.
        /// </summary>
        public float probabilityOfBigScenarioWhenThereAre2Players;
        /// <summary>
        /// Index of the next round to hand out, which is also the number of rounds started so far.
        /// </summary>
        private int m_currentMatch;
        private bool m_suddenDeathStarted;

        private int[] m_playerScores;
       
        public PartyMetaMode()
        {
            // One point counter per player slot, sized from numPlayers2, so indexes run from 0 to
            // numPlayers2 - 1.
            m_playerScores = new int[PlayerManager.main.numPlayers2];
            GenerateSuddenDeathMatches();
        }

        private void GenerateMatchInfo()
        {
            List<Game.Mode> modeList = GetCompetitiveUnlockedModes();
            int modeCount = modeList.Count;

            m_matchesArray = new MatchInfo[numRounds];
            m_currentMatch = 0;
            int matchToGenerate = 0;
            m_suddenDeathStarted = false;

            Game.Mode modeOfPreviousRound = Game.Mode.Count;
            // The outer loop adds no rounds itself; it repeats whole passes over a freshly
            // shuffled mode list until numRounds entries are filled. With 3 modes and 5 rounds,
            // the first pass fills rounds 0 to 2 and a second shuffle fills rounds 3 and 4.
            for (int i = 0; i < numRounds; ) //random-shuffle.
            {
                for (int j = 0; j < modeCount; j++) //randomize modes
                {
                    int k = Random.Range(0, modeCount);
                    Game.Mode t = modeList[j]; modeList[j] = modeList[k]; modeList[k] = t;
                }

                // If the shuffled list begins with the mode that began the previous pass, that
                // mode is swapped to the end of the list.
                if (modeList[0] == modeOfPreviousRound) // avoid repeat a round's mode.
                {
                    modeList[0] = modeList[modeCount - 1];
                    modeList[modeCount - 1] = modeOfPreviousRound;
                }
                modeOfPreviousRound = modeList[0];

                // Each pass takes modes in shuffled order and stops early once numRounds is
                // reached, so the last pass may use only some of the modes.
                for (int j = 0; j < modeCount && i < numRounds; j++)
                {
                    i++;
                    MatchInfo matchInfo = new MatchInfo();
                    matchInfo.mode = modeList[j];
                    m_matchesArray[matchToGenerate++] = matchInfo;
                }
            }

            // Scores are cleared here, so every fresh session or restart from the score screen
            // starts at zero points.
            for (int i = 0; i < PlayerManager.main.numPlayers2; i++)
            {
                m_playerScores[i] = 0;
            }
        }

        MatchInfo GetNextMatchInfo()
        {
            // startMode decides whether to build a new session, move to the next round, or replay
            // the current one.
            switch (startMode)
            {
                case Startmode.StartSession:
                case Startmode.RestartFromScoreScreen:

                    // Regenerating sets m_currentMatch back to 0, so this returns round 0 and
                    // leaves the counter at 1.
                    GenerateMatchInfo();

                    if (m_currentMatch >= numRounds)
                        return null;

                    // Returns null once all rounds are used, which tells SetupMatch to check for
                    // sudden death.
                    return m_matchesArray[m_currentMatch++];

                case Startmode.ContinueFromMatchToMatchScore:
                    if (m_currentMatch >= numRounds)
                        return null;

                    return m_matchesArray[m_currentMatch++];

                case Startmode.RestartFromPause:
                    if (m_suddenDeathStarted)
                        return m_suddenDeathMatches[m_previousSuddenMatchIndex];
                    // m_currentMatch already points past the round being played, so subtracting 1
                    // replays that round. The clamp keeps the index at 0 before any round has been
                    // handed out.
                    return m_matchesArray[Mathf.Max(0, m_currentMatch - 1)];

                default:
                    Debug.LogError("Unknown MetaMode.StartMode");
                    return m_matchesArray[0];
            }
        }

        MatchInfo GetRandomSuddenMatch()
        {
            int index = Random.Range(0, m_suddenDeathMatches.Count);
            // Avoids the same sudden-death match twice in a row by stepping to the next index.
            // With 8 entries and a previous index of 7, a roll of 7 wraps to 0. The starting value
            // of -1 never matches, so the first roll is kept.
            if (index == m_previousSuddenMatchIndex)
                index = (index + 1) % m_suddenDeathMatches.Count;
            m_previousSuddenMatchIndex = index;
            return m_suddenDeathMatches[index];
        }

        public override void SetupMatch()
        {
            // A normal round takes priority, and sudden death is only considered when no round is
            // left.
            MatchInfo matchInfo = GetNextMatchInfo();
            if (matchInfo != null)
            {
                LoadMatch(matchInfo);
            }
            else if (IsItTimeForSuddenDeath())
            {
                m_suddenDeathStarted = true;
                LoadMatch(GetRandomSuddenMatch());
            }
            else
            {
                Debug.LogError("Trying to continue a finished session");
            }

            // Runs in all three branches, including the error case.
            base.SetupMatch();
        }

        private void LoadMatch(MatchInfo match)
        {
            Game.Get().SetMode(match.mode);

            // ModifierType.Count means no modifier, so pinModifier is left as it is.
            if (match.modifier != ModifierType.Count)
                GameMode.current.pinModifier = match.modifier;

            ScenarioArea.ScenarioSize arenaSize = match.arenaSize;
            // ScenarioSize.Count means the match gives no arena size, so one is picked from the
            // player count. DeathMatch uses Medium by default with Small or Big as options. Other
            // modes use Big with Medium or Huge.
            if (arenaSize == ScenarioArea.ScenarioSize.Count)
            {
                bool forBattles = match.mode == Game.Mode.DeathMatch;
                arenaSize = forBattles ? ScenarioArea.ScenarioSize.Medium : ScenarioArea.ScenarioSize.Big;
                ScenarioArea.ScenarioSize bigSize = forBattles ? ScenarioArea.ScenarioSize.Big : ScenarioArea.ScenarioSize.Huge;
                ScenarioArea.ScenarioSize smallSize = forBattles ? ScenarioArea.ScenarioSize.Small : ScenarioArea.ScenarioSize.Medium;
                switch (PlayerManager.main.numActivePlayers)
                {
                    case 2:
                        // The options are tried in order and the second is only tried when the
                        // first is not chosen. Two players try big first, while three and four
                        // players try small first. Any other player count keeps the default size.
                        if (ChoseOption(probabilityOfBigScenarioWhenThereAre2Players))
                            arenaSize = bigSize;
                        else if (ChoseOption(probabilityOfSmallScenarioWhenThereAre2Players))
                            arenaSize = smallSize;
                        break;
                    case 3:
                        if (ChoseOption(probabilityOfSmallScenarioWhenThereAre3Players))
                            arenaSize = smallSize;
                        else if (ChoseOption(probabilityOfBigScenarioWhenThereAre3Players))
                            arenaSize = bigSize;
                        break;
                    case 4:
                        if (ChoseOption(probabilityOfSmallScenarioWhenThereAre4Players))
                            arenaSize = smallSize;
                        else if (ChoseOption(probabilityOfBigScenarioWhenThereAre4Players))
                            arenaSize = bigSize;
                        break;
                }
            }
            // The arena size is set before levels are loaded.
            Game.Get().GetScenarioArea().DetermineNextSize(arenaSize);

            GameMode.current.levelScheduler.LoadNextLevel(GameManagersSet.main);

            // A goal of 0 or less keeps the mode's own goal, and only competitive modes accept an
            // override.
            if (match.overrideGoalScore > 0)
            {
                CompetitiveGameMode competitiveMode = GameMode.current as CompetitiveGameMode;
                if (competitiveMode != null)
                    competitiveMode.OverrideScoreGoal(match.overrideGoalScore);
            }

            // A level index is used only when above 0, then a level name, and only then the
            // scheduler's next level.
            if (match.levelIndex > 0)
                GameMode.current.levelScheduler.LoadLevel(match.levelIndex, GameManagersSet.main);
            else if (match.levelName != null)
            {
                Debug.Log("Loading " + match.levelName);
                GameMode.current.levelScheduler.LoadLevel(match.levelName, GameManagersSet.main);
            }
            else
                GameMode.current.levelScheduler.LoadNextLevel(GameManagersSet.main);
        }

        private void GenerateSuddenDeathMatches()
        {
            // Builds eight fixed sudden-death presets, each with a mode, a modifier, a named level
            // and a lower goal score. The list is built once in the constructor and is not rebuilt
            // between sessions.
            m_suddenDeathMatches = new List<MatchInfo>(16);
            m_previousSuddenMatchIndex = -1;

            MatchInfo matchInfo;

            matchInfo = new MatchInfo();
            matchInfo.mode = Game.Mode.DeathMatch;
            matchInfo.modifier = ModifierType.IncreaseSpeed;
            matchInfo.levelName = "battles/medium/steps";
            matchInfo.overrideGoalScore = 3.0f;
            m_suddenDeathMatches.Add(matchInfo);

            matchInfo = new MatchInfo();
            matchInfo.mode = Game.Mode.DeathMatch;
            matchInfo.modifier = ModifierType.IncreaseSpeed;
            matchInfo.levelName = "battles/medium/archillec";
            matchInfo.overrideGoalScore = 3.0f;
            m_suddenDeathMatches.Add(matchInfo);

            matchInfo = new MatchInfo();
            matchInfo.mode = Game.Mode.DeathMatch;
            matchInfo.modifier = ModifierType.SlowMo;
            matchInfo.levelName = "battles/medium/sideJumpsSmalls";
            matchInfo.overrideGoalScore = 1.0f;
            m_suddenDeathMatches.Add(matchInfo);

            matchInfo = new MatchInfo();
            matchInfo.mode = Game.Mode.DeathMatch;
            matchInfo.modifier = ModifierType.SlowMo;
            matchInfo.levelName = "battles/medium/interference";
            matchInfo.overrideGoalScore = 1.0f;
            m_suddenDeathMatches.Add(matchInfo);

            matchInfo = new MatchInfo();
            matchInfo.mode = Game.Mode.DeathMatch;
            matchInfo.modifier = ModifierType.ExtremeBouncing;
            matchInfo.levelName = "battles/big/Stairs";
            matchInfo.overrideGoalScore = 2.0f;
            m_suddenDeathMatches.Add(matchInfo);

            matchInfo = new MatchInfo();
            matchInfo.mode = Game.Mode.Zones;
            matchInfo.modifier = ModifierType.Peace;
            matchInfo.levelName = "zones/medium/fourBasic";
            matchInfo.overrideGoalScore = 5.0f;
            m_suddenDeathMatches.Add(matchInfo);

            matchInfo = new MatchInfo();
            matchInfo.mode = Game.Mode.Zones;
            matchInfo.modifier = ModifierType.Peace;
            matchInfo.levelName = "zones/medium/ASimple";
            matchInfo.overrideGoalScore = 5.0f;
            m_suddenDeathMatches.Add(matchInfo);

            matchInfo = new MatchInfo();
            matchInfo.mode = Game.Mode.Zones;
            matchInfo.modifier = ModifierType.SlowMo;
            matchInfo.levelName = "battles/big/Super";
            matchInfo.overrideGoalScore = 1.0f;
            m_suddenDeathMatches.Add(matchInfo);
        }

        public int GetPlayerScore(int playerIndex)
        {
            // playerIndex must be inside the numPlayers2 range used in the constructor, or the
            // array access throws.
            return m_playerScores[playerIndex];
        }

        public void AddPointToPlayerScore(int playerIndex)
        {
            m_playerScores[playerIndex]++;
        }


        public override string GetRestartText() { return GameMode.current.GetRestartText(); }
        public override bool AllowsAI() { return true; }
        public override bool AllowsTeams() { return true; }

        public override bool IsThereMoreMatches()
        {
            // True while rounds remain, or while sudden death is due and has not begun, so at most
            // one sudden-death match follows the rounds.
            return m_currentMatch < numRounds || (!m_suddenDeathStarted && IsItTimeForSuddenDeath());
        }

        public override bool QuickTransitionBetweenMatches()
        {
            return IsThereMoreMatches();
        }

        public override int GetMinNumberOfPlayers()
        {
            return 2;
        }

        public override float GetMaxScore()
        {
            // Takes the highest point count among the active players only, and never returns less
            // than 1.
            List<PlayerStats> activePlayers = PlayerManager.main.activePlayers;
            float score = 0;
            for (int i = 0; i < activePlayers.Count; i++)
                score = Mathf.Max(m_playerScores[activePlayers[i].GetPlayerIndex()], score);
            if (score == 0) score = 1;
            return score;
        }

        bool IsItTimeForSuddenDeath()
        {
            // Sudden death can only begin after all numRounds rounds have been handed out, and
            // only once per session.
            if (m_suddenDeathStarted || m_currentMatch < numRounds)
                return false;

            // may start the sudden death depending on the score
            List<PlayerStats> activePlayersList = useOverridedPlayers ? m_overrideActivePlayers : PlayerManager.main.GenerateActivePlayersList();
            Leaderboard l = Game.Get().GetLeaderboard();
            int firstPlayerScore = int.MinValue;
            int secondPlayerScore = int.MinValue;

            for (int i = 0; i < activePlayersList.Count; i++)
            {
                int playerIndex = activePlayersList[i].GetPlayerIndex();
                int score = l.GetPlayerScore(playerIndex);
                // Keeps the top two scores in one pass. A score equal to the current top falls to
                // the second check, so a tie for first sets both values to the same score.
                if (score > firstPlayerScore)
                {
                    secondPlayerScore = firstPlayerScore;
                    firstPlayerScore = score;
                }
                else if (score > secondPlayerScore)
                {
                    secondPlayerScore = score;
                }
            }

            // Starts sudden death when the leader is at most 2 points ahead. With scores 5 and 3
            // this returns true, and with 6 and 3 it returns false. With one active player the
            // second score stays int.MinValue, so this is false. With no active players both
            // scores stay int.MinValue and this is true.
            return firstPlayerScore <= secondPlayerScore + 2;
        }


        public override float GetInitialScore(PlayerStats playerStats)
        {
            // Every player starts at numRounds.
            return numRounds;
        }

        public override float GetTeamOfPlayerScore(PlayerStats playerStats)
        {
            // Counts down from numRounds by the player's points. With 5 rounds and 2 points this
            // returns 3.
            return numRounds - m_playerScores[playerStats.GetPlayerIndex()];
        }

        public override float GetPlayerIndividualScore(PlayerStats playerStats)
        {
            return numRounds - m_playerScores[playerStats.GetPlayerIndex()];
        }

        public override bool IsCompetitive() { return true; }
    }
}
