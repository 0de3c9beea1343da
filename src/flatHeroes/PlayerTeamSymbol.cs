/*
 * Draws a small rounded triangle on a player in their team color and animates it in and out.
 * GenerateGameObject builds the object with mesh components and calls Init. Init parents the
 * triangle to the player, collapses all three corners to one point, and builds the show and hide
 * actions. SetTeam, HideIcon and ShowIcon switch between the activate-and-show and
 * hide-and-deactivate actions, stopping one before starting the other. A team of -1 means no team.
 */
using lemon;
using lemon.flat;
using UnityEngine;

namespace flatHeroes
{
	public class PlayerTeamSymbol : RoundedTriangle 
	{
		public float roundness = 0.01f;

		private PlayerStats m_owner;

		/// <summary>
		/// Holds the last team color applied. SetTeam compares against it so an unchanged color
		/// does not restart the tween.
		/// </summary>
		Color m_colorTo;
		LemonObject.ColorObjectInterpolation m_toTeamColor;

		ActivateAndShowAction m_activateAndShow;
		HideAndDeactivateAction m_hideAndDeactivate;

		public static PlayerTeamSymbol GenerateGameObject(PlayerStats player)
		{
			GameObject go = new GameObject("Team Icon");
			Destroy(go.GetComponent<Collider>());
			go.AddComponent<MeshFilter>();
			go.AddComponent<MeshRenderer>();

			PlayerTeamSymbol returnValue = go.AddComponent<PlayerTeamSymbol>();
			returnValue.Init(player);

			return returnValue;
		}

		public void Init(PlayerStats player)
		{
			m_owner = player;
			transform.SetParentAndReset(m_owner.transform);
			// The small negative z offset keeps the icon out of the player mesh's plane.
			transform.localPosition = new Vector3(0f, 0f, -0.01f);

			float realRoundness = 0.07f;
			// All three corners start at (0.42, 0.42), so the triangle has no area until shown.
			// The hide actions bring the corners back to this point.
			Vector3 initPos = new Vector3(0.42f, 0.42f, 0f);
			SetOutCornerPosition(Corner.TopCorner, initPos);
			SetOutCornerPosition(Corner.LeftCorner, initPos);
			SetOutCornerPosition(Corner.RightCorner, initPos);
			outTopCornerRadius = StyleManager.Get().playerRoundness;
			outLeftCornerRadius = roundness;
			outRightCornerRadius = roundness;
			hasHole = false;

			float showDuration = 0.2f;
			Ease easing = Ease.OutQuadCubic;
			ActionParallelList showFinalPhase = new ActionParallelList();
			showFinalPhase.Add(new OutCornerPositionInterpolation(this, Corner.TopCorner, new Vector3(0.5f, 0.5f, 0f), showDuration, easing));
			// Once shown, the corners sit at top (0.5, 0.5), left (-0.07, 0.5) and right (0.5,
			// -0.07), so realRoundness pushes two corners 0.07 past the edge.
			showFinalPhase.Add(new OutCornerPositionInterpolation(this, Corner.LeftCorner, new Vector3(-realRoundness, 0.5f, 0f), showDuration, easing));
			showFinalPhase.Add(new OutCornerPositionInterpolation(this, Corner.RightCorner, new Vector3(0.5f, -realRoundness, 0f), showDuration, easing));

			ShouldShowTeamConditionalAction shouldShowTeamConditionalAction0 = new ShouldShowTeamConditionalAction(m_owner, showFinalPhase, Action.dummy);

			ActionList intermedialPhase = new ActionList();
			intermedialPhase.Add(new WaitAction(0.5f));
			intermedialPhase.Add(new WaitUntilPlayerIsFlat(m_owner));
			intermedialPhase.Add(new WaitAction(0.25f));
			intermedialPhase.Add(shouldShowTeamConditionalAction0);

			// During player selection, the show waits 0.5 s, waits until the player is flat and
			// back to its original color, then waits 0.25 s before the team check. Outside
			// selection it runs the same team-check instance at once.
			m_show.Add(new IsOnPlayerSelectionConditionalAction(intermedialPhase, shouldShowTeamConditionalAction0));

			float hideDuration = 0.12f;
			easing = Ease.OutQuadCubic;
			m_hide.Add(new OutCornerPositionInterpolation(this, Corner.TopCorner, initPos, hideDuration, easing));
			m_hide.Add(new OutCornerPositionInterpolation(this, Corner.LeftCorner, initPos, hideDuration, easing));
			m_hide.Add(new OutCornerPositionInterpolation(this, Corner.RightCorner, initPos, hideDuration, easing));

			m_activateAndShow = new ActivateAndShowAction(this);
			m_hideAndDeactivate = new HideAndDeactivateAction(this);

			// Black is only the starting end color. SetTeam writes the real end color before each
			// run.
			m_toTeamColor = new LemonObject.ColorObjectInterpolation(this, Color.black, showDuration, Ease.OutQuad);

			base.Init();
		}

		public void SetTeam(int team, Color teamColor)
		{
			// A visible icon only re-tweens its color when the color changes. A hidden one snaps
			// to the color and starts showing, unless it is already showing.
			if(team != -1)
			{
				m_hideAndDeactivate.Stop();

				if(lemonActive)
				{
					if(teamColor != m_colorTo)
					{
						m_colorTo = teamColor;
						m_toTeamColor.end = m_colorTo;
						m_toTeamColor.ExecuteMolon();
					}
				}
				else
				{
					m_colorTo = teamColor;
					color = m_colorTo;

					if(!m_activateAndShow.isActive)
					{
						m_activateAndShow.Execute();
					}
				}
			}
			else
			{
				m_activateAndShow.Stop();

				// An icon that is not active needs no hide.
				if(lemonActive)
				{
					if(!m_hideAndDeactivate.isActive)
					{
						m_hideAndDeactivate.Execute();
					}
				}
			}
		}

		/// <summary>
		/// Unlike SetTeam, this starts hiding whether or not the icon is active.
		/// </summary>
		public void HideIcon()
		{
			m_activateAndShow.Stop();
			if(!m_hideAndDeactivate.isActive)
			{
				m_hideAndDeactivate.Execute();
			}
		}

		public void ShowIcon()
		{
			m_hideAndDeactivate.Stop();

			if(!m_hideAndDeactivate.isActive)
			{
				m_activateAndShow.Execute();
			}
		}

		#region Custom actions
		private class IsOnPlayerSelectionConditionalAction : ConditionalAction
		{
			public IsOnPlayerSelectionConditionalAction(Action actionA, Action actionB) : base(actionA, actionB)
			{

			}


			protected override bool ConditionCheck()
			{
				return PlayerSelectionAction.Get().isActive;
			}
		}

		private class WaitUntilPlayerIsFlat : Action
		{
			private PlayerStats m_player;

			public WaitUntilPlayerIsFlat(PlayerStats player)
			{
				m_player = player;
			}

			protected override ActionStatus Step()
			{
				Transform teamIconTransform = m_player.c_twoSidedMeshControl.transform;

				// The absolute dot product above 0.99 means the mesh's forward is within about 8
				// degrees of world forward, facing either way.
				bool isFlat = Mathf.Abs(Vector3.Dot(teamIconTransform.forward, Vector3.forward)) > 0.99f;
				bool isOriginColor = m_player.c_twoSidedMeshControl.GetFrontColor() == m_player.GetOriginalColor();

				if(isFlat && isOriginColor)
				{
					// Stopped ends the wait so the rest of the intermediate phase can run. Started
					// keeps waiting.
					return ActionStatus.Stopped;
				}
				return ActionStatus.Started;
			}
		}

		private class ShouldShowTeamConditionalAction : ConditionalAction
		{
			private PlayerStats m_player;

			public ShouldShowTeamConditionalAction(PlayerStats player, Action actionA, Action actionB) : base(actionA, actionB)
			{
				m_player = player;
			}

			protected override bool ConditionCheck()
			{
				// With -1 the Action.dummy branch runs and the icon stays collapsed.
				return m_player.GetTeamIfThereAreTeams() != -1;
			}
		}
		#endregion
	}
}
