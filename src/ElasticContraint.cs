/*
 * Moves this object toward a reference Transform every frame, using the follow style picked by
 * mode: a plain lerp, the same lerp with an inertia counter, a steered step whose speed builds
 * with distance, or a spring force on a Rigidbody. Reset snaps the object onto the reference.
 */
using UnityEngine;

public class ElasticContraint : MonoBehaviour 
{
	public enum Mode{
		Lerp,
		LerpIncercia,
		DirectionIncercia,
		Velocity
	}

	public Transform reference;
	public Mode mode = Mode.LerpIncercia;
	public float followFactor = 8.0f;
	public float intertiaFactor = 2.0f;

	float m_followIntertia = 0.0f;

	Vector3 m_previousTargetPosition;

	Vector3 m_directionMovement;

	void Update () {
		Vector3 diff = reference.position - transform.position;
		switch(mode){
		case Mode.Lerp:
			// Covers the fraction Time.deltaTime * followFactor of the gap each frame; at 60 fps
			// and factor 8 that is about 0.13.
			transform.position = Vector3.Lerp (transform.position, reference.position, Time.deltaTime * followFactor);
			break;

		case Mode.LerpIncercia:
			m_followIntertia += Time.deltaTime * followFactor;
			transform.position = Vector3.Lerp (transform.position, reference.position, Time.deltaTime * followFactor);
			m_followIntertia -= Mathf.Max (intertiaFactor * Time.deltaTime, m_followIntertia);
			break;

		case Mode.DirectionIncercia:
			// Inertia grows with the fourth power of the distance, so doubling the gap gives 16
			// times the push.
			m_followIntertia += Time.deltaTime * followFactor * diff.sqrMagnitude * diff.sqrMagnitude;
			Vector3 refDirection = diff.normalized;
			m_directionMovement += refDirection * 0.7f;
			m_directionMovement.Normalize ();
			// Min keeps the decay from taking inertia below zero.
			m_followIntertia -= Mathf.Min (intertiaFactor * Time.deltaTime, m_followIntertia);
			Vector3 distance = m_directionMovement * Time.deltaTime * m_followIntertia;
			transform.position += distance;
			// Compares the step with the gap before it; a longer step would overshoot, so the
			// object lands on the target instead.
			if (distance.sqrMagnitude > diff.sqrMagnitude) {
				transform.position = reference.position;
				m_followIntertia = 0.0f;
			}
			break;

		case Mode.Velocity:
			Vector3 accForce = diff * followFactor;
			// Needs a Rigidbody on this object.
			GetComponent<Rigidbody> ().velocity += accForce * Time.deltaTime;
			break;
		}
	}
		
	public void Reset() {
		if (GetComponent<Rigidbody> () != null) {
			GetComponent<Rigidbody> ().velocity = Vector3.zero;
		}
		m_directionMovement = Vector3.zero;
		transform.position = reference.position;
	}
}
