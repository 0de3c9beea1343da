// Stand-in for csDelaunay's Voronoi (outside Voronoi library; its other files are in
// src/csDelaunay): a small working replacement. Each cell is the bounds rectangle clipped by the
// perpendicular bisector of its site and every other site (O(n^2), for the small counts the game
// uses); Lloyd relaxation moves each site to its cell's centroid and builds again.
// The bounds are the library's Rectf (src/Rectf.cs, which this project cannot name): any value with
// x, y, width and height fields or properties.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace csDelaunay
{
	public class Voronoi
	{
		const float Epsilon = 1e-6f;
		readonly List<Site> m_sites = new List<Site>();

		public Dictionary<Vector2, Site> SitesIndexedByLocation { get; private set; }
		public List<Edge> Edges { get; private set; }

		public Voronoi(List<Vector2> points, object plotBounds, int lloydIterations)
		{
			List<Vector2> corners = Corners(plotBounds);
			Build(points);
			for (int iteration = 0; iteration < lloydIterations; iteration++)
			{
				List<Vector2> moved = new List<Vector2>();
				foreach (Site site in m_sites)
					moved.Add(Centroid(site.Region(plotBounds), site.Coord));
				Build(moved);
			}
			Edges = new List<Edge>();
			for (int i = 0; i < m_sites.Count; i++)
			{
				List<int> labels;
				List<Vector2> cell = Cell(i, corners, out labels);
				for (int k = 0; k < cell.Count; k++)
				{
					int j = labels[k];
					Vector2 start = cell[k];
					Vector2 end = cell[(k + 1) % cell.Count];
					if (j <= i || (end - start).sqrMagnitude < Epsilon * Epsilon)
						continue;
					Edge edge = new Edge(m_sites[i], m_sites[j], start, end);
					Edges.Add(edge);
					m_sites[i].Edges.Add(edge);
					m_sites[j].Edges.Add(edge);
				}
			}
		}

		void Build(List<Vector2> points)
		{
			m_sites.Clear();
			SitesIndexedByLocation = new Dictionary<Vector2, Site>();
			foreach (Vector2 point in points)
			{
				if (SitesIndexedByLocation.ContainsKey(point))
					continue;
				Site site = new Site(this, point, m_sites.Count);
				m_sites.Add(site);
				SitesIndexedByLocation[point] = site;
			}
		}

		internal static List<Vector2> Corners(object bounds)
		{
			float x = Read(bounds, "x"), y = Read(bounds, "y"), w = Read(bounds, "width"), h = Read(bounds, "height");
			List<Vector2> corners = new List<Vector2> { new Vector2(x, y), new Vector2(x + w, y), new Vector2(x + w, y + h), new Vector2(x, y + h) };
			if (w * h < 0)
				corners.Reverse();
			return corners;
		}

		static float Read(object o, string name)
		{
			Type type = o.GetType();
			var field = type.GetField(name);
			return Convert.ToSingle(field != null ? field.GetValue(o) : type.GetProperty(name).GetValue(o));
		}

		/// <summary>
		/// The polygon of site index clipped out of the given convex corners; labels[k] is the site
		/// whose bisector holds the side from corner k to the next (-1 for a side of the bounds).
		/// </summary>
		internal List<Vector2> Cell(int index, List<Vector2> corners, out List<int> labels)
		{
			List<Vector2> poly = new List<Vector2>(corners);
			labels = new List<int>();
			for (int k = 0; k < poly.Count; k++)
				labels.Add(-1);
			Vector2 own = m_sites[index].Coord;
			for (int j = 0; j < m_sites.Count && poly.Count > 0; j++)
			{
				if (j == index)
					continue;
				Vector2 other = m_sites[j].Coord;
				Vector2 normal = other - own;
				Vector2 middle = (own + other) * 0.5f;
				List<Vector2> clipped = new List<Vector2>();
				List<int> clippedLabels = new List<int>();
				for (int k = 0; k < poly.Count; k++)
				{
					Vector2 current = poly[k];
					Vector2 next = poly[(k + 1) % poly.Count];
					float dc = Vector2.Dot(current - middle, normal);
					float dn = Vector2.Dot(next - middle, normal);
					bool currentIn = dc <= 0;
					bool nextIn = dn <= 0;
					if (currentIn)
					{
						clipped.Add(current);
						clippedLabels.Add(dc == 0 && !nextIn ? j : labels[k]);
					}
					if (currentIn != nextIn && dc != 0 && dn != 0)
					{
						clipped.Add(current + (next - current) * (dc / (dc - dn)));
						clippedLabels.Add(currentIn ? j : labels[k]);
					}
				}
				poly = clipped;
				labels = clippedLabels;
			}
			return poly;
		}

		static Vector2 Centroid(List<Vector2> poly, Vector2 fallback)
		{
			float area = 0, cx = 0, cy = 0;
			for (int k = 0; k < poly.Count; k++)
			{
				Vector2 a = poly[k];
				Vector2 b = poly[(k + 1) % poly.Count];
				float cross = a.x * b.y - b.x * a.y;
				area += cross;
				cx += (a.x + b.x) * cross;
				cy += (a.y + b.y) * cross;
			}
			if (Mathf.Abs(area) < Epsilon)
				return fallback;
			return new Vector2(cx / (3 * area), cy / (3 * area));
		}
	}
}
