/*
 * Per-frame AI actions drive a player character: directional moves, moving to a target, holding to
 * one side, jumping, dashing toward a target or along a direction, choosing between a jump and a
 * dash, and attacking. Each Step runs once per frame while its action is active. It reads position
 * and Rigidbody velocity, plus collision state from the player's movement component, and sends
 * input through the interface's MoveThisFrame, JumpThisFrame, DashThisFrame or AttackThisFrame.
 * Returning Started keeps an action running and Stopped ends it. Some actions also call the
 * brain's CancelCurrentActions when their plan no longer fits, which ends more than the action
 * itself. Heights are measured along the negative of Physics.gravity, so they follow any change of
 * gravity direction.
 */
using System;
using UnityEngine;

namespace flatHeroes
{
	/// <summary>
	/// Base for the AI steps below: it caches the interface and the PlayerAIBrain found on the same
	/// GameObject, and the subclasses here use the brain only to cancel its current actions.
	/// </summary>
	internal class AIAction : lemon.Action
	{
		protected PlayerAIInterface m_aiInterface;
		protected PlayerAIBrain m_aiBrain;

		protected AIAction(PlayerAIInterface aiInterface)
		{
			m_aiInterface = aiInterface;
			m_aiBrain = m_aiInterface.GetComponent<PlayerAIBrain>();
		}
	}

	internal class AIMoveAction : AIAction
	{
		private Vector2 m_direction;
		private float m_totalTime;
		private PlayerAIInterface.Priority m_priority;
		private float m_keepWhileCollidingTimeLimit;
		private Vector3 m_collidingDirection;
		private bool m_hasCancelIfPassedThisPoint;
		private Vector3 m_pointLimitToCancel;
		private Vector3 m_dirToCancel;

		public AIMoveAction(PlayerAIInterface aiInterface, Vector2 direction, float duration) : base(aiInterface)
		{
			name = "AIMoveAction";
			m_direction = direction;
			m_totalTime = duration;
			m_priority = PlayerAIInterface.Priority.Normal;
			// A limit of -1 turns the keep-while-colliding extension off, since elapsed time is
			// not negative and so never falls below it.
			m_keepWhileCollidingTimeLimit = -1.0f;
		}

		public void SetPriority(PlayerAIInterface.Priority priority)
		{
			m_priority = priority;
		}

		/// <summary>
		/// Lets the move outlive its duration, up to keepTimeLimit seconds in total, while the
		/// character collides with a surface whose normal lines up with collidingDir.
		/// </summary>
		public void SetKeepWhileColliding(Vector3 collidingDir, float keepTimeLimit)
		{
			m_keepWhileCollidingTimeLimit = keepTimeLimit;
			m_collidingDirection = collidingDir;
		}

		/// <summary>
		/// Makes Step cancel all current brain actions as soon as the point lies on the
		/// passDirection side of the character.
		/// </summary>
		public void SetCancelIfPassedThisPoint(Vector3 point, Vector3 passDirection)
		{
			m_hasCancelIfPassedThisPoint = true;
			m_pointLimitToCancel = point;
			m_dirToCancel = passDirection;
		}

		protected override lemon.ActionStatus Step()
		{
			if(m_hasCancelIfPassedThisPoint)
			{
				// Example: point (5,0,0), position (3,0,0) and passDirection (1,0,0) give a dot of
				// 2, which is positive, so the action cancels.
				Vector3 currentDir = m_pointLimitToCancel - m_aiInterface.transform.position;
				float dot = Vector3.Dot(currentDir, m_dirToCancel);
				if(dot > 0.0f)
				{
					m_aiBrain.CancelCurrentActions();
					return lemon.ActionStatus.Stopped;
				}
			}
			// Input is sent before the end checks, so the frame that returns Stopped still moves.
			m_aiInterface.MoveThisFrame(m_direction, m_priority);
			bool keepWhileColliding = false;
			// For unit vectors, a dot above 0.5 means the colliding normal is within about 60
			// degrees of m_collidingDirection.
			if (accumTime < m_keepWhileCollidingTimeLimit && m_aiInterface.player.c_playerMovement.IsColliding())
			{
				float dot = Vector3.Dot(m_collidingDirection, m_aiInterface.player.c_playerMovement.collidingNormal);
				keepWhileColliding = dot > 0.5f;
			}
			// Example: duration 0.5 and limit 1.0. At 0.7 s, while colliding in the given
			// direction, the move continues. At 1.0 s it stops whatever the collision.
			if (m_acccumTime >= m_totalTime)
			{
				if (accumTime >= m_keepWhileCollidingTimeLimit || !keepWhileColliding)
				{
					return lemon.ActionStatus.Stopped;
				}
			}
			return lemon.ActionStatus.Started;
		}
	}

	/// <summary>
	/// Steers toward a fixed point until it is close and slow, or until it is pushing against a
	/// wall in a chosen end direction. Several abort rules catch overshoot, falls and blocked
	/// paths.
	/// </summary>
	internal class AIMoveToTargetAction : AIAction
	{
		private Vector3 m_target;
		private float m_initHeightToTarget;
		private Vector3 m_initDirection;
		private bool m_hasForbiddenDirection;
		private Vector3 m_forbiddenDirection;
		private bool m_hasEndDirection;
		private Vector3 m_endDirection;
		private bool m_endDirectionMustBeColliding;
		private bool m_stopAtDifferentHeight;

		/// <summary>
		/// Thresholds for horizontal distance and horizontal speed. Step compares them squared
		/// against squared magnitudes.
		/// </summary>
		private static float s_closeEnoughDistance = 0.15f;
		private static float s_slowEnoughVelocity = 0.3f;

		public AIMoveToTargetAction(PlayerAIInterface aiInterface, Vector3 target) : base(aiInterface)
		{
			name = "AIMoveToTargetAction";
			m_target = target;
			m_hasForbiddenDirection = false;
			m_stopAtDifferentHeight = false;
		}

		/// <summary>
		/// The snapshot of the initial height gap and direction lets Step detect overshoot, where
		/// velocity turns against the initial direction, and height drift relative to the start.
		/// </summary>
		protected override void OnStart()
		{
			Vector3 gravityDir = Physics.gravity.normalized;
			// Positive when the target is above the character.
			m_initHeightToTarget = Vector3.Dot(m_target - m_aiInterface.transform.position, -gravityDir);
			m_initDirection = m_target - m_aiInterface.transform.position;
			m_initDirection.Normalize();
			base.OnStart();
		}


		public void SetForbiddenDirection(Vector3 direction)
		{
			m_forbiddenDirection = direction.normalized;
			m_hasForbiddenDirection = true;
		}

		public void SetStopAtDifferentHeight(bool newValue)
		{
			m_stopAtDifferentHeight = newValue;
		}

		public void SetEndDirection(Vector3 direction, bool onlyIfColliding)
		{
			m_endDirection = direction.normalized;
			m_hasEndDirection = true;
			m_endDirectionMustBeColliding = onlyIfColliding;
		}

		protected override lemon.ActionStatus Step()
		{
			Vector3 gravityDir = Physics.gravity.normalized;
			Vector3 toTarget = m_target - m_aiInterface.transform.position;
			Vector3 currentVelocity = m_aiInterface.GetComponent<Rigidbody>().velocity;
			float heightToTarget = Vector3.Dot(toTarget, -gravityDir);
			// Uses the full velocity, vertical part included, so falling can also count as
			// opposite once the initial direction has a downward part.
			bool isInOpositeDirection = Vector3.Dot(m_initDirection, currentVelocity) < 0.0f;

			const float HEIGHT_UNBALANCE_LIMIT = 0.3f;
			// Example: a start gap of 0.1 and a current gap of 0.5 give 0.5 > 0.4 and 0.5 > 0.2,
			// so the target is now clearly higher than planned.
			bool isInOtherHeight = heightToTarget > m_initHeightToTarget + HEIGHT_UNBALANCE_LIMIT && heightToTarget > 0.2f;

			// These aborts cancel the brain's whole current plan: the target is more than 2 units
			// above after 0.3 s, the move has taken over 2 s in total, or the height has drifted
			// while that check is enabled.
			if ((heightToTarget > 2.0f && accumTime > 0.3f)
				|| accumTime > 2.0f
				|| (m_stopAtDifferentHeight && isInOtherHeight)
				)
			{
				m_aiBrain.CancelCurrentActions();
				return lemon.ActionStatus.Stopped;
			}

			// Overshooting stops only this action and leaves the brain's other actions in place.
			if (isInOpositeDirection && accumTime > 0.2f)
			{
				return lemon.ActionStatus.Stopped;
			}

			//clear heights
			Vector3 flatToTarget = lemon.MathUtils.RemoveAxisFromVector(toTarget, gravityDir);
			Vector3 flatVelocity = lemon.MathUtils.RemoveAxisFromVector(currentVelocity, gravityDir);
			


			bool isCloseEnough = flatToTarget.sqrMagnitude < s_closeEnoughDistance * s_closeEnoughDistance;
			bool isStopped = flatVelocity.sqrMagnitude < s_slowEnoughVelocity * s_slowEnoughVelocity;
			bool isHittingWallInEndDirection = false;
			// For unit vectors, a dot above 0.8 means the velocity is within about 37 degrees of
			// the end direction. A zero velocity normalizes to zero, which gives a dot of 0 and
			// counts as not pushing.
			if(m_hasEndDirection)
			{
				if (!m_endDirectionMustBeColliding || m_aiInterface.player.c_playerMovement.IsColliding())
				{
					float dot = Vector3.Dot(m_endDirection, currentVelocity.normalized);
					isHittingWallInEndDirection = dot > 0.8f;
				}
			}

			// After 0.2 s, colliding with a surface whose normal faces against the way to the
			// target (dot below -0.5) means a wall blocks the path, so the action stops.
			if(accumTime > 0.2f && m_aiInterface.player.c_playerMovement.IsColliding())
			{
				float dot = Vector3.Dot(flatToTarget.normalized, m_aiInterface.player.c_playerMovement.collidingNormal);
				if(dot < -0.5f)
				{
					return lemon.ActionStatus.Stopped;
				}
			}

			// Movement continues unless the character is close enough and either nearly stopped or
			// already pushing in the end direction.
			if (!isCloseEnough || (!isStopped && !isHittingWallInEndDirection))
			{
				// Scaling by 50 and clamping to 1 gives full input beyond 0.02 units and
				// proportional input below that. For example, 0.01 units away gives 0.5.
				Vector3 direction = toTarget * 50.0f;
				direction = Vector3.ClampMagnitude(direction, 1.0f);
				// If the wanted move has any component toward the forbidden direction, the action
				// sends no input and waits for up to 0.5 s, then gives up.
				if (m_hasForbiddenDirection)
				{
					float dot = Vector3.Dot(m_forbiddenDirection, direction.normalized);
					if (dot > 0.0f)
					{
						if (accumTime < 0.5f)
						{
							return lemon.ActionStatus.Started;
						}
						else
						{
							return lemon.ActionStatus.Stopped;
						}
					}
				}
				// Only the x and y parts reach the 2D movement input, so the z offset is dropped.
				m_aiInterface.MoveThisFrame(new Vector2(direction.x, direction.y));
				return lemon.ActionStatus.Started;
			}

			return lemon.ActionStatus.Stopped;
		}
	}
	

	/// <summary>
	/// Runs beside finishWithAction and ends once that action is no longer active. Its only job is
	/// to push back when the character drifts too fast in the forbidden direction.
	/// </summary>
	internal class AIMoveStayOnSideAction : AIAction
	{
		private Vector3 m_position;
		private Vector3 m_forbiddenDirection;
		private lemon.Action m_finishWithAction;

		public AIMoveStayOnSideAction(PlayerAIInterface aiInterface, Vector3 position, Vector3 forbiddenDirection, lemon.Action finishWithAction) : base(aiInterface)
		{
			name = "AIMoveStayOnSideAction";
			m_position = position;
			m_forbiddenDirection = forbiddenDirection.normalized;
			m_finishWithAction = finishWithAction;
		}

		protected override lemon.ActionStatus Step()
		{
			if(!m_finishWithAction.isActive)
			{
				return lemon.ActionStatus.Stopped;
			}
			Vector3 direction = m_position - m_aiInterface.transform.position;
			direction.Normalize();
			// This branch is taken when m_position lies against the forbidden direction from the
			// character. Counter-input at High priority is sent only when velocity along the
			// forbidden direction exceeds 0.5.
			if(Vector3.Dot(direction, m_forbiddenDirection) < 0.0f)
			{
				Vector3 velocity = m_aiInterface.GetComponent<Rigidbody>().velocity;
				float dot = Vector3.Dot(velocity, m_forbiddenDirection);
				const float TOO_FAST_VELOCITY = 0.5f;
				if(dot>TOO_FAST_VELOCITY)
				{
					m_aiInterface.MoveThisFrame(new Vector2(-m_forbiddenDirection.x, -m_forbiddenDirection.y), PlayerAIInterface.Priority.High);
				}
			}
			return lemon.ActionStatus.Started;
		}
	}

	/// <summary>
	/// Jumps toward a target height, holding the jump button while rising. It can wait for a good
	/// moment when a preferred direction is set, and it can skip the jump entirely.
	/// </summary>
	internal class AIJumpAction : AIAction
	{
		private bool m_tryUntilPossible;
		private bool m_isJumping;
		private float m_targetHeight;
		private float m_timeHoldingJump;
		private bool m_hasPreferredJumpDirection;
		private Vector3 m_preferredJumpDirection;
		private bool m_allowedToForceMovement;
		private bool m_skipJumpIfAlreadyAbove;
		private bool m_skipJump;

		public AIJumpAction(PlayerAIInterface aiInterface, float targetHeight, bool tryUntilPossible) : base(aiInterface)
		{
			name = "AIJumpAction";
			m_tryUntilPossible = tryUntilPossible;
			m_targetHeight = targetHeight;
			m_timeHoldingJump = 0.0f;
			m_hasPreferredJumpDirection = false;
			m_skipJumpIfAlreadyAbove = false;
			m_skipJump = false;
		}

		public void SetPreferredJumpDirection(Vector3 preferredJumpDirection, bool allowedToForceMovement)
		{
			m_preferredJumpDirection = preferredJumpDirection.normalized;
			m_hasPreferredJumpDirection = true;
			m_allowedToForceMovement = allowedToForceMovement;
		}

		public void SkipJumpIfAlreadyAbove(bool newValue)
		{
			m_skipJumpIfAlreadyAbove = newValue;
		}

		/// <summary>
		/// Example: height 1.95 and target 2.0. With the normal 0.1 margin, 2.05 &gt;= 2.0, so the
		/// jump is skipped. Against a wall-like surface (|normal.x| &gt; 0.3) the margin is 0, so
		/// the character jumps.
		/// </summary>
		protected override void OnStart()
		{
			base.OnStart();
			m_skipJump = false;
			if(m_skipJumpIfAlreadyAbove)
			{
				Vector3 gravityDir = Physics.gravity.normalized;
				float height = Vector3.Dot(m_aiInterface.transform.position, -gravityDir);
				float margin = 0.1f;
				if (m_aiInterface.player.c_playerMovement.IsColliding())
				{
					if(Mathf.Abs(m_aiInterface.player.c_playerMovement.collidingNormal.x) > 0.3f)
					{
						margin = 0.0f;
					}
				}
				m_skipJump = height + margin >= m_targetHeight;
			}
		}

		protected override lemon.ActionStatus Step()
		{
			if(m_skipJump)
			{
				return lemon.ActionStatus.Stopped;
			}
			Vector3 gravityDir = Physics.gravity.normalized;
			if (!m_isJumping)
			{
				if(m_hasPreferredJumpDirection)
				{
					if(m_allowedToForceMovement)
					{
						// A small nudge, one tenth of full input, toward the preferred direction
						// before takeoff.
						m_aiInterface.MoveThisFrame(new Vector2(m_preferredJumpDirection.x, m_preferredJumpDirection.y) * 0.1f);
					}
					// When the character is not against a wall-like surface and the preferred
					// direction is mostly horizontal, the jump waits for up to 1 s while the
					// character is colliding and moving against that direction.
					if(!m_aiInterface.player.c_playerMovement.IsColliding() || Mathf.Abs(m_aiInterface.player.c_playerMovement.collidingNormal.x) < 0.3f)
					{
						if(Mathf.Abs(Vector3.Dot(m_preferredJumpDirection, gravityDir)) < 0.5f)
						{
							float dot = Vector3.Dot(m_aiInterface.GetComponent<Rigidbody>().velocity, m_preferredJumpDirection);
							if ((m_aiInterface.player.c_playerMovement.IsColliding() &&  accumTime < 1.0f && dot < 0.0f))
							{
								return lemon.ActionStatus.Started;
							}
						}
					}
				}
				// A refused jump leaves m_isJumping false, so the jump is tried again on the next
				// frame until the time limits below stop the action.
				m_isJumping = m_aiInterface.JumpThisFrame();
			}
			else
			{
				// Once airborne, the jump is held each frame, and the action stops on the first
				// frame the hold is refused.
				m_timeHoldingJump += m_deltaTime;
				if (!m_aiInterface.HoldJumpThisFrame())
				{
					return lemon.ActionStatus.Stopped;
				}
			}

			// velocityDown is negative while rising. The action stops when it is within 0.2 of the
			// target height, when no jump has started after 0.3 s (or after 1 s if
			// tryUntilPossible), or when, after 0.1 s of holding, the upward speed has dropped
			// below 0.1.
			float velocityDown = Vector3.Dot(m_aiInterface.GetComponent<Rigidbody>().velocity, gravityDir);
			float height = Vector3.Dot(m_aiInterface.transform.position, -gravityDir);
			if ((m_isJumping && height+0.2f >= m_targetHeight)
			|| (!m_isJumping && accumTime > 0.3f && !m_tryUntilPossible)
			|| (!m_isJumping && accumTime > 1.0f)
			|| (velocityDown > -0.1f && m_timeHoldingJump > 0.1f)
			)
			{
				return lemon.ActionStatus.Stopped;
			}
			return lemon.ActionStatus.Started;
		}
	}

	/// <summary>
	/// Dashes once toward a target point, then runs until the dash finishes. Distance, current
	/// velocity and an optional preferred or forced direction decide whether to dash, wait or give
	/// up.
	/// </summary>
	internal class AIDashToTargetAction : AIAction
	{
		private Vector3 m_target;
		private bool m_dashEvenFromFar;
		private bool m_dontDashIfTooClose;
		private bool m_hasPreferredDashDirection;
		private bool m_forceDashDirection;
		private Vector3 m_preferredDashDirection;
		private bool m_dashEvenIfGoingToDirection;
		private bool m_hasDashed;

		/// <summary>
		/// Distances, compared squared: beyond 1.7 counts as far, under 0.5 is too close when that
		/// option is set, and under 0.1 always skips the dash.
		/// </summary>
		private static float s_dashDistance = 1.7f;
		private static float s_tooCloseToDashDistance = 0.5f;
		private static float s_skipDashDistance = 0.1f;


		public AIDashToTargetAction(PlayerAIInterface aiInterface, Vector3 target, bool dashEvenFromFar) : base(aiInterface)
		{
			name = "AIDashToTargetAction";
			m_target = target;
			m_dashEvenFromFar = dashEvenFromFar;
			m_hasPreferredDashDirection = false;
			m_dontDashIfTooClose = false;
			m_forceDashDirection = false;
			m_dashEvenIfGoingToDirection = false;
			m_hasDashed = false;
		}

		public void SetPreferredDashDirection(Vector3 preferredDashDirection)
		{
			m_preferredDashDirection = preferredDashDirection.normalized;
			m_hasPreferredDashDirection = true;
		}

		public void SetDashEvenIfGoingToDirection(bool newValue)
		{
			m_dashEvenIfGoingToDirection = newValue;
		}

		public void ForceDashDirection(Vector3 forcedDashDirection)
		{
			m_preferredDashDirection = forcedDashDirection.normalized;
			m_hasPreferredDashDirection = true;
			m_forceDashDirection = true;
		}

		public void SetDontDashIfTooClose(bool newValue)
		{
			m_dontDashIfTooClose = newValue;
		}

		protected override lemon.ActionStatus Step()
		{
			// Any collision ends the action, even in the middle of a dash.
			if (m_aiInterface.player.c_playerMovement.IsColliding())
			{
				return lemon.ActionStatus.Stopped;
			}
			// The action keeps running while a dash is in progress and stops on the first frame
			// after it ends.
			if (m_aiInterface.player.c_playerMovement.GetDashProgress() > 0.001f)
			{
				m_hasDashed = true;
				return lemon.ActionStatus.Started;
			}
			if (m_hasDashed)
			{
				return lemon.ActionStatus.Stopped;
			}

			Vector3 toTarget = m_target - m_aiInterface.transform.position;
			bool isInDashDistance = toTarget.sqrMagnitude > s_dashDistance * s_dashDistance;
			if ((m_dontDashIfTooClose && toTarget.sqrMagnitude < s_tooCloseToDashDistance * s_tooCloseToDashDistance)
				|| toTarget.sqrMagnitude < s_skipDashDistance * s_skipDashDistance)
			{
				return lemon.ActionStatus.Stopped;
			}
			if (toTarget.sqrMagnitude < 0.1f)
			{
				if (m_hasPreferredDashDirection)
				{
					toTarget = m_preferredDashDirection;
				}
				else
				{
					return lemon.ActionStatus.Stopped;
				}
			}
			toTarget.Normalize();
			// Already moving toward the target (dot above 0.5) at a speed over about 1.73 (squared
			// speed over 3) means the action waits instead of dashing, unless
			// SetDashEvenIfGoingToDirection was enabled. When not moving that way, a far target
			// stops the action unless dashEvenFromFar.
			if (Vector3.Dot(toTarget, m_aiInterface.GetComponent<Rigidbody>().velocity) > 0.5f)
			{
				if (!m_dashEvenIfGoingToDirection)
				{
					if (m_aiInterface.GetComponent<Rigidbody>().velocity.sqrMagnitude > 3.0f)
					{
						return lemon.ActionStatus.Started;
					}
				}
			}
			else if (isInDashDistance && !m_dashEvenFromFar)
			{
				return lemon.ActionStatus.Stopped;
			}
			// The action stops if the target is behind the preferred direction. A forced direction
			// also requires the target to be within about 60 degrees of it.
			if (m_hasPreferredDashDirection)
			{
				if (Vector3.Dot(toTarget, m_preferredDashDirection) < 0.0f)
				{
					return lemon.ActionStatus.Stopped;
				}
				else if (m_forceDashDirection)
				{
					if (Vector3.Dot(toTarget, m_preferredDashDirection) < 0.5f)
					{
						return lemon.ActionStatus.Stopped;
					}
				}
			}
			// A refused dash leaves m_hasDashed false, so the dash is tried again on the next
			// frame.
			if (m_aiInterface.DashThisFrame(new Vector2(toTarget.x, toTarget.y)))
			{
				m_hasDashed = true;
			}
			return lemon.ActionStatus.Started;
		}
	}

	/// <summary>
	/// Dashes along a fixed direction. It can bend the dash halfway toward a preferred position,
	/// and can skip the dash when already moving that way fast enough.
	/// </summary>
	internal class AIDashToDirectionAction : AIAction
	{
		private Vector3 m_targetDirection;
		private bool m_hasPreferredDashPosition;
		private Vector3 m_preferredDashPosition;
		private bool m_ignoreIfPastPreferredPosition;
		private bool m_dashOnlyIfNotAlreadyOnTheWay;
		private bool m_hasDashed;

		/// <summary>
		/// Distance from the preferred position beyond which moving away from it cancels the
		/// brain's plan.
		/// </summary>
		private static float s_dashDistance = 2.0f;
		private static float s_tooCloseToDashDistance = 0.5f;
		private static float s_skipDashDistance = 0.1f;


		public AIDashToDirectionAction(PlayerAIInterface aiInterface, Vector3 targetDirection) : base(aiInterface)
		{
			name = "AIDashToDirectionAction";
			m_targetDirection = targetDirection.normalized;
			m_hasPreferredDashPosition = false;
			m_dashOnlyIfNotAlreadyOnTheWay = false;
			m_hasDashed = false;
		}

		public void SetPreferredDashPosition(Vector3 preferredDashPosition, bool ignoreIfAlreadyPast)
		{
			m_preferredDashPosition = preferredDashPosition;
			m_hasPreferredDashPosition = true;
			m_ignoreIfPastPreferredPosition = ignoreIfAlreadyPast;
		}

		public void SetDashOnlyIfNotAlreadyOnTheWay(bool newValue)
		{
			m_dashOnlyIfNotAlreadyOnTheWay = newValue;
		}

		protected override lemon.ActionStatus Step()
		{
			if (m_aiInterface.player.c_playerMovement.IsColliding())
			{
				return lemon.ActionStatus.Stopped;
			}
			if (m_aiInterface.player.c_playerMovement.GetDashProgress() > 0.001f)
			{
				m_hasDashed = true;
				return lemon.ActionStatus.Started;
			}
			if(m_hasDashed)
			{
				return lemon.ActionStatus.Stopped;
			}

			Vector3 currentVelocity = m_aiInterface.GetComponent<Rigidbody>().velocity;

			// With a preferred position, moving away from it (dot below -0.3) while more than 2
			// units off cancels the whole plan. If already moving toward it (dot above 0.5), the
			// action waits.
			if (m_hasPreferredDashPosition)
			{
				Vector3 toPreferredPosition = m_preferredDashPosition - m_aiInterface.transform.position;
				float dot = Vector3.Dot(currentVelocity.normalized, toPreferredPosition.normalized);
				float dist = s_dashDistance;
				if (dot < -0.3f && toPreferredPosition.sqrMagnitude > dist * dist)
				{
					//go to preferred position
					m_aiBrain.CancelCurrentActions();
					return lemon.ActionStatus.Stopped;
				}
				if(m_ignoreIfPastPreferredPosition)
				{
					if(Vector3.Dot(toPreferredPosition.normalized, m_targetDirection) < 0.0f)
					{
						return lemon.ActionStatus.Stopped;
					}
				}
				
				if(dot > 0.5f)
				{
					return lemon.ActionStatus.Started;
				}

				// This is the midpoint of the unit direction and the raw offset, and it is not
				// normalized. For example, direction (1,0,0) and offset (0,4,0) give a dash input
				// of (0.5,2).
				Vector3 direction = Vector3.Lerp(m_targetDirection, toPreferredPosition, 0.5f);
				if (m_aiInterface.DashThisFrame(new Vector2(direction.x, direction.y)))
				{
					m_hasDashed = true;
				}
				return lemon.ActionStatus.Started;
			}
			else if (m_dashOnlyIfNotAlreadyOnTheWay)
			{
				// The action waits without dashing while velocity along the direction exceeds 3.
				float dot = Vector3.Dot(currentVelocity, m_targetDirection);
				if(dot> 3.0f)
				{
					return lemon.ActionStatus.Started;
				}
			}
			if (m_aiInterface.DashThisFrame(new Vector2(m_targetDirection.x, m_targetDirection.y)))
			{
				m_hasDashed = true;
			}
			return lemon.ActionStatus.Started;
		}
	}

	/// <summary>
	/// Chooses at start time: the jump action if the character is colliding, otherwise the dash
	/// action. The choice is added before base.OnStart so the list starts with it.
	/// </summary>
	internal class AIJumpOrDashAction : lemon.ActionList
	{
		private PlayerAIInterface m_aiInterface;
		private lemon.Action m_jumpAction;
		private lemon.Action m_dashAction;

		public AIJumpOrDashAction(PlayerAIInterface aiInterface, lemon.Action jumpAction, lemon.Action dashAction)
		{
			name = "AIJumpOrDashAction";
			m_aiInterface = aiInterface;
			m_jumpAction = jumpAction;
			m_dashAction = dashAction;
		}

		protected override void OnStart()
		{
			if(m_aiInterface.player.c_playerMovement.IsColliding())
			{
				Add(m_jumpAction);
			}
			else
			{
				Add(m_dashAction);
			}
			base.OnStart();
		}
	}

	/// <summary>
	/// Attacks immediately, or with an attack position waits up to 1 s for the character to come
	/// within 0.65 of it. It attacks at most once, on the frame it stops.
	/// </summary>
	internal class AIAttackAction : AIAction
	{
		private bool m_hasAttackPos;
		private Vector3 m_attackPos;

		private static float s_minAttackDistance = 0.65f;

		public AIAttackAction(PlayerAIInterface aiInterface) : base(aiInterface)
		{
			name = "AIAttackAction";
			m_hasAttackPos = false;
		}

		public void AttackOnlyIfCloseTo(Vector3 attackPos)
		{
			m_hasAttackPos = true;
			m_attackPos = attackPos;
		}

		protected override lemon.ActionStatus Step()
		{
			if (m_hasAttackPos)
			{
				if (Vector3.Distance(m_aiInterface.transform.position, m_attackPos) <= s_minAttackDistance)
				{
					m_aiInterface.AttackThisFrame();
					return lemon.ActionStatus.Stopped;
				}
				if (accumTime < 1.0f)
				{
					return lemon.ActionStatus.Started;
				}
				return lemon.ActionStatus.Stopped;
			}

			m_aiInterface.AttackThisFrame();
			return lemon.ActionStatus.Stopped;
		}
	}

}
