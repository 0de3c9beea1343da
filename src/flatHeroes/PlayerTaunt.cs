/*
 * Lets a player bounce their own winner square with the taunt input while it is on screen. Init
 * builds a two-step list of local position interpolations and keeps each one in a list. Update
 * runs only when the component is not frozen and no taunt is running. It reads the taunt stick,
 * finds the winning square whose target is this player, points the interpolations at that square's
 * winner quad, and plays the list on the square. Freeze and UnFreeze turn this polling off and on.
 */
using System.Collections.Generic;
using UnityEngine;
using lemon;

namespace flatHeroes
{

	public class PlayerTaunt : MonoBehaviour 
	{
		private enum TauntDirection
		{
			Up,
			Down,
			Left,
			Right,
		}

		private PlayerStats m_owner;
		private PlayerController m_playerController;
		private bool m_frozen;

		private WinerSquare m_currentWinnerSquare = null;
		private ActionList m_tauntUp = null;
		private Action m_currentTauntAction = Action.dummy;
		/// <summary>
		/// Every interpolation made by GeneratePositionInterpolation is stored here so that
		/// UpdateActions can pass a new transform to each of them.
		/// </summary>
		private List<PositionInterpolation> m_positionInterpolationList = new List<PositionInterpolation>();

		public static Event onTaunt = new Event();

		public PlayerTaunt()
		{
			
		}

		public void Init(PlayerStats player)
		{
			m_owner = player;
			m_playerController = m_owner.GetComponent(typeof(PlayerController)) as PlayerController;
			m_playerController.RegisterInput(this);

			m_frozen = false;

			m_tauntUp = new ActionList();
			// The first step rises 0.3 local units over 0.8 s, and the second returns to the local
			// origin over 0.2 s. Both start from the transform's current value.
			m_tauntUp.Add(GeneratePositionInterpolation(new Vector3(0f, 0.3f, 0f), 0.8f, Ease.OutSin));
			m_tauntUp.Add(GeneratePositionInterpolation(Vector3.zero, 0.2f, Ease.OutBack));
		}

		private PositionInterpolation GeneratePositionInterpolation(Vector3 position, float time, Ease easing)
		{
			PositionInterpolation tempPositionInterpolation = new PositionInterpolation(transform, position, time, easing);
			tempPositionInterpolation.useLocalValues = true;
			tempPositionInterpolation.useCurrentValueAsStart = true;

			m_positionInterpolationList.Add(tempPositionInterpolation);

			return tempPositionInterpolation;
		}

		public void Restart()
		{

		}

		public void Freeze()
		{
			m_frozen = true;
		}

		public void UnFreeze()
		{
			m_frozen = false;
		}

		private void Update()
		{
			if(m_frozen)
			{
				return;
			}

			if(!m_currentTauntAction.isActive)
			{
				Vector2 taunt = m_playerController.GetTaunt(this);
				// Dead zone. A reading of (0.1, 0.15) has a magnitude of about 0.18 and is
				// ignored.
				if(taunt.magnitude > 0.2f)
				{
					WinerSquare tempWinnerSquare = null;
					WinerSquare[] tempWinnerSquareList = Game.Get().GetWinningSquares();
					foreach(WinerSquare winerSquare in tempWinnerSquareList)
					{
						if(winerSquare.m_target == m_owner.transform)
						{
							tempWinnerSquare = winerSquare;
							break;
						}
					}

					// Nothing happens if this player has no square or if the square is already
					// animating, so taunts never overlap.
					if(tempWinnerSquare != null && !tempWinnerSquare.IsPlayingAnim())
					{
						// The interpolations get a new target only when the matching square
						// changes.
						if(m_currentWinnerSquare != tempWinnerSquare)
						{
							m_currentWinnerSquare = tempWinnerSquare;
							UpdateActions(tempWinnerSquare);
						}

						// The larger axis picks the direction. For (0.5, -0.7), |y| is larger and
						// y is negative, so the result is Down. A tie where |x| equals |y| falls
						// to the vertical branch.
						if(Mathf.Abs(taunt.x) > Mathf.Abs(taunt.y))
						{
							if(taunt.x > 0f)
							{
								TriggerTaunt(TauntDirection.Right);
							}
							else
							{
								TriggerTaunt(TauntDirection.Left);
							}
						}
						else
						{
							if(taunt.y > 0f)
							{
								TriggerTaunt(TauntDirection.Up);
							}
							else
							{
								TriggerTaunt(TauntDirection.Down);
							}
						}
					}
				}
			}
		}

		private void TriggerTaunt(TauntDirection tauntDirection)
		{
			m_currentWinnerSquare.PlaySquareAnimation(m_tauntUp);
		}

		private void UpdateActions(WinerSquare newWinnerSquare)
		{
			// Each stored interpolation receives the transform of the square's winner quad.
			Transform newTarget = newWinnerSquare.GetWinnerQuad().transform;

			for(int i = 0; i < m_positionInterpolationList.Count; i++)
			{
				m_positionInterpolationList[i].Set(newTarget);
			}
		}
	}
}
