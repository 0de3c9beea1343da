/*
 * Builds a ribbon mesh on a separate GameObject that follows this object's position, recording
 * timestamped rows as it moves and dropping rows older than the current lifetime. TrailTailManager
 * registers each trail by update rate in OnEnable and drives it through DoUpdate. A full update
 * may add a row and rebuild the mesh with UpdateMesh and SetupQuad, while a light update only
 * shifts the head and tail vertices of the existing mesh. The Action classes start, stop and hide
 * a trail by tweening its lifetime, split it into two trails at a point, or hide it and blow apart
 * a set of pieces. Awake must run before any other call, because it creates trailObj, the mesh and
 * the renderer that every other method uses.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace lemon
{
	public class TrailTail : MonoBehaviour 
	{
		public Material trailMaterial;
		private Renderer m_trailRenderer;
		
		/// <summary>
		/// The manager bucket used both by OnEnable to register and by OnDisable to unregister;
		/// both read the current value, so changing it while enabled leaves the registration under
		/// the old bucket unless Split's re-registration path is taken.
		/// </summary>
		public TrailTailManager.UpdateRate updateRate;

		// direction from root object
		public Vector3 trailDirection = Vector3.up;

		// min length before adding a new row
		public float minimumAccumArea = 0.03f;

		// max distance between rows
		public float maxDistanceSqr = 1.0f;

		// total lifetime of the trail
		public float lifeTime = 1.0f;

		// widths of the trail, interpolated from the start to the end
		public float[] trailWidths;

		// if the trail is turned off and on again, wheter it is turned on at start (for game objects that are activated and deactivated)
		public bool startOn = true;

		// parent of the GameObject that will set the start of the trail
		public Transform trailAnchorParent;

		// used to make the trail transparent at the end
		public Ease colorTransparentEase = Ease.InQuintic;

		/// <summary>
		/// One recorded point of the trail, stamped with the m_timeAlive value at the moment it was
		/// added; UpdateMesh compares that stamp with m_timeAlive - currentLifeTime to decide when
		/// the row expires.
		/// </summary>
		struct TrailRow
		{
			public Vector3 position;
			public float createdAtTime;

			public TrailRow(Vector3 pos, float time)
			{
				position = pos;
				createdAtTime = time;
			}
		}
		
		private TrailTailManager m_trailTailManager;
		private bool m_registered = false;
		
		/// <summary>
		/// Holds rows released by ClearTrail and UpdateMesh so that NeedTrailRow can hand them out
		/// again.
		/// </summary>
		private Queue<TrailRow> m_unusedTrailsPool = new Queue<TrailRow>();
		
		private float m_currentLifeTime;
		private Vector3 m_lastAnchorPosition;
		private bool m_transparentRamp = false;
		/// <summary>
		/// The most recently added row, used as the reference for the area and distance tests in
		/// DoUpdate; a createdAtTime of -1, set by ClearTrail, stops AddNewRow from adding a length
		/// segment.
		/// </summary>
		private TrailRow m_previousRow = new TrailRow(Vector3.zero, -1);
		/// <summary>
		/// Rows are kept oldest first, so index 0 is the tail end and the last index is the newest
		/// row behind the head.
		/// </summary>
		private List<TrailRow> m_rows = new List<TrailRow>(16);
		public GameObject trailObj;
		private bool m_isOn = false;
		/// <summary>
		/// While true, the head stays frozen at the last stored row instead of following the
		/// transform, and DoUpdate adds no rows; the inverse hide sets this flag.
		/// </summary>
		private bool m_dontAddAnyMoreRows;
		
		private Vector3 m_currentRowPosition;
		private Mesh m_mesh;
		/// <summary>
		/// Emitting clock, advanced only by DoUpdate while on; row stamps and expiry are measured
		/// on it.
		/// </summary>
		private float m_timeAlive;
		private float m_trailCurrentLength;
		/// <summary>
		/// Sum of triangle areas swept since the last row was added; AddNewRow resets it to zero.
		/// </summary>
		private float m_acumulatedTriganleAreas;
		private float m_lastRowAddedTime;
		private Action m_showTrailAction;
		private Queue<TrailTail> m_trailPoolForSplit = new Queue<TrailTail>();
		
		public bool transparentRamp
		{
			get
			{
				return m_transparentRamp;
			}
			set
			{
				OnTransparentRamp(value);
			}
		}
		
		/// <summary>
		/// Age cutoff that UpdateMesh applies to rows. It is separate from lifeTime, which
		/// StartEmitting restores into this value and which the hide actions tween.
		/// </summary>
		public float currentLifeTime
		{
			get
			{
				return m_currentLifeTime;
			}
			set
			{
				m_currentLifeTime = value;
			}
		}
		
		/// <summary>
		/// Creates the mesh-carrying object at scene root and caches the show action, so
		/// ShowTrailTail returns this same StartTrailTail instance every time. The material is
		/// copied so that colour and shader changes do not reach the shared asset.
		/// </summary>
		void Awake()
		{
			m_currentLifeTime = lifeTime;
			m_showTrailAction = new StartTrailTail(this);
			trailObj = new GameObject("Trail("+gameObject.name+")");
			
			MeshFilter meshFilter = (MeshFilter)trailObj.AddComponent(typeof(MeshFilter));
			m_mesh = meshFilter.mesh;
			trailObj.AddComponent(typeof(MeshRenderer));
			
			m_trailRenderer = trailObj.GetComponent<Renderer>();
			
			if(trailMaterial != null)
			{
				SetMaterial(new Material(trailMaterial));
			}
		}
		
		/// <summary>
		/// OnEnable may already have fetched the manager, and StartEmitting may already have seeded
		/// rows; seeding happens here only when the row list is still empty. The seed row gets time
		/// 0, and m_previousRow is placed 0.01 units along trailDirection so the first direction
		/// test has two distinct points.
		/// </summary>
		void Start()
		{
			m_trailTailManager = TrailTailManager.Get();
			
			m_lastAnchorPosition = Vector3.zero;
			
			if(trailAnchorParent != null)
			{
				m_lastAnchorPosition = trailAnchorParent.position;
			}
			
			if(m_rows.Count == 0)
			{
				if(startOn == false)
				{
					StopEmitting();
				}
				
				m_isOn = startOn;
				m_dontAddAnyMoreRows = false;

				m_currentRowPosition = transform.position;
				m_rows.Add(NeedTrailRow(m_currentRowPosition, 0));
				m_previousRow = NeedTrailRow(m_currentRowPosition + transform.TransformDirection(trailDirection)*0.01f, m_timeAlive);
			}


			// Normalized after the seeding above, so later TransformDirection offsets in this
			// class use the unit-length direction.
			trailDirection.Normalize();

			if(!m_dontAddAnyMoreRows)
			{
				m_currentRowPosition = transform.position;
			}

			
			m_lastRowAddedTime = m_timeAlive;
		}
		
		// myDeltaTime should equal the time between calls to DoUpdate (for micro optimizations)
		public void DoUpdate(float myDeltaTime, bool lightUpdate)
		{
			// Called by the manager, with lightUpdate chosen by the caller. Parent motion is
			// applied first so that both update paths work on rows already shifted into the
			// parent's frame.
			Vector3 deltaPos = Vector3.zero;
			
			if(trailAnchorParent != null)
			{
				// Every stored row and the head are translated by the anchor's movement, so the
				// trail travels rigidly with the parent instead of being left behind in world
				// space.
				deltaPos = trailAnchorParent.position - m_lastAnchorPosition;
				
				for(int i = 0, count = m_rows.Count; i < count; i++)
				{
					TrailRow trailRow = m_rows[i];
					trailRow.position += deltaPos;
					m_rows[i] = trailRow;
				}
				
				m_currentRowPosition += deltaPos;
				m_lastAnchorPosition = trailAnchorParent.position;

				// When the trail is off, nothing below rebuilds the mesh, so the shifted rows are
				// pushed to the mesh here.
				if(!m_isOn)
				{
					UpdateMesh();
				}

			}
			
			if(m_isOn)
			{
				Vector3 prevRowPosition = m_currentRowPosition;
				
				if(!m_dontAddAnyMoreRows)
				{
					m_currentRowPosition = transform.position;
				}

				m_timeAlive += myDeltaTime;
				
				if(lightUpdate)
				{
					// A light update skips row bookkeeping and the rebuild; it edits the existing
					// vertex array in place. Here numRows actually counts vertices, so 4 vertices
					// means at least two rows.
					Vector3 deltaAnchorPos = m_currentRowPosition - prevRowPosition;
					
					Vector3[] vertices = m_mesh.vertices;
					int numRows = vertices.Length;
					
					if(numRows >= 4)
					{
						// The last two vertices are the head pair, so they move with the head.
						vertices[numRows-1] += deltaAnchorPos;
						vertices[numRows-2] += deltaAnchorPos;

						float trailLength = deltaAnchorPos.magnitude;
						// m_endOfTailRotation's up axis points from the previous drawn row toward
						// the tail end, so subtracting it pulls the tail end pairs back toward
						// that row by the same distance the head moved. This keeps the length
						// roughly steady until the next full rebuild.
						Vector3 trailDir = (m_endOfTailRotation * Vector3.up);
						vertices[0] -= trailDir * trailLength;
						vertices[1] -= trailDir * trailLength;
						if(numRows >= 6)
						{
							vertices[2] -= trailDir * trailLength;
							vertices[3] -= trailDir * trailLength;
						}
						m_mesh.vertices = vertices;
					}
				}
				else
				{
					// Full update: p1 is the last added row, p2 the head, and p3 a point one unit
					// behind the head along the world trail direction.
					Vector3 p1 = m_previousRow.position;
					Vector3 p2 = m_currentRowPosition;
					Vector3 p3 = m_currentRowPosition - transform.TransformDirection(trailDirection);

					// get the area of the triangle
					float area = (p1.x*p2.y + p2.x*p3.y + p3.x*p1.y - p3.x*p2.y - p2.x*p1.y - p1.x*p3.y);
					// The determinant above gives twice the signed area of the triangle in the XY
					// plane. Only its magnitude is added, so turns in either direction accumulate.
					m_acumulatedTriganleAreas += Mathf.Abs(area);
					
					if(!m_dontAddAnyMoreRows)
					{
						// A row is forced once a whole lifeTime passes without one, so a
						// slow-moving head still leaves points that can expire.
						if(m_timeAlive - m_lastRowAddedTime > lifeTime)
						{
							AddCurrentRow();
						}
						else if(m_acumulatedTriganleAreas > minimumAccumArea || (p1 - p2).sqrMagnitude > maxDistanceSqr)
						{
							AddCurrentRow();
						}
					}
					
					UpdateMesh();
				}
			}
		}
		
		void OnDestroy()
		{
			if(trailObj != null)
			{
				Destroy(trailObj);
			}
		}

		/// <summary>
		/// Unregisters from the manager and, once Awake has built trailObj, wipes the rows;
		/// StopEmitting then sees a zero age and deactivates trailObj.
		/// </summary>
		void OnDisable()
		{
			if(m_trailTailManager != null)
			{
				m_trailTailManager.TrailDisabled(this, updateRate);
				m_registered = false;
			}

			if(trailObj != null)
			{
				ClearTrail();
				StopEmitting();
			}
		}

		/// <summary>
		/// Unity calls this before Start, so the manager is fetched here as well. m_registered
		/// prevents a second registration on repeated enables.
		/// </summary>
		void OnEnable()
		{
			if(!m_registered)
			{
				m_trailTailManager = TrailTailManager.Get();
				m_trailTailManager.TrailEnabled(this, updateRate);
				m_registered = true;
			}
			
			if(trailObj != null && startOn)
			{
				StartEmitting();
			}
		}
		
		private TrailTailManager.UpdateRate GetUpdateRate()
		{
			if(minimumAccumArea > 0.11f)
			{
				return TrailTailManager.UpdateRate.Low;
			}
			else
			{
				return TrailTailManager.UpdateRate.High;
			}
		}
		
		public void SetMaterial(Material material)
		{
			m_trailRenderer.material = material;
		}
		
		public void SetMaterialColor(Color color)
		{
			m_trailRenderer.material.color = color;
		}
		
		/// <summary>
		/// The shader is replaced on the renderer's material instance. UpdateMesh writes vertex
		/// colours only while this flag is true, so the alpha fade needs the vertex-colour shader.
		/// </summary>
		private void OnTransparentRamp(bool value)
		{
			m_transparentRamp = value;
			
			if(m_transparentRamp)
			{
				m_trailRenderer.material.shader = Shader.Find("lemon/Transparent/VertexColorLit");
			}
			else
			{
				m_trailRenderer.material.shader = Shader.Find("Diffuse");
			}
		}
		
		/// <summary>
		/// Resets the trail to empty: rows go back to the pool, the mesh is emptied, and the clock
		/// and length return to zero. m_previousRow is marked with -1 so the next added row adds no
		/// length.
		/// </summary>
		public void ClearTrail()
		{
			for(int i = 0; i < m_rows.Count; i++)
			{
				RecycleTrailRow(m_rows[i]);
			}

			m_rows.Clear();
			
			m_mesh.Clear();
			m_timeAlive = 0.0f;
			m_trailCurrentLength = 0.0f;
			m_previousRow.createdAtTime = -1;
		}
		
		/// <summary>
		/// With no elapsed age there is nothing to draw, so the object is hidden. Otherwise a
		/// closing row at the head fixes the end point. Once off, DoUpdate no longer rebuilds the
		/// mesh except after anchor motion.
		/// </summary>
		public void StopEmitting()
		{
			if(m_timeAlive <= 0.001f)
			{
				trailObj.SetActive(false);
			}
			else
			{
				AddCurrentRow();
			}
			
			m_isOn = false;
		}
		
		/// <summary>
		/// The anchor baseline is reset so that parent motion made while off is not applied on the
		/// next update.
		/// </summary>
		public void StartEmitting()
		{
			m_lastAnchorPosition = Vector3.zero;
			if(trailAnchorParent != null)
			{
				m_lastAnchorPosition = trailAnchorParent.position;
			}

			// only start a new trail if it was cleared
			if(m_rows.Count == 0)
			{
				if(!m_dontAddAnyMoreRows)
				{
					m_currentRowPosition = transform.position;
					m_previousRow = NeedTrailRow(m_currentRowPosition + transform.TransformDirection(trailDirection)*0.01f, m_timeAlive);
					m_rows.Add(NeedTrailRow(m_currentRowPosition, 0));
				}
				
				m_lastRowAddedTime = m_timeAlive;

				// The tail-end pose starts at the head, pointing along the trail direction, until
				// UpdateMesh computes it.
				m_endOfTailPosition = m_currentRowPosition;
				m_endOfTailRotation = Quaternion.LookRotation(Vector3.forward, transform.TransformDirection(trailDirection));
			}
			
			trailObj.SetActive(true);
			m_currentLifeTime = lifeTime;
			m_isOn = true;
		}
		
		public Action ShowTrailTail()
		{
			return m_showTrailAction;
		}

		public bool IsOn()
		{
			return m_isOn;
		}

		/// <summary>
		/// Tweens lifeTime down to 0 over hideTime; see TrailLifeTimeInterpolation.
		/// </summary>
		public Action GenerateHideTrailTail(float hideTime)
		{
			return new TrailLifeTimeInterpolation(this, 0.0f, hideTime, Ease.InSin);
		}
		
		/// <summary>
		/// Wrapped in an ActionList; the inner action reverses the trail so that it withdraws from
		/// the opposite end.
		/// </summary>
		public Action GenerateInverseHideTrailTail(float hideTime)
		{
			ActionList actions = new ActionList();
			actions.Add(new InverseTrailLifeTimeInterpolation(this, 0.0f, hideTime, Ease.InSin));
			return actions;
		}

		private Vector3 m_endOfTailPosition;
		private Quaternion m_endOfTailRotation;
		/// <summary>
		/// When on, the object is placed at the tail end pose last computed by UpdateMesh or
		/// StartEmitting; when off, only the position is set, and it is set to this trail's
		/// transform.
		/// </summary>
		public void SetAtEndOfTRail(Transform objTransform)
		{
			if(!m_isOn)
			{
				objTransform.position = transform.position;
			}
			else
			{
				objTransform.position = m_endOfTailPosition;
				objTransform.rotation = m_endOfTailRotation;
			}
		}

		/// <summary>
		/// The pooled trail is deactivated and later reactivated by NeedTrailTail during a Split.
		/// </summary>
		public void RecycleTrailTail(TrailTail trailTail)
		{
			trailTail.gameObject.SetActive(false);
			m_trailPoolForSplit.Enqueue(trailTail);
		}

		public TrailTail Split(Vector3 point)
		{
			return Split(point, -1f);
		}

		/// <summary>
		/// Picks the row nearest to point. An expectedProgress of 0 or more adds |expectedProgress
		/// - i/count| to each squared distance; for example, with 4 rows and expectedProgress 0.5,
		/// row 2 has no penalty and row 0 gets 0.5. The default of -1 turns the penalty off. The
		/// result is null only when there are no rows.
		/// </summary>
		public TrailTail Split(Vector3 point, float expectedProgress)
		{
			int closestRow = -1;
			float closestSqDist = Mathf.Infinity;
			int i = 0;
			for (int count = m_rows.Count; i < count; i++)
			{
				float sqDist = (m_rows[i].position - point).sqrMagnitude;
				if (expectedProgress > -0.5f)
				{
					float progress = (float)i / (float)count;
					float progressDist = Mathf.Abs(expectedProgress - progress);
					sqDist += progressDist;
				}
				if (sqDist < closestSqDist)
				{
					closestRow = i;
					closestSqDist = sqDist;
				}
			}
			if (closestRow != -1)
			{
				return Split(closestRow);
			}

			return null;
		}

		/// <summary>
		/// This trail keeps rows rowIndex..end, the newer part, and the returned trail takes rows
		/// 0..rowIndex-1, the older part. Each trail's transform is moved to its own newest row. A
		/// trail from AddComponent has already run Awake and OnEnable, so the settings are copied
		/// in afterwards.
		/// </summary>
		private TrailTail Split(int rowIndex)
		{
			// The new trail keeps the same material instance, and gets its own copy of trailWidths,
			// so the inverse hide's in-place reversal leaves this trail's widths alone.
			TrailTail newTrail = NeedTrailTail();
			newTrail.m_trailTailManager = m_trailTailManager;
			newTrail.SetMaterial(m_trailRenderer.material);
			newTrail.trailDirection = trailDirection;
			newTrail.minimumAccumArea = minimumAccumArea;
			newTrail.maxDistanceSqr = maxDistanceSqr;
			newTrail.trailWidths = (float[])trailWidths.Clone();
			// OnEnable registered the new trail under its own updateRate, so it is moved to this
			// trail's bucket.
			if(newTrail.updateRate != updateRate)
			{
				newTrail.m_trailTailManager.TrailDisabled(newTrail, newTrail.updateRate);
				newTrail.m_trailTailManager.TrailEnabled(newTrail, updateRate);
			}
			newTrail.updateRate = updateRate;

			newTrail.lifeTime = lifeTime;
			newTrail.m_currentLifeTime = lifeTime;
			newTrail.m_timeAlive = m_timeAlive;
			
			// The older half is created off, so it only changes through actions, such as the
			// inverse hide.
			newTrail.startOn = false;
			newTrail.m_isOn = false;

			List<TrailRow> otherTrailRows = new List<TrailRow>();
			otherTrailRows = m_rows.GetRange(rowIndex, m_rows.Count - rowIndex);

			List<TrailRow> currentTrailRows = new List<TrailRow>();
			currentTrailRows = m_rows.GetRange(0, rowIndex);

			// If rowIndex is 0, this trail keeps every row and the new trail is cleared at this
			// trail's position.
			if(otherTrailRows.Count > 0)
			{
				transform.position = otherTrailRows[otherTrailRows.Count-1].position;
				SetTrailRows(otherTrailRows, otherTrailRows[0].createdAtTime);
			}
			else
			{
				ClearTrail();
			}

			if(currentTrailRows.Count > 0)
			{
				newTrail.transform.position = currentTrailRows[currentTrailRows.Count-1].position;
				newTrail.SetTrailRows(currentTrailRows, currentTrailRows[0].createdAtTime);
			}
			else
			{
				newTrail.transform.position = transform.position;
				newTrail.ClearTrail();
			}
			return newTrail;
		}
		
		/// <summary>
		/// Reuses a trail from RecycleTrailTail when available; otherwise creates a new root
		/// GameObject.
		/// </summary>
		private TrailTail NeedTrailTail()
		{
			if (m_trailPoolForSplit.Count > 0)
			{
				var trailTail = m_trailPoolForSplit.Dequeue();
				trailTail.gameObject.SetActive(true);
				return trailTail;
			}
			var go = new GameObject("TrailPart("+gameObject.name+")");
			var newTrail = go.AddComponent<TrailTail>();
			return newTrail;
		}
		
		/// <summary>
		/// Rebuilds the trail from a row list, shifting every stamp by -timeOffset. m_timeAlive is
		/// set to the newest row's shifted stamp, so that row has age 0; for example, stamps 3, 4,
		/// 6 with offset 3 become 0, 1, 3, and m_timeAlive becomes 3.
		/// </summary>
		private void SetTrailRows(List<TrailRow> trailRows, float timeOffset)
		{
			ClearTrail();
			if(trailRows.Count > 0)
			{
				m_timeAlive = trailRows[trailRows.Count-1].createdAtTime - timeOffset;
			}

			m_currentRowPosition = transform.position;

			// When frozen, the head sits on the last given row instead of on the transform.
			if (m_dontAddAnyMoreRows && trailRows.Count > 0)
			{
				m_currentRowPosition = trailRows[trailRows.Count-1].position;
			}

			m_previousRow = NeedTrailRow(m_currentRowPosition + transform.TransformDirection(trailDirection)*0.01f, m_timeAlive);

			for(int i = 0; i < trailRows.Count; i++)
			{
				AddNewRow(trailRows[i].position, trailRows[i].createdAtTime-timeOffset);
			}

			UpdateMesh();
		}
		
		/// <summary>
		/// The sum of stored segment lengths plus the open segment from the newest row to the
		/// transform; returns 0 with no rows.
		/// </summary>
		public float GetTrailLength()
		{
			if (m_rows.Count < 1)
				return 0.0f;

			return m_trailCurrentLength + Vector3.Distance(m_rows[m_rows.Count-1].position, transform.position);
		}
		
		/// <summary>
		/// The row is placed 0.01 units behind the head along the world trail direction.
		/// </summary>
		private void AddCurrentRow()
		{
			AddNewRow(m_currentRowPosition - transform.TransformDirection(trailDirection)*0.01f, m_timeAlive);
		}
		
		/// <summary>
		/// Extends the running length unless m_previousRow is marked unstamped, then makes the new
		/// row the reference for the next area and distance tests.
		/// </summary>
		private void AddNewRow(Vector3 position, float time)
		{
			TrailRow row = NeedTrailRow(position, time);
			
			// only add the distance if it is not the first row
			if(m_previousRow.createdAtTime > 0)
			{
				m_trailCurrentLength += Vector3.Distance(row.position, m_previousRow.position);
			}
			
			m_rows.Add(row);

			m_acumulatedTriganleAreas = 0.0f;
			m_lastRowAddedTime = m_timeAlive;
			m_previousRow = row;
		}
		
		/// <summary>
		/// TrailRow is a struct, so the pooled value is a copy whose two fields are then
		/// overwritten.
		/// </summary>
		private TrailRow NeedTrailRow(Vector3 position, float time)
		{
			if(m_unusedTrailsPool.Count > 0)
			{
				TrailRow row = m_unusedTrailsPool.Dequeue();
				row.position = position;
				row.createdAtTime = time;

				return row;
			}
			else
			{
				return new TrailRow(position, time);
			}
		}
		
		private void RecycleTrailRow(TrailRow trailRow)
		{
			m_unusedTrailsPool.Enqueue(trailRow);
		}

		/// <summary>
		/// Mesh row k uses vertices 2k and 2k+1. Rows 0..Count-1 mirror m_rows and one extra row at
		/// numRows-1 is the head. Rows are written from head to tail, trimming expired rows on the
		/// way and ending at an interpolated tail point.
		/// </summary>
		private void UpdateMesh()
		{
			int numRows = m_rows.Count+1;
			if(numRows <= 1)
			{
				return;
			}
			int numVerts = numRows * 2;
			
			Vector3[] vertices;
			Vector3[] normals;
			Vector2[] uvs;
			Color[] colors;
			int[] triangles;
			
			// The manager's arrays may be longer than numVerts; the loop below fills the spare
			// rows.
			m_trailTailManager.RequestTemporaryArraysOfSize(numVerts, out vertices, out normals, out uvs, out colors, out triangles);
			
			float prevCreatedTime = m_timeAlive;
			Vector3 deltaPos = transform.position + transform.TransformDirection(trailDirection);
			
			if (m_dontAddAnyMoreRows)
			{
				deltaPos = m_rows[m_rows.Count-1].position;
			}

			// color
			Color oldColor = Color.white;
			Color invisibleColor = new Color(oldColor.r, oldColor.g, oldColor.b, 0.0f);
			// Spare rows are stacked at the head, so the quads between them have zero area.
			for (int i = numRows; i < vertices.Length/2; i++)
			{
				SetupQuad(i, numRows, deltaPos, m_currentRowPosition, m_currentRowPosition, 0, vertices, uvs, triangles, colors, oldColor);
			}

			// The head row points away from a spot one unit ahead along the trail direction, or
			// from the last row when frozen; input progress 0 gives it the last entry of
			// trailWidths.
			SetupQuad(numRows-1, numRows, deltaPos, m_currentRowPosition, m_currentRowPosition, 0, vertices, uvs, triangles, colors, oldColor);
			
			deltaPos = m_currentRowPosition;
			TrailRow newRow = m_rows[0];
			int rowIndex = 0;
			for(int i = numRows-2; i >= 1; i--)
			{
				// time has expired: we don't contribute anymore
				if(m_rows[i].createdAtTime < m_timeAlive-currentLifeTime)
				{
					// The first expired row found walking from newest to oldest becomes the
					// fade-out target, and every older row is dropped along with its length. The
					// mesh indices still use the layout from before the removal.
					rowIndex = i;
					newRow = m_rows[rowIndex];
					
					// remove old distance
					for(int j = 0; j < i; j++)
					{
						m_trailCurrentLength -= Vector3.Distance(m_rows[j].position, m_rows[j+1].position);
					}

					// add to pool
					for(int j = 0; j < i; j++)
					{
						RecycleTrailRow(m_rows[j]);
					}

					m_rows.RemoveRange(0, i);
					break;
				}
				
				Vector3 curPos = m_rows[i].position;
				Vector3 nextPos = m_rows[i-1].position;
				
				float currentTime = 0;

				// Row age as a fraction of currentLifeTime; for example, a row 0.25 s old with a
				// lifetime of 1 gives 0.25. It drives width, u coordinate and alpha.
				if (currentLifeTime > 0)
				{
					currentTime = ((m_timeAlive-m_rows[i].createdAtTime)/currentLifeTime);
				}
				
				float easeTime = Easings.InterpolateEase(colorTransparentEase, currentTime);
				easeTime = currentTime * currentTime * currentTime;
				Color colorEase = Color.Lerp(oldColor, invisibleColor, easeTime);

				SetupQuad(i, numRows, deltaPos, curPos, nextPos, currentTime, vertices, uvs, triangles, colors, colorEase);
				
				deltaPos = curPos;
				prevCreatedTime = m_rows[i].createdAtTime;
			}

			// interpolate with the last trail row
			float r = (Mathf.Clamp01(currentLifeTime - (m_timeAlive-prevCreatedTime)))/(prevCreatedTime - newRow.createdAtTime);
			// r places the tail end between the last drawn row and newRow. For example, with
			// currentLifeTime 1 and m_timeAlive 5.2, a previous row stamped 4.5 and newRow stamped
			// 4.0 give r = (1 - 0.7) / 0.5 = 0.6, so the tail end is 60% of the way toward newRow.
			Vector3 endPosition = newRow.position;
			Vector3 interpolatedPos = Vector3.Lerp(deltaPos, endPosition, r);
			SetupQuad(rowIndex, numRows, deltaPos, interpolatedPos, interpolatedPos, 1.0f, vertices, uvs, triangles, colors, invisibleColor);

			m_endOfTailPosition = interpolatedPos;
			// The stored tail pose looks along Vector3.forward with its up axis along the last
			// segment; SetAtEndOfTRail and the light update read it.
			m_endOfTailRotation = Quaternion.LookRotation(Vector3.forward, (interpolatedPos - deltaPos).normalized);

			// loop the rest of the rows, but stay invisible
			for(int i = rowIndex-1; i >= 0; i--)
			{
				// Rows before the target collapse onto the tail end and are given the invisible
				// colour.
				SetupQuad(i, numRows, deltaPos, interpolatedPos, interpolatedPos, 1.0f, vertices, uvs, triangles, colors, invisibleColor);
			}

			m_mesh.Clear();
			m_mesh.vertices = vertices;
			// Colours are skipped unless the vertex-colour shader is active.
			if(transparentRamp)
			{
				m_mesh.colors = colors;
			}
			m_mesh.uv = uvs;
			m_mesh.triangles = triangles;
			m_mesh.normals = normals;
		}

		/// <summary>
		/// trailProgress arrives as 0 at the head and 1 at the tail and is inverted first, so the
		/// width lookup and the u coordinate run 1 at the head and 0 at the tail.
		/// </summary>
		private void SetupQuad(int rowIndex, int numRows, Vector3 previousPoint, Vector3 currentPoint, Vector3 nextPoint, float trailProgress, Vector3[] vertices, Vector2[] uvs, int[] triangles, Color[] colors, Color color)
		{
			trailProgress = 1 - trailProgress;
			// interpolate the width of the trail if we have more than one width specified
			float width;
			// With no widths a default of 0.1 is used. With three or more, iTotalIndex is kept
			// below the last index so the +1 lookup stays inside the array.
			if (trailWidths.Length == 0)
			{
				width = 0.1f; 
			}
			else if (trailWidths.Length == 1)
			{
				width = trailWidths[0]; 
			}
			else if (trailWidths.Length == 2)
			{
				width = Mathf.Lerp(trailWidths[0], trailWidths[1], trailProgress);
			}
			else // use the width lookup table
			{
				// Example with three widths and an inverted progress of 0.75: fTotalIndex 1.5
				// gives iTotalIndex 1 and intraIndexProgress 0.5, so the width is halfway between
				// trailWidths[1] and trailWidths[2].
				float fTotalIndex = trailProgress * (float)(trailWidths.Length - 1);
				int iTotalIndex = Mathf.Min(Mathf.FloorToInt(fTotalIndex), trailWidths.Length - 2);
				float intraIndexProgress = Mathf.InverseLerp((float)iTotalIndex, (float)(iTotalIndex + 1), fTotalIndex);
				width = Mathf.Lerp(trailWidths[iTotalIndex], trailWidths[iTotalIndex + 1], intraIndexProgress);
			}


			// take scale into account
			if (transform.parent != null)
			{
				// Only the parent's x scale is applied.
				width *= transform.parent.lossyScale.x;
			}

			// The side direction is perpendicular both to the segment and to Vector3.forward, so
			// the ribbon lies in the XY plane, facing along Z.
			Vector3 relativePos = Vector3.Cross((previousPoint - nextPoint).normalized, Vector3.forward).normalized;
			vertices[rowIndex*2] = currentPoint + relativePos*width*0.5f;
			vertices[rowIndex*2+1] = currentPoint - relativePos*width*0.5f;
			
			colors[rowIndex*2] = color;
			colors[rowIndex*2+1] = color;
			
			// UVs are indexed by vertex, two per row.
			uvs[rowIndex*2] = new Vector2(trailProgress, 0);
			uvs[rowIndex*2+1] = new Vector2(trailProgress, 1);
			
			if(rowIndex > 0)
			{
				// Each row after the first closes one quad with the previous row using six
				// indices. For example, rowIndex 3 writes slots 12–17 as 4, 5, 6 and 7, 6, 5.
				int startTriangleIndex = (rowIndex-1)*6;
				int idx = rowIndex*2;
				
				triangles[startTriangleIndex]    = idx-2;
				triangles[startTriangleIndex+1]  = idx-1;
				triangles[startTriangleIndex+2]  = idx;
				triangles[startTriangleIndex+3]  = idx+1;
				triangles[startTriangleIndex+4]  = idx;
				triangles[startTriangleIndex+5]  = idx-1;
			}
		}
		
		/// <summary>
		/// Tweens a lifetime value and maps it into currentLifeTime each step, restarting emission
		/// so the trail keeps rebuilding while it shrinks or grows.
		/// </summary>
		private class TrailLifeTimeInterpolation : FloatInterpolation
		{
			private TrailTail m_trailTail;
			private float m_targetLifeTime;
			private float m_time;
			private float m_initTime;

			public TrailLifeTimeInterpolation(TrailTail trailTail, float targetLifeTime, float time, Ease style) : base(trailTail.lifeTime, targetLifeTime, time, style)
			{
				m_time = time;
				m_trailTail = trailTail;
				m_targetLifeTime = targetLifeTime;
			}

			public void SetTargetLifeTime(float targetLifeTime)
			{
				m_targetLifeTime = targetLifeTime;
			}

			public void SetStartLifeTime(float startLifeTime)
			{
				m_start = startLifeTime;
			}

			protected override void OnStart()
			{
				// When hiding, the duration is capped by the trail length read as seconds; for
				// example, a length of 0.4 with a hide time of 1 takes 0.4 s.
				if (m_targetLifeTime < 0.001f)
				{
					m_time = Mathf.Clamp(m_trailTail.GetTrailLength(), 0, m_time);
				}
				// The tween restarts from the lifetime actually visible, which is at most the
				// trail's age. A trail that is off, has no age and is hiding is left as it is.
				if(m_trailTail.m_isOn || m_targetLifeTime > 0.001f || m_trailTail.m_timeAlive > 0.001f)
				{
					m_initTime = Mathf.Min(m_trailTail.m_timeAlive, m_trailTail.currentLifeTime);
					m_trailTail.StartEmitting();
					Set(m_initTime, m_targetLifeTime, m_time, m_ease);
				}

				base.OnStart();
			}
			
			protected override ActionStatus Step()
			{
				ActionStatus status = base.Step();
				// The tween value is raised by however much the capped age has grown since the
				// start. For example, initTime 0.5, age grown to 0.8 with lifeTime 1 and a tween
				// value of 0.3 give 0.3 + 0.3 = 0.6.
				m_trailTail.currentLifeTime = val + (Mathf.Min(m_trailTail.m_timeAlive, m_trailTail.lifeTime) - m_initTime);
				return status;
			}

			protected override void OnFinish()
			{
				// A completed hide leaves an empty, stopped trail.
				if(m_targetLifeTime < 0.001f)
				{
					m_trailTail.ClearTrail();
					m_trailTail.StopEmitting();
				}
				
				base.OnFinish();
			}
		}

		/// <summary>
		/// Plays the hide from the opposite end by reversing the rows, freezing the head at the old
		/// tail, and reversing the widths for the duration.
		/// </summary>
		private class InverseTrailLifeTimeInterpolation : TrailLifeTimeInterpolation
		{
			private TrailTail m_trailTail;
			private bool m_isReversed;

			public InverseTrailLifeTimeInterpolation(TrailTail trailTail, float targetLifeTime, float time, Ease style) : base(trailTail, targetLifeTime, time, style)
			{
				m_trailTail = trailTail;
			}

			protected override void OnStart()
			{
				m_trailTail.m_dontAddAnyMoreRows = true;

				List<TrailTail.TrailRow> invertedOrderRows = new List<TrailRow>(m_trailTail.m_rows);
				invertedOrderRows.Reverse();

				// fix times
				if (invertedOrderRows.Count > 0)
				{
					// The first reversed row, the old newest, takes the old oldest stamp, and each
					// following row keeps the original gap in reverse. For example, stamps 1, 2, 4
					// reversed give 1, 3, 4.
					TrailRow auxRow = invertedOrderRows[0];
					float oldDate = auxRow.createdAtTime;
					float paddedTime = m_trailTail.m_rows[0].createdAtTime; // add the beginning of time so that it ends where it began
					auxRow.createdAtTime = paddedTime;
					invertedOrderRows[0] = auxRow;

					for (int i = 1; i < invertedOrderRows.Count; i++)
					{
						auxRow = invertedOrderRows[i];
						float timeDiff = oldDate - auxRow.createdAtTime;
						oldDate = auxRow.createdAtTime;
						auxRow.createdAtTime = invertedOrderRows[i-1].createdAtTime + timeDiff;
						invertedOrderRows[i] = auxRow;
					}			
				}

				m_trailTail.SetTrailRows(invertedOrderRows, 0);

				// The width table is reversed in place, so OnFinish and OnStop reverse it back;
				// m_isReversed ensures this happens only once.
				System.Array.Reverse(m_trailTail.trailWidths);
				m_isReversed = true;

				base.OnStart();
			}

			protected override void OnFinish()
			{
				if (m_isReversed)
				{
					System.Array.Reverse(m_trailTail.trailWidths);
					m_trailTail.m_dontAddAnyMoreRows = false;
					m_isReversed = false;
				}
				
				base.OnFinish();
			}
			
			protected override void OnStop()
			{
				if(m_isReversed)
				{
					System.Array.Reverse(m_trailTail.trailWidths);
					m_trailTail.m_dontAddAnyMoreRows = false;
					m_isReversed = false;
				}
 				
				base.OnStop();
			}
		}
	}
	
	/// <summary>
	/// Does its work in a single step and finishes at once; with clear set, the trail is wiped
	/// before stopping, so it is hidden instead of keeping its last rows.
	/// </summary>
	public class StopTrailTail : Action
	{
		private TrailTail m_trailTail;
		private bool m_clear;
		
		public StopTrailTail(TrailTail trailTail, bool clear)
		{
			m_trailTail = trailTail;
			m_clear = clear;
		}
		
		protected override ActionStatus Step()
		{
			if(m_clear)
			{
				m_trailTail.ClearTrail();
			}
			m_trailTail.StopEmitting();
			
			return ActionStatus.Stopped;
		}
	}
	
	/// <summary>
	/// Wipes the trail and starts it again from the current position in one step.
	/// </summary>
	public class StartTrailTail : Action
	{
		private TrailTail m_trailTail;
		
		public StartTrailTail(TrailTail trailTail)
		{
			m_trailTail = trailTail;
		}
		
		protected override ActionStatus Step()
		{
			m_trailTail.ClearTrail();
			m_trailTail.StartEmitting();

			return ActionStatus.Stopped;
		}
	}

	/// <summary>
	/// Launches every splitter piece away from origin with random noise and then shrinks it. Each
	/// piece starts after a delay that grows with its index distance from the piece nearest origin.
	/// </summary>
	public class TrailTailExplosion : ActionParallelList
	{
		private TriangleSplitter m_splitter;
		private Vector3 m_origin;
		private float m_power;
		private float m_expansionTime;
		private Ease m_expansionEase;
		private float m_scaleMinTime;
		private float m_scaleMaxTime;
		private Ease m_scaleEase;
		
		public TrailTailExplosion(TriangleSplitter splitter, Vector3 origin, float power, float expansionTime, Ease expansionEase, 
		                          float scaleMinTime, float scaleMaxTime, Ease scaleEase)
		{
			m_splitter = splitter;
			Set(origin, power, expansionTime, expansionEase, scaleMinTime, scaleMaxTime, scaleEase);
		}
		
		public void Set(Vector3 origin, float power, float expansionSpeed, Ease expansionEase, float scaleMinTime, float scaleMaxTime, Ease scaleEase)
		{
			m_origin = origin;
			m_power = power;
			m_expansionTime = expansionSpeed;
			m_expansionEase = expansionEase;
			m_scaleMinTime = scaleMinTime;
			m_scaleMaxTime = scaleMaxTime;
			m_scaleEase = scaleEase;
		}
		
		protected override void OnStart()
		{
			float impulseNoise = 0.5f;

			int closestPiece = -1;
			float closestSqDist = Mathf.Infinity;
			for (int i = 0; i < m_splitter.numPieces; i++)
			{
				float sqDist = (m_splitter.pieces[i].transform.position - m_origin).sqrMagnitude;
				if (sqDist < closestSqDist)
				{
					closestPiece = i;
					closestSqDist = sqDist;
				}
			}
			
			for(int i = 0; i < m_splitter.numPieces; i++)
			{
				// The direction is normalized before the noise is added, so power scales a vector
				// whose length is near 1 but varies.
				Vector3 vel = m_splitter.pieces[i].transform.position - m_origin;
				vel.Normalize();
				vel += new Vector3(Random.Range(-impulseNoise, impulseNoise), Random.Range(-impulseNoise, impulseNoise), Random.Range(-impulseNoise, impulseNoise));
				
				float pieceDist = Mathf.Abs(i - closestPiece);
				
				Rigidbody body = m_splitter.pieces[i].GetComponent<Rigidbody>();
				SetVelocityAction velAction = new SetVelocityAction(body, vel * m_power);
				SetAngularVelocityAction angVelAction = 
					new SetAngularVelocityAction(body, new Vector3(0.0f, 0.0f, 
					                                               Random.Range(-impulseNoise, impulseNoise) * vel.sqrMagnitude * m_power * m_power));
				
				// For example, with 5 pieces, nearest piece 2 and piece 4, the input is 2/4 ×
				// expansionTime before the ease is applied. Velocity and spin share this delay.
				float t = Easings.InterpolateEase(m_expansionEase, pieceDist/(m_splitter.numPieces-1) * m_expansionTime);
				
				Add(new DelayedAction(velAction, t));
				Add(new DelayedAction(angVelAction, t));
			}
			
			for(int i = 0; i < m_splitter.numPieces; i++)
			{
				float pieceDist = Mathf.Abs(i - closestPiece);
				
				// Each piece shrinks to 0.01 scale over a random duration between the min and max
				// times, after the same delay.
				ScaleInterpolation scaleAction = new ScaleInterpolation(m_splitter.pieces[i].transform, Vector3.one*0.01f, 
				                                                        Random.Range(m_scaleMinTime, m_scaleMaxTime), m_scaleEase);
				float t = Easings.InterpolateEase(m_expansionEase, pieceDist/(m_splitter.numPieces-1) * m_expansionTime);
				
				Add(new DelayedAction(scaleAction, t));
			}
			
			base.OnStart();
		}
	}

	/// <summary>
	/// Splits the trail at a point, then hides both halves together: this trail keeps the newer
	/// half and hides normally, while the older half hides from the opposite end.
	/// </summary>
	public class SplitAndHideTailAction : ActionParallelList
	{
		private TrailTail m_trailTail;
		private Vector3 m_splitPoint;
		private float m_hideTime;
		private TrailTail m_otherTrail;
		private float m_expectedProgress = -1;

		public SplitAndHideTailAction(TrailTail trailTail, Vector3 splitPoint, float hideTime)
		{
			m_trailTail = trailTail;
			m_splitPoint = splitPoint;
			m_hideTime = hideTime;
		}
		public SplitAndHideTailAction(TrailTail trailTail, Vector3 splitPoint, float expectedProgress, float hideTime)
		{
			m_trailTail = trailTail;
			m_splitPoint = splitPoint;
			m_expectedProgress = expectedProgress;
			m_hideTime = hideTime;
		}

		protected override void OnStart()
		{
			m_otherTrail = m_trailTail.Split(m_splitPoint, m_expectedProgress);
			Add(m_trailTail.GenerateHideTrailTail(m_hideTime));

			if (m_otherTrail != null)
			{
				Add(m_otherTrail.GenerateInverseHideTrailTail(m_hideTime));
			}

			base.OnStart();
		}

		protected override void OnFinish()
		{
			// The split-off trail is returned to this trail's pool only after both hides have
			// finished.
			base.OnFinish();
			if (m_otherTrail != null)
			{
				m_trailTail.RecycleTrailTail(m_otherTrail);
			}
		}
	}

	public class DestroyTrailInPieces : ActionList
	{
		private TrailTail m_trailTail;
		private Vector3 m_splitPoint;
		private float m_destroyPower;
		private float m_destroyTime;
		private TriangleSplitter m_triangleSplitter;

		public DestroyTrailInPieces(TriangleSplitter triangleSplitter, TrailTail trailTail, Vector3 splitPoint, float destroyPower, float destroyTime)
		{
			m_triangleSplitter = triangleSplitter;
			m_trailTail = trailTail;
			m_splitPoint = splitPoint;
			m_destroyPower = destroyPower;
			m_destroyTime = destroyTime;
		}

		protected override void OnStart()
		{
			TrailTailExplosion explosion = new TrailTailExplosion(m_triangleSplitter, m_splitPoint, m_destroyPower, m_destroyTime, Ease.OutSin,
			                                        1f, 1.5f, Ease.InCubic);
			// The pieces' parent is activated, exploded, then deactivated, with the actions added
			// in that order; the trail's renderer is hidden immediately so that only the pieces
			// show.
			Add(new ActivateGameObject(m_triangleSplitter.parent, true));
			Add(explosion);
			Add(new ActivateGameObject(m_triangleSplitter.parent, false));
			m_trailTail.trailObj.GetComponent<Renderer>().enabled = false;
			base.OnStart();
		}
	}

	
} // namespace
