/*
 * Computes a polygon's area and winding from its vertex list with the shoelace sum.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


namespace csDelaunay {

	public class Polygon  {
		private List<Vector2> vertices;


		public Polygon(List<Vector2> vertices) {
			this.vertices = vertices;
		}


		public float Area() {
			return Math.Abs(SignedDoubleArea() * 0.5f);
		}


		public Winding PolyWinding() {
			float signedDoubleArea = SignedDoubleArea();
			if (signedDoubleArea < 0) {
				return Winding.CLOCKWISE;
			}
			if (signedDoubleArea > 0) {
				return Winding.COUNTERCLOCKWISE;
			}
			return Winding.NONE;
		}


		/// <summary>
		/// Sums the cross product of each vertex with the next, wrapping to the first. The square
		/// (0,0),(1,0),(1,1),(0,1) gives 2, so Area is 1 and the winding is COUNTERCLOCKWISE. An
		/// empty list gives 0 and NONE.
		/// </summary>
		private float SignedDoubleArea() {
			int index, nextIndex;
			int n  = vertices.Count;
			Vector2 point, next;
			float signedDoubleArea = 0;

			for (index = 0; index < n; ++index) {
				nextIndex =(index + 1) % n;
				point = vertices[index];
				next = vertices[nextIndex];
				signedDoubleArea += point.x * next.y - next.x * point.y;
			}

			return signedDoubleArea;
		}

	}

}
