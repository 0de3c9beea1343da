/*
 * Pooled burst of particles at a player collision: Setup places it, faces it along the contact
 * normal, emits 100 particles pushed by part of the player's velocity, and schedules the
 * instance's return to its pool.
 */
using lemon;
using UnityEngine;

namespace flatHeroes
{
    public class PlayerCollisionParticles : LemonObject
    {
        public ParticleSystem collisionParticles;
        Action m_removeAfterDelayAction;

        protected override void Awake()
        {
            base.Awake();
            // Return to the pool after 1.3 times the system duration; created once and run again
            // by each Setup.
            m_removeAfterDelayAction = new DelayedAction(new AddInstanceToPoolAction<PlayerCollisionParticles>(InstancePoolManager<PlayerCollisionParticles>.Get(), this), collisionParticles.duration * 1.3f);
        }

        public override void SetColor(Color color)
        {
            // Particles get alpha 0.3; the base class gets the original color.
            Color newColor = new Color(color.r, color.g, color.b, 0.3f);
            collisionParticles.startColor = newColor;
            base.SetColor(color);
        }

        public void Setup(Vector3 origin, Vector3 normal, Vector3 velocity, bool givesDash)
        {
            transform.position = origin;            
            transform.rotation = Quaternion.LookRotation(normal);
            collisionParticles.Emit(100);

            ParticleSystem.Particle[] particles = new ParticleSystem.Particle[collisionParticles.particleCount];
            int num = collisionParticles.GetParticles(particles);
            // Adds 10% of the velocity, capped at length 1: a speed of 20 adds a push of length 1.
            Vector3 vel = Vector3.ClampMagnitude(velocity*0.1f , 1f);
            for (int i = 0; i < num; ++i)
            {
                particles[i].velocity += vel;
            }

            collisionParticles.SetParticles(particles, num);

            m_removeAfterDelayAction.Execute();
        }

    
    }
}
