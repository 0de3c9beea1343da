/*
 * Holds the state of one particle, which Emitter steps once per frame. Update moves the object by
 * velocity * deltaTime, then scales velocity by (1 - deltaTime * velocityDrag). For example, drag
 * 4 at 60 fps cuts velocity by about 6.7% per frame. Update returns false once more than lifeTime
 * seconds have passed since emitTime.
 */
using UnityEngine;

public class Particle
{
    public GameObject particleObject;
    public float lifeTime;
    public float emitTime;
    public float randomNumber;

    public Vector3 scaleVelocity;
    public float scaleVelocityDrag;

    public Vector3 velocity;
    public float velocityDrag;

    public bool Update()
    {
        float deltaTime = Time.deltaTime;

        // Physics
        Transform transform = particleObject.transform;
        transform.localPosition = transform.localPosition + (velocity * deltaTime);

        // Velocity
        velocity = velocity - (velocity * deltaTime * velocityDrag);

        // Still alive?
        if ((Time.time - emitTime) > lifeTime)
        {
            return false;
        }

        return true;
    }
}
