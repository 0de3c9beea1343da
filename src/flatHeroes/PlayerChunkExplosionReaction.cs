/*
 * Pushes the loose chunks of dead players away from an origin point by adding velocity to each
 * chunk within a maximum distance. The push can apply to one given player or to every active
 * player. It does all its work in a single step.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using lemon;

namespace flatHeroes{
	
	public class PlayerChunkExplosionReaction : lemon.Action {
		public Vector3 origin;

		public enum ExplosionFallOff{
			None,
			Linear
		}
		public ExplosionFallOff explosionFallOff;

		private float m_force;
		private float m_maxDistance;

		public PlayerStats targetPlayer;
		
		public PlayerChunkExplosionReaction(Vector3 origin, float force, float maxDistance){
			Set(origin, force, maxDistance);
		}
		
		public PlayerChunkExplosionReaction(PlayerStats targetPlayer, Vector3 origin, float force, float maxDistance){
			Set(targetPlayer, origin, force, maxDistance);
		}
		
		public void Set(Vector3 origin, float force, float maxDistance){
			// Passing null as the target makes the reaction apply to every active player.
			Set(null, origin, force, maxDistance);
		}
		
		public void Set(PlayerStats targetPlayer, Vector3 origin, float force, float maxDistance){
			this.targetPlayer = targetPlayer;
			this.origin = origin;
			this.m_force = force;
			this.m_maxDistance = maxDistance;
		}

		protected override ActionStatus Step(){

			if(targetPlayer != null){
				DoReactionToPlayerChunks(targetPlayer);
			}else{
				// With no target, the players come from PlayerManager.main at the time of the
				// step, not at construction.
				List<PlayerStats> activePlayers = PlayerManager.main.activePlayers;
				
				for (int i = 0; i < activePlayers.Count; i++)
				{
					DoReactionToPlayerChunks(activePlayers[i]);
				}
			}
			// Returning Stopped right away means each execution pushes once.
			return ActionStatus.Stopped;
		}

		public void DoReactionToPlayerChunks(PlayerStats targetPlayer){
			// Living players are skipped, so only the chunks of dead players move.
			if(targetPlayer.IsAlive()) return;

			GameObject[] chunks = targetPlayer.c_dieAndRespawn.chunks;
			
			for (int j = 0; j < chunks.Length; j++)
			{
				Rigidbody rb = chunks[j].GetComponent<Rigidbody>();
				Vector3 chunkPosition = rb.transform.position;
				
				Vector3 deltaOriginToPos = chunkPosition - origin; 
				float chunkMagnitudeToOrigin = deltaOriginToPos.magnitude;
				
				// Chunks beyond maxDistance are ignored. A chunk exactly at maxDistance still gets
				// pushed.
				if (chunkMagnitudeToOrigin > m_maxDistance)
				{
					continue;
				}
				
				// A chunk exactly at the origin has a zero direction, so it gets no push.
				Vector3 dirOriginToPos = deltaOriginToPos.normalized;
				// Linear falloff divides the force by the distance ratio, so nearer chunks are
				// pushed harder. With force 10 and max 4, a chunk at 2 gets 20 and one at 4 gets
				// 10; a chunk within one unit gets the push of one unit away, 40.
				float forceMultiplier = explosionFallOff == ExplosionFallOff.Linear? (m_force/(Mathf.Max(chunkMagnitudeToOrigin, 1f) / m_maxDistance)) : m_force;
				// The push changes the velocity directly, so it does not depend on the chunk's
				// mass.
				rb.velocity += dirOriginToPos * forceMultiplier;
			}
		}

	}
}
