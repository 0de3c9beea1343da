/*
 * Drives a rank reveal made of four small rounded squares laid out as a diamond and one large
 * square above them. Init builds the outlines and filled shapes, Reset puts them in their start
 * pose, and InitAnimations builds every action tree once from the positions Reset just set. Init
 * must therefore run before show or RankAnimation are used. RankAnimation chains the per-square
 * hit actions and, only when all four are earned, appends the merge into the big square. The merge
 * ends in a looping pulse that Reset stops.
 */
using UnityEngine;
using lemon.flat;
using lemon;
using flatHeroes;
using static flatHeroes.SoundLibrary;

public class ScoreRank : MonoBehaviour 
{

	/// <summary>
	/// Seconds for one square's hit; the hit spacing, merge timing and several fades are derived
	/// from it.
	/// </summary>
	public float hitTime = 0.4f;

	private SquareLines[] m_squareLines;
	private Shape[] m_squares;

	public ActionParallelList[] m_hitRank;

	/// <summary>
	/// Cleared and refilled by every RankAnimation call, so each call returns this same object.
	/// </summary>
	private ActionParallelList m_rankResult;

	/// <summary>
	/// The four-entry position tables require this to stay at four.
	/// </summary>
	private int m_numResults = 4;

	/// <summary>
	/// Distance of each small square from the centre in the start diamond (0.9) and after they draw
	/// together (0.7).
	/// </summary>
	private float squaresPositionOffset = 0.9f;
	private float squaresPositionOffsetTogether = 0.7f;
	private float squareLineThickness = 0.008f;

	private float m_togetherDelay = 0.6f;
	private SquareLines m_bigSquareLine;
	private Shape m_bigSquare;

	private float bigSquareLineThickness = 0.01f;
	private float bigSquareSize = 2;

	private float fourSquaresHeightOffset = 1.0f;

	private ActionParallelList m_show;
	private ActionParallelList m_fourSquaresAnimation;

	private ActionList m_bigSquarePulse;

	public ActionParallelList show { get { return m_show; } }
	
	// Use this for initialization
	public void Init()
	{
		m_squareLines = new SquareLines[m_numResults];
		m_squares = new Shape[m_numResults];

		m_hitRank = new ActionParallelList[m_numResults];



		SquareLines squareLineTemplate = Resources.Load("squareLines", typeof(SquareLines)) as SquareLines;


		
		// One unit contour with the style's corner roundness is shared by all five filled shapes;
		// their size comes from transform scale.
		QuadRoundedCornersContour qRCC = new QuadRoundedCornersContour();
		qRCC.width = 1.0f;
		qRCC.height = 1.0f;
		qRCC.cornerRadius = StyleManager.Get().playerRoundness;
		qRCC.numSegmentsPerCorner = 12;


		for (int i=0; i<m_numResults; ++i) {
			m_squareLines[i] = GameObject.Instantiate(squareLineTemplate) as SquareLines;
			m_squareLines[i].name = "scoreSquareLine" + i;
			m_squareLines[i].thickness = squareLineThickness;
			m_squareLines[i].Init();


			m_squares[i] = Shape.GenerateGameObject();
			
			m_squares[i].SetOutContour(qRCC);
			m_squares[i].name = "scoreSquare" + i;
		}





		m_bigSquareLine = GameObject.Instantiate(squareLineTemplate) as SquareLines;
		m_bigSquareLine.name = "bigSquareLine";
		m_bigSquareLine.thickness = bigSquareLineThickness;
		m_bigSquareLine.Init();				
		
		m_bigSquare = Shape.GenerateGameObject();
		m_bigSquare.SetOutContour(qRCC);
		m_bigSquare.name = "scoreBigSquare";

		// Reset must come before InitAnimations, which reads the merge targets from the positions
		// Reset sets.
		Reset();

		
		InitAnimations();
	}

	public void Reset()
	{
		// Left, top, right and bottom: with offset 0.9, slot 0 sits at (-0.9, 0) and slot 1 at (0,
		// 0.9).
		float[] xs = new float[]{-1,0,1,0};
		float[] ys = new float[]{0,1,0,-1};

		for (int i=0; i<m_numResults; ++i) {
			Vector3 pos = new Vector3(xs[i] * squaresPositionOffset, ys[i] * squaresPositionOffset, 0);

			m_squareLines[i].transform.parent = transform;
			m_squareLines[i].transform.localPosition = pos;
			m_squareLines[i].transform.localScale = Vector3.one;
			// Turns each outline 45 degrees about z so the rounded square is drawn as a diamond.
			m_squareLines[i].transform.localRotation = Quaternion.LookRotation(Vector3.forward, Vector3.up + Vector3.right);
			
			m_squares[i].transform.parent = transform;
			m_squares[i].transform.localPosition = pos;
			// Filled squares start at zero scale and appear only when their hit scales them up.
			m_squares[i].transform.localScale = Vector3.zero;
			m_squares[i].GetComponent<Renderer>().enabled = true;
		}

		m_bigSquareLine.transform.parent = transform;
		m_bigSquareLine.transform.localPosition = Vector3.up * fourSquaresHeightOffset;
		m_bigSquareLine.transform.localScale = Vector3.one * bigSquareSize;
		m_bigSquareLine.transform.localRotation = Quaternion.LookRotation(Vector3.forward, Vector3.up + Vector3.right);
		
		m_bigSquare.transform.parent = transform;
		m_bigSquare.transform.localPosition = Vector3.up * fourSquaresHeightOffset;
		m_bigSquare.transform.localScale = Vector3.one * bigSquareSize;
		m_bigSquare.transform.localRotation = Quaternion.LookRotation(Vector3.forward, Vector3.up + Vector3.right);
		m_bigSquare.GetComponent<Renderer>().enabled = false;

		// Null on the first call from Init, because the pulse is built afterwards.
		if (m_bigSquarePulse != null) {
			m_bigSquarePulse.Stop();
		}
	}

	void InitAnimations()
	{
		m_show = new ActionParallelList();

		m_rankResult = new ActionParallelList();

		m_fourSquaresAnimation = new ActionParallelList();

		m_bigSquarePulse = new ActionList();
		m_bigSquarePulse.SetLooped(true);


		// Outline Show actions start 0.1 s apart: 0, 0.1, 0.2 and 0.3 s.
		float delayAcc = 0.0f;
		float delayStep = 0.1f;

		float[] xs = new float[]{-1,0,1,0};
		float[] ys = new float[]{0,1,0,-1};

		ActionParallelList togetherAnimationList = new ActionParallelList();

		for (int i=0; i<m_numResults; ++i) {

			m_show.Add(new DelayedAction(m_squareLines[i].Show(), delayAcc));
			delayAcc += delayStep;

			m_hitRank[i] = new ActionParallelList();
			// Rotation is zeroed first, so a replayed hit always spins from 0 to 135 degrees while
			// the square grows to scale one.
			m_hitRank[i].Add(new SetRotationAction(m_squares[i].transform, Vector3.zero, true));
			m_hitRank[i].Add(new ScaleInterpolation(m_squares[i].transform, Vector3.one, hitTime, Ease.InSin));
			m_hitRank[i].Add(new RotationInterpolationEuler(m_squares[i].transform, Vector3.forward * 135, hitTime, Ease.InSin));
			
			ActionParallelList afterHit = new ActionParallelList();
			// Starts at 0.368 s, just before the 0.4 s grow ends: the outline doubles and fades,
			// active players' controllers vibrate and a sound plays.
			m_hitRank[i].Add(new DelayedAction(afterHit, hitTime * 0.92f));
			afterHit.Add(new ScaleInterpolation(m_squareLines[i].transform, Vector3.one * 2.0f, hitTime, Ease.OutCubic));
			afterHit.Add(new LemonObject.ColorAlphaObjectInterpolation(m_squareLines[i], 1, 0, hitTime, Ease.OutCubic));
			afterHit.Add(new VibrateAllActivePlayersController(lemon.VibrateRotor.Strong, 1.0f, 1.0f, 0.15f, Ease.Linear));

			// Picks the effect i places after MenuGood0 in enum order, giving each slot its own
			// sound.
			EffectList effect = (EffectList)((int)EffectList.MenuGood0 + i);
			afterHit.Add(new CallPlaySoundAction(effect));
						
			// Goal uses local position at init time, as set by Reset before InitAnimations runs.
			Vector3 goalPos = m_squares[i].transform.localPosition + Vector3.up * fourSquaresHeightOffset;
			// For slot 0 the goal is (-0.9, 1, 0); the square and its outline both rise there over
			// 0.3 s.
			m_fourSquaresAnimation.Add(new PositionInterpolation(m_squares[i].transform, goalPos, 0.3f, Ease.InQuad));
			m_fourSquaresAnimation.Add(new PositionInterpolation(m_squareLines[i].transform, goalPos, 0.3f, Ease.InQuad));

			// Slot 0 moves from (-0.9, 1) to (-0.7, 1); the moves are staggered by 0.05 s per
			// slot.
			Vector3 togetherPos = new Vector3(xs[i] * squaresPositionOffsetTogether, ys[i] * squaresPositionOffsetTogether, 0);
			Vector3 togetherPosOffset = togetherPos + Vector3.up * fourSquaresHeightOffset;
			ActionParallelList posRot = new ActionParallelList();
			posRot.Add(new PositionInterpolation(m_squares[i].transform, goalPos, togetherPosOffset, 0.3f, Ease.InBackSuperStrong));
				

			RotationInterpolationEuler rotationTogether = new RotationInterpolationEuler(m_squares[i].transform, Vector3.forward * (45 + 180), 0.2f, Ease.OutSin);
			// Starts from the current angle, 135 after the hit, and turns on to 225 degrees.
			rotationTogether.useCurrentValueAsStart = true;
			posRot.Add(rotationTogether);					



			togetherAnimationList.Add(new DelayedAction(posRot, (0.05f) * i));


		}

		m_show.Add(m_bigSquareLine.Show());

		ActionParallelList animationBigSquareLine = new ActionParallelList();
		animationBigSquareLine.Add(new ScaleInterpolation(m_bigSquareLine.transform, Vector3.one * bigSquareSize * 2.0f, hitTime, Ease.OutCubic));
		animationBigSquareLine.Add(new LemonObject.ColorAlphaObjectInterpolation(m_bigSquareLine, 1, 0, hitTime, Ease.OutCubic));


		ActionParallelList bigSquarePulseList = new ActionParallelList();
		// One pulse swells the big outline from 2 to 10 units and fades it over 1 s. Meanwhile the
		// big square pops to 1.05x and eases back, and a 1 s wait follows before the loop repeats.
		bigSquarePulseList.Add(new ScaleInterpolation(m_bigSquareLine.transform, Vector3.one * bigSquareSize * 5, 1, Ease.OutQuad));
		bigSquarePulseList.Add(new LemonObject.ColorAlphaObjectInterpolation(m_bigSquareLine, 1, 0, 1, Ease.OutSin));
		bigSquarePulseList.Add(new ScaleInterpolation(m_bigSquare.transform, Vector3.one * bigSquareSize, Vector3.one * bigSquareSize * 1.05f, 0.1f, Ease.Explosion));
		bigSquarePulseList.Add(new DelayedAction(new ScaleInterpolation(m_bigSquare.transform, Vector3.one * bigSquareSize * 1.05f, Vector3.one * bigSquareSize, 0.25f, Ease.OutSin), 0.07f));

		m_bigSquarePulse.Add(bigSquarePulseList);
		m_bigSquarePulse.Add(new WaitAction(1.0f));

		// The big outline bursts from 2 to 4 units 0.45 s after the squares start drawing
		// together.
		togetherAnimationList.Add(new DelayedAction(animationBigSquareLine, 0.45f));


		m_fourSquaresAnimation.Add(new DelayedAction(togetherAnimationList, m_togetherDelay));


		// At 1.0 s (0.6 + 0.4) the small squares are hidden and the big square is shown, with
		// vibration and a sound; the pulse begins at 1.5 s.
		float fourSquaresTimeOfEvents = m_togetherDelay + hitTime;
		
		for (int i=0; i<m_numResults; ++i) {
			m_fourSquaresAnimation.Add(new DelayedAction(new ActivateRenderer(m_squares[i].GetComponent<Renderer>(), false), fourSquaresTimeOfEvents));
		}

		m_fourSquaresAnimation.Add(new DelayedAction(new ActivateRenderer(m_bigSquare.GetComponent<Renderer>(), true), fourSquaresTimeOfEvents));
		m_fourSquaresAnimation.AddWithDelay(new VibrateAllActivePlayersController(VibrateRotor.Strong, 1.0f, 1.0f, 0.20f, Ease.Linear), fourSquaresTimeOfEvents);
		m_fourSquaresAnimation.AddWithDelay(new CallPlaySoundAction(EffectList.WorldLevelComplete5), fourSquaresTimeOfEvents);
		m_fourSquaresAnimation.Add(new DelayedAction(new ExecuteAction(m_bigSquarePulse), fourSquaresTimeOfEvents + 0.5f));

	}

	/// <summary>
	/// Hits are spaced 0.392 s apart and the fourth gets 0.2 s more, so rank 4 starts them at 0,
	/// 0.392, 0.784 and 1.376 s and the merge at 1.768 - 0.4 = 1.368 s. Rank 0 returns an empty
	/// list.
	/// </summary>
	public Action RankAnimation(uint rankLevel)
	{
		m_rankResult.Clear();

		// Ranks above four are clamped with a warning and play the full sequence.
		if (rankLevel > m_numResults) {
			Debug.LogWarning("Execeded maximum rank");
			rankLevel = (uint)m_numResults;
		}

		float delay = 0.0f;
		for (int i=0; i<rankLevel; ++i) {
			if (i == m_numResults - 1) {
				delay += 0.2f;
			}
			m_rankResult.Add(new DelayedAction(m_hitRank[i], delay));
			delay += 0.98f * hitTime;
		}

		if (rankLevel == m_numResults) {
			m_rankResult.Add(new DelayedAction(m_fourSquaresAnimation, delay - hitTime));
		}

		return m_rankResult;
	}

	/// <summary>
	/// Applies one colour to every outline and shape, then makes the fourth small outline and the
	/// big outline fully transparent.
	/// </summary>
	public void SetColor(Color color)
	{
		for (int i=0; i<m_numResults; ++i) {
			m_squareLines[i].SetColor(color);
			m_squares[i].GetComponent<Renderer>().material.color = color;
		}

		m_squareLines[3].SetAlpha(0);

		m_bigSquareLine.SetColor(color);
		m_bigSquareLine.SetAlpha(0);
		m_bigSquare.GetComponent<Renderer>().material.color = color;
	}

}
