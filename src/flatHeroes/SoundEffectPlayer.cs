/*
 * Plays effects from SoundLibrary on library-provided audio sources, applying per-effect volume,
 * pitch, start offset, an optional stop time and a fade-out. Every PlaySound overload funnels into
 * the six-argument one, which first throttles repeats: plays inside an effect's time window count
 * as a combo and may be suppressed by returning the library's dummy source. main is the first
 * instance to wake. Each instance takes an index from a static counter and passes it to the
 * library when asking for a source. The nested actions play a sound as a timed step and animate a
 * player's volume.
 */
using UnityEngine;
using lemon;

namespace flatHeroes
{
	public class SoundEffectPlayer : MonoBehaviour
	{
		public SoundLibrary.EffectList justOneSound = SoundLibrary.EffectList.None;

		public static float mainVolume = 1f;
		public float volume = 1f;
		public bool stop = false;

		public static SoundEffectPlayer main { get; private set; }

		private static int m_instancesCount;
		private int m_instancesIndex;

		public static SoundEffectPlayer GenerateGameobject()
		{
			GameObject go = new GameObject("Sound Effect Player");
			return go.AddComponent<SoundEffectPlayer> ();
		}

		void Awake()
		{
			if (main == null)
				main = this;

			m_instancesIndex = m_instancesCount++;
		}

		public AudioSource PlaySound(SoundLibrary.EffectList effect)
		{
			// The short overloads use startTime 0 and endTime -1, and a negative end schedules no
			// stop.
			return PlaySound(effect, 0.0f, -1f, null, Vector3.zero, false);
		}

		public AudioSource PlaySound(SoundLibrary.EffectList effect, GameObject objectReference)
		{
			return PlaySound(effect, 0.0f, -1f, objectReference, Vector3.zero, false);
		}

		public AudioSource PlaySound(SoundLibrary.EffectList effect, Vector3 position)
		{
			return PlaySound(effect, 0.0f, -1f, null, position, false);
		}

		public AudioSource PlaySound(SoundLibrary.EffectList effect, bool looped)
		{ 
			return PlaySound(effect, 0.0f, -1f, null, Vector3.zero, looped);
		}

		public AudioSource PlaySound(SoundLibrary.EffectList effect, GameObject objectReference, bool looped)
		{
			return PlaySound(effect, 0.0f, -1f, objectReference, Vector3.zero, looped);
		}
		
		public AudioSource PlaySound(SoundLibrary.EffectList effect, Vector3 position, bool looped)
		{
			return PlaySound(effect, 0.0f, -1f, null, position, looped);
		}
		
		public AudioSource PlaySound(SoundLibrary.EffectList effect, float startTime, float endTime, GameObject objectReference, Vector3 position)
		{
			return PlaySound(effect, startTime, endTime, objectReference, position, false);
		}

		public AudioSource PlaySound(SoundLibrary.EffectList effect, float startTime, float endTime, GameObject objectReference, Vector3 position, bool looped)
		{
			SoundLibrary soundLibrary = SoundLibrary.Get();
			SoundEffect soundEffect = soundLibrary.GetSoundEffect(effect);
			if (soundEffect == null)
				return soundLibrary.dummySource;

			float thisVolume = 1, thisPitch = 1;

			float fTime = Time.time;
			// Example with AvoidPlayAfterX and maxNumPlaysCombo 2: repeats inside the window raise
			// comboCount to 1, 2, then 3, and the third repeat is suppressed. lastPlayedTime is
			// updated even for suppressed plays, so a steady stream keeps the combo going.
			if (fTime-soundEffect.lastPlayedTime <= soundEffect.windowTime) //we have a winner, combo!
			{
				soundEffect.lastPlayedTime = fTime;

				++soundEffect.comboCount;
				switch(soundEffect.timeWindowMode)
				{
				case SoundEffect.TimeWindowMode.AvoidPlay:
					return soundLibrary.dummySource;

				case SoundEffect.TimeWindowMode.AvoidPlayAfterX:
					if (soundEffect.comboCount > soundEffect.maxNumPlaysCombo)
						return soundLibrary.dummySource;
					break;
				default:
					break;
				}
			}
			else
			{
				soundEffect.comboCount = 0;
			}

			soundEffect.lastPlayedTime = fTime;
			soundEffect.referenceObject = objectReference;
			soundEffect.positionEmitted = position;

			thisVolume = soundEffect.volume;
			thisPitch = soundEffect.pitch; 

			AudioSource source = null;
			// Effects that ignore time scale take a real-time source whatever looped is, though
			// loop is still set from it below.
			if (soundEffect == null || soundEffect.affectedByTimeScale)
			{
				if (looped)
					source = soundLibrary.GetSourceLooped(m_instancesIndex, thisVolume, thisPitch);
				else
					source = soundLibrary.GetSource(m_instancesIndex, thisVolume, thisPitch);
			}
			else
			{
				source = soundLibrary.GetSourceRealTime(m_instancesIndex, thisVolume, thisPitch);
			}

			source.clip = soundEffect.GetClip();
			// The final volume multiplies the effect's volume, this player's volume and the shared
			// mainVolume.
			source.volume = thisVolume * volume * mainVolume;
			// Pitch follows time scale for affected effects, so slow motion also lowers the sound.
			source.pitch = soundEffect.affectedByTimeScale ? thisPitch * Time.timeScale : thisPitch;
			source.loop = looped;
			source.priority = soundEffect.priority;
			source.panStereo = soundEffect.pan;

			// The effect's own start offset is a floor for any requested start time.
			startTime = Mathf.Max(soundEffect.startTime, startTime);

			// With no clip the source is still returned, configured but not played.
			if (source.clip != null)
			{
				source.time = startTime;

				if (soundEffect.delay > 0)
					source.PlayDelayed(soundEffect.delay);
				else
					source.Play();

				if (endTime >= 0 && endTime < source.clip.length)
					new SoundStopAction(source, endTime+startTime).Execute();

				if (soundEffect.fadeOutVolume)
				{
					// The fade is timed to end when playback ends. A 3 s clip with a 1 s fade
					// waits 2 s before fading, and a fade longer than the clip starts at once and
					// lasts the whole clip. The target volume is the current volume scaled by
					// fadeOutVolumeFactor.
					float maxLength = source.clip.length;
					if (endTime >= 0)
						maxLength = Mathf.Min(maxLength, endTime);

					float volumeFadeTime = Mathf.Min(maxLength, soundEffect.fadeOutVolumeTime);
					VolumeInterpolation volumeInterpolation = new VolumeInterpolation(source, source.volume*soundEffect.fadeOutVolumeFactor, volumeFadeTime, soundEffect.fadeOutVolumeStyle);

					if (volumeFadeTime == maxLength)
						volumeInterpolation.Execute();
					else
						new DelayedAction(volumeInterpolation, maxLength-volumeFadeTime).Execute();
				}
			}

			return source;
		}

		/// <summary>
		/// Plays its effect on the first Step after OnStart and reports Started while the returned
		/// source is playing; it always asks for a non-looped sound. Seek does not move playback
		/// and just reports Stopped.
		/// </summary>
		public class PlaySoundAction : Action
		{
			public SoundLibrary.EffectList effect;
			private SoundEffectPlayer soundEffectPlayer;
			public float endTime = -1f;
			public float startTime = 0;
			public GameObject objectReference;
			public Vector3 positionEmitted = Vector3.zero;

			private AudioSource m_source;

			public PlaySoundAction(SoundEffectPlayer soundEffectPlayer, SoundLibrary.EffectList effect)
			{
				this.effect = effect;
				this.soundEffectPlayer = soundEffectPlayer;
			}

			public PlaySoundAction(SoundEffectPlayer soundEffectPlayer, SoundLibrary.EffectList effect, GameObject objectReference)
			{
				this.effect = effect;
				this.soundEffectPlayer = soundEffectPlayer;
				this.objectReference = objectReference;
			}

			public PlaySoundAction(SoundEffectPlayer soundEffectPlayer, SoundLibrary.EffectList effect, float startTime, float endTime)
			{
				this.effect = effect;
				this.soundEffectPlayer = soundEffectPlayer;
				this.startTime = startTime;
				this.endTime = endTime;
			}

			protected override void OnStart()
			{
				m_source = null;
			}

			protected override ActionStatus Step()
			{
				if (m_source == null)
					m_source = soundEffectPlayer.PlaySound(effect, startTime, endTime, objectReference, positionEmitted);

				return m_source.isPlaying ? ActionStatus.Started : ActionStatus.Stopped;
			}
			
			public override ActionStatus Seek (float time, out float timeTaken)
			{
				timeTaken = 0f;
				return ActionStatus.Stopped;
			}
		}
		
		/// <summary>
		/// Animates this player's volume multiplier rather than a single source. The four-argument
		/// constructor reads the player's current volume as the start in OnStart, before the base
		/// interpolation begins.
		/// </summary>
		public class PlayerVolumeInterpolation : FloatInterpolation
		{
			public SoundEffectPlayer target;
			public bool useCurrentValueAsStart;

			public PlayerVolumeInterpolation(SoundEffectPlayer target, float end, float time, Ease style)
				: base(0f, end, time, style)
			{
				this.target = target;
				useCurrentValueAsStart = true;
				this.target = target;
			}
			
			public PlayerVolumeInterpolation(SoundEffectPlayer target, float start, float end, float time, Ease style)
				: base(start, end, time, style)
			{
				this.target = target;
				useCurrentValueAsStart = false;
				
				this.target = target;
			}
			
			protected override void OnStart ()
			{
				if (useCurrentValueAsStart)
					m_start = target.volume;
				
				base.OnStart();
			}

			protected override void OnFinish()
			{
				base.OnFinish();
				
				// Writing end on finish makes the final volume exact whatever the last Step
				// produced.
				target.volume = end;
			}
			
			protected override ActionStatus Step ()
			{
				ActionStatus r = base.Step();
				
				target.volume = val;
				
				return r;
			}

			public override Action GenerateInverse()
			{
				// The inverse runs from m_end back to m_start with the opposite ease and an
				// explicit start, so it does not reread the current volume.
				Ease opposite = Easings.GetOpposite(m_ease);
				Action act = new PlayerVolumeInterpolation(target, m_end, m_start, GetTime(), opposite);
				act.CopyAttributes(this);
				return act;
			}
		}
	}
}
