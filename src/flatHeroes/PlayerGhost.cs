using UnityEngine;

namespace flatHeroes
{
	/// <summary>
	/// Hero component that leaves a Ghost enemy where the hero dies, in modes that allow ghosts
	/// or when forced (forceGhost, read again on Restart; replays force it for recorded ghosts).
	/// </summary>
	public class PlayerGhost : MonoBehaviour
	{
		public bool forceGhost;

		private PlayerStats m_owner;
		private bool m_spawnOnDie;

		public void Init(PlayerStats owner)
		{
			m_owner = owner;
			m_owner.c_dieAndRespawn.playerDie.Subscribe(OnPlayerDie);
			Restart();
		}

		public void Restart()
		{
			m_spawnOnDie = forceGhost || TestSettings.Get().forcePlayerGhosts;
		}

		private void OnPlayerDie(lemon.Event caller)
		{
			if (m_spawnOnDie || (GameMode.current != null && GameMode.current.allowsGhosts))
			{
				SpawnGhost();
			}
		}

		private void SpawnGhost()
		{
			GameManagersSet gameManagersSet = m_owner.playerManager != null && m_owner.playerManager.gameManagersSet != null ? m_owner.playerManager.gameManagersSet : GameManagersSet.main;
			Ghost ghost = InstancePoolManager<Ghost>.Get().GetInstance();
			ghost.transform.position = m_owner.lastDiePosition + Vector3.forward * 0.05f;
			ghost.transform.rotation = Quaternion.identity;
			ghost.HasSpawnedForEnemyManager(gameManagersSet);
			if (!ghost.OnSpawn(0))
			{
				ghost.Remove();
			}
		}
	}
}
