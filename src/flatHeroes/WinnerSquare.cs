/*
 * Drives a two-sided rounded square marker that follows a target transform. It shows itself by
 * rotating to a colour and hides by rotating to transparent. On AddKill it spins and pulses.
 * GenerateGameObject builds the mesh and registers both contours in StyleManager's
 * powQuadrilaterals; Init then resets the marker and builds the reusable kill and gamepad-light
 * actions. SetTarget shows the square for a new target and hides it for null. For targets with
 * PlayerStats it also flashes that player's gamepad light. Small Action subclasses let action
 * sequences change follow mode, target or scale.
 */
using flatHeroes;
using lemon;
using lemon.flat;
using UnityEngine;

namespace flatHeroes {
	public class WinerSquare : MonoBehaviour {
		
		public UnityEngine.Transform m_target;
		
		public TwoSidedRoundedQuadrillateral sidedMesh;
		bool m_isHidden;

		ScaleInterpolation m_scaleOnKillAction;
		ScaleInterpolation m_scaleToDefaultAction;
		ActionList m_addKillAction;

		public float addKillTime = 0.4f;
		public float scaleOnKill = 1.3f;

		public Vector3 positionOffset = new Vector3(-0.25f, 0.25f, 0);
		public Vector3 defaultOffset = new Vector3(-0.25f, 0.25f, -0.05f);
		public bool attachedToTarget = false;
		public bool positionToRightSide = false;

		/// <summary>
		/// m_currentScale divided by m_defaultScale scales the follow offset and the kill pulse, so
		/// a bigger square sits further from its target.
		/// </summary>
		float m_defaultScale = 1f;
		float m_currentScale = 1f;
		
		public float followFactor = 16;
		public bool followPlayer = true;
	
		ActionList m_gamepadLightInterpolation;
		GamepadLightInterpolation m_gamepadLightFeedbackIn;
		GamepadLightInterpolation m_gamepadLightFeedbackOut;
		ActionList m_onPlayerGetPow;

		GamepadLightInterpolation m_gamepadAssignedColorLight;

		TwoSidedRoundedQuadrillateral m_twoSidedMeshControl;
		
		Action m_currentAnimation = Action.dummy;

		public static WinerSquare GenerateGameObject() {
			GameObject winner = new GameObject();
	
			TwoSidedRoundedQuadrillateral sidedMesh = TwoSidedRoundedQuadrillateral.GenerateGameObject(StyleManager.Get().m_powRoundness, 3, false);
			sidedMesh.transform.parent = winner.transform;
			
			WinerSquare control = winner.AddComponent<WinerSquare>();
			control.m_twoSidedMeshControl = sidedMesh;
			control.sidedMesh = sidedMesh;

			sidedMesh.roundedQuadrilateralContourA.cornerRadius = StyleManager.powRoundness;
			sidedMesh.roundedQuadrilateralContourA.numSegmentsPerCorner = 3;
			
			sidedMesh.roundedQuadrilateralContourB.cornerRadius = StyleManager.powRoundness;
			sidedMesh.roundedQuadrilateralContourB.numSegmentsPerCorner = 3;
			
			StyleManager.Get().powQuadrilaterals.Add(sidedMesh.roundedQuadrilateralContourA);
			StyleManager.Get().powQuadrilaterals.Add(sidedMesh.roundedQuadrilateralContourB);
			
			return control;
		}
		
		public void Init() {
			Reset();
			m_addKillAction = new ActionList();
			
			ActionParallelList addKill = new ActionParallelList();
			m_addKillAction.Add(addKill);

			// The kill animation runs rotation and scale-up together, then scales back down. It
			// reuses the same action objects, which AddKill reconfigures on each call.
			addKill.Add(new RotationInterpolation(transform, Vector3.forward*180, addKillTime*0.4f, Ease.OutCirc));

			m_scaleOnKillAction = new ScaleInterpolation(transform, Vector3.one*scaleOnKill, addKillTime*0.6f, Ease.OutCirc);
			// Starts the pulse from whatever scale the square currently has instead of a fixed
			// value.
			m_scaleOnKillAction.useCurrentValueAsStart = true;
			addKill.Add(m_scaleOnKillAction);
			
			m_scaleToDefaultAction = new ScaleInterpolation(transform, Vector3.one*scaleOnKill, Vector3.one*m_defaultScale, addKillTime*0.4f, Ease.OutCirc);
			m_addKillAction.Add(m_scaleToDefaultAction);

			// Set all the actions related with the pow.
			float gamepadLightTime = 0.5f;
			// The light goes to the special colour over 0.2 s, then to the player's colour over
			// 0.3 s. The end colours and controller index are filled in by SetTarget.
			m_gamepadLightFeedbackIn = new GamepadLightInterpolation(0, Color.black, gamepadLightTime * 0.4f, Ease.Explosion);
			m_gamepadLightFeedbackOut = new GamepadLightInterpolation(0, Color.black, gamepadLightTime * 0.6f, Ease.OutBack);
			m_onPlayerGetPow = new ActionList();
			m_onPlayerGetPow.Add(m_gamepadLightFeedbackIn);
			m_onPlayerGetPow.Add(m_gamepadLightFeedbackOut);
		}
		
		public void Reset() {
			transform.rotation = Quaternion.identity;
			sidedMesh.transform.localPosition = Vector3.zero;
			// The mesh child is kept at a tenth of the root's scale.
			sidedMesh.transform.localScale = Vector3.one*0.1f;
			transform.position = Vector3.zero;
			m_currentScale = m_defaultScale;
			
			m_target = null;
			m_isHidden = true;
			SetColor(StyleManager.Get().GetSpecialColor());
			sidedMesh.SetFrontTransparent();
		}
		
		void Update() {
			if ( m_target && followPlayer ) {
				// With scale 2 the default offset doubles to (-0.5, 0.5, 0). positionToRightSide
				// mirrors x, giving (0.5, 0.5, 0).
				Vector3 offset = positionOffset * (m_currentScale / m_defaultScale);
				if ( positionToRightSide ) {
					offset.Scale(new Vector3(-1, 1, 1));
				}
				Vector3 position = m_target.position + offset;
				if (attachedToTarget) {
					transform.position = position;
				}
				else {
					// Uses scaled time: at 60 fps with followFactor 16, each frame closes about a
					// quarter of the gap.
					transform.position = Vector3.Lerp(transform.position, position, Time.deltaTime * followFactor);
				}
			}
		}
		
		public TwoSidedRoundedQuadrillateral GetWinnerQuad() {
			return m_twoSidedMeshControl;
		}
		
		public bool IsPlayingAnim() {
			return m_currentAnimation.isActive;
		}
		
		public void PlaySquareAnimation(Action newAnimation) {
			// Stops the previous animation before starting the new one, so only one square
			// animation runs at a time.
			m_currentAnimation.Stop();
			m_currentAnimation = newAnimation;
			m_currentAnimation.Execute();
		}
		
		public void SetTarget(UnityEngine.Transform target) {
			// Setting the same target again is ignored, so it does not replay the show animation
			// or the gamepad flash.
			if ( m_target == target )
				return;

			m_target = target;
			m_currentAnimation.Stop();
			if ( target != null ) {
				// Attached squares jump straight to the offset position. The others glide there in
				// Update.
				if (attachedToTarget) {
					Vector3 offset = positionOffset * (m_currentScale / m_defaultScale);
					if ( positionToRightSide ) {
						offset.Scale(new Vector3(-1, 1, 1));
					}
					Vector3 position = m_target.position + offset;
					transform.position = position;
				}

				// A new target always resets the scale to the default.
				transform.localScale = Vector3.one*m_defaultScale;
				m_currentScale = m_defaultScale;
				
				followPlayer = true;
				Show().Execute();

				PlayerStats playerStats = target.gameObject.GetComponent<PlayerStats>();
				if (playerStats != null) {
					m_onPlayerGetPow.Stop();
					// Both light steps target the controller index that PlayerStats reports, minus
					// one.
					m_gamepadLightFeedbackIn.controllerIndex = playerStats.GetControllerIndex() - 1;
					m_gamepadLightFeedbackOut.controllerIndex = playerStats.GetControllerIndex() - 1;
					m_gamepadLightFeedbackIn.end = StyleManager.currentPalette.special;
					m_gamepadLightFeedbackOut.end = StyleManager.currentPalette.players[playerStats.GetPlayerIndex()];
					m_onPlayerGetPow.Execute();
				}

			} else {
				Hide().Execute();
			}

		}
		
		public Action Hide() {
			m_isHidden = true;
			return sidedMesh.RotateToTransparent();
		}
		
		public Action Show() {
			m_isHidden = false;
			return sidedMesh.RotateToColor(StyleManager.Get().GetSpecialColor());
		}
		
		public Action Show(Color color) {
			m_isHidden = false;
			return sidedMesh.RotateToColor(color);
		}
		
		public bool IsHidden() {
			return m_isHidden;
		}

		public Action AddKill() {
			// With current scale 2 and scaleOnKill 1.3, the pulse peaks at 2.6 and settles back at
			// 2 (default 1 × 2).
			float scale = m_currentScale/ m_defaultScale;
			m_scaleOnKillAction.Set(Vector3.one*scaleOnKill*scale, addKillTime*0.6f, Ease.OutCirc);
			m_scaleToDefaultAction.Set(Vector3.one*scaleOnKill*scale, Vector3.one * m_defaultScale *scale, addKillTime*0.4f, Ease.OutCirc);
			return m_addKillAction;
		}
		
		public void SetColor(Color color) {
			sidedMesh.SetFrontColor(color);
			sidedMesh.SetRearColor(color);
		}

		public void SetScale(float newScale) {
			m_currentScale = newScale;
			transform.localScale = Vector3.one * m_currentScale;
		}

		public float GetScale() {
			return m_currentScale;
		}
	}

	/// <summary>
	/// Sets followPlayer once and stops on its first step, so it can be queued inside an action
	/// sequence.
	/// </summary>
	class WinnerSquareSetFollowPlayerAction : Action {
		WinerSquare m_winnerSquare;		
		bool m_followPlayer;

		public WinnerSquareSetFollowPlayerAction(WinerSquare winnerSquare, bool followPlayer) {
			m_winnerSquare = winnerSquare;
			m_followPlayer = followPlayer;
		}
		
		protected override ActionStatus Step() {
			m_winnerSquare.followPlayer = m_followPlayer;
			return ActionStatus.Stopped;
		}
	}

	class WinnerSquareSetTargetAction : Action {
		WinerSquare m_winnerSquare;		
		UnityEngine.Transform m_target;
		
		public WinnerSquareSetTargetAction(WinerSquare winnerSquare, UnityEngine.Transform target) {
			m_winnerSquare = winnerSquare;
			m_target = target;
		}
		
		protected override ActionStatus Step() {
			m_winnerSquare.SetTarget(m_target);
			return ActionStatus.Stopped;
		}
	}

	class WinnerSquareSetScaleAction : FloatInterpolation {
		WinerSquare m_winnerSquare;		

		/// <summary>
		/// The start scale is read when the action is constructed, not when it begins running.
		/// </summary>
		public WinnerSquareSetScaleAction(WinerSquare winnerSquare, float scale, float time, Ease style) : base(winnerSquare.GetScale(), scale, time, style) {
			m_winnerSquare = winnerSquare;
		}
		
		protected override ActionStatus Step() {
			// Applies the interpolated value each step before the base class advances the
			// interpolation.
			m_winnerSquare.SetScale(val);
			return base.Step();
		}
	}
}
