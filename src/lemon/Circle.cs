using System.Collections.Generic;
using UnityEngine;

namespace lemon
{
	/// <summary>
	/// Basic circle class that defines a game object called circle that have a semicircle mesh as component.
	/// The mesh can be modified changing its componets like space between edges, the number of subdivisions,
	/// the distance of the edges from the original, etc.
	/// </summary>
	public partial class Circle : LemonObject
	{
		//We will need the mesh to modify it
		protected Mesh m_mesh;

		//Radius of the outside and inside edges of the circle
		public float outRadius;
		/// <summary>
		/// LateUpdate keeps outRadius at least equal to inRadius.
		/// </summary>
		public float inRadius;

		//The open angle between the circle ends, and the rotation of the circle
		public float space;
		/// <summary>
		/// space is the open gap in radians: 0 is a full ring and 2π draws nothing. UpdateVertices
		/// uses its magnitude, and a negative value also moves where the arc starts.
		/// </summary>
		public float angleOffset;

		//The amount of segments that composes the semicircle
		public int numSegments = 16;

		//How many times the vertical axis of the ellipse is larger than the horizontal axis. If its 1 then the semi-circle is perfect.
		public float elipsoidFactor = 1f;

		//Defines the vertical cut of the circle, if it is 1 then there is no vertical cut, if it 0 then there is no circle
		public float cutAlpha = 1f;

		//Value 0f means that the object is at its own position as its center
		//Value greater than 0f, the mesh will move up or to the side depending on which axis in increased
		//Value lower than 0f, the mesh will move down or to the opposite direction of the axis that is decreased
		private Vector3 m_meshOffset = Vector3.zero;

		//Used to check the value changes on update
		private int m_previousNumSegments = 0;
		private float m_previousOutRadious = 0;
		private float m_previousInRadious = 0;
		private float m_previousCutAlpha;
		private float m_previousSpace;
		private float m_previosAngleOffset = 0;

		//The rigidbody that will recive the events of the mesh collider
		public Rigidbody myRigidbody;

		//Each collider that composes the circle collider
		private List<BoxCollider> m_circleColliders;

		//Generate a circle object
		public static Circle GenerateGameObject()
		{
			//Create the game object that will held the circle
			GameObject circleMeshObject = new GameObject();

			//Destroy unnesesary stuff that the object has
			Destroy(circleMeshObject.GetComponent<Collider>());

			//Components that will hold the mesh and render it
			circleMeshObject.AddComponent<MeshFilter>();
			// Init is not called here, so the caller must run it. LateUpdate does nothing until
			// the mesh exists.
			circleMeshObject.AddComponent<MeshRenderer>();

			//Add the mesh component and run the init function
			Circle circle = circleMeshObject.AddComponent<Circle>();

			return circle;
		}

		private bool m_expandActiveLastFrame;

		private bool m_autofillActiveLastFrame;

		private void OnEnable()
		{
			// The null checks cover OnEnable running inside AddComponent, before Init has created
			// the animations. Re-reading the state lets a circle re-enabled mid-animation keep
			// applying it.
			m_expandActiveLastFrame = expandAnimation != null && expandAnimation.IsActive();
			m_autofillActiveLastFrame = m_autoFillAnimation != null && m_autoFillAnimation.IsActive();
		}

		/// <summary>
		/// Initialize the circle by intializing the mesh and animations
		/// </summary>
		public virtual void Init()
		{
			InitMesh();

			InitAnimations();

			// This stops LateUpdate from stepping the freshly created expand animation until it
			// has reported active.
			m_expandActiveLastFrame = false;
		}

		//Mesh intialization
		private void InitMesh()
		{
			//First we get the mesh in the object
			m_mesh = (GetComponent(typeof(MeshFilter)) as MeshFilter).mesh;

			//Clear as a safeguard
			m_mesh.Clear();

			//Create a material using the normal and difuse shader
			GetComponent<Renderer>().material = new Material(ShaderUtils.diffuse);

			// Vertices must exist before GenerateMeshIndices, or the triangles would reference
			// missing vertices.
			UpdateVertices();

			GenerateMeshIndices();

			//Generate the uvs
			Vector2[] uvs = new Vector2[m_mesh.vertices.Length];
			// u is 0 for inner vertices and 1 for outer ones. v follows the pair index along the
			// arc; the integer division happens before the float multiply. For example, with 16
			// segments vertex 10 gets (0, 5/16).
			for (int i = 0; i < uvs.Length; i ++) 
			{
				//Desired UV
				uvs [i] = new Vector2 (
					//The proper UV for Unity's x dimension
					i % 2, 
					//Y works the same in Unity as in the UV
					1.0f * (i / 2)/numSegments
				);
			}
			m_mesh.uv = uvs;

			//These two methods help Unity to calculate stuff about our mesh 
			m_mesh.RecalculateBounds();
			m_mesh.RecalculateNormals();
		}


		//Expand animation
		protected ActionParallelList expandAnimation;
		private FloatInterpolation m_outsideRadiousInterpolation;
		private FloatInterpolation m_insideRadiousInterpolation;

		//The autofill animation
		private FloatInterpolation m_autoFillAnimation;

		//Initalize the animations used in the circle
		private void InitAnimations()
		{
			//We will have two concentric circles, each one will have a delay on the start,
			//the interpolation by now will not have delay.
			expandAnimation = new ActionParallelList ();
			// These start and end values are placeholders that every Expand overload overwrites.
			m_outsideRadiousInterpolation = new FloatInterpolation(0, 0.5f, expandTime, Ease.OutSin);
			m_insideRadiousInterpolation = new FloatInterpolation(0, 0.5f, expandTime * expandConcentricFactor, Ease.OutSin);
			expandAnimation.Add(m_outsideRadiousInterpolation);

			//Thins one will be always delayed so it looks like smaller cicle is expanding inside a larger one
			m_insideRadiousInterpolation.SetDelay(0.01f);
			expandAnimation.Add(m_insideRadiousInterpolation);

			//Automatically fill the space between edges of the mesh
			m_autoFillAnimation = new FloatInterpolation(MathUtils.twoPIf, 0, 0.2f, Ease.OutSin);
		}

		public Action Expand()
		{
			// Uses the inspector fields declared below.
			return Expand (expandRadius, expandTime, expandConcentricFactor, expandInDelay, expandInterpolation);
		}

		public Action Expand(float radius, float time, float concentricFactor, float insideDelay, Ease style)
		{
			// Both radii grow from 0. The inner one takes time * concentricFactor, e.g. 0.2 * 0.9
			// = 0.18 s.
			m_outsideRadiousInterpolation.Set (0, radius, time, style);
			m_insideRadiousInterpolation.Set (0, radius, time * concentricFactor, style);

			// The sign of insideDelay picks which edge waits. A positive value delays the inner
			// edge; a negative value delays the outer edge by its magnitude, so -0.06 holds the
			// outer edge for 0.06 s.
			if (insideDelay > 0) {
				m_outsideRadiousInterpolation.SetDelay (0);
				m_insideRadiousInterpolation.SetDelay (insideDelay);
			} else {
				m_outsideRadiousInterpolation.SetDelay (-insideDelay);
				m_insideRadiousInterpolation.SetDelay (0);
			}
			return expandAnimation;
		}

		public Action Expand(float insideRadius, float outsideRadius, 
			float time, float concentricFactor, float insideDelay, Ease style)
		{
			// Same delay rule as above, but with separate target radii for each edge.
			m_outsideRadiousInterpolation.Set (0, outsideRadius, time, style);
			m_insideRadiousInterpolation.Set (0, insideRadius, time * concentricFactor, style);

			if (insideDelay > 0) {
				m_outsideRadiousInterpolation.SetDelay (0);
				m_insideRadiousInterpolation.SetDelay (insideDelay);
			} else {
				m_outsideRadiousInterpolation.SetDelay (-insideDelay);
				m_insideRadiousInterpolation.SetDelay (0);
			}
			return expandAnimation;
		}


		public Action Expand(float initialInsideRadius, float initialOutsideRadius, 
			float insideRadius, float outsideRadius, 
			float time, float concentricFactor, float insideDelay, Ease style)
		{
			// Same as above, but starting from the given radii instead of 0.
			m_outsideRadiousInterpolation.Set (initialOutsideRadius, outsideRadius, time, style);
			m_insideRadiousInterpolation.Set (initialInsideRadius, insideRadius, time * concentricFactor, style);

			if (insideDelay > 0) {
				m_outsideRadiousInterpolation.SetDelay (0);
				m_insideRadiousInterpolation.SetDelay (insideDelay);
			} else {
				m_outsideRadiousInterpolation.SetDelay (-insideDelay);
				m_insideRadiousInterpolation.SetDelay (0);
			}
			return expandAnimation;
		}

		public Action Expand(float initialInsideRadius, float initialOutsideRadius, 
			float insideRadius, float outsideRadius, float time, 
			float concentricFactor, float insideDelay, Ease styleA, Ease styleB)
		{
			// styleA drives the outer radius and styleB the inner one.
			m_outsideRadiousInterpolation.Set (initialOutsideRadius, outsideRadius, time, styleA);
			m_insideRadiousInterpolation.Set (initialInsideRadius, insideRadius, time * concentricFactor, styleB);

			if (insideDelay > 0) {
				m_outsideRadiousInterpolation.SetDelay (0);
				m_insideRadiousInterpolation.SetDelay (insideDelay);
			} else {
				m_outsideRadiousInterpolation.SetDelay (-insideDelay);
				m_insideRadiousInterpolation.SetDelay (0);
			}
			return expandAnimation;
		}

		public Action AutoFill(float time)
		{
			// Closes the ring from fully open (2π) to 0.
			return AutoFill(time, MathUtils.twoPIf, 0);
		}

		public Action AutoFill(float time, float toSpace)
		{
			// Starts from the current space.
			return AutoFill (time, space, toSpace);
		}

		public Action AutoFill(float time, float fromSpace, float toSpace)
		{
			return AutoFill (time, fromSpace, toSpace, Ease.OutSin);
		}

		public Action AutoFill(float time, float fromSpace, float toSpace, Ease ease)
		{
			// Every overload reuses the single m_autoFillAnimation. A new call re-targets any fill
			// already in progress.
			m_autoFillAnimation.Set (fromSpace, toSpace, time, ease);

			return m_autoFillAnimation;
		}



		public Vector3 meshOffset {
			get { return m_meshOffset; }
		}

		/// <summary>
		/// Makes the pivot the midpoint between the radii at the middle of the drawn arc, and moves
		/// the transform the opposite way to match. elipsoidFactor and cutAlpha are not taken into
		/// account.
		/// </summary>
		public void RecentreMesh()
		{
			//Get the average vector of the circle
			float angle = angleOffset - (MathUtils.twoPIf - space) * 0.5f;


			float middleAngleSin = Mathf.Sin (angle);
			float middleAngleCos = Mathf.Cos (angle);


			Vector3 newMeshOffset = -Vector3.Lerp (
				new Vector3 (inRadius * middleAngleSin, inRadius * middleAngleCos, 0),
				new Vector3 (outRadius * middleAngleSin, outRadius * middleAngleCos, 0),
				0.5f
			);


			// This must use the old offset before it is replaced, so the transform shift cancels
			// the change in the vertices.
			transform.localPosition += m_meshOffset - newMeshOffset;
			m_meshOffset = newMeshOffset;

			// The offset is baked into the vertices, so they must be rebuilt.
			UpdateVertices ();

			if (hasColliders) {
				UpdateColliders ();
			}
		}

		public virtual void UpdateVertices()
		{
			//How many vertices will the shape have
			int totalVertices = (numSegments + 1) * 2;

			//Coordinates of the mesh vertices
			Vector3[] vertices = new Vector3[totalVertices];

			//Vector is pointing towards the game object center
			Vector3[] normals = new Vector3[totalVertices];

			//How large is each angle of the segment
			float segmentAngle = (MathUtils.twoPIf - Mathf.Abs (space))/numSegments;

			float startRadians = space;

			// With a negative space the arc starts at angle 0 instead of at space, unless
			// THISISFUCKINGJOSE is set.
			if (space < 0 && !THISISFUCKINGJOSE) {
				startRadians = 0;
			}

			//For each vertex define specifically its position
			int currentVertex = 0;
			// The y of every vertex is capped here. For example, outRadius 2 with cutAlpha 0.5
			// flattens everything above y = 1.
			float minOutRadious = cutAlpha * outRadius;
			for (int i = 0; i < numSegments + 1; i++) 
			{
				// With THISISFUCKINGJOSE2 false, the first pair sits one segment past the start
				// angle; with it true, the first pair sits at the start angle itself.
				if (!THISISFUCKINGJOSE2)
					startRadians += segmentAngle;			
				
				float currentAngleSin = Mathf.Sin (startRadians + angleOffset);
				float currentAngleCos = Mathf.Cos (startRadians + angleOffset);

				//Mesh position of the vertices in the shape
				vertices [currentVertex] = new Vector3 (
					inRadius * currentAngleSin,
					Mathf.Min (elipsoidFactor * inRadius * currentAngleCos, minOutRadious)
				) + m_meshOffset;
				normals [currentVertex++] = Vector3.back;

				vertices [currentVertex] = new Vector3 (
					outRadius * currentAngleSin,
					Mathf.Min (elipsoidFactor * outRadius * currentAngleCos, minOutRadious)
				)  + m_meshOffset;
				normals [currentVertex++] = Vector3.back;

				if (THISISFUCKINGJOSE2) {
					startRadians += segmentAngle;			
				}

			}

			// The order matters. When shrinking, the smaller index set goes in first; when
			// growing, the vertices go in first. Either way the triangles never reference a vertex
			// past the end. m_previousNumSegments starts at 0, so the first call takes the growing
			// branch.
			if (m_previousNumSegments > numSegments) {
				GenerateMeshIndices ();
				m_mesh.vertices = vertices;
				m_mesh.normals = normals;
			} else if (m_previousNumSegments < numSegments) {
				m_mesh.vertices = vertices;
				m_mesh.normals = normals;
				GenerateMeshIndices ();
			} else {
				m_mesh.vertices = vertices;
				m_mesh.normals = normals;
			}

			if (hasColliders)
			{
				UpdateColliders();
			}

			// These are recorded for the change check in LateUpdate.
			m_previousNumSegments = numSegments;
			m_previousOutRadious = outRadius;
			m_previousInRadious = inRadius;
			m_previosAngleOffset = angleOffset;
			m_previousSpace = space;
			m_previousCutAlpha = cutAlpha;
			m_mesh.RecalculateBounds();
		}

		private void GenerateMeshIndices()
		{
			//When our vertices are defined, we can assign the corresponding triangles using the indices array
			//For each segment we will have two triangles so the amount of indices will be the amount of segments times two
			//and we are required to use three indices to draw (just like in 2D) so it will be a sequence of times 
			//being one triangle, so moving forward six values in the vector we will have two triangles 
			int[] indices = new int[numSegments * 2* 3];
			int currentVertex = 0;
			for (int i = 0; i < numSegments * 2 * 3; i += 6)
			{			//tr1
				indices [i] = currentVertex;
				//tr1
				indices [i + 1] = currentVertex + 1; 
				//tr1
				indices [i + 2] = currentVertex + 2;

				currentVertex++;
				//tr2
				indices [i + 3] = currentVertex + 2;  
				//tr2
				indices [i + 4] = currentVertex + 1;  
				//tr2
				indices [i + 5] = currentVertex;  
				currentVertex++;
			}


			//Generate the triangles that compose the mesh, you can aply winding order by changing this indices order, formating to clockwise or counter clockwise triangles composition
			m_mesh.triangles = indices;
		}

		public override void SetColor (Color color)
		{
			base.SetColor(color);
			// Also sets the colour on this renderer's own material instance.
			GetComponent<Renderer>().material.color = color;
		}

		//Animated properties (if modified this properties are animated)
		public float expandRadius = 0.32f;
		public float expandTime = 0.2f;
		public float expandConcentricFactor = 0.9f;
		public float expandInDelay = 0.06f;
		public Ease expandInterpolation; 
		public bool THISISFUCKINGJOSE;
		public bool THISISFUCKINGJOSE2;


		protected void LateUpdate()
		{
			//Wait until the mesh has been initialized
			if (m_mesh == null)
				return;

			// The radii take the interpolated values in frames after one where expand reported
			// active. The flag is refreshed afterwards, so the frame in which it stops still
			// applies the final value.
			if (m_expandActiveLastFrame) 
			{
				expandAnimation.Update ();
				outRadius = m_outsideRadiousInterpolation.val;
				inRadius = m_insideRadiousInterpolation.val;
			}
			m_expandActiveLastFrame = expandAnimation.IsActive ();

			if (m_autofillActiveLastFrame)
			{
				// The autofill is only read here. Its stepping comes from whoever updates the
				// action that AutoFill returned, such as FillCircleAction.
				space = m_autoFillAnimation.val;
			}
			m_autofillActiveLastFrame = m_autoFillAnimation.IsActive ();

			//Keep the outside circle radious larger than the inside (must be done be,
			//cause sometimes the animations in parallel move each one on a target value and due tho this operations previous frame - current frame the inside
			//ends afeter and remains forever going behind the other circle radious)
			if (outRadius <= inRadius)
				outRadius = inRadius;




			//Check if anything related to the mesh changed from last update to this one and update it only if that happens
			if (m_previousOutRadious != outRadius ||
				m_previousInRadious != inRadius ||
				m_previousSpace != space ||
				m_previousNumSegments != numSegments ||
				m_previosAngleOffset != angleOffset ||
				m_previousCutAlpha != cutAlpha)
			{
				// Exact float comparison against the values recorded by UpdateVertices.
				UpdateVertices();
			}
		} 

		/// <summary>
		/// Generates an action that cut the circle given the start, and end values
		/// </summary>
		/// <returns>The cut interpolation.</returns>
		/// <param name="start">Start.</param>
		/// <param name="end">End.</param>
		/// <param name="time">Time.</param>
		/// <param name="ease">Ease.</param>
		public Action GenerateCutInterpolation(float start, float end, float time, Ease ease)
		{
			return new CutInterpolarion (this, start, end, time, ease);
		}

		/// <summary>
		/// Generates an action that cut the circle, the start value is taken from the object current position
		/// </summary>
		/// <returns>The cut interpolation.</returns>
		/// <param name="end">End.</param>
		/// <param name="time">Time.</param>
		/// <param name="ease">Ease.</param>
		public Action GenerateCutInterpolation(float end, float time, Ease ease)
		{
			return new CutInterpolarion (this, end, time, ease);
		}

		/// <summary>
		/// Generates an action that sets a value for the cut
		/// </summary>
		/// <returns>The board add icon cut set value.</returns>
		/// <param name="val">Value.</param>
		public SetCutValue GenerateSetCutValue(float val)
		{
			return new SetCutValue (this, val);
		}

		/// <summary>
		/// Adds a light rigidbody without gravity if the circle has none yet
		/// </summary>
		public void AddRigidBody()
		{
			if (myRigidbody == null) {
				myRigidbody = gameObject.AddComponent<Rigidbody> ();
				myRigidbody.useGravity = false;
				// Keeps the body in the XY plane, turning only about Z.
				myRigidbody.constraints = RigidbodyConstraints.FreezePositionZ | RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationY;
				myRigidbody.mass = 0.0001f;
				myRigidbody.drag = 10f;
				myRigidbody.angularDrag = 0.5f;
			}
		}

		#region Actions

		/// <summary>
		/// Step returns Stopped at once, so this acts as an instant set. SetOutRadious and
		/// SetCutValue work the same way.
		/// </summary>
		public class SetSpace : Action {
			public Circle target;
			public float val;

			public SetSpace(Circle target, float val)
			{
				this.target = target;
				this.val = val;
			}

			protected override ActionStatus Step()
			{
				target.space = val;

				return ActionStatus.Stopped;
			}
		}

		public class SetOutRadious : Action {
			public Circle target;
			public float val;

			public SetOutRadious(Circle target, float val)
			{
				this.target = target;
				this.val = val;
			}

			protected override ActionStatus Step()
			{
				target.outRadius = val;

				return ActionStatus.Stopped;
			}
		}

		public class SpaceInterpolation : FloatInterpolation {

			private bool useCurrentValueAsStart;
			public Circle target;

			/// <summary>
			/// With this constructor, OnStart re-reads space, so a queued action starts from the
			/// value at run time rather than at construction.
			/// </summary>
			public SpaceInterpolation (Circle target, float end, float time, Ease ease) : base(target.space, end, time, ease) 
			{this.target = target; useCurrentValueAsStart = true;}

			public SpaceInterpolation (Circle target, float start, float end, float time, Ease ease) : base(start, end, time, ease) 
			{this.target = target;}

			protected override void OnStart ()
			{
				if (useCurrentValueAsStart) {
					m_start = target.space;
				}
			}


			protected override void OnFinish() {
				base.OnFinish ();
				target.space = val;
			}

			protected override ActionStatus Step() 
			{
				ActionStatus status = base.Step ();
				target.space = val;
				return status;
			}

		}

		public class AngleOffsetInterpolation : FloatInterpolation {

			private bool useCurrentValueAsStart;
			public Circle target;

			/// <summary>
			/// Whatever start reaches the base here, OnStart replaces it with target.angleOffset.
			/// </summary>
			public AngleOffsetInterpolation (Circle target, float end, float time, Ease ease) : base(target.space, end, time, ease) 
			{this.target = target; useCurrentValueAsStart = true;}

			public AngleOffsetInterpolation (Circle target, float start, float end, float time, Ease ease) : base(start, end, time, ease) 
			{this.target = target;}

			protected override void OnStart ()
			{
				if (useCurrentValueAsStart) {
					m_start = target.angleOffset;
				}
			}

			protected override void OnFinish() {
				base.OnFinish ();
				target.angleOffset = val;
			}

			protected override ActionStatus Step() 
			{
				ActionStatus status = base.Step ();
				target.angleOffset = val;
				return status;
			}

		}

		/// <summary>
		/// A class to fill a open circle
		/// </summary>
		public class FillCircleAction : Action
		{
			private Circle m_circle;
			public bool useCurrentValueAsStart;

			private float m_time;

			private float m_fromSpace;
			private float m_toSpace;

			private Action m_action;

			public FillCircleAction(Circle circle, float time, RotationDirection rotationDirection = RotationDirection.ClockWise)
			{
				m_circle = circle;

				// The sign of the starting gap sets the direction. UpdateVertices treats a
				// negative space by its magnitude and with a different start angle.
				if (rotationDirection == RotationDirection.ClockWise)
					Set(time, MathUtils.twoPIf, 0);
				else
					Set(time, -MathUtils.twoPIf, 0);
			}

			public FillCircleAction(Circle circle, float time, float fromSpace, float toSpace)
			{
				m_circle = circle;

				Set(time, fromSpace, toSpace);
			}

			public void Set(float time, float fromSpace, float toSpace)
			{
				m_time = time;
				m_fromSpace = fromSpace;
				m_toSpace = toSpace;
			}

			public void Set(float fromSpace, float toSpace)
			{
				m_fromSpace = fromSpace;
				m_toSpace = toSpace;
			}

			/// <summary>
			/// Keeps the previously set time and starting gap.
			/// </summary>
			public void Set(float toSpace)
			{
				m_toSpace = toSpace;
			}

			protected override void OnStart()
			{
				float start = m_fromSpace;

				if (useCurrentValueAsStart) {
					start = m_circle.space;
				}

				// AutoFill returns the circle's single shared interpolation, so fill actions
				// running at once on one circle drive the same object.
				m_action = m_circle.AutoFill (m_time, start, m_toSpace);

				m_action.Start ();
			}

			protected override ActionStatus Step()
			{

				// The inner action borrows this action's timeFactor and timeMode for one update,
				// and they are then restored so the shared action is left as found.
				float timeFactorBefore = m_action.timeFactor;
				m_action.timeFactor = timeFactor;

				TimeMode timeModeBefore = m_action.timeMode;
				m_action.timeMode = timeMode;
				ActionStatus status = m_action.Update ();
				m_action.timeFactor = timeFactorBefore;
				m_action.timeMode = timeModeBefore;

				return status;
			}

			protected override void OnStop()
			{
				// OnFinish is empty, so stopping leaves space wherever the fill reached.
				OnFinish ();
			}

			protected override void OnFinish()
			{
			}
		}


		/// <summary>
		/// A class to handle the cut animation
		/// </summary>
		public class CutInterpolarion : FloatInterpolation {

			public Circle target;
			public bool useCurrentValueAsStart;

			public CutInterpolarion (
				Circle target, 
				float start, 
				float end, 
				float time, 
				Ease ease
			) 
				: base (start, end, time, ease) 
			{
				this.target = target; 

				useCurrentValueAsStart = false;
			}

			/// <summary>
			/// Here the start is re-read in OnStart as well, so chained cuts continue from the live
			/// cutAlpha.
			/// </summary>
			public CutInterpolarion (
				Circle target, 
				float end, 
				float time, 
				Ease ease
			) 
				: base (target.cutAlpha, end, time, ease) 
			{
				this.target = target;

				useCurrentValueAsStart = true;
			}

			protected override void OnStart()
			{
				if (useCurrentValueAsStart) {
					m_start = target.cutAlpha;
				}

				// Make sure the value is set correctly in at least 1 frame
				// Important for chained animations and parallel animations
				target.cutAlpha = m_start;
			}

			protected override void OnFinish() {
				base.OnFinish ();
				target.cutAlpha = val;
			}

			protected override ActionStatus Step()
			{
				ActionStatus status = base.Step ();

				target.cutAlpha = val;

				return status;
			}


			/// <summary>
			/// Seeking also writes cutAlpha, so jumping in time updates the circle immediately.
			/// </summary>
			public override ActionStatus Seek(float seekTime, out float timeTaken)
			{
				ActionStatus status = base.Seek (seekTime, out timeTaken);

				target.cutAlpha = val;

				return status;
			}
		}


		/// <summary>
		/// A class to set the cut value at once
		/// </summary>
		public class SetCutValue : Action {

			public Circle target;
			public float val;

			public SetCutValue(Circle target, float val)
			{
				this.target = target;
				this.val = val;
			}

			protected override ActionStatus Step()
			{
				target.cutAlpha = val;

				return ActionStatus.Stopped;
			}
		}

		/// <summary>
		/// A class to fill a open circle counter clockwise
		/// </summary>
		public class FillCircleActionCCW : Action
		{
			private Circle m_circle;
			public bool getCurrentValueAsStart;

			private float m_time;

			private float m_fromSpace;
			private float m_toSpace;

			private Action m_action;

			public FillCircleActionCCW(Circle circle, float time)
			{
				m_circle = circle;

				// Uses the same -2π to 0 range as the counter-clockwise case of FillCircleAction.
				Set(time, -6.28318530718f, 0);
			}

			public FillCircleActionCCW(Circle circle, float time, float fromSpace, float toSpace)
			{
				m_circle = circle;

				Set(time, fromSpace, toSpace);
			}

			public void Set(float time, float fromSpace, float toSpace)
			{
				m_time = time;
				m_fromSpace = fromSpace;
				m_toSpace = toSpace;
			}


			protected override void OnStart()
			{
				float start = m_fromSpace;

				if (getCurrentValueAsStart) {
					start = m_circle.space;
				}

				m_action = m_circle.AutoFill (m_time, start, m_toSpace);

				m_action.Start ();
			}

			protected override ActionStatus Step()
			{

				float timeFactorBefore = m_action.timeFactor;
				m_action.timeFactor = timeFactor;

				TimeMode timeModeBefore = m_action.timeMode;
				m_action.timeMode = timeMode;
				ActionStatus status = m_action.Update ();
				m_action.timeFactor = timeFactorBefore;
				m_action.timeMode = timeModeBefore;

				return status;
			}

			protected override void OnStop()
			{
				OnFinish ();
			}

			protected override void OnFinish()
			{
			}
		}


		/// <summary>
		/// A class to make a concentric circle be expanded 
		/// </summary>
		public class ExpandCircleAction : Action
		{
			private Circle m_circle;
			public bool useCurrentValueAsStart;

			private float m_initialInsideRadius;
			private float m_initialOutsideRadius;
			private float m_insideRadius;
			private float m_outsideRadius;
			private float m_concentricFactor;
			private float m_insideDelay;
			private float m_time;
			private Ease m_style;

			private Action m_action;

			public ExpandCircleAction(
				Circle circle,
				float initialInsideRadius, 
				float initialOutsideRadius, 
				float insideRadius, 
				float outsideRadius, 
				float time, 
				float concentricFactor, 
				float insideDelay, 
				Ease style)
			{
				m_circle = circle;

				Set (initialInsideRadius, initialOutsideRadius, insideRadius, outsideRadius, time, concentricFactor, insideDelay, style);

				useCurrentValueAsStart = false;
			}

			/// <summary>
			/// If using this constructor then the start values of the radius will be always
			/// the current circle radious
			/// </summary>
			/// <param name="circle">Circle.</param>
			/// <param name="insideRadius">Inside radius.</param>
			/// <param name="outsideRadius">Outside radius.</param>
			/// <param name="time">Time.</param>
			/// <param name="concentricFactor">Concentric factor.</param>
			/// <param name="insideDelay">Inside delay.</param>
			/// <param name="style">Style.</param>
			public ExpandCircleAction(
				Circle circle,
				float insideRadius, 
				float outsideRadius, 
				float time, 
				float concentricFactor, 
				float insideDelay, 
				Ease style)
			{
				m_circle = circle;
				// These zeros are never used, because useCurrentValueAsStart makes OnStart read
				// the live radii.
				float zero = 0;

				Set (zero, zero, insideRadius, outsideRadius, time, concentricFactor, insideDelay, style);

				useCurrentValueAsStart = true;
			}

			public void Set(float initialInsideRadius, float initialOutsideRadius, 
				float insideRadius, float outsideRadius, float time, 
				float concentricFactor, float insideDelay, Ease style)
			{
				m_initialInsideRadius = initialInsideRadius;
				m_initialOutsideRadius = initialOutsideRadius;
				m_insideRadius = insideRadius;
				m_outsideRadius = outsideRadius;
				m_concentricFactor = concentricFactor;
				m_insideDelay = insideDelay;
				m_time = time;
				m_style = style;
			}


			protected override void OnStart()
			{
				float insid = m_initialInsideRadius;
				float outsideRadius = m_initialOutsideRadius;

				if (useCurrentValueAsStart) {
					insid = m_circle.inRadius;
					outsideRadius = m_circle.outRadius;
				}

				// Expand returns the circle's shared expandAnimation, which LateUpdate also reads
				// into the radii.
				m_action = m_circle.Expand (insid, outsideRadius, m_insideRadius, m_outsideRadius, m_time, m_concentricFactor, m_insideDelay, m_style);

				m_action.Start ();
			}

			protected override void OnStop()
			{
				OnFinish ();
			}

			protected override void OnFinish()
			{
			}

			protected override ActionStatus Step()
			{

				// The same borrow-and-restore of timeFactor and timeMode as in FillCircleAction.
				float timeFactorBefore = m_action.timeFactor;
				m_action.timeFactor = timeFactor;

				TimeMode timeModeBefore = m_action.timeMode;
				m_action.timeMode = timeMode;
				ActionStatus status = m_action.Update ();
				m_action.timeFactor = timeFactorBefore;
				m_action.timeMode = timeModeBefore;

				return status;
			}
		}
		#endregion
	}
}
