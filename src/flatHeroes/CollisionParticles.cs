using UnityEngine;
using lemon;

namespace flatHeroes
{
	/// <summary>
	/// Pooled burst of particles at a hit point, thrown along the hit normal in the given colour; it
	/// goes back to its pool once the burst has faded.
	/// </summary>
	public class CollisionParticles : LemonObject
	{
		public ParticleSystem collisionParticles;
		private ParticleSystem.MainModule m_particlesMainModule;
		private Action m_removeAfterDelayAction;

		protected override void Awake()
		{
			base.Awake();

			m_particlesMainModule = collisionParticles.main;
			m_removeAfterDelayAction =
				new DelayedAction(
					new AddInstanceToPoolAction<CollisionParticles>(InstancePoolManager<CollisionParticles>.Get(), this),
					m_particlesMainModule.duration * 1.3f
				);
		}

		public override void SetColor(Color color)
		{
			collisionParticles.startColor = color;

			base.SetColor(color);
		}

		public void Setup(Vector3 origin, Vector3 normal, Color color)
		{
			Setup(origin, normal, 1.0f, color);
		}

		/// <summary>
		/// startSpeedMultiplier scales the speed the particles leave the hit point with.
		/// </summary>
		public void Setup(Vector3 origin, Vector3 normal, float startSpeedMultiplier, Color color)
		{
			m_particlesMainModule.startSpeedMultiplier = startSpeedMultiplier;
			transform.position = origin;
			transform.rotation = Quaternion.LookRotation(normal);
			SetColor(color);
			collisionParticles.Emit(100);
			m_removeAfterDelayAction.Execute();
		}
	}
}
