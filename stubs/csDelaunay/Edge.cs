// Stand-in for csDelaunay's Edge (outside Voronoi library; its other files are in src/csDelaunay):
// the border shared by two neighbouring cells, as the visible part inside the bounds.
using System.Collections.Generic;
using UnityEngine;

namespace csDelaunay
{
	public class Edge
	{
		public Site LeftSite { get; private set; }
		public Site RightSite { get; private set; }
		/// <summary>The segment's ends inside the bounds, or null when none of it is visible.</summary>
		public Dictionary<LR, Vector2> ClippedEnds { get; private set; }

		internal Edge(Site left, Site right, Vector2 start, Vector2 end)
		{
			LeftSite = left;
			RightSite = right;
			ClippedEnds = new Dictionary<LR, Vector2> { { LR.LEFT, start }, { LR.RIGHT, end } };
		}
	}
}
