/*
 * Plays a song as several parallel layers, each on its own audio source, that can be switched on
 * and off while the song runs. Play takes one source per layer from the MusicManager and sets each
 * clip, volume and pitch. It then turns layers on from the manager's active flags, once the song
 * has repeated enough times. The volume and pitch given to each source are the song value times
 * the layer's own factor. ActiveLayer and DeactiveLayer keep m_numActiveLayers in step, and
 * GetSpectrumData uses it to average the active layers; every layer method indexes m_sources, so
 * sources must be assigned, as Play does, before those methods are called.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using lemon;

namespace flatHeroes
{
    [Serializable]
	public class SongLayered : Song 
	{
		/// <summary>
		/// Indexed by (int)SongLayer.Type, and the same index picks the matching entry in
		/// m_sources, so the two arrays must line up.
		/// </summary>
		public SongLayer[] 	layers;
		/// <summary>
		/// Counts the layers whose active flag is true; only ActiveLayer and DeactiveLayer change
		/// it, and GetSpectrumData sizes its buffers with it.
		/// </summary>
		private int    		m_numActiveLayers = 0;
		
		// Objects used to fade in/out the volume, distorsion effect and low pass filter
		
		private List<bool>			m_active;
		
		/// <summary>
		/// Built in the constructor with the volume interpolation added before the mute action, so
		/// the list holds the fade first.
		/// </summary>
		private ActionList 			m_fadeVolumeAndMute = null;
		private VolumeInterpolation m_fadeVolumeAction = null;
		private SoundMuteAction 	m_muteAction = null;
		
		private ActionList 			m_fadeDistorsionAndActivate = null;
		private AudioDistorsionLevelInterpolation m_fadeDistorsionAction = null;
		private ActivateAudioDistorsionAction	  m_activateDistorsionAction = null;
		
		private ActionList 			m_fadeLowPassCutoffAndActivate = null;
		private AudioLowPassFilterCutOffInterpolation 	m_fadelowPassFrequencyAction = null;
		private ActivateLowPassFilterAction				m_activateLowPassAction = null;

		
		/// <summary>
		/// Builds every layer up front, named after its enum value, so layers always holds Count
		/// entries in enum order.
		/// </summary>
		public SongLayered()
		{
			// create the layers.
			layers = new SongLayer[ (int)SongLayer.Type.Count];
			// Relies on Count being the last enum value, so the first Count names line up with the
			// layer indices.
			string[] 	enumNames = Enum.GetNames( typeof(SongLayer.Type) ) ;
			
			for(int i = 0; i < (int)SongLayer.Type.Count; ++i )
			{
				layers[i] = new SongLayer();
				layers[i].name = enumNames[i];
			}
			
			m_fadeVolumeAction = new VolumeInterpolation((AudioSource)null, 0, 0, Ease.Linear);
			m_fadeVolumeAction.useCurrentValueAsStart = true;
			
			m_muteAction = new SoundMuteAction(null, true);
			
			m_fadeVolumeAndMute = new ActionList();
			m_fadeVolumeAndMute.Add( m_fadeVolumeAction );
			m_fadeVolumeAndMute.Add( m_muteAction );
			
			m_fadeDistorsionAndActivate = new ActionList();
			m_fadeDistorsionAction = new AudioDistorsionLevelInterpolation((AudioDistortionFilter)null, 0,0, Ease.Linear);
			m_activateDistorsionAction = new ActivateAudioDistorsionAction(null, true);
			
			m_fadeDistorsionAndActivate.Add ( m_fadeDistorsionAction );
			m_fadeDistorsionAndActivate.Add ( m_activateDistorsionAction );
			
			m_fadeLowPassCutoffAndActivate = new ActionList();
			m_fadelowPassFrequencyAction   = new AudioLowPassFilterCutOffInterpolation( (AudioLowPassFilter)null, 0, 0, Ease.Linear );
			m_activateLowPassAction 	   = new ActivateLowPassFilterAction( null, true );
			
			m_fadeLowPassCutoffAndActivate.Add( m_fadelowPassFrequencyAction );
			m_fadeLowPassCutoffAndActivate.Add( m_activateLowPassAction );
			
		}
		
		public int numLayers
		{
			get 
			{
				return (int)SongLayer.Type.Count;
			}
		}
		
		public int numActiveLayers
		{
			get
			{
				return m_numActiveLayers;
			}
		}
		
		/// <summary>
		/// One audio source per layer, including layers that have no clip.
		/// </summary>
		public override int GetNumRequiredSources()
		{
			return numLayers;
		}
		
		public override void SetPitch(float pitch)
		{
			base.SetPitch(pitch);
			
			for(int i = 0; i < layers.Length; ++i )
			{
				// Final pitch is the song pitch times the layer's factor, e.g. 1.5 × 0.8 = 1.2;
				// layers with no source or no clip are left untouched.
				if( m_sources[i] != null && m_sources[i].source.clip != null)
				{
					m_sources[i].source.pitch = pitch * layers[i].pitch;
				}
			}
		}
		
		public override void SetVolume(float volume)
		{
			base.SetVolume(volume);
			
			for(int i = 0; i < layers.Length; ++i )
			{
				if( m_sources[i] != null && m_sources[i].source.clip != null)
				{
					m_sources[i].source.volume = volume * layers[i].volume;
				}
			}
		}
		
		/// <summary>
		/// True as soon as any layer with a clip is playing; clipless layers are ignored even if
		/// their source reports playing.
		/// </summary>
		public override bool IsPlaying()
		{
			for(int i = 0; i < layers.Length; ++i )
			{
				if( m_sources[i].source.clip != null && m_sources[i].source.isPlaying)
					return true;
			}
			
			return false;
		}
		
		public override void SetLoop (bool loop)
		{
			for(int i = 0; i < layers.Length; ++i )
			{
				m_sources[i].source.loop = loop;
			}
		}
		
		public void ActiveLayer( SongLayer.Type layer )
		{
			ActiveLayer(layer, false);
		}
		
		public void DeactiveLayer( SongLayer.Type layer )
		{
			DeactiveLayer(layer, false);
		}
		
		public void ActiveLayer( SongLayer.Type layer, bool avoidFadeIn )
		{
			int layerIndex = (int)layer;
			bool prev = layers[layerIndex].active;
			
			layers[layerIndex].Activate(this, m_sources[layerIndex], avoidFadeIn);
			
			// Counts only a false-to-true change, so activating a layer that is already active, or
			// an Activate call that leaves it off, does not raise the counter.
			if( layers[layerIndex].active && !prev)
			{
				m_numActiveLayers++;
			}
		}
		
		public void DeactiveLayer( SongLayer.Type layer, bool avoidFadeOut )
		{
			int layerIndex = (int)layer;
			
			// The guard keeps the counter from dropping when a layer that is already inactive is
			// deactivated.
			if( layers[layerIndex].active )
			{
				layers[layerIndex].Deactivate( m_sources[layerIndex], avoidFadeOut );
				m_numActiveLayers--;
			}
		}

		public override void Play()
		{
			// Sources come from the MusicManager found in the scene, one per layer, and must be
			// assigned before the loop below reads m_sources.
			MusicManager mng = MusicManager.FindObjectOfType<MusicManager>();
			
			SetAudioSources ( mng.GetAudioSources(numLayers) );
			
			bool[] activeLayer = mng.GetActiveLayers();
						
			for(int i = 0; i < (int)SongLayer.Type.Count; ++i )
			{
				AudioSource source = m_sources[i].source;
				SongLayer 	layer  = layers[i];
				
				source.clip  = layer.clip;
				source.volume = volume * layer.volume;
				source.pitch = pitch * layer.pitch;

				// Forcing each layer off first, without a fade, brings the counter back down, so
				// the activation below starts every layer from the same state.
				DeactiveLayer( (SongLayer.Type)i, true );
				
				// A layer comes back only if the manager marks it active and the repetition count
				// has reached the layer's minimum, e.g. with minNumRepetitions 2 and
				// numRepetitionTimes 1 it stays off.
				if( activeLayer[i] && 
				   numRepetitionTimes >= layer.minNumRepetitions )
				{
					ActiveLayer( (SongLayer.Type)i, true );
				}
				
				if( source.clip != null )
				{
					source.Play();
				}
			}
			
			CheckLayers();
		}
		
		public void CheckLayers()
		{
			int numActiveLayers = 0;
			for(int i = 0; i < (int)SongLayer.Type.Count; ++i )
			{
				if( layers[i].active )
					numActiveLayers++;
			}
		}
		
		public override void Pause()
		{
			for(int i = 0; i < (int)SongLayer.Type.Count; ++i )
			{
				m_sources[i].source.Pause();
			}
		}
		
		public override void Stop()
		{
			for(int i = 0; i < (int)SongLayer.Type.Count; ++i )
			{
				m_sources[i].source.Stop();
			}
		}
		
		public override void GetSpectrumData(float[] samples, int channel, FFTWindow window)
		{
			// Each active layer's spectrum is read into its own buffer of samples.Length bins, in
			// layer order.
			float[][] sampleArray = new float[m_numActiveLayers][];
			
			int activeLayer = 0;
			for(int i =  0; i < (int)SongLayer.Type.Count; ++i )
			{
				if( layers[i].active )
				{
					sampleArray[activeLayer] = new float[samples.Length];
					
					m_sources[i].source.GetSpectrumData(sampleArray[activeLayer], channel, window);
					
					activeLayer++;
				}			  	
			}
			
			// Each output bin is the mean across the active layers: bins of 0.2 and 0.4 from two
			// layers give 0.3.
			float oneOverActiveLayers = 1.0f / m_numActiveLayers;
			
			for(int j = 0; j < samples.Length; ++j)
			{
				samples[j] = 0;
				for(int k = 0; k < m_numActiveLayers; ++k)
				{
					samples[j] += sampleArray[k][j];
				}
				samples[j] *= oneOverActiveLayers;
			}
		}
    }
}    
