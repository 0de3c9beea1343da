using UnityEngine;

namespace flatHeroes
{
	/// <summary>
	/// Hero component for the player's experience; PlayerStats.Init hands it its owner.
	/// </summary>
	public class PlayerExperience : MonoBehaviour
	{
		private PlayerStats m_owner;

		public void Init(PlayerStats owner)
		{
			m_owner = owner;
		}
	}
}
