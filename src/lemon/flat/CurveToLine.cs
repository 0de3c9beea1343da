/*
 * Draws a shape whose outer outline joins a half ring to a straight quad, in strip triangle mode.
 * GenerateGameObject calls Init at once, so later changes to radius or thickness need another
 * Init.
 */
using UnityEngine;
using UnityEngine.UI;


namespace lemon.flat
{
	public class CurveToLine : Shape
	{
		public CirclePieceContour circle;
        public QuadContour line;
		public float radius = 1; 
		public float thickness = 0.2f;

		
		public static CurveToLine GenerateGameObject()
        {				
			GameObject go = new GameObject();
			go.name = "Curve to Line";
			go.AddComponent<MeshFilter>();
            go.AddComponent<MeshRenderer>();
			CurveToLine ctl = go.AddComponent<CurveToLine>();
			ctl.Init();
			return ctl;
        }
		
		public void Init()
		{
			circle = new CirclePieceContour();
			circle.outRadius = radius;
			circle.inRadius = circle.outRadius - thickness;
			circle.space = Mathf.PI;
            circle.angleOffset = Mathf.PI;
			
			line = new QuadContour();
            // Length π·radius equals the half ring's outer arc, e.g. 3.14 for radius 1.
            line.SetSize(radius * Mathf.PI, thickness); 
            line.transform.position = Vector3.right * radius;
            line.transform.Rotate(Vector3.forward * -90);

            trianglesMode = TrianglesMode.Strip;
            SetOutContours(circle, line);
		}
	}
}
