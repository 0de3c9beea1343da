/*
 * A competitive mode for at least two players with two goals and one ball. The goals and ball are
 * created once in the constructor and kept hidden. On each start the goals are placed at the left
 * and right edges of an arena loaded from the saved "FlatBall" level. Scoring counts down: a
 * player's score is the target minus the points on the goal at their index modulo 2, and the match
 * is won once either goal reaches the target. The ball turns on only when the countdown ends, and
 * finishing or stopping hides the ball and goals again.
 */
using UnityEngine;

namespace flatHeroes
{
	public class FlatBallMultiplayer : GameMode
	{
		/// <summary>
		/// Target score, set to 10 in OnStart; it is the initial score, the win threshold, the 80%
		/// match-point base and the divisor for match completion.
		/// </summary>
		float m_scoreGoal;
		TextObject m_modeIcon;

        FlatBallGoal[] m_flatBallGoals;
        VolleyBall m_flatBall;
		
		public FlatBallMultiplayer():
			base()
		{
			automaticRespawn = true;
			isCompetitive = true;
			playersKillPlayers = false;
			allowsCharge = false;
			allowsGhosts = false;
			randomScenario = false;
			allowsAI = false;
			numRankLevels = 0;
			quickRestart = false;
			HUDMode = GameHUD.Mode.Points;
			awesomeMode = RangeAttack.Mode.One;
			shieldMode = Shield.Mode.AutoHide;
			showComboKillFeedback = false;

            // There must be exactly two goals, because the scoring methods read indices 0 and 1
            // directly and map players with % 2.
            m_flatBallGoals = new FlatBallGoal[2];
            GameObject flatBallGoalPrefab = Resources.Load("flatBall/flatGoal") as GameObject;
            for (int i = 0; i < 2; ++i)
            {
                // Each goal spawns at (1000, 1000, 1000) and is deactivated at once, so it stays
                // hidden until OnStart moves it into the arena.
                GameObject flatBallGoalGO = Object.Instantiate(flatBallGoalPrefab, Vector3.one * 1000.0f, Quaternion.identity);
                m_flatBallGoals[i] = flatBallGoalGO.GetComponent<FlatBallGoal>();
                flatBallGoalGO.SetActive(false);
            }

            GameObject flatBallPrefab = Resources.Load("flatBall/volleyBall") as GameObject;
            m_flatBall = Object.Instantiate(flatBallPrefab).GetComponent<VolleyBall>();
            // The ball stays Off through the countdown, and OnCountDownFinish switches it to
            // Normal.
            m_flatBall.SetState(VolleyBall.State.Off);

            m_modeIcon = TextObject.GenerateObject(FontType.CorbertRegular);
            m_modeIcon.name = "flatBall icon";
            m_modeIcon.textMesh.text = "[  ]";
            m_modeIcon.SetOpaqueColor(StyleManager.currentPalette.special);
            // Assigning m_icon lets the base class hand the text to the start countdown in
            // GameMode.OnStart and recolor it when the palette changes.
            m_icon = m_modeIcon;
            m_icon.gameObject.SetActive(false);
            m_iconOffset = new Vector3(0.125f, 0.283f, 0.0f);
		}

        public override int GetMinNumPlayers()
        {
            return 2;
        }

        public override void OnCountDownFinish()
        {
            m_flatBall.SetState(VolleyBall.State.Normal);
            base.OnCountDownFinish();
        }
		
		protected override void OnStart()
		{
			// base.OnStart runs first: it resets the finish mode, completion and teams, and
			// applies the default scenario parameters before this method loads the level.
			base.OnStart();
            for(int i = 0; i < m_flatBallGoals.Length; ++i)
            {
                m_flatBallGoals[i].Restart();
            }
			// Arena size, platform density, platforms and spawn points all come from the saved
			// level named "FlatBall".
			LevelSave saveLevel = SaveLoadLevel.LoadLevel("FlatBall");
			Game.Get().GetScenarioArea().DetermineNextSize(saveLevel.squareSize);
			Game.Get().GetScenarioArea().c_scenarioPlatforms.density = saveLevel.platformDensity;
			Game.Get().GetScenarioArea().c_scenarioPlatforms.SetPlatformList( saveLevel.platformList );
			Game.Get().GetScenarioArea().c_scenarioPlatforms.SetPlayersSpawnPositions( saveLevel.playerSpawnPositions.ToArray() );

            // Goal 0 gets -1 and goal 1 gets +1. For squareSize 10 they sit at x = -5 and x = 5,
            // facing -z and +z respectively.
            float[] goalSign = new float[]{-1.0f, 1.0f};

            for (int i = 0; i < 2; ++i)
            {
                m_flatBallGoals[i].gameObject.SetActive(true);
                m_flatBallGoals[i].transform.position = Vector3.right * (saveLevel.squareSize)*goalSign[i]*0.5f;
                m_flatBallGoals[i].transform.rotation = Quaternion.LookRotation(Vector3.forward * goalSign[i],Vector3.up);
            }

			PickUp pickUp = Game.Get().GetPickUp();
            // Pick-ups are switched off for this mode.
            pickUp.enabled = false;

			
			m_scoreGoal = 10;
			
			MusicManager.Get().SetGameExperience(0.0f, 0.4f, lemon.Ease.InQuad);
			
		}

		public override void OnRestart()
		{
			base.OnRestart();
            GameMode.current.levelScheduler.LoadNextLevel(GameManagersSet.main);
		}

		protected override void OnGameFinished()
		{
			base.OnGameFinished();
		}

		protected override void OnFinish()
		{
			// The results sequence runs only on a win, in order: block attacks, enter the Results
			// state, multiply time by 0.6 through the slow-motion dummy for 0.1, end the
			// multiplier, then show the score screen.
			if(finishMode == FinishMode.Won)
			{
				lemon.ActionList showRecordNewSurvivalTimeActions = new lemon.ActionList();
                showRecordNewSurvivalTimeActions.Add(new BlockActivePlayersAtackAction());

                showRecordNewSurvivalTimeActions.Add(new Game.SetStateAction(Game.State.Results));
				showRecordNewSurvivalTimeActions.Add(new lemon.MultiplyTimeAction(m_slowMoDummy, 0.6f ));
				showRecordNewSurvivalTimeActions.Add(new lemon.WaitAction(0.1f));
				showRecordNewSurvivalTimeActions.Add(new lemon.FinishTimeMultiplierAction(m_slowMoDummy));
				showRecordNewSurvivalTimeActions.Add(ScoreScreen.Get());
				
				showRecordNewSurvivalTimeActions.Execute();
			}

            // The ball and goals are hidden before base.OnFinish, whatever the finish mode.
            HideStuff();
			base.OnFinish();

		}

		protected override void OnStop()
		{
            HideStuff();
			base.OnStop();
		}

        void HideStuff()
        {
            m_flatBall.SetState(VolleyBall.State.Off);
            for (int i = 0; i < m_flatBallGoals.Length; ++i)
            {
                m_flatBallGoals[i].gameObject.SetActive(false);
            }
        }

		public override void UpdateSquareMark(PlayerStats killer)
		{
		}

		void OnKill(GameObject killer)
		{
		}

		public float GetKillGoal()
		{
			return m_scoreGoal;
		}

		/// <summary>
		/// Player indices 0 and 2 read goal 0, and indices 1 and 3 read goal 1. With goal 1 at 3
		/// points, player 3 scores 10 - 3 = 7.
		/// </summary>
		public override float GetTeamOfPlayerScore(PlayerStats player)
		{
			return m_scoreGoal - m_flatBallGoals[player.GetPlayerIndex() % 2].pointsScored;
		}

		public override float GetPlayerIndividualScore(PlayerStats player)
		{
			return m_scoreGoal- m_flatBallGoals[player.GetPlayerIndex() % 2].pointsScored;
		}

		public override float GetInitialScore(PlayerStats player)
		{
			return m_scoreGoal;
		}

		public override bool IsMatchPoint()
		{
            // Match point starts when the leading goal reaches 80% of the target, which is 8 of
            // 10.
            int maxScored = Mathf.Max(m_flatBallGoals[0].pointsScored, m_flatBallGoals[1].pointsScored);
			return maxScored >= m_scoreGoal * 0.8f;
		}

		public override float CalculateMatchPercentage()
		{
            int maxScored = Mathf.Max(m_flatBallGoals[0].pointsScored, m_flatBallGoals[1].pointsScored);

            // The int is divided by a float, so 4 of 10 gives 0.4 and not 0.
            UpdateCompletePercenage(maxScored / m_scoreGoal);

			return m_currentMatchCompleted;
		}

		public override bool CheckWinCondition()
		{
            int maxScored = Mathf.Max(m_flatBallGoals[0].pointsScored, m_flatBallGoals[1].pointsScored);
			// The match is won as soon as either goal reaches the target. Because
			// CheckFailCondition returns false, the match can only end as Won from Step.
			return maxScored >= m_scoreGoal;
		}

		public override bool CheckFailCondition()
		{
			return false;
		}
	}
}
