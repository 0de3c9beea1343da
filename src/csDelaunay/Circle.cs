/*
 * Holds a circle as a center point and radius; ToString prints both for debugging.
 */
using UnityEngine;

namespace csDelaunay {

	public class Circle {
		public Vector2 center;
		public float radius;

		public Circle(float centerX, float centerY, float radius) {
			center = new Vector2(centerX, centerY);
			this.radius = radius;
		}

		public override string ToString () {
			return "Circle (center: " + center + ", radius: " + radius + ")";
		}
	}

}
