/*
 * Spawns at a uniform random point in a width by height rectangle centred on the emitter in the XY
 * plane.
 */
using UnityEngine;

public class QuadEmitter : EmitterShape
{
    public float width;
    public float height;

    public QuadEmitter(float width, float height)
    {
        this.width = width;
        this.height = height;
    }

    public override Vector3 GetPos()
    {
        // Subtracting half the width centres the range. For example, width 4 gives x between -2
        // and 2.
        float x = Random.Range(0.0f, width) - width * 0.5f;
        float y = Random.Range(0.0f, height) - height * 0.5f;
        return new Vector3(x, y, 0.0f);
    }
}
