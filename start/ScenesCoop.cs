/*
 * Builds a "Pools" root object with one pool manager per pooled kind. Each prefab is made from a
 * named asset through Drawn or Enemy, gets its components and child visuals wired into its fields,
 * and is then handed to Pool. Pool hangs a new object named after the manager type under the root
 * and stores the prefab in its m_prefab. Enemy gives most prefabs the same physics setup, and
 * Trail adds the same thin trail child to several of them.
 */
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
		// The platform differs from the enemies: it gets a box collider, a kinematic body, and its
		// own tag and layer.
		Pool<PlatformPoolManager, Platform>(pools, Add<Platform>(platform));

		GameObject missile = Enemy("missile");
		Missile m = Add<Missile>(missile);
		m.c_triangle = Visual<Triangle>(Child(missile, "triangle"));
		m.m_trailTail = Add<TrailTail>(Child(missile, "trail"));
		// The missile builds its trail child inline but gives it the same two 0.05 widths that
		// Trail sets.
		m.m_trailTail.trailWidths = new float[] { 0.05f, 0.05f };
		Pool<MissilePoolManager, Missile>(pools, m);

		TrialTarget target = Add<TrialTarget>(Enemy("trialTarget"));
		// The body that Enemy added is made kinematic here, so physics does not move the target.
		target.GetComponent<Rigidbody>().isKinematic = true;
		Pool<TrialTargetPoolManager, TrialTarget>(pools, target);

		Ghost ghost = Add<Ghost>(Enemy("ghost"));
		ghost.c_circle = Visual<Circle>(Child(ghost.gameObject, "circle"));
		ghost.c_tail = Visual<Triangle>(Child(ghost.gameObject, "tail"));
		Pool<GhostPoolManager, Ghost>(pools, ghost);

		SeekingMine mine = Add<SeekingMine>(Enemy("seekingMine"));
		mine.m_trailTail = Trail(mine.gameObject);
		Pool<SeekingMinePoolManager, SeekingMine>(pools, mine);

		Ninja ninja = Add<Ninja>(Enemy("ninja"));
		ninja.c_quad = Add<Quadrilateral>(ninja.gameObject);
		ninja.m_myTrail = Trail(ninja.gameObject);
		ninja.pathPreviewMaterial = new Material(Shader.Find("Transparent/Diffuse"));
		Pool<NinjaPoolManager, Ninja>(pools, ninja);

		BubbleCell cell = Add<BubbleCell>(Enemy("bubbleCell"));
		cell.m_myParticleSystem = Child(cell.gameObject, "particles").AddComponent<ParticleSystem>();
		Pool<BubbleCellPoolManager, BubbleCell>(pools, cell);

		Pool<CeilingBallPoolManager, CeilingBall>(pools, Add<CeilingBall>(Enemy("ceilingBall")));
		MiniArrow arrow = Add<MiniArrow>(Enemy("miniArrow"));
		arrow.c_triangle = Visual<Triangle>(Child(arrow.gameObject, "triangle"));
		arrow.m_trailTail = Trail(arrow.gameObject);
		arrow.collisionParticlesPrefab = Engine.CreateAsset("miniArrowParticles").AddComponent<ParticleEmitter>();
		Pool<MiniArrowPoolManager, MiniArrow>(pools, arrow);

		Pool<TargeterPoolManager, Targeter>(pools, Add<Targeter>(Enemy("targeter")));
		ExplosionParticles explosion = Add<ExplosionParticles>(Engine.CreateAsset("explosionParticles"));
		explosion.wallCollisionParticles = Child(explosion.gameObject, "particles").AddComponent<ParticleSystem>();
		Pool<ExplosionParticlesPoolManager, ExplosionParticles>(pools, explosion);

		MinigunSquared minigun = Add<MinigunSquared>(Enemy("minigunSquared"));
		GameObject square = Enemy("minigunSubSquare");
		// The sub-square is a separate object kept in the minigun's prefab field and has no pool
		// of its own.
		minigun.minigunSubSquarePrefab = Add<MinigunSubSquare>(square);
		minigun.minigunSubSquarePrefab.m_trailTail = Trail(square);
		Pool<MinigunSquaredPoolManager, MinigunSquared>(pools, minigun);

		Pool<BeamerPoolManager, Beamer>(pools, Add<Beamer>(Enemy("beamer")));
		Pool<DasherBossPoolManager, DasherBoss>(pools, Add<DasherBoss>(Enemy("dasherBoss")));

		GameObject particles = Drawn(Engine.CreateAsset("playerCollisionParticles"));
		particles.AddComponent<ParticleSystem>();
		PlayerCollisionParticles p = Add<PlayerCollisionParticles>(particles);
		// The collisionParticles field is filled from the ParticleSystem added two lines above.
		p.collisionParticles = particles.GetComponent<ParticleSystem>();
		Pool<PlayerCollisionParticlesPoolManager, PlayerCollisionParticles>(pools, p);
	}

	/// <summary>
	/// Freezing Z position and X and Y rotation keeps an enemy moving in the XY plane and turning
	/// only around Z, while gravity is off.
	/// </summary>
	static GameObject Enemy(string name)
	{
		GameObject go = Drawn(Engine.CreateAsset(name));
		go.tag = "Enemy";
		go.layer = LayerMask.NameToLayer("Enemy");
		go.AddComponent<SphereCollider>();
		go.AddComponent<Rigidbody>().useGravity = false;
		go.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezePositionZ | RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationY;
		return go;
	}

	static TrailTail Trail(GameObject parent)
	{
		TrailTail trail = Add<TrailTail>(Child(parent, "trail"));
		trail.trailWidths = new float[] { 0.05f, 0.05f };
		return trail;
	}

	/// <summary>
	/// The constraint ties each manager type to its prefab's component type, so a mismatched pair
	/// does not compile. For example, MissilePoolManager with Missile yields a child called
	/// "MissilePoolManager".
	/// </summary>
	static void Pool<TPool, T>(GameObject parent, T prefab) where TPool : InstancePoolManager<T> where T : Component
	{
		GameObject go = new GameObject(typeof(TPool).Name);
		go.transform.parent = parent.transform;
		Add<TPool>(go).m_prefab = prefab;
	}
}
