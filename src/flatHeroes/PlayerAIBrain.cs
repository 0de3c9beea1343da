/*
 * Drives a computer-controlled player each frame: it picks a goal for the current game mode, fires
 * melee, dash, shoot and bullet-repel actions, and walks to the goal along a path of typed nodes
 * built over the platform graph from AIHelper. Three action lists are kept apart: m_currentActions
 * holds movement, m_attackActions holds attacks and takes priority (starting an attack stops
 * movement), and m_shootActions runs shooting on its own. FindPathTo builds m_lastPath,
 * GoToTargetPosition turns it into actions through GenerateGoToNode, and the AddNodes helpers add
 * the wall-climb, jump and drop nodes between platforms. m_noobLevel, clamped to 0..1, is shifted
 * by score and sets how often the player hesitates, misses or skips a reaction.
 */
using UnityEngine;
using System.Collections.Generic;


namespace flatHeroes {
	/// <summary>
	/// Works only alongside a PlayerStats and a PlayerAIInterface on the same GameObject, both
	/// fetched in Start.
	/// </summary>
	public class PlayerAIBrain : MonoBehaviour {
		/// <summary>
		/// Movement plan built by GoToTargetPosition; it is stopped whenever an attack starts, on
		/// some player collisions, and when the target moves.
		/// </summary>
		lemon.ActionParallelList m_currentActions = new lemon.ActionParallelList();
		/// <summary>
		/// Attack plan. While it is active, GoToTargetPosition and every TryTo attack method return
		/// early, so an attack in progress is never replaced.
		/// </summary>
		lemon.ActionParallelList m_attackActions = new lemon.ActionParallelList();
		lemon.ActionParallelList m_shootActions = new lemon.ActionParallelList();

		/// <summary>
		/// Target used for the path that is running now; GoToTargetPosition compares it with
		/// m_currentTargetPosition to decide whether to rebuild.
		/// </summary>
		Vector3 m_previousTargetPosition;
		Vector3 m_currentTargetPosition;

		/// <summary>
		/// Distance limits in world units: melee when the adjusted distance is at most 0.5, dash
		/// and then attack when the distance is at most 2.
		/// </summary>
		float m_minDashAttackDistance = 2;
		float m_minAttackDistance = 0.5f;

		PlayerStats m_player;
		public PlayerStats player { get {return m_player;} }

		PlayerAIInterface m_playerAiInterface;

		/// <summary>
		/// Opponent being chased. It is set by TryToAttackEnemy and PlayRunner and may be left over
		/// from an earlier frame.
		/// </summary>
		PlayerStats m_enemyPlayer;

		/// <summary>
		/// Bit mask, not a layer index; only used as the layer filter for the SphereCast
		/// line-of-sight checks.
		/// </summary>
		int m_platformLayer;

		float m_jumpedFromWall = -1;

		/// <summary>
		/// Reused list so each path rebuild clears it and adds to it again; OnDrawGizmos also reads
		/// it.
		/// </summary>
		List<PlayerPathNode> m_lastPath = new List<PlayerPathNode>();

		/// <summary>
		/// Ranges over 0..1 once the play methods clamp it. Higher values mean more waits, more
		/// random offsets and fewer reactions.
		/// </summary>
		float m_noobLevel;
		/// <summary>
		/// Rate of change for m_noobLevel, clamped to -0.5..0.3 in
		/// UpdateNoobAccelerationBasedOnScore.
		/// </summary>
		float m_noobLevelAcceleration;

		/// <summary>
		/// Seconds the current movement plan has run since the last random-cancel check.
		/// </summary>
		float m_cancelActionsTimer;

		// Use this for initialization
		void Start () {
			// Each AI starts with its own random level, so two bots in one match play at different
			// strengths.
			m_noobLevel = Random.Range(0.2f, 0.8f);
			m_player = gameObject.GetComponent<PlayerStats>();
			m_playerAiInterface = gameObject.GetComponent<PlayerAIInterface>();

			// Shifting 1 by the layer index turns it into the mask that Physics casts expect.
			m_platformLayer = 1 << LayerMask.NameToLayer("PlatformLayer");
		}

		protected void OnCollisionEnter(Collision collision) {
			// Bumping into another player drops the movement plan 60% of the time, so the next
			// path is built from the new position.
			if (collision.gameObject.CompareTag( PlayerStats.playerTag ) && Random.value < 0.6f) {
				CancelCurrentActions();
			}
		}
		
		// Update is called once per frame
		void Update () {
			// The component stays on the object but does nothing unless the controller is of
			// AIBrain type.
			if (m_player.c_playerController.type != lemon.MenuInput.ControllerType.AIBrain) {
				return;
			}
			if (m_player.IsAlive() && !m_player.IsFrozen()) {
				// For half a second after this player's attack circle repels something, no
				// decision is made and any running actions continue.
				if (Time.time - m_player.c_attackCircle.timeStampOfLastRepel < 0.5f) {
					return;
				}
				// One play method per mode. A mode not listed here leaves the AI idle.
				switch (Game.Get().GetMode()) {
				case Game.Mode.DeathMatch:
					PlayDeathMatch();
					break;
				case Game.Mode.Catch:
					PlayCatch();
					break;
				case Game.Mode.Runner:
					PlayRunner();
					break;
				case Game.Mode.Zones:
					PlayZones();
					break;
				}
			}
		}

		/// <summary>
		/// Zones mode: react first (repel, attack enemy, attack pickup in that order), then head
		/// for the zone's centre unless holding the zone is already enough.
		/// </summary>
		void PlayZones() {
			UpdateNoobAccelerationBasedOnScore();
			// Example: acceleration 0.3 raises the level by 0.3*0.05 = 0.015 per second, so a full
			// swing from 0 to 1 takes over a minute.
			m_noobLevel = Mathf.Clamp01(m_noobLevel + m_noobLevelAcceleration * 0.05f * Time.deltaTime);
			if (!TryToRepelBullets()) {
				if (!TryToAttackEnemy()) {
					TryToAttackPickUp();
				}
			}
			// The zone's transform position is the goal. The pathing at the end of the method
			// reads it.
			m_currentTargetPosition = FindPositionInZone();
			bool goToTargetPosition = false;
			ZonesVersus zonesMode = Game.zonesVersusMode;
			// Standing on the floor inside the zone is the case where the player may stop moving.
			if (zonesMode.zone.playersInArea[m_player.GetPlayerIndex()] && m_player.c_playerMovement.OnFloor()) {
				// A member of the winning team inside the zone drops its movement and stays put.
				if (zonesMode.winningTeam.Contains(m_player)) {
					CancelCurrentActions();
					goToTargetPosition = true;
				} else {
					// A losing player stays only when no player of another team is in the zone;
					// otherwise it keeps moving and fighting.
					bool hasFoesInZone = false;
					List<PlayerStats> players = PlayerManager.main.activePlayers;
					for (int i=0; i<players.Count; ++i) {
						PlayerStats p = players[i];
						if (p.GetTeam() != m_player.GetTeam() && zonesMode.zone.playersInArea[p.GetPlayerIndex()]) {
							hasFoesInZone = true;
							break;
						}
					}
					if (!hasFoesInZone) {
						CancelCurrentActions();
						goToTargetPosition = true;
					}
				}
			}
			// The flag means "stay here", so when it is set no new path is built and the cancelled
			// movement stays cancelled.
			if (!goToTargetPosition) {
				GoToTargetPosition();
			}
		}

		/// <summary>
		/// Runner mode: find the nearest living member of the runner team, which may be this player
		/// itself.
		/// </summary>
		void PlayRunner() {
			UpdateNoobAccelerationBasedOnScore();
			m_noobLevel = Mathf.Clamp01(m_noobLevel + m_noobLevelAcceleration * 0.05f * Time.deltaTime);
			// Reset each frame so the search below decides the target afresh.
			m_enemyPlayer = null;
			GameMode.Team team = Game.runnerMode.runnerTeam;
			float minDist = Mathf.Infinity;
			if (team != null) {
				for (int i=0; i<team.Count; ++i) {
					PlayerStats p = team[i];
					if (p.IsAlive()) {
						// Squared distance is enough to compare, so no square root is taken.
						float dist = (transform.position - p.transform.position).sqrMagnitude;
						if (dist < minDist) {
							m_enemyPlayer = p;
							minDist = dist;
						}
					}
				}
			}
			// No living runner: fall back to chasing the pickup as in Catch.
			if (m_enemyPlayer == null) {
				PlayCatch();
			} else if (m_enemyPlayer == m_player) {
				m_currentTargetPosition = FindPositionFarFromPlayers();
				TryToRepelBullets();
				GoToTargetPosition();
			} else {
				// A chaser aims its path, its shot and its melee at the nearest runner.
				m_currentTargetPosition = m_enemyPlayer.transform.position;
				TryToShootEnemy(m_enemyPlayer);
				TryToAttackEnemy();
				GoToTargetPosition();
			}
		}

		/// <summary>
		/// Death match: the same reaction order as Zones, then chase whichever enemy
		/// TryToAttackEnemy last chose.
		/// </summary>
		void PlayDeathMatch() {
			UpdateNoobAccelerationBasedOnScore();
			m_noobLevel = Mathf.Clamp01(m_noobLevel + m_noobLevelAcceleration * 0.05f * Time.deltaTime);
			if (!TryToRepelBullets()) {
				if (!TryToAttackEnemy()) {
					TryToAttackPickUp();
				}
			}
			// With no enemy found, the previous target is kept.
			if (m_enemyPlayer != null) {
				m_currentTargetPosition = m_enemyPlayer.transform.position;
			}
			GoToTargetPosition();
		}

		/// <summary>
		/// Catch mode: attack the pickup when in reach, otherwise walk to it while it is active.
		/// </summary>
		void PlayCatch() {
			UpdateNoobAccelerationBasedOnScore();
			m_noobLevel = Mathf.Clamp01(m_noobLevel + m_noobLevelAcceleration * 0.05f * Time.deltaTime);
			if (TryToAttackPickUp()) {
				CancelCurrentActions();
			}
			PickUp pickUp = Game.Get().GetPickUp();
			// When the pickup is not active, the target from earlier frames is kept.
			if (pickUp != null && pickUp.status == PickUp.Status.Active) {
				m_currentTargetPosition = pickUp.currentPosition;
			}
			GoToTargetPosition();
		}

		/// <summary>
		/// Compares this player's score with the room and nudges m_noobLevelAcceleration. A score
		/// here is the initial score minus the individual score, the same for every player.
		/// </summary>
		void UpdateNoobAccelerationBasedOnScore() {
			List<PlayerStats> activePlayers = PlayerManager.main.activePlayers;
			if (activePlayers.Count == 0) {
				return;
			}
			// For example initial 10 and individual 7 gives 3.
			float myScore = GameMode.current.GetInitialScore(m_player) - GameMode.current.GetPlayerIndividualScore(m_player);
			float aiTotal = 0;
			float playerTotal = 0;
			float aiTotalAvg = 0;
			float playerTotalAvg = 0;
			for (int i=0; i<activePlayers.Count; ++i) {
				PlayerStats p = activePlayers[i];
				if (p.c_playerController.IsAI()) {
					aiTotal += 1;
					aiTotalAvg += GameMode.current.GetInitialScore(p) - GameMode.current.GetPlayerIndividualScore(p);
				} else {
					playerTotal += 1;
					playerTotalAvg += GameMode.current.GetInitialScore(p) - GameMode.current.GetPlayerIndividualScore(p);
				}
			}
			// Divides by the count of human players and of AI players; a group with no members
			// keeps an average of 0.
			if (playerTotal > 0) playerTotalAvg /= playerTotal;
			if (aiTotal > 0) aiTotalAvg /= aiTotal;
			// Human players weigh 0.7 and AI players 0.3 in the reference score.
			float avarageScore = playerTotalAvg*0.7f + aiTotalAvg*0.3f;
			// The random factor lies in -0.05..0.3, so it is mostly positive. When the reference
			// is above this player's value, acceleration usually drops, and it usually rises when
			// below. Example: reference 5, mine 3, factor 0.2, dt 0.02 gives a change of -0.008.
			m_noobLevelAcceleration -= (avarageScore - myScore)*Random.Range(-0.05f, 0.3f)*Time.deltaTime;
			m_noobLevelAcceleration = Mathf.Clamp(m_noobLevelAcceleration, -0.5f, 0.3f);
		}

		/// <summary>
		/// Stops only movement; attack and shoot actions keep running.
		/// </summary>
		public void CancelCurrentActions() {
			m_currentActions.Stop();
		}

		/// <summary>
		/// Keeps a movement plan running toward m_currentTargetPosition, and rebuilds it from a new
		/// path once the old one has ended or been cancelled.
		/// </summary>
		void GoToTargetPosition() {
			// An attack owns the body while it runs, so neither movement checks nor replanning
			// happen.
			if (m_attackActions.isActive) {
				return;
			}
			if (m_currentActions.isActive) {
				// After more than 8 seconds on one plan, a random cancel is rolled once and the
				// timer restarts. Example: level 0.5 gives 0.5*0.3 + 0.02 = 0.17.
				if (m_cancelActionsTimer > 8) {
					if (Random.value < m_noobLevel*0.3f +0.02f) {
						CancelCurrentActions();
					}
					m_cancelActionsTimer = 0;
				} else {
					m_cancelActionsTimer += Time.deltaTime;
				}
				// A target that moved more than about 1.58 units (squared 2.5) since planning
				// makes the plan stale, so it is cancelled and rebuilt on a later frame.
				if ((m_previousTargetPosition - m_currentTargetPosition).sqrMagnitude > 2.5f) {
					m_cancelActionsTimer = 0;
					CancelCurrentActions();
				}
			} else {
				// Remembers the target the new plan is built for, which the staleness check above
				// uses.
				m_previousTargetPosition = m_currentTargetPosition;
				// Empty only when AIHelper has no node map; otherwise FindPathTo always ends the
				// list with a node at the target.
				FindPathTo(transform.position, m_currentTargetPosition, m_lastPath);
				if (m_lastPath.Count > 0) {
					m_currentActions.Clear();
					// A sequential list: each node's actions finish before the next node starts.
					lemon.ActionList actionList = new lemon.ActionList();
					// The first leg starts at the current position; each later leg starts from the
					// node before it.
					actionList.Add(GenerateGoToNode(transform.position, m_lastPath[0]));
					for (int i=1; i<m_lastPath.Count; ++i) {
						actionList.Add(GenerateGoToNode(m_lastPath[i-1].position, m_lastPath[i]));
						// Ends holding the last node's position.
						m_currentTargetPosition = m_lastPath[i].position;
						// A wait after a Platform node happens only when the level is above 0.5.
						// Example: level 1 gives 1*0.5 - 0.25 = 0.25, a 25% chance to pause for up
						// to 1.5 seconds.
						if (m_lastPath[i-1].nodeType == PlayerPathNode.NodeType.Platform && m_noobLevel*0.5f - 0.25f > Random.value) {
							actionList.Add(new lemon.WaitAction(Random.Range(0, m_noobLevel*1.5f)));
						}
					}
					m_currentActions.Add(actionList);
					m_currentActions.Execute();
				}
			}
		}

        /// <summary>
        /// Returns true when it has started an attack plan, which also stops movement. It sets
        /// m_enemyPlayer as a side effect once past the cooldown check.
        /// </summary>
        bool TryToAttackEnemy()
        {
			if (m_attackActions.isActive || m_player.c_attackCircle.remainingCooldown > 0.01f) {
				return false;
			}
			m_enemyPlayer = FindClosestPlayer();
			if (m_enemyPlayer == null) {
				return false;
			}
			Vector3 targetPosition = m_enemyPlayer.transform.position;
			// Aim error of up to ±2*level on each of x and y, so a level of 0.5 can miss by a full
			// unit per axis.
			targetPosition += new Vector3(Random.Range(-m_noobLevel, m_noobLevel), Random.Range(-m_noobLevel, m_noobLevel), 0)*2;
			Vector3 toTarget = targetPosition - transform.position;
			float distance = toTarget.magnitude;
			toTarget.Normalize();
			// Positive when the enemy moves away from this player, so a fleeing enemy counts as
			// farther: distance 0.45 with a velocity of 1 along the line gives 0.55, which is out
			// of melee range.
			float dot = Vector3.Dot(toTarget, m_enemyPlayer.GetComponent<Rigidbody>().velocity);
			float scoreDistance = distance + dot*0.1f;
			// Reached only when the level is above 0.3: at level 0.8 this hesitation branch is
			// taken half the time. A second draw, true at level 0.8 one time in five, fills the
			// attack list with a short wait, which blocks other attacks and movement until it
			// ends.
			if (Random.value + 0.3f < m_noobLevel) {
				if (Random.value + 0.6f < m_noobLevel) {
					m_currentActions.Stop();
					m_attackActions.Clear();
					m_attackActions.Add(new lemon.WaitAction(Random.Range(0.1f, m_noobLevel)*0.4f));
					m_attackActions.Execute();
					return true;
				}
				return false;
			}
			// Melee uses the velocity-adjusted distance, but the dash check below uses the plain
			// distance.
			if (scoreDistance <= m_minAttackDistance) {
				m_currentActions.Stop();
				m_attackActions.Clear();
				m_attackActions.Add(new AIAttackAction(m_playerAiInterface));
				m_attackActions.Execute();
				return true;
			} else if (!m_player.c_playerMovement.alreadyDashed && distance <= m_minDashAttackDistance) {
				m_currentActions.Stop();
				m_attackActions.Clear();
				m_attackActions.Add(new AIDashToTargetAction(m_playerAiInterface, targetPosition, true));
				// The delay lies in -0.05..0.1 plus 0..level; when it comes out zero or negative
				// the attack follows the dash with no delay.
				float delay = Random.Range(-0.05f, 0.1f);
				delay += Random.Range(0, m_noobLevel);
				if (delay <= 0) {
					m_attackActions.Add(new AIAttackAction(m_playerAiInterface));
				} else {
					m_attackActions.Add(new lemon.DelayedAction(new AIAttackAction(m_playerAiInterface), delay));
				}
				m_attackActions.Execute();
				return true;
			}
			return false;
		}

		/// <summary>
		/// Attack the active pickup: melee within 0.5, otherwise when within 2 and in clear sight,
		/// a jump-and-dash or a straight dash. Returns true when an attack plan started.
		/// </summary>
		bool TryToAttackPickUp() {
			if (m_attackActions.isActive || m_player.c_attackCircle.remainingCooldown > 0.01f) {
				return false;
			}
			PickUp pickUp = Game.Get().GetPickUp();
			if (pickUp == null || pickUp.status != PickUp.Status.Active) {
				return false;
			}
			Vector3 targetPosition = pickUp.currentPosition;
			// Smaller aim error than against players: ±0.5*level on each axis.
			targetPosition += new Vector3(Random.Range(-m_noobLevel, m_noobLevel), Random.Range(-m_noobLevel, m_noobLevel), 0)*0.5f;
			Vector3 toTarget = targetPosition - transform.position;
			float distance = toTarget.magnitude;
			toTarget.Normalize();
			if (distance <= m_minAttackDistance) {
				m_currentActions.Stop();
				m_attackActions.Clear();
				m_attackActions.Add(new AIAttackAction(m_playerAiInterface));
				m_attackActions.Execute();
				return true;
			} else if (distance <= m_minDashAttackDistance) {
				RaycastHit raycastHit;
				// A platform within 80% of the way blocks the approach, so no attack is tried.
				if (Physics.SphereCast(transform.position, 0.1f, toTarget, out raycastHit, distance*0.8f, m_platformLayer)) {
					return false;
				}
				Vector3 gravityNormal = Physics.gravity.normalized;
				// This is the target's height along the up axis, in world space, not relative to
				// this player.
				float jumpStrength = Vector3.Dot(targetPosition, -gravityNormal);
				// While touching something, the player jumps first, moves toward the pickup,
				// dashes after 0.2 seconds and attacks only if it got close.
				if (player.c_playerMovement.IsColliding()) {
					m_currentActions.Stop();
					m_attackActions.Clear();
					m_attackActions.Add(new AIJumpAction(m_playerAiInterface, jumpStrength, true));
					m_attackActions.Add(new AIMoveToTargetAction(m_playerAiInterface, targetPosition));
					AIDashToTargetAction dashAction = new AIDashToTargetAction(m_playerAiInterface, targetPosition, false);
					dashAction.SetDashEvenIfGoingToDirection(true);
					m_attackActions.AddWithDelay(dashAction, 0.2f);
					AIAttackAction attackAction = new AIAttackAction(m_playerAiInterface);
					attackAction.AttackOnlyIfCloseTo(targetPosition);
					m_attackActions.Add(attackAction);
					m_attackActions.Execute();
					return true;
				} else if (!player.c_playerMovement.alreadyDashed) {
					m_currentActions.Stop();
					m_attackActions.Clear();
					m_attackActions.Add(new AIDashToTargetAction(m_playerAiInterface, targetPosition, true));
					AIAttackAction attackAction = new AIAttackAction(m_playerAiInterface);
					attackAction.AttackOnlyIfCloseTo(targetPosition);
					m_attackActions.Add(attackAction);
					m_attackActions.Execute();
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Shoot at a random enemy in clear sight, or at the closest enemy when none is in sight.
		/// </summary>
		void TryToShootAnyEnemy() {
			if (!m_player.c_rangeAttack.isActive || !m_player.c_rangeAttack.canShootNow) {
				return;
			}
			List<PlayerStats> validEnemies = new List<PlayerStats>();
			List<PlayerStats> allEnemies = PlayerManager.main.activePlayers;
			foreach (PlayerStats p in allEnemies) {
				// A team of -1 means no team, so such players are never treated as allies.
				if (!p.IsAlive() || p == m_player || p.c_shield.IsActive() || (p.GetTeam() != -1 && p.GetTeam() == m_player.GetTeam())) {
					continue;
				}
				Vector3 toEnemy = p.transform.position - transform.position;
				float distance = toEnemy.magnitude;
				toEnemy.Normalize();
				RaycastHit raycastHit;
				// The sphere cast tests the full distance against platforms only; other players do
				// not block the line.
				if (Physics.SphereCast(transform.position, 0.1f, toEnemy, out raycastHit, distance, m_platformLayer)) {
					continue;
				}
				validEnemies.Add(p);
			}
			if (validEnemies.Count > 0) {
				TryToShootEnemy(validEnemies[Random.Range(0, validEnemies.Count)]);
			} else {
				PlayerStats closest = FindClosestPlayer();
				if (closest != null) {
					TryToShootEnemy(closest);
				}
			}
		}

		/// <summary>
		/// Starts a shot only when the ranged attack is on and ready and no shot is running, so a
		/// shot in progress is never replaced.
		/// </summary>
		void TryToShootEnemy(PlayerStats enemy) {
			if (!m_player.c_rangeAttack.isActive || !m_player.c_rangeAttack.canShootNow) {
				return;
			}
			if (!m_shootActions.isActive) {
				m_shootActions.Clear();
				// Aims at where the enemy would have been 0.2 seconds ago at its current velocity,
				// and passes the velocity to the action as well.
				AIShootAction shootAction = new AIShootAction(m_playerAiInterface, enemy.transform.position - enemy.GetComponent<Rigidbody>().velocity*0.2f);
				shootAction.SetAddSomeRandom(true);
				shootAction.SetSpeed(enemy.GetComponent<Rigidbody>().velocity);
				m_shootActions.Add(shootAction);
				m_shootActions.Execute();
			}
		}

		/// <summary>
		/// Swings the melee attack at an incoming bullet. Returns true when a swing was queued.
		/// </summary>
		bool TryToRepelBullets() {
			if (m_attackActions.isActive || m_player.c_attackCircle.remainingCooldown > 0.01f) {
				return false;
			}
			// Example: level 0.5 skips 65% of the time, and any level of about 0.77 or more always
			// skips.
			if (Random.value < m_noobLevel*1.3f) {
				return false;
			}
			List<Bullet> bullets = InstancePoolManager<Bullet>.Get().GetActiveInstances();
			for (int i=0; i<bullets.Count; ++i) {
				Bullet bullet = bullets[i];
				Vector3 toPlayer = transform.position - bullet.transform.position;
				// Near 1 when the bullet flies straight at this player, 0 or less when it flies
				// across or away.
				float dot = Vector3.Dot(toPlayer.normalized, bullet.GetComponent<Rigidbody>().velocity.normalized);
				float sqrDistance = toPlayer.sqrMagnitude;
				// A bullet flying straight in triggers within about 3.16 units (dot 1 against
				// squared distance 10); a side-on bullet must be much closer.
				if (dot*10 > sqrDistance) {
					AIAttackAction repelAction = new AIAttackAction(m_playerAiInterface);
					// Added to the list without clearing it and without stopping movement, unlike
					// the other attack branches.
					m_attackActions.Add(repelAction);
					m_attackActions.Execute();
					return true;
				}
			}
			return false;
		}

		Vector3 FindPositionInZone() {
			return Game.zonesVersusMode.zone.transform.position;
		}

		/// <summary>
		/// Picks one of four corner points at ±45% of the scenario width around the world origin,
		/// placed away from groups of enemies and not too near this player.
		/// </summary>
		Vector3 FindPositionFarFromPlayers() {
			float refDistance = Game.Get().GetScenarioArea().GetWidth();
			// Enemies within a quarter of the width of a group's centre count as that group.
			float teamDistance = refDistance*0.25f;
			List<Vector3> enemyPositions = new List<Vector3>();
			List<PlayerStats> allEnemies = PlayerManager.main.activePlayers;
			foreach (PlayerStats p in allEnemies) {
				if (!p.IsAlive() || p == m_player || (p.GetTeam() != -1 && p.GetTeam() == m_player.GetTeam())) {
					continue;
				}
				bool foundTeamCenter = false;
				for (int i=0; i<enemyPositions.Count; ++i) {
					if ((p.transform.position - enemyPositions[i]).sqrMagnitude < teamDistance*teamDistance) {
						// Each match moves the group centre 30% toward the new enemy. One enemy
						// can shift several groups when it lies within reach of more than one.
						enemyPositions[i] = Vector3.Lerp(enemyPositions[i], p.transform.position, 0.3f);
						foundTeamCenter = true;
					}
				}
				if (!foundTeamCenter) {
					enemyPositions.Add(p.transform.position);
				}
			}
			float distance = refDistance*0.45f;
			Vector3[] candidatePositions = new Vector3[4] {
				new Vector3(distance, distance, 0),
				new Vector3(-distance, distance, 0),
				new Vector3(-distance, -distance, 0),
				new Vector3(distance, -distance, 0),
			};
			int bestCandidateIndex = 0;
			float bestCandidateScore = 0;
			for (int i=0; i<candidatePositions.Length; ++i) {
				// Squared distance from this corner to the nearest enemy group; it stays infinite
				// when there are no enemies.
				float shortestDistance = Mathf.Infinity;
				for (int enemyIndex = 0; enemyIndex < enemyPositions.Count; ++enemyIndex) {
					float sqrDistance = (candidatePositions[i] - enemyPositions[enemyIndex]).sqrMagnitude;
					if (sqrDistance < shortestDistance) {
						shortestDistance = sqrDistance;
					}
				}
				float closenessToMe = (candidatePositions[i] - transform.position).sqrMagnitude;
				// A corner must be farther than half the corner offset from this player (compared
				// squared). It is picked when its nearest-group distance minus its distance to
				// this player beats the stored best. When no corner qualifies, index 0 is
				// returned.
				if (closenessToMe > Mathf.Pow(distance*0.5f, 2) && shortestDistance - closenessToMe > bestCandidateScore) {
					bestCandidateIndex = i;
					bestCandidateScore = shortestDistance;
				}
			}
			return candidatePositions[bestCandidateIndex];
		}

		/// <summary>
		/// Nearest living, unfrozen, unshielded opponent (not self and not a teammate), or null
		/// outside the InGame state or when none qualifies.
		/// </summary>
		protected PlayerStats FindClosestPlayer() {
			if (Game.Get().GetState() != Game.State.InGame) {
				return null;
			}
			float shortestDistance = Mathf.Infinity;
			PlayerStats closePlayer = null;
			List<PlayerStats> allPlayers = PlayerManager.main.activePlayers;
			foreach (PlayerStats p in allPlayers) {
				if (!p.IsAlive() || p.IsFrozen() || p == m_player || p.c_shield.IsActive() || (p.GetTeam() != -1 && p.GetTeam() == m_player.GetTeam())) {
					continue;
				}
				float distance = (transform.position - p.transform.position).sqrMagnitude;
				if (distance < shortestDistance) {
					closePlayer = p;
					shortestDistance = distance;
				}
			}
			return closePlayer;
		}

		/// <summary>
		/// Turns one path node into a parallel group of actions that moves the player from
		/// previousPositon to that node; what is built depends on the node type.
		/// </summary>
		lemon.Action GenerateGoToNode(Vector3 previousPositon, PlayerPathNode targetNode) {
			lemon.ActionParallelList actionList = new lemon.ActionParallelList();
			Vector3 toTarget = targetNode.position - previousPositon;
			Vector3 moveDirection = toTarget.normalized;
			Vector3 gravityNormal = Physics.gravity.normalized;
			switch (targetNode.nodeType) {
			case PlayerPathNode.NodeType.Platform:
				AIMoveToTargetAction moveToDelayedAction = new AIMoveToTargetAction(m_playerAiInterface, targetNode.position);
				// When the player is touching something as the plan is built, the move may stop at
				// a different height.
				moveToDelayedAction.SetStopAtDifferentHeight(m_playerAiInterface.player.c_playerMovement.IsColliding());
				// The end direction is the horizontal part of the leg, so the player arrives
				// facing along its walk.
				moveToDelayedAction.SetEndDirection(lemon.MathUtils.RemoveAxisFromVector(moveDirection, gravityNormal), true);
				actionList.Add(moveToDelayedAction);
				break;
			case PlayerPathNode.NodeType.Static:
				AIMoveToTargetAction moveToDelayedAction2 = new AIMoveToTargetAction(m_playerAiInterface, targetNode.position);
				moveToDelayedAction2.SetStopAtDifferentHeight(m_playerAiInterface.player.c_playerMovement.IsColliding());
				actionList.Add(moveToDelayedAction2);
				break;
			case PlayerPathNode.NodeType.Air:
				lemon.ActionList airActions = new lemon.ActionList();
				Vector3 firstPosition = targetNode.position;
				// check if it can be a position transversal to the jump direction
				if (Vector3.Dot(-gravityNormal, targetNode.position - previousPositon) < 0.6f) {
					firstPosition = targetNode.position + targetNode.direction*0.8f;
				}
				AIMoveToTargetAction moveToDelayedAction1 = new AIMoveToTargetAction(m_playerAiInterface, firstPosition);
				// Movement back against the node's direction is not allowed while flying to it.
				moveToDelayedAction1.SetForbiddenDirection(-targetNode.direction);
				actionList.Add(moveToDelayedAction1);
				// A leg within about 18 degrees of straight up (dot above 0.95) adds a short move
				// along the node direction after 0.3 seconds.
				if (Vector3.Dot(moveDirection, -gravityNormal) > 0.95f) {
					AIMoveAction moveBackwardAction = new AIMoveAction(m_playerAiInterface, targetNode.direction, 0.3f);
					actionList.AddWithDelay(moveBackwardAction, 0.3f);
				}
				// The jump target is the node's absolute height along the up axis, not the height
				// difference.
				float requiredHeight = Vector3.Dot(targetNode.position, -gravityNormal);
				AIJumpAction jumpAction = new AIJumpAction(m_playerAiInterface, requiredHeight, false);
				// Only the x part of the leg is used as the jump direction.
				jumpAction.SetPreferredJumpDirection(new Vector3(moveDirection.x, 0, 0), false);
				Vector3 inAirToGo = lemon.MathUtils.RemoveAxisFromVector(toTarget, gravityNormal);
				float jumpCurrentHeight = 0.6f;
				// For a node closer than 0.6 units the jump is skipped when the player is already
				// above it.
				if (toTarget.sqrMagnitude < jumpCurrentHeight*jumpCurrentHeight) {
					jumpAction.SkipJumpIfAlreadyAbove(true);
				}
				airActions.Add(jumpAction);

				// The side vector lies in the play plane, at right angles to the node direction,
				// and is flipped so it never points against gravity.
				Vector3 sideDirection = Vector3.Cross(targetNode.direction, Vector3.forward);
				if (Vector3.Dot(sideDirection, gravityNormal) < 0) {
					sideDirection = -sideDirection;
				}
				Vector3 sideTargetPosition = targetNode.position;
				AIMoveStayOnSideAction moveStayOnSide = new AIMoveStayOnSideAction(m_playerAiInterface, sideTargetPosition, sideDirection, jumpAction);
				actionList.Add(moveStayOnSide);
				// The threshold is at most 0.1, so the dash is added at least 90% of the time and
				// only when not already heading that way.
				if (m_noobLevel*0.3f - 0.2f < Random.value) {
					AIDashToDirectionAction dashAction = new AIDashToDirectionAction(m_playerAiInterface, targetNode.direction);
					dashAction.SetPreferredDashPosition(targetNode.position, true);
					dashAction.SetDashOnlyIfNotAlreadyOnTheWay(true);
					airActions.Add(dashAction);
				}

				actionList.Add(airActions);
				break;
			case PlayerPathNode.NodeType.Wall:
				// Presses into the wall (against its normal) for 0.2 seconds, keeps pressing while
				// colliding, and cancels once past the node; its low priority lets other input
				// win.
				AIMoveAction moveAgainsWallAction = new AIMoveAction(m_playerAiInterface, -targetNode.direction, 0.2f);
				moveAgainsWallAction.SetKeepWhileColliding(targetNode.direction, 0.3f);
				moveAgainsWallAction.SetCancelIfPassedThisPoint(targetNode.position, targetNode.direction);
				moveAgainsWallAction.SetPriority(PlayerAIInterface.Priority.Low);
				actionList.Add(moveAgainsWallAction);
				break;
			}
			return actionList;
		}

		/// <summary>
		/// Fills pathNodes with a route from from to to: choose a platform to drop onto, hop
		/// greedily between reachable platforms, then add a final air node at to.
		/// </summary>
		void FindPathTo(Vector3 from, Vector3 to, List<PlayerPathNode> pathNodes) {
			pathNodes.Clear();
			AIHelper.PathNode[] nodeMap = AIHelper.Get().nodeMap;
			if (nodeMap == null) {
				return;
			}
			// A tiny platform at the starting point stands for the start when no graph node is
			// used.
			AIHelper.PathNode startNode = new AIHelper.PathNode(new AIHelper.PlatformNode(from, false, Vector2.one*0.01f));
			Vector3 gravityNormal = Physics.gravity.normalized;
			AIHelper.PathNode startNodeFallsInto = null;
			float shortestDistance = Mathf.Infinity;
			Vector3 toTargetNorm = (to - from).normalized;
			// Only platforms below the start are candidates. Their segment distance is reduced by
			// up to 1 when they lie toward the target, so a platform 2 away in the target's
			// direction scores 1.
			for (int i=0; i<nodeMap.Length; ++i) {
				Vector3 toNode = (nodeMap[i].platform.position - from).normalized;
				float distanceToNode = GetClosestDistance(nodeMap[i].platform, from);
				float inGravityDirection = Vector3.Dot(nodeMap[i].platform.position - from, -gravityNormal);
				if (inGravityDirection < 0) {
					distanceToNode -= Vector3.Dot(toTargetNorm, toNode);
					if (distanceToNode < shortestDistance) {
						startNodeFallsInto = nodeMap[i];
						shortestDistance = distanceToNode;
					}
				}
			}
			float targetDistance = Vector3.Distance(from, to);
			// The graph is used only when the target is farther than the best drop score; a target
			// that is near, or no platform below, leads straight to the final steps.
			if (targetDistance > shortestDistance) {
				AddPathNodeToList(null, startNodeFallsInto, pathNodes);
				bool isClose = false;
				startNode = startNodeFallsInto;
				List<AIHelper.PathNode> visitedNodes = new List<AIHelper.PathNode>();
				visitedNodes.Add(startNodeFallsInto);
				// Ends when no unvisited reachable platform is better, and since every chosen node
				// joins the visited list, the loop finishes.
				while (!isClose) {
					AIHelper.PathNode bestNode = null;
					float myClosestDistanceToTarget = GetClosestDistance(startNode.platform, to);
					float myDistanceToTargetInGravity = Vector3.Dot(to - startNode.platform.position, -gravityNormal);
					float bestScore = Mathf.Infinity;
					for (int i=0; i<startNode.reachableNodes.Count; ++i) {
						AIHelper.PathNode pathToConsider = startNode.reachableNodes[i];
						float consideredClosestDistance = GetClosestDistance(pathToConsider.platform, to);
						float consideredDistance = Vector3.Distance(startNode.platform.position, pathToConsider.platform.position);
						// A level candidate not more than 0.2 below the current one is skipped
						// when its ends, pushed 0.3 outward, lie on both sides of the target and
						// the target is 0 to 2.5 units below it, since the target is then right
						// under that platform.
						if (!pathToConsider.platform.isVertical) {
							float consideredHeight = Vector3.Dot(startNode.platform.position - pathToConsider.platform.position, -gravityNormal);
							if (consideredHeight < 0.2f) {
								float wallRepulsion = 0.3f;
								Vector3 finalEnd1 = pathToConsider.platform.end1 + (pathToConsider.platform.end1 - pathToConsider.platform.position).normalized*wallRepulsion;
								Vector3 finalEnd2 = pathToConsider.platform.end2 + (pathToConsider.platform.end2 - pathToConsider.platform.position).normalized*wallRepulsion;
								Vector3 finalEnd1ToTarget = to - finalEnd1;
								Vector3 finalEnd2ToTarget = to - finalEnd2;
								Vector3 finalEnd1ToTargetNoGrav = lemon.MathUtils.RemoveAxisFromVector(finalEnd1ToTarget, gravityNormal);
								Vector3 finalEnd2ToTargetNoGrav = lemon.MathUtils.RemoveAxisFromVector(finalEnd2ToTarget, gravityNormal);
								if (Vector3.Dot(finalEnd1ToTargetNoGrav, finalEnd2ToTargetNoGrav) < 0) {
									float distanceInYToClose = Vector3.Dot(to - pathToConsider.platform.position, -gravityNormal);
									if (distanceInYToClose < 0 && distanceInYToClose > -2.5f) {
										continue;
									}
								}
							}
						}
						// The step length counts fully and closeness to the target counts only 5%.
						float score = consideredDistance + consideredClosestDistance*0.05f;
						Vector3 toEnd1 = pathToConsider.platform.end1 - startNode.platform.position;
						Vector3 toEnd2 = pathToConsider.platform.end2 - startNode.platform.position;
						Vector3 toEnd1NoGrav = lemon.MathUtils.RemoveAxisFromVector(toEnd1, gravityNormal);
						Vector3 toEnd2NoGrav = lemon.MathUtils.RemoveAxisFromVector(toEnd2, gravityNormal);
						// Leaving a wall toward a platform that spans it horizontally adds the
						// lower end's height, which favours platforms at or below the wall.
						if (startNode.platform.isVertical && Vector3.Dot(toEnd1NoGrav, toEnd2NoGrav) < 0) {
							float distanceInYToBothEnds = Vector3.Dot(toEnd1, -gravityNormal);
							float distanceInYToBothEnds2 = Vector3.Dot(toEnd2, -gravityNormal);
							score += Mathf.Min(distanceInYToBothEnds, distanceInYToBothEnds2);
						}
						if (pathToConsider.platform.isVertical) {
							// A wall candidate more than 1 unit sideways gets a bonus of 0.1 times
							// the squared horizontal distance.
							if (toEnd1NoGrav.sqrMagnitude > 1) {
								score -= toEnd1NoGrav.sqrMagnitude*0.1f;
							}
						} else if (Vector3.Dot(toEnd1NoGrav, toEnd2NoGrav) < 0) {
							score += Mathf.Min(toEnd1NoGrav.sqrMagnitude, toEnd2NoGrav.sqrMagnitude)*0.1f;
						}
						float aboveTarget = Vector3.Dot(to - pathToConsider.platform.position, -gravityNormal);
						if (score < bestScore && !visitedNodes.Contains(pathToConsider)) {
							// A candidate must be closer to the target by segment distance, or lie
							// more than 1.5 units below the target and be vertically nearer to it
							// than the current platform.
							if ((aboveTarget > 1.5f && aboveTarget < myDistanceToTargetInGravity) || consideredClosestDistance < myClosestDistanceToTarget) {
								bestNode = pathToConsider;
								bestScore = score;
							}
						}
					}
					if (bestNode != null) {
						AddPathNodeToList(startNode, bestNode, pathNodes);
						startNode = bestNode;
						visitedNodes.Add(startNode);
					} else {
						isClose = true;
					}
				}
			}
			// Taken before the closing nodes are added, so the final air node's direction runs
			// from the last platform node to the target.
			Vector3 positionForFinal = transform.position;
			if (pathNodes.Count > 0) {
				positionForFinal = pathNodes[pathNodes.Count-1].position;
			}
			PlayerPathNode previousNode = null;
			if (pathNodes.Count > 0) {
				previousNode = pathNodes[pathNodes.Count-1];
			} else {
				previousNode = new PlayerPathNode(transform.position);
			}
			// The target is wrapped as a tiny platform so the same helper can add the steps needed
			// to leave the last platform.
			AIHelper.PathNode finalPlatform = new AIHelper.PathNode(new AIHelper.PlatformNode(to, false, Vector2.one*0.01f));
			AddNodesToSolveWayFromPreviousPlatform(previousNode, startNode, finalPlatform, pathNodes);
			PlayerPathNode finalNode = new PlayerPathNode(to);
			finalNode.SetIsAir(to - positionForFinal);
			pathNodes.Add(finalNode);
		}

		/// <summary>
		/// Shortest distance from the point to the segment between the platform's two ends.
		/// </summary>
		float GetClosestDistance(AIHelper.PlatformNode platform, Vector3 point) {
			return lemon.MathUtils.DistanceSegmentPoint(platform.end1, platform.end2, point);
		}

		/// <summary>
		/// Near a side wall (within 3 units), with a higher target on the same side of x = 0, adds
		/// a wall node 1.2 above and 0.1 inside the wall, then an air node 0.5 out and 0.5 up.
		/// Returns whether it added them.
		/// </summary>
		bool TryToAddWallNode(Vector3 targetPoint, Vector3 previousPosition, List<PlayerPathNode> pathNodes) {
			float scenarioHalfWidth = Game.Get().GetScenarioArea().GetWidth()*0.5f;
			float distanceToWall = scenarioHalfWidth - previousPosition.x;
			if (previousPosition.x < 0) {
				distanceToWall = -scenarioHalfWidth - previousPosition.x;
			}
			Vector3 gravityNormal = Physics.gravity.normalized;
			if (Mathf.Abs(distanceToWall) < 3 && Vector3.Dot(targetPoint - previousPosition, gravityNormal) < 0 && Mathf.Sign(previousPosition.x) == Mathf.Sign(targetPoint.x)) {
				Vector3 wallStart = previousPosition + Vector3.right*(distanceToWall - 0.1f*Mathf.Sign(distanceToWall)) - gravityNormal*1.2f;
				PlayerPathNode wallNode = new PlayerPathNode(wallStart);
				wallNode.SetIsWall(Vector3.right);
				pathNodes.Add(wallNode);
				Vector3 jumpAgainstWall = wallStart + Vector3.right*(-Mathf.Sign(distanceToWall)*0.5f) - gravityNormal*0.5f;
				PlayerPathNode jumpAgainstWallNode = new PlayerPathNode(jumpAgainstWall);
				jumpAgainstWallNode.SetIsAir(-gravityNormal);
				pathNodes.Add(jumpAgainstWallNode);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Appends the nodes that reach pathNode's platform from the list's last node, starting
		/// with the steps that leave the previous platform.
		/// </summary>
		void AddPathNodeToList(AIHelper.PathNode previousPathNode, AIHelper.PathNode pathNode, List<PlayerPathNode> pathNodes) {
			PlayerPathNode previousNode = null;
			if (pathNodes.Count > 0) {
				previousNode = pathNodes[pathNodes.Count-1];
			} else {
				previousNode = new PlayerPathNode(transform.position);
			}
			Vector3 gravityNormal = Physics.gravity.normalized;
			AIHelper.PlatformNode myPlatform = pathNode.platform;

			AddNodesToSolveWayFromPreviousPlatform(previousNode, previousPathNode, pathNode, pathNodes);
			// The leaving steps may have added nodes, so the last node is read again.
			if (pathNodes.Count > 0) {
				previousNode = pathNodes[pathNodes.Count-1];
			}

			if (myPlatform.isVertical) {
				Vector3 toEnd1 = myPlatform.end1 - previousNode.position;
				Vector3 toEnd2 = myPlatform.end2 - previousNode.position;
				Vector3 toEnd1NoGrav = lemon.MathUtils.RemoveAxisFromVector(toEnd1, gravityNormal);
				float toEnd1Height = Vector3.Dot(toEnd1, -gravityNormal);
				float toEnd2Height = Vector3.Dot(toEnd2, -gravityNormal);
				// A wall almost straight above or below (under 0.5 horizontally) with both ends on
				// the same side: if above, step 0.3 aside (to the right when exactly under) and
				// jump; if below, add nothing.
				if (toEnd1NoGrav.magnitude < 0.5f && (toEnd1Height > 0) == (toEnd2Height > 0)) {
					if (toEnd1Height > 0 && toEnd2Height > 0) {
						// A wall node already serves as the take-off, so the sidestep is not
						// needed.
						if (previousNode.nodeType != PlayerPathNode.NodeType.Wall) {
							Vector3 toPreviousNode = -toEnd1NoGrav;
							if (toPreviousNode.sqrMagnitude < 0.01f) {
								toPreviousNode = Vector3.right;
							}
							Vector3 betweenPreviousMe = previousNode.position + toPreviousNode.normalized*0.3f;
							PlayerPathNode betweenPreviousMeNode = new PlayerPathNode(betweenPreviousMe);
							pathNodes.Add(betweenPreviousMeNode);
							previousNode = betweenPreviousMeNode;
						}
						AddNodesToJumpToWall(myPlatform, previousNode, pathNodes);
					} else {
						// the platform is positioned right behind the previous platform, this path is not possible
					}
				} else {
					AddNodesToJumpToWall(myPlatform, previousNode, pathNodes);
				}
			} else {
				Vector3 toEnd1 = myPlatform.end1 - previousNode.position;
				Vector3 toEnd2 = myPlatform.end2 - previousNode.position;
				Vector3 toEnd1NoGrav = lemon.MathUtils.RemoveAxisFromVector(toEnd1, gravityNormal);
				Vector3 toEnd2NoGrav = lemon.MathUtils.RemoveAxisFromVector(toEnd2, gravityNormal);
				// The platform spans the last node horizontally, so it is directly above or below.
				if (Vector3.Dot(toEnd1NoGrav, toEnd2NoGrav) < 0) {
					// Here end1 is above the last node.
					if (Vector3.Dot(toEnd1, gravityNormal) < 0) {
						if (previousNode.nodeType == PlayerPathNode.NodeType.Wall) {
							bool shouldDash;
							Vector3 closerEnd = GetCloserPlatformEnd(myPlatform, previousNode.position, out shouldDash);
							AddNodesToJumpToPlatformEnd(closerEnd, shouldDash, previousNode, myPlatform, pathNodes);
						} else {
							bool shouldDash;
							Vector3 closerEnd = GetCloserPlatformEnd(myPlatform, previousNode.position, out shouldDash);
							Vector3 toCloser = closerEnd - previousNode.position;
							float distanceInGravity = Vector3.Dot(toCloser, -gravityNormal);
							float distanceInCross = (toCloser - distanceInGravity*-gravityNormal).magnitude;
							float farDistanceRequired = 0.35f;
							// A steep, high reach jumps straight: for example 2 up and 0.5 across
							// gives 0.25 < 0.35, and 2 > 1.5.
							if (distanceInCross/distanceInGravity < farDistanceRequired && distanceInGravity > 1.5f) {
								AddNodesToJumpToPlatformEnd(closerEnd, shouldDash, previousNode, myPlatform, pathNodes);
							} else {
								bool otherShouldDash;
								Vector3 otherCloserEnd = closerEnd;
								if (previousPathNode != null) {
									// Picks an end of the previous platform to run up from; when
									// it lies horizontally farther from closerEnd than from the
									// new platform's centre, it is chosen again with blocked ends
									// allowed.
									otherCloserEnd = GetCloserPlatformEnd(previousPathNode.platform, closerEnd, out otherShouldDash, true);
									float distanceInCrossToClose = lemon.MathUtils.RemoveAxisFromVector(otherCloserEnd - closerEnd, gravityNormal).magnitude;
									float distanceInCrossToENd = lemon.MathUtils.RemoveAxisFromVector(otherCloserEnd - myPlatform.position, gravityNormal).magnitude;
									if (distanceInCrossToClose > distanceInCrossToENd) {
										otherCloserEnd = GetCloserPlatformEnd(previousPathNode.platform, closerEnd, out otherShouldDash, false);
									}
								}
								Vector3 otherEndPosition_toPrevious = otherCloserEnd - previousNode.position;
								float diff_otherEndToPrevious = otherEndPosition_toPrevious.magnitude;
								// The horizontal run-up needed: for example 0.5 across and 1 up
								// gives 0.5 - 0.35 + 0.6 = 0.75.
								float diff_otherEndRequired = distanceInCross - farDistanceRequired*distanceInGravity + 0.6f;
								// Too little room: go to 0.3 before that end, jump out past it and
								// rise 70% of the height, then land 0.1 above closerEnd.
								if (diff_otherEndToPrevious < diff_otherEndRequired) {
									Vector3 targetDirectionNoGrav = lemon.MathUtils.RemoveAxisFromVector(toCloser, gravityNormal).normalized;
									Vector3 between = otherCloserEnd - targetDirectionNoGrav*0.3f - gravityNormal*0.1f;
									PlayerPathNode betweenNode = new PlayerPathNode(between);
									pathNodes.Add(betweenNode);
									Vector3 beforeJump = otherCloserEnd + (diff_otherEndRequired - diff_otherEndToPrevious + 0.6f)*targetDirectionNoGrav.normalized;
									beforeJump -= gravityNormal*distanceInGravity*0.7f;
									Vector3 endInSize = -gravityNormal + targetDirectionNoGrav*0.2f;
									PlayerPathNode beforeJumpNode = new PlayerPathNode(beforeJump);
									beforeJumpNode.SetIsAir(endInSize);
									pathNodes.Add(beforeJumpNode);
									PlayerPathNode landOnOtherNode = new PlayerPathNode(closerEnd - gravityNormal*0.1f);
									pathNodes.Add(landOnOtherNode);
								} else {
									// Enough room: walk the run-up distance toward the target and
									// jump from there.
									Vector3 targetDirectionNoGrav = lemon.MathUtils.RemoveAxisFromVector(toCloser, gravityNormal).normalized;
									Vector3 beforeJump = previousNode.position + targetDirectionNoGrav*diff_otherEndRequired;
									PlayerPathNode beforeJumpNode = new PlayerPathNode(beforeJump);
									pathNodes.Add(beforeJumpNode);
									AddNodesToJumpToPlatformEnd(closerEnd, shouldDash, beforeJumpNode, myPlatform, pathNodes);
								}
							}
						}
					} else {
						// the platform is entering into another platform, that means is only navigable from one of its ends
					}
				} else {
					// Not spanning: use end1 unless it is blocked, or end2 is free and nearer, and
					// take that end's danger flag.
					bool endIsDangerous = myPlatform.IsEnd1Dangerous();
					Vector3 closerEnd = myPlatform.end1;
					if (myPlatform.IsEnd1Blocked() || (!myPlatform.IsEnd2Blocked() && toEnd1.sqrMagnitude > toEnd2.sqrMagnitude)) {
						closerEnd = myPlatform.end2;
						endIsDangerous = myPlatform.IsEnd2Dangerous();
					}
					AddNodesToJumpToPlatformEnd(closerEnd, endIsDangerous, previousNode, myPlatform, pathNodes);
				}
			}
		}

		/// <summary>
		/// Adds the nodes needed to get off previousPathNode toward pathNode. Nothing is added when
		/// there is no previous platform.
		/// </summary>
		void AddNodesToSolveWayFromPreviousPlatform(PlayerPathNode previousNode, AIHelper.PathNode previousPathNode, AIHelper.PathNode pathNode, List<PlayerPathNode> pathNodes) {
			Vector3 gravityNormal = Physics.gravity.normalized;
			AIHelper.PlatformNode myPlatform = pathNode.platform;
			if (previousPathNode != null) {
				if (previousPathNode.platform.isVertical) {
					float endHeight1 = Vector3.Dot(myPlatform.end1 - previousNode.position, -gravityNormal);
					float endHeight2 = Vector3.Dot(myPlatform.end2 - previousNode.position, -gravityNormal);
					bool shouldDash;
					Vector3 closerEnd = GetCloserPlatformEnd(myPlatform, previousNode.position, out shouldDash);
					// True when the last node's direction points away from the chosen end of the
					// new platform.
					bool keepGoing = Vector3.Dot(previousNode.direction, closerEnd - previousNode.position) < 0;
					// From a wall, when the new platform is fully above or on the far side, climb
					// the wall by alternating air and wall nodes up to near its top.
					if ((endHeight1 > 0 && endHeight2 > 0) || keepGoing) {
						Vector3 toLeave1 = previousPathNode.platform.end1;
						Vector3 toLeave2 = previousPathNode.platform.end2;
						float heightEnd1 = Vector3.Dot(toLeave1, -gravityNormal);
						float heightEnd2 = Vector3.Dot(toLeave2, -gravityNormal);
						Vector3 farInMyEnd = toLeave1;
						if (heightEnd2 > heightEnd1) {
							farInMyEnd = toLeave2;
						}
						Vector3 wallNormal = previousNode.direction;
						// The climb ends 0.4 below the wall's higher end and 0.1 out along the
						// wall normal.
						farInMyEnd += gravityNormal*0.4f + wallNormal*0.1f;
						float distanceBettweenPoints = 0.7f;
						Vector3 stepDistance = farInMyEnd - previousNode.position;
						float distanceToMove = stepDistance.magnitude;
						// One step per 0.7 units: a climb of 3 units gives 4 points, so three air
						// and wall pairs at t = 1/3, 2/3 and 1.
						int numberOfWallPoints = Mathf.FloorToInt(distanceToMove/distanceBettweenPoints);
						if (numberOfWallPoints < 2 && endHeight1 > distanceBettweenPoints && endHeight1 > distanceBettweenPoints) {
							numberOfWallPoints = 2;
						}
						for (int i=1; i<numberOfWallPoints; ++i) {
							float t = (float)i/(float)(numberOfWallPoints-1);
							Vector3 wallPosition = previousNode.position + stepDistance*t;
							// Each air node sits 0.2 off the wall and 0.28 below its wall node,
							// and aims at the wall horizontally.
							Vector3 airPosition = wallPosition + wallNormal*0.2f + gravityNormal*distanceBettweenPoints*0.4f;
							Vector3 airDir = lemon.MathUtils.RemoveAxisFromVector(wallPosition - airPosition, gravityNormal);
							// Long climbs (more than 4 points) advance two steps at a time in
							// their first half, with a jump 0.6 off the wall aimed straight back
							// at it.
							if (numberOfWallPoints > 4 && i < numberOfWallPoints/2) {
								wallPosition = previousNode.position + stepDistance*(t + 1.0f/(numberOfWallPoints-1));
								airPosition = wallPosition + wallNormal*0.6f + gravityNormal*distanceBettweenPoints*0.4f;
								airDir = wallPosition - airPosition;
								++i;
							}
							PlayerPathNode airNode = new PlayerPathNode(airPosition);
							airNode.SetIsAir(airDir);
							pathNodes.Add(airNode);
							PlayerPathNode wallNode = new PlayerPathNode(wallPosition);
							wallNode.SetIsWall(wallNormal);
							pathNodes.Add(wallNode);
						}
					} else if (endHeight1 < 0 && endHeight2 < 0) {
					}
				} else {
					float heightDiff = Vector3.Dot(myPlatform.position - previousNode.position, -gravityNormal);
					// From a level platform, a target more than 1 unit lower means walking off the
					// previous platform's nearer usable end.
					if (heightDiff < -1) {
						bool endIsDangerous;
						Vector3 closerEnd = GetCloserPlatformEnd(previousPathNode.platform, myPlatform.position, out endIsDangerous);
						AddNodesToGoDownPlatform(closerEnd, endIsDangerous, previousNode, previousPathNode.platform, pathNodes);
					}
				}
			}
		}

		/// <summary>
		/// Walks to closerEnd and off it: adds a node 0.5 inside the end when the start is more
		/// than 1 away horizontally, then a node past the end.
		/// </summary>
		void AddNodesToGoDownPlatform(Vector3 closerEnd, bool isDangerous, PlayerPathNode previousNode, AIHelper.PlatformNode platform, List<PlayerPathNode> pathNodes) {
			Vector3 gravityNormal = Physics.gravity.normalized;
			Vector3 toEnd = closerEnd - previousNode.position;
			Vector3 toEndNoGrav = lemon.MathUtils.RemoveAxisFromVector(toEnd, gravityNormal);
			float wantedDistanceFromEnd = 1.0f;
			if (toEndNoGrav.sqrMagnitude > wantedDistanceFromEnd*wantedDistanceFromEnd) {
				float overpassDistance = 0.5f;
				Vector3 overpassEnd = closerEnd + (platform.position - closerEnd).normalized*overpassDistance;
				PlayerPathNode overpassEndNode = new PlayerPathNode(overpassEnd);
				pathNodes.Add(overpassEndNode);
			}
			// A dangerous end is passed by 0.3 only and marked Static; a safe end is passed by
			// 0.5.
			if (isDangerous) {
				float overpassDistance = 0.3f;
				Vector3 overpassEnd = closerEnd + (closerEnd - platform.position).normalized*overpassDistance;
				PlayerPathNode overpassEndNode = new PlayerPathNode(overpassEnd);
				overpassEndNode.SetIsStatic();
				pathNodes.Add(overpassEndNode);
			} else {
				float overpassDistance = 0.5f;
				Vector3 overpassEnd = closerEnd + (closerEnd - platform.position).normalized*overpassDistance;
				PlayerPathNode overpassEndNode = new PlayerPathNode(overpassEnd);
				pathNodes.Add(overpassEndNode);
			}
		}

		/// <summary>
		/// Adds a run-up air node and a wall node for jumping onto a vertical platform. Here
		/// closerEnd is the higher end and farEnd the lower one.
		/// </summary>
		void AddNodesToJumpToWall(AIHelper.PlatformNode wallToGo, PlayerPathNode previousNode, List<PlayerPathNode> pathNodes) {
			Vector3 gravityNormal = Physics.gravity.normalized;
			Vector3 closerEnd = wallToGo.end1;
			Vector3 farEnd = wallToGo.end2;
			if (Vector3.Dot(closerEnd, -gravityNormal) < Vector3.Dot(farEnd, -gravityNormal)) {
				closerEnd = wallToGo.end2;
				farEnd = wallToGo.end1;
			}
			Vector3 diffToWall = lemon.MathUtils.RemoveAxisFromVector(wallToGo.position - previousNode.position, gravityNormal);
			float wallDistance = diffToWall.magnitude;
			// When the start is almost level with the wall line, a 0.1 unit offset along the
			// horizontal part of (1, 1, 0) is used so the direction is not zero.
			if (wallDistance < 0.05f) {
				diffToWall = lemon.MathUtils.RemoveAxisFromVector(Vector3.right + Vector3.up, gravityNormal);
				wallDistance = 0.1f;
				diffToWall = diffToWall.normalized*wallDistance;
			}
			Vector3 pushAgainstDir = -diffToWall.normalized;
			// Aims 0.6 above the start, kept at least 0.4 below the top end, or moved to 0.6 above
			// the bottom end when it would come within 0.5 of it.
			Vector3 jumpPosition = previousNode.position + diffToWall - gravityNormal*0.6f;
			if (Vector3.Dot(closerEnd, -gravityNormal) < Vector3.Dot(jumpPosition, -gravityNormal)) {
				jumpPosition = closerEnd + gravityNormal*0.4f;
			} else if (Vector3.Dot(farEnd, -gravityNormal) > Vector3.Dot(jumpPosition, -gravityNormal) - 0.5f) {
				jumpPosition = farEnd - gravityNormal*0.6f;
			}
			// Sets the contact point 0.06 back from the wall toward the start.
			jumpPosition += pushAgainstDir*0.06f;
			Vector3 diffToWallJump = jumpPosition - previousNode.position;
			float jumpInY = Vector3.Dot(diffToWallJump, -gravityNormal);
			float deepness = 0.6f;
			// The air node starts at least 0.6 from the wall and is lowered by 20% of the jump
			// height.
			float distanceFromWall = Mathf.Max(wallDistance*0.3f, deepness);
			Vector3 distanceFromWallVector = jumpPosition + pushAgainstDir*distanceFromWall + gravityNormal*jumpInY*0.2f;
			PlayerPathNode betweenNode = new PlayerPathNode(distanceFromWallVector);
			Vector3 dir = jumpPosition - distanceFromWallVector - gravityNormal*0.4f;
			dir.Normalize();
			Vector3 inAirToCorner = closerEnd - distanceFromWallVector;
			float inAirToCornerY = Vector3.Dot(inAirToCorner, -gravityNormal);
			// Flattens the aim when the top corner is less than 0.65 above the air node, and lifts
			// it when it points too flat.
			if (inAirToCornerY < 0.65f) {
				dir += gravityNormal*0.3f;
			} else if (Vector3.Dot(dir, -gravityNormal) < 0.5f) {
				dir -= gravityNormal*0.2f;
			}
			betweenNode.SetIsAir(dir);
			pathNodes.Add(betweenNode);
			PlayerPathNode jumpNode = new PlayerPathNode(jumpPosition);
			jumpNode.SetIsWall(pushAgainstDir);
			pathNodes.Add(jumpNode);
		}

		/// <summary>
		/// Adds the jump onto a platform end, ending with a node 0.1 above a landing point moved
		/// inward from the end by 0.7 or 40% of the platform's length, whichever is smaller.
		/// </summary>
		void AddNodesToJumpToPlatformEnd(Vector3 closerEnd, bool isDangerous, PlayerPathNode previousNode, AIHelper.PlatformNode myPlatform, List<PlayerPathNode> pathNodes) {
			Vector3 gravityNormal = Physics.gravity.normalized;
			// A dangerous end, or a random roll (level 0.8 gives 0.46), takes the careful route:
			// the last Platform node becomes Static and an air node is placed outside the end.
			if (isDangerous || m_noobLevel*0.7f - 0.1f > Random.value) {
				if (previousNode.nodeType == PlayerPathNode.NodeType.Platform) {
					previousNode.SetIsStatic();
				}
				Vector3 afterDangerousEndDir = (myPlatform.position - closerEnd).normalized;
				// This point is 0.4 back from the end, outside the platform, and 0.2 above it. Its
				// height to the end is -0.2 and its horizontal offset at most 0.4, so the
				// adjustment at 941 applies and tilts the aim by 0.48 along gravity.
				Vector3 upperEndMemory = closerEnd - afterDangerousEndDir*0.4f - gravityNormal*0.2f;
				float height = Vector3.Dot(closerEnd - upperEndMemory, -gravityNormal);
				Vector3 toUpperBlocked = lemon.MathUtils.RemoveAxisFromVector(closerEnd - upperEndMemory, gravityNormal);
				float toUpperBlocked_horizontalMagnitude = toUpperBlocked.magnitude;
				PlayerPathNode upperEndMemoryNode = new PlayerPathNode(upperEndMemory);
				Vector3 upperEndMemory_endDir = afterDangerousEndDir*0.2f - gravityNormal;
				upperEndMemory_endDir.Normalize();
				if (Vector3.Dot(upperEndMemory_endDir, -gravityNormal) < 0.2f) {
					upperEndMemory_endDir -= gravityNormal*0.3f;
				}
				if (height < 1 && toUpperBlocked_horizontalMagnitude < 0.5f) {
					upperEndMemory_endDir += gravityNormal*(1 - height)*0.4f;
				}
				upperEndMemoryNode.SetIsAir(upperEndMemory_endDir);
				pathNodes.Add(upperEndMemoryNode);
				float averageOverpassDistance = Mathf.Min(0.7f, (myPlatform.end1 - myPlatform.end2).magnitude*0.4f);
				closerEnd += (myPlatform.position - closerEnd).normalized*averageOverpassDistance;
			} else {
				float averageOverpassDistance = Mathf.Min(0.7f, (myPlatform.end1 - myPlatform.end2).magnitude*0.4f);
				closerEnd += (myPlatform.position - closerEnd).normalized*averageOverpassDistance;
				// The take-off is 70% of the way to the landing point and is raised to 0.6 above
				// the landing point's height.
				Vector3 jumpOtherPlatform = previousNode.position*0.3f + closerEnd*0.7f;
				float height = Vector3.Dot(closerEnd - jumpOtherPlatform, -gravityNormal);
				jumpOtherPlatform += -gravityNormal*(height + 0.6f);
				float wantedHorizontalClose = 1.5f;
				Vector3 toClose_horizontal = lemon.MathUtils.RemoveAxisFromVector(closerEnd - jumpOtherPlatform, gravityNormal);
				float toClose_horizontalMagnitude = toClose_horizontal.magnitude;
				// A take-off closer than 1.5 units horizontally is moved outward from the end so
				// the jump has room.
				if (toClose_horizontalMagnitude < wantedHorizontalClose) {
					Vector3 fromEnd = (myPlatform.position - closerEnd).normalized;
					jumpOtherPlatform += -fromEnd*(wantedHorizontalClose - toClose_horizontalMagnitude);
				}
				Vector3 jumpEndDir = closerEnd - previousNode.position - gravityNormal*0.8f;
				jumpEndDir.Normalize();
				if (Vector3.Dot(jumpEndDir, -gravityNormal) < 0.2f) {
					jumpEndDir -= gravityNormal*0.3f;
				}
				if (height < 1 && toClose_horizontalMagnitude < 0.5f) {
					// When the take-off is less than 1 below and within 0.5 horizontally, the aim
					// is taken straight at the landing point and lowered by 1 - height.
					jumpEndDir = closerEnd - previousNode.position + gravityNormal*(1 - height);
				}
				PlayerPathNode jumpOtherPlatformNode = new PlayerPathNode(jumpOtherPlatform);
				jumpOtherPlatformNode.SetIsAir(jumpEndDir);
				pathNodes.Add(jumpOtherPlatformNode);
			}
			PlayerPathNode closerNode = new PlayerPathNode(closerEnd - gravityNormal*0.1f);
			pathNodes.Add(closerNode);
		}

		Vector3 GetCloserPlatformEnd(AIHelper.PlatformNode myPlatform, Vector3 position, out bool isCloserEndDangerous) {
			return GetCloserPlatformEnd(myPlatform, position, out isCloserEndDangerous, false);
		}

		/// <summary>
		/// Chooses an end of the platform and reports its danger flag. With includeBlocked only
		/// distance counts; otherwise a blocked end1 always gives end2, and a blocked end2 is never
		/// chosen over end1.
		/// </summary>
		Vector3 GetCloserPlatformEnd(AIHelper.PlatformNode myPlatform, Vector3 position, out bool isCloserEndDangerous, bool includeBlocked) {
			Vector3 toEnd1 = myPlatform.end1 - position;
			Vector3 toEnd2 = myPlatform.end2 - position;
			isCloserEndDangerous = myPlatform.IsEnd1Dangerous();
			Vector3 closerEnd = myPlatform.end1;
			if (includeBlocked) {
				if (toEnd1.sqrMagnitude > toEnd2.sqrMagnitude) {
					closerEnd = myPlatform.end2;
					isCloserEndDangerous = myPlatform.IsEnd2Dangerous();
				}
			} else if (myPlatform.IsEnd1Blocked() || (!myPlatform.IsEnd2Blocked() && toEnd1.sqrMagnitude > toEnd2.sqrMagnitude)) {
				closerEnd = myPlatform.end2;
				isCloserEndDangerous = myPlatform.IsEnd2Dangerous();
			}
			return closerEnd;
		}

		/// <summary>
		/// Editor view: the path as a blue polyline to the target, a marker per node coloured by
		/// type with a direction line for Wall and Air nodes, and a red sphere at the target.
		/// </summary>
		void OnDrawGizmos() {
			Gizmos.color = Color.blue;
			Vector3 lastNodePosition = transform.position;
			for (int i=0; i<m_lastPath.Count; ++i) {
				Gizmos.DrawLine(lastNodePosition, m_lastPath[i].position);
				lastNodePosition = m_lastPath[i].position;
			}
			Gizmos.DrawLine(lastNodePosition, m_currentTargetPosition);
			for (int i=0; i<m_lastPath.Count; ++i) {
				switch (m_lastPath[i].nodeType) {
				case PlayerPathNode.NodeType.Platform:
					Gizmos.color = Color.green;
					Gizmos.DrawWireSphere(m_lastPath[i].position, 0.2f);
					break;
				case PlayerPathNode.NodeType.Static:
					Gizmos.color = Color.grey;
					Gizmos.DrawWireSphere(m_lastPath[i].position, 0.2f);
					break;
				case PlayerPathNode.NodeType.Wall:
					Gizmos.color = Color.yellow;
					Gizmos.DrawWireSphere(m_lastPath[i].position, 0.1f);
					Gizmos.DrawLine(m_lastPath[i].position, m_lastPath[i].position + m_lastPath[i].direction);
					break;
				case PlayerPathNode.NodeType.Air:
					Gizmos.color = Color.blue + Color.white*0.5f;
					Gizmos.DrawWireSphere(m_lastPath[i].position, 0.1f);
					Gizmos.DrawLine(m_lastPath[i].position, m_lastPath[i].position + m_lastPath[i].direction);
					break;
				}
			}
			Gizmos.color = Color.red;
			Gizmos.DrawWireSphere(m_currentTargetPosition, 0.2f);
		}

		/// <summary>
		/// One point of the plan with its type and, for Wall and Air nodes, a unit direction read
		/// by GenerateGoToNode.
		/// </summary>
		class PlayerPathNode {
			public enum NodeType {
				Platform,
				Static,
				Wall,
				Air,
				Count,
			}
			
			public Vector3 position;
			public NodeType nodeType;

			public Vector3 direction;

			/// <summary>
			/// A new node is a Platform node with a zero direction until a setter changes its type.
			/// </summary>
			public PlayerPathNode(Vector3 position) {
				this.position = position;
				nodeType = NodeType.Platform;
			}

			/// <summary>
			/// Stores the normal at unit length; a Wall leg presses against it.
			/// </summary>
			public void SetIsWall(Vector3 wallNormal) {
				nodeType = NodeType.Wall;
				this.direction = wallNormal.normalized;
			}

			/// <summary>
			/// Stores the flight direction at unit length.
			/// </summary>
			public void SetIsAir(Vector3 airDirection) {
				nodeType = NodeType.Air;
				direction = airDirection.normalized;
			}

			/// <summary>
			/// Only the type changes; the direction is kept.
			/// </summary>
			public void SetIsStatic() {
				nodeType = NodeType.Static;
			}
		}
	}
}
