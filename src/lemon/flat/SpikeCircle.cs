/*
 * Replaces Circle's ring vertices so that alternating samples around the ring have both radii
 * pushed out by spikeSize, giving a spiked outline. Each sample writes an inner point and then an
 * outer point.
 */
using UnityEngine;

namespace lemon.flat {
    public class SpikeCircle : Circle {
        
        public float spikeSize = 0.2f;

        public override void UpdateVertices() {
            Vector3[] vertices = new Vector3[(numSegments + 1) * 2];

            // The step spreads the arc left after |space| over numSegments, and the numSegments +
            // 1 samples begin one step past space. Example: numSegments 8 with space 0 gives steps
            // of π/4.
            float angle = (2.0f * Mathf.PI - Mathf.Abs(space)) / numSegments;
            float curAngle = space;

            int vertexCounter = 0;
            bool useSpike = false;

            for (int i = 0; i < numSegments + 1; ++i) {
                curAngle += angle;
                float sin = Mathf.Sin(curAngle + angleOffset);
                float cos = Mathf.Cos(curAngle + angleOffset);

                float incRadius = inRadius;
                float incOutRadius = outRadius;
                // Spikes fall on odd samples, because useSpike starts false and flips after every
                // sample.
                if (useSpike)
                {
                    incRadius += spikeSize;
                    incOutRadius += spikeSize;
                }

                vertices[vertexCounter++] = new Vector3(incRadius * sin, elipsoidFactor * incRadius * cos, 0);
                vertices[vertexCounter++] = new Vector3(incOutRadius * sin, elipsoidFactor * incOutRadius * cos, 0);

                useSpike = !useSpike;
            }

            m_mesh.vertices = vertices;
        }
    }
}
