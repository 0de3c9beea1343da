/*
 * Competitive mode in which players score time spent inside a moving Zone. OnStart resets the
 * times, shows the zone as a small icon, and picks the score goal and zone settings from the
 * scenario size. OnCountDownFinish applies those settings and switches the zone to real zone mode.
 * Each Step shares frame time among the players inside the zone, updates the leading team's mark
 * and recalculates match completion. Catching the pick-up moves the zone's next position to the
 * pick-up and ends the current zone. The match is won when any team's total time reaches the goal.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using lemon;
using lemon.runtime;
using lemon.collision;


namespace flatHeroes{
	public class ZonesVersus : CompetitiveGameMode{
		
		public float pickUpAppearTimeMin = 22f;
		public float pickUpAppearTimeMax = 22f;
		public float pickUpActiveTime = 15f;
		public float pickUpminTimeBetweenModifiers = 5f;
		
		public float zoneTime;
		public float zoneMinRadious;
		public float zoneMaxRadious;
		
		private float[] m_playerTimes;
		public float[] playerTimes{
			get{return m_playerTimes;}
		}
		
		private Zone m_zone;
		public PlayerStats winningPlayer{get; private set;}
		public GameMode.Team winningTeam{get; private set;}
		public Zone zone {get{return m_zone;}}

		public ZonesVersus()
		:base(){
			levelScheduler = new LevelSchedulerProgessiveArenas(this, "zones");
			automaticRespawn = true;
			isCompetitive = true;
			playersKillPlayers = true;
			allowsCharge = true;
			allowsGhosts = false;
			randomScenario = true;
			allowsTeams = true;
			allowsAI = true;
			numRankLevels = 0;
			quickRestart = false;
			HUDMode = GameHUD.Mode.Seconds;
			awesomeMode = RangeAttack.Mode.Multiple;
			shieldMode = Shield.Mode.AutoHide;
			showComboKillFeedback = false;
			
			// Indexed by player index, one slot per possible player.
			m_playerTimes = new float[PlayerManager.numPlayers];
			m_zone = Zone.GenerateGameObject();
			m_zone.transform.parent = Game.Get().GetScenarioArea().transform;
			m_zone.SetState(Zone.State.Deactive);
			
			// The zone also serves as the mode's on-screen icon, offset by m_iconOffset.
			m_icon = m_zone;
			m_icon.gameObject.SetActive(false);
			m_iconOffset = new Vector3(0.17f, 0.15f, 0);
			m_deactivateIconOnUnshow = false;
			
			ScenarioArea.onSetScenarioSize.Subscribe(OnScenarioAreaChange);
			PickUp.onUse.Subscribe(OnPickUpCatched);
		}

		public override int GetMinNumPlayers(){
			return 2;
		}

		/// <summary>
		/// The pick-up is configured and put to sleep before the base handler runs. After that, the
		/// zone is reparented and given the radii and time chosen in OnStart.
		/// </summary>
		public override void OnCountDownFinish(){
			
			PickUp pickUp = Game.Get().GetPickUp();
			pickUp.enabled = true;
			pickUp.mode = PickUp.Mode.Modifier;
			pickUp.appearTimeMin = pickUpAppearTimeMin;
			pickUp.appearTimeMax = pickUpAppearTimeMax;
			pickUp.activeTime = pickUpActiveTime;
			pickUp.minTimeBetweenModifiers = pickUpminTimeBetweenModifiers;
			pickUp.SetStatus(PickUp.Status.Sleep);
			
			base.OnCountDownFinish();
			
			m_zone.transform.parent = Game.Get().GetScenarioArea().transform;
			m_zone.minRadius = zoneMinRadious;
			m_zone.maxRadius = zoneMaxRadious;
			m_zone.activeTime = zoneTime;
			m_zone.thickness = 0.07f;
			m_zone.sleepTime = 0.8f;
			m_zone.mode = Zone.Mode.Zone;
			m_zone.SetState(Zone.State.Sleep);
		}
		
		protected override void OnStart(){
			base.OnStart();
			
			for(int i=0; i<m_playerTimes.Length; i++){
				m_playerTimes[i] = 0;
			}
			
			// Until the countdown ends, the zone is a tiny 0.06-radius icon rather than a playable
			// area.
			m_zone.minRadius = 0.06f;
			m_zone.maxRadius = 0.06f;
			m_zone.thickness = 0.006f;
			m_zone.activeTime = 0.9f;
			m_zone.sleepTime = 2f;
			m_zone.mode = Zone.Mode.Icon;
			m_zone.SetState(Zone.State.Deactive);
			
			PickUp pickUp = Game.Get().GetPickUp();
			pickUp.enabled = false;
			
			// These defaults cover any scenario size not matched by the switch below.
			m_scoreGoal = 30.01f;
			zoneMinRadious = 1.5f;
			zoneMaxRadious = 2f;
			zoneTime = 8f;

			switch(Game.Get().GetScenarioArea().scenarioSize){
				case ScenarioArea.ScenarioSize.Medium:
					m_scoreGoal = 15.01f;
					zoneMinRadious = 1.0f;
					zoneMaxRadious = 1.5f;
					zoneTime = 8f;
					break;
				case ScenarioArea.ScenarioSize.Big:
					m_scoreGoal = 25.01f;
					zoneMinRadious = 1.5f;
					zoneMaxRadious = 2f;
					zoneTime = 10f;
					break;
				case ScenarioArea.ScenarioSize.Huge:
					m_scoreGoal = 35.01f;
					zoneMinRadious = 2f;
					zoneMaxRadious = 3.2f;
					zoneTime = 12f;
					break;
			}
			UpdateScoreGoal();
			
			for(int i=0; i<m_squareMarks.Length; i++){
				m_squareMarks[i].gameObject.SetActive(true);
				m_squareMarks[i].enabled = true;
			}
			
			MusicManager.Get().SetGameExperience(0, 0.4f);
		}
		
		public override void OnRestart(){
			base.OnRestart();
			// A restart loads the next level through the scheduler rather than replaying the
			// current one.
			current.levelScheduler.LoadNextLevel(GameManagersSet.main);
		}
		
		protected override ActionStatus Step(){
			PlayerStats[] players = PlayerManager.main.allPlayers;
			float timeFactor = 0;
			// Counts how many players are in the zone this frame, so the frame's time can be
			// shared among them.
			for(int i=0; i<PlayerManager.numPlayers; i++){
				int id = players[i].GetPlayerIndex();
				if(m_zone.playersInArea[id]){
					timeFactor += 1;
				}
			}

			for(int i=0; i<PlayerManager.numPlayers; i++){
				int id = players[i].GetPlayerIndex();
				if(m_zone.playersInArea[id]){
					// With two players inside and a 0.02 s frame, each gets 0.01 s; a lone player
					// gets the full 0.02 s. The division only happens for players inside the zone,
					// so timeFactor is never 0 here.
					m_playerTimes[id] += Time.deltaTime/timeFactor;
				}
			}
			
			UpdateSquareMark();
			OnRecalculateMatchPercentage(null);
			
			return base.Step();
		}
		
		protected override void OnGameFinished(){
			base.OnGameFinished();
			Game.Get().GetPickUp().enabled = false;
			Game.Get().GetPickUp().SetStatus(PickUp.Status.Deactive);
		}

		protected override void OnFinish(){
			// A win slows time to 0.1, pulses every winning-team player, waits 0.3, restores time,
			// then shows either the quick transition or the score screen.
			if(finishMode == FinishMode.Won){
				ActionList list = new ActionList();
				list.Add(new BlockActivePlayersAtackAction());
				list.Add(new Game.SetStateAction(Game.State.Results));
				list.Add(new MultiplyTimeAction(m_slowMoDummy, 0.1f));
				for(int i=0; i<winningTeam.Count; i++){
					list.Add(winningTeam[i].c_playerPulseEffects.WaveMatchEndExecuteAction());
				}
				list.Add(new WaitAction(0.3f));
				list.Add(new FinishTimeMultiplierAction(m_slowMoDummy));

				if(GameMetaMode.current.quickTransitionBetweenMatches){
					list.Add(MatchToMatchTransition.Get());
				}
				else{
					list.Add(ScoreScreen.Get());
				}

				list.Execute();
			}
			
			// The zone is deactivated on every finish, whether or not the match was won.
			m_zone.SetState(Zone.State.Deactive);
			
			base.OnFinish();
		}

		protected override void OnStop(){
			m_zone.SetState(Zone.State.Deactive);
			base.OnStop();
		}
		
		override public void UpdateSquareMark(PlayerStats killer = null){
			winningPlayer = null;
			winningTeam = null;
			// The search starts above 0.01, so no team is marked until it has some time in the
			// zone, and on ties the first player found keeps the lead.
			float bestScore = 0.01f;
			List<PlayerStats> all = PlayerManager.main.activePlayers;
			for(int i=0; i<all.Count; i++){
				float score = teams[all[i].GetTeam()].GetTotalTime(m_playerTimes);
				if(score>bestScore){
					winningTeam = teams[all[i].GetTeam()];
					winningPlayer = all[i];
					bestScore = score;
				}
			}
			
			if(winningPlayer==null){
				return;
			}
			
			//Check if the marked team has changed 
			int markedTeam = -1;
			if(m_markedPlayer!=null){
				markedTeam = m_markedPlayer.GetTeam();
			}
			
			// Sound and square hand-over only happen when the lead passes to a different team.
			if(winningPlayer.GetTeam()==markedTeam){
				return;
			}
			
			SoundLibrary.Get().PlaySound(SoundLibrary.EffectList.GainWinnerSquare, winningPlayer.gameObject);
			m_markedPlayer = winningPlayer;
			
			FindWinningSquaresAndGiveToTeam(winningPlayer.GetTeam());
		}

		public void OnPickUpCatched(lemon.Event caller){
			if(!isActive){
				return;
			}
				// The next position is recorded even when the zone isn't running; only an Active
				// or Showing zone is told to finish early.
				m_zone.nextPosition = Game.Get().GetPickUp().c_twoSidedMeshControl.transform.position;
			
			if(m_zone.state == Zone.State.Active || m_zone.state == Zone.State.Showing){
				m_zone.SetState(Zone.State.Finishing);
			}
		}
		
		private void OnKill(GameObject killer){

		}
		
		protected override void SetScenarioParams(ScenarioArea scenarioArea){
			//Choose scenario here
			int colorOffset = 1;
			// All four slots start taken, and only active players' indexes are freed. colorOffset
			// becomes the lowest free index: with players 0 and 1 active it is 0 (the first free
			// slot). If all four are active, it stays 1.
			bool[] taken = new bool[]{true, true, true, true};
			for(int i=0; i<PlayerManager.main.numActivePlayers; i++){
				taken[PlayerManager.main.activePlayers[i].GetPlayerIndex()] = false;
			}
			for(int i=0; i<taken.Length; i++){
				if(taken[i]){
					colorOffset = i;
					break;
				}
			}
						
			//Set parameters
			scenarioArea.colorOffset = colorOffset;
			scenarioArea.mainSide = 0;
		}
		
		public void OnScenarioAreaChange(lemon.Event caller){
		}
		
		public float GetKillGoal(){
			return m_scoreGoal;
		}

		public override float GetTeamOfPlayerScore(PlayerStats player){
			// This is the team's remaining time to the goal, floored at 0: a goal of 15.01 with 10
			// s gathered gives 5.01.
			return Mathf.Max( m_scoreGoal - teams[player.GetTeam()].GetTotalTime(m_playerTimes), 0);
		}

		public override float GetPlayerIndividualScore(PlayerStats player){
			return Mathf.Max( m_scoreGoal - m_playerTimes[player.GetPlayerIndex()], 0);
		}

		public override float GetInitialScore(PlayerStats player){
			return m_scoreGoal;
		}

		public override bool IsMatchPoint(){
			PlayerStats[] players = PlayerManager.main.allPlayers;
			float bestScore = 0;
			for(int i=0; i<players.Length; i++){
				// Match point uses the best single player's time, not team totals: with a goal of
				// 15.01, it triggers at 12.008 s.
				bestScore = Mathf.Max(bestScore, m_playerTimes[i]);
			}
			return bestScore>=m_scoreGoal*0.8f;
		}
		
		public override float CalculateMatchPercentage(){
			PlayerStats[] players = PlayerManager.main.allPlayers;
			float bestScore = 0;
			for(int i=0; i<teams.Length; i++){
				bestScore = Mathf.Max(bestScore, teams[i].GetTotalTime(m_playerTimes));
			}
			
			// The best team's share of the goal: 7.5 s of 15.01 passes about 0.5 on to
			// UpdateCompletePercenage.
			UpdateCompletePercenage(bestScore/m_scoreGoal);
			return m_currentMatchCompleted;
		}
		
		public override bool CheckWinCondition(){
			for(int i=0; i<teams.Length; i++){
				// Any team whose total time reaches the goal ends the match.
				if((m_scoreGoal - teams[i].GetTotalTime(m_playerTimes))<=0){
					return true;
				}
			}
			
			return false;
		}
		
		public override bool CheckFailCondition () {
			// This mode has no fail condition.
			return false;
		}
	}
}
