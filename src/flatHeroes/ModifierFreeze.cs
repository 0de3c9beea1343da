/*
 * Defines a 4-second modifier, available in free-for-all and co-op, that freezes every active
 * player except the one who triggered it. Trigger locks those players' input and turns off their
 * gravity. LateStep bleeds off their linear and angular velocity each frame while the modifier
 * runs. UnTrigger unlocks input and restores gravity for the same players, while Stop restores
 * gravity for all active players. A snowflake icon is shown on trigger and hidden near the end.
 */
using UnityEngine;
using System.Collections.Generic;
using lemon;

namespace flatHeroes
{
	public class ModifierFreeze: Modifier
	{
		MovementSinAction m_sinMovement;
		lemon.flat.SnowFlakeIcon m_snowFlakeIcon;

		public ModifierFreeze() {}

        public override void Init() {
            base.Init();

			probability = AppearProbability.Normal;
			m_minNumPlayers = 2;
			totalTime = 4f;
			m_sinMovement = null;

			Color c = new Color();
			c = StyleManager.Get().GetSpecialColor();
			c = new Color(c.r,c.g,c.b,StyleManager.Get().GetBackgroundInfoAlpha());

			m_snowFlakeIcon = lemon.flat.SnowFlakeIcon.GenerateGameObject();
			m_snowFlakeIcon.transform.parent = m_iconNode.transform;
			m_snowFlakeIcon.transform.localPosition = new Vector3(0f,0f,0.2f);
			m_snowFlakeIcon.transform.localScale = Vector3.one*2.6f;
			m_snowFlakeIcon.color = c;

			// The hide action is stored as the finish action and delayed by Trigger.
			m_finishActions = m_snowFlakeIcon.Hide();

			modesAllowed[(int)GameplayMode.EveryManForHimself] = true;
			modesAllowed[(int)GameplayMode.Coop] = true;
        }

        public override void Trigger( PlayerStats player, bool pin ) {
            base.Trigger( player, pin );

			List<PlayerStats> players = PlayerManager.main.activePlayers;
			for( int i = 0; i < players.Count; i++ ) {
				// The comparison is against m_player, which Trigger sets through the base class,
				// so the triggerer is never frozen.
				if( players[i]!=m_player ) {
					players[i].c_playerInput.LockInput( players[i].c_playerMovement );
					players[i].GetComponent<Rigidbody>().useGravity = false;
				}
			}

			m_snowFlakeIcon.Show().Execute();

			if( !pin ) {
				// The snowflake starts hiding 0.4 seconds before the 4-second duration ends, at
				// 3.6 seconds.
				m_finishActions.SetDelay( totalTime - 0.4f );
				m_finishActions.Execute();
			}
        }

		public override void LateStep() {
			List<PlayerStats> players = PlayerManager.main.activePlayers;
			float damper = 5f;
			for( int i = 0; i < players.Count; i++ ) {
				// Kinematic bodies are skipped because their velocity is not driven by the physics
				// engine.
				if( players[i]!=m_player && !players[i].GetComponent<Rigidbody>().isKinematic ) {
					// Lerping toward zero with t = deltaTime * 5 keeps about 92% of the velocity
					// per frame at 60 fps (t is about 0.083). This makes frozen players glide to a
					// stop instead of halting instantly.
					players[i].GetComponent<Rigidbody>().velocity = Vector3.Lerp( players[i].GetComponent<Rigidbody>().velocity, Vector3.zero, Time.deltaTime * damper );
					players[i].GetComponent<Rigidbody>().angularVelocity = Vector3.Lerp( players[i].GetComponent<Rigidbody>().angularVelocity, Vector3.zero, Time.deltaTime * damper );
				}
			}
		}

        public override void UnTrigger() {
            base.UnTrigger();

			List<PlayerStats> players = PlayerManager.main.activePlayers;
			for( int i = 0; i < players.Count; i++ ) {
				if( players[i]!=m_player ) {
					players[i].c_playerInput.UnlockInput( players[i].c_playerMovement );
					players[i].GetComponent<Rigidbody>().useGravity = true;
				}
			}
        }

        public override void Stop() {
            base.Stop();

			List<PlayerStats> players = PlayerManager.main.activePlayers;
			for( int i = 0; i < players.Count; i++ ) {
				players[i].GetComponent<Rigidbody>().useGravity = true;
			}
        }

        public override Action PickUpAction(PickUp pickup) {
			if( m_sinMovement == null ) {
				m_sinMovement = new MovementSinAction( pickup.transform, Axis.Y, 1.6f, 15f, 0.05f );
			}

			return m_sinMovement;
        }

        public override void SetColor( Color color ) {
			m_snowFlakeIcon.color = color;
        }
	}
}
