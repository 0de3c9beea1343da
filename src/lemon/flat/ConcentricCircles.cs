/*
 * Scatters filled circles over concentric rows around the object's origin and sets up ways to show
 * and scatter them. Init places the circles and starts each at zero scale. For each circle it adds
 * a delayed scale-up to m_show and an instant one to m_showImmediate, and records position and
 * radius at matching indices for Reset. AddColiders, AddRigidBodies and AddExplosion, called
 * directly or through the one-shot actions, give the circles physics and push them away from a
 * point.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


namespace lemon.flat
{
	public class ConcentricCircles : LemonObject
	{
		public int numRows = 4;
		
		public float minCircleRadius = 0.1f;
		public float maxCircleRadius = 0.2f;
		public float distancePerCircle = 0.5f;
	    public float maxShowDelay = 0.8f;
		
		
		
		private List<Vector3> m_initialPositions;
		private List<float> m_initialSizes;
		
		public List<Circle> circles {
			get; private set;
		}
		
        public static ConcentricCircles GenerateGameObject()
        {				
			GameObject go = new GameObject();
			go.name = "Concentric Circle";
			
			ConcentricCircles c = go.AddComponent<ConcentricCircles>();
			
			return c;
        }

        public void Init()
        {
			circles = new List<Circle>(16);
			m_initialPositions = new List<Vector3>(32);
			m_initialSizes = new List<float>(32);
			
			float progress = 0;
			// Row r sits at radius r / numRows and holds floor(2π·radius / distancePerCircle)
			// circles. With 4 rows and spacing 0.5, that is 0, 3, 6 and 9 circles at radii 0,
			// 0.25, 0.5 and 0.75, so row 0 is always empty and the outer row stays inside radius
			// 1.
			float progressStep = 1.0f / numRows;
			
			for (int row = 0; row < numRows; row++)
			{
				int numCirclesForRow = (int) (Mathf.PI * 2*progress/distancePerCircle);
				float angleRange = Mathf.PI * 2 / numCirclesForRow;
				float angleStart = 0;

				for (int circle = 0; circle < numCirclesForRow; circle++)
				{


					Circle sc = Circle.GenerateGameObject();
					sc.name = "subcircle";
					sc.outRadius = UnityEngine.Random.Range(minCircleRadius, maxCircleRadius);
					sc.inRadius = 0;
					sc.numSegments = 32;
					sc.transform.SetParentAndReset(transform);
					sc.Init();
					circles.Add(sc);
					sc.transform.SetParent(transform);
					
					// Only circles wider than the spacing may drift outward, by up to the excess;
					// with the default radii of 0.1 to 0.2 and spacing 0.5 the drift is 0. The
					// angle is random within the circle's own slice of the row.
					float maxDeviation = Mathf.Max(0, sc.outRadius - distancePerCircle);
					float radiusDeviation = UnityEngine.Random.Range(0, maxDeviation);
					float radius = progress + radiusDeviation;
					float angle = angleStart + UnityEngine.Random.Range(0, angleRange);
					
				    sc.transform.localPosition = new Vector3(Mathf.Sin(angle)*radius, Mathf.Cos(angle)*radius, 0);
				    // Zero scale hides the circle until one of the show lists scales it to 1.
				    sc.transform.localScale = Vector3.zero;
					
					m_initialPositions.Add(sc.transform.localPosition);
					m_initialSizes.Add(sc.outRadius);
					
					angleStart += angleRange;
					
					ActionParallelList showScale = new ActionParallelList();
					showScale.Add(new ActivateGameObject(sc.gameObject, true));
					showScale.Add(new ScaleInterpolation(sc.transform, 0, 1, 0.7f, Ease.OutBack));					
					m_show.AddWithDelay(showScale, UnityEngine.Random.Range(0, maxShowDelay));
					
					
					ActionParallelList showImmediff = new ActionParallelList();
					showImmediff.Add(new ActivateGameObject(sc.gameObject, true));
					showImmediff.Add(new SetScaleAction(sc.transform, 1));
					
					m_showImmediate.Add(showImmediff);
				}
				
				
				progress += progressStep;
			}
        }
		
		public void Reset()
		{
			// Index i lines up across the three lists because Init appends to all of them in the
			// same step. Scale is left as it is.
			for (int i = 0; i < circles.Count; i++)
			{
				circles[i].transform.localPosition = m_initialPositions[i];
				circles[i].outRadius = m_initialSizes[i];
				circles[i].inRadius = 0;
			}
			
			// Only the first circle is checked because AddRigidBodies calls AddRigidBody on every
			// circle together.
			if (circles.Count > 0 && circles[0].myRigidbody != null)
			{
				for (int i = 0; i < circles.Count; i++)
				{
					circles[i].myRigidbody.velocity = Vector3.zero;
					circles[i].myRigidbody.angularVelocity = Vector3.zero;
				}
			}
		}
		
		public void AddRigidBodies()
		{
			for (int i = 0; i < circles.Count; i++)
			{
				circles[i].AddRigidBody();
			}			
		}
		
		public void AddColiders()
		{
			for (int i = 0; i < circles.Count; i++)
			{
				SphereCollider collider = circles[i].gameObject.AddComponent<SphereCollider>();
				collider.radius = circles[i].outRadius;
			}			
		}
		
		public AddExplosionAction GenerateAddExposionAction(Vector3 origin, float force)
		{
			return new AddExplosionAction(this, origin, force);
		}
		
		public AddObjectExplosionAction GenerateAddExposionAction(Transform objectTransform, float force)
		{
			return new AddObjectExplosionAction(this, objectTransform, force);
		}

		public class AddExplosionAction : Action
		{
			public Vector3 origin;
			public float force;
			public ConcentricCircles target;
			
			public AddExplosionAction(ConcentricCircles ConcentricCircles, Vector3 origin, float force)
			{
				this.origin = origin;
				this.force = force;
				this.target = ConcentricCircles;
			}

			protected override ActionStatus Step ()
			{
				target.AddExplosion(origin, force);
				
				return ActionStatus.Stopped;
			}
		}

		/// <summary>
		/// Reads the transform's position when the action runs.
		/// </summary>
		public class AddObjectExplosionAction : Action
		{
			public Transform objectTransform;
			public float force;
			public ConcentricCircles target;
			
			public AddObjectExplosionAction(ConcentricCircles ConcentricCircles, Transform objectTransform, float force)
			{
				this.objectTransform = objectTransform;
				this.force = force;
				this.target = ConcentricCircles;
			}

			protected override ActionStatus Step ()
			{
				target.AddExplosion(objectTransform, force);
				
				return ActionStatus.Stopped;
			}
		}

		/// <summary>
		/// The offset is divided by its length over force, which gives a push of exactly force away
		/// from origin. For example, offset (0,3,0) with force 6 gives (0,6,0). Circles closer than
		/// about 0.032 get no push.
		/// </summary>
		public void AddExplosion(Vector3 origin, float force)
		{
			float invForce = 1 / force;
			
			for (int i = 0; i < circles.Count; i++)
			{
				Circle c = circles[i];
				Vector3 subPos = c.transform.position - origin;
				
				if (subPos.sqrMagnitude > 0.001f)				
				{
					float fMag = subPos.magnitude * invForce;
					subPos = subPos / fMag;
					
					c.myRigidbody.AddForce(subPos);
				}
			}
		}
		
		public void AddExplosion(Transform objectTransform, float force)
		{
			AddExplosion(objectTransform.position, force);
		}
		
		public override void SetColor (Color color)
		{
			base.SetColor (color);
			
			for (int i = 0; i < circles.Count; i++)
			{
				circles[i].color = color;
			}
		}
	}
}
