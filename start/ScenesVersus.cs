/*
 * Creates a "Versus Pools" object and fills it with pools for the versus-match effects and the
 * bullet. Most entries make an asset, attach its component (and a ParticleSystem where it plays
 * particles), then hand it to Pool with a pool manager type. The getting-awesome particle comes
 * from the scene's GamePrefabs instead, and the circle expansion is registered with Resources by
 * name rather than pooled.
 */
using UnityEngine;
using lemon;
using lemon.flat;
using flatHeroes;

/// <summary>The pools that the players take from in the versus matches (particles, speed lines, repel effects; the
/// bullets the AI players look at), with placeholder prefabs carrying the project's components.</summary>
public static partial class Scenes
{
	public static void BuildVersus()
	{
		GameObject pools = new GameObject("Versus Pools");
		PlayerCollisionParticles playerParticles = Add<PlayerCollisionParticles>(Engine.CreateAsset("playerCollisionParticles"));
		playerParticles.collisionParticles = Child(playerParticles.gameObject, "particles").AddComponent<ParticleSystem>();
		Pool<PlayerCollisionParticlesPoolManager, PlayerCollisionParticles>(pools, playerParticles);

		CollisionParticles particles = Add<CollisionParticles>(Engine.CreateAsset("collisionParticles"));
		particles.collisionParticles = Child(particles.gameObject, "particles").AddComponent<ParticleSystem>();
		Pool<CollisionParticlesPoolManager, CollisionParticles>(pools, particles);

		GameObject repel = Engine.CreateAsset("attackRepelParticles");
		AttackRepelParticles repelParticles = Add<AttackRepelParticles>(repel);
		// Here the ParticleSystem sits on the asset itself, unlike the two collision effects
		// above, which put it on a child named "particles".
		repelParticles.attackRepelParticles = repel.AddComponent<ParticleSystem>();
		Pool<AttackRepelParticlesPoolManager, AttackRepelParticles>(pools, repelParticles);

		SpeedLine speedLine = Add<SpeedLine>(Engine.CreateAsset("speedLine"));
		speedLine.isInAPool = true;
		Pool<SpeedSparkPoolManager, SpeedLine>(pools, speedLine);

		// FindObjectOfType returns null when no active GamePrefabs exists, so the scene must
		// already hold one when BuildVersus runs.
		Pool<GettingAwesomeParticlePoolManager, GettingAwesomeParticle>(pools, Object.FindObjectOfType<GamePrefabs>().gettingAwesomeParticle);

		Resources.Register("circleExpansion", Visual<ShapeExpansion>(Engine.CreateAsset("circleExpansion")).gameObject);
		Pool<BulletRepelEffectPoolManager, WaveExpansionEffect>(pools, Visual<WaveExpansionEffect>(Engine.CreateAsset("bulletRepelEffect")));

		GameObject bullet = Drawn(Engine.CreateAsset("bullet"));
		bullet.AddComponent<SphereCollider>();
		// With gravity off, the bullet's Rigidbody is not pulled down while it moves.
		bullet.AddComponent<Rigidbody>().useGravity = false;
		Bullet b = Add<Bullet>(bullet);
		b.c_circle = Visual<Circle>(Child(bullet, "circle"));
		Pool<BulletPoolManager, Bullet>(pools, b);
	}
}
