/*
 * Plays an impact sound when a player chunk hits another player, a wall or platform, or another
 * chunk. Hits are ignored for the first 0.2 s after each enable, because OnEnable resets the timer
 * that Update accumulates.
 */
using UnityEngine;

namespace flatHeroes
{
	public class PlayerChunk : MonoBehaviour
	{
		public PlayerStats owner;
		private float m_muteAccumTime;
		private float m_muteTime = 0.2f;

		void OnEnable()
		{
			m_muteAccumTime = 0f;
		}

		void Update()
		{
			m_muteAccumTime += Time.deltaTime;
		}
		
		void OnCollisionEnter(Collision collision)
		{
			if (m_muteAccumTime < m_muteTime)
			{
				return;
			}

			if (collision.collider.CompareTag(PlayerStats.playerTag))
			{
				// The sound goes through the owner's player manager, so owner must be set before
				// the first collision.
				owner.playerManager.gameManagersSet.soundEffectPlayer.PlaySound(SoundLibrary.EffectList.ChunkTouchPlayer, gameObject);
			}
			else if (collision.collider.CompareTag("Wall") || collision.collider.CompareTag("Platform"))
			{
				owner.playerManager.gameManagersSet.soundEffectPlayer.PlaySound(SoundLibrary.EffectList.ChunkTouchScenario, gameObject);
			}
			else if (collision.collider.CompareTag("Chunk"))
			{
				owner.playerManager.gameManagersSet.soundEffectPlayer.PlaySound(SoundLibrary.EffectList.ChunkTouchChunk, gameObject);
			}
		}
	}
}
