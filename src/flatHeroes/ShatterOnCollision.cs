/*
 * Makes an object burst into triangle chunks when it is hit hard enough. Init must run first: it
 * adds a TriangleSplitter whose chunk parent is kept hidden under this object, and it caches the
 * renderer and collider. OnCollisionEnter runs a sequence that shows the chunks, switches the
 * intact object off, runs the scale, explosion and sound together, and then hides the chunks
 * again. Reset rebuilds the chunks for reuse. The nested action lets a sequence switch shattering
 * on or off.
 */
using UnityEngine;
using static flatHeroes.SoundLibrary;
using lemon;

namespace flatHeroes
{
	public class ShatterOnCollision : MonoBehaviour
	{
		public SoundLibrary.EffectList soundEffect;
		public bool shatteringActive = true;
		
		#region Actions
		/// <summary>
		/// Queued in an action sequence, this flips shatteringActive at that point in the sequence;
		/// Step sets the flag and then returns whatever status base.Step gives.
		/// </summary>
		public class SetShatteringActive : Action
		{
			ShatterOnCollision m_target;
			bool m_active;
			
			public SetShatteringActive(ShatterOnCollision target, bool active)
			{
				m_target = target;
				m_active = active;
			}
			
			override protected ActionStatus Step()
			{
				m_target.shatteringActive = m_active;
				
				return base.Step();
			}
		}
		#endregion
		
		#region Logic
		private TriangleSplitter m_triangleSplitter;
		
		private float m_minVelocityToShatter;
		
		private Renderer m_objectRenderer;
		private Collider m_objectCollider;
		
		public void Init(float minVelocityToShatter, int tessellationLevel, int componentBits)
		{
			m_minVelocityToShatter = minVelocityToShatter;
			
			m_triangleSplitter = gameObject.AddComponent<TriangleSplitter>();
			m_triangleSplitter.Init(gameObject, tessellationLevel, componentBits);
			
			// The chunk root sits under this transform, so the chunks follow the object; it is
			// deactivated until a collision shows it.
			m_triangleSplitter.parent.transform.parent = this.transform;
			m_triangleSplitter.parent.SetActive(false);
			
			m_objectRenderer = gameObject.GetComponent<Renderer>();
			m_objectCollider = gameObject.GetComponent<Collider>();
		}
		
		public void Reset(bool turnOnComponents)
		{
			// Before Init the splitter is null and Reset does nothing; with turnOnComponents false
			// the chunks are rebuilt but the object stays switched off.
			if(m_triangleSplitter != null)
			{
				m_triangleSplitter.Reconstruct();
				m_triangleSplitter.parent.SetActive(false);
				
				if(turnOnComponents)
				{
					m_objectRenderer.enabled = true;
					if(m_objectCollider != null)
						m_objectCollider.enabled = true;
					
					foreach(Collider col in gameObject.GetComponentsInChildren(typeof(Collider)))
						col.enabled = true;
				}
			}
		}
		
		void OnCollisionEnter(Collision collision)
		{
			if(!shatteringActive)
				return;
			
			// The first contact point becomes the explosion origin, so a collision with no
			// contacts is ignored.
			if(collision.contacts.Length == 0)
				return;
			
			float velocity = collision.relativeVelocity.magnitude;
			// The test is strictly greater: with a minimum of 5, a hit at exactly 5 does not
			// shatter.
			if(m_triangleSplitter != null && velocity > m_minVelocityToShatter)
			{
				ChunksExplodeOriginAction chunksExplode = new ChunksExplodeOriginAction(m_triangleSplitter, collision.contacts[0].point, velocity);
				
				ActionParallelList paralelActions = new ActionParallelList();
				paralelActions.Add(m_triangleSplitter.GenerateScaleInterpolation(new Vector3(0.1f,0.1f,1f), 0.2f, 0.3f, 0.5f, 1f, Ease.InCubic));
				paralelActions.Add(chunksExplode);
				paralelActions.Add(new CallPlaySoundAction(soundEffect, gameObject));
				
				// The chunks are shown before the intact renderer is switched off, and the final
				// step hides them again after the parallel group.
				ActionList actionList = new ActionList();

				actionList.Add(new ActivateGameObject(m_triangleSplitter.parent, true));
				actionList.Add(new ActivateRenderer(m_objectRenderer, false));
				actionList.Add(new ActivateCollider(gameObject, false, true));
				actionList.Add(paralelActions);
				actionList.Add(new ActivateGameObject(m_triangleSplitter.parent, false));
				
				actionList.Execute();
			}
		}
		
		
		#endregion
	}
}
