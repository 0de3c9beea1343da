// Stand-in for the Unity engine's audio (UnityEngine): AudioSource, AudioClip, AudioListener, the audio
// filters and FFTWindow. No sound: an AudioSource plays for its clip's length over |pitch| in game time
// (Time.time), so isPlaying and time behave as the engine's do; a looping source plays until stopped.
// Spectrum data is silence (zeros). A blank clip (as Resources gives) lasts one second.
namespace UnityEngine
{
	public enum FFTWindow { BlackmanHarris }

	public sealed class AudioClip : Object
	{
		public AudioClip() { samples = 44100; frequency = 44100; channels = 2; }
		public int samples { get; private set; }
		public int frequency { get; private set; }
		public int channels { get; private set; }
		public float length { get { return frequency > 0 ? (float)samples / frequency : 0f; } }
	}

	public sealed class AudioSource : Behaviour
	{
		bool m_playing, m_paused;
		float m_startTime, m_pausedAt, m_oneShotEnd = float.MinValue;

		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public float panStereo { get; set; }
		public int priority { get; set; } = 128;
		public bool loop { get; set; }
		public bool mute { get; set; }
		public bool playOnAwake { get; set; } = true;

		float speed { get { return Mathf.Abs(pitch) > 0f ? Mathf.Abs(pitch) : 0f; } }
		float length { get { return clip != null ? clip.length : 0f; } }

		// Seconds of the clip played since Play, unwrapped.
		float played { get { return m_paused ? m_pausedAt : Mathf.Max(0f, Time.time - m_startTime) * speed; } }

		bool mainPlaying { get { return m_playing && !m_paused && clip != null && (loop || played < length); } }

		public bool isPlaying { get { return mainPlaying || Time.time < m_oneShotEnd; } }

		public float time
		{
			get
			{
				if (!m_playing || clip == null || length <= 0f) return 0f;
				float t = played;
				return loop ? t % length : Mathf.Min(t, length);
			}
			set
			{
				if (m_paused) m_pausedAt = value;
				else m_startTime = Time.time - (speed > 0f ? value / speed : 0f);
			}
		}

		public void Play() { m_playing = true; m_paused = false; m_startTime = Time.time; }
		public void PlayDelayed(float delay) { Play(); m_startTime = Time.time + delay; }
		public void Stop() { m_playing = false; m_paused = false; m_oneShotEnd = float.MinValue; }
		public void Pause() { if (m_playing && !m_paused) { m_pausedAt = played; m_paused = true; } }

		public void GetSpectrumData(float[] samples, int channel, FFTWindow window) { System.Array.Clear(samples, 0, samples.Length); }
	}

	public sealed class AudioListener : Behaviour
	{
		public static bool pause { get; set; }
	}

	public sealed class AudioLowPassFilter : Behaviour
	{
		public float cutoffFrequency { get; set; } = 5000f;
		public float lowpassResonanceQ { get; set; } = 1f;
	}

	public sealed class AudioHighPassFilter : Behaviour
	{
		public float cutoffFrequency { get; set; } = 5000f;
		public float highpassResonanceQ { get; set; } = 1f;
	}

	public sealed class AudioDistortionFilter : Behaviour
	{
		public float distortionLevel { get; set; } = 0.5f;
	}
}
