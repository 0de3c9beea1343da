/*
 * While currentlyActive, kills any player staying in this trigger unless the signed angle between
 * the player's direction and transform.up lies between 0 and shieldAngle.
 */
using UnityEngine;

namespace flatHeroes {
	public class BomberBossShieldKillPlayer : MonoBehaviour {

		public float shieldAngle;

		public bool currentlyActive = true;

		void OnTriggerStay(Collider other){
			if (currentlyActive){
				if (other.CompareTag(PlayerStats.playerTag)) {
					Vector3 triggerToThis = other.transform.position - transform.position;
					float angle = lemon.MathUtils.AngleSigned( triggerToThis.normalized, transform.up, Vector3.forward );
					if( angle > shieldAngle || angle < 0 ){
						PlayerStats player = other.GetComponent(typeof(PlayerStats)) as PlayerStats;
						player.c_dieAndRespawn.Die( player, PlayerStats.KillCause.Attack );
					}
				}
			}
		}
	}
}
