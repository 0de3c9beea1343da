/*
 * Animates a particle shape that can be shown, turned into a separate elastic circle object, or
 * expanded into a bubble. Init builds the contours and three action sequences. The show sequence
 * goes into the inherited m_show list: it scales the shape in from zero and then blends and
 * unrotates the inner part. The convert sequence ends by hiding this renderer and enabling
 * circleElastic. The bubble sequence stops the other two before rescaling. OnEnable puts the
 * contours back into their pre-show state so the object can be shown again.
 */
using UnityEngine;
using lemon;
using lemon.flat;

public class GettingAwesomeParticle : Shape {

	/// <summary>
	/// Must be assigned before Init or OnEnable runs, since both dereference it; it stays inactive
	/// until SwapForElastic enables it.
	/// </summary>
	public CircleElastic circleElastic;

	private ActionList m_convertToElastic;
	private ActionParallelList m_bubbleIt;

	private CircleContour m_circleContour;
	private CircleContour m_circleContourInA;

	/// <summary>
	/// Must run before ConvertToElasticAction or BubbleItAction is used; until then both return
	/// null.
	/// </summary>
	public void Init(){
		
		CrossContour triangleInterior = new CrossContour();
		triangleInterior.thickness = 0.24f;

		m_circleContourInA = new CircleContour();
		m_circleContourInA.transform.localScale = Vector3.zero;
		m_circleContourInA.transform.Rotate(Vector3.forward * 45);

		CircleContour circontInB = new CircleContour();
		circontInB.transform.localScale = Vector3.zero;
		circontInB.transform.Rotate(Vector3.forward * 45);

		m_circleContour = new CircleContour();
		m_circleContour.numSegments = 16;
		m_circleContour.transform.Rotate(Vector3.forward * 45);
		m_circleContour.transform.localScale = Vector3.one * 0.55f;


		SetOutContour(m_circleContour);
		SetOutContourB(triangleInterior);
		SetInContours(m_circleContourInA,circontInB);
		trianglesMode = TrianglesMode.Strip;

		transform.localScale = Vector3.zero;

		Vector3 finalScale = Vector3.one * 0.18f;
		float showDuration = 0.8f;
		// With showDuration 0.8 the scale-in takes 0.48 s and the rotation 0.32 s; the blend in
		// showInternalPart takes 0.32 × 0.8 = 0.256 s.
		float circleOutDuration = showDuration * 0.6f;
		float barsInDuration = showDuration * 0.4f;

		ActionParallelList showInternalPart = new ActionParallelList();
		showInternalPart.Add(new SetScaleAction(m_circleContour.transform,m_circleContour.transform.localScale));
		showInternalPart.Add(new SetScaleAction(m_circleContourInA.transform,Vector3.zero));
		showInternalPart.Add(GenerateBlendInterpolation(0.0001f,1,barsInDuration*0.8f,Ease.OutQuad));
		showInternalPart.Add(new RotationInterpolation(transform,Vector3.back * 90,Vector3.zero,barsInDuration,Ease.OutQuad));

		ActionList show = new ActionList();
		show.Add(new ScaleInterpolation(transform,Vector3.zero,finalScale,circleOutDuration,Ease.OutBack));
		show.Add(showInternalPart);


		m_show.Add(show);

		// The elastic circle is given the same 0.18 scale that the show sequence ends on, so
		// swapping one object for the other keeps the visible size.
		circleElastic.headRadiousIn = 0;
		circleElastic.tailRadiousIn = 0;
		circleElastic.tailRadiousOut = 0.85f;
		circleElastic.Init();
		circleElastic.transform.localScale = Vector3.one * 0.18f;
		circleElastic.tailRefenrece.followFactor = 10;
		circleElastic.gameObject.SetActive(false);
		

		float elasticConversionDuration = 0.08f;

		m_convertToElastic = new ActionList();
		// The outer contour is set to the elastic circle's scale before the short 0.08 s blend,
		// and only then is the swap made.
		m_convertToElastic.Add(new SetScaleAction(m_circleContour.transform,circleElastic.transform.localScale));
		m_convertToElastic.Add(GenerateBlendInterpolation(0.0001f,elasticConversionDuration,Ease.OutQuad));
		m_convertToElastic.Add(new DelegateAction(() => this.SwapForElastic()));

		float bubbleDuration = 0.4f;
		m_bubbleIt = new ActionParallelList();
		// Stopping the convert and show sequences first keeps them from writing scale and blend
		// while the bubble sequence sets its own values.
		m_bubbleIt.Add(new StopAction(m_convertToElastic));
		m_bubbleIt.Add(new StopAction(m_show));
		m_bubbleIt.Add(new SetScaleAction(m_circleContour.transform,Vector3.one * 1.6f));
		m_bubbleIt.Add(new SetRotationAction(m_circleContour.transform,Quaternion.identity,true));
		m_bubbleIt.Add(new SetScaleAction(m_circleContourInA.transform,Vector3.one * 1.6f));
		m_bubbleIt.Add(new SetRotationAction(m_circleContourInA.transform,Quaternion.identity,true));
		m_bubbleIt.Add(GenerateBlendInterpolation(0.0001f,bubbleDuration,Ease.OutCubic));
	}

	public Action ConvertToElasticAction(){
		return m_convertToElastic;
	}

	public Action BubbleItAction(){
		return m_bubbleIt;
	}

	/// <summary>
	/// The contour fields are set only in Init, so they are null-checked here for an enable that
	/// happens before Init.
	/// </summary>
	void OnEnable() {
		transform.localScale = Vector3.zero;
		GetComponent<Renderer>().enabled = true;
		blend = 0.0001f;
		circleElastic.gameObject.SetActive(false);

		if(m_circleContour != null){
			m_circleContour.transform.localScale = Vector3.one*0.55f;
			m_circleContour.transform.Rotate(Vector3.forward * 45);
			m_circleContour.SetNeedToUpdate(true);
		}

		if(m_circleContourInA != null){
			m_circleContourInA.transform.localScale = Vector3.zero;
			m_circleContourInA.transform.Rotate(Vector3.forward * 45);
			m_circleContourInA.SetNeedToUpdate(true);
		}

	}

	override public void SetColor(Color color){
		base.SetColor(color);
		// The color is also forwarded to the elastic circle so it matches the shape it replaces.
		circleElastic.color = color;


	}

	/// <summary>
	/// Called as the last step of m_convertToElastic; OnEnable undoes it by re-enabling the
	/// renderer and deactivating circleElastic.
	/// </summary>
	private void SwapForElastic(){
		GetComponent<Renderer>().enabled = false;
		circleElastic.gameObject.SetActive(true);
		circleElastic.tailRefenrece.Reset();
	}
}
