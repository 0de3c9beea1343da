/*
 * A rare modifier that shows a spring icon for 12 seconds. It has no gameplay effect of its own
 * here. Init loads the spring prefab, starts it flat with a y scale of 0, and prepares two scale
 * animations. Trigger makes the icon visible and grows it to full size. Unless pinned, it also
 * schedules the shrink so that it ends with the effect.
 */
using UnityEngine;
using lemon;

namespace flatHeroes{ 
	public class ModifierRocketeer: Modifier
	{
		MovementSinAction m_sinMovement;
		ScenarioArea m_scenarioArea;
		public float startAnimationTime = 0.6f;
		public float exitAnimationTime = 0.6f;

		public ScaleInterpolation m_rotateActionStart;
		public ScaleInterpolation m_rotateActionExit;

		GameObject m_springIcon;

		public ModifierRocketeer() {
		}

		public override void Init () {
			base.Init ();
			this.probability = AppearProbability.Rare;

			m_minNumPlayers = 1;
			totalTime = 12.0f;
			m_sinMovement = null;
			m_scenarioArea = GameObject.FindObjectOfType (typeof(ScenarioArea)) as ScenarioArea;

			Color color = StyleManager.Get ().GetSpecialColor ();
			color = new Color (color.r, color.g, color.b, StyleManager.Get ().GetBackgroundInfoAlpha ());

			// The prefab must be named spring and sit under a Resources folder for Load to find
			// it.
			GameObject prefabSpring = Resources.Load("spring", typeof(GameObject)) as GameObject;
			float rocketScaleX = 3.6f; 

			m_springIcon = GameObject.Instantiate (prefabSpring);
			m_springIcon.transform.parent = m_iconNode.transform;
			m_springIcon.transform.localPosition = new Vector3 (0.0f, -0.2f, 0.0f);
			// A zero y scale keeps the icon flat until the start animation grows it.
			m_springIcon.transform.localScale = new Vector3 (rocketScaleX, 0.0f, 1.0f);
			m_springIcon.GetComponent<Renderer> ().material.color = color;
			m_springIcon.GetComponent<Renderer> ().enabled = false;

			// The durations are read here, so changing startAnimationTime or exitAnimationTime
			// after Init has no effect on these animations.
			m_rotateActionStart = new ScaleInterpolation (m_springIcon.transform, new Vector3 (rocketScaleX, rocketScaleX, 1.0f), startAnimationTime, Ease.OutQuad);
			// Shrinks from 3.6 square to 2 wide and 0 tall.
			m_rotateActionExit = new ScaleInterpolation (m_springIcon.transform, new Vector3 (rocketScaleX, rocketScaleX, 1.0f), new Vector3 (2.0f, 0.0f, 1.0f), exitAnimationTime, Ease.OutQuad);
			m_finishActions = m_rotateActionExit;

			modesAllowed [(int)GameplayMode.EveryManForHimself] = true;
			modesAllowed [(int)GameplayMode.Coop] = true;
		}

		public override void Trigger(PlayerStats player, bool pin) {
			base.Trigger (player, pin);
			m_springIcon.GetComponent<Renderer> ().enabled = true;
			m_rotateActionStart.Execute ();

			if (!pin) {
				// With the defaults this is 12 - 0.6 = 11.4 s.
				m_finishActions.SetDelay (totalTime - this.exitAnimationTime);
				m_finishActions.Execute (); 
			}

		}

		public override void UnTrigger() {
			base.UnTrigger ();
		}

		public override void Stop() {
			base.Stop ();
		}

		public override Action PickUpAction(PickUp pickup) {
			if (m_sinMovement == null) { 
				m_sinMovement = new MovementSinAction (pickup.transform, Axis.Y, 1.6f, 15.0f, 0.05f);
			}
			return m_sinMovement; 
		}

		public override void SetColor(Color color) {
			m_springIcon.GetComponent<Renderer>().material.color = color; 
		}
	}
}
