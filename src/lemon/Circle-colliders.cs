using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace lemon
{
	public partial class Circle
	{
		/// <summary>
		/// Newly generated colliders copy this flag, so a deactivated circle stays deactivated when
		/// segments are added.
		/// </summary>
		private bool m_collidersActive = true;

		/// <summary>
		/// The colliders width and height scale
		/// </summary>
		private float m_colliderScale = 1;

		/// <summary>
		/// The layer is empty by default, it makes the button collide with any layer,
		/// Note that this string can be a CSV strings with many layers
		/// </summary>
		private string m_layerName = string.Empty;

		/// <summary>
		/// Nas all the colliders created
		/// </summary>
		/// <value><c>true</c> if this instance has colliders; otherwise, <c>false</c>.</value>
		public bool hasColliders {
			get {
				// True as soon as the list exists, even while it is still empty.
				return m_circleColliders != null;
			}

			set {
				SetColliders (value);
			}
		}

		/// <summary>
		/// Are the colliders active?
		/// </summary>
		/// <value><c>true</c> if are colliders active; otherwise, <c>false</c>.</value>
		public bool areCollidersActive {
			get { return m_collidersActive; }
		}

		/// <summary>
		/// Makes the circle handle collisions in this frame
		/// </summary>
		/// <param name="value">If set to <c>true</c> value.</param>
		public void ActivateColliders(bool value)
		{
			m_collidersActive = value;

			if (m_circleColliders != null) {
				for (int i = 0; i < m_circleColliders.Count; i++) {
					m_circleColliders [i].GetComponent < Collider> ().enabled = value;
				}
			}
		}

		/// <summary>
		/// Sets the circle to handle or ignore collisions sets activated or desactivated respectively
		/// </summary>
		/// <param name="value">If set to <c>true</c> value.</param>
		protected void SetColliders(bool value)
		{
			// Setting the same state again does nothing, so the list is not recreated and no
			// objects are destroyed twice.
			if (value == hasColliders) //No new information
				return;

			if (value) {
				m_circleColliders = new List<BoxCollider> ();
			} else {
				// Each collider lives on its own child object, and that object is destroyed rather
				// than just the component.
				for (int i = 0; i < m_circleColliders.Count; i++) {
					Destroy (m_circleColliders[i].gameObject);
				}
				m_circleColliders = null;
			}

			// When enabling, this creates numSegments colliders at once. When disabling, the list
			// is null and UpdateColliders returns immediately.
			UpdateColliders();
		}

		/// <summary>
		/// The scalation to the Width and Height collider dimensions, 
		/// Usefull for rhytm games, so the collider can be increased for the external circle, but also when it fills.
		/// In this game when the growing circle fills it increments the score, so we need to use this paremter.
		/// </summary>
		/// <value>The colliders scale.</value>
		public float collidersScale {
			get { return m_colliderScale; }
			set {
				// Colliders are resized only when the scale actually changes.
				bool update = (m_colliderScale != value);
				m_colliderScale = value;
				if (update) {
					UpdateColliders ();
				}
			}
		}

		/// <summary>
		/// Sets the layer to handle collisions with. Use comma separated strings to select multiple layers
		/// Use empty or null strings to select all the layers
		/// </summary>
		/// <param name="name">Name.</param>
		public void SetLayerName(string name)
		{
			m_layerName = name;

			int layer = string.IsNullOrEmpty (m_layerName) ? -1 : LayerMask.NameToLayer (m_layerName);
			if (layer < 0)
				return;

			gameObject.layer = layer;
			if (m_circleColliders == null)
				return;

			for (int i = 0; i < m_circleColliders.Count; i++) {
				m_circleColliders [i].gameObject.layer = layer;
			}
		}

		/// <summary>
		/// Update the colliders based on the circle shape variables (edges, angles, outside and inside radius)
		/// Fisrt it generates the new colliders if needed, then it remouves the excess if any,
		/// and finally it updates its position and rotation.
		/// </summary>
		protected void UpdateColliders()
		{
			//Nothing to update when the circle has no colliders
			if (m_circleColliders == null)
				return;

			//Create necessary box colliders
			for (int i = m_circleColliders.Count ; i < numSegments ; i++ ) {
				// There is one collider per segment, named by its index.
				m_circleColliders.Add (GenerateSegmentCollider ("collider box " + i));
			}

			//Remouve unused box colliders (if any)
			for (int i = numSegments; i < m_circleColliders.Count ; i++ ) {
				// Destroy takes effect at the end of the frame, so the list entries are removed
				// separately by RemoveRange.
				Destroy (m_circleColliders[i].gameObject);
			}
			if (m_circleColliders.Count > numSegments)
				m_circleColliders.RemoveRange (numSegments, m_circleColliders.Count - numSegments);

			//Update the position of each collider based on the updated/new angles and radius
			UpdateCollidersPosition ();
		}


		/// <summary>
		/// Coroutine to generate the colliders in several frames if the number of colliders is too high
		/// </summary>
		/// <returns>The colliders.</returns>
		public IEnumerator GenerateColliders()
		{
			//Create a new collider list if needed
			if (m_circleColliders == null)
				m_circleColliders = new List<BoxCollider>();

			//Create necessary box colliders
			for (int i = m_circleColliders.Count ; i < numSegments ; i++ ) {
				m_circleColliders.Add (GenerateSegmentCollider ("collider box " + i));

				//Better break it with more than 16
				if( i % 8 == 0)
					yield return null;
			}

			//Remouve unused box colliders (if any)
			for (int i = numSegments; i < m_circleColliders.Count ; i++ ) {
				Destroy (m_circleColliders[i].gameObject);

				//Better break it with more than 16
				if( i % 8 == 0)
					yield return null;
			}
			if (m_circleColliders.Count > numSegments)
				m_circleColliders.RemoveRange (numSegments, m_circleColliders.Count - numSegments);

			//Update the position of each collider based on the updated/new angles and radius
			UpdateCollidersPosition ();

			yield break;
		}

		/// <summary>
		/// Generates a segment collider and its rigidbody.
		/// </summary>
		/// <returns>The segment collider.</returns>
		private BoxCollider GenerateSegmentCollider(string name)
		{
			GameObject gameObject = new GameObject (name);

			//If the layer is different from the default empty string then set it 
			if (!string.IsNullOrEmpty (m_layerName) && LayerMask.NameToLayer (m_layerName) >= 0) {
				gameObject.layer = LayerMask.NameToLayer (m_layerName);
			}

			// Parenting puts the colliders in the same local space as the mesh vertices and
			// m_meshOffset.
			gameObject.transform.parent = transform;

			BoxCollider col = gameObject.AddComponent<BoxCollider> ();;

			//Update the collider with the current mode variables
			col.enabled = m_collidersActive;
			return col;
		}


		/// <summary>
		/// Once the colliders are created, it moves and rotates them to fit in the current shape of the circle.
		/// </summary>
		private void UpdateCollidersPosition()
		{
			//Collider dimensions
			float width = Mathf.Max (inRadius, (outRadius - inRadius)*0.5f);
			float height = outRadius - width;
			float offsetRadious = width + (outRadius - width) * 0.5f;

			//How large is each angle of the segment (space of 0 belongs to space between angles)
			float segmentAngle = (MathUtils.twoPIf - Mathf.Abs (space))/numSegments;

			//The collider has to be in the middle of the space between segment angles (so its pivot in the middle of it can look nay well
			//otherwise the space would be divided between inside and outside the actual circe and it wouldnt look good)
			float startRadians = space + segmentAngle*0.5f;

			// This is the same cut cap as the mesh, applied to each collider centre.
			float minOutRadious = cutAlpha * outRadius;


			//For each vertex define specifically its position
			for (int i = 0; i < numSegments; i++) 
			{
				if (!THISISFUCKINGJOSE2)
					startRadians += segmentAngle;			

				float currentAngleSin = Mathf.Sin (startRadians + angleOffset);
				float currentAngleCos = Mathf.Cos (startRadians + angleOffset);

				//Mesh position of the vertices in the shape
				m_circleColliders[i].transform.localPosition = new Vector3 (
					offsetRadious * currentAngleSin,
					Mathf.Min (elipsoidFactor * offsetRadious * currentAngleCos, minOutRadious)
				) + m_meshOffset;

				//nice and sufficient
				m_circleColliders[i].transform.localRotation = Quaternion.LookRotation(Vector3.forward, new Vector3(currentAngleSin, currentAngleCos, 0));
				
				//which size?
				m_circleColliders[i].size = new Vector3(segmentAngle*offsetRadious*m_colliderScale, height*m_colliderScale, 1);

				if (THISISFUCKINGJOSE2)
					startRadians += segmentAngle;			
			}
		}
	}
}
