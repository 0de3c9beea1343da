/*
 * Runs an attract mode. It counts the time with no input from any active player or from Unity's
 * Input, and once that passes timeToShowTrailer while the game is in its menu state, it plays a
 * looping trailer on a quad in front of the main camera over a fading black backdrop. Start builds
 * the quads, a parallel show list and a parallel hide list, and a press-to-play prompt sequence;
 * Update drives them, and input hides the trailer again. m_moviePlaying is set by delegate actions
 * inside the lists and keeps either list from being started twice.
 */
using UnityEngine;
using System.Collections.Generic;
using lemon.graphic;
using lemon;

namespace flatHeroes
{
	public class TestEventManager : MonoBehaviour 
	{
		public enum State
		{
			Game,
			ShowingTrailer,
		}

		/// <summary>
		/// Set in OnEnable, so Get returns the most recently enabled instance, and null before any
		/// is enabled.
		/// </summary>
		protected static TestEventManager ms_instance;
		
		float m_timeWithNoInput = 0.0f;
		
		public float timeToShowTrailer = 30.0f;

	 	protected MovieTextureFrame m_trailerQuad;
	 	protected GameObject m_trailerQuadBackground;
		protected bool m_moviePlaying;
		protected TextObject m_pressToPlay;

		protected ActionParallelList showTrailer;
		protected ActionParallelList hideTrailer;
		protected ActionList m_showHideMessage;


		public static TestEventManager Get()
		{
			return ms_instance;
		}
		
		// Use this for initialization
		void Start () 
		{	
			MovieTexture triler = GamePrefabs.Get().trailerMovie;
			triler.loop = true;
			m_trailerQuad = MovieTextureFrame.GenerateGameObject(triler);
			m_trailerQuad.transform.SetParentAndReset(Camera.main.transform);
			m_trailerQuad.transform.transform.localPosition = new Vector3(0f,0f, 1.08f);
			m_trailerQuad.transform.localScale = Vector3.one*0.58f;
			m_trailerQuad.material.shader = ShaderUtils.unlit;
			// 3000 is the start of Unity's Transparent queue, so the fading quad is drawn after
			// opaque geometry.
			m_trailerQuad.material.renderQueue = 3000;
			m_trailerQuad.GenerateFadeMovementShow3(0.8f,0.4f,Ease.OutQuad, Ease.OutQuad, Vector3.right*3f);

			// Starts fully transparent and inactive until showTrailer runs.
			m_trailerQuad.color = new Color(1f,1f,1f,0f);
			m_trailerQuad.audioSource.enabled = true;
			m_trailerQuad.gameObject.SetActive(false);
			m_trailerQuad.GetQuadRenderer().sortingOrder = 10;

			m_trailerQuadBackground = GameObject.CreatePrimitive(PrimitiveType.Quad);
			m_trailerQuadBackground.GetComponent<Renderer>().material = new Material(ShaderUtils.diffuseMaterial);
			// Alpha starts at 0; showTrailer raises it to 1 over 1.2 s and hideTrailer lowers it
			// to 0 over 0.4 s.
			m_trailerQuadBackground.GetComponent<Renderer>().material.color = new Color(0f,0f,0f,0f);

			m_trailerQuadBackground.transform.SetParentAndReset(Camera.main.transform);
			// At z 4 it sits behind the trailer quad at z 1.08, both under the camera.
			m_trailerQuadBackground.transform.localPosition = new Vector3(0,0,4f);
			m_trailerQuadBackground.transform.localScale = new Vector3(10,10,10);
			m_trailerQuadBackground.gameObject.SetActive(false);

			showTrailer = new ActionParallelList();
			// OnMovieStart sets m_moviePlaying, which ShowMovie and StopMovie check before
			// executing either list.
			showTrailer.Add(new DelegateAction(OnMovieStart));
			showTrailer.Add(new ColorAlphaMaterialInterpolation(m_trailerQuadBackground.GetComponent<Renderer>().material, 1f, 1.2f, Ease.OutQuad));
			showTrailer.Add(new ActivateAndShowAction(m_trailerQuad));
			showTrailer.Add(new ActivateGameObject(m_trailerQuad.gameObject, true));
			showTrailer.Add(new MusicManager.MusicGameVolumeInterpolation(0f, 0.4f, Ease.OutQuad));
			showTrailer.Add(m_trailerQuad.GetPlayAction());

			hideTrailer = new ActionParallelList();
			hideTrailer.Add(m_trailerQuad.GetStopAction());
			hideTrailer.Add(new DelegateAction(OnMovieStop));
			// Stops showTrailer in case its fades are still running when input arrives.
			hideTrailer.Add(new StopAction(showTrailer));
			hideTrailer.Add(new ColorAlphaMaterialInterpolation(m_trailerQuadBackground.GetComponent<Renderer>().material, 0f, 0.4f, Ease.OutQuad));
			hideTrailer.Add(new MusicManager.MusicGameVolumeInterpolation(1f, 0.4f, Ease.OutQuad));
			hideTrailer.Add(new HideAndDeactivateAction(m_trailerQuad));
			// Deactivation waits 0.5 s, after the 0.4 s background and music fades, so the quad is
			// not switched off while they run.
			hideTrailer.AddWithDelay(new ActivateGameObject(m_trailerQuad.gameObject, false), 0.5f);

			m_pressToPlay = TextObject.GenerateObject(FontType.OpenSansLight);
			m_pressToPlay.name = "pressToPlay";
			m_pressToPlay.textMesh.anchor = TextAnchor.MiddleCenter;
			m_pressToPlay.SetColor(new Color(0f,0f,0f,0f));
			m_pressToPlay.text = "Press any button to <b>PLAY</b>";
			m_pressToPlay.GetComponent<Renderer>().sortingOrder = 11;
			// Parented to the trailer quad, so it moves with it and goes inactive with it.
			m_pressToPlay.transform.SetParentAndReset(m_trailerQuad.transform);
			m_pressToPlay.transform.localPosition = new Vector3(0f, 0.196f, -0.47f);
			m_pressToPlay.transform.localScale = Vector3.one*0.006f;
			m_pressToPlay.GenerateFadeMovementShow(0.8f,0.2f,Ease.OutBack, Ease.OutSin, Vector3.up*0.05f);

			// Waits 5 s, shows the prompt, keeps it for 1.5 s, then hides it; Update restarts the
			// list whenever it ends while the movie plays, so the prompt cycles.
			m_showHideMessage = new ActionList();
			m_showHideMessage.Add(new WaitAction(5f));
			m_showHideMessage.Add(m_pressToPlay.Show());
			m_showHideMessage.Add(new WaitAction(1.5f));
			m_showHideMessage.Add(m_pressToPlay.Hide());
		}

		void OnEnable()
		{
			ms_instance = this;
		}

		protected void OnMovieStart()
		{
			m_moviePlaying = true;
		}

		protected void OnMovieStop()
		{
			m_moviePlaying = false;
		}

		// Update is called once per frame
		void Update () 
		{
			List<PlayerStats> activePlayers = PlayerManager.main.activePlayers;

			bool gotInputLastFrame = false;
			
			// The loop stops at the first active player whose controller saw input last frame.
			for (int p = 0; p < activePlayers.Count; p++)
			{
				if(activePlayers[p].c_playerController.gotInputLastFrame)
				{
					gotInputLastFrame = true;
					break;
				}
			}

			// Any key or mouse button press reported by Unity's Input also counts as activity.
			gotInputLastFrame |= Input.anyKeyDown;
			

			if( gotInputLastFrame == false )
			{
				m_timeWithNoInput += Time.deltaTime;

				if( m_timeWithNoInput > timeToShowTrailer)
				{
					// The trailer starts only from the menu state; the idle timer keeps growing
					// meanwhile, so the trailer starts as soon as the game returns to the menu.
					if( Game.Get().GetState() == Game.State.Menu )
					{
						ShowMovie();
					}
				}
				
			}
			else 
			{
				m_timeWithNoInput = 0;

				// Runs on every frame with input; StopMovie does nothing unless the movie is
				// playing.
				StopMovie();
			}

			if(m_moviePlaying && !m_showHideMessage.isActive)
			{
				
				m_showHideMessage.Execute();
			}
		}

		void ShowMovie()
		{
			// Both checks prevent a second Execute while the show is running or the movie is
			// already playing.
			if( m_moviePlaying == false && showTrailer.isActive == false)
			{

				showTrailer.Execute();
			}
		}

		void StopMovie()
		{
			if( m_moviePlaying == true && hideTrailer.isActive == false)
			{
				hideTrailer.Execute();
				m_showHideMessage.Stop();

				// Cuts the prompt cycle and hides the prompt in case it was visible.
				m_pressToPlay.Hide().ExecuteMolon();
			}
		}

		public bool ShouldAutoGoToMenu()
		{
			// Only applies when the publishing content is the test event.
			if(Publishing.Get().content != Publishing.Content.TestEvent)
				return false;

			// The 20 s limit is fixed and separate from timeToShowTrailer; returning true also
			// sets the menu to open from its default next time and starts the trailer.
			if(m_timeWithNoInput > 20f)
			{
				GameMenu.OpenMenuFromDefaultNextTime();
				ShowMovie();
				return true;
			}

			return false;
		}
		
	}
}
