/*
 * Runs a boss that stays in place and can only be hurt by super bombs, driven by a state machine
 * in DoUpdate. In LyingEggs it spawns pooled beetles on a wait that shortens as it loses hit
 * points. Once the beetle cap is reached it arms a countdown, then drops one SuperBomb on the grid
 * cell farthest from the nearest living player. Each SuperBomb hit explodes one outer ring and
 * pauses the cycle in ReceivingDamage, and the final hit plays the death explosion. Beetles
 * reserve floor and wall slots through the CanIUse methods and report back through BettleDied.
 */
using UnityEngine;
using System.Collections.Generic;
using lemon;

namespace flatHeroes
{
	public class BombermanBoss : EnemyBoss
	{
		/// <summary>
		/// Dispatched when a player attack reaches Die during LyingEggs; that path costs no hit
		/// points.
		/// </summary>
		public static lemon.Event onBeaten = new lemon.Event();

		private enum State
		{
			Appearing,
			LyingEggs,
			ReceivingDamage,
			Dying
		}

		/// <summary>
		/// Also sizes the ring arrays (one ring per hit point above one) and indexes m_numBettles
		/// by hit points lost, so with its three entries it can be at most 3.
		/// </summary>
		[SerializeField] private int m_maxHitPoints = 3;

		//Settings
		private int m_currentHitPoints;
		/// <summary>
		/// Per-slot countdowns in seconds: negative means free, a claim sets m_agingTimeForSlots,
		/// and LyingEggs subtracts frame time until the value is negative again.
		/// </summary>
		private float[] m_takenHorizontalSlots;
		private float[] m_takenVerticalSlots;
		private Circle c_circle;
		/// <summary>
		/// Index 0 is the outermost ring and is the first one TakeHit hides and explodes.
		/// </summary>
		private Circle[] m_outerCircles;
		private TriangleSplitter[] m_outerSplitters;
		private ActionList[] m_outerCirclesExplosions;
		private ChunksExplodeOriginAction[] m_explodeActions;
		private List<BombermanBossBettle> m_spawnedBettles = new List<BombermanBossBettle>();
		private List<SuperBomb> m_spawnedSuperBombs = new List<SuperBomb>();
		private ActionList m_actionAnimation = new ActionList();
		/// <summary>
		/// Super bomb countdown: below zero means unarmed, above zero counts down during LyingEggs.
		/// </summary>
		private float m_waitingTimeToSpawnSB;
		private State m_state;

		//Public horizontal variables
		public int horizontalSlots = 7;
		private int[] m_horizontalValidSlots = new int[]{2, 4};
		private int[] m_horizontalValidBombSlots = new int[]{2, 4};
		//Public vertical variables
		public int verticalSlots = 6;
		private int[] m_verticalValidSlots = new int[]{0, 1, 2, 3, 4, 5};
		private int[] m_verticalValidBombSlots = new int[]{1, 4};

		//Private variables
		private float m_agingTimeForSlots = 3f;

		private float m_defaultRadius = 0.8f;
		private float m_radiusPerHitPoint = -0.2f;
		private int[] m_numBettles = new int[]{2, 3, 4};
		private float m_waitTimeBetweenSpawns = 2f;
		private float m_waitTimeBetweenSpawnsMultiplier = 0.5f;
		private float m_superBombWait = 7f;

		//Functions
		public BombermanBoss()
		{
		}

		public int[] horizontalValidSlots
		{
			get { return m_horizontalValidSlots; }
		}

		public int[] verticalValidSlots
		{
			get { return m_verticalValidSlots; }
		}

		public override void Init()
		{
			// base.Init runs first; the core circle then gets radius GetRadius(1), and each ring
			// spans the radii of two consecutive hit point counts.
			base.Init();

			//Horizontal taken
			m_takenHorizontalSlots = new float[horizontalSlots];

			//Vertical taken
			m_takenVerticalSlots = new float[verticalSlots];

			//Circles
			c_circle = Circle.GenerateGameObject();
			c_circle.name = "BombermanBoss";
			c_circle.numSegments = 5;
			c_circle.inRadius = 0f;
			c_circle.outRadius = GetRadius(1);
			c_circle.space = 0f;
			c_circle.Init();

			InitEnemyExplosion(c_circle.gameObject, 2, false);

			c_circle.transform.SetParentAndReset(transform);

			m_outerCircles = new Circle[m_maxHitPoints - 1];
			m_outerSplitters = new TriangleSplitter[m_outerCircles.Length];
			m_outerCirclesExplosions = new ActionList[m_outerCircles.Length];
			m_explodeActions = new ChunksExplodeOriginAction[m_outerCircles.Length];

			// With 3 max hit points, ring 0 spans 0.6 to 0.8 and ring 1 spans 0.4 to 0.6, around
			// the 0.4 core.
			for(int i = 0; i < m_outerCircles.Length; i++)
			{
				Circle auxCircle = Circle.GenerateGameObject();
				auxCircle.name = "BombermanBoss_out";
				auxCircle.numSegments = 5;
				auxCircle.inRadius = GetRadius(m_maxHitPoints - i - 1);
				auxCircle.outRadius = GetRadius(m_maxHitPoints - i);
				auxCircle.space = 0f;
				auxCircle.Init();
				auxCircle.transform.SetParentAndReset(transform);

				// The splitter's chunk copy stays inactive until its sequence runs: show the
				// chunks, explode and shrink them in parallel, then hide them again.
				TriangleSplitter splitter = auxCircle.gameObject.AddComponent<TriangleSplitter>();
				splitter.Init(auxCircle.gameObject, 2, 2);
				splitter.parent.transform.parent = auxCircle.transform;

				// TakeHit calls Set on this action with the player's position and 50 just before
				// the explosion plays.
				ChunksExplodeOriginAction auxAction = new ChunksExplodeOriginAction(splitter, Vector3.zero, 0f);
				auxAction.randomSizes = true;

				ActionParallelList expAction = new ActionParallelList();
				expAction.Add(auxAction);
				expAction.AddWithDelay(splitter.GenerateScaleInterpolation(new Vector3(0.1f, 0.1f, 1f), 0f, 0f, 0.5f, 0.6f, Ease.InCubic), 0.01f);

				ActionList explosionSequence = new ActionList();
				ActionParallelList repairAction = new ActionParallelList();
				repairAction.Add(new ActivateGameObject(splitter.parent, true));
				repairAction.Add(expAction);
				explosionSequence.Add(repairAction);
				explosionSequence.Add(new ActivateGameObject(splitter.parent, false));
				splitter.parent.SetActive(false);

				m_outerCircles[i] = auxCircle;
				m_outerSplitters[i] = splitter;
				m_outerCirclesExplosions[i] = explosionSequence;
				m_explodeActions[i] = auxAction;
			}

			m_state = State.Appearing;

			m_defaultColor = DefaultColor.Attack;
			color = StyleManager.currentPalette.attack;
		}

		public override void Reset()
		{
			base.Reset();
			// The arrays exist only after Init, so a Reset before Init skips the visuals;
			// otherwise it frees all slots and rebuilds the rings, splitters and core that TakeHit
			// or DoDieAnimation hid.
			if(m_takenHorizontalSlots != null)
			{
				for(int i = 0; i < m_takenHorizontalSlots.Length; i++)
				{
					m_takenHorizontalSlots[i] = -1f;
				}
				
				for(int i = 0; i < m_takenVerticalSlots.Length; i++)
				{
					m_takenVerticalSlots[i] = -1f;
				}

				for(int i = 0; i < m_outerCircles.Length; i++)
				{
					m_outerCircles[i].GetComponent<Renderer>().enabled = true;
					m_outerSplitters[i].Reconstruct();

					m_outerSplitters[i].parent.SetActive(false);
				}

				c_circle.outRadius = GetRadius(1);
				c_circle.Init();
				c_circle.GetComponent<Renderer>().enabled = true;
			}

			m_spawnedBettles.Clear();
			m_spawnedSuperBombs.Clear();

			m_currentHitPoints = m_maxHitPoints;
			m_waitingTimeToSpawnSB = -1f;

			m_state = State.Appearing;

			color = StyleManager.currentPalette.attack;
		}

		public void DoUpdate()
		{
			if(!initialized)
				return;

			BasicUpdate();

			switch(m_state)
			{
				// Appearing lasts one frame: it resumes the music and moves straight to LyingEggs.
				case State.Appearing:
					(new MusicManager.ResumeMusicAction()).Execute();
					
					m_state = State.LyingEggs;
					break;
				case State.LyingEggs:
					// Slot timers age before the hiding check, so claims keep expiring while
					// enemies hide even though nothing spawns.
					for(int i = 0; i < m_takenHorizontalSlots.Length; i++)
					{
						m_takenHorizontalSlots[i] -= Time.deltaTime;
					}
					
					for(int i = 0; i < m_takenVerticalSlots.Length; i++)
					{
						m_takenVerticalSlots[i] -= Time.deltaTime;
					}

					if(EnemyManager.HideAllAction.s_areEnemiesHiding)
						return;

					// Here m_actionAnimation holds only a wait. Each time it ends a new wait
					// starts, and either one beetle spawns or, at the cap, an unarmed super bomb
					// timer is armed with 7 s.
					if (!m_actionAnimation.isActive)
					{
						m_actionAnimation.Stop();
						m_actionAnimation.Clear();

						m_actionAnimation.Add(new WaitAction(GetWaitTimeBetweenBettles()));
						m_actionAnimation.Execute();

						if(m_spawnedBettles.Count < GetMaxNumBettles())
						{
							SpawnBettle();
						}
						else
						{
							if(m_waitingTimeToSpawnSB < 0f)
							{
								m_waitingTimeToSpawnSB = m_superBombWait;
							}
						}
					}

					// When the timer runs out, a bomb spawns only if the cap still holds and none
					// exists yet. If a beetle died meanwhile, the timer is set to one frame so the
					// check repeats. m_spawnedSuperBombs is emptied only by TakeHit and Reset, so
					// at most one bomb spawns between hits.
					if(m_waitingTimeToSpawnSB > 0f)
					{
						m_waitingTimeToSpawnSB -= Time.deltaTime;

						if(m_waitingTimeToSpawnSB <= 0f)
						{
							if(m_spawnedBettles.Count >= GetMaxNumBettles())
							{
								if(m_spawnedSuperBombs.Count == 0)
								{
									SpawnSuperBomb();
								}
							}
							else
							{
								m_waitingTimeToSpawnSB = Time.deltaTime;
							}
						}
					}
					break;
				case State.ReceivingDamage:
					// Returns to LyingEggs after the ring explosion and the following 5 s wait;
					// until then Die and contact kills are ignored.
					if(!m_actionAnimation.isActive)
					{
						m_state = State.LyingEggs;
					}
					break;
				case State.Dying:
					// Once the death explosion ends, base.Die reports the death and Remove sends
					// the boss back to the pool.
					if(!m_actionAnimation.isActive)
					{
						base.Die(null, -1, DieCause.Unknown);
						Remove();
					}
					break;
			}
		}

		private float GetWaitTimeBetweenBettles()
		{
			// With 3 max hit points the wait is 2 s at full health, 1 s after one hit and 0.5 s
			// after two.
			int level = m_maxHitPoints - m_currentHitPoints;
			return m_waitTimeBetweenSpawns * Mathf.Pow(m_waitTimeBetweenSpawnsMultiplier, level);
		}

		private int GetMaxNumBettles()
		{
			int level = m_maxHitPoints - m_currentHitPoints;
			// Cap of 2, 3 or 4 live beetles for 0, 1 or 2 hit points lost.
			return m_numBettles[level];
		}

		private float GetRadius()
		{
			return GetRadius(m_currentHitPoints);
		}

		private float GetRadius(int hitPoints)
		{
			// With 3 max hit points: 3 gives 0.8, 2 gives 0.6, 1 gives 0.4.
			int level = m_maxHitPoints - hitPoints;
			return m_defaultRadius + m_radiusPerHitPoint * level;
		}
		
		public bool CanIUseThisHorizontalSlot(int slot)
		{
			// Tests and claims in one call: a free slot is reserved for m_agingTimeForSlots
			// seconds and true is returned, while a claimed slot keeps its timer.
			bool result = m_takenHorizontalSlots[slot] < 0f;

			if(result)
			{
				m_takenHorizontalSlots[slot] = m_agingTimeForSlots;
				return true;
			}
			return false;
		}
		
		public bool CanIUseThisVerticalSlot(int slot)
		{
			bool result = m_takenVerticalSlots[slot] < 0f;

			if(result)
			{
				m_takenVerticalSlots[slot] = m_agingTimeForSlots;
				return true;
			}
			return false;
		}

		private void SpawnBettle()
		{
			// Each beetle is tracked until BettleDied removes it, and that count is what
			// GetMaxNumBettles is compared against.
			BombermanBossBettle bettle = InstancePoolManager<BombermanBossBettle>.Get().GetInstance();
			bettle.HasSpawnedForEnemyManager(m_gameManagersSet);

			bettle.transform.position = transform.position;
			bettle.transform.rotation = transform.rotation;

			bettle.SetOwner(this);

			m_spawnedBettles.Add(bettle);

			m_gameManagersSet.soundEffectPlayer.PlaySound(SoundLibrary.EffectList.MinigunAppear, gameObject);
		}

		private void SpawnSuperBomb()
		{
			// The width sizes both axes, giving a horizontalSlots by verticalSlots grid centred on
			// the origin.
			float areaSize = m_gameManagersSet.scenarioArea.m_width;
			
			int bestRow = m_verticalValidBombSlots[0];
			int bestColumn = m_horizontalValidBombSlots[0];
			float bestSum = 0f;

			List<PlayerStats> auxActivePlayers = m_gameManagersSet.playerManager.activePlayers;

			for(int i = 0; i < m_verticalValidBombSlots.Length; i++)
			{
				for(int j = 0; j < m_horizontalValidBombSlots.Length; j++)
				{
					int row = m_verticalValidBombSlots[i];
					int column = m_horizontalValidSlots[j];
					
					// Cell centre: with 7 columns, column 2 lies at -W/7 and column 4 at +W/7;
					// with 6 rows, row 1 lies at -W/4 and row 4 at +W/4.
					Vector3 auxSlot = new Vector3(areaSize * (-horizontalSlots * 0.5f + column + 0.5f) / horizontalSlots, areaSize * (-verticalSlots * 0.5f + row + 0.5f) / verticalSlots);

					// Squared distance to the closest living player; with none alive it stays
					// infinite, so the first cell checked wins.
					float auxSum = float.PositiveInfinity;

					for(int k = 0; k < auxActivePlayers.Count; k++)
					{
						PlayerStats player = auxActivePlayers[k];
						if(player.IsAlive())
						{
							Vector3 auxPos = player.transform.position;

							float sqrDist = (auxPos - auxSlot).sqrMagnitude;
							
							if(sqrDist < auxSum)
							{
								auxSum = sqrDist;
							}
						}
					}

					// Keeps the cell whose nearest player is farthest away; ties keep the earlier
					// cell.
					if(auxSum > bestSum)
					{
						bestSum = auxSum;
						bestRow = row;
						bestColumn = column;
					}
				}
			}
			
			Vector3 bestPosition = new Vector3(areaSize * (-horizontalSlots * 0.5f + bestColumn + 0.5f) / horizontalSlots, areaSize * (-verticalSlots * 0.5f + bestRow + 0.5f) / verticalSlots);

			SuperBomb bomb = InstancePoolManager<SuperBomb>.Get().GetInstance();
			bomb.HasSpawnedForEnemyManager(m_gameManagersSet);
			
			bomb.transform.position = bestPosition;
			bomb.transform.rotation = Quaternion.identity;
			
			bomb.countAsANormalEnemy = false;
			
			m_spawnedSuperBombs.Add(bomb);
		}

		public void BettleDied(BombermanBossBettle bettle)
		{
			m_spawnedBettles.Remove(bettle);
		}

		protected override Action GetAppearSoundAction()
		{
			return Action.dummy;
		}

		private void TakeHit(PlayerStats player)
		{
			Hit(1f/m_maxHitPoints, null, DieCause.Unknown);

			m_currentHitPoints --;

			// Example with 3 max hit points: going from 3 to 2 hides ring 0, and from 2 to 1 hides
			// ring 1.
			int witchCircle = m_maxHitPoints - m_currentHitPoints - 1;

			m_outerCircles[witchCircle].GetComponent<Renderer>().enabled = false;

			m_explodeActions[witchCircle].Set(player.transform.position, 50f);

			m_actionAnimation.Stop();
			m_actionAnimation.Clear();

			m_actionAnimation.Add(m_outerCirclesExplosions[witchCircle]);
			m_actionAnimation.Add(new WaitAction(5f));

			m_actionAnimation.Execute();

			m_state = State.ReceivingDamage;

			// Emptying the bomb list and disarming the timer lets a fresh super bomb cycle start
			// after ReceivingDamage.
			m_spawnedSuperBombs.Clear();
			m_waitingTimeToSpawnSB = -1f;

			// This feedback runs at once in its own list, apart from m_actionAnimation.
			ActionParallelList auxList = new ActionParallelList();
			auxList.Add(new SetMinTimeAction(this, 0.03f));
			auxList.AddWithDelay(new FinishMinTimeAction(this), 0.1f);
			auxList.Add(new ShakeCameraAction(0.6f, 100f, 0.3f));
			auxList.ExecuteNow();
		}
		
		private void DoDieAnimation(PlayerStats player)
		{
			m_actionAnimation.Stop();
			m_actionAnimation.Clear();

			// Hides the core; the Dying state waits for this explosion before removing the boss.
			c_circle.GetComponent<Renderer>().enabled = false;

			m_actionAnimation.Add(EnemyExplosionAction(player.transform.position, 50f, Vector3.zero));

			m_actionAnimation.Execute();

			ActionParallelList auxList = new ActionParallelList();
			auxList.Add(new SetMinTimeAction(this, 0.01f));
			auxList.AddWithDelay(new FinishMinTimeAction(this), 0.15f);
			auxList.Add(new ShakeCameraAction(0.6f, 100f, 0.1f));
			auxList.AddWithDelay(new VibrateAllActivePlayersController(VibrateRotor.Strong, 0.3f, 0.3f, 0.2f, Ease.Linear), 0.5f);
			auxList.ExecuteNow();
		}

		private void OnCollisionStay(Collision collision)
		{
			// Contact kills only during LyingEggs, and only living players who are not attacking.
			if(m_state != State.LyingEggs)
				return;

			if(collision.collider.CompareTag(PlayerStats.playerTag))
			{
				PlayerStats player = collision.collider.GetComponent(typeof(PlayerStats)) as PlayerStats;
				if(player.IsAlive() && !player.c_attackCircle.IsAttacking())
				{
					player.Hit(PlayerStats.KillCause.Enemy);
				}
			}
		}

		/// <summary>
		/// Reacts only in LyingEggs while enemies are not hiding. Both branches read player, so it
		/// must be non-null for a player attack or a SuperBomb. A SuperBomb takes a ring, or kills
		/// the boss with one hit point left.
		/// </summary>
		public override void Die(PlayerStats player, int attackID, Enemy.DieCause dieCause)
		{
			if(EnemyManager.HideAllAction.s_areEnemiesHiding)
				return;

			if(m_state != State.LyingEggs)
				return;

			if(dieCause == DieCause.PlayerAttack)
			{
				//If the player is attacking it loses an attack
				if(player.c_attackCircle.IsAttacking())
				{
					player.c_attackCircle.Repel(transform.position);
				}
				onBeaten.Dispatch();
			}
			else if(dieCause == DieCause.SuperBomb)
			{
				if(m_currentHitPoints <= 1)
				{
					DoDieAnimation(player);
					m_state = State.Dying;
				}
				else
				{
					TakeHit(player);
				}
			}
		}

		public override void SetColor(Color color)
		{
			base.SetColor(color);
			// c_circle is null before Init, so color changes made earlier reach only the base.
			if(c_circle != null)
			{
				c_circle.color = color;
				for(int i = 0; i < m_outerCircles.Length; i++)
				{
					m_outerCircles[i].color = color;
				}
			}
		}

		public override void Remove()
		{
			// Stops the animation first so a pooled instance does not keep playing it.
			m_actionAnimation.Stop();

			base.Remove();

			InstancePoolManager<BombermanBoss>.Get().AddInstanceToPool(this);
		}
	}
}
