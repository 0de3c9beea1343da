/*
 * Swaps an intact ring for loose pieces that fly apart. Init builds the ring as a Circle child and
 * numPieces Piece objects under a hidden pieces node, set on the ring's midline. It stores in
 * explode an action sequence that shows the pieces, hides the ring, launches and blends the
 * pieces, then hides them again. Reset returns every piece to its Init pose at rest and shows the
 * ring again so explode can be replayed. Reset and SetColor both need Init to have run.
 */
using System;
using UnityEngine;
using UnityEngine.UI;


namespace lemon.flat
{
	public class CirclePieceToCirclePieces : LemonObject
	{
		public float space;
		public float outRadius = 1;
		public float inRadius = 0.8f;
		public float tweakControl;
		public int numPieces = 16;
		public float massFactor = 1;

		public float minCircleSizeFactor = 1.0f;
		public float maxCircleSizeFactor = 1.4f;
				
	    public float minVeloctyImpulse = 0.4f;
	    public float maxVeloctyImpulse = 0.8f;

        private Circle m_circle;

        public CirclePieceContour circle;
        public GameObject m_piecesNode;

        public QuadContour line;


		/// <summary>
		/// One fragment: a Shape whose outer and inner contour pairs each join a quad with a circle
		/// turned 45 degrees, plus a disabled sphere collider and a rigidbody. Circle radius is
		/// half the larger side times circleSizeFactor. For a 0.353 by 0.2 quad and factor 1.2 this
		/// gives radius 0.212, collider radius 0.17 and mass 0.212 times massFactor.
		/// </summary>
		private class Piece
		{
			public Shape shape;
        	public QuadContour quadContourOut;
        	public QuadContour quadContourIn;
        	
        	public CircleContour circleContourOut;
        	public CircleContour circleContourIn;

			public SphereCollider collider;
			
			public Rigidbody rigidbody;
			
			public Piece(float width, float height, float circleSizeFactor, float massFactor)
			{
				quadContourOut = new QuadContour();
	            quadContourOut.SetSize(width, height); 
            
				quadContourIn =  new QuadContour();
	            quadContourIn.SetSize(0, 0);

	            circleContourOut = new CircleContour();
	            circleContourOut.radious = Mathf.Max(width, height)*0.5f * circleSizeFactor;
	            circleContourOut.transform.Rotate(Vector3.forward * 45);

	            circleContourIn = new CircleContour();
	            circleContourIn.radious = Mathf.Max(width, height)*0.5f * circleSizeFactor;
	            circleContourIn.transform.Rotate(Vector3.forward * 45);

	            shape = Shape.GenerateGameObject();
	            shape.name = "piece";

	            shape.SetOutContours(quadContourOut, circleContourOut);
	            shape.SetInContours (quadContourIn, circleContourIn);
				
				collider = shape.gameObject.AddComponent<SphereCollider>();
				collider.radius = (float) circleContourOut.radious * 0.8f;
				collider.enabled = false;
				
         	    rigidbody = shape.gameObject.AddComponent<Rigidbody>();
				rigidbody.mass = (float) circleContourOut.radious * massFactor;
				rigidbody.useGravity = false;
				
				// Only spin about z is left free, so pieces turn in the drawing plane.
				rigidbody.constraints = RigidbodyConstraints.FreezeRotationX 
										| RigidbodyConstraints.FreezeRotationY;
			}
		}
		
        private Piece[] m_pieces;
        
        public ActionList explode;

        /// <summary>
        /// Multiplies both piece sides; nothing in this class changes it from 1.
        /// </summary>
        private float m_squareScale = 1;
		
		public static CirclePieceToCirclePieces GenerateGameObject()
        {				
			GameObject go = new GameObject();
			go.name = "Curve to Line";
			go.AddComponent<MeshFilter>();
            go.AddComponent<MeshRenderer>();
			CirclePieceToCirclePieces ctl = go.AddComponent<CirclePieceToCirclePieces>();
			return ctl;
        }

        public void Init()
        {
        	
			m_circle = Circle.GenerateGameObject();
			m_circle.name = "initial circle";
			m_circle.space = space;
			m_circle.outRadius = outRadius;
			m_circle.inRadius = inRadius;
			m_circle.transform.SetParent(transform, false);
			m_circle.Init();
			
			m_piecesNode = new GameObject();
            m_piecesNode.name = "pieces node";
      		m_piecesNode.transform.SetParent(transform, false);
      		m_piecesNode.SetActive(false);
			
			
			m_pieces = new Piece[numPieces];

            // width is the ring thickness and heigth the midline radius, and pieces share the
            // drawn part of the turn evenly. With the defaults (radii 1 and 0.8, 16 pieces, space
            // 0), width is 0.2, heigth is 0.9 and anglePerPiece is 0.3927. Each piece is then
            // 0.3927 * 0.9 = 0.353 long along the ring and 0.2 across.
            float width = outRadius - inRadius;
            float heigth = inRadius + (outRadius - inRadius) * 0.5f;
            float anglePerPiece =  (Mathf.PI * 2 - Mathf.Abs(space))/numPieces;
            float angleStart =  space + anglePerPiece * 0.5f;                        
            ActionParallelList parallelActions = new ActionParallelList();

			for (int i = 0; i < numPieces; i++)
			{

				// The flag on m_circle decides whether the angle advances before or after a piece
				// is placed, so with it off each piece sits one step further round. Reset repeats
				// this rule and must stay in step with this loop.
				if (!m_circle.THISISFUCKINGJOSE2)
				{
					    angleStart += anglePerPiece;
				}
				
					
					Piece piece = new Piece(anglePerPiece * heigth * m_squareScale,
												width * m_squareScale,
												UnityEngine.Random.Range(minCircleSizeFactor, maxCircleSizeFactor),
												massFactor);
	
	                
	                float sinAngle =  Mathf.Sin(angleStart);
	                float cosAngle =  Mathf.Cos(angleStart);
	                // The angle runs from +y towards +x. localPosition survives the parenting
	                // because SetParent keeps local values here, and LookRotation points the
	                // piece's up axis outward along the radius.
	                piece.shape.transform.localPosition = new Vector3(heigth * sinAngle, heigth * cosAngle, 0);
	                piece.shape.transform.SetParent(m_piecesNode.transform, false);
	                piece.shape.transform.rotation = Quaternion.LookRotation(Vector3.forward, new Vector3(sinAngle, cosAngle, 0));
	                	
					if (m_circle.THISISFUCKINGJOSE2)
					{
	                    angleStart += anglePerPiece;
	                }
	                
	                // Launch velocity points along the piece's outward direction with a random
	                // speed (0.4 to 0.8 by default) plus a random spin about z. Each piece's blend
	                // starts after its own random delay of up to 0.3.
	                Vector3 velocity = piece.shape.transform.localPosition.normalized * UnityEngine.Random.Range(minVeloctyImpulse, maxVeloctyImpulse);
	                Vector3 angularVelocity =  Vector3.forward * UnityEngine.Random.Range(-4f, 4f); //RANGE -4 4
	                
					parallelActions.Add(new SetVelocityAction(piece.rigidbody, velocity));
					parallelActions.Add(new SetAngularVelocityAction(piece.rigidbody, angularVelocity));
	                parallelActions.AddWithDelay(piece.shape.GenerateBlendInterpolation(1.4f, 0.6f, Ease.OutQuad), UnityEngine.Random.Range(0, 0.3f));
				
				m_pieces[i] = piece;
			}


            // The pieces node starts inactive, so pieces appear only when explode's first step
            // swaps them in for the ring.
            ActionParallelList eneableAndDesable = new ActionParallelList();
            eneableAndDesable.Add(new ActivateGameObject(m_piecesNode, true));
            eneableAndDesable.Add(new ActivateGameObject(m_circle.gameObject, false));

            explode = new ActionList();
            explode.Add(eneableAndDesable);
           	explode.Add(parallelActions);
           	explode.Add(new ActivateGameObject(m_piecesNode, false));
        }
		
		void Update()
		{
		}		
		
		/// <summary>
		/// Recomputes Init's geometry without rebuilding anything, then zeroes each piece's
		/// velocity and blend.
		/// </summary>
		public void Reset()
		{
			float heigth = inRadius + (outRadius - inRadius) * 0.5f;
			float anglePerPiece =  (Mathf.PI * 2 - Mathf.Abs(space))/(float)numPieces;
			float angleStart =  space + anglePerPiece * 0.5f;
			for (int i = 0; i < numPieces; i++)
			{

				if (!m_circle.THISISFUCKINGJOSE2)
				{
					    angleStart += anglePerPiece;
				}
				
                float sinAngle =  Mathf.Sin(angleStart);
                float cosAngle =  Mathf.Cos(angleStart);
				m_pieces[i].shape.transform.localPosition = new Vector3(heigth * sinAngle, heigth * cosAngle, 0);
                m_pieces[i].shape.transform.rotation = Quaternion.LookRotation(Vector3.forward, new Vector3(sinAngle, cosAngle, 0));
                	
				if (m_circle.THISISFUCKINGJOSE2)
				{
                    angleStart += anglePerPiece;
                }
                
                
				m_pieces[i].rigidbody.velocity = Vector3.zero;
				m_pieces[i].rigidbody.angularVelocity = Vector3.zero;
				m_pieces[i].shape.blend = 0;
			}
            
            m_circle.gameObject.SetActive(true);
            m_piecesNode.gameObject.SetActive(false);
        }
        
		public override void SetColor (Color color)
		{
			base.SetColor (color);
			
			m_circle.color = color;
			
			for (int i = 0; i < numPieces; i++)
			{
				m_pieces[i].shape.color = color;
			}
		}	 
	}
}
