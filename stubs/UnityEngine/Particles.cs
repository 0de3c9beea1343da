// Stand-in for the Unity engine's particles (UnityEngine): ParticleSystem (its main module, Particle),
// ParticleSystemRenderer and the legacy ParticleEmitter and ParticleRenderer. Plain: the values set are
// kept and nothing is drawn or moved; Emit adds particles that live for startLifetime seconds of game
// time, so particleCount and GetParticles/SetParticles answer as the engine's would.
using System.Collections.Generic;

namespace UnityEngine
{
	[RequireComponent(typeof(ParticleSystemRenderer))]
	public sealed class ParticleSystem : Component
	{
		public struct Particle
		{
			public Vector3 position { get; set; }
			public Vector3 velocity { get; set; }
			public Color32 startColor { get; set; }
			public float startSize { get; set; }
			public float rotation { get; set; }
			public float startLifetime { get; set; }
			public float remainingLifetime { get; set; }
		}

		public struct MainModule
		{
			readonly ParticleSystem m_system;
			internal MainModule(ParticleSystem system) { m_system = system; }
			public float duration { get { return m_system.duration; } set { m_system.duration = value; } }
			public float startSpeedMultiplier { get { return m_system.startSpeed; } set { m_system.startSpeed = value; } }
		}

		readonly List<Particle> m_particles = new List<Particle>();
		readonly List<float> m_births = new List<float>();
		bool m_playing = true, m_paused;

		public MainModule main { get { return new MainModule(this); } }
		public float duration { get; set; } = 5f;
		public Color startColor { get; set; } = Color.white;
		public float startSize { get; set; } = 1f;
		public float startSpeed { get; set; } = 5f;
		public float startLifetime { get; set; } = 5f;
		public float startRotation { get; set; }

		void Prune()
		{
			for (int i = m_particles.Count - 1; i >= 0; i--)
				if (Time.time - m_births[i] >= m_particles[i].startLifetime) { m_particles.RemoveAt(i); m_births.RemoveAt(i); }
		}

		public int particleCount { get { Prune(); return m_particles.Count; } }

		public void Play() { m_playing = true; m_paused = false; }
		public void Stop() { m_playing = false; m_paused = false; }
		/// <summary>
		/// Particles keep ageing in game time while paused, because their age comes from Time.time.
		/// Unity freezes a paused system's particles.
		/// </summary>
		public void Pause() { m_paused = true; }
		/// <summary>
		/// Does nothing here, so counts and lifetimes are left as they are. Unity's Simulate
		/// advances the system by t seconds.
		/// </summary>
		public void Simulate(float t, bool withChildren) { }

		public void Emit(int count)
		{
			for (int i = 0; i < count; i++)
			{
				// Particles get no velocity and are never moved, whereas Unity gives them a start
				// speed and moves them.
				m_particles.Add(new Particle { position = transform.position, startColor = startColor, startSize = startSize, rotation = startRotation, startLifetime = startLifetime, remainingLifetime = startLifetime });
				m_births.Add(Time.time);
			}
		}

		public int GetParticles(Particle[] particles)
		{
			Prune();
			int n = Mathf.Min(particles.Length, m_particles.Count);
			for (int i = 0; i < n; i++)
			{
				Particle p = m_particles[i];
				p.remainingLifetime = p.startLifetime - (Time.time - m_births[i]);
				particles[i] = p;
			}
			return n;
		}

		public void SetParticles(Particle[] particles, int size)
		{
			m_particles.Clear(); m_births.Clear();
			for (int i = 0; i < size && i < particles.Length; i++)
			{
				m_particles.Add(particles[i]);
				m_births.Add(Time.time - (particles[i].startLifetime - particles[i].remainingLifetime));
			}
		}
	}

	public sealed class ParticleSystemRenderer : Renderer { }

	[RequireComponent(typeof(ParticleRenderer))]
	public sealed class ParticleEmitter : Component
	{
		readonly List<float> m_deaths = new List<float>();

		public float minEnergy { get; set; } = 3f;
		public float maxEnergy { get; set; } = 3f;
		public float minEmission { get; set; } = 50f;
		public float maxEmission { get; set; } = 50f;

		public int particleCount { get { m_deaths.RemoveAll(d => d <= Time.time); return m_deaths.Count; } }

		/// <summary>
		/// Uses the mean of minEmission and maxEmission, where Unity picks a random count between
		/// them.
		/// </summary>
		public void Emit() { Emit(Mathf.RoundToInt((minEmission + maxEmission) * 0.5f)); }
		/// <summary>
		/// Each particle lives for the mean of minEnergy and maxEnergy, where Unity picks a random
		/// energy in that range.
		/// </summary>
		public void Emit(int count) { for (int i = 0; i < count; i++) m_deaths.Add(Time.time + (minEnergy + maxEnergy) * 0.5f); }
	}

	public sealed class ParticleRenderer : Renderer { }
}
