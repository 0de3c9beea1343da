/*
 * Abstract lemon.Action that runs one match. OnStart resets per-match state and pushes the mode's
 * settings to players, HUD, music and the start countdown. Step then checks the subclass's fail
 * and win conditions, but only after the countdown sets gameStarted, and it stops the action once
 * a finish mode is set. Finish and stop both go through OnGameFinished to end quality tracking and
 * notify the platforms. The class also keeps team lists built from active players, a match
 * completion value that feeds music and listeners, and the winner squares given to a winning team.
 */
using UnityEngine;
using System.Collections.Generic;
using lemon;

namespace flatHeroes
{
    public abstract class GameMode : lemon.Action
    {
        public enum FinishMode
        {
            Won,
            Failed,
            Skiped,
            None
        }

        public LevelScheduler levelScheduler;

        public static lemon.Event onGameModeStart = new lemon.Event();
        public static lemon.Event onModeFinish = new lemon.Event();
        public static lemon.Event onMatchCompletionChanged = new lemon.Event();
        /// <summary>
        /// None while a match runs. Step sets Won or Failed, and SetFinishMode can set any value,
        /// Skiped included.
        /// </summary>
        private FinishMode m_finishMode;

        public static GameMode current = null;
        public static bool recordReplays = false;

        public bool automaticRespawn;
        public bool allowsCharge;
        public bool allowsGhosts;
        public bool isCompetitive;
        public bool playersKillPlayers;
        public bool randomScenario;
        public ModifierType pinModifier = ModifierType.Count;
        public RangeAttack.Mode awesomeMode = RangeAttack.Mode.Multiple;
        public Shield.Mode shieldMode = Shield.Mode.AutoHide;
        public bool showComboKillFeedback = true;
        /// <summary>
        /// Four flags, all false after the constructor. They are read through dangerWalls.
        /// </summary>
        protected bool[] m_dangerWalls;
        public bool lateMoveInPlayers;
        public bool hasLevels;
        public RangeAttack.TimeMode awesomeTimeMode;
        public bool allowsTeams;
        protected float m_currentMatchCompleted;
        protected WinerSquare[] m_squareMarks;
        protected PlayerStats m_markedPlayer;
        public GameHUD.Mode HUDMode;
        public bool quickRestart;
        public int numRankLevels;
        public bool allowsAI;
        /// <summary>
        /// The base constructor sizes teams from this value before any subclass constructor body
        /// runs, so a subclass that changes it in its constructor still gets 4 teams.
        /// </summary>
        public int maxNumTeams = 4;
        public bool resetScoreOnRestart = true;
        public bool needsEnemyManager;

        protected lemon.LemonObject m_icon;
        protected Vector3 m_iconOffset = new Vector3(0.2f, 0.2f, 0.0f);
        protected bool m_deactivateIconOnUnshow = true;

        protected GameObject m_slowMoDummy;

        public abstract float CalculateMatchPercentage();
        public abstract float GetTeamOfPlayerScore(PlayerStats player);
        public abstract float GetPlayerIndividualScore(PlayerStats player);
        public abstract bool CheckWinCondition();
        public abstract bool CheckFailCondition();

        public bool failed
        {
            get
            {
                return m_finishMode == FinishMode.Failed;
            }
        }

        public bool ended
        {
            get
            {
                // Skiped and None both count as not ended.
                return m_finishMode == FinishMode.Failed || m_finishMode == FinishMode.Won;
            }
        }

        public FinishMode finishMode
        {
            get
            {
                return m_finishMode;
            }
        }

        public bool[] dangerWalls
        {
            get
            {
                return m_dangerWalls;
            }
        }

        public Team[] teams
        {
            get;
            private set;
        }

        public class Team : List<PlayerStats>
        {
            public Team()
            {
            }

            /// <summary>
            /// Sums GetTotalKills over the team's players. An empty team gives 0.
            /// </summary>
            public int GetTotalKills()
            {
                int totalKills = 0;
                int numPlayers = Count;
                for (int i = 0; i < numPlayers; ++i)
                {
                    totalKills += this[i].GetTotalKills();
                }
                return totalKills;
            }

            public float GetTotalTime(float[] m_playerTimes)
            {
                int totalNumPlayers = Count;
                float teamSummedTime = 0.0f;
                for (int p = 0; p < totalNumPlayers; ++p)
                {
                    int playerIndex = this[p].GetPlayerIndex();
                    // The array is indexed by player index rather than position in the team, so it
                    // must be long enough for the highest player index.
                    teamSummedTime += m_playerTimes[playerIndex];
                }
                return teamSummedTime;
            }
        }

        public float currentMatchCompleted
        {
            get { return m_currentMatchCompleted; }
        }

        public PlayerStats markedPlayer
        {
            get
            {
                return m_markedPlayer;
            }
        }

        public lemon.LemonObject icon
        {
            get
            {
                return m_icon;
            }
        }

        protected GameMode()
        {
            gameStarted = false;
            playersStartSpawning = false;

            // Each mode instance creates its own slow-motion dummy GameObject and subscribes to
            // the palette and spawning events. It also reads the winner squares from Game, so
            // Game.Get() must already be available when a mode is constructed.
            m_dangerWalls = new bool[4];

            m_slowMoDummy = new GameObject("slowMoDummy");

            ChangeColorPaletteAction.onPaletteChanged.Subscribe(OnPaletteChange);
            SpawnPlayersAction.onStartSpawning.Subscribe(OnPlayersStartSpawning);

            m_squareMarks = Game.Get().GetWinningSquares();
            m_markedPlayer = null;

            teams = new Team[maxNumTeams];
            for (int t = 0; t < maxNumTeams; ++t)
            {
                teams[t] = new Team();
            }
        }

        public bool gameStarted
        {
            get;
            private set;
        }

        public bool playersStartSpawning
        {
            get;
            private set;
        }

        public virtual int GetMinNumPlayers()
        {
            return 1;
        }

        public virtual int GetMaxNumPlayers()
        {
            return 4;
        }

        protected override void OnStart()
        {
            PauseManager.Get().SetRetrying(false);

            // Clears the flags left by a previous run, so Step does not evaluate win or fail until
            // the countdown finishes again.
            gameStarted = false;
            playersStartSpawning = false;

            m_finishMode = FinishMode.None;

            m_markedPlayer = null;

            // Completion is reset before teams, HUD and music are set up.
            UpdateCompletePercenage(0.0f);
            SetScenarioParams(Game.Get().GetScenarioArea());

            MusicManager.Get().Play();
            MusicManager.Get().ActivateSongLayer(SongLayer.Type.Intro0);

            // Teams are rebuilt before the HUD receives them below.
            UpdateTeams();

            Game.startCountDown.SetModeIcon(m_icon, m_deactivateIconOnUnshow);
            Game.startCountDown.iconOffset = m_iconOffset;

            for (int p = 0; p < PlayerManager.numPlayers; ++p)
            {
                PlayerManager.main.allPlayers[p].c_rangeAttack.mode = awesomeMode;
                PlayerManager.main.allPlayers[p].c_rangeAttack.timeMode = awesomeTimeMode;
                PlayerManager.main.allPlayers[p].c_shield.mode = shieldMode;
                PlayerManager.main.allPlayers[p].c_multikillListener.showCombo = showComboKillFeedback;
                if (TestSettings.Get().godMode)
                {
                    // God mode overrides the mode's shield setting for every player.
                    PlayerManager.main.allPlayers[p].c_shield.mode = Shield.Mode.Mantain;
                }
            }

            Game.gameHUD.mode = HUDMode;
            Game.gameHUD.UpdateActivePlayers(teams);
            ScoreScreen.mode = HUDMode;

            onGameModeStart.Dispatch();

            if (recordReplays)
            {
                ReplayManager.main.startRecording = true;
            }

            // The Count member means no pinned modifier.
            if (pinModifier != ModifierType.Count)
            {
                ModifierManager.Get().Trigger(pinModifier, null, true);
            }
        }

        protected virtual void OnPlayersStartSpawning(lemon.Event eventCaller)
        {
            playersStartSpawning = true;
        }

        public virtual void OnCountDownFinish()
        {
            // Setting this turns on the win and fail checks in Step.
            gameStarted = true;

            // Completion is reset again here, because OnStart's reset may have been changed during
            // the countdown.
            UpdateCompletePercenage(0.0f);

            QualityManager.Get().StartTracking();
        }

        public virtual void OnStampAnimationStep()
        {
        }

        protected override void OnFinish()
        {
            // Match stats are recorded only on a win. OnGameFinished and the played-mode save run
            // for any finish.
            if (m_finishMode == FinishMode.Won)
            {
                GameStats.OnMatchFinished();
            }

            OnGameFinished();

            SaveGameManager.Get().AddPlayedMode(Game.Get().GetMode());

            if (recordReplays)
            {
                ReplayManager.main.stopRecording = true;
            }
        }

        protected override void OnStop()
        {
            // Stopping skips the stats and the played-mode save that OnFinish does, and only does
            // the shared cleanup.
            OnGameFinished();
        }

        public virtual void OnRestart()
        {
            m_markedPlayer = null;
        }

        protected virtual void OnGameFinished()
        {
            QualityManager.Get().EndTracking();
            Game.Get().GetScenarioArea().c_scenarioPlatforms.OnGameFinished();
             
            if (recordReplays)
            {
                ReplayManager.main.stopRecording = true;
            }
        }

        protected virtual void SetScenarioParams(ScenarioArea scenarioArea)
        {
            scenarioArea.colorOffset = 0;
            scenarioArea.mainSide = 0;
        }

        protected void OnRecalculateMatchPercentage(lemon.Event gameEvent)
        {
            // Skipped while the action is inactive, so completion events fire only during a
            // running match.
            if (isActive)
            {
                CalculateMatchPercentage();
            }
        }

        public void ResetTeams()
        {
            // SetNoTeam runs before GetTeam, so each player is added to whatever team SetNoTeam
            // assigns. The teams are cleared first, so calling this again does not add players twice.
            for (int i = 0; i < maxNumTeams; ++i)
            {
                teams[i].Clear();
            }

            int numActivePlayers = PlayerManager.main.activePlayers.Count;
            for (int p = 0; p < numActivePlayers; ++p)
            {
                PlayerManager.main.activePlayers[p].SetNoTeam();
                teams[PlayerManager.main.activePlayers[p].GetTeam()].Add(PlayerManager.main.activePlayers[p]);
            }
        }

        protected void UpdateTeams()
        {
            // Unlike ResetTeams, this keeps each player's current team, so GetTeam must return a
            // value below maxNumTeams.
            for (int i = 0; i < maxNumTeams; ++i)
            {
                teams[i].Clear();
            }

            int numActivePlayers = PlayerManager.main.activePlayers.Count;
            for (int p = 0; p < numActivePlayers; ++p)
            {
                teams[PlayerManager.main.activePlayers[p].GetTeam()].Add(PlayerManager.main.activePlayers[p]);
            }
        }

        protected void UpdateCompletePercenage(float newCompletePercentage)
        {
            // Listeners and music update only on a real change. Setting 0.4 when the value is
            // already 0.4 fires nothing, and the SurvivalDemo distribution never pushes the value
            // to music.
            bool madeChange = newCompletePercentage != m_currentMatchCompleted;
            m_currentMatchCompleted = newCompletePercentage;
            if (madeChange)
            {
                onMatchCompletionChanged.Dispatch();

                if (Publishing.Get().distribution != Publishing.Distribution.SurvivalDemo)
                {
                    MusicManager.gamePlayExperience = m_currentMatchCompleted;
                }
            }
        }

        public void SetFinishMode(FinishMode mode)
        {
            m_finishMode = mode;
        }

        public virtual float GetInitialScore(PlayerStats player)
        {
            return 0.0f;
        }

        public virtual bool IsMatchPoint()
        {
            return false;
        }

        protected override ActionStatus Step()
        {
            // Checks run only after the countdown and while no finish mode is set. Fail is checked
            // first, so if both conditions hold on the same step the match ends as Failed.
            if (gameStarted && m_finishMode == FinishMode.None)
            {
                if (CheckFailCondition())
                {
                    Game.Get().GetScenarioArea().c_scenarioPlatforms.ClearLastPositionsList();
                    m_finishMode = FinishMode.Failed;
                }

                if (m_finishMode != FinishMode.Failed)
                {
                    if (CheckWinCondition())
                    {
                        Game.Get().GetScenarioArea().c_scenarioPlatforms.ClearLastPositionsList();
                        m_finishMode = FinishMode.Won;
                    }
                }

                // For test events, when auto-return triggers, the match is aborted, the mode and
                // restart actions are stopped, and game deactivation runs in parallel with the
                // title and menu transition.
                if (Publishing.Get().content == Publishing.Content.TestEvent && TestEventManager.Get().ShouldAutoGoToMenu())
                {
                    MusicManager.gamePlayExperience = 0.0f;
                    if (!MusicManager.Get().IsCurrentSongInAnyList())
                    {
                        MusicManager.Get().Next();
                    }

                    GameStats.OnMatchAbort(true, GameMode.current);

                    Game.Get().modeAction.Stop();
                    Game.Get().GetRestartAction().Stop();
                    GoMenuTransitionAction goMenuAction = new GoMenuTransitionAction(
                        Intro.Get().titleLogo, Game.playerManager.allPlayers, GoMenuTransitionAction.ComeFrom.Game);

                    goMenuAction.titleAppearDelay = 0.3f;
                    goMenuAction.delayBetweenPlayerBring = 0.1f;

                    lemon.ActionList showMenuActionList = new lemon.ActionList();
                    showMenuActionList.Add(goMenuAction);
                    showMenuActionList.Add(GameMenu.GetAction());

                    lemon.ActionParallelList switchActions = new lemon.ActionParallelList();
                    switchActions.Add(Game.Get().Deactivate());
                    switchActions.Add(showMenuActionList);
                    switchActions.Execute();

                    return ActionStatus.Stopped;
                }
            }

            // Any finish mode other than None stops the action, including one set from outside
            // through SetFinishMode.
            return m_finishMode != FinishMode.None ? ActionStatus.Stopped : ActionStatus.Started;
        }

        public virtual void UpdateSquareMark(PlayerStats killer)
        {
        }

        public void UpdateSquareMarkOffset()
        {
            // The loop returns at the first disabled square, so squares after it keep their old
            // offset.
            for (int i = 0; i < m_squareMarks.Length; ++i)
            {
                WinerSquare square = m_squareMarks[i];
                if (!square.enabled)
                {
                    return;
                }

                square.positionOffset = square.defaultOffset;
                if (square.m_target != null)
                {
                    PlayerStats player = square.m_target.GetComponent<PlayerStats>();
                    if (player && player.AreYouAwesome())
                    {
                        // A square on a player for whom AreYouAwesome is true shifts by (-0.1,
                        // 0.1) from its default offset.
                        square.positionOffset = square.defaultOffset + new Vector3(-0.1f, 0.1f, 0.0f);
                    }
                }
            }
        }

        /// <summary>
        /// Greedy assignment: each square that already has a target goes to the nearest winner who
        /// has no square yet. Spare squares are cleared, and any remaining winners then take the
        /// first squares with no target. With two targeted squares and one winner, the first square
        /// gets the winner and the second is cleared. With three winners, the third takes the first
        /// square whose target is null.
        /// </summary>
        public void FindWinningSquaresAndGiveToTeam(int newWinningTeamId)
        {
            Team newWinningTeam = teams[newWinningTeamId];

            bool[] playerHasSquare = new bool[newWinningTeam.Count];
            for (int iPlayer = 0; iPlayer < playerHasSquare.Length; ++iPlayer)
            {
                playerHasSquare[iPlayer] = false;
            }

            for (int s = 0; s < m_squareMarks.Length; ++s)
            {
                WinerSquare square = m_squareMarks[s];
                if (square.m_target != null)
                {
                    Transform squareTarget = square.m_target;
                    int nearestWinner = -1;
                    float nearestWinnerSqrMag = float.PositiveInfinity;
                    for (int p = 0; p < newWinningTeam.Count; ++p)
                    {
                        if (!playerHasSquare[p])
                        {
                            PlayerStats winningPlayer = newWinningTeam[p];
                            float sqrMag = (squareTarget.position - winningPlayer.transform.position).sqrMagnitude;
                            if (sqrMag < nearestWinnerSqrMag)
                            {
                                nearestWinnerSqrMag = sqrMag;
                                nearestWinner = p;
                            }
                        }
                    }

                    if (nearestWinner != -1)
                    {
                        playerHasSquare[nearestWinner] = true;
                        square.SetTarget(newWinningTeam[nearestWinner].transform);
                        if (!newWinningTeam[nearestWinner].IsAlive())
                        {
                            // A winner who is not alive gets the square but it is hidden at once.
                            square.Hide().Execute();
                        }
                    }
                    else
                    {
                        square.SetTarget(null); //There is more squares than winners
                    }
                }
            }

            //any left winners, give more squares
            for (int p = 0; p < newWinningTeam.Count; ++p)
            {
                // Only squares with no target are reused. If none are free, the extra winner gets
                // no square.
                if (!playerHasSquare[p])
                {
                    PlayerStats winningPlayer = newWinningTeam[p];
                    for (int iSquare = 0; iSquare < m_squareMarks.Length; ++iSquare)
                    {
                        WinerSquare square = m_squareMarks[iSquare];
                        if (square.m_target == null)
                        {
                            square.SetTarget(winningPlayer.transform);
                            break;
                        }
                    }
                }
            }
        }

        public virtual bool EvaluateKill(GameObject killer, GameObject victim, PlayerStats.KillCause cause)
        {
            // By default every kill counts.
            return true;
        }

        public virtual string GetStageText()
        {
            return string.Empty;
        }

        public void OnPaletteChange(lemon.Event eventCaller)
        {
            if (m_icon != null)
            {
                m_icon.color = StyleManager.currentPalette.special;
            }
        }

        public virtual string GetRestartText()
        {
            return LocalizationManager.Get().GetTranslatedText(LocalizationManager.FlatHeroesText.Restart).stringText;
        }

        public class CurrentModeAction : lemon.WrapAction
        {
            public CurrentModeAction()
            {
            }

            protected override void OnStart()
            {
                name = "game mode action";

                if (action != null)
                {
                    action.Stop();
                }

                // Wraps whichever mode is current when this starts, and stops any mode it wrapped
                // before.
                action = GameMode.current;

                base.OnStart();
            }

            protected override void OnStop()
            {
                if (action != null)
                {
                    action.Stop();
                }
            }
        }

        public class OnCountDownFinishAction : lemon.Action
        {
            public OnCountDownFinishAction()
            {
            }

            protected override ActionStatus Step()
            {
                // Notifies the current mode and finishes in a single step.
                GameMode.current.OnCountDownFinish();
                return ActionStatus.Stopped;
            }
        }
    }
}
