/*
 * Base type for spawn shapes. GetPos returns a random offset from the emitter's position for each
 * new particle.
 */
using UnityEngine;

public abstract class EmitterShape
{
    public abstract Vector3 GetPos();
}
