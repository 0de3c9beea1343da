/*
 * Secondary charge visual tied to its owner's main Charge indicator. Init hides it at zero scale
 * in the special colour and prepares scale and rotation interpolations that Throw retargets.
 */
using UnityEngine;
using lemon;

namespace flatHeroes {
	public class ChargeSupport : MonoBehaviour {
		public string chargeInput = "ChargeP1";
		public bool keyBoardControlled;
		public float growSpeed = 0.4f;
		public float allowChargeDecreaseStep = 2;
		public float allowChargeIncreaseStep = 2;
		public float decreaseStep;
		public float lockedMovementTime = 0.500f;
		PlayerStats m_owner;
		Charge m_mainCharge;

		ScaleInterpolation m_scaleInterpolation;
		RotationInterpolation m_rotateInterpolation;

		public void Init(PlayerStats player) {
			m_owner = player;
			transform.localPosition = new Vector3(0,0,-0.01f);
			transform.localScale = Vector3.zero;
			m_mainCharge = m_owner.GetComponentInChildren(typeof(Charge)) as Charge;
			GetComponent<Renderer>().material.color = StyleManager.Get().GetSpecialColor();

			m_scaleInterpolation = new ScaleInterpolation(transform, Vector3.one, 0.5f, Ease.InCirc);
			m_rotateInterpolation = new RotationInterpolation(transform, Vector3.one, 0.5f, Ease.InCirc);
		}

		/// <summary>
		/// Animates from the main indicator's current scale and rotation to unit scale and zero
		/// rotation, over half the main indicator's x scale: 1.5 s from the idle scale of 3.
		/// </summary>
		void Throw() {
			float duration = m_mainCharge.transform.localScale.x * 0.5f;

			m_scaleInterpolation.Set(m_mainCharge.transform.localScale, Vector3.one, duration, Ease.InCirc);
			m_rotateInterpolation.Set(m_mainCharge.transform.localRotation.eulerAngles, Vector3.zero, duration, Ease.InCirc);
			m_scaleInterpolation.Start();
			m_rotateInterpolation.Start();
		}

		public void Freeze() {

		}

		public void UnFreeze() {
			
		}

		void Update() {

			
		}
	}
}
