/*
 * A single square outline that grows and fades as a pulse around the scenario. Init instantiates
 * the "squareLines" resource as a child, shows it and resets it. GeneratePulseAnimation builds,
 * but does not run, a parallel scale-up and alpha fade; Reset shrinks it back for reuse. Init must
 * come first.
 */
using UnityEngine;
using lemon;
using lemon.flat;

namespace flatHeroes
{
	public class ScenarioPulse : MonoBehaviour 
	{
		private SquareLines m_squareLines;
		private float m_thickness = 0.01f;

		public void Init()
		{
			SquareLines prefab = Resources.Load ("squareLines", typeof(SquareLines)) as SquareLines;
			m_squareLines = SquareLines.Instantiate (prefab);
			m_squareLines.name = "scenarioPulse";
			m_squareLines.thickness = m_thickness;
			m_squareLines.generateTime = 0f;
			m_squareLines.transform.parent = this.transform;
			m_squareLines.Init();
			m_squareLines.Show().Execute();
			Reset ();
		}

		public void Reset()
		{
			// A near-zero scale keeps the outline practically invisible until the pulse sets its
			// scale.
			m_squareLines.transform.localScale = Vector3.one*0.01f;
			m_squareLines.transform.localPosition = Vector3.zero;
			m_squareLines.transform.localRotation = Quaternion.identity;
		}

		public Action GeneratePulseAnimation(float scenarioSize, float thickness)
		{
			// The argument multiplies the base thickness: 2 gives 0.02.
			m_squareLines.thickness = m_thickness * thickness;
			m_squareLines.color = StyleManager.Get().GetSpecialColor();
			float start = scenarioSize;
			float time = 0.8f;
			ActionParallelList allPulse = new ActionParallelList();
			// For scenarioSize 10 the outline grows from 10 to 15 over 0.8 s.
			allPulse.Add (new ScaleInterpolation (m_squareLines.transform, Vector3.one*start, Vector3.one*start*1.5f, time, Ease.OutSin));
			// Over the same 0.8 s, alpha drops from 0.2 to 0, so the pulse is gone when it reaches
			// 1.5 times the size.
			allPulse.Add (new LemonObject.ColorAlphaObjectInterpolation(m_squareLines, 0.2f, 0f, time, Ease.OutSin));
			return allPulse;
		}
	}
}
