/*
 * Adds rocket thrust to a player's rigidbody. While the rocket is active and not frozen, every
 * Update adds an upward impulse relative to the body's rotation, and a thin quad under the player
 * is shown. The public activate flag is compared with the internal state each frame; a change
 * calls Ingnit or Stop. Those two methods call AllowVerticalControl on the owner only when the
 * state actually flips. Init must run before the first Update.
 */
using UnityEngine;
using lemon;
using lemon.flat;

namespace flatHeroes {
public class PlayerRocket:MonoBehaviour {

	public float forceStrenght = 0.2f;
	public bool activate = false;

	PlayerStats m_owner;
	bool m_frozen = false;
	bool m_active = false;
	GameObject m_quad;
	Rigidbody m_rigidbody;



	public void Init( PlayerStats player ){
		m_owner = player;
		m_quad = GameObject.CreatePrimitive (PrimitiveType.Quad);
		// Removing the collider leaves the quad purely visual.
		GameObject.Destroy (m_quad.GetComponent<Collider> ());
		m_quad.transform.SetParent (transform, false);
		m_quad.transform.ResetLocal ();
		m_quad.transform.localScale = new Vector3 (0.8f, 0.16f, 1f);
		// y = -0.5 - 0.08 = -0.58, which puts the quad's top edge at -0.5, just under a unit-sized
		// body.
		m_quad.transform.localPosition = new Vector3 (0f, -0.5f - m_quad.transform.localScale.y*0.5f, 0f);
		m_rigidbody = GetComponent<Rigidbody> ();
		m_quad.SetActive (false);
		Reset ();
	}

	void Reset(){
		Stop ();
	}

	void Update(){
		if (activate != m_active) {
			if (activate) {
				Ingnit ();
			} else {
				Stop ();
			}
		}

		if (m_active && !m_frozen) {
			// One impulse per frame, so the total thrust over time grows with the frame rate.
			m_rigidbody.AddRelativeForce (Vector3.up * forceStrenght, ForceMode.Impulse );
		}
	}

	public void Ingnit(){
		// The guard keeps AllowVerticalControl(true) from being called again while the rocket is
		// already running.
		if (!m_active) {
			m_owner.AllowVerticalControl (true);
		}
		m_quad.SetActive (true);
		m_active = true;
	}

	public void Stop(){
		if (m_active) {
			m_owner.AllowVerticalControl (false);
		}
		m_quad.SetActive (false);
		m_active = false;
	}

	public void Restart(){
		Reset ();
	}

	public void Freeze(){
		m_frozen = true;
	}

	public void UnFreeze(){
		m_frozen = false;
	}

	public void OnPaletteChange(){
		ApplyPalette (StyleManager.currentPalette);
	}

	public void ApplyPalette( Palette palette ){
		m_quad.GetComponent<Renderer>().material.color = palette.players [m_owner.GetPlayerIndex()];
	}
		

}

} //end namespace
