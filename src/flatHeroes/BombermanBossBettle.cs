/*
 * Drives a pooled beetle spawned by BombermanBoss. It drops onto the wall below it, then walks
 * from wall to wall, laying bombs in slots it reserves with its owner. DoUpdate steps a state
 * machine: Init waits for a downward raycast hit, Appearing plays the landing, Walking builds one
 * leg at a time, and Dying waits for the explosion before pooling. FindBombPosition chooses the
 * stops, and SpawnBombAction drops the bombs within the walking sequence. Only a SuperBomb kills
 * it, and it then reports to its owner.
 */
using UnityEngine;
using System.Collections.Generic;
using lemon;

namespace flatHeroes
{
	public class BombermanBossBettle : EnemyBoss
	{
		private enum State
		{
			Init, Appearing, Walking, Dying
		}

		/// <summary>
		/// Set through SetOwner; slot checks and Die call into it.
		/// </summary>
		private BombermanBoss m_owner;

		//Settings
		private int m_wallLayer;
		private Circle c_circle;
		private State m_state;
		private int m_bombsAtATime = 4;
		private float m_defaultRadius = 0.3f;
		/// <summary>
		/// Gap kept from the wall being walked on; each bomb stop dips by this amount.
		/// </summary>
		private float m_hoverDistance = 0.15f;
		private float m_speedFlat = 15f;
		private float m_jumpToTriggerDistance = 0.3f;
		private List<BombermanBossBomb> m_spawnedBombs = new List<BombermanBossBomb>();

		private ActionList m_actionAnimation = new ActionList();

		//Functions
		public BombermanBossBettle()
		{
		}

		public override void Init()
		{
			// Stored as a bit mask, which is the form the Physics.Raycast layer argument expects.
			m_wallLayer = 1 << LayerMask.NameToLayer("WallLayer");

			c_circle = Circle.GenerateGameObject();
			c_circle.name = "BombermanBossBettle";
			c_circle.numSegments = 6;
			c_circle.inRadius = 0f;
			c_circle.outRadius = m_defaultRadius;
			c_circle.space = Mathf.PI;
			c_circle.THISISFUCKINGJOSE2 = true;
			c_circle.Init();

			c_circle.transform.SetParentAndReset(transform);

			InitEnemyExplosion(c_circle.gameObject, 1, false);

			base.Init();
		}

		public override void Reset()
		{
			base.Reset();
			m_state = State.Init;

			if(c_circle != null)
			{
				c_circle.inRadius = 0f;
				c_circle.outRadius = m_defaultRadius;
				// The appear animation's FillCircleAction is given this 2π and then π, the value
				// Init uses.
				c_circle.space = 2f * Mathf.PI;
				c_circle.Init();
				c_circle.GetComponent<Renderer>().enabled = true;
			}

			GetComponent<Collider>().enabled = true;
			// Kinematic, so only the interpolation actions move it and physics forces do not.
			GetComponent<Rigidbody>().isKinematic = true;

			m_spawnedBombs.Clear();

			color = StyleManager.currentPalette.enemy;
		}

		public void DoUpdate()
		{
			if(!initialized)
				return;

			BasicUpdate();
			
			if(EnemyManager.HideAllAction.s_areEnemiesHiding || m_hideAction.isActive)
				return;

			switch(m_state)
			{
				case State.Init:
					RaycastHit hit;
					// With no wall below, the beetle stays in Init and casts again next frame.
					if(Physics.Raycast(transform.position, -transform.up, out hit, Mathf.Infinity, m_wallLayer))
					{
						m_actionAnimation.Stop();
						m_actionAnimation.Clear();

						Quaternion initRot = Quaternion.identity;
						// Turns the circle so its up points along world right. In parallel, the
						// first position step covers 20% of the way, and the second step finishes
						// from wherever the first one ended.
						Quaternion targetRot = Quaternion.LookRotation(Vector3.forward, Vector3.right);

						Vector3 targetPos = hit.point + transform.up * m_hoverDistance;

						ActionParallelList list = new ActionParallelList();
						list.Add(new Circle.FillCircleAction(c_circle, 0.3f, 2f*Mathf.PI, Mathf.PI));
						list.Add(new RotationInterpolation(c_circle.transform, initRot, targetRot, 0.3f, Ease.OutSin));
						list.Add(new PositionInterpolation(transform, Vector3.Lerp(transform.position, targetPos, 0.2f), 0.6f, Ease.InOutBackSuperLight));

						m_actionAnimation.Add(list);

						float time = 0.5f;
						PositionInterpolation auxAction = new PositionInterpolation(transform, targetPos, time, Ease.OutBackSuperLight);
						auxAction.useCurrentValueAsStart = true;
						m_actionAnimation.Add(auxAction);

						m_actionAnimation.Execute();

						m_state = State.Appearing;
					}
					break;
				case State.Appearing:
					if(!m_actionAnimation.isActive)
					{
						m_state = State.Walking;
					}
					break;
				case State.Walking:
					// Each finished leg is replaced by one built from the current position and
					// rotation.
					if(!m_actionAnimation.isActive)
					{
						m_actionAnimation.Clear();

						m_actionAnimation.Add(GenerateWalkingAction());

						m_actionAnimation.Execute();
					}
					break;
				case State.Dying:
					if(!m_actionAnimation.isActive)
					{
						Remove();
					}
					break;
			}
		}

		public void SetOwner(BombermanBoss owner)
		{
			m_owner = owner;
		}

		protected override Action GetAppearSoundAction ()
		{
			return Action.dummy;
		}

		private Action GenerateWalkingAction()
		{
			// Walks toward its local left; the raycast finds the wall that ends this leg, and with
			// no hit the leg is Action.dummy.
			Vector3 dir = -transform.right;
			RaycastHit nextHit;
			if(Physics.Raycast(transform.position, dir, out nextHit, Mathf.Infinity, m_wallLayer))
			{
				Vector3 nextPos = nextHit.point - dir * m_hoverDistance;

				ActionList auxActionList = new ActionList();

				Vector3 currentPosition = transform.position;

				bool isBomberman = true;
				// Up to five stops, continued only while FindBombPosition asks for another try;
				// the floor and ceiling branch never asks, so those legs get at most one bomb.
				for(int i = 0; i < 5 && isBomberman; i++)
				{
					Vector3 auxBombPosition;
					if(FindBombPosition(currentPosition, out auxBombPosition, out isBomberman))
					{
						currentPosition = auxBombPosition;

						float auxDist = (auxBombPosition - transform.position).magnitude;
						float auxTime = nextHit.distance / GetSpeed();

						PositionInterpolation posAction0 = new PositionInterpolation(transform, auxBombPosition, auxTime, Ease.InOutSin);
						posAction0.useCurrentValueAsStart = true;
						auxActionList.Add(posAction0);
						// At each stop the beetle dips toward its wall in 0.12 s, drops a bomb,
						// and springs back in 0.08 s.
						PositionInterpolation posAction = new PositionInterpolation(transform, auxBombPosition - transform.up * m_hoverDistance, 0.12f, Ease.OutCirc);
						posAction.useCurrentValueAsStart = true;
						auxActionList.Add(posAction);
						auxActionList.Add(new SpawnBombAction(this));
						PositionInterpolation posAction2 = new PositionInterpolation(transform, auxBombPosition, 0.08f, Ease.OutBackLight);
						posAction2.useCurrentValueAsStart = true;
						auxActionList.Add(posAction2);
					}
				}

				// Timed at m_speedFlat, so 6 units takes 0.4 s.
				float nextHitTime = (nextHit.point - currentPosition).magnitude / GetSpeed();

				PositionInterpolation lastPos = new PositionInterpolation(transform, nextHit.point - dir * m_defaultRadius, nextHitTime, Ease.InSin);
				lastPos.useCurrentValueAsStart = true;
				auxActionList.Add(lastPos);

				ActionParallelList paralelList = new ActionParallelList();
				// At the wall it turns its up away from that wall and shifts by dir × forward. For
				// example, walking along (-1,0,0) gives (0,1,0), which lifts it one radius along
				// the new wall.
				Quaternion targetRot = Quaternion.LookRotation(Vector3.forward, -dir);
				paralelList.Add(new RotationInterpolation(transform, targetRot, 0.25f, Ease.InOutBack));

				Vector3 rightTest = Vector3.Cross(dir, Vector3.forward);
				PositionInterpolation corrector = new PositionInterpolation(transform, nextPos + rightTest * m_defaultRadius, 0.25f, Ease.InOutBack);
				corrector.useCurrentValueAsStart = true;
				paralelList.Add(corrector);

				auxActionList.Add(paralelList);

				return auxActionList;
			}
			return Action.dummy;
		}

		private float GetSpeed()
		{
			return m_speedFlat;
		}

		private bool FindBombPosition(Vector3 fromPosition, out Vector3 bombPosition, out bool shouldTryAgain)
		{
			shouldTryAgain = false;

			Vector3 dir = -transform.right;
			// A near-vertical up means a floor or ceiling leg, handled in columns; otherwise it is
			// a side-wall leg, handled in rows.
			if(Mathf.Abs(Vector3.Dot(transform.up, Vector3.up)) > 0.9f)
			{
				float areaSize = m_gameManagersSet.scenarioArea.m_width;
				// Position in slots, counted from the side the beetle moves away from, for an area
				// spanning minus to plus half the width.
				float currentSlot = Mathf.Abs(fromPosition.x + dir.x * areaSize * 0.5f) / areaSize * m_owner.horizontalSlots;

				int slot2 = m_owner.horizontalValidSlots[Random.Range(0, m_owner.horizontalValidSlots.Length)];
				// A random valid column is used only while its centre is still ahead.
				if(currentSlot < slot2 + 0.5f)
				{
					//Create bomb
					int slot = slot2;
					// When moving toward +x, the reserved index is mirrored to horizontalSlots - 1
					// - slot2, while the distance still uses slot2.
					if(dir.x > 0)
						slot = m_owner.horizontalSlots - 1 - slot2;

					if(m_owner.CanIUseThisHorizontalSlot(slot))
					{
						float posX = slot2 / (float)m_owner.horizontalSlots;

						// Advances to slot2's centre: with width 14 and 7 columns, currentSlot 0.5
						// and slot2 2 give 14 × 2 / 7 = 4 units.
						bombPosition = fromPosition + dir * (areaSize * (slot2 - currentSlot + 0.5f)  / m_owner.horizontalSlots);
						return true;
					}
				}
			}
			else
			{
				float areaSize = m_gameManagersSet.scenarioArea.m_width;
				float currentSlot = Mathf.Abs(fromPosition.y + dir.y * areaSize * 0.5f) / areaSize * m_owner.verticalSlots;

				//Player pos
				int playerRow = -1;
				List<PlayerStats> activePlayers = m_gameManagersSet.playerManager.activePlayers;
				// Finds the floored row of the closest living player still ahead.
				for(int j = 0; j < activePlayers.Count; j++)
				{
					PlayerStats player = activePlayers[j];

					if(!player.IsAlive())
						continue;

					float playerSlot = Mathf.Abs(player.transform.position.y + dir.y * areaSize * 0.5f) / areaSize * m_owner.verticalSlots;

					if(playerSlot > currentSlot)
					{
						if(playerRow == -1 || playerSlot < playerRow)
						{
							playerRow = Mathf.FloorToInt(playerSlot);
						}
					}
				}

				int slot2 = m_owner.verticalValidSlots[Random.Range(0, m_owner.verticalValidSlots.Length)];
				// That player's row replaces the random row when it comes sooner.
				if(playerRow != -1 && playerRow < slot2)
					slot2 = playerRow;

				if(currentSlot < slot2 + 0.5f)
				{
					//Create bomb
					if(slot2 < m_owner.verticalSlots - 1)
						shouldTryAgain = true;

					int slot = slot2;
					if(dir.y > 0)
						slot = m_owner.verticalSlots - 1 - slot2;

					if(m_owner.CanIUseThisVerticalSlot(slot))
					{
						float posY = slot2 / (float)m_owner.verticalSlots;

						bombPosition = fromPosition + dir * (areaSize * (slot2 - currentSlot + 0.5f)  / m_owner.verticalSlots);
						return true;
					}
				}
				else if(currentSlot < m_owner.verticalSlots * 0.5f)
				{
					shouldTryAgain = true;
				}
			}

			bombPosition = Vector3.zero;
			return false;
		}

		private void SpawnBomb()
		{	
			BombermanBossBomb bomb = InstancePoolManager<BombermanBossBomb>.Get().GetInstance();
			bomb.HasSpawnedForEnemyManager(m_gameManagersSet);
			// Offset 0.05 along +z and tracked until TriggerBombs or Reset empties the list.
			bomb.transform.position = transform.position + Vector3.forward * 0.05f;
			bomb.transform.rotation = transform.rotation;
			bomb.SetOwner(this);
			m_spawnedBombs.Add(bomb);
		}

		/// <summary>
		/// Runs SpawnBomb as one step of the walking sequence, right after the dip.
		/// </summary>
		private class SpawnBombAction : Action
		{
			private BombermanBossBettle m_owner;

			public SpawnBombAction(BombermanBossBettle owner)
			{
				m_owner = owner;
			}

			protected override ActionStatus Step ()
			{
				m_owner.SpawnBomb();
				return base.Step ();
			}
		}

		private class TriggerBombsAction : Action
		{
			private BombermanBossBettle m_owner;
			
			public TriggerBombsAction(BombermanBossBettle owner)
			{
				m_owner = owner;
			}
		
			protected override ActionStatus Step ()
			{
				m_owner.TriggerBombs();
				return base.Step ();
			}
		}

		/// <summary>
		/// Triggers every tracked bomb at once, forgets them, and gives a light camera shake.
		/// </summary>
		private void TriggerBombs()
		{
			for(int i = 0; i < m_spawnedBombs.Count; i++)
			{
				m_spawnedBombs[i].TriggerAttack();
			}
			m_spawnedBombs.Clear();
			new ShakeCameraAction(0.2f, 15f, 0.1f).Execute();
		}

		public override void Die(PlayerStats player, int attackID, Enemy.DieCause dieCause)
		{
			if(EnemyManager.HideAllAction.s_areEnemiesHiding)
				return;

			// Only a SuperBomb kills a beetle, and only once.
			if(dieCause != DieCause.SuperBomb)
				return;

			if(m_state == State.Dying)
				return;

			Vector3 origin = transform.position;
			Vector3 origDir = Vector3.zero;
			float strength = 2f;

			// With a player, the explosion starts at the player and follows its velocity at
			// strength 10; otherwise it bursts from the beetle at strength 2.
			if(player != null)
			{
				origDir = player.GetComponent<Rigidbody>().velocity;

				origin = player.transform.position;

				strength = 10f;
			}

			m_actionAnimation.Stop();
			m_actionAnimation.Clear();

			ActionParallelList parallelList = new ActionParallelList();
			parallelList.Add(EnemyExplosionAction(origin, strength, origDir));

			m_actionAnimation.Add(parallelList);

			m_actionAnimation.Execute();

			m_state = State.Dying;

			c_circle.GetComponent<Renderer>().enabled = false;
			
			// Frees a place under the boss's beetle cap immediately, before the explosion ends.
			m_owner.BettleDied(this);
		}

		public override void SetColor(Color color)
		{
			base.SetColor(color);
			if(c_circle != null)
				c_circle.color = color;
		}

		public override void Remove()
		{
			// Stops the animation first so a pooled instance does not keep playing it.
			m_actionAnimation.Stop();

			base.Remove();

			InstancePoolManager<BombermanBossBettle>.Get().AddInstanceToPool(this);
		}
	}
}
