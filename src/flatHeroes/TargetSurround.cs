/*
 * Enemy that picks a player, jumps onto their position and closes its pieces onto that spot. After
 * spawning it moves through Seeking, Targeting, Attack, Exploding and Off. SetState fires each
 * phase's prebuilt action, and DoUpdate polls those actions and m_stateTimer to decide when to
 * advance. Init builds the pieces and the target and attack actions once. Reset restores piece
 * scale and disarms the kill triggers so a pooled instance can be reused, and Remove returns it to
 * the TargetSurround pool.
 */
using System.Collections.Generic;
using UnityEngine;
using lemon;
using Random = UnityEngine.Random;

namespace flatHeroes
{
	public class TargetSurround
		:Enemy
	{
		/// <summary>
		/// Seconds since the last real state change; SetState zeroes it and DoUpdate adds deltaTime
		/// after each frame's state logic.
		/// </summary>
		private float m_stateTimer;
		
		private float initialRadious = 0.5f;
		private float piecesScale = 0.2f;
		
		public const int numPieces = 6;
		public float zPos = -0.01f;
		
		private Quadrilateral[] m_pieces;
		
		private float showingTime = 0.3f;
		private float targetingTime = 0.4f;
		private float attackTime = 0.3f;
		
		private PlayerStats m_currentTarget;
		
		public ActionParallelList m_targetAction;
		public ActionParallelList m_attackAction;

		private ActionParallelList m_dyingAction;

		private State m_state;
		
		private TriangleSplitter m_explosionTrianglesA;
		private TriangleSplitter m_explosionTrianglesB;
		
		
		
		private ActionList m_stomperExplosionAction;
		
		
		private ChunksExplodeOriginAction m_chunksExplodeActionA;
		private ChunksExplodeOriginAction m_chunksExplodeActionB;
		
		public KillPlayerOnTrigger killPlayerOnTriggerA;
		public KillPlayerOnTrigger killPlayerOnTriggerB;
		
		
		public override void Init()
		{
			m_pieces = new Quadrilateral[numPieces];
			
			m_attackAction = new ActionParallelList();
			m_targetAction = new ActionParallelList();

			m_dyingAction = new ActionParallelList();
			
			// Gap between piece appearances: 0.3 / 6 = 0.05 s, so piece i starts scaling in after
			// 0.05·i s and the last one after 0.25 s.
			float appearAngleStep = showingTime/numPieces;
			float currentDelay = 0;
			
			// Fixed 60° spacing, which matches numPieces only while that stays 6.
			float dirAngleStep = Mathf.PI*2f/6f;
			float dirAngle = 0;
			
			for (int i = 0; i < numPieces; i++)
			{
				float dirX = Mathf.Sin(dirAngle);
				float dirY = Mathf.Cos(dirAngle);
				
				dirAngle += dirAngleStep;
				
				Quadrilateral quad = Quadrilateral.GenerateGameObject();
				quad.name = "Arrow " + i;
				quad.transform.parent = transform;
				// Zero Y scale keeps the piece flat until the target action's scale interpolation
				// grows it to (0.2, 0.08, 1).
				quad.transform.localScale = new Vector3(piecesScale,0,1f);
				// Points the piece's up axis along its own direction, so the pieces sit at 0°,
				// 60°, and so on around the centre.
				quad.transform.rotation = Quaternion.LookRotation(Vector3.forward,new Vector3(dirX,dirY,zPos));
				
				BoxCollider collider = quad.gameObject.AddComponent<BoxCollider>();
				// The trigger box covers the piece's unit quad, so it follows the piece's scale.
				collider.size = Vector3.one;
				collider.isTrigger = true;
				
				
				KillPlayerOnTrigger killCollider = quad.gameObject.AddComponent<KillPlayerOnTrigger>();
				killCollider.currentlyActive = false;
				
				Vector3 radPos = new Vector3(dirX*initialRadious, dirY*initialRadious, zPos);
				
				ScaleInterpolation scaleInter = new ScaleInterpolation(quad.transform,new Vector3(piecesScale,piecesScale*0.4f,1f),0.1f,Ease.OutQuad);
				
				// Each Targeting pass first snaps the piece back to its 0.5 radius point, which
				// undoes the inward move of the previous attack.
				m_targetAction.Add(new SetPositionAction(quad.transform,radPos,true));
				m_targetAction.Add(new DelayedAction(scaleInter,currentDelay));
				
				PositionInterpolation attackPosInter = new PositionInterpolation(quad.transform,Vector3.zero,attackTime,Ease.InQuartic);
				attackPosInter.useLocalValues = true;
				// Starting from the current value means the inward move begins wherever the
				// outward drift in Targeting left the piece.
				attackPosInter.useCurrentValueAsStart = true;

				m_attackAction.Add(attackPosInter);
				m_attackAction.Add(new LemonObject.ColorObjectInterpolation(quad, StyleManager.currentPalette.attack, attackTime, Ease.OutQuintic));
								
				currentDelay += appearAngleStep;
				
				m_pieces[i] = quad;
			}
			
			base.Init();
		}
		
		
		public override void Reset()
		{
			base.Reset();
			
			// m_pieces is null until Init has run, so the loop is skipped then.
			if(m_pieces != null)
			{
				for (int i = 0; i < numPieces; i++)
				{
					// Zero X scale hides the piece again until the next target action regrows it.
					m_pieces[i].transform.localScale = new Vector3(0f,piecesScale,1f);
					m_pieces[i].gameObject.GetComponent<KillPlayerOnTrigger>().currentlyActive = false;
				}
			}
			
			m_stateTimer = 0f;
		}

		
		public override bool OnSpawn(float spawnedWithDelay)
		{
			if(base.OnSpawn(spawnedWithDelay))
			{
				// Only a spawn that the base class accepts starts the hunt.
				SetState(State.Seeking);
				return true;
			}
			return false;
		}

		protected override Action GetAppearSoundAction()
		{
			return Action.dummy;
		}

		
		private void SetState(State state)
		{
			// Repeating the current state does nothing, so actions are not restarted and
			// m_stateTimer keeps counting.
			if(m_state == state)
				return;
			
			m_state = state;
			
			switch (m_state)
			{
				case State.Off:
					break;
				case State.Seeking:
					break;
				case State.Targeting:
					// Snaps onto the target and spins by a random angle, so the ring of pieces is
					// oriented differently each time.
					transform.position = m_currentTarget.transform.position;
					transform.Rotate(Vector3.forward*Random.Range(0f,360f));
					m_targetAction.Execute();
					break;
				case State.Attack:
					for (int i = 0; i < numPieces; i++)
					{
						// The pieces kill players from here until Reset disarms them.
						m_pieces[i].gameObject.GetComponent<KillPlayerOnTrigger>().currentlyActive = true;
					}
					m_attackAction.Execute();
					break;
				case State.Exploding:
					m_dyingAction.Execute();
					break;
			}
			
			m_stateTimer = 0f;
		}
		
		public void DoUpdate()
		{
			if (!initialized)
				return;
			
			BasicUpdate();
			
			if(m_hideAction.IsActive())
				return;
		
			switch (m_state)
			{
				case State.Off:
					break;
				
				case State.Seeking:
					// Polled every frame; while the game is not InGame or no player is alive, this
					// returns null and the enemy stays in Seeking.
					m_currentTarget = FindBestTarget();
				
					if (m_currentTarget != null)
					{
						transform.position = m_currentTarget.transform.position;
						SetState(State.Targeting);
					}
				
					break;
				case State.Targeting:
				
					// Attack waits until the appear animation has finished and at least 0.4 s have
					// passed in Targeting.
					if (!m_targetAction.isActive && m_stateTimer > targetingTime)
					{
						SetState(State.Attack);
					}

					for (int i = 0; i < numPieces; i++)
					{
						float speed = 0.05f;
						float travelDist = initialRadious * 1.1f;
						// relDist falls from 1 at radius 0.5 to 0 at radius 0.5 + 0.55 = 1.05, so
						// pieces creep outward at up to 0.05 units/s and slow to a stop. For
						// example, at radius 0.775 relDist is 0.5, which gives 0.025 units/s.
						float relDist = 1f-Mathf.Min((((m_pieces[i].transform.localPosition.magnitude - initialRadious)) / travelDist),1f);
						m_pieces[i].transform.localPosition += m_pieces[i].transform.localPosition.normalized * relDist * speed * Time.deltaTime;
					}
				
					break;
				case State.Attack:

					if (!m_attackAction.isActive)
					{
						SetState(State.Exploding);
					}
					
					break;
				case State.Exploding:
				
					if (!m_dyingAction.IsActive())
					{
						// Die runs before Remove pools the instance, and Off then leaves the state
						// idle until the next spawn sets Seeking.
						Die(null, -1, DieCause.Unknown);
						Remove();
						SetState(State.Off);
					}
				
					break;
			}
			
			m_stateTimer += Time.deltaTime;
		}

		

		private void OnTriggerStay(Collider collider)
		{
			// Contact kills only during Attack, the same window in which the pieces' own kill
			// triggers are armed.
			if (m_state != State.Attack)
				return;
			
			if (collider.CompareTag(PlayerStats.playerTag))
			{
				PlayerStats playerStats = collider.GetComponent(typeof (PlayerStats)) as PlayerStats;
				playerStats.c_dieAndRespawn.Die(playerStats, PlayerStats.KillCause.Attack);
			}
			
		}
		
		public override void Die(PlayerStats player, int attackID, DieCause dieCause)
		{
			// Ignored while hiding; otherwise the given player, attack ID and cause are replaced
			// by -1 and Unknown.
			if (m_hideAction.IsActive())
				return;
			base.Die(player, -1, DieCause.Unknown);
		}
		
		
		/// <summary>
		/// Returns the alive player with the lowest squared velocity, or a random alive player when
		/// even that one moves faster than 0.5 units/s.
		/// </summary>
		private PlayerStats FindBestTarget ()
		{
			if(Game.Get().GetState() != Game.State.InGame)
				return null;
			
			int numPlayers = 0;
			
			float lowestSpeed = float.PositiveInfinity;
			
			
			PlayerStats lowestPlayer = null; 
			
			List<PlayerStats> activePlayers = PlayerManager.main.activePlayers;
			
			foreach (PlayerStats player in activePlayers) 
			{
				if (!player.IsAlive())
					continue;
				
				numPlayers++;
				
				// Squared speed is compared against 0.5 squared. For example, speeds 2 and 3 give
				// 4 and 9, both above 0.25, so the pick is random; a player moving at 0.3 gives
				// 0.09 and is chosen.
				float currentSpeed = player.GetComponent<Rigidbody>().velocity.sqrMagnitude;
				if (currentSpeed < lowestSpeed)
				{
					lowestPlayer = player;
					lowestSpeed = currentSpeed;
				}
			}
			
			//All players moving quickly: pick one at random
			if (lowestSpeed > Mathf.Pow(0.5f,2) && numPlayers > 0)
			{
				// Integer Random.Range excludes the upper bound, giving an index from 0 to
				// numPlayers-1. The loop below counts only alive players, matching the first loop,
				// so the index lands on one of them.
				int playerToFind = Random.Range(0,numPlayers);
				
				int currentPlayer = 0;
				
				foreach (PlayerStats player in activePlayers) 
				{
					if (!player.IsAlive())
						continue;
					
					if (currentPlayer == playerToFind)
					{
						lowestPlayer = player;
						break;
					}
					currentPlayer++;
				}
			}
			
			return lowestPlayer;
		}
		
		public override void SetColor (Color color)
		{
			// Pulls the colour 30% toward the palette's special colour; the loop needs m_pieces
			// created by Init.
			color = Color.Lerp(color,StyleManager.currentPalette.special,0.3f);
			base.SetColor(color);
			
			for (int i = 0; i < m_pieces.Length; i++)
			{
				m_pieces[i].color = color;
			}
		}

		public override void Remove()
		{
			base.Remove();
			InstancePoolManager<TargetSurround>.Get().AddInstanceToPool(this);
		}

		private enum State
		{
			/// <summary>
			/// Off is the zero value, so a new instance starts in Off and the switch to Seeking in
			/// OnSpawn counts as a change.
			/// </summary>
			Off,
			Seeking,
			Attack,
			Exploding,
			Targeting
		}
	}
}
