/*
 * One layer of a song, played on a SoundSource2d, with configurable fade-in and fade-out of volume
 * and optional distortion, low-pass and high-pass filter ramps. The constructor builds a fixed set
 * of reusable interpolation and activation actions once. Activate and Deactivate retarget those
 * same objects to the current source and filters, collect the needed ones into one parallel list
 * and run it. Deactivate chains that list with a mute action, so the source mutes when the fades
 * end. The active flag stops repeated calls from restarting fades unless the avoid flag asks for
 * an immediate change.
 */
using UnityEngine;
using lemon;
using lemon.flat;

namespace flatHeroes
{
	[System.Serializable]
	public class SongLayer : Sound
	{
		public enum Type
		{
			/// <summary>
			/// Count follows the last real member, so it equals the number of layer types.
			/// </summary>
			Intro0 = 0,
			Count
		}

		public AudioClip clip;
		public string name = string.Empty;
		
		public bool active;
		public int minNumRepetitions;

		/// <summary>
		/// Set by Activate to the source the layer last started on.
		/// </summary>
		private SoundSource2d m_source;

		public SongLayer()
		{
			this.fadeInVolume = true;
			this.fadeOutVolume = true;
			// Targets are null until Activate or Deactivate assign them. Taking the current value
			// as start makes each fade begin from whatever the source holds when it runs.
			m_fadeVolumeAction = new VolumeInterpolation(null, 0f, 0f, Ease.Linear);
			m_fadeVolumeAction.useCurrentValueAsStart = true;
			m_muteAction = new SoundMuteAction(null, true);

			// Each filter gets a sequence: the cutoff or level fade first, then the step that
			// switches the filter on or off.
			m_fadeDistorsionAndActivate = new ActionList();
			m_fadeDistorsionAction = new AudioDistorsionLevelInterpolation(null, 0f, 0f, Ease.Linear);
			m_activateDistorsionAction = new ActivateAudioDistorsionAction(null, true);
			m_fadeDistorsionAndActivate.Add(m_fadeDistorsionAction);
			m_fadeDistorsionAndActivate.Add(m_activateDistorsionAction);

			m_fadeLowPassCutoffAndActivate = new ActionList();
			m_fadeLowPassFrequencyAction = new AudioLowPassFilterCutOffInterpolation(null, 0f, 0f,  Ease.Linear);
			m_activateLowPassAction = new ActivateLowPassFilterAction(null, true);
			m_fadeLowPassCutoffAndActivate.Add(m_fadeLowPassFrequencyAction);
			m_fadeLowPassCutoffAndActivate.Add(m_activateLowPassAction);

			m_fadeHighPassCutoffAndActivate = new ActionList();
			m_fadeHighPassFrequencyAction = new AudioHighPassFilterCutOffInterpolation(null, 0f, 0f,  Ease.Linear);
			m_activateHighPassAction = new ActivateHighPassFilterAction(null, true);
			m_fadeHighPassCutoffAndActivate.Add(m_fadeHighPassFrequencyAction);
			m_fadeHighPassCutoffAndActivate.Add(m_activateHighPassAction);

			// Fades run side by side in fadeAction; fadeActionAndMute runs that whole set and then
			// mutes.
			fadeAction = new ActionParallelList();
			fadeActionAndMute = new ActionList();
			fadeActionAndMute.Add(fadeAction);
			fadeActionAndMute.Add(m_muteAction);
		}

		public AudioClip GetClip()
		{
			return clip;
		}

		/// <summary>
		/// Cleared and refilled on every Activate and Deactivate, so it only holds the current
		/// call's fades.
		/// </summary>
		private ActionParallelList fadeAction;
		private ActionList fadeActionAndMute;
		private VolumeInterpolation m_fadeVolumeAction;
		private SoundMuteAction m_muteAction;

		private ActionList m_fadeDistorsionAndActivate;
		private AudioDistorsionLevelInterpolation m_fadeDistorsionAction;
		private ActivateAudioDistorsionAction m_activateDistorsionAction;

		private ActionList m_fadeLowPassCutoffAndActivate;
		private AudioLowPassFilterCutOffInterpolation m_fadeLowPassFrequencyAction;
		private ActivateLowPassFilterAction m_activateLowPassAction;

		private ActionList m_fadeHighPassCutoffAndActivate;
		private AudioHighPassFilterCutOffInterpolation m_fadeHighPassFrequencyAction;
		private ActivateHighPassFilterAction m_activateHighPassAction;

		public void Activate(Song song, SoundSource2d soundSource, bool avoidFadeIn)
		{
			// && binds tighter than ||, so this returns for an already active layer unless
			// avoidFadeIn is set, and always when the source has no clip.
			if (this.active && !avoidFadeIn || soundSource.source.clip == null)
				return;
			m_source = soundSource;
			AudioSource audioSource = soundSource.source;
			// Filters are switched on as the layer's flags require before their components are
			// read below.
			m_source.ActivateRequiedFilters(this.distorsionEffectEnabled, this.lowPassEffectEnable, this.highPassEffectEnable);
			AudioDistortionFilter audioDistorsionFilter = m_source.distorsionFilter;
			AudioLowPassFilter lowPassFilter = m_source.lowPassFilter;
			AudioHighPassFilter highPassFilter = m_source.highPassFilter;
			this.active = true;
			audioSource.mute = false;
			// Stopping both keeps an unfinished fade-out and its queued mute from overriding the
			// layer being started.
			fadeActionAndMute.Stop();
			fadeAction.Stop();
			fadeAction.Clear();

			// Song volume 0.8 and layer volume 0.5 give 0.4.
			float targetVolume = song.volume * this.volume;
			// Final values are applied first; each fade branch below replaces its value with a
			// start value that the fade then carries back to the final one.
			audioSource.volume = targetVolume;
			audioDistorsionFilter.distortionLevel = this.distortionLevel;
			lowPassFilter.cutoffFrequency = this.lowPassCutoffFrequency;
			highPassFilter.cutoffFrequency = this.highPassCutoffFrequency;
			if (audioSource.clip != null && !avoidFadeIn)
			{
				float cLipLenght = audioSource.clip.length;
				if (this.fadeInVolume)
				{
                    // A fade never outlasts the clip: fadeInVolumeTime 3 on a 2 s clip gives 2 s.
                    float fadeTime = Mathf.Min(cLipLenght, this.fadeInVolumeTime);
                    // Starting from target × factor: 0.4 × 0.25 starts at 0.1 and ramps to 0.4.
                    audioSource.volume *= this.fadeInVolumeFactor;
					m_fadeVolumeAction.target = audioSource;
					m_fadeVolumeAction.end = targetVolume;
					m_fadeVolumeAction.time = fadeTime;
					m_fadeVolumeAction.ease = this.fadeInVolumeStyle;
					fadeAction.Add(m_fadeVolumeAction);
				}
				// Skipped when the start and final levels match, because there would be nothing to
				// animate.
				if (this.distorsionEffectEnabled && this.fadeInDistorsion && this.initialDistorsonLevel != this.distortionLevel)
				{
					float fadeTime2 = Mathf.Min(cLipLenght, this.fadeInDistorsonTime);
					audioDistorsionFilter.distortionLevel = this.initialDistorsonLevel;
					m_fadeDistorsionAction.target = audioDistorsionFilter;
					m_fadeDistorsionAction.end = this.distortionLevel;
					m_fadeDistorsionAction.time = fadeTime2;
					m_fadeDistorsionAction.ease = this.fadeInDistorsonStyle;
					// After the ramp the filter stays on only if the final level is not zero.
					m_activateDistorsionAction.activate = this.distortionLevel != 0f;
					fadeAction.Add(m_fadeDistorsionAndActivate);
				}
				if (this.lowPassEffectEnable && this.fadeInLowPassEffect && this.lowPassCutoffFrequency != this.startLowPassEffectLevel)
				{
					float fadeTime3 = Mathf.Min(cLipLenght, this.fadeInLowPassEffectTime);
					lowPassFilter.cutoffFrequency = this.startLowPassEffectLevel;
					m_fadeLowPassFrequencyAction.target = lowPassFilter;
					m_fadeLowPassFrequencyAction.end = this.lowPassCutoffFrequency;
					m_fadeLowPassFrequencyAction.time = fadeTime3;
					m_fadeLowPassFrequencyAction.ease = this.fadeInLowPassEffectStyle;
					// After the ramp the low-pass filter stays on only for a non-zero cutoff.
					m_activateLowPassAction.activate = this.lowPassCutoffFrequency != 0f;
					fadeAction.Add(m_fadeLowPassCutoffAndActivate);
				}
				if (this.highPassEffectEnable && this.fadeInHighPassEffect && this.highPassCutoffFrequency != this.startHighPassEffectLevel)
				{
					float fadeTime4 = Mathf.Min(cLipLenght, this.fadeInHighPassEffectTime);
					highPassFilter.cutoffFrequency = this.startHighPassEffectLevel;
					m_fadeHighPassFrequencyAction.target = highPassFilter;
					m_fadeHighPassFrequencyAction.end = this.highPassCutoffFrequency;
					m_fadeHighPassFrequencyAction.time = fadeTime4;
					m_fadeHighPassFrequencyAction.ease = this.fadeInHighPassEffectStyle;
					// After the ramp the high-pass filter is switched off when its final cutoff is
					// 22000.
					m_activateHighPassAction.activate = this.highPassCutoffFrequency != 22000f;
					fadeAction.Add(m_fadeHighPassCutoffAndActivate);
				}
				// Nothing runs when no fade was queued; the final values set above then apply at
				// once.
				if (fadeAction.Count() != 0)
				{
					fadeAction.Execute();
				}
			}
		}
		
		public void Deactivate(SoundSource2d soundSource, bool avoidFadeOut)
		{
			// A layer that is already inactive is left alone unless avoidFadeOut forces the mute
			// path.
			if (!this.active && !avoidFadeOut)
				return;
			this.active = false;
			AudioSource audioSource = soundSource.source;
			AudioDistortionFilter audioDistorsionFilter = soundSource.distorsionFilter;
			AudioLowPassFilter lowPassFilter = soundSource.lowPassFilter;
			AudioHighPassFilter highPassFilter = soundSource.highPassFilter;
			// Stops any fade still running so its target values can't overwrite the fade-out.
			fadeActionAndMute.Stop();
			fadeAction.Stop();
			fadeAction.Clear();
			if (audioSource.clip != null && !avoidFadeOut)
			{
				// Fade-out is capped by the clip time still left: length 10 at time 7 allows at
				// most 3 s.
				float cLipLenght = audioSource.clip.length - audioSource.time;
				// A factor of 1 would leave the volume unchanged, so no fade is queued.
				if (this.fadeOutVolume && this.fadeOutVolumeFactor != 1f)
				{
					float fadeTime = Mathf.Min(cLipLenght, this.fadeOutVolumeTime);
					// The end is the layer volume times the current source volume, or times the
					// fade-in's end if that fade is still running, then scaled by the factor. For
					// example 0.5 × 0.4 × 0.5 = 0.1.
					float endValue = volume * audioSource.volume;
					if(m_fadeVolumeAction.isActive)
					{
						endValue = m_fadeVolumeAction.end*this.volume;
					}
					m_fadeVolumeAction.target = audioSource;
					m_fadeVolumeAction.end = endValue * this.fadeOutVolumeFactor;
					m_fadeVolumeAction.time = fadeTime;
					m_fadeVolumeAction.ease = this.fadeOutVolumeStyle;
					m_muteAction.source = audioSource;
					fadeAction.Add(m_fadeVolumeAction);
				}
				if (this.distorsionEffectEnabled && this.fadeOutDistorson && audioDistorsionFilter.distortionLevel != this.fadeOutDistorsionLevel)
				{
					float fadeTime2 = Mathf.Min(cLipLenght, this.fadeOutDistorsonTime);
					m_fadeDistorsionAction.target = audioDistorsionFilter;
					m_fadeDistorsionAction.end = this.fadeOutDistorsionLevel;
					m_fadeDistorsionAction.time = fadeTime2;
					m_fadeDistorsionAction.ease = this.fadeOutDistorsonStyle;
					// Only the level ramp is queued here, not the activation step, so the filter's
					// on/off state is left as it is.
					fadeAction.Add(m_fadeDistorsionAction);
				}
				if (this.lowPassEffectEnable && this.fadeInLowPassEffect && lowPassFilter.cutoffFrequency != this.endLowPassEffectLevel)
				{
					float fadeTime3 = Mathf.Min(cLipLenght, this.fadeOutLowPassEffectTime);
					m_fadeLowPassFrequencyAction.target = lowPassFilter;
					m_fadeLowPassFrequencyAction.end = this.endLowPassEffectLevel;
					m_fadeLowPassFrequencyAction.time = fadeTime3;
					m_fadeLowPassFrequencyAction.ease = this.fadeOutLowPassEffectStyle;
					fadeAction.Add(m_fadeLowPassFrequencyAction);
				}
				if (this.highPassEffectEnable && this.fadeInHighPassEffect && highPassFilter.cutoffFrequency != this.endHighPassEffectCutoff)
				{
					float fadeTime4 = Mathf.Min(cLipLenght, this.fadeOutHighPassEffectTime);
					m_fadeHighPassFrequencyAction.target = highPassFilter;
					m_fadeHighPassFrequencyAction.end = this.endHighPassEffectCutoff;
					m_fadeHighPassFrequencyAction.time = fadeTime4;
					m_fadeHighPassFrequencyAction.ease = this.fadeOutHighPassEffectStyle;
					fadeAction.Add(m_fadeHighPassFrequencyAction);
				}
			}
			// Queued fades run first and are then followed by the mute. With no fade, including
			// every avoidFadeOut call, the source mutes immediately.
			if (fadeAction.Count() != 0)
			{
				m_muteAction.source = audioSource;
				fadeActionAndMute.Execute();
			}
			else
			{
				audioSource.mute = true;
			}
		}
	}
}
