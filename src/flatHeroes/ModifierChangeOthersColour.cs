/*
 * Defines a pickup modifier that makes every other player's pointer show one randomly chosen other
 * player's colour. Init builds the reused pickup animation and a hidden brush icon under the
 * shared icon node. Trigger fills the other-player list, recolours those players, and plays the
 * brush's entry and delayed exit animations. UnTrigger and Stop walk the same list and restore
 * each player's palette colour, so they rely on Trigger having filled it first.
 */
using UnityEngine;
using System.Collections.Generic;
using lemon;

namespace flatHeroes
{
	public class ModifierChangeOthersColour: Modifier
	{
		Game m_game;
		List<PlayerStats> m_otherPlayers;
		ActionList m_pickupAction;
        public float startAnimationTime = 0.6f;
        public float exitAnimationTime = 0.6f;

		/// <summary>
		/// The three rotation steps are created once with a null target. PickUpAction retargets
		/// them to the current pickup before the list runs.
		/// </summary>
		RotateToColorTwoSidedAction m_firstRotation;
		RotateToColorTwoSidedAction m_secondRotation;
		RotateToColorTwoSidedAction m_finalRotation;

		public RotationInterpolation m_rotateActionStart;
		public DelayedAction m_rotateActionExit;

		GameObject m_brush;

		public ModifierChangeOthersColour() {}

        public override void Init() {
            base.Init();

            probability = AppearProbability.Normal;
            m_otherPlayers = new List<PlayerStats>();
			m_minNumPlayers = 3;
			m_game = GameObject.FindObjectOfType( typeof( Game ) ) as Game;
			totalTime = 9f;

			m_firstRotation = new RotateToColorTwoSidedAction (null, Color.black);
			m_secondRotation = new RotateToColorTwoSidedAction (null, Color.yellow);
			m_finalRotation = new RotateToColorTwoSidedAction (null, Color.red);

			m_pickupAction = new ActionList ();
			m_pickupAction.Add (m_firstRotation);
			m_pickupAction.Add (m_secondRotation);
			m_pickupAction.Add (m_finalRotation);

			Color c = new Color();
			c = StyleManager.Get().GetSpecialColor();
			c = new Color(c.r,c.g,c.b,StyleManager.Get().GetBackgroundInfoAlpha());

			GameObject brushPrefab = Resources.Load( "brush", typeof( GameObject ) ) as GameObject;
			m_brush = GameObject.Instantiate( brushPrefab );
			m_brush.transform.position = new Vector3( 0f, -0.12f, 0.2f );
			m_brush.transform.Rotate( Vector3.up*180f );
			m_brush.GetComponent<Renderer>().material.color = c;
			m_brush.GetComponent<Renderer>().enabled = false;
			// The brush is created hidden and parented to the icon node. The manager later moves
			// that node under its countdown circle.
			m_brush.transform.parent = m_iconNode.transform;

			m_rotateActionStart = new RotationInterpolation( m_brush.transform, Vector3.zero, startAnimationTime, Ease.OutQuad );

			RotationInterpolation r = new RotationInterpolation( m_brush.transform, Vector3.up*180, exitAnimationTime, Ease.OutQuad );
			r.useCurrentValueAsStart = true;
			// Zero delay here. Trigger overwrites delayTime each time the modifier is not pinned.
			m_rotateActionExit = new DelayedAction( r, 0f );

			m_finishActions = m_rotateActionExit;
        }

        public override void Trigger( PlayerStats player, bool pin ) {
            base.Trigger( player, pin );

			Game.playerManager.GetOtherPlayers( ref m_otherPlayers, player );

			// One colour is taken from a random entry in the other-player list, which
			// GetOtherPlayers has just refilled for this trigger.
			int index = UnityEngine.Random.Range( 0, m_otherPlayers.Count );
			PlayerStats target = m_otherPlayers[index];

			Color c = target.GetColor();

			// The loop includes the target itself, so the target keeps its own colour while
			// everyone else copies it.
			foreach( PlayerStats p in m_otherPlayers ) {
				p.PointToColor( c );
			}

			m_brush.GetComponent<Renderer>().enabled = true;
			// Resets the brush to its Init pose, rotated 180 degrees about Y. The start action
			// then turns it back to zero.
			m_brush.transform.rotation = Quaternion.identity;
			m_brush.transform.Rotate( Vector3.up*180f );
			m_rotateActionStart.Execute();

			// The exit animation is scheduled so that it ends exactly when the modifier does: 9 -
			// 0.6 = 8.4 seconds after triggering.
			float time = totalTime - exitAnimationTime;
			if( !pin ) {
				m_rotateActionExit.delayTime = time;
				m_finishActions.Execute();
			}
        }

        public override void UnTrigger() {
            base.UnTrigger();
			foreach( PlayerStats p in m_otherPlayers ) {
				p.PointToColor( StyleManager.Get().GetPlayerColour( p.GetPlayerIndex() ) );
			}
        }

        public override void Stop() {
            base.Stop();
			foreach( PlayerStats p in m_otherPlayers ) {
				p.PointToColor( StyleManager.Get().GetPlayerColour( p.GetPlayerIndex() ) );
			}
        }

        public override Action PickUpAction(PickUp pickup) {

			int numActivePlayers = Game.playerManager.numActivePlayers;
			int i = UnityEngine.Random.Range( 0, numActivePlayers );
			// Adding an offset between 1 and n-1 modulo n guarantees j differs from i whenever n
			// is at least 2. For example, n=3, i=2, offset 2 gives j=1.
			int j = (i+UnityEngine.Random.Range( 1, numActivePlayers ))%numActivePlayers;

			m_firstRotation.Set( pickup.c_twoSidedMeshControl, StyleManager.Get().GetPlayerColour( i ) );
			m_secondRotation.Set( pickup.c_twoSidedMeshControl, StyleManager.Get().GetPlayerColour( j ) );
			// The pickup flips through two different player colours and settles on the special
			// colour.
			m_finalRotation.Set( pickup.c_twoSidedMeshControl, StyleManager.Get().GetSpecialColor() );

			return  m_pickupAction;
        }

        public override void SetColor( Color color ) {
			m_brush.GetComponent<Renderer>().material.color = color;
        }
	}
}
