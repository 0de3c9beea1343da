/*
 * Extends Shape so that its outer contours follow a separate helper object. GenerateGameObject
 * creates the helper, adds an ElasticContraint to it and points that constraint's reference at the
 * shape's transform. Each Update places both outer contours at the helper's offset from the shape,
 * and requests a rebuild whenever the helper moved since the previous frame. Shape's LateUpdate
 * then rebuilds in the same frame.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace lemon.flat {
	/// <summary>
	/// A ShapeFade is a Shape that has a fade effect
	/// </summary>
	public class ShapeFade : Shape {
		//-----------------------------------------------------------------------------
		// Properties
		//-----------------------------------------------------------------------------
		public Transform fadeReference { get; private set; }
		public ElasticContraint elasticConstraint;

		/// <summary>
		/// The helper position seen in the previous Update, compared against to detect movement.
		/// </summary>
		public Vector3 previousFadePosition = Vector3.zero;

		//-----------------------------------------------------------------------------
		// static interface
		//-----------------------------------------------------------------------------

		/// <summary>
		/// Generate a new Shape inside a GameObject and returns that shape.
		/// </summary>
		static new public ShapeFade GenerateGameObject() {
			GameObject shapeObject = new GameObject();
			shapeObject.AddComponent<MeshFilter>();
			shapeObject.AddComponent<MeshRenderer>();
			ShapeFade shape = shapeObject.AddComponent<ShapeFade>();

			// fadeReference is assigned only here, so a ShapeFade added any other way has none,
			// and Update would throw on it.
			GameObject fadeAuxiliarObject = new GameObject( "Fade Shape Movement reference" );
			shape.fadeReference = fadeAuxiliarObject.transform;
			shape.elasticConstraint = fadeAuxiliarObject.AddComponent<ElasticContraint>();
			shape.elasticConstraint.reference = shapeObject.transform;

			return shape;
		}

		//-----------------------------------------------------------------------------
		// public interface
		//-----------------------------------------------------------------------------

		public void SetFadeColor() {
			// Turns on contour colors and the automatic shader choice. Outer A becomes transparent
			// white and inner A opaque white, so on the hole path the colors run from clear at the
			// rim to white at the hole.
			useContoursColor = true;
			customMaterial = false;

			if( outContourA != null )
				outContourA.color = new Color( 1, 1, 1, 0 );

			if( inContourA != null )
				inContourA.color = Color.white;

		}

		void Update() {
			Vector3 fadeDistanceVector = fadeReference.position - previousFadePosition;

			if( outContourA != null )
				outContourA.transform.position = fadeReference.position - transform.position;
			if( outContourB != null )
				outContourB.transform.position = fadeReference.position - transform.position;

			// Any nonzero movement, however small, raises the flag.
			if( fadeDistanceVector.sqrMagnitude != 0 )
				hasToUpdateVertices = true;

			previousFadePosition = fadeReference.position;
		}

	}
}
