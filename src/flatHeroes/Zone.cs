/*
 * Runs a circular zone that cycles Sleep, Showing, Active, Finishing and back to Sleep. Update
 * drives the cycle: it times Sleep against sleepTime and Active against activeTime, and it waits
 * for the current animation action to end in Showing and Finishing. On showing, the zone picks a
 * random radius and, in Zone mode, a new spot on a 5×5 grid across the scenario. While active, it
 * sweeps a counter ring and tracks which players stand inside, giving each one a coloured ring in
 * the next free row outward. RearrangeMoveCircles closes gaps between rows, and
 * GenerateFinishAnimation flings the occupants' rings outward and clears all per-player tracking.
 * Init must run before use, as GenerateGameObject does, because it builds the circles and arrays
 * sized to PlayerManager.numPlayers.
 */
using UnityEngine;
using lemon;

namespace flatHeroes 
{
	public class Zone : LemonObject
	{
		public enum Mode
		{
			Icon,
			Zone
		}
		public enum State
		{
			Sleep,
			Showing, 
			Active,
			Finishing,
			Deactive
		}
		
		/// <summary>
		/// Width of every ring band. Player row k sits at radius + thickness*(k+1).
		/// </summary>
		public float thickness = 0.07f;
		public float backgroundAlpha = 0.1f;
		
		public Mode mode;
		private float zPlane = -0.05f;
		/// <summary>
		/// A NaN x means no position has been requested. GetNewPosition uses a requested position
		/// once, clamped, and then resets it to NaN.
		/// </summary>
		public Vector3 nextPosition = new Vector3(float.NaN,float.NaN,float.NaN);

		public State state;
		private float m_stateTime;
		/// <summary>
		/// The animation that Update polls in the Showing and Finishing states to decide when to
		/// move on.
		/// </summary>
		private Action m_currentModeStatus;
		private ActionParallelList m_activeZone;
		private ActionParallelList m_finishZone;

		private float m_radius;

		public float radius
		{
			get{ return m_radius;}
		}
		
		public float activeTime;
		public float minRadius;
		public float maxRadius;
		public float sleepTime;
		
		private Circle m_counterCircle;
		private Circle m_backgroundCircle;
		private Circle[] m_playerCircles;
		
		/// <summary>
		/// Maps row index to the index of the player in that row, or -1 when the row is free.
		/// </summary>
		private int[] m_rowsAvalaible;
		private bool[] m_playersInArea;

		public bool[] playersInArea
		{
			get{return m_playersInArea;}
		}

		/// <summary>
		/// Grid cell of the previous zone position. GetNewPosition offsets from it so the zone
		/// moves to a different cell.
		/// </summary>
		private int m_lastZoneGridX;
		private int m_lastZoneGridY;
		
		private PlayerStats[] m_iconPlayers;

		/// <summary>
		/// In Icon mode only these players are tested for presence. Otherwise every player from
		/// PlayerManager is tested.
		/// </summary>
		public PlayerStats[] iconPlayers{set{m_iconPlayers = value;}}
		


		public static Zone GenerateGameObject()
		{
			GameObject go = new GameObject();
			
			GameObject.Destroy(go.GetComponent<Collider>());
			Zone zone = go.AddComponent<Zone>();
			
			zone.Init();
			return zone;
		}
		protected void Init()
		{
			name = "zone";
			int steps = 128;
			Shader transparentDiffuse = Shader.Find("Transparent/Diffuse");
			
			m_counterCircle = Circle.GenerateGameObject();
			m_counterCircle.name = "counter";
			m_counterCircle.numSegments = steps;
			m_counterCircle.transform.parent = transform;
			m_counterCircle.Init();
			m_counterCircle.material.shader = ShaderUtils.transparentDiffuse;
			m_counterCircle.color = StyleManager.currentPalette.special;
			m_counterCircle.outRadius = 0;
			m_counterCircle.inRadius= 0;
			


			m_backgroundCircle = Circle.GenerateGameObject();
			m_backgroundCircle.name = "background";
			m_backgroundCircle.numSegments = steps;
			m_backgroundCircle.transform.parent = transform;
			m_backgroundCircle.GetComponent<Renderer>().material.shader = transparentDiffuse;
			m_backgroundCircle.Init();
			m_backgroundCircle.material.shader = ShaderUtils.transparentDiffuse;
			m_backgroundCircle.color = StyleManager.currentPalette.special.CopyWithAlpha(backgroundAlpha);
			m_backgroundCircle.outRadius= 0;
			m_backgroundCircle.inRadius= 0;
			
			int numPlayers = PlayerManager.numPlayers;
			m_playerCircles = new Circle[numPlayers];
			
			m_rowsAvalaible = new int[numPlayers];
			
			m_playersInArea = new bool[numPlayers];
			
			for(int i = 0; i < m_playerCircles.Length; ++i)
			{
				m_playerCircles[i] = Circle.GenerateGameObject();
				m_playerCircles[i].name = "player "+i;
				m_playerCircles[i].numSegments = steps;
				m_playerCircles[i].transform.parent = transform;
				m_playerCircles[i].GetComponent<Renderer>().material.shader = transparentDiffuse;
				m_playerCircles[i].Init();
				m_playerCircles[i].material.shader = ShaderUtils.transparentDiffuse;
				m_playerCircles[i].color = StyleManager.currentPalette.players[i];
				
				// All rows start free and no player is inside.
				m_rowsAvalaible[i] = -1;
				m_playersInArea[i] = false;
			}
			
			m_lastZoneGridX = 0;
			m_lastZoneGridY = 0;
			
			InitAnimations();
			
			StyleManager.onPaletteChange.Subscribe(OnPaletteChange);
		}
		private void InitAnimations()
		{
			// Showing this object queues a switch into the Showing state.
			m_show.Add(new SetStateAction(this,State.Showing));
			
			m_activeZone = new ActionParallelList();
			// Runs both circles' expansions in parallel. SetState(Showing) sets their targets with
			// the parameterised Expand calls and then runs this list.
			m_activeZone.Add(m_backgroundCircle.Expand());
			m_activeZone.Add(m_counterCircle.Expand());

			m_finishZone = new ActionParallelList();
		}

		public void SetState( State state )
		{
			// A repeated request for the current state is ignored, so the animations and
			// m_stateTime are not restarted.
			if(this.state == state)
				return;
			
			m_currentModeStatus = null;
			
			switch(state)
			{
				case State.Sleep:
				// Sleep hides the zone only while the object is active.
				if(lemonActive)
					m_currentModeStatus = Hide();
				break;
					
				case State.Showing:
					transform.rotation = Quaternion.identity;

					// A fresh radius is chosen for each appearance, before GetNewPosition, which
					// depends on it.
					m_radius = CalculateRadius();
					
					m_counterCircle.outRadius = 0;
					m_counterCircle.inRadius = 0;
					// The counter forms a band of width thickness just outside the radius. The
					// background fills the whole disc up to radius+thickness.
					m_counterCircle.Expand(0,0,m_radius, m_radius+thickness, 0.6f, 1, 0, Ease.OutCirc);
					// space is reset to 0 here; the Active state grows it to 2π over activeTime.
					m_counterCircle.space = 0;

					m_backgroundCircle.outRadius = 0;
					m_backgroundCircle.inRadius = 0;
					m_backgroundCircle.Expand(0,0,0, m_radius+thickness, 0.6f, 1, 0, Ease.OutCirc);
					m_backgroundCircle.SetAlpha(backgroundAlpha);
					
					for(int i = 0; i < m_playerCircles.Length; ++i)
					{
						m_playerCircles[i].outRadius = 0;
						m_playerCircles[i].inRadius = 0;
						m_playerCircles[i].SetAlpha(1);
					}
					
					// Icon mode keeps its position and only places the background just behind.
					// Zone mode moves to a new spot.
					if(mode == Mode.Icon)
					{
						m_backgroundCircle.transform.localPosition = Vector3.forward * 0.0001f;
					}
					else
					{
						m_backgroundCircle.transform.localPosition = Vector3.forward * 0.1f;
						transform.position = GetNewPosition();
					}
						
					m_currentModeStatus = m_activeZone;
				break;
				case State.Finishing:
					m_currentModeStatus = GenerateFinishAnimation();
				break;
				case State.Active:
				break;
				case State.Deactive:
					// The finish animation plays only if the zone was visible, that is Active or
					// Showing.
					if(this.state == State.Active || this.state == State.Showing)
					m_currentModeStatus = GenerateFinishAnimation();
				break;
			}
			if(m_currentModeStatus != null)
				m_currentModeStatus.Execute();
			// The state is stored only after the switch. While the switch runs, this.state still
			// holds the previous state, which the Deactive case reads.
			m_stateTime = 0;
			this.state = state;
		}
		private Vector3 GetNewPosition()
		{
			ScenarioArea scenario = Game.Get().GetScenarioArea();
			// The margin leaves room for the radius, one ring per active player, the wall and
			// 0.05, so the rings stay inside the walls. The Y axis reuses the same width-based
			// cells as X.
			float maxRadiusPossible = m_radius + thickness*PlayerManager.main.numActivePlayers+ scenario.wallThickness + 0.05f;
			
			
			float size = scenario.GetWidth();
			float usableWidth = size - 2*maxRadiusPossible;
			
			int numPositions = 5;
			float positionSize = usableWidth / numPositions; 
			int dif = 1;
			
			// A requested position is clamped to ±half the usable width. Its grid cell is recorded
			// so the next random pick moves away from it.
			if( !float.IsNaN( nextPosition.x ) )
			{
				float bounds = usableWidth * 0.5f;
				float newXGrap = Mathf.Clamp( nextPosition.x , -bounds, bounds);
				float newYGrap = Mathf.Clamp( nextPosition.y , -bounds, bounds);
				m_lastZoneGridX = (int)( (newXGrap + bounds) / positionSize );
				m_lastZoneGridY = (int)( (newYGrap + bounds) / positionSize );
				
				Vector3 nextPos = new Vector3(newXGrap, newYGrap, zPlane );
				nextPosition = new Vector3(float.NaN, float.NaN, float.NaN);
				return nextPos;
			}
			
			int newXGridFirstIndex = 1 + dif;
			int newXGridLastIndex = numPositions-1 - dif;
			
			// With dif 1 the offset range starts as 2 to 3. An inner last cell narrows it to 2,
			// and last cell 4 widens it to 1 to 3.
			if( m_lastZoneGridX != 0 && m_lastZoneGridX != numPositions-1 )
			{
				newXGridLastIndex -= dif;
			}
			
			if(m_lastZoneGridX == numPositions-1)
				newXGridFirstIndex -= 1;
			
			int newYGridFirstIndex = 1 + dif;
			int newYGridLastIndex = numPositions-1 - dif;
			
			if( m_lastZoneGridY != 0 && m_lastZoneGridY != numPositions-1 )
			{
				newYGridLastIndex -= dif;
			}
			
			if(m_lastZoneGridY == numPositions-1)
				newYGridFirstIndex -= 1;
			
			// The integer Range excludes its maximum, so equal bounds give 0. Examples: last cell
			// 1 gives (1+2)%5 = 3, last cell 0 gives 2, and last cell 4 gives 0 or 1.
			int randomXGridIndex =( Random.Range(0,newXGridLastIndex-newXGridFirstIndex) + m_lastZoneGridX + newXGridFirstIndex)%numPositions;
			
			int randomYGridIndex = ( Random.Range(0,newYGridLastIndex-newYGridFirstIndex) +m_lastZoneGridY + newYGridFirstIndex)%numPositions;
				
			m_lastZoneGridX = randomXGridIndex;
			m_lastZoneGridY = randomYGridIndex;
			// Converts the cell to a coordinate centred on zero. Example: usable width 10 gives
			// cells of size 2, and cell 3 spans x from 1 to 3.
			float randomX = randomXGridIndex * positionSize + Random.Range(0f,positionSize) - usableWidth * 0.5f;
			float randomY = randomYGridIndex * positionSize + Random.Range(0f,positionSize) - usableWidth * 0.5f;
			
			return new Vector3(randomX, randomY, zPlane );
		}
		private float CalculateRadius()
		{
			return Random.Range(minRadius,maxRadius);
		}
		protected virtual void Update()
		{
			m_stateTime += Time.deltaTime;
			switch(state)
			{
				case State.Sleep:
					if(m_stateTime >= sleepTime)
						SetState(State.Showing);
				break;
					
				case State.Showing:
					if(m_currentModeStatus.isActive == false)
					{
						SetState(State.Active);
					}
				break;
				
				case State.Active:
					
					// Fraction of the active time elapsed. The counter's space reaches 2π when
					// m_stateTime reaches activeTime.
					float counter = m_stateTime/activeTime;
					m_counterCircle.space = counter * Mathf.PI *2;
					// Squared radius, compared with sqrMagnitude so no square root is needed.
					float myRadius = m_radius*m_radius;
					
					if(mode == Mode.Icon && m_iconPlayers != null)
					{
						for(int i = 0; i < m_iconPlayers.Length; ++i)
						{
							if( (m_iconPlayers[i].transform.position-transform.position).sqrMagnitude <= myRadius )
							{
								AddPlayer(m_iconPlayers[i]);
							}
							else
							{
								RemovePlayer(m_iconPlayers[i]);
							}
						}
					}
					else
					{
						PlayerStats[] allPLayers = PlayerManager.main.GetAllPlayers();
						for(int i = 0; i < allPLayers.Length; ++i)
						{
							// In Zone mode a dead player counts as outside even when standing
							// within the radius.
							if( (allPLayers[i].transform.position-transform.position).sqrMagnitude <= myRadius  && allPLayers[i].IsAlive())
							{
								AddPlayer(allPLayers[i]);
							}
							else
							{
								RemovePlayer(allPLayers[i]);
							}
						}
					}
					
					
					// Compacts the rows after this frame's entries and exits.
					RearrangeMoveCircles();
					
					if(m_stateTime >= activeTime)
						SetState(State.Finishing);
				break;
					
				case State.Finishing:
					if(m_currentModeStatus.isActive == false)
					{
						SetState(State.Sleep);
					}
				break;
					
				case State.Deactive:
				
				break;
			}
		}
		protected virtual void AddPlayer( PlayerStats player )
		{	
			int playerIndex = player.GetPlayerIndex();
			
			if( m_playersInArea[playerIndex] == true )
			{
				return;
			}
			
			m_playersInArea[playerIndex] = true;
			
			int myRow = 0;
			
			// Takes the first free row. Example: radius 1, thickness 0.07 and row 0 give a ring
			// from 1.07 to 1.14.
			for(myRow = 0; myRow < PlayerManager.numPlayers; ++myRow)
			{
				if(m_rowsAvalaible[myRow] == -1)
					break;
			}
			
			m_rowsAvalaible[myRow] = playerIndex;
			
			float inRadius = m_radius + thickness+ thickness* myRow;
			
			m_playerCircles[playerIndex].Expand(inRadius, inRadius, inRadius, inRadius+thickness, 0.6f, 1, 0, Ease.OutBack ).ExecuteMolon();
		}
		protected virtual void RemovePlayer( PlayerStats player )
		{
			int playerIndex = player.GetPlayerIndex();
			if( m_playersInArea[playerIndex] == false )
			{
				return;
			}
			m_playersInArea[playerIndex] = false;
			int myRow = 0;
			// Finds the player's row and frees it. The ring then shrinks to zero width at the
			// outer edge of that row.
			for(myRow = 0; myRow < PlayerManager.numPlayers; ++myRow)
			{
				if(m_rowsAvalaible[myRow] == playerIndex)
					break;
			}
			
			m_rowsAvalaible[myRow] = -1;
			
			float inRadius = m_radius + thickness+ thickness* myRow;
			
			m_playerCircles[playerIndex].Expand(inRadius, inRadius + thickness, inRadius + thickness, inRadius + thickness, 0.6f, 1, 0, Ease.OutCirc).ExecuteMolon();
		}
		/// <summary>
		/// trueRow counts the free rows seen so far, and each occupied row moves down by that
		/// count. Example: rows [-1,2,-1,0] become [2,0,-1,-1].
		/// </summary>
		private void RearrangeMoveCircles()
		{
			//moving selectors;
			int trueRow = 0;
			for(int i = 0; i < m_rowsAvalaible.Length; ++i)
			{
				if(m_rowsAvalaible[i] == -1)
				{
					trueRow ++;
				}
				else if( trueRow > 0 )
				{
					int newRow = i - trueRow;
					int moveCirce = m_rowsAvalaible[i];
					float newInRadius = m_radius + thickness+ thickness* newRow;
					
					m_playerCircles[moveCirce].Expand(m_playerCircles[moveCirce].inRadius, m_playerCircles[moveCirce].outRadius, newInRadius, newInRadius + thickness, 0.6f, 1, -0.15f, Ease.OutCirc).ExecuteMolon();
					
					m_rowsAvalaible[i] = -1;
					m_rowsAvalaible[newRow] = moveCirce;
				}
			}
		}
		
		private Action GenerateFinishAnimation()
		{
			m_finishZone.Clear();
			
			// The counter is finished to a full 2π over 0.4 unless it is already within 0.01 of
			// it.
			if(Mathf.Abs(m_counterCircle.space-Mathf.PI*2) >= 0.01f)
				m_finishZone.Add(new	Circle.SpaceInterpolation(m_counterCircle, Mathf.PI*2, 0.4f, Ease.InCirc ));
			else
				m_counterCircle.space = Mathf.PI*2;
			
			
			int numPlayersInArea = GetNumPlayersInArea();
			float backgroundEnd = m_radius*1.2f;
			float dTime = 0.01f;
			// Occupants are delayed from dTime×count downward, and each ring ends 1.2 times
			// farther out than the last. Example: with 3 occupants the delays are 0.03, 0.02 and
			// 0.01, and the rings end at 1.2r, 1.44r and 1.728r.
			float totalTime = dTime * numPlayersInArea;
			
			float backgroundAlpha = 0.8f;
			
			m_finishZone.Add( new ColorAlphaObjectInterpolation(m_backgroundCircle, 0, backgroundAlpha*0.4f  , Ease.OutSin));

			
			for(int i = 0; i < PlayerManager.numPlayers; ++i)
			{
				if(m_playersInArea[i] == true)
				{
					// Stops any running expansion so the new one starts from the ring's current
					// radii.
					m_playerCircles[i].Expand().Stop();
					float inRadius = m_playerCircles[i].inRadius;
					float outRadius = m_playerCircles[i].outRadius;
					Ease easing = Ease.OutQuad;
					Action exp = m_playerCircles[i].Expand(inRadius, outRadius, backgroundEnd, backgroundEnd + thickness, backgroundAlpha, 1, 0, easing );
					
					ActionParallelList parallel = new ActionParallelList();
					parallel.Add(exp);
					
					parallel.Add(new ColorAlphaObjectInterpolation(m_playerCircles[i],0, backgroundAlpha * 0.4f, easing));
					
					m_finishZone.Add(new DelayedAction(parallel, totalTime ));
					
					backgroundEnd *= 1.2f;
					totalTime -= dTime;
				}
				// Presence flags and rows are reset for every player, so the next cycle starts
				// with an empty zone.
				m_playersInArea[i] = false;
				m_rowsAvalaible[i] = -1;
			}
			return m_finishZone;
		}
		public int GetNumPlayersInArea()
		{
			int numPlayersInArea = 0;

			for(int i = 0; i < PlayerManager.numPlayers; ++i)
			{
				if(m_playersInArea[i] == true)
				{
					++numPlayersInArea ;
				}
			}
			return numPlayersInArea;
		}
		
		/// <summary>
		/// Only the RGB part of each colour is replaced, so current fades keep their alpha.
		/// </summary>
		private void OnPaletteChange( lemon.Event caller )
		{
			m_counterCircle.color = m_counterCircle.color.CopyRGB( StyleManager.currentPalette.special );
			m_backgroundCircle.color = m_backgroundCircle.color.CopyRGB( StyleManager.currentPalette.special.CopyWithAlpha(backgroundAlpha) );
			
			for(int i = 0; i < PlayerManager.numPlayers; ++i)
			{
				m_playerCircles[i].color = m_playerCircles[i].color.CopyRGB( StyleManager.currentPalette.players[i] );
			}
		}
		
		/// <summary>
		/// A one-step action: it sets the zone's state and stops immediately. The show list uses
		/// it.
		/// </summary>
		public class SetStateAction : Action
		{
			public State state;
			public Zone zone;
			
			public SetStateAction( Zone zone, State state )
			{
				this.zone = zone;
				this.state = state;
			}
			
			protected override ActionStatus Step()
			{
				zone.SetState(state);
				return ActionStatus.Stopped;
			}
		}
	}
}
