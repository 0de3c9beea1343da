/*
 * Runs as a real-time action that shows a logo with a loading ring while a tweet request is in
 * progress, then hides it. The constructor builds two animation lists once, and Set can retarget
 * the object for another request. OnStart reveals the logo and plays the entrance. Step first
 * waits for the entrance, then spins the ring for as long as the checker reports Processing.
 * OnFinish starts the exit. The finalizer posts the logo's destruction through the synchronization
 * context captured at construction, because finalizers do not run on the creating thread.
 */
using UnityEngine;

namespace lemon
{
	public class ParallelTweeting : Action
	{
		PetitionChecker<int> m_tweetPetitionChecker;
		
		ImageObject3DQuad m_twitterLogo;
		Circle m_loadCircle;
		
		ActionParallelList m_moveToPlaceAction;
		ActionParallelList m_hide;
		PositionInterpolation m_positionInterpolation;
		System.Threading.SynchronizationContext m_mainThreadContext;

		public ParallelTweeting(PetitionChecker<int> tweetPetitionChecker, Vector3 initPosition, Color color)
		{
			// Real time, together with the unscaled time reads in Step, keeps the animation moving
			// while game time is scaled or paused.
			timeMode = TimeMode.Real;
			m_mainThreadContext = System.Threading.SynchronizationContext.Current ?? new System.Threading.SynchronizationContext();

			Texture2D texture = Resources.Load("twitterLogo") as Texture2D;

			m_twitterLogo = ImageObject3DQuad.GenerateObject(texture, true);
			m_twitterLogo.name = "twitter logo";
			// The logo starts at zero scale and inactive, so nothing shows until OnStart runs and
			// the entrance scales it up.
			m_twitterLogo.transform.localScale = Vector3.one*0;
			// The ring's sorting order is 51, one above the logo's 50, so it draws on top.
			m_twitterLogo.GetComponent<Renderer>().sortingOrder = 50;
			m_twitterLogo.gameObject.SetActive(false);

			m_loadCircle = Circle.GenerateGameObject();
			m_loadCircle.space = 2 * Mathf.PI;
			m_loadCircle.inRadius = 0.47f;
		    m_loadCircle.outRadius = 0.52f;
		    m_loadCircle.Init();
		    m_loadCircle.GetComponent<Renderer>().sortingOrder = 51;
			// Parenting the ring to the logo makes it move and scale with the logo.
			m_loadCircle.transform.SetParentAndReset(m_twitterLogo.transform);

			// These endpoints and timing are placeholders that Set overwrites with a duration of
			// 0.5 and OutSin.
			m_positionInterpolation = new PositionInterpolation(m_twitterLogo.transform, Vector3.zero, Vector3.zero, 0.3f, Ease.OutCirc);
			m_moveToPlaceAction = new ActionParallelList();
			m_moveToPlaceAction.timeMode = TimeMode.Real;
			// The scale-in starts 0.5 s after OnStart, while the move to the corner starts at 1.8
			// s.
			m_moveToPlaceAction.AddWithDelay(new ScaleInterpolation(m_twitterLogo.transform, 0, 0.05f, 0.8f, Ease.OutBackLight), 0.5f);
			m_moveToPlaceAction.AddWithDelay(m_positionInterpolation, 1.8f);

			m_hide = new ActionParallelList();
			m_hide.timeMode = TimeMode.Real;
			m_hide.Add(new Circle.SpaceInterpolation(m_loadCircle, 2*Mathf.PI, 0.5f, Ease.InBack));
			ScaleInterpolation hideScaleInterpolation = new ScaleInterpolation(m_twitterLogo.transform, 0, 0.5f, Ease.InBack);
			hideScaleInterpolation.useCurrentValueAsStart = true;
			m_hide.AddWithDelay(hideScaleInterpolation, 0.3f);
			// The logo is deactivated 1.0 s into the hide, after the 0.3 s delay plus the 0.5 s
			// shrink have finished.
			m_hide.AddWithDelay(new ActivateGameObject(m_twitterLogo.gameObject, false), 1.0f);

			Set(tweetPetitionChecker, initPosition, color);
		}

		~ParallelTweeting()
		{
			ImageObject3DQuad logo = m_twitterLogo;
			m_mainThreadContext.Post(_ => GameObject.Destroy(logo.gameObject), null);
		}

		public void Set(PetitionChecker<int> tweetPetitionChecker, Vector3 initPosition, Color color)
		{
			m_tweetPetitionChecker = tweetPetitionChecker;
			m_loadCircle.color = color;

			float offset = 40.0f;
			Camera camera = Camera.main;
			// The target is 40 pixels in from the right and bottom screen edges, at depth 2 from
			// the camera. On a 1920-wide camera this is pixel (1880, 40).
			Vector3 endPosition = camera.ScreenToWorldPoint(new Vector3(camera.pixelWidth - offset, offset, 2.0f));

			m_positionInterpolation.Set(initPosition, endPosition, 0.5f, Ease.OutSin);
			m_twitterLogo.transform.position = initPosition;
		}

		protected override void OnStart()
		{
			m_twitterLogo.gameObject.SetActive(true);
			m_moveToPlaceAction.Execute();
		}

		protected override ActionStatus Step()
		{
			if(m_moveToPlaceAction.isActive)
			{
				return ActionStatus.Started;
			}

			if(m_tweetPetitionChecker.state == PetitionChecker<int>.State.Processing)
			{
				// Mathf.Repeat wraps real time into the range 0 to 1 each second, so the target
				// arc sweeps from 0.9·2π down to 0.15·2π. At 0.5 s the target is 0.525·2π.
				float space = Mathf.Lerp(2*Mathf.PI*0.9f, 2*Mathf.PI*0.15f, Mathf.Repeat(Time.realtimeSinceStartup, 1.0f));
				// Easing toward the target, rather than assigning it, avoids a jump when the sweep
				// wraps around. The ring also spins at 500 degrees per second.
				m_loadCircle.space = Mathf.Lerp(m_loadCircle.space, space, Time.unscaledDeltaTime*2.0f);
				m_loadCircle.transform.Rotate(new Vector3(0.0f, 0.0f, Time.unscaledDeltaTime*500.0f));
				return ActionStatus.Started;
			}

			return ActionStatus.Stopped;
		}

		protected override void OnFinish()
		{
			m_hide.Execute();
		}
	}
}
