/*
 * Wraps a GameObject carrying an AudioSource plus distortion, low-pass and high-pass filters.
 * GenerateObject creates the object and its components with the filters disabled and default
 * levels. Reset restores those levels and the playback flags, and ActivateRequiedFilters switches
 * all three filters on or off in one call.
 */
using UnityEngine;

using lemon;

namespace flatHeroes
{
	public class SoundSource2d : MonoBehaviour
	{
		public enum Filters {
			Distorsion,
			LowPass,
			HighPass,			
		}
		
		AudioSource				    m_source = null;
		AudioDistortionFilter 		m_distorsionFilter = null;
		AudioLowPassFilter 			m_lowPassFilter = null;
		AudioHighPassFilter 		m_highPassFilter = null;
		
		public AudioSource source {
			get { return m_source; }
		}
		
		public AudioDistortionFilter distorsionFilter{
			get { return m_distorsionFilter; }
		}

		public AudioLowPassFilter lowPassFilter{
			get { return m_lowPassFilter; }
		}
		
		public AudioHighPassFilter highPassFilter{
			get { return m_highPassFilter; }
		}
		
		public static SoundSource2d GenerateObject()
		{
			GameObject go = new GameObject();
			SoundSource2d source = go.AddComponent<SoundSource2d>();
			// The components must exist before Reset runs, because Reset writes to each of them.
			source.GenerateComponents();
			
			return source;
		}
		
		void GenerateComponents(){
			m_source = gameObject.AddComponent<AudioSource>();
			
			m_distorsionFilter = gameObject.AddComponent<AudioDistortionFilter>();
			m_distorsionFilter.enabled = false;
			
			m_lowPassFilter = gameObject.AddComponent<AudioLowPassFilter>();
			m_lowPassFilter.enabled = false;
			
			m_highPassFilter = gameObject.AddComponent<AudioHighPassFilter>();
			m_highPassFilter.enabled = false;			
			
			Reset ();
		}
		
		/// <summary>
		/// Resets levels and playback flags but leaves each filter's enabled state as it is;
		/// ActivateRequiedFilters changes that.
		/// </summary>
		public void Reset(){
			source.playOnAwake = false;
			source.loop = false;

			m_distorsionFilter.distortionLevel = 0;

			m_lowPassFilter.cutoffFrequency = 0;
			m_lowPassFilter.lowpassResonanceQ = 1;
			
			m_highPassFilter.cutoffFrequency = 22000;
			m_highPassFilter.highpassResonanceQ = 1;
		}
		
		public void ActivateRequiedFilters(bool distorsionEffect, bool lowPassFilter, bool highPassFilter )
		{
			m_distorsionFilter.enabled  = distorsionEffect;
			m_lowPassFilter.enabled		= lowPassFilter;
			m_highPassFilter.enabled	= highPassFilter;
		}
	}    
}
