/*
 * Keeps per-player point totals for up to four players and animates a small score column in the
 * top-right corner of the screen. Setup matches the entries and the display order in
 * m_currentOrder to the active players. GetAppearAction slides the rows in,
 * GetAddPointToPlayerAction bumps a score with a pulse, GetSortAction reorders rows by points with
 * swap animations, and GetDisappearAction slides them out. The returned actions read and change
 * shared state when they start, not when they are created, so the order in which they run matters.
 */
using UnityEngine;
using System.Collections.Generic;
using lemon;
using lemon.flat;

namespace flatHeroes
{
	public class Leaderboard
	{
		/// <summary>
		/// Score entry for one player slot; m_gamepad is -1 when the slot is unused, and
		/// GetPlayerScore then reports -1.
		/// </summary>
		private class PlayerLeaderboard
		{
			public int m_points;
			public int m_gamepad;

			public PlayerLeaderboard(int gamepad)
			{
				m_points = 0;
				m_gamepad = gamepad;
			}
		}

		/// <summary>
		/// Moves two objects to each other's positions over one second. Target positions are read
		/// in OnStart, so the swap uses where the objects are when it begins, not when it was
		/// built.
		/// </summary>
		private class SwapElements : ActionParallelList
		{
			GameObject m_elementA;
			GameObject m_elementB;

			public SwapElements(GameObject elementA, GameObject elementB)
			{
				m_elementA=elementA;
				m_elementB=elementB;
			}

			protected override void OnStart ()
			{
				Add (new PositionInterpolation(m_elementA.transform, m_elementB.transform.position, 1f, Ease.InOutBack));
				Add (new PositionInterpolation(m_elementB.transform, m_elementA.transform.position, 1f, Ease.InOutBack));

				base.OnStart ();
			}
		}

		/// <summary>
		/// Adds the point only when the action starts, then pulses the row's square: scale grows to
		/// 1.3 times over 0.1 s and returns over another 0.1 s, e.g. 0.05 to 0.065 and back.
		/// </summary>
		private class AddPoint : ActionList
		{
			private int m_playerIndex;
			private Leaderboard m_leaderboard;

			public AddPoint(Leaderboard leaderboard, int playerIndex)
			{
				m_playerIndex=playerIndex;
				m_leaderboard=leaderboard;
			}

			protected override void OnStart ()
			{
				GameObject leaderboardSquare = m_leaderboard.AddPointToPlayer(m_playerIndex);
				float originalScale = leaderboardSquare.transform.localScale.x;
				float addition = originalScale * 1.3f;

				Add(new ScaleInterpolation(leaderboardSquare.transform, Vector3.one*addition, 0.1f, Ease.Explosion));
				Add (new ScaleInterpolation(leaderboardSquare.transform, Vector3.one*addition, Vector3.one*originalScale, 0.1f, Ease.OutBack));

				base.OnStart ();
			}
		}

		/// <summary>
		/// Selection sort of m_currentOrder into descending points, adding one swap animation to
		/// this list per exchange. Ties keep their current order because only a strictly greater
		/// score replaces max.
		/// </summary>
		private class SortAction : ActionList
		{
			private Leaderboard m_leaderboard;

			public SortAction(Leaderboard leaderboard)
			{
				m_leaderboard=leaderboard;
			}

			protected override void OnStart ()
			{
				// Tracks which square/text index sits at each sorted position; it starts as
				// identity and is swapped along with m_currentOrder, so it allows at most four
				// rows.
				int[] vueltas = new int[4]{0,1,2,3};

				for(int i=0;i< m_leaderboard.m_currentOrder.Count;i++)
				{
					int max = i;
					for(int j=i+1;j<m_leaderboard.m_currentOrder.Count;j++)
					{
						if(m_leaderboard.m_players[m_leaderboard.m_currentOrder[j]].m_points > m_leaderboard.m_players[m_leaderboard.m_currentOrder[max]].m_points)
							max = j;
					}
					if(max != i)
					{
						int temp = m_leaderboard.m_currentOrder[i];
						m_leaderboard.m_currentOrder[i] = m_leaderboard.m_currentOrder[max];
						m_leaderboard.m_currentOrder[max]=temp;

						temp=vueltas[i];
						vueltas[i]=vueltas[max];
						vueltas[max]=temp;

						// Read after the swap, so these are the elements now at positions max and
						// i, whose squares and texts trade places on screen.
						int indexMax = vueltas[max];
						int indexI = vueltas[i];

						TwoSidedMeshControl backI = m_leaderboard.m_squares[indexMax];
						TwoSidedMeshControl backMax = m_leaderboard.m_squares[indexI];
						GameObject textMaxGO = m_leaderboard.m_scoreText[indexMax].gameObject;
						GameObject textIGO = m_leaderboard.m_scoreText[indexI].gameObject;

						// If any of the four objects is missing the animation is skipped, but the
						// order has already been swapped.
						if(backI != null && backMax != null && textMaxGO != null && textIGO != null)
						{
							ActionParallelList parallel = new ActionParallelList();
							parallel.Add(new SwapElements(backI.gameObject,backMax.gameObject));
							parallel.Add(new SwapElements(textIGO,textMaxGO));
							Add (parallel);
						}
					}
				}

				base.OnStart ();
			}
		}

		/// <summary>
		/// Visual rows indexed by slot; the arrays hold 4 entries, and the constructor fills only
		/// the first PlayerManager.numPlayers.
		/// </summary>
		private TwoSidedMeshControl[] m_squares;
		private PositionInterpolation[] m_squaresPosition;
		private TextMesh[] m_scoreText;
		private TextMeshColorInterpolation[] m_scoreTextColor;

		/// <summary>
		/// Player indices in on-screen order, top row first; a player's place in this list picks
		/// its row offset in GetPlayerSquarePosition.
		/// </summary>
		private List<int> m_currentOrder;
		private PlayerLeaderboard[] m_players;

		/// <summary>
		/// Reused sequence of all square moves in parallel, then all text fades in parallel. Its
		/// tweens are created here with zero duration and reconfigured on every GetAppearAction
		/// call.
		/// </summary>
		private ActionList m_appearAction;

		public Leaderboard()
		{
			m_currentOrder = new List<int>();
			m_players = new PlayerLeaderboard[4];
			for(int i=0;i<4;i++)
			{
				m_players[i]=new PlayerLeaderboard(-1);
			}

			m_squares=new TwoSidedMeshControl[4];
			m_squaresPosition=new PositionInterpolation[4];
			m_scoreText=new TextMesh[4];
			m_scoreTextColor=new TextMeshColorInterpolation[4];

			m_appearAction=new ActionList();
			ActionParallelList squaresAppear = new ActionParallelList();
			ActionParallelList textAppear = new ActionParallelList();
			m_appearAction.Add (squaresAppear);
			m_appearAction.Add (textAppear);

			TextMesh baseText = (TextMesh)Resources.Load( "simple3DTextRegular", typeof(TextMesh) );

			for(int i=0;i<PlayerManager.numPlayers;i++)
			{
				TwoSidedRoundedQuadrillateral square = TwoSidedRoundedQuadrillateral.GenerateGameObject(StyleManager.Get().playerRoundness, 4, false);
				StyleManager.Get().playerQuadrilaterals.Add(square.roundedQuadrilateralContourA);
				StyleManager.Get().playerQuadrilaterals.Add(square.roundedQuadrilateralContourB);
				square.name="leaderboardSquare"+i;
				// Parked far to the right until an appear action moves it.
				square.transform.position = Vector3.right*1000;
				square.transform.localScale = Vector3.one * 0.05f;
				m_squares[i]=square;
				m_squaresPosition[i] = new PositionInterpolation(m_squares[i].transform, Vector3.zero, 0f, Ease.Linear);
				squaresAppear.Add (m_squaresPosition[i]);

				ChangeColorPaletteAction.Get().AddTwoSided(m_squares[i],i);

				m_scoreText[i] = Object.Instantiate(baseText);
				m_scoreText[i].name="leaderboardText"+i;
				// Fully transparent until the appear action fades it in.
				m_scoreText[i].color = new Color(0,0,0,0);
				m_scoreText[i].text = "";
				m_scoreText[i].fontSize = 40;
				m_scoreText[i].anchor = TextAnchor.MiddleLeft;
				m_scoreText[i].transform.localScale = Vector3.one*0.01f;
				m_scoreTextColor[i] = new TextMeshColorInterpolation(m_scoreText[i],Color.white,0f, Ease.Linear);
				textAppear.Add(m_scoreTextColor[i]);

				ChangeColorPaletteAction.Get().AddText(m_scoreText[i]);
			}
		}

		/// <summary>
		/// Players whose gamepad changed get a fresh entry with zero points; active players already
		/// in m_currentOrder keep their place, and newcomers are appended at the bottom. Every slot
		/// not listed as active is reset to gamepad -1 and removed from the order.
		/// </summary>
		public void Setup()
		{
			List<PlayerStats> activePlayers = PlayerManager.main.activePlayers;
			int numActivePlayers = activePlayers.Count;

			bool[] active= new bool[4];
			for(int i = 0;i<4;i++)
			{
				active[i]=false;
			}
			for(int i=0;i<numActivePlayers;i++)
			{
				int incomingGamepad = activePlayers[i].GetControllerIndex();
				int incomingIndex = activePlayers[i].GetPlayerIndex();

				if(m_players[incomingIndex].m_gamepad != incomingGamepad)
				{
					m_players[incomingIndex]=new PlayerLeaderboard(incomingGamepad);
				}
				if(!m_currentOrder.Contains(incomingIndex))
				{
					m_currentOrder.Add(incomingIndex);
				}

				active[incomingIndex]=true;
			}

			for(int i = 0;i<4;i++)
			{
				if(!active[i])
				{
					m_players[i]=new PlayerLeaderboard(-1);
					m_currentOrder.Remove(i);
				}
			}

			// Runs after the order is final, so each row's square takes the color of the player
			// now at that position.
			for(int i=0;i<numActivePlayers;i++)
			{
				int playerPos = GetPlayerPositionInLeaderboard(activePlayers[i].GetPlayerIndex());
				m_squares[playerPos].SetFrontColor(activePlayers[i].GetOriginalColor());
			}
		}

		/// <summary>
		/// Resets all points and sets every gamepad to -1 but leaves m_currentOrder; a later Setup
		/// recreates the entry of any active player whose gamepad differs from -1.
		/// </summary>
		public void Restart()
		{

			for(int i=0;i<4;i++)
			{
				m_players[i] = new PlayerLeaderboard(-1);
			}
		}

		public Action GetAppearAction()
		{
			Color visible = StyleManager.Get().GetSpecialColor();
			Color invisible = new Color(visible.r,visible.g,visible.b,0);
			for(int i=0;i<PlayerManager.numPlayers;i++)
			{
				// First every row is reset: squares snap to x = 1000 * i with zero duration and
				// texts to transparent; rows beyond m_currentOrder.Count keep these settings.
				m_squaresPosition[i].Set(Vector3.right * 1000 * i, Vector3.right * 1000 * i,0f,Ease.Linear);
				m_squaresPosition[i].SetDelay(0);
				m_scoreTextColor[i].Set (invisible, invisible, 0, Ease.Linear);
				m_scoreTextColor[i].SetDelay (0);
			}

			for(int i=0;i<m_currentOrder.Count;i++)
			{
				int p = m_currentOrder[i];
				Vector3 startDestination = GetPlayerSquarePosition(p);
				Vector3 startOrigen = startDestination + Vector3.right*0.3f;

				// Each active row slides in from 0.3 units right of its target over 0.5 s,
				// staggered 0.05 s per row; e.g. row 3 starts after 0.15 s. Its score text sits
				// 0.05 units right of the square.
				m_squaresPosition[i].Set(startOrigen,startDestination,0.5f,Ease.OutBack);
				m_squaresPosition[i].SetDelay(i*0.05f);

				m_scoreText[i].transform.position = startDestination + Vector3.right*0.05f;
				m_scoreText[i].text = ""+m_players[m_currentOrder[i]].m_points;
				m_scoreTextColor[i].Set(invisible,visible,0.5f, Ease.InCirc);
				m_scoreTextColor[i].SetDelay(i*0.05f);
			}
			return m_appearAction;
		}

		public lemon.Action GetDisappearAction()
		{
			// Built fresh on each call: first the squares slide 0.3 units right from wherever they
			// are while their texts fade out over 0.3 s, then the squares snap to x = 1000.
			ActionParallelList squaresAppear = new ActionParallelList();
			ActionParallelList textAppear = new ActionParallelList();
			ActionList action = new ActionList();
			action.Add (squaresAppear);
			action.Add (textAppear);

			Color visible = StyleManager.Get().GetSpecialColor();
			Color invisible = new Color(visible.r,visible.g,visible.b,0);

			for(int i=0;i<m_currentOrder.Count;i++)
			{
				Vector3 startDestination = GetPlayerSquarePosition(m_currentOrder[i]);
				Vector3 startOrigen = startDestination + Vector3.right*0.3f;
				PositionXInterpolation squareChange =new PositionXInterpolation (m_squares[i].transform, startOrigen.x, 0.5f, Ease.InBackLight);
				squareChange.useCurrentValueAsStart = true;
				squaresAppear.Add (squareChange);
				squaresAppear.Add (new TextMeshColorInterpolation(m_scoreText[i], invisible, 0.3f, Ease.InCirc));
				textAppear.Add (new SetPositionAction(m_squares[i].transform,Vector3.right*1000,false));
			}

			return action;
		}

		public Action GetAddPointToPlayerAction(int playerIndex)
		{
			return new AddPoint (this,playerIndex);
		}

		/// <summary>
		/// Called by AddPoint at start; returns the square of the player's current row so the pulse
		/// targets it.
		/// </summary>
		private GameObject AddPointToPlayer(int playerIndex)
		{
			m_players[playerIndex].m_points++;
			int i = GetPlayerPositionInLeaderboard(playerIndex);
			
			m_scoreText[i].text = ""+m_players[playerIndex].m_points;

			return m_squares[i].gameObject;
		}

		public Vector3 GetPlayerSquarePosition(int playerIndex)
		{
			// Rows stack downward from a point 0.16 left of and 0.1 below the top-right screen
			// corner, taken at depth 2 from the main camera, 0.14 units per row. Example: row 2 is
			// at corner + (-0.16, -0.38). A player not in the order gets row -1, one step above
			// row 0.
			int i = GetPlayerPositionInLeaderboard (playerIndex);
			
			Camera camera = Camera.main;
			float width = camera.pixelWidth;
			float height = camera.pixelHeight;
			
			Vector3 rightTopCornerOfScreen = Camera.main.ScreenToWorldPoint (new Vector3 (width, height, 2f));
			Vector3 rightTopSquareOffset = new Vector3 (-0.16f, -0.1f);
			float offsetBetweenSquares = 0.14f;
			
			return rightTopCornerOfScreen + rightTopSquareOffset - Vector3.up * offsetBetweenSquares * i;
		}

		public Action GetSortAction()
		{
			return new SortAction (this);
		}

		public int GetPlayerScore(int playerIndex)
		{
			if(m_players[playerIndex].m_gamepad == -1)
			{
				return -1;
			}

			return m_players[playerIndex].m_points;
		}

		public int GetPlayerGamepad(int playerIndex)
		{
			return m_players[playerIndex].m_gamepad;
		}

		/// <summary>
		/// Linear search of m_currentOrder; -1 when the player has no row.
		/// </summary>
		private int GetPlayerPositionInLeaderboard(int playerIndex)
		{
			for(int i = 0;i<m_currentOrder.Count;i++)
			{
				if(m_currentOrder[i] == playerIndex)
					return i;
			}
			return -1;
		}
	}
}
