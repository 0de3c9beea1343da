/*
 * Draws a pizza icon as child objects: a ring border, pepperoni disks and four slice lines.
 * GenerateGameObject only adds the component, so callers set the public fields and then call Init,
 * which builds every part and appends its animation to m_show. The show sweeps the ring closed and
 * then pops each pepperoni in after its own random delay. The slice lines are built collapsed and
 * are animated only by the separate action that GetSliceAction returns. SetColor applies one color
 * to the border, the pepperoni and the lines, and needs Init to have run first.
 */
using UnityEngine;
using System.Collections.Generic;

namespace lemon.flat
{
	public class PizzaIcon : LemonObject
	{
		public float borderThickNess = 0.06f;
		public int numPeperonniRows = 4;
		public float minPeperoniRadious = 0.04f;
		public float maxPeperoniRadious = 0.1f;
		/// <summary>
		/// When false, Init uses its fixed layout of 22 slices instead of generated rows.
		/// </summary>
		public bool generateRandomPeporni = false;
		
		private Circle m_border;
		private List<Circle> m_pepperoniSlides;
		private List<PivotedObject> m_slidesLines;
		
		private ActionList m_sliceAction;
		
		public static PizzaIcon GenerateGameObject()
		{
			GameObject newGameObject = new GameObject("Pizza Icon");
			Object.Destroy(newGameObject.GetComponent<Collider>());
			PizzaIcon slicer = newGameObject.AddComponent<PizzaIcon>();
			
			return slicer;
		}
		
		public void Init()
		{
			m_border = Circle.GenerateGameObject();
			m_border.name = "border";
			m_border.outRadius = MathUtils.unitRadius;
			// The ring is borderThickNess wide inside the unit radius, so with 0.06 its inner edge
			// is at unitRadius - 0.06.
			m_border.inRadius = (MathUtils.unitRadius - borderThickNess);
			m_border.numSegments = 256;
			m_border.space = MathUtils.twoPIf;
			m_border.transform.SetParentAndReset(transform);
			m_border.Init();
			
			// The show opens by growing the ring's angular span from 0 up to the full 2π set
			// above, over 0.4 s.
			Circle.SpaceInterpolation slicerShow = new Circle.SpaceInterpolation(m_border, 0f, 0.4f, Ease.OutCirc);
			m_show.Add(slicerShow);
			
			//pepperoni slide
			m_pepperoniSlides = new List<Circle>();
			// Every pepperoni delay is drawn from 0 to 0.8 s, so all slices start within that
			// window.
			float totalDelay = 0.8f;
			
			if(generateRandomPeporni)
			{
				float rowRadious = 0f;
				//spacing between rows
				float rowRadiousIncrement = 1f / numPeperonniRows; 
				
				//define the circle
				float circumference = 0.5f;
				
				// Rows step outward by 1 / numPeperonniRows, which is 0.25 for 4 rows, starting at
				// radius 0.
				for(int row = 0; row < numPeperonniRows; ++row)
				{
					// The count per row is the row circumference divided by 0.5, truncated. Radius
					// 0 gives 0, so that row is skipped; 0.25 gives 3, 0.5 gives 6 and 0.75 gives
					// 9, so four rows hold 18 slices.
					int numPepperonisOnRow = (int)(MathUtils.twoPIf * rowRadious / circumference);
					float angleIncrement = MathUtils.twoPIf / numPepperonisOnRow;
					float currentAngle = 0f;
					
					for(int peporni = 0; peporni < numPepperonisOnRow; ++peporni)
					{
						//random radious
						float curPeporniRadious = Random.Range(minPeperoniRadious, maxPeperoniRadious);
						// This is zero whenever the radius is below 0.5, which holds for every
						// value in the default 0.04 to 0.1 range; the radial offset below then
						// adds nothing and each slice sits exactly on its row.
						float curPeporniMaxRadious = Mathf.Max(0f, curPeporniRadious - circumference);
						
						float curPeporniCurcleRadious = rowRadious + Random.Range(0,curPeporniMaxRadious);
						// Each slice lands at a random angle inside its own angular slot, so
						// slices on a row keep their order around the circle.
						float curPeporniAngle = currentAngle + Random.Range(0f,angleIncrement);
						
						// Sine gives x and cosine gives y, so angle 0 points up and angles grow
						// clockwise.
						Vector3 curPeporniPos = new Vector3(Mathf.Sin(curPeporniAngle) * curPeporniCurcleRadious, Mathf.Cos(curPeporniAngle) * curPeporniCurcleRadious,0f);
						
						currentAngle += angleIncrement;
						
						//Random appear
						float delay = Random.Range(0, totalDelay);

						GeneratePeperoniSlide(curPeporniPos, curPeporniRadious, delay);
					}
		
					rowRadious += rowRadiousIncrement;
				}
			}
			else
			{
				// In the fixed layout each call gives a local position, a disk radius and a random
				// start delay.
				GeneratePeperoniSlide(new Vector3(0.2280000f,0.6920000f,0f), 0.09354993f, Random.Range(0, totalDelay));
				GeneratePeperoniSlide(new Vector3(0.3120000f,0.4500000f,0f), 0.04764206f, Random.Range(0, totalDelay));
				GeneratePeperoniSlide(new Vector3(0.1010000f,0.3020000f,0f), 0.06552703f, Random.Range(0, totalDelay));
				GeneratePeperoniSlide(new Vector3(0.6580000f,0.3880000f,0f), 0.08825064f, Random.Range(0, totalDelay));
				GeneratePeperoniSlide(new Vector3(0.4860000f,0.1470000f,0f), 0.07939553f, Random.Range(0, totalDelay));
				GeneratePeperoniSlide(new Vector3(0.2260000f,0.1000000f,0f), 0.04202776f, Random.Range(0, totalDelay));
				GeneratePeperoniSlide(new Vector3(0.7030000f,-0.2260000f,0f), 0.04400494f, Random.Range(0, totalDelay));
				GeneratePeperoniSlide(new Vector3(0.5260000f,-0.3670000f,0f), 0.06574755f, Random.Range(0, totalDelay));
				GeneratePeperoniSlide(new Vector3(0.4030000f,-0.0890000f,0f), 0.09253911f, Random.Range(0, totalDelay));
				GeneratePeperoniSlide(new Vector3(0.3730000f,-0.6660000f,0f), 0.05822522f, Random.Range(0, totalDelay));
				GeneratePeperoniSlide(new Vector3(0.2178995f,-0.4500220f,0f), 0.09253911f, Random.Range(0, totalDelay));
				GeneratePeperoniSlide(new Vector3(-0.1080000f,-0.3800000f,0f), 0.05764206f, Random.Range(0, totalDelay));
				GeneratePeperoniSlide(new Vector3(-0.2780000f,-0.5130000f,0f), 0.04764206f, Random.Range(0, totalDelay));
				GeneratePeperoniSlide(new Vector3(-0.1340000f,-0.7540000f,0f), 0.08545247f, Random.Range(0, totalDelay));
				GeneratePeperoniSlide(new Vector3(-0.7207102f,-0.2075497f,0f), 0.08383264f, Random.Range(0, totalDelay));
				GeneratePeperoniSlide(new Vector3(-0.4580000f,-0.2690000f,0f), 0.09253911f, Random.Range(0, totalDelay));
				GeneratePeperoniSlide(new Vector3(-0.2258058f,-0.1072928f,0f), 0.06969255f, Random.Range(0, totalDelay));
				GeneratePeperoniSlide(new Vector3(-0.6540000f,0.4400000f,0f), 0.06523475f, Random.Range(0, totalDelay));
				GeneratePeperoniSlide(new Vector3(-0.4671720f,0.1781863f,0f), 0.07495514f, Random.Range(0, totalDelay));
				GeneratePeperoniSlide(new Vector3(-0.3630000f,0.6520000f,0f), 0.09558002f, Random.Range(0, totalDelay));
				GeneratePeperoniSlide(new Vector3(-0.2120000f,0.3640000f,0f), 0.08219028f, Random.Range(0, totalDelay));
				GeneratePeperoniSlide(new Vector3(-0.09552389f,0.7438920f,0f), 0.04385515f, Random.Range(0, totalDelay));
			}
			
			//slices
			float sliceThickNess = 0.015f;
			Ease sliceEase = Ease.InQuad;
			// The lines start with zero Y scale, so they are invisible until the slice action
			// grows them.
			Vector3 lineScale = new Vector3(1f,0f,1f);
			
			//slices
			m_slidesLines = new List<PivotedObject>();
			
			//left
			PivotedObject lineLeft = PivotedObject.GenerateGameObjectQuad(new Vector3(sliceThickNess, 1f, 1f), new Vector3(0f, 0.5f, 0f));
			lineLeft.transform.SetParentAndReset(transform);
			// This line is placed at the bottom of the ring, (0, -unitRadius), with no rotation.
			lineLeft.transform.localPosition = new Vector3(0f,-MathUtils.unitRadius,0f);
			lineLeft.transform.localScale = lineScale;
			m_slidesLines.Add(lineLeft);
			
			//right
			PivotedObject lineRight = PivotedObject.GenerateGameObjectQuad(new Vector3(sliceThickNess, 1f, 1f), new Vector3(0f, 0.5f, 0f));
			lineRight.transform.SetParentAndReset(transform);
			lineRight.transform.localPosition = new Vector3(MathUtils.unitRadius,0f,0f);
			// Starts at the ring's right edge, (unitRadius, 0), turned 90 degrees about Z.
			lineRight.transform.Rotate(Vector3.forward * 90f);
			lineRight.transform.localScale = lineScale;
			m_slidesLines.Add(lineRight);
			
			//topLeft
			PivotedObject lineTopLeft = PivotedObject.GenerateGameObjectQuad(new Vector3(sliceThickNess, 1f, 1f), new Vector3(0f, 0.5f, 0f));
			lineTopLeft.transform.SetParentAndReset(transform);
			// The diagonals start at (0.7, -0.7) and (0.7, 0.7), turned 45 and 135 degrees; 0.7 *
			// √2 ≈ 0.99, so they start near the ring.
			lineTopLeft.transform.localPosition = new Vector3(0.7f,-0.7f,0f);
			lineTopLeft.transform.Rotate(Vector3.forward * 45f);
			lineTopLeft.transform.localScale = lineScale;
			m_slidesLines.Add(lineTopLeft);
			
			//bottomLeft
			PivotedObject lineBottomLeft = PivotedObject.GenerateGameObjectQuad(new Vector3(sliceThickNess, 1f, 1f), new Vector3(0f, 0.5f, 0f));
			lineBottomLeft.transform.SetParentAndReset(transform);
			lineBottomLeft.transform.localPosition = new Vector3(0.7f,0.7f,0f);
			lineBottomLeft.transform.Rotate(Vector3.forward * 135f);
			lineBottomLeft.transform.localScale = lineScale;
			m_slidesLines.Add(lineBottomLeft);
			
			m_sliceAction = new ActionList();
			// The straight lines grow to Y scale 2 and the diagonals to 1.94, each over 0.4 s.
			// This list is kept apart from m_show and only runs through GetSliceAction.
			m_sliceAction.Add(new ScaleYInterpolation(lineLeft.transform, 2f, 0.4f, sliceEase));
			m_sliceAction.Add(new ScaleYInterpolation(lineRight.transform, 2f, 0.4f, sliceEase));
			m_sliceAction.Add(new ScaleYInterpolation(lineTopLeft.transform, 1.94f, 0.4f, sliceEase));
			m_sliceAction.Add(new ScaleYInterpolation(lineBottomLeft.transform, 1.94f, 0.4f, sliceEase));
		}
		
		private Circle GeneratePeperoniSlide(Vector3 position, float radius, float delay)
		{
			Circle peporniSlide = Circle.GenerateGameObject();
			peporniSlide.name = "peperoni";
			peporniSlide.outRadius = radius;
			peporniSlide.inRadius = 0f;
			peporniSlide.numSegments = 64;
			// Reparenting resets the local transform, so position and scale have to be set after
			// it.
			peporniSlide.transform.SetParentAndReset(transform);
			peporniSlide.Init();
			
			m_pepperoniSlides.Add(peporniSlide);
			
			peporniSlide.transform.localPosition = position;
			// Zero scale keeps the slice hidden until its delayed show step scales it to 1 over
			// 0.7 s.
			peporniSlide.transform.localScale = Vector3.zero;
			ActionParallelList show = new ActionParallelList();
			show.Add(new ActivateGameObject(peporniSlide.gameObject, true));
			show.Add(new ScaleInterpolation(peporniSlide.transform, 0f, 1f, 0.7f, Ease.OutBack));
			// Each slice's show group is added to m_show with its own delay, so the slices pop in
			// in random order.
			m_show.AddWithDelay(show, delay);
			
			return peporniSlide;
		}
		
		public void SetPosition2D(float x, float y)
		{
			// Converts a screen point in pixels into the world point 2 units in front of
			// Camera.main, which must exist.
			transform.position = Camera.main.ScreenToWorldPoint(new Vector3(x,y,2f));
		}
		
		public Action GetSliceAction()
		{
			return m_sliceAction;
		}
		
		public override void SetColor(Color color)
		{
			// The base call runs first, then every part built in Init is recoloured.
			base.SetColor(color);
			
			m_border.color = color;
			
			for(int i = 0; i < m_pepperoniSlides.Count; ++i)
			{
				m_pepperoniSlides[i].color = color;
			}
			
			for(int i = 0; i < m_slidesLines.Count; ++i)
			{
				m_slidesLines[i].color = color;
			}
		}
	}
}
