using UnityEngine;

namespace lemon.graphic {
	/// <summary>
	/// Create a quad object with the specified width and height to display the specified movie texture on it.
	/// </summary>
	public class MovieTextureFrame : TextureFrame {

		/// <summary>
		/// Built once in Init, so every getter returns the same instance each time.
		/// </summary>
		private Action m_playAction, m_pauseAction, m_stopAction;

		/// <summary>
		/// Gets the MovieTexture.
		/// </summary>
		/// <value>The movie texture.</value>
		public MovieTexture movieTexture {get; private set;}

		/// <summary>
		/// Gets the QUad's audioSource.
		/// </summary>
		/// <value>The audio source.</value>
		public AudioSource audioSource {get; private set;}

		/// <summary>
		/// Generates a game object with this component attached and proper materials.
		/// </summary>
		/// <returns>The new generated TextureFrame new instance.</returns>
		/// <param name="texture">The texture to output.</param>
		public static MovieTextureFrame GenerateGameObject(MovieTexture texture){
			GameObject newGameObject = new GameObject("MovieTextureFrame");
			MovieTextureFrame result = newGameObject.AddComponent<MovieTextureFrame>();
			result.Init(texture, texture.width, texture.height);
			return result;
		}

		/// <summary>
		/// The width and height arguments are not used; the quad is sized from the movie's own
		/// dimensions.
		/// </summary>
		protected void Init (MovieTexture source, int width, int height) {
			movieTexture = source;
			// The audio source lives on the frame object and takes the movie's clip, so both are
			// driven together by Play, Pause and Stop.
			audioSource = gameObject.AddComponent<AudioSource> ();
			audioSource.clip = movieTexture.audioClip;
			
			base.Init(movieTexture, movieTexture.width, movieTexture.height);
			
			// White, so the movie colours are shown untinted.
			m_quadGameObject.GetComponent<Renderer>().material.color = Color.white;

			m_playAction = new DelegateAction(Play);
			m_pauseAction = new DelegateAction(Pause);
			m_stopAction = new DelegateAction(Stop);
		}

		/// <summary>
		/// The video and the audio are started in the same call to keep them in step.
		/// </summary>
		public void Play(){
			movieTexture.Play ();
			audioSource.Play ();
		}

		public void Pause(){
			movieTexture.Pause ();
			audioSource.Pause ();
		}

		public void Stop(){
			movieTexture.Stop ();
			audioSource.Stop ();
		}

		/// <summary>
		/// Returns the action to play the movie and the audio from the begining.
		/// </summary>
		/// <returns>The play action.</returns>
		public Action GetPlayAction(){
			return m_playAction;
		}

		/// <summary>
		/// Returns the action to pause the movie and the audio.
		/// </summary>
		/// <returns>The pause action.</returns>
		public Action GetPauseAction(){
			return m_pauseAction;
		}

		/// <summary>
		/// Returns the action to stop the movie and the audio.
		/// </summary>
		/// <returns>The stop action.</returns>
		public Action GetStopAction(){
			return m_stopAction;
		}
	}

}
