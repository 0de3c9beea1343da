/*
 * Builds an animated icon from four textured quads (mane, face, nose and hat) parented under this
 * object and scripted to pop in through the inherited m_show list. GenerateGameObject creates the
 * host object. Init builds the quads at zero scale and then calls UpdateAnimations, which rebuilds
 * m_show from the current tuning fields. Show hands that list to the caller, so the quads stay
 * invisible until it is played. Init must run before UpdateAnimations, because UpdateAnimations
 * reads the quad fields that Init fills.
 */
using UnityEngine;
using lemon;
using flatHeroes;

public class RalneVioIcon : LemonObject
{
	private GameObject m_face;
	private GameObject m_mane;
	private GameObject m_nose;
	private GameObject m_hat;

	public float bubbleSize = 0.4f;
	public float animationTime = 0.6f;
	public float maneScale = 0.917968750f;
	public float hatScale = 1.01f;
	
	public RalneVioIcon ()
	{
	}

	/// <summary>
	/// Adds the component to a fresh GameObject and runs Init, so the returned icon already has its
	/// quads and its show animation.
	/// </summary>
	public static RalneVioIcon GenerateGameObject()
	{
		GameObject go = new GameObject ();
		
		RalneVioIcon iri = go.AddComponent<RalneVioIcon> ();
		
		iri.Init ();
		
		return iri;
	}

	public void Init()
	{
		name = "RalneVioIcon";

		// Every quad starts at zero scale, so nothing is visible until the scale interpolations in
		// m_show grow it from that value.
		m_mane = GameObject.CreatePrimitive(PrimitiveType.Quad);
		m_mane.GetComponent<Renderer>().material = new Material(ShaderUtils.diffuse);
		m_mane.GetComponent<Renderer>().material.mainTexture = Resources.Load("ralneVio/roarMane", typeof(Texture2D)) as Texture2D;
		m_mane.name = "mane";
		m_mane.transform.parent = transform;
		m_mane.transform.localScale = Vector3.zero;
		m_mane.transform.localPosition = Vector3.zero;
		
		m_face = GameObject.CreatePrimitive(PrimitiveType.Quad);
		m_face.GetComponent<Renderer>().material = new Material(ShaderUtils.transparentDiffuse);
		m_face.GetComponent<Renderer>().material.SetTexture("_MainTex", Resources.Load("ralneVio/roarFace", typeof(Texture2D)) as Texture2D);
		m_face.GetComponent<Renderer>().material.color = Color.white;
		m_face.name = "face";
		m_face.transform.parent = transform;
		m_face.transform.localScale = Vector3.zero;
		// Z offsets step by 0.001 (mane 0, face -0.001, nose -0.002, hat -0.003), so the
		// overlapping quads never share a depth and keep a fixed stacking order.
		m_face.transform.localPosition = -Vector3.forward*0.001f;
		
		m_nose = GameObject.CreatePrimitive(PrimitiveType.Quad);
		m_nose.GetComponent<Renderer>().material = new Material(ShaderUtils.transparentDiffuse);
		m_nose.GetComponent<Renderer>().material.SetTexture("_MainTex", Resources.Load("ralneVio/roarNose", typeof(Texture2D)) as Texture2D);
		m_nose.GetComponent<Renderer>().material.color = Color.white;
		m_nose.name = "nose";
		m_nose.transform.parent = transform;
		m_nose.transform.localScale = Vector3.zero;
		m_nose.transform.localPosition = -Vector3.forward*0.002f;
		
		m_hat = GameObject.CreatePrimitive(PrimitiveType.Quad);
		m_hat.GetComponent<Renderer>().material = new Material(ShaderUtils.transparentDiffuse);
		m_hat.GetComponent<Renderer>().material.SetTexture("_MainTex", Resources.Load("ralneVio/roarHat", typeof(Texture2D)) as Texture2D);
		m_hat.GetComponent<Renderer>().material.color = Color.white;
		m_hat.name = "hat";
		m_hat.transform.parent = transform;
		m_hat.transform.localScale = Vector3.zero;
		// The hat starts 0.5 above the centre; hatPositioning later moves it down to (0, 0,
		// -0.003).
		m_hat.transform.localPosition = Vector3.up*0.5f-Vector3.forward*0.003f;

		UpdateAnimations ();
	}
	
	/// <summary>
	/// Reads maneScale, hatScale and animationTime at call time, so after changing them this must
	/// be called again for the show to use the new values.
	/// </summary>
	public void UpdateAnimations()
	{
		// Clearing first means a repeated call replaces the queued actions instead of appending a
		// second copy.
		m_show.Clear ();
		
		// With useCurrentValueAsStart the mane scales from its present scale (zero after Init) to
		// maneScale; with the defaults that is 0.918 over 0.48 s.
		ScaleInterpolation maneScaling = new ScaleInterpolation(m_mane.transform, 1f*maneScale, animationTime*0.8f, Ease.InOutBackStrong);
		maneScaling.useCurrentValueAsStart = true;

		ActionList maneRotation = new ActionList();
		for (int i=0; i<6; ++i)
		{
			// i % 2 is an int, so x is -0.1 for even i and +0.1 for odd i: the six rotations rock
			// the mane left and right around straight up.
			Vector3 dir = new Vector3(0.2f*((i % 2) - 0.5f),1f,0f);
			// Durations grow with i, from 0 at i=0 to 0.15*5/7 ≈ 0.107 s at i=5.
			RotationInterpolation ri = new RotationInterpolation(m_mane.transform, Quaternion.LookRotation(Vector3.forward, dir.normalized), 0.15f*i/7f, Ease.InSin);
			ri.useCurrentValueAsStart = true;
			maneRotation.Add(ri);
		}
		// A closing 0.2 s rotation returns the mane to identity after the rocking.
		RotationInterpolation rif = new RotationInterpolation(m_mane.transform, Quaternion.identity, 0.2f, Ease.InSin);
		rif.useCurrentValueAsStart = true;
		maneRotation.Add(rif);

		ScaleInterpolation faceScaling = new ScaleInterpolation(m_face.transform, 1f, animationTime, Ease.OutBackLight);
		faceScaling.useCurrentValueAsStart = true;

		ScaleInterpolation noseScaling = new ScaleInterpolation(m_nose.transform, 1f, animationTime, Ease.OutBackStrong);
		noseScaling.useCurrentValueAsStart = true;

		// The hat grows over half of animationTime (0.3 s by default) and, in a separate action
		// delayed by 0.8, slides down from its raised start.
		ScaleInterpolation hatScaling = new ScaleInterpolation(m_hat.transform, 1f*hatScale, animationTime*0.5f, Ease.OutBack);
		hatScaling.useCurrentValueAsStart = true;
		PositionInterpolation hatPositioning = new PositionInterpolation(m_hat.transform, -Vector3.forward*0.003f, animationTime*0.5f, Ease.InCubic);
		hatPositioning.useCurrentValueAsStart = true;

		// The sound action is added without a DelayedAction wrapper, unlike everything after the
		// mane scaling.
		m_show.Add(new SoundLibrary.PlaySoundAction(SoundLibrary.EffectList.RalneVioIcon));
		m_show.Add(maneScaling);
		m_show.Add(new DelayedAction(maneRotation, 0.2f));
		m_show.Add(new DelayedAction(faceScaling, 0.2f));
		m_show.Add(new DelayedAction(noseScaling, 0.2f));
		m_show.Add(new DelayedAction(hatScaling, 0.5f));
		m_show.Add(new DelayedAction(hatPositioning, 0.8f));
	}
	
	public override Action Show()
	{
		return m_show;
	}
}
