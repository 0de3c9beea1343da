/*
 * Defines a common modifier that speeds up game time by increaseFactor through TimeManager for a
 * duration scaled by the same factor. Trigger registers the multiplier and plays the fast-forward
 * icon's show sequence. Unless pinned, it also schedules the good-finish hide sequence to finish
 * just as time runs out. UnTrigger and Stop release the multiplier using the icon as the key, so
 * both calls must pass the same object. The pickup spins around Y while circling.
 */
using UnityEngine;
using lemon;

namespace flatHeroes
{
	public class ModifierIncreaseSpeed : Modifier
	{
        public float startAnimationTime = 0.4f;
        public float exitAnimationTime = 0.4f;
		public float increaseFactor = 1.3f;

		ActionList m_pickupAction;

		lemon.flat.FastForwardIcon m_icon;

		ActionList m_show;

		public ModifierIncreaseSpeed()
		{

		}

        public override void Init() {
            base.Init();

            probability = AppearProbability.Common;
            m_minNumPlayers = 1;
			// Scaled by the speed-up, so 20 * 1.3 = 26 seconds.
			totalTime = 20f * increaseFactor;

			Triangle triangle = Resources.Load("triangle", typeof(Triangle)) as Triangle;
            Color c = new Color();
            c = StyleManager.Get().GetSpecialColor();

			c = new Color(c.r,c.g,c.b,StyleManager.Get().GetBackgroundInfoAlpha());
			m_icon = lemon.flat.FastForwardIcon.GenerateGameObject();
			m_icon.circleOffset = new Vector3(0.2f,0f,0f);
			m_icon.initialCircleRadius = 0.06f;
			m_icon.cornerRadious = 0.02f;
			m_icon.showTime = 0.2f;
			m_icon.startAnimationTime = 0.6f;
			m_icon.hideTime = 0.2f;
			m_icon.exitAnimationTime = 1f;
			m_icon.scaleTo = 1f;
			m_icon.Init( lemon.flat.FastForwardIcon.AnimationType.ContinuousShape, lemon.flat.FastForwardIcon.IconVersion.v1 );
            m_icon.transform.SetParentAndReset( m_iconNode.transform );
            // This scales the whole icon node, not just this icon.
            m_iconNode.transform.localScale = new Vector3(1.5f,1.5f,1.5f);
            m_icon.transform.localPosition = new Vector3(-0.2f,0f,0);
			m_icon.color = c;
            m_icon.gameObject.SetActive( false );
			// Overwrites the public exit time with the icon's own value of 1 second, which is what
			// the finish delay uses.
			exitAnimationTime = m_icon.exitAnimationTime;

			m_show = new ActionList();
			// The show sequence enables the object before animating in. The hide sequence below
			// runs the same steps in reverse and disables it last.
			m_show.Add( new ActivateGameObject( m_icon.gameObject, true ) );
			m_show.Add( m_icon.Show() );
			m_show.Add( m_icon.ActivateSymbol() );

			ActionList hide = new ActionList();

			hide.Add( m_icon.DeactivateSymbol() );
			hide.Add( m_icon.Hide() );
			hide.Add( new ActivateGameObject( m_icon.gameObject, false ) );

			m_finishActionsGood.SetAction( hide );

			modesAllowed[(int)GameplayMode.EveryManForHimself] = true;
			modesAllowed[(int)GameplayMode.Coop] = true;

        }//Init

        public override void Trigger(PlayerStats player, bool pin)
        {
            base.Trigger(player,pin);
			// The icon serves as the key for this time multiplier, and FinishMultiplier later
			// removes it using the same key.
			TimeManager.Get().MultiplyTime( m_icon, increaseFactor );
			m_show.Execute();

			if( !pin ) {
				// Hiding takes the exit animation plus the hide time, so the delay is 26 - 1 - 0.2
				// = 24.8 seconds and the hide ends at 26.
				m_finishActionsGood.delayTime = totalTime -m_icon.exitAnimationTime - m_icon.hideTime;
				m_finishActionsGood.Execute();
			}
        }//Trigger

        public override void UnTrigger()
        {
            base.UnTrigger();
			TimeManager.Get().FinishMultiplier( m_icon );
        }//UnTrigger

        public override void Stop()
        {
            Reset();
			TimeManager.Get().FinishMultiplier( m_icon );
        }//Stop



        public override Action PickUpAction(PickUp pickup) {

			// The pickup action is built once from the first pickup's transform and cached for
			// every later call.
			if( m_pickupAction == null ) {
				Ease style = Ease.Linear;
				float periodTime = 0.3f;
				// This local shadows the modifier's totalTime field. It is one full spin of 0.6
				// seconds, split into two 0.3-second halves.
				float totalTime = periodTime * 2;

				m_pickupAction = new ActionList();

				ActionParallelList mixedInterpolation = new ActionParallelList();
				ActionParallelList rotationInverse = new ActionParallelList();

				m_pickupAction.Add(new SetRotationAction( pickup.transform, new Vector3( 0f, 0.1f, 0f ), false ));
				m_pickupAction.Add( mixedInterpolation );
				m_pickupAction.Add( rotationInverse );

				MovementCircleAction movementCircle0 = new MovementCircleAction( pickup.transform, Axis.Y, totalTime / 2, totalTime, periodTime );
				movementCircle0.style = style;
				mixedInterpolation.Add( movementCircle0 );
				// The first half turns from 0.1 to 180.1 degrees while circling. Starting at 0.1
				// matches the SetRotationAction step above.
				RotationInterpolation coded0 = new RotationInterpolation( pickup.transform, new Vector3( 0f, 0.1f, 0f ), new Vector3( 0f, 180.1f, 0f ), totalTime / 2, style );
				coded0.isLocal = false;
				mixedInterpolation.Add( coded0 );

				MovementCircleAction movementCircle1 = new MovementCircleAction( pickup.transform, Axis.Y, totalTime / 2, totalTime, periodTime );
				movementCircle1.style = style;
				// The offset keeps the second circle continuous with the first instead of
				// restarting its phase.
				movementCircle1.timeOffset = totalTime / 2;
				rotationInverse.Add( movementCircle1 );

				RotationInterpolation coded1 = new RotationInterpolation( pickup.transform, new Vector3( 0f, 180.1f, 0f ), new Vector3( 0f, 359f, 0f ), totalTime / 2, style );
				coded1.isLocal = false;
				rotationInverse.Add( coded1 );
			}
			return m_pickupAction;
        }

		public void Deactivate() {

		}

        public override void SetColor( Color color ) {
			m_icon.color = color;
        }

	}
}
