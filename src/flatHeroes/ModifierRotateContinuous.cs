/*
 * A modifier that turns the scenario so that the picking player's direction becomes the current
 * one. Trigger counts the quarter turns needed and sets the effect's length from that count. It
 * then starts the rotation, which Stop cancels.
 */
using UnityEngine;
using lemon;

namespace flatHeroes{ 
	public class ModifierRotateContinuous: Modifier
	{
		ScenarioBehaviour m_scenarioBehaviour;
		RotationInterpolation m_pickupAction;
		Action m_currentRotateAction;
		public int numFaces = 2;

		public ModifierRotateContinuous() {
		}

		public override void Init () {
			base.Init ();
			this.probability = AppearProbability.Rare;

			m_minNumPlayers = 1;
			m_scenarioBehaviour = GameObject.FindObjectOfType (typeof(ScenarioBehaviour)) as ScenarioBehaviour;
			totalTime = 2.8f;
			m_pickupAction = null;
		}

		public override void Trigger(PlayerStats player, bool pin) {
			base.Trigger (player, pin);
			Direction currentDirection = m_scenarioBehaviour.GetCurrentDirection ();
			Direction playerDirection = m_scenarioBehaviour.GetPlayerDirection (player.GetPlayerIndex ());
			// Treats Direction values as quarter-turn steps, adding 4 to wrap. For current 0 and
			// player 1 the result is -1, which becomes 3.
			int numRotations = (int)currentDirection - (int)playerDirection;
			if (numRotations < 0) {
				numRotations += 4;
			}
			float rotatePeriod = 5.0f;
			// Three turns one way equals one turn the other way, so 3 becomes 1. The effect then
			// lasts 5 s for one turn, 10 s for two, and 0 when the directions already match.
			if (numRotations == 3) {
				numRotations = 1; 	
			}
			totalTime = rotatePeriod * numRotations;
			m_currentRotateAction = m_scenarioBehaviour.RotateTo (rotatePeriod, playerDirection);
			m_currentRotateAction.Execute ();
		}
			
		public override Action PickUpAction(PickUp pickup) {
			if (m_pickupAction == null) { 
				m_pickupAction = new RotationInterpolation (pickup.transform, Vector3.forward * 90.0f, Vector3.forward * 270.0f, 0.6f, Ease.OutQuad);
			}
			return m_pickupAction; 
		}

		public override void Stop() {
			if(m_currentRotateAction != null){
				m_currentRotateAction.Stop ();
			}
			base.Stop ();
		}
			
		public override void SetColor(Color color) {
			
		}
	}
}
