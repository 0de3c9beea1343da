/*
 * Draws speed-trail lines behind a player, aimed along its movement. Init makes a free-standing
 * node holding numLines trails spread across the player's height. It then builds turn-on and
 * turn-off parallel lists and runs turn-off, so the lines start hidden. Each frame, Update moves
 * the node to the player and aims it along the velocity. After two seconds it shuffles trail
 * positions at the next frame the player is nearly still.
 */
using UnityEngine;

using lemon;
using lemon.flat;

namespace flatHeroes
{
	public class SpeedLines : LemonObject
	{
		private PlayerStats m_owner;
		private GameObject m_mainNode;
		private TrailTail m_trailPrefab;
		public TrailTail[] m_trails;
		private int m_numLines;

		public GameObject linesParent
		{
			get
			{
				return m_mainNode;
			}
		}

		public float thickness = 0.05f;
		public float balance = 0.02f;
		public float follow = 0.02f;

		private float m_swapTrailsTime;
		private ActionParallelList m_turnOffAction;
		private ActionParallelList m_turnOnAction;
		private Vector3 m_lastNonZeroVelocity;
		
		public void Init (PlayerStats player, int numLines)
		{
			m_owner = player;
			m_numLines = numLines;

			m_trailPrefab = Resources.Load("playerTrail", typeof(TrailTail)) as TrailTail;

			float offsetSize = m_owner.transform.localScale.y;

			m_mainNode = new GameObject("Lines Parent");
			m_mainNode.transform.localPosition = Vector3.zero;
			m_mainNode.transform.localScale = Vector3.one;
			m_mainNode.transform.rotation = Quaternion.identity;
			
			m_trails = new TrailTail[m_numLines];
			// Example with scale y 1, thickness 0.05 and 3 lines: start -0.475, step (1 - 0.05) /
			// 2 = 0.475, giving x = -0.475, 0 and 0.475.
			float offset = -offsetSize * 0.5f + 0.5f * thickness;
			for (int i = 0; i < m_numLines; i ++)
			{
				m_trails [i] = GameObject.Instantiate(m_trailPrefab);
				m_trails [i].transform.parent = m_mainNode.transform;
				m_trails [i].transform.rotation = Quaternion.identity;
				m_trails [i].transform.localScale = Vector3.one;
				// Subtracting (0, -0.01, 0) raises each trail by 0.01.
				m_trails [i].transform.localPosition = Vector3.right * offset - new Vector3 (0f, -0.01f, 0f);
				offset += (offsetSize - thickness) / (m_numLines - 1);
				m_trails[i].SetMaterialColor(m_owner.GetColor());
				float width = UnityEngine.Random.Range (0.02f, 0.05f);
				m_trails[i].trailWidths[0] = width;
			}
			// Indices 0 to 2 require numLines to be at least 3.
			m_trails [0].lifeTime = 0.05f;
			m_trails [1].lifeTime = 0.04f;
			m_trails [2].lifeTime = 0.06f;

			for (int i = 0; i < m_trails.Length; i ++)
			{
				m_trails[i].trailAnchorParent = base.transform.parent;
			}

			m_turnOnAction = new ActionParallelList();
			for (int i = 0; i < m_numLines; i ++)
			{
				m_turnOnAction.Add (m_trails [i].ShowTrailTail());
			}

			m_turnOffAction = new ActionParallelList();
			for (int i = 0; i < m_numLines; i ++)
			{
				m_turnOffAction.Add (m_trails [i].GenerateHideTrailTail(0.1f));
			}

			m_turnOffAction.Execute();
		}

		public Action TurnOn()
		{
			return m_turnOnAction;
		}

		public Action TurnOff()
		{
			return m_turnOffAction;
		}

		public void Restart()
		{
		}
		
		public void Freeze()
		{
			
		}
		
		public void UnFreeze()
		{

		}

		public override void SetColor(Color color)
		{
			base.SetColor(color);

			for (int i = 0; i < m_numLines; i++)
			{
				m_trails[i].SetMaterialColor(color);
			}
		}

		private void Update ()
		{
			m_swapTrailsTime += Time.deltaTime;

			Vector3 velocity = m_owner.c_rigidBody.velocity;
			// A squared speed of 0.1 is a speed of about 0.32; below it, the last faster direction
			// is kept so the lines do not snap around when the player stops.
			if (velocity.sqrMagnitude > 0.1f)
			{
				m_lastNonZeroVelocity = velocity;
			}
			else
			{
				velocity = m_lastNonZeroVelocity;
			}
			// Vector3.forward as the up hint keeps the lines turning in the plane.
			m_mainNode.transform.LookAt(m_owner.transform.position + velocity, Vector3.forward);
			m_mainNode.transform.position = m_owner.transform.position;

			// The timer resets only when a swap happens, so once past 2 s the shuffle fires on the
			// first nearly-still frame.
			if (m_swapTrailsTime > 2.0f)
			{
				if (m_owner.c_rigidBody.velocity.sqrMagnitude < 0.1f)
				{
					for (int i = 0; i < m_numLines; i++)
					{
						// a and b may be equal; each pass swaps two random trails and clears trail
						// i.
						int a = UnityEngine.Random.Range(0, m_numLines);
						int b = UnityEngine.Random.Range(0, m_numLines);
						Vector3 tempPos = m_trails[a].transform.position;
						m_trails[a].transform.position = m_trails[b].transform.position;
						m_trails[b].transform.position = tempPos;
						m_trails[i].ClearTrail();
					}

					m_swapTrailsTime = 0.0f;
				}
			}
		}

		public void OnStartPalleteChange()
		{
			// Takes this player's colour from the palette being switched to and fades to it over
			// 0.2 s.
			Color newColor = ChangeColorPaletteAction.Get().palleteToChange.players[this.m_owner.GetPlayerIndex()];
			ColorObjectInterpolation colorAction = new ColorObjectInterpolation(this, newColor, 0.2f, Ease.OutCubic);
			colorAction.Execute ();
		}
	}
}
