/*
 * Pools player collision particles, moving each returned instance to (1000,1000,0) after the base
 * deactivation work; activation is left unchanged.
 */
namespace flatHeroes
{
using UnityEngine;
using lemon;

public class PlayerCollisionParticlesPoolManager : InstancePoolManager<PlayerCollisionParticles>
{
    public PlayerCollisionParticlesPoolManager() : base()
    {
    }

    protected override void BeforeDeactivate(PlayerCollisionParticles obj)
    {
        base.BeforeDeactivate(obj);
        obj.transform.position = new Vector3(1000, 1000, 0);
    }
}
}
