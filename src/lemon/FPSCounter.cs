/*
 * Shows frames per second in a child GUIText. It offers three modes: the last unscaled frame time,
 * an average over a ring of recent frame times, or frames since start divided by time since start.
 * The text turns red on frames below 59 fps.
 */
using UnityEngine;

namespace lemon
{
	public class FPSCounter : MonoBehaviour
	{
		public enum Mode
		{
			LastOne,
			LastFramesAverage,
			Average
		}

		static FPSCounter ms_instance = null;

		GUIText m_versionTextInfo;

		public Mode mode;
		public int averageSample = 30;

		float[] previousFrames;
		int m_currentSlot;

		void Awake()
		{
			// The last FPSCounter to run Awake becomes the one Get returns.
			ms_instance = this;
		}

		public static FPSCounter Get()
		{
			return FPSCounter.ms_instance;
		}

		void OnEnable()
		{			
			m_versionTextInfo = GetComponentInChildren(typeof(GUIText)) as GUIText;

			previousFrames = new float[averageSample];
			// The last slot stays -1 until the ring has wrapped once, which tells the averaging
			// mode how many slots hold real samples.
			previousFrames[averageSample-1] = -1;
		}
		
		void Update()
		{
			Application.targetFrameRate = 60;	// just in case....

			int fps;

			previousFrames[m_currentSlot++] = Time.unscaledDeltaTime;
			m_currentSlot %= averageSample;

			switch(mode)
			{
				case Mode.LastOne:
				fps = (int)(1f/Time.unscaledDeltaTime);
				break;
			
				case Mode.LastFramesAverage:
				{
					// For example, with averageSample 30, after 10 frames the count is 10; once
					// the ring has wrapped, all 30 slots are used.
					int count = (previousFrames[averageSample-1] != -1) ? averageSample : m_currentSlot;
	
					float average = 0f;

					for(int i=0; i<count; i++){
						average += previousFrames[i];
					}

					// Divides the frame count by the summed seconds. For example, 30 frames
					// totalling 0.5 s give 60.
					fps = (int)(count/average);
				}
				break;

				case Mode.Average:
				fps = (int)(Time.frameCount/Time.time);
				break;

				default:
				fps = (int)(1f/Time.unscaledDeltaTime);
				break;
			}

			// With t = deltaTime (about 0.017 at 60 fps) the result is roughly 98% white, so a red
			// flash clears within a frame or two.
			m_versionTextInfo.color = Color.Lerp(Color.white, m_versionTextInfo.color, Time.deltaTime);

			if(fps < 59){
				m_versionTextInfo.color = Color.red;
			}

			m_versionTextInfo.text = "FPS " + fps.ToString();
		}
	}
}
