// Stand-in for csDelaunay's Site (outside Voronoi library; its other files are in src/csDelaunay):
// one seed point of the diagram, with its index, its cell's edges and its cell polygon.
using System.Collections.Generic;
using UnityEngine;

namespace csDelaunay
{
	public class Site
	{
		readonly Voronoi m_voronoi;

		public int SiteIndex { get; private set; }
		public Vector2 Coord { get; private set; }
		public float x { get { return Coord.x; } }
		public float y { get { return Coord.y; } }
		public List<Edge> Edges { get; private set; }

		internal Site(Voronoi voronoi, Vector2 coord, int index)
		{
			m_voronoi = voronoi;
			Coord = coord;
			SiteIndex = index;
			Edges = new List<Edge>();
		}

		/// <summary>The cell's corners, counter-clockwise, clipped to the given bounds (a Rectf).</summary>
		public List<Vector2> Region(object clippingBounds)
		{
			List<int> labels;
			return m_voronoi.Cell(SiteIndex, Voronoi.Corners(clippingBounds), out labels);
		}
	}
}
