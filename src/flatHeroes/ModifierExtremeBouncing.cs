/*
 * Defines a rare modifier, available in free-for-all and co-op, that makes platforms extremely
 * springy and turns on bouncy walls for 12 seconds. Stop and UnTrigger both put back Platform's
 * default spring values and turn the walls off. A spring icon under the shared icon node grows
 * from zero height when triggered and collapses at the end. Pickups for this modifier bob on a
 * sine movement.
 */
using UnityEngine;
using lemon;

namespace flatHeroes
{
	public class ModifierExtremeBouncing: Modifier
	{
		public float startAnimationTime = 0.6f;
        public float exitAnimationTime = 0.6f;

		MovementSinAction m_sinMovement;
		ScenarioArea m_scenarioArea;
		public ScaleInterpolation m_rotateActionStart;
		public ScaleInterpolation m_rotateActionExit;
		GameObject m_springIcon;

		public ModifierExtremeBouncing() {}

        public override void Init() {
            base.Init();

            probability = AppearProbability.Rare;
			m_minNumPlayers = 1;
			totalTime = 12f;
			m_sinMovement = null;

			m_scenarioArea = GameObject.FindObjectOfType( typeof( ScenarioArea ) ) as ScenarioArea;

			Color c = new Color();
			c = StyleManager.Get().GetSpecialColor();
			c = new Color(c.r,c.g,c.b,StyleManager.Get().GetBackgroundInfoAlpha());

			GameObject spiral = Resources.Load( "spring", typeof( GameObject ) ) as GameObject;

			float finalScale = 3.6f;
			m_springIcon = GameObject.Instantiate( spiral );
			m_springIcon.transform.parent = m_iconNode.transform;
			m_springIcon.transform.localPosition = new Vector3(0,-0.2f,0f);
			// Y scale starts at zero, so the icon is flat until the start interpolation grows it
			// to 3.6.
			m_springIcon.transform.localScale = new Vector3( finalScale, 0f, 1f );
			m_springIcon.GetComponent<Renderer>().material.color = c;
			m_springIcon.GetComponent<Renderer>().enabled = false;

            m_rotateActionStart = new ScaleInterpolation( m_springIcon.transform, new Vector3( finalScale, finalScale, 1f ), startAnimationTime, Ease.OutQuad );
            // The exit shrinks the icon from (3.6, 3.6) to (2, 0), flattening it again.
            m_rotateActionExit = new ScaleInterpolation( m_springIcon.transform, new Vector3( finalScale, finalScale, 1f ), new Vector3(2f,0f,1f), exitAnimationTime, Ease.OutQuad );

			m_finishActions = m_rotateActionExit;

			modesAllowed[(int)GameplayMode.EveryManForHimself] = true;
			modesAllowed[(int)GameplayMode.Coop] = true;
        }

        public override void Trigger( PlayerStats player, bool pin ) {
            base.Trigger( player, pin );

			// These argument positions match the Platform default limit, spring, damper and mass
			// used to restore them. The spring goes up to 300 while the limit is tiny.
			m_scenarioArea.SetPlatfomsBounciness( 0.001f, 300f, 0f, 0.1f );
			m_scenarioArea.ActivateBouncyWalls( true );

			m_springIcon.GetComponent<Renderer>().enabled = true;
			m_rotateActionStart.Execute();

			if( !pin ) {
				// The exit starts at 12 - 0.6 = 11.4 seconds, so the icon finishes collapsing as
				// the modifier ends.
				m_finishActions.SetDelay( totalTime-exitAnimationTime );
				m_finishActions.Execute();
			}	
        }

        public override void UnTrigger() {
            base.UnTrigger();

			m_scenarioArea.SetPlatfomsBounciness( Platform.defaultLinearLimit
				, Platform.defaultSpring, Platform.defaultDamper, Platform.defaultMass );
			
			m_scenarioArea.ActivateBouncyWalls( false );
        }

        public override void Stop() {
            base.Stop();
			m_scenarioArea.SetPlatfomsBounciness( Platform.defaultLinearLimit
				, Platform.defaultSpring, Platform.defaultDamper, Platform.defaultMass );

			m_scenarioArea.ActivateBouncyWalls( false );
        }

        public override Action PickUpAction(PickUp pickup) {
			// The sine action is built only once, from the first pickup passed in, and that same
			// instance is returned for later calls.
			if( m_sinMovement == null ) {
				m_sinMovement = new MovementSinAction( pickup.transform, Axis.Y, 1.6f, 15f, 0.05f );
			}

			return m_sinMovement;
        }

        public override void SetColor( Color color ) {
			m_springIcon.GetComponent<Renderer>().material.color = color;
        }
	}
}
