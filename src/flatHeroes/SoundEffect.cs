/*
 * Describes a sound effect: a set of clips plus rules for choosing volume, delay, start time, pan
 * and pitch on each play. The properties compute their value on every read: random modes draw new
 * numbers, pan can follow an object's horizontal position in the scenario, pitch can follow a
 * Rigidbody's speed, and combo steps are added to volume and pitch. GetClip moves through
 * soundList at random while remembering the last index, so back-to-back calls avoid repeating a
 * clip.
 */
using UnityEngine;
using System;

using lemon;

namespace flatHeroes
{
	[Serializable]
	public class SoundEffect
	{
		/// <summary>
		/// Describes how a combo count changes a value; in this class only Amount mode is applied,
		/// by adding amountStep times comboCount.
		/// </summary>
		public struct ComboAffect
		{
			public ComboAffectMode affectMode;
			
			public float amountStep;
			
			public float scaleFactor;
		}
		
		public enum ComboAffectMode
		{
			None,
			Amount,
			Scale
		}

		public enum VolumeModifier
		{
			Default,
			set,
			random
		}

		public enum DelayModifier
		{
			none,
			set,
			random
		}
		
		public enum StartTimeModifier
		{
			Default,
			set,
			random
		}

		public enum PanModifier
		{
			Default,
			set,
			random,
			byPosition
		}

		public enum PitchModifier
		{
			Default,
			set,
			random,
			basedOnSpeed
		}
		
		public enum TimeWindowMode
		{
			None,
			AvoidPlay,
			AvoidPlayAfterX,
			Combo
		}
		
		public AudioClip[]			soundList;
		public PitchModifier		pitchModifier;
		public VolumeModifier		volumeModifier;
		public float				volumeSet = 1.0f;
		public float				volumeMin = 1.0f;		
		public float				volumeMax = 1.0f;
		public bool					fadeOutVolume;		
		public float				fadeOutVolumeTime = 0.2f;
		public float				fadeOutVolumeFactor = 1.0f;
		public Ease					fadeOutVolumeStyle = Ease.InQuad;
		public DelayModifier		delayModifier;
		/// <summary>
		/// The slider limit covers delaySet only.
		/// </summary>
		[Range (0.0f, 0.5f)]
		public float				delaySet;
		public float				delayMin;		
		public float				delayMax;		
		public StartTimeModifier	startTimeModifier;		
		[Range (0.0f, 0.5f)]
		public float				startTimeSet = 0.0f;
		public float				startTimeMin = 0.0f;		
		public float				startTimeMax = 0.0f;
		public PanModifier			panModifier;
		[Range(-1.0f,1.0f)]
		public float				panSet;
		public float				panMin;		
		public float				panMax;
		public float				panPositionFactor  = 1.0f;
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
		public float				lastPlayedTime = -1000;
		public Vector3				positionEmitted = Vector3.zero;
		//---------------------------------------
		

		public TimeWindowMode 		timeWindowMode = TimeWindowMode.None;
		public int					comboCount;
		public float				windowTime;
		public int					maxNumPlaysCombo;
		public ComboAffect 			volumeComboAffect;
		public ComboAffect			pitchComboAffect;
	
		

		public GameObject 			referenceObject = null;
		
		public int					priority = 128;
		
		public float volume
		{
			get
			{
				float volFactor = 1;
				
				switch(volumeModifier)
				{
				case VolumeModifier.set:		volFactor = volumeSet;	break;
				case VolumeModifier.random:		volFactor = UnityEngine.Random.Range(volumeMin, volumeMax);break;
				}
				
				// e.g. volumeSet 1, amountStep 0.1 and comboCount 3 give 1.3; the sum is not
				// clamped.
				if( volumeComboAffect.affectMode == ComboAffectMode.Amount)
				{
					volFactor += volumeComboAffect.amountStep * comboCount;
				}
				
				return volFactor;
			}
		}

		public float delay
		{
			get
			{
				switch(delayModifier)
				{
				case DelayModifier.set:			return delaySet;
				case DelayModifier.random:		return UnityEngine.Random.Range(delayMin, delayMax);
				default: 						return 0.0f;
				}
			}
		}
		
		public float startTime
		{
			get
			{
				switch(startTimeModifier)
				{
				case StartTimeModifier.set: 	return startTimeSet;
				case StartTimeModifier.random:  return UnityEngine.Random.Range(startTimeMin, startTimeMax);
				default:						return 0;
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
				// Uses the live position of referenceObject when it is set, otherwise the stored
				// positionEmitted; the clamped ratio is then scaled, so a factor above 1 can push
				// the result past ±1.
				case PanModifier.byPosition:	
					if( referenceObject != null )
					{
						return CalculatePanBasedOnPosition(referenceObject.transform.position)*panPositionFactor;
					}
					else
					{
						return CalculatePanBasedOnPosition(positionEmitted)*panPositionFactor;
					}
					
				default: 						return 0;
				}
			}
		}

		public float pitch
		{
			get
			{
				float pitchValue = 1;
				
				switch(pitchModifier)
				{
				case PitchModifier.set:			pitchValue = pitchSet;break;
				case PitchModifier.random:		pitchValue = UnityEngine.Random.Range(minPitchRange, maxPitchRange); break;
				case PitchModifier.basedOnSpeed:
					// Pitch stays at 1 when there is no reference object or it has no Rigidbody.
					if( referenceObject != null && referenceObject.GetComponent<Rigidbody>() != null )
					{
						pitchValue = GetPitchBasedOnVelocity(referenceObject.GetComponent<Rigidbody>().velocity);
					}
					break;
				}
				
				if( pitchComboAffect.affectMode == ComboAffectMode.Amount)
				{
					pitchValue += pitchComboAffect.amountStep * comboCount;
				}
				
				return pitchValue;
			}
		}
		
		public float GetPitchBasedOnVelocity( Vector3 velocity )
		{
			// Speed 4 with factor 0.25 gives 1, an offset of 0.1 makes it 1.1, and clampedMax with
			// maxPitchValue 1.05 trims it to 1.05.
			float pitchValue = velocity.magnitude * pitchVelocityFactor;
			pitchValue += UnityEngine.Random.Range ( minPitchOffset, maxPitchOffset);
			if( clampedMin )
			{
				pitchValue = Mathf.Max (pitchValue, minPitchValue);
			}
			if( clampedMax )
			{
				pitchValue = Mathf.Min (pitchValue, maxPitchValue);
			}
			return pitchValue;
		}
		
		public float lenght
		{
			get
			{
				// Uses the length of the first clip only; other clips in the list may differ.
				return (soundList.Length > 0)? soundList[0].length : 0;
			}
		}

		private int	m_lastClipIndex = 0;
		public AudioClip GetClip()
		{
			int numClips = (soundList == null) ? 0 : soundList.Length;
			
			if( soundList == null || numClips == 0 )
			{
				return null;
			}
			
			// Integer Random.Range excludes its upper bound, so the offset runs from 1 to
			// numClips−1 and no clip plays twice in a row when there are two or more: with 3 clips
			// and last index 2, an offset of 2 gives (2+2)%3 = 1. With one clip, Range(1,1)
			// returns 1 and the index stays 0.
			var index = (m_lastClipIndex + UnityEngine.Random.Range(1, numClips)) % numClips;
			
			m_lastClipIndex = index;
			
			return soundList[index];
		}
		
		private float CalculatePanBasedOnPosition( Vector3 position )
		{
			// Half the scenario width maps to full pan, with x = 0 as the centre: width 20 and x =
			// 5 give 0.5, while x = 15 clamps to 1.
			float panStep = Game.Get().GetScenarioArea().GetWidth() * 0.5f;

			float panDif =  position.x / panStep;
			panDif = Mathf.Clamp( panDif, -1, 1);

			return panDif;
		}
	}
}
