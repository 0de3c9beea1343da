using UnityEngine;

namespace lemon.flat
{
	/// <summary>
	/// IMPLEMENTATION EXAMPLE
	/// this contour set an spline end return its height (X axis is the horizontal one)
	/// </summary>
	[System.Serializable]
	public class SplineLineContour : LineContour
	{
		public BezierSpline spawnSpline = new BezierSpline();

		/// <summary>
		/// Alpha goes straight to the spline; its x coordinate is ignored and only the height is
		/// returned.
		/// </summary>
		public override float EvaluateValue( float alpha )
		{
			return spawnSpline.GetPositionAt( alpha ).y;
		}
	}
}
