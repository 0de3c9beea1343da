/*
 * Spawns each particle at a random point on the rim of a circle of the given radius in the XY
 * plane, never inside it.
 */
using UnityEngine;

public class CircleEmitter : EmitterShape
{
    public float radius;

    public CircleEmitter(float radius)
    {
        this.radius = radius;
    }

    public override Vector3 GetPos()
    {
        // The range 0 to 360 * Deg2Rad is 0 to 2π radians, so sin and cos trace the whole rim.
        float angle = Random.Range(0.0f, 360.0f * Mathf.Deg2Rad);
        return new Vector3(Mathf.Sin(angle) * radius, Mathf.Cos(angle) * radius, 0.0f);
    }
}
