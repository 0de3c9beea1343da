/*
 * Pooled burst of wall-hit particles. Awake builds a delayed action that returns this instance to
 * the ExplosionParticles pool; Setup then places, aims, scales and colors the object, emits a
 * burst and starts that delay. Awake must run before Setup.
 */
using UnityEngine;
using lemon;

namespace flatHeroes
{
	public class ExplosionParticles : LemonObject
	{
		public ParticleSystem wallCollisionParticles;
		private ParticleSystem.MainModule m_particlesMainModule;
		private Action m_removeAfterDelayAction;

		protected override void Awake()
		{
			base.Awake();

			m_particlesMainModule = wallCollisionParticles.main;
			// The delay is 1.3 times the main module's duration, read once in Awake, so a 2 s
			// system goes back to the pool after 2.6 s.
			m_removeAfterDelayAction = 
				new DelayedAction(
					new AddInstanceToPoolAction<ExplosionParticles>(InstancePoolManager<ExplosionParticles>.Get(), this), 
					m_particlesMainModule.duration * 1.3f
				);
		}

		public override void SetColor (Color color)
		{
			wallCollisionParticles.startColor = color;

			base.SetColor(color);
		}

		public void Setup (Vector3 origin, Vector3 normal, Color color)
		{
			Setup(origin, 1.0f, normal, 1.0f, color);
		}

		public void Setup (
			Vector3 origin, 
			float particleSize,
			Vector3 normal, 
			float startSpeedMultiplier,
			Color color)
		{
			m_particlesMainModule.startSpeedMultiplier = startSpeedMultiplier;
			transform.position = origin;
			transform.rotation = Quaternion.LookRotation(normal);
			transform.localScale = Vector3.one * particleSize;
			SetColor(color);
			wallCollisionParticles.Emit(100);
			m_removeAfterDelayAction.Execute();
		}
	}
}
