/*
 * Builds two ready-made pulse animations for a player. Each one grows a rounded-square outline
 * outward while fading it, then hides it again. Init must run first: it sizes the quad and
 * prebuilds a subtle list and a strong list. Each list colors and shows the object, runs its
 * growth and fade in parallel, and then deactivates the object. The getters hand out these
 * prebuilt instances, so every caller shares the same action objects.
 */
using UnityEngine;
using lemon;
using lemon.flat;

namespace flatHeroes {
public class PlayerPulse:LemonObject {

	PlayerStats m_owner;
	public RoundedQuad c_roundedQuad;

	ActionList m_pulseActionSubtle;
	ActionList m_pulseAction;
	ExecuteAction m_pulseExecuteActionSubtle;
	ExecuteAction m_pulseExecuteAction;

	public void Init( PlayerStats player ){
		m_owner = player;

		//innerRoundQuad
		float outSize = 1f;
		// An inner size of 0.96 of the outer leaves a border 4% of the side wide, so the quad
		// draws as a thin outline instead of a filled square.
		float inSize = outSize * 0.96f;
		c_roundedQuad.outWidth = outSize;
		c_roundedQuad.outHeight = outSize;
		c_roundedQuad.inWidth = inSize;
		c_roundedQuad.inHeight = inSize;
		c_roundedQuad.outCornerRadius = StyleManager.Get().playerRoundness;
		c_roundedQuad.MakeInsideRadiusRelativeToOutside ();
		c_roundedQuad.Init ();
		c_roundedQuad.GetComponent<Renderer>().material.shader = ShaderUtils.transparentDiffuse;

		// Subtle pulse: 0.54 s, border 4% thick, grows to 1.6x. The strong pulse below is shorter
		// (0.4 s), thicker (12%) and grows to 2x.
		m_pulseActionSubtle = GeneratePulseAction (0.54f, 0.04f, 1.6f);
		m_pulseExecuteActionSubtle = new ExecuteAction(m_pulseActionSubtle);
		m_pulseAction = GeneratePulseAction (0.4f, 0.12f, 2f);
		m_pulseExecuteAction = new ExecuteAction(m_pulseAction);

		// Stays hidden until a pulse's SetUp step turns it on.
		gameObject.SetActive (false);
	}

	ActionList GeneratePulseAction( float time, float thickness, float pulseSizeFactor ){
		//innerRoundQuad
		float outScale = 1f;
		// Thickness 0.12 gives inScale 0.88. The outline then animates from inner 0.88 and outer 1
		// up to 2 on every edge, eased with OutQuad.
		float inScale = 1f -  thickness;
		float pulseScale = 1f * pulseSizeFactor;
		RoundedQuad.SizeInterpolation pulseAnim = c_roundedQuad.GenerateResizeInterpolation (
			inScale, inScale,
			outScale, outScale,
			pulseScale, pulseScale, pulseScale, pulseScale,
			time, 0f, Ease.OutQuad );
		pulseAnim.inCornersReference = RoundedQuad.SizeInterpolation.RadiusReference.OutWidth;
		pulseAnim.preserveCornerRadius = true;

		ActionParallelList growthAnim = new ActionParallelList();
		growthAnim.Add (pulseAnim);
		// Alpha reaches zero in 60% of the pulse time (0.24 s of 0.4 s), so the outline has faded
		// out before the growth ends.
		growthAnim.Add (new ColorAlphaObjectInterpolation (c_roundedQuad, 0f, time * 0.6f, Ease.InCubic));

		ActionList action = new ActionList ();

		// Order matters: SetUp colors and enables the object, the parallel growth and fade run,
		// and only then is the object switched off.
		action.Add (new DelegateAction (SetUp));
		action.Add (growthAnim);
		action.Add (new ActivateGameObject (gameObject, false));

		return action;
	}

	void SetUp(){
		// The color is read when each pulse starts, so color changes made after Init still show.
		c_roundedQuad.color = m_owner.GetColor ();
		gameObject.SetActive (true);
	}

	public Action PulseAction(){
		// Returns the subtle list, the same one that PulseSubtleExecuteAction wraps.
		return m_pulseActionSubtle;
	}

	public Action PulseExecuteAction(){
		return m_pulseExecuteAction;
	}

	public Action PulseSubtleExecuteAction(){
		return m_pulseExecuteActionSubtle;
	}

}

} //end namespace
