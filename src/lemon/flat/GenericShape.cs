/*
 * Animates a mesh shape that morphs from a low, headless box into a full arrow. GenerateGameObject
 * adds the mesh components and two rounded contours as the outer start and end shapes.
 * SetArrowMode then sizes those contours, sets the inner contours and appends show and hide steps
 * to m_show and m_hide. Because it appends, SetArrowMode is meant to run once, after
 * GenerateGameObject.
 */
using UnityEngine;

namespace lemon.flat
{
	public class GenericShape : Shape
	{
		public GenericShapeRoundedCornersContour initialShape;
		public GenericShapeRoundedCornersContour finalShape;

		public float showTime = 0.4f;
		public float hideTime = 0.2f;
		

		public static GenericShape GenerateGameObject()
		{
			GameObject arrowGO = new GameObject("GenericShape");
			arrowGO.AddComponent<MeshFilter>();
			arrowGO.AddComponent<MeshRenderer>();
			GenericShape arrow = arrowGO.AddComponent<GenericShape>();
			arrow.initialShape = new GenericShapeRoundedCornersContour();
			arrow.finalShape = new GenericShapeRoundedCornersContour();
			arrow.SetOutContours(arrow.initialShape, arrow.finalShape);

			return arrow;
		}

		public void SetArrowMode(float width, float height, float cornerRadius, float arrowHeight, int numSegmentsPerCorner)
		{
			SetArrowMode(width, height, cornerRadius, arrowHeight, numSegmentsPerCorner, Vector3.up);
		}

		public void SetArrowMode(float width, float height, float cornerRadius, float arrowHeight, int numSegmentsPerCorner, Vector3 showDirection)
		{
			initialShape.numSegmentsPerCorner = numSegmentsPerCorner;
			// The start shape is half as tall and has no arrow head, so the blend grows the body
			// and the head at the same time.
			initialShape.SetArrow(width, height * 0.5f, 0f, cornerRadius);
			finalShape.numSegmentsPerCorner = numSegmentsPerCorner;
			finalShape.SetArrow(width, height, arrowHeight, cornerRadius);


			CircleContour c1 = new CircleContour();
			c1.radious = 0f;
			// With rounded corners the segment count is 6 plus numSegmentsPerCorner, e.g. 6 + 4 =
			// 10; with square corners it stays 6.
			c1.numSegments = 6 + ((cornerRadius > 0f)? 1:0) * numSegmentsPerCorner;
			
			CircleContour c2 = new CircleContour();
			c2.radious = 0f;
			c2.numSegments = 6  + ((cornerRadius > 0f)? 1:0) * numSegmentsPerCorner;
			c2.transform.localPosition = new Vector3(0f,arrowHeight,0f);
			SetInContours(c1, c2);
			
			// The start value is read from the current Y scale, which this method leaves at 0, so
			// the show grows from flat to 1 over 0.4 * 0.3 = 0.12 s.
			ScaleYInterpolation initialScale = new ScaleYInterpolation(transform, 1f, showTime * 0.3f, Ease.OutQuad);
			initialScale.useCurrentValueAsStart = true;
			m_show.Add(initialScale);
			m_show.Add(new InterpolateBlend(this, 1f, showTime, Ease.OutBackLight));

			//position
			Vector3 showPosition = showDirection * 0.6f * height;
			m_show.Add(new SetPositionRelativeAction(transform, -showPosition));
			m_show.Add(new PositionInterpolationRelative(transform, showPosition, showTime, Ease.OutBack));
			
			//hide
			ScaleYInterpolation shrinkageEffect = new ScaleYInterpolation(transform, 0f, hideTime, Ease.OutQuad);
			shrinkageEffect.useCurrentValueAsStart = true;
			// Hide squashes Y to 0 and blends back to the start contour, both over hideTime.
			m_hide.Add(shrinkageEffect);
			m_hide.Add(new InterpolateBlend(this, 0f, hideTime, Ease.OutBackLight));
			
			//reset
			transform.localScale = new Vector3(1f,0f,1f);
		}
	}
}
