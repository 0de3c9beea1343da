/*
 * Holds the inspector-editable settings of a sound: how volume, pan and pitch are chosen, plus
 * fade, distortion, low-pass and high-pass parameters. Each modifier enum picks between a default
 * constant, a fixed value and a random draw, and the volume, pan and pitch properties work out
 * that choice afresh on every read.
 */
using UnityEngine;
using System;

using lemon;

namespace flatHeroes
{
	[Serializable]
	public class Sound 
	{
		public enum VolumeModifier
		{
			Default,
			set,
			random
		}

		public enum PanModifier
		{
			Default,
			set,
			random
		}

		public enum PitchModifier
		{
			Default,
			set,
			random			
		}
		
		public enum DistorsionModifier
		{
			Default,
			set,
			random
		}

		public enum SoundPassModifier
		{
			Default,
			set,
			random
		}
		
		/// <summary>
		/// Selects what the volume property returns: volumeSet, a draw between volumeMin and
		/// volumeMax, or 1 by default.
		/// </summary>
		public VolumeModifier		volumeModifier;
		public float				volumeSet = 1.0f;
		public float				volumeMin = 1.0f;		
		public float				volumeMax = 1.0f;
		public bool					fadeInVolume = true;		
		public float				fadeInVolumeTime = 0.4f;
		public float				fadeInVolumeFactor = 1.0f;		
		public Ease					fadeInVolumeStyle = Ease.InQuad;
		public bool					fadeOutVolume = true;		
		public float				fadeOutVolumeTime = 0.4f;
		public Ease					fadeOutVolumeStyle = Ease.InQuad;
		public float				fadeOutVolumeFactor;
		
		public PanModifier			panModifier;
		/// <summary>
		/// The slider limit applies to panSet only; panMin and panMax have no bound here.
		/// </summary>
		[Range(-1.0f,1.0f)]
		public float				panSet;
		public float				panMin;		
		public float				panMax;
		public float				panPositionFactor  = 1.0f;
		
		public PitchModifier		pitchModifier;
		public float				pitchSet = 1.0f;
		public float				minPitchRange = 1.0f;		
		public float				maxPitchRange = 1.0f;		
		public bool					clampedMin;
		public bool					clampedMax;
		public float				minPitchOffset;		
		public float				maxPitchOffset;		
		public float				minPitchValue = 1.0f;		
		public float				maxPitchValue = 1.0f;
		public bool					affectedByTimeScale = true;		
		public float				pitchVelocityFactor = 1;
		
		public DistorsionModifier	distorsionModifier;

		public bool					distorsionEffectEnabled;
		public float				distortionLevel = 0.5f;
		public bool					fadeInDistorsion;
		public float				fadeInDistorsonTime = 0.4f;
		public float				initialDistorsonLevel = 0.5f;
		public Ease					fadeInDistorsonStyle = Ease.InQuad;
		public bool					fadeOutDistorson;		
		public float				fadeOutDistorsonTime = 0.4f;
		public Ease					fadeOutDistorsonStyle = Ease.InQuad;	
		public float				fadeOutDistorsionLevel = 0.0f;

		//---------------------------------------------
		
		public SoundPassModifier	lowPassModifier;
		
		/// <summary>
		/// The low-pass and high-pass groups each hold a fixed value, a random range, an enable
		/// flag, a resonance Q, and fade-in and fade-out times, levels and easing.
		/// </summary>
		public float				lowPassSet = 5000.0f;
		public float				lowPassMin;
		public float				lowPassMax = 5000.0f;
		public bool					lowPassEffectEnable;
		public float				lowPassCutoffFrequency = 5000.0f;
		public int					lowPassResonaceQ = 1;		
		public bool					fadeInLowPassEffect;
		public float				fadeInLowPassEffectTime = 0.4f;
		public float				startLowPassEffectLevel = 5000.0f;
		public Ease					fadeInLowPassEffectStyle = Ease.InQuad;
		public bool					fadeOutLowPassEffect;		
		public float				fadeOutLowPassEffectTime = 0.4f;
		public float				endLowPassEffectLevel = 5000.0f;
		public Ease					fadeOutLowPassEffectStyle = Ease.InQuad;		
		
		//-------------------------------------
		
		public SoundPassModifier	highPassModifier;		

		public float				highPassSet = 5000.0f;
		public float				highPassMin = 14000.0f;
		public float				highPassMax = 22000.0f;
		public bool					highPassEffectEnable;
		public float				highPassCutoffFrequency = 5000.0f;
		public int					highPassResonaceQ = 1;		
		public bool					fadeInHighPassEffect;
		public float				fadeInHighPassEffectTime = 0.4f;
		public float				startHighPassEffectLevel = 5000.0f;
		public Ease					fadeInHighPassEffectStyle = Ease.InQuad;
		public bool					fadeOutHighPassEffect;		
		public float				fadeOutHighPassEffectTime = 0.4f;
		public float				endHighPassEffectCutoff = 5000.0f;
		public Ease					fadeOutHighPassEffectStyle = Ease.InQuad;	

		//----------------------------------
		
		public GameObject			referenceObject = null;
		
		/// <summary>
		/// Random mode draws a new value on every read, so two reads can differ; with a range of
		/// 0.8 to 1.0, any value in between may come back.
		/// </summary>
		public float volume
		{
			get
			{
				switch(volumeModifier)
				{
				case VolumeModifier.set:		return volumeSet;
				case VolumeModifier.random:		return UnityEngine.Random.Range(volumeMin, volumeMax);
				// Default ignores volumeSet and gives full volume.
				default: 						return 1;
				}
			}
		}
		
		public float pan
		{
			get
			{
				switch(panModifier)
				{
				case PanModifier.set:			return panSet;
				case PanModifier.random:		return UnityEngine.Random.Range(panMin, panMax);
				// 0 is centred pan.
				default: 						return 0;
				}
			}
		}
		
		public float pitch
		{
			get
			{
				switch(pitchModifier)
				{
				case PitchModifier.set:			return pitchSet;
				// Random pitch draws between minPitchRange and maxPitchRange, e.g. 0.9 to 1.1
				// around normal speed at 1.
				case PitchModifier.random:		return UnityEngine.Random.Range(minPitchRange, maxPitchRange);
				default: 						return 1;
				}
			}
		}
	 }	
}
