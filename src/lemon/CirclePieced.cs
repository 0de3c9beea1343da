/*
 * Splits a disc into concentric rings of Circle pieces and drives their physics and shatter
 * effects. Init creates a child object per ring, each holding one full Circle. AddCut records
 * sorted cut angles per ring and adds a Circle from the second cut on, and UpdateCircles reshapes
 * the ring's pieces into consecutive arcs. The other methods walk the same ring-by-piece lists to
 * switch colliders, rigidbodies, renderers, layers and colours, to push pieces with explosion
 * forces, to return them to rest, or to build timed action lists that break pieces into
 * TriangleSplitter chunks. All lists are created in Init, so it must run first.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace lemon
{
	public class CirclePieced : LemonObject  {


		public int numSegments = 8;
		public float outRadius = 1f;
		public float inRadius;
		public float space;
		public float expandRadius = .32f;
		public float expandTime = .2f;
		public float expandConcentricFactor= 0.9f;
		public float expandInDelay =.06f;
		public Ease expandInterpolation;
		public float explosionRadious = 1f;
		public float explosionForce = 1f;
		public float recoverStrenght = 4f;

		/// <summary>
		/// Counts every Circle that GenerateCircle has created, across all rings.
		/// </summary>
		private int m_numCirclesPieces;

		private bool m_hasColliders = false;
		/// <summary>
		/// Holds the last value given to ActivateColliders, so Circles created later match the
		/// existing ones.
		/// </summary>
		private bool m_collidersActive;

		/// <summary>
		/// Created once in Init; ReconstructAction returns this same instance on every call.
		/// </summary>
		private Action m_reconstruct;

		public Transform m_recoverDummy, m_explosionDummy;

		//Base 1 rings
		public int numRings{
			get{
				return m_pieces.Count;
			}
		}

		/// <summary>
		/// The outer list is per ring, with index 0 innermost; each inner list holds that ring's
		/// pieces in cut order.
		/// </summary>
		private List <List<Piece>> m_pieces;

		private List <TriangleSplitter> m_trianglesSplitter;
		public List <TriangleSplitter> trianglesSplitter{
			get{
				return m_trianglesSplitter;
			}
		}
		/// <summary>
		/// Sorted cut angles per ring, in radians; once a ring has cuts, its piece count equals its
		/// cut count.
		/// </summary>
		private List <List<float>> m_cuts;

		protected Mesh m_mesh;

		private List<GameObject> m_cicleRings;
		/// <summary>
		/// The share of outRadius - inRadius that each ring takes; Init sets every entry to
		/// 1/numRings.
		/// </summary>
		private List<float> m_thickness;
		public int numCirclesPieces {get{ return m_numCirclesPieces;}}

		private ActionParallelList m_splitTriangles;
		public ActionParallelList splitTriangles {get{ return m_splitTriangles;}}

		public  bool hasColliders {
			get {
				return m_hasColliders;
			}
			set {
				SetColliders (value);
			}
		}

		public static CirclePieced GenerateGameObject(int numRings)
		{
			GameObject go = new GameObject();
			GameObject.Destroy(go.GetComponent<Collider>());
			CirclePieced circlePieced = go.AddComponent<CirclePieced>();
			circlePieced.Init(numRings);
			return circlePieced;
		}

		public static CirclePieced GenerateGameObject()
		{
			return GenerateGameObject(1);
		}

		public virtual void Init(int numRings)
		{
			// Zero or negative counts become a single ring; with 4 rings each gets a thickness of
			// 0.25.
			numRings = Mathf.Max(numRings, 1);
			float thic = 1f / numRings;

			m_cuts = new List<List<float>>();
			m_pieces = new List<List<Piece>>();
			m_cicleRings = new List<GameObject>();
			m_thickness = new List<float>();

			for (int r = 0; r < numRings; r++)
			{
				GameObject ring = new GameObject("ring "+ r);
				ring.transform.parent = transform;
				m_cicleRings.Add(ring);

				m_cuts.Add(new List<float>());
				m_pieces.Add(new List<Piece>());
				m_thickness.Add(thic);

				this.GenerateCircle(r);
				this.UpdateCircles(r);
			}

			m_reconstruct = new DelegateAction(Reconstruct);
		}

		public int GetNumPieces(int ringIndex){
			return m_pieces[ringIndex].Count;
		}

		public Circle GetPiece(int ringIndex, int pieceIndex)
		{
			return m_pieces[ringIndex][pieceIndex].circle;
		}

		public void AddCut(int ringIndex, float angle)
		{
			AddCut(ringIndex, angle, true);
		}

		public void AddCut(int ringIndex, float angle, bool updateCircles)
		{
			// C# % keeps the sign, so a negative angle stays negative and sorts before 0.
			angle %= (2 * Mathf.PI);
			m_cuts[ringIndex].Add(angle);
			m_cuts[ringIndex].Sort();

			// The first cut reuses the ring's initial full Circle, so a single cut still leaves
			// one whole circle; each further cut adds a piece.
			if (m_cuts[ringIndex].Count > 1)
				GenerateCircle(ringIndex);
			// Passing false lets a caller add several cuts and reshape the ring once.
			if (updateCircles)
				UpdateCircles(ringIndex);

		}

		private void GenerateCircle(int ringIndex)
		{
			// The new piece takes this object's numSegments, is parented under its ring, and
			// inherits the current color, activateRenderers and last collider state.
			Circle circle = Circle.GenerateGameObject();
			circle.name = "circle "+ m_pieces[ringIndex].Count;
			circle.numSegments = numSegments;
			circle.THISISFUCKINGJOSE2 = true;
			circle.Init();
			
			circle.transform.parent = m_cicleRings[ringIndex].transform;
			circle.transform.ResetLocal();
			
			
			circle.GetComponent<Renderer>().material.color = color;
			circle.GetComponent<Renderer>().enabled = activateRenderers;
			
			circle.ActivateColliders(m_collidersActive);
			
			m_pieces[ringIndex].Add(new Piece(circle));
			
			m_numCirclesPieces++;
		}

		public void UpdateCircles(int ringIndex)
		{
			float angle = 0;
			// Ring r starts at inRadius plus (outRadius - inRadius) times the thickness of rings 0
			// to r-1; with inRadius 0, outRadius 1 and two rings, ring 1 covers 0.5 to 1.
			float radiousTotal = outRadius - inRadius;
			float preRadious = 0;
			for (int i = 0; i < ringIndex; i++)
				preRadious += m_thickness[i];
			float radiousIn = inRadius + radiousTotal * preRadious;
			float radiousOut = inRadius + radiousTotal * (preRadious+ m_thickness[ringIndex]);

			//Si nomes no hi tenim cap tall fem un cercle complet el primer
			if (m_pieces[ringIndex].Count > 1)
			{
				// Piece i runs from cut i to cut i+1, and the last piece wraps to the first cut
				// plus 2π minus space. Its segment count scales with its share and is at least 4:
				// with cuts 0 and π/2, space 0 and numSegments 8, the pieces get 4 and 7 segments.
				for (int i = 0; i < m_cuts[ringIndex].Count; i++)
				{
					float endAngle;
					if (i != m_cuts[ringIndex].Count - 1)
					{
						endAngle = m_cuts[ringIndex][i + 1];
					}
					else
					{
						endAngle = m_cuts[ringIndex][0] + 2*Mathf.PI - space;
					}
					float pieceSpace = endAngle - m_cuts[ringIndex][i];
					float factor = pieceSpace / ((2*Mathf.PI) - space);

					Circle auxCircle = m_pieces[ringIndex][i].circle; 
					auxCircle.inRadius = radiousIn;
					auxCircle.outRadius = radiousOut;
					auxCircle.space = 2*Mathf.PI - pieceSpace;
					// Offsets add up piece lengths rather than the cut angles themselves, so piece
					// 0 starts at offset 0 whatever the first cut is.
					auxCircle.angleOffset = -angle;
					auxCircle.numSegments = Mathf.Max(4,(int)(numSegments * factor) + 1);

					auxCircle.RecentreMesh();
					angle += pieceSpace;
				}
			}
			else{
				// A ring with one piece keeps a full circle with the shared space gap; its
				// angleOffset and numSegments stay as they were when it was created.
				Circle auxCircle = m_pieces[ringIndex][0].circle; 
				auxCircle.inRadius = radiousIn;
				auxCircle.outRadius = radiousOut;
				auxCircle.space = space;
			}


		}

        public void ActivateRigidbodies(bool active)
        {
            for (int r = 0; r < numRings; r++)
            {
                for (int i = 0; i < m_pieces[r].Count; i++)
                {
                    // Every piece needs a Rigidbody here, for example from AddRigidBodies.
                    m_pieces[r][i].circle.GetComponent<Rigidbody>().isKinematic = !active;
                }
            }
        }

        public void ActivateColliders(bool active)
        {
			m_collidersActive = active;

			for (int r = 0; r < numRings; r++)
			{
				for (int i = 0; i < m_pieces[r].Count; i++)
				{
					m_pieces[r][i].circle.ActivateColliders(active);
				}
			}
		}

		public void AddExplosionForce(Vector3 origin, float radious, float force){
			for (int r = 0; r < numRings; r++)
			{
				for (int i = 0; i < m_pieces[r].Count; i++)
				{
					m_pieces[r][i].circle.GetComponent<Rigidbody>().AddExplosionForce(force, origin, radious);
				}
			}
		}

		/// <summary>
		/// Pieces still rendered get 30% of the force on their own Rigidbody. Hidden pieces pass
		/// the full force to a TriangleSplitter, if one is recorded on the Piece; only the timed
		/// splitter overload records one.
		/// </summary>
		public void AddInternalExplosionForce (Vector3 origin, float radious, float force){
			for (int r = 0; r < numRings; r++)
			{
				for (int i = 0; i < m_pieces[r].Count; i++)
				{
					Piece p = m_pieces[r][i];
					if(p.circle.GetComponent<Renderer>().enabled){
						p.circle.GetComponent<Rigidbody>().AddExplosionForce(force * 0.3f, origin, radious);
					}else if(p.splitter != null){
						p.splitter.AddExplosionForce(force, origin, radious);
					}
				}
			}
		}

		private void ExplodePiece(int ring, int index, float radious, float force){
			AddInternalExplosionForce(m_pieces[ring][index].circle.transform.position, radious, force);
		}

		/**
		 * Activates or deactivates the colliders of the structure.
		 * */
		private void SetColliders(bool value)
		{
			// Does nothing when the value is unchanged, so repeated sets do not touch every piece.
			if (m_hasColliders == value)
				return;

			m_hasColliders = value;
			for (int r = 0; r < numRings; r++)
				for (int i = 0; i < m_pieces[r].Count; i++)
					m_pieces[r][i].circle.hasColliders = m_hasColliders;
		}

		public Action CreateCollidersParallel()
		{
			//Creates all box colliders for all the circle pieces
			ActionList l = new ActionList();
			
			for (int r = 0; r < numRings; r++)
				for (int i = 0; i < m_pieces[r].Count; i++)
					l.Add(new CoroutineAction(m_pieces[r][i].circle.GenerateColliders()));
			
			return l;
		}

		private void SetLayer()
		{
			
		}

		public void AddRigidBodies()
		{
			for (int r = 0; r < numRings; r++)
				for (int i = 0; i < m_pieces[r].Count; i++)
					m_pieces[r][i].circle.AddRigidBody();
		}

		public void Reconstruct()
		{
			for (int r = 0; r < numRings; r++)
			{
				for (int i = 0; i < m_pieces[r].Count; i++)
				{
					
					// At rest, each piece sits at minus its meshOffset with no rotation; then
					// every stored splitter reconstructs too.
					m_pieces[r][i].circle.transform.localPosition = -m_pieces[r][i].circle.meshOffset;
					m_pieces[r][i].circle.transform.localRotation = Quaternion.identity;
				}
			}

			if(m_trianglesSplitter != null){
				for (int i = 0; i < m_trianglesSplitter.Count; i++)
				{

					m_trianglesSplitter[i].Reconstruct();
				}
			}
		}

		public Action ReconstructAction()
		{
			return m_reconstruct;
		}

		public ReconstructInterpolation GenerateReconstructInterpolation(float time, float minDelay, float maxDelay, Ease ease)
		{
			return new ReconstructInterpolation(this, minDelay, maxDelay, time, ease);
		}

		public ReconstructByAttraction GenerateReconstructByAttraction(float strenght, float minDelay = 0, float maxDelay = 0)
		{
			return new ReconstructByAttraction(this, minDelay, maxDelay, strenght, Ease.Explosion);
		}

		public ActionParallelList GenerateStopRigidbodyAction()
		{
			ActionParallelList p = new ActionParallelList();
			
			for (int r = 0; r < numRings; r++)
				for (int i = 0; i < m_pieces[r].Count; i++)
					p.Add(new StopRigidbodyAction(m_pieces[r][i].circle.GetComponent<Rigidbody>()));
			
			return p;
		}

		public override void ActivateRenderer(bool active)
		{
			base.ActivateRenderer(active);
			for (int r = 0; r < numRings; r++)
				for (int i = 0; i < m_pieces[r].Count; i++)
					m_pieces[r][i].circle.GetComponent<Renderer>().enabled = active;
		}

		public void SetLayerName(string name)
		{
			int layer = LayerMask.NameToLayer(name);
			// An unknown layer name gives -1 and leaves everything unchanged.
			if (layer < 0)
				return;

			gameObject.layer = layer;
			for (int r = 0; r < numRings; r++)
				for (int i = 0; i < m_pieces[r].Count; i++)
					m_pieces[r][i].circle.SetLayerName(name);
		}

	 	public void GeneratePiecesTriangleSpliters(int tesselationLevel){
			GeneratePiecesTriangleSpliters (tesselationLevel,0f);
		}

		/// <summary>
		/// Each piece gets a TriangleSplitter whose parent object is hidden. Its sequence shows
		/// that object, scales it and explodes its chunks in parallel, then hides it again. With
		/// maxDelay 0 all pieces start together. Otherwise each waits a random time up to maxDelay,
		/// ActivateComponents runs at that same moment, and the piece's renderer is hidden at once.
		/// </summary>
		public void GeneratePiecesTriangleSpliters(int tesselationLevel, float maxDelay){
			m_trianglesSplitter = new List<TriangleSplitter>();
			m_splitTriangles = new ActionParallelList();
			for (int r = 0; r < numRings; r++)
			{
				for (int i = 0; i < m_pieces[r].Count; i++)
				{
					GameObject aux = m_pieces[r][i].circle.gameObject;
					TriangleSplitter ai = aux.AddComponent<TriangleSplitter>();

					ai.Init(aux, tesselationLevel, 2);
					ai.parent.transform.parent = aux.transform;
					ai.parent.name = "baam "+ r +" "+ i;
					
					ChunksExplodeOriginAction ch = new ChunksExplodeOriginAction(ai, Vector3.zero, 10f);

					ActionParallelList r1 = new ActionParallelList();
					r1.Add(new ActivateGameObject(ai.parent, true));
					r1.Add(ai.GenerateScaleInterpolation(new Vector3(.1f, .1f, 1), 0, 0f, 0.5f, 0.6f, Ease.InCubic));
					r1.Add(ch);

					ActionList r2 = new ActionList();
					r2.Add(r1);
					r2.Add(new ActivateGameObject(ai.parent, false));

					//We disactivate it here because we have called the create meshes method
					ai.parent.SetActive(false);

					if(maxDelay == 0){
						m_splitTriangles.Add(r2);
					}else{
						float timelapse = UnityEngine.Random.Range(0, maxDelay);
						m_splitTriangles.Add(new DelayedAction(r2, timelapse));
						m_splitTriangles.Add(new DelayedAction(new ActivateComponents(aux, false, 1, false), timelapse));
						m_pieces[r][i].circle.GetComponent<Renderer>().enabled = false;
					}
					m_trianglesSplitter.Add(ai);


				}
			}
			
		}

		public void GeneratePiecesTriangleSpliters(int tesselationLevel, float totalTime, float waitBeforeLast, Action explodeAddAction){
			m_trianglesSplitter = new List<TriangleSplitter>();
			m_splitTriangles = new ActionParallelList();

			// Before easing, ring r's window runs from 1 - (r+1)/numRings to one ring-share later,
			// so outer rings get earlier windows. With 4 rings, ring 3 uses 0 to 0.25 and ring 0
			// uses 0.75 to 1; OutQuad then scales these by totalTime and the last 10% of each
			// window is dropped.
			float timePerRing = 1f / numRings;

			for (int r = 0; r < numRings; r++)
			{
				//percentatges del temps total
				float minRing = 1 -  ((r + 1)/ (float)numRings);
				float maxRing = 1 -  ((r + 1)/ (float)numRings);

				maxRing += timePerRing;


				float minRingTime = Easings.OutQuad(minRing) * totalTime;
				float maxRingTime = Easings.OutQuad(maxRing) * totalTime;
				float amplitude = maxRingTime - minRingTime;
				maxRingTime -= amplitude * 0.1f;
				float scaleTime = 0.1f;
				// For every ring but ring 0, these values end at 0.4; ring 0 uses 20 and 200 when
				// its force action is built.
				float scaleTimeMax = 0.01f +  minRing * 0.01f;
				scaleTimeMax = 0.4f;

				float explosionForce = 0.3f + minRing * 0.3f;
				explosionForce = 0.4f;
				if(r == 0){
					minRingTime += waitBeforeLast;
					maxRingTime += waitBeforeLast;
					scaleTime = 0.01f;
					explosionForce = 10f;
				}


				for (int i = 0; i < m_pieces[r].Count; i++)
				{
					GameObject aux = m_pieces[r][i].circle.gameObject;
					TriangleSplitter ai = aux.AddComponent<TriangleSplitter>();

					ai.Init(aux, tesselationLevel, 2);
					ai.parent.transform.parent = aux.transform;
					ai.parent.name = "baam "+ r +" "+ i;
					
					// Chunks of every piece explode relative to the first piece of ring 0, the
					// innermost ring.
					ChunksExplodeFromReferenceAction ch = new ChunksExplodeFromReferenceAction(ai, m_pieces[0][0].circle.transform,  scaleTime, 3f);

					ActionParallelList r1 = new ActionParallelList();
					r1.Add(new ActivateGameObject(ai.parent, true));
					r1.Add(ai.GenerateScaleInterpolation(new Vector3(.1f, .1f, 1), 0, 0f, 1.2f, 1.2f, Ease.InCubic));
					r1.Add(ch);

					ActionList r2 = new ActionList();
					r2.Add(r1);
					r2.Add(new ActivateGameObject(ai.parent, false));

					//We disactivate it here because we have called the create meshes method
					ai.parent.SetActive(false);

					// Each piece starts at a random moment inside its ring's window;
					// explodeAddAction is cloned so each piece runs its own copy.
					float minTotalTime = UnityEngine.Random.Range(minRingTime, maxRingTime);

					ActionParallelList r3 = new ActionParallelList();
					r3.Add(r2);
					r3.Add(new ActivateComponents(aux, false, 1, false));
					if(explodeAddAction != null)
						r3.Add(explodeAddAction.Clone());

					m_splitTriangles.Add(new DelayedAction(r3, minTotalTime));

					//force explosion
					if(r == 0){
						explosionForce = 20f;
						scaleTimeMax = 200f;
					}
					// Fires 0.01 after the piece splits. The constructor takes (force, radius) but
					// ExplodePiece takes (radius, force), so scaleTimeMax ends up as the radius
					// and explosionForce as the force.
					m_splitTriangles.Add(new DelayedAction(new PieceExplosionForceAction(this, r, i, scaleTimeMax, explosionForce), minTotalTime + 0.01f));

					// Recording the splitter lets AddInternalExplosionForce reach the chunks once
					// the piece is hidden.
					m_pieces[r][i].splitter = ai;
					
					m_trianglesSplitter.Add(ai);
				}
			}
			
		}

		public override void  SetColor(Color color)
		{
			base.SetColor (color);
			for (int i = 0; i < m_cicleRings.Count; i++) {
				for (int j = 0; j < m_pieces [i].Count; j++) {
					m_pieces[i][j].circle.SetColor (color);
				}
			}
		}
	
		/// <summary>
		/// Pairs a Circle with the TriangleSplitter built from it, or null if there is none.
		/// </summary>
		private class Piece
		{
			public Circle circle;
			public TriangleSplitter splitter;
			public Piece(Circle circle){
				this.circle = circle;
				splitter = null;
			}
		} 

		private class PieceExplosionForceAction: Action{
			private int ringIndex;
			private int index;
			private CirclePieced circlePieced;
			private float force = 4f;
			private float radius = 4f;
			public PieceExplosionForceAction(CirclePieced circlePieced, int ringIndex, int index, float force, float radius){
				this.circlePieced = circlePieced;
				this.ringIndex = ringIndex;
				this.index = index;
				this.force =  force;
				this.radius = radius;
			}

			protected override ActionStatus Step ()
			{
				// Applies the force on its first step and returns Stopped at once.
				circlePieced.ExplodePiece(ringIndex,index, force, radius);
				return ActionStatus.Stopped;
			}
		}
	}
}
