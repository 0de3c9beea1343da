/*
 * Splits a ring into numSubCircles Circle children, each drawn as one arc of the ring, and
 * animates them as a burst. Init must run first. It creates the children and records each child's
 * local position and gap, which Reset restores after GenerateExplosionEffect has opened and
 * expanded them. AddColiders and AddRigidBodies give the children physics. AddExplosion, called
 * directly or through the two one-shot action classes, pushes every child away from a point.
 */
using System;
using UnityEngine;

namespace lemon.flat
{
	public class CircleOfCircles : LemonObject
	{	
		/// <summary>
		/// Total angle in radians left empty around the ring; Init shares the remaining 2π - space
		/// among the sub-circles.
		/// </summary>
		public float space;
		
		public int numSegmentsPerSubCircle = 4;
		public float outRadius = 1;
		public float inRadius = 0.8f;
		public float elipsoidFactor = 1;
		public float cutAlpha = 1;
		
		public int numSubCircles = 3;
		/// <summary>
		/// Bounds in radians for each sub-circle's arc; each arc is random between min and max,
		/// clipped to what is left of the ring.
		/// </summary>
		public float minSubCircleSize = 2 * 1.0367256f;
		public float maxSubCircleSize = 2 * 1.0367256f;
		
		private Vector3[] m_initialPositions;
		private float[] m_initialSpaces;
		
		public Circle[] subCircles {
			get; private set;
		}
		
        public static CircleOfCircles GenerateGameObject()
        {				
			GameObject go = new GameObject();
			go.name = "Circle Of Circles";
			
			CircleOfCircles c = go.AddComponent<CircleOfCircles>();
			
			return c;
        }

        public void Init()
        {
			subCircles = new Circle[numSubCircles];
			m_initialPositions = new Vector3[numSubCircles];
			m_initialSpaces =  new float[numSubCircles];
			float angleStart = 0;
			float angleEnd = Mathf.PI * 2 - space;
			
			for (int i = 0; i < numSubCircles; i++)
			{
				Circle sc = Circle.GenerateGameObject();
				sc.name = "subcircle";
				sc.outRadius = outRadius;
				sc.inRadius = inRadius;
				sc.numSegments = numSegmentsPerSubCircle;
				sc.transform.SetParentAndReset(transform);
				sc.Init();
				
				subCircles[i] = sc;
				
				// Example: with space 0, three sub-circles and min = max = 2.0734512, the arcs
				// come out as 2.0735, 2.0735 and min(2.0735, 6.2832 - 4.1469) = 2.0735, which
				// leaves a gap of about 0.063 radians. The last sub-circle takes what remains, up
				// to maxSubCircleSize, and Max(0, ...) keeps an exhausted ring from giving a
				// negative arc.
				float angleSafe = Mathf.Min(maxSubCircleSize, angleEnd - angleStart);
				float angle = UnityEngine.Random.Range(minSubCircleSize, angleSafe);
				if (i == numSubCircles - 1)
				{
					angle = angleSafe;
				}
				
				angle = Mathf.Max(0, angle);
				
				// Rotate takes degrees, so the running start angle in radians is converted; each
				// arc begins where the previous one ended.
				sc.transform.Rotate(Vector3.forward * angleStart * Mathf.Rad2Deg);
				
				// The child's gap is the full turn minus its arc, the same convention this class
				// uses for its own space.
				sc.space = Mathf.PI * 2 - angle;
				
				angleStart += angle;	
				
				m_initialPositions[i] = sc.transform.localPosition;
				m_initialSpaces[i] = sc.space;
				
			}
        }
		
		public Action GenerateExplosionEffect(float time, float endSize)
		{
			ActionParallelList ret = new ActionParallelList();
			
			// All added actions run side by side. The whole ring turns from zero to forward * 22
			// in the first 30% of time. Over half the time, each child's gap grows to a full turn
			// while its offset moves back by half its arc, so each arc shrinks toward its own
			// middle.
			ret.Add(new RotationInterpolation(transform, Vector3.zero, Vector3.forward * 22, time * 0.3f, Ease.OutQuintic));
			
			for (int i = 0; i < numSubCircles; i++)
			{
				Circle sc = subCircles[i];
				float localTime = time * 0.5f;
				ret.Add(new Circle.SpaceInterpolation(sc, sc.space, Mathf.PI * 2, localTime, Ease.OutCubic));
				ret.Add(new Circle.AngleOffsetInterpolation(sc, 0, -(Mathf.PI * 2 - sc.space) * 0.5f, localTime, Ease.OutCubic));
				ret.Add(new Circle.ExpandCircleAction(sc, 0, 0, endSize, endSize, time, 1, time * 0.02f, Ease.OutQuintic));

			}
			
			return ret;
		}
		
		public void Reset()
		{
			// The explosion effect spins the ring from no rotation.
			transform.localRotation = Quaternion.identity;
			for (int i = 0; i < numSubCircles; i++)
			{
				subCircles[i].transform.localPosition = m_initialPositions[i];
				subCircles[i].space = m_initialSpaces[i];
				subCircles[i].angleOffset = 0;
				subCircles[i].outRadius = outRadius;
				subCircles[i].inRadius = inRadius;
			}
			
			// Only the first child is checked because AddRigidBodies calls AddRigidBody on every
			// child together; velocities are cleared so a replay starts at rest.
			if (numSubCircles > 0 && subCircles[0].myRigidbody != null)
			{
				for (int i = 0; i < numSubCircles; i++)
				{
					subCircles[i].myRigidbody.velocity = Vector3.zero;
					subCircles[i].myRigidbody.angularVelocity = Vector3.zero;
				}
			}
		}
		
		public void AddRigidBodies()
		{
			for (int i = 0; i < numSubCircles; i++)
			{
				subCircles[i].AddRigidBody();
			}			
		}
		
		public void AddColiders()
		{
			for (int i = 0; i < numSubCircles; i++)
			{
				SphereCollider collider = subCircles[i].gameObject.AddComponent<SphereCollider>();
				collider.radius = subCircles[i].outRadius;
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
		/// <summary>
		/// One-shot action: Step applies the push and reports Stopped on its first call.
		/// </summary>
		public class AddExplosionAction : Action
		{
			public Vector3 origin;
			public float force;
			public CircleOfCircles target;
			
			public AddExplosionAction(CircleOfCircles circleOfCircles, Vector3 origin, float force)
			{
				this.origin = origin;
				this.force = force;
				this.target = circleOfCircles;
			}

			protected override ActionStatus Step ()
			{
				target.AddExplosion(origin, force);
				
				return ActionStatus.Stopped;
			}
		}
		
		/// <summary>
		/// Reads the transform's position when the action runs, not when it is built.
		/// </summary>
		public class AddObjectExplosionAction : Action
		{
			public Transform objectTransform;
			public float force;
			public CircleOfCircles target;
			
			public AddObjectExplosionAction(CircleOfCircles circleOfCircles, Transform objectTransform, float force)
			{
				this.objectTransform = objectTransform;
				this.force = force;
				this.target = circleOfCircles;
			}

			protected override ActionStatus Step ()
			{
				target.AddExplosion(objectTransform, force);
				
				return ActionStatus.Stopped;
			}
		}
		
		/// <summary>
		/// Each child is pushed with a force of exactly force along the line from origin to it,
		/// whatever the distance, because subPos / (|subPos| / force) is the unit direction times
		/// force. For example, offset (2,0,0) with force 5 gives fMag 0.4 and a push of (5,0,0).
		/// Children within about 0.032 of origin are skipped, and every child needs myRigidbody
		/// set.
		/// </summary>
		public void AddExplosion(Vector3 origin, float force)
		{
			float invForce = 1 / force;
			
			for (int i = 0; i < numSubCircles; i++)
			{
				Circle c = subCircles[i];
				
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
			
			for (int i = 0; i < numSubCircles; i++)
			{
				subCircles[i].color = color;
			}
		}
	}
}
