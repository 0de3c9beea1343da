/*
 * Holds the pieces of a split mesh and drives them with physics. ExplodeOrigin pushes each piece
 * away from a point, PreExplodeOrigin pulls it toward the point, and ExplodeDirection sends pieces
 * along a shared direction; each adds random jitter and spin about Z. Reconstruct puts the pieces
 * back at stored local positions with identity rotation and unit scale, and clears their
 * velocities when the rigidbody bit is set. pieces, m_originalLocalPosition and m_numPieces must
 * be filled consistently, because every loop runs up to m_numPieces.
 */
using UnityEngine;

namespace lemon
{
	public class MeshSplitter : LemonObject
	{
		/// <summary>
		/// RIGIDBODY matches the 0x2 mask that Reconstruct tests in m_componentBits.
		/// </summary>
		public enum ComponentBits { RIGIDBODY = 0x2, BOX_COLLIDER = 0x4 }

		public GameObject parent;
		public GameObject[] pieces;

		protected Vector3[] m_originalLocalPosition;
		protected int m_numPieces;
		protected Action m_reconstruct;

		protected int m_componentBits;

		public Vector3[] originalLocalPositions{get{return m_originalLocalPosition;}}
		public int numPieces{get{return m_numPieces;}}

		public void ExplodeOrigin(Vector3 origin, float power)
		{
			ExplodeOrigin(origin,power,0.5f);
		}

		public void ExplodeOrigin(Vector3 origin, float power, float randomRange)
		{
			for(int i=0;i<m_numPieces;i++)
				{

				// The direction is normalised before the jitter is added. With randomRange 0.5,
				// each axis of the unit vector can move by up to 0.5 before the result is scaled
				// by power.
				Vector3 direction = pieces[i].transform.position - origin;
				direction.Normalize();
				direction += new Vector3(
				Random.Range(-randomRange,randomRange),
				Random.Range(-randomRange,randomRange),
				Random.Range(-randomRange,randomRange));

				pieces[i].GetComponent<Rigidbody>().velocity = direction*power;
				// The spin is only about Z and grows with power squared and with the squared
				// length of the jittered direction.
				pieces[i].GetComponent<Rigidbody>().angularVelocity =
				new Vector3(0f,0f,Random.Range(-randomRange,randomRange)*direction.sqrMagnitude*power*power);
			}
		}

		public void PreExplodeOrigin(Vector3 origin, float power, float randomRange)
		{
			for(int i=0;i<m_numPieces;i++)
			{
				// The direction is reversed here, so pieces head toward the origin.
				Vector3 direction = origin - pieces[i].transform.position;
				direction.Normalize();
				direction += new Vector3(
				Random.Range(-randomRange,randomRange),
				Random.Range(-randomRange,randomRange),
				Random.Range(-randomRange,randomRange));
				
				pieces[i].GetComponent<Rigidbody>().velocity = direction*power;
				pieces[i].GetComponent<Rigidbody>().angularVelocity =
				new Vector3(0f,0f,Random.Range(-randomRange,randomRange)*direction.sqrMagnitude*power*power);
			}
		}

		public void ExplodeDirection(Vector3 direction, float power)
		{
			float randomSeparation = 0.5f;
			
			for(int i=0;i<m_numPieces;i++)
			{
				// The jitter builds up because direction is changed in place on each pass. Later
				// pieces drift further from the input direction, and the input's length scales the
				// speed as well.
				direction += new Vector3(
				Random.Range(-randomSeparation,randomSeparation),
				Random.Range(-randomSeparation,randomSeparation),
				Random.Range(-randomSeparation,randomSeparation));				
				
				pieces[i].GetComponent<Rigidbody>().velocity = direction*power;
				pieces[i].GetComponent<Rigidbody>().angularVelocity =
				new Vector3(0f,0f,Random.Range(-randomSeparation,randomSeparation)*direction.sqrMagnitude*power*power);
			}
		}

		public void AddExplosionForce(float explosionForce, Vector3 center, float radious)
		{
			for(int i=0;i<m_numPieces;i++)
			{
				// Every piece needs a Rigidbody. Unity scales the force down with distance from
				// center out to the radius.
				pieces[i].GetComponent<Rigidbody>().AddExplosionForce(explosionForce, center, radious);
			}
		}

		public override void SetColor(Color color)
		{
			base.SetColor(color);

			for(int i=0;i<m_numPieces;i++)
			{
				// Renderer.material gives each piece its own material instance.
				pieces[i].GetComponent<Renderer>().material.color = color;
			}
		}

		public void Reconstruct()
		{
			for(int i=0;i<m_numPieces;i++)
			{
				pieces[i].transform.localPosition = m_originalLocalPosition[i];
				pieces[i].transform.localRotation = Quaternion.identity;
				pieces[i].transform.localScale = Vector3.one;

				// Velocities are cleared only when the rigidbody bit is set in m_componentBits;
				// the transform reset happens in every case.
				if((m_componentBits & 0x00000002) != 0){
					Rigidbody rigidBody = pieces[i].GetComponent<Rigidbody>();
					rigidBody.velocity = Vector3.zero;
					rigidBody.angularVelocity = Vector3.zero;
				}
			}
		}

		public Action ReconstructAction()
		{
			// Returns whatever a subclass stored, or null if nothing was ever assigned.
			return m_reconstruct;
		}

		public ReconstructInterpolation GenerateReconstructInterpolation(float time, float minDelay = 0, float maxDelay = 0, Ease ease = Ease.InBackLight)
		{
			return new ReconstructInterpolation(this, minDelay, maxDelay, time, ease);
		}

		public override void ActivateRenderer (bool active)
		{
			base.ActivateRenderer (active);
			// Toggles only this object's own Renderer, not the pieces' renderers, so this object
			// needs a Renderer.
			GetComponent<Renderer>().enabled = active;
		}

		public ActionParallelList GenerateScaleInterpolation(Vector3 end, float minDelay, float maxDelay, float minTime, float maxTime, Ease ease = Ease.InCubic)
		{
			return new ChunksScaleInterpolation(this, end, minDelay, maxDelay, minTime, maxTime, ease);
		}

		public Action GetExplosionAction(Vector3 origin, float power)
		{
			return new ChunksExplodeOriginAction(this, origin, power);
		}
	}
}
