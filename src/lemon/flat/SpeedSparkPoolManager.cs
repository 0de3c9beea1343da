/*
 * Pools SpeedLine instances and parks each returned line at (1000,-1000,0) before it is
 * deactivated.
 */
namespace lemon.flat
{
using UnityEngine;
using lemon;

public class SpeedSparkPoolManager : InstancePoolManager<SpeedLine> {

    public SpeedSparkPoolManager() : base()
	{
	}

	protected override void BeforeDeactivate (SpeedLine obj)
	{
		base.BeforeDeactivate (obj);
        obj.transform.position = new Vector3(1000, -1000, 0);
	}

}
}
