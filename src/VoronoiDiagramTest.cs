/*
 * Test component that builds a Voronoi diagram from random points whenever its inspector values
 * change, and draws the clipped edges as red gizmo lines.
 */
using System.Collections.Generic;
using UnityEngine;
using csDelaunay;

public class VoronoiDiagramTest : MonoBehaviour
{
	public int polygonNumber = 200;
	public int relaxationIterations;
	private int m_previousPolygonNumber;
	private int m_previousrelaxationIterations;

	private Dictionary<Vector2, Site> sites;

	private List<Edge> edges;

    // Update is called once per frame
    void Update()
    {
		// The previous values start at 0, so the first frame with a nonzero polygonNumber builds a
		// diagram; after that it is rebuilt only on a change.
		if(polygonNumber != m_previousPolygonNumber || relaxationIterations != m_previousrelaxationIterations)
		{
			List<Vector2> points = CreateRandomPoint();
	        // Spans -3 to 3 on both axes, the same square that CreateRandomPoint samples.
	        Rectf bounds = new Rectf(-3f, -3f, 6f, 6f);
	
	        Voronoi v = new Voronoi(points, bounds, relaxationIterations);

	        sites = v.SitesIndexedByLocation;
          	edges = v.Edges;

			m_previousPolygonNumber = polygonNumber;
			m_previousrelaxationIterations = relaxationIterations;
		}
		   

    }

	private List<Vector2> CreateRandomPoint()
	{
		var points = new List<Vector2>();
		for (int i = 0; i < polygonNumber; i++)
		{
			points.Add(new Vector2(Random.Range(-3f, 3f), Random.Range(-3f, 3f)));
		}

		return points;
	}

	private void OnDrawGizmos()
	{
		// Nothing is drawn until Update first builds edges.
		if(edges == null)
		{
			return;
		}
		foreach(var edge in edges)
		{
			if(edge.ClippedEnds == null)
			{
                continue;
			}
			Gizmos.color = Color.red;
            var start = edge.ClippedEnds[LR.LEFT];
            var end = edge.ClippedEnds[LR.RIGHT];

			Gizmos.DrawLine(start, end);
		}
	}
}
