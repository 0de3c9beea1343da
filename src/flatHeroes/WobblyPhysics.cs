/*
 * Makes a mesh jiggle as its object moves by treating each vertex as a damped spring around its
 * rest position in local space. FixedUpdate advances every vertex, and LateUpdate writes their
 * positions back into the mesh. Contacts near a vertex's rest point snap it back. When the object
 * becomes active again after being inactive, the vertex states are rebuilt from the mesh.
 * Subclasses can override the mesh source, the activity test and the mesh write.
 */
using flatHeroes;
using UnityEngine;

namespace flatHeroes {
	public class WobblyPhysics : MonoBehaviour {

		class WobblyMeshVertex {
			public Vector3 currentPos;
			Vector3 m_defaultPos;

			Vector3 m_currentSpeed;
			Vector3 m_previousWorldPos;
			public float wobblyFactor = 4000;	//4000
			public float wobblyFriction = 10;	//10
			
			public WobblyMeshVertex(Vector3 pos, Transform currentTransform) {
				m_defaultPos = pos;
				SnapToDefault(currentTransform);
			}
			
			public void Update(Transform currentTransform, bool ignorePreviousPos) {
				//add the wobble based on movement
				Vector3 currentWorldPos = currentTransform.TransformPoint(currentPos);
				
				// Converts the world displacement since the last step into local space. Adding 0.7
				// of it makes the vertex trail behind the object's motion.
				Vector3 playerMovementSpeed = currentTransform.InverseTransformVector((m_previousWorldPos - currentWorldPos));
				if ( ignorePreviousPos == false )
					currentPos += playerMovementSpeed * 0.7f;
				
				
				//wobble back to 0
				
				float multiplierOnDesPos = Mathf.Clamp(Vector3.Dot(-playerMovementSpeed.normalized, m_defaultPos.normalized), 0.5f, 0.9f);
				
				m_currentSpeed += (m_defaultPos - currentPos) * multiplierOnDesPos * multiplierOnDesPos * wobblyFactor * Time.deltaTime;
				
				currentPos += m_currentSpeed * Time.deltaTime;
				// Linear damping: with a 0.02 s fixed step and friction 10, speed drops by 20%
				// each step.
				m_currentSpeed -= m_currentSpeed * Time.deltaTime * wobblyFriction;
				
				// Stored after the spring step so the next call measures only the movement that
				// happens after this one.
				m_previousWorldPos = currentTransform.TransformPoint(currentPos);
			}
			
			public void SnapToDefault(Transform currentTransform) {
				currentPos = m_defaultPos;
				m_currentSpeed = Vector3.zero;
				m_previousWorldPos = currentTransform.TransformPoint(m_defaultPos);
			}

			public Vector3 GetWorldDefaultPosition(Transform currentTransform) {
				return currentTransform.TransformPoint(m_defaultPos);
			}
		}


		Mesh m_mesh;
		
		WobblyMeshVertex[] m_wobblyVertices;
		Vector3[] m_vertices;

		bool m_isActive = true;

		public float wobblyFactor = 4000;

		void Start () {
			Init();
		}

		protected virtual void Init() {
			m_mesh = GetMainMesh();
			InitVertices(m_mesh);
		}

		protected virtual Mesh GetMainMesh() {
			// MeshFilter.mesh gives this object its own mesh instance, so vertex edits do not
			// touch the shared asset.
			return GetComponent<MeshFilter>().mesh;
		}

		void InitVertices(Mesh mesh) {
			m_wobblyVertices = new WobblyMeshVertex[m_mesh.vertices.Length];
			for (int i = 0; i < m_wobblyVertices.Length; i++) {
				m_wobblyVertices[i] = new WobblyMeshVertex(m_mesh.vertices[i], transform);
				// Only wobblyFactor is copied from the component. Friction stays at the vertex
				// default of 10.
				m_wobblyVertices[i].wobblyFactor = wobblyFactor;
			}
			
			m_vertices = new Vector3[m_mesh.vertices.Length];
			
			UpdateVertices();
		}

		void FixedUpdate () {
			bool shouldBeActive = ShouldBeActiveThisFrame();
			if (shouldBeActive) {
				if (m_isActive) {
					for (int i = 0; i < m_wobblyVertices.Length; i++) {
						m_wobblyVertices[i].Update(transform, false);
					}
				} else {
					for (int i = 0; i < m_wobblyVertices.Length; i++) {
						// When returning from inactive, fresh vertices are created instead of
						// stepping them, so time spent inactive does not produce a sudden jolt.
						m_wobblyVertices[i] = new WobblyMeshVertex(m_mesh.vertices[i], transform);
						m_wobblyVertices[i].wobblyFactor = wobblyFactor;
					}
				}
			}
			m_isActive = shouldBeActive;
		}

		void LateUpdate() {
			if (m_isActive) {
				UpdateVertices();
			}
		}

		protected virtual bool ShouldBeActiveThisFrame() {
			return gameObject.activeInHierarchy;
		}
		
		void OnCollisionStay(Collision collision) {
			for ( int j = 0; j < collision.contacts.Length; j++ ) {
				Vector3 collisionPoint = collision.contacts[j].point;
				for ( int i = 0; i < m_wobblyVertices.Length; i++ ) {
					// A squared distance under 0.1 means the contact is within about 0.32 units of
					// the vertex's rest point in world space.
					if ( (collisionPoint - m_wobblyVertices[i].GetWorldDefaultPosition(transform)).sqrMagnitude < 0.1f ) {
						m_wobblyVertices[i].SnapToDefault(transform);
					}
				}
			}
		}
		
		void UpdateVertices() {
			for (int i = 0; i < m_wobblyVertices.Length; i++) {
				// Reuses one array for every write instead of allocating a new one each frame.
				m_vertices[i] = m_wobblyVertices[i].currentPos;
			}
			UpdateMesh(m_vertices);
		}

		protected virtual void UpdateMesh(Vector3[] vertices) {
			m_mesh.vertices = vertices;
		}
	}
}
