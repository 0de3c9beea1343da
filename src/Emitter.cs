/*
 * Runs a small CPU particle system. While active is set, Update emits particles at about
 * particlesPerSecond. Each particle takes a GameObject from objectPool and a spawn offset from
 * shape. Every live Particle is stepped each frame, and once its lifetime runs out its object goes
 * back to the pool. Particle records sit in a LinkedList, and their nodes are recycled through a
 * Stack that all Emitter instances share. Start must run before Update or
 * GetActiveParticlesObjects, and shape and objectPool must be set before the first emission.
 */
using UnityEngine;
using System.Collections.Generic;

public class Emitter : MonoBehaviour
{
    public EmitterShape shape = null;
    public InstancePoolManagerBase objectPool = null;

    // Settings
    public float particlesPerSecond = 10.0f;
    public float minLifeTime = 5.0f;
    public float maxLifeTime = 8.0f;

    public Vector3 minInitialLocalSize = Vector3.one;
    public Vector3 maxInitialLocalSize = Vector3.one;
    public Vector3 minScaleVelocity = Vector3.one;
    public Vector3 maxScaleVelocity = Vector3.one;
    public float scaleVelocityDrag = 16.0f;

    public Vector3 minVelocity = Vector3.zero;
    public Vector3 maxVelocity = Vector3.zero;
    public float velocityDrag = 4.0f;

    // Status
    public bool active = false;
    public bool attached = false;   // Attaches to emitter as parent

    /// <summary>
    /// This is when the next particle is due. Each emission moves it forward by a fixed period
    /// rather than setting it to the current time, so the average rate holds. For example, 10 per
    /// second moves it 0.1 s per emission.
    /// </summary>
    private float m_nextParticleTimeGoal = 0.0f;
    /// <summary>
    /// Live particles in emission order. It is null until Start runs, which Reset checks for.
    /// </summary>
    private LinkedList<Particle> m_activeParticles;

    // Static data
    private static Stack<LinkedListNode<Particle>> m_particles = null;

    // Used by unity to initialize itself
    void Start()
    {
        // Init static data if needed
        if (m_particles == null)
        {
            // Only the first Emitter to start fills the shared stack, and later emitters reuse it.
            // The stack can grow past 256, because EmmitParticle makes a new node whenever the
            // stack is empty and StopParticle pushes every node back.
            int numInitialParticlesInStack = 256;
            m_particles = new Stack<LinkedListNode<Particle>>(numInitialParticlesInStack);

            // Reserve initial stack
            for (int i = 0; i < numInitialParticlesInStack; ++i)
            {
                m_particles.Push(new LinkedListNode<Particle>(new Particle()));
            }
        }

        // Init list
        m_activeParticles = new LinkedList<Particle>();
    }

    // Used by unity to update itself
    void Update()
    {
        // Hack to gain some performance
        if (m_activeParticles.Count == 0 && !this.active) return;

        // Update active particles
        LinkedListNode<Particle> particleNode = m_activeParticles.First;
        // The next node is read before the current one can be removed, because once StopParticle
        // unlinks a node its Next becomes null.
        while (particleNode != null)
        {
            LinkedListNode<Particle> nextParticleNode = particleNode;
            particleNode = particleNode.Next;

            Particle particle = nextParticleNode.Value;
            bool liveLeft = particle.Update();
            if (liveLeft == false)
            {
                StopParticle(nextParticleNode);
            }
        }

        // Emit new particles
        if (this.active == true && Time.time >= m_nextParticleTimeGoal)
        {
            // Update emits at most one particle per frame. If particlesPerSecond is higher than
            // the frame rate, the goal falls behind Time.time and emission is capped at one per
            // frame.
            EmmitParticle();
        }
    }

    // Aborts all particles
    public void Reset()
    {
        // Null reference means start wasn't called
        if (m_activeParticles == null) return;

        // Immediate stop
        this.active = false;

        // Stop particles
        LinkedListNode<Particle> particleNode = m_activeParticles.First;
        while (particleNode != null)
        {
            LinkedListNode<Particle> nextParticleNode = particleNode;
            particleNode = particleNode.Next;
            StopParticle(nextParticleNode);
        }
    }

    public List<GameObject> GetActiveParticlesObjects()
    {
        List<GameObject> objects = new List<GameObject>(m_activeParticles.Count);

        LinkedListNode<Particle> particleNode = m_activeParticles.First;
        while (particleNode != null)
        {
            objects.Add(particleNode.Value.particleObject);
            particleNode = particleNode.Next;
        }

        return objects;
    }

    // Start emitting
    public void StartEmitting()
    {
        this.active = true;
        // Setting the goal to the current time makes the first particle come out on the next
        // Update instead of after one period.
        m_nextParticleTimeGoal = Time.time;
    }

    // Stop emitting
    public void StopEmitting()
    {
        this.active = false;
    }

    // Emits a particle
    private void EmmitParticle()
    {
        // Get node
        LinkedListNode<Particle> particleNode = m_particles.Count > 0 ? m_particles.Pop() : new LinkedListNode<Particle>(new Particle());

        // Properties
        Particle particle = particleNode.Value;
        // The pooled object is reused as it comes back, so every property the emitter relies on is
        // overwritten below.
        GameObject particleObject = objectPool.GetInstanceObject();

        particle.particleObject = particleObject;
        particle.emitTime = Time.time;
        particle.lifeTime = Random.Range(minLifeTime, maxLifeTime);
        particle.randomNumber = Random.value;

        Rigidbody rigidBody = particleObject.GetComponent<Rigidbody>();
        Transform particleTransform = particleObject.transform;

        // Position offset
        if (attached == true)
        {
            // An attached particle is parented to the emitter, so the shape offset is local to the
            // emitter and the particle follows it.
            particleTransform.parent = transform;
            particleTransform.localPosition = shape.GetPos();
        }
        else
        {
            particleTransform.parent = null;
            // With no parent, localPosition is the world position, so a detached particle is
            // placed once at the emitter's position plus the offset.
            particleTransform.localPosition = transform.position + shape.GetPos();
        }

        // Velocity
        particle.velocity = Vector3.Lerp(minVelocity, maxVelocity, Random.value);
        particle.velocityDrag = velocityDrag;

        // Scale
        particleTransform.localScale = Vector3.Lerp(minInitialLocalSize, maxInitialLocalSize, Random.value);
        particle.scaleVelocity = Vector3.Lerp(minScaleVelocity, maxScaleVelocity, Random.value);
        particle.scaleVelocityDrag = scaleVelocityDrag;

        // Only objects that carry this component get the palette colour and play their show
        // action. Other pooled objects skip this step.
        GettingAwesomeParticle part = particleObject.GetComponent<GettingAwesomeParticle>();
        if (part != null) {
            part.color = flatHeroes.StyleManager.currentPalette.special;
            part.Show().Execute();
        }

        // Update goal
        m_nextParticleTimeGoal = m_nextParticleTimeGoal + (1.0f / particlesPerSecond);

        // Push on active list
        m_activeParticles.AddLast(particleNode);
    }

    // Stops a particle
    private void StopParticle(LinkedListNode<Particle> particleNode)
    {
        Particle particle = particleNode.Value;

        // The object goes back to the pool first. Then the node leaves the active list and is
        // pushed onto the shared stack for a later emission.
        objectPool.AddInstanceObjectToPoolNow(particle.particleObject);

        // Remove from active list
        m_activeParticles.Remove(particleNode);

        // Push into initial stack so we can reuse it later
        m_particles.Push(particleNode);
    }

}
