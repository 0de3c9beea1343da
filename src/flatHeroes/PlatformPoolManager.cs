/*
 * Pools platforms. A returned platform goes back under the pool with the prefab's scale and
 * rotation and is parked at (1000,1000,0). On reuse, the platform and any two-sided mesh are
 * reset, and both mesh faces are set transparent.
 */
namespace flatHeroes
{
using UnityEngine;
using lemon;

public class PlatformPoolManager : InstancePoolManager<Platform>
{
    public PlatformPoolManager() : base()
    {
    }

    protected override void BeforeDeactivate(Platform obj)
    {
        base.BeforeDeactivate(obj);
        obj.transform.parent = transform;
        obj.transform.localScale = m_prefab.transform.localScale;
        obj.transform.rotation = m_prefab.transform.rotation;
        obj.transform.position = new Vector3(1000, 1000, 0);
    }
    protected override void BeforeActivate(Platform obj)
    {
        if (obj.twoSidedMesh != null)
        {
            obj.twoSidedMesh.transform.ResetLocal();
            obj.twoSidedMesh.ResetTransform();
            obj.twoSidedMesh.SetFrontTransparent();
            obj.twoSidedMesh.SetRearTransparentNow();
            obj.twoSidedMesh.Awake();
        }

        obj.transform.Reset();
        obj.transform.localScale = m_prefab.transform.localScale;
        obj.transform.rotation = m_prefab.transform.rotation;
        if (obj.twoSidedMesh != null)
        {
            // Set last, after the platform takes the prefab rotation, so the two-sided mesh has
            // identity world rotation whatever the platform's rotation is.
            obj.twoSidedMesh.transform.rotation = Quaternion.identity;
        }
    }
}
}
