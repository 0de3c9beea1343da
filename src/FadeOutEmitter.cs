/*
 * Builds one action sequence that shows pairs of thin quads, slides each quad from the emitter's
 * origin towards outPointA or outPointB while stretching and fading it, and then hides them all.
 * The constructor creates 2 * numWaves quads under a new emitter GameObject. It queues three
 * parallel stages in order: show, delayed interpolations, and hide. OnStart copies color onto
 * every quad just before the sequence runs, so color can be set after construction.
 */
using UnityEngine;
using lemon;

/// <summary>
/// Genera v·rios rect‚ngulos a la vez que se keyframean desde un punto A hasta un punto B y se van desvineduyendo
/// </summary>
public class FadeOutEmitter : ActionList {

	public GameObject emitter;
	public Color color;

	[HideInInspector]
	public Quadrilateral[] emitterObjects;

	int m_numWaves;
	
	public FadeOutEmitter(int numWaves, Vector3 outPointA, Vector3 outPointB, float timeBetwenEmision, float time) {
		m_numWaves = numWaves;

		ActionParallelList showActions = new ActionParallelList();
		ActionParallelList interActions = new ActionParallelList();
		ActionParallelList hideActions = new ActionParallelList();

		emitterObjects = new Quadrilateral[numWaves*2];

		Vector3 startScale = new Vector3(0, 1, 1);
		Vector3 middleScale = new Vector3(0.4f, 1, 1);
		Vector3 endScale = new Vector3(0, 1.2f, 1);

		// This is the duration of each quad's motion: the total time spread over numWaves - 1
		// gaps, minus the emission gap. For example, time 2, numWaves 5 and timeBetwenEmision 0.1
		// give 2/4 - 0.1 = 0.4 s.
		float middleTime = time / (numWaves - 1) - timeBetwenEmision;

		Shader customDiffShader = Shader.Find("Transparent/Diffuse");
		emitter = new GameObject();
		emitter.transform.Reset();

		float offsetTime = 0;

		for (int i=0; i < numWaves*2; i=i+1) {
			Quadrilateral quad = Quadrilateral.GenerateGameObject();
			quad.vertices = new Vector3[]{
				new Vector3(-0.1f, 0.5f, 0),
				new Vector3(-0.1f, -0.5f, 0),
				new Vector3(0.1f, 0.5f, 0),
				new Vector3(0.1f, -0.5f, 0)
			};

			quad.gameObject.SetActive(false);
			quad.transform.parent = emitter.transform;
			quad.transform.localScale = startScale;
			quad.transform.localPosition = Vector3.zero;
			quad.GetComponent<Renderer>().material.shader = customDiffShader;

			showActions.Add(new ActivateGameObject(quad.gameObject, true));
			showActions.Add(new SetScaleAction(quad.transform, startScale));
			showActions.Add(new SetPositionAction(quad.transform, Vector3.zero, true));

			ActionParallelList inter = new ActionParallelList();

			inter.Add(new ScaleInterpolation(quad.transform, middleScale, middleTime * 0.1f, Ease.InQuad));
			ScaleInterpolation completeQuad = new ScaleInterpolation(quad.transform, endScale, middleTime, Ease.OutSin);
			completeQuad.useCurrentValueAsStart = true;
			inter.Add(new DelayedAction(completeQuad, middleTime * 0.15f));
			// Even indices go to outPointA and odd indices to outPointB, so each wave sends one
			// quad in each direction.
			inter.Add(new PositionInterpolation(quad.transform, (i % 2 == 0)? outPointA : outPointB, middleTime, Ease.OutSin));
			inter.Add(new DelayedAction(new Quadrilateral.ColorAlphaObjectInterpolation(quad, 0.0f, middleTime*0.3f, Ease.OutQuad), middleTime * 0.7f));

			interActions.Add(new DelayedAction(inter, offsetTime));

			hideActions.Add(new ActivateGameObject(quad.gameObject, false));

			emitterObjects[i] = quad;

			// offsetTime grows only after an odd index, so both quads of a wave start together,
			// and wave k starts k * timeBetwenEmision after the first.
			if (i % 2 == 1)
				offsetTime += timeBetwenEmision;

		}

		Add(showActions);
		Add(interActions);
		Add(hideActions);

		
	}

	/// <summary>
	/// Color is applied here and not in the constructor, so a value set after construction still
	/// reaches the quads.
	/// </summary>
	protected override void OnStart() {
		for (int i=0; i < m_numWaves*2; i=i+1) {
			emitterObjects[i].color = color;
		}

		base.OnStart();
	}
}
