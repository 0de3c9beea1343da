// Stand-in for csDelaunay's LineSegment (outside Voronoi library; its other files are in
// src/csDelaunay): a plain pair of end points.
using UnityEngine;

namespace csDelaunay
{
	public class LineSegment
	{
		public Vector2 p0;
		public Vector2 p1;

		public LineSegment(Vector2 p0, Vector2 p1)
		{
			this.p0 = p0;
			this.p1 = p1;
		}
	}
}
