/*
 * Kills any player that touches this object, through a trigger or a solid collision, each physics
 * frame the contact lasts; Snake adds it to every tail collider it creates.
 */
using UnityEngine;

namespace flatHeroes
{
	public class SnakeHead : MonoBehaviour
	{	
		private void OnTriggerStay(Collider collider)
		{
			if(collider.CompareTag(PlayerStats.playerTag))
			{
				PlayerStats player = collider.GetComponent(typeof(PlayerStats)) as PlayerStats;
				
				player.c_dieAndRespawn.Die(player, PlayerStats.KillCause.Attack);
			}
		}
		
		private void OnCollisionStay(Collision collision)
		{
			if(collision.collider.CompareTag(PlayerStats.playerTag))
			{
				PlayerStats player = collision.collider.GetComponent(typeof(PlayerStats)) as PlayerStats;
				
				player.c_dieAndRespawn.Die(player, PlayerStats.KillCause.Attack);
			}
		}
	}
}
