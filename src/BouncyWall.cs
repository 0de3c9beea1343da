/*
 * Bounces player objects off this wall. On contact, the player's rigidbody velocity is replaced by
 * its incoming relative velocity reflected about the wall's up axis, after that velocity is raised
 * to a minimum speed.
 */
using UnityEngine;
using flatHeroes;

public class BouncyWall : MonoBehaviour
{
    private float m_bounciness = 1f;
    private float m_madness = 14f;


    void OnCollisionEnter(Collision collision)
    {
        // Unity still sends collision messages to disabled components, so this check is what turns
        // the bounce off.
        if (!this.enabled)
        {
            return;
        }

        Rigidbody rigidbody = collision.rigidbody;
        
        if (collision.gameObject.CompareTag("Player"))
        {
            Vector3 normal = transform.up;
            Vector3 direction = collision.relativeVelocity;

            // Slower impacts are lifted to exactly m_madness along the same direction; for
            // example, a relative velocity of length 5 becomes length 14.
            if (direction.sqrMagnitude < m_madness * m_madness)
            {
                // A near-zero velocity has no usable direction, so the reversed wall normal is used.
                if (direction.sqrMagnitude < 0.0001f)
                {
                    direction = -normal;
                }

                direction = direction.normalized * m_madness;
            }
            
            Vector3 reflected = Vector3.Reflect(direction, normal);
            reflected *= m_bounciness;

            rigidbody.velocity = reflected;
        }
    }
}
