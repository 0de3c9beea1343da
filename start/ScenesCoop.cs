using UnityEngine;
using lemon;
using flatHeroes;

/// <summary>The pools that the waves, challenges and trials levels spawn from, with placeholder prefabs carrying the project's components.</summary>
public static partial class Scenes
{
	public static void BuildCoop()
	{
		GameObject pools = new GameObject("Pools");
		GameObject platform = Drawn(Engine.CreateAsset("platform"));
		platform.AddComponent<BoxCollider>();
		platform.AddComponent<Rigidbody>().isKinematic = true;
		platform.tag = "Platform";
		platform.layer = LayerMask.NameToLayer("PlatformLayer");
		Pool<PlatformPoolManager, Platform>(pools, Add<Platform>(platform));

		GameObject missile = Enemy("missile");
		Missile m = Add<Missile>(missile);
		m.c_triangle = Visual<Triangle>(Child(missile, "triangle"));
		m.m_trailTail = Add<TrailTail>(Child(missile, "trail"));
		m.m_trailTail.trailWidths = new float[] { 0.05f, 0.05f };
		Pool<MissilePoolManager, Missile>(pools, m);

		TrialTarget target = Add<TrialTarget>(Enemy("trialTarget"));
		target.GetComponent<Rigidbody>().isKinematic = true;
		Pool<TrialTargetPoolManager, TrialTarget>(pools, target);

		Ghost ghost = Add<Ghost>(Enemy("ghost"));
		ghost.c_circle = Visual<Circle>(Child(ghost.gameObject, "circle"));
		ghost.c_tail = Visual<Triangle>(Child(ghost.gameObject, "tail"));
		Pool<GhostPoolManager, Ghost>(pools, ghost);

		GameObject particles = Drawn(Engine.CreateAsset("playerCollisionParticles"));
		particles.AddComponent<ParticleSystem>();
		PlayerCollisionParticles p = Add<PlayerCollisionParticles>(particles);
		p.collisionParticles = particles.GetComponent<ParticleSystem>();
		Pool<PlayerCollisionParticlesPoolManager, PlayerCollisionParticles>(pools, p);
	}

	static GameObject Enemy(string name)
	{
		GameObject go = Drawn(Engine.CreateAsset(name));
		go.tag = "Enemy";
		go.layer = LayerMask.NameToLayer("Enemy");
		go.AddComponent<SphereCollider>();
		go.AddComponent<Rigidbody>().useGravity = false;
		return go;
	}

	static void Pool<TPool, T>(GameObject parent, T prefab) where TPool : InstancePoolManager<T> where T : Component
	{
		GameObject go = new GameObject(typeof(TPool).Name);
		go.transform.parent = parent.transform;
		Add<TPool>(go).m_prefab = prefab;
	}
}
