/*
 * Pools long platforms. A returned platform goes back under the pool with the prefab's scale and
 * rotation and is parked at (1000,1000,0). On reuse, the platform and any two-sided mesh are
 * reset, and both mesh faces are set transparent.
 */
namespace flatHeroes
{
using UnityEngine;
using lemon;

public class LongPlatformPoolManager : InstancePoolManager<LongPlatform>
{
    public LongPlatformPoolManager() : base()
    {
    }

    protected override void BeforeDeactivate(LongPlatform obj)
    {
        base.BeforeDeactivate(obj);
        obj.transform.parent = transform;
        obj.transform.localScale = m_prefab.transform.localScale;
        obj.transform.rotation = m_prefab.transform.rotation;
        obj.transform.position = new Vector3(1000, 1000, 0);
    }
    protected override void BeforeActivate(LongPlatform obj)
    {
        if (obj.twoSidedMesh != null)
        {
            obj.twoSidedMesh.transform.ResetLocal();
            obj.twoSidedMesh.ResetTransform();
            obj.twoSidedMesh.SetFrontTransparent();
            obj.twoSidedMesh.SetRearTransparentNow();
            obj.twoSidedMesh.Awake();
        }

        // The prefab scale and rotation are applied after Reset, so they override whatever Reset
        // leaves.
        obj.transform.Reset();
        obj.transform.localScale = m_prefab.transform.localScale;
        obj.transform.rotation = m_prefab.transform.rotation;
    }
}
}
