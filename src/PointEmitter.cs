/*
 * Spawns every particle exactly at the emitter's position, with a zero offset.
 */
using UnityEngine;

public class PointEmitter : EmitterShape
{
    public override Vector3 GetPos()
    {
        return new Vector3(0.0f, 0.0f, 0.0f);
    }
}
