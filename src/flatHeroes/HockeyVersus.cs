/*
 * Game mode with no gravity, no scoring and at least two players, playing on platforms loaded from
 * the saved level "hockeyDefault". The constructor sets the mode flags, builds an empty icon and
 * subscribes to enemy deaths; OnStart applies the modifier and layout. The match is won once all
 * enemies are killed and never fails; a win queues a slow-motion results sequence before the score
 * screen.
 */
using UnityEngine;

using lemon;

namespace flatHeroes
{
	public class HockeyVersus:GameMode 
	{	
		public TextObject m_modeIcon;

		public HockeyVersus()
		{
			automaticRespawn = false;

			allowsCharge = false;
			allowsGhosts = false;
			isCompetitive = false;

			playersKillPlayers = false;
			randomScenario = false;

			numRankLevels = 3;

			HUDMode = GameHUD.Mode.NoScore;

			quickRestart = true;

			m_modeIcon = TextObject.GenerateObject(FontType.CorbertRegular);
			m_modeIcon.name = "waves icon";
			m_modeIcon.SetOpaqueColor(StyleManager.currentPalette.special);
			m_modeIcon.textMesh.text = string.Empty;

			// The empty text object serves as the mode icon, hidden until shown elsewhere.
			m_icon = m_modeIcon;
			m_icon.gameObject.SetActive(false);
			m_iconOffset = new Vector3(0.125f, 0.283f, 0f);

			Enemy.onEnemyDie.Subscribe(OnRecalculateMatchPercentage);
		}

		public override int GetMinNumPlayers() {return 2;}

		protected override void OnStart()
		{
			base.OnStart();

			AddOnManager.Get().Active(ModifierType.NoGravity);

			EnemyManager.main.ResetCount();

			// Hides and disables every square mark so none appears in this mode.
			for(int i = 0; i < m_squareMarks.Length; ++i)
			{
				m_squareMarks[i].gameObject.SetActive(false);
				m_squareMarks[i].enabled = false;
			}
		
			LevelSave level = SaveLoadLevel.LoadLevel("hockeyDefault");
			Game.Get().GetScenarioArea().c_scenarioPlatforms.SetPlatformList(level.platformList);
			
			MusicManager.Get().SetGameExperience(0.0f, 0.4f, Ease.InQuad);
		}

		public override void OnRestart()
		{
			// Restarts use quick start and reuse the already loaded platforms.
			Game.Get().quickStart = true;

			ScenarioArea scenario = Game.Get().GetScenarioArea(); 
            scenario.c_scenarioPlatforms.reusePlatforms = true;
		}

		public override void OnCountDownFinish()
		{
			base.OnCountDownFinish();
		}
		protected override void OnFinish()
		{
			if(finishMode == FinishMode.Won)
			{
				// Only a win builds this list: attacks are blocked, the game enters Results, time
				// is slowed to 0.6 for 0.1 s, the multiplier is ended, then the score screen runs.
				ActionList actionList = new ActionList();
				actionList.Add(new BlockActivePlayersAtackAction());
				actionList.Add(new Game.SetStateAction(Game.State.Results));
				actionList.Add(new MultiplyTimeAction(m_slowMoDummy, 0.6f));
				actionList.Add(new WaitAction(0.1f));
				actionList.Add(new FinishTimeMultiplierAction(m_slowMoDummy));
				actionList.Add(ScoreScreen.Get());
				actionList.Execute();
			}

			base.OnFinish();
		}

		protected override void OnStop()
		{
			CoopClearScreen.Get().Stop();
			AddOnManager.Get().Clear();

			new EnemyManager.HideAllAction(EnemyManager.main).Execute();
			
			base.OnStop();
		}
		
		public override float GetTeamOfPlayerScore (PlayerStats player)
		{
			return 0f;
		}

		public override float GetPlayerIndividualScore (PlayerStats player)
		{
			return 0f;
		}

		public override float CalculateMatchPercentage()
		{
			// Completion comes from the current level's percentageComplete.
			UpdateCompletePercenage(LevelManager.current.percentageComplete);
            
			return m_currentMatchCompleted;
		}
		public override bool CheckWinCondition()
		{
			return EnemyManager.main.KilledAll();
		}
		
		public override bool CheckFailCondition()
		{
			// The mode has no losing condition; only CheckWinCondition can end it.
			return false;
		}
	}
}
